using System;
using System.Collections.Generic;
using System.Xml;
using TangoMeta;

/// <summary>
/// Manages the list of daily quests - the quests that the daily quest system can
/// pic from of what quests the player is allowed or 'eligible' for.
/// 
/// This also manages sorting out which quests are eligible for a player.
/// </summary>
public class FQuestManager
{
    #region Constants
    /// <summary>
    /// The non-WW limit must stay below the total, so that one slot is always left for a Welcome
    /// Week quest.
    /// </summary>
    public static int MaxActiveNonWelcomeWeekQuests = 3;
    public static int MaxActiveTotalQuestsIncludingWelcomeWeek = 4;
    #endregion

    #region Variables
    protected string mFilename;
    #endregion

    #region Properties
    public bool RequireFTUEDone { get; protected set; }
    public int QuestCooldownSeconds { get; protected set; }

    #endregion

    #region Events
    /// <summary>
    /// Quests changed event, fire this off when quests are added, removed, or completion
    /// status changes.
    /// </summary>
    protected event Action mQuestsChangedEvent;
    #endregion


    public List<FProtoQuest> Quests { get { return mQuests; } }
    // list of all daily quest protos...
    protected List<FProtoQuest> mQuests = new List<FProtoQuest>();

    // list of all quests by type - the categories of what quest can be selected for a player.
    protected Dictionary<FProtoQuest.QuestTypes, List<FProtoQuest>> mQuestsByType = new Dictionary<FProtoQuest.QuestTypes, List<FProtoQuest>>();

    protected Dictionary<Int32, FProtoQuest> mQuestsByDBID = new Dictionary<Int32, FProtoQuest>();




    // this is the full list of all quest names.
    protected Dictionary<string, FProtoQuest> mQuestDictionary = new Dictionary<string, FProtoQuest>();


    protected HashSet<String> trackedTags = new HashSet<String>();

    #region Construction
    public FQuestManager()
    {
        RequireFTUEDone = false;
        QuestCooldownSeconds = 0;
    }
    #endregion

    #region Events
    public void AddQuestsChangedEvent(Action action)
    {
        mQuestsChangedEvent -= action;
        mQuestsChangedEvent += action;
    }

    public void RemoveQuestsChangedEvent(Action action)
    {
        mQuestsChangedEvent -= action;
    }

    public void FireQuestChangedEvent()
    {
        if (mQuestsChangedEvent != null)
        {
            mQuestsChangedEvent();
        }
    }
    #endregion

