/*
 * Runs only on the master. It checks that the player has the named quest and may abandon one at
 * the current UTC time. It then marks that quest abandoned, stamps LastQuestAbandonTime, picks a
 * replacement through the meta manager and saves.
 */
using System;
using TangoMeta;

/// <summary>
/// Abandons one of the player's quests (once a day) and picks a new quest in its place.
/// </summary>
public class FMetaCommandSkipQuest : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string QuestName { get; set; }

    public FMetaCommandSkipQuest()
    {
    }

    public FMetaCommandSkipQuest(string questName)
    {
        QuestName = questName;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.QuestAward;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();
        // One timestamp is used for the cooldown check, the abandon mark and LastQuestAbandonTime,
        // so they all agree.
        DateTime utcNow = DateTime.UtcNow;

        // A null or empty name short-circuits before HasQuest and reports the same invalid-quest
        // error.
        if (string.IsNullOrEmpty(QuestName) || !player.Quests.HasQuest(QuestName))
        {
            return Result(FMetaCommandValidity.InvalidQuestRedemption, "Player has no quest '{0}'", QuestName);
        }
        if (!player.CanAbandonQuestAtTime(utcNow))
        {
            return Result(FMetaCommandValidity.QuestAbandonCooldown, "A quest was already skipped today");
        }

        player.Quests[QuestName].SetAbandoned(utcNow);
        player.LastQuestAbandonTime = utcNow;
        // The replacement is picked after the old quest is marked abandoned.
        player.Quests.PickQuest(metaManager);
        player.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        QuestName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(QuestName);
    }
}
