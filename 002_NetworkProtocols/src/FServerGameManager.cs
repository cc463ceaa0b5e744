/*
 * Tracks the client's progress through matchmaking, solo lobbies, hosted friendly games and live
 * games by sending protocol requests through FApp.MetaConnection and updating its state from the
 * server's replies. Public requests such as SendStartMatchmakingMessage, CreateSoloLobby and
 * Cancel move the state forward before sending, and the first two roll it back if the send fails.
 * Server pushes enter through OnBotNetMessage, which dispatches by exact message type to the
 * protected handlers. HandleSessionStateResult reconciles local state with a server session
 * snapshot on resume. Each change to CurrentState raises CurrentStateChangedEvent, a change from a
 * busy state into None runs the single queued OnNextIdle action, and a restart request resends the
 * last stored lobby creation message.
 */
using UnityEngine;
using System;
using System.Text;


using NetworkProtocols;
using TangoMeta.Messages;

// This class handles a client's state wrt to connecting to and communicating with the matchmaking server.
//
// It handles encapsulating writing the correct messages and sending them to the
// server, and ensuring that the client's state remains correct wrt what's going
// on with matchmaking server and its current state.

// FServerGameManager (external) Messaging API:
// * FServerGameManager.Cancel
//				to cancel matchmaking or lobby


public enum GameServerState
{
	/// <summary>
	/// The only idle state: IsIdle, IsServerBusy and the OnNextIdle queue all test against None
	/// alone.
	/// </summary>
	None,
	Invalid,
	Connecting,
	Creating,
	InLobby,
	Matchmaking,
	HostingFriendlyGame,
	InGame
}

/// <summary>
/// Request methods return InvalidState when the manager is not idle and NotConnected when
/// SendMessageToServer returns false.
/// </summary>
public enum GameServerActionResult
{
	Success,
	InvalidData,
	InvalidState,
	NotConnected
}

/// <summary>
/// Executed means the action ran synchronously inside OnNextIdle, Queued means it waits for the
/// next transition into None, and FailedAlreadyRegistered means an earlier action still holds the
/// only slot and the new one was dropped.
/// </summary>
public enum OnNextIdleResult
{
	Executed,
	Queued,
	FailedAlreadyRegistered
}

/// <summary>
/// Events are raised synchronously in the middle of state changes, so a subscriber sees the new
/// CurrentState but may see other fields that the calling method has not yet updated.
/// </summary>
public class FServerGameManager
{
	// keyed off of GameServerState changes, for other classes to respond to for logic > layout updates
	public event Action<GameServerState, GameServerState> CurrentStateChangedEvent;

	// raised when creating a solo lobby fails
	public event Action LobbyCreateFailedEvent;
	// raised when a game is about to start
	public event Action GameStartingEvent;
	// raised when chat arrives in a lobby
	public event Action<string, string, NetworkProtocols.eLobbyChatTypes> LobbyChatReceivedEvent;
	// raised on matchmaking status updates
	public event Action<NetworkProtocols.MatchmakingUserUpdate> MatchmakingUpdateEvent;
	// raised when a cancel has completed
	public event Action CancelCompleteEvent;
	// raised when AllowCancel changes
	public event Action<bool> AllowCancelChangedEvent;

	/// <summary>
	/// Deck committed for the current matchmaking, lobby or hosted game; it is sent with the ready
	/// response when a match is found and reused when a restart resends the lobby creation message.
	/// </summary>
	protected string mDeckName;
	/// <summary>
	/// Null when not in a lobby; HandleSessionStateResult maps a server value of 0 to null, and
	/// IsInLobby also treats 0 as no lobby.
	/// </summary>
	protected ulong? mLobbyId;
	/// <summary>
	/// Set when the server reports a found match; PlayerDeclined pushes are ignored unless their ID
	/// equals this value.
	/// </summary>
	protected ulong? mMatchmakingGameId;
	/// <summary>
	/// Kept together with mDeckName so HandleSessionStateResult can start matchmaking again with
	/// the same game type when a resume finds the state dropped to None.
	/// </summary>
	protected NetworkProtocols.eGameType? mMatchmakingGameType;
	/// <summary>
	/// Three-valued: true for matchmaking, false for a solo lobby this client asked to create
	/// (which makes a Setup lobby detail start the game), null when neither is pending.
	/// </summary>
	protected bool? mGameIsMultiplayer;
	/// <summary>
	/// Single slot filled by OnNextIdle; CheckOnIdle clears it before invoking it, and Cancel
	/// discards it.
	/// </summary>
	protected Action mNextIdleAction;
	/// <summary>
	/// Last solo lobby creation request, kept so RestartIfRequested can send the same message
	/// again.
	/// </summary>
	protected NetworkProtocols.BotNetMessage mLobbyCreateMessage;
	/// <summary>
	/// Join key recorded by ConnectToGame; HandleSessionStateResult compares it with Guid.Empty to
	/// tell whether the server's game is one this client already connected to.
	/// </summary>
	protected Guid mPlayerJoinKey = Guid.Empty;
	/// <summary>
	/// Write through CurrentState rather than this field so the change event and the idle check
	/// run.
	/// </summary>
	protected GameServerState mCurrentState;
	/// <summary>
	/// Cleared while a stop or leave request is in flight or a game is launching, so further Cancel
	/// calls are ignored until a handler sets it back.
	/// </summary>
	protected bool mAllowCancel = true;

	public FServerGameManager()
	{
	}

