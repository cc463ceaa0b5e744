using System;
using System.Collections.Generic;
using TangoSim;

namespace TangoMeta
{
	public partial class FPlayerMeta : IBinReadWrite
	{
		public void Init()
		{
			UserName = null;

			Gold = 0;
			Gems = 0;
			Ink = 0;

			Mana = 0;

			Dust = 0;
			RankedScore = 0;
			RankedSeasonID = 0;
			RankedWinStreak = 0;

            PlayerLevel = 0;
            NextLevelXp = 0;

			SessionLevelAttempts = 0;
			SessionWins = 0;
			NumSessions = 0;
			TotalLevelAttempts = 0;
			TotalWins = 0;
			WonLastAttempt = false;

			CurrentLevel = 0; // Level this player is currently on (campaign only)
			LastLevelUpCelebration = 1; // Last level up celebration this user saw
			CurrentArenaLevel = 0;

			SessionStartDateTime = DateTime.UtcNow;
			SessionSavedDateTime = DateTime.UtcNow;
			LastLoginGiftTime = DateTime.UtcNow;

			UnlockedPlayerFeatures = PlayerFeatures.None;
			ForcedFlowProgress = FlowProgress.None;
			CurrentAvatar = FMeta.AvatarManager.GetDefaultAvatarName();

			mSimDecks.Clear();
			mVanityOptionsOwned.Clear();
			mVanityOptions.Clear();
			mCards.Clear();
			mCardsEarned.Clear();
			mShards.Clear();
			mSeals.Clear();
			mPacks.Clear();
			mCampaignLevels.Clear();
            mChallengeLevels.Clear();
            Quests.Clear();

			UnlockedAvatars.Clear();
            UnlockedVanityCrystals.Clear();
            OwnedFusionStations.Clear();
            OwnedCraftingStations.Clear();
            UnlockedTaunts.Clear();

			RewardChestCooldown.Clear();
			RewardVideoData.Clear();

			PunchCardChestLastPunchTime.Clear();
			PunchCardChestLastPunchLevel.Clear();

            StarterPackExpiration = DateTime.MinValue;
            GoldTrickleDate = DateTime.MinValue;
            GoldTrickleDailyPayout = 0;

            DuelChestDBID = -1;
            DuelChestPoints = 0;
            DuelChestCooldown = DateTime.MinValue;
			LastQuestPickTime = DateTime.MinValue;
			LastQuestAbandonTime = DateTime.MinValue;

			NewThingCollection.Clear();
		}

		public void EarnGold(int delta)
		{
			if(delta > 0)
				UpdateGold(delta);
		}

		public bool SpendGold(int delta)
		{
			// Only the sign is checked. The balance is not, so Gold can go negative.
			if(delta > 0)
			{
				UpdateGold(-delta);
				return true;
			}

			return false;
		}

		protected void UpdateGold(int delta)
		{
			// This is the shared path for earning and spending. The sign of delta picks the stats
			// counter, and a zero delta updates no counter but still fires the change record and
			// event.
			Gold += delta;
			
			if(MetaManager != null)
			{
				var statsManager = MetaManager.GetStatsManager();
				if(statsManager != null)
				{
					if(delta > 0)
						statsManager.Increment("LifetimeGoldEarned", (ulong)delta);
					else if(delta < 0)
						statsManager.Increment("LifetimeGoldSpent", (ulong)(-delta));
				}
			}
            FireStateChangeEvent(new FMetaChangeResource(MetaChangeVerb.Update, "Gold", delta));
			if(GoldChangedEvent != null)
				GoldChangedEvent();
		}
		
		public void AddGoldChangedEvent(Action action)
		{
			// Removing before adding keeps a handler from being registered twice when Add is
			// called repeatedly.
			GoldChangedEvent -= action;
			GoldChangedEvent += action;
		}

		public void RemoveGoldChangedEvent(Action action)
		{
			GoldChangedEvent -= action;
		}

		public void AddExperimentVariantChangedEvent(Action action)
		{
			ExperimentVariantsChanged -= action;
			ExperimentVariantsChanged += action;
		}

		public void RemoveExperimentVariantChangedEvent(Action action)
        {
            ExperimentVariantsChanged -= action;
		}

		public void AddServerTunedVariablesChangedEvent(Action action)
        {
            ServerTunedVariablesChanged -= action;
            ServerTunedVariablesChanged += action;
        }

        public void RemoveServerTunedVariablesChangedEvent(Action action)
        {
            ServerTunedVariablesChanged -= action;
		}

