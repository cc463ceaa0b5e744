// Stands in for one game on the game server: the lobby's map in an FSimWorld in server mode, the clients' sim
// commands run there and sent on to every client as AdvanceSim, the sim's AI playing the seats without a client, and
// at the end each player's result worked out by the meta side (FGameEndData from the game server's result, then
// HackGameResultProcessor) and pushed to the player as GameResultPush.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;

namespace MasterServer
{
	public class ServerGame
	{
		/// <summary>
		/// A seat's side of the game: its sim player, its link, and what it has told the server.
		/// </summary>
		class SeatState
		{
			public Seat Seat;
			public int PlayerID;
			public GameConnection Connection;
			public int NextMessageID;
			public int LastCommandID = -1;
			public bool ClientReady;
			public bool BegunGameplay;
			public List<FGameServerMessage> Held = new List<FGameServerMessage>();
		}

		readonly GameServer mServer;
		readonly List<SeatState> mSeats = new List<SeatState>();
		readonly Queue<FSimCommand> mServerCommands = new Queue<FSimCommand>();
		readonly Dictionary<int, FSimSyncHash> mHashes = new Dictionary<int, FSimSyncHash>();
		FSimWorld mWorld;
		SoldeRexerverParameters mParameters;
		DateTime mStartTimeUtc;

		public ServerGame(GameServer server, Lobby lobby)
		{
			mServer = server;
			Lobby = lobby;
			GameGuid = Guid.NewGuid();
		}

		public Lobby Lobby { get; private set; }
		public Guid GameGuid { get; private set; }
		public bool Over { get; private set; }

		/// <summary>
		/// The world from the lobby's map: the seats' players take their clients' decks (from the meta database),
		/// the other players are played by the AI; a watching seat's client follows the game; then the pregame.
		/// </summary>
		public bool Init()
		{
			mParameters = new SoldeRexerverParameters {
				MapName = Lobby.MapName, Difficulty = Lobby.Difficulty, AIFactionDBID = Lobby.AIFactionDBID, GameGuid = GameGuid,
				BindIP = mServer.Address, Port = mServer.Port, Clients = new Dictionary<Guid, GameServerClient>()
			};
			mWorld = new FSimWorld(SimModes.Server);
			if (!mWorld.Init(Lobby.MapName, Lobby.Difficulty, -1, GameGuid, false, Lobby.AIFactionDBID)) {
				return false;
			}
			mWorld.SendSimCommandHandler = command => mServerCommands.Enqueue(command);
			mWorld.TurnTimerUpdateServerEvent += (player, remaining) => Broadcast(new FGameServerMessageTurnTimerUpdate { TurnTimePlayer = player, TurnTimeRemaining = remaining });

			int seatIndex = 0;
			List<Seat> playing = Lobby.Seats.Where(s => !s.Watching).ToList();
			foreach (FSimPlayer player in mWorld.Players.Where(p => !p.IsWorld)) {
				Seat seat = seatIndex < playing.Count ? playing[seatIndex++] : null;
				if (seat == null) {
					player.ConvertToAI(false);
					continue;
				}
				GameServerClient client = ClientOf(seat);
				mParameters.Clients[client.Guid] = client;
				player.SetType(FSimPlayer.Types.Human);
				player.SetPlayerData(client);
				mSeats.Add(new SeatState { Seat = seat, PlayerID = player.ID });
			}
			mSeats.AddRange(Lobby.Seats.Where(s => s.Watching).Select(s => new SeatState { Seat = s, PlayerID = -1 }));
			// A game against the AI has no turn timer, as a local one (FApp.StartLocalSimGame).
			if (!Lobby.Multiplayer && !mWorld.IgnoreTimerOverride) {
				mWorld.RegularTurnTimer = Fix64.Zero;
			}
			mWorld.EnterPregame(mWorld.ShouldUsePregameTimer() ? FSimWorld.cDefaultPregameTimer : Fix64.MinusOne);
			mStartTimeUtc = DateTime.UtcNow;
			Program.Log("Game {0} on {1}: {2}", GameGuid, Lobby.MapName, string.Join(", ", mWorld.Players.Where(p => !p.IsWorld).Select(p => p.VisibleName + (p.IsAI ? " (AI)" : ""))));
			return true;
		}

		/// <summary>
		/// The seat's player as the client would name it (FApp.GetGameServerClient), from the meta database.
		/// </summary>
		GameServerClient ClientOf(Seat seat)
		{
			ITangoMetaDatabase database = mServer.Master.Database;
			FPlayerMeta meta = database.LoadFullPlayerState(seat.AccountId);
			GameServerClient client = new GameServerClient();
			client.Guid = seat.JoinKey;
			client.Name = meta.UserName;
			client.Deck = database.PlayerGetDeck(seat.AccountId, seat.DeckName);
			client.AvatarDBID = meta.GetCurrentAvatarDBID();
			client.CrystalDBID = meta.CurrentVanityCrystalDBID;
			client.RankedScore = meta.RankedScore;
			return client;
		}