	/// <summary>
	/// True in exactly the three states for which Cancel has a specific action: lobby, hosting and
	/// matchmaking.
	/// </summary>
	public bool IsPreGame
	{
		get { return (this.CurrentState == GameServerState.InLobby ||
						this.CurrentState == GameServerState.HostingFriendlyGame ||
						this.CurrentState == GameServerState.Matchmaking); }
	}
	public bool IsIdle
	{
		get { return (this.CurrentState == GameServerState.None); }
	}
	/// <summary>
	/// Exact negation of IsIdle, so Creating, Connecting and InGame all count as busy.
	/// </summary>
	public bool IsServerBusy
	{
		get { return (this.CurrentState != GameServerState.None); }
	}
	public string CommittedDeckName
	{
		get { return this.mDeckName; }
	}
	protected bool HaveOnIdleAction
	{
		get { return (!object.ReferenceEquals(mNextIdleAction, null) ); }
	}
	public GameServerState CurrentState
	{
		get { return this.mCurrentState; }
		// Assigning the current value does nothing: no log, no event, no idle check.
		set
		{
			if (value != this.mCurrentState)
			{
				// IsIdle here still reports the old state because the field has not been changed
				// yet.
				FCoreUtil.Log("Changing ServerGameManager.CurrentState from {0} to {1} (IsIdle={2})",
								this.mCurrentState,
								value,
								this.IsIdle);
				GameServerState oldState = this.mCurrentState;
				// Captured before the assignment so the queued idle action runs only on a
				// transition from a busy state into None; for example InLobby to None runs it,
				// while None to Matchmaking does not.
				bool wasIdle = this.IsIdle;
				// The field is updated before the event so subscribers reading CurrentState see
				// the new value, and CheckOnIdle comes after the event so a queued action starts
				// only once subscribers have reacted.
				this.mCurrentState = value;

				if (CurrentStateChangedEvent!=null)
					CurrentStateChangedEvent(oldState, value);

				if (!wasIdle)
					CheckOnIdle();
			}
		}
	}
	public ulong? CurrentLobbyId
	{
		get { return mLobbyId; }
	}
	public ulong? CurrentMatchmakingId
	{
		get { return mMatchmakingGameId; }
	}
	public bool? CurrentGameIsMultiplayer
	{
		get { return mGameIsMultiplayer; }
	}
	public NetworkProtocols.eGameType? CurrentMatchmakingGameType
	{
		get { return mMatchmakingGameType; }
	}
	/// <summary>
	/// True only for lobbies created from RequestSoloLobbyCreate; skirmish lobbies and matchmaking
	/// set it false, so RestartCurrentGame ignores them unless forced.
	/// </summary>
	public bool AllowRestart { get; protected set; }
	/// <summary>
	/// Set by RestartCurrentGame and reset by RestartIfRequested; while set, a Game_Finished lobby
	/// detail keeps the lobby instead of leaving it.
	/// </summary>
	public bool RestartRequested { get; protected set; }
	public bool AllowCancel
	{
		get { return mAllowCancel; }
		// Raises AllowCancelChangedEvent on every assignment, even when the value is unchanged, so
		// listeners are notified each time a handler sets it.
		protected set
		{
			mAllowCancel = value;
			if (AllowCancelChangedEvent != null)
				AllowCancelChangedEvent(value);
		}
	}

	// informational only
	public string StateSummary
	{
		get { return string.Format("CurrentState={0}, mLobbyId={1}, mMatchmakingGameId={2}, mGameIsMultiplayer={3}, mMatchmakingGameType={4}",
			CurrentState,
			mLobbyId,
			mMatchmakingGameId,
			mGameIsMultiplayer,
			mMatchmakingGameType); }
	}

	// called when the user hosts a friendly game
	public void SetHostingFriendlyGame(string deckName)
	{
		// Unlike the matchmaking and lobby requests, nothing is sent and no idle check is made.
		// The state changes before mDeckName, so CurrentStateChangedEvent subscribers still see
		// the previous deck name.
		this.CurrentState = GameServerState.HostingFriendlyGame;
		this.mDeckName = deckName;
	}

	public void ClearHostingFriendlyGame()
	{
		// The deck is cleared before the state change, so a queued idle action run by the
		// transition to None sees no committed deck.
		this.mDeckName = null;
		this.CurrentState = GameServerState.None;
	}

	public GameServerActionResult SendStartMatchmakingMessage(NetworkProtocols.eGameType gameType, string deckName)
	{
		if (!this.IsIdle)
		{
			FCoreUtil.Warning("SendStartMatchmakingMessage - shouldn't be calling this as we are not idle (current state is {0}", this.CurrentState);
			return GameServerActionResult.InvalidState;
		}

		// The state and fields are set before sending, so they are already in place when replies
		// arrive.
		GameServerState oldState = this.CurrentState;
		this.CurrentState = GameServerState.Matchmaking;
		this.mMatchmakingGameType = gameType;
		this.mDeckName = deckName;
		this.mGameIsMultiplayer = true;

		NetworkProtocols.StartMatchmakingSolo message = new NetworkProtocols.StartMatchmakingSolo();
		message.GameType = gameType;

		// Matchmaking can be cancelled until a match is found, but a matchmade game is never
		// restartable.
		this.AllowCancel = true;
		this.AllowRestart = false;
		if (FApp.MetaConnection.SendMessageToServer(message))
			return GameServerActionResult.Success;
		else
		{
			// The rollback is a Matchmaking to None transition, so it also runs any queued
			// OnNextIdle action before the fields below are cleared.
			this.CurrentState = oldState;
			this.mDeckName = null;
			this.mGameIsMultiplayer = null;
			this.mMatchmakingGameType = null;
			return GameServerActionResult.NotConnected;
		}
	}

