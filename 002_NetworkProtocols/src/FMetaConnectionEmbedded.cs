using TangoMeta;
using TangoSim;
using System;
using System.IO;
using UnityEngine;
using WebSocketSharp;
using TangoMeta.Messages;



internal class FMetaConnectionEmbedded : FMetaConnection
{
    /// <summary>
    /// Static, so every instance shares one database. It is created only by the first
    /// ConnectToServer and is kept across reconnects.
    /// </summary>
    protected static ITangoMetaDatabase sMetaDatabase = null;
    protected FServerPlatformManager mServerPlatformManager;
    /// <summary>
    /// Stays null until HandleAuth builds it, so a batch routed here before authentication has no
    /// controller to reach.
    /// </summary>
    protected CommandController mCommandController;
    protected FDispatcher mEventDispatcher;
    protected FTangoProtocolHandler mProtocolHandler;

    public FMetaConnectionEmbedded()
        : base()
    {
        mEventDispatcher = new FDispatcher();
        // EnableBuffering clears this flag. Flush and Update drain whatever actions the dispatcher
        // holds pending.
        mEventDispatcher.Immediate = true;
    }

    public void EnableBuffering()
    {
        mEventDispatcher.Immediate = false;
    }

    public override bool Flush()
    {
        // True when at least one action was pending at the moment of the call, before draining.
        bool flushed = mEventDispatcher.CountPendingActions() > 0;
        mEventDispatcher.ExecutePendingActions();
        return flushed;
    }

    protected override void ConnectToServer(bool invalidateExisting)
    {
        base.ConnectToServer(invalidateExisting);

        // for now, just construct the persistent data path root here
        // embedded server will add module name if needed.
        string persistentDataPathRoot = Application.isEditor ? null : Path.Combine(FUtil.PersistentDataPath,"EmbeddedServer");

        // currently, this just lets us control authentication
        // we should add more options to specify simulated errors here
        ulong debugHints = (ulong)ServerCapabilities.SendAuthUpdates;

        // careful - static ;)
        if (sMetaDatabase == null)
        {
            // In the editor the root path is null. Elsewhere it is the "EmbeddedServer" folder
            // under the persistent data path.
            sMetaDatabase = new TangoFileMetaDatabase(persistentDataPathRoot);
        }
        mServerPlatformManager = new FServerPlatformManager();
        mProtocolHandler = new FTangoProtocolHandler();
        mProtocolHandler.ConnectionId = "embedded";
        mProtocolHandler.AuthSupported = AuthSystem.HackMeta;
        // Only SendAuthUpdates is set here. RestrictedMetaCommands is therefore clear, and
        // HandleAuth derives RestrictCommands from that bit.
        mProtocolHandler.Capabilities = (ServerCapabilities)debugHints;
        mProtocolHandler.ServerString = "EMBEDDED";

        // we will simulate "sending" messages to the client
        mProtocolHandler.SendMessageEvent += SimulateServerResponse;

        // register handlers for authenticated client messages
        mProtocolHandler.RegisterAuthenticatedClientMessageHandler(
            typeof(SessionStateRequest),
            new FTangoProtocolHandler.AuthenticatedClientMessageHandler(HandleGetSessionState));
        mProtocolHandler.RegisterAuthenticatedClientMessageHandler(
            typeof(SetNickname),
            new FTangoProtocolHandler.AuthenticatedClientMessageHandler(HandleSetNickname));
        mProtocolHandler.RegisterAuthenticatedClientMessageHandler(
            typeof(MetaBatchMessage),
            new FTangoProtocolHandler.AuthenticatedClientMessageHandler(HandleBatch));

        // handlers for unauthenticated client messages
        mProtocolHandler.RegisterUnauthenticatedClientMessageHandler(
            typeof(AuthRequest),
            new FTangoProtocolHandler.UnauthenticatedClientMessageHandler(HandleAuth));


        // simulate the initial Hello handshake
        var hello = new FServerHello()
        {
            ClientVersion = FSim.EffectiveBuildNumber,
        };
        TangoCloseStatusCode closeStatus;
        string errorMessage, requestedUri;
        // The out values are not inspected. The returned ack is always fed back as an incoming
        // message.
        FServerHelloAck helloAck = mProtocolHandler.HandleHelloCookie(
            hello,
            out closeStatus,
            out errorMessage,
            out requestedUri);
        SimulateServerResponse(helloAck);
    }