        public void AddRankChangedEvent(Action action)
		{
			RankChangedEvent -= action;
			RankChangedEvent += action;
		}

		public void EarnGems(int delta)
		{
			if(delta > 0)
				UpdateGems(delta);
		}

		public bool SpendGems(int delta)
		{
			bool success = false;
			if(delta > 0)
			{
				UpdateGems(-delta);
				success = true;
			}
			return success;
		}

		protected void UpdateGems(int delta)
		{
			Gems += delta;
			
			if(MetaManager != null)
			{
				var statsManager = MetaManager.GetStatsManager();
				if(statsManager != null)
				{
					if(delta > 0)
						statsManager.Increment("LifetimeGemsEarned", (ulong)delta);
					else if(delta < 0)
						statsManager.Increment("LifetimeGemsSpent", (ulong)(-delta));
				}
			}

			FireStateChangeEvent(new FMetaChangeResource(MetaChangeVerb.Update, "Gems", delta));
			if(GemsChangedEvent != null)
				GemsChangedEvent();
		}

		public void EarnInk(int delta)
		{
			if(delta > 0)
				UpdateInk(delta);
		}

		// Only used by the debug command, make sure its easier to see where this is called in all cases
		public void CheatQuestTimers( DateTime? updateLastQuestPickTime = null, DateTime? updateLastQuestAbandonTime = null )
		{
			if( updateLastQuestPickTime != null )
				LastQuestPickTime = (DateTime)updateLastQuestPickTime;
			if( updateLastQuestAbandonTime != null )
				LastQuestAbandonTime = (DateTime)updateLastQuestAbandonTime;

			FireStateChangeEvent( FMetaChangeQuest.CreateUpdateTimersOnly( updateLastQuestPickTime, updateLastQuestAbandonTime ) );
		}

		public bool SpendInk(int delta)
		{
			bool success = false;
			if(delta > 0)
			{
				UpdateInk(-delta);
				success = true;
			}
			return success;
		}

		protected void UpdateInk(int delta)
		{
			Ink += delta;

			if(MetaManager != null)
			{
				var statsManager = MetaManager.GetStatsManager();
				if(statsManager != null)
				{
					if(delta > 0)
						statsManager.Increment("LifetimeInkEarned", (ulong)delta);
					else if(delta < 0)
						statsManager.Increment("LifetimeInkSpent", (ulong)(-delta));
				}
			}

			FireStateChangeEvent(new FMetaChangeResource(MetaChangeVerb.Update, "Ink", delta));

			if(InkChangedEvent != null)
			{
				InkChangedEvent();
			}
		}

		protected void UpdateNextLevelXp(int delta)
		{
			NextLevelXp += delta;
		}
		
		protected void UpdatePlayerLevel(int delta)
		{
			PlayerLevel += delta;
		}

		public void AddGemsChangedEvent(Action action)
		{
			GemsChangedEvent -= action;
			GemsChangedEvent += action;
		}

		public void RemoveGemsChangedEvent(Action action)
		{
			GemsChangedEvent -= action;
		}

		public void AddInkChangedEvent(Action action)
		{
			InkChangedEvent -= action;
			InkChangedEvent += action;
		}

		public void RemoveInkChangedEvent(Action action)
		{
			InkChangedEvent -= action;
		}

		public bool IsAtMaxPlayerLevel()
		{
			// This tests for equality, so a level set above MaxLevel, for example through
			// SetPlayerLevelAndXP or AddResource, does not count as max.
			return PlayerLevel == FMetaProtoPlayerLevelManager.MaxLevel;
		}
		
		public PlayerXpChangedEvent EarnPlayerXp(int delta, FMetaManager metaManager)
		{
			var playerXpChangedEvent = new PlayerXpChangedEvent();
			playerXpChangedEvent.PriorLevel = PlayerLevel;
			playerXpChangedEvent.PriorNextLevelXp = NextLevelXp;
			playerXpChangedEvent.NewLevel = PlayerLevel;
			playerXpChangedEvent.NewNextLevelXp = NextLevelXp;

			// Zero or negative deltas return an event whose prior and new values are equal; no
			// event fires and no unlocks are checked.
			if(delta <= 0)
				return playerXpChangedEvent;
			
			NextLevelXp += delta;

			FMetaProtoPlayerLevel protoPlayerLevel;
			int xpCost;
			// Each pass levels up once, so a large grant can cross several levels. The loop ends
			// when the next level's XpCost is not reached, or when no next level exists. In that
			// case NextLevelXp is zeroed, which discards any XP earned past the last defined
			// level.
			do
			{
				protoPlayerLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel + 1);
				if(protoPlayerLevel != null)
				{
					xpCost = protoPlayerLevel.XpCost;
					if(NextLevelXp >= xpCost)
					{
						// level up
						PlayerLevel += 1;
						// The loot table is rolled before the cost is subtracted, so
						// ApplyPlayerLevelUpdates sees the new PlayerLevel while NextLevelXp still
						// holds the pre-subtraction amount.
						ApplyPlayerLevelUpdates(metaManager);
						NextLevelXp -= xpCost;
					}
					else
					{
						protoPlayerLevel = null;
					}
				}
				else
				{
					NextLevelXp = 0;
				}
			}
			while(protoPlayerLevel != null);