	// Note that this function doesn't actually restart the current game. Instead it
	// sets RestartRequested and FApp.IsRestartingGame, so that the game is started
	// again once the current one has ended.
	public void RestartCurrentGame(bool force = false)
	{
		// If we aren't currently in a game, or the game hasn't actually started yet,
		// there's no reason to restart the game
		if (this.CurrentState != GameServerState.InGame || !this.AllowRestart)
		{
			// force skips both checks; for example with CurrentState InLobby and force false the
			// call only logs and returns.
			if (!force)
			{
				FCoreUtil.Log("Not setting RestartRequested because (CurrentState({0}) != GameServerState.InGame || !AllowRestart({1})",
								this.CurrentState,
								this.AllowRestart);
				return;
			}
		}

		FCoreUtil.Log("Setting RestartRequested");

		// Nothing is sent here; the restart happens in RestartIfRequested, reached from a
		// LobbyLeft event, a LobbyClosed response or, when forced, QuitGameCompleteEvent.
		FApp.IsRestartingGame = true;
		RestartRequested = true;
		if (force)
		{
			// Only the forced path subscribes here; RestartIfRequested removes one subscription
			// each time it runs.
			FApp.QuitGameCompleteEvent += RestartIfRequested;
		}
	}

	public GameServerActionResult CreateSoloLobby(int dbid, string deckName)
	{
		// Both creation methods only build the request; the idle check, state change and send all
		// happen in CreateSoloLobbyInternal.
		NetworkProtocols.RequestSoloLobbyCreate message = new NetworkProtocols.RequestSoloLobbyCreate();
		message.LevelDBID = dbid;
		message.DeckName = deckName;
		return CreateSoloLobbyInternal(message, deckName);
	}

	public GameServerActionResult CreateSoloSkirmishLobby(string mapName, string difficulty, string deckName, bool practiceGame, int aiFactionDBID)
	{
		NetworkProtocols.RequestSoloSkirmishLobbyCreate message = new NetworkProtocols.RequestSoloSkirmishLobbyCreate();
		message.MapHandle = mapName;
		message.Difficulty = difficulty;
		message.DeckName = deckName;
		message.PracticeGame = practiceGame;
		message.AIFactionDBID = aiFactionDBID;
		return CreateSoloLobbyInternal(message, deckName);
	}

	public OnNextIdleResult OnNextIdle(Action action)
	{
		// A second registration is refused rather than replacing the action already waiting.
		if (mNextIdleAction != null)
		{
			FCoreUtil.Warning("FServerGameManager can't register an OnNextIdle handler because one is already registered");
			return OnNextIdleResult.FailedAlreadyRegistered;
		}

		if (this.IsIdle)
		{
			// When already idle the action runs synchronously inside this call and is never
			// stored.
			action();
			return OnNextIdleResult.Executed;
		}
		mNextIdleAction = action;
		return OnNextIdleResult.Queued;
	}

	public void Cancel()
	{
		// A pending idle action takes priority: this Cancel only drops it and reports completion,
		// without touching the server or the state, and a further Cancel is needed to leave
		// matchmaking or a lobby.
		if (HaveOnIdleAction)
		{
			// i think this is appropriate, will get us back to our level before
			// restarting a game, so if a restart was canceled we are no longer
			// trying to restart a game or get to the correct state to do so
			mNextIdleAction=null;
			if (CancelCompleteEvent!=null) CancelCompleteEvent();
			return;
		}

		// AllowCancel is false while a stop or leave is in flight, so repeated calls are ignored
		// until a server reply sets it true again.
		if (!AllowCancel)
			return;

		// Each branch only sends a request; the matching reply is handled later, a PlayerCanceled
		// MatchmakingUserUpdate for matchmaking or a LobbyLeft event for a lobby.
		switch (this.CurrentState)
		{
			case GameServerState.Matchmaking:
				this.StopMatchmaking();
				break;

			case GameServerState.HostingFriendlyGame:
				if (FApp.SocialManager != null)
				{
					FriendlyGameInfo hosted = FApp.SocialManager.GetHostedFriendlyGame();
					if (hosted != null)
					{
						FApp.SocialManager.SendRequestCancelFriendlyGame(hosted.DocID);
					}
				}
				break;

			case GameServerState.InLobby:
				this.LeaveLobby();
				break;

			case GameServerState.None:
				break;

			default:
				FCoreUtil.Warning("FServerGameManager not sure how to handle Cancel when in state '{0}'", this.CurrentState.ToString());
				break;
		}

		// The state drops to None at once, before the server answers, so a match found after this
		// point is declined by OnMatchmakingGameFound. In InLobby with no lobby ID, LeaveLobby
		// sends nothing but the state still resets.
		this.CurrentState = GameServerState.None;
	}

	///////// PROTECTED METHODS //////////////////////

