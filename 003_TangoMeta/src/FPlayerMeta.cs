using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using TangoSim;

public partial class FPlayerMeta : IBinReadWrite
{
    public const int cResetInventoryVersion = 23;
    public const int cAddCardsEarnedBinaryVersion = 10;
    public const int cAddGemPassBinaryVersion = 11;
    public const int cAddDirectBuyCardCooldown = 12;
    public const int cAddCurrentVanityCrystal = 13;
    public const int cAddRewardVideoCooldown = 14;
    public const int cAddRewardVideoData = 15;
    public const int cAddInkResource = 16;
    public const int cAddTeachingFlowGemsAndInkFlags = 17;
    public const int cAddVanityOptionsOwned = 18;
    public const int cAddMigrationStep = 19;
    public const int cAddVanityOptionsTelemetry = 20;
    public const int cAddDailyQuestChanges = 21;
    public const int CurrentVersion = 29;
    public const int cMaxUsernameLength = 24;

    public int MinBuildNumber { get; protected set; }

    /// <summary>
    /// Server Tuned Variables for the player.
    /// </summary>
    public TangoMeta.FServerTunedVariable GetServerTunedVariable(string stvName)
    {
        // Returns null for a name that is not present.
        TangoMeta.FServerTunedVariable stv = null;
        ServerTunedVariables.TryGetValue(stvName, out stv);
        return stv;
    }

    public TangoMeta.FExperimentVariant GetExperimentVariant(string experimentName)
    {
        TangoMeta.FExperimentVariant stv = null;
        ExperimentVariants.TryGetValue(experimentName, out stv);
        return stv;
    }

    public void UpdateServerTunedVariables(Dictionary<string, TangoMeta.FServerTunedVariable> updatedServerTunedVariables)
    {
        // A null dictionary is ignored and keeps the current values. Otherwise the whole
        // dictionary is replaced, not merged, before listeners are told.
        if (updatedServerTunedVariables != null)
        {
            ServerTunedVariables = updatedServerTunedVariables;
            if (ServerTunedVariablesChanged != null)
            {
                ServerTunedVariablesChanged();
            }
        }
    }

    public void UpdateExperimentVariants(Dictionary<string, TangoMeta.FExperimentVariant> updatedExperimentVariants)
    {
        // Same rule as for tuned variables: null is ignored, and anything else replaces the whole
        // set of variants.
        if (updatedExperimentVariants != null)
        {
            ExperimentVariants = updatedExperimentVariants;
            if (ExperimentVariantsChanged != null)
            {
                ExperimentVariantsChanged();
            }
        }
    }


    /// <summary>
    /// This is separate from CurrentVersion and from the cAdd version constants above. Each is its
    /// own counter.
    /// </summary>
    private const uint cCurrentBinaryVersion = 21;
    public uint BinaryVersion { get; protected set; }

    /// <summary>
    /// DataMember Order values set the serialized member order, and the gaps between them are
    /// allowed. Changing an existing Order or name changes what matches stored data.
    /// </summary>
    [DataMember(IsRequired=true, Order=1)]
    private FSimDeckCollection mSimDecks = new FSimDeckCollection();
    public FSimDeckCollection SimDecks { get { return mSimDecks; } }

    [DataMember(IsRequired=true, Order=2)]
    private Dictionary<string, int> mCards = new Dictionary<string, int>(); // DBID, rating
    public Dictionary<string, int> Cards { get { return mCards; } }

    /// <summary>
    /// Has no DataMember attribute, so the data contract serializer does not write it.
    /// </summary>
    private Dictionary<int, int> mCardsEarned = new Dictionary<int, int>();
    public Dictionary<int, int> CardsEarned { get { return mCardsEarned; } }

    [DataMember(IsRequired=true, Order=3)]
    protected Dictionary<string, int> mShards = new Dictionary<string, int>();
    public Dictionary<string, int> Shards { get { return mShards; } }

    [DataMember(IsRequired=false, Order=4)]
    protected Dictionary<int, int> mSeals = new Dictionary<int,int>(); // DBID, Quantity
    public Dictionary<int, int> Seals { get { return mSeals; } }

