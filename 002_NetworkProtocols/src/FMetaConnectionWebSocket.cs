using System;
using TangoMeta;
using TangoSim;
using UnityEngine;
using WebSocketSharp;
using TangoMeta.Messages;


/// <summary>
/// WebSocket transport. Socket callbacks can arrive off the main thread, so their work is queued to
/// a dispatcher that Update drains.
/// </summary>
internal class FMetaConnectionWebSocket : FMetaConnection
{
    /// <summary>
    /// Ping message 
    /// </summary>
    private static int sPingIntervalSeconds = FConfig.WebSocketPingIntervalSeconds;
    /// <summary>
    /// Ping messages should be received within about this long of sending the request.
    /// If one has not been received, trigger a timeout.
    /// </summary>
    private const int cPingExpirationInSeconds = 10; // How long to wait before warning that we didn't receive a ping response

    protected WebSocket mWebSocket;
    /// <summary>
    /// Guards creation, use and teardown of mWebSocket between the main thread and socket callback
    /// threads.
    /// </summary>
    protected volatile object mWebSocketLock = new object();
    private FDispatcher mMainThreadEventDispatcher = new FDispatcher();

    public FMetaConnectionWebSocket()
    {
        ServerUri = FConfig.MetaServerString;
        // Add message handler for ping
        AddMessageHandler(
            typeof(ResponsePing),
            new MetaConnectionMessageHandler(GetResponsePingHandler));
    }

    private DateTime mLastPingSentOn { get; set; }
    private DateTime? mLastPingReceivedOn { get; set; }

    protected bool HaveRouter
    {
        // A configured server string starting with "http" points at a router that resolves the
        // real socket URI.
        get { return FConfig.MetaServerString.StartsWith("http"); }
    }

    protected bool IsRouted
    {
        // A "ws" URI has already been resolved, or was given manually, so no routing is needed.
        get { return ServerUri.StartsWith("ws"); }
    }

    public override bool Flush()
    {
        // probably we should flush incoming messages here... in any
        // case, must activate any actions we've generated as a
        // byproduct of SendMessageToServer
        bool flushed = mMainThreadEventDispatcher.CountPendingActions() > 0;
        mMainThreadEventDispatcher.ExecutePendingActions();
        return flushed;
    }

    public override void Route()
    {
        // if this is a manually specified meta server, skip routing
        if (IsRouted)
            return;

        // we have a fall through here so that when we're in failed mode it just falls through
        // back to none and retries to Query again
        switch (FApp.RouterManager.CurrentState)
        {
        // Failed or None fall through and start a new query; a request in flight or a finished
        // route is left alone.
        case RoutingState.Requesting:
        case RoutingState.Routed:
            return;
        }

        ConnectionState = MetaConnectionState.Routing;
        FApp.RouterManager.Query(ServerUri);
    }

