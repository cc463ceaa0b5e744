using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Text.RegularExpressions;
using TangoMeta;
using TangoSim;

#if XDEPLOY
using FCoreDeployDefines = static_D_DEPLOY;
#else
using FCoreDeployDefines = static_D_DEBUG;
#endif

#if WINDOWS_PHONE || PS3 || SILVERLIGHT
#endif

public partial class FPlayerMeta : IBinReadWrite
{
    public bool GetRewardVideoStatus(string _placementName, DateTime utcNow,
    out bool isUnlocked, out bool canClaim, out int claimsRemainingToday,
    out DateTime nextClaimAvailable)
    {
        isUnlocked = IsPlayerFeatureUnlocked(PlayerFeatures.IronSource);
        canClaim = false;
        claimsRemainingToday = 0;
        nextClaimAvailable = DateTime.MinValue;

        bool isValid = false;

        if (string.IsNullOrEmpty(_placementName))
        {
            return isValid;
        }

        FGameVariables gameVariables = FMeta.GameVariables;
        if (gameVariables == null)
        {
            return isValid;
        }

        FRewardVideoVariables rewardVideoVariables = gameVariables.GetRewardVideoVariablesForPlacement(_placementName);
        if (rewardVideoVariables == null)
        {
            return isValid;
        }

        isValid = true;

        FRewardVideoPlacementData placementData;
        if (!RewardVideoData.TryGetValue(_placementName, out placementData))
        {
            placementData = null;
        }

        int maxDailyRewards = rewardVideoVariables.MaxDailyRewards;
        int lastDayRewardCount = 0;
        DateTime lastRewardTime = DateTime.MinValue;
        DateTime cooldownExpiration = DateTime.MinValue;
        if (placementData != null)
        {
            lastDayRewardCount = placementData.LastDayRewardCount;
            lastRewardTime = placementData.LastRewardTime;
            cooldownExpiration = placementData.CooldownExpiration;
        }
        else
        {
            canClaim = true;
            claimsRemainingToday = maxDailyRewards;
            nextClaimAvailable = utcNow;
            return isValid;
        }

        DateTime currentDay = utcNow.Date;
        DateTime lastRewardDay = lastRewardTime.Date;
        if (currentDay < lastRewardDay)
        {
            canClaim = false;
            claimsRemainingToday = 0;
            nextClaimAvailable = cooldownExpiration;
            return isValid;
        }

        if (currentDay == lastRewardDay)
        {
            DateTime tomorrow = currentDay.AddDays(1.0);
            claimsRemainingToday = Math.Max(maxDailyRewards - lastDayRewardCount, 0);
            if (claimsRemainingToday > 0)
            {
                nextClaimAvailable = cooldownExpiration;
            }
            else
            {
                nextClaimAvailable = cooldownExpiration > tomorrow ? cooldownExpiration : tomorrow;
            }
            canClaim = utcNow >= nextClaimAvailable;
        }
        else
        {
            canClaim = utcNow >= cooldownExpiration;
            claimsRemainingToday = maxDailyRewards;
            nextClaimAvailable = cooldownExpiration;
        }

        return isValid;
    }

    public void SetRewardVideoPlacementData(string _placementName, DateTime _cooldownExpiration, DateTime _lastRewardTime, int _lastDayRewardCount)
    {
        if (string.IsNullOrEmpty(_placementName))
        {
            return;
        }

        FRewardVideoPlacementData newData = new FRewardVideoPlacementData(_placementName,_cooldownExpiration,_lastRewardTime, _lastDayRewardCount);

        if (RewardVideoData.ContainsKey(_placementName))
        {
            RewardVideoData[_placementName] = newData;
            FireStateChangeEvent(FMetaChangeRewardVideo.CreateSet(_placementName, _cooldownExpiration, _lastRewardTime, _lastDayRewardCount));
        }
        else
        {
            RewardVideoData.Add(_placementName, newData);
            FireStateChangeEvent(FMetaChangeRewardVideo.CreateSet(_placementName, _cooldownExpiration, _lastRewardTime, _lastDayRewardCount));
        }
    }

