/*
 * Runs only on the master. It checks that the player owns a gem pass, asks the pass which day may
 * be claimed at the current UTC time and looks up the pass's loot table. It then marks that day
 * claimed and rolls and applies the table before saving. The result carries the day and the list
 * of loot changes, serialized after the base result.
 */
using System;
using System.Collections.Generic;
using TangoMeta;

/// <summary>
/// Claims today's gem pass reward: rolls the pass's daily loot table and marks the day claimed.
/// The client repeats both from the result.
/// </summary>
public class FMetaCommandClaimGemPassDay : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return AwardProvider.GemPass;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();
        if (!player.HasGemPass())
        {
            return Result(FMetaCommandValidity.NoSuchItem, "Player has no gem pass");
        }

        int timerSeconds;
        int day;
        // Returns true only when a day is claimable now. In that case day is the value passed to
        // ClaimDay and returned in the result.
        if (!player.GemPass.DetermineClaimStatus(DateTime.UtcNow, out timerSeconds, out day))
        {
            return Result(FMetaCommandValidity.InvalidTimespan, "No gem pass day to claim now");
        }

        FMetaLootTable lootTable = FMeta.LootTableManager.GetLootTable(player.GemPass.GetLootTable());
        if (lootTable == null)
        {
            return Result(FMetaCommandValidity.InvalidLootTable, "Gem pass loot table '{0}' does not exist", player.GemPass.GetLootTable());
        }

        // Pushed before the roll so the awards it applies are made under the gem pass source.
        GetAwardContext().PushSource(FAwardSource.CreateGeneric(AwardSource.GemPass));
        // The day is marked before loot is rolled, and both happen before the single save below.
        player.GemPass.ClaimDay(day);
        List<FMetaChange> lootResults = player.RollAndApplyLootTable(lootTable, metaManager);
        player.Save(true);
        return new FMetaCommandClaimGemPassDayResult(day, lootResults);
    }

    /// <summary>
    /// Reads the version written by ChildBinWrite and discards it; the command has no other fields.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
}

public class FMetaCommandClaimGemPassDayResult : FMetaCommandResult
{
    /// <summary>
    /// This is a ushort here but a uint in the command. Each reader matches its own writer, so
    /// changing either width breaks that stream.
    /// </summary>
    private ushort cCurrentBinaryVersion = 0;

    public int DayClaimed { get; set; }
    public List<FMetaChange> LootResults { get; set; }

    public FMetaCommandClaimGemPassDayResult() : base() { }

    public FMetaCommandClaimGemPassDayResult(int dayClaimed, List<FMetaChange> results) : base()
    {
        Validity = FMetaCommandValidity.Success;
        DayClaimed = dayClaimed;
        LootResults = results;
    }

    /// <summary>
    /// Field order must mirror ChildBinWrite: base data, version, day, then the loot list.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        reader.ReadUshort();
        DayClaimed = reader.ReadInt();
        LootResults = FMetaChange.ReadList(reader, true);
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);
        writer.Write(DayClaimed);
        FMetaChange.WriteList(writer, LootResults);
    }
}