    protected override void ConnectToServer(bool invalidateExisting)
    {
        // Avoids starting a second route query while one is still running.
        if (ConnectionState == MetaConnectionState.Routing && FApp.RouterManager.CurrentState == RoutingState.Requesting)
            return;

        if (!AppReadyToConnect)
            return;

        // fail-safe, keep falling back to manual in case resolving is failing
        if (TooManyConsecutiveAbnormalFailures && HaveRouter && IsRouted)
        {
            ServerUri = FConfig.MetaServerString;
            mConsecutiveAbnormalFailures = 0;
            FApp.RouterManager.CurrentState = RoutingState.None;
        }

        // reroute
        if (!IsRouted)
        {
            Route();
            return;
        }

        // let base class update state (and possibly schedule next attempt)
        base.ConnectToServer(invalidateExisting);

        string conn = ServerUri + "/Meta";

        lock (mWebSocketLock)
        {
            try
            {
                if (mWebSocket != null)
                {
                    FCoreUtil.Warning("Creating a new WebSocket object with one already present!!!!!");
                    mWebSocket.OnMessage -= OnSocketMessage;
                    mWebSocket.OnError -= OnSocketError;
                    mWebSocket.OnClose -= OnSocketClose;
                    System.Threading.ThreadPool.QueueUserWorkItem(socket => ((WebSocket)socket).Close(), mWebSocket);
                }
                // An existing socket is detached and closed first (on the thread pool, as Connect
                // below), so its callbacks cannot touch the new reference.
                mWebSocket = new WebSocket(conn);
            }
            catch (Exception ex)
            {
                OnConnectionError("Exception creating web socket", ex);
                return;
            }

            mWebSocket.OnMessage += OnSocketMessage;
            mWebSocket.OnError += OnSocketError;
            mWebSocket.OnClose += OnSocketClose;

            string helloBase64 = FBinWriter.SerializeToBase64(new FServerHello()
            {
                ClientVersion = FSim.EffectiveBuildNumber,
            });
            // The hello travels as a base64 cookie on the upgrade request, not as a message after
            // connecting.
            mWebSocket.SetCookie(new WebSocketSharp.Net.Cookie("HELLO", helloBase64));

            if (sPingIntervalSeconds > 0)
            {
                // Seeds the receive time so the ping checks have a baseline as soon as the socket
                // opens.
                SetLastPingReceiveOn();
            }
            // ConnectAsync runs Connect through a delegate's BeginInvoke, which .NET does not support; the
            // thread pool runs it instead.
            System.Threading.ThreadPool.QueueUserWorkItem(socket => ((WebSocket)socket).Connect(), mWebSocket);
        }
    }

    public override void DidBecomeActive()
    {
        base.DidBecomeActive();
        // After being backgrounded for awhile, we may not hear about the interupted websocket connection.
        // Set the ping time to now, to give some time for the server to respond before being assumed dead
        SetLastPingReceiveOn();
    }

    private void SendRequestPing()
    {
        RequestPing pingRequest = new RequestPing();
        SendMessageToServer(pingRequest);
        // Make sure we don't set this in updates.
        mLastPingSentOn = DateTime.UtcNow;

        //If we previously got a ping response then set that back to null.
        mLastPingReceivedOn = null;
    }