	// If a restart is in progress, see if we can kick off the restart. This function is called
	// after a lobby has been left or closed, and after quitting the current game has completed.
	protected void RestartIfRequested()
	{
		FCoreUtil.Log("RestartIfRequested - (RestartRequested={0})", RestartRequested);
		// Removes this handler from QuitGameCompleteEvent whichever path called it; removing a
		// handler that is not subscribed has no effect.
		FApp.QuitGameCompleteEvent -= RestartIfRequested;

		if (RestartRequested)
		{
			// Cleared first and set again only on the wait-for-quit path, so every other outcome
			// consumes the request.
			RestartRequested = false;

			if (mLobbyCreateMessage != null)
			{
				// Idle with no quit in progress resends the stored message at once; idle but still
				// quitting re-arms on QuitGameCompleteEvent; busy defers through OnNextIdle unless
				// that slot is taken, in which case the request is dropped.
				if (this.IsIdle)
				{
					if (FApp.IsQuittingGame)
					{
						FCoreUtil.Log("RestartIfRequested - IsIdle, but FApp.IsQuittingGamem so waiting for now");
						RestartRequested = true;
						FApp.QuitGameCompleteEvent += RestartIfRequested;
					}
					else
					{
						FCoreUtil.Log("RestartIfRequested - IsIdle, so resending mLobbyCreateMessage");
						AllowRestart = (mLobbyCreateMessage is NetworkProtocols.RequestSoloLobbyCreate);
						this.CreateSoloLobbyInternal(mLobbyCreateMessage, mDeckName);
					}
				}
				else 
				if (!HaveOnIdleAction)
				{
					FCoreUtil.Log("RestartIfRequested - !IsIdle, but !HaveOnIdleAction, so OnNextIdle to resend mLobbyCreateMessage");
					// The lambda reads mLobbyCreateMessage and mDeckName when it runs, not now, so
					// a lobby created in between changes what is resent.
					OnNextIdle(() =>
					{
						AllowRestart = (mLobbyCreateMessage is NetworkProtocols.RequestSoloLobbyCreate);
						this.CreateSoloLobbyInternal(mLobbyCreateMessage, mDeckName);
					});
				}
				else
				{
					FCoreUtil.Log("RestartIfRequested - RestartRequested, but !IsIdle && HaveOnIdleAction, so we can't do anything here");
				}
			}
			else
			{
				FCoreUtil.Log("RestartIfRequested - RestartRequested, but mLobbyCreateMessage == null");
			}
		}
	}

	protected void CheckOnIdle()
	{
		// The slot is cleared before invoking, so the action may register a new OnNextIdle action
		// or change CurrentState, re-entering this method, without running itself twice.
		if (IsIdle && mNextIdleAction != null)
		{
			FCoreUtil.Log("FServerGameManager: Executing OnIdle action");
			Action action = mNextIdleAction;
			mNextIdleAction=null;
			action();
		}
	}

	protected void StopMatchmaking()
	{
		// The state is not changed here; AllowCancel stays false until a PlayerCanceled
		// MatchmakingUserUpdate sets it true.
		this.AllowCancel = false;

		NetworkProtocols.StopMatchmaking message = new NetworkProtocols.StopMatchmaking();
		FApp.MetaConnection.SendMessageToServer(message);
	}

	public void LeaveLobby()
	{
		// Without a lobby ID nothing is sent and AllowCancel is left as it was.
		if (this.mLobbyId.HasValue)
		{
			this.AllowCancel = false;

			NetworkProtocols.RequestLobbyLeave message = new NetworkProtocols.RequestLobbyLeave();
			message.LobbyID = this.mLobbyId.Value;

			FApp.MetaConnection.SendMessageToServer(message);
		}
	}

	public bool SendLobbyChat(string message, NetworkProtocols.eLobbyChatTypes chatType)
	{
		// IsInLobby guarantees mLobbyId has a nonzero value before Value is read below; the return
		// value is the send result.
		if (!IsInLobby() )
		{
			return false;
		}

		NetworkProtocols.RequestSendLobbyChat chatMessage = new NetworkProtocols.RequestSendLobbyChat();
		chatMessage.ChatLine = message;
		chatMessage.LobbyID = mLobbyId.Value;
		chatMessage.TeamOnly = false;
		chatMessage.ChatType = chatType;

		return FApp.MetaConnection.SendMessageToServer(chatMessage);
	}

	public bool IsInLobby()
	{
		return (this.mLobbyId.HasValue && this.mLobbyId.Value!=0uL);
	}

