/*
 * Collects the result of a finished fusion at one of the player's fusion stations. ExecuteInternal
 * requires that ShardName names an existing card and that the station exists and has a proto
 * definition. It then calls Update on the station and refuses to continue unless fusion is
 * complete. After that it calls CollectFusion, saves the player and returns a plain Success.
 */
using TangoSim;
using TangoMeta;

public class FMetaCommandFuseCollect : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public string ShardName { get; set; }
    public string StationGUID { get; set; }

    public FMetaCommandFuseCollect(string shardName, string stationGUID)
    {
        ShardName = shardName;
        StationGUID = stationGUID;
    }

    public FMetaCommandFuseCollect()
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

        // A null proto card ends the command before the station is looked up.
        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(ShardName);
        if(protoCard == null)
        {
            return Result(FMetaCommandValidity.InvalidShard, "Card/Shard {0} does not exist", ShardName);
        }
            
        FFusionStation station = playerMeta.GetFusionStation(StationGUID);

        if(station == null)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion Station is invalid");
        }
        if(station.ProtoFusionStation == null)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion Station has no proto station defined");
        }

        // Update runs before Complete is read, so the check reflects the current time and not the
        // last stored state.
        station.Update();
        if(station.Complete == false)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion Station {0} is not done fusing", station.ProtoFusionStation.Name);
        }

        // Collection happens only after every check passed, and the save follows it directly.
        playerMeta.CollectFusion(station);
        playerMeta.Save();

        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint version = reader.ReadUInt();
        // Read order matches ChildBinWrite: version, shard name, station GUID.
        ShardName = reader.ReadNullableString();
        StationGUID = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(ShardName);
        writer.WriteNullableString(StationGUID);
    }
}
