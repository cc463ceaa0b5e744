/*
 * A meta command that records a finished game on the local player meta and saves it. ChildBinWrite
 * writes a version uint and then the record. ChildBinRead reads that uint, does not use it, and
 * then reads the record, so both methods must keep this order.
 */
using TangoMeta;

/// <summary>
/// Adds a game record to the local meta.
/// </summary>
public class FMetaCommandAddGameRecord : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public FGameRecord GameRecord { get; set; }

    public FMetaCommandAddGameRecord() { }

    public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }
    protected override AwardProvider GetAwardProvider() { return AwardProvider.PostGameAward; }
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        // Returns before the award context is touched, so a missing record leaves no game state ID
        // or source pushed.
        if (this.GameRecord == null)
            return Result(FMetaCommandValidity.MissingParameters, "Null FGameRecord passed");
        
        // Push game state id and award source
        FAwardContext awardContext = GetAwardContext();
        awardContext.SetGameStateID(this.GameRecord.GameStateID);
        awardContext.PushSource(FAwardSource.CreateForGame(this.GameRecord.GameStateID));

        // Add and save
        playerMeta.AddGameRecord(this.GameRecord);
        playerMeta.Save(true);

        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();  // Message version

        this.GameRecord = reader.ReadBinaryObject<FGameRecord>();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        // Write out our version
        writer.Write(cCurrentBinaryVersion);

        writer.Write(this.GameRecord);
    }
}
