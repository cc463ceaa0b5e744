/*
 * Runs the client side of a framed, encrypted TCP link to a game server. It connects to a literal
 * IP or to each DNS address in turn, sends a connect command once the socket opens, reassembles
 * incoming frames, decrypts and parses them, and turns each parsed message into a public event.
 * Socket callbacks may arrive on other threads, so state changes are handed to mDispatcher, and
 * every event is raised from inside a dispatcher action. The owner must poll Update, which runs
 * those actions and also drives DNS address stepping, stalled-connect retries, pings and reconnect
 * timing. Commands that need an ack are numbered and kept until acked, then resent after each
 * accepted connect response.
 */
namespace TangoSim
{
  using SuperSocket.ClientEngine;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Net;

  /**
   * Manages client connection and communication with the server.
   */
  public class FSimGameConnection
  {
    /// <summary>
    /// Seconds that must pass after the last ping's send time before Update sends another; it only
    /// does so while no ping is pending.
    /// </summary>
    protected const double cTimeBetweenPings = 2;
    /// <summary>
    /// Received headers count themselves: a header value of 10 means 6 body bytes follow, and
    /// anything below this is treated as a broken stream.
    /// </summary>
    protected const int cHeaderLength = 4; // 4 bytes, should contain the int length of packets

    /// <summary>
    /// Second key given to FCoreUtil.SimpleDecrypt together with mClientKey for every received
    /// message body.
    /// </summary>
    public readonly static byte[] cAuthKey = new byte[]
    {
      0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
      0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };
    /// <summary>
    /// Prefix of the per-client key: Connect appends the 16 GUID bytes to these 16 bytes, giving
    /// the 32-byte mClientKey.
    /// </summary>
    public readonly static byte[] cClientKeyConstant = new byte[]
    {
      0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };

    /// <summary>
    /// How long, in seconds, to keep trying to reconnect before giving up.
    /// </summary>
    public float ReconnectTimeoutSeconds = FSimConfig.ReconnectTimeout;
    /// <summary>
    /// When did we start trying to reconnect?
    /// </summary>
    protected DateTime ReconnectStartUtc = DateTime.MinValue;
    /// <summary>
    /// When was the last time we tried to connect?
    /// </summary>
    protected DateTime ReconnectLastTryUtc = DateTime.MinValue;


    /// <summary>
    /// Queue of deferred work filled by socket callbacks and message handlers; Update runs its
    /// pending actions, so subscribers see events during Update.
    /// </summary>
    protected FDispatcher mDispatcher = new FDispatcher();

    #region Public Events
    /// <summary>
    /// Dispatched when the connection to the server is open and connected.
    /// </summary>
    public event Action<FGameServerMessageConnectResponse> ConnectedEvent;
    /// <summary>
    /// Dispatched when an initial connection attempt fails.
    /// </summary>
    public event Action<FGameServerMessageConnectResponse.ConnectionResults> ConnectionFailedEvent;
    /// <summary>
    /// Dispatched when the client is fully connected and disconnects, either
    /// gracefully or dirty.
    /// </summary>
    public event Action DisconnectedEvent;
    /// <summary>
    /// Dispatched when the server verifies our hash and tells us to advance.
    /// </summary>
    public event Action<FGameServerMessageAdvanceSim> AdvanceSimEvent;
    /// <summary>
    /// Dispatched when the server tells the client that a sim command failed.
    /// </summary>
    public event Action<FGameServerMessageSimCommandFailed> SimCommandFailedEvent;
    /// <summary>
    /// Dispatched when the server tells us it's a new player's turn.
    /// </summary>
    public event Action<FGameServerMessageNewPlayerTurn> NewPlayerTurnEvent;
    /// <summary>
    /// Dispatched when the server sends us (possibly new) player data.
    /// </summary>
    public event Action<FGameServerMessageSetPlayerData> SetPlayerDataEvent;
    /// <summary>
    /// Dispatched when the server tells us someone sent a taunt.
    /// </summary>
    public event Action<FGameServerMessageTaunt> TauntEvent;
    /// <summary>
    /// Dispatched when the server tells us someone sent a chat message.
    /// </summary>
    public event Action<FGameServerMessageChat> ChatEvent;
    /// <summary>
    /// Dispatched when the server tells the client the client is out of sync.
    /// </summary>
    public event Action<FGameServerMessageOutOfSync> OutOfSyncEvent;
    /// <summary>
    /// Dispatched when the server tells us that pregame has begun.
    /// </summary>
    public event Action<FGameServerMessageBeginPregame> BeginPregameEvent;
    /// <summary>
    /// Dispatched when the server tells us that gameplay has begun.
    /// </summary>
    public event Action<FGameServerMessageBeginGameplay> BeginGameplayEvent;
    /// <summary>
    /// Dispatched when the server tells us gracefully that it is disconnecting.
    /// This event is dispatched before the entire DisconnectedEvent event.
    /// </summary>
    public event Action<FGameServerMessageDisconnect> GracefulServerDisconnectEvent;
    /// <summary>
    /// Dispatched when a ping is completed.
    /// <paramref name="activePlayer"/>: Which player's turn it is
    /// <paramref name="playerTimeRemaining"/>: How much total time the player has remaining this round
    /// </summary>
    public event Action<int, Fix64, bool> TurnTimeRemainingUpdateEvent;
    #endregion

