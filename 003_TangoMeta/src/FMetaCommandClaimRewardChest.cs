/*
 * Handles a player's claim of a named reward chest, which grants one pack and starts that chest's
 * cooldown. ExecuteInternal returns a failure result at the first check that fails: the chest
 * exists, its pack exists and has no store pricing, the player has access through experiments, and
 * the cooldown has run out. After those checks it adds the pack, stores the new cooldown, records
 * both in a delta and saves the player. ChildBinWrite and ChildBinRead serialize only a version
 * number and the chest name.
 */
using System;
using TangoMeta;
using TangoSim;

public class FMetaCommandClaimRewardChest : FMetaCommand
{
    /// <summary>
    /// Binary versions below this value carried one extra int after the chest name, and
    /// ChildBinRead reads and drops it for such data.
    /// </summary>
    private const uint cRemoveClaimWindows = 1;
    /// <summary>
    /// Written first by ChildBinWrite; it equals cRemoveClaimWindows, so newly written data never
    /// holds the extra int.
    /// </summary>
    private const uint cCurrentBinaryVersion = 1;

    public string RewardChestName { get; set; }

    public FMetaCommandClaimRewardChest()
    {
    }

    public FMetaCommandClaimRewardChest(string name)
    {
        RewardChestName = name;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return AwardProvider.SnackBox;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // Check name
        if(String.IsNullOrEmpty(RewardChestName)) { return Result(FMetaCommandValidity.InvalidRewardChest, "Reward chest name is not valid."); }
        // A null result means no chest is set up under RewardChestName.
        FRewardChest rewardChest = FMeta.RewardChestManager.GetRewardChest(RewardChestName);
        if(rewardChest == null) { return Result(FMetaCommandValidity.InvalidRewardChest, "Reward chest '{0}' does not exist.", RewardChestName); }

        // Check pack names
        if(String.IsNullOrEmpty(rewardChest.Pack)) { return Result(FMetaCommandValidity.InvalidRewardChest, "Reward chest '{0}' has invalid pack name.", RewardChestName); }

        // Check proto pack
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(rewardChest.Pack);
        if (protoPack == null) { return Result(FMetaCommandValidity.InvalidRewardChest, "Reward chest '{0}' contains pack '{1}' which does not exist", RewardChestName, rewardChest.Pack); }
        // A pack with a price set is rejected, so a chest claim never hands out a priced pack.
        if(protoPack.HasCostSpecified) { return Result(FMetaCommandValidity.InvalidRewardChest, "Reward chest '{0}' contains pack '{1}' which has store pricing data.  Reward chests should not have costs specified.", RewardChestName, rewardChest.Pack); }

        // check player
        FMetaManager metaManager = GetMetaManager();
        if(metaManager == null) { return Result(FMetaCommandValidity.InternalError, "MetaManager == null"); }
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if(playerMeta == null) { return Result(FMetaCommandValidity.InternalError, "playerMeta == null"); }

        // Check is available
        bool isAvailable = FRewardChest.GetIsAvailable(playerMeta, RewardChestName);
        // The experiment gate is checked for this player before the cooldown is looked at.
        if(isAvailable == false) { return Result(FMetaCommandValidity.InvalidRewardChest, "Reward chest '{0}' is not available for this player due to experiment.", RewardChestName); }

        // Check cooldowns
        DateTime now = DateTime.UtcNow;
        DateTime claimTime = playerMeta.GetCooldown(RewardChestName);
        // A stored claim time at or before the current UTC time means the cooldown is over; a
        // claim time one minute in the future fails with InvalidRewardChestClaimTime.
        bool claimIsReady = claimTime <= DateTime.UtcNow;
        if(claimIsReady == false) { return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Invalid reward chest claim time."); }

        FMetaCommandDelta delta = new FMetaCommandDelta();

        // The SnackBox source is pushed before AddPack runs, so it is already on the award context
        // during the grant.
        GetAwardContext().PushSource(FAwardSource.CreateGeneric(AwardSource.SnackBox));

        // Execute rewards
        bool hasAnyReward = false;

        // Pack reward
        if(playerMeta.AddPack(rewardChest.Pack, FRandom.Generic.NextInt()))
        {
            // Completely filled out by now, add to the delta
            delta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count-1]);
            // The last entry of Packs is taken as the pack that AddPack just added, and that entry
            // goes into the delta.
            hasAnyReward = true;
        }

        // The cooldown and the save happen only when a pack was granted, so a failed grant leaves
        // the chest claimable and returns InternalError.
        if (hasAnyReward == true)
        {
            // Chest cooldown
            playerMeta.SetCooldown(rewardChest.Name, now.AddSeconds(rewardChest.CooldownSeconds));
            // The delta repeats the cooldown just stored, using the same now captured before the
            // checks; with CooldownSeconds 3600, both hold now plus one hour.
            delta.AddMealTimeChestCooldownChange(rewardChest.Name, now.AddSeconds(rewardChest.CooldownSeconds));

            // Save and send down the details for the pack list
            playerMeta.Save();
            return Success(delta);
        }
        else
        {
            return Result(FMetaCommandValidity.InternalError, "Unknown issue claiming reward chest '{0}'", RewardChestName);
        }
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        // Read order matches ChildBinWrite: the version first, then the name.
        RewardChestName = reader.ReadNullableString();

        //Compatibility
        if (version < cRemoveClaimWindows)
            reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(RewardChestName);
    }
}
