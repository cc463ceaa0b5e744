/*
 * Validates a request to start crafting at one of the player's crafting stations, from either a
 * recipe or an egg, and starts it. ExecuteInternal checks the managers and then the station, which
 * must exist, have uses left, have a proto station and be ready. It then checks the chosen recipe
 * or egg along with an optional specific card, returning a failure Result at the first problem.
 * After a successful start it stamps ink spend times for recipes that use ink and saves the
 * player. For recipes only, it also sends per-slot and per-station analytics tagged with the award
 * context's transaction ID.
 */
using System;
using System.Linq;
using BXPCoreUtil;
using TangoMeta;
using TangoSim;

public class FMetaCommandCraftingStart : FMetaCommand
{
    public string StationGUID { get; set; }
    /// <summary>
    /// A negative value means none; at least one of RecipeDBID and EggDBID must be zero or more.
    /// </summary>
    public int RecipeDBID { get; set; }
    public int EggDBID { get; set; }
    public int CraftingSlot { get; set; }
    /// <summary>
    /// Only consulted when the chosen recipe or egg asks for a specific card.
    /// </summary>
    public int CardDBID { get; set; }

    private const UInt32 cCurrentBinaryVersion = 1;

    public FMetaCommandCraftingStart() : base() { }

    public FMetaCommandCraftingStart(string stationGUID, int recipeDBID, int eggDBID, int cardDBID, int craftingSlot)
    {
        StationGUID = stationGUID;
        RecipeDBID = recipeDBID;
        EggDBID = eggDBID;
        CraftingSlot = craftingSlot;
        CardDBID = cardDBID;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.Crafting;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
        {
            return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");
        }

        FPlayerMeta player = metaManager.GetPlayerMeta();
        if (player == null)
        {
            return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");
        }

        FStatsManager statsManager = metaManager.GetStatsManager();
        if (statsManager == null)
        {
            return Result(FMetaCommandValidity.InternalError, "StatsManager is null.");
        }

        // Check basic
        if (RecipeDBID < 0 && EggDBID < 0)
        {
            return Result(FMetaCommandValidity.InvalidCraftData, "Need to have a recipe or an egg to craft");
        }

        // Find what we're trying to craft
        FCraftingStation station = player.GetCraftingStation(StationGUID);
        if (station == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station is invalid");
        }
        // Only a use count of exactly zero is rejected here.
        if (station.Uses == 0)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, 
                "Crafting Station has no uses left");
        }
        if (station.ProtoCraftingStation == null)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation, 
                "Crafting Station has no proto station defined");
        }

        if(!station.ReadyToUse)
        {
            return Result(FMetaCommandValidity.InvalidCraftingStation,
                "Crafting Station {0} is not ready to use", station.ProtoCraftingStation.Name);
        }

        FProtoRecipe recipe = null;
        FProtoEgg egg = null;
        FSimProtoCard card = null;

        // Check recipe
        if (RecipeDBID >= 0)
        {
            // When both DBIDs are zero or more, this recipe branch runs and EggDBID is ignored.
            FProtoRecipe protoRecipe = FMeta.CraftingManager.GetProtoRecipeByDBID(RecipeDBID);
            if(protoRecipe == null)
            {
                return Result(FMetaCommandValidity.InvalidCraftData, 
                    "Could not find proto recipe with DBID {0}", RecipeDBID);
            }

            string info = string.Empty;
            // CanCraftRecipe fills info with the reason on failure, and that text becomes the
            // result message.
            if(!player.CanCraftRecipe(protoRecipe, out info))
            {
                return Result(FMetaCommandValidity.InsufficientResources, info);
            }

            // Specific card?
            if (protoRecipe.SpecificCard)
            {
                card = FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
                // The card's rarity is offset by one against the recipe's SpecificRarity, so a
                // card with Rarity 2 only matches a recipe whose SpecificRarity is 3. Cards not
                // usable in player decks are refused as well.
                if (card == null || (card.UseableInPlayerDecks == false) || (card.Rarity + 1 != protoRecipe.SpecificRarity))
                {
                    return Result(FMetaCommandValidity.InvalidCraftData, 
                        "Recipe '{0}' wants a specific card but card with DBID '{1}' was not valid", 
                        protoRecipe.Name, CardDBID);
                }
            }

            recipe = protoRecipe;
        }
        else if (EggDBID >= 0)
        {
            FProtoEgg protoEgg = FMeta.CraftingManager.GetProtoEggByDBID(EggDBID);
            if(protoEgg == null)
            {
                return Result(FMetaCommandValidity.InvalidCraftData, 
                    "Could not find proto egg with DBID {0}", EggDBID);
            }

            // A missing entry in player.Eggs counts as zero eggs.
            int eggCount = 0;
            if (player.Eggs.ContainsKey(EggDBID))
            {
                eggCount = player.Eggs[EggDBID];
            }

            if (eggCount <= 0)
            {
                return Result(FMetaCommandValidity.InsufficientResources,
                    "No eggs of type '{0}' to craft", protoEgg.Name);
            }

            string info = string.Empty;
            if(!station.CanCraftEgg(protoEgg, out info))
            {
                string stationName = "Unknown";
                if(station.ProtoCraftingStation != null)
                {
                    stationName = station.ProtoCraftingStation.Name;
                }

                return Result(FMetaCommandValidity.InvalidCraftData, 
                    "Crafting station '{0}' can not craft egg '{1}'",
                    stationName, protoEgg.Name);
            }

            if(protoEgg.SpecificCard)
            {
                card = FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
                // On the egg path a specific card is checked only for existence and deck use, with
                // no rarity match.
                if (card == null || (card.UseableInPlayerDecks == false))
                {
                    return Result(FMetaCommandValidity.InvalidCraftData,
                        "Egg '{0}' wants a specific card but no card with DBID '{1}' was found",
                        protoEgg.Name, CardDBID);
                }
            }

            egg = protoEgg;
        }

        // The Crafting source is pushed before crafting starts, and the context's TransactionID is
        // passed both to the StartCrafting call and to the analytics below.
        FAwardContext context = GetAwardContext();
        context.PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));

        // Start the crafting
        if (recipe != null)
        {
            if (!player.StartCraftingRecipe(station.StationGUID, recipe, card, CraftingSlot, context.TransactionID))
            {
                return Result(FMetaCommandValidity.InvalidCraftData,
                    "Crafting station '{0}' could not start crafting recipe '{1}'", 
                    station.ProtoCraftingStation.Name, recipe.Name);
            }
        }
        else if (egg != null)
        {
            if (!player.StartCraftingEgg(station.StationGUID, egg, card, CraftingSlot, context.TransactionID))
            {
                return Result(FMetaCommandValidity.InvalidCraftData,
                    "Crafting station '{0}' could not start crafting egg '{1}'" + '\n' + "{2}", 
                    station.ProtoCraftingStation.Name, egg.Name, player.GetServerTunedVariablesDebugText());
            }
        }
        else
        {
            // Should never happen
            return Result(FMetaCommandValidity.InvalidCraftData, 
                "Tried to craft something but don't know what to craft");
        }

        if (recipe != null)
        {
            // A recipe counts as spending ink when any slot names the INK resource with a positive
            // count; eggs never update these timestamps.
            bool usesInk = recipe.RecipeSlots.Any(x => x.ResourceName == FMetaChangeResource.INK && x.Count > 0);
            if (usesInk)
            {
                // DateTime.MinValue means the first ink spend was never recorded, so it is set
                // once, while the last-spend time is refreshed on every such craft.
                if (statsManager.PlayerStatsReadable.FirstInkSpendOnLocalTime == DateTime.MinValue)
                {
                    statsManager.SetTimestamp(Track.FirstInkSpendOnLocalTime, DateTime.UtcNow);
                }
                statsManager.SetTimestamp(Track.LastInkSpendOnLocalTime, DateTime.UtcNow);
            }
        }

        // Save
        player.Save(true);
        int numRecipeSlots;
        if (recipe != null)
        {
            numRecipeSlots = recipe.RecipeSlots.Count;
            for (int i = 0; i < numRecipeSlots; ++i)
            {
                FProtoRecipeSlot slot = recipe.RecipeSlots[i];
                UInt32 ingredientValue = 0;
                // Non-positive slot counts are reported as 0, which also keeps the cast to UInt32
                // from turning a count of -1 into 4294967295.
                if (slot.Count > 0)
                {
                    ingredientValue = (UInt32)slot.Count;
                }
                // Every slot is reported with the Seal ingredient type together with its rarity
                // DBID.
                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingRecipeDetail(metaManager, context.TransactionID,
                    RecipeIngredientType.Seal.ToString(),
                   RecipeIngredientType.Seal, slot.RarityDBID, ingredientValue);
            }

            UInt32 stationEntityPID = station.ProtoCraftingStation.DBID;
            UInt64 instanceGDBID = 0;
            // The crafting-station analytics fact is sent only if a GDBID is found for the
            // station's proto DBID; otherwise it is skipped without affecting the result.
            bool fetchGDBID = FItemGDBIDHelper.GetGDBID(
                MetaChangeEntity.CraftingStation, 
                stationEntityPID, 
                out instanceGDBID);

            if(fetchGDBID)
            {
                AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCrafting(metaManager, context.TransactionID, stationEntityPID, instanceGDBID, recipe.DBID, recipe.Name, true);
            }
        }

        return Success(null);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // Version
        UInt32 version = reader.ReadUInt();

        StationGUID = reader.ReadNullableString();
        RecipeDBID = reader.ReadInt();
        EggDBID = reader.ReadInt();
        CraftingSlot = reader.ReadInt();

        // Version 0 streams have no card field, so CardDBID keeps whatever value the instance
        // already held.
        if(version >= 1)
        {
            CardDBID = reader.ReadInt();
        }

        return true;
    }
    
    protected override void ChildBinWrite(FBinWriter writer)
    {
        // Version
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(StationGUID);
        writer.Write(RecipeDBID);
        writer.Write(EggDBID);
        writer.Write(CraftingSlot);
        writer.Write(CardDBID);
    }
}