    /// <summary>
    /// True if the connection has an AsyncTcpSession open, which may be open/closed.
    /// </summary>
    public bool HasSession { get { return mSession != null; } }
    /// <summary>
    /// True if the connection has completed connecting to the server and can communciate.
    /// </summary>
    public bool Connected { get { return mConnected; } }
    /// <summary>
    /// True if the session gave up reconnecting.
    /// </summary>
    public bool GaveUpReconnecting { get { return mGaveUpReconnecting; } }
    /// <summary>
    /// True if the connection closed by an explicit disconnect() call.
    /// </summary>
    public bool CalledDisconnect { get { return mCalledDisconnect; } }
    /// <summary>
    /// Globally unique ID representing the client.
    /// </summary>
    public Guid ClientGuid { get { return mClientGuid; } }
    /// <summary>
    /// True if the connection is currently connecting.
    /// </summary>
    public bool IsConnecting { get { return mPendingConnectHostEntry != null || mPendingConnectWaitingForResponse; } }

    /// <summary>
    /// Copied into the connect command on every connect and reconnect.
    /// </summary>
    public GameServerClient GameServerClient { get; set; }

    /// <summary>
    /// Port for a name-based connect in progress; -1 when none is pending.
    /// </summary>
    protected int mPendingConnectPort = -1;
    /// <summary>
    /// Index into the resolved AddressList of the address Update tries next; ConnectionFailed
    /// advances it after each failed attempt.
    /// </summary>
    protected int mPendingConnectHostEntryIndex = -1;

    /// <summary>
    /// Framing state for ProcessReceivedData: true while collecting the 4-byte length header, false
    /// while collecting a body.
    /// </summary>
    protected bool mWaitingForMessageHeader = true;
    /// <summary>
    /// In header mode, the header bytes still missing; in body mode, the full body length, with the
    /// missing part being this minus the buffer position.
    /// </summary>
    protected int mReceiveWaitForLength = cHeaderLength;
    /// <summary>
    /// Holds a partial header or body; its position returns to 0 between header and body, and its
    /// length is cleared after each complete message.
    /// </summary>
    protected FBinWriter mReceiveBuffer = new FBinWriter();

    /// <summary>
    /// Set on the calling thread as soon as the server announces a graceful disconnect, so a close
    /// that follows sees IsReconnectOk as false.
    /// </summary>
    protected bool mGracefulDisconnectReceived = false;
    /// <summary>
    /// Set from Update once the reconnect window runs out; makes IsReconnecting false until
    /// Reconnect or an accepted connect response clears it.
    /// </summary>
    protected bool mGaveUpReconnecting = false;
    /// <summary>
    /// Set by a graceful Disconnect that had a session; from then on IsReconnectOk returns false.
    /// </summary>
    protected bool mCalledDisconnect = false;

    protected AsyncTcpSession mSession;
    /// <summary>
    /// Becomes true when the socket opens in SessionConnected, before the server has accepted the
    /// connect command; cleared on close, failure or rejection.
    /// </summary>
    protected bool mConnected;
    /// <summary>
    /// DNS result being walked address by address; while non-null, IsConnecting is true.
    /// </summary>
    protected IPHostEntry mPendingConnectHostEntry;
    /// <summary>
    /// True from ConnectInternal until the socket connects, fails, errors or closes; it also makes
    /// IsConnecting true.
    /// </summary>
    protected bool mPendingConnectWaitingForResponse;
    /// <summary>
    /// Endpoint and start time of the current socket attempt, which Update uses to restart an
    /// attempt still unconnected after 3 seconds.
    /// </summary>
    protected IPEndPoint mPendingConnectEndPoint;
    protected DateTime mPendingConnectStartUtc;

    /// <summary>
    /// Set from the server's connect response; -1 until the first accepted connect.
    /// </summary>
    protected int mClientIndex = -1;
    /// <summary>
    /// 0-based index of client, used for determining which player this client controls.
    /// </summary>
    public int ClientIndex { get { return mClientIndex; } }
    /// <summary>
    /// Target from the last Connect call; Reconnect reuses the address, port and GUID, so a
    /// reconnect takes the same IP or DNS path as the first connect.
    /// </summary>
    protected string mConnectionAddress;
    protected int mConnectionPort;
    protected Guid mClientGuid;
    /// <summary>
    /// Decryption key for incoming messages, rebuilt in Connect from cClientKeyConstant followed by
    /// the GUID bytes.
    /// </summary>
    public byte[] mClientKey;
    /// <summary>
    /// Send time of the latest ping; MinValue after a close or hard disconnect, which makes the
    /// next Update send a ping right away once connected.
    /// </summary>
    protected DateTime mPingSendTime = DateTime.MinValue;
    protected bool mPingPending = false;
    /// <summary>
    /// Used for keeping track of what time the last ping was sent, or the current time
    /// if no ping is currently outstanding.
    /// </summary>
    public DateTime PingSendTime { get { return mPingSendTime; } }
    /// <summary>
    /// Round-trip times in milliseconds recorded by HandlePong; GetMostRecentPing reads the newest
    /// entry.
    /// </summary>
    protected CircularBuffer<double> mPingTimes = new CircularBuffer<double>(20, true);
    /// <summary>
    /// Highest non-negative message ID already executed; no method in this class resets it, so it
    /// carries across reconnects.
    /// </summary>
    protected int mHighestProcessedMessageID = -1;
    /// <summary>
    /// Next SenderLocalID for commands that need an ack; it only grows, so IDs stay distinct for
    /// the life of this object.
    /// </summary>
    public int mNextClientMessageID = 0;
    /// <summary>
    /// Ack-required commands in send order, kept until HandleAck removes the matching
    /// SenderLocalID.
    /// </summary>
    public List<FServerCommand> mUnAckedCommands = new List<FServerCommand>();

    /// <summary>
    /// Calls to this method, argument evaluation included, are removed at compile time unless
    /// LOG_MESSAGE_DETAILS is defined.
    /// </summary>
    [Conditional("LOG_MESSAGE_DETAILS")]
    protected void LogMessageDetails(string msg)
    {
      FCoreUtil.Log(msg);
    }