            playerXpChangedEvent.NewLevel = PlayerLevel;
			playerXpChangedEvent.NewNextLevelXp = NextLevelXp;
			
			if(XpChangedEvent != null)
			{
				XpChangedEvent(this, playerXpChangedEvent);
			}

			// Generate a "fake" state change event since player levels are still an "add" in meta, but we really want these converted into "sets".
			FireStateChangeEvent(new FMetaChangePlayerLevel(MetaChangeVerb.Set, PlayerLevel, playerXpChangedEvent.NewLevel - playerXpChangedEvent.PriorLevel, NextLevelXp, delta));

			// Check level-based unlocks:
			IPlayerStats playerStats = null;
			// Without a meta manager, unlocks are checked with null player stats.
			if (metaManager != null)
				playerStats = metaManager.GetStatsManager().PlayerStatsReadable;
			var data = new FMetaRequirementData { PlayerMeta = this, PlayerStats = playerStats };
			FMeta.CheckUnlocks(data);

			return playerXpChangedEvent;
		}
		
		public bool SetPlayerLevel(int level, bool almost, FMetaManager metaManager)
		{
			// The same level is allowed and returns true; only a lower target is refused.
			if(PlayerLevel > level)
			{
				// can't level down
				return false;
			}

			int currentTotalXp = FMetaProtoPlayerLevelManager.GetFullXPNeededForLevel(PlayerLevel);
			int desiredTotalXp = FMetaProtoPlayerLevelManager.GetFullXPNeededForLevel(level);
			// Example: current level needs 100 total, target needs 400, and 30 XP is already
			// banked toward the next level. That gives 400 - 100 - 30 = 270 XP to grant. With
			// almost set it becomes 269, which leaves the player one XP short of the target level.
			int xpTotransform = desiredTotalXp - currentTotalXp - NextLevelXp;
			if(almost)
			{
				xpTotransform -= 1; // give the player a little xp so they still want to play
			}

			// When banked XP already covers the target, xpTotransform is zero or less and nothing
			// is granted, but the method still returns true.
			if (xpTotransform > 0)
			{
				EarnPlayerXp(xpTotransform, metaManager);
			}

			return true;
		}
		