	public void HandleSessionStateResult(TangoMeta.Messages.SessionStateResult sessionStateResult)
	{
		if (sessionStateResult == null)
			return;

		// Snapshots are ignored entirely when the connection does not support BotNet messages.
		if (!FApp.MetaConnection.SupportsBotNetMessages)
			return;

		// Captured before any handling so the matchmaking restart at the end can see where the
		// client was.
		GameServerState oldState = this.mCurrentState;
		if (sessionStateResult.LobbyID == 0uL)
			this.mLobbyId = null;
		else
			this.mLobbyId = sessionStateResult.LobbyID;

		if (sessionStateResult.MatchmakingGameID == 0uL)
			this.mMatchmakingGameId = null;
		else
			this.mMatchmakingGameId = sessionStateResult.MatchmakingGameID;

		// Checked in priority order: a nonempty game join key wins over matchmaking, which wins
		// over a lobby; with none of them the state resets to None, except that
		// HostingFriendlyGame is kept.
		if (sessionStateResult.GameJoinKey.HasValue &&
			sessionStateResult.GameJoinKey != Guid.Empty)
		{
			Guid gameStateID = sessionStateResult.GameStateId.HasValue ? sessionStateResult.GameStateId.Value : Guid.Empty;

			// Reconnects when the key is unknown locally or no game world exists; only a known key
			// with a live VisWorld keeps the current connection and just marks the state InGame.
			if (mPlayerJoinKey == Guid.Empty)
			{
				FCoreUtil.Log("On resume, server reports that we are in a game that we aren't aware of, so connecting now");
				this.ConnectToGame(sessionStateResult.GameAddress, sessionStateResult.GamePort, sessionStateResult.GameJoinKey.Value, gameStateID);
			}
			else if (FApp.VisWorld == null)
			{
				FCoreUtil.Log("On resume, server reports that we are in a game that we were aware of, but don't appear to have been connected to. Connecting now...");
				this.ConnectToGame(sessionStateResult.GameAddress, sessionStateResult.GamePort, sessionStateResult.GameJoinKey.Value, gameStateID);
			}
			else
			{
				FCoreUtil.Log("On resume, server reports that we are in a game that we're already aware of, so keeping current state");
				this.CurrentState = GameServerState.InGame;
			}
		}
		else if (sessionStateResult.IsMatchmaking)
		{
			// if we are currently in matchmaking, don't change our status
			if (oldState == GameServerState.Matchmaking)
			{
				FCoreUtil.Log("On resume, server reports that we are matchmaking.");
				this.CurrentState = GameServerState.Matchmaking;
				this.AllowCancel = true;
			}
			else
			if (oldState == GameServerState.None)
			{
				StopMatchmaking();
			}
		}
		else if (mLobbyId != null) // we are currently in a lobby
		{
			FCoreUtil.Log("On resume, server reports that we are in lobby with ID {0}", mLobbyId);
			this.CurrentState = GameServerState.InLobby;
		}
		else
		{
			if (this.mCurrentState!=GameServerState.None)
			{
				FCoreUtil.Log("On resume, server reports that we are not in any game, lobby, or matchmaking, so resetting our state");
				// HostingFriendlyGame is kept even though the server reports nothing; assigning
				// the same value raises no event.
				if (oldState == GameServerState.HostingFriendlyGame)
					this.CurrentState = GameServerState.HostingFriendlyGame;
				else
					this.CurrentState = GameServerState.None;
			}
		}

		// if we still have a game world but the server says we aren't in a game, get the
		// user back to the main menu unless a game result is still on its way to us
		if (this.CurrentState != GameServerState.InGame && FApp.VisWorld != null)
		{
			// A snapshot carrying a GameResultPush leaves the game world open so the result can
			// still arrive; without one FApp.QuitGame runs.
			if (!(FApp.MetaConnection.SupportsBotNetMessages &&
				sessionStateResult.IsCarryingMessage(typeof(TangoMeta.Messages.GameResultPush))))
			{
				FApp.QuitGame();
			}
		}

		// If we were matchmaking before and our state is None, the connection between vis
		// and client must have been disrupted. Restart matchmaking.
		if (oldState == GameServerState.Matchmaking &&
			this.mCurrentState == GameServerState.None &&
			mMatchmakingGameType != null &&
			mDeckName != null)
		{
			FCoreUtil.Log("On resume, client was previously matchmaking. New state is None, so starting matchmaking again.");
			// Example: the snapshot showed no game, matchmaking or lobby, so the state fell from
			// Matchmaking to None; the idle check in SendStartMatchmakingMessage then passes and
			// the stored type and deck are sent again.
			SendStartMatchmakingMessage(mMatchmakingGameType.Value, mDeckName);
		}
	}

	//////// INTERNAL METHODS

	protected GameServerActionResult CreateSoloLobbyInternal(NetworkProtocols.BotNetMessage message, string deckName)
	{
		if (!this.IsIdle)
		{
			FCoreUtil.Warning("FServerGameManager({0}) - shouldn't be calling this as we are not idle (current state is {1})", message.GetType().Name, this.CurrentState);
			return GameServerActionResult.InvalidState;
		}

		// Stored before the send so RestartIfRequested can resend it; it is kept even if the send
		// fails.
		this.mLobbyCreateMessage = message;
		this.AllowRestart = message is NetworkProtocols.RequestSoloLobbyCreate;

		// false marks a solo lobby this client created, which makes OnDataLobbyDetail send
		// RequestLobbyStartGame when the lobby reaches Setup.
		this.mGameIsMultiplayer = false;
		this.mDeckName = deckName;

		GameServerState oldState = this.CurrentState;
		this.CurrentState = GameServerState.Creating;

		this.mGameIsMultiplayer = false;

		if (FApp.MetaConnection.SendMessageToServer(message))
			return GameServerActionResult.Success;
		else
		{
			// Only the state is restored; mLobbyCreateMessage, mDeckName and mGameIsMultiplayer
			// keep their new values, and the Creating to None transition runs any queued idle
			// action.
			this.CurrentState = oldState;
			return GameServerActionResult.NotConnected;
		}
	}

	protected void DeclineMatchmaking(ulong matchmakingGameId)
	{
		NetworkProtocols.RequestMatchmakingGameFoundSetDeclined message = new NetworkProtocols.RequestMatchmakingGameFoundSetDeclined();
		message.MatchmakingGameID = matchmakingGameId;

		FApp.MetaConnection.SendMessageToServer(message);
	}

	protected void OnMatchmakingGameFound(NetworkProtocols.PushMatchmakingGameFound message)
	{
		if (this.mCurrentState == GameServerState.None)
		{
			// matchmaking was canceled (we are not in the matchmaking state) so decline
			DeclineMatchmaking(message.MatchmakingGameID);
			return;
		}

		// Any state other than None accepts the match and reports ready with the committed deck.
		this.mMatchmakingGameId = message.MatchmakingGameID;

		NetworkProtocols.RequestMatchmakingGameFoundSetReady responseMessage = new NetworkProtocols.RequestMatchmakingGameFoundSetReady();
		responseMessage.MatchmakingGameID = message.MatchmakingGameID;
		responseMessage.DeckName = this.mDeckName;

		FApp.MetaConnection.SendMessageToServer(responseMessage);

		// Cancel is blocked once ready is sent; OnGameFoundPlayerDeclined re-enables it if another
		// player declines this same game.
		this.AllowCancel = false;
	}

