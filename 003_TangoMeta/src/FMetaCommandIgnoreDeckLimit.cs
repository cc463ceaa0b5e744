/*
 * Predicted debug command that copies its IgnoreDeckLimit value onto the player and saves. The
 * council-deck grant reads this player flag to skip its MaxPlayerDecks check, and sending false
 * turns that bypass off again.
 */
using TangoMeta;

public class FMetaCommandIgnoreDeckLimit : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public bool IgnoreDeckLimit { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandIgnoreDeckLimit()
    {

    }

    public FMetaCommandIgnoreDeckLimit(bool ignoreDeckLimit)
    {
        IgnoreDeckLimit = ignoreDeckLimit;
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
        player.IgnoreDeckLimit = IgnoreDeckLimit;
        player.Save(true);
        return (Success());
    }

    /// <summary>
    /// Version word first, then the flag as a bool, matching ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        IgnoreDeckLimit = reader.ReadBool();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(IgnoreDeckLimit);
    }
    #endregion Virtual Function Overrides
}
