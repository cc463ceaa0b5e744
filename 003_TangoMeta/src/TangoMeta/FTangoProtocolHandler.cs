/*
 * Routes binary client messages to per-type handlers and exposes events through which the hosting
 * connection layer sends bytes, closes connections and learns of session and player changes.
 * Incoming bytes are deserialized by BaseMessage.BinRead, looked up by their exact runtime type in
 * one of two dictionaries filled by the Register methods, and passed to the handler with either a
 * session token or a connection ID. Outgoing messages are serialized and handed to
 * SendMessageEvent, so a subscriber must be attached before anything is sent. HandleHelloCookie
 * builds the hello acknowledgement from the Capabilities, ConnectionId, AuthSupported and
 * ServerString properties, which need to be set before it runs. The auth lock check event and the
 * no-log type set are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using TangoMeta.Messages;
using TangoMetaShared;
using TangoSim;

namespace TangoMeta {
	public class FTangoProtocolHandler {
		/// <summary>
		/// Handlers for clients that already hold a session receive the session token;
		/// unauthenticated handlers receive the connection ID string instead.
		/// </summary>
		public delegate void AuthenticatedClientMessageHandler(ulong sessionToken, BaseMessage message);
		public delegate void UnauthenticatedClientMessageHandler(string connectionId, BaseMessage message);
		public delegate void RequestCloseConnectionHandler(string connectionId, uint machineId, ushort websocketClosestatusCode, TangoCloseStatusCode tangoStatusCode, string logMessage);

		// Args str is "The reason the auth lock check failed,"
		//             "true if the user needs to see a status message,"
		//             "the message to show the user."
		public delegate bool AuthLockCheckDelegate(out bool hasStatusMessage, out string message);

		public event Action<byte[]> SendMessageEvent;
		public event Action<ulong> SessionCreatedEvent;
		public event Action<ulong> SessionClosedEvent;
		public event Action<ulong> PlayerConnectedEvent;
		public event Action<ulong> PlayerDisconnectedEvent;
		public event Action<ulong, SessionStateResult> PopulateSessionStateResultEvent;
		public event RequestCloseConnectionHandler CloseConnectionRequestedEvent;
		public event Action<ulong, ulong, string> DeviceIdUnlinkedEvent;

		/// <summary>
		/// Static, so one subscription applies to every handler instance; FireAuthLockCheckEvent
		/// invokes it and treats a missing subscriber as no lock.
		/// </summary>
		public static event AuthLockCheckDelegate AuthLockCheckEvent;

		// Used cache connection ids rather than parsing URLs and maintaining lists of destinations.
		public string ConnectionId { get; set; }

		// If authentication isn't supported, don't expect MSgAuth or MsgNoAuth messages.
		public AuthSystem AuthSupported { get; set; }
		public ServerCapabilities Capabilities { get; set; }
		public string ServerString { get; set; }
		/// <summary>
		/// Keyed by the exact concrete message type, because lookups use GetType() of the
		/// deserialized message; a handler registered for a base class is never reached.
		/// </summary>
		protected Dictionary<Type, AuthenticatedClientMessageHandler> mAuthenticatedClientMessageHandlers = new Dictionary<Type, AuthenticatedClientMessageHandler>();
		protected Dictionary<Type, UnauthenticatedClientMessageHandler> mUnauthenticatedClientMessageHandlers = new Dictionary<Type, UnauthenticatedClientMessageHandler>();

		/// <summary>
		/// Message types whose receipt is not logged, shared by all instances; nothing here adds to
		/// it, and both receive paths check it before logging.
		/// </summary>
		public static HashSet<Type> sMessageTypesToNotLog = new HashSet<Type>();


		//////////////////////////////////////////
		//				Registration			//
		//////////////////////////////////////////

		public void RegisterAuthenticatedClientMessageHandler(Type type, AuthenticatedClientMessageHandler callback) {
			// A duplicate registration keeps the first callback and only logs an error, so a later
			// registration cannot replace a handler.
			if (!mAuthenticatedClientMessageHandlers.ContainsKey(type)) {
				mAuthenticatedClientMessageHandlers.Add(type, callback);
			} else {
				FCoreUtil.Error("Already have an authenticated handler registered for message type {0}", type.Name);
			}
		}

		public void RegisterUnauthenticatedClientMessageHandler(Type type, UnauthenticatedClientMessageHandler callback) {
			if (!mUnauthenticatedClientMessageHandlers.ContainsKey(type)) {
				mUnauthenticatedClientMessageHandlers.Add(type, callback);
			} else {
				FCoreUtil.Error("Already have an unauthenticated handler registered for message type {0}", type.Name);
			}
		}





		//////////////////////////////////////////
		//				PubSub Events			//
		//////////////////////////////////////////

		public void OnOpen() {
		}
		public void OnClose(ushort code, string reason, bool wasClean) {
		}
		public void OnError(Exception exception, string message) {
		}






		//////////////////////////////////////////
		//				Communication			//
		//////////////////////////////////////////


		public void HandleMessageFromAuthenticatedClient(ulong sessionToken, byte[] data) {
			var msg = BaseMessage.BinRead(data);
			var msgType = msg?.GetType();
			// If BinRead yields null, msgType is null and the message is dropped after an error
			// log.
			if (msgType == null) {
				FCoreUtil.Error("Can't determine authenticated message type from given binary data");
				return;
			}
			// Types without a handler are logged as a warning with their verbose JSON and
			// otherwise ignored, so the client gets no reply.
			if (mAuthenticatedClientMessageHandlers.TryGetValue(msgType, out var handler)) {
				if (!sMessageTypesToNotLog.Contains(msgType)) {
					FCoreUtil.Log("Received authenticated message (handled by method {0}.{1}) on session {2} from client: {3}", handler.Method.DeclaringType, handler.Method.Name, sessionToken, msg.ToString());
				}
				// The handler runs synchronously after the log line, so an exception it throws
				// propagates to the caller of this method.
				handler(sessionToken, msg);
			} else {
				FCoreUtil.Warning("No authenticated handler found for message with type '{0}': {1}", msgType.Name, JsonHelper.SerializeVerbose(msg));
			}
		}

		/// <summary>
		/// Same flow as the authenticated path but using the separate unauthenticated dictionary,
		/// so one type can have different handlers before and after authentication.
		/// </summary>
		public void HandleMessageFromUnauthenticatedClient(string connectionId, byte[] data) {
			var msg = BaseMessage.BinRead(data);
			if (msg == null) {
				FCoreUtil.Error("Can't deserialize unauthenticated message of length {0} from connection ID {1}", data.Length, connectionId);
				return;
			}

			var msgType = msg.GetType();
			if (mUnauthenticatedClientMessageHandlers.TryGetValue(msgType, out var handler)) {
				if (!sMessageTypesToNotLog.Contains(msgType)) {
					FCoreUtil.Log("Received unauthenticated message (handled by method {0}.{1}) on connection {2} from client: {3}", handler.Method.DeclaringType, handler.Method.Name, connectionId, msg.ToString());
				}
				handler(connectionId, msg);
			} else {
				FCoreUtil.Warning("No unauthenticated handler found for message with type '{0}': {1}", msg.GetType().Name, JsonHelper.SerializeVerbose(msg));
			}
		}

		public void SendMessageToClient(BaseMessage message) {
			// Serializing first lets the log show the exact byte count sent; the connection shown
			// is this instance's ConnectionId, not one taken from the message.
			byte[] data = message.ToByteArray();
			FCoreUtil.Log("Sending {0} byte binary message to connection {1}: {2}", data.Length, ConnectionId, message.ToString());
			SendMessageToClient(data);
		}

		public void SendMessageToClient(byte[] data) {
			// With no subscriber the bytes are dropped after a log line; nothing is queued for
			// later.
			if (SendMessageEvent != null) {
				SendMessageEvent(data);
			} else {
				FCoreUtil.Log("WARNING: MetaServerEngine.SendMessageEvent has no handler. This probably a bug!");
			}
		}





		//////////////////////////////////////////
		//				Handlers		//
		//////////////////////////////////////////

		// The Hello handler is also used as the onCookie handler.
		public FServerHelloAck HandleHelloCookie(FServerHello hello, out TangoCloseStatusCode closeCode, out string closeCodeDetail, out string logMessage) {

			// A null hello means the cookie could not be read; the caller gets HelloError and no
			// ack.
			if (hello == null) {
				logMessage = "Unable to deserialize HELLO cookie";
				closeCode = TangoCloseStatusCode.HelloError;
				closeCodeDetail = null;
				return null;
			}

			// Build server hello ack message
			var ack = new FServerHelloAck();
			// The ack is filled from the instance properties before the version check, but is
			// discarded if the versions differ.
			ack.Capabilities = Capabilities;
			ack.ConnectionId = ConnectionId;
			ack.AuthSupported = AuthSupported;
			ack.ServerString = ServerString;

			int clientBuildVersion = hello.ClientVersion;
			int currentBuildVersion = FSim.EffectiveBuildNumber;
			// A client version of 0 skips the check. Example: client 1200 against server 1201
			// returns null with BuildMismatch and detail "1201"; client 0 or 1201 returns the ack
			// with close code None.
			if (clientBuildVersion != 0 && clientBuildVersion != currentBuildVersion) {
				logMessage = $"Client reports build version {clientBuildVersion}, but server is version {currentBuildVersion}.";
				closeCode = TangoCloseStatusCode.BuildMismatch;
				closeCodeDetail = currentBuildVersion.ToString();
				return null;
			} else {
				closeCode = TangoCloseStatusCode.None;
				logMessage = null;
				closeCodeDetail = null;
				return ack;
			}
		}

		public void RequestCloseConnection(string connectionId, uint machineId, ushort websocketClosestatusCode, TangoCloseStatusCode tangoStatusCode, string logMessage) {
			// Without a subscriber the request is only logged as a warning and nothing closes the
			// connection.
			if (CloseConnectionRequestedEvent != null) {
				CloseConnectionRequestedEvent(connectionId, machineId, websocketClosestatusCode, tangoStatusCode, logMessage);
			} else {
				FCoreUtil.Warning("No handler for CloseConnectionRequestedEvent({0}, {1}, {2}, {3}, {4})", connectionId, machineId, websocketClosestatusCode, tangoStatusCode, logMessage);
			}
		}

		public void FireSessionCreatedEvent(ulong sessionToken) {
			// Each Fire method is a no-op when nobody has subscribed.
			SessionCreatedEvent?.Invoke(sessionToken);
		}

		public void FireSessionClosedEvent(ulong sessionToken) {
			SessionClosedEvent?.Invoke(sessionToken);
		}

		public void FirePlayerConnectedEvent(ulong sessionToken) {
			PlayerConnectedEvent?.Invoke(sessionToken);
		}

		public void FirePlayerDisconnectedEvent(ulong sessionToken) {
			PlayerDisconnectedEvent?.Invoke(sessionToken);
		}

		public void FireDeviceIdUnlinkedEvent(ulong accountId, ulong sessionToken, string deviceId) {
			DeviceIdUnlinkedEvent?.Invoke(accountId, sessionToken, deviceId);
		}

		public void FirePopulateSessionStateResultEvent(ulong sessionToken, SessionStateResult sessionStateResult) {
			PopulateSessionStateResultEvent?.Invoke(sessionToken, sessionStateResult);
		}

		/// <summary>
		/// When several handlers are subscribed, every one runs but only the last one's return
		/// value and out values reach the caller; with none, it reports no lock and no message.
		/// </summary>
		public static bool FireAuthLockCheckEvent(out bool hasStatusMessage, out string message) {
			if (AuthLockCheckEvent != null) {
				return AuthLockCheckEvent(out hasStatusMessage, out message);
			} else {
				hasStatusMessage = false;
				message = null;
				return false;
			}
		}





		/// <summary>
		/// Joins with a colon, so ("Err", "abc") gives "Err:abc"; a colon inside either part is not
		/// escaped.
		/// </summary>
		public static string BuildMessage(string message, string body) {
			return message + ":" + body;
		}

		/// <summary>
		/// Serializes body with FBinWriter, encodes that as Base64, then joins it with the colon
		/// form above.
		/// </summary>
		public static string BuildMessage(string message, IBinReadWrite body) {
			return BuildMessage(message, FBinWriter.SerializeToBase64<IBinReadWrite>(body));
		}

	}
}