	protected void OnMatchmakingUserUpdate(NetworkProtocols.MatchmakingUserUpdate message)
	{
		switch (message.State)
		{
			// Only PlayerCanceled changes state; every other update state just reaches
			// MatchmakingUpdateEvent.
			case NetworkProtocols.eMatchmakingState.MatchmakingState_Failed_PlayerCanceled:
				// With a lobby ID the method returns before the final event, so nothing is reset
				// and MatchmakingUpdateEvent is not raised for this message.
				if (this.mLobbyId != null)
				{
					FCoreUtil.Log("Canceled matchmaking, but we have a lobby ID ({0}), so not clearing cancel flag", this.mLobbyId);
					return;
				}

				// A found game ID is dropped only while still Matchmaking; for example in
				// Matchmaking with ID 42 the ID is cleared and the cancel completes, while in
				// InGame the whole update is ignored.
				if (this.mMatchmakingGameId != null)
				{
					if (this.CurrentState == GameServerState.Matchmaking)
						this.mMatchmakingGameId = null;
					else
					{
						FCoreUtil.Log("Canceled matchmaking, but we have a game ID ({0}), so not clearing cancel flag", this.mMatchmakingGameId);
						return;
					}
				}

				this.mGameIsMultiplayer = null;
				this.CurrentState = GameServerState.None;

				// CancelCompleteEvent fires before AllowCancel becomes true, so subscribers still
				// see cancelling disabled.
				if (CancelCompleteEvent != null)
					CancelCompleteEvent();

				this.AllowCancel = true;
				break;
		}

		if (MatchmakingUpdateEvent!=null)
			MatchmakingUpdateEvent(message);
	}

	protected void OnGameFoundComplete(NetworkProtocols.PushMatchmakingGameFoundComplete message)
	{
		// The server has finished assembling the match, so cancelling stays blocked from here on.
		this.mMatchmakingGameId = message.MatchmakingGameID;
		this.AllowCancel = false;
	}

	protected void OnDataStartGame(NetworkProtocols.DataStartGame message)
	{
		// Raised before connecting, so subscribers run while the state is still the pre-game one.
		if (GameStartingEvent != null)
			GameStartingEvent();

		this.ConnectToGame(message.TargetAddress, message.Port, message.PlayerJoinKey, message.GameStateID);
	}

	protected void ConnectToGame(string address, uint port, Guid playerJoinKey, Guid gameStateId)
	{
		// A repeated key is logged but not rejected; HandleSessionStateResult relies on
		// reconnecting with a known key when no game world exists.
		if (playerJoinKey == mPlayerJoinKey)
		{
			FCoreUtil.Log("Attempting to connect to game with join key {0}, but we have already connected to that game. Doing it again anyway...", playerJoinKey);
		}

		// A port above 65535 is outside the TCP/UDP range, so Cancel unwinds the current pre-game
		// state instead, and Convert.ToInt32 below only sees values that fit.
		if (port > 65535uL)
		{
			FCoreUtil.Error("Server has provided invalid port number {0}", port);
			this.Cancel();
			return;
		}

		FSimGameConnectionHelper.CreateAndConnect(address, Convert.ToInt32(port), playerJoinKey, null, gameStateId);

		// State, key and AllowCancel are set after CreateAndConnect returns; moving to InGame
		// never reaches None, so no idle action runs here.
		this.CurrentState = GameServerState.InGame;
		mPlayerJoinKey = playerJoinKey;
		this.AllowCancel = false;
	}

	protected void OnDataLobbyEvent(NetworkProtocols.DataLobbyEvent message)
	{
		switch (message.EventCode)
		{
			case NetworkProtocols.eLobbyEventCodes.LobbyLeft:
				// LobbyLeft answers LeaveLobby. Setting None already runs and clears any queued
				// idle action through the setter, before the check that follows.
				this.mLobbyId = null;
				this.mGameIsMultiplayer = null;
				this.CurrentState = GameServerState.None;

				if (CancelCompleteEvent != null && !HaveOnIdleAction)
					CancelCompleteEvent();

				AllowCancel = true;
				// Called last so a resent lobby request starts from None with cancel re-enabled.
				RestartIfRequested();
				break;

			// GameCanceled arrives if the server or some third party canceled
			// our game (rather than us)
			case NetworkProtocols.eLobbyEventCodes.GameCanceled:

			// GameServerCrashed ... who knows what happened to this guy. It means
			// the game we were in crashed
			case NetworkProtocols.eLobbyEventCodes.GameServerCrashed:

				// With a game world the quit is left to the dialog's OK button; without one
				// AllowCancel is forced true so the Cancel call below is not ignored.
				if (FApp.VisWorld != null)
				{
					// if we are actually in the game, we need to quit back
					// to the main menu
					FApp.HUD.OpenOkDialog( FLoc.GetString("MP.DisconnectedTitle"), FLoc.GetString("MP.DisconnectedLobbyEvent"), () => FApp.QuitGame(), null, null, FUIPage.TransitionStyles.Fade );
				}
				else
				{
					AllowCancel = true;
					Cancel();
					FApp.HUD.OpenOkDialog( FLoc.GetString("MP.Matchmaking.Error.Title"), FLoc.GetString("MP.Matchmaking.ErrorConnect.Body"), null, null, null, FUIPage.TransitionStyles.Fade);
				}
				break;
		}
	}

