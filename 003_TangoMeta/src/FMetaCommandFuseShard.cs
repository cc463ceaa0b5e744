/*
 * Starts fusing shards of a card into the card itself at a fusion station. ExecuteInternal checks,
 * in order, that the card exists, that the player owns fewer copies than its deck limit, and that
 * the station exists, has uses left, has a proto definition and is ready. It also checks that the
 * card's rarity exists and that the player holds enough shards and gold for that rarity. Only then
 * does it call StartFusion with the station's GUID, the shard name and the rarity, and save the
 * player.
 */
using TangoSim;
using TangoMeta;

public class FMetaCommandFuseShard : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public string ShardName { get; set; }
    
    public string StationGUID { get; set; }

    public FMetaCommandFuseShard(string shardName, string stationGUID)
    {
        ShardName = shardName;
        StationGUID = stationGUID;
    }

    public FMetaCommandFuseShard()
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

        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(ShardName);
        if(protoCard == null)
        {
            return Result(FMetaCommandValidity.InvalidShard, "Card/Shard {0} does not exist", ShardName);
        }
            
        // Owned copies are counted under the proto card's Name, while shards below are counted
        // under ShardName as passed in.
        int cardCount = playerMeta.CardsOwned(protoCard.Name);
        // Reaching the deck limit blocks fusion, so a player never starts fusing a card they
        // already own at the limit.
        if(cardCount >= protoCard.DeckLimit)
        {
            return Result(FMetaCommandValidity.InvalidShard, "Can't fuse - already at max card count", ShardName);
        }

        FFusionStation station = playerMeta.GetFusionStation(StationGUID);

        if(station == null)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion Station is invalid");
        }
        // Checked before the proto definition and readiness; exactly zero uses left is refused.
        if(station.Uses == 0)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion Station has no uses left");
        }
        if(station.ProtoFusionStation == null)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion Station has no proto station defined");
        }
        if(station.ReadyToUse == false)
        {
            return Result(FMetaCommandValidity.InvalidFusionStation, "Fusion Station {0} is not ready to use", station.ProtoFusionStation.Name);
        }

        // Rarity sets both the shard count and the gold cost that fusion requires.
        FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(protoCard.Rarity);

        if(rarity == null)
        {
            return Result(FMetaCommandValidity.InvalidShard, "Card/Shard {0} does not have a valid rarity", ShardName);
        }

        int shardsOwned = playerMeta.ShardsOwned(ShardName);

        // Fusion needs at least FusionShardsNeeded shards; holding 9 when 10 are needed is
        // refused.
        if(shardsOwned < rarity.FusionShardsNeeded)
        {
            return Result(FMetaCommandValidity.InvalidShard, "Card/Shard {0} not enough shards have/needed {1}/{2}", ShardName, shardsOwned, rarity.FusionShardsNeeded);
        }

        // Gold is checked here, but it is not deducted in this method; StartFusion receives the
        // rarity that holds FusionCost.
        if(playerMeta.Gold < rarity.FusionCost)
        {
            return Result(FMetaCommandValidity.InsufficientResources, "Not enough Gold for Fusion have/needed  {0}/{1}", playerMeta.Gold, rarity.FusionCost);
        }
        playerMeta.StartFusion(station.StationGUID, ShardName, rarity);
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
