/*
 * Predicted debug command that grants Count eggs of the prototype with the given DBID, then saves.
 * It first checks through the crafting manager that the prototype exists and returns InvalidEgg,
 * with the DBID in the message, if it does not.
 */
using TangoMeta;

public class FMetaCommandGrantEgg : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public int DBID { get; set; }

    public int Count { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandGrantEgg()
    {

    }

    /// <summary>
    /// Quantity defaults to 1. Count is passed to AddEgg unchanged, so the accepted range is
    /// whatever AddEgg allows.
    /// </summary>
    public FMetaCommandGrantEgg(int dbid, int quantity = 1)
    {
        DBID = dbid;
        Count = quantity;
    }
    #endregion Ctors

    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();

        FProtoEgg proto = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(DBID);
        if (proto == null)
        {
            // The DBID string fills the {0} slot of the message.
            return (Result(FMetaCommandValidity.InvalidEgg, "Egg DBID '{0}' does not exist", DBID.ToString()));
        }

        player.AddEgg(DBID, Count);
        
        player.Save(true);
        return (Success());
    }

    /// <summary>
    /// Field order is version, DBID, then Count, the same as ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        DBID = reader.ReadInt();
        Count = reader.ReadInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(DBID);
        writer.Write(Count);
    }
    #endregion Virtual Function Overrides
}
