/*
 * Predicted debug command that grants Count shards for the card whose prototype name is ShardName.
 * It returns InvalidCard if no such prototype exists; otherwise it adds the shards and saves.
 */
using TangoSim;
using TangoMeta;

public class FMetaCommandGrantShard : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public string ShardName { get; set; }

    public int Count { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandGrantShard()
    {

    }

    /// <summary>
    /// Quantity defaults to 1. Unlike FMetaCommandGrantAllShards, a negative Count here is passed
    /// straight to AddShard rather than switching overloads.
    /// </summary>
    public FMetaCommandGrantShard(string shardName, int quantity = 1)
    {
        ShardName = shardName;
        Count = quantity;
    }
    #endregion Ctors


    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();

        // The same name is used for the lookup and for AddShard, so shards are keyed by card name.
        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(ShardName);
        if (protoCard == null)
        {
            return (Result(FMetaCommandValidity.InvalidCard, "Card '{0}' does not exist - so no shards for it either", ShardName));
        }

        player.AddShard(ShardName, Count);
        player.Save(true);
        return (Success());
    }

    /// <summary>
    /// Reads the version, ShardName as a nullable string, then Count.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        ShardName = reader.ReadNullableString();
        Count = reader.ReadInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(ShardName);
        writer.Write(Count);
    }
    #endregion Virtual Function Overrides
}