    protected override void DisconnectFromServer(DisconnectPurpose purpose)
    {
        // The close runs through the same dispatcher as simulated replies rather than being
        // reported directly.
        mEventDispatcher.Invoke(() =>
        {
            CloseStatusCode closeCode;
            TangoCloseStatusCode tangoCloseCode = TangoCloseStatusCode.None;

            // transfer disconnect purpose to websocket close code
            switch(purpose)
            {
            // Permanent and any unlisted purpose map to Away, and Temporary maps to Abnormal.
            // FailedSession maps to Normal and carries SessionInvalidated as the reason text.
            case DisconnectPurpose.Permanent:
            default:
                closeCode = CloseStatusCode.Away;
                break;
            case DisconnectPurpose.Temporary:
                closeCode = CloseStatusCode.Abnormal;
                break;
            case DisconnectPurpose.FailedSession:
                // For now this is the only way this can happen — if our session becomes corrupt so we can't resume.
                closeCode = CloseStatusCode.Normal;
                tangoCloseCode = TangoCloseStatusCode.SessionInvalidated;
                break;
            }

            // There's currently no way to decode the close reason string.
            OnConnectionClose((ushort)closeCode, true, tangoCloseCode.ToString());
        } );
    }

    /// <summary>
    /// Always reports success; the bytes go to the simulated server side through the dispatcher.
    /// </summary>
    protected override bool SendMessageToServer(byte[] data)
    {
        mEventDispatcher.Invoke(() =>
        {
            SimulateServerSideMessageHandler(data);
        } );
        return true;
    }

    protected bool SimulateServerSideMessageHandler(byte[] data)
    {
        // let procotol handler handle the message, and pass the
        // outbound message our way
        if (mProtocolHandler != null)
        {
            // HaveSocket means no session exists yet, so the bytes are keyed by the connection id.
            // In any other state they are keyed by mSession's token. If ConnectToServer has not
            // run, the message is dropped but true is still returned.
            if (ConnectionState == MetaConnectionState.HaveSocket)
                mProtocolHandler.HandleMessageFromUnauthenticatedClient(mConnectionId, data);
            else
                mProtocolHandler.HandleMessageFromAuthenticatedClient(mSession.SessionToken, data);
        }

        return true;
    }

    protected void HandleSetNickname(ulong sessionToken, BaseMessage message)
    {
        SetNickname setNickname = message as SetNickname;
        NicknameResultStatus nicknameStatus = NicknameResultStatus.None;
        string statusMessage = null;
        string suggestedName = null;

        // A message of the wrong type still gets a reply, with status None and an error text.
        if (setNickname == null)
        {
            statusMessage = "Unable to deserialize Set Nickname request";
        }
        else
        {
            // The nickname is set against mSession's account and token. Any suggested alternative
            // comes back through the out parameter.
            nicknameStatus = sMetaDatabase.SetNickname(mSession.AccountId, mSession.SessionToken, setNickname.Nickname, false, out suggestedName);
        }
        SetNicknameResult result = new SetNicknameResult();
        result.StatusMessage = statusMessage;
        result.ResultData = new FNicknameResultData();
        result.ResultData.Status = nicknameStatus;
        result.ResultData.SuggestedName = suggestedName;

        // The protocol handler raises SendMessageEvent, which ConnectToServer wired to
        // SimulateServerResponse, so the result arrives as an incoming message.
        mProtocolHandler.SendMessageToClient(result);
    }

    protected void HandleBatch(ulong sessionToken, BaseMessage message)
    {
        FTangoSession session = sMetaDatabase.GetSessionByToken(sessionToken);
        // The controller's answer comes back later through BatchResultHandler, which HandleAuth
        // registered.
        mCommandController.HandleBatchMessage(session, message as MetaBatchMessage);
    }

    protected void HandleGetSessionState(ulong sessionToken, BaseMessage message)
    {
        SessionStateRequest ssr = message as SessionStateRequest;
        SessionStateResult ssresult = new SessionStateResult();

        if(ssr != null)
        {
            int lastSuccessfulBatchId = sMetaDatabase.GetLastSuccessfulBatchId(mSession.SessionToken);
            // Resumption needs the client's last batch id to equal the stored one. For example, 7
            // against a stored 7 sets CanResume; 6 against 7 leaves it at its default.
            if (lastSuccessfulBatchId == ssr.LastSuccessfulBatchId)
                ssresult.CanResume = true;
        }

        FCoreUtil.Log ("{0} requested from user {1}, returning {2}", message.GetMessageName(),
            mSession.AccountId, ssresult.CanResume);

        // Sent directly as an incoming message, bypassing the protocol handler's send path.
        SimulateServerResponse (ssresult);
    }