    /// <summary>
    /// Gets the reward video data for a specific placement.
    /// </summary>
    /// <param name="_placementName">The reward video placement identifier.</param>
    /// <returns>The placement data, or null if there is none.</returns>
    public FRewardVideoPlacementData GetRewardVideoPlacementData(string _placementName)
    {
        if (string.IsNullOrEmpty(_placementName))
        {
            return null;
        }

        FRewardVideoPlacementData placementData;
        if (!RewardVideoData.TryGetValue(_placementName, out placementData))
        {
            placementData = null;
        }

        return placementData;
    }

    public void AddTauntUnlockedEvent(System.Action<string> action)
    {
        TauntUnlockedEvent -= action;
        TauntUnlockedEvent += action;
    }

    public void RemoveTauntUnlockedEvent(System.Action<string> action)
    {
        TauntUnlockedEvent -= action;
    }

    /// <summary>
    /// Add a unlocked taunt ID to the list of unlocked taunts.
    /// </summary>
    /// <param name="dbid">The ID of the taunt to add.</param>
    public void UnlockTaunt(int dbid)
    {
        FMetaProtoTaunt protoTaunt = FMeta.TauntManager.GetProtoTaunt(dbid);
        if (protoTaunt != null)
        {
            UnlockTaunt(protoTaunt.Name);
        }
    }

    /// <summary>
    /// Add a unlocked taunt unlocked to the list of unlocked taunts.
    /// </summary>
    /// <param name="tauntName"></param>
    public void UnlockTaunt(string tauntName)
    {
        var tauntUnlocked = !UnlockedTaunts.Contains(tauntName);

        if (tauntUnlocked)
        {
            UnlockedTaunts.Add(tauntName);

            if (TauntUnlockedEvent != null)
                TauntUnlockedEvent(tauntName);

            FireStateChangeEvent(FMetaChangeTaunt.CreateUnlock(tauntName));
        }
    }

    public void AddTauntChangedEvent(System.Action<string> action)
    {
        TauntChangedEvent -= action;
        TauntChangedEvent += action;
    }

    public void RemoveTauntChangedEvent(System.Action<string> action)
    {
        TauntChangedEvent -= action;
    }

    /// <summary>
    /// Gets the current Taunt of the specified category
    /// </summary>
    /// <param name="categoryID">the ID of the category to get the current taunt of</param>
    /// <returns>The current taunt</returns>
    public FMetaProtoTaunt GetCurrentTaunt(int categoryID)
    {
        string category = FMeta.TauntManager.GetCategoryName(categoryID);
        return FMeta.TauntManager.GetProtoTaunt(category + "Default");
    }

    /// <summary>
    /// Gets the current Taunt of the specified category
    /// </summary>
    /// <param name="category">the category to get the current taunt of</param>
    /// <returns>The current taunt</returns>
    public FMetaProtoTaunt GetCurrentTaunt(string category)
    {
        return FMeta.TauntManager.GetProtoTaunt(category + "Default");
    }

    public FSimDeck GetSimDeck(string name)
    {
        if (SimDecks != null)
        {
            var deck = SimDecks.GetDeck(name);
            if (deck != null)
                return deck;
        }

        return null;
    }

    public FSimDeck GetCurrentSimDeck()
    {
        if (SimDecks == null)
            return null;

        FSimDeck deck = SimDecks.GetCurrentDeck();
        if (deck != null)
            return deck;

        return null;
    }

    public bool UsingDefaultCouncilDeck()
    {
        if (SimDecks == null)
            return false;

        var currentDeck = SimDecks.GetCurrentDeck();
        if (currentDeck == null)
            return false;

        if (FSim.DefaultSimDecks == null)
            return false;

        var startingDeck = FSim.DefaultSimDecks.GetDeck("Starting Deck");
        if (startingDeck == null)
            return false;

        return currentDeck.HasSameCardsAs(startingDeck);
    }

    /// <summary>
    /// Adds a new deck to the SimDeckCollection.
    /// </summary>
    /// <param name="deckGuid">The GUID of the deck to create.</param>
    /// <param name="deckName">The name of the deck.</param>
    /// <param name="factionID">The ID of the faction of the deck.</param>
    /// <param name="makeCurrent">If true, the deck will be set to current deck. If false, the deck will be
    /// added to the collection but not made the current deck.</param>
    /// <returns>True if the deck was successfully added to the collection, false if not.</returns>
    public bool AddDeck(ulong deckGuid, string deckName, int factionID, bool makeCurrent)
    {
        bool success = SimDecks.AddDeck(deckGuid, deckName, factionID, makeCurrent);

        if (success)
        {
            var session = MetaManager.GetSession();
            if (session != null)
                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckCreation(session.AccountId,
                    session.SessionToken, deckGuid, factionID, deckName);
        }

        return success;
    }