		SeatState StateOf(GameConnection connection)
		{
			return mSeats.FirstOrDefault(s => s.Seat == connection.Seat);
		}

		void Send(SeatState seat, FGameServerMessage message)
		{
			if (message.ShouldAck) {
				message.ID = seat.NextMessageID++;
			}
			if (seat.Connection != null) {
				seat.Connection.Send(message);
			}
		}

		/// <summary>
		/// To every seat; a seat that has not begun gameplay yet gets the sim's steps once it has (its world only
		/// starts the game then).
		/// </summary>
		void Broadcast(FGameServerMessage message, SeatState except = null)
		{
			foreach (SeatState seat in mSeats.Where(s => s != except)) {
				if (message is FGameServerMessageAdvanceSim && !seat.BegunGameplay)
					seat.Held.Add(message);
				else
					Send(seat, message);
			}
		}

		internal void Connected(GameConnection connection, FGameServerMessageConnectResponse response)
		{
			SeatState seat = StateOf(connection);
			seat.Connection?.Close();
			seat.Connection = connection;
			response.GameGuid = GameGuid;
			// A client that plays no seat sees the game from the first player's side, as a local AI-against-AI game.
			response.ControlPlayerID = seat.Seat.Watching ? mWorld.Players.First(p => !p.IsWorld).ID : seat.PlayerID;
			response.MapName = mWorld.MapName;
			response.Difficulty = mWorld.Difficulty;
			response.RandomSeed = mWorld.InitialRandomSeed;
			response.ClientIndex = mSeats.IndexOf(seat);
			response.TurnTimer = mWorld.RegularTurnTimer;
			response.AIPlayerIDs = mWorld.Players.Where(p => p.IsAI).Select(p => p.ID).ToList();
			Send(seat, response);
			Program.Log("Game {0}: {1} connected as player {2}", GameGuid, seat.Seat.Client != null ? seat.Seat.Client.Nickname : "?", seat.Seat.Watching ? "none (following the game)" : seat.PlayerID.ToString());
		}

		public void Tick(Fix64 elapsed)
		{
			if (Over)
				return;
			foreach (SeatState seat in mSeats) {
				FServerCommand command;
				while (!Over && seat.Connection != null && seat.Connection.Commands.TryDequeue(out command)) {
					Handle(seat, command);
				}
				if (seat.Connection != null && seat.Connection.Closed && !Over) {
					seat.Connection = null;
					Program.Log("Game {0}: player {1} lost its link", GameGuid, seat.PlayerID);
				}
			}
			if (Over)
				return;

			if (mWorld.IsPregame) {
				mWorld.RealtimeUpdate(elapsed);
				// Past the pregame's timer the game starts, whoever is ready.
				if (mWorld.ShouldUsePregameTimer() && mWorld.TurnTimeRemaining <= Fix64.Zero)
					StartGameplay();
			} else if (mWorld.IsActive) {
				mWorld.RealtimeUpdate(elapsed);
				while (mServerCommands.Count > 0 && mWorld.IsActive) {
					Execute(mServerCommands.Dequeue());
				}
				FSimPlayer turnPlayer = mWorld.TurnPlayer;
				if (mWorld.IsActive && mWorld.HasTurnTimerExpired && turnPlayer != null && turnPlayer.IsHuman) {
					Execute(new FSimCommandEndTurn(turnPlayer.ID, Fix64.Zero, !mWorld.TurnPlayerHasIssuedCommand));
				}
			}
			if (mWorld.IsDone) {
				End(true);
			}
		}

