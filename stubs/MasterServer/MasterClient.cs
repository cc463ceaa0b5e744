// Stands in for the meta server's WebSocket front (the server behind FMetaConnectionWebSocket): one signed-in
// connection at ws://<address>/Meta. The meta messages run through the project's own server classes as
// FMetaConnectionEmbedded joins them (FTangoProtocolHandler, HackEmailAuthHandler, CommandController); BotNet
// messages in a BotNetMessageCarrier go to the master (Master.Dispatch).
using System;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace MasterServer
{
	public class MasterClient : WebSocketBehavior
	{
		readonly Master mMaster;
		FTangoProtocolHandler mProtocolHandler;
		CommandController mCommandController;
		FTangoSession mSession;
		FServerHello mHello;

		public MasterClient(Master master)
		{
			mMaster = master;
			// The client's hello travels as the HELLO cookie of the upgrade request.
			CookiesValidator = (request, response) => {
				var cookie = request["HELLO"];
				mHello = cookie == null ? null : FBinReader.DeserializeBase64<FServerHello>(cookie.Value);
				return true;
			};
		}

		public ulong AccountId { get { return mSession != null ? mSession.AccountId : 0; } }
		public ulong SessionToken { get { return mSession != null ? mSession.SessionToken : 0; } }
		public bool SignedIn { get { return mSession != null; } }

		/// <summary>
		/// The account's current nickname, as the meta database holds it.
		/// </summary>
		public string Nickname
		{
			get { return mMaster.Database.LoadFullPlayerState(AccountId)?.UserName; }
		}

		/// <summary>
		/// Sends a BotNet message to this client, wrapped as FMetaConnection.SendMessageToServer wraps the client's.
		/// </summary>
		public void Send(BotNetMessage message)
		{
			Program.Log("-> account {0} {1}", AccountId, message.GetType().Name);
			Send(new BotNetMessageCarrier(message.SerializeMessage()));
		}

		public void Send(BaseMessage message)
		{
			if (State == WebSocketState.Open) {
				Send(message.ToByteArray());
			}
		}

		protected override void OnOpen()
		{
			lock (mMaster.Sync) {
				mProtocolHandler = new FTangoProtocolHandler();
				mProtocolHandler.ConnectionId = ID;
				mProtocolHandler.AuthSupported = AuthSystem.HackMeta;
				mProtocolHandler.Capabilities = ServerCapabilities.BotNetMessage | ServerCapabilities.SendAuthUpdates;
				mProtocolHandler.ServerString = "MasterServer";
				mProtocolHandler.SendMessageEvent += data => { if (State == WebSocketState.Open) Send(data); };
				mProtocolHandler.PopulateSessionStateResultEvent += mMaster.PopulateSessionState;

				mProtocolHandler.RegisterAuthenticatedClientMessageHandler(typeof(SessionStateRequest), HandleGetSessionState);
				mProtocolHandler.RegisterAuthenticatedClientMessageHandler(typeof(SetNickname), HandleSetNickname);
				mProtocolHandler.RegisterAuthenticatedClientMessageHandler(typeof(MetaBatchMessage), HandleBatch);
				mProtocolHandler.RegisterAuthenticatedClientMessageHandler(typeof(RequestPing), (token, message) => Send(new ResponsePing()));
				mProtocolHandler.RegisterAuthenticatedClientMessageHandler(typeof(BotNetMessageCarrier), HandleBotNet);
				mProtocolHandler.RegisterUnauthenticatedClientMessageHandler(typeof(AuthRequest), HandleAuth);

				TangoCloseStatusCode closeStatus;
				string closeDetail, logMessage;
				FServerHelloAck helloAck = mProtocolHandler.HandleHelloCookie(mHello, out closeStatus, out closeDetail, out logMessage);
				if (helloAck == null) {
					Program.Log("Hello refused: {0}", logMessage);
					Sessions.CloseSession(ID, (ushort)CloseStatusCode.PolicyViolation, closeDetail == null ? closeStatus.ToString() : closeStatus + ":" + closeDetail);
					return;
				}
				// The client's socket library (websocket-sharp on .NET) fails when a message comes in while it is still
				// opening the connection (it hands a queued message to a delegate's BeginInvoke), so the ack waits a moment.
				System.Threading.Tasks.Task.Delay(250).ContinueWith(task => {
					lock (mMaster.Sync) {
						mProtocolHandler.SendMessageToClient(helloAck);
					}
				});
			}
		}

		protected override void OnMessage(MessageEventArgs e)
		{
			if (e.IsPing || e.RawData == null) {
				return;
			}
			lock (mMaster.Sync) {
				try {
					if (mSession == null)
						mProtocolHandler.HandleMessageFromUnauthenticatedClient(ID, e.RawData);
					else
						mProtocolHandler.HandleMessageFromAuthenticatedClient(mSession.SessionToken, e.RawData);
				} catch (Exception ex) {
					Program.Log("Error handling a message from {0}: {1}", ID, ex);
				}
			}
		}

		protected override void OnClose(CloseEventArgs e)
		{
			lock (mMaster.Sync) {
				if (mSession != null) {
					mMaster.Database.DisconnectFromSession(mSession.SessionToken, ID, e.Code == (ushort)CloseStatusCode.Away);
					mMaster.Left(this);
				}
			}
		}

		void HandleBotNet(ulong sessionToken, BaseMessage message)
		{
			BotNetMessage botNetMessage = MessageUtil.Deserialize(((BotNetMessageCarrier)message).Payload);
			if (botNetMessage == null) {
				Program.Log("A BotNet payload from {0} did not deserialize", Nickname);
				return;
			}
			Program.Log("<- account {0} {1}", AccountId, botNetMessage.GetType().Name);
			mMaster.Dispatch(this, botNetMessage);
		}

		// As FMetaConnectionEmbedded.HandleSetNickname.
		void HandleSetNickname(ulong sessionToken, BaseMessage message)
		{
			SetNickname setNickname = message as SetNickname;
			NicknameResultStatus nicknameStatus = NicknameResultStatus.None;
			string statusMessage = null;
			string suggestedName = null;
			if (setNickname == null)
				statusMessage = "Unable to deserialize Set Nickname request";
			else
				nicknameStatus = mMaster.Database.SetNickname(mSession.AccountId, mSession.SessionToken, setNickname.Nickname, false, out suggestedName);
			SetNicknameResult result = new SetNicknameResult();
			result.StatusMessage = statusMessage;
			result.ResultData = new FNicknameResultData();
			result.ResultData.Status = nicknameStatus;
			result.ResultData.SuggestedName = suggestedName;
			mProtocolHandler.SendMessageToClient(result);
		}

		void HandleBatch(ulong sessionToken, BaseMessage message)
		{
			mCommandController.HandleBatchMessage(mMaster.Database.GetSessionByToken(sessionToken), message as MetaBatchMessage);
		}

		// As FMetaConnectionEmbedded.HandleGetSessionState, with the master's lobby, matchmaking and game state.
		void HandleGetSessionState(ulong sessionToken, BaseMessage message)
		{
			SessionStateRequest ssr = message as SessionStateRequest;
			SessionStateResult ssresult = new SessionStateResult();
			if (ssr != null && mMaster.Database.GetLastSuccessfulBatchId(mSession.SessionToken) == ssr.LastSuccessfulBatchId)
				ssresult.CanResume = true;
			mProtocolHandler.FirePopulateSessionStateResultEvent(sessionToken, ssresult);
			mProtocolHandler.SendMessageToClient(ssresult);
		}

		// As FMetaConnectionEmbedded.HandleAuth: the dev email login, its session kept or started, a command controller.
		void HandleAuth(string connectionId, BaseMessage message)
		{
			AuthRequest msg = message as AuthRequest;
			FTangoAuth auth = msg != null ? msg.Auth : null;
			FTangoSession session = new HackEmailAuthHandler(mMaster.Database).Handle(auth);
			FTangoSession priorSession = mMaster.Database.GetLatestSessionByAccountId(session.AccountId);
			if (priorSession != null && priorSession.SessionToken == auth.SessionToken) {
				session = priorSession;
				mMaster.Database.ConnectToSession(session.SessionToken, Environment.MachineName, 1u, connectionId);
			} else {
				if (priorSession != null)
					mMaster.Database.EndSession(priorSession.SessionToken);
				session.SessionToken = auth.SessionToken == 0 ? FTangoSession.GenerateToken() : auth.SessionToken;
				mMaster.Database.StoreSession(session, Environment.MachineName, 1u, Context.UserEndPoint.ToString(), connectionId, 0,
					auth.AuthSystem, auth.HardwarePlatform, auth.DeviceId, auth.Model, auth.OS, auth.Store, auth.UserAcquisitionID,
					auth.Language, auth.AreNotificationsEnabled);
			}
			mSession = session;

			mCommandController = new CommandController(mMaster.Database, mMaster.PlatformManager);
			mCommandController.RegisterBatchResponseHandler(BatchResultHandler);
			mCommandController.RestrictCommands = (mProtocolHandler.Capabilities & ServerCapabilities.RestrictedMetaCommands) == 0;
			mProtocolHandler.OnOpen();
			mProtocolHandler.SendMessageToClient(new AuthResult(mSession));
			mMaster.SignedIn(this);
		}

		void BatchResultHandler(ulong sessionToken, MetaBatchResultMessage resultMessage, int batchId, bool wasSuccess, bool requireAckedResponse)
		{
			if (wasSuccess)
				mMaster.Database.StoreLastSuccessfulBatchId(sessionToken, batchId);
			mProtocolHandler.SendMessageToClient(resultMessage);
		}
	}
}
