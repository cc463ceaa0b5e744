/*
 * Predicted debug command that adds Count copies of the crafting station named StationName to the
 * player and saves. It does no lookup of the name first, so checking the name or count is left to
 * FPlayerMeta.AddCraftingStation.
 */
using System;
using TangoMeta;

public class FMetaCommandGrantCraftingStation : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public string StationName { get; set; }

    public int Count { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandGrantCraftingStation()
    {

    }

    /// <summary>
    /// Quantity defaults to 1. The parameterless constructor leaves StationName null and Count at 0
    /// until ChildBinRead fills them.
    /// </summary>
    public FMetaCommandGrantCraftingStation(String stationName, int quantity = 1)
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
        player.AddCraftingStation(StationName, Count);

        player.Save(true);
        return (Success());
    }

    /// <summary>
    /// Reads the version, StationName as a nullable string, then Count, mirroring ChildBinWrite.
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