    /// <summary>
    /// Validates input and records the target and key, then either connects straight to a literal
    /// IP or starts an asynchronous DNS lookup whose result Update walks through. An empty address
    /// or a port outside 0 to 65535 ends in ConnectionFailed, whose work runs later from Update.
    /// The already-connecting check applies only to the host-name path.
    /// </summary>
    public void Connect(string address, int port, Guid clientGuid)
    {
      // Validate
      if (string.IsNullOrEmpty(address))
      {
        ConnectionFailed();
        return;
      }
      if (port < 0 || port > 65535)
      {
        ConnectionFailed();
        return;
      }

      // Store connection info
      mClientGuid = clientGuid;
      mConnectionAddress = address;
      mConnectionPort = port;
      // Rebuilt on every call, so each reconnect decrypts with the same GUID-derived key.
      mClientKey = FCoreUtil.Concat(cClientKeyConstant, mClientGuid.ToByteArray());

      // If the address is an IP, connect directly
      IPAddress ip;
      if (IPAddress.TryParse(address, out ip))
      {
        IPEndPoint endpoint = null;
        try
        {
          endpoint = new IPEndPoint(ip, port);
        }
        catch (Exception)
        {
          ConnectionFailed();
          return;
        }
        ConnectInternal(endpoint);
        return;
      }

      // If we're already connecting/connected...
      if (IsConnecting || Connected)
      {
        // then don't do anything
        return;
      }

      // Store pending port
      mPendingConnectPort = port;

      // Begin get of host entry
      IAsyncResult ar = Dns.BeginGetHostEntry(address, r => { if (!r.CompletedSynchronously) GetHostEntryCallback(r); }, null);
      // If DNS finishes synchronously, the callback passed above skips it, so it is handled here
      // directly.
      if (ar.CompletedSynchronously)
        GetHostEntryCallback(ar);
    }

    /// <summary>
    /// Runs pending dispatcher actions first, so events queued by earlier callbacks fire here. It
    /// then restarts stalled connects, steps through DNS addresses, sends pings and drives
    /// reconnect timing.
    /// </summary>
    public void Update()
    {
      // Dispatch
      mDispatcher.ExecutePendingActions(true);

      // The socket library's connect can finish without ever raising Connected or Error (on .NET, when
      // the connect completes at once); such an attempt is dropped and made again.
      AsyncTcpSession session = mSession;
      // A connect started more than 3 seconds ago and still not connected is dropped and retried
      // to the same endpoint; the handlers come off first so the abandoned session's close or
      // error cannot run SessionClosed or ConnectionFailed.
      if (session != null && mPendingConnectWaitingForResponse && !session.IsConnected && (DateTime.UtcNow - mPendingConnectStartUtc).TotalSeconds > 3)
      {
        session.Connected -= SessionConnected;
        session.Closed -= SessionClosed;
        session.Error -= SessionError;
        session.DataReceived -= SessionDataReceived;
        session.Close();
        ConnectInternal(mPendingConnectEndPoint);
      }

      // Connect if necessary
      lock (this)
      {
        // Starts an address only when none is in flight. Example: two addresses, both refused:
        // index 0 is tried, then 1, then index 2 is past the end, so the else branch clears the
        // DNS state and reports failure.
        if (mPendingConnectHostEntry != null && !mPendingConnectWaitingForResponse)
        {
          if (mPendingConnectHostEntry.AddressList != null &&
              mPendingConnectHostEntryIndex < mPendingConnectHostEntry.AddressList.Length)
          {
            // Connect
            IPAddress ip = mPendingConnectHostEntry.AddressList[mPendingConnectHostEntryIndex];
            IPEndPoint endpoint = null;
            try
            {
              endpoint = new IPEndPoint(ip, mPendingConnectPort);
            }
            catch (Exception)
            {
              ConnectionFailed();
              return;
            }
            ConnectInternal(endpoint);
          }
          else
          {
            // out of addresses
            mPendingConnectHostEntry = null;
            mPendingConnectHostEntryIndex = -1;
            mPendingConnectWaitingForResponse = false;
            mPendingConnectPort = -1;

            // With the host entry already null, this failure takes the reconnect-or-report branch
            // instead of advancing the index.
            ConnectionFailed();
          }
        }
      }

      // ping if we're connected and not waiting for a response already
      if (mConnected && !mPingPending)
      {
        // With mPingSendTime at MinValue after a reset, this gap is huge, so the first ping goes
        // out on the first Update after connecting.
        if ((DateTime.UtcNow - mPingSendTime).TotalSeconds > cTimeBetweenPings)
        {
          SendPing();
        }
      }

      // Once the reconnect window has run out, the session is dropped hard, failure is reported,
      // and the give-up flag is set through the dispatcher so IsReconnecting turns false.
      if (IsReconnecting())
      {
        if (!IsReconnectOk())
        {
          FCoreUtil.Log("Gave up on reconnecting!");
          Disconnect(false);
          ConnectionFailed();
          mDispatcher.Invoke(() => mGaveUpReconnecting = true);
        }
        else
        {
          // Try to reconnect
          if (!IsConnecting && !mConnected)
          {
            // Reconnect itself limits real attempts to one per second.
            Reconnect();
          }
        }
      }

    }

    /// <summary>
    /// Runs inline from Connect or on the DNS completion callback; it only stores the result under
    /// the lock and leaves the socket attempts to Update.
    /// </summary>
    public void GetHostEntryCallback(IAsyncResult ar)
    {
      try
      {
        lock (this)
        {
          mPendingConnectHostEntry = Dns.EndGetHostEntry(ar);
          mPendingConnectHostEntryIndex = 0;
          mPendingConnectWaitingForResponse = false;
        }
      }
      catch (Exception e)
      {
        FCoreUtil.Error("get host failed: " + e);
        // A lookup failure leaves the host entry null, so ConnectionFailed takes its
        // reconnect-or-report branch.
        mDispatcher.Invoke(ConnectionFailed);
      }
    }