    [DataMember(IsRequired=false, Order=5)]
    protected Dictionary<int, int> mEggs = new Dictionary<int,int>(); // DBID, Quantity
    public Dictionary<int, int> Eggs { get { return mEggs; } }

    [DataMember(IsRequired=true, Order=6)]
    private List<TangoMeta.FPlayerPack> mPacks = new List<TangoMeta.FPlayerPack>();
    public List<TangoMeta.FPlayerPack> Packs { get { return mPacks; } }

    [DataMember(IsRequired=true, Order=7)]
    protected Dictionary<string, FLevelGroupInfo> mCampaignLevels = new Dictionary<string, FLevelGroupInfo>();
    public Dictionary<string, FLevelGroupInfo> CampaignLevels { get { return mCampaignLevels; } }

    [DataMember(IsRequired=true, Order=9)]
    protected Dictionary<string, FLevelGroupInfo> mChallengeLevels = new Dictionary<string, FLevelGroupInfo>();
    public Dictionary<string, FLevelGroupInfo> ChallengeLevels { get { return mChallengeLevels; } }

    [DataMember(IsRequired=true, Order=17)]
    public FMetaManager MetaManager { get; set; }

    [DataMember(IsRequired=false, Order=22)]
    public FQuests Quests { get; protected set; }

    [DataMember(IsRequired=false, Order=23)]
    public TangoMeta.PlayerFeatures UnlockedPlayerFeatures { get; protected set; }

    [DataMember(IsRequired=false, Order=24)]
    public TangoMeta.FlowProgress ForcedFlowProgress { get; protected set; }

    [DataMember(IsRequired=false, Order=26)]
    public int CraftSlotValue { get; set; }

    /// <summary>
    /// Should client allow this player in development environments to make IAP purchases in a sandbox environment?
    /// </summary>
    protected bool mAllowSandboxIAP = false;

