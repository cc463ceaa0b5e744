/*
 * Accumulates the changes that a round of meta commands makes to a player's state, such as seeds,
 * packs, quests, currencies, chest timers and generic changes, so they can be sent as one delta.
 * The Add and Set methods merge new values in. List fields are created on first use and appended
 * to afterwards, currency deltas are summed, and single-value fields are overwritten by the latest
 * call. ContainsChanges reports whether anything worth sending was collected. BinWrite always
 * writes the newest layout, while BinRead uses the leading version number to decide which
 * later-added fields are present, so the two must keep the same field order.
 */
using System;
using System.Collections.Generic;

using TangoMeta;

public class FMetaCommandDelta : IBinReadWrite
{
    /// <summary>
    /// Each constant below names the first version whose data carries that field, and the current
    /// version equals the highest of them.
    /// </summary>
    private const uint cCurrentBinaryVersion = 1004;

    private const uint cBinaryVersionAddRewardVideoCooldown = 1000;
    private const uint cBinaryVersionAddRewardVideoData = 1001;
    private const uint cBinaryVersionAddInk = 1002;
    private const uint cBinaryVersionAddQuestCooldowns = 1003;
    private const uint cBinaryVersionAddOnCooldownQuests = 1004;

    //Randomization
    public List<int> NewRandomSeeds { get; set; }

    //Pack data
    public List<FPlayerPack> NewPacks { get; set; }

    //Quest data
    public List<FCompletedQuest> CompletedQuests { get; set; }
    public List<FUpdatedQuest> UpdatedQuests { get; set; }
    public List<FOnCooldownQuest> OnCooldownQuests { get; set; }

    //Ditric data
    public List<string> NewQuests { get; set; }
    public int Gold { get; set; }
    public int Gems { get; set; }
    public int Ink { get; set; }
    public string PunchCardChestName { get; set; }
    public System.DateTime PunchCardLastPunchTime { get; set; }
    public int PunchCardLastLevel { get; set; }
    public string MealTimeChestName { get; set; }
    public System.DateTime MealTimeCooldown { get; set; }
    public System.DateTime StarterPackExpiration { get; set; }

    //Reward video
    public FRewardVideoPlacementData RewardVideoData { get; set; }

    // quest cooldown start times
    public System.DateTime? UpdateLastQuestPickTime { get; set; } // cBinaryVersionAddQuestCooldowns
    public System.DateTime? UpdateLastQuestAbandonTime { get; set; } // cBinaryVersionAddQuestCooldowns

    //Generic Data
    public List<FMetaChange> MetaChanges { get; set; }
    public List<FStatsChange> StatsChanges { get; set; }