	protected void OnDataLobbyDetail(NetworkProtocols.DataLobbyDetail message)
	{
		switch (message.CurrentState)
		{
			case NetworkProtocols.eLobbyState.LobbyState_Setup:
				// Setup records the lobby and enters InLobby; for a solo lobby this client
				// created, the start request carries the server's session token from this message.
				this.mLobbyId = message.LobbyID;
				this.CurrentState = GameServerState.InLobby;

				// if we were the one who created the solo lobby, then start the game
				if (this.mGameIsMultiplayer != null && this.mGameIsMultiplayer == false)
				{
					// if this is a RESTART request, we could have a null CurrentState (since it isn't idle
					// since we are still restarting the CURRENT game). If this is the case, we need to just
					// ditch the lobby we just created so that we can initiate the restart
					if (CurrentState == GameServerState.None)
						LeaveLobby();
					else
					{
						NetworkProtocols.RequestLobbyStartGame lobbyMessage = new NetworkProtocols.RequestLobbyStartGame(message.SessionToken);
						lobbyMessage.LobbyID = message.LobbyID;

						FApp.MetaConnection.SendMessageToServer(lobbyMessage);
					}
				}

				break;

			// A mismatched lobby ID is only logged; AllowCancel is cleared either way.
			case NetworkProtocols.eLobbyState.LobbyState_Game_Launching:
				if (message.LobbyID != this.mLobbyId)
					FCoreUtil.Log("Received LobbyState_Game_Launching for lobby ID {0}, but we are not in this lobby (current is '{1}'). Ignoring.", message.LobbyID, mLobbyId);

				this.AllowCancel = false;
				break;

			case NetworkProtocols.eLobbyState.LobbyState_Game_InGame:
				if (message.LobbyID != this.mLobbyId)
					FCoreUtil.Warning("Server reports that we are in a game belonging to lobby '{0}', but we think we're in lobby '{1}'", message.LobbyID, this.mLobbyId);

				break;

			case NetworkProtocols.eLobbyState.LobbyState_Game_Finished:
				// This arrives when the server knows that the game is over (whether naturally,
				// in surrender, or abandoned).
				if (this.CurrentState == GameServerState.InLobby)
					LeaveLobby();
				else if (CurrentState == GameServerState.None)
					FCoreUtil.Log("Would have set CurrentState to InLobby from None here (due to DataLobbyDetail with state=LobbyState_Game_Finished");
				else
				{
					this.CurrentState = GameServerState.InLobby;
					this.mMatchmakingGameId = null;
					if (!RestartRequested)
						LeaveLobby();
				}
				break;

			case NetworkProtocols.eLobbyState.LobbyState_Game_PostGame:
				// we ignore this message
				break;

			default:
				FCoreUtil.Warning("Received DataLobbyDetail message with unhandled state '{0}' for lobby ID {1}", message.CurrentState, message.LobbyID);
				break;
		}
	}

	protected void OnResponseLobbyRequest(NetworkProtocols.ResponseLobbyRequest message)
	{
		switch (message.Result)
		{
			case NetworkProtocols.eLobbyRequestResult.LobbyRequest_Succeeded:
				// Plain success changes nothing here.
				break;

			case NetworkProtocols.eLobbyRequestResult.LobbyRequest_Succeeded_LobbyClosed:
				// Clears the lobby fields like LobbyLeft, but raises no CancelCompleteEvent and
				// leaves AllowCancel as it was.
				this.mLobbyId = null;
				this.mGameIsMultiplayer = null;
				this.mMatchmakingGameType = null;
				this.CurrentState = GameServerState.None;

				RestartIfRequested();

				break;


			case NetworkProtocols.eLobbyRequestResult.LobbyRequest_Failed_NotEveryoneReady:
				FCoreUtil.Warning("FServerGameManager.OnResponseLobbyRequest - received LobbyRequest_Failed_NotEveryoneReady: client shouldn't be doing anything that could cause this to happen");
				break;
		
			default:
				FCoreUtil.Warning("FServerGameManager.OnResponseLobbyRequest - No handler for eLobbyRequestResult.{0}", message.Result.ToString());
				break;
		}
	}

	protected void OnResponseSoloLobbyCreate(NetworkProtocols.ResponseSoloLobbyCreate message)
	{
		switch (message.ResponseCode)
		{
			// Only Failure is handled; other response codes change nothing here.
			case NetworkProtocols.eSpecialLobbyEventCodes.Failure:
				this.mMatchmakingGameId = null;
				this.mLobbyId = null;
				this.mGameIsMultiplayer = null;
				this.mMatchmakingGameType = null;
				this.CurrentState = GameServerState.None;

				if (LobbyCreateFailedEvent != null)
				{
					FCoreUtil.Warning("OnResponseSoloLobbyCreate: Failure.  Calling LobbyCreateFailedEvent");
					LobbyCreateFailedEvent();
				}

				// If the loading page is still on top after the failure, every page is removed and
				// the blade page is pushed in its place.
				if (FApp.HUD.TopPage == FApp.HUD.PageLoad)
				{
					FCoreUtil.Warning("OnResponseSoloLobbyCreate: Failure. PageLoad is on top. bailing to blade to prevent an infinite loading screen");
					FApp.HUD.RemoveAllUIPages();
					FApp.HUD.PushPage(FApp.HUD.PageBlade);
				}
				break;
		}
	}

	protected void OnDataLobbyChat(NetworkProtocols.DataLobbyChat message)
	{
		if (LobbyChatReceivedEvent != null)
			LobbyChatReceivedEvent(message.PlayerName, message.ChatLine, message.ChatType);
	}

	protected void OnGameFoundPlayerDeclined(NetworkProtocols.PushMatchmakingGameFoundPlayerDeclined message)
	{
		// A null mMatchmakingGameId never equals the message's ID, so declines arriving with no
		// current game are ignored.
		if (message.MatchmakingGameID != mMatchmakingGameId)
		{
			FCoreUtil.Log("Received PushMatchmakingGameFoundPlayerDeclined for game ID '{0}', which does not match our current ({1}). Ignoring.", message.MatchmakingGameID, mMatchmakingGameId);
			return;
		}

		this.AllowCancel = true;
	}

