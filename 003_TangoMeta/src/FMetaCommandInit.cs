/*
 * Runs the login-time initialization command on the master server. It either builds a fresh player
 * state or repairs and migrates a loaded one, then returns an init result with the new-player
 * flag, the current UTC time, queued messages and store prices. ExecuteInternal drives the flow:
 * new players go through CreateAndSetUpNewState, while existing players go through
 * CheckForMigration and then the loot, quest, unlock and ranking checks. Both branches save the
 * player state before the result is built. The selected name and the requested price keys travel
 * in the command's versioned binary form.
 */
using System.Collections.Generic;
using BXPCoreUtil;
using System;
using TangoSim;
using System.Linq;
using TangoMeta;
using TangoMeta.Messages;

public class FMetaCommandInit : FMetaCommand, IMetaCommandLimitQueued
{
	/// <summary>
	/// This is written as the first field. ChildBinRead reads the price list only when the stored
	/// version is at least cItemPricesVersion.
	/// </summary>
	private const uint cCurrentBinaryVersion = 1;

	//-----
	public string SelectedName { get; set; }
	/// <summary>
	/// This step is stamped on new players in CreateAndSetUpNewState and on existing players after
	/// the compensation check. An account below step 2 therefore gets the compensation once and not
	/// on later logins.
	/// </summary>
	public static ulong cCurrentMigrationStep = 2;
	private const uint cItemPricesVersion = 1;
	private const ulong cVanityAnalyticsStep = 1;
	private const ulong cCompensation20180310Step = 2;
	/// <summary>
	/// These are the price keys the client asks for. Only a non-empty list makes the command fetch
	/// store prices.
	/// </summary>
	public List<string> ItemPricesToReturn { get; set; }

	//-----
	public FMetaCommandInit()
	{
	}

	public FMetaCommandInit( string selectedName )
	{
		SelectedName = selectedName;
	}

