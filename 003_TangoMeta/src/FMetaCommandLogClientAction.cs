/*
 * Records one client action by raising a per-action counter in the player's stats and saving the
 * player, with no awards involved. Over the wire only the action's DBID travels; on read, that
 * DBID is turned back into an FClientAction through the client analytics manager.
 */
using TangoMeta;

public class FMetaCommandLogClientAction : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public FClientAction ClientAction { get; protected set; }

    public FMetaCommandLogClientAction()
    {
    }
    public FMetaCommandLogClientAction(FClientAction clientAction)
    {
        ClientAction = clientAction;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // Cache and Validation
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        TangoMeta.FStatsManager statsManager = metaManager.GetStatsManager();

        // ClientAction can be null here when the DBID read from the stream matched no known
        // action, so the command returns MissingParameters and nothing is counted.
        if(ClientAction == null) { return Result(FMetaCommandValidity.MissingParameters, "ClientAction is null!"); }

        // Increment
        statsManager.Increment("ClientActionCount", ClientAction.ClientActionKey);

        // Save and return success
        playerMeta.Save();
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();

        int clientActionDBID = reader.ReadInt();
        // The action is looked up while reading, so the command holds the resolved object and not
        // just the id.
        ClientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromDBID(clientActionDBID);

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        // A null action is written as DBID 0.
        int dbid = ClientAction != null ? ClientAction.DBID : 0;
        writer.Write(dbid);
    }
}