		protected void ApplyPlayerLevelUpdates(FMetaManager metaManager)
		{
			var protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel);
			if(protoLevel != null && !String.IsNullOrEmpty(protoLevel.LootTable))
			{
				var lootTable = FMeta.LootTableManager.GetLootTable(protoLevel.LootTable);
				if(lootTable != null)
				{
					RollAndApplyLootTable(lootTable, metaManager, null);
				}
			}
		}

		// Returns the total amount of xp the player has ever earned. 
		// This includes the empty xp earned at max level.
		public int GetFullPlayerXp()
		{
			int totalXp = 0;
			// Levels with no proto entry add nothing. The cost for level i is the cost paid to
			// reach level i.
			for(int i = 1; i <= PlayerLevel; ++i)
			{
				FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(i);
				if(protoLevel != null)
				{
					totalXp += protoLevel.XpCost;
				}
			}
			totalXp += NextLevelXp;
			return totalXp;
		}

		// Returns the total amount of xp the player needs to go from the prior level to their next level.
		public int GetCurrentLevelXpCost()
		{
			FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel);
			if (protoLevel == null)
				return 0;
			return protoLevel.XpCost;
		}

		// Returns the total amount of xp the player needs to go from the current level to their next level (will be locked at the max level).
		public int GetNextLevelXpCost()
		{
			FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel + 1);
			if (protoLevel == null)
				return 0;
			return protoLevel.XpCost;
		}

		// Returns the amount of xp the player needs to level-up. 
		// At the max-level this will return 0, since the player will have hit the cap the moment they reach the max level
		public int GetPlayerXpToNextLevel()
		{
			FMetaProtoPlayerLevel protoLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(PlayerLevel + 1);
			if(protoLevel == null)
				return 0;
			// This can go negative if NextLevelXp was set past the cost without running the
			// level-up loop.
			return protoLevel.XpCost - NextLevelXp;
		}
		
		public int GetMaxPlayerLevel()
		{
			return FMetaProtoPlayerLevelManager.MaxLevel;
		}

		// SHOULD ONLY BE USED DURING INITIALIZING
		public void SetPlayerLevelAndXP(int level, int nextLevelXp)
		{
			// This bypasses level-up rewards, unlock checks and change records.
			PlayerLevel = level;
			NextLevelXp = nextLevelXp;
		}
		
		// set all flags
		public void SetFlags(PlayerFlags flags)
		{
			// Every flag is overwritten, so any flag absent from the mask is cleared.
			FTUEDone = (flags & PlayerFlags.FTUEDone) != 0;
			AllowSandboxIAP = (flags & PlayerFlags.AllowSandboxIAP) != 0;
			IgnoreDeckLimit = (flags & PlayerFlags.IgnoreDeckLimit) != 0;
			HasLootedDarkElfStarterDeck = (flags & PlayerFlags.HasLootedDarkElfStarterDeck) != 0;
			HasLootedWardenStarterDeck = (flags & PlayerFlags.HasLootedWardenStarterDeck) != 0;
			HasLootedCouncilStarterDeck = (flags & PlayerFlags.HasLootedCouncilStarterDeck) != 0;
            HasLootedRandomCraftingGems = (flags & PlayerFlags.HasLootedRandomCraftingGems) != 0;
            HasLootedRandomCraftingInk = (flags & PlayerFlags.HasLootedRandomCraftingInk) != 0;
        }

		// check a single flag
		public bool IsFlagSet(PlayerFlags flag)
		{
			switch(flag)
			{
				case PlayerFlags.FTUEDone:
					return FTUEDone;
				case PlayerFlags.AllowSandboxIAP:
					return AllowSandboxIAP;
				case PlayerFlags.IgnoreDeckLimit:
					return IgnoreDeckLimit;
				case PlayerFlags.HasLootedDarkElfStarterDeck:
					return HasLootedDarkElfStarterDeck;
				case PlayerFlags.HasLootedWardenStarterDeck:
					return HasLootedWardenStarterDeck;
				case PlayerFlags.HasLootedCouncilStarterDeck:
					return HasLootedCouncilStarterDeck;
                case PlayerFlags.HasLootedRandomCraftingGems:
                    return HasLootedRandomCraftingGems;
                case PlayerFlags.HasLootedRandomCraftingInk:
                    return HasLootedRandomCraftingInk;
                default:
					// Flags with no case here always read as false.
					FCoreUtil.Warning("FPlayerMeta.IsFlagSet - no handler for flag '{0}'", flag.ToString());
					return false;
			}
		}

		// sets a single flag
		public void SetASingleFlag(PlayerFlags flags)
		{
			// Only the two crafting flags are handled; any other value, including a combined mask,
			// is silently ignored.
			switch (flags)
			{
                case PlayerFlags.HasLootedRandomCraftingGems:
                    HasLootedRandomCraftingGems = (flags & PlayerFlags.HasLootedRandomCraftingGems) != 0;
                    break;
                case PlayerFlags.HasLootedRandomCraftingInk:
                    HasLootedRandomCraftingInk = (flags & PlayerFlags.HasLootedRandomCraftingInk) != 0;
                    break;
            }
        }

		// Resources
		public void AddResource(string resource, int quantity)
		{
			switch(resource)
			{
				// These go straight to the Update methods with no sign check, so a negative
				// quantity subtracts. The XP and Level cases change the raw fields with no
				// level-up processing and no change record.
				case "Gold": UpdateGold(quantity); break;
				case "Gems": UpdateGems(quantity); break;
                case "Ink": UpdateInk(quantity); break;
				case "XP": UpdateNextLevelXp(quantity); break;
				case "Level": UpdatePlayerLevel(quantity); break;
				default: FCoreUtil.Log("Unknown resource: '{0}'", resource); break;
			}
        }

		protected void EarnResource(string resource, int quantity, FMetaManager metaManager)
		{
			switch(resource)
			{
				case "Gold": EarnGold(quantity); break;
				case "Gems": EarnGems(quantity); break;
                case "Ink": EarnInk(quantity); break;
				case "XP": EarnPlayerXp(quantity, metaManager); break;
				// A Level reward only raises the level and never lowers it. The target is reached
				// through XP, so the level-up loot tables for each crossed level are rolled.
				case "Level": if(PlayerLevel < quantity) SetPlayerLevel(quantity, false, metaManager); break; // one time only, only go up
				default: FCoreUtil.Log("Unknown resource: '{0}'", resource); break;
			}
		}

		// Returns the count of the passed-in resource
        public int GetResourceCount(string resource)
        {
            switch (resource)
            {
                case "Gold": return Gold;
                case "Gems": return Gems;
                case "Ink": return Ink;
                case "XP": return NextLevelXp;
                case "Level": return PlayerLevel;
				case "SealRarity1":
				case "SealRarity2":
				case "SealRarity3":
				case "SealRarity4":
				// Seal names are passed through unchanged as the key to SealsOwned.
				case "SealRarity5": return SealsOwned(resource);
				default: FCoreUtil.Log("Unknown resource: '{0}'", resource); return 0;
            }
        }

		protected void SpendResource(string resource, int amount)
		{
			switch(resource)
			{
				// The bool results of Spend are ignored, and none of these spends check the
				// current balance first.
				case "Gold": SpendGold(amount); break;
				case "Gems": SpendGems(amount); break;
				case "Ink": SpendInk(amount); break;
				case "SealRarity1":
				case "SealRarity2":
				case "SealRarity3":
				case "SealRarity4":
				case "SealRarity5": RemoveSeal(FMaterialCostHelper.GetSealRarityDBID(resource), amount); break;
				case "XP":
				case "Level": FCoreUtil.Log("Can't spend these at this point: '{0}'", resource); break;
				default: FCoreUtil.Log("Unknown resource: '{0}'", resource); break;
			}
		}

		public List<int> FillRandomSeedQueue()
		{
			List<int> seeds = RandomSeedQueue.FillQueue();
			// Saving only when seeds were produced avoids a write on an empty refill.
			if(seeds.Count > 0)
			{
				Save(true);
			}
			return seeds;
		}

		/// Helper wrapper for adding a card to meta by its sim DBID.
		public TangoMeta.FMetaChangeCard AddCard(int dbid, int quantity = 1)
		{
			var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
			if (cardProto != null)
			{
				return AddCard(cardProto.Name, quantity);
			}

			return null;
		}


