/*
 * Collects the finished output of one of the player's crafting stations. ExecuteInternal looks up
 * the station by GUID and requires that it has a proto station definition. It then calls Update on
 * the station and refuses to continue unless the station reports that it is complete. After that
 * it calls CollectCrafting, saves the player and returns an FMetaCommandCraftingResult that
 * carries the changes, the slot and the card id.
 */
using System.Collections.Generic;
using TangoMeta;

public class FMetaCommandCraftingCollect : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string StationGUID { get; set; }

    public FMetaCommandCraftingCollect(string stationGUID)
    {
        StationGUID = stationGUID;
    }

    public FMetaCommandCraftingCollect()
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

        // A null station means the player has no crafting station with this GUID.
        FCraftingStation station = playerMeta.GetCraftingStation(StationGUID);

        if(station == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station is invalid");
        }
        if(station.ProtoCraftingStation == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station has no proto station defined");
        }

        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));

        // Update runs before Complete is read, so the check sees the station's state as of now and
        // not its last stored state.
        station.Update();
        if(station.Complete == false)
        {
            System.TimeSpan timeLeft = station.EndTime - System.DateTime.UtcNow;
            // Time left is reported in milliseconds and is computed from EndTime against the
            // current UTC time.
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station {0} is not done crafting time left = {1}", station.ProtoCraftingStation.Name, timeLeft.TotalMilliseconds);
        }

        // Read before CollectCrafting runs, so the result carries the card id the station held
        // before collection.
        int cardDBID = station.CardDBID;

        // The award context's transaction id is passed along so that the collected changes are
        // tied to this command's transaction.
        List<FMetaChange> craftResults = playerMeta.CollectCrafting(station, metaManager, awardContext.TransactionID);
        playerMeta.Save();

        // Returns a crafting result instead of a plain Success, so the caller gets the changes,
        // the crafting slot and the card id.
        return new FMetaCommandCraftingResult(craftResults, station.CraftingSlot, cardDBID);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        StationGUID = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(StationGUID);
    }
}
