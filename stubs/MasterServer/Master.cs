// Stands in for the master server behind the meta connection's BotNet messages: the signed-in clients, solo and
// matchmade lobbies and two-player matchmaking, kept in memory, as FServerGameManager speaks to them.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;

namespace MasterServer
{
	/// <summary>
	/// One seat of a lobby: the client that plays it (none for an AI seat), its deck and its key to the game.
	/// </summary>
	public class Seat
	{
		public MasterClient Client;
		public ulong AccountId;
		public string DeckName;
		public Guid JoinKey = Guid.NewGuid();
		/// <summary>
		/// A client that follows the game and plays no seat (a game of the game-hosting service).
		/// </summary>
		public bool Watching;
	}

	public class Lobby
	{
		public ulong Id;
		public eGameType GameType;
		public string MapName;
		public string Difficulty;
		public int AIFactionDBID;
		public bool Multiplayer;
		/// <summary>
		/// A friendly game (no loot, no stats), as the client's cMultiFriendly.
		/// </summary>
		public bool Friendly;
		public eLobbyState State = eLobbyState.LobbyState_Setup;
		public List<Seat> Seats = new List<Seat>();
		public ServerGame Game;
	}

	/// <summary>
	/// A match found for players waiting for the same game type, until each is ready or one declines.
	/// </summary>
	class FoundMatch
	{
		public ulong Id;
		public eGameType GameType;
		public List<MasterClient> Players = new List<MasterClient>();
		public Dictionary<MasterClient, string> Ready = new Dictionary<MasterClient, string>();
	}

	public partial class Master
	{
		/// <summary>
		/// All master handling (meta, BotNet and the game server's results) runs under this lock.
		/// </summary>
		public readonly object Sync = new object();
		public ITangoMetaDatabase Database { get; private set; }
		public FServerPlatformManager PlatformManager { get; private set; }
		public GameServer GameServer { get; private set; }

		readonly List<MasterClient> mClients = new List<MasterClient>();
		readonly Dictionary<ulong, Lobby> mLobbies = new Dictionary<ulong, Lobby>();
		readonly Dictionary<eGameType, List<MasterClient>> mWaiting = new Dictionary<eGameType, List<MasterClient>>();
		readonly Dictionary<ulong, FoundMatch> mFound = new Dictionary<ulong, FoundMatch>();
		ulong mNextId = 1;

		public Master(ITangoMetaDatabase database, GameServer gameServer)
		{
			Database = database;
			PlatformManager = new FServerPlatformManager();
			GameServer = gameServer;
			gameServer.Master = this;
		}

		/// <summary>
		/// Every signed-in, connected client.
		/// </summary>
		public IEnumerable<MasterClient> Clients
		{
			get { return mClients.ToList(); }
		}

		public MasterClient FindClient(ulong accountId)
		{
			return mClients.FirstOrDefault(c => c.AccountId == accountId);
		}

		partial void OnClientSignedIn(MasterClient client);
		partial void OnClientLeft(MasterClient client);

		internal void SignedIn(MasterClient client)
		{
			// A second connection of the same account takes the place of the first.
			mClients.RemoveAll(c => c.AccountId == client.AccountId);
			mClients.Add(client);
			foreach (Seat seat in mLobbies.Values.SelectMany(l => l.Seats).Where(s => s.AccountId == client.AccountId))
				seat.Client = client;
			Program.Log("Signed in: {0} (account {1})", client.Nickname, client.AccountId);
			OnClientSignedIn(client);
		}

		internal void Left(MasterClient client)
		{
			if (!mClients.Remove(client))
				return;
			Program.Log("Left: {0}", client.Nickname);
			StopMatchmaking(client, false);
			OnClientLeft(client);
		}

		/// <summary>
		/// One BotNet message from a client: lobby and matchmaking first, then the social side.
		/// </summary>
		public void Dispatch(MasterClient from, BotNetMessage message)
		{
			if (!HandleLobby(from, message) && !HandleSocial(from, message))
				Program.Log("No handler for {0} from {1}", message.GetType().Name, from.Nickname);
		}

