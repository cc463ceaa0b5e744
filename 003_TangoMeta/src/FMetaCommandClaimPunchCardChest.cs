/*
 * Runs only on the master. It resolves the named chest, checks that the player may use it and asks
 * the chest whether a punch is allowed now and at which level. It then adds that level's pack with
 * a fresh random seed. The new pack and the punch time and level are written both to the player
 * data and to the delta returned to the caller, followed by one save.
 */
using System;
using TangoMeta;

/// <summary>
/// Punches the next level of a punch card chest once its cooldown has passed, granting that
/// level's pack.
/// </summary>
public class FMetaCommandClaimPunchCardChest : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string PunchCardChestName { get; set; }

    public FMetaCommandClaimPunchCardChest()
    {
    }

    public FMetaCommandClaimPunchCardChest(string punchCardChestName)
    {
        PunchCardChestName = punchCardChestName;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return AwardProvider.PunchCard;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // A null or empty name skips the lookup and falls into the same does-not-exist error.
        FPunchCardChest punchCardChest = string.IsNullOrEmpty(PunchCardChestName) ? null : FMeta.RewardChestManager.GetPunchCardChest(PunchCardChestName);
        if (punchCardChest == null)
        {
            return Result(FMetaCommandValidity.InvalidPunchCardChest, "Punch card chest '{0}' does not exist.", PunchCardChestName);
        }

        FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
        if (!FPunchCardChest.GetIsAvailable(playerMeta, PunchCardChestName))
        {
            return Result(FMetaCommandValidity.InvalidPunchCardChest, "Punch card chest '{0}' is not available for this player.", PunchCardChestName);
        }

        // One timestamp serves the status check, the stored punch time and the delta, so all three
        // agree.
        DateTime now = DateTime.UtcNow;
        int secondsUntilNextPunch;
        int level;
        if (!punchCardChest.DeterminePunchStatus(now, playerMeta, out secondsUntilNextPunch, out level))
        {
            return Result(FMetaCommandValidity.InvalidPunchCardChestClaimTime, "Punch card chest '{0}' can be punched in {1} seconds.", PunchCardChestName, secondsUntilNextPunch);
        }

        string packName = punchCardChest.GetPackNameForLevel(level);
        GetAwardContext().PushSource(FAwardSource.CreateGeneric(AwardSource.PunchCard));
        // AddPack is not called when there is no pack name. Either failure reports the level.
        if (string.IsNullOrEmpty(packName) || !playerMeta.AddPack(packName, FRandom.Generic.NextInt()))
        {
            return Result(FMetaCommandValidity.InvalidPunchCardChestLevel, "Punch card chest '{0}' has no pack for level {1}.", PunchCardChestName, level);
        }

        FMetaCommandDelta delta = new FMetaCommandDelta();
        // Takes the last pack in the list, relying on AddPack having appended the one just
        // granted.
        delta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count - 1]);
        // The punch is recorded only after the pack is granted, so a failed grant leaves the
        // player's punch state unchanged.
        playerMeta.SetLastPunchTimeAndLevel(PunchCardChestName, now, level);
        delta.AddPunchCardPunchChange(PunchCardChestName, now, level);
        playerMeta.Save(true);
        return Success(delta);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        PunchCardChestName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(PunchCardChestName);
    }
}
