/*
 * Speeds up a fusion station in exchange for gems. ExecuteInternal checks the seconds, the base
 * gem rate and the station first. It prices the skip as the minutes rounded up times a per-minute
 * rate, which a GemSkipCostPerMinute experiment can override, and refuses if the player lacks the
 * gems. Gems are spent and the spend timestamps updated only when FastForwardFusion returns true,
 * but the command returns Success in both cases.
 */
using TangoMeta;
using TangoSim;

public class FMetaCommandFuseFastForward : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public string StationGUID { get; set; }
    public int FastForwardSeconds { get; set; }

    public FMetaCommandFuseFastForward(string stationGUID, int fastFowardSeconds)
    {
        StationGUID = stationGUID;
        FastForwardSeconds = fastFowardSeconds;
    }

    public FMetaCommandFuseFastForward()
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

        // Validate inputs
        if(FastForwardSeconds <= 0)
        {
            // Zero or negative seconds are refused before any lookup or cost calculation.
            return Result(FMetaCommandValidity.InvalidFastForwardSeconds, "FMetaCommandFuseFastForward - FastFowardSeconds is invalid ({0}) - must be positive integer.", FastForwardSeconds);
        }

        // validate
        if(FMeta.GameVariables == null || FMeta.GameVariables.GemsPerMinute <= 0.0f)
        {
            // A missing or non-positive base rate stops the command before the station lookup.
            return Result(FMetaCommandValidity.MissingParameters, "FMetaCommandFuseFastForward - GemsPerMinute is missing or invalid.  Must be positive integer.");
        }

        // Fusion Station Check
        FFusionStation fusionStation = playerMeta.GetFusionStation(StationGUID);
        if(fusionStation == null)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion station does not exist");
        }

        int seconds = FastForwardSeconds;
        // Float division then rounding up counts any partial minute as a whole one; 61 seconds
        // gives 1.0167, which becomes 2 minutes.
        int MinutesCeiling = (int)System.Math.Ceiling(seconds / 60f);
        float costPerMinute = FMeta.GameVariables.GemsPerMinute;

        // Override purchase with experiment variant logic.
        FExperimentVariant gemSkipCostPerMinuteVariant = playerMeta.GetExperimentVariant("GemSkipCostPerMinute");
        if(gemSkipCostPerMinuteVariant != null)
        {
            // The GameVariables rate is passed as the second argument, and the out parameter
            // receives the rate that is used from here on.
            gemSkipCostPerMinuteVariant.GetVariantValue<float>(out costPerMinute, costPerMinute);
        }

        // The product is rounded up to whole gems; 2 minutes at 1.5 per minute costs 3, and at 1.2
        // per minute 2.4 becomes 3.
        int hardCost = (int)System.Math.Ceiling(MinutesCeiling * costPerMinute);

        // Validate purchase
        if(hardCost > playerMeta.Gems)
        {
            // Refused when the player can't pay, so no gems are spent.
            return Result(FMetaCommandValidity.InsufficientResources, "FMetaCommandFuseFastForward - Fast forward fusion {0} seconds requires {1} gems.  Player only has {2} gems.", seconds, hardCost, playerMeta.Gems);
        }

        // When FastForwardFusion returns false, no gems are spent and nothing is stamped, but
        // Success is still returned below.
        if(fusionStation.FastForwardFusion(seconds))
        {
            // Valid purchase - execute it
            playerMeta.SpendGems(hardCost);

            FStatsManager statsManager = metaManager.GetStatsManager();
            System.DateTime time = System.DateTime.UtcNow;
            // MinValue means no earlier hard-currency spend was recorded, so the first-spend stamp
            // is written only once, while the last-spend stamp is updated on every spend.
            if(statsManager.PlayerStatsReadable.FirstHardCurrencySpendOnLocalTime == System.DateTime.MinValue)
            {
                statsManager.SetTimestamp("FirstHardCurrencySpendOnLocalTime", time);
            }
            statsManager.SetTimestamp("LastHardCurrencySpendOnLocalTime", time);
        }

        return Success();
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
