/*
 * Defines a set of player meta commands, each a subclass of FMetaCommand that overrides the same
 * hooks. GetExecutionStrategy picks where the command runs, GetAwardProvider tags where any awards
 * come from, ExecuteInternal validates and changes the FPlayerMeta reached through GetMetaManager,
 * and ChildBinRead/ChildBinWrite serialize the command's own parameters. Most ExecuteInternal
 * bodies follow one order: fetch the manager and player meta, reject bad state with Result and a
 * validity code, push an award source onto the award context before anything is granted, apply the
 * change, then call Save(true) and return Success or a custom result. Every payload starts with a
 * version number so ChildBinRead can accept older layouts, and reads must consume fields in
 * exactly the order ChildBinWrite emits them. Two result classes carry duel chest loot and
 * extra-card conversion output back to the caller, writing their own fields after the base
 * result's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BXPCoreUtil;

using TangoSim;
using TangoMeta;

/// <summary>
/// Assigns a vanity option to one card for the player; any negative OptionDBID skips the unlock
/// check below and is passed straight to SetVanityOption.
/// </summary>
public class FMetaCommandSetVanityOption : FMetaCommand
{
    /// <summary>
    /// Version 1 payloads end with OptionDBID; version 0 carried a string in that place instead,
    /// which ChildBinRead reads and discards.
    /// </summary>
    private const uint cCurrentBinaryVersion = 1;
    
	public int CardDBID { get; set; }
	public int OptionDBID { get; set; }
    
	public FMetaCommandSetVanityOption() : base()
	{
        // A command read from a version 0 payload keeps this -1, since that layout has no option
        // field.
        this.OptionDBID = -1;
	}
	
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }
    
    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.NoAwards;
    }
    
	protected override FMetaCommandResult ExecuteInternal()
	{
		FMetaManager metaManager = GetMetaManager();
		FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

		// Validate dbid of CARD
		FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(this.CardDBID);
		// The card must exist in the proto card table and also have an entry in the vanity card
		// map; each failure returns InvalidVanityOption rather than throwing.
		if (card == null)
		{
			return Result(FMetaCommandValidity.InvalidVanityOption, "Set Vanity Option failed: Invalid card for dbid: " + this.CardDBID);
		}

        
        // ContainsKey guards the indexer lookup below; a key that is present but maps to null is
        // rejected separately by the next check.
        if (!FMeta.MetaCardManager.VanityCards.ContainsKey(card.DBID))
        {
			return Result(FMetaCommandValidity.InvalidVanityOption, "Set Vanity Option failed: No vanity Cards for proto card: " + this.CardDBID);
        }

        FProtoVanityCard protoVanityCard = FMeta.MetaCardManager.VanityCards[card.DBID];

        if (protoVanityCard == null)
        {
			return Result(FMetaCommandValidity.InvalidVanityOption, "Set Vanity Option failed: Invalid Vanity Card for proto card dbid: " + this.CardDBID);
        }

        // Validate dbid of OPTION
        if (this.OptionDBID >= 0)
        {
            FStatsManager statsManager = metaManager.GetStatsManager();
            FMetaRequirementData metaRequirementData = new FMetaRequirementData();
            metaRequirementData.PlayerMeta = playerMeta;
            metaRequirementData.PlayerStats = (statsManager != null) ? statsManager.PlayerStatsReadable : null;

            // Only non-negative option ids are checked against the player's unlocked options; for
            // example an OptionDBID of 12 that is not unlocked fails here, while -1 goes on to
            // SetVanityOption.
            if (!playerMeta.GetCardVanityOptionUnlocked(this.OptionDBID))
            {
                return Result(FMetaCommandValidity.InvalidVanityOption, "Set Vanity Option failed: Option not available: <" + this.OptionDBID + ">");
            }
        }

        // Set Vanity options
        bool valid = playerMeta.SetVanityOption(this.CardDBID, this.OptionDBID);
        // SetVanityOption returns false to reject the card and option pair; nothing is saved in
        // that case.
        if (!valid)
        {
			return Result(FMetaCommandValidity.InvalidVanityOption, "Set Vanity Option failed: " + this.CardDBID);
        }

		// The save happens only after SetVanityOption succeeds, so a rejected option leaves
		// nothing persisted by this command.
		playerMeta.Save(true);
		return Success(null);
	}

	protected override bool ChildBinRead(FBinReader reader)
	{
		// Reads must mirror ChildBinWrite: version, CardDBID, then either the legacy string for
		// version 0 or OptionDBID for version 1 and later.
		uint version = reader.ReadUInt();

        bool ok = true;
        
        this.CardDBID = reader.ReadInt();
        // A version 0 payload still holds a string here; reading it keeps the reader aligned with
        // whatever follows, and its value is dropped.
        if (version < 1)
        {
            reader.ReadString();
        }
        
        if (version >= 1)
        {
            this.OptionDBID = reader.ReadInt();
        }

        return ok;
	}
	
	protected override void ChildBinWrite(FBinWriter writer)
	{
		// Always writes the version 1 layout, so the legacy string branch is reached only for
		// payloads written with version 0.
		writer.Write(FMetaCommandSetVanityOption.cCurrentBinaryVersion);
		writer.Write(this.CardDBID);
        
        writer.Write(this.OptionDBID);
	}
}

/// <summary>
/// Records whether the gem pass repurchase flow has been shown to the player, under a GemPass award
/// source.
/// </summary>
public class FMetaCommandSetGemPassHasShownRepurchaseFlow : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public bool HasShownRepurchaseFlow { get; set; }

    public FMetaCommandSetGemPassHasShownRepurchaseFlow()
        : base()
    {
    }

    public FMetaCommandSetGemPassHasShownRepurchaseFlow(bool hasShownRepurchaseFlow)
    {
        HasShownRepurchaseFlow = hasShownRepurchaseFlow;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.GemPass;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        // A null manager or player meta returns InternalError before any award source is pushed or
        // any state changes.
        if (metaManager == null)
            return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");
        
        FAwardContext awardContext = GetAwardContext();
        // The award source is pushed before the gem pass is touched, so anything granted during
        // this execution is attributed to GemPass.
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.GemPass));

        playerMeta.GemPass.SetHasShowRepurchaseFlow(HasShownRepurchaseFlow);

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // The version is read only to advance the stream, since version 0 is the only layout this
        // command writes.
        uint version = reader.ReadUInt();
        HasShownRepurchaseFlow = reader.ReadBool();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(HasShownRepurchaseFlow);
    }
}
/// <summary>
/// Clears the new flag on every quest the player has; it takes no parameters, so its payload is
/// only the version number.
/// </summary>
public class FMetaCommandSetQuestsNotNew : FMetaCommand
{
    uint cCurrentBinaryVersion = 0;

    public FMetaCommandSetQuestsNotNew()
        : base()
    {
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        // playerMeta is fetched behind a null guard so the two checks below can report which of
        // the two is missing.
        FPlayerMeta playerMeta = (metaManager == null) ? null : metaManager.GetPlayerMeta();

        if (metaManager == null)
            return Result(FMetaCommandValidity.InternalError, "Null metaManager in un-new quests.");

        if (playerMeta == null)
            return Result(FMetaCommandValidity.InternalError, "Null playerMeta in un-new quests.");

        // Each quest is updated in place; an empty quest list makes this a successful no-op.
        foreach (var quest in playerMeta.Quests)
        {
            quest.SetNotNew();
        }

        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}
/// <summary>
/// Restricted command that moves the player's gem pass start time to mStartTime, the value
/// serialized with the command.
/// </summary>
public class FMetaCommandAdvanceGemPassActiveDay : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public DateTime mStartTime { get; set; }

    public FMetaCommandAdvanceGemPassActiveDay() : base()
    {
    }

    public FMetaCommandAdvanceGemPassActiveDay(DateTime startTime)
    {
        mStartTime = startTime;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
            return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");

        // ChangeStartTime receives the time carried in the payload rather than the current clock,
        // so every executor applies the same value.
        playerMeta.GemPass.ChangeStartTime(mStartTime);

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        mStartTime = reader.ReadDateTime();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(mStartTime);
    }
}
/// <summary>
/// Restricted command that replaces the player's duel chest by name and sets its cooldown to the
/// given time.
/// </summary>
public class FMetaCommandPickNewDuelChest : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public string DuelChestName { get; set; }
    public DateTime DuelChestCooldown { get; set; }

    public FMetaCommandPickNewDuelChest() : base()
    {

    }

    public FMetaCommandPickNewDuelChest(string name, DateTime cooldown)
        : this()
    {
        DuelChestName = name;
        DuelChestCooldown = cooldown;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        // PickNewDuelChest reports failure by returning false, which becomes an InternalError
        // result and skips the save.
        if (!playerMeta.PickNewDuelChest(DuelChestName, DuelChestCooldown))
        {
            return Result(FMetaCommandValidity.InternalError, "Error picking new duel chest.");
        }

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();

        // The name uses the nullable string encoding on both sides, so a null DuelChestName
        // round-trips as null.
        DuelChestName = reader.ReadNullableString();
        DuelChestCooldown = reader.ReadDateTime();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(DuelChestName);
        writer.Write(DuelChestCooldown);
    }
}
/// <summary>
/// Restricted command that clears the player's duel chest cooldown; it carries no data beyond the
/// version.
/// </summary>
public class FMetaCommandSkipDuelChestCooldown : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public FMetaCommandSkipDuelChestCooldown() : base()
    {

    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        playerMeta.SkipDuelChestCooldown();

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}
/// <summary>
/// Restricted command that adds Amount duel chest points; the amount reaches AddDuelChestPoints as
/// given, with no range check in this command.
/// </summary>
public class FMetaCommandGrantDuelChestPoints : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public int Amount { get; set; }

    public FMetaCommandGrantDuelChestPoints() : base()
    {

    }

    public FMetaCommandGrantDuelChestPoints(int amount)
    {
        Amount = amount;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        playerMeta.AddDuelChestPoints(Amount);

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        Amount = reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(Amount);
    }
}
/// <summary>
/// Restricted command that removes the player's gem pass and then saves.
/// </summary>
public class FMetaCommandRemoveGemPass : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public FMetaCommandRemoveGemPass()
        : base()
    {
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
            return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");

        playerMeta.RemoveGemPass();

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}
/// <summary>
/// Restricted command that grants a seven-day gem pass starting at StartTime, under the
/// RestrictedCommand award source.
/// </summary>
public class FMetaCommandAddGemPass : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public DateTime StartTime { get; set; }

    public FMetaCommandAddGemPass() : base()
    {
    }

    public FMetaCommandAddGemPass(DateTime startTime)
    {
        StartTime = startTime;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.RestrictedCommand;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
            return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");
        
        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.RestrictedCommand));

        // The other arguments to AddNewGemPass are fixed here; only the start time comes from the
        // command payload.
        playerMeta.AddNewGemPass(101u, GemPassType.SevenDay, StartTime, 1);

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        StartTime = reader.ReadDateTime();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(StartTime);
    }
}
/// <summary>
/// Starts the starter pack timer once, setting its expiration seven days after InitTimeUTC.
/// </summary>
public class FMetaCommandInitStarterPack : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public DateTime InitTimeUTC { get; set; }

    public FMetaCommandInitStarterPack() : base()
    {
    }

    public FMetaCommandInitStarterPack(DateTime initTimeUTC)
    {
        InitTimeUTC = initTimeUTC;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");

        // Two guards make this one-shot: the StarterPack feature must be unlocked, and an
        // expiration later than DateTime.MinValue means the timer already started, so a repeat
        // fails with InternalError instead of extending it.
        if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.StarterPack))
            return Result(FMetaCommandValidity.InternalError, "StarterPack feature is not yet unlocked.");
        if (playerMeta.StarterPackExpiration > DateTime.MinValue)
            return Result(FMetaCommandValidity.InternalError, "StarterPackExpiration is already set.");

        // should be 7 day expiration
        DateTime expiration = InitTimeUTC.AddDays((double)7.0f);
        // Expiration is InitTimeUTC plus seven whole days, so an init time of 09:30 gives 09:30 a
        // week later; the time comes from the payload, not the local clock.
        playerMeta.SetStarterPackExpiration(expiration);

        playerMeta.Save(true);
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        InitTimeUTC = reader.ReadDateTime();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(InitTimeUTC);
    }
}
/// <summary>
/// Opens the player's current duel chest once it is full and off cooldown, grants its loot, then
/// rolls the next chest and restarts the cooldown from ClaimTimeUTC.
/// </summary>
public class FMetaCommandClaimDuelChest : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public DateTime ClaimTimeUTC { get; set; }

    public FMetaCommandClaimDuelChest() : base()
    {
    }

    public FMetaCommandClaimDuelChest(DateTime claimTimeUTC)
    {
        ClaimTimeUTC = claimTimeUTC;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.DuelChest;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");

        // Each dependency is checked in turn, and a missing one returns InternalError before the
        // chest is inspected or any award source is pushed.
        FRewardChestManager rewardChestManager = FMeta.RewardChestManager;
        if (rewardChestManager == null)
            return Result(FMetaCommandValidity.InternalError, "FMeta.RewardChestManager is null.");

        FMetaLootTableManager metaLootTableManager = FMeta.LootTableManager;
        if (metaLootTableManager == null)
            return Result(FMetaCommandValidity.InternalError, "FMeta.LootTableManager is null.");

        FRandomSeedQueue randomSeedQueue = playerMeta.RandomSeedQueue;
        if (randomSeedQueue == null)
            return Result(FMetaCommandValidity.InternalError, "FPlayerMeta.RandomSeedQueue is null.");


        // check for errors
        FDuelChest duelChest = rewardChestManager.GetDuelChestByDBID(playerMeta.DuelChestDBID);
        // The chest is looked up from the player's stored DuelChestDBID, not from the command, so
        // the payload cannot choose which chest is claimed.
        if (duelChest == null)
        {
            return Result(FMetaCommandValidity.InvalidDuelChest, "Duel Chest with DBID: {0} is invalid.",
                playerMeta.DuelChestDBID);
        }

        // A chest can be claimed only when its points reach Capacity; exactly equal points are
        // enough.
        if (playerMeta.DuelChestPoints < duelChest.Capacity)
        {
            return Result(FMetaCommandValidity.DuelChestIncomplete, "Duel Chest with DBID: {0} has capacity of {1} points but the current chest only has {2} points.",
                playerMeta.DuelChestDBID, duelChest.Capacity, playerMeta.DuelChestPoints);
        }

        // compare in game time to the DuelChestCooldown
        DateTime claimTime = this.ClaimTimeUTC;
        // The cooldown is compared with ClaimTimeUTC from the payload; a claim time exactly at the
        // cooldown passes.
        if (claimTime < playerMeta.DuelChestCooldown)
        {
            return Result(FMetaCommandValidity.DuelChestCooldown, "Duel Chest with DBID: {0} is on cooldown until {1} but it is only {2}.",
                 playerMeta.DuelChestDBID,
                playerMeta.DuelChestCooldown.ToString(),
                claimTime.ToString());
        }

        // calculate how much credit to carry over to the next chest
        int pointsToAdd = playerMeta.DuelChestPoints - duelChest.Capacity;

        // Surplus points carry over: with Capacity 10 and 13 points, pointsToAdd is 3 and becomes
        // the next chest's starting points. The duel chest award source is pushed before loot is
        // rolled so the granted items are attributed to this chest.
        FAwardContext awardContext = GetAwardContext();
        FAwardSource duelChestManagerAwardSource = FAwardSource.CreateForDuelChest(duelChest.DBID);
        awardContext.PushSource(duelChestManagerAwardSource);

        // open the duel chest and give out the awards
        var metaChanges = null as List<FMetaChange>;
        
        // A missing loot table grants nothing but still completes the claim; metaChanges falls
        // back to an empty list so the result and its output loop always get a list.
        FMetaLootTable lootTable = metaLootTableManager.GetLootTable(duelChest.LootTable);
        if (lootTable != null)
        {
            metaChanges = playerMeta.RollAndApplyLootTable(lootTable, metaManager);
        }
        
        // no lootresults
        if (metaChanges == null)
            metaChanges = new List<FMetaChange>();

        var result = new FMetaCommandClaimDuelChestResult(metaChanges, duelChest.DBID);
        result.GenericOutput = new List<string>();
        // GenericOutput gets one line per change: the loot string, then " x ", then the quantity.
        for (int i = 0; i < metaChanges.Count; i++)
        {           
            result.GenericOutput.Add(string.Format("{0} x {1}", metaChanges[i].GetLootString(), metaChanges[i].Quantity));
        }

        // pick a new duel chest
        FDuelChest newDuelChest = FMeta.RewardChestManager.GetRandomWeightedDuelChest(metaManager.GetCurrentRandom());

        // new cooldown
        DateTime newCooldown = claimTime.AddSeconds((double)duelChest.Cooldown);

        // The next chest is drawn with the meta manager's current random, and its cooldown is the
        // claimed chest's Cooldown in seconds added to the claim time, so a Cooldown of 3600 and a
        // claim at 08:00 gives 09:00.
        playerMeta.SetDuelChest(newDuelChest.DBID, pointsToAdd, newCooldown, 0, 0, 0, 0);

        playerMeta.Save(true);

        // gather information for analytics
        ulong duelChestGDBID = 0;
        // Analytics uses the GDBID of the new chest; if the lookup fails the id is forced to 0 and
        // no analytics event is sent, which leaves the already saved claim unaffected.
        if (!FItemGDBIDHelper.GetGDBID(MetaChangeEntity.DuelChest, newDuelChest.DBID, out duelChestGDBID))
        {
            duelChestGDBID = 0;
        }

        if (duelChestGDBID > 0)
        {
            AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestGrant(playerMeta.MetaManager, awardContext.TransactionID, duelChestGDBID, (uint)newDuelChest.Capacity);
        }

        return result;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();

        ClaimTimeUTC = reader.ReadDateTime();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.Write(ClaimTimeUTC);
    }
}

/// <summary>
/// Result of a duel chest claim, holding the claimed chest's DBID and the loot changes, serialized
/// after the base result fields.
/// </summary>
public class FMetaCommandClaimDuelChestResult : FMetaCommandResult
{
    private ushort cCurrentBinaryVersion = 0;

    public int DuelChestDBID { get; set; }

    public List<FMetaChange> LootResults { get; set; }

    public FMetaCommandClaimDuelChestResult() : base()
    {
    }

    /// <summary>
    /// The loot list is stored as the given reference, and Validity is set to Success here because
    /// this constructor is used only for a completed claim.
    /// </summary>
    public FMetaCommandClaimDuelChestResult(List<FMetaChange> results, int dbid)
    {
        Validity = FMetaCommandValidity.Success;
        LootResults = results;
        DuelChestDBID = dbid;
    }

    /// <summary>
    /// Base fields are read first, then a ushort version, the DBID and the change list, mirroring
    /// ChildBinWrite field for field.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        ushort version = reader.ReadUshort();

        DuelChestDBID = reader.ReadInt();
        LootResults = FMetaChange.ReadList(reader, true);

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        writer.Write(DuelChestDBID);
        FMetaChange.WriteList(writer, LootResults);
    }
}
/// <summary>
/// Marks a forced flow step complete; for MetaChangesFlow it first grants three packs, unless that
/// flow is already complete.
/// </summary>
public class FMetaCommandCompleteForcedFlowProgress : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public TangoMeta.FlowProgress FlowProgressToComplete { get; protected set; }

    public FMetaCommandCompleteForcedFlowProgress()
        : base()
    {
    }

    public FMetaCommandCompleteForcedFlowProgress(TangoMeta.FlowProgress flowProgressToComplete)
    {
        FlowProgressToComplete = flowProgressToComplete;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        // MetaChangesFlow is the only value whose execution draws random numbers and adds packs,
        // and it alone runs MasterOnly; every other value is Predicted.
        if (FlowProgressToComplete == FlowProgress.MetaChangesFlow)
            return ExecutionStrategy.MasterOnly;

        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        FMetaCommandDelta delta = null;

        // FlowProgress.None is rejected before anything is changed.
        if (FlowProgressToComplete == FlowProgress.None)
        {
            return Result(FMetaCommandValidity.MissingParameters, "FlowProgress.None specified.");
        }

        // The packs are granted only the first time; a repeat of MetaChangesFlow skips them, still
        // calls CompleteForcedFlowProgress and returns a null delta.
        if ((FlowProgressToComplete == FlowProgress.MetaChangesFlow)
            && !playerMeta.IsFlowProgressComplete(FlowProgress.MetaChangesFlow))
        {
            string packName = "PremiumChest01";
            var rand = metaManager.GetCurrentRandom();

            for (var i = 0; i < 3; i++)
            {
                // Each pack gets its own seed from rand.NextInt; the delta then records the last
                // entry of playerMeta.Packs, which relies on AddPack appending the new pack to the
                // end of that list.
                playerMeta.AddPack(packName, rand.NextInt());
                if (delta == null)
                    delta = new FMetaCommandDelta();

                delta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count - 1]);
            }
        }

        playerMeta.CompleteForcedFlowProgress(FlowProgressToComplete);

        playerMeta.Save(true);

        return Success(delta);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        // FlowProgress is stored as a ulong in the payload, so both read and write cast through
        // ulong.
        FlowProgressToComplete = (FlowProgress)reader.ReadUlong();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write((ulong)FlowProgressToComplete);
    }
}
/// <summary>
/// Turns every copy of a card beyond its DeckLimit into ink, and reports the ink gained and the
/// number of extra cards per rarity.
/// </summary>
public class FMetaCommandConvertExtraCards : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public FMetaCommandConvertExtraCards() : base()
    {
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.Crafting;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        List<FMetaChange> guiResults = new List<FMetaChange>();
        Dictionary<int, int> cardsPerRarity = new Dictionary<int, int>();

        // The Crafting award source is pushed before any card or ink change so those changes are
        // attributed to crafting.
        var ctx = GetAwardContext();
        ctx.PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));

        // ===========

        int inkAmount = 0;
        // Card names are copied and sorted: the copy lets the loop write into playerMeta.Cards
        // while iterating, and sorting gives a fixed processing order that does not depend on
        // dictionary order.
        List<string> cardDBNames = new List<string>(playerMeta.Cards.Keys);
        cardDBNames.Sort();
        for (int i = 0; i < cardDBNames.Count; ++i)
        {
            string dbName = cardDBNames[i];
            int numberOwned = playerMeta.CardsOwned(dbName);

            // do any processing?
            FSimProtoCard card = FSimProtoCardManager.GetProtoCard(dbName);
            // Only cards known to the proto table and owned beyond their DeckLimit are processed,
            // and a card whose rarity is unknown is skipped entirely.
            if ((card != null) && (numberOwned > card.DeckLimit))
            {
                FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
                if (rarity != null)
                {
                    // process card
                    //  - delete card
                    int numberToRemove = card.DeckLimit - numberOwned;
                    // numberToRemove is negative: with DeckLimit 3 and 5 owned it is -2, used as a
                    // Delta change and added to the card count, leaving 3. If the change cannot be
                    // created, the card is skipped and earns no ink.
                    FMetaChangeCard change;
                    if (!FMetaChangeCard.Create(MetaChangeVerb.Delta, dbName, numberToRemove, out change))
                    {
                        FCoreUtil.Error("ConvertExtraCards - failed to generate ChangeCard for " + dbName + "! This isn't good!");
                        continue;
                    }

                    //  - accumulate ink
                    int numCards = numberOwned - card.DeckLimit;
                    // Ink grows by the extra count times the rarity's InkValue, so two extras at
                    // InkValue 5 add 10.
                    inkAmount += numCards * rarity.InkValue;

                    //  - accumulate cards of certain rarity
                    if (cardsPerRarity.ContainsKey(rarity.DBID))
                        cardsPerRarity[rarity.DBID] += numCards;
                    else
                        cardsPerRarity.Add(rarity.DBID, numCards);

                    // The count update, the remove event, the state change event and the
                    // SpecialRewards entry all use the same negative delta.
                    playerMeta.Cards[dbName] += numberToRemove;
                    playerMeta.CallRemoveCardEvent(dbName, numberToRemove);

                    playerMeta.FireStateChangeEvent(change);
                    playerMeta.SpecialRewards.Add(change);
                }
            }
        }

        // process ink
        if (inkAmount > 0)
        {
            // Ink is applied once for all cards as an Update resource change; when no card exceeds
            // its limit, no ink change is made and guiResults stays empty, though the meta is
            // still saved.
            FMetaChangeResource inkChange = new FMetaChangeResource(MetaChangeVerb.Update, "Ink", inkAmount);
            playerMeta.SpecialRewards.Add(inkChange);

            playerMeta.HandleChangeUpdateResource(inkChange);
            guiResults.Add(inkChange);
        }

        // ===========

        playerMeta.Save(true);

        // guiResults holds only the ink change; per-card deltas reach the caller through
        // SpecialRewards and state change events, and per-rarity counts through the result.
        return new FMetaCommandConvertExtraCardsResult(guiResults, cardsPerRarity);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}
/// <summary>
/// Result of ConvertExtraCards, holding the ink changes and a map from rarity DBID to the number of
/// cards converted.
/// </summary>
public class FMetaCommandConvertExtraCardsResult : FMetaCommandResult
{
    public List<FMetaChange> ConvertResults { get; set; }
    public Dictionary<int, int> CardsPerRarity { get; set; }

    /// <summary>
    /// The version 1 layout is a change list followed by an int-to-int dictionary; version 0 held
    /// two change lists.
    /// </summary>
    ushort cCurrentBinaryVersion = 1;

    public FMetaCommandConvertExtraCardsResult() : base()
    {
        CardsPerRarity = new Dictionary<int, int>();
    }

    public FMetaCommandConvertExtraCardsResult(List<FMetaChange> convertResults, Dictionary<int, int> cardsPerRarity)
    {
        Validity = FMetaCommandValidity.Success;
        ConvertResults = convertResults;
        CardsPerRarity = cardsPerRarity;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        ushort version = reader.ReadUshort();

        // Version 0 lists are read only to move past them; ConvertResults keeps its constructed
        // value and CardsPerRarity keeps the empty dictionary from the default constructor.
        if (version < 1)
        {
            FMetaChange.ReadList(reader, true);
            FMetaChange.ReadList(reader, true);
        }
        
        if (version >= 1)
        {
            ConvertResults = FMetaChange.ReadList(reader, true);
            CardsPerRarity = reader.ReadIntIntDictionary();
        }

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        // Always writes version 1, after the base result fields.
        writer.Write(cCurrentBinaryVersion);

        FMetaChange.WriteList(writer, ConvertResults);
        writer.Write(CardsPerRarity);
    }
}
/// <summary>
/// Spends gems to shorten the duel chest cooldown by FastForwardSeconds rounded up to whole
/// minutes, under a duel chest award source.
/// </summary>
public class FMetaCommandDuelChestFastForward : FMetaCommand
{
    const uint cCurrentBinaryVersion = 0;

    public int FastForwardSeconds { get; set; }

    public FMetaCommandDuelChestFastForward()
        : base()
    {
        
    }

    public FMetaCommandDuelChestFastForward(int fastFowardSeconds)
    {
        this.FastForwardSeconds = fastFowardSeconds;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.DuelChest;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        // validate arguments
        if (this.FastForwardSeconds <= 0)
        {
            // Zero and negative seconds are rejected before any lookup or cost calculation.
            return Result(FMetaCommandValidity.InvalidFastForwardSeconds, "FMetaCommandDuelChestFastForward - FastFowardSeconds is invalid ({0}) - must be positive integer.", 
                this.FastForwardSeconds);
        }

        // determine if this is a valid request
        FRewardChestManager rewardChestManager = FMeta.RewardChestManager;
        if (rewardChestManager == null)
            return Result(FMetaCommandValidity.MissingParameters, "FMetaCommandDuelChestFastForward - Invalid duel chest.");
        // The chest comes from the player's stored DuelChestDBID; here it is only validated and
        // used for the award source.
        FDuelChest duelChest = rewardChestManager.GetDuelChestByDBID(playerMeta.DuelChestDBID);
        if (duelChest == null)
            return Result(FMetaCommandValidity.MissingParameters, "FMetaCommandDuelChestFastForward - Invalid duel chest.");

        // determine cost
        decimal fastForwardMinutes = decimal.Ceiling((decimal)this.FastForwardSeconds / (decimal)60.0f);
        // Minutes are rounded up, so 90 seconds is 1.5 and becomes 2, while 60 seconds stays 1.
        // The per-minute price starts from the game variable and is replaced by the
        // DuelChestGemSkipCostPerMinute experiment value when the player has that variant.
        float gemsPerMinute_float = FMeta.GameVariables.DuelChestGemsPerMinute;
        FExperimentVariant variant = playerMeta.GetExperimentVariant("DuelChestGemSkipCostPerMinute");
        if (variant != null)
            variant.GetVariantValue<float>(out gemsPerMinute_float, gemsPerMinute_float);

        decimal gemsPerMinute = (decimal)gemsPerMinute_float;
        // A zero or negative price after the override is rejected, so with at least one minute the
        // cost below is always at least one gem.
        if (gemsPerMinute <= (decimal)0.0f)
        {
            return Result(FMetaCommandValidity.MissingParameters, "FMetaCommandDuelChestFastForward - DuelChestGemsPerMinute is missing or invalid.  Must be positive integer.");
        }
        
        // Cost is rounded up too: 2 minutes at 1.5 gems per minute is 3 gems, and 2 minutes at 1.2
        // is 2.4, charged as 3. The check lets the player spend exactly all of their gems.
        int requiredGems = (int)decimal.Ceiling(fastForwardMinutes * gemsPerMinute);
        if (requiredGems > playerMeta.Gems)
        {
            return Result(FMetaCommandValidity.InsufficientResources, "FMetaCommandDuelChestFastForward - Fast forward Duel Chest {0} seconds requires {1} gems.  Player only has {2} gems.",
                FastForwardSeconds,
                requiredGems,
                playerMeta.Gems);
        }

        // fast forward the duel chest cooldown by changing the start time by the fastforward amount
        DateTime dbCooldownTime = playerMeta.DuelChestCooldown;
        // The cooldown moves back by the rounded minutes, not the raw seconds, so 90 seconds
        // shortens it by 2 minutes; the ticks are rewrapped with DateTimeKind.Utc so the stored
        // value is marked UTC.
        DateTime startTimeUTC = new DateTime(dbCooldownTime.AddMinutes((double)(-fastForwardMinutes)).Ticks, DateTimeKind.Utc);  // force to utc so to have correct ticks

        // apply resources
        FAwardContext awardContext = GetAwardContext();
        FAwardSource awardSource = FAwardSource.CreateForDuelChest(duelChest.DBID);
        awardContext.PushSource(awardSource);

        // Change cooldown time
        playerMeta.SetDuelChest(playerMeta.DuelChestDBID, playerMeta.DuelChestPoints, startTimeUTC, 0, 0, 0, 0);

        // subtract gems
        playerMeta.SpendGems(requiredGems);

        // Of the hard currency spend timestamps, the first is written only while it is still
        // DateTime.MinValue and the last on every fast forward; both take the current UTC clock
        // rather than a value from the payload.
        FStatsManager statsManager = metaManager.GetStatsManager();
        DateTime timeNow = DateTime.UtcNow;
        if (statsManager.PlayerStatsReadable.FirstHardCurrencySpendOnLocalTime == DateTime.MinValue)
            statsManager.SetTimestamp("FirstHardCurrencySpendOnLocalTime", timeNow);
        statsManager.SetTimestamp("LastHardCurrencySpendOnLocalTime", timeNow);

        playerMeta.Save(true);
        return Success();
    }
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();

        this.FastForwardSeconds = reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(this.FastForwardSeconds);
    }
}