    /// <summary>
    /// Copies a SimDeck in the player's SimDeckCollection into a new deck, registered
    /// in the SimDeckCollection with the specified GUID and name.
    /// </summary>
    /// <param name="originalDeckName">The name of the original deck to copy.</param>
    /// <param name="deckGuid">The new GUID to register the deck under.</param>
    /// <param name="deckName">The new name of the deck being copied.</param>
    /// <param name="makeCurrent">Whether or not the new copy of the deck should be marked 
    /// as the current/active deck or not.</param>
    /// <returns>The deck instance copied, or null if the deck could not be copied.</returns>
    public FSimDeck CopyDeck(string originalDeckName, ulong deckGuid, string deckName, bool makeCurrent)
    {
        FSimDeck deck = SimDecks.CopyDeck(originalDeckName, deckGuid, deckName, makeCurrent);
        if (deck == null)
        {
            FSimDeck defaultDeck = FSim.DefaultSimDecks.GetDeck(originalDeckName);
            if (defaultDeck != null)
            {
                deck = SimDecks.CopyDeckFromDeck(defaultDeck, deckGuid, deckName, makeCurrent);
            }
        }

        if (deck != null)
        {
            var session = MetaManager.GetSession();
            if (session != null)
                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckCreation(session.AccountId,
                    session.SessionToken, deck.DeckGUID, deck.FactionID, deck.Name);
        }

        return deck;
    }

    public bool CanCreateDeck()
    {
        int numDecks = 0;

        if (SimDecks != null && SimDecks.Decks != null)
            numDecks = SimDecks.Decks.Count;
        if (IgnoreDeckLimit == false && numDecks >= FMeta.GameVariables.MaxPlayerDecks)
            return false;

        return true;
    }

    public void SetCooldown(string chestName, DateTime cooldownTime)
    {
        if (RewardChestCooldown.ContainsKey(chestName))
        {
            RewardChestCooldown[chestName] = cooldownTime;
            FireStateChangeEvent(FMetaChangeRewardCooldown.CreateUpdate(chestName, cooldownTime));
        }
        else
        {
            RewardChestCooldown.Add(chestName, cooldownTime);
            FireStateChangeEvent(FMetaChangeRewardCooldown.CreateCreate(chestName, cooldownTime));
        }
    }

    public DateTime GetCooldown(string chestName)
    {
        DateTime cooldown = DateTime.MinValue;
        if (!RewardChestCooldown.TryGetValue(chestName, out cooldown))
        {
            cooldown = DateTime.MinValue;
        }

        return cooldown;
    }

    public void SetAllRewardChestCooldowns(Dictionary<string, DateTime> cooldowns)
    {
        RewardChestCooldown = cooldowns;
    }

    public void SetStarterPackExpiration(DateTime expirationTime)
    {
        StarterPackExpiration = expirationTime;
        FireStateChangeEvent(FMetaChangeStarterPackExpiration.CreateSet(expirationTime));
    }

    public DateTime GetStarterPackExpiration()
    {
        return StarterPackExpiration;
    }

    public DateTime GetGoldTrickleDate()
    {
        return GoldTrickleDate;
    }

    public int GetGoldTrickleDailyPayout()
    {
        return GoldTrickleDailyPayout;
    }

    public void SetWinStreakGoldTrickle(DateTime goldTrickleDate, bool isGivingGold, 
        int winStreak, int goldReward, int dailyPayout)
    {
        GoldTrickleDate = goldTrickleDate;
        GoldTrickleDailyPayout = dailyPayout;
        FireStateChangeEvent(FMetaChangeWinStreakGoldTrickle.CreateSet(goldTrickleDate, isGivingGold, winStreak, goldReward, dailyPayout));
    }

    public int GetDuelChestDBID()
    {
        return DuelChestDBID;
    }

    public int GetDuelChestPoints()
    {
        return DuelChestPoints;
    }

    public DateTime GetDuelChestCooldown()
    {
        return DuelChestCooldown;
    }

