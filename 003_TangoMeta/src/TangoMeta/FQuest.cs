/*
 * Tracks one player's instance of a quest template (FProtoQuest): its state, timers, an instance
 * ID and its own deep copies of the template's completion requirements. Instances are built by
 * Create or CreateFromChange, which call InitRequirements before any saved stat end values are
 * applied, and later restored through LoadXml, BinRead or UpdateFromChange, which overwrite
 * EndValue on stat requirements matched by name. Some state transitions and progress validation
 * raise StateChangeEvent with an FMetaChangeQuest update, so listeners can sync the change.
 * Persistence exists in two forms: an XML form, and a versioned binary form currently at version
 * 3.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoMeta
{
    public class FQuest : IBinReadWrite
    {
        // When adding properties to this class, make sure update
        // Meta's FQuest class to handle the new properties.

        private const uint cCurrentBinaryVersion = 3;
        /// <summary>
        /// Set only by BinRead and holds the format version of the last binary data read. Instances
        /// made by Create keep 0.
        /// </summary>
        public uint BinaryVersion { get; protected set; }
        /// <summary>
        /// Stays 0 together with a MinValue creation time until
        /// AssignQuestInstanceIDAndCreatedOnTime or a load fills them in.
        /// </summary>
        public ulong QuestInstanceID { get; protected set; }
        public DateTime QuestCreatedOnUTC { get; protected set; }
        public string Name { get; protected set; }
        public States State { get; protected set; }
        public FProtoQuest Quest { get; protected set; }
        public DateTime QuestRefreshTime { get; protected set; }
        /// <summary>
        /// These are per-instance deep copies of the template's requirements, built by
        /// InitRequirements. Stat requirements carry the EndValue that the XML, binary and change
        /// paths save and restore by name.
        /// </summary>
        protected List<TangoMeta.FMetaRequirement> mRequirements;

        public bool IsNew { get; protected set; }

        #region Events

        /// <summary>
        /// Raised with an FMetaChangeQuest update by SetComplete, SetNotNew, SetOnCooldown,
        /// SetAbandoned and ValidateQuestProgress. SetActive, UpdateFromChange and the loaders
        /// change state without raising it.
        /// </summary>
        public event System.Action<FMetaChange> StateChangeEvent;

        #endregion

        // --------------- Structs/Enums ----------------
        #region Structs/Enums

        public enum States
        {
            None = 0,
            Active,
            Complete,
            Cooldown,
            Abandoned,
        }
        #endregion
        // --------------- Properties ----------------
        #region Properties

        public string WaxSealedText
        {
            // Returns an empty string rather than null when no template is attached.
            get
            {
                if (this.Quest != null)
                    return this.Quest.WaxSealedText;
                else
                    return "";
            }
        }

        /// <summary>
        /// Gets the stored progress.
        /// </summary>
        /// <value>The stored progress.</value>
        public int StoredProgress { get; protected set; }

        /// <summary>
        /// Reports the time left on the first countdown requirement in the list. It returns
        /// TimeSpan.MinValue as a marker when the quest has none or the list was never built.
        /// </summary>
        public TimeSpan QuestTimeRemaining()
        {
            if (mRequirements != null)
            {
                for (int i = 0; i < mRequirements.Count; ++i)
                {
                    if (mRequirements[i] is FMetaRequirementFinishCountDown)
                    {
                        FMetaRequirementFinishCountDown requirement = mRequirements[i] as FMetaRequirementFinishCountDown;
                        return requirement.GetTimeRemaining();
                    }
                }
            }

            return TimeSpan.MinValue;
        }

        /// <summary>
        /// The plain Goal does not include campaigns. Use GetGoal(true) to fall back to the
        /// campaign's level-set count.
        /// </summary>
        public int Goal
        {
            get
            {
                return this.GetGoal();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the quest is complete.
        /// </summary>
        /// <value><c>true</c> if complete; otherwise, <c>false</c>.</value>
        public bool Complete
        {
            get
            {
                return this.State == States.Complete;
            }
        }

        /// <summary>
        /// Is the quest on cool down.
        /// </summary>
        public bool OnCooldown
        {
            get
            {
                return this.State == States.Cooldown;
            }
        }

        public bool IsAbandoned
        {
            get
            {
                return this.State == States.Abandoned;
            }
        }

        public bool IsTimerQuest
        {
            get
            {
                // Returns false when no template is attached.
                bool rV = false;
                if (this.Quest != null)
                    rV = this.Quest.IsTimerQuest;
                return rV;
            }
        }

        /// <summary>
        /// Set by SetSentCoolDownDone and reset to false by Create. None of the save or load paths
        /// persist it.
        /// </summary>
        public bool SentCoolDownDone { get; protected set; }
        #endregion


        // --------------- Static Functions ----------------
        #region Static Functions

        public static FQuest Create(FProtoQuest quest)
        {
            // A fresh quest starts Active and new, with no stored progress and a MinValue refresh
            // time.
            FQuest rQuest = new FQuest { Name = quest.Name, Quest = quest, State = States.Active, StoredProgress = 0,
                                         QuestRefreshTime = DateTime.MinValue, SentCoolDownDone = false, IsNew = true };
            // Passing a null manager builds the requirement list but skips InitEndValue on stat
            // requirements. Callers that need end values must call InitRequirements again with a
            // manager or restore them from saved data.
            rQuest.InitRequirements(null);
            
            return rQuest;
        }

        public void AssignQuestInstanceIDAndCreatedOnTime(FMetaManager metaManager)
        {
            // Assigns only while both fields still hold their defaults, so repeated calls keep the
            // first ID and time. It does nothing when the manager or its server platform manager
            // is null.
            if (QuestInstanceID == 0 && QuestCreatedOnUTC == DateTime.MinValue)
            {
                if (metaManager != null)
                {
                    FServerPlatformManager ServerPlatformManager = metaManager.GetServerPlatformManager();
                    if (ServerPlatformManager != null)
                    {
                        QuestInstanceID = ServerPlatformManager.GetRightAlignedUInt64();
                        QuestCreatedOnUTC = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a quest from meta change.
        /// </summary>
        /// <returns>The from change.</returns>
        /// <param name="change">Change.</param>
        public static FQuest CreateFromChange(FMetaChangeQuest change)
        {
            // Looks up the template by DBID through the global quest manager. If no template is
            // found, the Create overload below returns null.
            FProtoQuest proto = TangoMeta.FMeta.QuestManager.GetQuestByDBID(change.QuestDBID);
            return Create(proto, change.RefreshTime, change.State, change.QuestInstanceID, change.QuestCreatedOnUTC, change.Requirements, change.IsNew);
        }

        /// <summary>
        /// Create a quest from saved game data.
        /// </summary>
        /// <returns>The create.</returns>
        /// <param name="protoQuest">Proto quest.</param>
        /// <param name="state">State.</param>
        public static FQuest Create(FProtoQuest protoQuest, DateTime refreshTime, States state, ulong instanceID, DateTime createdOnUTC, Dictionary<string, int> requirements, bool isNew)
        {
            FQuest quest = null;
            if (protoQuest != null)
            {
                // The quest is built fresh first, so the requirement list exists before the saved
                // state and end values overwrite the defaults.
                quest = Create(protoQuest);
                quest.State = state;
                quest.QuestInstanceID = instanceID;
                quest.QuestCreatedOnUTC = createdOnUTC;
                quest.QuestRefreshTime = refreshTime;
                quest.IsNew = isNew;
                // Saved end values are matched by requirement name. Stat requirements whose names
                // are absent keep whatever the fresh build gave them, and extra dictionary keys
                // are ignored.
                for (int i = 0; i < quest.mRequirements.Count; ++i)
                {
                    if (quest.mRequirements[i] is FMetaRequirementStats)
                    {
                        FMetaRequirementStats stats = quest.mRequirements[i] as FMetaRequirementStats;
                        if (stats != null && requirements.ContainsKey(stats.Name))
                        {
                            stats.EndValue = requirements[stats.Name];
                        }
                    }
                }
            }
            return quest;
        }
        #endregion


        // --------------- Instance Functions ----------------
        #region Instance Functions

        /// <summary>
        /// Sets the state to active.
        /// </summary>
        public void SetActive()
        {
            // Unlike the other setters, this one raises no StateChangeEvent.
            State = States.Active;
        }

        /// <summary>
        /// Sets the complete.
        /// </summary>
        public void SetComplete()
        {
            // Completion is allowed only from Active, so repeated calls or calls on a cooled-down
            // or abandoned quest do nothing and the event fires once per real transition.
            if (State != States.Active)
                return;
            State = States.Complete;
            this.FireStateChangeEvent(FMetaChangeQuest.CreateUpdate(this));
        }

        public void SetNotNew()
        {
            // Fires the update only on the first change from new to not new.
            if (!IsNew)
                return;
            IsNew = false;
            this.FireStateChangeEvent(FMetaChangeQuest.CreateUpdate(this));
        }

        /// <summary>
        /// Sets on cooldown.
        /// </summary>
        public void SetOnCooldown()
        {
            // There is no state guard here, so this also moves a quest that was not complete onto
            // cooldown.
            State = States.Cooldown;
            // The manager's default cooldown is replaced by the template's own value whenever a
            // template is attached.
            int timeout = TangoMeta.FMeta.QuestManager.QuestCooldownSeconds;
            if (this.Quest != null)
                timeout = this.Quest.GetCooldownSeconds();
            // For example, a timeout of 3600 seconds sets the refresh time one hour after the
            // current UTC time.
            QuestRefreshTime = DateTime.UtcNow.ToUniversalTime() + new TimeSpan(0, 0, timeout);
            this.FireStateChangeEvent(FMetaChangeQuest.CreateUpdate(this));
        }

        /// <summary>
        /// Sets the quest to abandoned state.
        /// Does not change the refresh time.
        /// </summary>
        public void SetAbandoned(DateTime abandonTime)
        {
            // The abandon time travels only in the raised change, and QuestRefreshTime is left as
            // it was.
            State = States.Abandoned;
            this.FireStateChangeEvent(FMetaChangeQuest.CreateUpdate(this, null, abandonTime));
        }

        public void SetSentCoolDownDone()
        {
            // Only a flag is set here: there is no event, and the flag is not saved.
            SentCoolDownDone = true;
        }

        /// <summary>
        /// Update quest with data from meta change.
        /// </summary>
        /// <param name="change">Change.</param>
        public void UpdateFromChange(FMetaChangeQuest change)
        {
            // Name, template, instance ID and creation time are not touched. Only state, refresh
            // time, the new flag and stat end values come from the change.
            State = change.State;
            QuestRefreshTime = change.RefreshTime;
            IsNew = change.IsNew;

            // Like the Create overload, this matches by name and leaves stat requirements missing
            // from the change unchanged.
            for (int i = 0; i < mRequirements.Count; ++i)
            {
                if (mRequirements[i] is FMetaRequirementStats)
                {
                    FMetaRequirementStats stats = mRequirements[i] as FMetaRequirementStats;
                    if (stats != null && change.Requirements.ContainsKey(stats.Name))
                    {
                        stats.EndValue = change.Requirements[stats.Name];
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new name-to-EndValue map of the stat requirements. The map is empty when the
        /// list was never built, and two stat requirements with the same name make Add throw.
        /// </summary>
        public Dictionary<string, int> GetRequirements()
        {
            Dictionary<string, int> ret = new Dictionary<string, int>();
            if (mRequirements == null)
                return ret;

            for (int i = 0; i < mRequirements.Count; ++i)
            {
                if (mRequirements[i] is FMetaRequirementStats)
                {
                    FMetaRequirementStats stats = mRequirements[i] as FMetaRequirementStats;
                    if (stats != null)
                    {
                        ret.Add(stats.Name, stats.EndValue);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches the page name exactly and ignores requirements that are not UI-viewed
        /// requirements.
        /// </summary>
        public bool HasUIViewedRequirement(string pageName)
        {
            if (mRequirements == null)
                return false;

            for (int i = 0; i < mRequirements.Count; ++i)
            {
                FMetaRequirementUIViewed requirement = mRequirements[i] as FMetaRequirementUIViewed;
                if (requirement != null && requirement.PageName == pageName)
                    return true;
            }
            return false;
        }

        public void CheckProgress(FMetaRequirementData data)
        {
            if (mRequirements == null)
                return;

            // Iterate through a set of requirements.
            // Complete if all requirements are complete
            bool complete = true;
            // Every requirement is evaluated on each call, because the loop keeps going after the
            // first one that fails.
            for (int i = 0; i < mRequirements.Count; i++)
            {
                if (!mRequirements[i].Evaluate(data))
                {
                    complete = false;
                }
            }
            // An empty requirement list leaves complete true, so SetComplete runs. It still only
            // acts when the quest is Active.
            if (complete)
            {
                this.SetComplete();
            }
        }

        public void Cheat()
        {
        }

        /// <summary>
        /// Takes a snapshot of the current progress into StoredProgress using the same rules as
        /// GetCurrentProgress. Any exception is logged and rethrown.
        /// </summary>
        public void ResetStoredProgress(FPlayerMeta playerMeta, IPlayerStats playerStats)
        {
            try
            {
                this.StoredProgress = this.GetCurrentProgress(playerMeta, playerStats);
            }
            catch (Exception e)
            {
                FCoreUtil.Error(String.Format("FQuest.ResetStoredProgress threw exception: {0}. Rethrowing.", e.Message));
                throw;
            }
        }


        public bool HasVisibleProgress()
        {
            // Return false if this quest has no requirements, if its first requirement
            // is not a stat requirement, or if that stat requirement only counts to 1.
            if (mRequirements == null || mRequirements.Count <= 0)
                return false;
            if (!(mRequirements[0] is FMetaRequirementStats)) 
                return false; 
            FMetaRequirementStats requirement = mRequirements[0] as FMetaRequirementStats;
            // For example, a requirement counting 1 kill counts as done or not done, so no
            // progress bar is shown. A count of 5 shows progress.
            if (requirement.GetCount() <= 1)
                return false;
            return true;
        }

        public int GetCurrentProgress(FPlayerMeta playerMeta, IPlayerStats playerStats)
        {
            try
            {
                int progress = 0;
                // Progress from stat requirements is added up only when player stats are supplied.
                // Without them each stat requirement adds nothing.
                if (mRequirements != null)
                {
                    for (int i = 0; i < mRequirements.Count; ++i)
                    {
                        if (mRequirements[i] is FMetaRequirementStats)
                        {
                            FMetaRequirementStats requirement = mRequirements[i] as FMetaRequirementStats;

                            if (requirement != null && playerStats != null)
                            {
                                progress += requirement.GetProgress(playerStats);
                            }
                        }
                    }
                }

                // Campaign quests replace the stat total with the number of levels won. For
                // example, a campaign with three level sets where two have at least one
                // Normal-difficulty win gives 2.
                if (this.Quest != null && playerMeta != null &&
                    !String.IsNullOrEmpty(this.Quest.QuestCampaign))
                {
                    // Count how many levels of the campaign have been won
                    progress = 0;
                    FLevelGroupInfo levelGroupInfo = playerMeta.GetCampaignLevelGroupInfo(this.Quest.QuestCampaign);
                    if (levelGroupInfo != null)
                    {
                        FMetaProtoLevelGroup levelGroup = TangoMeta.FMeta.LevelDefManager.GetCampaignGroup(this.Quest.QuestCampaign);
                        if (levelGroup != null && levelGroupInfo.Levels != null)
                        {
                            foreach (FLevelSetInfo level in levelGroupInfo.Levels.Values)
                            {
                                if (level.Difficulties != null && level.Difficulties.ContainsKey("Normal") && level.Difficulties["Normal"].Wins > 0)
                                {
                                    ++progress;
                                }
                            }
                        }
                    }
                } 
                
                return progress;
            }
            catch (Exception e)
            {
                FCoreUtil.Error(String.Format("FQuest.GetCurrentProgress threw exception: {0}. Rethrowing.", e.Message));
                throw;
            }
        }

        /// <summary>
        /// Each stat requirement whose ValidateQuestProgress returns true fires its own update, so
        /// one call can raise several events. A null stats manager skips them all.
        /// </summary>
        public void ValidateQuestProgress(FStatsManager statsManager)
        {
            try
            {
                if (mRequirements != null)
                {
                    for (int i = 0; i < mRequirements.Count; ++i)
                    {
                        if (mRequirements[i] is FMetaRequirementStats)
                        {
                            FMetaRequirementStats requirement = mRequirements[i] as FMetaRequirementStats;

                            if (requirement != null && statsManager != null)
                            {
                                if (requirement.ValidateQuestProgress(statsManager))
                                {
                                    this.FireStateChangeEvent(FMetaChangeQuest.CreateUpdate(this));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FCoreUtil.Error(String.Format("FQuest.ValidateQuestProgress threw exception: {0}. Rethrowing.", e.Message));
                throw;
            }
        }

        /// <summary>
        /// Sums the goals of the stat requirements. For example, goals of 10 and 5 give 15.
        /// </summary>
        public int GetGoal( bool includeCampaign = false )
        {
            int goal = 0;

            if (mRequirements != null)
            {
                for (int i = 0; i < mRequirements.Count; ++i)
                {
                    if (mRequirements[i] is FMetaRequirementStats)
                    {
                        FMetaRequirementStats requirement = mRequirements[i] as FMetaRequirementStats;

                        if (requirement != null)
                        {
                            goal += requirement.GetGoal();
                        }
                    }
                }
            }

            // The campaign fallback applies only when no stat goal exists. It then uses the
            // campaign's level-set count, which lines up with the levels-won count in
            // GetCurrentProgress.
            if (includeCampaign)
            {
                // Quest is dereferenced without a null check here.
                if (goal == 0 && FCoreUtil.Valid(this.Quest.QuestCampaign) && TangoMeta.FMeta.LevelDefManager != null)
                {
                    var muLevelGroup = TangoMeta.FMeta.LevelDefManager.GetCampaignGroup(this.Quest.QuestCampaign);
                    if (muLevelGroup != null)
                        goal = muLevelGroup.LevelSets.Count;
                }
            }
            return goal;
        }

        /// <summary>
        /// The list is built only once, when it is still null, from deep copies of the template's
        /// requirements. The end-value loop below runs on every call, so a second call with a
        /// manager can set up stat end values on a quest first built with a null manager.
        /// </summary>
        public void InitRequirements(FMetaManager metaManager)
        {
            if (mRequirements == null)
            {
                mRequirements = new List<TangoMeta.FMetaRequirement>();

                // This needs a template, because Quest is read without a null check.
                if (Quest.QuestCompletionRequirement != null && Quest.QuestCompletionRequirement.Count > 0)
                {
                    for (int i = 0; i < Quest.QuestCompletionRequirement.Count; ++i)
                    {
                        FRequirement<TangoMeta.FMetaRequirementData> req = Quest.QuestCompletionRequirement[i];
                        if (req != null)
                        {
                            // Copies that are not FMetaRequirement are dropped from the list.
                            FMetaRequirement req2 = req.CreateDeepCopy() as FMetaRequirement;
                            if (req2 != null)
                            {
                                if (req2 is FMetaRequirementFinishCountDown)
                                {
                                    FMetaRequirementFinishCountDown requirementCountdown = req2 as FMetaRequirementFinishCountDown;
                                    // Countdown requirements get a back-reference to this instance
                                    // so they can reach the quest they belong to.
                                    if (requirementCountdown != null)
                                        requirementCountdown.SetQuest(this);
                                }
                                mRequirements.Add(req2);
                            }
                        }
                    }
                }
            }
            // I need to set the start value and the goal for requirements that have goals
            for (int i = 0; i < mRequirements.Count; ++i)
            {
                if (mRequirements[i] is FMetaRequirementStats)
                {
                    FMetaRequirementStats stats = mRequirements[i] as FMetaRequirementStats;
                    // End values are set up only when a manager is given, using its stats manager.
                    if (stats != null && metaManager != null)
                    {
                        stats.InitEndValue(metaManager.GetStatsManager());
                    }
                }
            }
        }

        /// <summary>
        /// Writes the refresh time, state name, instance ID, creation time and the new flag as
        /// attributes on root. Each stat requirement becomes a Requirement child element with its
        /// name and EndValue, which is what LoadXml reads back.
        /// </summary>
        public void SaveXml(XmlElement root)
        {
            root.AddAttribute("QuestRefreshTime", QuestRefreshTime.ToUniversalTime());
            root.AddAttribute("State", State.ToString());
            root.AddAttribute("QuestInstanceID", QuestInstanceID);
            root.AddAttribute("QuestCreatedOnUTC", QuestCreatedOnUTC);

            if (mRequirements != null)
            {
                for (int i = 0; i < mRequirements.Count; ++i)
                {
                    if (mRequirements[i] is FMetaRequirementStats)
                    {
                        FMetaRequirementStats requirement = mRequirements[i] as FMetaRequirementStats;

                        if (requirement != null)
                        {
                            // A stat requirement with an empty name is saved under "unknown",
                            // which will match no real requirement on load unless one is actually
                            // named that.
                            string key = "unknown";
                            if (!String.IsNullOrEmpty(requirement.Name))
                            {
                                key = requirement.Name;
                            }

                            root.AddChild("Requirement", null, new object[] {
                                "Name", key,
                                "EndValue", requirement.EndValue
                            });
                        }
                    }
                }
            }
            root.AddAttribute("IsNew", IsNew);
        }

        public void LoadXml(XmlElement root)
        {
            this.QuestRefreshTime = root.GetAttrib<DateTime>("QuestRefreshTime", DateTime.MinValue);
            // DateTime.MinValue is kept as the "never set" marker and is not converted to UTC.
            if (QuestRefreshTime > DateTime.MinValue)
            {
                QuestRefreshTime = this.QuestRefreshTime.ToUniversalTime();
            }
            string stateString = root.GetAttrib("State", String.Empty);
            States tempState = States.None;
            // If the attribute is missing or does not parse, the current state is kept.
            if (FEnum.TryParse(stateString, ref tempState))
            {
                this.State = tempState;
            }
            // Missing attributes fall back to the current values, so loading over a fresh quest
            // keeps its defaults.
            this.QuestInstanceID = root.GetAttrib<ulong>("QuestInstanceID", this.QuestInstanceID);
            this.QuestCreatedOnUTC = root.GetAttrib<DateTime>("QuestCreatedOnUTC", this.QuestCreatedOnUTC);
            if (QuestCreatedOnUTC > DateTime.MinValue)
            {
                QuestCreatedOnUTC = this.QuestCreatedOnUTC.ToUniversalTime();
            }

            // Any child element that has a Name attribute is applied, whatever its tag. Its
            // EndValue defaults to 0 and is written to every stat requirement with that name.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement element = node as XmlElement;

                    string key = element.GetAttrib("Name");
                    if (key != null)
                    {
                        int endValue = element.GetAttrib("EndValue", 0);
                        // This needs the requirement list to exist already, for example from
                        // Create, because the loop uses it without a null check.
                        for (int i = 0; i < mRequirements.Count; ++i)
                        {
                            if (mRequirements[i] is FMetaRequirementStats)
                            {
                                FMetaRequirementStats requirement = mRequirements[i] as FMetaRequirementStats;
                                if (requirement != null)
                                {
                                    if (requirement.Name == key)
                                    {
                                        requirement.EndValue = endValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The new flag keeps its current value when the attribute is absent.
            IsNew = root.GetAttrib("IsNew", IsNew);
        }
        #endregion


        // --------------- Helper Functions ----------------
        #region Helper Functions

        protected void FireStateChangeEvent(FMetaChange change)
        {
            // The null check lets the setters run when nothing is subscribed.
            if (this.StateChangeEvent != null)
            {
                this.StateChangeEvent(change);
            }
        }
        #endregion

        // IBinReadWrite implementation.

        public FMetaChange ToChange(FPlayerMeta playerMeta) 
        {
            // The player's last quest pick and abandon times go into the create change. They stay
            // null when no player data is given.
            DateTime? lastQuestPickTime = null;
            DateTime? lastQuestAbandonTime = null;

            if (playerMeta != null)
            {
                lastQuestPickTime = playerMeta.LastQuestPickTime;
                lastQuestAbandonTime = playerMeta.LastQuestAbandonTime;
            }

            return FMetaChangeQuest.CreateCreate(this, lastQuestPickTime, lastQuestAbandonTime);
        } 

        public bool BinRead(FBinReader reader)
        {
            // The fields are read in the order BinWrite writes them. Any field that older versions
            // lack falls back to a default or is left unchanged.
            this.BinaryVersion = reader.ReadUInt();
            this.QuestRefreshTime = reader.ReadDateTime();
            if (QuestRefreshTime > DateTime.MinValue)
            {
                QuestRefreshTime = this.QuestRefreshTime.ToUniversalTime();
            }
            // The state is stored as an int and read back into States, with None as the fallback
            // value passed to the reader.
            State = reader.ReadUnremappedEnumFromInt(States.None);

            if (this.BinaryVersion >= 1)
            {
                QuestInstanceID = reader.ReadUlong();
                QuestCreatedOnUTC = reader.ReadDateTime();
            } 
            else
            {
                // Version 0 data has no instance ID, so the fields are reset to their unassigned
                // markers and AssignQuestInstanceIDAndCreatedOnTime can fill them later.
                QuestInstanceID = 0;
                QuestCreatedOnUTC = DateTime.MinValue;
            }

            // Version 3 and later store stat end values as a dictionary. Older versions store a
            // count followed by name and value pairs. In both cases only stat requirements already
            // in the list and matched by name are updated.
            if (this.BinaryVersion >= 3)
            {
                Dictionary<string, int> requirmentsDict = reader.ReadStringIntDictionary(false);
                for (int i = 0; i < mRequirements.Count; ++i)
                {
                    FMetaRequirementStats requirement = mRequirements[i] as FMetaRequirementStats;
                    if (requirement != null)
                    {
                        int endValue;
                        if (requirmentsDict.TryGetValue(requirement.Name, out endValue))
                        {
                            requirement.EndValue = endValue;
                        }
                    }
                }
            }
            else
            {
                int requirementCount = reader.ReadInt();
                for (int i = 0; i < requirementCount; ++i)
                {
                    string requirementKey = reader.ReadString();
                    int endValue = reader.ReadInt();
                    for (int j = 0; j < mRequirements.Count; ++j)
                    {
                        FMetaRequirementStats requirement = mRequirements[j] as FMetaRequirementStats;
                        if (requirement != null && requirement.Name == requirementKey)
                        {
                            requirement.EndValue = endValue;
                        }
                    }
                }
            }

            // Before version 2 the new flag was not stored, so it keeps its current value.
            if( this.BinaryVersion >= 2 )
                IsNew = reader.ReadBool();

            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            // The layout is always the current version 3: version, refresh time in UTC, state as
            // int, instance ID, creation time, end-value dictionary, new flag.
            writer.Write(cCurrentBinaryVersion);
            writer.Write(this.QuestRefreshTime.ToUniversalTime());
            writer.Write((int)State);
            writer.Write(QuestInstanceID);
            writer.Write(QuestCreatedOnUTC);
            // I save the requirements in their own way so that I can find the ones that are
            // counts and then convert them to a dictionary.
            Dictionary<string, int> dict = new Dictionary<string, int>();
            for (int i = 0; i < mRequirements.Count; ++i)
            {
                FMetaRequirementStats requirement = mRequirements[i] as FMetaRequirementStats;
                if (requirement != null)
                {
                    // Two stat requirements with the same name make Add throw, which stops the
                    // write partway through the output.
                    dict.Add(requirement.Name, requirement.EndValue);
                }
            }
            writer.Write(dict);
            writer.Write(IsNew);
        }
    }
}