		/// <summary>
		/// The lobby, matchmaking and game state of a session, for its SessionStateResult.
		/// </summary>
		internal void PopulateSessionState(ulong sessionToken, SessionStateResult result)
		{
			MasterClient client = mClients.FirstOrDefault(c => c.SessionToken == sessionToken);
			if (client == null)
				return;
			result.IsMatchmaking = mWaiting.Values.Any(list => list.Contains(client));
			FoundMatch match = mFound.Values.FirstOrDefault(m => m.Players.Contains(client));
			if (match != null) {
				result.IsMatchmaking = true;
				result.MatchmakingGameID = match.Id;
			}
			Lobby lobby = LobbyOf(client.AccountId);
			if (lobby != null) {
				result.LobbyID = lobby.Id;
				Seat seat = lobby.Seats.First(s => s.AccountId == client.AccountId);
				if (lobby.Game != null && !lobby.Game.Over) {
					result.GameAddress = GameServer.Address;
					result.GamePort = (uint)GameServer.Port;
					result.GameJoinKey = seat.JoinKey;
					result.GameStateId = lobby.Game.GameGuid;
				}
			}
		}

		Lobby LobbyOf(ulong accountId)
		{
			return mLobbies.Values.FirstOrDefault(l => l.Seats.Any(s => s.AccountId == accountId));
		}

		bool HandleLobby(MasterClient from, BotNetMessage message)
		{
			switch (message) {
			case RequestSoloLobbyCreate solo:
				FMetaProtoLevelDefTuple level = FMeta.LevelDefManager.GetLevelTuple(solo.LevelDBID);
				CreateSoloLobby(from, level != null && level.Level != null ? level.Level.MapName : null, level != null && level.Level != null ? level.Level.Difficulty : null, solo.DeckName, 0);
				return true;
			case RequestSoloSkirmishLobbyCreate skirmish:
				CreateSoloLobby(from, skirmish.MapHandle, skirmish.Difficulty, skirmish.DeckName, skirmish.AIFactionDBID);
				return true;
			case RequestLobbyStartGame start:
				Lobby lobby;
				if (!mLobbies.TryGetValue(start.LobbyID, out lobby) || lobby.State != eLobbyState.LobbyState_Setup || !lobby.Seats.Any(s => s.Client == from)) {
					from.Send(new ResponseLobbyRequest { LobbyID = start.LobbyID, Result = eLobbyRequestResult.LobbyRequest_None });
					return true;
				}
				from.Send(new ResponseLobbyRequest { LobbyID = lobby.Id, Result = eLobbyRequestResult.LobbyRequest_Succeeded });
				Launch(lobby);
				return true;
			case RequestLobbyLeave leave:
				LeaveLobby(from, leave.LobbyID);
				return true;
			case StartMatchmakingSolo startMatchmaking:
				StartMatchmaking(from, startMatchmaking.GameType);
				return true;
			case StopMatchmaking _:
				StopMatchmaking(from, true);
				return true;
			case RequestMatchmakingGameFoundSetReady ready:
				SetReady(from, ready.MatchmakingGameID, ready.DeckName);
				return true;
			case RequestMatchmakingGameFoundSetDeclined declined:
				Decline(from, declined.MatchmakingGameID);
				return true;
			}
			return false;
		}

		void CreateSoloLobby(MasterClient from, string mapName, string difficulty, string deckName, int aiFactionDBID)
		{
			if (mapName == "Random" || string.IsNullOrEmpty(mapName))
				mapName = mapName == null ? null : GameServer.DefaultMap;
			if (mapName == null || !GameServer.MapExists(mapName) || LobbyOf(from.AccountId) != null) {
				from.Send(new ResponseSoloLobbyCreate { ResponseCode = eSpecialLobbyEventCodes.Failure });
				return;
			}
			Lobby lobby = NewLobby(eGameType.None, mapName, difficulty, false);
			lobby.AIFactionDBID = aiFactionDBID;
			lobby.Seats.Add(new Seat { Client = from, AccountId = from.AccountId, DeckName = deckName });
			from.Send(new ResponseSoloLobbyCreate { ResponseCode = eSpecialLobbyEventCodes.Success });
			from.Send(Detail(lobby));
		}