	//-----
	public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }


	protected override AwardProvider GetAwardProvider()
	{
		return AwardProvider.Init;
	}

	protected override bool PermitNoAwardables()
	{
		return true;
	}

	public override bool IgnoreUtcNow()
	{
		return true;
	}


	public override bool EnableDelta()
	{
		return false;
	}


	public override bool RequiresPlayerState()
	{
		return false;
	}


	public override bool IgnoresConcernLevel()
	{
		return true;
	}


	public int GetLimit()
	{
		// Init double queue may be problematic if they log in before Init is processed are waiting for us to increment between login and join.
		// Switched back to 1 queue. May need to overadvance random seed queue if this happens.

		return 1;
	}

	//-----
	protected override FMetaCommandResult ExecuteInternal()
	{
		var metaManager = GetMetaManager();
		var masterPlatform = metaManager.GetServerPlatformManager();

		// Non-master instances return an Unpredictable result before any award context or player
		// state is touched.
		if( !metaManager.IsMaster )
		{
			return Unpredictable();
		}

		// This stays null for new players, because only the existing-player branch asks the
		// platform for queued messages.
		List<AckedMessageCarrier> queuedMessages = null;

		var awardContext = GetAwardContext();
		// Awards granted during this command are attributed to the Init source, except inside a
		// nested source such as the compensation block below.
		awardContext.PushSource( FAwardSource.CreateGeneric( AwardSource.Init ) );

		var unlockChanges = new List<FMetaChange>();

		FPlayerMeta playerMeta;
		var isNew = false;
		// With no loaded state this is a first login: a new state is built, set up, saved and
		// reported with IsNew true.
		if( !metaManager.HaveLoadedState )
		{
			playerMeta = CreateAndSetUpNewState( metaManager );

			// Load experiment variants and tuned variables for the new player.
			var session = metaManager.GetSession();
			if( session != null )
			{
				var metaDatabase = metaManager.GetMetaDatabase();
				if( metaDatabase != null )
				{
					metaDatabase.LoadExperimentVariants( session.AccountId, playerMeta );
					metaDatabase.LoadServerTunedVariables( playerMeta );
				}
			}

			// initial duel chest creation
			var newDuelChest = FMeta.RewardChestManager.GetDuelChestByDBID( playerMeta.DuelChestDBID );
			if( newDuelChest != null )
			{
				var newDuelChestGDBID = 0ul;
				// A failed GDBID lookup is forced to 0, and the duel chest grant analytics are
				// sent only for a positive GDBID.
				if( !FItemGDBIDHelper.GetGDBID( MetaChangeEntity.DuelChest, playerMeta.DuelChestDBID, out newDuelChestGDBID ) )
				{
					newDuelChestGDBID = 0;
				}
				if( newDuelChestGDBID > 0 )
				{
					AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestGrant( playerMeta.MetaManager, awardContext.TransactionID, newDuelChestGDBID, (uint)newDuelChest.Capacity );
				}
			}

			// A null or empty name keeps whatever name the default state gave.
			if( !string.IsNullOrEmpty( SelectedName ) )
			{
				playerMeta.SetUserName( SelectedName );
			}

			playerMeta.CompleteForcedFlowProgress( FlowProgress.MetaChangesFlow );

			playerMeta.Save( true );
			isNew = true;
		}
		else
		{
			var accountId = metaManager.GetSession().AccountId;

			playerMeta = metaManager.GetPlayerMeta();

			playerMeta.RandomSeedQueue.FillQueue();

			var data = new FMetaRequirementData()
			{
				PlayerMeta = playerMeta,
				PlayerStats = metaManager.GetStatsManager().PlayerStatsReadable
			};

			// Migration runs before the step is raised below, so DoVanityAnalyticsMigration still
			// sees the old step for accounts below 1.
			CheckForMigration( data );

			// This is a one-time compensation for accounts below step 2. They get 3000 gold, plus
			// 500 gems if the platform reports the GemPass pack obtained in the given window; with
			// no platform the gems are skipped. The Compensation source is pushed and popped
			// around the grants so that only these are attributed to it.
			if( playerMeta.MigrationStep < 2 )
			{
				var hadGemPass = masterPlatform != null && masterPlatform.ObtainedPackBetween( 
					accountId, 
					(uint)FMetaProtoPack.IDS.GemPass, 
					new DateTime( 2018, 3, 3 ), 
					new DateTime( 2018, 3, 12 ) );

				FCoreUtil.Log( "Applying changes for 2018-03-10 compensation (hadGemPass={0}) to account {1}", hadGemPass, accountId );

				awardContext.PushSource( FAwardSource.CreateGeneric( AwardSource.Compensation ) );
				playerMeta.EarnGold( 3000 );
				if( hadGemPass )
				{
					playerMeta.EarnGems( 500 );
				}
				awardContext.PopSource();
			}
			if( playerMeta.MigrationStep != cCurrentMigrationStep )
			{
				playerMeta.SetMigrationStep( cCurrentMigrationStep );
			}

			// if deck is empty, give tutorial deck.
			if( playerMeta.Cards == null
				|| playerMeta.Cards.Count == 0 )
			{
				playerMeta.ApplyStartingLootTables();
				playerMeta.SimDecks.Clear();
			}

			// Ensure we keep our buildnumber up to date.
			playerMeta.SetMinBuildNumber( FSim.EffectiveBuildNumber );

			// Ensure newly added FTUE hasn't breaking someone's account.
			if( playerMeta.PlayerLevel < 2 )
			{
				var protoLevel2 = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel( 2 );
				if( protoLevel2 != null )
				{
					if( playerMeta.PlayerXpToNextLevel <= 0 )
					{
						playerMeta.EarnPlayerXp( 5, metaManager );
						playerMeta.SetFlags( PlayerFlags.FTUEDone );
					}
				}
			}

			// Ensure startup starter loot.
			playerMeta.EnsureStartingLoot( metaManager );

			// Level-up loot.
			playerMeta.EnsurePlayerLevelLoot( metaManager );

			// Campaign loot.
			playerMeta.EnsureFactionCampaignLoot( metaManager );

			// initial duel chest creation (for older users)
			var duelChestWasZero = ( playerMeta.DuelChestDBID <= 0 );
			playerMeta.EnsureDuelChest();
			if( duelChestWasZero )
			{
				var duelChest = FMeta.RewardChestManager.GetDuelChestByDBID( playerMeta.DuelChestDBID );
				if( duelChest != null )
				{
					var duelChestGDBID = 0ul;
					if( !FItemGDBIDHelper.GetGDBID( MetaChangeEntity.DuelChest, playerMeta.DuelChestDBID, out duelChestGDBID ) )
					{
						duelChestGDBID = 0;
					}
					if( duelChestGDBID > 0 )
					{
						AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestGrant( playerMeta.MetaManager, awardContext.TransactionID, duelChestGDBID, (uint)duelChest.Capacity );
					}
				}
			}

			playerMeta.Quests.PickQuest( metaManager );

			//Check progress for new daily quests, but not Story quests
			playerMeta.Quests.ValidateQuestProgress( metaManager.GetStatsManager() );

			// Quest progress and unlocks are evaluated against the same requirement data that the
			// migration used.
			playerMeta.Quests.CheckProgress( data );

			FMeta.CheckUnlocks( data );

			// UR # 497964 - Give player all detention campaign loot.
			if( playerMeta.IsPlayerFeatureUnlocked( PlayerFeatures.DetentionCampaign )
				&& !playerMeta.IsPlayerFeatureUnlocked( PlayerFeatures.DetentionCampaignUpdated ) )
			{
				var detentionCampaignPack = FMetaProtoPackManager.GetProtoPack( (uint)FMetaProtoPack.IDS.DetentionCampaign );
				if( detentionCampaignPack != null )
				{
					var detentionCampaignPackLoot = detentionCampaignPack.GetLootTable( metaManager );
					if( detentionCampaignPackLoot != null )
					{
						playerMeta.RollAndApplyLootTable( detentionCampaignPackLoot, metaManager, null );
						playerMeta.AddPack( (uint)FMetaProtoPack.IDS.NewPlayerGift, FRandom.Generic.NextInt() );
						playerMeta.AddPack( (uint)FMetaProtoPack.IDS.DetentionCampaignEgg, FRandom.Generic.NextInt() );
					}
				}
			}
			if( masterPlatform != null )
			{
				// rank migration.
				if( FMeta.IsChampionRank( playerMeta.RankedScore ) )
				{
					var finalRank = masterPlatform.GetChampionRank( accountId, playerMeta.RankedSeasonID );
					playerMeta.EarnRankedScore( finalRank, 0, playerMeta.RankedSeasonID, 0 );
				}

				if( metaManager.IsMaster )
				{
					queuedMessages = masterPlatform.GetQueuedMessages( accountId );
				}

				// newRank starts at 0. It is applied only when no season change is reported and
				// the value is non-negative, so a negative value leaves the score as it is.
				var newRank = 0;
				var changedSeason = masterPlatform.CheckForSeasonRollover( out newRank, accountId, playerMeta.PlayerLevel );
				// Don't bother if a reset (creation) has occurred.
				if( !changedSeason
					&& newRank >= 0 )
				{
					playerMeta.SetRankedScore( newRank, playerMeta.RankedSeasonID );
				}
			}

			playerMeta.Save( true );
		}


		// With no platform, or a null or empty key list, currentPrices stays null and the result's
		// StorePrices is set to null.
		Dictionary<string, XsollaLocalPrice> currentPrices = null;
		if( masterPlatform != null
			&& ItemPricesToReturn != null
			&& ItemPricesToReturn.Count > 0 )
		{

			currentPrices = masterPlatform.GetXsollaItemPrices( metaManager.GetSession() );
		}



		// UtcNow is stamped after all state work. PlayerMeta and PlayerStats are not assigned
		// here.
		return new FMetaCommandInitResult()
		{
			IsNew = isNew,
			UtcNow = DateTime.UtcNow,
			Validity = FMetaCommandValidity.Success,
			QueuedMessages = queuedMessages,
			StorePrices = currentPrices
		};
	}

	/// <summary>
	/// Creates, initializes and registers a new player state with the manager, fills in the
	/// defaults, picks the first quest and stamps the current migration step. Because of that step,
	/// the compensation and vanity migrations do not run for this player on a later Init.
	/// </summary>
	public static FPlayerMeta CreateAndSetUpNewState( FMetaManager metaManager )
	{
		var playerMeta = metaManager.CreatePlayerMeta();
		playerMeta.Init();

		// If not, makes a new one and stores it back to the metamanager.
		metaManager.SetPlayerMeta( playerMeta, true );

		// Populate default state.
		playerMeta.PopulateDefaultState();

		// Initial quest picking.
		playerMeta.Quests.PickQuest( metaManager );

		playerMeta.SetMigrationStep( cCurrentMigrationStep );

		return playerMeta;
	}

	/// <summary>
	/// Returns early with no manager or no player. When the player owns no crafting stations it
	/// stops right after the vanity step, so the slot, hatch-time, deck-name and earned-card steps
	/// are skipped as well.
	/// </summary>
	public void CheckForMigration( FMetaRequirementData data )
	{
		var metaManager = GetMetaManager();
		if( metaManager == null )
		{
			return;
		}

		var playerMeta = metaManager.GetPlayerMeta();
		if( playerMeta == null )
		{
			return;
		}

		if( playerMeta.MigrationStep < 1 )
		{
			DoVanityAnalyticsMigration( playerMeta, data );
		}

		// Do in case of people who had old-style bugged crafting stations where one is not done and the other is.		
		if( playerMeta.OwnedCraftingStations == null
			|| playerMeta.OwnedCraftingStations.Count <= 0 )
		{
			return;
		}

		foreach( var ownedCraftingStation in playerMeta.OwnedCraftingStations.Values )
		{
			if( ownedCraftingStation == null
				|| ownedCraftingStation.ProtoCraftingStation == null )
			{
				continue;
			}

			// Quick-reward stations are collected when complete or still crafting, and are never
			// restarted.
			if( ownedCraftingStation.ProtoCraftingStation.QuickReward == true )
			{
				if( ownedCraftingStation.Complete
					|| ownedCraftingStation.IsCrafting )
				{
					var collectContext = GetAwardContext();
					collectContext.PushSource( FAwardSource.CreateGeneric( AwardSource.Crafting ) );
					playerMeta.CollectCrafting( ownedCraftingStation, metaManager, collectContext.TransactionID );
				}
				continue;
			}

			// If done.
			if( ownedCraftingStation.Complete
				&& ownedCraftingStation.RecipeDBID >= 0 )
			{
				// Unwrap everything to avoid not having crafted again.
				var collectContext = GetAwardContext();
				collectContext.PushSource( FAwardSource.CreateGeneric( AwardSource.Crafting ) );
				var result = playerMeta.CollectCrafting( ownedCraftingStation, metaManager, collectContext.TransactionID );

				// Did we get an egg? Put it back in the case.
				if( result != null
					&& result.Count == 1
					&& result[0].Entity == MetaChangeEntity.Egg )
				{
					var egg = FMeta.CraftingManager.GetProtoEggByDBID( ( ( FMetaChangeEgg )( result[0] ) ).DBID );
					if( egg != null )
					{
						var resultContext = GetAwardContext();
						resultContext.PushSource( FAwardSource.CreateGeneric( AwardSource.Crafting ) );
						playerMeta.StartCraftingEgg( ownedCraftingStation.StationGUID, egg, null, ownedCraftingStation.CraftingSlot, resultContext.TransactionID );
					}
				}
			}
		}

		var nextFreeCraftingSlot = 0;
		
		// OrderByDescending is deferred, so each loop below sorts the current values again. The
		// second loop therefore sees the slots assigned by the first.
		var orderedStations = playerMeta.OwnedCraftingStations.Values.OrderByDescending( s => s.CraftingSlot );

		// Migrate existing stations into new slots.
		foreach( var station in orderedStations )
		{
			if( station == null )
			{
				continue;
			}

			// Existing slot is valid.
			if( station.CraftingSlot != -1 )
			{
				nextFreeCraftingSlot++;
				if( nextFreeCraftingSlot == 3 )
				{
					// there are the max number of stations.
					break;
				}
				continue;
			}

			// Cancelled stations shouldn't be moved.
			if( station.State == FCraftingStation.States.Cancelled )
			{
				continue;
			}

			// Set the slot to the first available slot and add the second slot (if any).
			station.CraftingSlot = nextFreeCraftingSlot;

			// The update event carries each moved station's new slot to the client state.
			playerMeta.FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( station ) );
			nextFreeCraftingSlot++;

			if( nextFreeCraftingSlot == 3 )
			{
				// there are the max number of stations.
				break;
			}
		}

		foreach( var station in orderedStations )
		{
			if( station == null )
			{
				continue;
			}

			// Used in the migration of select stations to eggs.
			station.CheckCollectSeed( FRandom.Generic );

			// support reducing duration
			if( station.CraftingSlot >= 0 )
			{
				// With no known egg the limit stays int.MaxValue, so the end time is left alone.
				// Otherwise a remaining time longer than the egg's hatch time is cut down to it.
				var crackedNewDuration = int.MaxValue;
				if( station.EggDBID >= 0 )
				{
					var egg = FMeta.CraftingManager.GetProtoEggByDBID( station.EggDBID );
					if( egg != null )
					{
						crackedNewDuration = egg.HatchTimeInSeconds;
					}
				}

				if( station.GetSecondsRemaining() > crackedNewDuration )
				{
					station.ChangeEndTime( crackedNewDuration );
				}
			}
		}

		// rename empty decks to migrate them.
		if( playerMeta.SimDecks != null
			&& playerMeta.SimDecks.Decks != null )
		{
			foreach( var deck in playerMeta.SimDecks.Decks )
			{
				if( string.IsNullOrEmpty( deck.Name ) )
				{
					// Up to 20 random unsigned numbers are tried as names, and the deck takes the
					// first one no other deck uses. If all 20 collide, the deck stays unnamed.
					for( var i = 0; i < 20; i++ )
					{
						var checkName = FRandom.Generic.NextUInt32().ToString();
						var checkDeck = playerMeta.SimDecks.GetDeck( checkName );
						if( checkDeck == null )
						{
							deck.SetName( checkName );
							break;
						}
					}
				}
			}
		}

		// Add flair-only cards.
		if( playerMeta.CardsEarned == null
			|| playerMeta.CardsEarned.Count <= 0 )
		{
			foreach( var kvp in playerMeta.Cards )
			{
				var card = FSimProtoCardManager.GetProtoCard( kvp.Key );

				if( card == null )
				{
					continue;
				}

				var minQuantity = Math.Min( kvp.Value, card.DeckLimit );
				if( minQuantity > 0 )
				{
					playerMeta.AddCardEarned( card.DBID, minQuantity );
				}
			}
		}
	}

	/// <summary>
	/// For each owned card with a vanity card, this unlocks every vanity option whose requirements
	/// the player already meets. CheckForMigration calls it for accounts below step 1.
	/// </summary>
	protected void DoVanityAnalyticsMigration( FPlayerMeta playerMeta, FMetaRequirementData data )
	{
		if( playerMeta == null )
		{
			return;
		}

		foreach( var kvp in playerMeta.Cards )
		{
			var card = FSimProtoCardManager.GetProtoCard( kvp.Key );
			if( card != null )
			{
				var vanityCard = FMeta.MetaCardManager.GetVanityCard( card );
				if( vanityCard != null
					&& vanityCard.VanityOptions != null )
				{
					foreach( var option in vanityCard.VanityOptions.Values )
					{
						if( option.IsComplete( data ) == true )
						{
							playerMeta.UnlockVanityOptionsOwned( option.DBID );
						}
					}
				}
			}
		}

	}

	/// <summary>
	/// The read order is version, nullable name, then price list. Streams older than
	/// cItemPricesVersion carry no list, so it stays null.
	/// </summary>
	protected override bool ChildBinRead( FBinReader reader )
	{
		uint version = reader.ReadUInt();

		SelectedName = reader.ReadNullableString();

		ItemPricesToReturn = null;
		if( version >= cItemPricesVersion )
		{
			ItemPricesToReturn = reader.ReadStringList( true );
		}

		return true;
	}

	/// <summary>
	/// This always writes the current version, so the list written here is read back by
	/// ChildBinRead.
	/// </summary>
	protected override void ChildBinWrite( FBinWriter writer )
	{
		writer.Write( cCurrentBinaryVersion );

		writer.WriteNullableString( SelectedName );
		writer.Write( ItemPricesToReturn );
	}
}