    protected void HandleAuth(string connectionId, BaseMessage message)
    {
        AuthRequest msg = message as AuthRequest;
        FTangoAuth auth = null;

        if (msg != null)
            auth = msg.Auth;

        // Don't hesitate.  Just log yourself right in.
        HackEmailAuthHandler av = new HackEmailAuthHandler(sMetaDatabase);
        // Any auth, including a null one from a mistyped message, is handed straight to this
        // handler to obtain a session.
        FTangoSession session = av.Handle(auth);

        // we could try to match against an ephemeral session if we
        // wanted to for client continuity (not even sure this is
        // relevant at this point)
        FTangoSession priorSession = sMetaDatabase.GetLatestSessionByAccountId(session.AccountId);
        // The account's latest session is reused only when the client presents exactly its token.
        if (priorSession != null && priorSession.SessionToken == auth.SessionToken)
        {
            // they are presenting the relevant session we assigned them earlier
            mSession = priorSession;
        }
        else
        {
            // kill any previous session
            if (priorSession != null)
                sMetaDatabase.EndSession(priorSession.SessionToken);

            mSession = session;

            // A token of 0 means the client has none, so a fresh one is generated. Otherwise the
            // client's token is adopted.
            if (auth.SessionToken == 0)
                mSession.SessionToken = FTangoSession.GenerateToken();
            else
                mSession.SessionToken = auth.SessionToken;

            // record the session now with our synethic local auth handler
            sMetaDatabase.StoreSession(mSession,
                "embedded-machine",
                1u,
                "127.0.0.1",
                connectionId,
                0,
                auth.AuthSystem,
                auth.HardwarePlatform,
                auth.DeviceId,
                auth.Model,
                auth.OS,
                auth.Store,
                auth.UserAcquisitionID,
                auth.Language,
                auth.AreNotificationsEnabled);
        }

        // A new controller is built on every authentication, replacing any earlier one.
        mCommandController = new CommandController(sMetaDatabase, mServerPlatformManager);
        mCommandController.RegisterBatchResponseHandler(BatchResultHandler);
        // With the capabilities set in ConnectToServer, the AND yields 0, so commands are
        // restricted.
        mCommandController.RestrictCommands = (mProtocolHandler.Capabilities & ServerCapabilities.RestrictedMetaCommands) == 0;

        // The handler is opened after the session is stored and before the AuthResult is sent.
        mProtocolHandler.OnOpen();

        // send back response
        AuthResult result = new AuthResult(mSession);

        mProtocolHandler.SendMessageToClient(result);
    }

    /// <summary>
    /// Invoked by a debug action to mimic a client GameEnd action to the embedded server
    /// Should lead to the server's result processing.
    /// </summary>
    public void SimulateGameEnd(FGameEndData gameEndData, int controlPlayerID)
    {
        // Set up the server-side game result handler.
        var server_result_handler =
            new HackGameResultProcessor(sMetaDatabase, mServerPlatformManager);
        // Pushes produced by the processor return through PushGameResult as incoming messages.
        server_result_handler.SetSendResultHandler(PushGameResult);

        // The session token comes from the app's active auth, not from mSession.
        server_result_handler.ProcessGameResult(
            gameEndData,
            controlPlayerID,
            FApp.AuthManager.ActiveAuth.SessionToken
        );
    }

    protected void PushGameResult(ulong sessionToken, GameResultPush push)
    {
        SimulateServerResponse (push);
    }

    protected void SimulateServerResponse(BaseMessage message)
    {
        SimulateServerResponse (message.ToByteArray ());
    }

    protected void SimulateServerResponse (byte[] data)
    {
        // The receive time is captured when the reply is produced, so a buffered message keeps
        // that time even if it is delivered later.
        DateTime whenReceived = DateTime.UtcNow;

        mEventDispatcher.Invoke(() =>
               {
                   OnConnectionMessage(data, whenReceived);
               } );
    }

    protected void BatchResultHandler(ulong sessionToken, MetaBatchResultMessage resultMessage, int batchId, bool wasSuccess, bool requireAckedResponse)
    {
        // Only successful batches update the stored id that HandleGetSessionState compares
        // against. The result message is forwarded either way.
        if (wasSuccess)
        {
            FTangoSession session = sMetaDatabase.GetSessionByToken(sessionToken);
            sMetaDatabase.StoreLastSuccessfulBatchId(session.SessionToken, batchId);
        }

        SimulateServerResponse(resultMessage);
    }

    protected override void Update()
    {
        // Pending dispatcher actions run before the base update on each frame.
        mEventDispatcher.ExecutePendingActions();
        base.Update();
    }

}
