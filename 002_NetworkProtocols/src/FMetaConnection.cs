/*
 * Keeps the client's link to a meta server as a Unity component; concrete subclasses supply the
 * transport through Flush, DisconnectFromServer and the byte-level SendMessageToServer, and Create
 * picks an embedded one for offline mode or a WebSocket one otherwise. Incoming bytes are decoded
 * into messages, used to sample the server clock offset, and dispatched by exact runtime type to
 * handlers that the constructor registers. Those handlers store server capabilities and the
 * session and drive ConnectionState, whose setter fires the matching event. Connect does nothing
 * in the base class until AppReadyToConnect is true; a hello ack moves the state to HaveSocket,
 * and an accepted, non-provisional auth result moves it to Connected. Socket closes are mapped to
 * an end state, and failures that allow a retry schedule a reconnect five seconds later, which
 * Update then performs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NetworkProtocols;

using TangoMeta;
using TangoMeta.Messages;

using UnityEngine;

/// <summary>
/// Routing, HaveSocket and Connecting count as in progress for IsConnecting and Connect; Routing,
/// TryingToConnect and SessionFailed have no event of their own in the ConnectionState setter.
/// </summary>
public enum MetaConnectionState {
	Disconnected,
	Routing,
	TryingToConnect,
	Connecting,
	HaveSocket,
	Connected,
	ConnectionFailed,
	SessionFailed,
	SessionInvalidated,
	BuildMismatch
}

public abstract class FMetaConnection : MonoBehaviour {
	/// <summary>
	/// Maximum number of clock-offset samples kept; UpdateServerTimeDelta drops the oldest sample
	/// once a sixth arrives.
	/// </summary>
	private const int cTimeDeltaHistoryLimit = 5;

	public event System.Action HaveSocketEvent;
	public event System.Action<FTangoSession> ConnectedEvent;
	public event System.Action ConnectingEvent;
	public event System.Action DisconnectedEvent;
	public event System.Action UpdateEvent;
	public event System.Action SessionInvalidatedEvent;
	public event System.Action NewSerenityAccountCreatedEvent;
	public event System.Action<FTangoSession> CanAuthResultEvent;
	public event System.Action GivenUpConnectingEvent;
	public event System.Action LostConnectionEvent;
	public event System.Action BuildMismatchEvent;
	public event System.Action ConnectionFailedEvent;
	public event System.Action<ListFrozenStatesResult> ListFrozenStatesResultEvent;
	public event System.Action<CreateFrozenStateResult> CreateFrozenStateResultEvent;
	/// <summary>
	/// Event fired by CanSendMessage when it is going to return false.
	/// This gives us a chance to reconnect or retry.
	/// </summary>
	public event System.Action CanSendMessageFailedEvent;
	/// <summary>
	/// Needs to match the signature of FineMetaConnection.MetaConnectionMessageHandler but since that's a generic message handler, and we can't have generic event handlers, I'm doing this.
	/// </summary>
	protected event System.Action<FNicknameResultData> NicknameResultEvent;

	[NonSerialized]
	protected TangoMeta.ServerCapabilities mCapabilities;
	[NonSerialized]
	protected TangoMeta.AuthSystem mAuthSupported;
	[NonSerialized]
	protected TangoMeta.PlayerFeatures mUnlockedPlayerFeatures;
	/// <summary>
	/// Set on the first close after a connection and kept through later closes, cleared on reaching
	/// Connected, and moved forward by DidBecomeActive so that time spent inactive is not counted.
	/// </summary>
	protected DateTime? mDisconnectedSince;
	/// <summary>
	/// Cached result of ServerTimeDelta; null means it must be recomputed from the sample queue.
	/// </summary>
	protected TimeSpan? mServerTimeDelta;

	public String ServerUri { get; set; }

	public TangoMeta.ServerCapabilities Capabilities {
		get { return mCapabilities; }
		protected set { mCapabilities = value; }
	}

	public TangoMeta.AuthSystem AuthSupported {
		get { return mAuthSupported; }
		protected set { mAuthSupported = value; }
	}

	public TangoMeta.PlayerFeatures UnlockedPlayerFeatures {
		get { return mUnlockedPlayerFeatures; }
		protected set { mUnlockedPlayerFeatures = value; }
	}

	/// <summary>
	/// Delta is server send time minus client receive time, combined as min + mean(sample - min),
	/// which is numerically the plain mean. For samples of -100, -80 and -60 ms: min is -100, the
	/// offsets are 0, 20 and 40 with an average of 20, so the result is -80 ms.
	/// </summary>
	public TimeSpan ServerTimeDelta {
		get {
			// With no samples the delta is zero, and it is recomputed as zero on each read until a
			// sample arrives.
			if (mRecentServerTimeDeltas.Count == 0) {
				mServerTimeDelta = TimeSpan.Zero;
			} else if (mServerTimeDelta == null) {
				// Min is the base delta, which is Epsilon (i.e. latency if server clock is same as client clock)
				// average is the average of the queue, in case latency fluctuates
				// we use the fastest and the average because latency can only be higher (e.g. can't get from client to server instantly)
				// so the fastest and the average give us the most accurate picture
				TimeSpan min = mRecentServerTimeDeltas.Min();
				// Average is only reached with at least one sample, so it never sees an empty
				// sequence.
				double avg = mRecentServerTimeDeltas.Select(delta => (delta - min).TotalMilliseconds).Average();
				mServerTimeDelta = min.Add(TimeSpan.FromMilliseconds(avg));
			}

			return mServerTimeDelta.Value;
		}
	}

	public string ServerString {
		get;
		protected set;
	}

	/// <summary>
	/// This server version can support the HACK_META_GAME_LIST, also known as
	/// MSG_GET_GAMES_REQUEST and MSG_GAMES_RESULT messages.
	/// </summary>
	public bool SupportsHackMetaGameList {
		// Capability getters test single bits of the flags that HandleHelloAck copies from the
		// server; before any ack they read as unset.
		get { return ((Capabilities & ServerCapabilities.HackMetaGameList) != 0); }
	}

	/// <summary>
	/// This server version can support HACK_CMD_BOT_NET_MESSAGE_REQUEST and
	/// HACK_CMD_BOT_NET_MESSAGE_RESULT, also known as MSG_BOT_NET_MESSAGE_CARRIER
	/// </summary>
	public bool SupportsBotNetMessages {
		get { return ((Capabilities & ServerCapabilities.BotNetMessage) != 0); }
	}

	public bool RequiresSerenityAuth {
		get { return ((Capabilities & ServerCapabilities.RequireSerenityAuth) != 0); }
	}

	public bool AllowSerenityAuth {
		get { return ((Capabilities & ServerCapabilities.AllowSerenityAuth) != 0); }
	}

	public bool AllowRestrictedMetaCommands {
		get { return ((Capabilities & ServerCapabilities.RestrictedMetaCommands) != 0); }
	}

	public bool AllowGameServerCheats {
		get { return ((Capabilities & ServerCapabilities.GameServerCheats) != 0); }
	}

	/// <summary>
	/// This server version can support the HACK_LOG_IN and HACK_LOG_OUT messages
	/// </summary>
	public bool SupportsHackMetaEmailAuth {
		get { return ((AuthSupported & TangoMeta.AuthSystem.HackMeta) != 0); }
	}

	/// <summary>
	/// The user is logged in. Does not indicate whether they logged in with an unverified email.
	/// </summary>
	public bool IsLoggedIn {
		get {
			// Needs a session whose status is Success; FailSession and Disconnect clear the
			// session, so both make this false.
			if( mSession == null || mSession.Status != eTangoAuthStatus.Success )
				return false;
			return true;
		}
	}

	/// <summary>
	/// The user has registered an account. I.e. IsLoggedIn and not a "Guest" auth system.
	/// </summary>
	public bool IsRegistered {
		get {
			if( mSession == null || mSession.Status != eTangoAuthStatus.Success )
				return false;

			TangoMeta.AuthSystem authSystem = GetSessionAuthSystem();
			// Only sessions whose auth system has the Serenity or HackMeta bit count as
			// registered; any other auth system returns false even when logged in.
			bool isRegistered = ((authSystem & TangoMeta.AuthSystem.Serenity) != 0) || ((authSystem & TangoMeta.AuthSystem.HackMeta) != 0);
			return isRegistered;
		}
	}

	public string RouterServerString
	{
		// Produces "router/server", used in the state-change log line.
		get{ return String.Format( "{0}/{1}", FApp.RouterManager.RouterString, ServerString ); }
	}

	/// <summary>
	/// Counts WebSocket closes with code 1006 in a row; any other close code resets it to zero.
	/// </summary>
	protected int mConsecutiveAbnormalFailures;
	/// <summary>
	/// Read by DidBecomeActive to measure how long the app was inactive.
	/// </summary>
	protected DateTime mLastResignedActive = DateTime.UtcNow;
	public const int cMaxConsecutiveAbnormalFailures = 15;
	/// <summary>
	/// Bounded to cTimeDeltaHistoryLimit entries by UpdateServerTimeDelta.
	/// </summary>
	protected Queue<TimeSpan> mRecentServerTimeDeltas = new Queue<TimeSpan>();


	protected MetaConnectionState mState;
	public MetaConnectionState ConnectionState {
		get { return mState; }
		// Assigning the current state again does nothing, so each event fires once per real
		// transition. The order is: log, analytics, the event for the new state, then
		// LostConnectionEvent when leaving Connected.
		protected set {
			if (value != mState) {
				FLog.FinalUnityLog(String.Format("ConnectionState: {0}->{1} ({2})", mState, value, RouterServerString));
				MetaConnectionState oldState = mState;
				mState = value;

				AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientMetaConnectionState(FApp.MetaManager, eMetaConnectionEventType.ConnectionStateChanged, mState, oldState, mConsecutiveAbnormalFailures);
				switch (mState) {
				case (MetaConnectionState.HaveSocket):
					if (HaveSocketEvent != null) HaveSocketEvent();
					break;
				case (MetaConnectionState.Connected):
					// Clearing this makes HaveBeenDisconnectedFor return zero while connected.
					mDisconnectedSince = null;
					if (ConnectedEvent != null) ConnectedEvent(mSession);
					break;
				case (MetaConnectionState.Connecting):
					if (ConnectingEvent != null) ConnectingEvent();
					break;
				case (MetaConnectionState.Disconnected):
					if (DisconnectedEvent != null) DisconnectedEvent();
					break;
				case (MetaConnectionState.ConnectionFailed):
					if (ConnectionFailedEvent != null) ConnectionFailedEvent();
					break;
				case (MetaConnectionState.SessionInvalidated):
					if (SessionInvalidatedEvent != null) SessionInvalidatedEvent();
					break;
				case (MetaConnectionState.BuildMismatch):
					if (BuildMismatchEvent != null) BuildMismatchEvent();
					break;
				}

				// Fires after the new state's own event, for any transition away from Connected.
				if (oldState == MetaConnectionState.Connected && LostConnectionEvent != null) LostConnectionEvent();
			}
		}
	}

	/// <summary>
	/// True for BuildMismatch. For ConnectionFailed it is true when routing failed or was rejected,
	/// or when no reconnect is scheduled (MaxValue, the initial value and the one set by
	/// GiveUpConnecting).
	/// </summary>
	public bool IsPermanentlyRefused {
		get {
			switch (mState) {
			// A connection has been established at one point, but we now know that we'll
			// never be able to connect ever again because the client's Build version is
			// too old.
			case (MetaConnectionState.BuildMismatch):
				return true;
			case (MetaConnectionState.ConnectionFailed):
				// If the router connection couldn't be resolved, then we know that we will never
				// be able to connect ever again... i.e. The router responded, but we couldn't be
				// mapped to a Hub to reach, or we couldn't reach a Hub.
				switch (FApp.RouterManager.CurrentState) {
				case RoutingState.Failed:
				case RoutingState.Rejected:
					return true;
				default:
					// A close that leaves the state at ConnectionFailed always schedules a retry
					// first, so this is false straight after such a close.
					return (mNextReconnectionAttempt == DateTime.MaxValue);
				}
			}

			return false;
		}
	}

	public bool IsConnecting {
		get {
			switch (mState) {
				case (MetaConnectionState.Routing):
				case (MetaConnectionState.HaveSocket):
				case (MetaConnectionState.Connecting):
					return true;
				default:
					return false;
			}
		}
	}

	public bool TooManyConsecutiveAbnormalFailures {
		get { return mConsecutiveAbnormalFailures >= cMaxConsecutiveAbnormalFailures; }
	}

	public bool IsEmbedded {
		// Detected by runtime type, so it is true for FMetaConnectionEmbedded or any subclass of
		// it.
		get { return ( this is FMetaConnectionEmbedded ); }
	}

	public ulong LastSessionToken {
		get {
			if (mSession != null) {
				return mSession.SessionToken;
			} else {
				// Zero means no session; it is also what Disconnect and FailSession leave behind.
				return 0;
			}
		}
	}

	public int ServerVersion { get; protected set; }

	protected string mConnectionId;
	/// <summary>
	/// Gate checked by the base ConnectToServer; while false, Connect and the reconnect timer have
	/// no effect there.
	/// </summary>
	public bool AppReadyToConnect = false;

	protected FTangoAuth mAuth;
	protected FTangoSession mSession;

	protected static FMetaConnection sSingleton;
	/// <summary>
	/// Replaces any earlier instance. Unity's Destroy takes effect at the end of the frame, so the
	/// old object's OnDestroy (which runs WillResignActive) happens after the new one exists.
	/// DontDestroyOnLoad keeps the new object alive across scene loads.
	/// </summary>
	public static FMetaConnection Create(MetaManagerMode mode) {
		if (sSingleton != null) {
			Destroy(sSingleton.gameObject);
		}

		GameObject serverGameObject = new GameObject("MetaServer");
		DontDestroyOnLoad(serverGameObject);

		if (mode == MetaManagerMode.Offline) {
			FMetaConnectionEmbedded embedded = serverGameObject.AddComponent<FMetaConnectionEmbedded>();
			// Only the offline, embedded connection has buffering enabled.
			embedded.EnableBuffering();
			sSingleton = embedded;
		} else {
			sSingleton = serverGameObject.AddComponent<FMetaConnectionWebSocket>();
		}

		return sSingleton;
	}

	/// <summary>
	/// Converts a server timestamp to the client clock by subtracting the delta. For example, a
	/// server time 10 s ahead with a delta of +10 s maps back to the client's present. It logs at
	/// warning level on every call.
	/// </summary>
	public DateTime AdjustServerTime(DateTime serverTime) {
		FCoreUtil.Warning(
			"Adjusting given server time {0} by delta {1}, resulting in {2}",
			serverTime, ServerTimeDelta,
			serverTime - ServerTimeDelta
		);

		return serverTime - ServerTimeDelta;
	}

	/// <summary>
	/// The first handler registered for a type wins; later registrations for the same type are
	/// silently ignored.
	/// </summary>
	public void AddMessageHandler(Type messageType, MetaConnectionMessageHandler handler) {
		if (mMessageHandlers.ContainsKey(messageType)) return;
		mMessageHandlers.Add(messageType, handler);
	}

	protected List<Func<bool>> mFlushHandlers = new List<Func<bool>>();
	public void AddFlushHandler(Func<bool> handler) {
		mFlushHandlers.Add(handler);
	}

	/// <summary>
	/// DateTime.MaxValue means no reconnect is scheduled, so IsReconnectionAttemptDue stays false.
	/// </summary>
	protected DateTime mNextReconnectionAttempt = DateTime.MaxValue;

	/// <summary>
	/// Registers the built-in handlers. Because AddMessageHandler keeps the first registration,
	/// later calls cannot replace these for the same message types.
	/// </summary>
	public FMetaConnection() {
		AddMessageHandler(typeof(FServerHelloAck), HandleHelloAck);
		AddMessageHandler(typeof(AuthResult), HandleSessionResult);
		AddMessageHandler(typeof(PlayerBanPush), HandlePlayerBanPush);
		AddMessageHandler(typeof(CanAuthResult), HandleCanAuthResult);
		AddMessageHandler(typeof(CreateSerenityAccountResult), HandleCreateSerenityAccountResult);
		AddMessageHandler(typeof(AckedMessageCarrier), AckedMessageHandler);
		AddMessageHandler(typeof(ResponseGetNews), GetNewsMessageHandler);
		AddMessageHandler(typeof(SetNicknameResult), HandleSetNicknameResult);
		AddMessageHandler(typeof(ListFrozenStatesResult), HandleListFrozenStatesResult);
		AddMessageHandler(typeof(CreateFrozenStateResult), HandleCreateFrozenStateResult);
	}

	/// <summary>
	/// Ignored while Routing, HaveSocket, Connecting or Connected; any other state, including
	/// ConnectionFailed, goes on to ConnectToServer.
	/// </summary>
	public void Connect(bool invalidateExistingConnection = false) {
		switch (ConnectionState) {
		case (MetaConnectionState.Routing):
		case (MetaConnectionState.HaveSocket):
		case (MetaConnectionState.Connecting):
		case (MetaConnectionState.Connected):
			FCoreUtil.Log("FMetaConnection.Connect - Not calling ConnectToServer because ConnectionState={0}", ConnectionState.ToString());
			break;
		default:
			ConnectToServer(invalidateExistingConnection);
			break;
		}
	}

	/// <summary>
	/// Pushes the disconnect start forward by the inactive time plus 5 s. Example: disconnected at
	/// t=0, resigned at t=30 s, active again at t=330 s; since becomes 305 s, so
	/// HaveBeenDisconnectedFor then reports 25 s.
	/// </summary>
	public virtual void DidBecomeActive() {
		if (mDisconnectedSince.HasValue) {
			mDisconnectedSince += ((DateTime.UtcNow - mLastResignedActive) + new TimeSpan(0, 0, 5));
		}

		Connect(false);
	}

	/// <summary>
	/// Tells the transport subclass why it is disconnecting; Disconnect and FailSession clear the
	/// session before passing theirs, while Interrupt keeps it.
	/// </summary>
	protected enum DisconnectPurpose {
		Permanent,
		Temporary,
		FailedSession
	}

	public void Disconnect() {
		mSession = null;
		DisconnectFromServer(DisconnectPurpose.Permanent);
	}
	public void Interrupt() {
		DisconnectFromServer(DisconnectPurpose.Temporary);
	}
	public void FailSession() {
		mSession = null;
		DisconnectFromServer(DisconnectPurpose.FailedSession);
	}

	/// <summary>
	/// With a socket or connection, runs the registered flush handlers, then Disconnect, then this
	/// connection's own Flush. While Connecting it only disconnects; other states just record the
	/// time.
	/// </summary>
	public void WillResignActive() {
		switch (ConnectionState) {
		case (MetaConnectionState.HaveSocket):
		case (MetaConnectionState.Connected):
				Func<bool> thisFunc = new Func<bool>(Flush);

				foreach (Func<bool> handler in mFlushHandlers) {
					// Skips a handler only when it is the very same delegate instance as thisFunc.
					if (!ReferenceEquals(handler, thisFunc)) {
						handler();
					}
				}

				Disconnect();
				Flush();
				break;
		case (MetaConnectionState.Connecting):
			Disconnect();
			break;
		}

		// Recorded in every state so that DidBecomeActive can discount the time away.
		mLastResignedActive = DateTime.UtcNow;
	}

	public virtual void Route() { }

	public abstract bool Flush();

	protected abstract void DisconnectFromServer(DisconnectPurpose purpose);

	/// <summary>
	/// Keyed by exact runtime type, so a message whose type is a subclass of a registered type
	/// finds no handler.
	/// </summary>
	protected Dictionary<Type, MetaConnectionMessageHandler> mMessageHandlers = new Dictionary<Type, MetaConnectionMessageHandler>();
	public delegate void MetaConnectionMessageHandler(BaseMessage message);

	/// <summary>
	/// Base behaviour only moves to Connecting; it does so only when the app has set
	/// AppReadyToConnect.
	/// </summary>
	protected virtual void ConnectToServer(bool invalidateExistingConnection) {
		if (AppReadyToConnect == false) {
			return;
		}

		ConnectionState = MetaConnectionState.Connecting;
	}

	protected abstract bool SendMessageToServer(Byte[] data);

	public void Start() {
	}

	public ulong GetAccountId() {
		return mSession != null ? mSession.AccountId : 0;
	}
 
	/// <summary>
	/// Decoding exceptions are logged and swallowed. A message that fails to decode is logged as
	/// base64, with its type name when one can be read, and is dropped without sampling or
	/// dispatch.
	/// </summary>
	public void OnConnectionMessage(Byte[] data, DateTime? whenReceived) {
		BaseMessage message = null;
		try {
			message = BaseMessage.BinRead(data);
		}
		catch (Exception ex) {
			FCoreUtil.Warning("Exception decoding message received from server: " + ex.ToString());
		}

		if (message == null) {
			Type messageType = BaseMessage.BinReadMessageType(data);
			string dataString = Convert.ToBase64String(data);
			if (messageType == null) {
				FCoreUtil.Warning("Message received from server deserialized to null (unable to determine message type): " + dataString);
			}
			else {
				FCoreUtil.Warning("Message received from server deserialized to null (type: {0}): {1}", messageType.Name, dataString);
			}
			return;
		}

		if (whenReceived.HasValue) {
			// Samples the clock offset before dispatch and only when the caller supplies a receive
			// time.
			UpdateServerTimeDelta(message.SendTimeUtc, whenReceived.Value);
		}
		
		OnConnectionMessage(message);
	}

	/// <summary>
	/// Unknown types are logged and dropped. BotNetMessageCarrier traffic is dispatched without the
	/// per-message log line.
	/// </summary>
	public void OnConnectionMessage(BaseMessage message) {
		MetaConnectionMessageHandler handler;
		if (mMessageHandlers.TryGetValue(message.GetType(), out handler)) {
			if (message.GetType() != typeof(BotNetMessageCarrier)) {
				FCoreUtil.Log("FMetaConnection: Received message (handled by method {0}.{1}) from server: {2}", handler.Method.DeclaringType, handler.Method.Name, message.ToString());
			}
			handler(message);
		}
		else {
			FCoreUtil.Warning("FMetaConnection: No known handler for message: {0}", message.ToString());
		}
	}

	protected void OnConnectionError(String message, Exception exception) {
	}

	/// <summary>
	/// Splits reason at the first colon into a code name and optional detail, for example
	/// "BuildMismatch:1234" gives BuildMismatch and "1234". An empty or unknown name becomes
	/// TangoCloseStatusCode.None.
	/// </summary>
	protected void OnConnectionClose(UInt16 code, bool wasClean, String reason) {
		WebSocketSharp.CloseStatusCode status = (WebSocketSharp.CloseStatusCode)code;
		TangoMeta.TangoCloseStatusCode tangoStatusCode;
		string additionalDetail = null;

		try {
			if (String.IsNullOrEmpty(reason)) {
				tangoStatusCode = TangoCloseStatusCode.None;
			}
			else {
				string[] chunks = reason.Split(new char[] { ':' }, 2);
				reason = chunks[0];
				if (chunks.Length > 1) {
					additionalDetail = chunks[1];
				}
				tangoStatusCode = (TangoCloseStatusCode)Enum.Parse(typeof(TangoCloseStatusCode), reason);
			}
		}
		catch (ArgumentException) {
			tangoStatusCode = TangoCloseStatusCode.None;
		}

		// Defaults: failed and retry; only the branches below that recognise a specific cause
		// change them.
		MetaConnectionState endState = MetaConnectionState.ConnectionFailed;
		bool wantReconnect = true;

		if (status == WebSocketSharp.CloseStatusCode.Abnormal) {
			++mConsecutiveAbnormalFailures;
		} else {
			mConsecutiveAbnormalFailures = 0;
		}

		switch (status) {
		// Types of low-level connection failures wherein we should reconnect.
		case WebSocketSharp.CloseStatusCode.ProtocolError: // 1002
		case WebSocketSharp.CloseStatusCode.UnsupportedData: // 1003
		case WebSocketSharp.CloseStatusCode.Undefined: // 1004
		case WebSocketSharp.CloseStatusCode.NoStatus: // 1005
		case WebSocketSharp.CloseStatusCode.Abnormal: // 1006
		case WebSocketSharp.CloseStatusCode.InvalidData: // 1007
		case WebSocketSharp.CloseStatusCode.TooBig: // 1009
		case WebSocketSharp.CloseStatusCode.MandatoryExtension: // 1010 (meaning required extension not on server)
		case WebSocketSharp.CloseStatusCode.ServerError: // 1011
		case WebSocketSharp.CloseStatusCode.TlsHandshakeFailure: // 1015
			break;
		// A going-away close while Connecting counts as a retryable failure; in any other state it
		// ends in Disconnected with no retry.
		case WebSocketSharp.CloseStatusCode.Away: // 1001 (client going away)
			if( mState != MetaConnectionState.Connecting ) {
				wantReconnect = false;
				endState = MetaConnectionState.Disconnected;
			}
			break;
		// Only BuildMismatch is acted on here; ServerVersion is updated only when the detail
		// parses as an integer, otherwise the previous value is logged.
		case WebSocketSharp.CloseStatusCode.PolicyViolation: // 1008: NOTE: this is the status code the server is sending now because of native & mono lib crashes
			// Determined error conditions that are error-specific, but distinct from a
			// typical low-level connection failure.
			switch (tangoStatusCode) {
			case TangoCloseStatusCode.BuildMismatch:
				int version;
				if (Int32.TryParse(additionalDetail, out version)) {
					ServerVersion = version;
				}
				FCoreUtil.Log("Build mismatch: Client's version ({0}) does not match that of the server ({1}).", FVersionInfo.BuildNumber, ServerVersion);
				endState = MetaConnectionState.BuildMismatch;
				wantReconnect = false;
				break;
			default:
				break;
			}
			break;
		// Any close code not listed above relies on the server's reason name; unknown reasons
		// leave a retryable ConnectionFailed.
		default:
			// Determined error conditions that are error-specific, but distinct from a
			// typical low-level connection failure.
			switch (tangoStatusCode) {
			case (TangoCloseStatusCode.SessionInvalidated):
				// An invalidated session also leaves a running game before the state change fires
				// SessionInvalidatedEvent.
				if( FApp.ServerGameManager.CurrentState == GameServerState.InGame)
                    FApp.QuitGame();
				endState = MetaConnectionState.SessionInvalidated;
				wantReconnect = false;
				break;
			case (TangoCloseStatusCode.AuthenticationFailure):
				endState = MetaConnectionState.SessionFailed;
				wantReconnect = false;
				break;
			case (TangoCloseStatusCode.NicknameInUse):
				endState = MetaConnectionState.SessionFailed;
				wantReconnect = false;
				break;
			case (TangoCloseStatusCode.AuthNotAccepted):
				endState = MetaConnectionState.SessionFailed;
				wantReconnect = false;
				break;
			case (TangoCloseStatusCode.AuthLock):
				endState = MetaConnectionState.SessionFailed;
				wantReconnect = false;
				break;
			default:
				break;
			}
			break;
		}

		// Scheduling before the state change means ConnectionFailedEvent handlers already see a
		// retry time in IsPermanentlyRefused.
		if (wantReconnect) {
			ScheduleReconnectionAttempt();
		}

		ConnectionState = endState;

		// Keeps the earliest disconnect time across repeated failed closes.
		if (mDisconnectedSince == null) {
			mDisconnectedSince = DateTime.UtcNow;
		}

		// Show a blocking dialog for certain conditions.
		if (tangoStatusCode == TangoCloseStatusCode.AuthLock) {
			if (String.IsNullOrEmpty(additionalDetail)) {
				additionalDetail = FLoc.GetString("GameServer.AuthLock.Details");
			}
			FApp.HUD.PageBlade.ShowForcedOfflineMessage(FLoc.GetString("GameServer.AuthLock.Title"), additionalDetail);
		} else if (status == WebSocketSharp.CloseStatusCode.Abnormal &&
		           mConsecutiveAbnormalFailures >= cMaxConsecutiveAbnormalFailures) {
			FApp.HUD.PageBlade.UpdateConnectingDialogText(FLoc.GetString("GameServer.MultipleAbnormalFailures.Title"), FLoc.GetString("GameServer.MultipleAbnormalFailures.Details"));
		}
	}

	/// <summary>
	/// Removing before adding keeps one delegate from being subscribed twice.
	/// </summary>
	public void AddNicknameResultEvent( Action<FNicknameResultData> action)
	{
		NicknameResultEvent -= action;
		NicknameResultEvent += action;
	}

	public void RemoveNicknameResultEvent( Action<FNicknameResultData> action )
	{
		NicknameResultEvent -= action;
	}

	/// <summary>
	/// The auth manager enters Authenticating before the send, whatever the send returns.
	/// </summary>
	public bool SendAuthToServer(FTangoAuth auth) {
		FApp.AuthManager.State = AuthState.Authenticating;

		AuthRequest message = new AuthRequest();
		message.Auth = auth;

		return SendMessageToServer(message);
	}

	public bool SendCanAuthToServer(FTangoAuth auth) {
		FApp.AuthManager.State = AuthState.Authenticating;

		CanAuthRequest message = new CanAuthRequest();
		message.Auth = auth;

		return SendMessageToServer(message);
	}

	public bool SendCreateSerenityAccountToServer(FTangoAuth auth) {
		var message = new CreateSerenityAccountRequest(auth);
		return SendMessageToServer(message);
	}

	public bool SendSetNickname( string nickname )
	{
		var message = new SetNickname();
		message.Nickname = nickname;
		return SendMessageToServer(message);
	}
 
	/// <summary>
	/// Serializes the bot-net message and wraps it in a BotNetMessageCarrier, logging its verbose
	/// JSON first.
	/// </summary>
	public bool SendMessageToServer(BotNetMessage message) {
		FCoreUtil.Log("sending message to server: {0}:{1}", message.GetType().Name.ToString(), JsonHelper.SerializeVerbose(message));
		byte[] data = message.SerializeMessage();
		BotNetMessageCarrier carrier = new BotNetMessageCarrier(data);
		bool successfullySent = SendMessageToServer(carrier);
		return successfullySent;
	}

	public bool SendMessageToServer(BaseMessage message) {
		byte[] data = message.ToByteArray();
		return SendMessageToServer(data);
	}


	/// <summary>
	/// Copies capabilities, auth systems, connection id and server string before the state change,
	/// so HaveSocketEvent handlers can read them. Any other message type disconnects.
	/// </summary>
	protected void HandleHelloAck(BaseMessage message) {
		FServerHelloAck ack = message as FServerHelloAck;
		if (ack == null) {
			FCoreUtil.Warning("Error decoding the server HELLO ACK message");
			Disconnect();
			return;
		}

		Capabilities = ack.Capabilities;
		AuthSupported = ack.AuthSupported;
		mConnectionId = ack.ConnectionId;
		ServerString = ack.ServerString;

		ConnectionState = MetaConnectionState.HaveSocket;
	}

	/// <summary>
	/// The session is stored before any check; each failure path then clears it through
	/// FailSession. An accepted session ends Connected, except that Provisional auth disconnects.
	/// </summary>
	protected void HandleSessionResult(BaseMessage message) {
		AuthResult result = message as AuthResult;
		if (result == null) {
			FCoreUtil.Warning("Session establishment failed, response was not a session");
			FailSession();
			return;
		}

		FTangoSession session = result.Session;
		mSession = session;

		if (FMeta.PlayerFeatureManager == null) {
			FCoreUtil.Warning("Session establishment failed, FMeta.PlayerFeatureManager is null - THIS SHOULDN'T HAPPEN!!");
			FailSession();
			return;
		}

		UnlockedPlayerFeatures = FMeta.PlayerFeatureManager.GlobalUnlockedPlayerFeatures;

		if (FApp.AuthManager == null) {
			FCoreUtil.Warning("Session establishment failed, FApp.AuthManager is null - THIS SHOULDN'T HAPPEN!!");
			FailSession();
			return;
		}

		bool wasSessionAccepted = FApp.AuthManager.HandleSessionResult(session);

		if (wasSessionAccepted) {
			if (FApp.AuthManager.State == AuthState.Provisional) {
				Disconnect();
			} else {
				ConnectionState = MetaConnectionState.Connected;
			}
		} else if (session == null) {
			FailSession();
		} else if ((session.NicknameResultData != null && session.NicknameResultData.Status != NicknameResultStatus.Success && session.NicknameResultData.Status != NicknameResultStatus.Fail_NameTaken)) {
			FailSession();
		} else if (FConfig.UseSteam && FApp.AuthManager.State == AuthState.AuthenticationFailed && session.Status == eTangoAuthStatus.Failed_InvalidSteamToken) {
			// retry, with another steam ticket
			if (FApp.AuthManager.ActiveAuth.AuthSystemIsAny(AuthSystem.Steam)) {
				FApp.AuthManager.AttemptAuth();
			}
		} else if (FConfig.UseSteam && FApp.AuthManager.State == AuthState.AuthenticationFailed && !FApp.AuthManager.TooManySteamAttempts) {
			FCoreUtil.Log("Steam authentication failed, but we're going to try again");
			if (FApp.AuthManager.ActiveAuth.AuthSystemIsAny(AuthSystem.Steam)) {
				FApp.AuthManager.AttemptSteamAuth(true);
			}
		} else {
			// (automatically) failed to connect to server
			FailSession();
		}
	}

	/// <summary>
	/// Shows the bans page with the pushed bans; any other message type is ignored.
	/// </summary>
	protected void HandlePlayerBanPush(BaseMessage message)
	{
		PlayerBanPush push = message as PlayerBanPush;
		if (push == null)
			return;
		
		FPagePlayerBans page = FApp.HUD.PagePlayerBans;
		page.SetPlayerBans(new FTangoPlayerBanCollection(push.PlayerBans));
		FApp.HUD.PushPage(page, true);
	}

	/// <summary>
	/// Only forwards the session to CanAuthResultEvent; it leaves mSession and the connection state
	/// unchanged.
	/// </summary>
	protected void HandleCanAuthResult(BaseMessage message) {
		FTangoSession session;

		try {
			CanAuthResult result = message as CanAuthResult;
			if (result == null) {
				FCoreUtil.Warning("Session establishment failed, response was not a session");
				return;
			}
			session = result.Session;
		}
		catch (Exception ex) {
			FCoreUtil.Warning("Session establishment failed, response was not a session: " + ex.ToString());
			return;
		}

		if (CanAuthResultEvent != null) {
			CanAuthResultEvent(session);
		}
	}

	/// <summary>
	/// Each known failure status gets its own localized body, any other non-Success status gets the
	/// generic one, and only Success fires NewSerenityAccountCreatedEvent. mSession is not changed
	/// here.
	/// </summary>
	protected void HandleCreateSerenityAccountResult(BaseMessage message) {
		var result = message as CreateSerenityAccountResult;

		var session = result.Session;
		if (session == null) {
			string title = FLoc.GetString("CreateSerenityAccount.Failed.Title");
			string body = FLoc.GetString("CreateSerenityAccount.Failed.Body");
			FApp.HUD.OpenOkDialog(title, body);
			return;
		}

		if (session.Status == eTangoAuthStatus.Failed_PasswordTooLong) {
			string title = FLoc.GetString("CreateSerenityAccount.Failed.Title");
			string body = FLoc.GetString("CreateSerenityAccount.Failed.PasswordTooLong");
			FApp.HUD.OpenOkDialog(title, body);
			return;
		}
		
		if (session.Status == eTangoAuthStatus.Failed_PasswordTooShort) {
			string title = FLoc.GetString("CreateSerenityAccount.Failed.Title");
			string body = FLoc.GetString("CreateSerenityAccount.Failed.PasswordTooShort");
			FApp.HUD.OpenOkDialog(title, body);
			return;
		}
		
		if (session.Status == eTangoAuthStatus.Failed_PasswordNotComplex) {
			string title = FLoc.GetString("CreateSerenityAccount.Failed.Title");
			string body = FLoc.GetString("CreateSerenityAccount.Failed.PasswordNotComplex");
			FApp.HUD.OpenOkDialog(title, body);
			return;
		}

		if (session.Status == eTangoAuthStatus.Failed_EmailNotValid) {
			string title = FLoc.GetString("CreateSerenityAccount.Failed.Title");
			string body = FLoc.GetString("CreateSerenityAccount.Failed.EmailNotValid");
			FApp.HUD.OpenOkDialog(title, body);
			return;
		}

		if (session.Status == eTangoAuthStatus.Failed_AccountAlreadyExists) {
			string title = FLoc.GetString("CreateSerenityAccount.Failed.Title");
			string body = FLoc.GetString("CreateSerenityAccount.Failed.AccountAlreadyExists");
			FApp.HUD.OpenOkDialog(title, body);
			return;
		}

		if (session.Status != eTangoAuthStatus.Success) {
			string title = FLoc.GetString("CreateSerenityAccount.Failed.Title");
			string body = FLoc.GetString("CreateSerenityAccount.Failed.Body");
			FApp.HUD.OpenOkDialog(title, body);
			return;
		}

		if (NewSerenityAccountCreatedEvent != null) {
			NewSerenityAccountCreatedEvent();
		}
	}


	/// <summary>
	/// Dispatches carried messages in order. A carrier is added to the ack only after its dispatch
	/// returns, so if the second of three throws, only the first is acknowledged. The finally block
	/// sends whatever was collected.
	/// </summary>
	public void HandleAckedMessages(List<AckedMessageCarrier> messages) {
		if (messages == null || messages.Count < 1) return;

		var ack = new AckedMessageAck();
		string messageName = null;

		try {
			for (int i = 0; i < messages.Count; ++i) {
				var carrier = messages[i];
				messageName = carrier.CarriedMessageName;
				// A carrier with no carried message is still acknowledged.
				if (carrier.CarriedMessage != null) OnConnectionMessage(carrier.CarriedMessage);
				ack.Add(carrier);
			}
		}
		catch (Exception ex) {
			FCoreUtil.Error("Exception processing an acked message. {0} had been received, {1} queued to acknowledge. Last message name='{2}'. {3}",
				messages.Count, ack.MessageIds.Count, messageName, ex
			);
		}
		finally {
			if (ack.MessageIds.Count > 0) SendMessageToServer(ack);
		}
	}

	/// <summary>
	/// A missing result or missing result data is reported to subscribers as Success.
	/// </summary>
	public void HandleSetNicknameResult(BaseMessage message) {
		SetNicknameResult result = message as SetNicknameResult;

		FNicknameResultData resultData = null;

		if(result == null) {}
		else resultData = result.ResultData;

		if( resultData == null ) {
			resultData = new FNicknameResultData();
			resultData.Status = NicknameResultStatus.Success;
		}

		HandleSetNicknameResult(resultData);
	}

	public void HandleListFrozenStatesResult(BaseMessage message) {
		var result = message as ListFrozenStatesResult;
		
		if (ListFrozenStatesResultEvent != null)
			ListFrozenStatesResultEvent(result);
	}

	public void HandleCreateFrozenStateResult(BaseMessage message) {
		var result = message as CreateFrozenStateResult;
		
		if (CreateFrozenStateResultEvent != null)
			CreateFrozenStateResultEvent(result);
	}

	public void HandleSetNicknameResult( FNicknameResultData resultData ) {
		if( NicknameResultEvent != null )
			NicknameResultEvent( resultData );
	}

	/// <summary>
	/// A ResponseGetNews initialises FNewsManager; any other type is only logged.
	/// </summary>
	protected static void GetNewsMessageHandler(BaseMessage message) {
		ResponseGetNews response = message as ResponseGetNews;
		if (response != null) {
			FNewsManager.Init(response);
		}
		else {
			FCoreUtil.Warning("Don't know how to handle BaseMessage of type '{0}'", message.GetMessageName());
		}
	}

	/// <summary>
	/// Both arguments are ignored; it always moves to SessionInvalidated, which fires
	/// SessionInvalidatedEvent.
	/// </summary>
	protected void HandleNewSession(string messageName, string body) {
		ConnectionState = MetaConnectionState.SessionInvalidated;
	}

	/// <summary>
	/// The carried message is handled before the single ack is sent, so a handler that throws
	/// leaves it unacknowledged; a carrier with nothing inside is not acked either.
	/// </summary>
	protected void AckedMessageHandler(BaseMessage message) {
		AckedMessageCarrier carrier = message as AckedMessageCarrier;
		if (carrier == null) {
			FCoreUtil.Warning("Unable to deserialize CakedMessageCarrier");
			return;
		}
		if (carrier.CarriedMessage == null) {
			FCoreUtil.Warning("Deserialized AckedMessageCarrier.CarriedMessage == null");
			return;
		}

		OnConnectionMessage(carrier.CarriedMessage);

		// ack the message
		AckedMessageAck ackMessage = new AckedMessageAck(carrier);
		SendMessageToServer(ackMessage);
	}

	public TangoMeta.AuthSystem GetSessionAuthSystem() {
		if (mSession != null) {
			return mSession.SessionAuthSystem;
		}

		return TangoMeta.AuthSystem.None;
	}

	public void Reset() {
	}

	/// <summary>
	/// Retries once the scheduled time has passed. The schedule is not cleared here, so while the
	/// state stays ConnectionFailed, Connect runs on every frame.
	/// </summary>
	virtual protected void Update() {
		if (mState == MetaConnectionState.ConnectionFailed && IsReconnectionAttemptDue()) {
			Connect(false);
		}

		if (UpdateEvent != null) UpdateEvent();
	}

	/// <summary>
	/// Retry delay is fixed at 5 s after each qualifying close.
	/// </summary>
	protected void ScheduleReconnectionAttempt() {
		mNextReconnectionAttempt = DateTime.UtcNow + new TimeSpan(0, 0, 5);
	}

	protected bool IsReconnectionAttemptDue() {
		return mNextReconnectionAttempt <= DateTime.UtcNow;
	}

	/// <summary>
	/// Sets MaxValue first so that IsPermanentlyRefused reports true for ConnectionFailed. Unlike
	/// Disconnect, the session is kept.
	/// </summary>
	public void GiveUpConnecting() {
		mNextReconnectionAttempt = DateTime.MaxValue;
		DisconnectFromServer(DisconnectPurpose.Permanent);
		if (GivenUpConnectingEvent != null) GivenUpConnectingEvent();
	}

	/// <summary>
	/// Zero when no disconnect has been recorded or after reaching Connected.
	/// </summary>
	public TimeSpan HaveBeenDisconnectedFor() {
		return (mDisconnectedSince == null ? new TimeSpan(0) : DateTime.UtcNow - (DateTime)mDisconnectedSince);
	}

	protected void ReportBatchErrorEvent(FStorageServerResponseError error) {}
	protected void ReportMessageError(String message, Int32 status) {}

	protected void FireCanSendMessageFailedEvent() {
		if (CanSendMessageFailedEvent != null) CanSendMessageFailedEvent();
	}

	/// <summary>
	/// Destroying the component, including replacement by Create, runs the same
	/// flush-and-disconnect path as going inactive.
	/// </summary>
	public void OnDestroy() {
		WillResignActive();
	}

	/// <summary>
	/// Only Connected allows sending. Otherwise CanSendMessageFailedEvent fires first, so listeners
	/// can start a reconnect, and then the optional dialog is shown.
	/// </summary>
	public bool CanSendMessage(bool showError = true) {
		if (ConnectionState == MetaConnectionState.Connected) {
			return true;
		}

		FireCanSendMessageFailedEvent();

		if (showError) FApp.HUD.OpenOkDialog(
			FLoc.GetString("HomePage.ConnectionRequired.Title"),
			FLoc.GetString("HomePage.ConnectionRequired.Body")
		);
		return false;
	}

	/// <summary>
	/// Adds a sample and drops the oldest past five; clearing the cache makes the next
	/// ServerTimeDelta read recompute it.
	/// </summary>
	protected void UpdateServerTimeDelta(DateTime serverSendTime, DateTime clientReceiveTime) {
		TimeSpan difference = serverSendTime - clientReceiveTime;
		mRecentServerTimeDeltas.Enqueue(difference);

		if (mRecentServerTimeDeltas.Count > cTimeDeltaHistoryLimit) {
			mRecentServerTimeDeltas.Dequeue();
		}

		// invalidate our cached ServerTimeDelta
		mServerTimeDelta = null;
	}
}