		Lobby NewLobby(eGameType gameType, string mapName, string difficulty, bool multiplayer)
		{
			Lobby lobby = new Lobby { Id = mNextId++, GameType = gameType, MapName = mapName, Difficulty = difficulty ?? "", Multiplayer = multiplayer };
			mLobbies[lobby.Id] = lobby;
			return lobby;
		}

		static DataLobbyDetail Detail(Lobby lobby)
		{
			return new DataLobbyDetail { LobbyID = lobby.Id, Name = "Lobby " + lobby.Id, CurrentState = lobby.State, GameType = lobby.GameType, GameMapHandle = lobby.MapName };
		}

		void SendToSeats(Lobby lobby, Func<Seat, BotNetMessage> message)
		{
			foreach (Seat seat in lobby.Seats.Where(s => s.Client != null))
				seat.Client.Send(message(seat));
		}

		/// <summary>
		/// The lobby's game on the game server, each seat's client sent its way there.
		/// </summary>
		void Launch(Lobby lobby)
		{
			lobby.State = eLobbyState.LobbyState_Game_Launching;
			SendToSeats(lobby, seat => Detail(lobby));
			lobby.Game = GameServer.CreateGame(lobby);
			if (lobby.Game == null) {
				SendToSeats(lobby, seat => new DataLobbyEvent { LobbyID = lobby.Id, EventCode = eLobbyEventCodes.GameCanceled });
				mLobbies.Remove(lobby.Id);
				return;
			}
			lobby.State = eLobbyState.LobbyState_Game_InGame;
			SendToSeats(lobby, seat => new DataStartGame { GameStateID = lobby.Game.GameGuid, PlayerJoinKey = seat.JoinKey, TargetAddress = GameServer.Address, Port = (uint)GameServer.Port });
		}

		/// <summary>
		/// A game for two given clients with the named decks, on a lobby of their own: used by matchmaking, and by
		/// friendly games (friendly: the game's result counts as a friendly one).
		/// </summary>
		public Lobby StartGame(MasterClient first, string firstDeck, MasterClient second, string secondDeck, eGameType gameType, bool friendly = false)
		{
			Lobby lobby = NewLobby(gameType, GameServer.DefaultMap, "", true);
			lobby.Friendly = friendly;
			lobby.Seats.Add(new Seat { Client = first, AccountId = first.AccountId, DeckName = firstDeck });
			lobby.Seats.Add(new Seat { Client = second, AccountId = second.AccountId, DeckName = secondDeck });
			SendToSeats(lobby, seat => Detail(lobby));
			Launch(lobby);
			return lobby;
		}

		/// <summary>
		/// From the game server: the game is over and each player's result has been pushed.
		/// </summary>
		internal void GameFinished(Lobby lobby)
		{
			lobby.State = eLobbyState.LobbyState_Game_Finished;
			SendToSeats(lobby, seat => Detail(lobby));
		}

		void LeaveLobby(MasterClient from, ulong lobbyId)
		{
			Lobby lobby;
			if (mLobbies.TryGetValue(lobbyId, out lobby))
				lobby.Seats.RemoveAll(s => s.AccountId == from.AccountId);
			from.Send(new DataLobbyEvent { LobbyID = lobbyId, EventCode = eLobbyEventCodes.LobbyLeft });
			if (lobby != null && lobby.Seats.Count == 0) {
				mLobbies.Remove(lobbyId);
				if (lobby.Game != null)
					lobby.Game.End(false);
			}
		}