    /// <summary>
    /// Attempt to create a session with the given endpoint for this client.
    /// 
    /// All connection attempts must leave the lock, so call this function NOT from within
    /// a lock.
    /// </summary>
    protected void ConnectInternal(IPEndPoint endpoint)
    {
      FCoreUtil.Log("ConnectInternal " + endpoint.Address + ":" + endpoint.Port);
      // Handlers are attached before Connect, so no connect, error or data callback on this new
      // session is missed.
      mSession = new AsyncTcpSession();
      mSession.Connected += SessionConnected;
      mSession.Closed += SessionClosed;
      mSession.Error += SessionError;
      mSession.DataReceived += SessionDataReceived;
      // Set before the connect starts, so IsConnecting is already true and the stall check in
      // Update has a start time.
      mPendingConnectWaitingForResponse = true;
      mPendingConnectEndPoint = endpoint;
      mPendingConnectStartUtc = DateTime.UtcNow;
      mSession.Connect(endpoint);
    }

    /// <summary>
    /// Does all cleanup inside a dispatcher action. While DNS addresses remain, it only advances
    /// the index for Update. Otherwise it retries if reconnecting is allowed and idle. If not, it
    /// raises DisconnectedEvent when a reconnect was under way, or ConnectionFailedEvent with Error
    /// for a first connect.
    /// </summary>
    protected void ConnectionFailed()
    {
      mDispatcher.Invoke(() =>
      {
        // Cleanup
        if (mSession != null)
        {
          mSession.Close();
          mSession = null;
        }
        mPendingConnectWaitingForResponse = false;
        mConnected = false;

        // Try next candidate address
        if (mPendingConnectHostEntry != null)
        {
          mPendingConnectHostEntryIndex++;
        }
        else
        {
          // Try to reconnect if the conditions are acceptable
          if (IsReconnecting() && IsReconnectOk() && !IsConnecting)
          {
            Reconnect();
          }
          else
          {
            FCoreUtil.Warning("Connection Failed");

            if (IsReconnecting())
            {
              // Notify of disconnect (dirty)
              if (DisconnectedEvent != null)
              {
                DisconnectedEvent();
              }
            }
            else
            {
              // Notify of failure
              if (ConnectionFailedEvent != null)
              {
                ConnectionFailedEvent(FGameServerMessageConnectResponse.ConnectionResults.Error);
              }
            }

          }
        }
      });
    }

    /// <summary>
    /// Marks the socket as up and ends any DNS walk, then queues the connect command; acceptance
    /// comes later in HandleConnectResponse.
    /// </summary>
    protected void SessionConnected(object sender, EventArgs e)
    {
      FCoreUtil.Log("Connected!");

      lock (this)
      {
        mPendingConnectWaitingForResponse = false;
        mPendingConnectHostEntry = null;
        mConnected = true;
      }

      mDispatcher.Invoke(() =>
      {
        SendConnectCommand();
      });
    }

    /// <summary>
    /// False after a graceful server disconnect or a graceful Disconnect call. Otherwise true
    /// before reconnecting starts and while less than ReconnectTimeoutSeconds has passed since
    /// then. Example: with a 30-second timeout and a start 31 seconds ago, it returns false and
    /// Update gives up.
    /// </summary>
    protected bool IsReconnectOk()
    {
      if (mGracefulDisconnectReceived || mCalledDisconnect)
      {
        return false;
      }

      if (ReconnectStartUtc == DateTime.MinValue)
      {
        return true;
      }
      else
      {
        if ((DateTime.UtcNow - ReconnectStartUtc).TotalSeconds < ReconnectTimeoutSeconds)
        {
          return true;
        }
      }


      return false;
    }

