using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TangoMeta;
using TangoSim;

public partial class FPlayerMeta : IBinReadWrite
{
	#region Complex State Modification

	/// <summary>
	/// Applies one change that needs more than a single mapped handler, such as a conversion, a
	/// top-up or a random roll. Each entity casts the change to its own subtype, so an Entity value
	/// that doesn't match its runtime type throws InvalidCastException here.
	/// </summary>
	protected void ApplyComplexMetaChange(FMetaChange change, FMetaManager metaManager)
	{
		switch (change.Entity)
		{
			case MetaChangeEntity.Resource:
			{
				FMetaChangeResource resourceChange = (FMetaChangeResource) change;
				EarnResource(resourceChange.ResourceName, resourceChange.Quantity, metaManager);
				break;
			}
			
			case MetaChangeEntity.Card:
			{
				FMetaChangeCard cardChange = (FMetaChangeCard) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
						// The false passed here is an AddCard option for earned cards.
						AddCard(cardChange.CardName, change.Quantity, false);
						break;
					case MetaChangeVerb.EnsureEarn:
						HandleChangeEnsureCard(cardChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Card verb {0}", change.Verb);
						break;
				}
				break;
			}

			case MetaChangeEntity.Shard:
			{
				FMetaChangeShard shardChange = (FMetaChangeShard) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
						AddShard(shardChange.ShardName, change.Quantity);
						break;
					case MetaChangeVerb.EnsureEarn:
						HandleChangeEnsureShard(shardChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Shard verb {0}", change.Verb);
						break;
				}
				break;
			}
			
			case MetaChangeEntity.Seal:
			{
				FMetaChangeSeal sealChange = (FMetaChangeSeal) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
						// Seals are never stored. They turn straight into Ink at the rarity's
						// InkValue. For example, 2 seals of a rarity worth 5 give 10 Ink. An
						// unknown rarity or a zero or negative quantity grants nothing and only
						// logs a warning.
						TangoSim.FSimProtoCardRarity rarity = TangoSim.FSimProtoCardManager.GetCardRarityByDBID(sealChange.RarityDBID);
						if (rarity != null && sealChange.Quantity > 0)
						{
							// Redeem the seal(s) immediately for resources.
							EarnResource("Ink", sealChange.Quantity * rarity.InkValue, metaManager);
						}
						else
						{
							FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange couldn't turn Seal.Earn into Resource.Earn.Ink");
						}
						break;
					}
					case MetaChangeVerb.EnsureEarn:
						HandleChangeEnsureSeal(sealChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Seal verb {0}", change.Verb);
						break;
				}
				break;
			}
			
			case MetaChangeEntity.Egg:
			{
				FMetaChangeEgg eggChange = (FMetaChangeEgg) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
						AddEgg(eggChange.DBID, change.Quantity);
						break;
					case MetaChangeVerb.EnsureEarn:
						HandleChangeEnsureEgg(eggChange);
						break;
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Egg verb {0}", change.Verb);
						break;
				}
				break;
			}