		List<MasterClient> Waiting(eGameType gameType)
		{
			List<MasterClient> list;
			if (!mWaiting.TryGetValue(gameType, out list))
				mWaiting[gameType] = list = new List<MasterClient>();
			return list;
		}

		void StartMatchmaking(MasterClient from, eGameType gameType)
		{
			if (mWaiting.Values.Any(l => l.Contains(from)) || mFound.Values.Any(m => m.Players.Contains(from))) {
				from.Send(new MatchmakingUserUpdate { State = eMatchmakingState.MatchmakingState_Failed_PlayerAlreadyMatchmaking, GameType = gameType });
				return;
			}
			List<MasterClient> waiting = Waiting(gameType);
			waiting.Add(from);
			from.Send(new MatchmakingStarted());
			foreach (MasterClient client in waiting)
				client.Send(new MatchmakingUserUpdate { State = eMatchmakingState.MatchmakingState_Searching, GameType = gameType, PlayerCount = waiting.Count });
			TryMatch(gameType);
		}

		void TryMatch(eGameType gameType)
		{
			List<MasterClient> waiting = Waiting(gameType);
			while (waiting.Count >= 2) {
				FoundMatch match = new FoundMatch { Id = mNextId++, GameType = gameType };
				match.Players.AddRange(waiting.Take(2));
				waiting.RemoveRange(0, 2);
				mFound[match.Id] = match;
				foreach (MasterClient client in match.Players) {
					PushMatchmakingGameFound found = new PushMatchmakingGameFound { MatchmakingGameID = match.Id };
					found.Players.AddRange(match.Players.Select(p => new MatchmakingGamePlayer()));
					client.Send(found);
				}
			}
		}

		void SetReady(MasterClient from, ulong matchId, string deckName)
		{
			FoundMatch match;
			if (!mFound.TryGetValue(matchId, out match) || !match.Players.Contains(from))
				return;
			match.Ready[from] = deckName;
			foreach (MasterClient client in match.Players)
				client.Send(new PushMatchmakingGameFoundPlayerReady { MatchmakingGameID = match.Id, AccountSUID = from.AccountId });
			if (match.Ready.Count < match.Players.Count)
				return;
			mFound.Remove(match.Id);
			foreach (MasterClient client in match.Players)
				client.Send(new PushMatchmakingGameFoundComplete { MatchmakingGameID = match.Id });
			StartGame(match.Players[0], match.Ready[match.Players[0]], match.Players[1], match.Ready[match.Players[1]], match.GameType);
		}

		/// <summary>
		/// A found match ends with a decline: both are told, the one who declined leaves matchmaking and the others
		/// search again.
		/// </summary>
		void Decline(MasterClient from, ulong matchId)
		{
			FoundMatch match;
			if (!mFound.TryGetValue(matchId, out match) || !match.Players.Contains(from))
				return;
			mFound.Remove(match.Id);
			foreach (MasterClient client in match.Players)
				client.Send(new PushMatchmakingGameFoundPlayerDeclined { MatchmakingGameID = match.Id, AccountSUID = from.AccountId });
			foreach (MasterClient client in match.Players.Where(p => p != from && mClients.Contains(p)))
				Waiting(match.GameType).Insert(0, client);
			TryMatch(match.GameType);
		}

		void StopMatchmaking(MasterClient from, bool tell)
		{
			FoundMatch match = mFound.Values.FirstOrDefault(m => m.Players.Contains(from));
			if (match != null)
				Decline(from, match.Id);
			foreach (var pair in mWaiting) {
				if (pair.Value.Remove(from) && tell)
					from.Send(new MatchmakingUserUpdate { State = eMatchmakingState.MatchmakingState_Failed_PlayerCanceled, GameType = pair.Key });
			}
			if (match != null && tell)
				from.Send(new MatchmakingUserUpdate { State = eMatchmakingState.MatchmakingState_Failed_PlayerCanceled, GameType = match.GameType });
		}
	}
}