    /// <summary>
    /// True only while a reconnect window is open and not abandoned; a MinValue start means no
    /// reconnect is in progress.
    /// </summary>
    public bool IsReconnecting()
    {
      if (mGaveUpReconnecting)
      {
        return false;
      }
      if (ReconnectStartUtc == DateTime.MinValue)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// A reconnect follows only if the link had reached Connected and reconnecting is still
    /// allowed; in every other case DisconnectedEvent fires, including for a socket that never
    /// connected.
    /// </summary>
    protected void SessionClosed(object sender, EventArgs e)
    {
      var wasClientConnected = Connected;
      // Read on the calling thread, before the queued action clears mConnected, so it reflects the
      // state at close time.
      var shouldReconnect = wasClientConnected && IsReconnectOk();

      mDispatcher.Invoke(() =>
      {
        if (!shouldReconnect)
        {
          if (DisconnectedEvent != null)
          {
            DisconnectedEvent();
          }
        }

        lock (this)
        {
          mPendingConnectWaitingForResponse = false;
          mPendingConnectHostEntry = null;
          mConnected = false;
          mSession = null;

          // Ping state is reset so a stale pending ping cannot make the next connection look
          // unresponsive.
          mPingPending = false;
          mPingSendTime = DateTime.MinValue;
          mPingTimes.Clear();
        }

        if (shouldReconnect)
        {
          Reconnect();
        }
      });
    }

    /// <summary>
    /// Re-checks inside the dispatcher that reconnecting is allowed and idle. The first call opens
    /// the window by setting ReconnectStartUtc, and Connect then runs at most once per second with
    /// the stored target. Example: a call 0.4 s after the last try does nothing, and Update keeps
    /// calling until a second has passed.
    /// </summary>
    protected void Reconnect()
    {
      mDispatcher.Invoke(() =>
      {
        if (!IsReconnectOk())
        {
          FCoreUtil.Log("Reconnect called but reconnect is not ok");
          return;
        }
        if (IsConnecting)
        {
          FCoreUtil.Log("Reconnect called but we are already connecting");
          return;
        }
        if (Connected)
        {
          FCoreUtil.Log("Reconnect called but we are already connected");
          return;
        }

        if (ReconnectStartUtc == DateTime.MinValue)
        {
          ReconnectStartUtc = DateTime.UtcNow;
          ReconnectLastTryUtc = DateTime.MinValue;
        }

        mGaveUpReconnecting = false;

        var secondsSinceAttempt = (DateTime.UtcNow - ReconnectLastTryUtc).TotalSeconds;
        if (secondsSinceAttempt > 1)
        {
          FCoreUtil.Log("Trying to reconnect.");
          Connect(mConnectionAddress, mConnectionPort, mClientGuid);
          ReconnectLastTryUtc = DateTime.UtcNow;
        }
      });
    }

    /// <summary>
    /// Errors after a connect has succeeded are only logged. During a connect attempt, a session
    /// that is not yet connected counts as a failed attempt, and the session is closed either way.
    /// </summary>
    protected void SessionError(object sender, ErrorEventArgs e)
    {
      mDispatcher.Invoke(() =>
      {
        FCoreUtil.Log("SessionError: " + e.Exception);

        if (mPendingConnectWaitingForResponse)
        {
          // Fail if we were connecting
          if (mSession == null || !mSession.IsConnected)
          {
            ConnectionFailed();
          }

          if (mSession != null)
            mSession.Close();
        }
      });
    }

    /// <summary>
    /// Reassembles messages from arbitrary chunks, recursing on leftover bytes. Example: a header
    /// of 10 arrives as 3 bytes, then 8 bytes. The second call takes 1 byte and switches to body
    /// mode needing 6. It recurses with 7 bytes, completes and processes the message, then recurses
    /// with the last byte as the start of the next header.
    /// </summary>
    protected void ProcessReceivedData(byte[] buff, int offset, int count)
    {
      if (mWaitingForMessageHeader)
      {
        var amt = Math.Min(count, mReceiveWaitForLength);

        mReceiveBuffer.WriteRawBytes(buff, offset, amt);
        mReceiveWaitForLength -= amt;

        if (mReceiveWaitForLength > 0)
          return;
        
        // Decoded from the start of the buffer once all four header bytes are in.
        var reader = new FBinReader(mReceiveBuffer.Stream);
        reader.Position = 0;  

        var packetLength = reader.ReadInt();
        // A length below the header size cannot describe a message, so the buffer is reset and the
        // link torn down; when a session exists, the graceful Disconnect also blocks reconnecting.
        if (packetLength < cHeaderLength)
        {
          mWaitingForMessageHeader = true;
          mReceiveWaitForLength = cHeaderLength;
          mReceiveBuffer.Position = 0;
          mReceiveBuffer.Stream.SetLength(0);

          var reason = string.Format("Invalid packet length {0} received from server", packetLength);
          // Something is wrong with the stream
          Disconnect(true, true, reason);
          ConnectionFailed();
          return;
        }

        mWaitingForMessageHeader = false;
        mReceiveWaitForLength = packetLength - cHeaderLength;
        // The position returns to 0 so the body overwrites the header bytes, and from here the
        // position measures how much of the body is buffered.
        mReceiveBuffer.Position = 0;

        count -= amt;

        if (count > 0)
        {
          ProcessReceivedData(buff, offset + amt, count);
        }
      }
      else
      {
        // Body bytes still needed: the full body length minus what is already buffered.
        var amt = mReceiveWaitForLength - (int)mReceiveBuffer.Position;

        if (count >= amt)
        {
          mReceiveBuffer.WriteRawBytes(buff, offset, amt);
          ProcessMessage();
          mWaitingForMessageHeader = true;

          mReceiveWaitForLength = cHeaderLength;
          mReceiveBuffer.Position = 0;
          // Truncating the stream makes the next header start from an empty buffer.
          mReceiveBuffer.Stream.SetLength(0);

          var extra = count - amt;
          if (extra > 0)
          {
            ProcessReceivedData(buff, offset + amt, count - amt);
          }
        }
        else
        {
          mReceiveBuffer.WriteRawBytes(buff, offset, count);
        }
      }
    }

    /// <summary>
    /// Decrypts the buffered body with the client and auth keys, parses it into a server message,
    /// acks it when asked, and executes it unless its ID shows it was already handled. A decrypt or
    /// parse failure tears down the link and reports failure, with the bytes hex-dumped into the
    /// disconnect detail.
    /// </summary>
    protected void ProcessMessage()
    {
      byte[] encryptedBytes = mReceiveBuffer.GetBytes();
      byte[] decryptedBytes = FCoreUtil.SimpleDecrypt(encryptedBytes, mClientKey, cAuthKey);

      if (decryptedBytes == null)
      {
        var encryptedStr = BitConverter.ToString(encryptedBytes);
        var reason = string.Format("decrypted bytes (from encrypted bytes '{0}') are null!", encryptedStr);
        // Something is wrong with the stream
        Disconnect(true, true, reason);
        ConnectionFailed();
      }
      else
      {
        // Read the message
        FBinReader reader = new FBinReader(decryptedBytes);
        FGameServerMessage msg = null;
        try
        {
          msg = FGameServerMessage.CreateFromNet(reader);
        }
        catch (Exception e)
        {
          var drStr = BitConverter.ToString(decryptedBytes);
          var reason = string.Format("Error reading message with decrypted body '{0}' from server: {1}", drStr, e.ToString());
          Disconnect(true, true, reason);
          ConnectionFailed();
          return;
        }

        if (msg != null)
        {
          FSim.Log("Received message: " + msg);

          // The ack goes out before the duplicate check, so a repeated message is acked again even
          // though it is then dropped.
          if (msg.ShouldAck)
          {
            SendAckCommand(msg);
          }

          // Block out of order messages
          if (msg.ID >= 0 && msg.ID <= mHighestProcessedMessageID)
          {
            FCoreUtil.Warning("Received message ID " + msg.ID + " but we've already processed ID " + mHighestProcessedMessageID + ". Dropping.");
          }
          else
          {
            // Negative IDs always reach here, and Math.Max keeps them from lowering the mark.
            // Example: with the mark at 5, a repeated 5 is dropped, 7 runs and raises the mark to
            // 7, and a late 6 is then dropped.
            mHighestProcessedMessageID = Math.Max(mHighestProcessedMessageID, msg.ID);

            msg.Execute(this);
          }
        }
        else
        {
          var drStr = BitConverter.ToString(decryptedBytes);
          var reason = string.Format("Unable to determine message type from server message with decrypted body '{0}'", drStr);
          Disconnect(true, true, reason);
          ConnectionFailed();
        }
      }
    }

    protected void SessionDataReceived(object sender, DataEventArgs e)
    {
      ProcessReceivedData(e.Data, e.Offset, e.Length);
    }

    /// <summary>
    /// Ack-required commands are numbered and stored before sending, so they are kept even with no
    /// session and go out again after the next accepted connect response. Example: the third
    /// ack-required command since creation gets SenderLocalID 2.
    /// </summary>
    public void SendServerCommand(FServerCommand command)
    {
      if (command.ShouldAck)
      {
        command.SenderLocalID = mNextClientMessageID;
        mNextClientMessageID++;
        mUnAckedCommands.Add(command);
      }
      if (mSession != null)
      {
        RawSendServerCommand(command);
      }
    }

    /// <summary>
    /// Frames a command as a 4-byte length header followed by its NetWrite body. A zero int fills
    /// the header slot, the body is appended, and the header is then overwritten with the body
    /// size, which excludes the header. Example: a 12-byte body goes out as 16 bytes with 12 in the
    /// header.
    /// </summary>
    protected void RawSendServerCommand(FServerCommand command)
    {
      if (mSession == null)
      {
        return;
      }

      FBinWriter writer = new FBinWriter();
      writer.Write(0);
      command.NetWrite(writer);

      int sendSize = (int)writer.Position - cHeaderLength;
      writer.Position = 0;
      writer.Write(sendSize);
      long streamLength;
      byte[] underlyingBytes = writer.GetRawBytes(out streamLength);
      // Only streamLength bytes of the returned array are sent.
      mSession.Send(underlyingBytes, 0, (int)streamLength);
    }

    /// <summary>
    /// Tells the server the build and version, the GUID and whether this connect is part of a
    /// reconnect window.
    /// </summary>
    public void SendConnectCommand()
    {
      FServerCommandConnect sc = new FServerCommandConnect();
      sc.CoreBuildNumber = FSim.EffectiveBuildNumber;
      sc.VersionString = FSim.GetVersionString();
      sc.ClientGuid = mClientGuid;
      sc.GameServerClient = GameServerClient;
      sc.ClientReconnect = IsReconnecting();
      SendServerCommand(sc);
    }

    public void SendSimCommand(FSimCommand simCommand)
    {
      FServerCommandSim msg = new FServerCommandSim();
      msg.SimCommand = simCommand;
      SendServerCommand(msg);
    }

    /// <summary>
    /// A null hash sends nothing.
    /// </summary>
    public void SendSyncCommand(int stepNumber, FSimSyncHash hash)
    {
      if (hash == null)
      {
        return;
      }

      FServerCommandSync msg = new FServerCommandSync();
      msg.StepNumber = stepNumber;
      msg.ClientHash = hash;
      SendServerCommand(msg);
    }

    public void SendClientReadyCommand()
    {
      FServerCommandClientReady msg = new FServerCommandClientReady();
      SendServerCommand(msg);
    }

    public void SendBeginGameplayCommand()
    {
      FServerCommandBeginGameplay msg = new FServerCommandBeginGameplay();
      SendServerCommand(msg);
    }

    public void SendTaunt(string tauntName)
    {
      FServerCommandTaunt msg = new FServerCommandTaunt();
      msg.TauntName = tauntName;
      SendServerCommand(msg);
    }

    public void SendChat(string msg)
    {
      FServerCommandChat cmd = new FServerCommandChat();
      cmd.Message = msg;
      SendServerCommand(cmd);
    }

    /// <summary>
    /// Only one ping is outstanding at a time: mPingPending stays true until HandlePong or a reset,
    /// and Update sends no other ping meanwhile.
    /// </summary>
    protected void SendPing()
    {
      FServerCommandPing msg = new FServerCommandPing();
      msg.SendTime = DateTime.UtcNow;
      SendServerCommand(msg);
      mPingSendTime = msg.SendTime;
      mPingPending = true;
      FCoreUtil.LogFile("SendPing");
    }

    protected void SendAckCommand(FGameServerMessage message)
    {
      FServerCommandAck msg = new FServerCommandAck();
      msg.MessageID = message.ID;
      SendServerCommand(msg);
    }

    protected void SendDisconnectCommand(string detail)
    {
      FCoreUtil.Log("SendDisconnectCommand");
      FServerCommandDisconnect msg = new FServerCommandDisconnect();
      msg.Detail = detail;
      SendServerCommand(msg);
    }

    /// <summary>
    /// Applies the server's verdict under the lock in a dispatcher action. A rejection raises
    /// ConnectionFailedEvent with the server's result and closes the session. An acceptance stores
    /// the client index, ends any reconnect window, and clears a pending ping. It then resends
    /// every unacked command in order with its original ID and raises ConnectedEvent.
    /// </summary>
    public void HandleConnectResponse(FGameServerMessageConnectResponse response)
    {
      FCoreUtil.Log("HandleConnectResponse, ConnectionResult=" + response.ConnectionResult + ", ControlPlayerID=" + response.ControlPlayerID);

      mDispatcher.Invoke(() =>
      {
        lock (this)
        {
          if (!response.IsConnectionAllowed())
          {
            if (ConnectionFailedEvent != null)
            {
              ConnectionFailedEvent(response.ConnectionResult);
            }

            // Close connection
            if (mSession != null)
            {
              mSession.Close();
              mSession = null;
            }
            mConnected = false;
          }
          else
          {
            mClientIndex = response.ClientIndex;
            mConnected = true;
            ReconnectStartUtc = DateTime.MinValue;
            ReconnectLastTryUtc = DateTime.MinValue;
            mGaveUpReconnecting = false;

            mPingPending = false;

            FCoreUtil.Log("Resending " + mUnAckedCommands.Count + " unacked commands to server");
            for (int i = 0; i < mUnAckedCommands.Count; i++)
            {
              RawSendServerCommand(mUnAckedCommands[i]);
            }

            if (ConnectedEvent != null)
            {
              ConnectedEvent(response);
            }
          }
        }
      });
    }

    /// <summary>
    /// Like most Handle methods below, this logs on the calling thread and raises its event from a
    /// dispatcher action.
    /// </summary>
    public void HandleAdvanceSim(FGameServerMessageAdvanceSim message)
    {
      FCoreUtil.Log("HandleAdvanceSim -- Command=" + message.SimCommand + ", SyncHash=" + message.SyncHash);

      mDispatcher.Invoke(() =>
      {
        if (AdvanceSimEvent != null)
        {
          AdvanceSimEvent(message);
        }
      });
    }

    public void HandleSimCommandFailed(FGameServerMessageSimCommandFailed message)
    {
      FCoreUtil.Log("HandleSimCommandFailed -- Command=" + message.SimCommand);

      mDispatcher.Invoke(() =>
      {
        if (SimCommandFailedEvent != null)
        {
          SimCommandFailedEvent(message);
        }
      });
    }

    public void HandleNewPlayerTurn(FGameServerMessageNewPlayerTurn message)
    {
      FCoreUtil.Log("HandleNewPlayerTurn-- NewPlayerID=" + message.NewPlayerID);

      mDispatcher.Invoke(() =>
      {
        if (NewPlayerTurnEvent != null)
        {
          NewPlayerTurnEvent(message);
        }
      });
    }

    public void HandleSetPlayerData(FGameServerMessageSetPlayerData message)
    {
      FCoreUtil.Log("HandleSetPlayerData -- PlayerID=" + message.PlayerID);

      mDispatcher.Invoke(() =>
      {
        if (SetPlayerDataEvent != null)
        {
          SetPlayerDataEvent(message);
        }
      });
    }

    /// <summary>
    /// Logs on the calling thread and raises no event; levels other than the three listed are
    /// ignored.
    /// </summary>
    public void HandleClientLog(FGameServerMessageClientLog message)
    {
      switch(message.Level)
      {
        case  FGameServerMessageClientLog.Levels.Log:
          FCoreUtil.Log("LOG MESSAGE FROM SERVER: " + message.Message);
          break;
        case FGameServerMessageClientLog.Levels.Warning:
          FCoreUtil.Warning("WARNING MESSAGE FROM SERVER: " + message.Message);
          break;
        case FGameServerMessageClientLog.Levels.Error:
          FCoreUtil.Error("ERROR MESSAGE FROM SERVER: " + message.Message);
          break;
      }
    }

    public void HandleTaunt(FGameServerMessageTaunt message)
    {
      mDispatcher.Invoke(() =>
      {
        if (TauntEvent != null)
        {
          TauntEvent(message);
        }
      });
    }

    public void HandleChat(FGameServerMessageChat message)
    {
      mDispatcher.Invoke(() =>
      {
        if (ChatEvent != null)
        {
          ChatEvent(message);
        }
      });
    }

    public void HandleOutOfSync(FGameServerMessageOutOfSync message)
    {
      mDispatcher.Invoke(() =>
      {
        if (OutOfSyncEvent != null)
        {
          OutOfSyncEvent(message);
        }
      });
    }

    public void HandleBeginPregame(FGameServerMessageBeginPregame message)
    {
      mDispatcher.Invoke(() =>
      {
        if (BeginPregameEvent != null)
        {
          BeginPregameEvent(message);
        }
      });
    }

    public void HandleBeginGameplay(FGameServerMessageBeginGameplay message)
    {
      mDispatcher.Invoke(() =>
      {
        if (BeginGameplayEvent != null)
        {
          BeginGameplayEvent(message);
        }
      });
    }

    /// <summary>
    /// The flag is set right away, not through the dispatcher, so a close that follows already
    /// finds reconnecting disallowed.
    /// </summary>
    public void HandleGracefulDisconnect(FGameServerMessageDisconnect message)
    {
      FCoreUtil.Log("HandleGracefulDisconnect from server, reason: " + message.Reason);
      mGracefulDisconnectReceived = true;

      mDispatcher.Invoke(() =>
      {
        if (GracefulServerDisconnectEvent != null)
        {
          GracefulServerDisconnectEvent(message);
        }
      });
    }

    /// <summary>
    /// Overload that only blocks reconnecting and raises no event.
    /// </summary>
    public void HandleGracefulDisconnect()
    {
      mGracefulDisconnectReceived = true;
    }

    /// <summary>
    /// Closes the communication link with the game server.
    /// </summary>
    ///<returns>
    ///True if the client was able to disconnect.
    ///</returns>
    public bool Disconnect(bool graceful = true, bool clean = true, string detail = null)
    {
      // Graceful plus clean sends the disconnect command, blocks reconnects, and closes state
      // right away only if the socket is already down. Not graceful closes or drops the session
      // and clears link and ping state immediately. Not clean detaches the handlers and runs
      // SessionClosed directly, since no Closed event will arrive.
      FCoreUtil.Log("Disconnect-- graceful: " + graceful + ", clean: " + clean + ", have session: " + (mSession != null) + " , detail: " + detail);

      if (mSession != null)
      {
        if (clean)
        {
          if (graceful)
          {
            SendDisconnectCommand(detail);
            mCalledDisconnect = true;
          }
          // If we aren't connected to the server send doesn't work, so close
          // because we're not expecting a response here anyway
          if (!mSession.IsConnected)
          {
            // The stored session is passed as sender; SessionClosed ignores both arguments.
            SessionClosed(mSession, null);
          }
          else if (!graceful)
          {
            // Close the session
            mSession.Close();
          }
        }
        else
        {
          // Remove handlers
          mSession.Connected -= SessionConnected;
          mSession.Closed -= SessionClosed;
          mSession.Error -= SessionError;
          mSession.DataReceived -= SessionDataReceived;

          SessionClosed(this, null);
        }

        // Hard disconnects forget the session at once instead of waiting for the queued close
        // handling.
        if (!graceful)
        {
          mSession = null;
          mConnected = false;
          mPendingConnectWaitingForResponse = false;
          mPendingConnectHostEntry = null;

          mPingPending = false;
          mPingSendTime = DateTime.MinValue;
          mPingTimes.Clear();
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// The round trip is measured against the send time echoed in the pong, on the calling thread,
    /// so dispatcher delay is not counted. The final event argument false marks a pong update, and
    /// HandleTurnTimerUpdate passes true.
    /// </summary>
    public void HandlePong(FGameServerMessagePong message)
    {
      TimeSpan elapsed = DateTime.UtcNow - message.SendTime;
      FCoreUtil.LogFile("HandlePong-- elapsed ms: " + elapsed.TotalMilliseconds +
                        ", turn time remaining: " + message.TurnTimeRemaining +
                        ", turn playerID: " + message.TurnTimePlayer);

      mDispatcher.Invoke(() =>
      {
        mPingPending = false;
        mPingTimes.Add(elapsed.TotalMilliseconds);

        if (TurnTimeRemainingUpdateEvent != null)
        {
          TurnTimeRemainingUpdateEvent(message.TurnTimePlayer, message.TurnTimeRemaining, false);
        }
      });
    }

    public void HandleTurnTimerUpdate(FGameServerMessageTurnTimerUpdate message)
    {
      FCoreUtil.LogFile("HandleTurnTimerUpdate-- turn time remaining: " + message.TurnTimeRemaining +
                        ", turn playerID: " + message.TurnTimePlayer);

      mDispatcher.Invoke(() =>
      {
        if (TurnTimeRemainingUpdateEvent != null)
        {
          TurnTimeRemainingUpdateEvent(message.TurnTimePlayer, message.TurnTimeRemaining, true);
        }
      });
    }

    /// <summary>
    /// Measures from the last ping's send time whether or not that ping is still pending; after a
    /// reset it reaches back to DateTime.MinValue.
    /// </summary>
    public TimeSpan GetTimeSinceLastPing()
    {
      return DateTime.UtcNow - mPingSendTime;
    }

    /// <summary>
    /// Only a ping still awaiting its pong counts. Example: with minTimeSec 5, an unanswered ping
    /// sent 6 s ago gives true, while a quiet spell with no ping out gives false.
    /// </summary>
    public bool IsUnresponsive(double minTimeSec)
    {
      if (!mPingPending)
      {
        return false;
      }

      if (GetTimeSinceLastPing().TotalSeconds > minTimeSec)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Example: the last pong took 80 ms and the current ping has waited 500 ms, so 500 is
    /// returned; with no pongs recorded and none pending it returns 0.
    /// </summary>
    public double GetMostRecentPing()
    {
      double mostRecentPingMs;
      if (mPingTimes.IsEmpty())
      {
        mostRecentPingMs = 0;
      }
      else
      {
        mostRecentPingMs = mPingTimes.PeekLast();
      }

      if (mPingPending)
      {
        var sinceLastPing = DateTime.UtcNow - mPingSendTime;
        if (sinceLastPing.TotalMilliseconds > mostRecentPingMs)
        {
          mostRecentPingMs = sinceLastPing.TotalMilliseconds;
        }
      }

      return mostRecentPingMs;
    }

    /// <summary>
    /// Removes only the first unacked command whose SenderLocalID matches; an unknown ID, such as a
    /// second ack for the same command, just logs a warning.
    /// </summary>
    public void HandleAck(FGameServerMessageAck message)
    {
      mDispatcher.Invoke(() =>
      {
        for (int i = 0; i < mUnAckedCommands.Count; i++)
        {
          FServerCommand cmd = mUnAckedCommands[i];
          if (cmd.SenderLocalID == message.ServerCommandID)
          {
            mUnAckedCommands.RemoveAt(i);
            return;
          }
        }

        FCoreUtil.Warning("server acked command we didn't have in unacked list: " + message.ServerCommandID);
      });
    }
  }
}
