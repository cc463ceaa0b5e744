/*
 * Speeds up a crafting station in exchange for gems. The price is the number of skipped minutes,
 * rounded up, times a per-minute gem rate, and the rate can be overridden by a player experiment.
 * ExecuteInternal checks the inputs, the rate, the station and the player's gem balance before it
 * calls FastForwardCrafting. When that call reports the crafting as finished, the command spends
 * the gems, updates the hard-currency spend timestamps and sends an acceleration analytics fact.
 * Collecting the output is left to a separate collect command.
 */
using TangoMeta;
using TangoSim;

public class FMetaCommandCraftingFastForward : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string StationGUID { get; set; }
    public int FastForwardSeconds { get; set; }

    public FMetaCommandCraftingFastForward(string stationGUID, int fastFowardSeconds)
    {
        StationGUID = stationGUID;
        FastForwardSeconds = fastFowardSeconds;
    }

    public FMetaCommandCraftingFastForward()
    {
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.Crafting;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        // Validate inputs
        if(FastForwardSeconds <= 0)
        {
            // Zero or negative seconds are refused before any lookup or cost calculation.
            return Result(FMetaCommandValidity.InvalidFastForwardSeconds, "FMetaCommandCraftingFastForward - FastFowardSeconds is invalid ({0}) - must be positive integer.", FastForwardSeconds);
        }

        // validate
        if(FMeta.GameVariables == null || FMeta.GameVariables.GemsPerMinute <= 0.0f)
        {
            // Without a positive base rate the price could come out as zero or negative, so the
            // command stops here.
            return Result(FMetaCommandValidity.MissingParameters, "FMetaCommandCraftingFastForward - GemsPerMinute is missing or invalid.  Must be positive integer.");
        }

        // Crafting Station Check
        FCraftingStation craftingStation = playerMeta.GetCraftingStation(StationGUID);
        // A null station means the player has no crafting station with this GUID.
        if(craftingStation == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting station does not exist");
        }

        // MinuteSkipCeiling represents round up of seconds to float minutes rather than truncating to minutes, honoring partial minutes for price.
        decimal MinuteSkipCeiling = decimal.Ceiling((decimal)FastForwardSeconds / 60m);

        // Figure out costs.
        float skipCostPerMinute = FMeta.GameVariables.GemsPerMinute;

        // Override skip cost with experiment variant logic.
        FExperimentVariant gemSkipCostPerMinuteVariant = playerMeta.GetExperimentVariant("GemSkipCostPerMinute");
        // When the player has no GemSkipCostPerMinute variant, the rate from GameVariables stays
        // in place.
        if(gemSkipCostPerMinuteVariant != null)
        {
            // The GameVariables rate is passed as the second argument, and the out parameter
            // receives the rate that is used from here on.
            gemSkipCostPerMinuteVariant.GetVariantValue<float>(out skipCostPerMinute, skipCostPerMinute);
        }

        decimal CostPerMinute = (decimal)skipCostPerMinute;
        // The cost is rounded up a second time after the multiply; 90 seconds gives 2 minutes, and
        // at 1.5 gems per minute that costs 3, while at 1.2 per minute 2.4 rounds up to 3.
        int hardCost = (int)decimal.Ceiling(MinuteSkipCeiling * CostPerMinute);

        int eggDBID = craftingStation.EggDBID;
        FProtoEgg egg = FMeta.CraftingManager.GetProtoEggByDBID(eggDBID);
        // The egg's loot table; it is read below without a null check.
        FMetaLootTable lootTable = (egg == null) ? null : FMeta.LootTableManager.GetLootTable(egg.LootTable);

        // The result is built before the purchase runs and is returned even when
        // FastForwardCrafting reports that crafting has not finished; in that case it holds the
        // minutes and cost but no currency entry.
        FMetaCommandCraftingFastForwardResult result =  new FMetaCommandCraftingFastForwardResult((int)MinuteSkipCeiling, hardCost, skipCostPerMinute);

        // Validate purchase
        if(hardCost > playerMeta.Gems)
        {
            // Refused when the player can't pay; nothing has been pushed to the award context yet.
            return Result(FMetaCommandValidity.InsufficientResources, "FMetaCommandCraftingFastForward - Fast forward crafting {0} seconds requires {1} gems.  Player only has {2} gems.", FastForwardSeconds, hardCost, playerMeta.Gems);
        }

        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));
        // The cost and a configuration string that includes the gem balance before the spend are
        // recorded on the award context before the fast forward runs.
        awardContext.SetCost(AwardCurrencyType.Gems, hardCost);
        awardContext.ConfigurationString = "type:"+GetType().ToString()+" preCraftGems = " + playerMeta.Gems;

        // NOTE: this fast forwards but doesnt collect, leaves that to the client
        bool hasFinished = craftingStation.FastForwardCrafting(FastForwardSeconds, awardContext.TransactionID);
        // Gems are spent, stats are stamped and analytics are sent only when FastForwardCrafting
        // returns true.
        if(hasFinished)
        {
            
            // Valid purchase - execute it
            playerMeta.SpendGems(hardCost);

            awardContext.SpendCurrency(AwardCurrencyType.Gems, hardCost);
            // Reports the gem figure from the award context after SpendCurrency back through the
            // result.
            result.SetCurrency("Gems", (int)awardContext.GetCurrencyResult(AwardCurrencyType.Gems));

            FStatsManager statsManager = metaManager.GetStatsManager();
            System.DateTime time = System.DateTime.UtcNow;
            // MinValue means no earlier hard-currency spend was recorded, so the first-spend stamp
            // is written only once, while the last-spend stamp is updated on every spend.
            if(statsManager.PlayerStatsReadable.FirstHardCurrencySpendOnLocalTime == System.DateTime.MinValue)
            {
                statsManager.SetTimestamp("FirstHardCurrencySpendOnLocalTime", time);
            }
            statsManager.SetTimestamp("LastHardCurrencySpendOnLocalTime", time);

           

            uint craftingStationDBID = craftingStation.ProtoCraftingStation.DBID;

            // The egg is looked up again by the same DBID that was read before the fast forward.
            FProtoEgg eggDefinition = FMeta.CraftingManager.GetProtoEggByDBID(eggDBID);
            ulong craftingStationGDBID = 0;
            // Analytics are sent only when the egg definition exists and a GDBID can be formed for
            // the station.
            if(eggDefinition != null && FItemGDBIDHelper.GetGDBID(MetaChangeEntity.CraftingStation, craftingStationDBID, out craftingStationGDBID))
            {
                uint skippedSeconds = 0;
                if(eggDefinition.HatchTimeInSeconds >= 0)
                {
                    // skippedSeconds is the egg's full hatch time, with negative values clamped to
                    // zero.
                    skippedSeconds = (uint)eggDefinition.HatchTimeInSeconds;
                }
                uint effectiveSeconds = 0;
                // effectiveSeconds is the hatch time minus the skipped seconds, clamped to zero; a
                // 600-second egg fast forwarded by 90 gives 600 skipped and 510 effective.
                int eggHatchTimeInSeconds = eggDefinition.HatchTimeInSeconds - FastForwardSeconds;
                if(eggHatchTimeInSeconds >= 0)
                {
                    effectiveSeconds = (uint)eggHatchTimeInSeconds;
                }
                uint bananas = 0;
                if(hardCost >= 0)
                {
                    // bananas carries hardCost into the analytics call as an unsigned value,
                    // clamped to zero from below.
                    bananas = (uint)hardCost;
                }

                ulong lootTableGDBID = 0;
                if(FItemGDBIDHelper.GetGDBID(MetaChangeEntity.LootTable, lootTable.DBID, out lootTableGDBID))
                {
                    AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardAcceleration(metaManager, craftingStationGDBID, lootTableGDBID, skippedSeconds, effectiveSeconds, ResourceType.Gems, bananas, awardContext.TransactionID);
                }
            }
        }

        return result;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        StationGUID = reader.ReadNullableString();
        // Read order matches ChildBinWrite: version, station GUID, seconds.
        FastForwardSeconds = reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(StationGUID);
        writer.Write(FastForwardSeconds);
    }
}
