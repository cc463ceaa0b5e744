using System.Data;
using System.Collections.Generic;
using System.IO;
using System;

using System.Linq;

using TangoSim;
using TangoMeta;

public partial class FPlayerMeta : IBinReadWrite
{
    #region VanityOptionsOwned

    /// <summary>
    /// Adds a card to the owned list so that it can be selected as a Title
    /// </summary>
    public void UnlockVanityOptionsOwned(int dbid)
    {
        // Only DBIDs that resolve to a vanity card option are unlocked; an unknown id is ignored
        // silently with no event fired.
        FProtoVanityCardOption option = TangoMeta.FMeta.MetaCardManager.GetProtoVanityCardOption(dbid);

        if (option != null)
        {
            // Duplicate unlocks are a no-op, so the unlocked event, the state change and the
            // new-inventory mark fire at most once per option.
            if (mVanityOptionsOwned.Contains(dbid) == false)
            {
                mVanityOptionsOwned.Add(dbid);

                // fire a unlock event
                if (VanityOptionsOwnedUnlockedEvent != null)
                {
                    VanityOptionsOwnedUnlockedEvent.Invoke(dbid);
                }

                // The unlocked event is raised first, then the state change event, then the
                // new-inventory mark.
                FireStateChangeEvent(FMetaChangeVanityOptionOwned.CreateUnlock(dbid));
                SetNewInventory(MetaChangeEntity.VANITY_OPTION_OWNED, dbid);
            }
        }
    }
    #endregion // VanityOptionsOwned

    #region FusionStation
    #region Change Event

    public void AddFusionStationChangedEvent(System.Action action)
    {
        // Removing before adding keeps a handler from being subscribed twice, so calling this
        // repeatedly still invokes the action once per change.
        RemoveFusionStationChangedEvent(action);
        mFusionStationChangedEvent += action;
    }

    public void RemoveFusionStationChangedEvent(System.Action action)
    {
        mFusionStationChangedEvent -= action;
    }
    #endregion Change Event

    public void AddFusionStation(string stationName, int count)
    {
        FProtoFusionStation protoStation = TangoMeta.FMeta.FusionManager.GetProtoStation(stationName);
        AddFusionStation(protoStation, count);
    }

    public void AddFusionStation(uint stationDBID, int count)
    {
        FProtoFusionStation protoStation = TangoMeta.FMeta.FusionManager.GetProtoStation(stationDBID);
        AddFusionStation(protoStation, count);
    }

    public void AddFusionStation(FFusionStation station)
    {
        // The owner forwards the station's own state changes, so a station added here reports
        // later changes through this player's state change event.
        station.StateChangeEvent += FireStateChangeEvent;
        // Dictionary.Add throws on a duplicate StationGUID, so a station object must not be added
        // twice.
        OwnedFusionStations.Add(station.StationGUID, station);

        FireStateChangeEvent(FMetaChangeFusionStation.CreateAdd(station));
    }

    public void AddFusionStation(FProtoFusionStation protoStation, int count)
    {
        if (protoStation == null)
        {
            return;
        }

        // All stations created in one call draw from the same shared random object, one after
        // another.
        FRandom rnd = MetaManager.GetCurrentRandom();
        for (int i = 0; i < count; ++i)
        {
            FFusionStation station = FFusionStation.Create(protoStation, rnd);
            if (station != null)
            {
                // A null from Create is skipped, so fewer than count stations may be added; a
                // count of zero or less adds none.
                AddFusionStation(station);
            }
        }

        // bk is invoked even when no station was actually created.
        if (bk != null)
        {
            bk();
        }
    }

    public void RemoveFusionStation(string stationGUID)
    {
        if (stationGUID == null)
        {
            return;
        }

        // An unknown GUID fires no remove event, but bk is still invoked below.
        if (OwnedFusionStations.ContainsKey(stationGUID))
        {
            OwnedFusionStations.Remove(stationGUID);
            FireStateChangeEvent(FMetaChangeFusionStation.CreateRemove(stationGUID));
        }

        if (bk != null)
        {
            bk();
        }
    }

    public FFusionStation GetFusionStation(string stationGUID = "")
    {
        if (OwnedFusionStations == null || OwnedFusionStations.Count <= 0)
        {
            return null;
        }

        if (string.IsNullOrEmpty(stationGUID))
        {
            // With no GUID given, this returns whichever entry the dictionary enumerates first,
            // not a chosen station.
            return FCoreUtil.First(OwnedFusionStations).Value;
        }

        if (OwnedFusionStations.ContainsKey(stationGUID))
        {
            return OwnedFusionStations[stationGUID];
        }
        return null;
    }