    public FMetaChangeDuelChest SetDuelChest(int newDuelChestDBID, 
        int newDuelChestPoints, DateTime newDuelChestCooldown,
        int crystalPoints, int clamepedCrystalPoints,
        int bonusPoints, int clampedBonusPoints)
    {
        DuelChestDBID = newDuelChestDBID;
        DuelChestPoints = newDuelChestPoints;
        DuelChestCooldown = newDuelChestCooldown;

        FMetaChangeDuelChest change = FMetaChangeDuelChest.CreateSet(newDuelChestDBID,
            newDuelChestPoints, newDuelChestCooldown, crystalPoints, clamepedCrystalPoints,
            bonusPoints, clampedBonusPoints);

        FireStateChangeEvent(change);

        return change;
    }

    public void AddDuelChestPoints(int amount)
    {
        var rcMgr = FMeta.RewardChestManager;
        if (rcMgr == null)
            return;

        var chest = rcMgr.GetDuelChestByDBID(DuelChestDBID);
        if (chest == null)
            return;

        var max = chest.Capacity;
        if (max <= 0)
            return;

        var newPoints = DuelChestPoints;
        newPoints += amount;

        var newDuelChestCooldown = new DateTime(DuelChestCooldown.Ticks, DateTimeKind.Utc);

        SetDuelChest(DuelChestDBID, newPoints,
            newDuelChestCooldown, 0, 0, 0, 0);
    }

    public bool PickNewDuelChest(string name, DateTime newCooldown)
    {
        var rcMgr = FMeta.RewardChestManager;
        if (rcMgr == null)
            return false;

        var chest = rcMgr.GetDuelChestByName(name);
        if (chest == null)
            return false;

        SetDuelChest(chest.DBID, 0, newCooldown, 0, 0, 0, 0);

        return true;
    }

    public void SkipDuelChestCooldown()
    {
        SetDuelChest(DuelChestDBID, DuelChestPoints, DateTime.MinValue, 0, 0, 0, 0);
    }

    public int GetDuelChestFastForwardGemCost(int ffSeconds)
    {
        if (ffSeconds <= 0)
        {
            return 0;
        }

        float gemCostPerMinute = 10000000f;
        if (FMeta.GameVariables != null && FMeta.GameVariables.DuelChestGemsPerMinute > 0)
        {
            gemCostPerMinute = FMeta.GameVariables.DuelChestGemsPerMinute;
        }

        FExperimentVariant ffVariantData = GetExperimentVariant("DuelChestGemSkipCostPerMinute");
        if(ffVariantData != null)
        {
            ffVariantData.GetVariantValue<float>(out gemCostPerMinute, gemCostPerMinute);
        }

        const int c_cooldownDivisor = 60;
        decimal gemPerMinuteDecimal = (decimal)gemCostPerMinute;
        decimal skipCostDecimal = decimal.Ceiling((decimal)ffSeconds / (decimal)c_cooldownDivisor);
        int gemCost = (int)decimal.Ceiling(skipCostDecimal * gemPerMinuteDecimal);
        return gemCost;
    }

    public bool ProtoStationUseable(FProtoCraftingStation protoStation)
    {
        if ( !String.IsNullOrEmpty(protoStation.HideWithExperiment) )
        {
            FExperimentVariant variant = GetExperimentVariant(protoStation.HideWithExperiment);
            if (variant == null)
            {
                return false;
            }
        }

        return true;
    }

    public void SetLastPunchTimeAndLevel(string punchCardChestName, DateTime punchTime, int level)
    {
        FMetaChangePunchCard change;

        if (PunchCardChestLastPunchTime.ContainsKey(punchCardChestName))
        {
            PunchCardChestLastPunchTime[punchCardChestName] = punchTime;
            change = FMetaChangePunchCard.CreateUpdate(punchCardChestName, punchTime, level);
        }
        else
        {
            PunchCardChestLastPunchTime.Add(punchCardChestName, punchTime);
            change = FMetaChangePunchCard.CreateCreate(punchCardChestName, punchTime, level);
        }

        if (PunchCardChestLastPunchLevel.ContainsKey(punchCardChestName))
        {
            PunchCardChestLastPunchLevel[punchCardChestName] = level;
        }
        else
        {
            PunchCardChestLastPunchLevel.Add(punchCardChestName, level);
        }

        FireStateChangeEvent(change);
    }