	public bool OnBotNetMessage(NetworkProtocols.BotNetMessage message)
	{
		// Matching uses exact GetType equality, so a subclass of any listed message falls to the
		// final branch and returns false.
		System.Type messageType = message.GetType();

		if (messageType == typeof(NetworkProtocols.MatchmakingUserUpdate))
		{
			NetworkProtocols.MatchmakingUserUpdate notifyMessage = message as NetworkProtocols.MatchmakingUserUpdate;
			FCoreUtil.Log("Matchmaking user update: State={0}, Average Wait (ms)={1}, Current Wait (ms)={2}, GameType={3}, MatchmakingType={4}, PlayerCount={5}, Population={6}",
				notifyMessage.State.ToString(),
				notifyMessage.AverageWaitTimeMS,
				notifyMessage.CurrentWaitTimeMS,
				notifyMessage.GameType.ToString(),
				notifyMessage.MatchmakingType.ToString(),
				notifyMessage.PlayerCount,
				notifyMessage.Population);
			OnMatchmakingUserUpdate(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.MatchmakingStarted))
		{
			// MatchmakingStarted and PlayerReady are only logged but still count as handled.
			FCoreUtil.Log("Matchmaking started");
		}
		else if (messageType == typeof(NetworkProtocols.PushMatchmakingGameFound))
		{
			NetworkProtocols.PushMatchmakingGameFound notifyMessage = message as NetworkProtocols.PushMatchmakingGameFound;
			FCoreUtil.Log("Matchmaking game found. ID={0}, Players.Count={1}",
				notifyMessage.MatchmakingGameID,
				notifyMessage.Players.Count);
			this.OnMatchmakingGameFound(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.PushMatchmakingGameFoundPlayerReady))
		{
			NetworkProtocols.PushMatchmakingGameFoundPlayerReady notifyMessage = message as NetworkProtocols.PushMatchmakingGameFoundPlayerReady;
			FCoreUtil.Log("Matchmaking game found player ready. ID={0}, Account.SUID={1}",
				notifyMessage.MatchmakingGameID,
				notifyMessage.AccountSUID);
		}
		else if (messageType == typeof(NetworkProtocols.PushMatchmakingGameFoundComplete))
		{
			NetworkProtocols.PushMatchmakingGameFoundComplete notifyMessage = message as NetworkProtocols.PushMatchmakingGameFoundComplete;
			FCoreUtil.Log("Matchmaking game found complete. ID={0}",
				notifyMessage.MatchmakingGameID);
			this.OnGameFoundComplete(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.DataLobbyDetail))
		{
			NetworkProtocols.DataLobbyDetail notifyMessage = message as NetworkProtocols.DataLobbyDetail;
			FCoreUtil.Log("Data lobby detail. LobbyID={0}, Name={1}, CurrentState={2}, GameType={3}, GameMapHandle={4}",
				notifyMessage.LobbyID,
				notifyMessage.Name,
				notifyMessage.CurrentState.ToString(),
				notifyMessage.GameType.ToString(),
				notifyMessage.GameMapHandle);
			this.OnDataLobbyDetail(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.DataLobbyEvent))
		{
			NetworkProtocols.DataLobbyEvent notifyMessage = message as NetworkProtocols.DataLobbyEvent;
			FCoreUtil.Log("Data lobby event. LobbyID={0}, Code={1}, Value={2}",
				notifyMessage.LobbyID,
				notifyMessage.EventCode.ToString(),
				notifyMessage.Value);
			this.OnDataLobbyEvent(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.DataStartGame))
		{
			NetworkProtocols.DataStartGame notifyMessage = message as NetworkProtocols.DataStartGame;
			FCoreUtil.Log("Data start game. GameStateID={0}, PlayerJoinKey={1}, TargetAddress={2}, Port={3}",
				notifyMessage.GameStateID,
				notifyMessage.PlayerJoinKey,
				notifyMessage.TargetAddress,
				notifyMessage.Port);
			this.OnDataStartGame(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.ResponseLobbyRequest))
		{
			NetworkProtocols.ResponseLobbyRequest notifyMessage = message as NetworkProtocols.ResponseLobbyRequest;
			FCoreUtil.Log("ResponseLobbyRequest. LobbyID={0}, Result={1}",
				notifyMessage.LobbyID,
				notifyMessage.Result.ToString());
			this.OnResponseLobbyRequest(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.ResponseSoloLobbyCreate))
		{
			NetworkProtocols.ResponseSoloLobbyCreate notifyMessage = message as NetworkProtocols.ResponseSoloLobbyCreate;
			FCoreUtil.Log("ResponseSoloLobbyCreate. ResponseCode={0}",
				notifyMessage.ResponseCode.ToString());
			this.OnResponseSoloLobbyCreate(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.DataLobbyChat))
		{
			NetworkProtocols.DataLobbyChat notifyMessage = message as NetworkProtocols.DataLobbyChat;
			FCoreUtil.Log("DataLobbyChat. PlayerName={0}, Message={1}",
				notifyMessage.PlayerName,
				notifyMessage.ChatLine);
			this.OnDataLobbyChat(notifyMessage);
		}
		else if (messageType == typeof(NetworkProtocols.PushMatchmakingGameFoundPlayerDeclined))
		{
			NetworkProtocols.PushMatchmakingGameFoundPlayerDeclined notifyMessage = message as NetworkProtocols.PushMatchmakingGameFoundPlayerDeclined;
			FCoreUtil.Log("PushMatchmakingGameFoundPlayerDeclined. MatchmakingGameID={0}, AccountSUID={1}",
				notifyMessage.MatchmakingGameID,
				notifyMessage.AccountSUID);
			this.OnGameFoundPlayerDeclined(notifyMessage);
		}
		else
		{
			// false means the message type was not recognised; every matched type returns true,
			// including those only logged.
			return false;
		}

		return true;
	}
}