    public FFusionStation GetOpenFusionStation(string stationName = "")
    {
        if (OwnedFusionStations == null || OwnedFusionStations.Count <= 0)
        {
            return null;
        }

        // Returns the first ready station in dictionary enumeration order; an empty name matches a
        // station of any kind.
        foreach (KeyValuePair<string , FFusionStation> pair in OwnedFusionStations)
        {
            FFusionStation station = pair.Value;
            if (station != null && station.ProtoFusionStation != null)
            {
                if (string.IsNullOrEmpty(stationName) || station.ProtoFusionStation.Name == stationName)
                {
                    if (station.ReadyToUse)
                    {
                        return station;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Count the # of fusion stations with a protoStation that matches
    /// </summary>
    /// <param name="dbid"></param>
    /// <returns></returns>
    public int CountFusionStations(int dbid)
    {
        if (OwnedFusionStations == null)
        {
            return 0;
        }

        int count = 0;
        foreach (KeyValuePair<string, FFusionStation> pair in OwnedFusionStations)
        {
            // Assumes every owned station has a non-null ProtoFusionStation; one with a null
            // prototype throws here.
            if (pair.Value.ProtoFusionStation.DBID == dbid)
            {
                ++count;
            }
        }

        return count;
    }

    public void CollectFusion(FFusionStation station)
    {
        if (station == null)
        {
            return;
        }

        // The fused card is granted before the station is told it was collected, so the reward
        // lands even if the station then runs out of uses.
        AddCard(station.ShardName, 1, false);
        station.Collected();

        // A station that reaches zero uses is dropped from the owned list right after collection.
        if(station.Uses == 0)
        {
            RemoveFusionStation(station.StationGUID);
        }

        if (bk != null)
        {
            bk();
        }
    }

    public bool StartFusion(string stationGUID, string shardName, FSimProtoCardRarity rarity)
    {
        if (OwnedFusionStations == null)
        {
            return false;
        }

        if (rarity == null)
        {
            return false;
        }

        // Gold and shard checks happen before the station is asked, so a failed request spends
        // nothing.
        if (Gold < rarity.FusionCost)
        {
            return false;
        }

        FFusionStation fusionStation = null;

        if (OwnedFusionStations.ContainsKey(stationGUID))
        {
            fusionStation = OwnedFusionStations[stationGUID];
        }

        // verify the fusion station passed is valid
        if (fusionStation == null)
        {
            return false;
        }

        // check the fusion shards exist
        int shardsOwned = ShardsOwned(shardName);
        int shardsNeeded = rarity.FusionShardsNeeded;
        if (shardsOwned < shardsNeeded)
        {
            return false;
        }

        // start the fusion
        if (fusionStation.StartFusion(shardName, rarity))
        {
            SpendGold( rarity.FusionCost );
            // The shards removed come from rarity.FusionShardsNeeded, the same value checked
            // above.
            RemoveShard( shardName, rarity.FusionShardsNeeded );

            return true;
        }

        return false;
    }

    /// <summary>
    /// Get the number of fusion stations that are completed
    /// </summary>
    /// <returns></returns>
    public int GetNumberOfCompleteFusions()
    {
        if (OwnedFusionStations == null)
        {
            return 0;
        }

        return OwnedFusionStations.Values.Count(s => s.FusionComplete);
    }

    public bool UpdateFusionStations()
    {
        // check fusions to see if they are done
        bool inventoryChanged = false;
        
        // Every station is updated even after one has changed; the result is true if any station's
        // state moved.
        foreach (FFusionStation station in OwnedFusionStations.Values)
        {
            FFusionStation.States oldState = station.State;

            station.Update();

            if (oldState != station.State)
            {
                inventoryChanged = true;
            }
        }

        return inventoryChanged;
    }

    #endregion // FusionStation

    #region CraftingStation
    #region Change Event

    public void AddCraftingStationChangedEvent(System.Action action)
    {
        RemoveCraftingStationChangedEvent(action);
        mCraftingStationChangedEvent += action;
    }

    public void RemoveCraftingStationChangedEvent(System.Action action)
    {
        mCraftingStationChangedEvent -= action;
    }
    #endregion Change Event

    public void AddCraftingStation(string stationName, int count)
    {
        FProtoCraftingStation protoStation = TangoMeta.FMeta.CraftingManager.GetProtoCraftingStation(stationName);
        AddCraftingStation(protoStation, count);
    }

    public void AddCraftingStation(uint stationDBID, int count)
    {
        FProtoCraftingStation protoStation = TangoMeta.FMeta.CraftingManager.GetProtoCraftingStation(stationDBID);
        AddCraftingStation(protoStation, count);
    }

    public void AddCraftingStation(FCraftingStation station)
    {
        // A station without a prototype is ignored, so every owned crafting station has a non-null
        // ProtoCraftingStation.
        if (station.ProtoCraftingStation == null)
        {
            return;
        }

        station.StateChangeEvent += FireStateChangeEvent;
        OwnedCraftingStations.Add(station.StationGUID, station);

		FMetaChangeCraftingStation change = FMetaChangeCraftingStation.CreateAdd(station);
		// CreateAdd may return null, in which case the station is still owned but no add event is
		// fired.
		if (change != null)
		{
			FireStateChangeEvent(change);
		}
	}

    public void AddCraftingStation(FProtoCraftingStation protoStation, int count)
    {
        if (protoStation == null)
        {
            return;
        }

        FRandom rnd = MetaManager.GetCurrentRandom();
        for (int i = 0; i < count; ++i)
        {
            FCraftingStation station = FCraftingStation.Create(protoStation, rnd);
            if (station != null)
            {
                AddCraftingStation(station);
            }
        }

        // bl is invoked even when no crafting station was created.
        if (bl != null)
        {
            bl();
        }
    }

    public void RemoveCraftingStation(string stationGUID)
    {
        if (stationGUID == null)
        {
            return;
        }

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            OwnedCraftingStations.Remove(stationGUID);
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateRemove(stationGUID));
        }

        if (bl != null)
        {
            bl();
        }
    }

    public FCraftingStation GetCraftingStation(string stationGUID = "")
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        if (string.IsNullOrEmpty(stationGUID))
        {
            // With no GUID given, this returns whichever entry the dictionary enumerates first.
            return FCoreUtil.First(OwnedCraftingStations).Value;
        }

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            return OwnedCraftingStations[stationGUID];
        }
        return null;
    }

    public FCraftingStation GetCraftingStationByProtoID(uint protoID)
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        foreach (FCraftingStation station in OwnedCraftingStations.Values)
        {
            // Returns the first match in enumeration order when several stations share a
            // prototype.
            if (station.ProtoCraftingStation.DBID == protoID)
            {
                return station;
            }
        }

        return null;
    }

