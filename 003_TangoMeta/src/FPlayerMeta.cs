/*
 * Holds one player's meta-game state (currencies, cards, shards, seals, eggs, packs, level
 * progress, quests, cosmetics, fusion and crafting stations, decks and timers) and is the one
 * place that changes it. Most mutators update a field and then report an FMetaChange through
 * FireStateChangeEvent, which feeds the StateChangeEvent handler and every list registered with
 * StartRecordingMetaChanges; C# callbacks notify UI listeners alongside. Incoming changes go the
 * other way: ApplyMetaChanges sends complex ones to ApplyComplexMetaChange and simple ones to
 * handler methods found by reflection through ChangeVerbHandler attributes. State persists three
 * ways: a versioned binary stream (BinRead/BinWrite), an XML document, and ToChanges, a change
 * list that rebuilds the player. Init resets before any load, and SetupInstance must run whenever
 * a sub-object is replaced so its events forward here.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Security.Cryptography;
using TangoSim;
using FSimProtoCard = TangoSim.FSimProtoCard; // work around ambiguity with BF3DSim
using Newtonsoft.Json;

namespace TangoMeta;

[DataContract]
public partial class FPlayerMeta : IBinReadWrite
{
    /// <summary>
    /// Version thresholds. The cAdd values are compared with BinaryVersion in BinRead to decide
    /// which fields a binary stream holds. cResetInventoryVersion is compared with the XML Version
    /// attribute instead, and XML at or below 23 gets its inventory rebuilt by
    /// PopulateDefaultState.
    /// </summary>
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
    /// <summary>
    /// Written as the Version attribute of the XML root by SerializeToDocument and read back into
    /// Version by Deserialize; a document written now therefore carries 29 and passes the reset
    /// test against cResetInventoryVersion.
    /// </summary>
    public const int CurrentVersion = 29;
    /// <summary>
    /// Longest name IsValidUsername accepts, measured on the untrimmed string. HasGemPass and
    /// HasExpiredGemPass also multiply by this 24 to get the hours in each gem pass day period.
    /// </summary>
    public const int cMaxUsernameLength = 24;

    /// <summary>
    /// Lowest client build allowed to log in. It starts at -1 in the constructor, and
    /// SetMinBuildNumber only ever raises it.
    /// </summary>
    public int MinBuildNumber { get; protected set; }

    /// <summary>
    /// Server Tuned Variables for the player.
    /// </summary>
    public TangoMeta.FServerTunedVariable GetServerTunedVariable(string stvName)
    {
        // TryGetValue leaves stv null for an unknown name, so callers get null instead of an
        // exception; a null name throws ArgumentNullException from the dictionary.
        TangoMeta.FServerTunedVariable stv = null;
        ServerTunedVariables.TryGetValue(stvName, out stv);
        return stv;
    }

    /// <summary>
    /// Same lookup pattern as GetServerTunedVariable. A null result is how ProtoStationUseable and
    /// GetDuelChestFastForwardGemCost tell that no variant is stored under that experiment name.
    /// </summary>
    public TangoMeta.FExperimentVariant GetExperimentVariant(string experimentName)
    {
        TangoMeta.FExperimentVariant variant = null;
        ExperimentVariants.TryGetValue(experimentName, out variant);
        return variant;
    }

    public string GetServerTunedVariablesDebugText()
    {
        // Builds "name=value, name=value" for debug output from each stored variable's Value
        // member; an empty dictionary gives the empty string.
        return string.Join(", ", ServerTunedVariables.Select(stv => stv.Key + "=" + stv.Value.Value));
    }

    /// <summary>
    /// Replaces the whole dictionary rather than merging, then raises the changed callback. A null
    /// argument is ignored and raises nothing. No FMetaChange is fired, so recorders and the state
    /// change handler never see this update.
    /// </summary>
    public void UpdateServerTunedVariables(Dictionary<string, TangoMeta.FServerTunedVariable> updatedServerTunedVariables)
    {
        if (updatedServerTunedVariables != null)
        {
            ServerTunedVariables = updatedServerTunedVariables;
            if (ServerTunedVariablesChanged != null)
            {
                ServerTunedVariablesChanged();
            }
        }
    }

    /// <summary>
    /// Same replace-then-notify pattern as UpdateServerTunedVariables, for experiment variants;
    /// null is ignored and no FMetaChange is produced.
    /// </summary>
    public void UpdateExperimentVariants(Dictionary<string, TangoMeta.FExperimentVariant> updatedExperimentVariants)
    {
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
    /// Version stamped first by BinWrite. Every version test in BinRead uses a threshold of 21 or
    /// lower, so a stream written with this value is read with all gated fields present; raising it
    /// needs a matching gated read in BinRead at the same stream position.
    /// </summary>
    private const uint cCurrentBinaryVersion = 21;
    /// <summary>
    /// Version read from the stream by BinRead; it only describes the last binary load and is not
    /// updated by BinWrite.
    /// </summary>
    public uint BinaryVersion { get; protected set; }

    /// <summary>
    /// The DataMember attributes set how a DataContractSerializer orders and requires members; the
    /// binary and XML paths in this class read and write fields by hand and do not consult them.
    /// </summary>
    [DataMember(IsRequired=true, Order=1)]
    private FSimDeckCollection mSimDecks = new FSimDeckCollection();
    public FSimDeckCollection SimDecks { get { return mSimDecks; } }

    /// <summary>
    /// Owned copies per card name. AddCard and AddCardSimple add to the count, RemoveCard
    /// subtracts, and the entry disappears when RemoveCard takes the exact remaining count or is
    /// given -1.
    /// </summary>
    [DataMember(IsRequired=true, Order=2)]
    private Dictionary<string, int> mCards = new Dictionary<string, int>(); // DBID, rating
    public Dictionary<string, int> Cards { get { return mCards; } }

    /// <summary>
    /// Running total of copies ever added per card DBID, fed by AddCardEarned. RemoveCard never
    /// lowers it, so it can exceed the owned count in mCards.
    /// </summary>
    private Dictionary<int, int> mCardsEarned = new Dictionary<int, int>();
    public Dictionary<int, int> CardsEarned { get { return mCardsEarned; } }

    /// <summary>
    /// Shard counts keyed by card name: AddShard creates or increments an entry, RemoveShard
    /// decrements or deletes it.
    /// </summary>
    [DataMember(IsRequired=true, Order=3)]
    protected Dictionary<string, int> mShards = new Dictionary<string, int>();
    public Dictionary<string, int> Shards { get { return mShards; } }

    /// <summary>
    /// Seal counts keyed by rarity DBID. The SealRarity names used by GetResourceCount reach this
    /// map through SealsOwned(string), which parses the name into MaterialType and uses the enum's
    /// numeric value as the key.
    /// </summary>
    [DataMember(IsRequired=false, Order=4)]
    protected Dictionary<int, int> mSeals = new Dictionary<int,int>(); // DBID, Quantity
    public Dictionary<int, int> Seals { get { return mSeals; } }

    /// <summary>
    /// Egg counts keyed by egg DBID; AddEgg and RemoveEgg keep them, and StartCraftingEgg consumes
    /// one per started craft.
    /// </summary>
    [DataMember(IsRequired=false, Order=5)]
    protected Dictionary<int, int> mEggs = new Dictionary<int,int>(); // DBID, Quantity
    public Dictionary<int, int> Eggs { get { return mEggs; } }

    /// <summary>
    /// Unopened packs in insertion order. GetNextAutoOpenPack, GetPack and OpenPack all scan from
    /// the front, so among duplicates the oldest pack is found first.
    /// </summary>
    [DataMember(IsRequired=true, Order=6)]
    private List<TangoMeta.FPlayerPack> mPacks = new List<TangoMeta.FPlayerPack>();
    public List<TangoMeta.FPlayerPack> Packs { get { return mPacks; } }

    /// <summary>
    /// Campaign progress keyed by campaign group name; each FLevelGroupInfo holds level sets with
    /// per-difficulty unlock, attempt and win data.
    /// </summary>
    [DataMember(IsRequired=true, Order=7)]
    protected Dictionary<string, FLevelGroupInfo> mCampaignLevels = new Dictionary<string, FLevelGroupInfo>();
    public Dictionary<string, FLevelGroupInfo> CampaignLevels { get { return mCampaignLevels; } }

    /// <summary>
    /// Same shape as mCampaignLevels, for challenge groups.
    /// </summary>
    [DataMember(IsRequired=true, Order=9)]
    protected Dictionary<string, FLevelGroupInfo> mChallengeLevels = new Dictionary<string, FLevelGroupInfo>();
    public Dictionary<string, FLevelGroupInfo> ChallengeLevels { get { return mChallengeLevels; } }

    /// <summary>
    /// Supplies stats, the award context, the session and the current random source. Several
    /// methods skip their stats or analytics work when it is null, but the station Add methods,
    /// FillRandomSeedQueue's callers and several complex change branches use it without a check.
    /// </summary>
    [DataMember(IsRequired=true, Order=17)]
    public FMetaManager MetaManager { get; set; }

    /// <summary>
    /// Quest collection; Init clears it in place, BinRead and XML loading replace or refill it, and
    /// SetupInstance forwards its changes here.
    /// </summary>
    [DataMember(IsRequired=false, Order=22)]
    public FQuests Quests { get; protected set; }

    /// <summary>
    /// Bit set of PlayerFeatures. IsPlayerFeatureUnlocked tests bits and the UnlockPlayerFeature
    /// overloads OR them in; nothing here clears a bit except Init.
    /// </summary>
    [DataMember(IsRequired=false, Order=23)]
    public TangoMeta.PlayerFeatures UnlockedPlayerFeatures { get; protected set; }

    /// <summary>
    /// Bit set of completed FlowProgress steps; CompleteForcedFlowProgress and
    /// HandleChangeSetFlowProgress only add bits.
    /// </summary>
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
    /// <summary>
    /// Like every flag property in this class, the setter compares with the current value and fires
    /// an FMetaChangeFlag only on a real change, so assigning the same value twice produces one
    /// change. The flag round-trips through SetFlags, IsFlagSet, ToChanges and HandleChangeSetFlag.
    /// </summary>
    [DataMember(IsRequired=true, Order=27)]
    public bool AllowSandboxIAP
    {
        get
        {
            return mAllowSandboxIAP;
        }
        set
        {
            // Comparing through the getter keeps no-op assignments silent; BinRead and Deserialize
            // assign every flag, and only those that differ from the reset value fire.
            if (value != this.AllowSandboxIAP)
            {
                this.mAllowSandboxIAP = value;
                this.FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.AllowSandboxIAP, value));
            }
        }
    }
    /// <summary>
    /// Lets CanCreateDeck ignore GameVariables.MaxPlayerDecks; same change-only-on-difference
    /// setter as AllowSandboxIAP.
    /// </summary>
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
    /// <summary>
    /// These session counters carry no DataMember attribute; BinRead and BinWrite carry them in the
    /// binary stream.
    /// </summary>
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
    /// <summary>
    /// Returns the earliest pack in mPacks whose proto pack is flagged AutoOpen, or null when the
    /// list is null, empty or contains no such pack. The proto pack is looked up for each pack
    /// scanned.
    /// </summary>
    public TangoMeta.FPlayerPack GetNextAutoOpenPack()
    {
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
            if (mPacks[i].GetProtoPack().AutoOpen)
            {
                return mPacks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Player level, serialized by the data contract at Order 29 through this private field.
    /// </summary>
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
            // The hooks below fire on every assignment of 2 through 6, not only on a level-up:
            // BinRead, Deserialize and SetPlayerLevelAndXP assigning a loaded level of 4 also
            // invoke OnLevel4. Values outside 2-6, including 0 from Init, raise nothing.
            mPlayerLevel = value;
            if (value == 2 && OnLevel2 != null) { OnLevel2(); }
            if (value == 3 && OnLevel3 != null) { OnLevel3(); }
            if (value == 4 && OnLevel4 != null) { OnLevel4(); }
            if (value == 5 && OnLevel5 != null) { OnLevel5(); }
            if (value == 6 && OnLevel6 != null) { OnLevel6(); }
        }
    }
    /// <summary>
    /// XP accumulated toward the next level, not a lifetime total; EarnPlayerXp subtracts each
    /// level's cost as it levels up, and GetFullPlayerXp adds the costs back to get the total.
    /// </summary>
    [DataMember(Order = 30)]
    public int NextLevelXp { get; protected set; }

    /// <summary>
    /// Computed on every read from the proto for PlayerLevel + 1, so it changes immediately after a
    /// level or XP update and is 0 past the last defined level.
    /// </summary>
    public int PlayerXpToNextLevel { get { return this.GetPlayerXpToNextLevel(); } }

    [DataMember(Order = 39)]
    public int Mana { get; protected set; }

    [DataMember(Order = 40)]
    public int Dust { get; protected set; }

    [DataMember(Order = 41)]
    public int RankedScore { get; protected set; }

    /// <summary>
    /// Season the RankedScore belongs to. EarnRankedScore resets the score when a later season id
    /// arrives and ignores deltas for an earlier one.
    /// </summary>
    [DataMember(Order = 42)]
    public uint RankedSeasonID { get; protected set; }

    /// <summary>
    /// Stored and written to both binary and XML forms; nothing in this class reads it for
    /// decisions.
    /// </summary>
    [DataMember(Order = 43)]
    public DateTime RankedSeasonEndOn { get; set; }

    /// <summary>
    /// Set by SetMigrationStep and HandleChangeSetMigrationStep; binary streams before version 19
    /// leave it at its previous value because Init does not reset it.
    /// </summary>
    [DataMember(Order = 64)]
    public ulong MigrationStep { get; protected set; }

    [DataMember (Order = 67)]
    public string UserName {get; set;}

    /// <summary>
    /// Version attribute read from the XML root by Deserialize; compared with
    /// cResetInventoryVersion to decide whether the stored inventory is kept.
    /// </summary>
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

    /// <summary>
    /// Maintained by EarnRankedScore: any negative streak delta resets it to 0 and any positive one
    /// adds exactly 1.
    /// </summary>
    [DataMember(Order = 79)]
    public int RankedWinStreak { get; protected set; }

    /// <summary>
    /// Maps a faction to its starter-deck flag by tag, testing Council, then DarkElf, then Warden.
    /// A null faction gives false, while a faction with none of those tags gives true, so untagged
    /// factions count as already looted.
    /// </summary>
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
        return true;
    }

    /// <summary>
    /// Resolves the reward card's proto card, reads how many copies of it the player owns (0 if
    /// none), and asks the reward card which reward level applies at that count. Null comes back
    /// when the reward card or its proto card is missing, or when GetRewardCardLevel finds no
    /// level.
    /// </summary>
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
        // The value passed on as the player's card level is the owned copy count from Cards;
        // owning 2 copies passes 2.
        int playerCardLevel = 0;
        if (this.Cards.ContainsKey(card.Name))
        {
            playerCardLevel = this.Cards[card.Name];
        }
        return rewardCard.GetRewardCardLevel(playerCardLevel);
    }

    /// <summary>
    /// Counts reward cards in the global MetaCardManager table whose applicable level is ready to
    /// collect for data. The default factionID of -1 counts all factions; 0 or more skips cards
    /// whose proto card belongs to a different faction, but keeps cards whose proto card cannot be
    /// found.
    /// </summary>
    public int GetNumRewardCardsReady(TangoMeta.FMetaRequirementData data, int factionID = -1)
    {
        // With no reward table loaded there is nothing to count, so 0 is returned before the loop.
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
                if (factionID >= 0)
                {
                    // The filter uses the dictionary key as the proto card DBID, while
                    // GetCardRewardAvailable uses rewardCard.ProtoCardDBID; the two are expected
                    // to name the same card.
                    FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(kvp.Key);
                    if ((card != null) && (factionID != card.FactionID))
                    {
                        continue;
                    }
                }
                // A reward level counts only when one exists for the current copy count and its
                // own IsReadyToCollect accepts data.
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
    /// Vanity option DBIDs the player owns; UnlockVanityOptionsOwned adds each DBID at most once,
    /// while the XML loader keeps duplicates as read.
    /// </summary>
    [DataMember(Order = 83)]
    public List<int> VanityOptionsOwned { get { return mVanityOptionsOwned; } }
    protected List<int> mVanityOptionsOwned = new List<int>();

    /// <summary>
    /// Selected vanity option per card, card DBID to option DBID, maintained by SetVanityOption and
    /// written by ToChanges, BinWrite and the XML serializer.
    /// </summary>
    public Dictionary<int, int> VanityOptions { get { return mVanityOptions; } }
    protected Dictionary<int, int> mVanityOptions = new Dictionary<int, int>();

    /// <summary>
    /// True when the vanity card has an option keyed optionDBID whose requirements are complete for
    /// data. The proto card lookup only gates the result: a vanity card whose ProtoCardDBID
    /// resolves to no card gives false even if its option is complete.
    /// </summary>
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
        // The key is compared first, so IsComplete is evaluated only for the matching option, and
        // the loop stops at the first match.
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

    /// <summary>
    /// Pure ownership test against mVanityOptionsOwned; requirements are not consulted. A null or
    /// empty list gives false.
    /// </summary>
    public bool GetCardVanityOptionUnlocked(int optionDBID)
    {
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
    /// <summary>
    /// Starter-deck flags for the three factions, read by HasLootedFactionDeck; each setter fires
    /// an FMetaChangeFlag only when the value changes.
    /// </summary>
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
    /// <summary>
    /// The two random-crafting flags are the only ones SetASingleFlag can set, and binary streams
    /// before version 17 load them as false.
    /// </summary>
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

    /// <summary>
    /// Queue of pre-drawn random seeds. FillRandomSeedQueue tops it up, ApplyDelta and the Push/Pop
    /// handlers keep it in sync, and SetupInstance forwards its changes.
    /// </summary>
    [DataMember(Order = 145)]
    public FRandomSeedQueue RandomSeedQueue { get; protected set; }
    /// <summary>
    /// Game history, appended by AddGameRecord and the XML loader; it is saved to XML only and is
    /// not part of the binary stream or ToChanges.
    /// </summary>
    [DataMember(Order = 146)]
    public List<FGameRecord> GameRecords { get; protected set; }
    /// <summary>
    /// Replaced wholesale by UpdateServerTunedVariables and by both loaders; stored in XML as
    /// base64 binary blobs.
    /// </summary>
    [DataMember(Order = 154)]
    public Dictionary<string, TangoMeta.FServerTunedVariable> ServerTunedVariables { get; protected set; }
    [DataMember(Order = 155)]
    public Dictionary<string, TangoMeta.FExperimentVariant> ExperimentVariants { get; protected set; }
    /// <summary>
    /// Chest name to cooldown end time. GetCooldown returns DateTime.MinValue for a chest with no
    /// entry.
    /// </summary>
    [DataMember(Order = 156)]
    public Dictionary<string, DateTime> RewardChestCooldown { get; protected set; }
    /// <summary>
    /// Punch card state lives in two dictionaries keyed by the same chest name.
    /// SetLastPunchTimeAndLevel writes both, and ToChanges reads the level by the time dictionary's
    /// keys, so every key here must also be in PunchCardChestLastPunchLevel.
    /// </summary>
    [DataMember(Order = 157)]
    public Dictionary<string, DateTime> PunchCardChestLastPunchTime { get; protected set; }
    [DataMember(Order = 158)]
    public Dictionary<string, int> PunchCardChestLastPunchLevel { get; protected set; }
    /// <summary>
    /// DateTime.MinValue means no starter pack timer; ToChanges and ApplyDelta both skip MinValue.
    /// </summary>
    [DataMember(Order = 159)]
    public DateTime StarterPackExpiration { get; protected set; }
    /// <summary>
    /// Last gold trickle date with its daily payout below; SetWinStreakGoldTrickle sets both
    /// together.
    /// </summary>
    [DataMember(Order = 160)]
    public DateTime GoldTrickleDate { get; protected set; }
    [DataMember(Order = 161)]
    public int GoldTrickleDailyPayout { get; protected set; }
    /// <summary>
    /// Current duel chest, -1 when none has been picked; EnsureDuelChest picks one whenever this is
    /// 0 or below.
    /// </summary>
    [DataMember(Order = 162)]
    public int DuelChestDBID { get; protected set; }
    [DataMember(Order = 163)]
    public int DuelChestPoints { get; protected set; }
    /// <summary>
    /// Count shown as new cards not yet viewed; IncrementNumNewCards and SetNumNewCards keep it and
    /// fire matching changes.
    /// </summary>
    [DataMember(IsRequired = false, Order = 164)]
    public int NumNewCardsNotViewed { get; protected set; }
    [DataMember(Order = 165)]
    public DateTime DuelChestCooldown { get; protected set; }
    /// <summary>
    /// Time of the last quest pick; HowManyQuestsCanBePickedAtTime works from its UTC date, and
    /// MinValue means never.
    /// </summary>
    [DataMember(Order = 166)]
    public DateTime LastQuestPickTime { get; set; }
    /// <summary>
    /// Time of the last quest abandon; CanAbandonQuestAtTime allows one per UTC calendar day, and
    /// MinValue means never.
    /// </summary>
    [DataMember(Order = 167)]
    public DateTime LastQuestAbandonTime { get; set; }

    /// <summary>
    /// Allows one abandon per UTC calendar day: true if never abandoned, or if utcNow's date is
    /// after the last abandon's date. Last abandon at 23:50 on day 5 and utcNow at 00:10 on day 6
    /// gives true; utcNow at 22:00 on day 5 gives false.
    /// </summary>
    public bool CanAbandonQuestAtTime(DateTime utcNow)
    {
        if (LastQuestAbandonTime == DateTime.MinValue)
        {
            return true;
        }
        // Only the Date parts are compared, so time of day plays no role.
        DateTime areEq = LastQuestAbandonTime.Date;
        DateTime utcDate = utcNow.Date;
        return (utcDate > areEq); // hasn't been abandoned today
    }


    /// <summary>
    /// Unlike the other flag setters, this one also invokes the static OnFTUEIntroCompleted hook,
    /// only when the flag turns on, and before the change event fires.
    /// </summary>
    protected bool mFTUEDone;
    [DataMember(Order = 172)]
    public bool FTUEDone {
        get {
            return mFTUEDone;
        }
        set {
            if (value == FTUEDone) { return; }
            mFTUEDone = value;
            if (value && OnFTUEIntroCompleted != null)
            {
                OnFTUEIntroCompleted();
            }
            this.FireStateChangeEvent(new TangoMeta.FMetaChangeFlag(TangoMeta.PlayerFlags.FTUEDone, value));
        }
    }

    /// <summary>
    /// Quests become pickable one per elapsed UTC day since the last pick, capped at
    /// FQuestManager.MaxActiveNonWelcomeWeekQuests; never having picked gives the cap.
    /// </summary>
    public int HowManyQuestsCanBePickedAtTime(DateTime utcNow)
    {
        if (LastQuestPickTime == DateTime.MinValue)
        {
            return FQuestManager.MaxActiveNonWelcomeWeekQuests;
        }
        var lastQPickDate = LastQuestPickTime.Date;
        var utcDate = utcNow.Date;
        if (utcDate > lastQPickDate)
        {
            // Last pick on day 3 and utcNow on day 5 gives 2 days, so the result is min(2, cap). A
            // utcNow on the same day as the last pick, or earlier, falls through to 0.
            int daysDiff = (utcDate - lastQPickDate).Days;
            return Math.Min(daysDiff, FQuestManager.MaxActiveNonWelcomeWeekQuests);
        }
        return 0;
    }

    [DataMember(IsRequired = false, Order = 191)]
	public int TotalPrizeCratesOpened { get; set; }

    /// <summary>
    /// Created empty in the constructor; SetGemPass and both loaders replace the object, after
    /// which SetupInstance must rewire its events.
    /// </summary>
    [DataMember(IsRequired = false, Order = 192)]
    public TangoMeta.FGemPass GemPass { get; protected set; }

    /// <summary>
    /// Arena level cap; it is declared here but the arena level setter does not enforce it.
    /// </summary>
    public const int cMaxArenaLevels = 5;

    /// <summary>
    /// Plain auto-property: it fires no change and is reset to 0 by Init.
    /// </summary>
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

    /// <summary>
    /// The stored UserName with any trailing '#' suffix cut off by GetUserFriendlyName.
    /// </summary>
    public string UserFriendlyName { get{ return GetUserFriendlyName(this.UserName); }}
    /// <summary>
    /// The stored UserName unchanged, suffix included.
    /// </summary>
    public string UserFullName { get{ return this.UserName; }} //AKA, the raw username, as is.
    /// <summary>
    /// username without the Guid extention.
    /// </summary>
    /// <param name="userFullOrFriendlyName"></param>
    /// <returns></returns>
    public static string GetUserFriendlyName(string userFullOrFriendlyName)
    {
        if (userFullOrFriendlyName == null)
        {
            return null;
        }
        // Cuts at the last '#', so "Name#abc#123" becomes "Name#abc", a name without '#' comes
        // back unchanged, and a name starting with '#' and containing no other becomes the empty
        // string.
        int guidIndex = userFullOrFriendlyName.LastIndexOf('#');
        if (guidIndex >= 0)
        {
            return userFullOrFriendlyName.Remove(guidIndex);
        }
        return userFullOrFriendlyName;
    }

    /// <summary>
    /// Change notifications. Each Add method for these removes the handler before adding it, so
    /// registering the same handler twice still gives one call; the matching Remove methods are
    /// safe to call for a handler that was never added.
    /// </summary>
    protected event System.Action<int, int> mNewCardEvent;
    protected event System.Action mNewThingsChangedEvent;
    protected event System.Action<string, int> mRemoveCardEvent;
    protected event System.Action<int, int> mNewShardEvent;
    protected event System.Action<int, int> mSealChangedEvent;
    protected event System.Action<int, int> mNewEggEvent;
    protected event System.Action mFusionStationChangedEvent;
    protected event System.Action mCraftingStationChangedEvent;
    /// <summary>
    /// Main outlet for FMetaChange records. SetStateChangeHandler replaces all subscribers with one
    /// handler, and FireStateChangeEvent raises it only while mEmitStateChangeEvents is true.
    /// </summary>
    protected event System.Action<FMetaChange> StateChangeEvent;
    /// <summary>
    /// Raised by Save(true) after the player is marked for persistence.
    /// </summary>
    public System.Action StateModifiedEvent;
    /// <summary>
    /// Raised by UpdateGold after the Gold change fires, including for a zero delta.
    /// </summary>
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
    /// <summary>
    /// Selected crystal. SetCurrentCrystalDBID only accepts unlocked ids, and BinRead substitutes
    /// the default crystal when the stored id is not unlocked.
    /// </summary>
    public int CurrentVanityCrystalDBID;
    /// <summary>
    /// Carried in both the binary and XML forms; nothing here changes it besides the loaders.
    /// </summary>
    public bool IsRegistered { get; set; }
    /// <summary>
    /// Set by Save and MarkForPersist, cleared by MarkPersisted; Deserialize also sets it when
    /// CreatedUtc was missing from the XML.
    /// </summary>
    public bool NeedsPersist { get; protected set; }
    /// <summary>
    /// Set by Deserialize(string) after a successful XML load.
    /// </summary>
    public bool HaveLoadedState { get; set; }
    /// <summary>
    /// Raised by EarnPlayerXp with before and after level data, once per positive award.
    /// </summary>
    public System.EventHandler<PlayerXpChangedEvent> XpChangedEvent;
    protected System.Action ManaChangedEvent;
    /// <summary>
    /// AddCard, AddCardSimple, AddSeal and AddEgg each append their change here in award order.
    /// </summary>
    public List<FMetaChange> SpecialRewards = new List<FMetaChange>();
    /// <summary>
    /// Lists that receive every fired change, keyed by list identity; recording continues even
    /// while mEmitStateChangeEvents is false.
    /// </summary>
    protected HashSet<List<FMetaChange>> mStateChangeRecorders = new HashSet<List<FMetaChange>>();
    /// <summary>
    /// Gate for the StateChangeEvent handler only. EnableStateChangeEvents and
    /// ApplySimpleMetaChanges toggle it; recorders are not affected.
    /// </summary>
    protected bool mEmitStateChangeEvents = true;
    /// <summary>
    /// When false, SetNewThing ignores calls unless forced. ApplySimpleMetaChanges turns it off
    /// while replaying so replayed awards do not raise new-item markers.
    /// </summary>
    protected bool mRecordNewThings = true;
    /// <summary>
    /// New-item markers grouped by category; SetNewThing changes it, ResetNewThings and Init empty
    /// it.
    /// </summary>
    public TangoMeta.FNewThingCollection NewThingCollection = new TangoMeta.FNewThingCollection();
    protected System.Action<string, string, string> mCampaignLevelUnlockedEvent;
    protected System.Action<string, string, string> mChallengeLevelUnlockedEvent;
    protected System.Action<TangoMeta.PlayerFeatures> mFeatureUnlockedEvent;
    /// <summary>
    /// Raised by UpdateExperimentVariants after the dictionary is replaced.
    /// </summary>
    protected System.Action ExperimentVariantsChanged;
    protected System.Action ServerTunedVariablesChanged;
    /// <summary>
    /// Public log sink; mSimDecks forwards its entries here through FirePublicLogEvent once
    /// SetupInstance has run.
    /// </summary>
    protected System.Action<TangoSim.FPublicLogEntry> mPublicLogEvent;

    /// <summary>
    /// Unlocked crystal DBIDs; UnlockVanityCrystal adds each at most once.
    /// </summary>
    [DataMember(Order = 271)]
    public List<int> UnlockedVanityCrystals = new List<int>();

    /// <summary>
    /// Stored for serialization only; nothing in this class reads it for time decisions, which use
    /// DateTime.UtcNow or a caller-supplied time.
    /// </summary>
    [DataMember(Order = 301)]
    public DateTime UtcNow { get; set; }

    /// <summary>
    /// Unlocked avatar names. BinWrite stores them as DBIDs through AvatarManager and BinRead maps
    /// them back, so names unknown to AvatarManager do not survive a binary round trip.
    /// </summary>
    [DataMember(Order = 315)]
    public List<string> UnlockedAvatars = new List<string>();
    
    /// <summary>
    /// Selected avatar name; the empty string makes GetCurrentAvatarIcon fall back to the default
    /// avatar.
    /// </summary>
    [DataMember(Order = 316)]
    public string CurrentAvatar = string.Empty;

    /// <summary>
    /// Incremented by every SetNewThing call that is not skipped.
    /// </summary>
    [DataMember(Order = 317)]
    protected int mNewThingVersion;

    [DataMember(Order = 319)]
    protected int mCurLevel;

    /// <summary>
    /// Fusion stations keyed by their station GUID string; AddFusionStation throws on a duplicate
    /// GUID.
    /// </summary>
    [DataMember(Order = 335)]
    public Dictionary<string, FFusionStation> OwnedFusionStations = new Dictionary<string, FFusionStation>();

    /// <summary>
    /// Crafting stations keyed by their station GUID string; the same duplicate rule applies.
    /// </summary>
    [DataMember(Order = 340)]
    public Dictionary<string, FCraftingStation> OwnedCraftingStations = new Dictionary<string, FCraftingStation>();

    /// <summary>
    /// Unlocked taunt names, converted to DBIDs for the binary stream like avatars.
    /// </summary>
    [DataMember(Order = 342)]
    public List<string> UnlockedTaunts = new List<string>();

    /// <summary>
    /// Reward video state per placement name, read by GetRewardVideoStatus and written by
    /// SetRewardVideoPlacementData.
    /// </summary>
    [DataMember(Order = 343)]
    public Dictionary<string, FRewardVideoPlacementData> RewardVideoData { get; protected set; }

    /// <summary>
    /// True when any bit of feature is set; for a combined mask this means at least one of its
    /// features is unlocked, and a zero mask is never unlocked.
    /// </summary>
    public bool IsPlayerFeatureUnlocked(TangoMeta.PlayerFeatures feature)
    {
        if ((UnlockedPlayerFeatures & feature) == TangoMeta.PlayerFeatures.None)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// None is ignored; otherwise the bits are ORed in and a Set change fires even if they were
    /// already set.
    /// </summary>
    public void CompleteForcedFlowProgress(TangoMeta.FlowProgress progress)
    {
        if (progress != TangoMeta.FlowProgress.None)
        {
            ForcedFlowProgress |= progress;
            this.FireStateChangeEvent(new TangoMeta.FMetaChangeFlowProgress(MetaChangeVerb.Set, progress));
        }
    }

    /// <summary>
    /// True when any bit of flow is set; a zero value gives false.
    /// </summary>
    public bool IsFlowProgressComplete(TangoMeta.FlowProgress flow)
    {
        return ((this.ForcedFlowProgress & flow) != 0);
    }

    /// <summary>
    /// A valid deck is the current deck, full according to GetIsDeckFull, with a FactionID that
    /// resolves to a known faction.
    /// </summary>
    public bool HasValidDeck()
    {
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
    /// Creates the collections that have no field initializer, so a fresh instance can be used and
    /// saved without null checks. DuelChestDBID -1 and MinBuildNumber -1 mean none yet. Sub-object
    /// events are not wired here; SetupInstance does that.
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
        DuelChestDBID = -1;
        DuelChestPoints = 0;
        DuelChestCooldown = DateTime.MinValue;
        LastQuestPickTime = DateTime.MinValue;
        LastQuestAbandonTime = DateTime.MinValue;
        RandomSeedQueue = new FRandomSeedQueue();
        Quests = new FQuests();
        GemPass = new TangoMeta.FGemPass();
        MinBuildNumber = -1;
    }

	/// <summary>
	/// Resets to new-player values and empties collections in place, so any outside reference to a
	/// collection sees it empty. BinRead and Deserialize(XmlDocument) call it first. It leaves the
	/// flag properties, MinBuildNumber, FacebookID, NumNewCardsNotViewed, MigrationStep,
	/// CreatedUtc, mEggs, GemPass, RandomSeedQueue, the tuned-variable and experiment dictionaries
	/// and GameRecords untouched.
	/// </summary>
	public void Init()
	{
		UserName = null;

		Gold = 0;
		Gems = 0;
		Ink = 0;

		Mana = 0;

		Dust = 0;
		RankedScore = 0;
		RankedSeasonID = 0;
		RankedWinStreak = 0;

        // Goes through the PlayerLevel setter, which raises no level hook for 0.
        PlayerLevel = 0;
        NextLevelXp = 0;

		SessionLevelAttempts = 0;
		SessionWins = 0;
		NumSessions = 0;
		TotalLevelAttempts = 0;
		TotalWins = 0;
		WonLastAttempt = false;

		CurrentLevel = 0; // Level this player is currently on (campaign only)
		LastLevelUpCelebration = 1; // Last level up celebration this user saw
		CurrentArenaLevel = 0;

		// Session and gift times start at the current UTC time rather than MinValue, so a reset
		// player looks freshly logged in.
		SessionStartDateTime = DateTime.UtcNow;
		SessionSavedDateTime = DateTime.UtcNow;
		LastLoginGiftTime = DateTime.UtcNow;

		UnlockedPlayerFeatures = PlayerFeatures.None;
		ForcedFlowProgress = FlowProgress.None;
		// Requires FMeta.AvatarManager to be available, since the default avatar comes from it.
		CurrentAvatar = FMeta.AvatarManager.GetDefaultAvatarName();

		// Only the field collections are cleared; a collection replaced later by BinRead is a new
		// object and starts unwired until SetupInstance runs.
		mSimDecks.Clear();
		mVanityOptionsOwned.Clear();
		mVanityOptions.Clear();
		mCards.Clear();
		mCardsEarned.Clear();
		mShards.Clear();
		mSeals.Clear();
		mPacks.Clear();
		mCampaignLevels.Clear();
        mChallengeLevels.Clear();
        Quests.Clear();

		UnlockedAvatars.Clear();
        UnlockedVanityCrystals.Clear();
        OwnedFusionStations.Clear();
        OwnedCraftingStations.Clear();
        UnlockedTaunts.Clear();

		RewardChestCooldown.Clear();
		RewardVideoData.Clear();

		PunchCardChestLastPunchTime.Clear();
		PunchCardChestLastPunchLevel.Clear();

        StarterPackExpiration = DateTime.MinValue;
        GoldTrickleDate = DateTime.MinValue;
        GoldTrickleDailyPayout = 0;

        DuelChestDBID = -1;
        DuelChestPoints = 0;
        DuelChestCooldown = DateTime.MinValue;
		LastQuestPickTime = DateTime.MinValue;
		LastQuestAbandonTime = DateTime.MinValue;

		NewThingCollection.Clear();
	}

	/// <summary>
	/// Zero or negative amounts are ignored without a message.
	/// </summary>
	public void EarnGold(int delta)
	{
		if(delta > 0)
			UpdateGold(delta);
	}

	/// <summary>
	/// Returns true for any positive amount and subtracts it without comparing it with Gold;
	/// callers such as StartFusion check the balance before spending.
	/// </summary>
	public bool SpendGold(int delta)
	{
		if(delta > 0)
		{
			UpdateGold(-delta);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Shared by earn, spend and AddResource: applies the signed delta, adds its size to the
	/// lifetime earned or spent stat, fires a Gold resource Update change carrying the signed
	/// delta, then calls GoldChangedEvent. A zero delta still fires the change and callback but
	/// touches no stat.
	/// </summary>
	protected void UpdateGold(int delta)
	{
		Gold += delta;
		
		if(MetaManager != null)
		{
			var statsManager = MetaManager.GetStatsManager();
			if(statsManager != null)
			{
				// The stat is unsigned, so a spend of -50 is recorded as +50 under
				// LifetimeGoldSpent.
				if(delta > 0)
					statsManager.Increment("LifetimeGoldEarned", (ulong)delta);
				else if(delta < 0)
					statsManager.Increment("LifetimeGoldSpent", (ulong)(-delta));
			}
		}
        // The change carries the delta, not the new balance; replaying it through
        // HandleChangeUpdateResource adds the same delta again.
        FireStateChangeEvent(new FMetaChangeResource(MetaChangeVerb.Update, "Gold", delta));
		if(GoldChangedEvent != null)
			GoldChangedEvent();
	}
	
	/// <summary>
	/// Removing first keeps a single subscription per handler even if this is called repeatedly.
	/// </summary>
	public void AddGoldChangedEvent(Action action)
	{
		GoldChangedEvent -= action;
		GoldChangedEvent += action;
	}

	public void RemoveGoldChangedEvent(Action action)
	{
		GoldChangedEvent -= action;
	}

	public void AddExperimentVariantChangedEvent(Action action)
	{
		ExperimentVariantsChanged -= action;
		ExperimentVariantsChanged += action;
	}

	public void RemoveExperimentVariantChangedEvent(Action action)
    {
        ExperimentVariantsChanged -= action;
	}

	public void AddServerTunedVariablesChangedEvent(Action action)
    {
        ServerTunedVariablesChanged -= action;
        ServerTunedVariablesChanged += action;
    }

    public void RemoveServerTunedVariablesChangedEvent(Action action)
    {
        ServerTunedVariablesChanged -= action;
	}

    /// <summary>
    /// Same single-subscription pattern; RankChangedEvent is raised by EarnRankedScore and
    /// SetRankedScore.
    /// </summary>
    public void AddRankChangedEvent(Action action)
	{
		RankChangedEvent -= action;
		RankChangedEvent += action;
	}

	/// <summary>
	/// Positive-only wrapper around UpdateGems; zero or negative is ignored.
	/// </summary>
	public void EarnGems(int delta)
	{
		if(delta > 0)
			UpdateGems(delta);
	}

	/// <summary>
	/// Returns true for any positive amount; no balance check is made here.
	/// </summary>
	public bool SpendGems(int delta)
	{
		bool success = false;
		if(delta > 0)
		{
			UpdateGems(-delta);
			success = true;
		}
		return success;
	}

	/// <summary>
	/// Same sequence as UpdateGold for gems: adjust, record the lifetime gems stat by sign, fire
	/// the Gems Update change, call GemsChangedEvent.
	/// </summary>
	protected void UpdateGems(int delta)
	{
		Gems += delta;
		
		if(MetaManager != null)
		{
			var statsManager = MetaManager.GetStatsManager();
			if(statsManager != null)
			{
				if(delta > 0)
					statsManager.Increment("LifetimeGemsEarned", (ulong)delta);
				else if(delta < 0)
					statsManager.Increment("LifetimeGemsSpent", (ulong)(-delta));
			}
		}

		FireStateChangeEvent(new FMetaChangeResource(MetaChangeVerb.Update, "Gems", delta));
		if(GemsChangedEvent != null)
			GemsChangedEvent();
	}

	public void EarnInk(int delta)
	{
		if(delta > 0)
			UpdateInk(delta);
	}

	// Only used by the debug command, make sure its easier to see where this is called in all cases
	public void CheatQuestTimers( DateTime? updateLastQuestPickTime = null, DateTime? updateLastQuestAbandonTime = null )
	{
		// Only the timers given a value are overwritten; the fired change carries both nullable
		// values so a replay updates the same subset.
		if( updateLastQuestPickTime != null )
			LastQuestPickTime = (DateTime)updateLastQuestPickTime;
		if( updateLastQuestAbandonTime != null )
			LastQuestAbandonTime = (DateTime)updateLastQuestAbandonTime;

		FireStateChangeEvent( FMetaChangeQuest.CreateUpdateTimersOnly( updateLastQuestPickTime, updateLastQuestAbandonTime ) );
	}

	/// <summary>
	/// Returns true for any positive amount; no balance check is made here.
	/// </summary>
	public bool SpendInk(int delta)
	{
		bool success = false;
		if(delta > 0)
		{
			UpdateInk(-delta);
			success = true;
		}
		return success;
	}

	/// <summary>
	/// Same sequence as UpdateGold for ink: adjust, record the lifetime ink stat by sign, fire the
	/// Ink Update change, call InkChangedEvent.
	/// </summary>
	protected void UpdateInk(int delta)
	{
		Ink += delta;

		if(MetaManager != null)
		{
			var statsManager = MetaManager.GetStatsManager();
			if(statsManager != null)
			{
				if(delta > 0)
					statsManager.Increment("LifetimeInkEarned", (ulong)delta);
				else if(delta < 0)
					statsManager.Increment("LifetimeInkSpent", (ulong)(-delta));
			}
		}

		FireStateChangeEvent(new FMetaChangeResource(MetaChangeVerb.Update, "Ink", delta));

		if(InkChangedEvent != null)
		{
			InkChangedEvent();
		}
	}

	/// <summary>
	/// Raw progress adjustment used by AddResource("XP"): no level-up check, no loot and no change
	/// event.
	/// </summary>
	protected void UpdateNextLevelXp(int delta)
	{
		NextLevelXp += delta;
	}
	
	/// <summary>
	/// Raw level adjustment used by AddResource("Level"); the PlayerLevel setter still raises its
	/// OnLevel hook if the result is 2 to 6.
	/// </summary>
	protected void UpdatePlayerLevel(int delta)
	{
		PlayerLevel += delta;
	}

	public void AddGemsChangedEvent(Action action)
	{
		GemsChangedEvent -= action;
		GemsChangedEvent += action;
	}

	public void RemoveGemsChangedEvent(Action action)
	{
		GemsChangedEvent -= action;
	}

	public void AddInkChangedEvent(Action action)
	{
		InkChangedEvent -= action;
		InkChangedEvent += action;
	}

	public void RemoveInkChangedEvent(Action action)
	{
		InkChangedEvent -= action;
	}

	/// <summary>
	/// Exact equality with the manager's MaxLevel; a level above it reads as not at max.
	/// </summary>
	public bool IsAtMaxPlayerLevel()
	{
		return PlayerLevel == FMetaProtoPlayerLevelManager.MaxLevel;
	}
	
	/// <summary>
	/// Adds positive XP and levels up as many times as it covers. Starting at level 3 with 40
	/// progress, earning 250 when level 4 costs 100 and level 5 costs 150: 290 covers 100 to reach
	/// level 4 with 190, 190 covers 150 to reach level 5 with 40, and 40 falls short of level 6,
	/// ending the loop.
	/// </summary>
	public PlayerXpChangedEvent EarnPlayerXp(int delta, FMetaManager metaManager)
	{
		var playerXpChangedEvent = new PlayerXpChangedEvent();
		playerXpChangedEvent.PriorLevel = PlayerLevel;
		playerXpChangedEvent.PriorNextLevelXp = NextLevelXp;
		playerXpChangedEvent.NewLevel = PlayerLevel;
		playerXpChangedEvent.NewNextLevelXp = NextLevelXp;

		// For a non-positive delta the returned object has prior equal to new, and no callbacks,
		// changes or unlock checks run.
		if(delta <= 0)
			return playerXpChangedEvent;
		
		// Progress is added first so the loop below can spend it across several levels in one
		// award.
		NextLevelXp += delta;

		FMetaProtoPlayerLevel protoPlayerLevel;
		int xpCost;
		do
		{
			// Each pass looks at the cost of the level after the current one, which is why
			// PlayerLevel must be incremented before the next pass.
			protoPlayerLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel + 1);
			if(protoPlayerLevel != null)
			{
				xpCost = protoPlayerLevel.XpCost;
				if(NextLevelXp >= xpCost)
				{
					// level up
					PlayerLevel += 1;
					// The new level's loot is applied right after the increment, since
					// ApplyPlayerLevelUpdates reads PlayerLevel to pick the loot table; the cost
					// is subtracted after.
					ApplyPlayerLevelUpdates(metaManager);
					NextLevelXp -= xpCost;
				}
				else
				{
					// Clearing the local ends the do-while without a separate flag.
					protoPlayerLevel = null;
				}
			}
			else
			{
				// With no proto for the next level the player is at the top: leftover XP is
				// discarded and protoPlayerLevel stays null, so the loop ends.
				NextLevelXp = 0;
			}
		}
		while(protoPlayerLevel != null);

        // New values are read after the loop, so the event reports the final level and progress of
        // the whole award.
        playerXpChangedEvent.NewLevel = PlayerLevel;
		playerXpChangedEvent.NewNextLevelXp = NextLevelXp;
		
		if(XpChangedEvent != null)
		{
			XpChangedEvent(this, playerXpChangedEvent);
		}

		// Generate a "fake" state change event since player levels are still an "add" in meta, but we really want these converted into "sets".
		FireStateChangeEvent(new FMetaChangePlayerLevel(MetaChangeVerb.Set, PlayerLevel, playerXpChangedEvent.NewLevel - playerXpChangedEvent.PriorLevel, NextLevelXp, delta));

		// Check level-based unlocks:
		IPlayerStats playerStats = null;
		// Without a meta manager the unlock check runs with null player stats.
		if (metaManager != null)
			playerStats = metaManager.GetStatsManager().PlayerStatsReadable;
		var data = new FMetaRequirementData { PlayerMeta = this, PlayerStats = playerStats };
		// CheckUnlocks runs after every positive award, even one that did not level up.
		FMeta.CheckUnlocks(data);

		return playerXpChangedEvent;
	}
	
	/// <summary>
	/// Raises the level by awarding the exact XP through EarnPlayerXp, so loot and events run for
	/// each level passed. A lower target returns false; equal or higher returns true even when no
	/// XP is needed. If GetFullXPNeededForLevel gives 300 for level 2 and 900 for level 4, a level
	/// 2 player with 50 progress gets 550 XP, or 549 with almost.
	/// </summary>
	public bool SetPlayerLevel(int level, bool almost, FMetaManager metaManager)
	{
		if(PlayerLevel > level)
		{
			// can't level down
			return false;
		}

		// Both totals come from the same level table, so their difference minus current progress
		// is what remains to reach the target.
		int currentTotalXp = FMetaProtoPlayerLevelManager.GetFullXPNeededForLevel(PlayerLevel);
		int desiredTotalXp = FMetaProtoPlayerLevelManager.GetFullXPNeededForLevel(level);
		int xpTotransform = desiredTotalXp - currentTotalXp - NextLevelXp;
		// With almost the player stops one XP short of the target level.
		if(almost)
		{
			xpTotransform -= 1; // give the player a little xp so they still want to play
		}

		if (xpTotransform > 0)
		{
			EarnPlayerXp(xpTotransform, metaManager);
		}

		return true;
	}
	
	/// <summary>
	/// Rolls the loot table named by the current level's proto, if any, with the meta manager's
	/// current random source; a level without a table or with an unknown table grants nothing.
	/// </summary>
	protected void ApplyPlayerLevelUpdates(FMetaManager metaManager)
	{
		var protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel);
		if(protoLevel != null && !String.IsNullOrEmpty(protoLevel.LootTable))
		{
			var lootTable = FMeta.LootTableManager.GetLootTable(protoLevel.LootTable);
			if(lootTable != null)
			{
				RollAndApplyLootTable(lootTable, metaManager, null);
			}
		}
	}

	// Returns the total amount of xp the player has ever earned. 
	// This includes the empty xp earned at max level.
	public int GetFullPlayerXp()
	{
		int totalXp = 0;
		// Sums XpCost over levels 1 to PlayerLevel, skipping levels without a proto, then adds
		// progress; costs 0, 100 and 150 for levels 1 to 3 with 40 progress give 290.
		for(int i = 1; i <= PlayerLevel; ++i)
		{
			FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(i);
			if(protoLevel != null)
			{
				totalXp += protoLevel.XpCost;
			}
		}
		totalXp += NextLevelXp;
		return totalXp;
	}

	// Returns the total amount of xp the player needs to go from the prior level to their next level.
	public int GetCurrentLevelXpCost()
	{
		FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel);
		// Level 0, or any level without a proto, gives 0.
		if (protoLevel == null)
			return 0;
		return protoLevel.XpCost;
	}

	// Returns the total amount of xp the player needs to go from the current level to their next level (will be locked at the max level).
	public int GetNextLevelXpCost()
	{
		// Cost of the level after the current one; 0 past the last defined level.
		FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel + 1);
		if (protoLevel == null)
			return 0;
		return protoLevel.XpCost;
	}

	// Returns the amount of xp the player needs to level-up. 
	// At the max-level this will return 0, since the player will have hit the cap the moment they reach the max level
	public int GetPlayerXpToNextLevel()
	{
		// Next level cost minus progress: a cost of 150 with 40 progress gives 110.
		FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel + 1);
		if(protoLevel == null)
			return 0;
		return protoLevel.XpCost - NextLevelXp;
	}
	
	/// <summary>
	/// Reads the manager's MaxLevel directly.
	/// </summary>
	public int GetMaxPlayerLevel()
	{
		return FMetaProtoPlayerLevelManager.MaxLevel;
	}

	// SHOULD ONLY BE USED DURING INITIALIZING
	public void SetPlayerLevelAndXP(int level, int nextLevelXp)
	{
		// Direct assignment with no loot and no change event, but the PlayerLevel setter still
		// raises OnLevel hooks for 2 to 6. HandleChangeSetPlayerLevel uses this to apply synced
		// levels.
		PlayerLevel = level;
		NextLevelXp = nextLevelXp;
	}
	
	// set all flags
	public void SetFlags(PlayerFlags flags)
	{
		// Assigns every known flag from the mask, so a bit absent from flags turns that flag off;
		// each property fires its own change only if its value changes.
		FTUEDone = (flags & PlayerFlags.FTUEDone) != 0;
		AllowSandboxIAP = (flags & PlayerFlags.AllowSandboxIAP) != 0;
		IgnoreDeckLimit = (flags & PlayerFlags.IgnoreDeckLimit) != 0;
		HasLootedDarkElfStarterDeck = (flags & PlayerFlags.HasLootedDarkElfStarterDeck) != 0;
		HasLootedWardenStarterDeck = (flags & PlayerFlags.HasLootedWardenStarterDeck) != 0;
		HasLootedCouncilStarterDeck = (flags & PlayerFlags.HasLootedCouncilStarterDeck) != 0;
        HasLootedRandomCraftingGems = (flags & PlayerFlags.HasLootedRandomCraftingGems) != 0;
        HasLootedRandomCraftingInk = (flags & PlayerFlags.HasLootedRandomCraftingInk) != 0;
    }

	// check a single flag
	public bool IsFlagSet(PlayerFlags flag)
	{
		// Expects exactly one flag; a combined mask matches no case, logs a warning and returns
		// false.
		switch(flag)
		{
			case PlayerFlags.FTUEDone:
				return FTUEDone;
			case PlayerFlags.AllowSandboxIAP:
				return AllowSandboxIAP;
			case PlayerFlags.IgnoreDeckLimit:
				return IgnoreDeckLimit;
			case PlayerFlags.HasLootedDarkElfStarterDeck:
				return HasLootedDarkElfStarterDeck;
			case PlayerFlags.HasLootedWardenStarterDeck:
				return HasLootedWardenStarterDeck;
			case PlayerFlags.HasLootedCouncilStarterDeck:
				return HasLootedCouncilStarterDeck;
            case PlayerFlags.HasLootedRandomCraftingGems:
                return HasLootedRandomCraftingGems;
            case PlayerFlags.HasLootedRandomCraftingInk:
                return HasLootedRandomCraftingInk;
            // Flags added to PlayerFlags later need a case here, or they always read false through
            // this method.
            default:
				FCoreUtil.Warning("FPlayerMeta.IsFlagSet - no handler for flag '{0}'", flag.ToString());
				return false;
		}
	}

	// sets a single flag
	public void SetASingleFlag(PlayerFlags flags)
	{
		// Handles only the two random-crafting flags. When flags equals one of them the masked
		// test is always true, so this can only turn that flag on; any other value is ignored
		// without a warning.
		switch (flags)
		{
            case PlayerFlags.HasLootedRandomCraftingGems:
                HasLootedRandomCraftingGems = (flags & PlayerFlags.HasLootedRandomCraftingGems) != 0;
                break;
            case PlayerFlags.HasLootedRandomCraftingInk:
                HasLootedRandomCraftingInk = (flags & PlayerFlags.HasLootedRandomCraftingInk) != 0;
                break;
        }
    }

	// Resources
	public void AddResource(string resource, int quantity)
	{
		// Raw signed adjustment by resource name. Unlike EarnResource it accepts negatives, and
		// for XP and Level it does no level-up, loot or unlock work. Names are case-sensitive; an
		// unknown one is logged and ignored.
		switch(resource)
		{
			case "Gold": UpdateGold(quantity); break;
			case "Gems": UpdateGems(quantity); break;
            case "Ink": UpdateInk(quantity); break;
			// XP here moves only the progress toward the next level, so it can exceed the next
			// level's cost until EarnPlayerXp next runs.
			case "XP": UpdateNextLevelXp(quantity); break;
			case "Level": UpdatePlayerLevel(quantity); break;
			default: FCoreUtil.Log("Unknown resource: '{0}'", resource); break;
		}
    }

	/// <summary>
	/// Positive-only award path used by complex changes: Gold, Gems and Ink ignore non-positive
	/// amounts, XP runs the full level-up logic, and Level can only raise the level.
	/// </summary>
	protected void EarnResource(string resource, int quantity, FMetaManager metaManager)
	{
		switch(resource)
		{
			case "Gold": EarnGold(quantity); break;
			case "Gems": EarnGems(quantity); break;
            case "Ink": EarnInk(quantity); break;
			case "XP": EarnPlayerXp(quantity, metaManager); break;
			// quantity is a target level, not an increment: at level 5, Level 8 raises to 8 and
			// Level 3 is ignored.
			case "Level": if(PlayerLevel < quantity) SetPlayerLevel(quantity, false, metaManager); break; // one time only, only go up
			default: FCoreUtil.Log("Unknown resource: '{0}'", resource); break;
		}
	}

	// Returns the count of the passed-in resource
    public int GetResourceCount(string resource)
    {
        // XP returns progress toward the next level, not total XP, and Level returns PlayerLevel.
        // Unknown names log and return 0, which recipe checks then read as owning none.
        switch (resource)
        {
            case "Gold": return Gold;
            case "Gems": return Gems;
            case "Ink": return Ink;
            case "XP": return NextLevelXp;
            case "Level": return PlayerLevel;
			case "SealRarity1":
			case "SealRarity2":
			case "SealRarity3":
			case "SealRarity4":
			// The five SealRarity names share one lookup that maps the name to a seal key through
			// MaterialType.
			case "SealRarity5": return SealsOwned(resource);
			default: FCoreUtil.Log("Unknown resource: '{0}'", resource); return 0;
        }
    }

	/// <summary>
	/// Counterpart of AddResource for spending: currencies go through the positive-only Spend
	/// methods, seal names are turned into a rarity DBID and removed, and XP and Level are only
	/// logged.
	/// </summary>
	protected void SpendResource(string resource, int amount)
	{
		switch(resource)
		{
			case "Gold": SpendGold(amount); break;
			case "Gems": SpendGems(amount); break;
			case "Ink": SpendInk(amount); break;
			case "SealRarity1":
			case "SealRarity2":
			case "SealRarity3":
			case "SealRarity4":
			// RemoveSeal fails and leaves the count unchanged when fewer seals are owned than
			// asked.
			case "SealRarity5": RemoveSeal(FMaterialCostHelper.GetSealRarityDBID(resource), amount); break;
			case "XP":
			case "Level": FCoreUtil.Log("Can't spend these at this point: '{0}'", resource); break;
			default: FCoreUtil.Log("Unknown resource: '{0}'", resource); break;
		}
	}

	/// <summary>
	/// Tops up the seed queue and, when FillQueue added any seeds, marks the player for persistence
	/// and raises StateModifiedEvent. Returns the added seeds, empty when none were added.
	/// </summary>
	public List<int> FillRandomSeedQueue()
	{
		List<int> seeds = RandomSeedQueue.FillQueue();
		if(seeds.Count > 0)
		{
			Save(true);
		}
		return seeds;
	}

	/// Helper wrapper for adding a card to meta by its sim DBID.
	public TangoMeta.FMetaChangeCard AddCard(int dbid, int quantity = 1)
	{
		// An unknown DBID returns null with no warning; a known one defers to the name overload
		// and its full award path.
		var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
		if (cardProto != null)
		{
			return AddCard(cardProto.Name, quantity);
		}

		return null;
	}


// Returns a meta change with the card that was added.
	public FMetaChangeCard AddCard(string cardName, int quantity = 1, bool logResults = false)
    {
		int originalCount = 0;
		// originalCount is read before the update, so the faction progress below sees the count
		// before this award; an unknown name leaves it 0.
		mCards.TryGetValue(cardName, out originalCount);

		// Create meta change
		FMetaChangeCard metaChangeCard;

        // Full award path, in order: find the proto, build a Create or Delta change and update
        // mCards, register faction progress, count stats, record the earned total, unlock
        // completed vanity options, notify listeners, fire the change, flag the card new and
        // append it to SpecialRewards.
        var cardProto = FSimProtoCardManager.GetProtoCard(cardName);
		if(cardProto == null)
		{
			FCoreUtil.Warning("AddCard - could not find card named '" + cardName + "'");
			return null;
		}
		if(logResults)
			FCoreUtil.Log("AddCard - added {0} cards of '{1}'", quantity, cardName);
			
        // An existing entry gets a Delta change and a new one a Create change; if building the
        // change fails, null is returned before mCards is touched.
        if (mCards.ContainsKey(cardName))
        {
			if(FMetaChangeCard.Create(MetaChangeVerb.Delta, cardName, quantity, out metaChangeCard) == false)
			{
				FCoreUtil.Warning("AddCard - failed to create delta meta change for card " + cardName);
				return null;
			}

			mCards[cardName] += quantity;
        }
        else
        {
			if(FMetaChangeCard.Create(MetaChangeVerb.Create, cardName, quantity, out metaChangeCard) == false)
        	{
				FCoreUtil.Warning("AddCard - failed to create create meta change for card " + cardName);
				return null;
        	}

            mCards.Add(cardName, quantity);
        }

		// Update faction progress
		FStatsManager statsManager = null;
		// Faction progress and stats only happen when a MetaManager is attached; without one the
		// card is still added and the change still fires.
		if(MetaManager != null)
		{
			var awardContext = MetaManager.GetAwardContext();
			if(awardContext != null)
			{
				// Owning 1 of a card with DeckLimit 2 and earning 3 registers min(3, 2 - 1) = 1;
				// at or over the limit nothing is registered.
				if (originalCount < cardProto.DeckLimit)
				{
					// Don't count cards that would just be converted to dust.
					awardContext.RegisterRewardCardProgress(cardProto.FactionID, Math.Min(quantity, cardProto.DeckLimit - originalCount));
				}
			}

			// A MetaManager here is expected to return a stats manager, since the increment below
			// uses it without a check.
			statsManager = MetaManager.GetStatsManager();
			ulong totalCardsEarned = 0;
			// Zero or negative quantities still adjust mCards but record no CardsEarned stat.
			if(quantity > 0)
			{
				totalCardsEarned = (ulong)quantity;
				statsManager.Increment("CardsEarned", cardName, totalCardsEarned);
			}
		}

		// Store card DBID in player meta as "card earned".
		AddCardEarned(cardProto.DBID, quantity);
		
		// Check for vanity card unlocks. The FBD Unlock table has boards for multiple copies of the
		// same card, which should facilitate playability in different modes. For now, we're requiring
		// either of those to be maxed before unlocking the vanity card.
		var data = new FMetaRequirementData
		{
			PlayerMeta = this,
			PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null
		};
		// After the count changes, every option of the card's vanity card whose requirements are
		// now met is added to the owned list; options already owned are skipped inside
		// UnlockVanityOptionsOwned.
		FProtoVanityCard vanityCard = TangoMeta.FMeta.MetaCardManager.GetVanityCard(cardProto);
		if (vanityCard != null)
		{
			foreach (FProtoVanityCardOption vanityOption in vanityCard.VanityOptions.Values)
			{
				if (vanityOption.IsComplete(data))
				{
					UnlockVanityOptionsOwned(vanityOption.DBID);
				}
			}
		}

		// Notify for tutorial and tally stuff?
       	if (mNewCardEvent != null)
			mNewCardEvent(cardProto.DBID, quantity);
		
		
		// Push onto the meta stack
		FireStateChangeEvent(metaChangeCard);

		// Marks the card new under Inventory with its Card GDBID; this is ignored while
		// mRecordNewThings is false.
		SetNewThing(NewThingCategory.Inventory, cardProto.GetGDBID(MetaChangeEntity.Card), true);

		// Add to the special rewards list.
		SpecialRewards.Add(metaChangeCard);

		return metaChangeCard;
	}
	
	// Just adds a card to the players inventory. All of the other party actions resulting from
	// awarding a new card (running progression, showing new card panel, etc) will only happen for "non" simple adds.
	public void AddCardSimple(int cardDBID, int quantity = 1 )
	{
		// An unknown DBID is ignored without a message.
		var cardProto = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
		if (cardProto != null)
		{
			AddCardSimple(cardProto.Name, quantity);
		}
	}

	public void AddCardSimple( string cardName, int quantity = 1 )
	{
		// Inventory-only add: it updates mCards, raises mNewCardEvent, fires the change and
		// appends to SpecialRewards, but skips faction progress, stats, mCardsEarned, vanity
		// unlocks and new-item markers. The Create and Delta change handlers use this path.
		var cardProto = FSimProtoCardManager.GetProtoCard(cardName);
		if(cardProto == null)
		{
			FCoreUtil.Log("AddCard - could not find card named '" + cardName + "'");
			return;
		}

		FMetaChangeCard metaChangeCard;
		// Create for a new entry and Delta for an existing one, as in AddCard; a failed change
		// build leaves mCards untouched.
		if(mCards.ContainsKey(cardName))
		{
			if(FMetaChangeCard.Create(MetaChangeVerb.Delta, cardName, quantity, out metaChangeCard) == false)
			{
				FCoreUtil.Log("AddCard - failed to create create meta change for card " + cardName);
				return;
			}
			mCards[cardName] += quantity;
		}
		else
		{
			if(FMetaChangeCard.Create(MetaChangeVerb.Create, cardName, quantity, out metaChangeCard) == false)
			{
				FCoreUtil.Log("AddCard - failed to create create meta change for card " + cardName);
				return;
			}
			mCards.Add(cardName, quantity);
		}

		// Notify for tutorial and tally and questing stuff?
		if(mNewCardEvent != null)
			mNewCardEvent(cardProto.DBID, quantity);


		// Push onto the meta stack
		FireStateChangeEvent(metaChangeCard);

		// Add to the special rewards list.
		SpecialRewards.Add(metaChangeCard);
	}

	/// <summary>
	/// Single-subscription pattern; mNewCardEvent receives the card DBID and the quantity added.
	/// </summary>
	public void AddNewCardEvent(Action<int, int> d)
	{
		mNewCardEvent -= d;
		mNewCardEvent += d;
	}

	public void RemoveNewCardEvent(Action<int, int> d)
	{
		mNewCardEvent -= d;
	}

	/// <summary>
	/// Removing 2 of 3 leaves 1 with a Delta change of -2; removing 3 of 3 or passing -1 deletes
	/// the entry with a Remove change; removing 4 of 3, or a card not owned, returns false with no
	/// change. mRemoveCardEvent receives the quantity as passed, including -1.
	/// </summary>
	public bool RemoveCard(string cardName, int quantity = -1 )
	{
		int count;
		FMetaChangeCard metaChangeCard;
		if(mCards.TryGetValue(cardName, out count))
		{
			if(quantity == -1 || count == quantity)
			{
				if (FMetaChangeCard.Create(MetaChangeVerb.Remove, cardName, 0, out metaChangeCard) == false)
				{
					FCoreUtil.Log("RemoveCard - failed to create remove meta change for card " + cardName);
					return false;
				}
				mCards.Remove(cardName);
			}
			else if(count > quantity)
			{
				if (FMetaChangeCard.Create(MetaChangeVerb.Delta, cardName, -quantity, out metaChangeCard) == false)
				{
					FCoreUtil.Log("RemoveCard - failed to create delta meta change for card " + cardName);
					return false;
				}
				mCards[cardName] -= quantity;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
		
		// The callback runs before the change fires, so listeners already see the updated count.
		if (mRemoveCardEvent != null)
			mRemoveCardEvent(cardName, quantity);

		FireStateChangeEvent(metaChangeCard);

		return true;
	}

	// for removing using a meta change event, which doesn't actually remove when its not pushed to meta
	public void CallRemoveCardEvent(string cardName, int quantity)
	{
		if (mRemoveCardEvent != null)
			mRemoveCardEvent(cardName, quantity);
	}

	public void AddRemoveCardEvent(Action<string, int> d)
	{
		mRemoveCardEvent -= d;
		mRemoveCardEvent += d;
	}

	public void RemoveRemoveCardEvent(Action<string, int> d)
	{
		mRemoveCardEvent -= d;
	}
	
	/// <summary>
	/// Null map or unknown name gives 0.
	/// </summary>
	public int CardsOwned(string cardName)
	{
		int cardsOwned;
		if(mCards == null || mCards.TryGetValue(cardName, out cardsOwned) == false)
			return 0;
		return cardsOwned;
	}

	/// <summary>
	/// An unknown faction DBID returns false with both counts 0.
	/// </summary>
	public bool GetSlottableCardCount(int factionID, out int total, out int owned)
	{
		total = 0;
		owned = 0;

		var faction = FSimFactionManager.GetFactionByDBID(factionID);
		if (faction == null)
		{
			return false;
		}

		return GetSlottableCardCount(faction, out total, out owned);
	}

	/// <summary>
	/// total sums DeckLimit over the faction's deck-usable proto cards, and owned sums owned copies
	/// capped at each limit. Two cards with limit 2, owning 3 and 1, give total 4 and owned 3. Only
	/// a null faction gives false.
	/// </summary>
	public bool GetSlottableCardCount(FSimFaction faction, out int total, out int owned)
	{
		total = 0;
		owned = 0;

		if (faction == null)
		{
			return false;
		}
		
		// Iterate over all cards in this faction that can be slotted in a deck
		List<FSimProtoCard> cardsInFaction = new List<FSimProtoCard>();
		FSimProtoCardManager.GetProtoCardsByFactionDBID(faction.DBID, true, cardsInFaction);
		for (int i = 0; i < cardsInFaction.Count; ++i)
		{
			// Add to the total the max number that can be placed in a deck
			total += cardsInFaction[i].DeckLimit;
			
			// Add to the owned count the number the play has *not* dusted on the result screen
			int numOwned = CardsOwned(cardsInFaction[i].Name);
			// Extra copies above the limit are not counted, so owned never exceeds total.
			if (numOwned > 0)
			{
				// Subtract amount over the deck limit
				if (numOwned > cardsInFaction[i].DeckLimit)
				{
					numOwned = cardsInFaction[i].DeckLimit;
				}
				owned += numOwned;
			}
		}
		return true;
	}

	/// <summary>
	/// Snapshot of mCards as name and count pairs in dictionary enumeration order; later changes to
	/// mCards do not affect the list.
	/// </summary>
	public List<FSimDeckCardCount> CardsAsSimDeckCardCount()
	{
		List<FSimDeckCardCount> cards = new List<FSimDeckCardCount>(mCards.Count);

		foreach (var card in mCards)
		{
			var simCardCount = new FSimDeckCardCount(card.Key, card.Value);
			cards.Add(simCardCount);
		}

		return cards;
	}

	/// <summary>
	/// Unknown card names give 0.
	/// </summary>
	public int GetCardsEarned(string cardName)
	{
		int cardCount = 0;
		FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(cardName);
		if (protoCard != null)
		{
			cardCount = GetCardsEarned(protoCard.DBID);
		}
		return cardCount;
	}

	/// <summary>
	/// Unknown DBIDs give 0.
	/// </summary>
	public int GetCardsEarned(int cardDBID)
	{
		int cardCount = 0;
		mCardsEarned.TryGetValue(cardDBID, out cardCount);
		return cardCount;
	}

	/// <summary>
	/// Adds the quantity as given, any sign, and fires Create for a new DBID or Delta for an
	/// existing one with the raw quantity.
	/// </summary>
	public void AddCardEarned(int cardDBID, int quantity)
	{
		MetaChangeVerb metaVerb;
        if (mCardsEarned.ContainsKey(cardDBID))
        {
			mCardsEarned[cardDBID] += quantity;
			metaVerb = MetaChangeVerb.Delta;
        }
        else
        {
			mCardsEarned.Add(cardDBID, quantity);
			metaVerb = MetaChangeVerb.Create;
        }
		FireStateChangeEvent(new FMetaChangeCardEarned(metaVerb, cardDBID, quantity));
	}

	/// <summary>
	/// The count updates even if shardName matches no proto card; the change fires either way, but
	/// mNewShardEvent is raised only for a known card, with its DBID.
	/// </summary>
	public void AddShard(string shardName, int quantity = 1)
	{
		MetaChangeVerb metaVerb;
        if (mShards.ContainsKey(shardName))
        {
			mShards[shardName] += quantity;
			metaVerb = MetaChangeVerb.Delta;
        }
        else
        {
			mShards.Add(shardName, quantity);
			metaVerb = MetaChangeVerb.Create;
        }

		var proto = FSimProtoCardManager.GetProtoCard(shardName);
		
		FireStateChangeEvent(new FMetaChangeShard(metaVerb, shardName, quantity));
		if (mNewShardEvent != null && proto != null)
			mNewShardEvent(proto.DBID, quantity);
    }
	
	/// <summary>
	/// Unknown DBIDs are ignored without a message.
	/// </summary>
	public void AddShard(int dbid, int quantity = 1)
	{
		var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
		if (cardProto == null)
			return;
		
		AddShard(cardProto.Name, quantity);
	}

	public void AddNewShardEvent(Action<int, int> d)
	{
		mNewShardEvent -= d;
		mNewShardEvent += d;
	}

	public void RemoveNewShardEvent(Action<int, int> d)
	{
		mNewShardEvent -= d;
	}

	/// <summary>
	/// Same count rules as RemoveCard: -1 or the exact count deletes the entry, a smaller positive
	/// count subtracts, and a larger count or a shard not owned returns false. No callback is
	/// raised.
	/// </summary>
	public bool RemoveShard(string shardName, int quantity = -1)
	{
		MetaChangeVerb metaVerb = MetaChangeVerb.None;
		int count;
		if(mShards.TryGetValue(shardName, out count))
		{
			if(quantity == -1 || count == quantity)
			{
				metaVerb = MetaChangeVerb.Remove;
				mShards.Remove(shardName);
			}
			else if(count > quantity)
			{
				metaVerb = MetaChangeVerb.Delta;
				mShards[shardName] -= quantity;
			}
			else
			{
				return false;
			}

			if(metaVerb != MetaChangeVerb.None)
			{
				FireStateChangeEvent(new FMetaChangeShard(metaVerb, shardName, -quantity));
			}
		}
		else
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// An unknown DBID returns false before the shard map is consulted.
	/// </summary>
	public bool RemoveShard(int dbid, int quantity = -1)
	{
		var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
		if (cardProto == null)
			return false;
		
		return RemoveShard(cardProto.Name, quantity);
	}

	/// <summary>
	/// Returns how many fusions the owned shards pay for, rounded down, or -1 when the player
	/// already owns DeckLimit copies of the card. 4500 shards at 2000 per fusion gives 2.
	/// </summary>
	public int AmountCanFuse(FSimProtoCard card)
	{	
		int shardCount = ShardsOwned(card.Name);
			
		// Fallback cost when the card's rarity has no entry in the rarity table.
		int fuseCost = 2000;
		FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
		if(rarity != null)
		{
			fuseCost = rarity.FusionShardsNeeded;
		}
		int cardCount = CardsOwned(card.Name);
		// The -1 case is checked after the cost lookup, so it wins over any shard count.
		if(cardCount >= card.DeckLimit)
		{
			return -1;
		}
		return shardCount / fuseCost;
	}

	/// <summary>
	/// Null map or unknown name gives 0.
	/// </summary>
	public int ShardsOwned(string shardName)
	{
		int shardCount;
		if(mShards == null || mShards.TryGetValue(shardName, out shardCount) == false)
			return 0;
		return shardCount;
	}

	/// <summary>
	/// Unknown DBIDs give 0.
	/// </summary>
	public int ShardsOwned(int dbid)
	{
		var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
		if(cardProto == null)
			return 0;
		
		return ShardsOwned(cardProto.Name);
	}
	
	/// <summary>
	/// convertedCardDBID only travels in the change record; the change handler passes -1 when no
	/// card was converted.
	/// </summary>
	public void AddSeal(int rarityDBID, int convertedCardDBID, int quantity = 1)
	{
		MetaChangeVerb metaVerb;
		if(mSeals.ContainsKey(rarityDBID))
		{
			mSeals[rarityDBID] += quantity;
			metaVerb = MetaChangeVerb.Delta;
		}
		else
		{
			mSeals.Add(rarityDBID, quantity);
			metaVerb = MetaChangeVerb.Create;
		}

		var metaChange = new FMetaChangeSeal(metaVerb, rarityDBID, quantity, convertedCardDBID);
		FireStateChangeEvent(metaChange);
		if(mSealChangedEvent != null)
			mSealChangedEvent(rarityDBID, quantity);
		// Seals are added to SpecialRewards like cards and eggs, after the callback runs.
		SpecialRewards.Add(metaChange);
	}

    /// <summary>
    /// Lets callers notify seal listeners without a state change, with the same arguments AddSeal
    /// would pass.
    /// </summary>
    public void CallSealChangedEvent(int rarityDBID, int quantity)
    {
        if (mSealChangedEvent != null)
            mSealChangedEvent(rarityDBID, quantity);
    }

    /// <summary>
    /// True as soon as any owned card exceeds its DeckLimit; cards without a proto are skipped.
    /// </summary>
    public bool HasCardsToDust()
    {
		// check to see if the player has any cards to dust.
		foreach(var cardStack in Cards)
		{
			string cardName = cardStack.Key;
			int cardCount = CardsOwned(cardName);

			var cardProto = FSimProtoCardManager.GetProtoCard(cardName);
			if (cardProto != null && cardCount > cardProto.DeckLimit)
			{
				return true;
			}
		}
        return false;
    }

    #region METHODS


    #region Misc

    /// <summary>
    /// Sums copies above each card's DeckLimit: 5 copies with limit 2 plus 3 copies with limit 3
    /// gives 3.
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
                count += numCards - proto.DeckLimit;
            }
        }

        return count;
    }

    /// <summary>
    /// A slot with a ResourceName is checked through GetResourceCount; otherwise a nonzero
    /// RarityDBID checks seals; a slot with neither is skipped and counts as met. Returns false at
    /// the first short slot. CanCraftRecipe checks seals first and rejects a slot with neither.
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
                    return false;
                }
            }
            else if (recipeSlot.RarityDBID != 0)
            {
                // The int cast selects SealsOwned(int), the DBID overload, not the name parser.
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
        // Every slot is checked instead of stopping early, so callers get a per-slot answer; slots
        // with neither a resource nor a rarity get no entry, and a slot object listed twice would
        // make Dictionary.Add throw.
        bool hasMaterials = true;
        Dictionary<FProtoRecipeSlot, bool> info = new Dictionary<FProtoRecipeSlot, bool>();

        int count;
        foreach (FProtoRecipeSlot recipeSlot in recipe.RecipeSlots)
        {
            if (!String.IsNullOrEmpty(recipeSlot.ResourceName))
            {
                count = GetResourceCount(recipeSlot.ResourceName);
                if (count < recipeSlot.Count)
                {
                    hasMaterials = false;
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

        // The dictionary is assigned on every path, so callers can read it even when the result is
        // false.
        slotInfo = info;
        return hasMaterials;
    }
    #endregion
    #region Seal


    /// <summary>
    /// Single-subscription pattern; mSealChangedEvent receives the rarity DBID and a quantity.
    /// </summary>
    public void AddSealChangedEvent(Action<int, int> d)
    {
        mSealChangedEvent -= d;
        mSealChangedEvent += d;
    }
    public void RemoveSealChangedEvent(Action<int, int> d)
    {
        mSealChangedEvent -= d;
    }

    /// <summary>
    /// Same count rules as RemoveShard, with -1 deleting the entry. Unlike shards and eggs, the
    /// seal callback is also raised on removal, with the quantity as passed.
    /// </summary>
    public bool RemoveSeal(int rarityDBID, int quantity = -1) // -1 to delete completely
    {
        int count;
        if (mSeals.TryGetValue(rarityDBID, out count))
        {
            MetaChangeVerb verb = 0;
            if (quantity == -1 || count == quantity)
            {
                verb = MetaChangeVerb.Remove;
                mSeals.Remove(rarityDBID);
            }
            else if (count > quantity)
            {
                verb = MetaChangeVerb.Delta;
                mSeals[rarityDBID] -= quantity;
            }
            else
            {
                return false;
            }
            if (verb != 0)
            {
                FireStateChangeEvent(new TangoMeta.FMetaChangeSeal(verb, rarityDBID, -quantity, -1));
            }
            if (mSealChangedEvent != null)
            {
                mSealChangedEvent(rarityDBID, quantity);
            }
        }
        else
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Parses the name case-insensitively into MaterialType and uses the enum's numeric value as
    /// the seal key. A name that is not a MaterialType member makes Enum.Parse throw, which is
    /// caught and gives 0.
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
    /// <summary>
    /// Null map or unknown rarity gives 0.
    /// </summary>
    public int SealsOwned(int rarityDBID)
    {
        int theInt;
        if (mSeals == null || !mSeals.TryGetValue(rarityDBID, out theInt))
        {
            theInt = 0;
        }
        return theInt;
    } 
    #endregion

    #region Eggs


    /// <summary>
    /// Follows the seal pattern: update the count, fire a Create or Delta change, raise
    /// mNewEggEvent, append to SpecialRewards.
    /// </summary>
    public void AddEgg(int DBID, int quantity = 1)
    {
        MetaChangeVerb verb;

        if (mEggs.ContainsKey(DBID))
        {
            mEggs[DBID] += quantity;
            verb = MetaChangeVerb.Delta;
        }
        else
        {
            mEggs.Add(DBID, quantity);
            verb = MetaChangeVerb.Create;
        }

        TangoMeta.FMetaChangeEgg fmc = new TangoMeta.FMetaChangeEgg(verb, DBID, quantity);
        FireStateChangeEvent(fmc);
        if (mNewEggEvent != null)
        {
            mNewEggEvent(DBID, quantity);
        }
        SpecialRewards.Add(fmc);
    }
    /// <summary>
    /// Single-subscription pattern; mNewEggEvent receives the egg DBID and the quantity added.
    /// </summary>
    public void AddNewEggEvent(Action<int, int> d)
    {
        mNewEggEvent -= d;
        mNewEggEvent += d;
    }
    public void RemoveNewEggEvent(Action<int, int> d)
    {
        mNewEggEvent -= d;
    }
    
    /// <summary>
    /// Same count rules as RemoveSeal, but no callback is raised.
    /// </summary>
    public bool RemoveEgg(int DBID, int quantity = -1) // -1 to delete completely
    {
        int count;
        if (mEggs.TryGetValue(DBID, out count))
        {
            MetaChangeVerb verb = 0;
            if (quantity == -1 || count == quantity)
            {
                verb = MetaChangeVerb.Remove;
                mEggs.Remove(DBID);
            }
            else if (count > quantity)
            {
                verb = MetaChangeVerb.Delta;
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
    /// <summary>
    /// Null map or unknown egg gives 0.
    /// </summary>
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
        // Whole days since the pass started pick the DayPeriods slot: a start 2 days and 5 hours
        // ago gives index 2.
        TimeSpan timeSpan = System.DateTime.UtcNow - GemPass.StartTime;
        int index = timeSpan.Days;
        // The && short-circuits, so the slot is read only while HasGemPass says the pass is
        // active, which for a past start keeps the index below DayPeriods.Count. True means that
        // day is still unclaimed.
        return this.HasGemPass() && !GemPass.DayPeriods[index];
    }

    /// <summary>
    /// Adds an unopened booster pack to the player's collection, with the specified seed
    /// </summary>
    public bool AddPack(uint dbid, int seed)
    {
        // An unknown DBID gives a null proto, which the proto overload rejects with false.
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
        // A null proto returns false; otherwise a pack is always added and true returned.
        if (protoPack == null)
        {
            return false;
        }
        
        // Negative seeds are replaced with a generic random seed; 0 and positive seeds are kept as
        // given.
        if (seed < 0)
        {
            seed = FRandom.Generic.NextInt();
        }

        TangoMeta.FPlayerPack pack = new TangoMeta.FPlayerPack(protoPack, seed);

        if (mPacks == null)
        {
            mPacks = new List<TangoMeta.FPlayerPack>();
        }
        // Goes through AddPack(FPlayerPack), which appends and fires the Create change.
        AddPack(pack);

        // Only the pack whose proto DBID is 62 is marked as a new item, and without force, so not
        // while recording is off.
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
        // A null list is simply left alone.
        if (mPacks == null)
        {
            return;
        }

        // Removing from the end means each Remove finds the last element at once; one Remove
        // change fires per pack.
        while (mPacks.Count > 0)
        {
            TangoMeta.FPlayerPack pack = mPacks[mPacks.Count - 1];
            mPacks.Remove(pack);
            this.FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Remove, pack.Name, pack.Seed));
        }
    }

    /// <summary>
    /// Lowest-level add used by the other AddPack overloads and by ApplyDelta; it assumes mPacks is
    /// not null.
    /// </summary>
    public void AddPack(TangoMeta.FPlayerPack pack) {
        mPacks.Add(pack);
        FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Create, pack.Name, pack.Seed));
    }

    /// <summary>
    /// First pack matching both DBID and seed, or null.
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
        // Finds the first pack with this DBID and seed, removes it, fires its Remove change, then
        // rolls and applies its loot table. Returns the loot changes, or null when nothing matched
        // or the pack has no loot table; in that last case the pack is still consumed.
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

        // pack keeps the last pack scanned even when none matched, so index is what shows a match.
        if (index == -1 || pack == null)
        {
            return null;
        }

        // delete the pack
        this.Packs.RemoveAt(index);
        // The Remove change fires before the loot changes, so recorders see the pack leave before
        // its contents arrive.
        FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Remove, pack.Name, pack.Seed));
        
        TangoMeta.FMetaLootTable packLootTable = pack.GetLootTable(metaManager);

        if (packLootTable != null)
        {
            // metaManager must be set whenever the pack has a loot table.
            TangoMeta.FStatsManager statsManager = metaManager.GetStatsManager();

            // The opened-pack stat is counted per pack name before loot is applied.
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
        // Counts packs whose proto pack is flagged IsIAP; each pack's proto is looked up once.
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
        // Reads the CardPacksBought stat; 0 when there is no MetaManager, no readable stats or no
        // entry for packName.
        if (this.MetaManager != null)
        {
            TangoMeta.IPlayerStats stats = this.MetaManager.GetStatsManager().PlayerStatsReadable;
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
        // Removes by reference and fires a Remove change carrying the pack's name and seed.
        mPacks.Remove(pack);
        this.FireStateChangeEvent(new TangoMeta.FMetaChangePack(MetaChangeVerb.Remove, pack.Name, pack.Seed));
    }
	#endregion

	#region LevelInfo
    
    /// <summary>
    /// Resolves a level DBID to its definition tuple and routes by the tuple's Type string; an
    /// unknown DBID or any Type other than Campaign or Challenge gives null.
    /// </summary>
    public FLevelInfo GetLevelInfo(int dbid)
    {
        TangoMeta.FMetaProtoLevelDefTuple tuple = TangoMeta.FMeta.LevelDefManager.GetLevelTuple(dbid);
        if (tuple == null)
        {
            return null;
        }

        FLevelInfo info = null;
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
    /// <summary>
    /// Null when there are no campaigns, the name is unknown or its entry is null.
    /// </summary>
    public FLevelGroupInfo GetCampaignLevelGroupInfo(string campaignName)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return null;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo info = mCampaignLevels[campaignName];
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
            FLevelGroupInfo info = mChallengeLevels[challengeName];
            if (info != null)
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Null when the group is unknown or the group has no info for that level set and difficulty.
    /// </summary>
    public FLevelInfo GetCampaignLevelInfo(string campaignName, string levelSetName, string difficulty)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return null;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo group = mCampaignLevels[campaignName];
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
            FLevelGroupInfo group = mChallengeLevels[challengeName];
            if (group != null)
            {
                return group.GetLevelInfo(levelSetName, difficulty);
            }
        }
        return null;
    }

    /// <summary>
    /// True when the campaign's pack counts as purchased and at least one level set has the
    /// difficulty unlocked.
    /// </summary>
    public bool GetCampaignUnlocked(string campaignName, string difficulty)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return false;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo group = mCampaignLevels[campaignName];
            if (group == null || group.Levels == null)
            {
                return false;
            }

            // The purchase check is made only after the group is found, so a group the player has
            // no data for is false regardless of purchase.
            if (!LevelPackPurchased(campaignName))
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

    /// <summary>
    /// A group counts as purchased unless a pack named group name + "Pack" exists; "FooCampaign"
    /// checks "FooCampaignPack". If such a pack exists, the group name must also parse as a
    /// PlayerFeatures member whose bit is unlocked.
    /// </summary>
    public bool LevelPackPurchased(string levelPackName)
    {
        string packName = levelPackName + "Pack";

        // Special Update Hack for Detention
        if (TangoMeta.FMetaProtoPackManager.Packs.ContainsKey(packName))
        {
            TangoMeta.PlayerFeatures playerFeature = TangoMeta.PlayerFeatures.None;
            // A group name that is not a feature name gives false when a matching pack exists.
            if (FEnum.TryParse(levelPackName, ref playerFeature))
            {
                // DetentionCampaign is the one name tested against a different feature bit,
                // DetentionCampaignUpdated.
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
        // No pack with that name means the group is not sold separately, so it counts as
        // purchased.
        return true;
    }

    /// <summary>
    /// True only when the exact level set and difficulty exist and are unlocked.
    /// </summary>
    public bool GetCampaignLevelUnlocked(string campaignName, string levelSetName, string difficulty)
    {
        if (mCampaignLevels == null || mCampaignLevels.Count <= 0)
        {
            return false;
        }

        if (mCampaignLevels.ContainsKey(campaignName))
        {
            FLevelGroupInfo group = mCampaignLevels[campaignName];
            if (group.Levels != null && group.Levels.ContainsKey(levelSetName))
            {
                FLevelSetInfo set = group.Levels[levelSetName];
                if (set.Difficulties != null && set.Difficulties.ContainsKey(difficulty))
                {
                    return set.Difficulties[difficulty].Unlocked;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Unlocks one difficulty of a level set, creating the group if needed. Events fire only when
    /// the level was locked before: the Level change, the new-campaign marker, the static
    /// CampaignUnlockedDelegate (only if the level definition exists) and
    /// mCampaignLevelUnlockedEvent.
    /// </summary>
    public void UnlockCampaignLevel(string campaignName, string levelName, string difficulty)
    {
        if (mCampaignLevels == null)
        {
            mCampaignLevels = new Dictionary<string, FLevelGroupInfo>();
        }

        MetaChangeVerb verb;
        // wasUnlocked is true when the level was not unlocked before this call, so unlocking an
        // already unlocked level changes nothing observable.
        bool wasUnlocked = !GetCampaignLevelUnlocked(campaignName, levelName, difficulty);
        // The verb is Update when the group already had this level and Create otherwise, matching
        // what a replayed change has to do.
        if (mCampaignLevels.ContainsKey(campaignName))
        {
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
            // The definition lookup only feeds the new-item marker and delegate; the Level change
            // fires even when no definition exists.
            TangoMeta.FMetaProtoLevel level = TangoMeta.FMeta.LevelDefManager.GetCampaignLevel(campaignName, levelName, difficulty);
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
    /// Counts level sets with at least one win at the difficulty.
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

        FLevelGroupInfo campaignData = mCampaignLevels[campaignGroupName];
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
    /// <summary>
    /// Counts defined level sets that have a level at the difficulty, from the level definitions
    /// rather than player data.
    /// </summary>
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

    /// <summary>
    /// Done means a win on every defined level set of that difficulty. 5 defined with 4 won gives
    /// false.
    /// </summary>
    public bool GetIsCampaignDone(string campaignGroupName, string difficultyName)
    {
        int numLevels = GetNumberCampaignLevels(campaignGroupName, difficultyName);
        // A group or difficulty with no defined levels counts as done.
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
    /// Requires both Normal and Hard.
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

    /// <summary>
    /// Same count as GetNumberCampaignLevelsWon, with a null Levels also treated as none.
    /// </summary>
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

        FLevelGroupInfo challengeData = mChallengeLevels[challengeGroupName];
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

    /// <summary>
    /// Same rules as GetIsCampaignDone.
    /// </summary>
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
    /// Only Normal is checked for challenges.
    /// </summary>
    public bool GetIsChallengeDone(string challengeGroupName)
    {
        if (!GetIsChallengeDone(challengeGroupName, "Normal"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Counts defined challenge level sets that have a level at the difficulty.
    /// </summary>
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

    /// <summary>
    /// Mirrors UnlockCampaignLevel for challenges, with the Challenge mode string, SetNewChallenge,
    /// ChallengeUnlockedDelegate and mChallengeLevelUnlockedEvent.
    /// </summary>
    public void UnlockChallengeLevel(string challengeGroupName, string levelSetName, string difficulty)
    {
        if (mChallengeLevels == null)
        {
            mChallengeLevels = new Dictionary<string, FLevelGroupInfo>();
        }

        MetaChangeVerb verb;
        // True when the level was not unlocked before this call, so events fire only for a real
        // unlock.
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

    /// <summary>
    /// True when the challenge's pack counts as purchased and at least one level set has the
    /// difficulty unlocked.
    /// </summary>
    public bool GetChallengeUnlocked(string challengeName, string difficulty)
    {
        if (mChallengeLevels == null || mChallengeLevels.Count <= 0)
        {
            return false;
        }

        if (mChallengeLevels.ContainsKey(challengeName))
        {
            FLevelGroupInfo group = mChallengeLevels[challengeName];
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

    /// <summary>
    /// Each missing piece along the path (group, level set, difficulty) gives false.
    /// </summary>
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

        FLevelGroupInfo group = mChallengeLevels[challengeGroupName];
        if (group == null || group.Levels == null)
        {
            return false;
        }

        if (!group.Levels.ContainsKey(levelSetName))
        {
            return false;
        }

        FLevelSetInfo set = group.Levels[levelSetName];
        if (set.Difficulties == null || !set.Difficulties.ContainsKey(difficulty))
        {
            return false;
        }

        return set.Difficulties[difficulty].Unlocked;
    }

    /// <summary>
    /// Counts unlocked level sets at the difficulty; with onlyUnbeaten only those with no wins
    /// count.
    /// </summary>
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

        FLevelGroupInfo group = mChallengeLevels[challengeGroupName];
        if (group == null || group.Levels == null)
        {
            return 0;
        }

        int numUnlocked = 0;
        foreach (FLevelSetInfo set in group.Levels.Values)
        {
            // Each set's Difficulties is read here without a null check, so every set in the group
            // is expected to have one.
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

    /// <summary>
    /// Single-subscription pattern for campaign unlock listeners, which receive group, level set
    /// and difficulty.
    /// </summary>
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

    /// <summary>
    /// Parses featureName into PlayerFeatures; unknown names are only logged. The bit is ORed in on
    /// every call, but the loot roll, Set change, callback and new-feature marker happen only when
    /// the bits were clear, so unlocking twice grants loot once.
    /// </summary>
    public void UnlockPlayerFeature(string featureName, string featureLootTableName)
    {
        TangoMeta.PlayerFeatures playerFeature = TangoMeta.PlayerFeatures.None;
        if (FEnum.TryParse(featureName, ref playerFeature))
        {
            // For a combined value, change is true only if none of its bits were already set.
            bool change = ((this.UnlockedPlayerFeatures & playerFeature) == 0);
            this.UnlockedPlayerFeatures = (TangoMeta.PlayerFeatures)((long)this.UnlockedPlayerFeatures | (long)playerFeature);

            if (change)
            {
                // The feature's loot is rolled before its Feature change fires, so the loot's own
                // changes are recorded first; an unknown table name grants nothing.
                TangoMeta.FMetaLootTable lootTable = TangoMeta.FMeta.LootTableManager.GetLootTable(featureLootTableName);
                if (lootTable != null) {
                    this.RollAndApplyLootTable(lootTable, this.MetaManager, null);
                }
            }

            if (change)
            {
                this.FireStateChangeEvent(new TangoMeta.FMetaChangeFeature(MetaChangeVerb.Set, playerFeature));
                if (mFeatureUnlockedEvent != null)
                {
                    mFeatureUnlockedEvent(playerFeature);
                }
                SetNewFeature(playerFeature);
            }
        }
        else
        {
            FCoreUtil.Log("UnlockPlayerFeature - trying to unlock unknown feature <" + featureName + ">.");
        }
    }

    /// <summary>
    /// Sync path used by HandleChangeSetFeature: fires the Set change first, then ORs in the bits.
    /// No loot, callback or new marker, and it fires even when already set.
    /// </summary>
    public void UnlockPlayerFeature(TangoMeta.PlayerFeatures feature) {
        FireStateChangeEvent(new TangoMeta.FMetaChangeFeature(MetaChangeVerb.Set, feature));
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
        // Single-subscription pattern for avatar unlock listeners.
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

    /// <summary>
    /// Unknown DBIDs are ignored.
    /// </summary>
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
        // Already unlocked names are ignored. The callback runs before the Unlock change fires.
        if (!this.UnlockedAvatars.Contains(avatarName))
        {
            UnlockedAvatars.Add(avatarName);

            if (AvatarUnlockedEvent != null)
            {
                AvatarUnlockedEvent(avatarName);
            }
            FireStateChangeEvent(TangoMeta.FMetaChangeAvatar.CreateUnlock(avatarName));

            // avatarName must be known to AvatarManager, since its DBID is needed for the new-item
            // marker.
            TangoMeta.FMetaProtoAvatar protoAvatar = TangoMeta.FMeta.AvatarManager.GetProtoAvatar(avatarName);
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
    /// Only an unlocked avatar can be selected. Selecting the current one again still raises the
    /// callback and fires an Update change.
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

    /// <summary>
    /// An empty selection falls back to the default avatar before the icon is looked up.
    /// </summary>
    public string GetCurrentAvatarIcon()
    {
        string currentAvatar = CurrentAvatar;
        if (String.IsNullOrEmpty(currentAvatar))
        {
            currentAvatar = TangoMeta.FMeta.AvatarManager.GetDefaultAvatarName();
        }

        string filename = TangoMeta.FMeta.AvatarManager.GetAvatarIcon(currentAvatar);

        return filename;
    }

    /// <summary>
    /// -1 when the selection is empty or unknown. BinWrite stores this value, and BinRead turns an
    /// unknown DBID back into an empty CurrentAvatar.
    /// </summary>
    public int GetCurrentAvatarDBID() {
        TangoMeta.FMetaProtoAvatar proto = TangoMeta.FMeta.AvatarManager.GetProtoAvatar(this.CurrentAvatar);
        if (proto == null) {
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
        // Single-subscription pattern for crystal unlock listeners.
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
        // A crystal must have a proto to be unlocked.
        TangoMeta.FMetaProtoVanityCrystal protoVanityCrystal = TangoMeta.FMeta.VanityManager.GetProtoVanityCrystal(dbid);

        // Duplicates are ignored; otherwise the same callback, Unlock change and new-item sequence
        // as avatars runs.
        if (protoVanityCrystal != null && !this.UnlockedVanityCrystals.Contains(dbid)) {
            this.UnlockedVanityCrystals.Add(dbid);

            if (VanityCrystalUnlockedEvent != null) {
                VanityCrystalUnlockedEvent(dbid);
            }

            FireStateChangeEvent(TangoMeta.FMetaChangeVanityCrystal.CreateUnlock(dbid));
            SetNewInventory(MetaChangeEntity.VanityCrystal, dbid);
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

    /// <summary>
    /// Only unlocked crystals can be selected; reselecting the current one still notifies and fires
    /// an Update change.
    /// </summary>
    public bool SetCurrentCrystalDBID(int crystalDBID) {
        if (this.UnlockedVanityCrystals == null) {
            return false;
        }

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
    /// Three outcomes per card. A card with no entry stores optionDBID as given with a Create
    /// change; an entry with optionDBID -1 or lower is removed with a Delete change; an entry with
    /// a different option is updated. Returns false only when nothing changed.
    /// </summary>
    public bool SetVanityOption(int cardDBID, int optionDBID) {

        if (mVanityOptions == null) {
            return false;
        }

        if (mVanityOptions.ContainsKey(cardDBID)) {
            // The removal test comes first, so a negative option deletes even when the stored
            // option is also negative.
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
        // Single-subscription pattern for owned-option unlock listeners.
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

    #region VanityOptionsOwned

    /// <summary>
    /// Adds a card to the owned list so that it can be selected as a Title
    /// </summary>
    public void UnlockVanityOptionsOwned(int dbid)
    {
        // Unknown option DBIDs and already owned ones are ignored. AddCard calls this for every
        // completed option of a card it awards.
        FProtoVanityCardOption option = TangoMeta.FMeta.MetaCardManager.GetProtoVanityCardOption(dbid);

        if (option != null)
        {
            if (mVanityOptionsOwned.Contains(dbid) == false)
            {
                mVanityOptionsOwned.Add(dbid);

                // fire a unlock event
                if (VanityOptionsOwnedUnlockedEvent != null)
                {
                    VanityOptionsOwnedUnlockedEvent.Invoke(dbid);
                }

                FireStateChangeEvent(FMetaChangeVanityOptionOwned.CreateUnlock(dbid));
                SetNewInventory(MetaChangeEntity.VanityOptionOwned, dbid);
            }
        }
    }
    #endregion // VanityOptionsOwned

    #region FusionStation
    #region Change Event

    public void AddFusionStationChangedEvent(System.Action action)
    {
        // Removing first keeps a single subscription per handler.
        RemoveFusionStationChangedEvent(action);
        mFusionStationChangedEvent += action;
    }

    public void RemoveFusionStationChangedEvent(System.Action action)
    {
        mFusionStationChangedEvent -= action;
    }
    #endregion Change Event

    /// <summary>
    /// An unknown name gives a null proto, which the proto overload ignores.
    /// </summary>
    public void AddFusionStation(string stationName, int count)
    {
        FProtoFusionStation protoStation = TangoMeta.FMeta.FusionManager.GetProtoStation(stationName);
        AddFusionStation(protoStation, count);
    }

    public void AddFusionStation(uint stationDBID, int count)
    {
        FProtoFusionStation protoStation = TangoMeta.FMeta.FusionManager.GetProtoStation(stationDBID);
        AddFusionStation(protoStation, count);
    }

    /// <summary>
    /// Forwards the station's own changes into FireStateChangeEvent and stores it by GUID;
    /// Dictionary.Add throws for a GUID already present. Fires an Add change built from the
    /// station.
    /// </summary>
    public void AddFusionStation(FFusionStation station)
    {
        station.StateChangeEvent += FireStateChangeEvent;
        OwnedFusionStations.Add(station.StationGUID, station);

        FireStateChangeEvent(FMetaChangeFusionStation.CreateAdd(station));
    }

    /// <summary>
    /// Creates count stations from the current random source, so MetaManager must be set; stations
    /// that Create returns as null are skipped. A null proto does nothing and raises no callback.
    /// </summary>
    public void AddFusionStation(FProtoFusionStation protoStation, int count)
    {
        if (protoStation == null)
        {
            return;
        }

        FRandom rnd = MetaManager.GetCurrentRandom();
        for (int i = 0; i < count; ++i)
        {
            FFusionStation station = FFusionStation.Create(protoStation, rnd);
            if (station != null)
            {
                AddFusionStation(station);
            }
        }

        // mFusionStationChangedEvent is invoked even when no station was actually created.
        if (mFusionStationChangedEvent != null)
        {
            mFusionStationChangedEvent();
        }
    }

    /// <summary>
    /// A null GUID does nothing; an unknown GUID fires no Remove change.
    /// </summary>
    public void RemoveFusionStation(string stationGUID)
    {
        if (stationGUID == null)
        {
            return;
        }

        // An unknown GUID fires no remove event, but mFusionStationChangedEvent is still invoked below.
        if (OwnedFusionStations.ContainsKey(stationGUID))
        {
            OwnedFusionStations.Remove(stationGUID);
            FireStateChangeEvent(FMetaChangeFusionStation.CreateRemove(stationGUID));
        }

        if (mFusionStationChangedEvent != null)
        {
            mFusionStationChangedEvent();
        }
    }

    /// <summary>
    /// An empty or omitted GUID returns the first station in enumeration order, a shortcut for
    /// callers that hold one station.
    /// </summary>
    public FFusionStation GetFusionStation(string stationGUID = "")
    {
        if (OwnedFusionStations == null || OwnedFusionStations.Count <= 0)
        {
            return null;
        }

        if (string.IsNullOrEmpty(stationGUID))
        {
            return FCoreUtil.First(OwnedFusionStations).Value;
        }

        if (OwnedFusionStations.ContainsKey(stationGUID))
        {
            return OwnedFusionStations[stationGUID];
        }
        return null;
    }

    /// <summary>
    /// First station that is ReadyToUse, optionally limited to a proto name; stations without a
    /// proto are skipped.
    /// </summary>
    public FFusionStation GetOpenFusionStation(string stationName = "")
    {
        if (OwnedFusionStations == null || OwnedFusionStations.Count <= 0)
        {
            return null;
        }

        foreach (KeyValuePair<string , FFusionStation> pair in OwnedFusionStations)
        {
            FFusionStation station = pair.Value;
            if (station != null && station.ProtoFusionStation != null)
            {
                if (string.IsNullOrEmpty(stationName) || station.ProtoFusionStation.Name == stationName)
                {
                    if (station.ReadyToUse)
                    {
                        return station;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Count the # of fusion stations with a protoStation that matches
    /// </summary>
    /// <param name="dbid"></param>
    /// <returns></returns>
    public int CountFusionStations(int dbid)
    {
        // Counts stations whose proto DBID matches; each stored station is expected to have a
        // proto.
        if (OwnedFusionStations == null)
        {
            return 0;
        }

        int count = 0;
        foreach (KeyValuePair<string, FFusionStation> pair in OwnedFusionStations)
        {
            if (pair.Value.ProtoFusionStation.DBID == dbid)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Awards the fused card through the full AddCard path, marks the station collected, and
    /// removes it once Uses reaches 0. When the station is removed the changed callback runs twice,
    /// once inside RemoveFusionStation and once here.
    /// </summary>
    public void CollectFusion(FFusionStation station)
    {
        if (station == null)
        {
            return;
        }

        // The station's ShardName is used as a card name, so collecting grants one copy of that
        // card.
        AddCard(station.ShardName, 1, false);
        station.Collected();

        if(station.Uses == 0)
        {
            RemoveFusionStation(station.StationGUID);
        }

        if (mFusionStationChangedEvent != null)
        {
            mFusionStationChangedEvent();
        }
    }

    /// <summary>
    /// Checks in order: stations exist, a rarity is given, Gold covers FusionCost, the GUID is
    /// owned, and enough shards are held. Payment is taken only after the station accepts: with
    /// cost 100 gold and 50 shards, 120 gold and 60 shards become 20 and 10.
    /// </summary>
    public bool StartFusion(string stationGUID, string shardName, FSimProtoCardRarity rarity)
    {
        if (OwnedFusionStations == null)
        {
            return false;
        }

        if (rarity == null)
        {
            return false;
        }

        // The gold check happens before the station lookup, so a short balance fails even for an
        // unknown GUID.
        if (Gold < rarity.FusionCost)
        {
            return false;
        }

        FFusionStation fusionStation = null;

        if (OwnedFusionStations.ContainsKey(stationGUID))
        {
            fusionStation = OwnedFusionStations[stationGUID];
        }

        // verify the fusion station passed is valid
        if (fusionStation == null)
        {
            return false;
        }

        // check the fusion shards exist
        int shardsOwned = ShardsOwned(shardName);
        int shardsNeeded = rarity.FusionShardsNeeded;
        if (shardsOwned < shardsNeeded)
        {
            return false;
        }

        // start the fusion
        if (fusionStation.StartFusion(shardName, rarity))
        {
            // Spending gold and removing shards both fire their own changes after the station has
            // started.
            SpendGold( rarity.FusionCost );
            RemoveShard( shardName, rarity.FusionShardsNeeded );

            return true;
        }

        return false;
    }

    /// <summary>
    /// Get the number of fusion stations that are completed
    /// </summary>
    /// <returns></returns>
    public int GetNumberOfCompleteFusions()
    {
        // Counts stations reporting FusionComplete; null map gives 0.
        if (OwnedFusionStations == null)
        {
            return 0;
        }

        return OwnedFusionStations.Values.Count(s => s.FusionComplete);
    }

    /// <summary>
    /// Ticks every station and reports whether any changed State during this tick, by comparing
    /// each state before and after Update.
    /// </summary>
    public bool UpdateFusionStations()
    {
        // check fusions to see if they are done
        bool inventoryChanged = false;
        
        foreach (FFusionStation station in OwnedFusionStations.Values)
        {
            FFusionStation.States oldState = station.State;

            station.Update();

            if (oldState != station.State)
            {
                inventoryChanged = true;
            }
        }

        return inventoryChanged;
    }

    #endregion // FusionStation

    #region CraftingStation
    #region Change Event

    /// <summary>
    /// Removing first keeps a single subscription per handler.
    /// </summary>
    public void AddCraftingStationChangedEvent(System.Action action)
    {
        RemoveCraftingStationChangedEvent(action);
        mCraftingStationChangedEvent += action;
    }

    public void RemoveCraftingStationChangedEvent(System.Action action)
    {
        mCraftingStationChangedEvent -= action;
    }
    #endregion Change Event

    /// <summary>
    /// An unknown name gives a null proto, which the proto overload ignores.
    /// </summary>
    public void AddCraftingStation(string stationName, int count)
    {
        FProtoCraftingStation protoStation = TangoMeta.FMeta.CraftingManager.GetProtoCraftingStation(stationName);
        AddCraftingStation(protoStation, count);
    }

    public void AddCraftingStation(uint stationDBID, int count)
    {
        FProtoCraftingStation protoStation = TangoMeta.FMeta.CraftingManager.GetProtoCraftingStation(stationDBID);
        AddCraftingStation(protoStation, count);
    }

    /// <summary>
    /// Unlike the fusion version, a station without a proto is dropped silently. The Add change
    /// fires only when CreateAdd builds one, but the station is stored and wired either way.
    /// </summary>
    public void AddCraftingStation(FCraftingStation station)
    {
        if (station.ProtoCraftingStation == null)
        {
            return;
        }

        station.StateChangeEvent += FireStateChangeEvent;
        OwnedCraftingStations.Add(station.StationGUID, station);

		FMetaChangeCraftingStation change = FMetaChangeCraftingStation.CreateAdd(station);
		if (change != null)
		{
			FireStateChangeEvent(change);
		}
	}

    /// <summary>
    /// Creates count stations from the current random source, so MetaManager must be set; a null
    /// proto does nothing.
    /// </summary>
    public void AddCraftingStation(FProtoCraftingStation protoStation, int count)
    {
        if (protoStation == null)
        {
            return;
        }

        FRandom rnd = MetaManager.GetCurrentRandom();
        for (int i = 0; i < count; ++i)
        {
            FCraftingStation station = FCraftingStation.Create(protoStation, rnd);
            if (station != null)
            {
                AddCraftingStation(station);
            }
        }

        // mCraftingStationChangedEvent is invoked even when no crafting station was created.
        if (mCraftingStationChangedEvent != null)
        {
            mCraftingStationChangedEvent();
        }
    }

    /// <summary>
    /// Same shape as RemoveFusionStation: a null GUID does nothing, an unknown one fires no Remove
    /// change but still raises the callback.
    /// </summary>
    public void RemoveCraftingStation(string stationGUID)
    {
        if (stationGUID == null)
        {
            return;
        }

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            OwnedCraftingStations.Remove(stationGUID);
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateRemove(stationGUID));
        }

        if (mCraftingStationChangedEvent != null)
        {
            mCraftingStationChangedEvent();
        }
    }

    /// <summary>
    /// Empty or omitted GUID returns the first station in enumeration order.
    /// </summary>
    public FCraftingStation GetCraftingStation(string stationGUID = "")
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        if (string.IsNullOrEmpty(stationGUID))
        {
            return FCoreUtil.First(OwnedCraftingStations).Value;
        }

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            return OwnedCraftingStations[stationGUID];
        }
        return null;
    }

    /// <summary>
    /// First station whose proto DBID matches; each stored station is expected to have a proto.
    /// </summary>
    public FCraftingStation GetCraftingStationByProtoID(uint protoID)
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        foreach (FCraftingStation station in OwnedCraftingStations.Values)
        {
            if (station.ProtoCraftingStation.DBID == protoID)
            {
                return station;
            }
        }

        return null;
    }

    /// <summary>
    /// First station that can craft the named recipe and is ReadyToUse. The recipe is looked up
    /// again for each station, and an unknown recipe name gives null.
    /// </summary>
    public FCraftingStation GetOpenCraftingStationForRecipe(string recipeName)
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            if (station != null && station.ProtoCraftingStation != null)
            {
                FProtoRecipe recipe = TangoMeta.FMeta.CraftingManager.GetProtoRecipeByName(recipeName);

                if (recipe != null)
                {
                    if (station.CanCraftRecipe(recipe))
                    {
                        if (station.ReadyToUse)
                        {
                            return station;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as the recipe version, using CanCraftEgg; the reason string it produces is
    /// discarded.
    /// </summary>
    public FCraftingStation GetOpenCraftingStationForEgg(string eggName)
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            if (station != null && station.ProtoCraftingStation != null)
            {
                FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByName(eggName);

                if (protoEgg != null)
                {
                    string eggErrorMsg = string.Empty;
                    if (station.CanCraftEgg(protoEgg, out eggErrorMsg))
                    {
                        if (station.ReadyToUse)
                        {
                            return station;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Count the # of crafting stations with a protoStation that matches
    /// </summary>
    /// <param name="dbid"></param>
    /// <returns></returns>
    public int CountCraftingStations(int dbid)
    {
        // Counts stations whose proto DBID matches; null map gives 0.
        if (OwnedCraftingStations == null)
        {
            return 0;
        }

        int count = 0;
        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            if (pair.Value.ProtoCraftingStation.DBID == dbid)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// This returns the available results of the currently stored crafting in the station without locking the possible results
    /// </summary>
    public List<FMetaChange> GetCraftingChoices(FCraftingStation station, FMetaManager metaManager)
    {
        // Recomputes what the station's stored roll yields without applying it: the random
        // sequence is rebuilt from the station's seed and reroll count, so the same station state
        // gives the same choices on every call. CraftingSelectCard relies on that.
        if (station == null)
        {
            return null;
        }
        string loottable = station.GetLootTable();
        // An empty station loot table falls back to the crafting manager's default, as in
        // CollectCrafting and CraftingSelectCard.
        if (string.IsNullOrEmpty(loottable))
        {
            if (string.IsNullOrEmpty(TangoMeta.FMeta.CraftingManager.DefaultLootTable) == false)
            {
                loottable = TangoMeta.FMeta.CraftingManager.DefaultLootTable;
            }
        }
        // Without a loot table manager no choices can be computed, so null is returned.
        FMetaLootTableManager lootTables = TangoMeta.FMeta.LootTableManager;
        if (lootTables == null)
        {
            return null;
        }

        // The seed is the absolute value of CollectSeed cast to int; a cast value of -7 seeds with
        // 7.
        int seed = Math.Abs((int)station.CollectSeed);
        FRandom random = new FRandom(seed);
        // One number is discarded per reroll, so with 2 rerolls the table sees the third value of
        // the sequence onward.
        for (ulong i = 0; i < station.Rerolls; ++i)
        {
            random.NextInt();
        }

        List<FMetaChange> changes = new List<FMetaChange>();

        // the crucial part to get the same thing that got collected
        FMetaLootTable metaLootTable = lootTables.GetLootTable(loottable);
        IPlayerStats stats = null;
        if (metaManager != null)
        {
            stats = metaManager.GetStatsManager().PlayerStatsReadable;
        }
        FMetaRequirementData dataRequirements = new FMetaRequirementData() { PlayerMeta = this, PlayerStats = stats };
        // The results go into changes only; nothing is applied and no change fires.
        metaLootTable.Evaluate(dataRequirements, changes, random);

        return changes;
    }

    /// <summary>
    /// Turns a finished station into rewards. Specific-card stations grant one copy of CardDBID;
    /// others roll the station's or the default loot table. Then stats are counted, transaction ids
    /// recorded with Update changes and analytics sent, the station is marked collected, removed at
    /// 0 uses, listeners notified, and card changes tagged with debugInfo. metaManager must be set.
    /// </summary>
    public List<FMetaChange> CollectCrafting(FCraftingStation station, FMetaManager metaManager, ulong transactionID)
    {
        if (station == null)
        {
            return null;
        }

        List<FMetaChange> changes = null;
        string debugInfo = "CollectCrafting - nothing here yet";
        // A specific card that no longer exists grants nothing, but the rest of the collection
        // still runs.
        if (station.UsesSpecificCard())
        {
            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(station.CardDBID);
            if (protoCard == null)
            {
                debugInfo = "CollectCrafting - specific card '" + station.CardDBID + "' not found";
            }
            else
            {
                // And apply that to the player's meta inventory.
                FMetaChangeCard contents;
                // Applying this Earn change goes through ApplyComplexMetaChange, so the card gets
                // the full AddCard treatment.
                if (FMetaChangeCard.Create(MetaChangeVerb.Earn, protoCard.Name, 1, out contents))
                {
                    changes = new List<FMetaChange>();
                    changes.Add(contents);
                    ApplyMetaChanges(changes, metaManager);

                    debugInfo = "CollectCrafting - specific card '" + protoCard.Name + "'";
                }
            }
        }
        else
        {
            // The station's own table wins; the crafting manager's default is used only when the
            // station has none.
            string lootTable = station.GetLootTable();
            if (string.IsNullOrEmpty(lootTable))
            {
                if (string.IsNullOrEmpty(TangoMeta.FMeta.CraftingManager.DefaultLootTable) == false)
                {
                    lootTable = TangoMeta.FMeta.CraftingManager.DefaultLootTable;
                }
            }
            debugInfo = "CollectCrafting - lootTable<" + lootTable + ">";

            if (string.IsNullOrEmpty(lootTable) == false)
            { // Ok, we need to grab our current random object. 

                FMetaLootTable metaLootTable = TangoMeta.FMeta.LootTableManager.GetLootTable(lootTable);
                if (metaLootTable != null)
                {
                    // Logs the seed queue state before rolling.
                    FCoreUtil.Log(RandomSeedQueue.ToString());

                    // And instead of carrying around and updating that one-off random object, 
                    // we keep a big queue and can just pop it off.
                    changes = RollAndApplyLootTable(
                        metaLootTable,
                        metaManager,
                        null
                        );
                }
            }
        }
        // independent of the success of the crafting up there we object
        FStatsManager stats = metaManager.GetStatsManager();
        // Hatch and craft stats are counted whether or not any reward was produced.
        if (stats != null)
        {
            // A hatch counts by egg name and under Any; each produced card whose rarity DBID is 5
            // also adds to the Legendary counter.
            if (station.EggDBID >= 0)
            {
                FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(station.EggDBID);
                if (protoEgg != null)
                {
                    stats.Increment("EggsHatched", protoEgg.Name, 1);
                    stats.Increment("EggsHatched", "Any", 1);
                    // we want to break it out for legendaries, anv any of the color brackets or individual colors
                    // we need to read back the card rarity
                    if (changes != null)
                    {
                        int changesCount = changes.Count;
                        for (int i = 0; i < changesCount; ++i)
                        {
                            if (changes[i].Entity == MetaChangeEntity.Card)
                            {
                                FMetaChangeCard metaChangeCard = changes[i] as FMetaChangeCard;
                                if (metaChangeCard != null)
                                {
                                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(metaChangeCard.CardDBID);
                                    if (protoCard != null)
                                    {
                                        if (protoCard.RarityDBID == 5)
                                        {
                                            stats.Increment("EggsHatched", "Legendary", 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Recipe crafts count by recipe name and under Any.
            if (station.RecipeDBID >= 0)
            {
                FProtoRecipe protoRecipe = TangoMeta.FMeta.CraftingManager.GetProtoRecipeByDBID(station.RecipeDBID);
                if (protoRecipe != null)
                {
                    stats.Increment("RecipesCrafted", protoRecipe.Name, 1);
                    stats.Increment("RecipesCrafted", "Any", 1);
                }
            }
        }

        // The tests here use > 0 while the stats above use >= 0, so a DBID of 0 is counted in
        // stats but records no transaction id.
        if (station.EggDBID > 0)
        {
            station.EggCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            ulong gdbid = 0;
            if (FItemGDBIDHelper.GetGDBID(MetaChangeEntity.Egg, station.EggDBID, out gdbid))
            {
                ulong prevTransactionId = 0;
                // A recipe transaction id recorded earlier is sent as the previous transaction;
                // otherwise 0 is sent.
                if (station.RecipeCollectedTransactionID != null && station.RecipeCollectedTransactionID > 0)
                {
                    prevTransactionId = station.RecipeCollectedTransactionID.Value;
                }
                TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardRedemption(metaManager, transactionID, gdbid, prevTransactionId);
            }
        }
        if (station.RecipeDBID > 0)
        {
            station.RecipeCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            // the item that this crafting station contained is already freed at this moment
            for (int i=0;changes != null && i < changes.Count;++i)
            {
                IAwardable awardable = changes[i] as IAwardable; // I really don't like this construct, it would be way better to go over all changes and do the awardes and do all the rest but it's such a pain in the ass to create instances of an interface ...
                if (awardable != null)
                {
                    ulong? gdbid = awardable.GetGDBID();
                    if (gdbid != null)
                    {
                        // Analytics counts are unsigned, so a negative quantity is reported as 0.
                        uint number = ((changes[i].Quantity > 0) ? (uint)changes[i].Quantity : 0);

                        TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingAwardItemDetail(metaManager, transactionID, (ulong)gdbid, changes[i].Entity, number);
                    }
                }
            }
        }

        // The station is given the current random source after any loot roll has drawn from it.
        station.Collected(metaManager.GetCurrentRandom() );

        // A station with no uses left is removed, which fires its Remove change and the changed
        // callback.
        if (station.Uses == 0)
        {
            RemoveCraftingStation(station.StationGUID);
        }

        if (mCraftingStationChangedEvent != null)
        {
            mCraftingStationChangedEvent();
        }

        // add the debug info
        if (changes != null)
        {
            // The debug note is attached to card changes only, after they have been applied and
            // fired.
            for(int i = 0; i < changes.Count; ++i)
            {
                FMetaChangeCard cardTmp = changes[i] as FMetaChangeCard;
                if (cardTmp != null)
                {
                    cardTmp.SetDebugInfo(debugInfo);
                }
            }
        }

        return changes;
    }
    #endregion CardExchange

    #region CraftingStation for Card selection

    /// <summary>
    /// This collect the crafting and fixes it onto the card selection that was defined through network sync ...
    /// /// </summary>
    public List<FMetaChange> CraftingSelectCard(FCraftingStation station, int cardDBID, FMetaManager metaManager, ulong transactionID)
    {
        // Player-chosen variant of CollectCrafting: the choices are recomputed with
        // GetCraftingChoices and only the first card change whose DBID equals cardDBID is applied.
        // If the chosen card is not among them nothing is granted and the station is not marked
        // collected, though stats, transaction ids and the callback still run.
        if (station == null)
        {
            return null;
        }

        // lootTable here only decides whether choices are computed at all; GetCraftingChoices
        // resolves its table again itself.
        string lootTable = station.GetLootTable();
        if (string.IsNullOrEmpty(lootTable))
        {
            if (string.IsNullOrEmpty(TangoMeta.FMeta.CraftingManager.DefaultLootTable) == false)
            {
                lootTable = TangoMeta.FMeta.CraftingManager.DefaultLootTable;
            }
        }

        // Holds at most one change, the selected card.
        List<FMetaChange> changes = null; // to directly give the change that makes the card to the client so the client can display the stuff that comes out of the recipe
        List<FMetaChange> changesCraft = null; // get all the changes from the recipe

        string debugInfo = "CollectCrafting - lootTable<" + lootTable + ">";

        if (string.IsNullOrEmpty(lootTable) == false)
        { // Ok, we need to grab our current random object. 

            FMetaLootTable metaLootTable = TangoMeta.FMeta.LootTableManager.GetLootTable(lootTable);
            if (metaLootTable != null)
            {
                FCoreUtil.Log(RandomSeedQueue.ToString());

                // And instead of carrying around and updating that one-off random object, 
                // we keep a big queue and can just pop it off.
                changesCraft = GetCraftingChoices(station, metaManager);

            }
        }

        if (changesCraft != null)
        {
            for (int c = 0; c < changesCraft.Count; ++c)
            {
                if (changesCraft[c].Entity == MetaChangeEntity.Card)
                {
                    FMetaChangeCard cardTmp = changesCraft[c] as FMetaChangeCard;
                    if (cardTmp != null)
                    {
                        // The first matching card change is taken and the search stops, so
                        // duplicates of the same card in the choices yield one.
                        if (cardTmp.CardDBID == cardDBID)
                        {
                            if (changes == null)
                            {
                                changes = new List<FMetaChange>();
                            }
                            changes.Add(changesCraft[c]);
                            break;
                        }
                    }
                }
            }
        }

        // Applying a card change from the choices goes through ApplyMetaChanges like any rolled
        // reward.
        if (changes != null && changes.Count > 0)
        {
            // this exchanges the card spawned from the crafting card into the clients inventory
            ApplyMetaChanges(changes, metaManager);
        }

        // independent of the success of the crafting up there we object
        FStatsManager stats = metaManager.GetStatsManager();
        if (stats != null)
        {
            if (station.EggDBID >= 0)
            {
                FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(station.EggDBID);
                if (protoEgg != null)
                {
                    stats.Increment("EggsHatched", protoEgg.Name, 1);
                    stats.Increment("EggsHatched", "Any", 1);
                    // we want to break it out for legendaries, anv any of the color brackets or individual colors
                    // we need to read back the card rarity
                    if (changes != null)
                    {
                        int changesCount = changes.Count;
                        for (int i = 0; i < changesCount; ++i)
                        {
                            if (changes[i].Entity == MetaChangeEntity.Card)
                            {
                                FMetaChangeCard metaChangeCard = changes[i] as FMetaChangeCard;
                                if (metaChangeCard != null)
                                {
                                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(metaChangeCard.CardDBID);
                                    if (protoCard != null)
                                    {
                                        if (protoCard.RarityDBID == 5)
                                        {
                                            stats.Increment("EggsHatched", "Legendary", 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (station.RecipeDBID >= 0)
            {
                FProtoRecipe protoRecipe = TangoMeta.FMeta.CraftingManager.GetProtoRecipeByDBID(station.RecipeDBID);
                if (protoRecipe != null)
                {
                    stats.Increment("RecipesCrafted", protoRecipe.Name, 1);
                    stats.Increment("RecipesCrafted", "Any", 1);
                }
            }
        }

        // Same transaction bookkeeping as CollectCrafting, with DBID 0 counted in stats but not
        // recorded here.
        if (station.EggDBID > 0)
        {
            station.EggCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            ulong gdbid = 0;
            if (FItemGDBIDHelper.GetGDBID(MetaChangeEntity.Egg, station.EggDBID, out gdbid))
            {
                ulong prevTransactionId = 0;
                if (station.RecipeCollectedTransactionID != null && station.RecipeCollectedTransactionID > 0)
                {
                    prevTransactionId = station.RecipeCollectedTransactionID.Value;
                }
                TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardRedemption(metaManager, transactionID, gdbid, prevTransactionId);
            }
        }
        if (station.RecipeDBID > 0)
        {
            station.RecipeCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            // the item that this crafting station contained is already freed at this moment
            for (int i = 0; changes != null && i < changes.Count; ++i)
            {
                IAwardable awardable = changes[i] as IAwardable; // I really don't like this construct, it would be way better to go over all changes and do the awardes and do all the rest but it's such a pain in the ass to create instances of an interface ...
                if (awardable != null)
                {
                    ulong? gdbid = awardable.GetGDBID();
                    if (gdbid != null)
                    {
                        uint number = ((changes[i].Quantity > 0) ? (uint)changes[i].Quantity : 0);

                        TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingAwardItemDetail(metaManager, transactionID, (ulong)gdbid, changes[i].Entity, number);
                    }
                }
            }
        }

        // Collection is recorded only when a card was actually granted, so a mismatched choice
        // leaves the station collectable.
        if (changes != null && changes.Count > 0)
        {
            station.Collected(metaManager.GetCurrentRandom());
        }

        // Removal depends only on Uses, independent of whether this call granted a card.
        if (station.Uses == 0)
        {
            RemoveCraftingStation(station.StationGUID);
        }

        if (mCraftingStationChangedEvent != null)
        {
            mCraftingStationChangedEvent();
        }

        // add the debug info
        if (changes != null)
        {
            for (int i = 0; i < changes.Count; ++i)
            {
                FMetaChangeCard cardTmp = changes[i] as FMetaChangeCard;
                if (cardTmp != null)
                {
                    cardTmp.SetDebugInfo(debugInfo);
                }
            }
        }

        return changes;
    }
    #endregion CardExchange

    #region CardCrafting

    /// <summary>
    /// Specific-card recipes need a deck-usable card whose Rarity plus one equals SpecificRarity,
    /// so a rarity 2 card fits SpecificRarity 3. Then the station must exist and support the recipe
    /// and the player must afford every slot; payment happens only after the station starts.
    /// </summary>
    public bool StartCraftingRecipe(string stationGUID, FProtoRecipe recipe, FSimProtoCard card, int craftingSlot, ulong transactionID)
    {
        if (OwnedCraftingStations == null)
        {
            return false;
        }

        if (recipe == null)
        {
            return false;
        }
        if (recipe.SpecificCard)
        {
            // for now its just the double of cards
            if (card == null || !card.UseableInPlayerDecks || card.Rarity + 1 != recipe.SpecificRarity)
            {
                return false;
            }
        }

        FCraftingStation stationCrafting = null;

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            stationCrafting = OwnedCraftingStations[stationGUID];
        }

        // verify the crafting station passed is valid
        if (stationCrafting == null)
        {
            return false;
        }

        // check the crafting shards exist
        if (!stationCrafting.CanCraftRecipe(recipe))
        {
            return false;
        }

        // check that the recipe has the resources needed
        string craftError;
        // The reason string is discarded here; callers wanting it call CanCraftRecipe directly.
        if (!CanCraftRecipe(recipe, out craftError))
        {
            return false;
        }

        // start the Crafting
        if (stationCrafting.StartCrafting(recipe, card, craftingSlot, transactionID))
        {
            // Payment follows CanCraftRecipe's success, so every slot is covered when
            // PayForCraftRecipe runs.
            PayForCraftRecipe(recipe);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Seal slots (RarityDBID above 0) are checked before resource slots; a null slot, a slot with
    /// neither, or a recipe without slots is an error. error is set on every path and is empty on
    /// success. Warnings are logged for setup problems only, not for a shortfall.
    /// </summary>
    public bool CanCraftRecipe(FProtoRecipe recipe, out string error)
    {
        if (recipe == null)
        {
            error = "Asking if we can craft an empty recipe";
            FCoreUtil.Warning(error);
            return false;
        }
        if (recipe.RecipeSlots == null || recipe.RecipeSlots.Count <= 0)
        {
            error = string.Format("Asking if we can craft '{0}' which has no slot data set up", recipe.Name);
            FCoreUtil.Warning(error);
            return false;
        }

        for (int i = 0; i < recipe.RecipeSlots.Count; ++i)
        {
            FProtoRecipeSlot slot = recipe.RecipeSlots[i];

            if (slot == null)
            {
                error = string.Format("Asking if we can craft '{0}' which has invalid slot data set up for slot {1}", recipe.Name, i + 1);
                FCoreUtil.Warning(error);
                return false;
            }

            // A slot with both a rarity and a resource name is treated as a seal slot.
            if (slot.RarityDBID > 0)
            {
                // we're a seal
                if (SealsOwned((int)slot.RarityDBID) < slot.Count)
                {
                    error = string.Format("Not enough seals of dbid {0}", slot.RarityDBID);
                    return false;
                }
            }
            else if (string.IsNullOrEmpty(slot.ResourceName) == false)
            {
                // we'e a resource
                int owned = GetResourceCount(slot.ResourceName);
                if (owned < slot.Count)
                {
                    error = string.Format("Only have {0} / {1} for resource '{2}'", owned, slot.Count, slot.ResourceName);
                    return false;
                }
            }
            else
            {
                // A slot with no seal and no resource cannot be satisfied, so it fails the whole
                // recipe.
                error = string.Format("Asking if we can craft '{0}' which has invalid slot data (no seal or resource data) set up for slot {1}", recipe.Name, i + 1);
                FCoreUtil.Warning(error);
                return false;
            }
        }

        // if we get here we must be good!
        error = string.Empty;
        return true;
    }

    /// <summary>
    /// Pays slot by slot, skipping any slot the player cannot cover instead of failing. A malformed
    /// slot stops payment, leaving earlier slots paid. Callers run CanCraftRecipe first so every
    /// slot is covered.
    /// </summary>
    public void PayForCraftRecipe(FProtoRecipe recipe)
    {
        if (recipe == null)
        {
            FCoreUtil.Warning("Asking to pay for an empty recipe");
            return;
        }
        if (recipe.RecipeSlots == null || recipe.RecipeSlots.Count <= 0)
        {
            FCoreUtil.Warning( "Trying to pay for recipe '{0}' which has no slot data set up", recipe.Name);
            return;
        }

        for (int i = 0; i < recipe.RecipeSlots.Count; ++i)
        {
            FProtoRecipeSlot slot = recipe.RecipeSlots[i];

            if (slot == null)
            {
                FCoreUtil.Warning("Trying to pay for recipe '{0}' which has invalid slot data set up for slot {1}", recipe.Name, i + 1);
                return;
            }

            if (slot.RarityDBID > 0)
            {
                // we're a seal
                int owned = SealsOwned((int)slot.RarityDBID);
                
                // Seal payment removes exactly slot.Count, firing a seal Delta or Remove change.
                if (owned >= slot.Count)
                {
                    RemoveSeal((int)slot.RarityDBID, slot.Count);
                }
            }
            else if (string.IsNullOrEmpty(slot.ResourceName) == false)
            {
                // we're a resource
                int owned = GetResourceCount(slot.ResourceName);
                
                // Resource payment goes through SpendResource, which fires the resource change for
                // currencies.
                if (owned >= slot.Count)
                {
                    SpendResource(slot.ResourceName, slot.Count);
                }
            }
            else
            {
                FCoreUtil.Warning("Trying to pay for recipe '{0}' which has invalid slot data (no seal or resource data) set up for slot {1}", recipe.Name, i + 1);
                return;
            }
        }
    }

    /// <summary>
    /// Collects stations in crafting slots 0 to 2, sorted by slot, at most three; a fourth stops
    /// the scan with a warning.
    /// </summary>
    public List<FCraftingStation> GetActiveCraftingStations()
    {
        List<FCraftingStation> activeOpenCraftingStations = new List<FCraftingStation>();

        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            // Slots outside 0 to 2 mean the station is not active.
            if (station != null && station.CraftingSlot >= 0 && station.CraftingSlot < 3)
            {
                if (activeOpenCraftingStations.Count == 3)
                {
                    // Otherwise we'd get 2 of one active station and 0 of another
                    FCoreUtil.Warning("GetActiveCraftingStations has more than 3 active stations!");
                    break;
                }
                activeOpenCraftingStations.Add(station);
            }
        }

        activeOpenCraftingStations = activeOpenCraftingStations.OrderBy(s => s.CraftingSlot).ToList();

        return activeOpenCraftingStations;
    }

    /// <summary>
    /// A slot is empty when no station reports that CraftingSlot value.
    /// </summary>
    public bool IsCraftingSlotEmpty(int slot)
    {
        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            if (station != null && station.CraftingSlot == slot)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Specific-card eggs need a deck-usable card. One egg of the egg's DBID is consumed only after
    /// the station starts.
    /// </summary>
    public bool StartCraftingEgg(string stationGUID, FProtoEgg egg, FSimProtoCard card, int craftingSlot, ulong transactionID)
    {
        if (OwnedCraftingStations == null)
        {
            return false;
        }

        if (egg == null)
        {
            return false;
        }
        if (egg.SpecificCard)
        {
            if (card == null || !card.UseableInPlayerDecks)
            {
                return false;
            }
        }

        FCraftingStation stationCrafting = null;

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            stationCrafting = OwnedCraftingStations[stationGUID];
        }

        // verify the crafting station passed is valid
        if (stationCrafting == null)
        {
            return false;
        }

        // check the crafting shards exist
        string error;
        if (!stationCrafting.CanCraftEgg(egg, out error))
        {
            return false;
        }

        // start the Crafting
        if (stationCrafting.StartCrafting(egg, card, craftingSlot, transactionID))
        {
            // The egg's uint DBID is cast to int to match the egg map's key type.
            RemoveEgg((int)egg.DBID, 1);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Get the number of crafting stations that are completed
    /// </summary>
    /// <returns></returns>
    public int GetNumberOfCompleteCrafting()
    {
        // Counts stations reporting Complete; null map gives 0.
        if (OwnedCraftingStations == null)
        {
            return 0;
        }

        return OwnedCraftingStations.Values.Count(s => s.Complete);
    }

    /// <summary>
    /// Get the number of stations that can craft / empty slots
    /// </summary>
    public int GetNumberCanCraft()
    {
        // Counts recipe matches, not stations: for each station whose proto is usable, each
        // affordable recipe with some ready station adds 1, so two stations offering the same
        // ready recipe count it twice.
        if (OwnedCraftingStations == null)
        {
            return 0;
        }

        int count = 0;

        foreach (FCraftingStation station in OwnedCraftingStations.Values)
        {
            FProtoCraftingStation protoStation = station.ProtoCraftingStation;
            if (protoStation != null)
            {
                if (ProtoStationUseable(protoStation))
                {
                    foreach (FProtoRecipe recipe in protoStation.Recipes.Values)
                    {
                        string error = "";
                        if (CanCraftRecipe(recipe, out error))
                        {
                            if (GetOpenCraftingStationForRecipe(recipe.Name) != null)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Ticks every crafting station and reports whether any changed State during this tick.
    /// </summary>
    public bool UpdateCraftingStations()
    {
        // check cards to see if they are done crafting
        bool inventoryChanged = false;

        foreach (FCraftingStation station in OwnedCraftingStations.Values)
        {
            FCraftingStation.States oldState = station.State;

            station.Update();

            if (oldState != station.State)
            {
                inventoryChanged = true;
            }
        }

        return inventoryChanged;
    }
    #endregion CardCrafting

    /// <summary>
    /// Reports whether the reward video placement can be watched now. False, with defaults, for an
    /// empty name or a placement without configured variables. isUnlocked reflects the IronSource
    /// feature bit and does not gate the other outputs.
    /// </summary>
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

        // From here on the placement is configured, so true is returned whatever the claim state.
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
        // No stored data means the placement was never used: full daily claims are available right
        // away.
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

        // A last reward dated after utcNow's day blocks claims until the stored cooldown.
        DateTime currentDay = utcNow.Date;
        DateTime lastRewardDay = lastRewardTime.Date;
        if (currentDay < lastRewardDay)
        {
            canClaim = false;
            claimsRemainingToday = 0;
            nextClaimAvailable = cooldownExpiration;
            return isValid;
        }

        // Same day: remaining is the daily max minus claims today. With max 3 and 1 claimed,
        // cooldown 14:00 and utcNow 13:00, 2 remain, next at 14:00, canClaim false.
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
                // With none left the next claim is the later of the cooldown and midnight UTC
                // tomorrow; max 3 with 3 claimed, cooldown 14:00 and utcNow 15:00 gives next at
                // midnight and canClaim false.
                nextClaimAvailable = cooldownExpiration > tomorrow ? cooldownExpiration : tomorrow;
            }
            canClaim = utcNow >= nextClaimAvailable;
        }
        else
        {
            // A later day resets the daily count to the max; only the cooldown can still block.
            canClaim = utcNow >= cooldownExpiration;
            claimsRemainingToday = maxDailyRewards;
            nextClaimAvailable = cooldownExpiration;
        }

        return isValid;
    }

    /// <summary>
    /// Replaces the placement's whole record; both branches fire the same Set change, so replaying
    /// it reproduces the record. An empty name does nothing.
    /// </summary>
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

    /// <summary>
    /// Single-subscription pattern for taunt unlock listeners.
    /// </summary>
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
        // Unknown DBIDs are ignored.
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
        // Only duplicates are filtered; the name is not checked against the taunt protos, and no
        // new-item marker is set, unlike avatars.
        var tauntUnlocked = !UnlockedTaunts.Contains(tauntName);

        if (tauntUnlocked)
        {
            UnlockedTaunts.Add(tauntName);

            if (TauntUnlockedEvent != null)
                TauntUnlockedEvent(tauntName);

            FireStateChangeEvent(FMetaChangeTaunt.CreateUnlock(tauntName));
        }
    }

    /// <summary>
    /// Single-subscription pattern; nothing in this class raises TauntChangedEvent.
    /// </summary>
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
        // Resolves the category id to its name, then returns the taunt named category name +
        // "Default"; no per-player selection is read.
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
        // Same naming rule from a category name, so "Greeting" looks up "GreetingDefault".
        return FMeta.TauntManager.GetProtoTaunt(category + "Default");
    }

    /// <summary>
    /// Null when there are no decks or no deck with that name.
    /// </summary>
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

    /// <summary>
    /// Null when there are no decks or no current deck.
    /// </summary>
    public FSimDeck GetCurrentSimDeck()
    {
        if (SimDecks == null)
            return null;

        FSimDeck deck = SimDecks.GetCurrentDeck();
        if (deck != null)
            return deck;

        return null;
    }

    /// <summary>
    /// True when the current deck has the same cards as the global "Starting Deck"; any missing
    /// piece gives false.
    /// </summary>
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
        // The deck collection decides success; analytics go out only for a successful add and only
        // when MetaManager has a session. MetaManager itself must be set.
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
        // Copies from the player's own decks first and falls back to the global default deck of
        // that name.
        FSimDeck deck = SimDecks.CopyDeck(originalDeckName, deckGuid, deckName, makeCurrent);
        if (deck == null)
        {
            FSimDeck defaultDeck = FSim.DefaultSimDecks.GetDeck(originalDeckName);
            if (defaultDeck != null)
            {
                deck = SimDecks.CopyDeckFromDeck(defaultDeck, deckGuid, deckName, makeCurrent);
            }
        }

        // Analytics use the copied deck's own GUID, faction and name.
        if (deck != null)
        {
            var session = MetaManager.GetSession();
            if (session != null)
                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckCreation(session.AccountId,
                    session.SessionToken, deck.DeckGUID, deck.FactionID, deck.Name);
        }

        return deck;
    }

    /// <summary>
    /// IgnoreDeckLimit bypasses GameVariables.MaxPlayerDecks; with a limit of 10, 10 decks gives
    /// false.
    /// </summary>
    public bool CanCreateDeck()
    {
        int numDecks = 0;

        if (SimDecks != null && SimDecks.Decks != null)
            numDecks = SimDecks.Decks.Count;
        if (IgnoreDeckLimit == false && numDecks >= FMeta.GameVariables.MaxPlayerDecks)
            return false;

        return true;
    }

    /// <summary>
    /// Create for a new chest and Update for a known one, so a replay reproduces the same entry
    /// either way.
    /// </summary>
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

    /// <summary>
    /// Unknown chests give DateTime.MinValue, which is earlier than any real time.
    /// </summary>
    public DateTime GetCooldown(string chestName)
    {
        DateTime cooldown = DateTime.MinValue;
        if (!RewardChestCooldown.TryGetValue(chestName, out cooldown))
        {
            cooldown = DateTime.MinValue;
        }

        return cooldown;
    }

    /// <summary>
    /// Replaces the dictionary reference without firing changes; the caller's dictionary becomes
    /// the live one.
    /// </summary>
    public void SetAllRewardChestCooldowns(Dictionary<string, DateTime> cooldowns)
    {
        RewardChestCooldown = cooldowns;
    }

    /// <summary>
    /// Stores the expiration and fires a Set change even when the value is unchanged.
    /// </summary>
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

    /// <summary>
    /// Only the date and payout are stored; isGivingGold, winStreak and goldReward travel only in
    /// the fired change.
    /// </summary>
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

    /// <summary>
    /// Stores DBID, points and cooldown; the four crystal and bonus values are carried only in the
    /// returned and fired change.
    /// </summary>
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

    /// <summary>
    /// Adds points to the current chest and re-sends the state through SetDuelChest. Capacity is
    /// only required to be positive; points above it are stored as they are, and GetDuelChestState
    /// reports Complete once points reach it.
    /// </summary>
    public void AddDuelChestPoints(int amount)
    {
        var rcMgr = FMeta.RewardChestManager;
        if (rcMgr == null)
            return;

        var chest = rcMgr.GetDuelChestByDBID(DuelChestDBID);
        if (chest == null)
            return;

        var max = chest.Capacity;
        // No chest, no manager or a non-positive capacity leaves points unchanged.
        if (max <= 0)
            return;

        var newPoints = DuelChestPoints;
        newPoints += amount;

        // The cooldown keeps its ticks but its Kind is set to Utc.
        var newDuelChestCooldown = new DateTime(DuelChestCooldown.Ticks, DateTimeKind.Utc);

        SetDuelChest(DuelChestDBID, newPoints,
            newDuelChestCooldown, 0, 0, 0, 0);
    }

    /// <summary>
    /// Starts the named chest at 0 points with the given cooldown; an unknown name returns false.
    /// </summary>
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

    /// <summary>
    /// A MinValue cooldown makes GetDuelChestState treat the chest as cooled down at once.
    /// </summary>
    public void SkipDuelChestCooldown()
    {
        SetDuelChest(DuelChestDBID, DuelChestPoints, DateTime.MinValue, 0, 0, 0, 0);
    }

    /// <summary>
    /// Rounds the remaining seconds up to whole minutes, multiplies by the per-minute gem rate and
    /// rounds up again. At 2.5 gems per minute, 125 seconds is ceil(125 / 60) = 3 minutes, 3 × 2.5
    /// = 7.5, so 8 gems.
    /// </summary>
    public int GetDuelChestFastForwardGemCost(int ffSeconds)
    {
        if (ffSeconds <= 0)
        {
            return 0;
        }

        // Used only when GameVariables gives no positive rate and no experiment variant overrides
        // it.
        float gemCostPerMinute = 10000000f;
        if (FMeta.GameVariables != null && FMeta.GameVariables.DuelChestGemsPerMinute > 0)
        {
            gemCostPerMinute = FMeta.GameVariables.DuelChestGemsPerMinute;
        }

        // A variant named DuelChestGemSkipCostPerMinute overrides the rate, with the current rate
        // as its fallback value.
        FExperimentVariant ffVariantData = GetExperimentVariant("DuelChestGemSkipCostPerMinute");
        if(ffVariantData != null)
        {
            ffVariantData.GetVariantValue<float>(out gemCostPerMinute, gemCostPerMinute);
        }

        const int c_cooldownDivisor = 60;
        decimal gemPerMinuteDecimal = (decimal)gemCostPerMinute;
        // Decimal arithmetic keeps the division and product exact before each Ceiling.
        decimal skipCostDecimal = decimal.Ceiling((decimal)ffSeconds / (decimal)c_cooldownDivisor);
        int gemCost = (int)decimal.Ceiling(skipCostDecimal * gemPerMinuteDecimal);
        return gemCost;
    }

    /// <summary>
    /// A station tied to an experiment through HideWithExperiment is usable only when the player
    /// has a variant for that experiment; a station with no experiment is always usable.
    /// </summary>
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

    /// <summary>
    /// Create or Update follows whether a time entry existed; the level dictionary is upserted
    /// either way, and one change carries both values.
    /// </summary>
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

    /// <summary>
    /// Unknown chests give DateTime.MinValue.
    /// </summary>
    public DateTime GetLastPunchTime(string punchCardChestName)
    {
        DateTime cooldown = DateTime.MinValue;
        if (!PunchCardChestLastPunchTime.TryGetValue(punchCardChestName, out cooldown))
        {
            cooldown = DateTime.MinValue;
        }

        return cooldown;
    }

    /// <summary>
    /// Unknown chests give level 0.
    /// </summary>
    public int GetLastPunchLevel(string punchCardChestName)
    {
        int level = 0;
        if (!PunchCardChestLastPunchLevel.TryGetValue(punchCardChestName, out level))
        {
            level = 0;
        }

        return level;
    }

    /// <summary>
    /// Level 7 is the complete state; GetNextPunchLevel wraps after it.
    /// </summary>
    public bool IsPunchCardComplete(string punchCardChestName)
    {
        int lastPunchLevel = GetLastPunchLevel(punchCardChestName);
        return (lastPunchLevel == 7);
    }

    /// <summary>
    /// Cycles 1 to 7: after 7 comes 1, and a chest never punched (level 0) starts at 1.
    /// </summary>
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
        // Ignored when the list is null; no change fires.
        if (GameRecords != null)
            GameRecords.Add(gr);
    }

    /// <summary>
    /// Each record writes its own element under a GameRecords node, in list order.
    /// </summary>
    protected void SaveGameRecords(XmlElement root)
    {
        XmlElement recordCollection = root.AddChild("GameRecords");
        for (int i = 0; i < GameRecords.Count; i++)
        {
            GameRecords[i].SaveXml(recordCollection);
        }
    }

    /// <summary>
    /// Appends to GameRecords rather than replacing it; records that fail to load are logged and
    /// skipped, and elements other than GameRecord are ignored.
    /// </summary>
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

    /// <summary>
    /// True when any record's Level equals mapName.
    /// </summary>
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

    /// <summary>
    /// Matching records in list order; null only when GameRecords is null.
    /// </summary>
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
        // Checks in order: all whitespace, non-alphanumeric characters, more than 24 characters,
        // then two or more whitespace characters in a row. Each failure returns a localization key
        // in errOutput. username must not be null, since Trim is called on it.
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
        // Lower or equal values are ignored, so repeated calls keep the highest minimum seen.
        if (minBuildNumber > MinBuildNumber)
        {
            MinBuildNumber = minBuildNumber;
            FireStateChangeEvent(FMetaChangeInternal.CreateSet(MetaChangeInternalField.MinBuildNumber, minBuildNumber));
        }
    }

    /// <summary>
    /// Null or unchanged names are ignored. No change event fires, so renames do not reach
    /// recorders.
    /// </summary>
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
        // A newer season first resets the score through FMeta.RankedScoreReset and adopts the new
        // season id.
        if (RankedSeasonID < seasonID)
        {
            SetRankedScore((int)FMeta.RankedScoreReset(RankedScore), seasonID);
        }

        // After that reset the season can only be older than the delta's if it was older to begin
        // with; such deltas are ignored.
        if (RankedSeasonID > seasonID)
        {
            return;
        }

        // A score above 2000 is clamped to 2000 before the delta applies, so 2100 + 30 becomes
        // 2030.
        if (RankedScore > 2000)
        {
            RankedScore = 2000;
        }

        RankedScore += delta;
        
        var currentPeakRank = FMeta.GetRank(PeakScore);
        var currentRank = FMeta.GetRank(RankedScore);
        // ReachedNewRank is true when GetRank of the new score is lower than GetRank of the peak
        // before this award.
        ReachedNewRank = (currentRank < currentPeakRank);

        // The peak follows the score upward only; it is compared before the floor at 0 below.
        if (RankedScore > PeakScore)
        {
            PeakScore = RankedScore;
        }

        // Negative results are floored at 0.
        if (RankedScore < 0)
        {
            RankedScore = 0;
        }

        // Any negative streakDelta resets the streak and any positive one adds exactly 1, whatever
        // its size; 0 leaves it.
        if (streakDelta < 0)
        {
            RankedWinStreak = 0;
        }
        else if (streakDelta > 0)
        {
            RankedWinStreak += 1;
        }

        // The change records the raw delta, bonus and streak delta, not the resulting score.
        FireStateChangeEvent(new FMetaChangeRankedScore(MetaChangeVerb.Delta, seasonID, bonus, streakDelta, delta));

        if (RankChangedEvent != null)
            RankChangedEvent();
    }

    /// <summary>
    /// Overwrites score and season and resets PeakScore to 0; changeRank is always true, so the Set
    /// change always fires.
    /// </summary>
    public void SetRankedScore(int score, uint seasonID)
    {
        bool changeRank = true;

        RankedScore = score;
        RankedSeasonID = seasonID;
        PeakScore = 0;

        if (changeRank)
        {
            FireStateChangeEvent(new FMetaChangeRankedScore(MetaChangeVerb.Set, seasonID, 0, 0, score));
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
        // Stored before the Update change fires, so the change handler sees the new step.
        MigrationStep = step;

        //Dispatch
        this.FireStateChangeEvent(new FMetaChangeMigrationStep(MetaChangeVerb.Update, step));
    }

    public bool HasExpiredGemPass()
    {
        // A pass with a real start time expires after 24 hours (cMaxUsernameLength) per DayPeriods
        // entry; 7 entries give 168 hours. No pass or a MinValue start counts as not expired.
        bool playerHasExpiredGemPass = (GemPass != null && 
            GemPass.StartTime != DateTime.MinValue &&
            DateTime.UtcNow > GemPass.StartTime.AddHours(FPlayerMeta.cMaxUsernameLength * GemPass.DayPeriods.Count));
        return playerHasExpiredGemPass;
    }

    public bool HasGemPass()
    {
        // Active strictly before StartTime plus 24 hours per DayPeriods entry, the same boundary
        // HasExpiredGemPass uses.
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
        // Replaces the GemPass object without firing a change; the new object's StateChangeEvent
        // is not wired until SetupInstance runs again.
        this.GemPass = new FGemPass(passDBID, passID, passType, startTime, hasShownRepurchaseFlow);
        if(dayPeriods != null)
        {
            this.GemPass.DayPeriods = dayPeriods;
        }
    }
    
    /// <summary>
    /// Creates a fresh pass with the repurchase flag cleared and fires a Create change with the
    /// pass's type, start and id.
    /// </summary>
    public void AddNewGemPass(uint passDBID, GemPassType gemPassType, DateTime startTime, ulong passID)
    {
        SetGemPass(passDBID, gemPassType, startTime, passID, false, null);
        this.FireStateChangeEvent(FMetaChangeGemPass.CreateCreate(gemPassType, startTime, passID));
    }
    
    public void RemoveGemPass()
    {
        // Stores an empty pass with a MinValue start rather than null, so HasGemPass turns false
        // and later code can still read GemPass.
        SetGemPass(0, GemPassType.None, DateTime.MinValue, 0, false, null);
        this.FireStateChangeEvent(FMetaChangeGemPass.CreateRemove());
    }

    /// <summary>
    /// Turns new-item recording on or off; SetNewThing still records forced calls when off.
    /// </summary>
    public void EnableRecordNewThings(bool allow)
    {
        mRecordNewThings = allow;
    }

    /// <summary>
    /// Single-subscription pattern for new-item listeners.
    /// </summary>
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
    /// <summary>
    /// Number of new-item entries in the Campaign category.
    /// </summary>
    public int GetNewCampaignCount()
    {
        if (NewThingCollection == null)
            return 0;

        return CountNewThingsOfCategory(NewThingCategory.Campaign);
    }

    /// <summary>
    /// Counts new campaign entries whose level belongs to campaignName; a null difficulty counts
    /// every difficulty.
    /// </summary>
    public int GetNewCampaignLevelCount(string campaignName, string difficulty)
    {
        if (NewThingCollection == null)
            return 0;

        int result = 0;

        foreach (ulong itr in NewThingCollection.IterateCategory(NewThingCategory.Campaign))
        {
            // Campaign new-item values are level DBIDs, so each one is converted back to int and
            // resolved to its definition.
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

    /// <summary>
    /// The level definition must exist, since its DBID is read without a check.
    /// </summary>
    public bool HasNewCampaign(string campaignName, string levelSetName, string difficulty)
    {
        FMetaProtoLevel level = FMeta.LevelDefManager.GetCampaignLevel(campaignName, levelSetName, difficulty);
        return IsNewThing(NewThingCategory.Campaign, level.DBID);
    }

    /// <summary>
    /// True when the Campaign category has any entry.
    /// </summary>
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

    /// <summary>
    /// Campaign markers are keyed by level DBID.
    /// </summary>
    protected void SetNewCampaign(int dbid)
    {
        SetNewThing(NewThingCategory.Campaign, (ulong)dbid, true);
    }

    protected void SetNewChallenge(int dbid)
    {
        SetNewThing(NewThingCategory.Challenge, (ulong)dbid, true);
    }

    #endregion

    /// <summary>
    /// Null collection gives 0.
    /// </summary>
    public int CountNewThingsOfCategory(NewThingCategory cat)
    {
        if (NewThingCollection == null)
            return 0;

        return NewThingCollection.CountOfCategory(cat);
    }
    /// <summary>
    /// Counts new Inventory entries of one entity type, using the entity encoded in each GDBID.
    /// </summary>
    public int CountNewThingsOfInventoryEntity(MetaChangeEntity entity)
    {
        if (NewThingCollection == null)
            return 0;

        return NewThingCollection.CountOfCategoryAndEntity(NewThingCategory.Inventory, entity);
    }

    #region New Challenges
    /// <summary>
    /// The level definition must exist, since its DBID is read without a check.
    /// </summary>
    public bool HasNewChallenge(string challengeName, string levelSetName, string difficulty)
    {
        FMetaProtoLevel level = FMeta.LevelDefManager.GetChallengeLevel(challengeName, levelSetName, difficulty);
        return IsNewThing(NewThingCategory.Challenge, level.DBID);
    }

    /// <summary>
    /// Counts new challenge entries whose level belongs to the group, any difficulty.
    /// </summary>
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

    /// <summary>
    /// Feature markers are keyed by the feature's bit value.
    /// </summary>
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

    /// <summary>
    /// Inventory markers are keyed by a GDBID combining entity and DBID; a failed mapping reads as
    /// not new.
    /// </summary>
    public bool HasNewInventory(MetaChangeEntity entity, int dbid)
    {
        ulong gdbid;
        if (!FItemGDBIDHelper.GetGDBID(entity, dbid, out gdbid))
            return false;
        return IsNewThing(NewThingCategory.Inventory,  gdbid);
    }

    /// <summary>
    /// A failed GDBID mapping sets nothing.
    /// </summary>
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
        // The int id is widened to the same ulong key used when the marker was set.
        ulong gdbid = Convert.ToUInt64(id);
        return NewThingCollection.IsNewThing(category, gdbid);
    }

    public bool IsNewThing(FNewThing newThing)
    {
        return (newThing != null && NewThingCollection.IsNewThing(newThing.Category, newThing.Value));
    }

    /// <summary>
    /// clear is not read; the collection is always emptied and no change fires.
    /// </summary>
    public void ResetNewThings(bool clear = true)
    {
        NewThingCollection.Clear();
    }

    /// <summary>
    /// Clears one marker; skipped while recording is off because force is not passed.
    /// </summary>
    public void UnsetNewThing(FNewThing newThing)
    {
        SetNewThing(newThing.Category, newThing.Value, false);
    }

    /// <summary>
    /// Central new-item setter. Skipped while mRecordNewThings is false unless forced; the sync
    /// handlers pass force so replayed markers still apply.
    /// </summary>
    protected void SetNewThing(NewThingCategory cat, ulong value, bool isSet, bool force = false)
    {
        // Don't record statistics for the server-side logic system
        if (!mRecordNewThings && !force)
            return;

        // The version rises on every call that gets this far, even when the collection reports no
        // change.
        mNewThingVersion++;
        // Listeners and a Set or Unset change fire only when the collection reports an actual
        // change, so repeating a marker is silent.
        var hadNewThing = NewThingCollection.SetNewThing(cat, value, isSet);
        if (hadNewThing)
        {
            if (mNewThingsChangedEvent != null)
                mNewThingsChangedEvent();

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

            // Each blob must be 9 bytes: a category byte, then a ulong DBID in the machine's byte
            // order as BitConverter reads it. Blobs of any other length are skipped.
            NewThingCategory cat = (NewThingCategory)blob[0];
            // Loads set markers directly: no version bump, callback or change.
            ulong data = BitConverter.ToUInt64(blob, 1);

            NewThingCollection.SetNewThing(cat, data, true);
        }
    }

    #region FMetaChange

    /// <summary>
    /// Registering the same list twice has no effect; the list receives every fired change until
    /// StopRecordingMetaChanges.
    /// </summary>
    public void StartRecordingMetaChanges(List<FMetaChange> recordDestination)
    {
        if (!mStateChangeRecorders.Contains(recordDestination))
        {
            mStateChangeRecorders.Add(recordDestination);
        }
    }

    /// <summary>
    /// Unknown lists are ignored.
    /// </summary>
    public void StopRecordingMetaChanges(List<FMetaChange> recordDestination)
    {
        if (mStateChangeRecorders.Contains(recordDestination))
        {
            mStateChangeRecorders.Remove(recordDestination);
        }
    }

    /// <summary>
    /// Evaluates the loot table into a fresh list, applies it and returns it. Without
    /// overrideRandom the meta manager's current random is used, so metaManager may be null only
    /// when an override is given; requirement stats are null without a manager.
    /// </summary>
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
        // Applying after evaluating lets each roll see the state before any of its own results
        // apply.
        ApplyMetaChanges(outChanges, metaManager);
        return outChanges;
    }

    /// <summary>
    /// Applies changes in list order, routing each by IsComplex; a null list is ignored. Complex
    /// ones can fire further changes while they apply.
    /// </summary>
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

	#region Complex State Modification

	/// <summary>
	/// Turns award-style changes, mostly Earn and Ensure verbs, into the mutators that do full
	/// award work. An unknown verb or entity only logs a warning; a missing station proto returns
	/// from the whole method.
	/// </summary>
	protected void ApplyComplexMetaChange(FMetaChange change, FMetaManager metaManager)
	{
		switch (change.Entity)
		{
			// Resource changes always go through EarnResource, whatever their verb, so
			// non-positive amounts are ignored.
			case MetaChangeEntity.Resource:
			{
				FMetaChangeResource resourceChange = (FMetaChangeResource) change;
				EarnResource(resourceChange.ResourceName, resourceChange.Quantity, metaManager);
				break;
			}
			
			case MetaChangeEntity.Card:
			{
				FMetaChangeCard cardChange = (FMetaChangeCard) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
						AddCard(cardChange.CardName, change.Quantity, false);
						break;
					// Ensure tops the card up to the change's quantity through the full AddCard
					// path.
					case MetaChangeVerb.Ensure:
						HandleChangeEnsureCard(cardChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Card verb {0}", change.Verb);
						break;
				}
				break;
			}

			case MetaChangeEntity.Shard:
			{
				FMetaChangeShard shardChange = (FMetaChangeShard) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
						AddShard(shardChange.ShardName, change.Quantity);
						break;
					case MetaChangeVerb.Ensure:
						HandleChangeEnsureShard(shardChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Shard verb {0}", change.Verb);
						break;
				}
				break;
			}
			
			case MetaChangeEntity.Seal:
			{
				FMetaChangeSeal sealChange = (FMetaChangeSeal) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
						// Earned seals are not stored: each is converted to Ink at its rarity's
						// InkValue, so 3 seals worth 20 ink each give 60 ink.
						TangoSim.FSimProtoCardRarity rarity = TangoSim.FSimProtoCardManager.GetCardRarityByDBID(sealChange.RarityDBID);
						if (rarity != null && sealChange.Quantity > 0)
						{
							// Redeem the seal(s) immediately for resources.
							EarnResource("Ink", sealChange.Quantity * rarity.InkValue, metaManager);
						}
						else
						{
							FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange couldn't turn Seal.Earn into Resource.Earn.Ink");
						}
						break;
					}
					case MetaChangeVerb.Ensure:
						HandleChangeEnsureSeal(sealChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Seal verb {0}", change.Verb);
						break;
				}
				break;
			}
			
			case MetaChangeEntity.Egg:
			{
				FMetaChangeEgg eggChange = (FMetaChangeEgg) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
						AddEgg(eggChange.DBID, change.Quantity);
						break;
					case MetaChangeVerb.Ensure:
						HandleChangeEnsureEgg(eggChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Egg verb {0}", change.Verb);
						break;
				}
				break;
			}

			case MetaChangeEntity.Pack:
			{
				FMetaChangePack packChange = (FMetaChangePack) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
                        {
                            // Each earned pack gets its own seed from the current random; the
                            // change's seed is only logged.
                            List<int> seedBuffer = new List<int>(packChange.Quantity);
                            int originalSeed = packChange.Seed;
                            for (int i = 0; i < packChange.Quantity; i++)
                            {
                                int seed = metaManager.GetCurrentRandom().NextInt();
                                this.AddPack(packChange.PackName, seed);
                                seedBuffer.Add(seed);
                            }
                            string csvSeeds = string.Join(", ", seedBuffer.Select(seed => seed.ToString()).ToArray());
                            FCoreUtil.Log("Pack {0}.{1} expanded to the following seeds: {2}", packChange.PackName, originalSeed, csvSeeds);
                        }
						break;
					case MetaChangeVerb.Spend:
                        // Spend 2 with seed 42 removes the seed 42 pack if present, then one more
                        // pack of that name; missing packs are skipped silently.
                        int quantity = packChange.Quantity;
                        // Default behavior: find pack with given seed and lose it.  Else lose pack(s) without regard to seed(s).
                        // Seed of zero means transferring in (need to create) - in that case, skip this explicit search.
                        if (packChange.Seed > 0)
                        {
                            // Try to find packs with the exact specified seed first.
                            FPlayerPack match = Packs.Where(x => x.Name == packChange.PackName && x.Seed == packChange.Seed).FirstOrDefault();
                            if (match != null)
                            {
                                RemovePack(match);
                                quantity--;
                            }
                        }
                        // Otherwise lose packs with matching name, regardless of seed
                        List<FPlayerPack> remainingMatches = Packs.Where(x => x.Name == packChange.PackName).ToList();
                        // remainingMatches is a snapshot taken after the seed match was removed,
                        // so the same pack is not removed twice.
                        for (int i = 0; i < quantity; i++)
                        {
                            if (remainingMatches.Count > 0)
                            {
                                FPlayerPack pack = remainingMatches[0];
                                remainingMatches.RemoveAt(0);
                                RemovePack(pack);
                            }
                        }
						break;
					default:
						break;
				}
				break;
			}
			
			case MetaChangeEntity.FusionStation:
			{
				FMetaChangeFusionStation stationChange = (FMetaChangeFusionStation) change;
				FProtoFusionStation proto = FMeta.FusionManager.GetProtoStation(stationChange.FusionStationDBID);
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a FusionStation, but fusion station DBID {0} does not exist", stationChange.FusionStationDBID);
                            // Returns rather than breaks, so any later code in this method is
                            // skipped for a bad station DBID.
                            return;
						}

						FRandom random = metaManager.GetCurrentRandom();
						FFusionStation newStation = FFusionStation.Create(proto, random);
                        this.AddFusionStation(newStation);
						break;
					}	
					case MetaChangeVerb.Ensure:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a FusionStation, but fusion station DBID {0} does not exist", stationChange.FusionStationDBID);
                            return;
						}

						// Ensure creates only the shortfall: wanting 3 and owning 1 creates 2.
						int numNeeded = stationChange.Quantity - this.CountFusionStations((int) stationChange.FusionStationDBID);
                        if (numNeeded > 0)
                        {
                            FRandom random = metaManager.GetCurrentRandom();
                            for (int i = 0; i < numNeeded; i++)
                            {
                                FFusionStation newStation = FFusionStation.Create(proto, random);
                                this.AddFusionStation(newStation);
                            }
                        }
						break;
					}
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply FusionStation verb {0}", change.Verb.ToString());
						break;
				}
				break;
			}
			
			case MetaChangeEntity.Feature:
			{
				FMetaChangeFeature featureChange = (FMetaChangeFeature) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
                        // Earned features go through UnlockPlayerFeature, so their loot is granted
                        // once and only on the first unlock.
                        FProtoPlayerFeature feature = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(featureChange.Feature);
                        if (feature != null)
                        {
                            this.UnlockPlayerFeature(feature.Name, feature.LootTable);
                        }
						break;
					}
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Egg verb {0}", change.Verb.ToString());
						break;
				}
				break;
			}

			case MetaChangeEntity.CraftingStation:
			{
				FMetaChangeCraftingStation stationChange = (FMetaChangeCraftingStation) change;
				FProtoCraftingStation proto = FMeta.CraftingManager.GetProtoCraftingStation(stationChange.CraftingStationDBID);
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a CraftingStation, but crafting station DBID {0} does not exist", stationChange.CraftingStationDBID);
                            return;
						}

						FRandom random = metaManager.GetCurrentRandom();
						FCraftingStation newStation = FCraftingStation.Create(proto, random);
                        this.AddCraftingStation(newStation);
						break;
					}	
					case MetaChangeVerb.Ensure:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a CraftingStation, but crafting station DBID {0} does not exist", stationChange.CraftingStationDBID);
                            return;
						}

						int numNeeded = stationChange.Quantity - this.CountCraftingStations((int) stationChange.CraftingStationDBID);
                        if (numNeeded > 0)
                        {
                            FRandom random = metaManager.GetCurrentRandom();
                            for (int i = 0; i < numNeeded; i++)
                            {
                                FCraftingStation newStation = FCraftingStation.Create(proto, random);
                                this.AddCraftingStation(newStation);
                            }
                        }
						break;
					}
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply CraftingStation verb {0}", change.Verb.ToString());
						break;
				}
				break;
			}

			// Entities without complex handling are warned about and ignored.
			default:
				FCoreUtil.Warning("FMetaChange of type {0} has been passed to ApplyComplexMetaChange with entity {1}, but don't know how to handle it", change.GetType().Name, change.Entity);
				break;
		}
	}

    /// <summary>
    /// Replays changes with change events and new-item recording off, then restores both flags in
    /// finally even if a handler throws. Recorders still receive any change fired during replay.
    /// </summary>
    public void ApplySimpleMetaChanges(List<FMetaChange> changes)
    {
        // The previous values are restored rather than forced on, so nested calls keep an outer
        // caller's settings.
        bool prevEmitEvents = mEmitStateChangeEvents;
        bool prevRecordNewThings = mRecordNewThings;
        try
        {
            mEmitStateChangeEvents = false;
            mRecordNewThings = false;
            if (changes != null)
            {
                for (int i = 0; i < changes.Count; i++)
                {
                    FMetaChange change = changes[i];
                    ApplySimpleMetaChange(change);
                }
            }
        }
        finally
        {
            mEmitStateChangeEvents = prevEmitEvents;
            mRecordNewThings = prevRecordNewThings;
        }
    }
    
    /// <summary>
    /// Looks up the handler for the change's entity and verb in the reflected table and invokes it.
    /// A missing handler only warns, and handler exceptions are caught and logged with the change's
    /// loot string, so one bad change does not stop a batch.
    /// </summary>
    public void ApplySimpleMetaChange(FMetaChange change)
    {
        // Builds the shared handler table on first use; later calls return at the null check.
        MapVerbHandlers();
        Dictionary<MetaChangeVerb, MethodInfo> verbHandlers;
        MethodInfo handler = null;
        if (sVerbHandlers.TryGetValue(change.Entity, out verbHandlers))
        {
            verbHandlers.TryGetValue(change.Verb, out handler);
        }
        if (handler == null)
        {
            FCoreUtil.Warning("FPlayerMeta has been asked to handle Entity={0}, Verb={1}, but no handler method is mapped to do so.", change.Entity, change.Verb);
            return;
        }
        try
        {
            // Reflection wraps handler exceptions in TargetInvocationException; e.ToString()
            // includes the inner exception.
            handler.Invoke(this, new object[] { change });
        }
        catch (Exception e)
        {
            string handlerName = handler == null ? "NULL" : handler.Name;
            FCoreUtil.Error("Exception applying change class {0} with LootString '{1}' using method {2}: {3}", change.GetType().Name, change.GetLootString(), handlerName, e.ToString());
        }
    }

    /// <summary>
    /// Return the list of changes that would reconstitute this player if applied to an empty player.
    /// </summary>
    /// <returns></returns>
    public List<FMetaChange> ToChanges()
    {
        // Order matters on replay: currencies and level first, then flags, timers, seeds,
        // inventories, levels, quests, features, cosmetics, stations, decks, vanity, ranked score
        // and new items. Zero and default values are skipped since a new player already has them.
        List<FMetaChange> changes = new List<FMetaChange>();

        // Currency changes are Update deltas of the full balance, applied through AddResource to a
        // player starting at 0.
        if (this.Gems > 0)
        {
            changes.Add(new FMetaChangeResource(MetaChangeVerb.Update, ResourceType.Gems, Gems));
        }
        
        if (this.Gold > 0)
        {
            changes.Add(new FMetaChangeResource(MetaChangeVerb.Update, ResourceType.Gold, Gold));
        }

        if (this.Ink > 0)
        {
            changes.Add(new FMetaChangeResource(MetaChangeVerb.Update, ResourceType.Ink, Ink));
        }

        // The Set change carries level and progress as values, not deltas.
        if (this.PlayerLevel > 0 || this.NextLevelXp > 0)
        {
            changes.Add(new FMetaChangePlayerLevel(MetaChangeVerb.Set, this.PlayerLevel, 0, this.NextLevelXp, 0));
        }

        // Each set flag becomes its own Set change; cleared flags need nothing since a new player
        // starts with them off.
        if (this.FTUEDone)
        {
            changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.FTUEDone));
        }

        if (this.AllowSandboxIAP)
        {
            changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.AllowSandboxIAP));
        }

        if (this.IgnoreDeckLimit)
        {
            changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.IgnoreDeckLimit));
        }

        if (this.HasLootedDarkElfStarterDeck)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedDarkElfStarterDeck));
		}

		if (this.HasLootedWardenStarterDeck)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedWardenStarterDeck));
		}

		if (this.HasLootedCouncilStarterDeck)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedCouncilStarterDeck));
		}

		if (this.HasLootedRandomCraftingGems)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedRandomCraftingGems));
		}

		if (this.HasLootedRandomCraftingInk)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedRandomCraftingInk));
		}

		if (this.RewardChestCooldown != null)
		{
			foreach(KeyValuePair<string, DateTime> entry in this.RewardChestCooldown)
			{
                changes.Add(FMetaChangeRewardCooldown.CreateCreate(entry.Key, entry.Value));
			}
		}

        if (this.RewardVideoData != null)
        {
            foreach (KeyValuePair<string, FRewardVideoPlacementData> entry in this.RewardVideoData)
            {
                FRewardVideoPlacementData data = entry.Value;
                changes.Add(FMetaChangeRewardVideo.CreateSet(data.PlacementName, data.CooldownExpiration, data.LastRewardTime, data.LastDayRewardCount));
            }
        }

        if (this.PunchCardChestLastPunchTime != null && this.PunchCardChestLastPunchLevel != null)
		{
			foreach(KeyValuePair<string, DateTime> entry in this.PunchCardChestLastPunchTime)
			{
                // Every chest in the time dictionary must also be in the level dictionary, or the
                // indexer throws KeyNotFoundException.
                changes.Add(FMetaChangePunchCard.CreateCreate(entry.Key, entry.Value, this.PunchCardChestLastPunchLevel[entry.Key]));
			}
		}

        // MinValue means no expiration, so nothing is emitted for it.
        if (this.StarterPackExpiration != DateTime.MinValue)
        {
            changes.Add(FMetaChangeStarterPackExpiration.CreateSet(this.StarterPackExpiration));
        }
		
		if (this.GoldTrickleDate != DateTime.MinValue)
		{
			// Only date and payout are stored, so the trickle's other values are sent as false and
			// zeros.
			changes.Add(FMetaChangeWinStreakGoldTrickle.CreateSet(this.GoldTrickleDate, false, 0, 0, this.GoldTrickleDailyPayout));
		}
			
		// The duel chest is emitted only when its cooldown is set; DBID and points alone are not
		// reconstructed.
		if (this.DuelChestCooldown != DateTime.MinValue)
		{
			changes.Add(FMetaChangeDuelChest.CreateSet(this.DuelChestDBID, this.DuelChestPoints, this.DuelChestCooldown, 0, 0, 0, 0));
		}

        if (this.RandomSeedQueue != null)
        {
            changes.AddRange(this.RandomSeedQueue.ToChanges());
        }
			
		// Inventory maps are converted wholesale by each change type's Create helper.
		changes.AddRange(FMetaChangeCard.Create(this.mCards));
		changes.AddRange(FMetaChangeCardEarned.Create(this.mCardsEarned));
		changes.AddRange(FMetaChangeShard.Create(this.mShards));
		changes.AddRange(FMetaChangeSeal.Create(this.mSeals));
		changes.AddRange(FMetaChangeEgg.Create(this.mEggs));
		changes.AddRange(FMetaChangePack.Create(this.mPacks));

		// Campaign and challenge progress share one change type distinguished by the mode string.
		changes.AddRange(FMetaChangeLevel.Create("Campaign", this.mCampaignLevels));
		changes.AddRange(FMetaChangeLevel.Create("Challenge", this.mChallengeLevels));

		changes.AddRange(Quests.ToChanges(this));
 
		// All unlocked feature bits travel in one Set change.
		if (this.UnlockedPlayerFeatures != PlayerFeatures.None)
		{
			changes.Add(new FMetaChangeFeature(MetaChangeVerb.Set, this.UnlockedPlayerFeatures));
		}

		if (this.ForcedFlowProgress != FlowProgress.None)
		{
			changes.Add(new FMetaChangeFlowProgress(MetaChangeVerb.Set, this.ForcedFlowProgress));
		}

		// Avatar unlocks come before the current-avatar Update, since selection requires an
		// unlocked avatar.
		changes.AddRange(FMetaChangeAvatar.CreateUnlocks(this.UnlockedAvatars));

		if (!string.IsNullOrEmpty(CurrentAvatar))
		{
			changes.Add(FMetaChangeAvatar.CreateUpdate(this.CurrentAvatar));
		}

		changes.AddRange(FMetaChangeVanityCrystal.CreateUnlocks(this.UnlockedVanityCrystals));

		changes.AddRange(FMetaChangeFusionStation.CreateAdds(this.OwnedFusionStations));

        changes.AddRange(FMetaChangeCraftingStation.CreateAdds(this.OwnedCraftingStations));

        changes.AddRange(FMetaChangeTaunt.CreateUnlocks(this.UnlockedTaunts));

        changes.AddRange(this.mSimDecks.ToChanges());

        changes.AddRange(FMetaChangeVanityOptionOwned.Create(this.mVanityOptionsOwned));
		changes.AddRange(FMetaChangeVanityOption.Create(this.mVanityOptions));

		// Emitted when either the season or score is nonzero.
		if (this.RankedSeasonID > 0 || this.RankedScore > 0)
		{
			changes.Add(FMetaChangeRankedScore.CreateSet(this.RankedSeasonID, this.RankedScore));
		}

        // New-item markers go last, after the things they mark have been recreated.
        if (this.NewThingCollection != null)
        {
            changes.AddRange(this.NewThingCollection.ToChanges());
        }

        return changes;
    }

    /// <summary>
    /// This is a bit of a hack for the new card game.  Given a list of changes, figure out how many card-add changes
    /// it has and fire a count-incremented event.
    /// </summary>
    /// <param name="changes"></param>
    public void IncrementNumNewCards(List<FMetaChange> changes)
    {
        // Counts card changes of any verb: 3 card changes and 2 resource changes add 3. The change
        // fires before the field updates.
        int newCardsInChanges = changes.Count(x => x is FMetaChangeCard);
        FMetaChangeNumNewCards stateChange = new FMetaChangeNumNewCards(MetaChangeVerb.Delta, newCardsInChanges);
        this.FireStateChangeEvent(stateChange);
        this.NumNewCardsNotViewed += newCardsInChanges;
    }

    /// <summary>
    /// Same as SetNumNewCards(0), including the Set change.
    /// </summary>
    public void ResetNumNewCards()
    {
        this.SetNumNewCards(0);
    }
    /// <summary>
    /// Fires a Set change, then stores the value.
    /// </summary>
    public void SetNumNewCards(int num)
    {
        FMetaChangeNumNewCards stateChange = new FMetaChangeNumNewCards(MetaChangeVerb.Set, num);
        this.FireStateChangeEvent(stateChange);
        this.NumNewCardsNotViewed = num;
    }

    /// <summary>
    /// Applies a random-seed delta to this player meta.  A delta is a set of changes to make.
    /// </summary>
    /// <param name="delta"></param>
    public void ApplyDelta(FMetaCommandDelta delta, FMetaManager metaManager)
    {
        // Applies a server delta: seeds, packs, raw currency deltas, chest and video timers
        // through their setters, quest timers, quest completions, cleanup of done quests, new
        // quests, and finally simple meta changes replayed silently.
        if (delta == null)
        {
            return;
        }

        // The seed queue is applied first so that later steps drawing randomness see the updated
        // queue.
        this.RandomSeedQueue.ApplyDelta(delta);

        // Packs are appended with their own seeds and fire Create changes.
        if (delta.NewPacks != null && delta.NewPacks.Count > 0)
        {
            for (int i = 0; i < delta.NewPacks.Count; i++)
            {
                this.AddPack(delta.NewPacks[i]);
            }
        }

        // Direct property writes: unlike UpdateGold these fire no change, stat or callback.
        if (delta.Gold != 0)
        {
            this.Gold += delta.Gold;
        }

        if (delta.Gems != 0)
        {
            this.Gems += delta.Gems;
        }

        if (delta.Ink != 0)
        {
            this.Ink += delta.Ink;
        }

        // Timers use their setters, so each fires its change.
        if (!string.IsNullOrEmpty(delta.PunchCardChestName))
        {
            this.SetLastPunchTimeAndLevel(delta.PunchCardChestName, delta.PunchCardLastPunchTime, delta.PunchCardLastLevel);
        }

        if (!string.IsNullOrEmpty(delta.MealTimeChestName))
        {
            this.SetCooldown(delta.MealTimeChestName, delta.MealTimeCooldown);
        }

        if (delta.StarterPackExpiration != DateTime.MinValue)
        {
            this.SetStarterPackExpiration(delta.StarterPackExpiration);
        }

        // A delta without a placement name leaves reward video data alone.
        FRewardVideoPlacementData rewardVideoData = delta.RewardVideoData;
        if (rewardVideoData != null && !string.IsNullOrEmpty(rewardVideoData.PlacementName))
        {
            SetRewardVideoPlacementData(rewardVideoData.PlacementName, rewardVideoData.CooldownExpiration, rewardVideoData.LastRewardTime, rewardVideoData.LastDayRewardCount);
        }
		
		// Quest timers are copied only when the delta carries a value.
		if( delta.UpdateLastQuestPickTime.HasValue == true )
		{
			this.LastQuestPickTime = delta.UpdateLastQuestPickTime.Value;
		}
		
		if( delta.UpdateLastQuestAbandonTime.HasValue == true )
		{
			this.LastQuestAbandonTime = delta.UpdateLastQuestAbandonTime.Value;
		}

        // Completion runs with the meta manager so quest rewards can be applied.
        if (delta.CompletedQuests != null)
        {
            for (int i = 0; i < delta.CompletedQuests.Count; i++)
            {
                this.Quests.CompleteQuest(this, metaManager, delta.CompletedQuests[i].Name);
            }
        }

		// Only the presence of cooldown quests matters; any entry triggers RemoveDoneQuests.
		if( delta.OnCooldownQuests != null
			&& delta.OnCooldownQuests.Count > 0 )
		{
			this.Quests.RemoveDoneQuests();
		}

		// New quests are added after done ones are removed.
		if (delta.NewQuests != null)
        {
            for (int i = 0; i < delta.NewQuests.Count; i++)
            {
                this.Quests.AddQuest(metaManager, delta.NewQuests[i]);
            }
        }

        // Simple changes run last, with events and new-item recording off.
        if (delta.MetaChanges != null)
        {
            this.ApplySimpleMetaChanges(delta.MetaChanges);
        }
    }
	
	/// <summary>
	/// Delegates to the quest collection's own slot ordering.
	/// </summary>
	public void SortQuestBySlotOrder()
	{
		this.Quests.SortQuestBySlotOrder();
	}

    /// <summary>
    /// Check if any quest needs the specified UI page to clear its Viewed counter.
    /// </summary>
    public bool HasUIViewedQuest(string pageName)
    {
        // A null quest collection means no quest waits on any page.
        if (this.Quests == null)
        {
            return false;
        }

        // Any quest that has the one we're checking about will return true
        for (int i = 0; i < this.Quests.Count; i++)
        {
            if (this.Quests[i].HasUIViewedRequirement(pageName))
            {
                return true;
            }
        }

        // No quest match was found, so return false
        return false;
    }

    #endregion
    #region Persistence
	
    /// <summary>
    /// Only marks NeedsPersist and optionally raises StateModifiedEvent; writing the state happens
    /// elsewhere.
    /// </summary>
    public void Save(bool notify = true)
    {
        this.MarkForPersist();
        if (notify && this.StateModifiedEvent != null)
        {
            this.StateModifiedEvent();
        }
    }

    /// <summary>
    /// Sets the flag without notifying anyone.
    /// </summary>
    public void MarkForPersist()
    {
    	NeedsPersist = true;
    }

    /// <summary>
    /// Mark this player so that the persistence system doesn't check if it NeedsPersist.  Later, players that have
    /// actual changes may be marked for persist again.  This method is used when the player and external database
    /// tables have the same information, and we don't need to keep them in sync any longer.
    /// </summary>
    public void MarkPersisted()
    {
        // Clears the persist flag, as the summary describes.
        NeedsPersist = false;
    }

    #endregion
    #region State Change Events

    /// <summary>
    /// Deserialize(string) turns events off around loading; ApplySimpleMetaChanges toggles the same
    /// field.
    /// </summary>
    public void EnableStateChangeEvents(bool allow)
    {
        this.mEmitStateChangeEvents = allow;
    }

    /// <summary>
    /// Recorders receive every change regardless of mEmitStateChangeEvents; only the
    /// StateChangeEvent handler is gated.
    /// </summary>
    public void FireStateChangeEvent(FMetaChange change)
    {
        if (this.mEmitStateChangeEvents && this.StateChangeEvent != null)
        {
            this.StateChangeEvent(change);
        }

        // Recorders are fed in HashSet order, so no order between recorders can be relied on.
        foreach (List<FMetaChange> recorder in this.mStateChangeRecorders)
        {
            recorder.Add(change);
        }
    }

    /// <summary>
    /// Ensures the table exists and returns the shared instance.
    /// </summary>
    public static Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> GetVerbHandlers()
    {
        MapVerbHandlers();
        return sVerbHandlers;
    }
    protected static void MapVerbHandlers()
    {
        // The table is static and shared by every player, and is built once per process: under
        // the lock, into a local that is published only when it is complete.
        if (sVerbHandlers == null)
        {
            lock (sVerbHandlersLock)
            {
                if (sVerbHandlers != null)
                {
                    return;
                }
                Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> handlers = new Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>>();
                // Scans public instance methods declared on or inherited by FPlayerMeta. Each
                // ChangeVerbHandler attribute maps its verb for the entity that FMetaChange links
                // to the method's single parameter type, and one method may handle several verbs.
                foreach (MethodInfo info in typeof(FPlayerMeta).GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    object[] attrs = info.GetCustomAttributes(typeof(ChangeVerbHandlerAttribute), false);
                    for (int i = 0; i < attrs.Length; i++)
                    {
                        ParameterInfo[] parameters = info.GetParameters();
                        // Methods whose parameter count is not one are warned about and skipped.
                        if (parameters.Length != 1)
                        {
                            FCoreUtil.Warning("FPlayerMeta.{0} has no parameters (should have one FMetaChange derivative parameter).", info.Name);
                            continue;
                        }

                        Type paramType = parameters[0].ParameterType;
                        // The parameter type picks the entity, so two handlers with the same verb
                        // but different change types do not clash.
                        MetaChangeEntity? entityValue = FMetaChange.GetEntityByType(paramType);
                        if (!entityValue.HasValue)
                        {
                            FCoreUtil.Warning("FPlayerMeta.{0}'s first parameter is not mapped by FMetaChange (type is {1}).", info.Name, paramType.Name);
                            continue;
                        }

                        MetaChangeEntity entity = entityValue.Value;
                        Dictionary<MetaChangeVerb, MethodInfo> verbHandlers;
                        if (!handlers.TryGetValue(entity, out verbHandlers))
                        {
                            verbHandlers = new Dictionary<MetaChangeVerb, MethodInfo>();
                            handlers.Add(entity, verbHandlers);
                        }

                        ChangeVerbHandlerAttribute attr = attrs[i] as ChangeVerbHandlerAttribute;
                        MetaChangeVerb verb = attr.Verb;
                        // On a duplicate entity and verb pair the first method found wins and the
                        // later one is warned about.
                        if (verbHandlers.ContainsKey(verb))
                        {
                            FCoreUtil.Warning("FPlayerMeta.{0} claims to handle Entity={1}, Verb={2}, but so does FPlayerMeta.{3}.", info.Name, entity, verb, verbHandlers[verb].Name);
                            continue;
                        }
                        verbHandlers.Add(attr.Verb, info);
                    }
                }
                // The field is assigned only once the table is complete, and it is volatile, so
                // readers that skip the lock never see a partial table.
                sVerbHandlers = handlers;
            }
        }
    }

    /// <summary>
    /// Replaces every subscriber with changeHandler; null leaves none.
    /// </summary>
    public void SetStateChangeHandler(Action<FMetaChange> changeHandler)
    {
        this.StateChangeEvent = null;
        this.StateChangeEvent += changeHandler;
    }

    #endregion

	#region Xml Deserialization
	
	protected void DeserializeCardsEarned(XmlElement root, string nodeName)
	{
		mCardsEarned = new Dictionary<int, int>();
		
		XmlElement cardsElem = root.GetChild(nodeName);
		if (cardsElem == null)
			return;
		
		foreach (XmlNode node in cardsElem.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = node as XmlElement;
			
			FSimProtoCard card = null;
			// Each entry is resolved by Name first and then by DBID; unknown cards and entries
			// without a Quantity are skipped.
			string cardName = childElem.GetAttrib("Name", null);
			if (cardName != null)
				card = FSimProtoCardManager.GetProtoCard(cardName);
			if (card == null)
			{
				int cardDBID = childElem.GetAttrib("DBID", -1);
				if (cardDBID >= 0)
					card = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
			}
			
			if (card != null)
			{
				int count = 0;
				// Later entries for the same card overwrite earlier ones.
				if (childElem.GetAttrib("Quantity", ref count))
					mCardsEarned[card.DBID] = count;
			}
		}
	}
	
	protected void DeserializeVanityOptionsOwned(XmlElement root, string nodeName)
	{
		mVanityOptionsOwned = new List<int>();
		
		XmlElement optionsElem = root.GetChild(nodeName);
		if (optionsElem == null)
			return;
		
		foreach (XmlNode node in optionsElem.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = node as XmlElement;
			
			int vanityDBID = childElem.GetAttrib("VanityDBID", -1);
			
			// An entry without VanityDBID is kept as -1, and duplicates are kept.
			mVanityOptionsOwned.Add(vanityDBID);
		}
	}

	/// <summary>
	/// Replaces the option map; a duplicate CardDBID makes Dictionary.Add throw.
	/// </summary>
	protected void DeserializeVanityOptions(XmlElement root, string nodeName)
	{
		mVanityOptions = new Dictionary<int, int>();
		
		XmlElement optionsElem = root.GetChild(nodeName);
		if (optionsElem == null)
			return;
		
		foreach (XmlNode node in optionsElem.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = node as XmlElement;
			
			int cardDBID = childElem.GetAttrib("CardDBID", -1);
			int optionDBID = childElem.GetAttrib("OptionDBID", -1);
			
			mVanityOptions.Add(cardDBID, optionDBID);
		}
	}

	/// <summary>
	/// Shards are keyed by name; a DBID-only entry is resolved to the card name, and unknown DBIDs
	/// are skipped.
	/// </summary>
	protected void DeserializeShards(XmlElement root, string nodeName)
	{
		mShards = new Dictionary<string, int>();
		
		XmlElement shardsElem = root.GetChild(nodeName);
		if (shardsElem == null)
			return;
		
		foreach (XmlNode node in shardsElem.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = node as XmlElement;
			
			string shardName = childElem.GetAttrib("Name", null);
			// Name wins over DBID when both attributes exist.
			if (shardName == null)
			{
				int shardDBID = childElem.GetAttrib("DBID", -1);
				if (shardDBID < 0)
					continue;
				FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(shardDBID);
				if (card == null)
					continue;
				shardName = card.Name;
			}

			int count = 0;
			if (childElem.GetAttrib("Quantity", ref count))
				mShards[shardName] = count;
		}
	}

	/// <summary>
	/// Seals with a missing or zero quantity are dropped, and later entries overwrite earlier ones.
	/// </summary>
	protected void DeserializeSeals(XmlElement root, string nodeName)
	{
		mSeals = new Dictionary<int, int>();
		
		XmlElement sealElem = root.GetChild(nodeName);
		if (sealElem == null)
			return;
		
		foreach (XmlNode node in sealElem.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = node as XmlElement;
			
			int sealDBID = childElem.GetAttrib("RarityDBID", -1);
			int sealCount = childElem.GetAttrib("Quantity", 0);

			// Only positive counts are stored.
			if (sealCount > 0)
				mSeals[sealDBID] = sealCount;
		}
	}

	protected void DeserializeEggs(XmlElement root, string nodeName)
	{
		mEggs = new Dictionary<int, int>();
		
		XmlElement eggElem = root.GetChild(nodeName);
		if (eggElem == null)
			return;
		
		foreach (XmlNode node in eggElem.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement childElem = node as XmlElement;
			
			// Egg DBIDs are read from the RarityDBID attribute, which is what SerializeEggs writes
			// for eggs.
			int eggDBID = childElem.GetAttrib("RarityDBID", -1);
			int eggCount = childElem.GetAttrib("Quantity", 0);

			if (eggCount > 0)
				mEggs[eggDBID] = eggCount;
		}
	}

	/// <summary>
	/// Only Pack elements whose name resolves to a proto pack are kept; a missing seed loads as 0.
	/// </summary>
	protected void DeserializePacks(XmlElement root, string nodeName)
	{
		mPacks = new List<FPlayerPack>();
		
		XmlElement packsElem = root.GetChild(nodeName);
		if (packsElem == null)
			return;
		
		foreach (var node in packsElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null || childElem.Name != "Pack")
				continue;
			
			string packName = childElem.GetAttrib("Name", null);
			FMetaProtoPack packProto = FMetaProtoPackManager.GetProtoPack(packName);
			if (packProto != null)
			{
				int packSeed = childElem.GetAttrib("Seed", 0);
				FPlayerPack playerPack = new FPlayerPack(packProto, packSeed);
				
				mPacks.Add(playerPack);
			}
		}
	}

	/// <summary>
	/// Each Campaign element becomes a group keyed by its Name attribute; a repeated name makes
	/// Dictionary.Add throw.
	/// </summary>
	protected void DeserializeCampaignLevels(XmlElement root)
	{
		mCampaignLevels = new Dictionary<string, FLevelGroupInfo>();
		
		XmlElement campaignsElem = root.GetChild("CampaignLevels");
		if (campaignsElem == null)
			return;
		
		foreach (var node in campaignsElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null || childElem.Name != "Campaign")
				continue;
			
			string campaignName = childElem.GetAttrib("Name", null);
			
			FLevelGroupInfo info = new FLevelGroupInfo();
			info.Deserialize(childElem);
			
			mCampaignLevels.Add(campaignName, info);
		}
	}
	
	/// <summary>
	/// Load helper: creates the group if needed and records level state without changes or new-item
	/// markers.
	/// </summary>
	public void RegisterCampaignLevel(string campaignName, string levelName, string difficulty, bool unlocked, int attempts, int wins)
	{
		FLevelGroupInfo info;
		
		if (!mCampaignLevels.TryGetValue(campaignName, out info))
		{
			info = new FLevelGroupInfo();
			mCampaignLevels.Add(campaignName, info);
		}
		
		info.RegisterLevel(levelName, difficulty, unlocked, attempts, wins);
	}

	/// <summary>
	/// Same loader shape as DeserializeCampaignLevels for Challenge elements.
	/// </summary>
	protected void DeserializeChallengeLevels(XmlElement root)
	{
		mChallengeLevels = new Dictionary<string, FLevelGroupInfo>();
		
		XmlElement challengesElem = root.GetChild("ChallengeLevels");
		if (challengesElem == null)
			return;
		
		foreach (var node in challengesElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null || childElem.Name != "Challenge")
				continue;
			
			string challengeName = childElem.GetAttrib("Name", null);
			
			FLevelGroupInfo info = new FLevelGroupInfo();
			info.Deserialize(childElem);
			
			mChallengeLevels.Add(challengeName, info);
		}
	}
	
	/// <summary>
	/// Challenge counterpart of RegisterCampaignLevel.
	/// </summary>
	public void RegisterChallengeLevel(string challengeName, string levelName, string difficulty, bool unlocked, int attempts, int wins)
	{
		FLevelGroupInfo info;
		
		if (!mChallengeLevels.TryGetValue(challengeName, out info))
		{
			info = new FLevelGroupInfo();
			mChallengeLevels.Add(challengeName, info);
		}
		
		info.RegisterLevel(levelName, difficulty, unlocked, attempts, wins);
	}
	
	/// <summary>
	/// ORs each named feature into the current bits, which Init has cleared; unknown names are
	/// logged as errors and skipped.
	/// </summary>
	protected void DeserializeUnlockedPlayerFeatures(XmlElement root)
	{
		XmlElement featuresElem = root.GetChild("UnlockedPlayerFeatures");
		if (featuresElem == null)
			return;
		
		foreach (var node in featuresElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null)
				continue;


			string unlockedFeatureStr = childElem.InnerText;

			PlayerFeatures unlockedFeature = PlayerFeatures.None;
			if (FEnum.TryParse<PlayerFeatures>(unlockedFeatureStr, ref unlockedFeature))
			{
				UnlockedPlayerFeatures |= unlockedFeature;
			}
			else
			{
				// LOG ERROR
				FCoreUtil.Error("Error Parsing UnlockedPlayerFeatures - could not find feature <" + unlockedFeatureStr + ">");
			}			
		}
	}

	/// <summary>
	/// Same loader shape as DeserializeUnlockedPlayerFeatures for FlowProgress names.
	/// </summary>
	protected void DeserializeForcedFlowProgress(XmlElement root)
	{
		XmlElement forcedFlowsElem = root.GetChild("ForcedFlowProgress");
		if (forcedFlowsElem == null)
			return;
		
		foreach (var node in forcedFlowsElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null)
				continue;


			string forcedFlowStr = childElem.InnerText;

			FlowProgress forcedFlow = FlowProgress.None;
			if (FEnum.TryParse<FlowProgress>(forcedFlowStr, ref forcedFlow))
			{
				ForcedFlowProgress |= forcedFlow;
			}
			else
			{
				// LOG ERROR
				FCoreUtil.Error("Error Parsing ForcedFlowProgress - could not find ForcedFlow <" + forcedFlowStr + ">");
			}			
		}
	}

	/// <summary>
	/// Only names known to AvatarManager are kept, each at most once.
	/// </summary>
	protected void DeserializeUnlockedAvatars(XmlElement root)
	{
		XmlElement avatarsElem = root.GetChild("UnlockedAvatars");
		if (avatarsElem == null)
		{
			return;
		}
		
		foreach (var node in avatarsElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null)
				continue;

			string avatarName = childElem.InnerText;
			if (!String.IsNullOrEmpty(avatarName) 
					&& UnlockedAvatars != null
					&& !UnlockedAvatars.Contains(avatarName) 
					&& FMeta.AvatarManager.GetProtoAvatar(avatarName) != null)
			{
				UnlockedAvatars.Add(avatarName);
			}
		}
		// CurrentAvatar is read only when an UnlockedAvatars element exists, defaulting to the
		// default avatar; it is not checked against the unlocked list.
		CurrentAvatar = root.GetChildValue("CurrentAvatar", FMeta.AvatarManager.GetDefaultAvatarName());
	}

	protected void DeserializeVanity(XmlElement root)
	{
		XmlElement vanityElem = root.GetChild("UnlockedVanityCrystals");
		if (vanityElem == null)
		{
			return;
		}

		foreach (var node in vanityElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null)
				continue;

			// Each child's text must be an integer, since Convert.ToInt32 throws otherwise.
			int vanityCrystalDBID = Convert.ToInt32(childElem.InnerText);
			if (UnlockedVanityCrystals != null && !UnlockedVanityCrystals.Contains(vanityCrystalDBID))
			{
				UnlockedVanityCrystals.Add(vanityCrystalDBID);
			}
		}

		// The current crystal falls back to the default when the element is absent; it is not
		// checked against the unlocked list.
		CurrentVanityCrystalDBID = root.GetChildValue("CurrentVanityCrystal", FMeta.VanityManager.GetDefaultVanityCrystalDBID());
	}
	
	/// <summary>
	/// Stations with Uses 0 are dropped, matching SerializeOwnedFusionStations, which never writes
	/// them. AddFusionStation fires Add changes, which Deserialize(string) has silenced for the
	/// handler.
	/// </summary>
	protected void DeserializeOwnedFusionStations(XmlElement root)
	{
		XmlElement stationEntries = root.GetChild("OwnedFusionStation");
		if (stationEntries == null)
		{
			return;
		}
		
		foreach (var node in stationEntries.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null)
				continue;

			FFusionStation station = new FFusionStation();
			station.LoadXml(childElem);
			
			if (station.Uses != 0)
				AddFusionStation(station);
		}
	}
	
	/// <summary>
	/// Same loader shape for crafting stations; AddCraftingStation also drops stations without a
	/// proto.
	/// </summary>
	protected void DeserializeOwnedCraftingStations(XmlElement root)
	{
		XmlElement stationEntries = root.GetChild("OwnedCraftingStation");
		if (stationEntries == null)
		{
			return;
		}
		
		foreach (var node in stationEntries.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null)
				continue;

			FCraftingStation station = new FCraftingStation();
			station.LoadXml(childElem);
			
			if (station.Uses != 0)
				AddCraftingStation(station);
		}
	}
	
	/// <summary>
	/// Only names known to TauntManager are kept, each at most once.
	/// </summary>
	protected void DeserializeUnlockedTaunts(XmlElement root)
	{
		XmlElement tauntsElem = root.GetChild("UnlockedTaunts");
		if (tauntsElem == null || UnlockedTaunts == null)
		{
			return;
		}
		
		foreach (var node in tauntsElem.ChildNodes)
		{
			XmlElement childElem = node as XmlElement;
			if (childElem == null)
				continue;

			string tauntName = childElem.InnerText;
			if (!String.IsNullOrEmpty(tauntName) 
					&& !UnlockedTaunts.Contains(tauntName) 
					&& FMeta.TauntManager.GetProtoTaunt(tauntName) != null)
			{
				UnlockedTaunts.Add(tauntName);
			}
		}
	}
	
	#endregion
	
	#region Gem Pass
	
	/// <summary>
	/// Rebuilds GemPass from its XML fields; a missing GemPass element leaves the existing object
	/// in place.
	/// </summary>
	protected void DeserializeGemPass(XmlElement root)
	{
		XmlElement gemPassElem = root.GetChild("GemPass");
		
		if (gemPassElem == null) 
		{
			return;
		}

		ulong id = gemPassElem.GetChildValue("ID", (ulong)0);

		GemPassType passType = (GemPassType)gemPassElem.GetChildValue("PassType", 0);

		// The start time is read with an unspecified kind, and the comparisons with
		// DateTime.UtcNow treat it as UTC.
		DateTime timeStarted = gemPassElem.GetChildValue("StartTime", DateTime.MinValue, DateTimeKind.Unspecified);

		bool timeFlowExplain = gemPassElem.GetChildValue("HasShownRepurchaseFlow", false);

		uint dbID = gemPassElem.GetChildValue("DBID", (uint)0);

		GemPass = new FGemPass(dbID, id, passType, timeStarted, timeFlowExplain);

		XmlElement gemPassDaysElem = gemPassElem.GetChild("ClaimedDays");
		int counter = 0;
		// The nth child node sets DayPeriods[n]. Non-element nodes still advance the counter, and
		// text that does not parse as a bool leaves that slot as constructed.
		foreach (var rawNode in gemPassDaysElem.ChildNodes)
		{
			XmlElement node = rawNode as XmlElement;
			
			if (node != null)
			{
				bool parsedData;

				bool success = Boolean.TryParse(node.InnerText, out parsedData);

				if (success)
				{
					GemPass.DayPeriods[counter] = parsedData;
				}
			}
			counter++;
		}

	}
	
	#endregion
	
	#region Default State
	
	/// <summary>
	/// Builds a brand-new player: wires sub-object events, zeroes currencies and ranked data,
	/// clears flags, stamps CreatedUtc, fills the seed queue, rolls the starting loot, copies the
	/// starting deck, lifts the level to at least 1, picks a duel chest, sets the minimum build and
	/// saves. MetaManager must be set for the loot rolls.
	/// </summary>
	public void PopulateDefaultState()
	{
		// Wiring first means the changes fired during setup reach the handler and recorders.
		SetupInstance();

		Gold = 0;
		Gems = 0;
		Ink = 0;
		Mana = 0;
		
		RankedScore     = 0;
		RankedSeasonID  = 0;
		RankedWinStreak = 0;
		
		FTUEDone = false;
		AllowSandboxIAP = false;
		IgnoreDeckLimit = false;
		TotalPrizeCratesOpened = 0;
		
		CurrentLevel = 0;
		LastLevelUpCelebration = 1;
		
		CreatedUtc = DateTime.UtcNow;

		// Filling the queue already calls Save(true) when seeds were added.
		FillRandomSeedQueue();
		
		// Seeds are filled before the loot rolls that draw from the meta manager's random source.
		ApplyStartingLootTables();
		
		// A new player plays with a copy of the default "Starting Deck" (UsingDefaultCouncilDeck compares against it).
		CopyDeck("Starting Deck", 0, "Starting Deck", true);
		
		// Runs after the starting loot, so the Set change reflects level 1 even if no loot granted
		// XP.
		EnsureMinimumPlayerLevel();
		
		EnsureDuelChest();
		
		// Some stuff to setup our defaults.
		SetMinBuildNumber(FSim.EffectiveBuildNumber);
		// Marks for persistence and raises StateModifiedEvent once setup is complete.
		Save(true);
	}
	
	/// <summary>
	/// Levels are rolled before cards, each table with the meta manager's current random.
	/// </summary>
	public void ApplyStartingLootTables()
	{
		FMetaLootTable startingLevelsLootTable = FMeta.LootTableManager.GetLootTable("StartingLevels");
		RollAndApplyLootTable(startingLevelsLootTable, MetaManager, null);
		
		FMetaLootTable startingCardsLootTable = FMeta.LootTableManager.GetLootTable("StartingCards");
		RollAndApplyLootTable(startingCardsLootTable, MetaManager, null);
	}
	
	/// <summary>
	/// Ensures that the player has all the starting loot.
	/// This function should NOT add anything new to the player, only making sure all cards and levels in the loot tables are there.
	/// </summary>
	public void EnsureStartingLoot(FMetaManager metaManager)
	{
		// Both tables go through EnsureStartingLootApply, which evaluates them with the generic
		// random.
		FMetaLootTable startingLevelsLootTable = FMeta.LootTableManager.GetLootTable("StartingLevels");
		EnsureStartingLootApply(startingLevelsLootTable, metaManager);
		
		FMetaLootTable startingCardsLootTable = FMeta.LootTableManager.GetLootTable("StartingCards");
		EnsureStartingLootApply(startingCardsLootTable, metaManager);
	}
	
	/// <summary>
	/// Makes sure all special loot from player level up loot tables are there.
	/// </summary>
	public void EnsurePlayerLevelLoot(FMetaManager metaManager)
	{
		// Runs from level 0 through the current level inclusive, re-applying only levels whose
		// proto sets EnsureLootAtInit.
		for (int ii = 0; ii <= PlayerLevel; ++ii)
		{
			FMetaProtoPlayerLevel proto = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(ii);

			if (proto != null
				&& !String.IsNullOrEmpty(proto.LootTable)
				&& proto.EnsureLootAtInit)
			{
				FMetaLootTable levelLootTable = FMeta.LootTableManager.GetLootTable(proto.LootTable);
				if (levelLootTable != null)
					EnsureStartingLootApply(levelLootTable, metaManager);
			}
		}		
	}
	
	/// <summary>
	/// Checks if the player has won faction campaigns that need to get loot retroactively.
	/// </summary>
	public void EnsureFactionCampaignLoot(FMetaManager metaManager)
	{
		// Each faction reward is re-applied when the third story level of that campaign was won on
		// Normal.
		if (GetWinsForLevel("DarkElfCampaign", "MapStoryMeetTheDarkElves003", "Normal") > 0)
		{
			FMetaLootTable darkElfCampaignRewardLootTable = FMeta.LootTableManager.GetLootTable("MeetTheDarkElvesWinRewards3");
			if (darkElfCampaignRewardLootTable != null)
				EnsureStartingLootApply(darkElfCampaignRewardLootTable, metaManager);
		}
		
		if (GetWinsForLevel("WardenCampaign", "MapStoryMeetTheWardens003", "Normal") > 0)
		{
			FMetaLootTable wardenCampaignRewardLootTable = FMeta.LootTableManager.GetLootTable("MeetTheWardensWinRewards3");
			if (wardenCampaignRewardLootTable != null)
				EnsureStartingLootApply(wardenCampaignRewardLootTable, metaManager);
		}
	}
	
	/// <summary>
	/// 0 when the level has no recorded info.
	/// </summary>
	protected int GetWinsForLevel(string campaignName, string levelSetName, string difficultyName)
	{
		FLevelInfo info = GetCampaignLevelInfo(campaignName, levelSetName, difficultyName);		
		if (info == null)
			return 0;
		
		return info.Wins;
	}
	
	/// <summary>
	/// Evaluates with the generic random and no player stats, then applies the results normally.
	/// The result only tops up rather than adds if the table produces Ensure verbs; Earn entries
	/// would add again.
	/// </summary>
	protected void EnsureStartingLootApply(FMetaLootTable startingLootTable, FMetaManager metaManager)
	{
		if (startingLootTable == null)
		{
			FCoreUtil.Error("EnsureStartingLootApply with null loot table");
			return;
		}
		
		List<FMetaChange> changes = new List<FMetaChange>();

		FMetaRequirementData requirements = new FMetaRequirementData();
		requirements.PlayerMeta = this;

		startingLootTable.Evaluate(requirements, changes, FRandom.Generic);
		
		ApplyMetaChanges(changes, metaManager);
	}
	
	/// <summary>
	/// Only when no chest is assigned (DBID 0 or less): picks a weighted random chest with the
	/// generic random, at 0 points and with its cooldown at the current time.
	/// </summary>
	public void EnsureDuelChest()
	{
		if (DuelChestDBID <= 0 && FMeta.RewardChestManager != null)
		{
			FDuelChest chest = FMeta.RewardChestManager.GetRandomWeightedDuelChest(FRandom.Generic);
			if (chest == null)
				return;
			
			SetDuelChest(chest.DBID, 0, DateTime.UtcNow, 0, 0, 0, 0);
		}
	}
	
	/// <summary>
	/// Checks in order: manager, chest, cooldown, fullness; a full chest that is still cooling
	/// reports Cooldown.
	/// </summary>
	public DuelChestState GetDuelChestState(out FDuelChest currentChest)
	{
		FRewardChestManager chestManager = FMeta.RewardChestManager;
		
		// No Chests and no manager?  Nothing to do here.
		if (chestManager == null)
		{
			currentChest = null;
			return DuelChestState.NoChest;
		}
		
		FDuelChest playerChest = chestManager.GetDuelChestByDBID(DuelChestDBID);
		
		currentChest = playerChest;
		
		if (playerChest == null)
		{
			return DuelChestState.NoChest;
		}
		
		// Chest has to cool down before player can open it.
		if (DateTime.UtcNow <= DuelChestCooldown)
		{
			// Still cooling while now is at or before the cooldown, so a cooldown equal to now
			// still counts.
			return DuelChestState.Cooldown;
		}
		
		// Chest is full and has cooled down.
		if (DuelChestPoints >= playerChest.Capacity)
		{
			// Complete once points reach capacity; points above capacity also count.
			return DuelChestState.Complete;
		}
		
		// alright, seems like its all good!
		return DuelChestState.Normal;
	}

	/// <summary>
	/// Raises a level of 0 or below to 1 without loot and fires a Set change whose delta is the
	/// levels gained and whose last value is the full XP for level 1. A level of 1 or more does
	/// nothing.
	/// </summary>
	public void EnsureMinimumPlayerLevel()
	{
		int prevLevel = PlayerLevel;
		
		// Right after registering, set them at level 1 for experience.
		if (prevLevel < 1)
		{
			int fullXP = FMetaProtoPlayerLevelManager.GetFullXPNeededForLevel(1);
			
			// Assigning 1 raises no OnLevel hook, since those start at 2.
			PlayerLevel = Math.Max(PlayerLevel, 1);
			
			FireStateChangeEvent(new FMetaChangePlayerLevel(MetaChangeVerb.Set, PlayerLevel, PlayerLevel - prevLevel, NextLevelXp, fullXP));
		}
	}
	
	#endregion
	
	#region Setup
	
	/// <summary>
	/// Subscribes FireStateChangeEvent, and FirePublicLogEvent for decks, to the sub-objects'
	/// events, removing first so repeat calls do not double-subscribe. Run it again whenever
	/// RandomSeedQueue, mSimDecks, Quests or GemPass is replaced, since new objects start unwired.
	/// </summary>
	public void SetupInstance()
	{
		RandomSeedQueue.StateChangeEvent -= FireStateChangeEvent;
		RandomSeedQueue.StateChangeEvent += FireStateChangeEvent;
		
		mSimDecks.StateChangeEvent -= FireStateChangeEvent;
		mSimDecks.StateChangeEvent += FireStateChangeEvent;
		
		mSimDecks.PublicLogEvent -= FirePublicLogEvent;
		mSimDecks.PublicLogEvent += FirePublicLogEvent;
		
		Quests.StateChangeEvent -= FireStateChangeEvent;
		Quests.StateChangeEvent += FireStateChangeEvent;

		GemPass.StateChangeEvent -= FireStateChangeEvent;
		GemPass.StateChangeEvent += FireStateChangeEvent;
	}

	/// <summary>
	/// Rebuilds both station dictionaries under fresh GUIDs, copying each station into a new object
	/// keyed by its new id. No changes fire for the new ids.
	/// </summary>
	public void PrepareForThaw()
	{
		// All of our station need to generate a unique ID in case they are selected for later upgrades
		if (OwnedFusionStations != null && OwnedFusionStations.Count > 0)
		{
			// Copy over the old fusion stations to a new collection with new ID's
			Dictionary<String, FFusionStation> copyOwnedFusionStations = new Dictionary<string, FFusionStation>( OwnedFusionStations.Count );
			// Dictionary order is kept, so GetFusionStation's first-station shortcut still picks
			// the same station afterwards.
			foreach ( var fusionStation in OwnedFusionStations )
			{
				FFusionStation currentStation = fusionStation.Value;
				String newFusionStationID = Guid.NewGuid().ToString();
				copyOwnedFusionStations.Add( newFusionStationID, new FFusionStation(currentStation, newFusionStationID) );
			}

			// No need to null check, copying this collection in population
			OwnedFusionStations = copyOwnedFusionStations;
		}

		if (OwnedCraftingStations != null && OwnedCraftingStations.Count > 0)
		{
			// Copy over the old crafting stations to a new collection with new ID's
			Dictionary<String, FCraftingStation> copyOwnedCraftingStations = new Dictionary<string, FCraftingStation>( OwnedCraftingStations.Count );
			foreach ( var craftingStation in OwnedCraftingStations )
			{
				FCraftingStation currentStation = craftingStation.Value;
				String newcraftingStationID = Guid.NewGuid().ToString();
				copyOwnedCraftingStations.Add( newcraftingStationID, new FCraftingStation(currentStation, newcraftingStationID) );
			}

			OwnedCraftingStations = copyOwnedCraftingStations;
		}
	}

	#endregion

	#region BinRead

	/// <summary>
	/// Reads fields in BinWrite's order, giving defaults to fields newer than the stream's
	/// BinaryVersion. Init runs first, so anything not read keeps its reset value. Setters run
	/// during the read, so flag changes and OnLevel hooks can fire. Afterwards SetupInstance
	/// rewires replaced sub-objects and cards without a proto are dropped. Always returns true.
	/// </summary>
	public bool BinRead(FBinReader reader)
	{
		Init();
		
		// The version decides every optional field below, so it must be read first.
		BinaryVersion     = reader.ReadUInt();
		UserName          = reader.ReadString();
		
		// Streams before version 8 have no FacebookID here.
		if (BinaryVersion >= 8)
			FacebookID    = reader.ReadUlong();
		

		
		// Assigned directly rather than through SetMinBuildNumber, so a stored value lower than
		// the current one is accepted.
		MinBuildNumber    = reader.ReadInt();
		
		Gold              = reader.ReadInt();
		Gems			  = reader.ReadInt();
		
		// Ink joined at version 16.
		if (BinaryVersion >= cAddInkResource)
			Ink  		  = reader.ReadInt();
		
		RankedScore       = reader.ReadInt();
		RankedSeasonID    = reader.ReadUInt();
		// Season end date joined at version 7.
		if (BinaryVersion >= 7)
			RankedSeasonEndOn = reader.ReadDateTime();
		
		RankedWinStreak   = reader.ReadInt();
		
		// The setter's level hooks fire for loaded levels 2 to 6.
		PlayerLevel       = reader.ReadInt();
		NextLevelXp       = reader.ReadInt();
		NumSessions       = reader.ReadInt();
		
		TotalLevelAttempts = reader.ReadInt();
		TotalWins          = reader.ReadInt();
		
		WonLastAttempt         = reader.ReadBool();
		CurrentLevel           = reader.ReadInt();
		LastLevelUpCelebration = reader.ReadInt();
		
		// Flag setters fire changes when the loaded value differs from the reset value.
		FTUEDone = reader.ReadBool();
		
		if (BinaryVersion >= 2)
			AllowSandboxIAP = reader.ReadBool();
		else
			AllowSandboxIAP = false;
		
		if (BinaryVersion >= 4)
			IgnoreDeckLimit = reader.ReadBool();
		else
			IgnoreDeckLimit = false;
		
		if (BinaryVersion >= 5)
		{
			HasLootedDarkElfStarterDeck = reader.ReadBool();
			HasLootedWardenStarterDeck  = reader.ReadBool();
		}
		else
		{
			HasLootedDarkElfStarterDeck = false;
			HasLootedWardenStarterDeck = false;
		}
		
		if (BinaryVersion >= 6)
		{
			HasLootedCouncilStarterDeck = reader.ReadBool();
		}
		else
		{
			HasLootedCouncilStarterDeck = false;
		}
		
		if (BinaryVersion >= cAddTeachingFlowGemsAndInkFlags)
		{
			HasLootedRandomCraftingGems = reader.ReadBool();
			HasLootedRandomCraftingInk = reader.ReadBool();
		}
		else
		{
			HasLootedRandomCraftingGems = false;
			HasLootedRandomCraftingInk  = false;
		}
		
		// Versions 8 and up carry the unseen-cards count here, the same version that added
		// FacebookID.
		if (BinaryVersion >= 8)
			NumNewCardsNotViewed = reader.ReadInt();
		else
			NumNewCardsNotViewed = 0;
		
		// These fields have no version gate; every stream carries them.
		CreatedUtc         = reader.ReadDateTime();
		IsRegistered       = reader.ReadBool();
		SessionStartDateTime = reader.ReadDateTime();
		SessionSavedDateTime = reader.ReadDateTime();
		LastLoginGiftTime = reader.ReadDateTime();
		TotalPrizeCratesOpened = reader.ReadInt();

		// Dictionaries are replaced with the loaded ones.
		RewardChestCooldown = reader.ReadStringDateTimeDictionary(false);
		PunchCardChestLastPunchTime = reader.ReadStringDateTimeDictionary(false);
		PunchCardChestLastPunchLevel = reader.ReadStringIntDictionary(false);

		// Each timer group has its own version threshold, with MinValue or -1 defaults for older
		// streams.
		if ( BinaryVersion >= 1)
			StarterPackExpiration = reader.ReadDateTime();
		else
			StarterPackExpiration = DateTime.MinValue;
		
		if (BinaryVersion >= 2)
		{
			GoldTrickleDate = reader.ReadDateTime();
			GoldTrickleDailyPayout = reader.ReadInt();
		}
		else
		{
			GoldTrickleDate = DateTime.MinValue;
			GoldTrickleDailyPayout = 0;
		}

		if (BinaryVersion >= 3)
		{
			DuelChestDBID = reader.ReadInt();
			DuelChestPoints = reader.ReadInt();
			DuelChestCooldown = reader.ReadDateTime();
		}
		else
		{
			DuelChestDBID = -1;
			DuelChestPoints = 0;
			DuelChestCooldown = DateTime.MinValue;
		}

		// Quest timers joined at version 21, the current version.
		if (BinaryVersion >= cAddDailyQuestChanges)
		{
			LastQuestPickTime = reader.ReadDateTime();
			LastQuestAbandonTime = reader.ReadDateTime();
		}
		else
		{
			LastQuestPickTime = DateTime.MinValue;
			LastQuestAbandonTime = DateTime.MinValue;
		}

		// Only version 14 streams hold a single reward video cooldown date here; it is read and
		// discarded to keep the stream aligned.
		if( BinaryVersion == cAddRewardVideoCooldown )
		{
			reader.ReadDateTime();
		}

		// Reward video data joined at version 15; older streams keep the dictionary created by the
		// constructor.
		if (BinaryVersion >= cAddRewardVideoData)
		{
			RewardVideoData = reader.ReadStringBinaryObjectDictionary<FRewardVideoPlacementData>(false, false);
		}
		
		// Runs before RandomSeedQueue and the other sub-objects are reread, so any Set change it
		// fires goes to the handler and recorders attached now.
		EnsureMinimumPlayerLevel();

		// Replaces the seed queue object; its events are rewired by SetupInstance at the end.
		RandomSeedQueue = reader.ReadBinaryObject<FRandomSeedQueue>(false);
		
		ServerTunedVariables = reader.ReadStringBinaryObjectDictionary<FServerTunedVariable>(false, false);
		ExperimentVariants = reader.ReadStringBinaryObjectDictionary<FExperimentVariant>(false, false);

		// Inventory maps are replaced by the loaded ones.
		mCards      = reader.ReadStringIntDictionary(false);
		mShards     = reader.ReadStringIntDictionary(false);
		mSeals      = reader.ReadIntIntDictionary(false);
		mEggs       = reader.ReadIntIntDictionary(false);
		mPacks      = reader.ReadBinaryObjectList<FPlayerPack>(false, false);
		
		mCampaignLevels = reader.ReadStringBinaryObjectDictionary<FLevelGroupInfo>(false, false);
		mChallengeLevels = reader.ReadStringBinaryObjectDictionary<FLevelGroupInfo>(false, false);
		
		Quests = reader.ReadBinaryObject<FQuests>(false);
		
		// Feature and flow bits are stored as raw 64-bit values.
		UnlockedPlayerFeatures = (PlayerFeatures)reader.ReadUlong();
		ForcedFlowProgress = (FlowProgress)reader.ReadUlong();
		
		// Avatars are stored as DBIDs and mapped back to names through AvatarManager.
		UnlockedAvatars = FMeta.AvatarManager.DBIDsToNames(reader.ReadIntList(false));
		// An unknown current avatar DBID leaves CurrentAvatar empty, which GetCurrentAvatarIcon
		// treats as the default.
		FMetaProtoAvatar protoAvatar = FMeta.AvatarManager.GetProtoAvatar(reader.ReadInt());
		if (protoAvatar == null)
		{
			CurrentAvatar = "";
		}
		else
		{
			CurrentAvatar = protoAvatar.Name;
		}
		// Unlocked crystals have no version gate and are replaced by the loaded list.
		UnlockedVanityCrystals = reader.ReadIntList(false);

		// Older streams leave CurrentVanityCrystalDBID as it was, since Init does not reset it.
		if (BinaryVersion >= cAddCurrentVanityCrystal)
		{
			int currentVanityCrystalDBID = reader.ReadInt();
			if (UnlockedVanityCrystals.Contains(currentVanityCrystalDBID))
				CurrentVanityCrystalDBID = currentVanityCrystalDBID;
			else
				CurrentVanityCrystalDBID = FMeta.VanityManager.GetDefaultVanityCrystalDBID();
		}

		// Station dictionaries are replaced without wiring each station's StateChangeEvent into
		// FireStateChangeEvent.
		OwnedFusionStations = reader.ReadStringBinaryObjectDictionary<FFusionStation>(false, false);
		OwnedCraftingStations = reader.ReadStringBinaryObjectDictionary<FCraftingStation>(false, false);
		
		// Taunts are stored as DBIDs and mapped back to names through TauntManager.
		UnlockedTaunts = FMeta.TauntManager.DBIDsToNames(reader.ReadIntList(false));

		// Replaces the deck collection; SetupInstance rewires its events below.
		mSimDecks = reader.ReadBinaryObject<FSimDeckCollection>(false);

		// Owned vanity options joined at version 18.
		if (BinaryVersion >= cAddVanityOptionsOwned)
		{
			mVanityOptionsOwned = reader.ReadIntList(false);
		}

		// Migration step joined at version 19.
		if (BinaryVersion >= cAddMigrationStep)
		{
			MigrationStep = reader.ReadUlong();
		}

		// Versions 9 to 19 hold an int-to-string vanity dictionary at this spot, read and
		// discarded; from 20 the int-to-int form is kept.
		if (BinaryVersion >= cAddVanityOptionsTelemetry)
		{
			mVanityOptions = reader.ReadIntIntDictionary(false);
		}
		else if (BinaryVersion >= 9)
		{
			// Read Vanity Options.
			reader.ReadIntStringDictionary(false);
		}

		// The true argument matches the true BinWrite passes for NewThingCollection.
		if (BinaryVersion >= 2)
		{
			NewThingCollection = reader.ReadBinaryObject<FNewThingCollection>(true);
		}

		// Earned card totals joined at version 10.
		if (BinaryVersion >= cAddCardsEarnedBinaryVersion)
		{
			mCardsEarned = reader.ReadIntIntDictionary(false);
		}

		// The gem pass joined at version 11; older streams keep the constructor's empty pass.
		if (BinaryVersion >= 11)
		{
			GemPass = reader.ReadBinaryObject<FGemPass>(false);
		}

		// Wires the sub-objects that were just replaced so their changes reach this player.
		SetupInstance();
		
		// Remove old cards that are no longer retrievable from the database. No real need to store these.
		if (mCards != null)
		{
			// Rebuilds mCards keeping only names the card database still knows.
			var newCards = new Dictionary<string, int>();
			
			foreach (var kvp in mCards)
			{
				FSimProtoCard proto = FSimProtoCardManager.GetProtoCard(kvp.Key);
				if (proto != null)
					newCards.Add(kvp.Key, kvp.Value);
			}
			
			mCards = newCards;
		}

		// No path reports failure; errors surface as exceptions from the reader.
		return true;
	}
	#endregion

  /// <summary>
  /// Writes every field unconditionally at cCurrentBinaryVersion. Any new field needs a version
  /// bump and a gated read in BinRead at the same position.
  /// </summary>
  public void BinWrite(FBinWriter writer)
  {
    // The version goes first, as BinRead expects.
    writer.Write(cCurrentBinaryVersion);
    writer.Write(UserName);
    writer.Write(FacebookID);
    writer.Write(MinBuildNumber);
    writer.Write(Gold);
    writer.Write(Gems);
    writer.Write(Ink);
    writer.Write(RankedScore);
    writer.Write(RankedSeasonID);
    writer.Write(RankedSeasonEndOn);
    writer.Write(RankedWinStreak);
    writer.Write(PlayerLevel);
    writer.Write(NextLevelXp);
    writer.Write(NumSessions);
    writer.Write(TotalLevelAttempts);
    writer.Write(TotalWins);
    writer.Write(WonLastAttempt);
    writer.Write(CurrentLevel);
    writer.Write(LastLevelUpCelebration);
    writer.Write(FTUEDone);
    writer.Write(AllowSandboxIAP);
    writer.Write(IgnoreDeckLimit);
    writer.Write(HasLootedDarkElfStarterDeck);
    writer.Write(HasLootedWardenStarterDeck);
    writer.Write(HasLootedCouncilStarterDeck);
    writer.Write(HasLootedRandomCraftingGems);
    writer.Write(HasLootedRandomCraftingInk);
    writer.Write(NumNewCardsNotViewed);
    writer.Write(CreatedUtc);
    writer.Write(IsRegistered);
    writer.Write(SessionStartDateTime);
    writer.Write(SessionSavedDateTime);
    writer.Write(LastLoginGiftTime);
    writer.Write(TotalPrizeCratesOpened);
    // Dictionary overloads of Write are used for the string-keyed timer maps, matching the
    // dictionary reads in BinRead.
    writer.Write(RewardChestCooldown);
    writer.Write(PunchCardChestLastPunchTime);
    writer.Write(PunchCardChestLastPunchLevel);
    writer.Write(StarterPackExpiration);
    writer.Write(GoldTrickleDate);
    writer.Write(GoldTrickleDailyPayout);
    writer.Write(DuelChestDBID);
    writer.Write(DuelChestPoints);
    writer.Write(DuelChestCooldown);
    writer.Write(LastQuestPickTime);
    writer.Write(LastQuestAbandonTime);
    // Written as a dictionary of binary objects, matching the version 15 read.
    writer.WriteStringBinaryObjectDictionary(RewardVideoData, false);
    writer.Write(RandomSeedQueue, false);
    writer.WriteStringBinaryObjectDictionary(ServerTunedVariables, false);
    writer.WriteStringBinaryObjectDictionary(ExperimentVariants, false);
    writer.Write(mCards);
    writer.Write(mShards);
    writer.Write(mSeals);
    writer.Write(mEggs);
    writer.WriteBinaryObjectList(mPacks, false);
    writer.WriteStringBinaryObjectDictionary(mCampaignLevels, false);
    writer.WriteStringBinaryObjectDictionary(mChallengeLevels, false);
    // The false argument matches the false BinRead passes for the same object.
    writer.Write(Quests, false);
    writer.Write((UInt64)UnlockedPlayerFeatures);
    writer.Write((UInt64)ForcedFlowProgress);
    // Names are converted to DBIDs, so an avatar AvatarManager cannot map does not survive the
    // round trip.
    writer.Write(FMeta.AvatarManager.NamesToDBIDs(UnlockedAvatars));
    // -1 is written when the current avatar is unknown.
    writer.Write(GetCurrentAvatarDBID());
    writer.Write(UnlockedVanityCrystals);
    writer.Write(CurrentVanityCrystalDBID);
    writer.WriteStringBinaryObjectDictionary(OwnedFusionStations, false);
    writer.WriteStringBinaryObjectDictionary(OwnedCraftingStations, false);
    writer.Write(FMeta.TauntManager.NamesToDBIDs(UnlockedTaunts));
    // The deck collection is written as one nested object.
    writer.Write(mSimDecks, false);
    writer.Write(mVanityOptionsOwned);
    writer.Write(MigrationStep);
    writer.Write(mVanityOptions);
    // Written with true, matching BinRead's read.
    writer.Write(NewThingCollection, true);
    writer.Write(mCardsEarned);
    // The gem pass is written last, matching the version 11 read at the end of BinRead.
    writer.Write(GemPass, false);
  }

  #region MetaChange handling


  /// <summary>
  /// Handlers below are found by MapVerbHandlers through their ChangeVerbHandler attributes and
  /// parameter types; ApplySimpleMetaChange invokes them to apply synced changes.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Delta)]
  public void HandleIncrementNumNewCards(FMetaChangeNumNewCards change)
  {
    NumNewCardsNotViewed += change.Quantity;
  }

  /// <summary>
  /// Stores the value directly without firing a change.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetNumNewCards(FMetaChangeNumNewCards change)
  {
    NumNewCardsNotViewed = change.Quantity;
  }

  /// <summary>
  /// Goes through UnlockAvatar, so duplicates are ignored and the usual callback and change fire.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockAvatar(FMetaChangeAvatar change)
  {
    UnlockAvatar(change.AvatarName);
  }

  #region SetCurrentAvatarChange
  /// <summary>
  /// Goes through SetCurrentAvatar, which ignores avatars not yet unlocked.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeSetCurrentAvatar(FMetaChangeAvatar change)
  {
    SetCurrentAvatar(change.AvatarName);
  }
  #endregion

  #region UnlockVanityCrystalChange
  /// <summary>
  /// Goes through UnlockVanityCrystal, which needs a crystal proto.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockVanityCrystal(FMetaChangeVanityCrystal change)
  {
    UnlockVanityCrystal(change.VanityCrystalDBID);
  }
  #endregion

  #region SetCurrentVanityCrystalChange
  /// <summary>
  /// Goes through SetCurrentCrystalDBID, which ignores crystals not yet unlocked.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeSetCurrentVanityCrystal(FMetaChangeVanityCrystal change)
  {
    SetCurrentCrystalDBID(change.VanityCrystalDBID);
  }
  #endregion

  #region UnlockVanityOptionOwnedChange
  /// <summary>
  /// Create and Unlock both mean the player owns this option.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockVanityOptionOwned(FMetaChangeVanityOptionOwned change)
  {
    UnlockVanityOptionsOwned(change.VanityDBID);
  }
  #endregion

	/// <summary>
	/// Goes through UnlockTaunt, which ignores duplicates.
	/// </summary>
	[ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockTaunt(FMetaChangeTaunt change)
  {
    UnlockTaunt(change.TauntName);
  }

  /// <summary>
  /// Earn runs the full AddCard path for positive amounts and RemoveCard for negative ones; zero
  /// does nothing.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Earn)]
  public void HandleChangeAddCardComplex(FMetaChangeCard change)
  {
    if (change.Quantity > 0) {
      AddCard(change.CardName, change.Quantity, false);
    } else if (change.Quantity < 0) {
      RemoveCard(change.CardName, -change.Quantity);
    }
  }
	

  /// <summary>
  /// Create and Delta replay inventory counts through AddCardSimple; negative amounts remove
  /// copies, and zero does nothing.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
	[ChangeVerbHandler(MetaChangeVerb.Delta)]
  public void HandleChangeAddCard(FMetaChangeCard change)
  {
    if (change.Quantity > 0) {
      // This is non-idempotent
      AddCardSimple(change.CardName, change.Quantity);
    } else if (change.Quantity < 0) {
      RemoveCard(change.CardName, -change.Quantity);
    }
  }


  /// <summary>
  /// -1 removes the whole entry whatever the count.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveCard(FMetaChangeCard change)
  {
    RemoveCard(change.CardName, -1);
  }


 
  /// <summary>
  /// Negative or zero quantities are ignored, so earned totals never decrease here.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
	[ChangeVerbHandler(MetaChangeVerb.Delta)]
	public void HandleChangeAddCardEarned(FMetaChangeCardEarned change)
	{
		if (change.Quantity > 0)
    {
      // This is non-idempotent
			AddCardEarned(change.CardDBID, change.Quantity);
    }
  }
 

  /// <summary>
  /// This will "ensure" you have the quantity of this card. Useful for migrating things
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureCard(FMetaChangeCard change)
  {
    // Tops up to the target through AddCard: owning 1 with a target of 3 adds 2, while owning 4
    // adds nothing.
    int quantity = 0;

    Cards.TryGetValue(change.CardName, out quantity);
    if (quantity < change.Quantity)
    {
      AddCard(change.CardName, (change.Quantity - quantity), false);
    }
  }

  /// <summary>
  /// Sets the feature bits without loot or callbacks, through the sync overload.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetFeature(FMetaChangeFeature change)
  {
    UnlockPlayerFeature(change.Feature);
  }

  /// <summary>
  /// Earn runs the full unlock, loot included, when the feature has a proto.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Earn)]
  public void HandleChangeEarnFeature(FMetaChangeFeature change)
  {
    FProtoPlayerFeature feature = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(change.Feature);
    if (feature != null)
    {
      UnlockPlayerFeature(feature.Name, feature.LootTable);
    }
  }


  /// <summary>
  /// Fires the change itself before ORing in the bits; bits are never cleared.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetFlowProgress(FMetaChangeFlowProgress change)
  {
    FireStateChangeEvent(change);
    ForcedFlowProgress |= change.Progress;
  }


  [ChangeVerbHandler(MetaChangeVerb.Set)]
	[ChangeVerbHandler(MetaChangeVerb.Unset)]
  public void HandleChangeSetFlag(FMetaChangeFlag change)
  {
    // Set turns on and Unset turns off every flag bit present in the mask, so one change can carry
    // several flags; each property fires its own change only if it changes.
    bool on = (change.Verb == MetaChangeVerb.Set);

    if ((change.Flag & PlayerFlags.FTUEDone) != 0)
    {
      FTUEDone = on;
    }
    if ((change.Flag & PlayerFlags.AllowSandboxIAP) != 0)
    {
      AllowSandboxIAP = on;
    }
    if ((change.Flag & PlayerFlags.IgnoreDeckLimit) != 0)
    {
      IgnoreDeckLimit = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedDarkElfStarterDeck) != 0)
    {
      HasLootedDarkElfStarterDeck = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedWardenStarterDeck) != 0)
    {
      HasLootedWardenStarterDeck = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedCouncilStarterDeck) != 0)
    {
      HasLootedCouncilStarterDeck = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedRandomCraftingGems) != 0)
    {
      HasLootedRandomCraftingGems = on;
    }
    if ((change.Flag & PlayerFlags.HasLootedRandomCraftingInk) != 0)
    {
      HasLootedRandomCraftingInk = on;
    }
  }

  /// <summary>
  /// Fires the change, then stores the step.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeSetMigrationStep(FMetaChangeMigrationStep change)
  {
    FireStateChangeEvent(change);
    MigrationStep = change.MigrationStep;
  }

  /// <summary>
  /// This will "ensure" you have this fusion station
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureFusionStation(FMetaChangeFusionStation change)
  {
    // Counts owned stations of this proto and adds only the shortfall through AddFusionStation,
    // which draws from the current random source.
    int quantity = 0;

    foreach (KeyValuePair<string, FFusionStation> kvp in OwnedFusionStations)
    {
      if (kvp.Value.ProtoFusionStation.DBID == change.FusionStationDBID)
      {
        quantity++;
      }
    }
    // Wanting 2 and owning 3 gives -1, and nothing is removed.
    int delta = change.Quantity - quantity;
    if (delta > 0)
    {
      AddFusionStation(change.FusionStationDBID, delta);
    }
  }

  /// <summary>
  /// Earn adds Quantity new stations.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Earn)]
  public void HandleChangeEarnNewFusionStation(FMetaChangeFusionStation change)
  {
    AddFusionStation(change.FusionStationDBID, change.Quantity);
  }

  /// <summary>
  /// Create rebuilds a station from the data carried in the change and stores it under its recorded
  /// GUID.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateFusionStation(FMetaChangeFusionStation change)
  {
    FFusionStation fusionStation = FFusionStation.Create(change);
    AddFusionStation(fusionStation);
  }

  /// <summary>
  /// Guid.ToString gives the default hyphenated form, the same form Guid.NewGuid().ToString()
  /// produces for keys in PrepareForThaw.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveFusionStation(FMetaChangeFusionStation change)
  {
    RemoveFusionStation(change.Guid.ToString());
  }

  /// <summary>
  /// Updates only an existing station, firing the change before copying the new state into it.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateFusionStation(FMetaChangeFusionStation change)
  {
    FFusionStation fusionStation = GetFusionStation(change.FusionStation.StationGUID);
    if (fusionStation != null)
    {
      FireStateChangeEvent(change);
      fusionStation.Update(change.FusionStation);
    }
  }

  /// <summary>
  /// This will "ensure" you have this crafting station
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureCraftingStation(FMetaChangeCraftingStation change)
  {
    // Same shortfall rule as the fusion Ensure handler, for crafting stations.
    int quantity = 0;

    foreach (KeyValuePair<string, FCraftingStation> kvp in OwnedCraftingStations)
    {
      if (kvp.Value.ProtoCraftingStation.DBID == change.CraftingStationDBID)
      {
        quantity++;
      }
    }
    int delta = change.Quantity - quantity;
    if (delta > 0)
    {
      AddCraftingStation(change.CraftingStationDBID, delta);
    }
  }

  /// <summary>
  /// Earn adds Quantity new crafting stations.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Earn)]
  public void HandleChangeEarnNewCraftingStation(FMetaChangeCraftingStation change)
  {
    AddCraftingStation(change.CraftingStationDBID, change.Quantity);
  }

  /// <summary>
  /// Create rebuilds the station from the change's data; one without a proto is dropped by
  /// AddCraftingStation.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateCraftingStation(FMetaChangeCraftingStation change)
  {
    FCraftingStation craftingStation = FCraftingStation.Create(change);
    AddCraftingStation(craftingStation);
  }

  /// <summary>
  /// Same GUID string form as the fusion Remove handler.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveCraftingStation(FMetaChangeCraftingStation change)
  {
    RemoveCraftingStation(change.Guid.ToString());
  }

  /// <summary>
  /// Updates only an existing station, firing the change first.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateCraftingStation(FMetaChangeCraftingStation change)
  {
    FCraftingStation craftingStation = GetCraftingStation(change.CraftingStation.StationGUID);
    if (craftingStation != null)
    {
      FireStateChangeEvent(change);
      craftingStation.Update(change.CraftingStation);
    }
  }


  /// <summary>
  /// Create and Unlock both unlock the level; unknown modes are warned about.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Unlock)]
  public void HandleChangeUnlockLevel(FMetaChangeLevel change)
  {

    switch (change.Mode)
    {
      case "Campaign":
        UnlockCampaignLevel(change.Group, change.LevelName, change.Difficulty);
        break;
      case "Challenge":
        UnlockChallengeLevel(change.Group, change.LevelName, change.Difficulty);
        break;
      default:
        FCoreUtil.Warning("Attempting to apply Level type '{0}', which isn't known", change.Mode);
        break;
    }
  }


  /// <summary>
  /// Adds Quantity to Attempts or Wins of a level already recorded; an unrecorded level is skipped
  /// silently.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Delta)]
	public void HandleChangeLevelAttribute(FMetaChangeLevel change)
	{
    if (change.Attribute == null)
    {
      FCoreUtil.Warning("FMetaChangeLevel trying to apply Increment without an Attribute value");
      return;
    }

    FLevelInfo levelInfo = null;
    switch (change.Mode)
    {
      case "Campaign":
        levelInfo = GetCampaignLevelInfo(change.Group, change.LevelName, change.Difficulty);
        break;
      case "Challenge":
        levelInfo = GetChallengeLevelInfo(change.Group, change.LevelName, change.Difficulty);
        break;
      default:
        FCoreUtil.Warning("Attempting to apply change to level with mode '{0}', which isn't known", change.Mode);
        break;
    }
    // Unknown modes and unrecorded levels stop here after any warning.
    if (levelInfo == null)
    {
      return;
    }

		// The change is re-fired only for a known attribute, before the counter changes.
		switch (change.Attribute)
		{
		case "Attempts":
			FireStateChangeEvent(change);
			levelInfo.Attempts += change.Quantity;
			break;
		case "Wins":
			FireStateChangeEvent(change);
			levelInfo.Wins += change.Quantity;
			break;
		default:
			FCoreUtil.Warning("FMetaChangeLevel.InvokeIncrement doesn't know of level attribute={0}", change.Attribute);
			break;
		}
	}


  /// <summary>
  /// Create and Earn both add one pack with the change's seed; a negative seed is replaced with a
  /// random one inside AddPack.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Earn)]
  public void HandleChangeAddPack(FMetaChangePack change)
  {
    AddPack(change.PackName, change.Seed);
  }


  /// <summary>
  /// Removes the first pack matching both name and seed, firing the change only on a match.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemovePack(FMetaChangePack change)
  {
    for (int i = 0; i < Packs.Count; i++)
    {
      FPlayerPack plack = Packs[i];
      if ((plack.Name == change.PackName) && (plack.Seed == change.Seed))
      {
        FireStateChangeEvent(change);
        Packs.RemoveAt(i);
        return;
      }
    }
  }

  /// <summary>
  /// Applies the synced level and progress directly; no loot or change results, but OnLevel hooks
  /// fire for 2 to 6.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetPlayerLevel(FMetaChangePlayerLevel change)
  {
    SetPlayerLevelAndXP(change.Level, change.XpToNextLevel);
  }


  /// <summary>
  /// Keeps the seed queue in step with a push made elsewhere.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Push)]
  public void HandleChangePushRandomSeed(FMetaChangeRandomSeed change)
  {
    RandomSeedQueue.Push(change.Seed);
  }


  /// <summary>
  /// Keeps the seed queue in step with a pop made elsewhere.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Pop)]
  public void HandleChangePopRandomSeed(FMetaChangeRandomSeed change)
  {
    RandomSeedQueue.Pop(change.Seed);
  }

  /// <summary>
  /// Applies the signed delta through AddResource, which fires a fresh resource change of its own.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateResource(FMetaChangeResource change)
  {
    AddResource(change.ResourceName, change.Quantity);
  }


  /// <summary>
  /// Resolves the shard name from ShardDBID when the change has none; an unknown DBID ends the
  /// handler.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  [ChangeVerbHandler(MetaChangeVerb.Delta)]
	[ChangeVerbHandler(MetaChangeVerb.Earn)]
	[ChangeVerbHandler(MetaChangeVerb.Create)]
	public void HandleChangeAddShard(FMetaChangeShard change)
  {
		// Get the shard name
		string shardName = change.ShardName;
		// Name wins when the change carries one.
		if (shardName == null)
		{
			FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCardByDBID(change.ShardDBID);
			if (simProtoCard == null)
			{
				return;
			}
			shardName = simProtoCard.Name;
		}
		
    if (change.Quantity > 0)
    {
      AddShard(shardName, change.Quantity);
    }
    else if (change.Quantity < 0)
    {
			RemoveShard(shardName, change.Quantity);
		}
  }

  /// <summary>
  /// This will "ensure" you have the quantity of this shard. 
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureShard(FMetaChangeShard change)
  {
    // Tops up to the target: owning 40 with a target of 50 adds 10 through AddShard.
    int quantity = 0;

    Shards.TryGetValue(change.ShardName, out quantity);
    if (quantity < change.Quantity)
    {
      AddShard(change.ShardName, (change.Quantity - quantity));
    }
  }

  /// <summary>
  /// Only a known faction creates the deck, and never as the current deck.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateDeck(FMetaChangeDeck change)
  {
		FSimFaction faction = FSimFactionManager.GetFactionByDBID(change.FactionDBID); 
		if (faction != null)
		{
			FireStateChangeEvent(change);
			SimDecks.AddDeck(change.DeckGUID, change.DeckName, faction.DBID, false); 
		}
	}

	/// <summary>
	/// Goes through CopyDeck, including its fallback to the global default deck; the copy is never
	/// made current.
	/// </summary>
	[ChangeVerbHandler(MetaChangeVerb.Copy)]
  public void HandleChangeCopyDeck(FMetaChangeDeck change)
  {
    CopyDeck(change.OriginalDeckName, change.DeckGUID, change.DeckName, false);
  }


  /// <summary>
  /// Renames only when the original deck exists.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Rename)]
  public void HandleChangeRenameDeck(FMetaChangeDeck change)
  {
    FSimDeck deck = SimDecks.GetDeck(change.OriginalDeckName);
    if (deck != null)
    {
      SimDecks.RenameDeck(change.OriginalDeckName, change.DeckName);
    }
  }

  /// <summary>
  /// Deletion is left to the deck collection, which decides what an unknown name does.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveDeck(FMetaChangeDeck change)
  {
    SimDecks.DeleteDeck(change.DeckName);
  }

  /// <summary>
  /// Assigns the current deck name directly, without a change.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetCurrentDeck(FMetaChangeDeck change)
  {
    SimDecks.CurrentDeckName = change.DeckName;
  }

  /// <summary>
  /// Missing decks, a missing deck or an unknown card end the handler silently.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
	[ChangeVerbHandler(MetaChangeVerb.Delta)]
  public void HandleChangeDeltaDeckCard(FMetaChangeDeckCard change)
  {
    if (SimDecks == null)
    {
      return;
    }

    FSimDeck deck = SimDecks.GetDeck(change.DeckName);
    if (deck == null)
    {
      return;
    }

    FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(change.CardDBID);
    if (card == null)
    {
      return;
    }

    // Positive amounts add that many copies one at a time; zero does nothing.
    if (change.Quantity > 0)
    {
      for (int i = 0; i < (change.Quantity); i++)
      {
        deck.AddCard(card.Name);
      }
    }
    else if (change.Quantity < 0)
    {
      // A negative quantity removes the card that many times, one at a time.
      for (int i = 0; i < -change.Quantity; i++)
      {
        deck.RemoveCard(card.Name);
      }
    }
  }


  /// <summary>
  /// The three vanity option handlers all call SetVanityOption with the change's values, so the
  /// outcome follows SetVanityOption's rules on OptionDBID whatever the verb.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateVanityOption(FMetaChangeVanityOption change)
  {
    SetVanityOption(change.CardDBID, change.OptionDBID);
  }


  /// <summary>
  /// Deletes the card's entry only when the change's OptionDBID is -1 or lower.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveVanityOption(FMetaChangeVanityOption change)
  {
    SetVanityOption(change.CardDBID, change.OptionDBID);
  }


  /// <summary>
  /// Set behaves exactly like Create under SetVanityOption's rules.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetVanityOption(FMetaChangeVanityOption change)
  {
    SetVanityOption(change.CardDBID, change.OptionDBID);
  }


  /// <summary>
  /// Fires the change, adds the quest, then copies any quest timers the change carries.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeCreateQuest(FMetaChangeQuest change)
  {
    FireStateChangeEvent(change);
    FQuest quest = FQuest.CreateFromChange(change);
    Quests.Add(quest);
    if (change.UpdateLastQuestPickTime != null)
    {
      LastQuestPickTime = change.UpdateLastQuestPickTime.Value;
    }
    if (change.UpdateLastQuestAbandonTime != null)
    {
      LastQuestAbandonTime = change.UpdateLastQuestAbandonTime.Value;
    }
  }


  /// <summary>
  /// Fires the change, removes the quest by DBID, then copies any timers the change carries.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveQuest(FMetaChangeQuest change)
  {
    FireStateChangeEvent(change);
    Quests.RemoveQuestByDBID(change.QuestDBID);
    if (change.UpdateLastQuestPickTime != null)
    {
      LastQuestPickTime = change.UpdateLastQuestPickTime.Value;
    }
    if (change.UpdateLastQuestAbandonTime != null)
    {
      LastQuestAbandonTime = change.UpdateLastQuestAbandonTime.Value;
    }
  }


  /// <summary>
  /// Fires the change, updates the quest from it, then copies any timers the change carries.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateQuest(FMetaChangeQuest change)
  {
    FireStateChangeEvent(change);
    Quests.UpdateQuestFromChange(change);
    if (change.UpdateLastQuestPickTime != null)
    {
      LastQuestPickTime = change.UpdateLastQuestPickTime.Value;
    }
    if (change.UpdateLastQuestAbandonTime != null)
    {
      LastQuestAbandonTime = change.UpdateLastQuestAbandonTime.Value;
    }
  }


  /// <summary>
  /// Create and Update both go through SetCooldown, which picks its own verb from whether the chest
  /// is known.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Update)]
  public void HandleChangeUpdateRewardCooldown(FMetaChangeRewardCooldown change)
  {
    SetCooldown(change.ChestName, change.CooldownTime);
  }

  /// <summary>
  /// Goes through SetLastPunchTimeAndLevel, which updates both punch dictionaries.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Update)]
	[ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeUpdatePunchCard(FMetaChangePunchCard change)
  {
    SetLastPunchTimeAndLevel(change.PunchCardChestName, change.PunchTime, change.Level);
  }

  /// <summary>
  /// Goes through the setter, which stores the value and fires a Set change.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetStarterPackExpiration(FMetaChangeStarterPackExpiration change)
  {
    SetStarterPackExpiration(change.Expiration);
  }

  /// <summary>
  /// Goes through the setter, which stores date and payout and fires the full change.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetWinStreakGoldTrickle(FMetaChangeWinStreakGoldTrickle change)
  {
    SetWinStreakGoldTrickle(change.GoldTrickleDate, change.IsGivingGold, change.WinStreak, change.NextGoldReward, change.NewDailyPayout);
  }

  /// <summary>
  /// Goes through SetDuelChest, which stores the chest and fires a Set change.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetDuelChest(FMetaChangeDuelChest change)
  {
    SetDuelChest(change.DuelChestDBID, change.DuelChestPoints, change.DuelChestCooldown, change.CrystalPoints, change.ClampedCrystalPoints, change.BonusPoints, change.ClampedBonusPoints);
  }

  /// <summary>
  /// Goes through the setter, which replaces the placement's record.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleSetRewardVideoData(FMetaChangeRewardVideo change)
  {
    SetRewardVideoPlacementData(change.PlacementName, change.CooldownExpiration, change.LastRewardTime, change.LastDayRewardCount);
  }
 
  /// <summary>
  /// Positive amounts add seals with no converted card.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Earn)]
	[ChangeVerbHandler(MetaChangeVerb.Delta)]
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeAddSeal(FMetaChangeSeal change)
  {
    if (change.Quantity > 0)
    {
      AddSeal(change.RarityDBID, -1, change.Quantity);
    }
    else if (change.Quantity < 0)
    {
      RemoveSeal(change.RarityDBID, -change.Quantity);
    }
  }

  /// <summary>
  /// -1 deletes the seal entry whatever its count.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeRemoveSeal(FMetaChangeSeal change)
  {
    RemoveSeal(change.RarityDBID, -1);
  }

  /// <summary>
  /// This will "ensure" you have the quantity of this seal. Useful for migrating things
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureSeal(FMetaChangeSeal change)
  {
    int quantity = 0;

    Seals.TryGetValue(change.RarityDBID, out quantity);
    if (quantity < change.Quantity)
    {
      AddSeal(change.RarityDBID, change.Quantity - quantity, 1);
    }
  }

  /// <summary>
  /// Positive amounts add eggs through AddEgg, which also raises the callback and records the
  /// reward.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  [ChangeVerbHandler(MetaChangeVerb.Delta)]
  [ChangeVerbHandler(MetaChangeVerb.Earn)]
	[ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeAddEgg(FMetaChangeEgg change)
  {
    if (change.Quantity > 0)
    {
      AddEgg(change.DBID, change.Quantity);
    }
    else if (change.Quantity < 0)
    {
      RemoveEgg(change.DBID, change.Quantity); // Quantity is negative
    }
  }

  /// <summary>
  /// This will "ensure" you have the quantity of this egg. Useful for migrating things
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Ensure)]
  public void HandleChangeEnsureEgg(FMetaChangeEgg change)
  {
    // Tops up to the target: owning 1 with a target of 3 adds 2 through AddEgg.
    int quantity = 0;

    Eggs.TryGetValue(change.DBID, out quantity);
    if (quantity < change.Quantity)
    {
      AddEgg(change.DBID, (change.Quantity - quantity));
    }
  }



	/// <summary>
	/// A delta for the current season is applied; a delta for any other season only resets the
	/// score for that season and drops the delta.
	/// </summary>
	[ChangeVerbHandler(MetaChangeVerb.Delta)]
  public void HandleChangeEarnRankedScore(FMetaChangeRankedScore change)
  {
    if (change.SeasonID == RankedSeasonID)
    {
      EarnRankedScore(change.Quantity, change.Bonus, change.SeasonID, change.StreakDelta);
    }
    else
    {
		  // check to see if we need to reset the current ranked score, given a new play session in a new season
      SetRankedScore((int)FMeta.RankedScoreReset(RankedScore), change.SeasonID);
    }
  }

  /// <summary>
  /// Overwrites score and season and resets the peak, as SetRankedScore does.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
  public void HandleChangeSetRankedScore(FMetaChangeRankedScore change)
  {
    SetRankedScore(change.Quantity, change.SeasonID);
  }

  /// <summary>
  /// Internal Set changes are routed by field; only MinBuildNumber is handled, and it can only go
  /// up.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Set)]
	public void HandleChangeInternal(FMetaChangeInternal change)
	{
    switch (change.Field)
    {
      case MetaChangeInternalField.MinBuildNumber:
        SetMinBuildNumber(change.Quantity);
        break;

      default:
        FCoreUtil.Warning("Don't know how to apply FMetaChangeInternal with Field={0}", change.Field.ToString());
        break;
    }
  }
#region FMetaChangeNewThing

	/// <summary>
	/// Forced so the marker applies even while ApplySimpleMetaChanges has recording turned off.
	/// </summary>
	[ChangeVerbHandler(MetaChangeVerb.Set)]
	public void HandleChangeNewThingSet(FMetaChangeNewThing change)
  {
    SetNewThing(change.Category, change.Value, true, true);
  }
	
	/// <summary>
	/// Forced for the same reason as the Set handler.
	/// </summary>
	[ChangeVerbHandler(MetaChangeVerb.Unset)]
	public void HandleChangeNewThingUnset(FMetaChangeNewThing change)
  {
    SetNewThing(change.Category, change.Value, false, true);
  }

#endregion

#region FMetaChangeGemPass

  /// <summary>
  /// Creates a fresh pass with the change's data and fires its own Create change.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Create)]
  public void HandleChangeGemPassCreate(FMetaChangeGemPass change)
  {
    AddNewGemPass(change.DBID, change.PassType, change.StartTime, change.PassID);
  }

  /// <summary>
  /// Resets to the empty pass and fires a Remove change.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Remove)]
  public void HandleChangeGemPassRemove(FMetaChangeGemPass change)
  {
    RemoveGemPass();
  }

  /// <summary>
  /// DayToClaim -1 means no day to claim, and a MinValue StartTime means no start change; the
  /// change is re-fired either way.
  /// </summary>
  [ChangeVerbHandler(MetaChangeVerb.Delta)]
  public void HandleChangeGemPassDelta(FMetaChangeGemPass change)
  {
    if(change.DayToClaim != -1)
    {
      GemPass.ClaimDay(change.DayToClaim);
    }
    if(change.StartTime != DateTime.MinValue)
    {
      GemPass.ChangeStartTime(change.StartTime);
    }
    FireStateChangeEvent(change);
  }
  
#endregion

#endregion

  /// <summary>
  /// Removing first keeps a single subscription per handler.
  /// </summary>
  public void AddPublicLogHandler(Action<FPublicLogEntry> handler)
  {
    // Prevents dups from registering twice
    mPublicLogEvent -= handler;

    mPublicLogEvent += handler;
  }

  /// <summary>
  /// Unknown handlers are ignored by the delegate removal.
  /// </summary>
  public void RemovePublicLogHandler(Action<FPublicLogEntry> handler)
  {
    mPublicLogEvent -= handler;
  }

  /// <summary>
  /// Forwards entries from the deck collection, wired in SetupInstance, to the log subscribers.
  /// </summary>
  public void FirePublicLogEvent(FPublicLogEntry entry)
  {
    if (mPublicLogEvent != null)
    {
      mPublicLogEvent(entry);
    }
  }

    #region Members

    /// <summary>
    /// Static hooks are shared by every FPlayerMeta instance; the PlayerLevel and FTUEDone setters
    /// and the unlock methods call them.
    /// </summary>
    public static Action<string> CampaignUnlockedDelegate = null;
    public static Action<string> ChallengeUnlockedDelegate = null;
    public static Action OnFTUEIntroCompleted = null;
    public static Action OnLevel2 = null;
    public static Action OnLevel3 = null;
    public static Action OnLevel4 = null;
    public static Action OnLevel5 = null;
    public static Action OnLevel6 = null;

    //Data change handling
    protected static volatile object sVerbHandlersLock = new object();
    /// <summary>
    /// Shared handler table built by MapVerbHandlers; volatile so a completed table published under
    /// the lock is seen by readers that skip it.
    /// </summary>
    protected static volatile Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> sVerbHandlers = null;

    /// <summary>
    /// Enumeration for the possible statuses of Duel Chests.
    /// </summary>
    public enum DuelChestState
    {
        /// <summary>
        /// NoChest covers both a missing manager and an unknown chest DBID.
        /// </summary>
        NoChest = 0,
        Normal,
        Complete,
        Cooldown
    }

    /// <summary>
    /// Matches any run of two or more whitespace characters anywhere in the name.
    /// </summary>
    public static readonly Regex ConsecutiveWhitespaceRegex = new Regex(@"\s{2,}");
    #endregion

    /// <summary>
    /// Writes the XML form: scalar fields as child elements, then collections through the Serialize
    /// helpers and the sub-objects' own save methods. The root's Version attribute carries
    /// CurrentVersion.
    /// </summary>
    public void SerializeToDocument(out XmlDocument doc) {
        XmlElement root = FCoreUtil.CreateXmlDoc("TangoMetaState", "Version", CurrentVersion);

        // The seed queue is saved under the SeedQueue element, which Deserialize loads only when
        // it keeps the inventory.
        RandomSeedQueue.Save(root, "SeedQueue");

        root.AddChild("UserName", UserName);
        root.AddChild("FacebookID", FacebookID);
        root.AddChild("MinBuildNumber", MinBuildNumber);
        root.AddChild("Gold", Gold);
        root.AddChild("Gems", Gems);
        root.AddChild("Ink", Ink);
        root.AddChild("RankedScore", RankedScore);
        root.AddChild("RankedSeason", (ulong)RankedSeasonID);
        root.AddChild("RankedWinStreak", RankedWinStreak);
        root.AddChild("RankedSeasonEndOn", RankedSeasonEndOn);
        // Level and progress share one PlayerLevel element as attributes, which Deserialize reads
        // back through SetPlayerLevelAndXP.
        root.AddChild(
            "PlayerLevel", null, "Current", PlayerLevel,
            "NextLevelXp", NextLevelXp
        );
        root.AddChild("NumSessions", NumSessions);
        root.AddChild("TotalLevelAttempts", TotalLevelAttempts);
        root.AddChild("TotalWins", TotalWins);
        root.AddChild("WonLastAttempt", WonLastAttempt);
        root.AddChild("CurrentLevel", CurrentLevel);
        root.AddChild("LastLevelUpCelebration", LastLevelUpCelebration);
        root.AddChild("FTUEDone", FTUEDone);
        root.AddChild("AllowSandboxIAP", AllowSandboxIAP);
        root.AddChild("IgnoreDeckLimit", IgnoreDeckLimit);
        root.AddChild("HasLootedDarkElfStarterDeck", HasLootedDarkElfStarterDeck);
        root.AddChild("HasLootedWardenStarterDeck", HasLootedWardenStarterDeck);
        root.AddChild("HasLootedCouncilStarterDeck", HasLootedCouncilStarterDeck);
        root.AddChild("NumNewCardsNotViewed", NumNewCardsNotViewed);
        root.AddChild("CreatedUtc", CreatedUtc);
        root.AddChild("IsRegistered", IsRegistered);

        root.AddChild("SessionStartDateTime", SessionStartDateTime);
        root.AddChild("SessionSavedDateTime", SessionSavedDateTime);

        root.AddChild("LastLoginGiftTime", LastLoginGiftTime);

        root.AddChild("TotalPrizeCratesOpened", TotalPrizeCratesOpened);

        // Date dictionaries are written as ticks, matching the ticks readers used by Deserialize.
        root.AddChildDictDateTimeTicks("RewardChestCooldown", RewardChestCooldown, "Key", "Value", "Entry");
        root.AddChildDictDateTimeTicks("PunchCardChestLastPunchTime", PunchCardChestLastPunchTime, "Key", "Value", "Entry");

        root.AddChildList("foo", new List<CardAvailableInfo>(), "Entry");

        root.AddChildDict("PunchCardChestLastPunchLevel", PunchCardChestLastPunchLevel, "Key", "Value", "Entry");
        root.AddChild("StarterPackExpiration", StarterPackExpiration);

        root.AddChild("GoldTrickleDate", GoldTrickleDate);
        root.AddChild("GoldTrickleDailyPayout", GoldTrickleDailyPayout);

        root.AddChild("DuelChestDBID", DuelChestDBID);
        root.AddChild("DuelChestPoints", DuelChestPoints);
        root.AddChild("DuelChestCooldown", DuelChestCooldown);

        root.AddChild("LastQuestPickTime", LastQuestPickTime);
        root.AddChild("LastQuestAbandonTime", LastQuestAbandonTime);

        root.AddChildDict("RewardVideoData", RewardVideoData, "Key", "Value", "Entry");
        root.AddChild("MigrationStep", MigrationStep);

        // The gem pass is written as its own element with a ClaimedDays list.
        SerializeGemPass(root);

        SerializeServerTunedVariables(root, "ServerTunedVariables");
        SerializeExperimentVariants(root, "ExperimentVariants");

        // Inventory sections are skipped entirely when empty, and the loaders start each from an
        // empty map.
        SerializeCards(root, "Cards");
        SerializeCardsEarned(root, "CardsEarned");
        SerializeShards(root, "Shards");
        SerializeSeals(root, "Seals");
        SerializeEggs(root, "Eggs");
        SerializePacks(root, "Packs");
        SerializeCampaignLevels(root);
        SerializeChallengeLevels(root);
        Quests.Serialize(root);
        SerializeUnlockedPlayerFeatures(root);
        SerializeForcedFlowProgress(root);
        SerializeUnlockedAvatars(root);
        SerializeVanity(root);
        SerializeOwnedFusionStations(root);
        SerializeOwnedCraftingStations(root);
        SerializeUnlockedTaunts(root);

        // Game records are XML-only; they have no part in the binary stream.
        SaveGameRecords(root);
        mSimDecks.SaveXml(root, "SimDecks");
        SerializeVanityOptionsOwned(root, "VanityOptionsOwned");
        SerializeVanityOptions(root, "VanityOptions");
        NewThingCollection.SaveXml(root, "NewThings");

        // The document is the one the root element belongs to.
        doc = root.OwnerDocument;
    }

    /// <summary>
    /// Produces the string form of SerializeToDocument's document.
    /// </summary>
    public void SerializeToString(out string xml) {
        XmlDocument doc;
        SerializeToDocument(out doc);
        xml = doc.DocumentElement.ConvertDocToString(true);
    }


    /// <summary>
    /// Each variable is binary-serialized and stored as base64 in a Value attribute next to its
    /// Name; nothing is written when the map is empty.
    /// </summary>
    protected void SerializeServerTunedVariables(XmlElement parent, string nodeName) {
        if (ServerTunedVariables == null || ServerTunedVariables.Count <= 0) {
            return;
        }

        XmlElement root = parent.AddChild(nodeName);

        foreach (KeyValuePair<string, FServerTunedVariable> kvp in ServerTunedVariables) {
            string valueStringBase64 = FBinWriter.SerializeToBase64(kvp.Value);
            root.AddChild(
                "STV", null,
                "Name", kvp.Key,
                "Value", valueStringBase64
            );
        }
    }

    /// <summary>
    /// Same base64 format as tuned variables, but each entry is guarded: null keys or values are
    /// skipped and serializer exceptions are logged per entry.
    /// </summary>
    protected void SerializeExperimentVariants(XmlElement parent, string nodeName) {
        if (parent == null) {
            return;
        }

        if (string.IsNullOrEmpty(nodeName)) {
            return;
        }

        if (ExperimentVariants != null && ExperimentVariants.Count > 0) {
            XmlElement root = parent.AddChild(nodeName);
            if (root == null) {
                return;
            }

            foreach (KeyValuePair<string, FExperimentVariant> kvp in ExperimentVariants) {
                if (kvp.Key == null || kvp.Value == null) {
                    continue;
                }

                try {
                    string valueStringBase64 = FBinWriter.SerializeToBase64(kvp.Value);
                    if (string.IsNullOrEmpty(valueStringBase64)) {
                        FCoreUtil.Error("SerializeExperimentVariants() - Variant serialized to null or empty base64 string.");
                        continue;
                    }

                    root.AddChild(
                        "ExperimentVariant", null,
                        "Name", kvp.Key,
                        "Value", valueStringBase64
                    );
                } catch {
                    FCoreUtil.Error("SerializeExperimentVariants() - Exception thrown by FBinWriter.SerializeToBase64");
                }
            }
        }
    }

    /// <summary>
    /// FSim.WriteCardNames chooses between names and DBIDs; in DBID mode cards without a proto are
    /// left out. DeserializeCards accepts either form.
    /// </summary>
    protected void SerializeCards(XmlElement parent, string nodeName) {
        if (mCards != null && mCards.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            foreach (KeyValuePair<string, int> kvp in mCards) {
                if (FSim.WriteCardNames) {
                    cardsNode.AddChild("Card", null, "Name", kvp.Key, "Quantity", kvp.Value);
                }
                else {
                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(kvp.Key);
                    if (protoCard != null) {
                        cardsNode.AddChild("Card", null, "DBID", protoCard.DBID, "Quantity", kvp.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Earned totals always carry the DBID and add the name only when names are enabled; unknown
    /// DBIDs are left out.
    /// </summary>
    protected void SerializeCardsEarned(XmlElement parent, string nodeName) {
        if (mCardsEarned != null && mCardsEarned.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            foreach (KeyValuePair<int, int> kvp in mCardsEarned) {
                FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(kvp.Key);
                if (protoCard == null) {
                    continue;
                }

                if (FSim.WriteCardNames) {
                    cardsNode.AddChild("Card", null, "DBID", kvp.Key, "Name", protoCard.Name, "Quantity", kvp.Value);
                }
                else {
                    cardsNode.AddChild("Card", null, "DBID", kvp.Key, "Quantity", kvp.Value);
                }
            }
        }
    }

    /// <summary>
    /// One element per owned option, duplicates included.
    /// </summary>
    protected void SerializeVanityOptionsOwned(XmlElement parent, string nodeName) {
        if (mVanityOptionsOwned != null && mVanityOptionsOwned.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            for (int i = 0; i < mVanityOptionsOwned.Count; ++i) {
                cardsNode.AddChild("VanityOptionOwned", null, "VanityDBID", mVanityOptionsOwned[i]);
            }
        }
    }

    /// <summary>
    /// One element per card with its selected option.
    /// </summary>
    protected void SerializeVanityOptions(XmlElement parent, string nodeName) {
        if (mVanityOptions != null && mVanityOptions.Count > 0) {
            XmlElement cardsNode = parent.AddChild(nodeName);
            foreach (var kvp in mVanityOptions) {
                cardsNode.AddChild("VanityOption", null, "CardDBID", kvp.Key, "OptionDBID", kvp.Value);
            }
        }
    }

    /// <summary>
    /// Same name-or-DBID choice as SerializeCards, for shards.
    /// </summary>
    protected void SerializeShards(XmlElement parent, string nodeName) {
        if (mShards != null && mShards.Count > 0) {
            XmlElement shardsNode = parent.AddChild(nodeName);
            foreach (KeyValuePair<string, int> kvp in mShards) {
                if (FSim.WriteCardNames) {
                    shardsNode.AddChild("Card", null, "Name", kvp.Key, "Quantity", kvp.Value);
                }
                else {
                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(kvp.Key);
                    if (protoCard != null) {
                        shardsNode.AddChild("Card", null, "DBID", protoCard.DBID, "Quantity", kvp.Value);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Each seal is written with its rarity DBID and count.
    /// </summary>
    protected void SerializeSeals(XmlElement parent, string nodeName) {
        if (mSeals != null && mSeals.Count > 0) {
            XmlElement node = parent.AddChild(nodeName);
            foreach (KeyValuePair<int, int> kvp in mSeals) {
                node.AddChild("Seal", null, "RarityDBID", kvp.Key, "Quantity", kvp.Value);
            }
        }
    }

    /// <summary>
    /// Egg DBIDs are written under the RarityDBID attribute, which DeserializeEggs reads back.
    /// </summary>
    protected void SerializeEggs(XmlElement parent, string nodeName) {
        if (mEggs != null && mEggs.Count > 0) {
            XmlElement node = parent.AddChild(nodeName);
            foreach (KeyValuePair<int, int> kvp in mEggs) {
                node.AddChild("Egg", null, "RarityDBID", kvp.Key, "Quantity", kvp.Value);
            }
        }
    }

    /// <summary>
    /// nodeName is not used; the element is always named Packs, which is the name Deserialize
    /// passes.
    /// </summary>
    protected void SerializePacks(XmlElement parent, string nodeName) {
        if (mPacks != null && mPacks.Count > 0) {
            XmlElement packsNode = parent.AddChild("Packs");
            for (int i = 0; i < mPacks.Count; ++i) {
                FPlayerPack pack = mPacks[i];
                packsNode.AddChild("Pack", null, "Name", pack.Name, "Seed", pack.Seed);
            }
        }
    }

    /// <summary>
    /// Each group writes its own level data under a Campaign element named by group.
    /// </summary>
    protected void SerializeCampaignLevels(XmlElement parent) {
        if (mCampaignLevels != null && mCampaignLevels.Count > 0) {
            XmlElement node = parent.AddChild("CampaignLevels");
            foreach (KeyValuePair<string, FLevelGroupInfo> kvp in mCampaignLevels) {
                XmlElement cardsNode = node.AddChild("Campaign", null, "Name", kvp.Key);
                kvp.Value.Serialize(cardsNode);
            }
        }
    }

    protected void SerializeChallengeLevels(XmlElement parent) {
        if (mChallengeLevels != null && mChallengeLevels.Count > 0) {
            XmlElement node = parent.AddChild("ChallengeLevels");
            foreach (KeyValuePair<string, FLevelGroupInfo> kvp in mChallengeLevels) {
                XmlElement cardsNode = node.AddChild("Challenge", null, "Name", kvp.Key);
                kvp.Value.Serialize(cardsNode);
            }
        }
    }

    /// <summary>
    /// Writes one Feature element per enum member sharing any bit with the set, so combined members
    /// are listed too; a zero-valued member never matches.
    /// </summary>
    protected void SerializeUnlockedPlayerFeatures(XmlElement parent) {
        XmlElement commonPlayerFeatures = parent.AddChild("UnlockedPlayerFeatures");
        ulong tempFeatures = (ulong)UnlockedPlayerFeatures;

        Array featureValues = Enum.GetValues(typeof(PlayerFeatures));
        foreach (var value in featureValues) {
            if ((tempFeatures & (ulong)value) != 0) {
                commonPlayerFeatures.AddChild("Feature", value.ToString());
            }
        }
    }

    /// <summary>
    /// Same per-member listing for FlowProgress.
    /// </summary>
    protected void SerializeForcedFlowProgress(XmlElement parent) {
        XmlElement unlockedFlows = parent.AddChild("ForcedFlowProgress");
        ulong tempFlows = (ulong)ForcedFlowProgress;

        Array featureValues = Enum.GetValues(typeof(FlowProgress));
        foreach (var value in featureValues) {
            if ((tempFlows & (ulong)value) != 0) {
                unlockedFlows.AddChild("FlowProgress", value.ToString());
            }
        }
    }

    /// <summary>
    /// The avatar list is followed by a CurrentAvatar element at the root level.
    /// </summary>
    protected void SerializeUnlockedAvatars(XmlElement parent) {
        XmlElement unlockedAvatars = parent.AddChild("UnlockedAvatars");
        for (int i = 0; i < UnlockedAvatars.Count; ++i) {
            unlockedAvatars.AddChild("Avatar", UnlockedAvatars[i]);
        }

        parent.AddChild("CurrentAvatar", CurrentAvatar);
    }

    /// <summary>
    /// The crystal list is followed by a CurrentVanityCrystal element at the root level.
    /// </summary>
    protected void SerializeVanity(XmlElement parent) {
        XmlElement unlockedVanity = parent.AddChild("UnlockedVanityCrystals");
        for (int i = 0; i < UnlockedVanityCrystals.Count; ++i) {
            unlockedVanity.AddChild("VanityCrystal", UnlockedVanityCrystals[i]);
        }

        parent.AddChild("CurrentVanityCrystal", CurrentVanityCrystalDBID);
    }

    /// <summary>
    /// Stations with no uses left are not written.
    /// </summary>
    protected void SerializeOwnedFusionStations(XmlElement parent) {
        XmlElement ownedFusionNode = parent.AddChild("OwnedFusionStation");

        foreach (var kvp in OwnedFusionStations) {
            FFusionStation station = kvp.Value;

            if (station != null && station.Uses != 0) {
                station.SaveXml(ownedFusionNode);
            }
        }
    }

    /// <summary>
    /// Crafting stations follow the same rule.
    /// </summary>
    protected void SerializeOwnedCraftingStations(XmlElement parent) {
        XmlElement ownedCraftingNode = parent.AddChild("OwnedCraftingStation");

        foreach (var kvp in OwnedCraftingStations) {
            FCraftingStation station = kvp.Value;

            if (station != null && station.Uses != 0) {
                station.SaveXml(ownedCraftingNode);
            }
        }
    }

    /// <summary>
    /// One Taunt element per unlocked name.
    /// </summary>
    protected void SerializeUnlockedTaunts(XmlElement parent) {
        XmlElement unlockedTaunts = parent.AddChild("UnlockedTaunts");

        for (int i = 0; i < UnlockedTaunts.Count; ++i) {
            unlockedTaunts.AddChild("Taunt", UnlockedTaunts[i]);
        }
    }

    /// <summary>
    /// A null pass writes nothing; the DBID is widened to ulong for writing.
    /// </summary>
    protected void SerializeGemPass(XmlElement parent) {
        if (GemPass == null) {
            return;
        }

        XmlElement gemPassElement = parent.AddChild("GemPass");
        gemPassElement.AddChild("ID", GemPass.ID);
        gemPassElement.AddChild("PassType", (int)GemPass.PassType);
        gemPassElement.AddChild("StartTime", GemPass.StartTime);
        gemPassElement.AddChild("HasShownRepurchaseFlow", GemPass.HasShownRepurchaseFlow);
        gemPassElement.AddChild("DBID", (ulong)GemPass.DBID);

        XmlElement claimedDaysElement = gemPassElement.AddChild("ClaimedDays");
        // Claimed days are written in DayPeriods order, which DeserializeGemPass relies on to
        // rebuild the index.
        foreach (bool claimed in GemPass.DayPeriods) {
            claimedDaysElement.AddChild("Claimed", claimed);
        }
    }

    /// <summary>
    /// A null string is ignored.
    /// </summary>
    public void Deserialize(string xml) {
        if (xml == null) {
            return;
        }

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);

        // Change events are silenced while the XML loads and re-enabled afterwards; recorders
        // still receive any changes fired during loading.
        EnableStateChangeEvents(false);
        Deserialize(doc);
        EnableStateChangeEvents(true);
        HaveLoadedState = true;
    }

    /// <summary>
    /// Resets with Init, then reads each child with the current value as the default, so absent
    /// elements keep Init's values. XML at or below cResetInventoryVersion is rebuilt by
    /// PopulateDefaultState; otherwise the seed queue is loaded and sub-objects rewired.
    /// </summary>
    public void Deserialize(XmlDocument doc) {
        Init();

        XmlElement root = doc.DocumentElement;
        // A missing Version attribute reads as 0, which falls into the inventory reset below.
        Version = root.GetAttrib("Version", 0);

        UserName = root.GetChildValue("UserName", UserName);
        FacebookID = root.GetChildValue("FacebookID", FacebookID);
        MinBuildNumber = root.GetChildValue("MinBuildNumber", MinBuildNumber);
        Gold = root.GetChildValue("Gold", Gold);
        Gems = root.GetChildValue("Gems", Gems);
        Ink = root.GetChildValue("Ink", Ink);

        Mana = root.GetChildValue("Mana", Mana);
        Dust = root.GetChildValue("Dust", Dust);

        RankedScore = root.GetChildValue("RankedScore", RankedScore);
        RankedSeasonID = root.GetChildValue("RankedSeason", RankedSeasonID);
        RankedSeasonEndOn = root.GetChildValue("RankedSeasonEndOn", RankedSeasonEndOn, FTimeUtil.kUnspecified);
        RankedWinStreak = root.GetChildValue("RankedWinStreak", RankedWinStreak);


        FTUEDone = root.GetChildValue("FTUEDone", FTUEDone);
        AllowSandboxIAP = root.GetChildValue("AllowSandboxIAP", AllowSandboxIAP);
        IgnoreDeckLimit = root.GetChildValue("IgnoreDeckLimit", IgnoreDeckLimit);
        HasLootedDarkElfStarterDeck = root.GetChildValue("HasLootedDarkElfStarterDeck", HasLootedDarkElfStarterDeck);
        HasLootedWardenStarterDeck = root.GetChildValue("HasLootedWardenStarterDeck", HasLootedWardenStarterDeck);
        HasLootedCouncilStarterDeck = root.GetChildValue("HasLootedCouncilStarterDeck", HasLootedCouncilStarterDeck);
        NumNewCardsNotViewed = root.GetChildValue("NumNewCardsNotViewed", NumNewCardsNotViewed);
        // These use fixed defaults rather than the current value, which after Init comes to the
        // same.
        NumSessions = root.GetChildValue("NumSessions", 0);
        WonLastAttempt = root.GetChildValue("WonLastAttempt", false);
        CurrentLevel = root.GetChildValue("CurrentLevel", 0);
        LastLevelUpCelebration = root.GetChildValue("LastLevelUpCelebration", LastLevelUpCelebration);

        // Missing session times default to now; loaded times keep an unspecified kind.
        SessionStartDateTime = root.GetChildValue(
            "SessionStartDateTime",
            DateTime.UtcNow, FTimeUtil.kUnspecified
        );
        SessionSavedDateTime = root.GetChildValue(
            "SessionSavedDateTime",
            DateTime.UtcNow, FTimeUtil.kUnspecified
        );

        LastLoginGiftTime = root.GetChildValue(
            "LastLoginGiftTime",
            DateTime.MinValue, FTimeUtil.kUnspecified
        );

        RewardChestCooldown = root.GetChildDictDateTimeTicks("RewardChestCooldown", "Key", "Value");
        PunchCardChestLastPunchTime = root.GetChildDictDateTimeTicks("PunchCardChestLastPunchTime", "Key", "Value");
        PunchCardChestLastPunchLevel = root.GetChildDictInt("PunchCardChestLastPunchLevel", "Key", "Value");
        StarterPackExpiration = root.GetChildValue("StarterPackExpiration", DateTime.MinValue, FTimeUtil.kUnspecified);

        GoldTrickleDate = root.GetChildValue("GoldTrickleDate", DateTime.MinValue, FTimeUtil.kUnspecified);
        GoldTrickleDailyPayout = root.GetChildValue("GoldTrickleDailyPayout", 0);

        DuelChestDBID = root.GetChildValue("DuelChestDBID", DuelChestDBID);
        DuelChestPoints = root.GetChildValue("DuelChestPoints", DuelChestPoints);
        DuelChestCooldown = root.GetChildValue("DuelChestCooldown", DuelChestCooldown, FTimeUtil.kUnspecified);

        LastQuestPickTime = root.GetChildValue("LastQuestPickTime", LastQuestPickTime, FTimeUtil.kUnspecified);
        LastQuestAbandonTime = root.GetChildValue("LastQuestAbandonTime", LastQuestAbandonTime, FTimeUtil.kUnspecified);

        RewardVideoData = root.GetChildDictFRewardVideoPlacementData("RewardVideoData", "Key", "Value");
        MigrationStep = root.GetChildValue("MigrationStep", MigrationStep);

        // timeStamp doubles as a sentinel: CreatedUtc equals it only when the element was missing.
        DateTime timeStamp = DateTime.UtcNow;
        CreatedUtc = root.GetChildValue("CreatedUtc", timeStamp, FTimeUtil.kUtc);
        IsRegistered = root.GetChildValue("IsRegistered", IsRegistered);

        TotalPrizeCratesOpened = root.GetChildValue("TotalPrizeCratesOpened", 0);


        {
            // Level and progress are applied together through SetPlayerLevelAndXP; a missing
            // element keeps Init's level 0, which the next call raises to 1.
            XmlElement levelNode = root.GetChild("PlayerLevel");
            if (levelNode != null) {
                SetPlayerLevelAndXP(
                    levelNode.GetAttrib("Current", PlayerLevel),
                    levelNode.GetAttrib("NextLevelXp", NextLevelXp)
                );
            }
        }
        // Raises level 0 to 1 and fires a Set change, which the caller has normally silenced for
        // the handler.
        EnsureMinimumPlayerLevel();

        // Each section loader starts from a fresh collection, so absent sections load empty.
        DeserializeServerTunedVariables(root, "ServerTunedVariables");
        DeserializeExperimentVariants(root, "ExperimentVariants");
        DeserializeCards(root, "Cards");
        DeserializeCardsEarned(root, "CardsEarned");
        DeserializeShards(root, "Shards");
        DeserializeSeals(root, "Seals");
        DeserializeEggs(root, "Eggs");
        DeserializePacks(root, "Packs");
        DeserializeCampaignLevels(root);
        DeserializeChallengeLevels(root);
        DeserializeGemPass(root);
        Quests.Deserialize(root);
        DeserializeUnlockedPlayerFeatures(root);
        DeserializeForcedFlowProgress(root);
        DeserializeUnlockedAvatars(root);
        DeserializeVanity(root);
        DeserializeOwnedFusionStations(root);
        DeserializeOwnedCraftingStations(root);
        DeserializeUnlockedTaunts(root);
        LoadGameRecords(root);
        mSimDecks.LoadXml(root, "SimDecks");
        DeserializeVanityOptionsOwned(root, "VanityOptionsOwned");
        DeserializeVanityOptions(root, "VanityOptions");
        NewThingCollection.LoadXml(root, "NewThings");

        // A player without a stored creation time is marked for persistence so the new stamp is
        // saved.
        if (CreatedUtc == timeStamp) {// Did not exist before. Save.
            MarkForPersist();
        }

        // PopulateDefaultState overwrites currencies and rolls fresh starting loot over what was
        // just read.
        if (Version <= cResetInventoryVersion) {
            FCoreUtil.Log(StdUtil.Format("Old player meta version ({0}), resetting inventory.", Version));
            CurrentLevel = 0;
            PopulateDefaultState();
        }
        else {
            // Loading the seed queue and wiring sub-objects happen only for inventories that were
            // kept; PopulateDefaultState does both for the reset path.
            RandomSeedQueue.Load(root, "SeedQueue");
            SetupInstance();
        }
    }

    /// <summary>
    /// Entries are added without checks, so a repeated name makes Dictionary.Add throw.
    /// </summary>
    protected void DeserializeServerTunedVariables(XmlElement root, string nodeName) {
        ServerTunedVariables = new Dictionary<string, FServerTunedVariable>();

        XmlElement stvNode = root.GetChild(nodeName);
        if (stvNode == null) {
            return;
        }

        foreach (XmlNode child in stvNode.ChildNodes) {
            if (child.NodeType == XmlNodeType.Element) {
                XmlElement element = child as XmlElement;
                string nameString = element.GetAttrib("Name", null);
                string valueStringBase64 = element.GetAttrib("Value", null);
                FServerTunedVariable valueBase64 = FBinReader.DeserializeBase64<FServerTunedVariable>(valueStringBase64);
                ServerTunedVariables.Add(nameString, valueBase64);
            }
        }
    }

    /// <summary>
    /// Guarded version of the tuned-variable loader: empty names or values and failed decodes are
    /// logged and skipped, so one bad entry does not stop the rest.
    /// </summary>
    protected void DeserializeExperimentVariants(XmlElement root, string nodeName) {
        ExperimentVariants = new Dictionary<string, FExperimentVariant>();

        if (root == null) {
            return;
        }

        if (string.IsNullOrEmpty(nodeName)) {
            return;
        }

        XmlElement experimentVariantsNode = root.GetChild(nodeName);
        if (experimentVariantsNode == null) {
            return;
        }

        if (experimentVariantsNode.ChildNodes == null) {
            return;
        }

        foreach (XmlNode child in experimentVariantsNode.ChildNodes) {
            if (child == null) {
                continue;
            }

            if (child.NodeType != XmlNodeType.Element) {
                continue;
            }

            XmlElement element = child as XmlElement;
            string nameString = element.GetAttrib("Name", null);
            if (string.IsNullOrEmpty(nameString)) {
                FCoreUtil.Error("DeserializeExperimentVariants() - nameString is null or empty.");
                continue;
            }

            string valueStringBase64 = element.GetAttrib("Value", null);
            if (string.IsNullOrEmpty(valueStringBase64)) {
                FCoreUtil.Error("DeserializeExperimentVariants() - valueStringBase64 is null or empty.");
                continue;
            }

            try {
                // A null result from decoding is treated like a failure and skipped.
                FExperimentVariant experimentVariant = FBinReader.DeserializeBase64<FExperimentVariant>(valueStringBase64);
                if (experimentVariant == null) {
                    FCoreUtil.Error("DeserializeExperimentVariants() - DeserializeBase64 returned a null experimentVariant.");
                    continue;
                }

                ExperimentVariants.Add(nameString, experimentVariant);
            } catch {
                FCoreUtil.Error("DeserializeExperimentVariants() - Exception thrown by FBinReader.DeserializeBase64");
            }
        }
    }

    /// <summary>
    /// Entries without a Name are resolved from their DBID; unknown DBIDs are skipped.
    /// </summary>
    protected void DeserializeCards(XmlElement root, string nodeName) {
        mCards = new Dictionary<string, int>();

        XmlElement cardsNode = root.GetChild(nodeName);
        if (cardsNode == null) {
            return;
        }

        foreach (XmlNode child in cardsNode.ChildNodes) {
            if (child.NodeType == XmlNodeType.Element) {
                XmlElement cardDefNode = child as XmlElement;
                string name = cardDefNode.GetAttrib("Name", null);
                if (name == null) {
                    int dbID = cardDefNode.GetAttrib("DBID", -1);
                    if (dbID >= 0) {
                        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(dbID);
                        if (protoCard == null) {
                            continue;
                        }
                        else {
                            name = protoCard.Name;
                        }

                    }
                }

                int quantity = 0;
                // An entry is stored only when it has a Quantity and its name is a known card;
                // later entries overwrite earlier ones.
                if (cardDefNode.GetAttrib("Quantity", ref quantity) && FSimProtoCardManager.GetProtoCard(name) != null) {
                    mCards[name] = quantity;
                }
            }
        }
    }
}