// Returns a meta change with the card that was added.
		public FMetaChangeCard AddCard(string cardName, int quantity = 1, bool logResults = false)
        {
			int originalCount = 0;
			// The count is read before the add so the faction progress below can tell how many
			// copies were still under the deck limit.
			mCards.TryGetValue(cardName, out originalCount);

			// Create meta change
			FMetaChangeCard metaChangeCard;

            var cardProto = FSimProtoCardManager.GetProtoCard(cardName);
			if(cardProto == null)
			{
				FCoreUtil.Warning("AddCard - could not find card named '" + cardName + "'");
				return null;
			}
			if(logResults)
				FCoreUtil.Log("AddCard - added {0} cards of '{1}'", quantity, cardName);
				
            // A card already owned produces an Update record with the delta; a new card produces
            // an Add record. Both records are built before the dictionary changes, so a failed
            // create leaves inventory untouched.
            if (mCards.ContainsKey(cardName))
            {
				if(FMetaChangeCard.Create(MetaChangeVerb.Update, cardName, quantity, out metaChangeCard) == false)
				{
					FCoreUtil.Warning("AddCard - failed to create delta meta change for card " + cardName);
					return null;
				}

				mCards[cardName] += quantity;
            }
            else
            {
				if(FMetaChangeCard.Create(MetaChangeVerb.Add, cardName, quantity, out metaChangeCard) == false)
            	{
					FCoreUtil.Warning("AddCard - failed to create create meta change for card " + cardName);
					return null;
            	}

                mCards.Add(cardName, quantity);
            }

			// Update faction progress
			FStatsManager statsManager = null;
			if(MetaManager != null)
			{
				var awardContext = MetaManager.GetAwardContext();
				if(awardContext != null)
				{
					// Example: DeckLimit 3, owned 2, adding 4 registers min(4, 3 - 2) = 1 copy of
					// faction progress.
					if (originalCount < cardProto.DeckLimit)
					{
						// Don't count cards that would just be converted to dust.
						awardContext.RegisterRewardCardProgress(cardProto.FactionID, Math.Min(quantity, cardProto.DeckLimit - originalCount));
					}
				}

				// This assumes GetStatsManager returns non-null whenever MetaManager is set;
				// unlike the currency paths, it is not null-checked here.
				statsManager = MetaManager.GetStatsManager();
				ulong totalCardsEarned = 0;
				if(quantity > 0)
				{
					totalCardsEarned = (ulong)quantity;
					statsManager.Increment("CardsEarned", cardName, totalCardsEarned);
				}
			}

			// Store card DBID in player meta as "card earned".
			AddCardEarned(cardProto.DBID, quantity);
			
			// Check for vanity card unlocks. The FBD Unlock table has boards for multiple copies of the
			// same card, which should facilitate playability in different modes. For now, we're requiring
			// either of those to be maxed before unlocking the vanity card.
			var data = new FMetaRequirementData
			{
				PlayerMeta = this,
				PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null
			};
			FProtoVanityCard vanityCard = TangoMeta.FMeta.MetaCardManager.GetVanityCard(cardProto);
			if (vanityCard != null)
			{
				// Unlock checks run after the inventory count changes, so requirements see the new
				// total.
				foreach (FProtoVanityCardOption vanityOption in vanityCard.VanityOptions.Values)
				{
					if (vanityOption.IsComplete(data))
					{
						UnlockVanityOptionsOwned(vanityOption.DBID);
					}
				}
			}

			// Notify for tutorial and tally stuff?
           	if (mNewCardEvent != null)
				mNewCardEvent(cardProto.DBID, quantity);
			
			
			// Push onto the meta stack
			FireStateChangeEvent(metaChangeCard);

			SetNewThing(NewThingCategory.Inventory, cardProto.GetGDBID(MetaChangeEntity.Card), true);

			// Add to the special rewards list.
			SpecialRewards.Add(metaChangeCard);

			return metaChangeCard;
		}
		
		// Just adds a card to the players inventory. All of the other party actions resulting from
		// awarding a new card (running progression, showing new card panel, etc) will only happen for "non" simple adds.
		public void AddCardSimple(int cardDBID, int quantity = 1 )
		{
			var cardProto = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
			if (cardProto != null)
			{
				AddCardSimple(cardProto.Name, quantity);
			}
		}

		/// <summary>
		/// Unlike AddCard, this skips faction progress, stats, the earned tally, vanity unlocks and
		/// the new-thing marker. It still fires the new-card event, the change record and the
		/// special-rewards entry.
		/// </summary>
		public void AddCardSimple( string cardName, int quantity = 1 )
		{
			var cardProto = FSimProtoCardManager.GetProtoCard(cardName);
			if(cardProto == null)
			{
				FCoreUtil.Log("AddCard - could not find card named '" + cardName + "'");
				return;
			}

			FMetaChangeCard metaChangeCard;
			if(mCards.ContainsKey(cardName))
			{
				if(FMetaChangeCard.Create(MetaChangeVerb.Update, cardName, quantity, out metaChangeCard) == false)
				{
					FCoreUtil.Log("AddCard - failed to create create meta change for card " + cardName);
					return;
				}
				mCards[cardName] += quantity;
			}
			else
			{
				if(FMetaChangeCard.Create(MetaChangeVerb.Add, cardName, quantity, out metaChangeCard) == false)
				{
					FCoreUtil.Log("AddCard - failed to create create meta change for card " + cardName);
					return;
				}
				mCards.Add(cardName, quantity);
			}

			// Notify for tutorial and tally and questing stuff?
			if(mNewCardEvent != null)
				mNewCardEvent(cardProto.DBID, quantity);


			// Push onto the meta stack
			FireStateChangeEvent(metaChangeCard);

			// Add to the special rewards list.
			SpecialRewards.Add(metaChangeCard);
		}

		public void AddNewCardEvent(Action<int, int> d)
		{
			mNewCardEvent -= d;
			mNewCardEvent += d;
		}

		public void RemoveNewCardEvent(Action<int, int> d)
		{
			mNewCardEvent -= d;
		}

		public bool RemoveCard(string cardName, int quantity = -1 )
		{
			int count;
			FMetaChangeCard metaChangeCard;
			if(mCards.TryGetValue(cardName, out count))
			{
				// A quantity of -1 or the exact count removes the whole entry with a Remove
				// record. A smaller quantity produces an Update record with a negative delta. A
				// larger quantity, or a card not owned, returns false with no change.
				if(quantity == -1 || count == quantity)
				{
					if (FMetaChangeCard.Create(MetaChangeVerb.Remove, cardName, 0, out metaChangeCard) == false)
					{
						FCoreUtil.Log("RemoveCard - failed to create remove meta change for card " + cardName);
						return false;
					}
					mCards.Remove(cardName);
				}
				else if(count > quantity)
				{
					if (FMetaChangeCard.Create(MetaChangeVerb.Update, cardName, -quantity, out metaChangeCard) == false)
					{
						FCoreUtil.Log("RemoveCard - failed to create delta meta change for card " + cardName);
						return false;
					}
					mCards[cardName] -= quantity;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
			
			if (mRemoveCardEvent != null)
				mRemoveCardEvent(cardName, quantity);

			FireStateChangeEvent(metaChangeCard);

			return true;
		}

		// for removing using a meta change event, which doesn't actually remove when its not pushed to meta
		public void CallRemoveCardEvent(string cardName, int quantity)
		{
			if (mRemoveCardEvent != null)
				mRemoveCardEvent(cardName, quantity);
		}

		public void AddRemoveCardEvent(Action<string, int> d)
		{
			mRemoveCardEvent -= d;
			mRemoveCardEvent += d;
		}

		public void RemoveRemoveCardEvent(Action<string, int> d)
		{
			mRemoveCardEvent -= d;
		}
		
		public int CardsOwned(string cardName)
		{
			int cardsOwned;
			if(mCards == null || mCards.TryGetValue(cardName, out cardsOwned) == false)
				return 0;
			return cardsOwned;
		}

		public bool GetSlottableCardCount(int factionID, out int total, out int owned)
		{
			total = 0;
			owned = 0;

			var faction = FSimFactionManager.GetFactionByDBID(factionID);
			if (faction == null)
			{
				return false;
			}

			return GetSlottableCardCount(faction, out total, out owned);
		}

		public bool GetSlottableCardCount(FSimFaction faction, out int total, out int owned)
		{
			total = 0;
			owned = 0;

			if (faction == null)
			{
				return false;
			}
			
			// Iterate over all cards in this faction that can be slotted in a deck
			List<FSimProtoCard> cardsInFaction = new List<FSimProtoCard>();
			FSimProtoCardManager.GetProtoCardsByFactionDBID(faction.DBID, true, cardsInFaction);
			for (int i = 0; i < cardsInFaction.Count; ++i)
			{
				// Add to the total the max number that can be placed in a deck
				total += cardsInFaction[i].DeckLimit;
				
				// Add to the owned count the number the play has *not* dusted on the result screen
				int numOwned = CardsOwned(cardsInFaction[i].Name);
				// Copies beyond the deck limit are not counted, so owned never exceeds total.
				if (numOwned > 0)
				{
					// Subtract amount over the deck limit
					if (numOwned > cardsInFaction[i].DeckLimit)
					{
						numOwned = cardsInFaction[i].DeckLimit;
					}
					owned += numOwned;
				}
			}
			return true;
		}

		public List<FSimDeckCardCount> CardsAsSimDeckCardCount()
		{
			List<FSimDeckCardCount> cards = new List<FSimDeckCardCount>(mCards.Count);

			foreach (var card in mCards)
			{
				var simCardCount = new FSimDeckCardCount(card.Key, card.Value);
				cards.Add(simCardCount);
			}

			return cards;
		}

		public int GetCardsEarned(string cardName)
		{
			int cardCount = 0;
			FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(cardName);
			if (protoCard != null)
			{
				cardCount = GetCardsEarned(protoCard.DBID);
			}
			return cardCount;
		}

		public int GetCardsEarned(int cardDBID)
		{
			int cardCount = 0;
			mCardsEarned.TryGetValue(cardDBID, out cardCount);
			return cardCount;
		}

		public void AddCardEarned(int cardDBID, int quantity)
		{
			MetaChangeVerb metaVerb;
            if (mCardsEarned.ContainsKey(cardDBID))
            {
				mCardsEarned[cardDBID] += quantity;
				metaVerb = MetaChangeVerb.Update;
            }
            else
            {
				mCardsEarned.Add(cardDBID, quantity);
				metaVerb = MetaChangeVerb.Add;
            }
			FireStateChangeEvent(new FMetaChangeCardEarned(metaVerb, cardDBID, quantity));
		}

		public void AddShard(string shardName, int quantity = 1)
		{
			MetaChangeVerb metaVerb;
            if (mShards.ContainsKey(shardName))
            {
				mShards[shardName] += quantity;
				metaVerb = MetaChangeVerb.Update;
            }
            else
            {
				mShards.Add(shardName, quantity);
				metaVerb = MetaChangeVerb.Add;
            }

			var proto = FSimProtoCardManager.GetProtoCard(shardName);
			
			// The shard record is sent even when the name has no card proto; only the event needs
			// the DBID.
			FireStateChangeEvent(new FMetaChangeShard(metaVerb, shardName, quantity));
			if (mNewShardEvent != null && proto != null)
				mNewShardEvent(proto.DBID, quantity);
        }
		
		public void AddShard(int dbid, int quantity = 1)
		{
			var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
			if (cardProto == null)
				return;
			
			AddShard(cardProto.Name, quantity);
		}

		public void AddNewShardEvent(Action<int, int> d)
		{
			mNewShardEvent -= d;
			mNewShardEvent += d;
		}

		public void RemoveNewShardEvent(Action<int, int> d)
		{
			mNewShardEvent -= d;
		}

		public bool RemoveShard(string shardName, int quantity = -1)
		{
			MetaChangeVerb metaVerb = MetaChangeVerb.Unknown;
			int count;
			if(mShards.TryGetValue(shardName, out count))
			{
				// The rules match RemoveCard. A full removal with -1 records a delta of +1,
				// because the record uses -quantity.
				if(quantity == -1 || count == quantity)
				{
					metaVerb = MetaChangeVerb.Remove;
					mShards.Remove(shardName);
				}
				else if(count > quantity)
				{
					metaVerb = MetaChangeVerb.Update;
					mShards[shardName] -= quantity;
				}
				else
				{
					return false;
				}

				if(metaVerb != MetaChangeVerb.Unknown)
				{
					FireStateChangeEvent(new FMetaChangeShard(metaVerb, shardName, -quantity));
				}
			}
			else
			{
				return false;
			}
			return true;
		}

		public bool RemoveShard(int dbid, int quantity = -1)
		{
			var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
			if (cardProto == null)
				return false;
			
			return RemoveShard(cardProto.Name, quantity);
		}

		public int AmountCanFuse(FSimProtoCard card)
		{	
			int shardCount = ShardsOwned(card.Name);
				
			// This fallback cost applies only when the rarity is not found.
			int fuseCost = 2000;
			FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
			if(rarity != null)
			{
				fuseCost = rarity.FusionShardsNeeded;
			}
			int cardCount = CardsOwned(card.Name);
			// Returns -1 when the card is already at the deck limit, which callers must tell apart
			// from 0, meaning not enough shards.
			if(cardCount >= card.DeckLimit)
			{
				return -1;
			}
			// Integer division drops the leftover shards; for example, 4500 shards at a cost of
			// 2000 gives 2.
			return shardCount / fuseCost;
		}

		public int ShardsOwned(string shardName)
		{
			int shardCount;
			if(mShards == null || mShards.TryGetValue(shardName, out shardCount) == false)
				return 0;
			return shardCount;
		}

		public int ShardsOwned(int dbid)
		{
			var cardProto = FSimProtoCardManager.GetProtoCardByDBID(dbid);
			if(cardProto == null)
				return 0;
			
			return ShardsOwned(cardProto.Name);
		}
		
		public void AddSeal(int rarityDBID, int convertedCardDBID, int quantity = 1)
		{
			MetaChangeVerb metaVerb;
			if(mSeals.ContainsKey(rarityDBID))
			{
				mSeals[rarityDBID] += quantity;
				metaVerb = MetaChangeVerb.Update;
			}
			else
			{
				mSeals.Add(rarityDBID, quantity);
				metaVerb = MetaChangeVerb.Add;
			}

			var metaChange = new FMetaChangeSeal(metaVerb, rarityDBID, quantity, convertedCardDBID);
			FireStateChangeEvent(metaChange);
			if(mSealChangedEvent != null)
				mSealChangedEvent(rarityDBID, quantity);
			// Seals join the special rewards like cards; shards do not.
			SpecialRewards.Add(metaChange);
		}

        public void CallSealChangedEvent(int rarityDBID, int quantity)
        {
            if (mSealChangedEvent != null)
                mSealChangedEvent(rarityDBID, quantity);
        }

        public bool HasCardsToDust()
        {
			// check to see if the player has any cards to dust.
			foreach(var cardStack in Cards)
			{
				string cardName = cardStack.Key;
				int cardCount = CardsOwned(cardName);

				var cardProto = FSimProtoCardManager.GetProtoCard(cardName);
				// Only copies beyond the deck limit count as dustable.
				if (cardProto != null && cardCount > cardProto.DeckLimit)
				{
					return true;
				}
			}
            return false;
        }
    }
}