    /// <summary>
    /// Should client ignore deck construction limits for this player
    /// </summary>
    protected bool mIgnoreDeckLimit = false;
    [DataMember(IsRequired=true, Order=27)]
    public bool AllowSandboxIAP
    {
        get
        {
            return mAllowSandboxIAP;
        }
        set
        {
            // The change event is raised only when the value actually changes, so listeners never
            // see a redundant flag. The same pattern guards every flag setter below.
            if (value != this.AllowSandboxIAP)
            {
                this.mAllowSandboxIAP = value;
                this.FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.AllowSandboxIAP, value));
            }
        }
    }
    [DataMember(IsRequired = true, Order = 28)]
    public bool IgnoreDeckLimit
    {
        get
        {
            return mIgnoreDeckLimit;
        }
        set
        {
            if (value != this.IgnoreDeckLimit)
            {
                this.mIgnoreDeckLimit = value;
                this.FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.IgnoreDeckLimit, value));
            }
        }
    }
    public int TotalWins { get; set; }
    /// The number of times a player has logged in and played a game
    public int NumSessions { get; set; }
    /// The number of total level attempts
    public int TotalLevelAttempts { get; set; }
    /// The number of level attempts in the latest session
    public int SessionLevelAttempts { get; set; }
    /// The number of level wins in the latest session
    public int SessionWins { get; set; }
    /// Whether player won their last attempt
    public bool WonLastAttempt { get; set; }
    /// The current level a player is on
    public int CurrentLevel { get; set; }
    /// The last level up a player celebrate
    public int LastLevelUpCelebration { get; set; }
    public TangoMeta.FPlayerPack GetNextAutoOpenPack()
    {
        // Returns null when there are no packs, or when no pack is marked auto-open.
        if (this.mPacks == null)
        {
            return null;
        }

        int packCount = mPacks.Count;
        if (0 == packCount)
        {
            return null;
        }

        for (int i = 0; i < packCount; i++)
        {
            // Returns the first auto-open pack in list order, so the order of Packs decides which
            // pack opens next.
            if (mPacks[i].GetProtoPack().AutoOpen)
            {
                return mPacks[i];
            }
        }

        return null;
    }

    [DataMember(Order = 29)]
    private int mPlayerLevel;
    public int PlayerLevel
    {
        get
        {
            return mPlayerLevel;
        }
        protected set
        {
            // The field is stored before any callback runs, so a handler that reads PlayerLevel
            // sees the new value.
            mPlayerLevel = value;
            // The level callbacks run on every assignment that equals 2 to 6, not only when the
            // level rises. Setting the same level again, or loading a saved level, runs the
            // matching callback again. Levels outside 2 to 6 run none.
            if (value == 2 && OnLevel2 != null) { OnLevel2(); }
            if (value == 3 && OnLevel3 != null) { OnLevel3(); }
            if (value == 4 && OnLevel4 != null) { OnLevel4(); }
            if (value == 5 && OnLevel5 != null) { OnLevel5(); }
            if (value == 6 && OnLevel6 != null) { OnLevel6(); }
        }
    }
    [DataMember(Order = 30)]
    public int NextLevelXp { get; protected set; }

    public int PlayerXpToNextLevel { get { return this.GetPlayerXpToNextLevel(); } }

    [DataMember(Order = 39)]
    public int Mana { get; protected set; }

    [DataMember(Order = 40)]
    public int Dust { get; protected set; }

    [DataMember(Order = 41)]
    public int RankedScore { get; protected set; }

    [DataMember(Order = 42)]
    public uint RankedSeasonID { get; protected set; }

    [DataMember(Order = 43)]
    public DateTime RankedSeasonEndOn { get; set; }

    [DataMember(Order = 64)]
    public ulong MigrationStep { get; protected set; }

    [DataMember (Order = 67)]
    public string UserName {get; set;}

    [DataMember (Order = 68)]
    public int Version {get; protected set;}

    [DataMember(Order = 69)]
    public int Gold { get; protected set; }

    [DataMember(Order = 70)]
    public int Gems { get; protected set; }

    [DataMember(Order = 71)]
    public int Ink { get; protected set; }

    [DataMember(Order = 76)]
    public int PeakScore { get; protected set; }

    [DataMember(Order = 77)]
    public bool ReachedNewRank { get; protected set; }

    [DataMember(Order = 78)]
    public ulong FacebookID { get; set; }

    [DataMember(Order = 79)]
    public int RankedWinStreak { get; protected set; }

    public bool HasLootedFactionDeck(FSimFaction faction)
    {
        if (faction == null)
        {
            return false;
        }
        if (faction.IsTag("Council"))
        {
            return this.HasLootedCouncilStarterDeck;
        }
        else if (faction.IsTag("DarkElf"))
        {
            return this.HasLootedDarkElfStarterDeck;
        }
        else if (faction.IsTag("Warden"))
        {
            return this.HasLootedWardenStarterDeck;
        }
        // A null faction counts as not looted. A faction with none of the three starter tags
        // counts as already looted, so no starter deck is offered for it.
        return true;
    }

    public FProtoRewardCardLevel GetCardRewardAvailable(FProtoRewardCard rewardCard)
    {
        if (rewardCard == null)
        {
            return null;
        }
        FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(rewardCard.ProtoCardDBID);
        if (card == null)
        {
            return null;
        }
        // A card the player does not own is treated as level 0 when choosing the reward tier.
        int playerCardLevel = 0;
        if (this.Cards.ContainsKey(card.Name))
        {
            playerCardLevel = this.Cards[card.Name];
        }
        return rewardCard.GetRewardCardLevel(playerCardLevel);
    }

    public int GetNumRewardCardsReady(TangoMeta.FMetaRequirementData data, int factionID = -1)
    {
        if (TangoMeta.FMeta.MetaCardManager.RewardCards == null)
        {
            return 0;
        }
        int numCardsReady = 0;
        foreach (KeyValuePair<int, FProtoRewardCard> kvp in TangoMeta.FMeta.MetaCardManager.RewardCards)
        {
            FProtoRewardCard rewardCard = kvp.Value;
            if (rewardCard != null)
            {
                // A negative factionID counts reward cards from every faction. A card whose proto
                // is not found is still counted, not filtered out by faction.
                if (factionID >= 0)
                {
                    FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(kvp.Key);
                    if ((card != null) && (factionID != card.FactionID))
                    {
                        continue;
                    }
                }
                FProtoRewardCardLevel rewardCardLevel = this.GetCardRewardAvailable(rewardCard);
                if ((rewardCardLevel != null) && (rewardCardLevel.IsReadyToCollect(data)))
                {
                    numCardsReady++;
                }
            }
        }
        return numCardsReady;
    }

    /// <summary>
    /// Serialized through a getter-only property that returns the same list.
    /// </summary>
    [DataMember(Order = 83)]
    public List<int> VanityOptionsOwned { get { return mVanityOptionsOwned; } }
    protected List<int> mVanityOptionsOwned = new List<int>();

    public Dictionary<int, int> VanityOptions { get { return mVanityOptions; } }
    protected Dictionary<int, int> mVanityOptions = new Dictionary<int, int>();

    public bool GetCardVanityOptionAvailable(TangoMeta.FMetaRequirementData data, FProtoVanityCard vanityCard, int optionDBID)
    {
        if (vanityCard == null)
        {
            return false;
        }
        FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(vanityCard.ProtoCardDBID);
        if (card == null)
        {
            return false;
        }
        bool isVanityCardOptionAvailable = false;
        // True only when the option exists on this vanity card and its requirement is complete for
        // the given data. An unknown proto card gives false before the options are checked.
        foreach (KeyValuePair<int, FProtoVanityCardOption> kvp2 in vanityCard.VanityOptions)
        {
            if (kvp2.Key == optionDBID && kvp2.Value.IsComplete(data))
            {
                isVanityCardOptionAvailable = true;
                break;
            }
        }
        return isVanityCardOptionAvailable;
    }

    public bool GetCardVanityOptionUnlocked(int optionDBID)
    {
        // Returns false on a null or empty list; otherwise it checks membership by option DBID.
        if ((mVanityOptionsOwned != null) && (mVanityOptionsOwned.Count > 0))
        {
            if (mVanityOptionsOwned.Contains(optionDBID))
            {
                return true;
            }
        }
        return false;
    }

    // New player stuff
    protected bool mHasLootedDarkElfStarterDeck = false;
    [DataMember(Order = 108)]
    public bool HasLootedDarkElfStarterDeck
    {
        get
        {
            return mHasLootedDarkElfStarterDeck;
        }
        set
        {
            if (value != HasLootedDarkElfStarterDeck)
            {
                mHasLootedDarkElfStarterDeck = value;
                FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.HasLootedDarkElfStarterDeck, value));
            }
        }
    }
    protected bool mHasLootedWardenStarterDeck = false;
    [DataMember(Order = 109)]
    public bool HasLootedWardenStarterDeck
    {
        get
        {
            return mHasLootedWardenStarterDeck;
        }
        set
        {
            if (value != HasLootedWardenStarterDeck)
            {
                mHasLootedWardenStarterDeck = value;
                FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.HasLootedWardenStarterDeck, value));
            }
        }
    }
    protected bool mHasLootedCouncilStarterDeck = false;
    [DataMember(Order = 110)]
    public bool HasLootedCouncilStarterDeck
    {
        get
        {
            return mHasLootedCouncilStarterDeck;
        }
        set
        {
            if (value != HasLootedCouncilStarterDeck)
            {
                mHasLootedCouncilStarterDeck = value;
                FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.HasLootedCouncilStarterDeck, value));
            }
        }
    }
    protected bool mHasLootedRandomCraftingGems = false;
    [DataMember(Order = 111)]
    public bool HasLootedRandomCraftingGems
    {
        get
        {
            return mHasLootedRandomCraftingGems;
        }
        set
        {
            if (value != HasLootedRandomCraftingGems)
            {
                mHasLootedRandomCraftingGems = value;
                FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.HasLootedRandomCraftingGems, value));
            }
        }
    }
    protected bool mHasLootedRandomCraftingInk = false;
    [DataMember(Order = 112)]
    public bool HasLootedRandomCraftingInk
    {
        get
        {
            return mHasLootedRandomCraftingInk;
        }
        set
        {
            if (value != HasLootedRandomCraftingInk)
            {
                mHasLootedRandomCraftingInk = value;
                FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.HasLootedRandomCraftingInk, value));
            }
        }
    }

    [DataMember(Order = 145)]
    public FRandomSeedQueue RandomSeedQueue { get; protected set; }
    [DataMember(Order = 146)]
    public List<FGameRecord> GameRecords { get; protected set; }
    [DataMember(Order = 154)]
    public Dictionary<string, TangoMeta.FServerTunedVariable> ServerTunedVariables { get; protected set; }
    [DataMember(Order = 155)]
    public Dictionary<string, TangoMeta.FExperimentVariant> ExperimentVariants { get; protected set; }
    [DataMember(Order = 156)]
    public Dictionary<string, DateTime> RewardChestCooldown { get; protected set; }
    [DataMember(Order = 157)]
    public Dictionary<string, DateTime> PunchCardChestLastPunchTime { get; protected set; }
    [DataMember(Order = 158)]
    public Dictionary<string, int> PunchCardChestLastPunchLevel { get; protected set; }
    [DataMember(Order = 159)]
    public DateTime StarterPackExpiration { get; protected set; }
    [DataMember(Order = 160)]
    public DateTime GoldTrickleDate { get; protected set; }
    [DataMember(Order = 161)]
    public int GoldTrickleDailyPayout { get; protected set; }
    [DataMember(Order = 162)]
    public int DuelChestDBID { get; protected set; }
    [DataMember(Order = 163)]
    public int DuelChestPoints { get; protected set; }
    [DataMember(IsRequired = false, Order = 164)]
    public int NumNewCardsNotViewed { get; protected set; }
    [DataMember(Order = 165)]
    public DateTime DuelChestCooldown { get; protected set; }
    [DataMember(Order = 166)]
    public DateTime LastQuestPickTime { get; set; }
    [DataMember(Order = 167)]
    public DateTime LastQuestAbandonTime { get; set; }

    public bool CanAbandonQuestAtTime(DateTime utcNow)
    {
        // A player who has never abandoned a quest may always abandon one.
        if (LastQuestAbandonTime == DateTime.MinValue)
        {
            return true;
        }
        // Only the date part is compared, so abandoning is allowed once per calendar day. The time
        // of day does not matter, and a later abandon on the same date is refused.
        DateTime areEq = LastQuestAbandonTime.Date;
        DateTime utcDate = utcNow.Date;
        return (utcDate > areEq); // hasn't been abandoned today
    }


    protected bool mFTUEDone;
    [DataMember(Order = 172)]
    public bool FTUEDone {
        get {
            return mFTUEDone;
        }
        set {
            // Setting the same value is ignored, so OnFTUEIntroCompleted and the change event fire
            // only on a real change. The intro callback runs only on the change to true.
            if (value == FTUEDone) { return; }
            mFTUEDone = value;
            if (value && OnFTUEIntroCompleted != null)
            {
                // The intro callback runs before the state change event is raised.
                OnFTUEIntroCompleted();
            }
            this.FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.FTUEDone, value));
        }
    }

    public int HowManyQuestsCanBePickedAtTime(DateTime utcNow)
    {
        // A player who has never picked a quest gets the full allowance at once, not an amount
        // based on elapsed days.
        if (LastQuestPickTime == DateTime.MinValue)
        {
            return FQuestManager.MaxActiveNonWelcomeWeekQuests;
        }
        var lastQPickDate = LastQuestPickTime.Date;
        var utcDate = utcNow.Date;
        if (utcDate > lastQPickDate)
        {
            // Counts whole calendar days between the two UTC dates, capped at the quest maximum.
            // For example, a last pick on day 1 and now on day 4 gives 3 days, so up to 3 quests,
            // or the cap if that is lower. Picking again on the same date returns 0.
            int daysDiff = (utcDate - lastQPickDate).Days;
            return Math.Min(daysDiff, FQuestManager.MaxActiveNonWelcomeWeekQuests);
        }
        return 0;
    }

    [DataMember(IsRequired = false, Order = 191)]
	public int TotalPrizeCratesOpened { get; set; }

    [DataMember(IsRequired = false, Order = 192)]
    public TangoMeta.FGemPass GemPass { get; protected set; }

    /// <summary>
    /// Upper bound for CurrentArenaLevel. The setter shown here does not enforce it.
    /// </summary>
    public const int cMaxArenaLevels = 5;

    [DataMember(IsRequired = true, Order = 206)]
    public int CurrentArenaLevel { get; set; }

    [DataMember(IsRequired = false, Order = 213)]
    public DateTime SessionStartDateTime { get; set; }

    [DataMember(IsRequired = false, Order = 214)]
    public DateTime SessionSavedDateTime { get; set; }

    [DataMember(IsRequired = false, Order = 215)]
    public DateTime LastLoginGiftTime { get; set; }

    // Total amount of gold player has aquired.
    [DataMember(Order = 228)]
    public int TotalGoldAcquired { get; protected set; }

    //Date the account was created
    [DataMember(Order = 238)]
    public DateTime CreatedUtc { get; protected set; }

    public string UserFriendlyName { get{ return GetUserFriendlyName(this.UserName); }}
    public string UserFullName { get{ return this.UserName; }} //AKA, the raw username, as is.
    /// <summary>
    /// username without the Guid extention.
    /// </summary>
    /// <param name="userFullOrFriendlyName"></param>
    /// <returns></returns>
    public static string GetUserFriendlyName(string userFullOrFriendlyName)
    {
        // A null name passes through as null, so UserFriendlyName is null while UserName is unset.
        if (userFullOrFriendlyName == null)
        {
            return null;
        }
        // Splits at the last '#', so a name that itself contains '#' keeps everything before the
        // final one. For example, "a#b#c" becomes "a#b". A name with no '#' is returned unchanged.
        int guidIndex = userFullOrFriendlyName.LastIndexOf('#');
        if (guidIndex >= 0)
        {
            return userFullOrFriendlyName.Remove(guidIndex);
        }
        return userFullOrFriendlyName;
    }

    protected event System.Action<int, int> mNewCardEvent;
    protected event System.Action mNewThingsChangedEvent;
    protected event System.Action<string, int> mRemoveCardEvent;
    protected event System.Action<int, int> mNewShardEvent;
    protected event System.Action<int, int> mSealChangedEvent;
    protected event System.Action<int, int> mNewEggEvent;
    protected event System.Action mFusionStationChangedEvent;
    protected event System.Action mCraftingStationChangedEvent;
    /// <summary>
    /// Listeners receive each change as an FMetaChange.
    /// </summary>
    protected event System.Action<FMetaChange> StateChangeEvent;
    public System.Action StateModifiedEvent;
    protected System.Action GoldChangedEvent;
    /// <summary>
    /// Called when the Rank changes.
    /// </summary>
    protected System.Action RankChangedEvent;
    protected System.Action GemsChangedEvent;
    protected System.Action InkChangedEvent;
    protected System.Action<string> AvatarUnlockedEvent;
    protected System.Action<string> AvatarChangedEvent;
    protected System.Action<string> TauntUnlockedEvent;
    protected System.Action<string> TauntChangedEvent;

    protected System.Action<int> VanityCrystalUnlockedEvent;
    protected System.Action<int> VanityCrystalChangedEvent;
    protected System.Action<int> VanityOptionsOwnedUnlockedEvent;
    public int CurrentVanityCrystalDBID;
    public bool IsRegistered { get; set; }
    public bool NeedsPersist { get; protected set; }
    public bool HaveLoadedState { get; set; }
    public System.EventHandler<PlayerXpChangedEvent> XpChangedEvent;
    protected System.Action ManaChangedEvent;
    public List<FMetaChange> SpecialRewards = new List<FMetaChange>();
    /// <summary>
    /// Each registered list collects changes as they are raised. A HashSet keyed by list reference
    /// lets several recorders run at once without adding the same list twice.
    /// </summary>
    protected HashSet<List<FMetaChange>> mStateChangeRecorders = new HashSet<List<FMetaChange>>();
    protected bool mEmitStateChangeEvents = true;
    protected bool mRecordNewThings = true;
    public TangoMeta.FNewThingCollection NewThingCollection = new TangoMeta.FNewThingCollection();
    protected System.Action<string, string, string> mCampaignLevelUnlockedEvent;
    protected System.Action<string, string, string> mChallengeLevelUnlockedEvent;
    protected System.Action<TangoMeta.PlayerFeatures> mFeatureUnlockedEvent;
    protected System.Action ExperimentVariantsChanged;
    protected System.Action ServerTunedVariablesChanged;
    protected System.Action<TangoSim.FPublicLogEntry> mPublicLogEvent;

    [DataMember(Order = 271)]
    public List<int> UnlockedVanityCrystals = new List<int>();

    [DataMember(Order = 301)]
    public DateTime UtcNow { get; set; }

    [DataMember(Order = 315)]
    public List<string> UnlockedAvatars = new List<string>();
    
    [DataMember(Order = 316)]
    public string CurrentAvatar = string.Empty;

    [DataMember(Order = 317)]
    protected int mNewThingVersion;

    [DataMember(Order = 319)]
    protected int mCurLevel;

    [DataMember(Order = 335)]
    public Dictionary<string, FFusionStation> OwnedFusionStations = new Dictionary<string, FFusionStation>();

    [DataMember(Order = 340)]
    public Dictionary<string, FCraftingStation> OwnedCraftingStations = new Dictionary<string, FCraftingStation>();

    [DataMember(Order = 342)]
    public List<string> UnlockedTaunts = new List<string>();

    [DataMember(Order = 343)]
    public Dictionary<string, FRewardVideoPlacementData> RewardVideoData { get; protected set; }

    public bool IsPlayerFeatureUnlocked(TangoMeta.PlayerFeatures feature)
    {
        // True if any bit of the given feature is unlocked. Passing None always gives false.
        if ((UnlockedPlayerFeatures & feature) == TangoMeta.PlayerFeatures.None)
        {
            return false;
        }
        return true;
    }

    public void CompleteForcedFlowProgress(TangoMeta.FlowProgress progress)
    {
        // None is ignored, so no empty completion event is raised. Other values are OR'ed in, so
        // completing a flow that is already complete still raises the event.
        if (progress != TangoMeta.FlowProgress.None)
        {
            ForcedFlowProgress |= progress;
            this.FireStateChangeEvent(new TangoMeta.FMetaChangeFlowProgress(MetaChangeVerb.CompleteFlow, progress));
        }
    }

    public bool IsFlowProgressComplete(TangoMeta.FlowProgress flow)
    {
        // True if any bit of the given flow is complete. Passing None always gives false.
        return ((this.ForcedFlowProgress & flow) != 0);
    }

    public bool HasValidDeck()
    {
        // A deck is valid only if it exists, is full, and its faction DBID resolves to a known
        // faction.
        TangoSim.FSimDeck deck = GetCurrentSimDeck();
        if (deck == null)
        {
            return false;
        }
        if (!deck.GetIsDeckFull())
        {
            return false;
        }
        FSimFaction faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);
        if (faction == null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The collections and the date fields start empty or at MinValue, so the quest pick and
    /// abandon checks treat a new player as never having acted.
    /// </summary>
    public FPlayerMeta()
    {
        ServerTunedVariables = new Dictionary<string, TangoMeta.FServerTunedVariable>();
        ExperimentVariants = new Dictionary<string, TangoMeta.FExperimentVariant>();
        GameRecords = new List<FGameRecord>();
        RewardChestCooldown = new Dictionary<string, DateTime>();
        RewardVideoData = new Dictionary<string, FRewardVideoPlacementData>();
        PunchCardChestLastPunchTime = new Dictionary<string, DateTime>();
        PunchCardChestLastPunchLevel = new Dictionary<string, int>();
        StarterPackExpiration = DateTime.MinValue;
        GoldTrickleDate = DateTime.MinValue;
        GoldTrickleDailyPayout = 0;
        // -1 means no duel chest is assigned.
        DuelChestDBID = -1;
        DuelChestPoints = 0;
        DuelChestCooldown = DateTime.MinValue;
        LastQuestPickTime = DateTime.MinValue;
        LastQuestAbandonTime = DateTime.MinValue;
        RandomSeedQueue = new FRandomSeedQueue();
        Quests = new FQuests();
        GemPass = new TangoMeta.FGemPass();
        // -1 means no minimum build is set.
        MinBuildNumber = -1;
    }
}