    public FCraftingStation GetOpenCraftingStationForRecipe(string recipeName)
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            if (station != null && station.ProtoCraftingStation != null)
            {
                // The recipe lookup runs again for every station; if the recipe name is unknown,
                // no station is returned.
                FProtoRecipe recipe = TangoMeta.FMeta.CraftingManager.GetProtoRecipeByName(recipeName);

                if (recipe != null)
                {
                    if (station.CanCraftRecipe(recipe))
                    {
                        if (station.ReadyToUse)
                        {
                            return station;
                        }
                    }
                }
            }
        }

        return null;
    }

    public FCraftingStation GetOpenCraftingStationForEgg(string eggName)
    {
        if (OwnedCraftingStations == null || OwnedCraftingStations.Count <= 0)
        {
            return null;
        }

        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            if (station != null && station.ProtoCraftingStation != null)
            {
                // If the egg name is unknown, no station is returned; the error text from
                // CanCraftEgg is thrown away.
                FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByName(eggName);

                if (protoEgg != null)
                {
                    string eggErrorMsg = string.Empty;
                    if (station.CanCraftEgg(protoEgg, out eggErrorMsg))
                    {
                        if (station.ReadyToUse)
                        {
                            return station;
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Count the # of crafting stations with a protoStation that matches
    /// </summary>
    /// <param name="dbid"></param>
    /// <returns></returns>
    public int CountCraftingStations(int dbid)
    {
        if (OwnedCraftingStations == null)
        {
            return 0;
        }

        int count = 0;
        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            if (pair.Value.ProtoCraftingStation.DBID == dbid)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// This returns the available results of the currently stored crafting in the station without locking the possible results
    /// </summary>
    public List<FMetaChange> GetCraftingChoices(FCraftingStation station, FMetaManager metaManager)
    {
        if (station == null)
        {
            return null;
        }
        string loottable = station.GetLootTable();
        FMetaLootTableManager lootTables = TangoMeta.FMeta.LootTableManager;
        if (lootTables == null)
        {
            return null;
        }

        // The seed is taken from CollectSeed truncated to int and made non-negative; int.MinValue
        // would make Math.Abs throw.
        int seed = Math.Abs((int)station.CollectSeed);
        FRandom random = new FRandom(seed);
        // One draw is thrown away per reroll, so the stream is at the same point the station
        // reached; for example, 2 rerolls skip the first two NextInt values.
        for (ulong i = 0; i < station.Rerolls; ++i)
        {
            random.NextInt();
        }

        List<FMetaChange> changes = new List<FMetaChange>();

        // the crucial part to get the same thing that got collected
        FMetaLootTable metaLootTable = lootTables.GetLootTable(loottable);
        // The stats manager is optional here; without one, requirements are checked with null
        // player stats.
        IPlayerStats stats = null;
        if (metaManager != null)
        {
            stats = metaManager.GetStatsManager().PlayerStatsReadable;
        }
        FMetaRequirementData dataRequirements = new FMetaRequirementData() { PlayerMeta = this, PlayerStats = stats };
        // metaLootTable is not null-checked, so an unknown loot table name throws here.
        metaLootTable.Evaluate(dataRequirements, changes, random);

        return changes;
    }

    public List<FMetaChange> CollectCrafting(FCraftingStation station, FMetaManager metaManager, ulong transactionID)
    {
        if (station == null)
        {
            return null;
        }

        List<FMetaChange> changes = null;
        string debugInfo = "CollectCrafting - nothing here yet";
        // A station tied to a specific card always grants exactly one of that card and skips the
        // loot tables.
        if (station.UsesSpecificCard())
        {
            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(station.CardDBID);
            if (protoCard == null)
            {
                debugInfo = "CollectCrafting - specific card '" + station.CardDBID + "' not found";
            }
            else
            {
                // And apply that to the player's meta inventory.
                FMetaChangeCard contents;
                if (FMetaChangeCard.Create(MetaChangeVerb.ADD, protoCard.Name, 1, out contents))
                {
                    changes = new List<FMetaChange>();
                    changes.Add(contents);
                    ApplyMetaChanges(changes, metaManager);

                    debugInfo = "CollectCrafting - specific card '" + protoCard.Name + "'";
                }
            }
        }
        else
        {
            string lootTable = station.GetLootTable();
            // An empty station loot table falls back to the crafting manager's default; if both
            // are empty, nothing is granted.
            if (string.IsNullOrEmpty(lootTable))
            {
                if (string.IsNullOrEmpty(TangoMeta.FMeta.CraftingManager.DefaultLootTable) == false)
                {
                    lootTable = TangoMeta.FMeta.CraftingManager.DefaultLootTable;
                }
            }
            debugInfo = "CollectCrafting - lootTable<" + lootTable + ">";

            if (string.IsNullOrEmpty(lootTable) == false)
            { // Ok, we need to grab our current random object. 

                FMetaLootTable metaLootTable = TangoMeta.FMeta.LootTableManager.GetLootTable(lootTable);
                if (metaLootTable != null)
                {
                    FCoreUtil.Log(RandomSeedQueue.ToString());

                    // And instead of carrying around and updating that one-off random object, 
                    // we keep a big queue and can just pop it off.
                    changes = RollAndApplyLootTable(
                        metaLootTable,
                        metaManager,
                        null
                        );
                }
            }
        }
        // independent of the success of the crafting up there we object
        FStatsManager stats = metaManager.GetStatsManager();
        if (stats != null)
        {
            // The >= 0 checks here and the > 0 checks below are different gates; a DBID of 0
            // counts in stats but sends no analytics.
            if (station.EggDBID >= 0)
            {
                FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(station.EggDBID);
                if (protoEgg != null)
                {
                    stats.Increment("EggsHatched", protoEgg.Name, 1);
                    stats.Increment("EggsHatched", "Any", 1);
                    // we want to break it out for legendaries, anv any of the color brackets or individual colors
                    // we need to read back the card rarity
                    if (changes != null)
                    {
                        int changesCount = changes.Count;
                        for (int i = 0; i < changesCount; ++i)
                        {
                            if (changes[i].Entity == MetaChangeEntity.CARD)
                            {
                                FMetaChangeCard metaChangeCard = changes[i] as FMetaChangeCard;
                                if (metaChangeCard != null)
                                {
                                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(metaChangeCard.CardDBID);
                                    if (protoCard != null)
                                    {
                                        // Rarity DBID 5 is the only value that is also counted
                                        // under "Legendary".
                                        if (protoCard.RarityDBID == 5)
                                        {
                                            stats.Increment("EggsHatched", "Legendary", 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (station.RecipeDBID >= 0)
            {
                FProtoRecipe protoRecipe = TangoMeta.FMeta.CraftingManager.GetProtoRecipeByDBID(station.RecipeDBID);
                if (protoRecipe != null)
                {
                    stats.Increment("RecipesCrafted", protoRecipe.Name, 1);
                    stats.Increment("RecipesCrafted", "Any", 1);
                }
            }
        }

        if (station.EggDBID > 0)
        {
            // The transaction ID is stored before the analytics event so the station update event
            // carries it.
            station.EggCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            ulong gdbid = 0;
            if (FItemGDBIDHelper.GetGDBID(MetaChangeEntity.EGG, station.EggDBID, out gdbid))
            {
                ulong prevTransactionId = 0;
                // The previous transaction ID is 0 when no recipe collection has been recorded.
                if (station.RecipeCollectedTransactionID != null && station.RecipeCollectedTransactionID > 0)
                {
                    prevTransactionId = station.RecipeCollectedTransactionID.Value;
                }
                TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardRedemption(metaManager, transactionID, gdbid, prevTransactionId);
            }
        }
        if (station.RecipeDBID > 0)
        {
            station.RecipeCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            // the item that this crafting station contained is already freed at this moment
            for (int i=0;changes != null && i < changes.Count;++i)
            {
                IAwardable awardable = changes[i] as IAwardable; // I really don't like this construct, it would be way better to go over all changes and do the awardes and do all the rest but it's such a pain in the ass to create instances of an interface ...
                if (awardable != null)
                {
                    ulong? gdbid = awardable.GetGDBID();
                    if (gdbid != null)
                    {
                        // Negative quantities are reported as 0, since the analytics field is
                        // unsigned.
                        uint number = ((changes[i].Quantity > 0) ? (uint)changes[i].Quantity : 0);

                        TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingAwardItemDetail(metaManager, transactionID, (ulong)gdbid, changes[i].Entity, number);
                    }
                }
            }
        }

        // The station is always marked collected here, even if nothing was granted.
        station.Collected(metaManager.GetCurrentRandom() );

        if (station.Uses == 0)
        {
            RemoveCraftingStation(station.StationGUID);
        }

        if (bl != null)
        {
            bl();
        }

        // add the debug info
        if (changes != null)
        {
            for(int i = 0; i < changes.Count; ++i)
            {
                FMetaChangeCard cardTmp = changes[i] as FMetaChangeCard;
                if (cardTmp != null)
                {
                    cardTmp.SetDebugInfo(debugInfo);
                }
            }
        }

        return changes;
    }
    #endregion CardExchange

    #region CraftingStation for Card selection

    /// <summary>
    /// This collect the crafting and fixes it onto the card selection that was defined through network sync ...
    /// /// </summary>
    public List<FMetaChange> CraftingSelectCard(FCraftingStation station, int cardDBID, FMetaManager metaManager, ulong transactionID)
    {
        if (station == null)
        {
            return null;
        }

        string lootTable = station.GetLootTable();
        if (string.IsNullOrEmpty(lootTable))
        {
            if (string.IsNullOrEmpty(TangoMeta.FMeta.CraftingManager.DefaultLootTable) == false)
            {
                lootTable = TangoMeta.FMeta.CraftingManager.DefaultLootTable;
            }
        }

        List<FMetaChange> changes = null; // to directly give the change that makes the card to the client so the client can display the stuff that comes out of the recipe
        List<FMetaChange> changesCraft = null; // get all the changes from the recipe

        string debugInfo = "CollectCrafting - lootTable<" + lootTable + ">";

        if (string.IsNullOrEmpty(lootTable) == false)
        { // Ok, we need to grab our current random object. 

            FMetaLootTable metaLootTable = TangoMeta.FMeta.LootTableManager.GetLootTable(lootTable);
            if (metaLootTable != null)
            {
                FCoreUtil.Log(RandomSeedQueue.ToString());

                // And instead of carrying around and updating that one-off random object, 
                // we keep a big queue and can just pop it off.
                changesCraft = GetCraftingChoices(station, metaManager);

            }
        }

        if (changesCraft != null)
        {
            for (int c = 0; c < changesCraft.Count; ++c)
            {
                if (changesCraft[c].Entity == MetaChangeEntity.CARD)
                {
                    FMetaChangeCard cardTmp = changesCraft[c] as FMetaChangeCard;
                    if (cardTmp != null)
                    {
                        if (cardTmp.CardDBID == cardDBID)
                        {
                            if (changes == null)
                            {
                                // The list is created only when a match is found; with no match,
                                // changes stays null and nothing is applied.
                                changes = new List<FMetaChange>();
                            }
                            changes.Add(changesCraft[c]);
                            break;
                        }
                    }
                }
            }
        }

        if (changes != null && changes.Count > 0)
        {
            // this exchanges the card spawned from the crafting card into the clients inventory
            ApplyMetaChanges(changes, metaManager);
        }

        // independent of the success of the crafting up there we object
        FStatsManager stats = metaManager.GetStatsManager();
        if (stats != null)
        {
            if (station.EggDBID >= 0)
            {
                FProtoEgg protoEgg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(station.EggDBID);
                if (protoEgg != null)
                {
                    stats.Increment("EggsHatched", protoEgg.Name, 1);
                    stats.Increment("EggsHatched", "Any", 1);
                    // we want to break it out for legendaries, anv any of the color brackets or individual colors
                    // we need to read back the card rarity
                    if (changes != null)
                    {
                        int changesCount = changes.Count;
                        for (int i = 0; i < changesCount; ++i)
                        {
                            if (changes[i].Entity == MetaChangeEntity.CARD)
                            {
                                FMetaChangeCard metaChangeCard = changes[i] as FMetaChangeCard;
                                if (metaChangeCard != null)
                                {
                                    FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(metaChangeCard.CardDBID);
                                    if (protoCard != null)
                                    {
                                        if (protoCard.RarityDBID == 5)
                                        {
                                            stats.Increment("EggsHatched", "Legendary", 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (station.RecipeDBID >= 0)
            {
                FProtoRecipe protoRecipe = TangoMeta.FMeta.CraftingManager.GetProtoRecipeByDBID(station.RecipeDBID);
                if (protoRecipe != null)
                {
                    stats.Increment("RecipesCrafted", protoRecipe.Name, 1);
                    stats.Increment("RecipesCrafted", "Any", 1);
                }
            }
        }

        if (station.EggDBID > 0)
        {
            station.EggCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            ulong gdbid = 0;
            if (FItemGDBIDHelper.GetGDBID(MetaChangeEntity.EGG, station.EggDBID, out gdbid))
            {
                ulong prevTransactionId = 0;
                if (station.RecipeCollectedTransactionID != null && station.RecipeCollectedTransactionID > 0)
                {
                    prevTransactionId = station.RecipeCollectedTransactionID.Value;
                }
                TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardRedemption(metaManager, transactionID, gdbid, prevTransactionId);
            }
        }
        if (station.RecipeDBID > 0)
        {
            station.RecipeCollectedTransactionID = transactionID;
            FireStateChangeEvent(FMetaChangeCraftingStation.CreateUpdate(station));
            // the item that this crafting station contained is already freed at this moment
            for (int i = 0; changes != null && i < changes.Count; ++i)
            {
                IAwardable awardable = changes[i] as IAwardable; // I really don't like this construct, it would be way better to go over all changes and do the awardes and do all the rest but it's such a pain in the ass to create instances of an interface ...
                if (awardable != null)
                {
                    ulong? gdbid = awardable.GetGDBID();
                    if (gdbid != null)
                    {
                        uint number = ((changes[i].Quantity > 0) ? (uint)changes[i].Quantity : 0);

                        TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingAwardItemDetail(metaManager, transactionID, (ulong)gdbid, changes[i].Entity, number);
                    }
                }
            }
        }

        // Unlike CollectCrafting, the station is marked collected only when a card was actually
        // granted, so a failed pick leaves it in place.
        if (changes != null && changes.Count > 0)
        {
            station.Collected(metaManager.GetCurrentRandom());
        }

        // The use check still runs when nothing was collected, so a station already at zero uses
        // is removed anyway.
        if (station.Uses == 0)
        {
            RemoveCraftingStation(station.StationGUID);
        }

        if (bl != null)
        {
            bl();
        }

        // add the debug info
        if (changes != null)
        {
            for (int i = 0; i < changes.Count; ++i)
            {
                FMetaChangeCard cardTmp = changes[i] as FMetaChangeCard;
                if (cardTmp != null)
                {
                    cardTmp.SetDebugInfo(debugInfo);
                }
            }
        }

        return changes;
    }
    #endregion CardExchange

    #region CardCrafting

    public bool StartCraftingRecipe(string stationGUID, FProtoRecipe recipe, FSimProtoCard card, int craftingSlot, ulong transactionID)
    {
        if (OwnedCraftingStations == null)
        {
            return false;
        }

        if (recipe == null)
        {
            return false;
        }
        // A specific-card recipe needs a card usable in player decks whose rarity is exactly one
        // below the recipe's SpecificRarity.
        if (recipe.SpecificCard)
        {
            // for now its just the double of cards
            if (card == null || !card.UseableInPlayerDecks || card.Rarity + 1 != recipe.SpecificRarity)
            {
                return false;
            }
        }

        FCraftingStation stationCrafting = null;

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            stationCrafting = OwnedCraftingStations[stationGUID];
        }

        // verify the crafting station passed is valid
        if (stationCrafting == null)
        {
            return false;
        }

        // check the crafting shards exist
        if (!stationCrafting.CanCraftRecipe(recipe))
        {
            return false;
        }

        // check that the recipe has the resources needed
        string craftError;
        // The player's seals and resources are checked before the station starts, so a failed
        // start costs nothing.
        if (!CanCraftRecipe(recipe, out craftError))
        {
            return false;
        }

        // start the Crafting
        if (stationCrafting.StartCrafting(recipe, card, craftingSlot, transactionID))
        {
            // Payment happens only after the station accepts the recipe.
            PayForCraftRecipe(recipe);

            return true;
        }

        return false;
    }

    public bool CanCraftRecipe(FProtoRecipe recipe, out string error)
    {
        if (recipe == null)
        {
            error = "Asking if we can craft an empty recipe";
            FCoreUtil.Warning(error);
            return false;
        }
        if (recipe.RecipeSlots == null || recipe.RecipeSlots.Count <= 0)
        {
            error = string.Format("Asking if we can craft '{0}' which has no slot data set up", recipe.Name);
            FCoreUtil.Warning(error);
            return false;
        }

        for (int i = 0; i < recipe.RecipeSlots.Count; ++i)
        {
            FProtoRecipeSlot slot = recipe.RecipeSlots[i];

            if (slot == null)
            {
                error = string.Format("Asking if we can craft '{0}' which has invalid slot data set up for slot {1}", recipe.Name, i + 1);
                FCoreUtil.Warning(error);
                return false;
            }

            // A positive RarityDBID marks a seal slot, which takes priority over ResourceName; a
            // slot with neither is a setup error.
            if (slot.RarityDBID > 0)
            {
                // we're a seal
                if (SealsOwned((int)slot.RarityDBID) < slot.Count)
                {
                    error = string.Format("Not enough seals of dbid {0}", slot.RarityDBID);
                    return false;
                }
            }
            else if (string.IsNullOrEmpty(slot.ResourceName) == false)
            {
                // we'e a resource
                int owned = GetResourceCount(slot.ResourceName);
                if (owned < slot.Count)
                {
                    error = string.Format("Only have {0} / {1} for resource '{2}'", owned, slot.Count, slot.ResourceName);
                    return false;
                }
            }
            else
            {
                error = string.Format("Asking if we can craft '{0}' which has invalid slot data (no seal or resource data) set up for slot {1}", recipe.Name, i + 1);
                FCoreUtil.Warning(error);
                return false;
            }
        }

        // if we get here we must be good!
        error = string.Empty;
        return true;
    }

    public void PayForCraftRecipe(FProtoRecipe recipe)
    {
        if (recipe == null)
        {
            FCoreUtil.Warning("Asking to pay for an empty recipe");
            return;
        }
        if (recipe.RecipeSlots == null || recipe.RecipeSlots.Count <= 0)
        {
            FCoreUtil.Warning( "Trying to pay for recipe '{0}' which has no slot data set up", recipe.Name);
            return;
        }

        for (int i = 0; i < recipe.RecipeSlots.Count; ++i)
        {
            FProtoRecipeSlot slot = recipe.RecipeSlots[i];

            // Payment stops at the first broken slot, and earlier slots stay charged.
            if (slot == null)
            {
                FCoreUtil.Warning("Trying to pay for recipe '{0}' which has invalid slot data set up for slot {1}", recipe.Name, i + 1);
                return;
            }

            if (slot.RarityDBID > 0)
            {
                // we're a seal
                int owned = SealsOwned((int)slot.RarityDBID);
                
                // Each slot is charged only if enough is owned, so a shortfall skips that slot
                // rather than failing the whole payment.
                if (owned >= slot.Count)
                {
                    RemoveSeal((int)slot.RarityDBID, slot.Count);
                }
            }
            else if (string.IsNullOrEmpty(slot.ResourceName) == false)
            {
                // we're a resource
                int owned = GetResourceCount(slot.ResourceName);
                
                if (owned >= slot.Count)
                {
                    SpendResource(slot.ResourceName, slot.Count);
                }
            }
            else
            {
                FCoreUtil.Warning("Trying to pay for recipe '{0}' which has invalid slot data (no seal or resource data) set up for slot {1}", recipe.Name, i + 1);
                return;
            }
        }
    }

    public List<FCraftingStation> GetActiveCraftingStations()
    {
        List<FCraftingStation> activeOpenCraftingStations = new List<FCraftingStation>();

        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            // Only slots 0 to 2 count as active; at most three stations are returned, sorted by
            // slot.
            if (station != null && station.CraftingSlot >= 0 && station.CraftingSlot < 3)
            {
                if (activeOpenCraftingStations.Count == 3)
                {
                    // Otherwise we'd get 2 of one active station and 0 of another
                    FCoreUtil.Warning("GetActiveCraftingStations has more than 3 active stations!");
                    break;
                }
                activeOpenCraftingStations.Add(station);
            }
        }

        activeOpenCraftingStations = activeOpenCraftingStations.OrderBy(s => s.CraftingSlot).ToList();

        return activeOpenCraftingStations;
    }

    public bool IsCraftingSlotEmpty(int slot)
    {
        foreach (KeyValuePair<string, FCraftingStation> pair in OwnedCraftingStations)
        {
            FCraftingStation station = pair.Value;
            // Any station holding this slot number makes it occupied, including out-of-range
            // slots.
            if (station != null && station.CraftingSlot == slot)
            {
                return false;
            }
        }

        return true;
    }

    public bool StartCraftingEgg(string stationGUID, FProtoEgg egg, FSimProtoCard card, int craftingSlot, ulong transactionID)
    {
        if (OwnedCraftingStations == null)
        {
            return false;
        }

        if (egg == null)
        {
            return false;
        }
        if (egg.SpecificCard)
        {
            if (card == null || !card.UseableInPlayerDecks)
            {
                return false;
            }
        }

        FCraftingStation stationCrafting = null;

        if (OwnedCraftingStations.ContainsKey(stationGUID))
        {
            stationCrafting = OwnedCraftingStations[stationGUID];
        }

        // verify the crafting station passed is valid
        if (stationCrafting == null)
        {
            return false;
        }

        // check the crafting shards exist
        string error;
        if (!stationCrafting.CanCraftEgg(egg, out error))
        {
            return false;
        }

        // start the Crafting
        if (stationCrafting.StartCrafting(egg, card, craftingSlot, transactionID))
        {
            // One egg of this DBID is removed only once the station has started crafting.
            RemoveEgg((int)egg.DBID, 1);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Get the number of crafting stations that are completed
    /// </summary>
    /// <returns></returns>
    public int GetNumberOfCompleteCrafting()
    {
        if (OwnedCraftingStations == null)
        {
            return 0;
        }

        return OwnedCraftingStations.Values.Count(s => s.Complete);
    }

    /// <summary>
    /// Get the number of stations that can craft / empty slots
    /// </summary>
    public int GetNumberCanCraft()
    {
        if (OwnedCraftingStations == null)
        {
            return 0;
        }

        int count = 0;

        foreach (FCraftingStation station in OwnedCraftingStations.Values)
        {
            FProtoCraftingStation protoStation = station.ProtoCraftingStation;
            if (protoStation != null)
            {
                if (ProtoStationUseable(protoStation))
                {
                    // The count is per pair of station and craftable recipe with a free station,
                    // so one free station can add to the count for several stations sharing a
                    // recipe.
                    foreach (FProtoRecipe recipe in protoStation.Recipes.Values)
                    {
                        string error = "";
                        if (CanCraftRecipe(recipe, out error))
                        {
                            if (GetOpenCraftingStationForRecipe(recipe.Name) != null)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
        }

        return count;
    }

    public bool UpdateCraftingStations()
    {
        // check cards to see if they are done crafting
        bool inventoryChanged = false;

        // Every station is updated; the result is true if any station's state changed.
        foreach (FCraftingStation station in OwnedCraftingStations.Values)
        {
            FCraftingStation.States oldState = station.State;

            station.Update();

            if (oldState != station.State)
            {
                inventoryChanged = true;
            }
        }

        return inventoryChanged;
    }
    #endregion CardCrafting
}