    public DateTime GetLastPunchTime(string punchCardChestName)
    {
        DateTime cooldown = DateTime.MinValue;
        if (!PunchCardChestLastPunchTime.TryGetValue(punchCardChestName, out cooldown))
        {
            cooldown = DateTime.MinValue;
        }

        return cooldown;
    }

    public int GetLastPunchLevel(string punchCardChestName)
    {
        int level = 0;
        if (!PunchCardChestLastPunchLevel.TryGetValue(punchCardChestName, out level))
        {
            level = 0;
        }

        return level;
    }

    public bool IsPunchCardComplete(string punchCardChestName)
    {
        int lastPunchLevel = GetLastPunchLevel(punchCardChestName);
        return (lastPunchLevel == 7);
    }

    public int GetNextPunchLevel(string punchCardChestName)
    {
        int lastPunchLevel = GetLastPunchLevel(punchCardChestName);
        int nextPunchLevel = lastPunchLevel + 1;
        if (nextPunchLevel > 7)
        {
            nextPunchLevel = 1;
        }
        return nextPunchLevel;
    }

    /// <summary>
    /// Adds a game to the player history
    /// </summary>
    /// <param name="gr">The game record to add to the player's history.</param>
    public void AddGameRecord(FGameRecord gr)
    {
        if (GameRecords != null)
            GameRecords.Add(gr);
    }

    protected void SaveGameRecords(XmlElement root)
    {
        XmlElement recordCollection = root.AddChild("GameRecords");
        for (int i = 0; i < GameRecords.Count; i++)
        {
            GameRecords[i].SaveXml(recordCollection);
        }
    }

