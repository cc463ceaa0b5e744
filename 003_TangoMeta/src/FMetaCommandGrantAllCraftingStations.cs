/*
 * Predicted debug command that walks every crafting station prototype in FMeta.CraftingManager. It
 * grants one of each station the player does not already own and logs each grant or skip to the
 * console. Ownership is checked by prototype DBID, but the grant is made by prototype name. A null
 * station list returns InvalidCraftData with no change, and the player is saved only when at least
 * one station was added.
 */
using TangoMeta;

public class FMetaCommandGrantAllCraftingStations : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    #endregion

    #region Ctors
    public FMetaCommandGrantAllCraftingStations()
    {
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

        if (TangoMeta.FMeta.CraftingManager.CraftingStations == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftData, "FMeta.CraftingManager doesn't have any Crafting Stations");
        }

        bool refineesChanged = false;
        for (int i = 0; i < TangoMeta.FMeta.CraftingManager.CraftingStations.Count; ++i)
        {
            FProtoCraftingStation proto = TangoMeta.FMeta.CraftingManager.CraftingStations[i];
            // Null entries in the prototype list are skipped silently, with no console line.
            if (proto != null)
            {
                FCraftingStation existing = player.GetCraftingStationByProtoID(proto.DBID);
                if (existing != null)
                {
                    FConsoleCore.Output("Already own <" + proto.Name + ">");
                }
                else
                {
                    refineesChanged = true;
                    FConsoleCore.Output("Granting crafting station <" + proto.Name + ">");
                    player.AddCraftingStation(proto.Name, 1);
                }
            }
        }

        // When every station is already owned, nothing changed and the save is skipped, yet the
        // command still returns Success.
        if (refineesChanged)
        {
            //crafting stations changed, need to save.
            player.Save(true);
        }

        return (Success());
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
    #endregion Virtual Function Overrides
}
