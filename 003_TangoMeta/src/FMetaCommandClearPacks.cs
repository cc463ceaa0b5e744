/*
 * Predicted debug command that clears all of the player's packs through FPlayerMeta.ClearPacks and
 * then saves. It carries no data beyond the version word, so serializing it touches only that one
 * uint.
 */
using TangoMeta;

public class FMetaCommandClearPacks : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    #endregion

    #region Ctors
    public FMetaCommandClearPacks()
    {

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
        // The player is used without a null check, so the meta manager must already hold a player
        // when this runs.
        player.ClearPacks();
        player.Save(true);
        return (Success());
    }
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
    #endregion Virtual Function Overrides
}
