/*
 * Predicted debug command that adds Count fusion stations named StationName to the player and
 * saves. Unlike the egg and shard grants, it does no prototype lookup first, so an unknown name is
 * handled only inside AddFusionStation.
 */
using System;
using TangoMeta;

public class FMetaCommandGrantFusionStation : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public string StationName { get; set; }

    public int Count { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandGrantFusionStation()
    {

    }

    /// <summary>
    /// Quantity defaults to 1, while the parameterless constructor leaves Count at 0.
    /// </summary>
    public FMetaCommandGrantFusionStation(String stationName, int quantity = 1)
    {
        StationName = stationName;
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
        player.AddFusionStation(StationName, Count);

        player.Save(true);
        return (Success());
    }

    /// <summary>
    /// The read order of version, StationName and Count matches the write order below. Changing
    /// only one side misaligns the stream.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        StationName = reader.ReadNullableString();
        Count = reader.ReadInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(StationName);
        writer.Write(Count);
    }
    #endregion Virtual Function Overrides
}
