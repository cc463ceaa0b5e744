/*
 * Asks a finished crafting station for its card choices. ExecuteInternal finds the station by
 * GUID, refreshes it and refuses if crafting is not yet complete. Otherwise it has the player meta
 * produce the choices, saves, and returns them with the station's crafting slot.
 */
using System.Collections.Generic;
using System;
using TangoSim;
using TangoMeta;

public class FMetaCommandCraftingGetChoices : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    // input
    public string StationGUID { get; set; }

    // required
    public FMetaCommandCraftingGetChoices() { }

    public FMetaCommandCraftingGetChoices(string stationGUID)
    {
        StationGUID = stationGUID;
    }

    public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }
    /// <summary>
    /// NoAwards is the provider here, even though a Crafting award source is pushed during
    /// execution.
    /// </summary>
    protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        FCraftingStation station = playerMeta.GetCraftingStation(StationGUID);

        if (station == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station is invalid");
        }

        if (station.ProtoCraftingStation == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station has no proto station defined");
        }

        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));

        // Complete is read only after Update, so the check uses the station's refreshed state.
        station.Update();

        if (!station.Complete)
        {
            // The remaining time is EndTime minus now, reported in milliseconds, e.g. an end time
            // 90 seconds ahead gives 90000.
            TimeSpan t = station.EndTime - System.DateTime.UtcNow;
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station {0} is not done crafting time left = {1}", station.ProtoCraftingStation.Name, t.TotalMilliseconds);
        }

        List<FMetaChange> cardResults = playerMeta.GetCraftingChoices(station, metaManager);
        playerMeta.Save(true);

        return new FMetaCommandCraftingGetChoicesResult(cardResults, station.CraftingSlot);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt(); // unused version; potentially for future use

        // The GUID uses the nullable-string form, so a null value survives a write and a read.
        StationGUID = reader.ReadNullableString();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(StationGUID);
    }
}
