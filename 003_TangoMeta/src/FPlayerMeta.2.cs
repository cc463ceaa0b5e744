using System;
using System.Collections.Generic;

public partial class FPlayerMeta : IBinReadWrite
{
    #region METHODS


    #region Misc

    /// <summary>
    /// Counts copies owned beyond each card's deck limit. For example, 5 copies of a card with
    /// limit 3 contribute 2. Cards with no proto definition are skipped.
    /// </summary>
    public int NumCardsToDust()
    {
        int count = 0;

        foreach (KeyValuePair<string, int> pair in Cards)
        {
            string cardName = pair.Key;
            int numCards = CardsOwned(cardName);
            TangoSim.FSimProtoCard proto = TangoSim.FSimProtoCardManager.GetProtoCard(cardName);

            if (proto != null && numCards > proto.DeckLimit)
            {
                count += (int)(numCards - proto.DeckLimit);
            }
        }

        return count;
    }

    /// <summary>
    /// A slot is checked by resource name when one is set, otherwise by seal rarity. A slot with
    /// neither is ignored, and a recipe with no slots always returns true.
    /// </summary>
    public bool HasMaterialsForRecipe(FProtoRecipe recipe)
    {
        int count;
        foreach (FProtoRecipeSlot recipeSlot in recipe.RecipeSlots)
        {
            if (!String.IsNullOrEmpty(recipeSlot.ResourceName))
            {
                count = GetResourceCount(recipeSlot.ResourceName);
                if (count < recipeSlot.Count)
                {
                    // Returns on the first short slot. Use the overload with slotInfo when every
                    // slot's status is needed.
                    return false;
                }
            }
            else if (recipeSlot.RarityDBID != 0)
            {
                if(SealsOwned((int)recipeSlot.RarityDBID) < recipeSlot.Count)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Checks to see if player has enough leveling materials to satisfy recipe.  Sets bool in info dictionary
    /// to false if player has insufficient materials.  
    /// </summary>
    /// <param name="recipe">Recipe to check</param>
    /// <param name="slotInfo">Dictionary that is set to indicate sufficient/insufficient materials.</param>
    /// <returns></returns>
    public bool HasMaterialsForRecipe(FProtoRecipe recipe, out Dictionary<FProtoRecipeSlot, bool> slotInfo)
    {
        bool hasMaterials = true;
        Dictionary<FProtoRecipeSlot, bool> info = new Dictionary<FProtoRecipeSlot, bool>();

        int count;
        // Unlike the short-circuit overload, this checks every slot so the caller gets a full
        // per-slot result. Slots with no resource name and a zero rarity are left out of the
        // dictionary.
        foreach (FProtoRecipeSlot recipeSlot in recipe.RecipeSlots)
        {
            if (!String.IsNullOrEmpty(recipeSlot.ResourceName))
            {
                count = GetResourceCount(recipeSlot.ResourceName);
                if (count < recipeSlot.Count)
                {
                    hasMaterials = false;
                    // Add throws if the same slot object appears twice in RecipeSlots.
                    info.Add(recipeSlot, false);
                }
                else
                {
                    info.Add(recipeSlot, true);
                }
            }
            else if (recipeSlot.RarityDBID != 0)
            {
                if (SealsOwned((int)recipeSlot.RarityDBID) < recipeSlot.Count)
                {
                    hasMaterials = false;
                    info.Add(recipeSlot, false);
                }
                else
                {
                    info.Add(recipeSlot, true);
                }
            }
        }

        slotInfo = info;
        return hasMaterials;
    }
    #endregion
    #region Seal


    public void AddSealChangedEvent(Action<int, int> d)
    {
        // Removing before adding keeps each handler subscribed at most once, so calling this twice
        // with the same delegate still invokes it only once per change. The same pattern is used
        // by every Add...Event method below.
        bi -= d;
        bi += d;
    }
    public void RemoveSealChangedEvent(Action<int, int> d)
    {
        bi -= d;
    }

    public bool RemoveSeal(int rarityDBID, int quantity = -1) // -1 to delete completely
    {
        int count;
        if (mSeals.TryGetValue(rarityDBID, out count))
        {
            MetaChangeVerb verb = 0;
            // A quantity of -1, or one equal to the owned count, removes the entry entirely so no
            // zero-count key is left. Asking for more than is owned removes nothing and returns
            // false.
            if (quantity == -1 || count == quantity)
            {
                verb = MetaChangeVerb.Delete;
                mSeals.Remove(rarityDBID);
            }
            else if (count > quantity)
            {
                verb = MetaChangeVerb.Change;
                mSeals[rarityDBID] -= quantity;
            }
            else
            {
                return false;
            }
            if (verb != 0)
            {
                // The change carries a negative delta, for example removing 3 of 5 seals records
                // -3 and leaves 2. With quantity -1 the delta is +1, because the stored count is
                // not used for it.
                FireStateChangeEvent(new TangoMeta.FMetaChangeSeal(verb, rarityDBID, -quantity, -1));
            }
            if (bi != null)
            {
                // The listener receives the quantity argument as passed, so a full delete with the
                // default argument reports -1 rather than the number removed.
                bi(rarityDBID, quantity);
            }
        }
        else
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// The name is parsed case-insensitively to the MaterialType enum, whose integer value keys the
    /// seal dictionary. An unknown or null name lands in the catch and counts as zero.
    /// </summary>
    public int SealsOwned(string sealRarityName)
    {
        try
        {
            TangoMeta.MaterialType mt = (TangoMeta.MaterialType)Enum.Parse(typeof(TangoMeta.MaterialType), sealRarityName, ignoreCase: true);
            int theInt;
            if (mSeals == null || !mSeals.TryGetValue((int)mt, out theInt))
            {
                theInt = 0;
            }
            return theInt;
        }
        catch (Exception)
        {

        }
        return 0;
    }
    public int SealsOwned(int rarityDBID)
    {
        int theInt;
        // Returns zero both when the dictionary was never created and when the rarity is absent,
        // so callers need no null check.
        if (mSeals == null || !mSeals.TryGetValue(rarityDBID, out theInt))
        {
            theInt = 0;
        }
        return theInt;
    } 
    #endregion

    #region Eggs


    public void AddEgg(int DBID, int quantity = 1)
    {
        MetaChangeVerb verb;

        // An existing entry is incremented and reported as Change, while a new one is reported as
        // Create. Either way the event carries only the added quantity, not the total.
        if (mEggs.ContainsKey(DBID))
        {
            mEggs[DBID] += quantity;
            verb = MetaChangeVerb.Change;
        }
        else
        {
            mEggs.Add(DBID, quantity);
            verb = MetaChangeVerb.Create;
        }

        TangoMeta.FMetaChangeEgg fmc = new TangoMeta.FMetaChangeEgg(verb, DBID, quantity);
        FireStateChangeEvent(fmc);
        if (bj != null)
        {
            bj(DBID, quantity);
        }
        // Every egg grant is also recorded as a special reward, unlike seals and packs.
        SpecialRewards.Add(fmc);
    }
    public void AddNewEggEvent(Action<int, int> d)
    {
        bj -= d;
        bj += d;
    }
    public void RemoveNewEggEvent(Action<int, int> d)
    {
        bj -= d;
    }
    
    /// <summary>
    /// Follows the same rules as RemoveSeal: -1 or the exact count deletes the entry, a larger
    /// request fails, and no egg listener is invoked on removal.
    /// </summary>
    public bool RemoveEgg(int DBID, int quantity = -1) // -1 to delete completely
    {
        int count;
        if (mEggs.TryGetValue(DBID, out count))
        {
            MetaChangeVerb verb = 0;
            if (quantity == -1 || count == quantity)
            {
                verb = MetaChangeVerb.Delete;
                mEggs.Remove(DBID);
            }
            else if (count > quantity)
            {
                verb = MetaChangeVerb.Change;
                mEggs[DBID] -= quantity;
            }
            else
            {
                return false;
            }
            if (verb != 0)
            {
                FireStateChangeEvent(new TangoMeta.FMetaChangeEgg(verb, DBID, -quantity));
            }
        }
        else
        {
            return false;
        }
        return true;
    }
    public int EggsOwned(int DBID)
    {
        int theInt;
        if (mEggs == null || !mEggs.TryGetValue(DBID, out theInt))
        {
            theInt = 0;
        }
        return theInt;
    } 
    #endregion

	#region Packs

    /// <summary>
    /// Checks to see if gem pass if expired
    /// </summary>
    public bool CanRedeemGemPass() {
        // Whole days elapsed since the pass started select the day slot. A set slot means that
        // day's reward was already taken.
        TimeSpan timeSpan = System.DateTime.UtcNow - FPlayerMeta.GemPass.StartTime;
        int index = timeSpan.Days;
        return this.HasGemPass() && !FPlayerMeta.GemPass.DayPeriods[index];
    }

    /// <summary>
    /// Adds an unopened booster pack to the player's collection, with the specified seed
    /// </summary>
    public bool AddPack(uint dbid, int seed)
    {
        TangoMeta.FMetaProtoPack protoPack = TangoMeta.FMetaProtoPackManager.GetProtoPack(dbid);
        return AddPack(protoPack, seed);
    }

    /// <summary>
    /// Adds an unopened booster pack to the player's collection, with the specified seed
    /// </summary>
    public bool AddPack(string packName, int seed)
    {
        TangoMeta.FMetaProtoPack protoPack = TangoMeta.FMetaProtoPackManager.GetProtoPack(packName);
        return AddPack(protoPack, seed);
    }

    /// <summary>
    /// Adds an unopened booster pack to the player's collection, with the specified seed
    /// </summary>
    public bool AddPack(TangoMeta.FMetaProtoPack protoPack, int seed)
    {
        if (protoPack == null)
        {
            return false;
        }
        
        // A negative seed is replaced with a random one, so callers can pass -1 to have a seed
        // chosen for them.
        if (seed < 0)
        {
            seed = FRandom.Generic.NextInt();
        }

        TangoMeta.FPlayerPack pack = new TangoMeta.FPlayerPack(protoPack, seed);

        // Created lazily here because the overload taking an FPlayerPack adds to mPacks directly
        // and assumes the list exists.
        if (mPacks == null)
        {
            mPacks = new List<TangoMeta.FPlayerPack>();
        }
        AddPack(pack);

        // Only this one pack DBID is flagged as a new thing when granted.
        if (protoPack.DBID == 62) {
            SetNewThing(TangoMeta.NewThingCategory.Pack, protoPack.DBID, true, false);
        }

        return true;
    }
    
    /// <summary>
    /// Discards any unopened booster packs from the player's collection
    /// </summary>
    public void ClearPacks()
    {
        if (mPacks == null)
        {
            return;
        }

        // Removing from the end keeps each removal cheap and fires one Delete event per pack, so
        // listeners see every discarded pack.
        while (mPacks.Count > 0)
        {
            TangoMeta.FPlayerPack pack = mPacks[mPacks.Count - 1];
            mPacks.Remove(pack);
            this.FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Delete, pack.Name, pack.Seed));
        }
    }

    public void AddPack(TangoMeta.FPlayerPack pack) {
        mPacks.Add(pack);
        FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Create, pack.Name, pack.Seed));
    }

