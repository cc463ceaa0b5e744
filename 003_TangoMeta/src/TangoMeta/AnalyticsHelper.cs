/*
 * Builds analytics fact records from game-end results, account changes, decks, crafting, quests
 * and player passes, and hands each one to the shared static Manager through SendEvent. Each
 * builder is a static method that checks its inputs, fills a new transport object field by field,
 * and sends it. When a required input is missing, the builder returns without sending, so no
 * partly filled facts go out. Level-based facts look up the played map through
 * FMeta.LevelDefManager and read the player's stats dictionaries to work out campaign, challenge
 * and first-attempt values. Manager must be assigned before any builder runs, or every event is
 * silently dropped. Any exception inside a builder is logged and then rethrown to the caller.
 */
using System.Collections.Generic;

//
// Fact Tables: The following are the facts we are logging in the system
//

namespace TangoMeta
{
    /// <summary>
    /// Holds no state apart from Manager. Every member is static, so callers use the methods
    /// directly without creating an instance.
    /// </summary>
    public class AnalyticsHelper
    {
        /// <summary>
        /// Shared destination for every fact built here. It is assigned from outside and read on
        /// each send. If it is left null, SendEvent does nothing and facts are lost without any
        /// error.
        /// </summary>
        public static ITangoAnalyticsManager Manager;

        /// <summary>
        /// Single exit point for every builder in this class. It forwards the finished transport to
        /// Manager.SendAnalyticsEvent and skips the send when no manager has been set.
        /// </summary>
        public static void SendEvent(TangoAnalyticsTransportBase transport) {
            if (Manager != null) {
                Manager.SendAnalyticsEvent(transport);
            }
        }

		/// <summary>
		/// Records game-wide facts for a finished match: which map was played and, for maps in the
		/// level definitions, its campaign or challenge grouping. It returns without sending when
		/// the game data is null or the map resolves to no known level.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactSoldeRextate(FGameEndData _gameEndData) {
			try {
				if (_gameEndData == null) {
					return;
				}

                // The game server did not send a level meta id (invalid level id), and so this level is not tracked meta wide by design.
                // This case occurs on development/test maps not part of level defs as well as some Duel behaviors not tied to level defs.
                // We do not want to catch these maps as faults, but we also do not want to track them.

                AnalyticsTransportFactSoldeRextate info = new AnalyticsTransportFactSoldeRextate();
				if (info == null) {
					return;
				}

				string levelDefType;
				string levelDefGroup;
				string levelDefSubGroup;
				string levelDefSubSubGroup;
                // Looks up the proto level from the map name. A null result means the map is not
                // in the level definitions, and control moves to the fallback branch below.
                FMetaProtoLevel protoLevel = FMeta.LevelDefManager.GetProtoLevelFromMapName(_gameEndData.MapName, out levelDefType, out levelDefGroup, out levelDefSubGroup, out levelDefSubSubGroup);
				
				if (protoLevel != null) {
					// The tuple supplies the level's Type, Group and LevelSet. Without a tuple
					// there is nothing to classify, so no fact is sent.
					FMetaProtoLevelDefTuple levelDefTuple = FMeta.LevelDefManager.GetLevelTuple(protoLevel.DBID);
					if (levelDefTuple == null) {
						return;
					}

					// Type is compared as an exact, case-sensitive string. A level whose Type
					// matches neither value leaves both flags false, so the four campaign and
					// challenge ids below are set to null.
					bool isCampaignLevel = (levelDefTuple.Type == "Campaign");
					bool isChallengeLevel = (levelDefTuple.Type == "Challenge");

					// These pieces of the fact depend on which level we are playing. Only campaign and challenge levels are currently tracked.

					if (isCampaignLevel) {
						// Only a positive group id is recorded, so the uint cast only ever sees
						// positive values. A missing group or an id of 0 or below becomes null.
						// For a campaign level, the group is the campaign.
						if (levelDefTuple.Group != null && levelDefTuple.Group.DBID > 0) {
							info.CampaignDBID = (uint)levelDefTuple.Group.DBID;
						} else {
							info.CampaignDBID = null;
						}
						// LevelSetDBID is set here for campaign levels and again in the challenge
						// block. The challenge block's else branch does not touch it, so a
						// campaign value survives to the send.
						if (levelDefTuple.LevelSet != null && levelDefTuple.LevelSet.DBID > 0) {
							info.LevelSetDBID = (uint)levelDefTuple.LevelSet.DBID;
						} else {
							info.LevelSetDBID = null;
						}
						// MissionDBID is the game's own LevelDBID from the end data, not the proto
						// level id. The proto level id goes to GameMapDBID below.
						info.MissionDBID = (uint)_gameEndData.LevelDBID;
					} else {
						info.CampaignDBID = null;
						info.MissionDBID = null;
					}

					// Same pattern as the campaign block, except that the group id is stored as
					// the challenge bucket.
					if (isChallengeLevel) {
						if (levelDefTuple.Group != null && levelDefTuple.Group.DBID > 0) {
							info.ChallengeBucketDBID = (uint)levelDefTuple.Group.DBID;
						} else {
							info.ChallengeBucketDBID = null;
						}
						if (levelDefTuple.LevelSet != null && levelDefTuple.LevelSet.DBID > 0) {
							info.LevelSetDBID = (uint)levelDefTuple.LevelSet.DBID;
						} else {
							info.LevelSetDBID = null;
						}
						info.ChallengeDBID = (uint)_gameEndData.LevelDBID;
					} else {
						info.ChallengeBucketDBID = null;
						info.ChallengeDBID = null;
					}

					// On the level-definition path this comes from the proto level. The fallback
					// branch sets it from a looked-up id instead.
					info.GameMapDBID	= (uint)protoLevel.DBID;

                } else {
					// Fallback for maps outside the level definitions: the map is looked up by
					// name across level types. A result of 0 or below means the map is untracked,
					// and nothing is sent.
					int levelDBID = FMeta.GameVariables.GetLevelDBIDAcrossTypes(_gameEndData.MapName);

					if (levelDBID <= 0) {
						return;
					}

					// Every grouping id is cleared, because a map found only this way has no
					// campaign, challenge or level set to report.
					info.GameMapDBID	= (uint)levelDBID;
					info.LevelSetDBID   = null;
					info.CampaignDBID	= null;
					info.MissionDBID	= null;
					info.ChallengeDBID	= null;
					info.ChallengeBucketDBID = null;
				}

				// These three fields come straight from the end data and are filled on both paths.
				info.GameStateID	= _gameEndData.GameStateID;
                info.GameType		= _gameEndData.StatsGameType;
                info.VersusAI		= _gameEndData.AIGame;

                SendEvent(info);
			} catch (System.Exception ex) {
				// Only the exception message is logged. The bare throw then rethrows the same
				// exception with its stack trace intact, so the caller still sees the failure.
				// Every builder below ends with this log-and-rethrow pattern.
				FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextate threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
        }