    protected override void DisconnectFromServer(DisconnectPurpose purpose)
    {
        lock (mWebSocketLock)
        {
            if (mWebSocket != null)
            {
                CloseStatusCode closeCode;
                TangoCloseStatusCode tangoCloseCode = TangoCloseStatusCode.None;
                // transfer disconnect purpose to websocket close code
                switch(purpose)
                {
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

                FCoreUtil.Warning("FMetaConnectionWebSocket.DisconnectFromServer called with purpose=" + purpose.ToString());
                // The Tango close code travels as the reason string, in its enum name form.
                mWebSocket.Close(closeCode, tangoCloseCode.ToString());
            }
        }
    }

    protected override bool SendMessageToServer(byte[] data)
    {
        bool sent = true;
        lock (mWebSocketLock)
        {
            if (mWebSocket != null)
            {
                mWebSocket.Send(data);
                // Any successful send also counts as liveness and clears the outstanding-ping
                // state, which delays the timeout check.
                SetLastPingReceiveOn();
            }
            else
                sent = false;
        }
        return sent;
    }

    ///////////////////////////////////////////////////
    ///////////////////////////////////////////////////

    protected void OnSocketMessage(object sender, MessageEventArgs eventArgs)
    {
        DateTime whenReceived = DateTime.UtcNow;;
        
        // Get unfragmented ping messages for free
        if (eventArgs.IsPing)
        {
            // Protocol-level pings are answered by the socket library and carry no meta message.
            return;
        }

        SetLastPingReceiveOn();
        FCoreUtil.Log("Adding {0} byte message from server to dispatcher queue", eventArgs.RawData.Length);

        // RawData is read on the main thread when the action runs; the receive time is captured
        // here on the socket thread.
        mMainThreadEventDispatcher.Invoke(() =>
        {
            OnConnectionMessage(eventArgs.RawData, whenReceived);
        } );
    }

    protected void OnSocketError(object sender, WebSocketSharp.ErrorEventArgs errorArgs)
    {
        mMainThreadEventDispatcher.Invoke(() =>
        {
            OnConnectionError(errorArgs.Message, errorArgs.Exception);
        } );
    }

    protected void OnSocketClose(object Sender, CloseEventArgs closeArgs)
    {
        lock (mWebSocketLock)
        {
            if (mWebSocket != null)
            {
                mWebSocket.OnMessage -= OnSocketMessage;
                mWebSocket.OnError -= OnSocketError;
                mWebSocket.OnClose -= OnSocketClose;
                // Detaching and clearing lets ConnectToServer build a new socket without the
                // warning, and makes later sends report failure.
                mWebSocket = null;
            }
        }

        mMainThreadEventDispatcher.Invoke(() =>
        {
            OnConnectionClose(closeArgs.Code, closeArgs.WasClean, closeArgs.Reason);
        } );
    }

    protected override void Update()
    {
        if (ConnectionState == MetaConnectionState.Routing)
        {
            RoutingState startState = FApp.RouterManager.CurrentState;
            RoutingState endState = FApp.RouterManager.CheckProgress();

            if (endState == RoutingState.Routed)
            {
                ServerUri = FApp.RouterManager.RedirectUri;
                if (AppReadyToConnect)
                    ConnectToServer(false);
            }
            // only treat failures as a trigger to fall back when we are hitting
            // the router directly. when we are provided a manual value we always stay there
            else if (startState == RoutingState.Requesting && endState == RoutingState.Failed)
            {
                // Router failures fall back or retry only when this update saw the request finish.
                // A Rejected result stops without scheduling a retry.
                ConnectionState = MetaConnectionState.ConnectionFailed;

                if (FApp.RouterManager.TooManyConsecutiveFailures)
                    GiveUpConnecting();
                else
                    ScheduleReconnectionAttempt();
            }
            else if (endState == RoutingState.Rejected)
            {
                ConnectionState = MetaConnectionState.ConnectionFailed;
            }
        }
        else if (ConnectionState == MetaConnectionState.Connected)
        {
            // TimeSpan.Seconds is only the seconds component, 0 to 59. An elapsed 1:05 gives 5, so
            // the check wraps each minute.
            bool likelyDisconnected = !mLastPingReceivedOn.HasValue && (DateTime.UtcNow - mLastPingSentOn).Seconds > cPingExpirationInSeconds;
            if (likelyDisconnected)
            {
                // ping is overdue, probably we are interrupted
                FCoreUtil.Warning(string.Format("PING2 | No ping received since {0}, calling Interrupt()", mLastPingSentOn.ToShortTimeString()));
                Interrupt();
            }
            else if (PingIsDue())
                SendRequestPing();
        }
        
        mMainThreadEventDispatcher.ExecutePendingActions();
        base.Update();
    }

    private void SetLastPingReceiveOn()
    {
        mLastPingReceivedOn = DateTime.UtcNow;
    }

    private void GetResponsePingHandler(BaseMessage message)
    {
        ResponsePing p = message as ResponsePing;
        if (p != null)
        {
            SetLastPingReceiveOn();
            // Milliseconds is likewise only the 0 to 999 component. A 1.2 s round trip logs 200.
            FCoreUtil.Log("Server Ping: {0} ms", (mLastPingReceivedOn.Value - mLastPingSentOn).Milliseconds);
        }
        else
            FCoreUtil.Warning("Don't know how to handle BaseMessage of type '{0}'", message.GetMessageName());
    }

    protected bool PingIsDue()
    {
        return
            mLastPingReceivedOn != null &&
            (DateTime.UtcNow - mLastPingReceivedOn.Value).Seconds > sPingIntervalSeconds;
    }

    /////// Debug ///////

    public static void SocketLogger(LogData logData, string unknown)
    {
        switch(logData.Level)
        {
        case LogLevel.Trace:
            FCoreUtil.Log(logData.Message);
            break;
        case LogLevel.Debug:
            FCoreUtil.Log(logData.Message);
            break;
        case LogLevel.Info:
            FCoreUtil.Log(logData.Message);
            break;
        case LogLevel.Warn:
            FCoreUtil.Warning(logData.Message);
            break;
        case LogLevel.Error:
            FCoreUtil.Error(logData.Message);
            break;
        case LogLevel.Fatal:
            FCoreUtil.Error(logData.Message);
            break;
        }
    }
}