		void Handle(SeatState seat, FServerCommand command)
		{
			if (command.ShouldAck) {
				Send(seat, new FGameServerMessageAck { ServerCommandID = command.SenderLocalID });
				// A command sent again after a reconnect is not run twice.
				if (command.SenderLocalID <= seat.LastCommandID)
					return;
				seat.LastCommandID = command.SenderLocalID;
			}

			switch (command) {
			case FServerCommandPing ping:
				Send(seat, new FGameServerMessagePong { SendTime = ping.SendTime, TurnTimeRemaining = mWorld.TurnTimeRemaining, TurnTimePlayer = mWorld.TurnPlayerID });
				break;
			case FServerCommandClientReady _:
				seat.ClientReady = true;
				foreach (FSimPlayer player in mWorld.Players.Where(p => !p.IsWorld))
					Send(seat, new FGameServerMessageSetPlayerData { PlayerID = player.ID, PlayerType = player.Type, ClientParameters = player.GetPlayerData() });
				if (mWorld.IsPregame)
					Send(seat, new FGameServerMessageBeginPregame { PregameTimer = mWorld.TurnTimeRemaining });
				break;
			case FServerCommandBeginGameplay _:
				seat.BegunGameplay = true;
				Broadcast(new FGameServerMessageBeginGameplay { PlayerID = seat.PlayerID }, seat);
				if (mSeats.All(s => s.BegunGameplay))
					StartGameplay();
				foreach (FGameServerMessage held in seat.Held)
					Send(seat, held);
				seat.Held.Clear();
				break;
			case FServerCommandSim sim:
				FSimCommand simCommand = sim.SimCommand;
				if (mWorld.IsPregame)
					StartGameplay();
				if (simCommand == null || !mWorld.IsActive || (mWorld.TurnPlayerID != seat.PlayerID && !(simCommand is FSimCommandConcede))) {
					Program.Log("Game {0}: refused {1} from player {2}", GameGuid, simCommand, seat.PlayerID);
					if (simCommand != null)
						Send(seat, new FGameServerMessageSimCommandFailed { SimCommand = simCommand });
					break;
				}
				Execute(simCommand);
				break;
			case FServerCommandSync sync:
				FSimSyncHash hash;
				if (mHashes.TryGetValue(sync.StepNumber, out hash) && hash != sync.ClientHash)
					Program.Log("Game {0}: player {1} out of sync at step {2}", GameGuid, seat.PlayerID, sync.StepNumber);
				break;
			case FServerCommandTaunt taunt:
				Broadcast(new FGameServerMessageTaunt { FromPlayerID = seat.PlayerID, TauntName = taunt.TauntName }, seat);
				break;
			case FServerCommandChat chat:
				Broadcast(new FGameServerMessageChat { FromPlayerID = seat.PlayerID, Message = chat.Message }, seat);
				break;
			case FServerCommandDisconnect _:
				seat.Connection.Close();
				seat.Connection = null;
				// A player who leaves a running game concedes it.
				if (mWorld.IsActive)
					Execute(new FSimCommandConcede(seat.PlayerID));
				break;
			}
		}

		/// <summary>
		/// The first turn, out of the pregame, as each client's world starts it when its player is ready; a map
		/// without the versus intro leaves its clients waiting for the server's turn.
		/// </summary>
		void StartGameplay()
		{
			if (!mWorld.IsPregame)
				return;
			mWorld.StartNextPlayerTurn();
			if (mWorld.SkipIntroVS)
				Broadcast(new FGameServerMessageNewPlayerTurn { NewPlayerID = mWorld.TurnPlayerID });
			foreach (SeatState seat in mSeats.Where(s => !s.BegunGameplay)) {
				seat.BegunGameplay = true;
				foreach (FGameServerMessage held in seat.Held)
					Send(seat, held);
				seat.Held.Clear();
			}
		}

		/// <summary>
		/// One step of the server's world, sent on to every client with the world's hash after it.
		/// </summary>
		void Execute(FSimCommand command)
		{
			int step = mWorld.StepNumber;
			// Sent as it came: running a command may change what it holds (its target data).
			FSimCommand sent = command.Clone();
			mWorld.AddSimCommand(command, null);
			FSimSyncHash hash = mWorld.Advance();
			if (hash == null)
				return;
			mHashes[step] = hash;
			Broadcast(new FGameServerMessageAdvanceSim { SimCommand = sent, SyncHash = hash });
		}

		/// <summary>
		/// The game is over (or can't go on): each player's result, the clients told, the lobby finished.
		/// </summary>
		internal void End(bool finished)
		{
			if (Over)
				return;
			Over = true;
			if (finished) {
				Program.Log("Game {0} over: {1}", GameGuid, string.Join(", ", mWorld.Players.Where(p => !p.IsWorld).Select(p => p.VisibleName + " " + p.GameResult)));
				PushResults();
			}
			foreach (SeatState seat in mSeats)
				Send(seat, new FGameServerMessageDisconnect { Reason = finished ? FGameServerMessageDisconnect.Reasons.GameOver : FGameServerMessageDisconnect.Reasons.Unknown });
			mWorld.Destroy();
			mServer.Master.GameFinished(Lobby);
		}