		/// <summary>
		/// Sends a challenge-attempt fact for one player at game end. It runs only on the server,
		/// and only when all inputs are present and the played level is a challenge with a positive
		/// bucket id, level set id and level id. Any failed check returns without sending.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoChallenge(FMetaManager _mm, 
				ulong						 _accountSUID,
				FGameEndData                 _gameEndData,
                FGameEndPlayerData           _thisPlayer,
                FPlayerMeta 				 _playerMeta,
                FStatsManager 				 _statsManager,
				bool 						 _playerHadLoot) {
			try {
				if (_mm == null) {
					return;
				}

				// Returns on clients, so this fact is only emitted where the meta manager reports
				// IsServer.
				if (!_mm.IsServer) {
					return;
				}

                if (_gameEndData == null) {
					return;
				}

				if (_thisPlayer == null) {
					return;
				}

                if (_playerMeta == null) {
					return;
				}

				if (_statsManager == null) {
					return;
				}

				// The level id must be positive because it is cast to uint for ChallengeDBID
				// below.
				int levelDBID = _gameEndData.LevelDBID;

				if (levelDBID <= 0) {
					return;
				}

				FMetaProtoLevelDefTuple levelDefTuple = FMeta.LevelDefManager.GetLevelTuple(levelDBID);
				if (levelDefTuple == null) {
					return;
				}

				if (levelDefTuple.Group == null) {
					return;
				}

                if (levelDefTuple.LevelSet == null) {
					return;
				}

				// For a challenge level, the tuple's Group is the challenge bucket. Both the
				// bucket and the level set must have positive ids before they are cast to uint.
				int bucketDBID = levelDefTuple.Group.DBID;
				if (bucketDBID <= 0) {
					return;
				}

                int levelSetDBID = levelDefTuple.LevelSet.DBID;
                if (levelSetDBID <= 0) {
					return;
				}

                // Levels of any other Type, including campaign levels, send nothing from this
                // method.
                bool isChallengeLevel = (levelDefTuple.Type == "Challenge");

				if (!isChallengeLevel) {
					return;
				}

                IPlayerStats playerStats = _statsManager.PlayerStatsReadable;
                if (playerStats == null) {
                    return;
                }

                // Both stats dictionaries are keyed by map name and must exist. A missing entry
                // for the current map is handled below, but a null dictionary stops the send.
                Dictionary<string, ulong> gamesPlayedDictionary = playerStats.GamesPlayed;
				if (gamesPlayedDictionary == null) {
					return;
				}

                Dictionary<string, ulong> gamesPlayedUntilWinDictionary = playerStats.GamesPlayedUntilWin;
				if (gamesPlayedUntilWinDictionary == null) {
					return;
				}
				
				AnalyticsTransportFactTangoChallenge info = new AnalyticsTransportFactTangoChallenge();
				if (info == null) {
					return;
				}

				// AccountSUID comes from the caller's argument. The session token comes from the
				// meta manager's current session.
				info.AccountSUID			= _accountSUID;
				info.SessionToken			= _mm.GetSession().SessionToken;
				info.ChallengeDBID          = (uint)levelDBID;
				info.LevelSetDBID			= (uint)levelSetDBID;
	            info.ChallengeBucketDBID    = (uint)bucketDBID;
				info.GameID					= _gameEndData.GameStateID;
				// IsWinner is true only for OverStates.Win. Every lose, quit or disconnect state
				// reports false.
				info.IsWinner				= (_thisPlayer.OverState == OverStates.Win);
				// A first attempt is reported when the map has no GamesPlayed entry or its count
				// is exactly 1. For example, a count of 1 gives true and a count of 3 gives false.
				info.IsFirstAttempt			= (!gamesPlayedDictionary.ContainsKey(_gameEndData.MapName) || gamesPlayedDictionary[_gameEndData.MapName] == 1);
				// AttemptCount stays 0 when the map has no GamesPlayedUntilWin entry. Otherwise
				// the stored ulong count is narrowed to uint.
				info.AttemptCount			= 0;
				if (gamesPlayedUntilWinDictionary.ContainsKey(_gameEndData.MapName)) {
					info.AttemptCount		= (uint)gamesPlayedUntilWinDictionary[_gameEndData.MapName];
				}
				info.RewardGenerated		= _playerHadLoot;

				if (_mm != null) {
					// TransactionID is filled only when an award context exists. Otherwise the
					// field keeps whatever value the new transport starts with.
					FAwardContext awardContext = _mm.GetAwardContext();
					if (awardContext != null) {
						info.TransactionID     = awardContext.TransactionID;
					}
				}

				// The whole game's length from the end data is stored as the seconds since the
				// challenge started.
				info.TimeFromChallengeStartInSeconds	= _gameEndData.GameTimeInSeconds;

                SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoChallenge threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
		}

		/// <summary>
		/// Sends a campaign-mission result fact for one player. It requires server mode, a
		/// campaign-type level whose group, level and level set ids are all positive, and readable
		/// stats dictionaries. Any missing piece returns without sending.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoCampaignMissionComplete(FMetaManager _mm,
				ulong						 _accountSUID,
				FGameEndData                 _gameEndData,
                FGameEndPlayerData           _thisPlayer,
                FPlayerMeta 				 _playerMeta,
                FStatsManager 				 _statsManager,
				bool 						 _playerHadLoot) {
			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

                if (_gameEndData == null) {
					return;
				}

				// The tuple is looked up from the end data's LevelDBID. The id written to the
				// fact, however, is read back from the tuple's Level below.
				FMetaProtoLevelDefTuple levelDefTuple = FMeta.LevelDefManager.GetLevelTuple(_gameEndData.LevelDBID);
				if (levelDefTuple == null) {
					return;
				}

				if (levelDefTuple.Group == null) {
					return;
				}

                if (levelDefTuple.LevelSet == null) {
					return;
				}

				// For a campaign level, the tuple's Group is the campaign. Its id must be positive
				// because it is cast to uint.
				int campaignDBID = levelDefTuple.Group.DBID;
				if (campaignDBID <= 0) {
					return;
				}

                int levelDBID = levelDefTuple.Level.DBID;
				if (levelDBID <= 0) {
					return;
				}

                int levelSetDBID = levelDefTuple.LevelSet.DBID;
                if (levelSetDBID <= 0) {
					return;
				}

                bool isCampaignLevel = (levelDefTuple.Type == "Campaign");

				if (!isCampaignLevel) {
					return;
				}

                // Stats must be readable, because GamesPlayed and GamesPlayedUntilWin are both
                // needed for the attempt fields.
                IPlayerStats playerStats = _statsManager.PlayerStatsReadable;
                if (playerStats == null) {
                    return;
                }

                Dictionary<string, ulong> gamesPlayedDictionary = playerStats.GamesPlayed;
				if (gamesPlayedDictionary == null) {
					return;
				}

                Dictionary<string, ulong> gamesPlayedUntilWinDictionary = playerStats.GamesPlayedUntilWin;
				if (gamesPlayedUntilWinDictionary == null) {
					return;
				}

                // The mission's position in the campaign comes from asking the campaign group for
                // the index of this level set. It is sent as MissionIndex.
                uint levelIndex = levelDefTuple.Group.GetLevelSetIndex(levelDefTuple.LevelSet.DBID);

				AnalyticsTransportFactTangoCampaignMissionComplete info = new AnalyticsTransportFactTangoCampaignMissionComplete();
				if (info == null) {
					return;
				}

			    info.AccountSUID                = _accountSUID;
				info.SessionToken				= _mm.GetSession().SessionToken;
				info.CampaignDBID				= (uint)campaignDBID;
				info.MissionIndex				= levelIndex;
				info.LevelSetDBID				= (uint)levelSetDBID;
				// GameMapID and MissionDBID carry the same level id.
				info.GameMapID					= (uint)levelDBID;
				info.MissionDBID				= (uint)levelDBID;
				info.GameID						= _gameEndData.GameStateID;
				// The finish-count dictionary is keyed by the campaign id as a decimal string; for
				// example, campaign 42 is looked up as "42". Only the key's presence matters here,
				// not the stored count: a missing key marks the first playthrough.
				info.IsFirstCampaignPlaythrough = !_statsManager.PlayerStatsReadable.LevelGroupFinishCount.ContainsKey(campaignDBID.ToString());
				// Same rule as the challenge fact: a missing map entry, or a count of exactly 1,
				// marks the first attempt.
				info.IsFirstMissionAttempt		= (!gamesPlayedDictionary.ContainsKey(_gameEndData.MapName) || gamesPlayedDictionary[_gameEndData.MapName] == 1);

				// Maps the game's OverStates one to one onto the analytics eOverState. None and
				// any unlisted value both report None.
				switch (_thisPlayer.OverState) {
					case OverStates.Win: {
						info.CampaignMissionResult = eOverState.Win;
						break;
					}
					case OverStates.LoseObjective: {
						info.CampaignMissionResult = eOverState.LoseObjective;
						break;
					}
					case OverStates.LoseDefeat: {
						info.CampaignMissionResult = eOverState.LoseDefeat;
						break;
					}
					case OverStates.Quit: {
						info.CampaignMissionResult = eOverState.Quit;
						break;
					}
					case OverStates.Disconnected: {
						info.CampaignMissionResult = eOverState.Disconnected;
						break;
					}
					case OverStates.None:
					default: {
						info.CampaignMissionResult = eOverState.None;
						break;
					}
				}

				info.AttemptCount			= 0;
				if (gamesPlayedUntilWinDictionary.ContainsKey(_gameEndData.MapName)) {
					info.AttemptCount		= (uint)gamesPlayedUntilWinDictionary[_gameEndData.MapName];
				}
				// RewardGranted echoes the caller's flag about whether the player received loot.
				info.RewardGranted			= _playerHadLoot;

				if (_mm != null) {
					FAwardContext awardContext = _mm.GetAwardContext();
					if (awardContext != null) {
						info.TransactionID     = awardContext.TransactionID;
					}
				}

				info.TimeFromMissionStartInSeconds	= _gameEndData.GameTimeInSeconds;

                SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCampaignMissionComplete threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
		}

