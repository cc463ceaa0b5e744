/*
 * Lets a player collect a reward card once the progress for its available reward level is
 * complete. CardDBID is resolved to a card prototype, then to its reward card and the player's
 * available reward level. Progress is then computed from player data and stats. At full progress
 * the command adds one copy of the card, saves, and returns the change in
 * FMetaCommandRewardCardCollectResult.
 */
using System.Collections.Generic;
using TangoMeta;
using TangoSim;

public class FMetaCommandRewardCardCollect : FMetaCommand
{
    const uint cCurrentBinaryVersion = 0;

    public int CardDBID { get; set; }

    public FMetaCommandRewardCardCollect()
    {
    }
    public FMetaCommandRewardCardCollect(int cardDBID)
        : this()
    {
        this.CardDBID = cardDBID;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.RewardCard;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        // Each lookup failure returns InvalidCard with its own message: unknown DBID, card without
        // reward data, no available reward level, or no progress info.
        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
        if (protoCard == null) {
            return Result(FMetaCommandValidity.InvalidCard, "Card {0} does not exist", CardDBID);
        }

        FProtoRewardCard rewardCard = TangoMeta.FMeta.MetaCardManager.GetRewardCard(protoCard);
        if (rewardCard == null) {
            return Result(FMetaCommandValidity.InvalidCard, "Card {0} is not a Reward Card", protoCard.Name);
        }

        FProtoRewardCardLevel rewardHistory = playerMeta.GetCardRewardAvailable(rewardCard);
        if (rewardHistory == null) {
            return Result(FMetaCommandValidity.InvalidCard, "Card {0} does not have a valid reward level", protoCard.Name);
        }

        int currentProgress = 0, currentProgressMax = 0;
        FStatsManager stats = metaManager.GetStatsManager();
        FMetaRequirementData requirementData = new FMetaRequirementData {
            PlayerMeta = playerMeta,
            PlayerStats = (stats != null) ? stats.PlayerStatsReadable : null,
        };
        if (!rewardHistory.GetProgressInfo(requirementData, out currentProgress, out currentProgressMax)) {
            return Result(FMetaCommandValidity.InvalidCard, "Card {0} does not have valid valid progress", protoCard.Name);
        }

        // Progress is current divided by max, clamped to 0..1, and collection needs exactly 1.
        // Example: 3 of 5 gives 0.6 and is refused, 5 of 5 gives 1.0, 7 of 5 clamps to 1.0, and a
        // max of 0 leaves 0 and is refused.
        float progressValue = 0f;
        if (currentProgressMax > 0)
        {
            progressValue = (float)currentProgress / (float)currentProgressMax;
            progressValue = FMath.Clamp01(progressValue);
        }

        if (progressValue < 1.0f) {
            return Result(FMetaCommandValidity.InvalidCard, "Card {0} Reward progress is not complete for collection", protoCard.Name);
        }


        // The reward-card source is pushed before AddCard adds one copy of the card.
        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.RewardCard));

        FMetaChangeCard dropCard = playerMeta.AddCard(CardDBID, 1);
        playerMeta.Save();

        FMetaCommandRewardCardCollectResult commandResult = new FMetaCommandRewardCardCollectResult();
        commandResult.Validity = FMetaCommandValidity.Success;
        commandResult.LootResults = new List<FMetaChange>();
        commandResult.LootResults.Add(dropCard);

        return commandResult;
    }

    protected override bool ChildBinRead(FBinReader reader) {
        reader.ReadUInt();
        CardDBID = reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer) {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(this.CardDBID);
    }
}

public class FMetaCommandRewardCardCollectResult : FMetaCommandResult
{
    List<FMetaChange> _LootResults;
    /// <summary>
    /// Never assigned, so ChildBinWrite writes 0 as the version.
    /// </summary>
    ushort cCurrentBinaryVersion;

    public List<FMetaChange> LootResults
    {
        get { return _LootResults; }
        set { _LootResults = value; }
    }

    public FMetaCommandRewardCardCollectResult()
    {
        _LootResults = new List<FMetaChange>();
    }

    /// <summary>
    /// Unlike the parameterless constructor, this one marks the result as Success and keeps the
    /// caller's list instead of creating a new one.
    /// </summary>
    public FMetaCommandRewardCardCollectResult(List<FMetaChange> results)
    {
        Validity = FMetaCommandValidity.Success;
        _LootResults = results;
    }

    /// <summary>
    /// The version is read but not used; the list is read with ReadList(reader, false), while the
    /// quest result passes true.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        ushort version = reader.ReadUshort();

        _LootResults = FMetaChange.ReadList(reader, false);

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);

        writer.Write(cCurrentBinaryVersion);

        FMetaChange.WriteList(writer, _LootResults);
    }
}