    /// <summary>
    /// A pack is identified by its DBID and seed together, so two packs of the same type with
    /// different seeds are distinct.
    /// </summary>
    public TangoMeta.FPlayerPack GetPack(uint dbid, int seed) {
        if (this.Packs == null || this.Packs.Count == 0) {
            return null;
        }

        TangoMeta.FPlayerPack pack = null;
        for (int i = 0; i < this.Packs.Count; i++) {
            pack = this.Packs[i];
            if (pack.DBID == dbid && pack.Seed == seed) {
                return pack;
            }
        }

        return null;
    }

    /// <summary>
    /// Opens the specified booster pack, replacing it with the loot of the tables
    /// </summary>
    public List<FMetaChange> OpenPack(uint dbid, int seed, FMetaManager metaManager)
    {
        if (this.Packs == null || this.Packs.Count == 0)
        {
            return null;
        }

        int index = -1;
        TangoMeta.FPlayerPack pack = null;
        for (int i = 0; i < this.Packs.Count; i++)
        {
            pack = this.Packs[i];
            if (pack.DBID == dbid && pack.Seed == seed)
            {
                index = i;
                break;
            }
        }

        if (index == -1 || pack == null)
        {
            return null;
        }

        // delete the pack
        this.Packs.RemoveAt(index);
        FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Delete, pack.Name, pack.Seed));
        
        TangoMeta.FMetaLootTable packLootTable = pack.GetLootTable(metaManager);

        if (packLootTable != null)
        {
            TangoMeta.FStatsManager statsManager = metaManager.GetStatsManager();

            // Opened-pack statistics are counted per pack name, and only when loot is actually
            // rolled.
            statsManager.Increment("CardPacksOpened", pack.Name, 1);

            return this.RollAndApplyLootTable(packLootTable, metaManager, null);
        }
        return null;
    }

    /// <summary>
    /// Counts the number of IAP packs the player owns.
    /// </summary>
    public int CountIapPacks() 
    {
        int count = 0;
        for (int i = 0; i < this.Packs.Count; i++)
        {
            TangoMeta.FPlayerPack pack = this.Packs[i];
            TangoMeta.FMetaProtoPack protoPack = pack.GetProtoPack();

            if (protoPack.IsIAP)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts how many times a pack has been bought
    /// </summary>
    public ulong GetNumberPackPurchases(string packName)
    {
        if (this.MetaManager != null)
        {
            TangoMeta.IPlayerStats stats = this.MetaManager.GetStatsManager().PlayerStatsReadable;
            // Returns zero when there is no manager, no stats, or no purchase recorded under this
            // exact pack name.
            if (stats != null && stats.CardPacksBought.ContainsKey(packName))
            {
                return stats.CardPacksBought[packName];
            }
        }

        return 0;
    }

    /// <summary>
    /// Removes a single booster pack from the player's collection, used when opening
    /// </summary>
    public void RemovePack(TangoMeta.FPlayerPack pack) {
        mPacks.Remove(pack);
        this.FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Delete, pack.Name, pack.Seed));
    }
	#endregion

	#region LevelInfo
    
    public FLevelInfo GetLevelInfo(int dbid)
    {
        TangoMeta.FMetaProtoLevelDefTuple tuple = TangoMeta.FMeta.LevelDefManager.GetLevelTuple(dbid);
        if (tuple == null)
        {
            return null;
        }

        FLevelInfo info = null;
        // Only the "Campaign" and "Challenge" type strings are handled. Any other type returns
        // null even when the level definition exists.
        if (tuple.Type == "Campaign")
        {
            info = GetCampaignLevelInfo(tuple.Group.Name, tuple.LevelSet.Name, tuple.Level.Difficulty);
        }
        else if (tuple.Type == "Challenge")
        {
            info = GetChallengeLevelInfo(tuple.Group.Name, tuple.LevelSet.Name, tuple.Level.Difficulty);
        }

        return info;
    }
    public FLevelGroupInfo GetCampaignLevelGroupInfo(string campaignName)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return null;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo info = (FLevelGroupInfo)mCampaignLevels[campaignName];
            if (info != null)
            {
                return info;
            }
        }
        return null;
    }

    public FLevelGroupInfo GetChallengeLevelGroupInfo(string challengeName)
    {
        if (mChallengeLevels == null || mChallengeLevels.Count <= 0)
        {
            return null;
        }

        if (mChallengeLevels.ContainsKey(challengeName))
        {
            FLevelGroupInfo info = (FLevelGroupInfo)mChallengeLevels[challengeName];
            if (info != null)
            {
                return info;
            }
        }
        return null;
    }

    public FLevelInfo GetCampaignLevelInfo(string campaignName, string levelSetName, string difficulty)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return null;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo group = (FLevelGroupInfo)mCampaignLevels[campaignName];
            if (group != null)
            {
                return group.GetLevelInfo(levelSetName, difficulty);
            }
        }
        return null;
    }

    public FLevelInfo GetChallengeLevelInfo(string challengeName, string levelSetName, string difficulty)
    {
        if (mChallengeLevels == null || mChallengeLevels.Count <= 0)
        {
            return null;
        }

        if (mChallengeLevels.ContainsKey(challengeName))
        {
            FLevelGroupInfo group = (FLevelGroupInfo)mChallengeLevels[challengeName];
            if (group != null)
            {
                return group.GetLevelInfo(levelSetName, difficulty);
            }
        }
        return null;
    }

    public bool GetCampaignUnlocked(string campaignName, string difficulty)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return false;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo group = (FLevelGroupInfo)mCampaignLevels[campaignName];
            if (group == null || group.Levels == null)
            {
                return false;
            }

            // Ownership of the matching level pack is checked before any level is looked at, so an
            // unpurchased pack reads as locked even when levels inside it are unlocked.
            if (!LevelPackPurchased(campaignName))
            {
                return false;
            }

            // The campaign counts as unlocked for a difficulty if any one of its level sets has
            // that difficulty unlocked.
            foreach (FLevelSetInfo set in group.Levels.Values)
            {
                if (set.Difficulties != null)
                {
                    if (set.Difficulties.ContainsKey(difficulty) == true)
                    {
                        if (set.Difficulties[difficulty].Unlocked)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public bool LevelPackPurchased(string levelPackName)
    {
        // A level group is gated by a pack named after it with a "Pack" suffix. When no such pack
        // exists the group needs no purchase and this returns true.
        string packName = levelPackName + "Pack";

        // Special Update Hack for Detention
        if (TangoMeta.FMetaProtoPackManager.Packs.ContainsKey(packName))
        {
            TangoMeta.PlayerFeatures playerFeature = TangoMeta.PlayerFeatures.None;
            if (FEnum.TryParse(levelPackName, ref playerFeature))
            {
                // This campaign is gated by a different feature flag than its own name.
                if (levelPackName.Equals("DetentionCampaign"))
                {
                    return IsPlayerFeatureUnlocked(TangoMeta.PlayerFeatures.DetentionCampaignUpdated);
                }
                else
                    return IsPlayerFeatureUnlocked(playerFeature);
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    public bool GetCampaignLevelUnlocked(string campaignName, string levelSetName, string difficulty)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return false;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo group = (FLevelGroupInfo)mCampaignLevels[campaignName];
            if (group.Levels != null && group.Levels.ContainsKey(levelSetName))
            {
                FLevelSetInfo set = (FLevelSetInfo)group.Levels[levelSetName];
                if (set.Difficulties != null && set.Difficulties.ContainsKey(difficulty))
                {
                    return set.Difficulties[difficulty].Unlocked;
                }
            }
        }
        return false;
    }

    public void UnlockCampaignLevel(string campaignName, string levelName, string difficulty)
    {
        if (mCampaignLevels == null)
        {
            mCampaignLevels = new Dictionary<string, FLevelGroupInfo>();
        }

        MetaChangeVerb verb;
        // Despite its name, this is true only when the level was not unlocked before this call, so
        // events and callbacks fire only on a real lock-to-unlock transition; repeated unlocks
        // stay silent.
        bool wasUnlocked = !GetCampaignLevelUnlocked(campaignName, levelName, difficulty);
        if (mCampaignLevels.ContainsKey(campaignName))
        {
            // Update is used when the group already records this level and difficulty, and Create
            // when it is new to the group, so listeners can distinguish the two.
            if (mCampaignLevels[campaignName].HasLevel(levelName, difficulty))
            {
                verb = MetaChangeVerb.Update;
            }
            else
            {
                verb = MetaChangeVerb.Create;
            }

            mCampaignLevels[campaignName].UnlockLevel(levelName, difficulty);
        }
        else
        {
            FLevelGroupInfo group = new FLevelGroupInfo();
            group.UnlockLevel(levelName, difficulty);
            mCampaignLevels.Add(campaignName, group);
            verb = MetaChangeVerb.Create;
        }

        if (wasUnlocked)
        {
            TangoMeta.FMetaProtoLevel level = TangoMeta.FMeta.LevelDefManager.GetCampaignLevel(campaignName, levelName, difficulty);
            // The change event fires even when no level definition is found. The new-campaign mark
            // and the campaign callback need the definition.
            FireStateChangeEvent(new TangoMeta.FMetaChangeLevel(verb, "Campaign", campaignName, levelName, difficulty));
            if (level != null)
            {
                SetNewCampaign(level.DBID);
                if (CampaignUnlockedDelegate != null)
                {
                    CampaignUnlockedDelegate(campaignName);
                }
            }

            if (mCampaignLevelUnlockedEvent != null)
            {
                mCampaignLevelUnlockedEvent(campaignName, levelName, difficulty);
            }
        }
    }

    /// <summary>
    /// A level counts as won once it has at least one win on the given difficulty.
    /// </summary>
    public int GetNumberCampaignLevelsWon(string campaignGroupName, string difficultyName)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return 0;
        }

        if (!mCampaignLevels.ContainsKey(campaignGroupName))
        {
            return 0;
        }

        FLevelGroupInfo campaignData = (FLevelGroupInfo)mCampaignLevels[campaignGroupName];
        if (campaignData == null)
        {
            return 0;
        }

        int numFinished = 0;
        foreach (FLevelSetInfo set in campaignData.Levels.Values)
        {
            FLevelInfo info = set.GetLevelInfo(difficultyName);
            if (info != null && info.Wins > 0)
            {
                numFinished++;
            }
        }

        return numFinished;
    }
    public int GetNumberCampaignLevels(string campaignGroupName, string difficultyName)
    {
        TangoMeta.FMetaProtoLevelGroup campaignGroup = TangoMeta.FMeta.LevelDefManager.GetCampaignGroup(campaignGroupName);
        if (campaignGroup == null)
        {
            return 0;
        }

        int numLevels = 0;
        TangoMeta.FMetaProtoLevel protoLevel = null;

        foreach (TangoMeta.FMetaProtoLevelSet set in campaignGroup.LevelSets.Values)
        {
            protoLevel = set.GetLevel(difficultyName);
            if (protoLevel != null)
            {
                numLevels++;
            }
        }

        return numLevels;
    }

    public bool GetIsCampaignDone(string campaignGroupName, string difficultyName)
    {
        int numLevels = GetNumberCampaignLevels(campaignGroupName, difficultyName);
        // A campaign with no levels on this difficulty counts as done, so an unknown group name
        // returns true.
        if (numLevels <= 0)
        {
            return true;
        }

        int numLevelsWon = GetNumberCampaignLevelsWon(campaignGroupName, difficultyName);
        if (numLevelsWon < numLevels)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both Normal and Hard must be complete. A difficulty with no levels passes automatically.
    /// </summary>
    public bool GetIsCampaignDone(string campaignGroupName)
    {
        if (!GetIsCampaignDone(campaignGroupName, "Normal"))
        {
            return false;
        }
        if (!GetIsCampaignDone(campaignGroupName, "Hard"))
        {
            return false;
        }
        return true;
    }

    public int GetNumberChallengeLevelsWon(string challengeGroupName, string difficultyName)
    {
        if (mChallengeLevels == null || mChallengeLevels.Count <= 0)
        {
            return 0;
        }

        if (!mChallengeLevels.ContainsKey(challengeGroupName))
        {
            return 0;
        }

        FLevelGroupInfo challengeData = (FLevelGroupInfo)mChallengeLevels[challengeGroupName];
        if (challengeData == null || challengeData.Levels == null)
        {
            return 0;
        }

        int numFinished = 0;
        foreach (FLevelSetInfo set in challengeData.Levels.Values)
        {
            FLevelInfo info = set.GetLevelInfo(difficultyName);
            if (info != null && info.Wins > 0)
            {
                numFinished++;
            }
        }

        return numFinished;
    }

    public bool GetIsChallengeDone(string challengeGroupName, string difficultyName)
    {
        int numLevels = GetNumberChallengeLevels(challengeGroupName, difficultyName);
        if (numLevels <= 0)
        {
            return true;
        }
        
        int numLevelsWon = GetNumberChallengeLevelsWon(challengeGroupName, difficultyName);
        if (numLevelsWon < numLevels)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only Normal is required for challenges, unlike campaigns, which also require Hard.
    /// </summary>
    public bool GetIsChallengeDone(string challengeGroupName)
    {
        if (!GetIsChallengeDone(challengeGroupName, "Normal"))
        {
            return false;
        }
        return true;
    }

    public int GetNumberChallengeLevels(string challengeGroupName, string difficultyName)
    {
        TangoMeta.FMetaProtoLevelGroup challengeGroup = TangoMeta.FMeta.LevelDefManager.GetChallengeGroup(challengeGroupName);
        if (challengeGroup == null)
        {
            return 0;
        }

        int numLevels = 0;
        TangoMeta.FMetaProtoLevel protoLevel = null;

        foreach (TangoMeta.FMetaProtoLevelSet set in challengeGroup.LevelSets.Values)
        {
            protoLevel = set.GetLevel(difficultyName);
            if (protoLevel != null)
            {
                numLevels++;
            }
        }

        return numLevels;
    }

    public void UnlockChallengeLevel(string challengeGroupName, string levelSetName, string difficulty)
    {
        if (mChallengeLevels == null)
        {
            mChallengeLevels = new Dictionary<string, FLevelGroupInfo>();
        }

        MetaChangeVerb verb;
        // True only when the challenge level was not already unlocked, so the change event, the
        // new-challenge mark and both callbacks fire once per real transition and never on repeat
        // calls.
        bool wasUnlocked = !GetChallengeLevelUnlocked(challengeGroupName, levelSetName, difficulty);
        if (mChallengeLevels.ContainsKey(challengeGroupName))
        {
            if (mChallengeLevels[challengeGroupName].HasLevel(levelSetName, difficulty))
            {
                verb = MetaChangeVerb.Update;
            }
            else
            {
                verb = MetaChangeVerb.Create;
            }

            mChallengeLevels[challengeGroupName].UnlockLevel(levelSetName, difficulty);
        }
        else
        {
            FLevelGroupInfo group = new FLevelGroupInfo();
            group.UnlockLevel(levelSetName, difficulty);
            mChallengeLevels.Add(challengeGroupName, group);
            verb = MetaChangeVerb.Create;
        }

        if (wasUnlocked)
        {
            TangoMeta.FMetaProtoLevel level = TangoMeta.FMeta.LevelDefManager.GetChallengeLevel(challengeGroupName, levelSetName, difficulty);
            FireStateChangeEvent(new TangoMeta.FMetaChangeLevel(verb, "Challenge", challengeGroupName, levelSetName, difficulty));
            if (level != null)
            {
                SetNewChallenge(level.DBID);
                if (ChallengeUnlockedDelegate != null)
                {
                    ChallengeUnlockedDelegate(challengeGroupName);
                }
            }

            if (mChallengeLevelUnlockedEvent != null)
            {
                mChallengeLevelUnlockedEvent(challengeGroupName, levelSetName, difficulty);
            }
        }
    }

    public bool GetChallengeUnlocked(string challengeName, string difficulty)
    {
        if (mChallengeLevels == null || mChallengeLevels.Count <= 0)
        {
            return false;
        }

        if (mChallengeLevels.ContainsKey(challengeName))
        {
            FLevelGroupInfo group = (FLevelGroupInfo)mChallengeLevels[challengeName];
            if (group == null || group.Levels == null)
            {
                return false;
            }

            if (!LevelPackPurchased(challengeName))
            {
                return false;
            }

            foreach (FLevelSetInfo set in group.Levels.Values)
            {
                if (set.Difficulties != null)
                {
                    if (set.Difficulties.ContainsKey(difficulty) == true)
                    {
                        if (set.Difficulties[difficulty].Unlocked)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public bool GetChallengeLevelUnlocked(string challengeGroupName, string levelSetName, string difficulty)
    {
        if (mChallengeLevels == null || mChallengeLevels.Count <= 0)
        {
            return false;
        }

        if (!mChallengeLevels.ContainsKey(challengeGroupName))
        {
            return false;
        }

        FLevelGroupInfo group = (FLevelGroupInfo)mChallengeLevels[challengeGroupName];
        if (group == null || group.Levels == null)
        {
            return false;
        }

        if (!group.Levels.ContainsKey(levelSetName))
        {
            return false;
        }

        FLevelSetInfo set = (FLevelSetInfo)group.Levels[levelSetName];
        if (set.Difficulties == null || !set.Difficulties.ContainsKey(difficulty))
        {
            return false;
        }

        return set.Difficulties[difficulty].Unlocked;
    }

    public int GetNumberChallengeLevelsUnlocked(string challengeGroupName, string difficultyName, bool onlyUnbeaten)
    {
        if (mChallengeLevels == null || mChallengeLevels.Count <= 0)
        {
            return 0;
        }

        if (!mChallengeLevels.ContainsKey(challengeGroupName))
        {
            return 0;
        }

        FLevelGroupInfo group = (FLevelGroupInfo)mChallengeLevels[challengeGroupName];
        if (group == null || group.Levels == null)
        {
            return 0;
        }

        int numUnlocked = 0;
        foreach (FLevelSetInfo set in group.Levels.Values)
        {
            // With onlyUnbeaten set, unlocked levels that already have a win are excluded. For
            // example, 4 unlocked with 1 won gives 3.
            if (set.Difficulties.ContainsKey(difficultyName) && set.Difficulties[difficultyName].Unlocked)
            {
                if (!onlyUnbeaten || set.Difficulties[difficultyName].Wins <= 0)
                {
                    numUnlocked++;
                }
            }
        }

        return numUnlocked;
    }

    public void AddCampaignLevelUnlockedEvent(Action<string, string, string> d)
    {
        mCampaignLevelUnlockedEvent -= d;
        mCampaignLevelUnlockedEvent += d;
    }

    public void RemoveCampaignLevelUnlockedEvent(Action<string, string, string> d)
    {
        mCampaignLevelUnlockedEvent -= d;
    }

    public void AddChallengeLevelUnlockedEvent(Action<string, string, string> d)
    {
        mChallengeLevelUnlockedEvent -= d;
        mChallengeLevelUnlockedEvent += d;
    }

    public void RemoveChallengeLevelUnlockedEvent(Action<string, string, string> d)
    {
        mChallengeLevelUnlockedEvent -= d;
    }

    public void UnlockPlayerFeature(string featureName, string featureLootTableName)
    {
        TangoMeta.PlayerFeatures playerFeature = TangoMeta.PlayerFeatures.None;
        if (FEnum.TryParse(featureName, ref playerFeature))
        {
            // Computed before the bit is OR-ed in, so the loot table is rolled and events are
            // fired only the first time a feature is unlocked. Re-unlocking an owned feature
            // leaves the flags unchanged and grants nothing.
            bool change = ((this.UnlockedPlayerFeatures & playerFeature) == 0);
            this.UnlockedPlayerFeatures = (TangoMeta.PlayerFeatures)((long)this.UnlockedPlayerFeatures | (long)playerFeature);

            if (change)
            {
                // A missing or unknown loot table name still unlocks the feature, but grants
                // nothing.
                TangoMeta.FMetaLootTable lootTable = TangoMeta.FMeta.LootTableManager.GetLootTable(featureLootTableName);
                if (lootTable != null) {
                    this.RollAndApplyLootTable(lootTable, this.MetaManager, null);
                }
            }

            if (change)
            {
                this.FireStateChangeEvent(new TangoMeta.FMetaChangeFeature(MetaChangeVerb.Unlock, playerFeature));
                if (mFeatureUnlockedEvent != null)
                {
                    mFeatureUnlockedEvent(playerFeature);
                }
                SetNewFeature(playerFeature);
            }
        }
        else
        {
            // An unparseable name is only logged; no flag changes and no event fires.
            FCoreUtil.Log("UnlockPlayerFeature - trying to unlock unknown feature <" + featureName + ">.");
        }
    }

    public void UnlockPlayerFeature(TangoMeta.PlayerFeatures feature) {
        FireStateChangeEvent(new TangoMeta.FMetaChangeFeature(MetaChangeVerb.Unlock, feature));
        // Unlike the string overload, this always fires the change event, even when the feature is
        // already set. It also rolls no loot, raises no feature-unlocked callback and sets no
        // new-feature mark.
        this.UnlockedPlayerFeatures = (TangoMeta.PlayerFeatures)((long)this.UnlockedPlayerFeatures | (long)feature);
    }

    public void AddFeatureUnlockedEvent(Action<TangoMeta.PlayerFeatures> d)
    {
        mFeatureUnlockedEvent -= d;
        mFeatureUnlockedEvent += d;
    }

    public void RemoveFeatureUnlockedEvent(Action<TangoMeta.PlayerFeatures> d)
    {
        mFeatureUnlockedEvent -= d;
    }


	#endregion

	#region AVATARS

    /// <summary>
    /// Adds action to invoke when an avatar is unlocked (receiving progression reward or cheating).
    /// </summary>
    /// <param name="action"></param>
    public void AddAvatarUnlockedEvent(Action<string> action) {
        AvatarUnlockedEvent -= action;
        AvatarUnlockedEvent += action;
    }

    /// <summary>
    /// Removes action from being invoked when an avatar is unlocked.
    /// </summary>
    /// <param name="action"></param>
    public void RemoveAvatarUnlockedEvent(Action<string> action) {
        AvatarUnlockedEvent -= action;
    }

    public void UnlockAvatar(int dbid) {
        TangoMeta.FMetaProtoAvatar proto = TangoMeta.FMeta.AvatarManager.GetProtoAvatar(dbid);

        if (proto != null) {
            this.UnlockAvatar(proto.Name);
        }
    }

    /// <summary>
    /// Used to give/cheat avatar to player.
    /// </summary>
    public void UnlockAvatar(string avatarName)
    {
        // Unlocking an avatar already owned does nothing, so events and the new-inventory mark
        // fire only once per avatar.
        if (!this.UnlockedAvatars.Contains(avatarName))
        {
            UnlockedAvatars.Add(avatarName);

            if (AvatarUnlockedEvent != null)
            {
                AvatarUnlockedEvent(avatarName);
            }
            FireStateChangeEvent(TangoMeta.FMetaChangeAvatar.CreateUnlock(avatarName));

            TangoMeta.FMetaProtoAvatar protoAvatar = TangoMeta.FMeta.AvatarManager.GetProtoAvatar(avatarName);
            // Assumes the avatar name resolves to a definition, since its DBID is read directly.
            SetNewInventory(MetaChangeEntity.Avatar, protoAvatar.DBID);
        }
    }

    /// <summary>
    /// Adds action to invoke when the user changes their avatar.
    /// </summary>
    /// <param name="action"></param>
    public void AddAvatarChangedEvent(Action<string> action)
    {
        AvatarChangedEvent -= action;
        AvatarChangedEvent += action;
    }

    /// <summary>
    /// Removes action from being invoked when the user changes their avatar.
    /// </summary>
    /// <param name="action"></param>
    public void RemoveAvatarChangedEvent(Action<string> action)
    {
        AvatarChangedEvent -= action;
    }

    /// <summary>
    /// Only an unlocked avatar can become current; any other name leaves the current avatar
    /// unchanged and returns false.
    /// </summary>
    public bool SetCurrentAvatar(string avatarName)
    {
        if (UnlockedAvatars == null)
        {
            return false;
        }

        if (UnlockedAvatars.Contains(avatarName))
        {
            CurrentAvatar = avatarName;
            if (AvatarChangedEvent != null)
            {
                AvatarChangedEvent(avatarName);
            }
            FireStateChangeEvent(TangoMeta.FMetaChangeAvatar.CreateUpdate(avatarName));
            return true;
        }
        return false;
    }

    public string GetCurrentAvatarIcon()
    {
        string currentAvatar = CurrentAvatar;
        // With no avatar chosen, the icon of the default avatar is returned instead.
        if (String.IsNullOrEmpty(currentAvatar))
        {
            currentAvatar = TangoMeta.FMeta.AvatarManager.GetDefaultAvatarName();
        }

        string filename = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(currentAvatar);

        return filename;
    }

    public int GetCurrentAvatarDBID() {
        TangoMeta.FMetaProtoAvatar proto = TangoMeta.FMeta.AvatarManager.GetProtoAvatar(this.CurrentAvatar);
        if (proto == null) {
            // -1 signals that no current avatar resolves to a definition.
            return -1;
        }
        return proto.DBID;
    }

	#endregion

	#region CRYSTALS

    /// <summary>
    /// Adds action to invoke when a vanity crystal is unlocked (receiving progression reward or cheating).
    /// </summary>
    /// <param name="action"></param>
    public void AddVanityCrystalUnlockedEvent(Action<int> action) {
        VanityCrystalUnlockedEvent -= action;
        VanityCrystalUnlockedEvent += action;
    }

    /// <summary>
    /// Removes action from being invoked when a vanity crystal is unlocked.
    /// </summary>
    /// <param name="action"></param>
    public void RemoveVanityCrystalUnlockedEvent(Action<int> action) {
        VanityCrystalUnlockedEvent -= action;
    }

    /// <summary>
    /// Used to give/cheat vanity crystal to player.
    /// </summary>
    public void UnlockVanityCrystal(int dbid) {
        TangoMeta.FMetaProtoVanityCrystal protoVanityCrystal = TangoMeta.FMeta.VanityManager.GetProtoVanityCrystal(dbid);

        // The crystal must exist in the definitions and not already be owned; otherwise nothing
        // changes and no event fires.
        if (protoVanityCrystal != null && !this.UnlockedVanityCrystals.Contains(dbid)) {
            this.UnlockedVanityCrystals.Add(dbid);

            if (VanityCrystalUnlockedEvent != null) {
                VanityCrystalUnlockedEvent(dbid);
            }

            FireStateChangeEvent(TangoMeta.FMetaChangeVanityCrystal.CreateUnlock(dbid));
            SetNewInventory(MetaChangeEntity.Crystal, dbid);
        }
    }

    /// <summary>
    /// Adds action to invoke when the user changes their vanity crystal.
    /// </summary>
    /// <param name="action"></param>
    public void AddVanityCrystalChangedEvent(Action<int> action) {
        VanityCrystalChangedEvent -= action;
        VanityCrystalChangedEvent += action;
    }

    /// <summary>
    /// Removes action from being invoked when the user changes their vanity crystal.
    /// </summary>
    /// <param name="action"></param>
    public void RemoveVanityCrystalChangedEvent(Action<int> action) {
        VanityCrystalChangedEvent -= action;
    }

    public bool SetCurrentCrystalDBID(int crystalDBID) {
        if (this.UnlockedVanityCrystals == null) {
            return false;
        }

        // Only an owned crystal can be selected; any other id returns false without changing the
        // selection.
        if (this.UnlockedVanityCrystals.Contains(crystalDBID)) {
            this.CurrentVanityCrystalDBID = crystalDBID;
            if (this.VanityCrystalChangedEvent != null) {
                this.VanityCrystalChangedEvent(crystalDBID);
            }
            FireStateChangeEvent(TangoMeta.FMetaChangeVanityCrystal.CreateUpdate(crystalDBID));
            return true;
        }

        return false;
    }
	#endregion

	#region VANITY OPTIONS

    /// <summary>
    /// Returns true only when something changed. Setting the same option again, or removing an
    /// option for a card that has none, returns false.
    /// </summary>
    public bool SetVanityOption(int cardDBID, int optionDBID) {

        if (mVanityOptions == null) {
            return false;
        }

        if (mVanityOptions.ContainsKey(cardDBID)) {
            // Any option id of -1 or below removes the card's choice instead of storing it.
            if (optionDBID <= -1) {
                mVanityOptions.Remove(cardDBID);

                this.FireStateChangeEvent(FMetaChangeVanityOption.CreateDelete(cardDBID));
                return true;
            }

            if (mVanityOptions[cardDBID] != optionDBID) {
                mVanityOptions[cardDBID] = optionDBID;

                this.FireStateChangeEvent(FMetaChangeVanityOption.CreateUpdate(cardDBID, optionDBID));
                return true;
            }
        } else {
            // A new card entry is stored even when the option id is negative, because the removal
            // check applies only to cards already present.
            mVanityOptions.Add(cardDBID, optionDBID);
            this.FireStateChangeEvent(FMetaChangeVanityOption.CreateCreate(cardDBID, optionDBID));
            return true;
        }
        return false;

    }

    /// <summary>
    /// Adds action to invoke when a new vanity option is added to the ownership list
    /// </summary>
    /// <param name="action"></param>
    public void AddVanityOptionsOwnedUnlockedEvent(Action<int> action) {
        VanityOptionsOwnedUnlockedEvent -= action;
        VanityOptionsOwnedUnlockedEvent += action;
    }

    /// <summary>
    /// Removes action from being invoked when a new vanity option is added to the ownership list.
    /// </summary>
    /// <param name="action"></param>
    public void RemoveVanityOptionsOwnedUnlockedEvent(Action<int> action) {
        VanityOptionsOwnedUnlockedEvent -= action;
    }

	#endregion


    #endregion
}
