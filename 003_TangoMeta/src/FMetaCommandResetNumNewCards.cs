/*
 * Clears the player's count of new cards through ResetNumNewCards, with no awards granted. The
 * command has no parameters, so its binary form is only the version number, and a successful run
 * returns the shared Success result.
 */
using TangoMeta;

public class FMetaCommandResetNumNewCards : FMetaCommand
{
    const uint cCurrentBinaryVersion = 0;

    public FMetaCommandResetNumNewCards()
    {
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        // GetPlayerMeta is called only on a non-null manager, and the checks below report which of
        // the two objects was missing.
        FPlayerMeta playerMeta = metaManager == null ? null : metaManager.GetPlayerMeta();

        if (metaManager == null)
        {
            return Result(FMetaCommandValidity.InternalError, "Null metaManager resetting number of new cards.");
        }

        if (playerMeta == null)
        {
            return Result(FMetaCommandValidity.InternalError, "Null playerMeta resetting number of new cards.");
        }

        playerMeta.ResetNumNewCards();

        return FMetaCommandResult.Success;
    }

    protected override bool ChildBinRead(FBinReader reader) {
        reader.ReadUInt();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer) {
        writer.Write(cCurrentBinaryVersion);
    }
}
