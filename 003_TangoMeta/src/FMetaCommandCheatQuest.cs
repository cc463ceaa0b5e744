/*
 * Debug command that runs on the master only and forces along the first quest in the player's list
 * whose Name matches. A quest on cooldown is removed from the list and a remove change is fired
 * for it. Any other quest is cheated, with its DBID pushed as the award source. Either way the
 * player is saved, and a missing player, quest list or match returns GenericError with nothing
 * changed.
 */
using System;
using System.Collections.Generic;
using TangoMeta;

public class FMetaCommandCheatQuest : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public string Name { get; set; }

    #endregion Serialized members

    #region Ctors
    public FMetaCommandCheatQuest()
    {
    }

    public FMetaCommandCheatQuest(String questName)
    {
        Name = questName;
    }
    #endregion Ctors

    #region Virtual Function Overrides
    /// <summary>
    /// Unlike the grant commands that return Predicted, this one returns MasterOnly.
    /// </summary>
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return (ExecutionStrategy.MasterOnly);
    }

    #region Execution
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();
        if (player == null || player.Quests == null)
        {
            return (Result(FMetaCommandValidity.GenericError, "No playerMeta or no Quests"));
        }

        FQuest quest = null;
        // Linear scan using string equality, so the match is case-sensitive. The break keeps the
        // first of any duplicate names, and a null Name matches only a quest whose Name is also
        // null.
        for (int i = 0; i < player.Quests.Count; ++i)
        {
            if (player.Quests[i].Name == Name)
            {
                quest = player.Quests[i];
                break;
            }
        }

        if (quest == null)
        {
            return (Result(FMetaCommandValidity.GenericError, "Could not find quest named '" + Name + "'"));
        }
        
        FAwardContext ac = GetAwardContext();
        if (quest.OnCooldown)
        {
			// The removed quest object is still held locally, so its DBID can be read for the
			// change event after it leaves the list.
			player.Quests.Remove(quest);
			player.FireStateChangeEvent(FMetaChangeQuest.CreateRemove(quest.Quest.DBID));
        }
        else
        {
            // The source is pushed before Cheat is called, so the award context already names this
            // quest while Cheat runs.
            ac.PushSource(FAwardSource.CreateForQuest(quest.Quest.DBID));
            quest.Cheat();
        }

        player.Save(true);
        return (Success());
    }
    #endregion

    /// <summary>
    /// Must read in the same order ChildBinWrite writes: the uint version word, then Name as a
    /// nullable string.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        Name = reader.ReadNullableString();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(Name);
    }
    #endregion Virtual Function Overrides
}