    public bool ContainsChanges()
    {
        // Example: AddGoldChange(5) followed by AddGoldChange(-5) leaves Gold at 0, so with
        // nothing else set this returns false. Date fields such as StarterPackExpiration,
        // MealTimeCooldown and the punch-card time are not checked, so setting only those also
        // gives false.
        if ( (NewRandomSeeds?.Count ?? 0) <= 0 &&
                (NewPacks?.Count ?? 0) <= 0 &&
                Gold == 0 && Gems == 0 && Ink == 0 &&
                string.IsNullOrEmpty(PunchCardChestName) &&
                string.IsNullOrEmpty(MealTimeChestName) &&
                (CompletedQuests?.Count ?? 0) <= 0 &&
                (UpdatedQuests?.Count ?? 0) <= 0 &&
                (OnCooldownQuests?.Count ?? 0) <= 0 &&
                (NewQuests?.Count ?? 0) <= 0 &&
                (UpdateLastQuestPickTime == null) && (UpdateLastQuestAbandonTime == null) &&
                (MetaChanges?.Count ?? 0) <= 0 &&
                RewardVideoData == null &&
                (StatsChanges?.Count ?? 0)<=0 )
        {
            return false;
        }

        return true;
    }
    public void AddNewRandomSeeds(List<int> newSeeds)
    {
        // Null or empty input is ignored, so the field stays null rather than becoming an empty
        // list.
        if (newSeeds != null && newSeeds.Count > 0)
        {
            this.NewRandomSeeds = CreateOrAppend(newSeeds, this.NewRandomSeeds);
        }
    }
    public void AddNewPack(FPlayerPack pack)
    {
        // Each call adds exactly one entry, whatever the value of pack.
        this.NewPacks = CreateOrAppend(pack, this.NewPacks);
    }
    public void AddGoldChange(int delta)
    {
        // Deltas accumulate: adding +10 and then -3 leaves Gold at 7.
        this.Gold += delta;
    }
    public void AddGemsChange(int delta)
    {
        this.Gems += delta;
    }
    public void AddInkChange(int delta)
    {
        this.Ink += delta;
    }
    public void AddPunchCardPunchChange(string punchCardChestName, DateTime nowUTC, int lastPunchLevel)
    {
        // A later call overwrites all three values, so only the latest punch is kept.
        this.PunchCardChestName = punchCardChestName;
        this.PunchCardLastPunchTime = nowUTC;
        this.PunchCardLastLevel = lastPunchLevel;
    }
    public void AddMealTimeChestCooldownChange(string mealTimeChestName, DateTime cooldownTime)
    {
        this.MealTimeChestName = mealTimeChestName;
        this.MealTimeCooldown = cooldownTime;
    }
    public void SetStarterPackExpiration(DateTime expirationTime)
    {
        this.StarterPackExpiration = expirationTime;
    }
    public void SetRewardVideoData(FRewardVideoPlacementData data)
    {
        this.RewardVideoData = data;
    }
    public void AddCompletedQuests(List<FCompletedQuest> completedQuests)
    {
        if (completedQuests != null && completedQuests.Count > 0)
        {
            this.CompletedQuests = CreateOrAppend(completedQuests, this.CompletedQuests);
        }
    }
    public void AddUpdatedQuests(List<FUpdatedQuest> updatedQuests)
    {
        if (updatedQuests != null && updatedQuests.Count > 0)
        {
            this.UpdatedQuests = CreateOrAppend(updatedQuests, this.UpdatedQuests);
        }
    }
    public void AddOnCooldownQuests(List<FOnCooldownQuest> onCooldownQuests)
    {
        if (onCooldownQuests != null && onCooldownQuests.Count > 0)
        {
            this.OnCooldownQuests = CreateOrAppend(onCooldownQuests, this.OnCooldownQuests);
        }
    }
    public void AddNewQuests(List<string> newQuests)
    {
        if (newQuests != null && newQuests.Count > 0)
        {
            this.NewQuests = CreateOrAppend(newQuests, this.NewQuests);
        }
    }

    public void AddQuestCooldowns(DateTime? lastQuestPickTime, DateTime? lastQuestAbandonTime)
    {
        // A null or DateTime.MinValue time clears the field to null, which ContainsChanges treats
        // as no change and BinWrite writes as null. A later call with such a value also erases a
        // time set earlier.
        if(lastQuestPickTime.HasValue && lastQuestPickTime.Value != DateTime.MinValue)
        {
            // ok there is a concept in this assignment, so add to the delta
            this.UpdateLastQuestPickTime = lastQuestPickTime;
        }
        else
        {
            // dont add this to the delta
            this.UpdateLastQuestPickTime = null;
        }

        if (lastQuestAbandonTime.HasValue && lastQuestAbandonTime.Value != DateTime.MinValue)
        {
            // ok there is a concept in this assignment, so add to the delta
            this.UpdateLastQuestAbandonTime = lastQuestAbandonTime;
        }
        else
        {
            // dont add this to the delta
            this.UpdateLastQuestAbandonTime = null;
        }
    }



    protected List<T> CreateOrAppend<T>(List<T> newItems, List<T> currentItems)
    {
        if (currentItems == null)
        {
            // Copying newItems means that later changes to the caller's list do not alter this
            // delta.
            currentItems = new List<T>(newItems);
        }
        else
        {
            // The caller's list is left unchanged, and the list this delta already holds grows.
            currentItems.AddRange(newItems);
        }

        return currentItems;
    }
    protected List<T> CreateOrAppend<T>(T newItem, List<T> currentItems)
    {
        if (currentItems == null)
        {
            currentItems = new List<T> { newItem };
        }
        else
        {
            currentItems.Add(newItem);
        }

        return currentItems;
    }