    protected void LoadGameRecords(XmlElement root)
    {
        XmlElement recordRoot = root.GetChild("GameRecords");
        if (recordRoot == null)
            return;

        foreach (XmlNode node in recordRoot.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement nextRecord = node as XmlElement;

                if (node.Name == "GameRecord")
                {
                    FGameRecord gr = new FGameRecord();
                    if (!gr.LoadXml(nextRecord))
                    {
                        FCoreUtil.Log("Error loading Game Record.");
                        continue;
                    }

                    GameRecords.Add(gr);
                }
            }
        }
    }

    public bool HasGameDataForMap(string mapName)
    {
        if (GameRecords == null)
            return false;

        for (int i = 0; i < GameRecords.Count; i++)
        {
            if (GameRecords[i].Level == mapName)
                return true;
        }

        return false;
    }

    public List<FGameRecord> GetGameDataForMap(string mapName)
    {
        if (GameRecords == null)
            return null;

        List<FGameRecord> results = new List<FGameRecord>();
        for (int i = 0; i < GameRecords.Count; i++)
        {
            if (GameRecords[i].Level == mapName)
                results.Add(GameRecords[i]);
        }

        return results;
    }

    /// <summary>
    /// Checks if a string is a valid username
    /// </summary>
    public static bool IsValidUsername(string username, out string errOutput)
    {
        if (username.Trim().Length == 0)
        {
            errOutput = "Persona.Nick.Error.OnlyWhiteSpace";
            return false;
        }
        else if (!FCoreUtil.IsAlphanumericOrWhitespace(username))
        {
            errOutput = "Persona.Nick.Error.SpecialCharacters";
            return false;
        }
        else if (username.Length > cMaxUsernameLength)
        {
            errOutput = "Persona.Nick.Error.TooLong";
            return false;
        }
        else if (ConsecutiveWhitespaceRegex.IsMatch(username))
        {
            errOutput = "Persona.Nick.Error.ConsecutiveWhiteSpace";
            return false;
        }

        errOutput = "";
        return true;
    }

    /// <summary>
    /// Sets the min build number for player login. 
    /// If the current build number is less than the passed in build number, player can not login.
    /// </summary>
    /// <param name="minBuildNumber">The minimum build number required to login. 
    /// If minBuildNumber is not greater than the stored minimum build number, it is ignored.</param>
    public void SetMinBuildNumber(int minBuildNumber)
    {
        if (minBuildNumber > MinBuildNumber)
        {
            MinBuildNumber = minBuildNumber;
            FireStateChangeEvent(FMetaChangeInternal.CreateSet(MetaChangeInternalField.MinBuildNumber, minBuildNumber));
        }
    }

    public void SetUserName(string username)
    {
        if (username == null)
            return;
        else if (username == UserName)
            return;

        UserName = username;
    }

    /// <summary>
    /// Earn rank points. 
    /// </summary>
    /// <param name="delta">Amount to change ranked score</param>
    /// <param name="bonus">Bonus amount to change ranked score</param> 
    public void EarnRankedScore(int delta, int bonus, uint seasonID, int streakDelta)
    {
        if (RankedSeasonID < seasonID)
        {
            SetRankedScore((int)FMeta.RankedScoreReset(RankedScore), seasonID);
        }

        if (RankedSeasonID > seasonID)
        {
            return;
        }

        if (RankedScore > 2000)
        {
            RankedScore = 2000;
        }

        RankedScore += delta;
        
        var currentPeakRank = FMeta.GetRank(PeakScore);
        var currentRank = FMeta.GetRank(RankedScore);
        ReachedNewRank = (currentRank < currentPeakRank);

        if (RankedScore > PeakScore)
        {
            PeakScore = RankedScore;
        }

        if (RankedScore < 0)
        {
            RankedScore = 0;
        }

        if (streakDelta < 0)
        {
            RankedWinStreak = 0;
        }
        else if (streakDelta > 0)
        {
            RankedWinStreak += 1;
        }

        FireStateChangeEvent(new FMetaChangeRankedScore(MetaChangeVerb.AddRankedScore, seasonID, bonus, streakDelta, delta));

        if (RankChangedEvent != null)
            RankChangedEvent();
    }

    public void SetRankedScore(int score, uint seasonID)
    {
        bool changeRank = true;

        RankedScore = score;
        RankedSeasonID = seasonID;
        PeakScore = 0;

        if (changeRank)
        {
            FireStateChangeEvent(new FMetaChangeRankedScore(MetaChangeVerb.SetRankedScore, seasonID, 0, 0, score));
        }

        if (RankChangedEvent != null)
            RankChangedEvent();
    }

    public void SetRankedWinStreak(int streak)
    {
        // Do not do anything to meta change to recvoer from desync.
        RankedWinStreak = streak;
    }

    public void SetRankedPeakScore(int peak)
    {
        // Do not do anything to meta change to recvoer from desync.
        PeakScore = peak;
    }

    /// <summary>
    /// Sets the migration step and fires a meta change to syncronize across devices
    /// </summary>
    /// <param name="step">The new migration step of the user</param>
    public void SetMigrationStep(ulong step)
    {
        MigrationStep = step;

        //Dispatch
        this.FireStateChangeEvent(new FMetaChangeMigrationStep(MetaChangeVerb.SetMigrationStep, step));
    }

    public bool HasExpiredGemPass()
    {
        bool playerHasExpiredGemPass = (GemPass != null && 
            GemPass.StartTime != DateTime.MinValue &&
            DateTime.UtcNow > GemPass.StartTime.AddHours(FPlayerMeta.cMaxUsernameLength * GemPass.DayPeriods.Count));
        return playerHasExpiredGemPass;
    }

    public bool HasGemPass()
    {
        if (GemPass != null && GemPass.StartTime != DateTime.MinValue)
        {
            DateTime expirationUtc = GemPass.StartTime.AddHours(FPlayerMeta.cMaxUsernameLength * GemPass.DayPeriods.Count);
            return (DateTime.UtcNow < expirationUtc);
        }
        return false;
    }
    
    public void SetGemPass(uint passDBID, GemPassType passType, 
        DateTime startTime, ulong passID, 
        bool hasShownRepurchaseFlow, List<bool> dayPeriods = null)
    {
        this.GemPass = new FGemPass(passDBID, passID, passType, startTime, hasShownRepurchaseFlow);
        if(dayPeriods != null)
        {
            this.GemPass.DayPeriods = dayPeriods;
        }
    }
    
    public void AddNewGemPass(uint passDBID, GemPassType gemPassType, DateTime startTime, ulong passID)
    {
        SetGemPass(passDBID, gemPassType, startTime, passID, false, null);
        this.FireStateChangeEvent(FMetaChangeGemPass.CreateCreate(gemPassType, startTime, passID));
    }
    
    public void RemoveGemPass()
    {
        SetGemPass(0, GemPassType.None, DateTime.MinValue, 0, false, null);
        this.FireStateChangeEvent(FMetaChangeGemPass.CreateRemove());
    }

    public void EnableRecordNewThings(bool allow)
    {
        mRecordNewThings = allow;
    }

    public void AddNewThingsChangedEvent(Action action)
    {
        mNewThingsChangedEvent -= action;
        mNewThingsChangedEvent += action;
    }

    public void RemoveNewThingsChangedEvent(Action action)
    {
        mNewThingsChangedEvent -= action;
    }

    #region New Campaigns
    public int GetNewCampaignCount()
    {
        if (NewThingCollection == null)
            return 0;

        return CountNewThingsOfCategory(NewThingCategory.Campaign);
    }

    public int GetNewCampaignLevelCount(string campaignName, string difficulty)
    {
        if (NewThingCollection == null)
            return 0;

        int result = 0;

        foreach (ulong itr in NewThingCollection.IterateCategory(NewThingCategory.Campaign))
        {
            var tuple = FMeta.LevelDefManager.GetLevelTuple(Convert.ToInt32(itr));
            if (tuple != null && tuple.Group != null && tuple.Level != null)
            {
                if (tuple.Group.Name == campaignName)
                {
                    if (difficulty == null || tuple.Level.Difficulty == difficulty)
                    {
                        result++;
                    }
                }
            }
        }

        return result;
    }

    public bool HasNewCampaign(string campaignName, string levelSetName, string difficulty)
    {
        FMetaProtoLevel level = FMeta.LevelDefManager.GetCampaignLevel(campaignName, levelSetName, difficulty);
        return IsNewThing(NewThingCategory.Campaign, level.DBID);
    }

    public bool HasNewCampaign()
    {
        return NewThingCollection.HaveOfCategory(NewThingCategory.Campaign);
    }

    public bool HasNewChallenge()
    {
        return NewThingCollection.HaveOfCategory(NewThingCategory.Challenge);
    }

    public int GetNewChallengeCount()
    {
        if (NewThingCollection == null)
            return 0;

        return CountNewThingsOfCategory(NewThingCategory.Challenge);
    }

    protected void SetNewCampaign(int dbid)
    {
        SetNewThing(NewThingCategory.Campaign, (ulong)dbid, true);
    }

    protected void SetNewChallenge(int dbid)
    {
        SetNewThing(NewThingCategory.Challenge, (ulong)dbid, true);
    }

    #endregion

    public int CountNewThingsOfCategory(NewThingCategory cat)
    {
        if (NewThingCollection == null)
            return 0;

        return NewThingCollection.CountOfCategory(cat);
    }
    public int CountNewThingsOfInventoryEntity(MetaChangeEntity entity)
    {
        if (NewThingCollection == null)
            return 0;

        return NewThingCollection.CountOfCategoryAndEntity(NewThingCategory.Inventory, entity);
    }

    #region New Challenges
    public bool HasNewChallenge(string challengeName, string levelSetName, string difficulty)
    {
        FMetaProtoLevel level = FMeta.LevelDefManager.GetChallengeLevel(challengeName, levelSetName, difficulty);
        return IsNewThing(NewThingCategory.Challenge, level.DBID);
    }

    public int GetNewChallengeCount(string challengeGroupName)
    {
        if (NewThingCollection == null)
            return 0;

        int result = 0;
        foreach (ulong itr in NewThingCollection.IterateCategory(NewThingCategory.Challenge))
        {
            var tuple = FMeta.LevelDefManager.GetLevelTuple(Convert.ToInt32(itr));
            if (tuple != null && tuple.Group != null)
            {
                if (tuple.Group.Name == challengeGroupName)
                {
                    result++;
                }
            }
        }

        return result;
    }
    #endregion

    public bool HasNewFeature(PlayerFeatures feature)
    {
        return IsNewThing(NewThingCategory.Feature, (ulong)feature);
    }

    protected void SetNewFeature(PlayerFeatures feature)
    {
        SetNewFeature(feature, true);
    }

    protected void SetNewFeature(PlayerFeatures feature, bool isNew)
    {
        SetNewThing(NewThingCategory.Feature, (ulong)feature, isNew);
    }

    public bool HasNewInventory(MetaChangeEntity entity, int dbid)
    {
        ulong gdbid;
        if (!FItemGDBIDHelper.GetGDBID(entity, dbid, out gdbid))
            return false;
        return IsNewThing(NewThingCategory.Inventory,  gdbid);
    }

    protected void SetNewInventory(MetaChangeEntity entity, int dbid)
    {
        ulong gdbid;
        if (!FItemGDBIDHelper.GetGDBID(entity, dbid, out gdbid))
            return;
        SetNewThing(NewThingCategory.Inventory, gdbid, true);
    }

    /// <summary>
    /// Used to check if a given thing is new, which depends on what information is recorded.
    /// </summary>
    public bool IsNewThing(NewThingCategory category, ulong gdbid)
    {
        return NewThingCollection.IsNewThing(category, gdbid);
    }

    /// <summary>
    /// Used to check if a given thing is new, which depends on what information is recorded.
    /// </summary>
    public bool IsNewThing(NewThingCategory category, int id)
    {
        ulong gdbid = Convert.ToUInt64(id);
        return NewThingCollection.IsNewThing(category, gdbid);
    }

    public bool IsNewThing(FNewThing newThing)
    {
        return (newThing != null && NewThingCollection.IsNewThing(newThing.Category, newThing.Value));
    }

    public void ResetNewThings(bool clear = true)
    {
        NewThingCollection.Clear();
    }

    public void UnsetNewThing(FNewThing newThing)
    {
        SetNewThing(newThing.Category, newThing.Value, false);
    }

    protected void SetNewThing(NewThingCategory cat, ulong value, bool isSet, bool force = false)
    {
        // Don't record statistics for the server-side logic system
        if (!mRecordNewThings && !force)
            return;

        mNewThingVersion++;
        var hadNewThing = NewThingCollection.SetNewThing(cat, value, isSet);
        if (hadNewThing)
        {
            if (bn != null)
                bn();

            if (isSet)
            {
                FireStateChangeEvent(FMetaChangeNewThing.CreateSet(cat, value));
            }
            else
            {
                FireStateChangeEvent(FMetaChangeNewThing.CreateUnset(cat, value));
            }
        }
    }

    public void BulkLoadNewThings(List<byte[]> newThings)
    {
        // Blob: [ DefType byte, DbID ulong ]
        var blobLength = 9; // 1 byte for defType, 8 bytes for dbid

        foreach (byte[] blob in newThings)
        {
            if (blob.Length != blobLength)
                continue;

            NewThingCategory cat = (NewThingCategory)blob[0];
            ulong data = BitConverter.ToUInt64(blob, 1);

            NewThingCollection.SetNewThing(cat, data, true);
        }
    }

    #region FMetaChange

    public void StartRecordingMetaChanges(List<FMetaChange> recordDestination)
    {
        if (!mStateChangeRecorders.Contains(recordDestination))
        {
            mStateChangeRecorders.Add(recordDestination);
        }
    }

    public void StopRecordingMetaChanges(List<FMetaChange> recordDestination)
    {
        if (mStateChangeRecorders.Contains(recordDestination))
        {
            mStateChangeRecorders.Remove(recordDestination);
        }
    }

    public List<FMetaChange> RollAndApplyLootTable(FMetaLootTable lootTable, FMetaManager metaManager, FRandom overrideRandom = null)
    {
        List<FMetaChange> outChanges = new List<FMetaChange>();

        IPlayerStats playerStatsReadable = null;
        if (metaManager != null)
            playerStatsReadable = metaManager.GetStatsManager().PlayerStatsReadable;

        FMetaRequirementData reqEvalData = new FMetaRequirementData()
        {
            PlayerMeta = this,
            PlayerStats = playerStatsReadable
        };

        FRandom random = overrideRandom != null ? overrideRandom : metaManager.GetCurrentRandom();
        lootTable.Evaluate(reqEvalData, outChanges, random);
        ApplyMetaChanges(outChanges, metaManager);
        return outChanges;
    }

    public void ApplyMetaChanges(List<FMetaChange> results, FMetaManager metaManager)
    {
        if (results == null)
            return;

        for (int i = 0; i < results.Count; ++i)
        {
            FMetaChange change = results[i];
            if (change.IsComplex())
            {
                ApplyComplexMetaChange(change, metaManager);
            }
            else
            {
                ApplySimpleMetaChange(change);
            }
        }
    }
#endregion
}
