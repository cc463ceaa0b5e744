/*
 * Redeems a named quest once its requirements are met. The first quest in the player's list with
 * that name is re-checked against current player data and stats and must be in the Complete state.
 * The quest is then put on cooldown, a copy of its reward is applied to the player, and stats and
 * analytics are updated. The result returns the quest's state after redemption together with the
 * applied changes. Only QuestName is serialized.
 */
using System.Collections.Generic;
using TangoMeta;

public class FMetaCommandRedeemQuest : FMetaCommand
{
    const uint cCurrentBinaryVersion = 0;

    public string QuestName { get; set; }

    public FMetaCommandRedeemQuest()
    {
    }

    public FMetaCommandRedeemQuest(string questName)
    {
        QuestName = questName;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.QuestAward;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        FStatsManager statsManager = metaManager.GetStatsManager();
        FQuest completeQuest = null;

        foreach (FQuest currentQuest in playerMeta.Quests)
        {
            // Only the first quest with a matching name is considered: if it is not Complete after
            // CheckProgress, the command fails without looking at later entries.
            if (currentQuest != null && currentQuest.Name == QuestName)
            {
                // We need to make sure we don't count any quests we've completed in the past! If we create delta's or some
                // other means that we save state as we play, this will be needed => we'll potentially already have a complete
                // quest state by the time we get here.
                FMetaRequirementData requirementData = new FMetaRequirementData
                {
                    PlayerMeta = playerMeta,
                    PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null,
                };
                currentQuest.CheckProgress(requirementData);

                if (currentQuest.State == FQuest.States.Complete)
                {
                    completeQuest = currentQuest;
                    break;
                }
                else
                {
                    return Result(FMetaCommandValidity.InvalidQuestRedemption, "Not in complete state for redemption");
                }
            }
        }

        if (completeQuest == null)
        {
            return Result(FMetaCommandValidity.InvalidQuestRedemption, "Cannot find matched quest for redemption");
        }

        // Stats are optional here; when a stats manager exists, completions are counted under the
        // quest name and under "Any".
        if (statsManager != null)
        {
            // increment redemption count
            statsManager.Increment("QuestsCompleted", QuestName);
            // and increment any redemption count in general
            statsManager.Increment("QuestsCompleted", "Any");
        }

        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.Quest));
        // The cooldown is set before the result is built, so the returned QuestState is read after
        // SetOnCooldown.
        completeQuest.SetOnCooldown();

        // The reward is deep-copied, so the change applied to the player and returned in the
        // result is a separate object from the quest definition's Reward.
        FMetaChange reward = completeQuest.Quest.Reward.DeepCopy();
        List<FMetaChange> metaChanges = new List<FMetaChange>() { reward };
        playerMeta.ApplyMetaChanges(metaChanges, metaManager);
        playerMeta.IncrementNumNewCards(metaChanges);
        playerMeta.Save();
        FMetaCommandRedeemQuestResult metaCommandResult = new FMetaCommandRedeemQuestResult(completeQuest.Name, completeQuest.State, metaChanges);
        metaCommandResult.Validity = FMetaCommandValidity.Success;
        // Analytics receives the TransactionID of the award context that carries the quest source
        // pushed above.
        AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestRedeemed(
            metaManager,
            completeQuest.QuestInstanceID,
            (uint)completeQuest.Quest.DBID,
            awardContext.TransactionID);
        return metaCommandResult;
    }

    /// <summary>
    /// The version is read and discarded; QuestName is read as nullable, matching
    /// WriteNullableString.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader) {
        reader.ReadUInt();
        QuestName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer) {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(QuestName);
    }

}