    public bool BinRead(FBinReader reader)
    {
        // The returned version decides which of the optional blocks below are read, and any field
        // not read keeps its current value.
        uint binaryVersion = reader.TestReadUInt(cBinaryVersionAddRewardVideoCooldown);

        NewRandomSeeds = reader.ReadIntList(false);
        NewPacks = reader.ReadBinaryObjectList<FPlayerPack>(false, false);
        CompletedQuests = reader.ReadBinaryObjectList<FCompletedQuest>(false, false);
        UpdatedQuests = reader.ReadBinaryObjectList<FUpdatedQuest>(false, false);

        // Example: data written at version 1002 skips this block and the quest cooldown times,
        // reads Ink and the reward video data, and skips no old cooldown.
        if (binaryVersion >= cBinaryVersionAddOnCooldownQuests)
        {
            this.OnCooldownQuests = reader.ReadBinaryObjectList<FOnCooldownQuest>(false, false);
        }

        NewQuests = reader.ReadStringList(false);
        Gold = reader.ReadInt();
        Gems = reader.ReadInt();

        if (binaryVersion >= cBinaryVersionAddInk)
        {
            Ink = reader.ReadInt();
        }

        PunchCardChestName = reader.ReadNullableString();
        PunchCardLastPunchTime = reader.ReadDateTime();
        PunchCardLastLevel = reader.ReadInt();
        MealTimeChestName = reader.ReadNullableString();
        MealTimeCooldown = reader.ReadDateTime();

        if(binaryVersion >= cBinaryVersionAddQuestCooldowns)
        {
            UpdateLastQuestPickTime = reader.ReadNullableDateTime();
            UpdateLastQuestAbandonTime = reader.ReadNullableDateTime();
        }

        MetaChanges = FMetaChange.ReadList(reader, false);
        StatsChanges = reader.ReadBinaryObjectList<FStatsChange>(false, false);
        StarterPackExpiration = reader.ReadDateTime();

        // Only version 1000 carried this extra DateTime after StarterPackExpiration; it is read
        // and dropped so the reader stays aligned with what follows.
        if (binaryVersion == cBinaryVersionAddRewardVideoCooldown)
        {
            // skip reading old cooldown time
            reader.ReadDateTime();
        }

        if (binaryVersion >= cBinaryVersionAddRewardVideoData)
        {
            // This read uses the same true flag that BinWrite passes for this object.
            RewardVideoData = reader.ReadBinaryObject<FRewardVideoPlacementData>(true);
        }

        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        // Writes every field, including ones that older readers skip, in exactly the order BinRead
        // expects for version 1004. A new field therefore needs a new version constant and a
        // matching gated read.
        writer.Write(cCurrentBinaryVersion);
        writer.Write(NewRandomSeeds);
        writer.WriteBinaryObjectList<FPlayerPack>(NewPacks, false);
        writer.WriteBinaryObjectList<FCompletedQuest>(CompletedQuests, false);
        writer.WriteBinaryObjectList<FUpdatedQuest>(UpdatedQuests, false);
        writer.WriteBinaryObjectList<FOnCooldownQuest>(OnCooldownQuests, false);
        writer.Write(NewQuests);
        writer.Write(Gold);
        writer.Write(Gems);
        writer.Write(Ink);
        writer.WriteNullableString(PunchCardChestName);
        writer.Write(PunchCardLastPunchTime);
        writer.Write(PunchCardLastLevel);
        writer.WriteNullableString(MealTimeChestName);
        writer.Write(MealTimeCooldown);

        // Null times are written as null, in line with the null-means-unchanged rule that
        // AddQuestCooldowns applies.
        writer.WriteNullableDateTime(UpdateLastQuestPickTime);
        writer.WriteNullableDateTime(UpdateLastQuestAbandonTime);
        FMetaChange.WriteList(writer, MetaChanges);
        writer.WriteBinaryObjectList<FStatsChange>(StatsChanges, false);
        writer.Write(StarterPackExpiration);
        writer.Write(RewardVideoData, true);
    }
}