		/// <summary>
		/// Sends a campaign-complete fact with first-completion status and the time since the
		/// campaign started. It requires server mode and a campaign-type level, and sends nothing
		/// if any lookup fails.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoCampaignComplete(FMetaManager _mm, 
				ulong						 _accountSUID,
				FGameEndData                 _gameEndData,
                FGameEndPlayerData           _thisPlayer,
                FPlayerMeta 				 _playerMeta,
                FStatsManager 				 _statsManager,
				bool 						 _playerHadLoot) {
			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

                if (_gameEndData == null) {
					return;
				}

				FMetaProtoLevelDefTuple levelDefTuple = FMeta.LevelDefManager.GetLevelTuple(_gameEndData.LevelDBID);
				if (levelDefTuple == null) {
					return;
				}

				if (levelDefTuple.Group == null) {
					return;
				}

                if (levelDefTuple.LevelSet == null) {
					return;
				}

				int campaignDBID = levelDefTuple.Group.DBID;
				// Only a negative campaign id stops this method. An id of 0 passes, whereas the
				// mission method requires a positive id.
				if (campaignDBID < 0) {
					return;
				}

                // Built once because both stats dictionaries below are keyed by this decimal
                // string.
                string campaignDBIDStr = campaignDBID.ToString();

                int levelDBID = levelDefTuple.Level.DBID;
				if (levelDBID < 0) {
					return;
				}
 
                bool isCampaignLevel = (levelDefTuple.Type == "Campaign");

				if (!isCampaignLevel) {
					return;
				}
				
				AnalyticsTransportFactTangoCampaignComplete info = new AnalyticsTransportFactTangoCampaignComplete();
				if (info == null) {
					return;
				}

			    // AccountSUID comes from the caller's argument. The session token comes from the
			    // current session.
			    info.AccountSUID = _accountSUID;
				info.SessionToken = _mm.GetSession().SessionToken;
				info.CampaignDBID = (uint)campaignDBID;
                // A first attempt is reported when the campaign has no finish-count entry or its
                // count is 0 or less; for example, a stored count of 2 gives false. Here the
                // stored value matters, not only the key.
                if (!_statsManager.PlayerStatsReadable.LevelGroupFinishCount.ContainsKey(campaignDBIDStr) || _statsManager.PlayerStatsReadable.LevelGroupFinishCount[campaignDBIDStr] <= 0) {
                    info.IsFirstAttempt = true;
                }
                else {
                    info.IsFirstAttempt = false;
                }
                // The start time is read as UTC ticks. When there is no entry for the campaign, it
                // stays 0.
                long campaignStartTimeInTicksUTC = 0;
                if (_statsManager.PlayerStatsReadable.LevelGroupStartTime.ContainsKey(campaignDBIDStr)) {
                    campaignStartTimeInTicksUTC = (long)_statsManager.PlayerStatsReadable.LevelGroupStartTime[campaignDBIDStr];
                }
                long currentTimeInTicksUTC = System.DateTime.UtcNow.Ticks;

                long timeElapsedTicks = 0;
                // Elapsed time is clamped to 0 when the start is at or after the current clock, so
                // the TimeSpan is never negative.
                if (currentTimeInTicksUTC > campaignStartTimeInTicksUTC) {
                    timeElapsedTicks = currentTimeInTicksUTC - campaignStartTimeInTicksUTC;
                }
                // Ticks are 100-nanosecond units, 10,000,000 per second. For example, a start
                // 900,000,000 ticks before now gives a 90-second duration.
                System.TimeSpan campaignDuration = new System.TimeSpan(timeElapsedTicks);

                // TotalSeconds is fractional, and the cast to uint drops the fraction; for
                // example, 90.7 seconds is stored as 90.
                info.TimeFromCampaignStartInSeconds = (uint)campaignDuration.TotalSeconds;

                SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCampaignComplete threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
		}
		
		/// <summary>
		/// Sends one duel-chest points fact: the point-earning action, the points it earned and
		/// applied, whether a cooldown was active, and the chest's point value. It runs only on the
		/// server, needs a session, and copies every value from the caller.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestPoints(FMetaManager _mm,
				System.Guid						 _gameStateID,
				DuelChestPointType	 _pointEarningAction,
				uint				 _pointValueEarned,
				bool 				 _onCooldown,
				uint 				 _pointValueApplied,
				ulong 				 _chestGDBID,
				uint 				 _chestPointValue		) {
			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}
				
				AnalyticsTransportFactSoldeRextatePlayerDuelChestPoints info = new AnalyticsTransportFactSoldeRextatePlayerDuelChestPoints();
				if (info == null) {
					return;
				}

				// The account id comes from the current session rather than from a parameter. This
				// builder sets no session token.
				info.AccountSUID             		= session.AccountId;
				info.GameStateID						= _gameStateID;
				info.PointEarningAction				= _pointEarningAction;
				info.PointValueEarned				= _pointValueEarned;
				info.OnCooldown						= _onCooldown;
				info.PointValueApplied				= _pointValueApplied;
				info.ChestGDBID						= _chestGDBID;
				info.ChestPointValue				= _chestPointValue;

				 SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestPoints threw exception: {0}. Rethrowing.", ex.Message));
			 	throw;
			}
		}

		/// <summary>
		/// Sends a fact when a duel chest is granted, tying the chest and its point value to a
		/// transaction. It runs only on the server and needs a session.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestGrant(FMetaManager _mm,
				ulong				 _transactionID,
				ulong 				 _chestGDBID,
				uint 				 _chestPointValue		) {
			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}
				
				AnalyticsTransportFactSoldeRextatePlayerDuelChestGrant info = new AnalyticsTransportFactSoldeRextatePlayerDuelChestGrant();
				if (info == null) {
					return;
				}

				info.AccountSUID             		= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.TransactionID					= _transactionID;
				info.ChestGDBID						= _chestGDBID;
				info.ChestPointValue				= _chestPointValue;

				 SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayerDuelChestGrant threw exception: {0}. Rethrowing.", ex.Message));
			 	throw;
			}
		}

        /// <summary>
        /// Sends the per-player game result fact: level, XP and rank before and after the game,
        /// plus match flags. It requires server mode, every reference argument and readable stats.
        /// Pre-game values come from the caller, while ending values are read from the player meta
        /// at call time.
        /// </summary>
        public static void CreateAndSendAnalyticsTransportFactSoldeRextatePlayer(FMetaManager _mm, 
				FPlayerMeta 				 _playerMeta,
				FGameEndData                 _gameEndData,
				FStatsManager 				 _statsManager,
				ulong 						 _deckGUID, 
				FPlayerGameEndResult         _playerResult, 
				int 						 _preGameXP, 
				int 						 _preGamePlayerLevel, 
				int 						 _preGamePlayerRank, 
				int 						 _postGamePlayerRank,
				bool 						 _wasFirstPlayer,
                bool 						 _wasConnectedEndOfGame,
                bool 						 _didWin,
				bool 						 _isBot	) {

			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				if (_gameEndData == null) {
					return;
				}

				if (_statsManager == null) {
					return;
				}

				if (_playerResult == null) {
					return;
				}

				if (_playerMeta == null) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				// Get stats to read the lifetime game count
				IPlayerStats ps = _mm.GetStatsManager().PlayerStatsReadable;
				if (ps == null) {
					return;
				}

				AnalyticsTransportFactSoldeRextatePlayer info = new AnalyticsTransportFactSoldeRextatePlayer();

				if (info == null) {
					return;
				}

				// Both the account id and the session token come from the current session, not
				// from parameters.
				info.SessionToken				= session.SessionToken;
				info.AccountSUID             	= session.AccountId;
				info.GameStateID				= _gameEndData.GameStateID;
				info.GameType					= _gameEndData.StatsGameType;
				// The end data's LevelDBID is cast directly, with none of the level lookup used by
				// the game-wide fact.
				info.GameMapDBID 				= (uint)_gameEndData.LevelDBID;
				info.DeckGUID					= _deckGUID;

				if (_mm != null) {
					FAwardContext awardContext = _mm.GetAwardContext();
					if (awardContext != null) {
						info.TransactionID     = awardContext.TransactionID;
					}
				}

				info.StartingLevel				= (uint)_preGamePlayerLevel;

				// Ending level and XP are read from the player meta when this runs. EarnedXP below
				// only reflects this game if the XP has already been applied by then.
				info.EndingLevel				= (uint)_playerMeta.PlayerLevel;
				info.StartingXP					= (uint)_preGameXP;
				info.EndingXP					= (uint)(_playerMeta.GetFullPlayerXp());
				// Both rank arguments pass through FMeta.GetRank before being cast to uint.
				info.PlayerStartingRank			= (uint)(FMeta.GetRank(_preGamePlayerRank));
				info.PlayerEndingRank 			= (uint)(FMeta.GetRank(_postGamePlayerRank));

				// Guards the unsigned subtraction. For example, a start of 500 and an end of 750
				// gives 250, while an end at or below the start gives 0 instead of a wrapped
				// value.
				if (info.EndingXP > info.StartingXP) {
					info.EarnedXP				= (uint)(info.EndingXP - info.StartingXP);
				} else {
					info.EarnedXP				= 0;
				}

				info.WasConnectedAtEndOfGame	= _wasConnectedEndOfGame;

				info.IsWin						= _didWin;
				info.IsBot						= _isBot;
				info.WasStartingPlayer			= _wasFirstPlayer;
				// A negative crystal id is stored as 0, so the uint cast never sees it.
				info.CrystalDBID				= (uint)(_playerMeta.CurrentVanityCrystalDBID >= 0 ? _playerMeta.CurrentVanityCrystalDBID : 0);

				// The lifetime count is read from the GamesPlayed entry under the key "Any". When
				// there is no such entry, 0 is recorded.
				if (_statsManager.PlayerStatsReadable.GamesPlayed.ContainsKey("Any")) {
					info.LifetimeGameCount = (uint)_statsManager.PlayerStatsReadable.GamesPlayed["Any"];
				}
				else {
					info.LifetimeGameCount = 0;
				}

				SendEvent(info);
			} catch (System.Exception ex) {
                FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactSoldeRextatePlayer threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
        }

		/// <summary>
		/// Records an account creation keyed only by account id. No server or session check is
		/// made.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoAccountCreation(ulong accountSUID) {
			try {
				AnalyticsTransportFactTangoAccountCreation info = new AnalyticsTransportFactTangoAccountCreation();
				if (info == null) {
					return;
				}
                info.AccountSUID = accountSUID;
				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoAccountCreation threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}
		
		/// <summary>
		/// Same shape as the creation fact, recording a registration instead.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoAccountRegistration(ulong accountSUID) {
			try {
				AnalyticsTransportFactTangoAccountRegistration info = new AnalyticsTransportFactTangoAccountRegistration();
				if (info == null) {
					return;
				}
                info.AccountSUID = accountSUID;
				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoAccountRegistration threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a saved account state. A null session token becomes 0, and a null admin user id
		/// becomes a null string; otherwise the Guid's string form is stored.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoAccountStateSave(string savedStateId, ulong accountSUID, System.Guid? adminWebUserId, ulong? sessionToken) {
			try {
				AnalyticsTransportFactTangoAccountStateSave info = new AnalyticsTransportFactTangoAccountStateSave();
				info.SavedStateID = savedStateId;
                info.AccountSUID = accountSUID;
                info.SessionToken = sessionToken == null ? 0 : sessionToken.Value;
                info.AdminWebUser = adminWebUserId == null ? null : adminWebUserId.ToString();
				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoAccountStateSave threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Same as the save fact, plus the id of the transaction that performed the clone.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoAccountStateClone(string savedStateId, ulong accountSUID, ulong transactionId, System.Guid? adminWebUserId, ulong? sessionToken) {
			try {
				AnalyticsTransportFactTangoAccountStateClone info = new AnalyticsTransportFactTangoAccountStateClone();
				info.SavedStateID = savedStateId;
                info.AccountSUID = accountSUID;
                info.CloningTransactionID = transactionId;
				info.SessionToken = sessionToken == null ? 0 : sessionToken.Value;
				info.AdminWebUser = adminWebUserId == null ? null : adminWebUserId.ToString();
				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoAccountStateClone threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a username change with who made it, the reason, and free-text comments. All
		/// values are stored as given.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoUpdateUsername(ulong accountSUID, ulong sessionToken, string prevName, string newName, string modifiedBy, eReasonForUpdate reasonForUpdate, string comments) {
            try {
                AnalyticsTransportFactTangoUpdateUsername info = new AnalyticsTransportFactTangoUpdateUsername();
                if (info == null) {
                    return;
                }
                info.AccountSUID = accountSUID;
                info.SessionToken = sessionToken;
                info.PreviousUsername = prevName;
                info.NewUsername = newName;
                info.ModifiedBy = modifiedBy;
                info.ReasonForUpdate = reasonForUpdate;
                info.Comments = comments;
                SendEvent(info);
            } catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoUpdateUsername threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
        }

		/// <summary>
		/// The email address counterpart of the username fact, stored with the same set of fields.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoUpdateEmailAddress(ulong accountSUID, ulong sessonToken, string prevEmail, string newEmail, string modifiedBy, eReasonForUpdate reasonForUpdate, string comments) {
            try {
                AnalyticsTransportFactTangoUpdateEmailAddress info = new AnalyticsTransportFactTangoUpdateEmailAddress();
                info.AccountSUID = accountSUID;
                info.SessionToken = sessonToken;
                info.PreviousEmailAddress = prevEmail;
                info.NewEmailAddress = newEmail;
                info.ModifiedBy = modifiedBy;
                info.ReasonForUpdate = reasonForUpdate;
                info.Comments = comments;
                SendEvent(info);
            } catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoUpdateEmailAddress threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Sends one deck-list row per call: a card and its quantity in a player's deck for a given
        /// game. It runs only on the server. No session is needed, because the account id is passed
        /// in.
        /// </summary>
        public static void CreateAndSendAnalyticsTransportFactGamePlayerDeck(FMetaManager _mm,
				System.Guid			 _gameStateID,
				ulong				 _accountSUID,
				ulong 				 _deckID,
				string 				 _deckName,
				int 				 _cardDBID,
				int 				 _quantity				) {
			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				AnalyticsTransportFactTangoGamePlayerDeck info = new AnalyticsTransportFactTangoGamePlayerDeck();
				
				if (info == null) {
					return;
				}

				info.GameStateID		= _gameStateID;
				info.AccountSUID		= _accountSUID;
				info.DeckID				= _deckID;
				info.DeckName			= _deckName;
				info.CardDBID			= (uint)_cardDBID;
				info.Quantity			= (uint)_quantity;

				SendEvent(info);
			} catch (System.Exception ex) {
				FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactGamePlayerDeck threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Forwards a technical batch fact built elsewhere without changing it. It is sent only on
		/// the server, when a session exists and the fact is not null.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTechnicalBatch(FMetaManager _mm,
				AnalyticsTransportFactTangoTechnicalBatch   fact) {
			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				if (fact == null) {
					return;
				}

				SendEvent(fact);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTechnicalBatch threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
		}

		/// <summary>
		/// Same gate as the batch method, applied to a single technical command fact.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTechnicalCommand(FMetaManager _mm,
				AnalyticsTransportFactTangoTechnicalCommand   fact) {
			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				if (fact == null) {
					return;
				}

				SendEvent(fact);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTechnicalCommand threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
		}

		/// <summary>
		/// Records which day of a login reward was granted under a given transaction and
		/// transaction detail. The account id comes from the session.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoTransactionDetailLoginReward(FMetaManager _mm,
				ulong				transactionID,
				ulong				transactionDetailID,
				uint				day) {

			try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}
				
				AnalyticsTransportFactTangoTransactionDetailLoginReward info = new AnalyticsTransportFactTangoTransactionDetailLoginReward();

				if (info == null) {
					return;
				}
				info.AccountSUID                = session.AccountId;
				info.TransactionID				= transactionID;
				info.TransactionDetailID		= transactionDetailID;
				info.Day						= day;

				 SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTransactionDetailLoginReward threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a new deck. Faction ids of 0 or below are stored as 0, so the uint cast only
		/// sees non-negative values. No server or session check is made.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoDeckCreation(ulong accountSUID, ulong sessionToken, ulong deckID, int factionID, string deckName) {
			try {
				AnalyticsTransportFactTangoDeckCreation info = new AnalyticsTransportFactTangoDeckCreation();
				if (info == null) {
					return;
				}
                info.AccountSUID = accountSUID;
                info.SessionToken = sessionToken;
                info.DeckID = deckID;
                info.FactionID = (uint)(factionID > 0 ? factionID : 0);
				info.DeckName = deckName;
				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckCreation threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a deck operation with optional before and after item ids. The proto, faction and
		/// item ids stay nullable, so absent values are sent as null rather than 0.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoDeckControl(FMetaManager _mm, 
				ulong				_deckGUID,
				bool 				_isDefaultDeck,
				uint?				_deckProtoID,
				uint?				_factionDBID,
				eDeckOperation		_deckOperation,
				ulong?   			_originalItemGDBID,
				ulong?				_newItemGDBID					) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoDeckControl info = new AnalyticsTransportFactTangoDeckControl();
				
				if (info == null) {
					return;
				}

	            info.AccountSUID			= session.AccountId;
				info.SessionToken			= session.SessionToken;
				info.DeckID					= _deckGUID;
				info.IsDefaultDeck			= _isDefaultDeck;
				info.DeckProtoID			= _deckProtoID;
				info.FactionDBID			= _factionDBID;
				info.DeckOperation			= _deckOperation;
				info.OriginalItemGDBID		= _originalItemGDBID;
				info.NewItemGDBID			= _newItemGDBID;

				 SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckControl threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a deck rename with both the previous and the new name. The account id and token
		/// come from the session.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoDeckControlNameChange(FMetaManager _mm, 
				ulong				_deckGUID,
				bool 				_isDefaultDeck,
				uint?				_deckProtoID,
				uint?				_factionDBID,
				string				_previousDeckName,
				string				_newDeckName					) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoDeckControlNameChange info = new AnalyticsTransportFactTangoDeckControlNameChange();
				
				if (info == null) {
					return;
				}

	            info.AccountSUID			= session.AccountId;
				info.SessionToken			= session.SessionToken;
				info.DeckID					= _deckGUID;
				info.IsDefaultDeck			= _isDefaultDeck;
				info.DeckProtoID			= _deckProtoID;
				info.FactionDBID			= _factionDBID;
				info.PreviousDeckName		= _previousDeckName;
				info.NewDeckName			= _newDeckName;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckControlNameChange threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a crafting action: which station and recipe were used, under which transaction,
		/// and whether the player owns the station.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoCrafting(FMetaManager _mm, 
				ulong				_transactionID,
				uint				_protoCraftingStationDBID,
				ulong				_craftingStationGDBID,
				uint				_protoRecipeDBID,
				string				_protoRecipeName,
				bool				_isCraftingStationOwned			) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoCrafting info = new AnalyticsTransportFactTangoCrafting();
				
				if (info == null) {
					return;
				}

	            info.AccountSUID					= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.TransactionID					= _transactionID;
				info.ProtoCraftingStationDBID		= _protoCraftingStationDBID;
				info.CraftingStationGDBID			= _craftingStationGDBID;
				info.ProtoRecipeDBID				= _protoRecipeDBID;
				info.ProtoRecipeName				= _protoRecipeName;
				info.IsCraftingStationOwned			= _isCraftingStationOwned;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCrafting threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Sends one ingredient row of a recipe. This builder sets no account or session fields, so
		/// the transaction id is the only identifier on the row besides the resource data.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoCraftingRecipeDetail(FMetaManager _mm, 
				ulong							_transactionID,
				string							_resourceName,
				RecipeIngredientType			_resourceType,
				uint				 			_rarityDBID,
				uint				 			_quantity			) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoCraftingRecipeDetail info = new AnalyticsTransportFactTangoCraftingRecipeDetail();
				
				if (info == null) {
					return;
				}

				info.TransactionID			= _transactionID;
				info.ResourceName			= _resourceName;
				info.ResourceType			= _resourceType;
				info.RarityDBID				= _rarityDBID;
				info.Quantity				= _quantity;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingRecipeDetail threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a recipe being assigned to a crafting station, with the station level, the
		/// assignment type and the time available in seconds.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoCraftingStationAssigned(FMetaManager _mm, 
				uint							_level,
				ulong							_craftingStationGDBID,
				uint							_protoCraftingStationDBID,
				uint				 			_protoRecipeDBID,
				CraftingStationAssignmentType	_assignmentType,
				uint				 			_timeAvailableInSecs			) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoCraftingStationAssigned info = new AnalyticsTransportFactTangoCraftingStationAssigned();
				
				if (info == null) {
					return;
				}

				info.AccountSUID			= session.AccountId;
				info.SessionToken			= session.SessionToken;
				info.Level					= _level;
				info.CraftingStationGDBID	= _craftingStationGDBID;
				info.ProtoCraftingStationDBID			= _protoCraftingStationDBID;
				info.ProtoRecipeDBID		= _protoRecipeDBID;
				info.AssignmentType			= _assignmentType;
				info.TimeAvailableInSecs	= _timeAvailableInSecs;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingStationAssigned threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Sends one awarded item row of a crafting result. Like the ingredient row, it sets no
		/// account or session fields and carries only the transaction id as its link.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoCraftingAwardItemDetail(FMetaManager _mm, 
				ulong							_transactionID,
				ulong							_awardedItemGDBID,
				MetaChangeEntity				_awardedItemType,
				uint				 			_quantity			) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoCraftingAwardItemDetail info = new AnalyticsTransportFactTangoCraftingAwardItemDetail();
				
				if (info == null) {
					return;
				}

			    info.TransactionID			= _transactionID;
				info.AwardedItemGDBID		= _awardedItemGDBID;
				info.AwardedItemType		= _awardedItemType;
				info.Quantity				= _quantity;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingAwardItemDetail threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a paid speed-up of a time-gated award. It stores the allotted and actual
		/// completion times, the currency and cost, and the transaction in which the item was
		/// received.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardAcceleration(FMetaManager _mm, 
				ulong							_craftingStationGDBID,
				ulong							_awardedItemGDBID,	
				uint							_allottedCompletionTime,
				uint							_actualCompletionTime,
				ResourceType					_accelerationCurrency,
				uint							_accelerationCost,
				ulong							_awardItemReceivedTransactionID	) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoTimeGatedAwardAcceleration info = new AnalyticsTransportFactTangoTimeGatedAwardAcceleration();
				
				if (info == null) {
					return;
				}

			    info.AccountSUID					= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.CraftingStationGDBID			= _craftingStationGDBID;
				info.AwardedItemGDBID				= _awardedItemGDBID;
				info.AllottedCompletionTime			= _allottedCompletionTime;
				info.ActualCompletionTime			= _actualCompletionTime;
				info.AccelerationCurrency			= _accelerationCurrency;
				info.AccelerationCost				= _accelerationCost;
				info.AwardItemReceivedTransactionID = _awardItemReceivedTransactionID;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardAcceleration threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records the redemption of a time-gated award, pairing the redemption transaction with
		/// the transaction in which the item was received.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardRedemption(FMetaManager _mm, 
				ulong							_redemptionTransactionID,
				ulong							_awardItemGDBID,
				ulong							_awardItemReceivedTransactionID	) {
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoTimeGatedAwardRedemption info = new AnalyticsTransportFactTangoTimeGatedAwardRedemption();
				
				if (info == null) {
					return;
				}

			    info.AccountSUID					= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.RedemptionTransactionID		= _redemptionTransactionID;
				info.AwardItemGDBID					= _awardItemGDBID;
				info.AwardItemReceivedTransactionID = _awardItemReceivedTransactionID;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoTimeGatedAwardRedemption threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// The quest facts that follow (assigned, completed, redeemed and dropped) each carry the
		/// quest instance and proto ids plus the session's account and token.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoQuestAssigned(FMetaManager _mm, 
				ulong							_questInstanceID,
				uint							_questProtoID)	{
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoQuestAssigned info = new AnalyticsTransportFactTangoQuestAssigned();
				
				if (info == null) {
					return;
				}

			    info.AccountSUID					= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.QuestInstanceID				= _questInstanceID;
				info.QuestProtoID					= _questProtoID;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestAssigned threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// The completion fact adds the game, the transaction and the quest's creation time. The
		/// creation time is passed in as a DateTime and stored unchanged.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoQuestCompleted(FMetaManager _mm, 
				ulong							_questInstanceID,
				uint							_questProtoID,	
				System.Guid						_gameStateID,
				ulong							_transactionID,
				System.DateTime					_questCreatedOnUTC)	{
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoQuestCompleted info = new AnalyticsTransportFactTangoQuestCompleted();
				
				if (info == null) {
					return;
				}

			    info.AccountSUID					= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.QuestInstanceID				= _questInstanceID;
				info.QuestProtoID					= _questProtoID;
				info.GameStateID					= _gameStateID;
				info.TransactionID					= _transactionID;
				info.QuestCreatedOnUTC				= _questCreatedOnUTC;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestCompleted threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// The redemption fact adds only the transaction id to the common quest fields.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoQuestRedeemed(FMetaManager _mm, 
				ulong							_questInstanceID,
				uint							_questProtoID,					
				ulong							_transactionID)	{
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoQuestRedeemed info = new AnalyticsTransportFactTangoQuestRedeemed();
				
				if (info == null) {
					return;
				}

			    info.AccountSUID					= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.QuestInstanceID				= _questInstanceID;
				info.QuestProtoID					= _questProtoID;
				info.TransactionID					= _transactionID;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestRedeemed threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// The drop fact records only the instance and proto ids beyond the session fields.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoQuestDropped(FMetaManager _mm, 
				ulong							_questInstanceID,
				uint							_questProtoID)	{
            try {
				if (_mm == null) {
					return;
				}

				if (!_mm.IsServer) {
					return;
				}

				FTangoSession session = _mm.GetSession();
				if (session == null) {
					return;
				}

				AnalyticsTransportFactTangoQuestDropped info = new AnalyticsTransportFactTangoQuestDropped();
				
				if (info == null) {
					return;
				}

				info.AccountSUID					= session.AccountId;
				info.SessionToken					= session.SessionToken;
				info.QuestInstanceID				= _questInstanceID;
				info.QuestProtoID					= _questProtoID;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestDropped threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a deck deletion. As at creation, faction ids of 0 or below become 0.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoDeckDeletion(ulong accountSUID, ulong sessionToken, ulong deckID, int factionID, uint protoDeckID) {
			try {
				AnalyticsTransportFactTangoDeckDeletion info = new AnalyticsTransportFactTangoDeckDeletion();
				if (info == null) {
					return;
				}
                info.AccountSUID = accountSUID;
                info.SessionToken = sessionToken;
				info.DeckID = deckID;
				info.FactionID = info.FactionID = (uint)(factionID > 0 ? factionID : 0);
				info.DeckProtoID = protoDeckID;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoDeckDeletion threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records a game code redemption by code campaign, batch and code id. No server or session
		/// check is made.
		/// </summary>
		public static void CreateAndSendAnalyticsTransportFactTangoGameCodeRedemption(ulong accountSUID, ulong sessionToken, ulong campaignID, ulong batchID, ulong codeID){
			try {
				AnalyticsTransportFactTangoGameCodeRedemption fact = new AnalyticsTransportFactTangoGameCodeRedemption();
				if (fact == null) {
					return;
				}
				fact.AccountSUID = accountSUID;
				fact.SessionToken = sessionToken;
				fact.CampaignID = campaignID;
				fact.BatchID = batchID;
				fact.CodeID = codeID;
				SendEvent(fact);
			} catch (System.Exception ex) {
                FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoGameCodeRedemption threw exception: {0}. Rethrowing.", ex.Message));
                throw;
            }
		}

		/// <summary>
		/// Records a player pass purchase. The start time is taken from the caller rather than read
		/// from the clock here.
		/// </summary>
		internal static void CreateAndSendAnalyticsTransportFactTangoPlayerPassPurchased(ulong accountSUID, ulong sessionToken, ulong transactionID, ulong passID, uint dbid, System.DateTime utcNow, uint numberOfDays) {
			try {
				AnalyticsTransportFactTangoPlayerPassPurchased info = new AnalyticsTransportFactTangoPlayerPassPurchased();
				if (info == null) {
					return;
				}

				info.AccountSUID = accountSUID;
				info.SessionToken = sessionToken;
				info.TransactionID = transactionID;
				info.PlayerPassID = passID;
				info.PassTypeDBID = dbid;
				info.StartTime = utcNow;
				info.TotalNumberOfDays = numberOfDays;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoPlayerPassPurchased threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		internal static void CreateAndSendAnalyticsTransportFactTangoPlayerPassDayClaimed(ulong accountSUID, ulong sessionToken, ulong transactionID, ulong passID, int dayToClaim) {
			try {
				AnalyticsTransportFactTangoPlayerPassDayClaimed info = new AnalyticsTransportFactTangoPlayerPassDayClaimed();
				if (info == null) {
					return;
				}

				info.AccountSUID = accountSUID;
				info.SessionToken = sessionToken;
				info.TransactionID = transactionID;
				info.PlayerPassID = passID;
				// The day number arrives as an int and is cast to uint.
				info.DayClaimed = (uint)dayToClaim;
	
                // Unlike the purchase fact, the claim date is stamped from the clock at the moment
                // this method runs.
                info.Date = System.DateTime.UtcNow;

				SendEvent(info);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoPlayerPassDayClaimed threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}

		/// <summary>
		/// Records which vanity crystal the player set. The crystal id is already unsigned, so no
		/// clamping is needed.
		/// </summary>
		internal static void CreateAndSendAnalyticsTransportFactTangoVanityCrystalSet(ulong accountSUID, ulong sessionToken, uint crystalDBID) {
			try {
				AnalyticsTransportFactTangoVanityCrystalSet fact = new AnalyticsTransportFactTangoVanityCrystalSet();
				if (fact == null) {
					return;
				}
				fact.AccountSUID = accountSUID;
				fact.SessionToken = sessionToken;
				fact.CrystalDBID = crystalDBID;

				SendEvent(fact);
			} catch (System.Exception ex) {
            	FCoreUtil.Error(string.Format("AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoVanityCrystalSet threw exception: {0}. Rethrowing.", ex.Message));
            	throw;
			}
		}
	}
}
