using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using TangoMeta;

/// <summary>
/// This class holds a list of FQuest, with helpful methods
/// to read/write the list in XML/Binary from savegame.
/// </summary>
public class FQuests : KeyedCollection<string, FQuest>, IBinReadWrite
{
    private const uint cCurrentBinaryVersion = 0;

    public uint BinaryVersion { get; protected set; }

    protected event Action GotNewQuestEvent;

    /// <summary>
    /// An empty collection writes no ActiveQuests element at all. Deserialize then finds nothing
    /// and returns without clearing.
    /// </summary>
    public void Serialize(XmlElement root)
    {
        if (Count == 0)
        {
            return;
        }
        root = root.AddChild("ActiveQuests");

        for (int iter = 0; iter < Count; iter++)
        {
            FQuest item = this[iter];

            XmlElement child = root.AddChild("Quest", null, "Name", item.Name);
            item.SaveXml(child);
        }
    }

    public void Deserialize(XmlElement root)
    {
        root = root.GetChild("ActiveQuests");
        if (root == null)
        {
            return;
        }
        // Clearing happens only once the element is found, so a save without it leaves the current
        // quests in place.
        this.Clear();

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
                string questName = child.GetAttrib("Name");
                // Entries with no Name, or whose name is no longer a known quest, are dropped
                // silently.
                if (questName != null)
                {
                    FProtoQuest quest = FMeta.QuestManager.GetQuest(questName);
                    if (quest != null)
                    {
                        FQuest toAdd = FQuest.Create(quest);
                        toAdd.LoadXml(child);
                        // Add throws on a duplicate name, because the name is the collection key.
                        this.Add(toAdd);
                        toAdd.StateChangeEvent += FireStateChangeEvent;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The version is read but nothing below branches on it; every record is read in the single
    /// current layout.
    /// </summary>
    public bool BinRead(FBinReader reader)
    {
        BinaryVersion = reader.ReadUInt();

        // A quest name no longer in the quest table is dropped, but its data is still read (into a
        // quest of a blank definition), so the next name is read where it starts.
        this.Clear();
        int count = reader.ReadInt();
        for (int iter = 0; iter < count; iter++)
        {
            string questName = reader.ReadString();

            FProtoQuest quest = FMeta.QuestManager.GetQuest(questName);
            if (quest != null)
            {
                FQuest toAdd = FQuest.Create(quest);
                toAdd.BinRead(reader);
                this.Add(toAdd);
                // The handler is attached after the quest is loaded and added, so loading raises
                // no change notifications for it.
                toAdd.StateChangeEvent += FireStateChangeEvent;
            }
            else
            {
                FQuest.Create(new FProtoQuest()).BinRead(reader);
            }
        }
        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        // Each record is the name followed by the quest's own data, in the order BinRead expects.
        // Changing either side means bumping this version.
        writer.Write(cCurrentBinaryVersion);

        writer.Write(Count);
        for (int iter = 0; iter < Count; iter++)
        {
            writer.Write(this[iter].Name);
            writer.Write(this[iter], false);
        }
    }

    public List<FMetaChange> ToChanges(FPlayerMeta playerMeta)
    {
        List<FMetaChange> ret = new List<FMetaChange>();

        for (int index = 0; index < Count; ++index)
        {
            ret.Add(this[index].ToChange(playerMeta));
        }

        return ret;
    }

    public void AddGotNewQuestEvent(Action action)
    {
        // Removing before adding keeps a handler from being subscribed twice.
        GotNewQuestEvent -= action;
        GotNewQuestEvent += action;
    }

    public void RemoveGotNewQuestEvent(Action action)
    {
        GotNewQuestEvent -= action;
    }

    public void CheckProgress(FMetaRequirementData data)
    {
        // ignore already complete paths
        for (int iter = Count - 1; iter >= 0; iter--)
        {
            if (!this[iter].Complete && !this[iter].OnCooldown && !this[iter].IsAbandoned)
            {
                this[iter].CheckProgress(data);
            }
        }
    }

    public void ResetStoredProgress(FPlayerMeta playerMeta, IPlayerStats playerStats)
    {
        for (int iter = 0; iter < Count; iter++)
        {
            this[iter].ResetStoredProgress(playerMeta, playerStats);
        }
    }

    public void UpdateQuestFromChange(FMetaChangeQuest change)
    {
        FQuest quest = GetQuestByDBID(change.QuestDBID);
        if (quest == null)
        {
            return;
        }

        quest.UpdateFromChange(change);
    }

    /// <summary>
    /// This returns true if the user has a daily quest that is a
    /// teaching quest that hasn't been accepted/redeemed yet.
    /// 
    /// Used to force the user to pick teaching quests up before completing
    /// the FTUE.
    /// </summary>
    /// <returns></returns>
    public bool HasRedeemableTeachingQuest()
    {
        // Only completed quests count here. A teaching quest that is still in progress does not
        // make this true.
        var complete = this.Where(x => x.Complete);

        bool foundOne = false;

        foreach (var quest in complete)
        {
            FProtoQuest protoQuest = FMeta.QuestManager.GetQuest(quest.Name);
            // The proto is looked up again by name. A name missing from the quest table gives null
            // and this line throws.
            foundOne = protoQuest.QuestType == FProtoQuest.QuestTypes.Teaching && !protoQuest.WelcomeWeek;
            if (foundOne)
            {
                break;
            }
        }

        return foundOne;
    }

    public List<FCompletedQuest> CompletedQuests(FMetaManager metaManager, Guid gameStateID, FAwardContext awardContext)
    {
        List<FCompletedQuest> ret = new List<FCompletedQuest>();
        if (Count == 0)
        {
            return ret;
        }

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            return ret;
        }

        // Results come out in reverse collection order. An analytics fact is sent for each
        // completed quest on every call, so calling twice reports it twice.
        for (int iter = Count - 1; iter >= 0; iter--)
        {
            FQuest quest = this[iter];
            if (quest.Complete)
            {
                ret.Add(new FCompletedQuest(quest.Name,
                                            quest.Quest.Reward,
                                            quest.StoredProgress));

                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestCompleted(metaManager, quest.QuestInstanceID, (uint)(quest.Quest.DBID), gameStateID, awardContext.TransactionID, quest.QuestCreatedOnUTC);
            }
        }
        return ret;
    }

    public void CompleteQuest(FPlayerMeta playerMeta, FMetaManager manager, string name)
    {
        // Only marks the quest complete; it stays in the collection until it goes on cooldown and
        // RemoveDoneQuests drops it.
        for (int iter = Count - 1; iter >= 0; iter--)
        {
            if (this[iter].Name == name)
            {
                FQuest quest = this[iter];
                quest.SetComplete();
            }
        }
    }

    // NOTE: if remove is set, this also removes them from this class.
    public List<FOnCooldownQuest> GetOnCooldownQuests(bool remove)
    {
        List<FOnCooldownQuest> ret = new List<FOnCooldownQuest>();
        for (int iter = Count - 1; iter >= 0; iter--)
        {
            if (this[iter].OnCooldown)
            {
                ret.Add(new FOnCooldownQuest(this[iter].Name, this[iter].Quest.DBID));
            }
        }
        // Removal runs after the list is built, so the returned list still holds every quest that
        // was removed.
        if (remove)
        {
            RemoveDoneQuests();
        }
        return ret;
    }

    // NOTE: this also does not remove them from this class.
    public List<FUpdatedQuest> GetUpdatedQuests(FMetaManager metaManager)
    {
        List<FUpdatedQuest> ret = new List<FUpdatedQuest>();
        if (Count == 0 || metaManager == null)
        {
            return ret;
        }

        // Throws if GetStatsManager returns null; only metaManager itself is checked above.
        IPlayerStats stats = metaManager.GetStatsManager().PlayerStatsReadable;

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        for (int iter = Count - 1; iter >= 0; iter--)
        {
            if (!this[iter].Complete && !this[iter].OnCooldown)
            {
                int newProgress = this[iter].GetCurrentProgress(playerMeta, stats);
                int oldProgress = this[iter].StoredProgress;
                // Only forward progress is reported. The entry carries the stored value, not
                // newProgress.
                if (newProgress > oldProgress)
                {
                    FQuest quest = this[iter];
                    ret.Add(new FUpdatedQuest(quest.Name,
                                              quest.StoredProgress));
                }
            }
        }

        return ret;
    }

    public bool HasQuest(string questName)
    {
        return Contains(questName);
    }

    /// <summary>
    /// Picks new quests for the player, adds them to this collection
    /// and returns the names of the picked quests.
    /// </summary>
    /// <param name="metaManager"></param>
    /// <returns></returns>
    public List<string> PickQuest(FMetaManager metaManager)
    {
        try
        {
            List<string> pickedQuests = new List<string>();
            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            if (playerMeta == null)
            {
                return pickedQuests;
            }

            // first check to make sure we're able to pick quests right now,
            // because of either feature unlocking or FTUE.
            bool requiredFeatureUnlocked = (playerMeta.UnlockedPlayerFeatures & PlayerFeatures.DailyQuests) == PlayerFeatures.DailyQuests;
         
            bool checkFTUEDone = false;
            if (FMeta.QuestManager.RequireFTUEDone && playerMeta.FTUEDone)
            {
                checkFTUEDone = true;
            }
            else if (!FMeta.QuestManager.RequireFTUEDone)
            {
                checkFTUEDone = true;
            }
            

            if (!checkFTUEDone || !requiredFeatureUnlocked)
            {
                return pickedQuests;
            }


            // Get current time for this instance including hour of day check.
            DateTime currentTime = DateTime.UtcNow;

            // setup the random object we're using to pick random daily quests.
            FRandom rand = FRandom.Generic;

            // Used to keep track of the number of which quests are WW vs not WW quests.
            int tempAddedQuest = 0;

            // Will try to pick quests that are non ww that have been abandoned.

            // keep track of how many slots we have for at least 1 non WW quest still abandoned.
            int numAbandonedSlotsToFill = GetNumAbandonedQuests();

            // remove abandoned quests from collection and return the list of dbids so we can add it to our next query list
            // to not pick the same quest.

            List<int> abandonedQuestDBIDs = RemoveAbandonedQuests();

            // Each loop ends early if no eligible quest is left. Unfilled slots fall through to
            // the later passes.
            while (numAbandonedSlotsToFill > 0)
            {
                FProtoQuest protoQuest = FMeta.QuestManager.GetNewQuest(rand, metaManager, NewQuestFlags.cAnyButWW, abandonedQuestDBIDs);
                if (protoQuest == null)
                {
                    break; // no abandoned quest was available to fill this slot, so we should just break, and probably fill in a later quest.
                }
                FQuest newQuest = FQuest.Create(protoQuest);
                newQuest.AssignQuestInstanceIDAndCreatedOnTime(metaManager);
                newQuest.InitRequirements(metaManager);

                Add(newQuest);
                numAbandonedSlotsToFill--;
                tempAddedQuest++;

                pickedQuests.Add(protoQuest.Name);

                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestAssigned(metaManager, newQuest.QuestInstanceID, (UInt32)(newQuest.Quest.DBID));

                // setup state change handler AFTER we've added the quest, to avoid showing the
                // user a notification message for this added quest.
                newQuest.StateChangeEvent += FireStateChangeEvent;

                FireStateChangeEvent(FMetaChangeQuest.CreateCreate(newQuest, null, null));
            }

            // remove any now-done quests.
            RemoveDoneQuests();

            // next, if we need to add any WW teaching quests, do that first...

            // Will try to pickup welcome week ONLY teaching quests first.
            tempAddedQuest = 0;
            // Returns at most 1, so the loop adds no more than one WW quest per pick.
            int numWWQuestsToAdd = GetNumWelcomeWeekQuestsToAdd();
            while (numWWQuestsToAdd > 0)
            {
                FProtoQuest protoQuest = FMeta.QuestManager.GetNewQuest(rand, metaManager, NewQuestFlags.cWWTeaching, null);
                if (protoQuest == null)
                {
                    break; // no WW teaching quest was available to fill this slot, so we should just break, and probably fill in a later quest.
                }
                FQuest newQuest = FQuest.Create(protoQuest);
                newQuest.AssignQuestInstanceIDAndCreatedOnTime(metaManager);
                newQuest.InitRequirements(metaManager);

                Add(newQuest);
                numWWQuestsToAdd--;
                tempAddedQuest++;

                pickedQuests.Add(protoQuest.Name);
                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestAssigned(metaManager, newQuest.QuestInstanceID, (UInt32)(newQuest.Quest.DBID));

                // setup state change handler AFTER we've added the quest, to avoid showing the
                // user a notification message for this added quest.
                newQuest.StateChangeEvent += FireStateChangeEvent;

                FireStateChangeEvent(FMetaChangeQuest.CreateCreate(newQuest, null, null));
            }


            // next, if we need to add any NON-WW teaching quests, do that...
            tempAddedQuest = 0;
            // Counted after the WW pass, so a WW quest added above is already in Count against the
            // total limit.
            int numNonWWQuestsToAdd = GetNumNonWelcomeWeekQuestsToAdd();
            while (numNonWWQuestsToAdd > 0)
            {
                FProtoQuest protoQuest = FMeta.QuestManager.GetNewQuest(rand, metaManager, NewQuestFlags.cNonWWTeaching, null);
                if (protoQuest == null)
                {
                    break; // no NON-WW teaching quest was available to fill this slot, so we should just break, and probably fill in a later quest.
                }
                FQuest newQuest = FQuest.Create(protoQuest);
                newQuest.AssignQuestInstanceIDAndCreatedOnTime(metaManager);
                newQuest.InitRequirements(metaManager);

                Add(newQuest);
                numNonWWQuestsToAdd--;
                tempAddedQuest++;

                pickedQuests.Add(protoQuest.Name);

                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestAssigned(metaManager, newQuest.QuestInstanceID, (UInt32)(newQuest.Quest.DBID));

                // setup state change handler AFTER we've added the quest, to avoid showing the
                // user a notification message for this added quest.
                newQuest.StateChangeEvent += FireStateChangeEvent;

                FireStateChangeEvent(FMetaChangeQuest.CreateCreate(newQuest, null, null));
            }



            // next, finally, if we need to add any non-WW, non-Teaching quests,
            // do that...
            tempAddedQuest = 0;
            // Recomputed because the teaching pass may have filled slots. Example: 1 non-WW active
            // leaves 3-1=2, and if the time rule allows 1, min(2,1)=1 is added.
            int numNonWWQuestsToAdd2 = GetNumNonWelcomeWeekQuestsToAdd();
            int numQuestsAllowedToBePicked = playerMeta.HowManyQuestsCanBePickedAtTime(currentTime);
            int numQuestsToAdd = Math.Min(numNonWWQuestsToAdd2, numQuestsAllowedToBePicked);
            while (numQuestsToAdd > 0)
            {
                FProtoQuest protoQuest = FMeta.QuestManager.GetNewQuest(rand, metaManager, NewQuestFlags.cNormal, null);
                if (protoQuest == null)
                {
                    break; // no NON-WW, non-teaching quest was available to fill this slot, so just break.
                }
                FQuest newQuest = FQuest.Create(protoQuest);
                newQuest.AssignQuestInstanceIDAndCreatedOnTime(metaManager);
                newQuest.InitRequirements(metaManager);


                Add(newQuest);
                numQuestsToAdd--;
                tempAddedQuest++;

                pickedQuests.Add(protoQuest.Name);

                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestAssigned(metaManager, newQuest.QuestInstanceID, (UInt32)(newQuest.Quest.DBID));

                // setup state change handler AFTER we've added the quest, to avoid showing the
                // user a notification message for this added quest.
                newQuest.StateChangeEvent += FireStateChangeEvent;
                // Only this pass stamps the pick time, so teaching and abandoned refills do not
                // use up the time allowance.
                playerMeta.LastQuestPickTime = currentTime;

                FireStateChangeEvent(FMetaChangeQuest.CreateCreate(newQuest, currentTime, null));
            }


            // Fires even when nothing was picked.
            FireQuestsChangedEvent();

            return pickedQuests;
        }
        catch (Exception e)
        {
            // Logged and rethrown. Quests added before the failure stay in the collection.
            FCoreUtil.Error(string.Format("FQuests.PickQuest threw exception: {0}. Rethrowing.", e.Message));
            throw; // rethrow!
        }
    }

    public void ValidateQuestProgress(FStatsManager statsManager)
    {
        for (int iter = Count - 1; iter >= 0; iter--)
        {
            this[iter].ValidateQuestProgress(statsManager);
        }
    }

    public void RemoveDoneQuests()
    {
        for (int iter = Count - 1; iter >= 0; iter--)
        {
            // "Done" means on cooldown. Quests that are complete but not yet cooling down stay.
            if (this[iter].OnCooldown)
            {
                // The handler is detached before the remove change fires, so the quest cannot
                // raise more changes after it leaves.
                this[iter].StateChangeEvent -= FireStateChangeEvent;
                FireStateChangeEvent(FMetaChangeQuest.CreateRemove(this[iter].Quest.DBID, null, null));
                RemoveAt(iter);
            }
        }
    }

    protected int GetNumWelcomeWeekQuestsToAdd()
    {
        int numNotDone = 0;
        for (int iter = 0; iter < Count; iter++)
        {
            // Counts every WW quest, whatever its state.
            if (this[iter].Quest.WelcomeWeek)
            {
                numNotDone++;
            }
        }

        if (Count >= FQuestManager.MaxActiveTotalQuestsIncludingWelcomeWeek)
        {
            return 0; // we're at the maximum number of active quests.
        }

        // Any WW quest blocks adding another. Otherwise one is asked for while below the total
        // limit.
        if (numNotDone > 0)
        {
            return 0; // we have at least 1 welcome week quest, so no need for any more.
        }

        return 1; // there are no welcome week quests, so we should always try add 1.
    }

    protected int GetNumNonWelcomeWeekQuestsToAdd()
    {
        int numWW = 0;
        int numNotDone = 0;
        for (int iter = 0; iter < Count; iter++)
        {
            if (this[iter].Quest.WelcomeWeek)
            {
                numWW++;
            }
            else
            {
                numNotDone++;
            }
        }

        // Example: with limits 4 and 3, one WW quest and two others gives 3-2=1. With four quests
        // already active, 0 is returned.
        if (Count >= FQuestManager.MaxActiveTotalQuestsIncludingWelcomeWeek)
        {
            return 0; // we're at the maximum number of active quests, so we certainly don't need to add anymore!
        }

        if (numNotDone >= FQuestManager.MaxActiveNonWelcomeWeekQuests)
        {
            return 0; // don't need to add anymore.
        }

        return (FQuestManager.MaxActiveNonWelcomeWeekQuests - numNotDone);
    }

    protected int GetNumAbandonedQuests()
    {
        int numAbandonedQuests = 0;
        for (int iter = 0; iter < Count; iter++)
        {
            if (this[iter].IsAbandoned)
            {
                numAbandonedQuests++;
            }
        }

        return numAbandonedQuests;
    }

    /// <summary>
    /// Goes through all quests and removes and returns abandoned quests.
    /// </summary>
    protected List<int> RemoveAbandonedQuests()
    {
        // Stays null when nothing is abandoned, and callers pass that null on as it is.
        List<int> abandonedQuests = null;
        for (int iter = Count - 1; iter >= 0; iter--)
        {
            if (this[iter].IsAbandoned)
            {
                if (abandonedQuests == null)
                {
                    abandonedQuests = new List<int>();
                }

                abandonedQuests.Add(this[iter].Quest.DBID);
                this[iter].StateChangeEvent -= FireStateChangeEvent;
                FireStateChangeEvent(FMetaChangeQuest.CreateRemove(this[iter].Quest.DBID, null, null));
                RemoveAt(iter);
            }
        }
        return abandonedQuests;
    }

    public FQuest GetQuestByDBID(int dbid)
    {
        FQuest ret = null;
        FProtoQuest protoQuest = FMeta.QuestManager.GetQuestByDBID(dbid);
        if (protoQuest != null && Contains(protoQuest.Name))
        {
            ret = this[protoQuest.Name];
        }

        return ret;
    }

    /// <summary>
    /// For debugging, add a quest with the given name.
    /// </summary>
    /// <param name="metaManager"></param>
    /// <param name="name"></param>
    public void AddQuest(FMetaManager metaManager, string name)
    {
        // first remove any abandoned or done quests...
        RemoveDoneQuests();
        // Both values only serve their side effects here; abandoned quests are dropped and never
        // replaced by this path.
        int numAbandonedSlotsToFill = GetNumAbandonedQuests();
        List<int> abandonedQuestDBIDs = RemoveAbandonedQuests();

        if (Count >= FQuestManager.MaxActiveTotalQuestsIncludingWelcomeWeek)
        {
            return; // we're at the maximum number of active quests
        }

        FProtoQuest protoQuest = FMeta.QuestManager.GetQuest(name);
        // A duplicate or unknown name is ignored without error. The new quest skips the
        // eligibility checks and the analytics fact.
        if (protoQuest != null && !Contains(protoQuest.Name))
        {
            FQuest quest = FQuest.Create(protoQuest);
            quest.AssignQuestInstanceIDAndCreatedOnTime(metaManager);
            quest.InitRequirements(metaManager);

            Add(quest);
            quest.StateChangeEvent += FireStateChangeEvent;
            FireStateChangeEvent(FMetaChangeQuest.CreateCreate(quest, null, null));

            // Only this debug path raises GotNewQuestEvent; PickQuest never does.
            if (GotNewQuestEvent != null)
            {
                GotNewQuestEvent();
            }
        }
    }

    public void RemoveQuestByDBID(int dbid)
    {
        FProtoQuest protoquest = FMeta.QuestManager.GetQuestByDBID(dbid);
        if (protoquest == null || !Contains(protoquest.Name))
        {
            return;
        }

        // to send change.
        this[protoquest.Name].StateChangeEvent -= FireStateChangeEvent;
        FireStateChangeEvent(FMetaChangeQuest.CreateRemove(dbid, null, null));

        // acutally removes it.
        Remove(protoquest.Name);
    }

    public void SortQuestBySlotOrder()
    {
        List<FQuest> list = new List<FQuest>();
        list.AddRange(this);

        list.Sort(delegate(FQuest p1, FQuest p2)
            {
                if (p1.Quest != null && p2.Quest != null)
                {
                    return p1.Quest.Slot.CompareTo(p2.Quest.Slot);
                }
                // A non-zero result when either proto is null, whatever the argument order, so
                // such items have no stable position.
                return FQuestManager.MaxActiveNonWelcomeWeekQuests;
            });

        // Rebuilt by re-adding, because KeyedCollection has no in-place sort. Insertion order is
        // the slot order.
        this.Clear();
        for (int iter = 0; iter < list.Count; iter++)
        {
            this.Add(list[iter]);
        }
    }

    protected override string GetKeyForItem(FQuest quest)
    {
        return quest.Name;
    }

    protected void FireQuestsChangedEvent()
    {
        FMeta.QuestManager.FireQuestChangedEvent();
    }

    public event Action<FMetaChange> StateChangeEvent;
    public void FireStateChangeEvent(FMetaChange change)
    {
        if (StateChangeEvent != null)
        {
            StateChangeEvent(change);
        }
    }
}