			case MetaChangeEntity.Pack:
			{
				FMetaChangePack packChange = (FMetaChangePack) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
                        {
                            // Each pack gets its own seed from the meta manager's current random,
                            // not from packChange.Seed. The same random state therefore always
                            // expands to the same packs, and the incoming seed appears only in the
                            // log line.
                            List<int> seedBuffer = new List<int>(packChange.Quantity);
                            int originalSeed = packChange.Seed;
                            for (int i = 0; i < packChange.Quantity; i++)
                            {
                                int seed = metaManager.GetCurrentRandom().NextInt();
                                this.AddPack(packChange.PackName, seed);
                                seedBuffer.Add(seed);
                            }
                            string csvSeeds = string.Join(", ", seedBuffer.Select(seed => seed.ToString()).ToArray());
                            FCoreUtil.Log("Pack {0}.{1} expanded to the following seeds: {2}", packChange.PackName, originalSeed, csvSeeds);
                        }
						break;
					case MetaChangeVerb.Lose:
                        // With Seed 42 and Quantity 3, the pack with seed 42 is removed if it
                        // exists, and then up to 2 more packs of that name are removed in list
                        // order. When fewer packs are owned, the loop stops removing and no error
                        // is raised.
                        int quantity = packChange.Quantity;
                        // Default behavior: find pack with given seed and lose it.  Else lose pack(s) without regard to seed(s).
                        // Seed of zero means transferring in (need to create) - in that case, skip this explicit search.
                        if (packChange.Seed > 0)
                        {
                            // Try to find packs with the exact specified seed first.
                            FPlayerPack match = Packs.Where(x => x.Name == packChange.PackName && x.Seed == packChange.Seed).FirstOrDefault();
                            if (match != null)
                            {
                                RemovePack(match);
                                quantity--;
                            }
                        }
                        // Otherwise lose packs with matching name, regardless of seed
                        List<FPlayerPack> remainingMatches = Packs.Where(x => x.Name == packChange.PackName).ToList();
                        for (int i = 0; i < quantity; i++)
                        {
                            if (remainingMatches.Count > 0)
                            {
                                FPlayerPack pack = remainingMatches[0];
                                remainingMatches.RemoveAt(0);
                                RemovePack(pack);
                            }
                        }
						break;
					// Other pack verbs are ignored silently, without the warning the other
					// entities log.
					default:
						break;
				}
				break;
			}
			
			case MetaChangeEntity.FusionStation:
			{
				FMetaChangeFusionStation stationChange = (FMetaChangeFusionStation) change;
				// The proto is looked up before the verb switch, so any DBID missing from the
				// fusion manager stops both Earn and EnsureEarn.
				FProtoFusionStation proto = FMeta.FusionManager.GetProtoStation(stationChange.FusionStationDBID);
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a FusionStation, but fusion station DBID {0} does not exist", stationChange.FusionStationDBID);
                            // Return leaves the whole method rather than just the switch. Nothing
                            // follows the switch, so the effect is the same as break.
                            return;
						}

						// Station creation draws from the same random stream as pack seeds.
						// Applying these changes in a different order gives different stations.
						FRandom random = metaManager.GetCurrentRandom();
						FFusionStation newStation = FFusionStation.Create(proto, random);
                        this.AddFusionStation(newStation);
						break;
					}	
					case MetaChangeVerb.EnsureEarn:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a FusionStation, but fusion station DBID {0} does not exist", stationChange.FusionStationDBID);
                            return;
						}

						// EnsureEarn only tops up and never removes. With Quantity 3 and 1 owned,
						// 2 stations are created. With 3 or more owned, none are created.
						int numNeeded = stationChange.Quantity - this.CountFusionStations((int) stationChange.FusionStationDBID);
                        if (numNeeded > 0)
                        {
                            FRandom random = metaManager.GetCurrentRandom();
                            for (int i = 0; i < numNeeded; i++)
                            {
                                FFusionStation newStation = FFusionStation.Create(proto, random);
                                this.AddFusionStation(newStation);
                            }
                        }
						break;
					}
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply FusionStation verb {0}", change.Verb.ToString());
						break;
				}
				break;
			}
			
			case MetaChangeEntity.Feature:
			{
				FMetaChangeFeature featureChange = (FMetaChangeFeature) change;
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
                        // An unknown feature is skipped without a warning.
                        FProtoPlayerFeature feature = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(featureChange.Feature);
                        if (feature != null)
                        {
                            this.UnlockPlayerFeature(feature.Name, feature.LootTable);
                        }
						break;
					}
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply Egg verb {0}", change.Verb.ToString());
						break;
				}
				break;
			}

			case MetaChangeEntity.CraftingStation:
			{
				FMetaChangeCraftingStation stationChange = (FMetaChangeCraftingStation) change;
				FProtoCraftingStation proto = FMeta.CraftingManager.GetProtoCraftingStation(stationChange.CraftingStationDBID);
				switch (change.Verb)
				{
					case MetaChangeVerb.Earn:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a CraftingStation, but crafting station DBID {0} does not exist", stationChange.CraftingStationDBID);
                            return;
						}

						FRandom random = metaManager.GetCurrentRandom();
						FCraftingStation newStation = FCraftingStation.Create(proto, random);
                        this.AddCraftingStation(newStation);
						break;
					}	
					case MetaChangeVerb.EnsureEarn:
					{
						if (proto == null)
						{
                            FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange wants to Earn a CraftingStation, but crafting station DBID {0} does not exist", stationChange.CraftingStationDBID);
                            return;
						}

						// The same top-up rule as fusion stations applies here. The target is
						// Quantity, counted per crafting station DBID.
						int numNeeded = stationChange.Quantity - this.CountCraftingStations((int) stationChange.CraftingStationDBID);
                        if (numNeeded > 0)
                        {
                            FRandom random = metaManager.GetCurrentRandom();
                            for (int i = 0; i < numNeeded; i++)
                            {
                                FCraftingStation newStation = FCraftingStation.Create(proto, random);
                                this.AddCraftingStation(newStation);
                            }
                        }
						break;
					}
					default:
						FCoreUtil.Warning("FPlayerMeta.ApplyComplexMetaChange doesn't know how to apply CraftingStation verb {0}", change.Verb.ToString());
						break;
				}
				break;
			}

			default:
				FCoreUtil.Warning("FMetaChange of type {0} has been passed to ApplyComplexMetaChange with entity {1}, but don't know how to handle it", change.GetType().Name, change.Entity);
				break;
		}
	}

    public void ApplySimpleMetaChanges(List<FMetaChange> changes)
    {
        // Both flags are saved and then restored in finally. An exception part way through a batch
        // still leaves event emission and new-thing recording as they were before the batch
        // started.
        bool prevEmitEvents = mEmitStateChangeEvents;
        bool prevRecordNewThings = mRecordNewThings;
        try
        {
            // Listeners and new-thing tracking stay quiet during a bulk apply, so a batch of
            // changes does not raise one event per change.
            mEmitStateChangeEvents = false;
            mRecordNewThings = false;
            // A null list is treated like an empty one. The flags are still toggled and restored.
            if (changes != null)
            {
                for (int i = 0; i < changes.Count; i++)
                {
                    FMetaChange change = changes[i];
                    ApplySimpleMetaChange(change);
                }
            }
        }
        finally
        {
            mEmitStateChangeEvents = prevEmitEvents;
            mRecordNewThings = prevRecordNewThings;
        }
    }
    
    public void ApplySimpleMetaChange(FMetaChange change)
    {
        // Builds the shared handler table on first use. Later calls only read it.
        MapVerbHandlers();
        Dictionary<MetaChangeVerb, MethodInfo> verbHandlers;
        MethodInfo handler = null;
        if (sVerbHandlers.TryGetValue(change.Entity, out verbHandlers))
        {
            verbHandlers.TryGetValue(change.Verb, out handler);
        }
        if (handler == null)
        {
            FCoreUtil.Warning("FPlayerMeta has been asked to handle Entity={0}, Verb={1}, but no handler method is mapped to do so.", change.Entity, change.Verb);
            return;
        }
        try
        {
            // Reflection wraps any handler exception in TargetInvocationException. It is caught
            // and logged, so one failing change doesn't stop the rest of a batch in
            // ApplySimpleMetaChanges.
            handler.Invoke(this, new object[] { change });
        }
        catch (Exception e)
        {
            string handlerName = handler == null ? "NULL" : handler.Name;
            FCoreUtil.Error("Exception applying change class {0} with LootString '{1}' using method {2}: {3}", change.GetType().Name, change.GetLootString(), handlerName, e.ToString());
        }
    }

    /// <summary>
    /// Return the list of changes that would reconstitute this player if applied to an empty player.
    /// </summary>
    /// <returns></returns>
    public List<FMetaChange> ToChanges()
    {
        // Zero, false, MinValue and None values are left out because an empty player already holds
        // them. Replaying this list on an empty player rebuilds this one.
        List<FMetaChange> changes = new List<FMetaChange>();

        if (this.Gems > 0)
        {
            changes.Add(new FMetaChangeResource(MetaChangeVerb.Add, ResourceType.Gems, Gems));
        }
        
        if (this.Gold > 0)
        {
            changes.Add(new FMetaChangeResource(MetaChangeVerb.Add, ResourceType.Gold, Gold));
        }

        if (this.Ink > 0)
        {
            changes.Add(new FMetaChangeResource(MetaChangeVerb.Add, ResourceType.Ink, Ink));
        }

        // Level and XP are written with Set, so a replay overwrites these values rather than
        // adding to them.
        if (this.PlayerLevel > 0 || this.NextLevelXp > 0)
        {
            changes.Add(new FMetaChangePlayerLevel(MetaChangeVerb.Set, this.PlayerLevel, 0, this.NextLevelXp, 0));
        }

        if (this.FTUEDone)
        {
            changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.FTUEDone));
        }

        if (this.AllowSandboxIAP)
        {
            changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.AllowSandboxIAP));
        }

        if (this.IgnoreDeckLimit)
        {
            changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.IgnoreDeckLimit));
        }

        if (this.HasLootedDarkElfStarterDeck)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedDarkElfStarterDeck));
		}

		if (this.HasLootedWardenStarterDeck)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedWardenStarterDeck));
		}

		if (this.HasLootedCouncilStarterDeck)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedCouncilStarterDeck));
		}

		if (this.HasLootedRandomCraftingGems)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedRandomCraftingGems));
		}

		if (this.HasLootedRandomCraftingInk)
		{
			changes.Add(new FMetaChangeFlag(MetaChangeVerb.Set, PlayerFlags.HasLootedRandomCraftingInk));
		}

		if (this.RewardChestCooldown != null)
		{
			foreach(KeyValuePair<string, DateTime> entry in this.RewardChestCooldown)
			{
                changes.Add(FMetaChangeRewardCooldown.CreateCreate(entry.Key, entry.Value));
			}
		}

        if (this.RewardVideoData != null)
        {
            foreach (KeyValuePair<string, FRewardVideoPlacementData> entry in this.RewardVideoData)
            {
                FRewardVideoPlacementData data = entry.Value;
                changes.Add(FMetaChangeRewardVideo.CreateSet(data.PlacementName, data.CooldownExpiration, data.LastRewardTime, data.LastDayRewardCount));
            }
        }

        // Punch-card data is written only when both dictionaries exist.
        if (this.PunchCardChestLastPunchTime != null && this.PunchCardChestLastPunchLevel != null)
		{
			foreach(KeyValuePair<string, DateTime> entry in this.PunchCardChestLastPunchTime)
			{
                // Every key in the punch-time dictionary must also be in the punch-level
                // dictionary. Otherwise the indexer throws KeyNotFoundException and the whole list
                // fails.
                changes.Add(FMetaChangePunchCard.CreateCreate(entry.Key, entry.Value, this.PunchCardChestLastPunchLevel[entry.Key]));
			}
		}

        if (this.StarterPackExpiration != DateTime.MinValue)
        {
            changes.Add(FMetaChangeStarterPackExpiration.CreateSet(this.StarterPackExpiration));
        }
		
		if (this.GoldTrickleDate != DateTime.MinValue)
		{
			changes.Add(FMetaChangeWinStreakGoldTrickle.CreateSet(this.GoldTrickleDate, false, 0, 0, this.GoldTrickleDailyPayout));
		}
			
		if (this.DuelChestCooldown != DateTime.MinValue)
		{
			changes.Add(FMetaChangeDuelChest.CreateSet(this.DuelChestDBID, this.DuelChestPoints, this.DuelChestCooldown, 0, 0, 0, 0));
		}

        if (this.RandomSeedQueue != null)
        {
            // Seed-queue changes come before the card and pack changes.
            changes.AddRange(this.RandomSeedQueue.ToChanges());
        }
			
		changes.AddRange(FMetaChangeCard.Create(this.mCards));
		changes.AddRange(FMetaChangeCardEarned.Create(this.mCardsEarned));
		changes.AddRange(FMetaChangeShard.Create(this.mShards));
		changes.AddRange(FMetaChangeSeal.Create(this.mSeals));
		changes.AddRange(FMetaChangeEgg.Create(this.mEggs));
		changes.AddRange(FMetaChangePack.Create(this.mPacks));

		changes.AddRange(FMetaChangeLevel.Create("Campaign", this.mCampaignLevels));
		changes.AddRange(FMetaChangeLevel.Create("Challenge", this.mChallengeLevels));

		changes.AddRange(Quests.ToChanges(this));
 
		if (this.UnlockedPlayerFeatures != PlayerFeatures.None)
		{
			changes.Add(new FMetaChangeFeature(MetaChangeVerb.Set, this.UnlockedPlayerFeatures));
		}

		if (this.ForcedFlowProgress != FlowProgress.None)
		{
			changes.Add(new FMetaChangeFlowProgress(MetaChangeVerb.Set, this.ForcedFlowProgress));
		}

		changes.AddRange(FMetaChangeAvatar.CreateUnlocks(this.UnlockedAvatars));

		if (!string.IsNullOrEmpty(CurrentAvatar))
		{
			changes.Add(FMetaChangeAvatar.CreateUpdate(this.CurrentAvatar));
		}

		changes.AddRange(FMetaChangeVanityCrystal.CreateUnlocks(this.UnlockedVanityCrystals));

		changes.AddRange(FMetaChangeFusionStation.CreateAdds(this.OwnedFusionStations));

        changes.AddRange(FMetaChangeCraftingStation.CreateAdds(this.OwnedCraftingStations));

        changes.AddRange(FMetaChangeTaunt.CreateUnlocks(this.UnlockedTaunts));

        changes.AddRange(this.mSimDecks.ToChanges());

        changes.AddRange(FMetaChangeVanityOptionOwned.Create(this.mVanityOptionsOwned));
		changes.AddRange(FMetaChangeVanityOption.Create(this.mVanityOptions));

		if (this.RankedSeasonID > 0 || this.RankedScore > 0)
		{
			changes.Add(FMetaChangeRankedScore.CreateSet(this.RankedSeasonID, this.RankedScore));
		}

        if (this.NewThingCollection != null)
        {
            changes.AddRange(this.NewThingCollection.ToChanges());
        }

        return changes;
    }

    /// <summary>
    /// This is a bit of a hack for the new card game.  Given a list of changes, figure out how many card-add changes
    /// it has and fire a count-incremented event.
    /// </summary>
    /// <param name="changes"></param>
    public void IncrementNumNewCards(List<FMetaChange> changes)
    {
        // This counts FMetaChangeCard entries, not their quantities. One change granting 3 copies
        // counts as 1. Listeners get the Add event before NumNewCardsNotViewed is increased.
        int newCardsInChanges = changes.Count(x => x is FMetaChangeCard);
        FMetaChangeNumNewCards stateChange = new FMetaChangeNumNewCards(MetaChangeVerb.Add, newCardsInChanges);
        this.FireStateChangeEvent(stateChange);
        this.NumNewCardsNotViewed += newCardsInChanges;
    }

    public void ResetNumNewCards()
    {
        this.SetNumNewCards(0);
    }
    public void SetNumNewCards(int num)
    {
        // The event is fired before the field is set, so a listener that reads
        // NumNewCardsNotViewed still sees the old value.
        FMetaChangeNumNewCards stateChange = new FMetaChangeNumNewCards(MetaChangeVerb.Set, num);
        this.FireStateChangeEvent(stateChange);
        this.NumNewCardsNotViewed = num;
    }

    /// <summary>
    /// Applies a random-seed delta to this player meta.  A delta is a set of changes to make.
    /// </summary>
    /// <param name="delta"></param>
    public void ApplyDelta(FMetaCommandDelta delta, FMetaManager metaManager)
    {
        // A null delta is a no-op.
        if (delta == null)
        {
            return;
        }

        // The seed queue is updated first. RandomSeedQueue must be non-null here, unlike in
        // ToChanges, which checks it.
        this.RandomSeedQueue.ApplyDelta(delta);

        if (delta.NewPacks != null && delta.NewPacks.Count > 0)
        {
            for (int i = 0; i < delta.NewPacks.Count; i++)
            {
                this.AddPack(delta.NewPacks[i]);
            }
        }

        // Currency deltas may be negative and are added directly, with no lower bound applied
        // here.
        if (delta.Gold != 0)
        {
            this.Gold += delta.Gold;
        }

        if (delta.Gems != 0)
        {
            this.Gems += delta.Gems;
        }

        if (delta.Ink != 0)
        {
            this.Ink += delta.Ink;
        }

        if (!string.IsNullOrEmpty(delta.PunchCardChestName))
        {
            this.SetLastPunchTimeAndLevel(delta.PunchCardChestName, delta.PunchCardLastPunchTime, delta.PunchCardLastLevel);
        }

        if (!string.IsNullOrEmpty(delta.MealTimeChestName))
        {
            this.SetCooldown(delta.MealTimeChestName, delta.MealTimeCooldown);
        }

        if (delta.StarterPackExpiration != DateTime.MinValue)
        {
            this.SetStarterPackExpiration(delta.StarterPackExpiration);
        }

        FRewardVideoPlacementData rewardVideoData = delta.RewardVideoData;
        if (rewardVideoData != null && !string.IsNullOrEmpty(rewardVideoData.PlacementName))
        {
            SetRewardVideoPlacementData(rewardVideoData.PlacementName, rewardVideoData.CooldownExpiration, rewardVideoData.LastRewardTime, rewardVideoData.LastDayRewardCount);
        }
		
		// Quest times change only when the delta carries a value, so an absent value keeps the
		// current time.
		if( delta.UpdateLastQuestPickTime.HasValue == true )
		{
			this.LastQuestPickTime = delta.UpdateLastQuestPickTime.Value;
		}
		
		if( delta.UpdateLastQuestAbandonTime.HasValue == true )
		{
			this.LastQuestAbandonTime = delta.UpdateLastQuestAbandonTime.Value;
		}

        if (delta.CompletedQuests != null)
        {
            for (int i = 0; i < delta.CompletedQuests.Count; i++)
            {
                // Quests are completed before done quests are cleared and new ones are added, so
                // newly added quests are not affected by RemoveDoneQuests.
                this.Quests.CompleteQuest(this, metaManager, delta.CompletedQuests[i].Name);
            }
        }

		if( delta.OnCooldownQuests != null
			&& delta.OnCooldownQuests.Count > 0 )
		{
			// Only the presence of cooldown quests matters here. Their contents are not read.
			this.Quests.RemoveDoneQuests();
		}

		if (delta.NewQuests != null)
        {
            for (int i = 0; i < delta.NewQuests.Count; i++)
            {
                this.Quests.AddQuest(metaManager, delta.NewQuests[i]);
            }
        }

        if (delta.MetaChanges != null)
        {
            // Generic changes are applied last, with state-change events and new-thing recording
            // suppressed.
            this.ApplySimpleMetaChanges(delta.MetaChanges);
        }
    }
	
	public void SortQuestBySlotOrder()
	{
		this.Quests.SortQuestBySlotOrder();
	}

    /// <summary>
    /// Check if any quest needs the specified UI page to clear its Viewed counter.
    /// </summary>
    public bool HasUIViewedQuest(string pageName)
    {
        // A player with no quest list never needs a page view.
        if (this.Quests == null)
        {
            return false;
        }

        // Any quest that has the one we're checking about will return true
        for (int i = 0; i < this.Quests.Count; i++)
        {
            if (this.Quests[i].HasUIViewedRequirement(pageName))
            {
                return true;
            }
        }

        // No quest match was found, so return false
        return false;
    }

    #endregion
    #region Persistence
	
    public void Save(bool notify = true)
    {
        // Persistence is marked even when notify is false. notify only controls
        // StateModifiedEvent.
        this.MarkForPersist();
        if (notify && this.StateModifiedEvent != null)
        {
            this.StateModifiedEvent();
        }
    }

    public void MarkForPersist()
    {
    	NeedsPersist = true;
    }

    /// <summary>
    /// Mark this player so that the persistence system doesn't check if it NeedsPersist.  Later, players that have
    /// actual changes may be marked for persist again.  This method is used when the player and external database
    /// tables have the same information, and we don't need to keep them in sync any longer.
    /// </summary>
    public void MarkPersisted()
    {
        NeedsPersist = false;
    }

    #endregion
    #region State Change Events

    public void EnableStateChangeEvents(bool allow)
    {
        this.mEmitStateChangeEvents = allow;
    }

    public void FireStateChangeEvent(FMetaChange change)
    {
        // The single listener only fires while emission is enabled. Recorders receive every change
        // regardless of that flag.
        if (this.mEmitStateChangeEvents && this.bm != null)
        {
            this.bm(change);
        }

        foreach (List<FMetaChange> recorder in this.mStateChangeRecorders)
        {
            recorder.Add(change);
        }
    }

    public static Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> GetVerbHandlers()
    {
        MapVerbHandlers();
        return sVerbHandlers;
    }
    protected static void MapVerbHandlers()
    {
        // The table is static and shared by every player, and is built once per process.
        if (sVerbHandlers == null)
        {
            lock (sVerbHandlersLock)
            {
                sVerbHandlers = new Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>>();
                // Only public instance methods are scanned. A method carrying several
                // ChangeVerbHandler attributes is registered once per attribute.
                foreach (MethodInfo info in typeof(FPlayerMeta).GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    object[] attrs = info.GetCustomAttributes(typeof(ChangeVerbHandlerAttribute), false);
                    for (int i = 0; i < attrs.Length; i++)
                    {
                        ParameterInfo[] parameters = info.GetParameters();
                        // Any parameter count other than one is skipped, not only zero.
                        if (parameters.Length != 1)
                        {
                            FCoreUtil.Warning("FPlayerMeta.{0} has no parameters (should have one FMetaChange derivative parameter).", info.Name);
                            continue;
                        }

                        Type paramType = parameters[0].ParameterType;
                        // The parameter's declared type decides the entity. The attribute supplies
                        // only the verb.
                        MetaChangeEntity? entityValue = FMetaChange.GetEntityByType(paramType);
                        if (!entityValue.HasValue)
                        {
                            FCoreUtil.Warning("FPlayerMeta.{0}'s first parameter is not mapped by FMetaChange (type is {1}).", info.Name, paramType.Name);
                            continue;
                        }

                        MetaChangeEntity entity = entityValue.Value;
                        Dictionary<MetaChangeVerb, MethodInfo> verbHandlers;
                        if (!sVerbHandlers.TryGetValue(entity, out verbHandlers))
                        {
                            verbHandlers = new Dictionary<MetaChangeVerb, MethodInfo>();
                            sVerbHandlers.Add(entity, verbHandlers);
                        }

                        ChangeVerbHandlerAttribute attr = attrs[i] as ChangeVerbHandlerAttribute;
                        MetaChangeVerb verb = attr.Verb;
                        // The first method found keeps the slot. GetMethods returns methods in no
                        // guaranteed order, so between two claimants either one may win.
                        if (verbHandlers.ContainsKey(verb))
                        {
                            FCoreUtil.Warning("FPlayerMeta.{0} claims to handle Entity={1}, Verb={2}, but so does FPlayerMeta.{3}.", info.Name, entity, verb, verbHandlers[verb].Name);
                            continue;
                        }
                        verbHandlers.Add(attr.Verb, info);
                    }
                }
            }
        }
    }

    public void SetStateChangeHandler(Action<FMetaChange> changeHandler)
    {
        // Clearing first means this replaces any earlier handler rather than adding to it. Passing
        // null removes the listener.
        this.bm = null;
        this.bm += changeHandler;
    }

    #endregion
}