    public bool LoadXml(XmlElement root)
    {
        // A reload replaces every index. Loading stops at the first bad quest, and quests before
        // it stay loaded.
        mQuests.Clear();
        mQuestsByType.Clear();
        mQuestDictionary.Clear();
        mQuestsByDBID.Clear();

        bool ok = true;
        
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
                if (child.Name == "Quest")
                {
                    FProtoQuest quest = LoadQuestXml(child);
                    if (quest == null || !mQuests.Contains(quest))
                    {
                        ok = false;
                        break;
                    }
                }
                if (child.Name == "Rules")
                {
                    RequireFTUEDone = child.GetAttrib("RequireFTUEDone", RequireFTUEDone);
                    // Unlike RequireFTUEDone, a missing attribute resets the cooldown to 0 instead
                    // of keeping the current value.
                    QuestCooldownSeconds = child.GetAttrib("QuestCooldownSeconds", 0);
                }
               
            }
        }

        return ok;
    }

    public FProtoQuest LoadQuestXml(XmlElement child)
    {
        FProtoQuest newQuest = new FProtoQuest();

        // new never yields null, so this return is never taken.
        if (newQuest == null)
        {
            return null;
        }

        bool result = newQuest.LoadXml(child);
        if (result)
        {
            // build our daily quest lists...
            mQuests.Add(newQuest);

            // build our full daily quest lists...
            mQuestDictionary.Add(newQuest.Name, newQuest);
            mQuestsByDBID.Add(newQuest.DBID, newQuest);

            AddTrackedTags(newQuest);

            FProtoQuest.QuestTypes type = newQuest.QuestType;
            if (mQuestsByType.ContainsKey(type))
            {
                mQuestsByType[type].Add(newQuest);
            }
            else
            {
                List<FProtoQuest> list = new List<FProtoQuest>();
                list.Add(newQuest);
                mQuestsByType.Add(type, list);
            }
        }
        else
        {
            FCoreUtil.Error("Error loading Daily Quest name '" + newQuest.Name + "'.");
        }
        // A quest that failed to load is still returned, but not indexed, so LoadXml finds it
        // missing from mQuests.
        return newQuest;
    }

    public void AddTrackedTags(FProtoQuest quest)
    {
       
        if (quest.QuestCompletionRequirement != null)
        {
            for (int i = 0; i < quest.QuestCompletionRequirement.Count; ++i)
            {
                if (quest.QuestCompletionRequirement[i] is FMetaRequirementStatsInt)
                {
                    FMetaRequirementStatsInt requirement = (FMetaRequirementStatsInt)quest.QuestCompletionRequirement[i];
                    // Only card-play stats record their Identifier as a tracked tag.
                    if (requirement.StatName == "QuestCardsPlayed" ||
                        requirement.StatName == "QuestCardsPlayedPVP" ||
                        requirement.StatName == "QuestCardsPlayedAll")
                    {
                        if (!trackedTags.Contains(requirement.Identifier))
                        {
                            trackedTags.Add(requirement.Identifier);
                        }
                    }
                }
            }
        }
    }

    public bool IsTagTracked(string tagName)
    {
        if (trackedTags.Contains(tagName))
        {
            return true;
        }
        return false;
    }

    public FProtoQuest GetRandomQuest(FRandom rand)
    {
        if (rand == null)
        {
            return null;
        }

        // Throws when no quests are loaded, since the range would be empty.
        int index = rand.RangeIntExclusive(0, mQuests.Count);
        return mQuests[index];
    }

    public FProtoQuest GetNewQuest(FRandom rand, FMetaManager metaManager, NewQuestFlags flags, List<int> ignoreQuestDBIDs)
    {
        if (rand == null)
        {
            return null;
        }

        List<FProtoQuest> pickableQuests = new List<FProtoQuest>();

        // playerMeta is used unchecked below, so a null here throws once any candidate is scanned.
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        FStatsManager stats = metaManager.GetStatsManager();
        IPlayerStats playerStats = null;
        if (stats != null)
        {
            playerStats = stats.PlayerStatsReadable;
        }

        FMetaRequirementData data = new FMetaRequirementData()
                {
                    PlayerMeta = playerMeta,
                    PlayerStats = playerStats
                };

        bool isWWTeachingCheck = ((flags & NewQuestFlags.cWWTeaching) != 0);
        bool isNonWWTeachingCheck = ((flags & NewQuestFlags.cNonWWTeaching) != 0);
        bool isAnyTeachingCheck = ((flags & NewQuestFlags.cAnyTeaching) != 0);

        // any teaching quest check...
        if (isAnyTeachingCheck && mQuestsByType.ContainsKey(FProtoQuest.QuestTypes.Teaching) &&
            mQuestsByType[FProtoQuest.QuestTypes.Teaching] != null &&
            mQuestsByType[FProtoQuest.QuestTypes.Teaching].Count > 0)
        {
            for (int iter = 0; iter < mQuestsByType[FProtoQuest.QuestTypes.Teaching].Count; iter++)
            {
                FProtoQuest quest = mQuestsByType[FProtoQuest.QuestTypes.Teaching][iter];

                // to support allowing abandoned quests to be added during the next pick, allow this to be null
                // or set as when abandoning quests.
                if ((ignoreQuestDBIDs != null) && (ignoreQuestDBIDs.Contains(quest.DBID)))
                {
                    continue;
                }

                if (playerMeta.Quests.Contains(quest.Name))
                {
                    continue;
                }

                if (!quest.CheckRequirements(data))
                {
                    continue;
                }

                // A teaching quest passes only when its WW kind matches a flag that was asked for.
                if (quest.WelcomeWeek && !isWWTeachingCheck)
                {
                    continue;
                }

                if ((!quest.WelcomeWeek) && (!isNonWWTeachingCheck))
                {
                    continue;
                }

                pickableQuests.Add(quest);
            }
        }

        if (pickableQuests.Count == 1)
        {
            return pickableQuests[0];
        }
        else if (pickableQuests.Count > 1)
        {
            // Sort by quest importance, pick highly important quests over
            // all others.  At the end of the sorting, the only quests left
            // are those of equal importance.
            pickableQuests.Sort(SortOnImportanceLevel);

            // If the most important quest is not a filler quest, pick that
            // quest.
            if (pickableQuests[0].ImportanceLevel > 0)
            {
                return pickableQuests[0];
            }
            else
            {
                // No highly-important quests were available, so pick a random
                // quest from those remaining.
                int index = rand.RangeIntExclusive(0, pickableQuests.Count);
                return pickableQuests[index];
            }
        }

        // Reached only when no teaching quest matched, so pickableQuests is empty here.
        bool isNormalCheck = ((flags & NewQuestFlags.cNormal) != 0);

        // normal (non-teaching) quest check...
        if (isNormalCheck)
        {
            foreach (KeyValuePair<FProtoQuest.QuestTypes, List<FProtoQuest>> pair in mQuestsByType)
            {
                if ((pair.Key != FProtoQuest.QuestTypes.Teaching) && (pair.Value != null))
                {
                   
                    for (int iter = 0; iter < pair.Value.Count; iter++)
                    {
                        FProtoQuest quest = mQuestsByType[pair.Key][iter];

                        // to support allowing abandoned quests to be added during the next pick, allow this to be null
                        // or set as when abandoning quests.
                        if ((ignoreQuestDBIDs != null) && (ignoreQuestDBIDs.Contains(quest.DBID)))
                        {
                            continue;
                        }

                        if (playerMeta.Quests.Contains(quest.Name))
                        {
                            continue;
                        }

                        if (!quest.CheckRequirements(data))
                        {
                            continue;
                        }

                        pickableQuests.Add(quest);
                    }
                }
            }
        }

        if (pickableQuests.Count == 1)
        {
            return pickableQuests[0];
        }
        else if (pickableQuests.Count > 1)
        {
            int index = rand.RangeIntExclusive(0, pickableQuests.Count);
            return pickableQuests[index];
        }

        return null;
    }

    protected int SortOnImportanceLevel(FProtoQuest a, FProtoQuest b)
    {
        if (a == null && b == null)
        {
            return 0;
        }
        else if (a == null)
        {
            // Nulls sort first; non-null entries sort by descending importance.
            return -1;
        }
        else if (b == null)
        {
            return 1;
        }

        return b.ImportanceLevel.CompareTo(a.ImportanceLevel);
    }

    #region Accessors
    public FProtoQuest GetQuestByDBID(int dbid)
    {
        FProtoQuest ret;
        mQuestsByDBID.TryGetValue(dbid, out ret);
        return ret;
    }

    /// <summary>
    /// Gets the daily quest with the given name, or null.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public FProtoQuest GetQuest(string name)
    {
        // Empty or invalid names give null without a lookup.
        if (!FCoreUtil.Valid(name))
        {
            return null;
        }

        FProtoQuest ret;
        if (mQuestDictionary.TryGetValue(name, out ret))
        {
            return ret;
        }
        return null;
    }
    #endregion
}