		/// <summary>
		/// The game server's result, made into the meta side's FGameEndData as the project's server does, with what the
		/// client adds to its own (the level, loot table, game type); then each player's end of game in the meta.
		/// </summary>
		void PushResults()
		{
			GameServerResult result = new GameServerResult {
				GameGuid = GameGuid, MapName = mWorld.MapName, BuildNumber = FSim.EffectiveBuildNumber, Difficulty = mWorld.Difficulty,
				StartTimeUtc = mStartTimeUtc, EndTimeUtc = DateTime.UtcNow, Rounds = mWorld.RoundCount, EndOnStepNumber = mWorld.StepNumber,
				WinLootTableName = mWorld.WinLootTableName, FirstWinLootTableName = mWorld.FirstWinLootTableName,
				LossLootTableName = mWorld.LossLootTableName, CauseOfGameEnd = mWorld.CauseOfGameEnd
			};
			List<SeatState> players = mSeats.Where(s => !s.Seat.Watching).ToList();
			foreach (SeatState seat in players) {
				FSimPlayer player = mWorld.GetPlayer(seat.PlayerID);
				result.AddPlayer(new GameServerResultPlayer {
					ID = player.ID, Guid = seat.Seat.JoinKey, Name = player.VisibleName, DamageDone = player.DamageDone,
					CrystalDamageDone = player.CrystalDamageDone, HeroesKilled = player.HeroesKilled, Outcome = player.GameResult,
					Deck = player.Piles.Deck, CardsPlayed = FSimProtoCardManager.ToDBIDs(player.CardsPlayed)
				});
			}

			string campaign, challenge, level, difficulty;
			FMeta.LevelDefManager.GetProtoLevelFromMapName(mWorld.MapName, out campaign, out challenge, out level, out difficulty);
			foreach (SeatState seat in players) {
				FGameEndData endData = new FGameEndData(mParameters, result);
				endData.GameTimeInSeconds = (uint)(long)mWorld.GameTime;
				endData.CampaignName = campaign;
				endData.ChallengeName = challenge;
				endData.LevelName = level;
				endData.Difficulty = difficulty;
				endData.AIGame = mWorld.Players.Any(p => p.IsAI);
				endData.StatsGameType = StatsGameType(campaign, challenge);
				FSimPlayer player = mWorld.GetPlayer(seat.PlayerID);
				FGameEndPlayerData playerData = endData.GetPlayer(seat.PlayerID);
				playerData.StartingCrystalHitpoints = player.StartingCrystalHitpoints;
				playerData.EndingCrystalHitpoints = player.CrystalHitpoints;
				playerData.LootTable = LootTable(seat.Seat.AccountId, playerData.OverState, result, campaign, challenge, level, difficulty);

				FTangoSession session = mServer.Master.Database.GetLatestSessionByAccountId(seat.Seat.AccountId);
				HackGameResultProcessor processor = new HackGameResultProcessor(mServer.Master.Database, mServer.Master.PlatformManager);
				processor.SetSendResultHandler((sessionToken, push) => {
					MasterClient client = mServer.Master.FindClient(seat.Seat.AccountId);
					Program.Log("Game {0}: result pushed to {1}: {2}", GameGuid, player.VisibleName, playerData.OverState);
					if (client != null)
						client.Send(push);
				});
				try {
					processor.ProcessGameResult(endData, seat.PlayerID, session.SessionToken);
				} catch (Exception e) {
					Program.Log("Game {0}: result of player {1} failed: {2}", GameGuid, seat.PlayerID, e);
				}
			}
		}

		eStatsGameType StatsGameType(string campaign, string challenge)
		{
			if (Lobby.Friendly)
				return eStatsGameType.cMultiFriendly;
			if (Lobby.Multiplayer)
				return Lobby.GameType == eGameType.TangoCoOp ? eStatsGameType.cMultiCoop : eStatsGameType.cMultiDuel;
			if (!string.IsNullOrEmpty(campaign))
				return eStatsGameType.cSoloStory;
			if (!string.IsNullOrEmpty(challenge))
				return eStatsGameType.cSoloChallenge;
			return eStatsGameType.cSoloBattle;
		}

		/// <summary>
		/// As the client picks it (FVisWorld.GetLootTableName): a level's first win, another win, or a loss.
		/// </summary>
		string LootTable(ulong accountId, OverStates overState, GameServerResult result, string campaign, string challenge, string level, string difficulty)
		{
			if (overState != OverStates.Win)
				return result.LossLootTableName;
			FLevelInfo info = null;
			if (!string.IsNullOrEmpty(campaign))
				info = mServer.Master.Database.PlayerGetCampaignLevelInfo(accountId, campaign, level, difficulty);
			else if (!string.IsNullOrEmpty(challenge))
				info = mServer.Master.Database.PlayerGetChallengeLevelInfo(accountId, challenge, level, difficulty);
			return info != null && info.Wins == 0 ? result.FirstWinLootTableName : result.WinLootTableName;
		}
	}
}
