/*
 * Applies a finished game's results to the controlling player's meta state. After validating the
 * game-end data, it credits campaign or challenge attempts and wins, increments regular and quest
 * stats, rolls the loot table, updates the duel chest and, for duels, the ranked score.
 * ExecuteInternal does all of this in one pass, sends nearly every stat through
 * IncrementRegularAndQuestStat, and calls the helpers only after loot is applied. Several
 * first-time checks deliberately read a stat before or after its increment, and the player is
 * saved once at the end. The serialized form is a version, the game data, control player, account
 * and season.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using TangoMeta;

public class FMetaCommandEndGame : FMetaCommand, IMetaCommandSpitfireInternal {
	public FGameEndData GameEndData { get; set; }
	public int ControlPlayerID { get; set; }
	public ulong PlayerAccountSUID { get; set; }
	public uint CurrentSeasonID { get; set; }

	/// <summary>
	/// True only for the FMetaCommandEndGameTest subclass. HandleDuelChestResults uses it to let
	/// test commands earn duel chest points outside real duels and in practice games.
	/// </summary>
	public bool IsTest {
		get {
			return this is FMetaCommandEndGameTest;
		}
	}

	private const uint cCurrentBinaryVersion = 0;
	/// <summary>
	/// GetRandom creates this lazily, so it stays null until first requested.
	/// </summary>
	protected FRandom mRandom;

	public FMetaCommandEndGame () {
	}

	public override ExecutionStrategy GetExecutionStrategy() {
		return ExecutionStrategy.MasterOnly;
	}

	protected override TangoMeta.AwardProvider GetAwardProvider () {
		return TangoMeta.AwardProvider.PostGameAward;
	}

	protected override bool PermitNoAwardables () {
		return true;
	}

	/// <summary>
	/// A missing game-end data object or control player returns MissingParameters before any player
	/// state is touched. Otherwise every path ends in Success after a single Save.
	/// </summary>
	protected override FMetaCommandResult ExecuteInternal() {
		FMetaManager metaManager = GetMetaManager();

		FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
		TangoMeta.FStatsManager statsManager = metaManager.GetStatsManager();
		TangoMeta.IPlayerStats statsReadable = statsManager.PlayerStatsReadable;
		TangoMeta.FAwardContext awardContext = GetAwardContext();

		if( GameEndData == null ) {
			return Result( FMetaCommandValidity.MissingParameters, "GameEndData is null" );
		}

		FGameEndPlayerData playerEndData;
		// The control player must appear in the game's player map. Its entry supplies the outcome,
		// faction, damage, cards and loot table used below.
		if( !GameEndData.Players.TryGetValue( ControlPlayerID, out playerEndData ) ) {
			return new FMetaCommandResult(
				FMetaCommandValidity.MissingParameters,
				string.Format( "Control player ID [{0}] not found in the game results", ControlPlayerID )
			);
		}

		// Initialize the awardContext with AwardSources.
		awardContext.SetGameStateID( GameEndData.GameStateID );
		awardContext.PushSource( TangoMeta.FAwardSource.CreateForGame( GameEndData.GameStateID ) );

		// Decide what rewards to give out.
		OverStates playerGameResult = playerEndData.OverState;
		TangoMeta.FMetaLootTable lootTable;

		// logAttempt is set only when a campaign or challenge level record was found and its
		// Attempts bumped. The win branch reuses it to bump Wins on that same record.
		bool logAttempt = false;
		FLevelInfo playedLevelInfo = null;
		string playedLevelListType = null;
		string playedLevelListName = null;

		string lootTableName = playerEndData.LootTable;
		// logStats is passed as the quest flag to IncrementRegularAndQuestStat, so clearing it
		// suppresses only the quest-side stat while any named regular stat is still incremented.
		// The few calls that pass true instead always record their quest stat.
		bool logStats = true;

		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiFriendly ) {
			// Friendly multiplayer games don't use loot tables, and don't log stats.
			lootTableName = string.Empty;
			logStats = false;
		}
		if( GameEndData.PracticeGame ) {
			// Practice games do log stats, but they don't use loot tables.
			lootTableName = string.Empty;
		}

		bool isMapFakePVP = false;
		bool isFTUEMap = false;
		if( FCoreUtil.Valid( GameEndData.MapName ) ) {
			// The first-time flow is marked done only on a win of the configured map. Losses leave
			// it unchanged, and nothing here ever clears it.
			if( GameEndData.MapName == TangoMeta.FMeta.GameVariables.FTUEDoneAfterMapName && playerGameResult == OverStates.Win ) {
				playerMeta.FTUEDone = true;
			}

			// Any map name with this prefix counts as fake PVP and is treated like a duel for PVP
			// stats and duel chests, even when its suffix does not parse as a step.
			if( GameEndData.MapName.StartsWith( "MapFakePVP" ) ) {
				isMapFakePVP = true;
				// MapFakePVP001..003 complete FakePVP1..3, the steps the client's CheckForFakePVP picks them by.
				int fakePVPStep;
				// Example: MapFakePVP002 parses to 2, so FakePVP1 is shifted left by 1. The shift
				// relies on the three steps being consecutive flag bits starting at FakePVP1. A
				// suffix outside 1 to 3, or one that is not numeric, completes nothing.
				if( int.TryParse( GameEndData.MapName.Substring( "MapFakePVP".Length ), out fakePVPStep ) && fakePVPStep >= 1 && fakePVPStep <= 3 ) {
					playerMeta.CompleteForcedFlowProgress( (FlowProgress)( (ulong)FlowProgress.FakePVP1 << ( fakePVPStep - 1 ) ) );
				}
			}
		}

		// FTUE maps don't log stats.
		if( FCoreUtil.Valid( GameEndData.MapName ) ) {
			// isFTUEMap later picks the FTUE or NonFTUE key for games played and won, and excludes
			// FTUE maps from the AINonFTUE and HumanNonFTUE wins.
			if( TangoMeta.FMeta.LevelDefManager.IsFTUEMapName( GameEndData.MapName ) ) {
				logStats = false;
				isFTUEMap = true;
			}
		}

		// Record campaign and challenge attempt stats.
		if( FCoreUtil.Valid( GameEndData.MapName ) ) {
			// A campaign name takes precedence over a challenge name. If the level lookup returns
			// null, neither an attempt nor a later win is recorded.
			if( !string.IsNullOrEmpty( GameEndData.CampaignName ) ) {
				playedLevelInfo = playerMeta.GetCampaignLevelInfo( GameEndData.CampaignName, GameEndData.LevelName, GameEndData.Difficulty );
				playedLevelListType = "Campaign";
				playedLevelListName = GameEndData.CampaignName;
			}
			else if( !string.IsNullOrEmpty( GameEndData.ChallengeName ) ) {
				playedLevelInfo = playerMeta.GetChallengeLevelInfo( GameEndData.ChallengeName, GameEndData.LevelName, GameEndData.Difficulty );
				playedLevelListType = "Challenge";
				playedLevelListName = GameEndData.ChallengeName;
			}

			if( playedLevelInfo != null ) {
				playedLevelInfo.Attempts += 1;
				logAttempt = true;
				metaManager.FireMetaChangeEvent( new TangoMeta.FMetaChangeLevel( MetaChangeVerb.Delta, playedLevelListType, playedLevelListName,
					GameEndData.LevelName, GameEndData.Difficulty, "Attempts", 1 ) );
			}
		}

		// Factions Played/FactionsWon: for quests and yargs checks
		if( !string.IsNullOrEmpty( playerEndData.FactionPlayed ) ) {
			// FactionsPlayed and FactionsWon are keyed by faction name, so each faction keeps its
			// own count.
			IncrementRegularAndQuestStat( statsManager, "FactionsPlayed", "QuestFactionsPlayed", playerEndData.FactionPlayed, 1, logStats );
			if( playerGameResult == OverStates.Win ) {
				IncrementRegularAndQuestStat(statsManager, "FactionsWon", "QuestFactionsWon", playerEndData.FactionPlayed, 1, logStats);
			}
		}

		// (Damage done): for quests and yargs checks
		IncrementRegularAndQuestStat( statsManager, "", "QuestDamageDoneAll", playerEndData.DamageDone, true );
		IncrementRegularAndQuestStat(statsManager, "DamageDone", "QuestDamageDone", playerEndData.DamageDone, logStats);
		// Fake PVP maps are grouped with real duels for every PVP-suffixed quest stat below.
		if( isMapFakePVP || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
			IncrementRegularAndQuestStat( statsManager, "", "QuestDamageDonePVP", playerEndData.DamageDone, logStats );
		}

		// (Crystal Damage done): for quests and yargs checks
		IncrementRegularAndQuestStat(statsManager, "CrystalDamageDone", "QuestCrystalDamageDone", playerEndData.CrystalDamageDone, logStats);
		if( isMapFakePVP || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
			IncrementRegularAndQuestStat(statsManager, "", "QuestCrystalDamageDonePVP", playerEndData.CrystalDamageDone, logStats);
		}
		// An empty regular name with true records only the quest "All" total, which counts even in
		// friendly and FTUE games where logStats is false. Damage, hero kills and cards all follow
		// this pattern.
		IncrementRegularAndQuestStat( statsManager, "", "QuestCrystalDamageDoneAll", playerEndData.CrystalDamageDone, true );

		// (HeroesKilled - and was there a "Hero_ killed" quest.
		if( playerEndData.HeroesKilled > 0 ) {
			IncrementRegularAndQuestStat(statsManager, "HeroesKilled", "QuestHeroesKilled", playerEndData.HeroesKilled, logStats);
			IncrementRegularAndQuestStat( statsManager, "", "QuestHeroesKilledAll", playerEndData.HeroesKilled, true );
		}

		// Accumulate the list of cards that are encountered.
		// We start with the known list from the stats and then add any new cards we encounter in this game.
		// Note that this can differ slightly from the list of cards played because it includes cards that were
		// fun to the other player, but not to the local player. Both are useful lists of information.
		List<string> cardsEncountered = statsReadable.CardsEncountered;
		// Null means no card has been encountered yet. Starting from an empty list lets the loop
		// below add this game's cards.
		if( cardsEncountered == null ) {
			cardsEncountered = new List<string>();
		}

		int ThreeAttackHeroCount = 0;
		// Every player's cards feed the encountered list, but only the control player's cards feed
		// the play counts.
		foreach( KeyValuePair<int,FGameEndPlayerData> playerData in GameEndData.Players ) {
			if( playerData.Value.CardsPlayed != null && playerData.Value.CardsPlayed.Count > 0 ) {
				foreach( KeyValuePair<string,int> cardPlayed in playerData.Value.CardsPlayed ) {
					// Checking and then adding to the local list limits each card to one Set call,
					// even when several players played it.
					if( !cardsEncountered.Contains( cardPlayed.Key ) ) {
						statsManager.Set( "CardsEncountered", cardPlayed.Key );
						cardsEncountered.Add( cardPlayed.Key );
					}

					// Only record local player's stats
					if( playerData.Key == ControlPlayerID ) {
						// Record cards played, including base cards.
						// We do this because our quests track both base cards (hero) and variant/upgraded cards.
						// So we need to record a donation for all base and variant cards played.
						IncrementRegularAndQuestStat(statsManager, "CardsPlayed", "QuestCardsPlayed", cardPlayed.Key, (ulong)cardPlayed.Value, logStats);
						if( isMapFakePVP || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
							IncrementRegularAndQuestStat(statsManager, "", "QuestCardsPlayedPVP", cardPlayed.Key, (ulong)cardPlayed.Value, logStats);
						}
						IncrementRegularAndQuestStat( statsManager, "", "QuestCardsPlayedAll", cardPlayed.Key, (ulong)cardPlayed.Value, true );

						// A variant card also credits its base card and any tracked tags of its
						// summoned unit with the same count. For example, a variant played 3 times
						// adds 3 to CardsPlayed under its own name, under its base card's name and
						// under each tracked tag.
						FSimProtoCard pc = TangoSim.FSimProtoCardManager.GetProtoCard( cardPlayed.Key );
						if( pc != null && !pc.GetIsBaseCard() ) {
							FSimProtoCard basePc = TangoSim.FSimProtoCardManager.GetProtoCard( pc.BaseCardID );
							if( basePc != null ) {
								IncrementRegularAndQuestStat(statsManager, "CardsPlayed", "QuestCardsPlayed", basePc.Name, (ulong)cardPlayed.Value, logStats);
								if( isMapFakePVP || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
									IncrementRegularAndQuestStat(statsManager, "", "QuestCardsPlayedPVP", basePc.Name, (ulong)cardPlayed.Value, logStats);
								}
								IncrementRegularAndQuestStat( statsManager, "", "QuestCardsPlayedAll", basePc.Name, (ulong)cardPlayed.Value, true );

								// This counts distinct played card entries with this base ID, not
								// how many times each was played. The total is checked against 15
								// after the loop.
								if( pc.BaseCardID == 2 ) {
									ThreeAttackHeroCount++;
								}
							}

							// For variant cards, also record any tags of thier summoned unit.
							FSimProtoUnit pu = FSimProtoUnitManager.GetProtoUnit( pc.GetSummonProtoUnit() );
							if( pu != null ) {
								foreach( int tagID in pu.Tags ) {
									string tagName = FSimTagManager.GetTagName( tagID );
									// Only tags the quest manager tracks are recorded, so
									// untracked tags never create stat keys.
									if( TangoMeta.FMeta.QuestManager.IsTagTracked( tagName ) ) {
										IncrementRegularAndQuestStat(statsManager, "CardsPlayed", "QuestCardsPlayed", tagName, (ulong)cardPlayed.Value, logStats);
										if( isMapFakePVP || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
											IncrementRegularAndQuestStat(statsManager, "", "QuestCardsPlayedPVP", tagName, (ulong)cardPlayed.Value, logStats);
										}
										IncrementRegularAndQuestStat( statsManager, "", "QuestCardsPlayedAll", tagName, (ulong)cardPlayed.Value, true );
									}
								}
							}
						}
					}
				}
			}
		}

		// Now handle Game Types and Types That Combine Game Types.
		if( isMapFakePVP || GameEndData.PracticeGame || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
			// DuelGameModeNotContinue
			IncrementRegularAndQuestStat( statsManager, "GamesPlayed", "QuestGamesPlayed", "DuelOrPractice", 1, logStats );
		}
		// Fake PVP maps count as Duel, PVP and, outside practice, MatchMadePVP, mirroring the
		// real-duel branch further down.
		if( isMapFakePVP ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Duel", 1, logStats); // DuelGameMode
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "PVP", 1, logStats);
			if( !GameEndData.PracticeGame ) {
				// MatchMakinGamesPlayed
				IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "MatchMadePVP", 1, logStats);
			}
		}
		// The threshold applies to the count gathered in the card loop, to which only the control
		// player's cards contributed.
		if( ThreeAttackHeroCount >= 15 ) {
			// Increment a stat for an achievement
			IncrementRegularAndQuestStat(statsManager, "MiscStats", "QuestMiscStats", "RainingHeroes", 1, logStats);
		}
		// "GamesPlayed-Any" for all games
		IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Any", 1, logStats);

		// "GamesPlayed-FTUE" for intro mission game, else non FTUE
		if( isFTUEMap ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "FTUE", 1, logStats);
		} else {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "NonFTUE", 1, logStats);
		}

		// Check if it has never won map - increment GamesPlayedUntilWin_MapName
		if( GameEndData.MapName != null && ( !statsReadable.GamesWon.ContainsKey( GameEndData.MapName ) || statsReadable.GamesWon[ GameEndData.MapName ] == 0 ) ) {
			// The condition reads GamesWon before this game's win is added below, so a game that
			// turns out to be the first win on the map still counts here. Example: no prior wins
			// and a win now adds 1 here, then 1 to GamesWon.
			IncrementRegularAndQuestStat(statsManager, "GamesPlayedUntilWin", "QuestGamesPlayedUntilWin", GameEndData.MapName, 1, logStats);
		}

		// Increment GamesPlayed_MapName for every map
		if( FCoreUtil.Valid( GameEndData.MapName ) ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", GameEndData.MapName, 1, logStats);
		}

		// Games played per game type
		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cSoloStory ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Campaign", 1, logStats);
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Story", 1, logStats);
		}
		// Fake PVP maps are excluded from Battle even when their stats type is solo battle, since
		// they were already counted as Duel and PVP above.
		if( !isMapFakePVP && GameEndData.StatsGameType == TangoMeta.eStatsGameType.cSoloBattle ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Battle", 1, logStats);
		}
		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cSoloChallenge ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Challenge", 1, logStats);
		}
		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiCoop ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Coop", 1, logStats);
		}
		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Duel", 1, logStats);
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "PVP", 1, logStats);
			if( !GameEndData.PracticeGame ) {
				IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "MatchMadePVP", 1, logStats);
			}
		}
		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiArena ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Arena", 1, logStats);
		}
		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiFriendly ) {
			IncrementRegularAndQuestStat(statsManager, "GamesPlayed", "QuestGamesPlayed", "Friendly", 1, logStats);
		}

		// Win handling
		if( playerGameResult == OverStates.Win ) {
			// Wins go to the same level record whose Attempts was bumped, and fire a matching
			// change event.
			if( logAttempt ) {
				playedLevelInfo.Wins += 1;
				metaManager.FireMetaChangeEvent( new TangoMeta.FMetaChangeLevel( MetaChangeVerb.Delta, playedLevelListType, playedLevelListName,
					GameEndData.LevelName, GameEndData.Difficulty, "Wins", 1 ) );
			}

			bool isFirstWinForMap = false;
			if( FCoreUtil.Valid( GameEndData.MapName ) ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", GameEndData.MapName, 1, logStats);
				ulong gamesWon = 0;
				// This is read after the increment above, so a value of 1 means this is the first
				// win counted for the map. QuestFirstWins is then incremented directly, whatever
				// logStats is.
				if( !statsManager.PlayerStatsReadable.QuestGamesWon.TryGetValue( GameEndData.MapName, out gamesWon ) ) {
					gamesWon = 0;
				}
				if( gamesWon == 1 ) {
					isFirstWinForMap = true;
				}
			}
			IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Any", 1, logStats);
			if( isFirstWinForMap ) {
				statsManager.Increment( "QuestFirstWins", "Any", 1 );
			}

			if( isFTUEMap ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "FTUE", 1, logStats);
				if( isFirstWinForMap ) {
					statsManager.Increment( "QuestFirstWins", "FTUE", 1 );
				}
			} else {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "NonFTUE", 1, logStats);
				if( isFirstWinForMap ) {
					statsManager.Increment( "QuestFirstWins", "NonFTUE", 1 );
				}
			}

			if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cSoloStory ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Campaign", 1, logStats);
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Story", 1, logStats);
				if( isFirstWinForMap ) {
					statsManager.Increment( "QuestFirstWins", "Campaign", 1 );
					statsManager.Increment( "QuestFirstWins", "Story", 1 );
				}
			}
			if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cSoloBattle ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Battle", 1, logStats);
				if( isFirstWinForMap ) {
					statsManager.Increment( "QuestFirstWins", "Battle", 1 );
				}
			}
			if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cSoloChallenge ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Challenge", 1, logStats);
				if( isFirstWinForMap ) {
					statsManager.Increment( "QuestFirstWins", "Challenge", 1 );
				}
			}
			if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiCoop ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Coop", 1, logStats);
				if( isFirstWinForMap ) {
					statsManager.Increment( "QuestFirstWins", "Coop", 1 );
				}
			}
			// DuelOrPractice counts practice games of any stats type, as well as fake PVP and duel
			// games.
			if( isMapFakePVP || GameEndData.PracticeGame || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
				// DuelGameModeNotContinue
				IncrementRegularAndQuestStat( statsManager, "GamesWon", "QuestGamesWon", "DuelOrPractice", 1, logStats );
			}
			if( isMapFakePVP || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Duel", 1, logStats); // DuelGameMode
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "PVP", 1, logStats);
				if( isFirstWinForMap ) {
					statsManager.Increment( "QuestFirstWins", "Duel", 1 );
					statsManager.Increment( "QuestFirstWins", "PVP", 1 );
				}
				if( !GameEndData.PracticeGame && playerGameResult == OverStates.Win ) {
					// MatchMakinGamesPlayed
					IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "MatchMadePVP", 1, logStats);
				}

				// Achievement: Record flawless duel victory as a stat
				if( playerEndData.StartingCrystalHitpoints == playerEndData.EndingCrystalHitpoints ) {
					// A win where the player's crystal ends with the hitpoints it started with
					// counts as flawless.
					IncrementRegularAndQuestStat(statsManager, "MiscStats", "QuestMiscStats", "FlawlessDuelVictory", 1, logStats);
				}
			}
			if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiArena ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Arena", 1, logStats);
			}
			if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiFriendly ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Friendly", 1, logStats);
			}
			// Every win is also split by opponent kind, AI or Human, with a NonFTUE variant of
			// each that skips FTUE maps.
			if( GameEndData.AIGame ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "AI", 1, logStats);
				if( !isFTUEMap ) {
					IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "AINonFTUE", 1, logStats);
				}
			} else {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "Human", 1, logStats);
				if( !isFTUEMap ) {
					IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", "HumanNonFTUE", 1, logStats);
				}
			}

			if( !string.IsNullOrEmpty( playerEndData.FactionPlayed ) ) {
				IncrementRegularAndQuestStat(statsManager, "GamesWon", "QuestGamesWon", playerEndData.FactionPlayed, 1, logStats);
				if( isMapFakePVP || GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
					IncrementRegularAndQuestStat(statsManager, "", "QuestGamesWonPVP", playerEndData.FactionPlayed, 1, logStats);
				}
			}

			// Secret boss win statistics
			if( GameEndData.MapName == "MapStoryDetention010" ||
				GameEndData.MapName == "MapChallengeDetention010" ) {
				IncrementRegularAndQuestStat(statsManager, "MiscStats", "QuestMiscStats", "DefeatedWickedpedia", 1, logStats);
			}
		}

		// Generate player info for post game processing
		TangoMeta.FMetaRequirementData rewardRequirements = new TangoMeta.FMetaRequirementData() {
			PlayerMeta = playerMeta,
			PlayerStats = statsManager.PlayerStatsReadable,
		};

		// Capture player state for after-action attribution facts
		UInt64 prevPlayerRank = (UInt64)playerMeta.GetFullPlayerXp();
		int prevPlayerLevel = playerMeta.PlayerLevel;

		// Process the match results

		// - Get any rewards
		List<FMetaChange> resultItems = new List<FMetaChange>();
		List<FMetaChange> rawResultItems = new List<FMetaChange>();
		// Friendly and practice games cleared lootTableName earlier, so they skip loot. A missing
		// table is logged as an error and the game still completes.
		if( !string.IsNullOrEmpty( lootTableName ) ) {
			lootTable = TangoMeta.FMeta.LootTableManager.GetLootTable( lootTableName );
			if( lootTable != null ) {
				// Evaluate fills resultItems with the rolled changes. Recording starts before
				// ApplyMetaChanges and stops after it, so rawResultItems captures what applying
				// them did. Both lists go into the returned result.
				lootTable.Evaluate( rewardRequirements, resultItems, metaManager.GetCurrentRandom() );
				playerMeta.StartRecordingMetaChanges( rawResultItems );
				playerMeta.ApplyMetaChanges( resultItems, metaManager );
				playerMeta.StopRecordingMetaChanges( rawResultItems );
			} else {
				FCoreUtil.Error( "FMetaCommandEndGame.ExecuteInternal -- Did not find loot table: " + lootTableName );
			}
		}

		// Save player state having awarded rewards
		UInt64 newPlayerRank = (UInt64)playerMeta.GetFullPlayerXp();
		int newPlayerLevel = playerMeta.PlayerLevel;

		// Record rewards for postGame attribution facts
		bool playerHadLoot = resultItems.Count > 0;

		// - Add Any Facts For Campaigns, Challenges, etc.
		ProcessCampaignAndChallengeFacts( metaManager, PlayerAccountSUID, GameEndData, playerEndData, playerMeta, statsManager, playerHadLoot, logStats );

		// playerHadLoot was taken before the duel chest and ranked changes are appended to
		// resultItems, so it reflects only the loot roll. Changes appended here reach LootResults
		// in the result.
		HandleDuelChestResults( GameEndData, playerEndData, playerMeta, resultItems, isMapFakePVP );

		HandleWinStreakGoldTrickleResults( GameEndData, playerEndData, playerMeta, resultItems );

		// - Process any ranked play for the game.
		// Only change ranked score for Duel vs PvP users.
		if( GameEndData.StatsGameType == TangoMeta.eStatsGameType.cMultiDuel ) {
			// Pick up some variables we'll want in our process.
			bool isWin = playerGameResult == OverStates.Win;
			// scoreSign carries the win or loss direction separately from the amount passed to
			// EarnRankedScore.
			int scoreSign = isWin ? 1 : -1;
			int scoreChange = TangoMeta.FMeta.GetRankedScoreChange(playerMeta.RankedScore, isWin);

			// Add any streak bonus.
			int winstreakBonus = 0;
			// Only wins earn a streak bonus, and the streak passed in already includes this win.
			if( isWin ) {
				// +1: We only track winstreak while we're in a ranked season.
				winstreakBonus = TangoMeta.FMeta.GetRankedScoreStreakBonus(
					playerMeta.RankedWinStreak + 1, playerMeta.RankedScore, scoreChange );
			}

			// Ensure ranked score isn't being earned past the cap.
			if( playerMeta.RankedScore + scoreChange + winstreakBonus > 2000 ) {
				// The bonus is kept whole and the base change absorbs the cut. Example: score
				// 1990, change 15 and bonus 5 give 2010, so scoreChange becomes 5 and the total of
				// 10 lands on 2000. At 1998 with bonus 5, the base change becomes -3.
				scoreChange = 2000 - playerMeta.RankedScore - winstreakBonus;
			}

			// Apply score.
			playerMeta.EarnRankedScore( scoreChange + winstreakBonus, winstreakBonus, CurrentSeasonID, scoreSign );
			// The same total applied to the player is reported in resultItems, together with the
			// bonus and sign.
			resultItems.Add( new TangoMeta.FMetaChangeRankedScore( MetaChangeVerb.Delta,
				CurrentSeasonID, winstreakBonus, scoreSign, scoreChange + winstreakBonus ) );
		}

		// - Save the results
		playerMeta.Save( true );

		// - Generate and return the result info
		FMetaCommandEndGameResult returnResult = new FMetaCommandEndGameResult() {
			Validity = FMetaCommandValidity.Success,
			PlayerGameEndResult = new FPlayerGameEndResult() {
				GameStateID = GameEndData.GameStateID,
				LootResults = resultItems,
				PlayerDelta = new FMetaCommandDelta() {
					MetaChanges = rawResultItems,
				},
			},
		};
		return returnResult;
	}

	/// <summary>
	/// Adds duel chest points for this game: crystal damage as attack points plus a win bonus, with
	/// both forced to 0 while the chest cooldown is running. It stops without change on any null
	/// argument, a locked feature, a non-duel or practice game (outside test), no chest type, an
	/// unstarted chest, or an unknown or zero-capacity chest. Raw and awarded values go to
	/// analytics separately, and a chest change is written only when some points were awarded.
	/// </summary>
	protected void HandleDuelChestResults( FGameEndData gameEndData, FGameEndPlayerData thisPlayer,
		FPlayerMeta playerMeta, List<FMetaChange> resultItems, bool isFakePVPMap ) {
		if( gameEndData == null ) {
			return;
		}
		if( thisPlayer == null ) {
			return;
		}
		if( playerMeta == null ) {
			return;
		}
		if( resultItems == null ) {
			return;
		}

		// Early-out if mode is locked.
		if( !playerMeta.IsPlayerFeatureUnlocked( TangoMeta.PlayerFeatures.DuelChests ) ) {
			return;
		}

		// Don't involve non-duel instances, except in test.
		if( !this.IsTest ) {
			// Fake PVP maps pass this filter like real duels, but practice games do not.
			if( !isFakePVPMap && gameEndData.StatsGameType != TangoMeta.eStatsGameType.cMultiDuel ) {
				return;
			}
			if( gameEndData.PracticeGame ) {
				return;
			}
		}

		// Early-out if the player doesn't have a chest type.
		if( playerMeta.DuelChestDBID <= 0 ) {
			return;
		}
		// Early-out if the player hasn't started a chest.
		if( playerMeta.DuelChestCooldown == DateTime.MinValue ) {
			return;
		}

		// Get chest information.
		FRewardChestManager rewardChestManager = TangoMeta.FMeta.RewardChestManager;
		if( rewardChestManager == null ) {
			return;
		}
		FDuelChest duelChest = rewardChestManager.GetDuelChestByDBID( playerMeta.DuelChestDBID );
		if( duelChest == null ) {
			return;
		}

		// Capacity only has to be positive. It is reported to analytics, but newPoints is not
		// limited to it here.
		int chestCapacity = duelChest.Capacity;
		if( chestCapacity <= 0 ) {
			return;
		}

		// Add points for the game.
		bool inCooldown = (DateTime.UtcNow < playerMeta.DuelChestCooldown);

		// inCooldown compares the current UTC time with the stored cooldown, and no points are
		// awarded while the cooldown is in the future. Example: 40 points, 12 crystal damage and a
		// win with the fallback bonus of 10, outside cooldown, gives 62. Inside cooldown it stays
		// 40 and nothing is written.
		int newPoints = playerMeta.DuelChestPoints;

		int attackPointsRaw = (int) thisPlayer.CrystalDamageDone;
		int attackPointsAwarded = attackPointsRaw;
		if( inCooldown ) {
			attackPointsAwarded = 0;
		}

		newPoints += attackPointsAwarded;

		// Generate combat damage analytics.
		ulong playerChestDBID = 0;
		// If the chest has no global ID, the ID stays 0 and both analytics facts are skipped, but
		// points are still applied.
		if( !FItemGDBIDHelper.GetGDBID( MetaChangeEntity.DuelChest, playerMeta.DuelChestDBID,
			out playerChestDBID ) ) {
			playerChestDBID = 0;
		}
		if( playerChestDBID > 0 ) {
			TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestPoints(
				playerMeta.MetaManager, gameEndData.GameStateID, TangoMeta.DuelChestPointType.Attacks,
				(uint) attackPointsRaw, inCooldown, (uint) attackPointsAwarded, playerChestDBID,
				(uint) duelChest.Capacity );
		}

		// Find the win bonus.
		int winRaw = 10;
		// When the game variables are loaded, they replace the fallback win bonus of 10.
		if( TangoMeta.FMeta.GameVariables != null ) {
			winRaw = TangoMeta.FMeta.GameVariables.DuelChestWinBonusPoints;
		}
		int winPointsRaw = 0;
		if( thisPlayer.OverState == OverStates.Win ) {
			winPointsRaw = winRaw;
		}

		// Award the win bonus.

		int winPointsAwarded = winPointsRaw;
		if( inCooldown ) {
			winPointsAwarded = 0;
		}

		newPoints += winPointsAwarded;

		// Generate win bonus analytics.
		if( playerChestDBID > 0 ) {
			TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestPoints(
				playerMeta.MetaManager, gameEndData.GameStateID, TangoMeta.DuelChestPointType.Win,
				(uint) winPointsRaw, inCooldown, (uint) winPointsAwarded, playerChestDBID,
				(uint) duelChest.Capacity );
		}

		// Apply chest result.
		if( attackPointsAwarded > 0 || winPointsAwarded > 0 ) {
			int duelChestDBID = duelChest.DBID;
			// Rebuilt from the same ticks with Utc kind, so the stored cooldown keeps its value
			// but is marked as UTC.
			DateTime duelChestCooldown = new DateTime( playerMeta.DuelChestCooldown.Ticks, DateTimeKind.Utc );
			TangoMeta.FMetaChangeDuelChest duelChestChange = playerMeta.SetDuelChest(
				duelChestDBID, newPoints, duelChestCooldown, attackPointsRaw, attackPointsAwarded,
				winPointsRaw, winPointsAwarded );
			resultItems.Add( duelChestChange );
		}
	}

	protected void HandleWinStreakGoldTrickleResults( FGameEndData _gameEndData, FGameEndPlayerData _thisPlayer,
		FPlayerMeta _playerMeta, List<FMetaChange> resultItems ) {
		return;
	}

	/// <summary>
	/// Increments regularStatName under keyName when the name is non-empty, and increments
	/// optionalQuestStatName under keyName only when incrementTheQuestStat is true. Callers pass an
	/// empty regular name to record a quest stat alone, and pass logStats as the flag. A null stats
	/// manager does nothing.
	/// </summary>
	protected void IncrementRegularAndQuestStat( TangoMeta.FStatsManager _statsManager, string regularStatName,
		string optionalQuestStatName, string keyName, ulong amount, bool incrementTheQuestStat ) {
		if( null == _statsManager ) { return; }

		if( !string.IsNullOrEmpty( regularStatName ) ) {
			_statsManager.Increment( regularStatName, keyName, amount );
		}

		if( incrementTheQuestStat ) {
			_statsManager.Increment( optionalQuestStatName, keyName, amount );
		}
	}

	/// <summary>
	/// Unkeyed form of the method above: both stats are plain totals, and the quest stat also
	/// requires a non-empty name.
	/// </summary>
	protected void IncrementRegularAndQuestStat( TangoMeta.FStatsManager _statsManager, string regularStatName,
		string optionalQuestStatName, ulong amount, bool incrementTheQuestStat ) {
		if( null == _statsManager ) { return; }

		if( !string.IsNullOrEmpty( regularStatName ) ) {
			_statsManager.Increment( regularStatName, amount );
		}

		if( incrementTheQuestStat && !string.IsNullOrEmpty( optionalQuestStatName ) ) {
			_statsManager.Increment( optionalQuestStatName, amount );
		}
	}

	/// <summary>
	/// Sends campaign or challenge analytics only when the level definition, its group and its
	/// level set are all found, and otherwise does nothing. Beating a campaign's last level set
	/// also increments LevelGroupFinishCount, keyed by the group DBID as a string.
	/// </summary>
	protected void ProcessCampaignAndChallengeFacts( FMetaManager _mm, UInt64 _accountSUID, FGameEndData _gameEndData,
		FGameEndPlayerData _thisPlayer, FPlayerMeta _playerMeta, TangoMeta.FStatsManager _statsManager,
		bool _playerHadLoot, bool _logQuestStat ) {
		TangoMeta.FMetaProtoLevelDefTuple levelDef = TangoMeta.FMeta.LevelDefManager.GetLevelTuple( _gameEndData.LevelDBID );
		if( null == levelDef ) { return; }

		if( null == levelDef.Group ) { return; }
		if( null == levelDef.LevelSet ) { return; }

		// For Challenges
		if( levelDef.Type == "Challenge" ) {
			TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoChallenge( _mm, _accountSUID, _gameEndData,
				_thisPlayer, _playerMeta, _statsManager, _playerHadLoot );
		}
		// For Campaigns
		else if( levelDef.Type == "Campaign" ) {
			TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCampaignMissionComplete( _mm, _accountSUID, _gameEndData,
				_thisPlayer, _playerMeta, _statsManager, _playerHadLoot );

			// Track this campaign's completion, fire a corresponding "CampaignComplete" fact, and track in our stats.
			if( levelDef.Group.LastLevelSetDBID == levelDef.LevelSet.DBID && _thisPlayer.OverState == OverStates.Win ) {
				// Reached only on a win in the group's last level set, which is when the campaign
				// counts as finished.
				string levelGroupDBIDAsString = levelDef.Group.DBID.ToString();
				Dictionary <string, UInt64> statsLevelGroupFinishCount = _statsManager.PlayerStatsReadable.LevelGroupFinishCount;
				// Checked before the increment below, so the completion fact fires only when the
				// group's count was missing or 0. For example, a first finish sees 0, fires the
				// fact, then the count becomes 1.
				if( !statsLevelGroupFinishCount.ContainsKey( levelGroupDBIDAsString ) || statsLevelGroupFinishCount[ levelGroupDBIDAsString ] == 0 ) {
					// FIRST time this has been beaten!
					TangoMeta.AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCampaignComplete( _mm, _accountSUID, _gameEndData,
						_thisPlayer, _playerMeta, _statsManager, _playerHadLoot );
				}

				_statsManager.Increment( "LevelGroupFinishCount", levelGroupDBIDAsString, 1 );
			}
		}
	}

	protected FMetaCommandResult Success( FGameEndData gameEndData ) {
		return new FMetaCommandEndGameResult() { Validity = FMetaCommandValidity.Success };
	}

	public static void GetMapLootTables( string filename, out Dictionary<string, string> winLootTable, out string loseLootTable ) {
		winLootTable = null;
		loseLootTable = null;
	}

	public static int CalculateScore(bool inWinState, Fix64 gameTime)
	{
		return 0;
	}

	/// <summary>
	/// On the first call, seeds its own generator with one draw from the meta manager's current
	/// random. Later calls return that same instance.
	/// </summary>
	protected FRandom GetRandom() {
		if( mRandom == null ) {
			int seed = GetMetaManager().GetCurrentRandom().NextInt();
			mRandom = new FRandom( seed );
		}
		return mRandom;
	}

	/// <summary>
	/// Reads fields in the order ChildBinWrite writes them, and reads and discards the leading
	/// version uint.
	/// </summary>
	protected override bool ChildBinRead( FBinReader reader ) {
		reader.ReadUInt();
		GameEndData = reader.ReadBinaryObject<FGameEndData>( true );
		ControlPlayerID = reader.ReadInt();
		PlayerAccountSUID = reader.ReadUlong();
		CurrentSeasonID = reader.ReadUInt();
		return true;
	}

	/// <summary>
	/// The field order here is the serialized layout and must stay in step with ChildBinRead.
	/// </summary>
	protected override void ChildBinWrite( FBinWriter writer ) {
		writer.Write( cCurrentBinaryVersion );
		writer.Write( GameEndData, true );
		writer.Write( ControlPlayerID );
		writer.Write( PlayerAccountSUID );
		writer.Write( CurrentSeasonID );
	}
}

/// <summary>
/// Test form of the end-game command. Its serialized form appends a version uint after the base
/// fields, and because IsTest is true for it, duel chest points skip the duel-only filter.
/// </summary>
public class FMetaCommandEndGameTest : FMetaCommandEndGame, IMetaCommandRestricted {
	private const uint cCurrentBinaryVersion = 0;

	public FMetaCommandEndGameTest() {
	}

	protected override bool ChildBinRead( FBinReader reader ) {
		base.ChildBinRead( reader );

		// Reads the version this class appends after all base fields, at the same position
		// ChildBinWrite puts it.
		reader.ReadUInt();
		return true;
	}

	protected override void ChildBinWrite( FBinWriter writer ) {
		base.ChildBinWrite( writer );

		writer.Write( cCurrentBinaryVersion );
	}
}
