/*
 * Drives one game-server connection from a persistent, named GameObject and turns its events into
 * UI dialogs, analytics facts and game-end handling. CreateAndConnect builds the object and starts
 * the connection, and GetCurrent later finds it by name. Each frame, Update pumps the connection
 * until it reports connected and then only checks for a deferred graceful disconnect. Connection
 * events set flags that coordinate one shared wait dialog and a disconnected dialog. Destroy marks
 * shutdown before destroying the object, and OnDestroy then disconnects and records the outcome.
 */
using System;
using System.Diagnostics;
using TangoMeta;
using TangoSim;
using UnityEngine;

public class FSimGameConnectionHelper : MonoBehaviour
{
  /// <summary>
  /// GetCurrent finds the helper only by this name; if several objects carry it, GameObject.Find
  /// returns one of them.
  /// </summary>
  private const string cGameObjectName = "zzzConnectionHelper";
  /// <summary>
  /// The single wait dialog shared by the connecting, reconnecting and unresponsive states; null
  /// when none is open.
  /// </summary>
  protected FPageOkDialog mWaitDialog;
  public FSimGameConnection Connection
  {
    get;
    protected set;
  }
  protected bool mShuttingDown;
  protected bool mShowingUnresponsiveDialog;
  protected bool mShowingReconnectDialog;
  protected bool mShowingDisconnectedDialog;
  /// <summary>
  /// A server-sent disconnect held until CheckGracefulDisconnect can act on it. While it is set,
  /// OnDisconnected leaves the handling to that check.
  /// </summary>
  protected FGameServerMessageDisconnect mGracefulDisconnectMessage;
  /// <summary>
  /// Caller stack captured by Destroy and passed to Disconnect in OnDestroy.
  /// </summary>
  protected string mDestroyStackTrace;
  protected Guid mGameStateId;

  public static FSimGameConnectionHelper CreateAndConnect( string serverAddress, int serverPort, Guid clientGuid, GameServerClient gameServerClient, Guid gameStateId )
  {
    GameObject go = new GameObject( cGameObjectName );
    // DontDestroyOnLoad keeps the helper and its connection alive across scene loads.
    UnityEngine.Object.DontDestroyOnLoad( go );
    var helper = go.AddComponent<FSimGameConnectionHelper>();
    helper.Connect( serverAddress, serverPort, clientGuid, gameServerClient, gameStateId );
    return helper;
  }

  public static FSimGameConnectionHelper GetCurrent()
  {
    var go = GameObject.Find( cGameObjectName );
    if ( go == null ) {
      return null;
    }
    return go.GetComponent<FSimGameConnectionHelper>();
  }

  protected void Connect( string serverAddress, int serverPort, Guid clientGuid, GameServerClient gameServerClient, Guid gameStateId )
  {
    mGameStateId = gameStateId;

    Connection = new FSimGameConnection();
    Connection.ConnectedEvent += OnConnected;
    Connection.ConnectionFailedEvent += OnConnectionFailed;
    Connection.DisconnectedEvent += OnDisconnected;
    Connection.GracefulServerDisconnectEvent += OnGracefulServerDisconnect;

    var serverGameInfo = FApp.ServerGameManager;
    // No connecting dialog is shown while the server game manager reports Creating or InLobby. In
    // every other case, including a null manager, the dialog is shown.
    bool botServerInLobby = ( serverGameInfo != null
      && ( serverGameInfo.CurrentState == GameServerState.Creating || serverGameInfo.CurrentState == GameServerState.InLobby ) );
    if ( ! botServerInLobby ) {
      ShowWaitDialog( FLoc.GetString( "GameServer.Connecting" ), string.Empty );
    }

    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(
      FApp.MetaManager,
      "GameServerConnectionStart",
      mGameStateId.ToString(),
      FApp.MetaConnection.ConnectionState.ToString(),
      FApp.MetaManager.ConnectivityStatus.ToString(),
      Application.internetReachability.ToString(),
      serverAddress,
      serverPort.ToString(),
      clientGuid.ToString() );
    Connection.GameServerClient = gameServerClient;
    // The handlers are subscribed above, before Connect is called, so events raised during the
    // attempt reach them.
    Connection.Connect( serverAddress, serverPort, clientGuid );
  }

  protected bool mAutoUpdateConnection = true;

  protected void OnConnected( FGameServerMessageConnectResponse response )
  {
    // turn off auto update so that we don't double update the connection ( if we're done with the action phase
    // while spinning up the visworld, we won't get a message reading this actions/status messages until the next update call is called )
    mAutoUpdateConnection = false;

    ClearWaitDialog();

    SendConnectionCompleteAnalytic( mGameStateId, eGameServerConnectionOutcome.Connected, response.ConnectionResult );

    // The sim game is started here only when no sim world exists yet; otherwise this response is
    // not passed on.
    if ( FApp.VisWorld == null || FApp.VisWorld.SimWorld == null ) {
      FApp.FinishStartServerSimGame( this, response );
    }
  }

  /// <summary>
  /// Acts only while a wait dialog is open; otherwise the cancel is ignored. It cancels the server
  /// game when bot-net messages are supported, then closes the dialog and destroys the helper.
  /// </summary>
  protected void OnConnectionCanceled()
  {
    if ( mWaitDialog == null ) {
      return;
    }

    SendConnectionCompleteAnalytic( mGameStateId, eGameServerConnectionOutcome.Canceled, null );

    if ( FApp.MetaConnection.SupportsBotNetMessages )
    {
      FApp.ServerGameManager.Cancel();
    }
    ClearWaitDialog();

    Destroy();
  }

  protected void OnConnectionFailed( FGameServerMessageConnectResponse.ConnectionResults connectResult )
  {
    string dialogText = FLoc.GetString( "GameServer.ConnectionFailed" );

    SendConnectionCompleteAnalytic( mGameStateId, eGameServerConnectionOutcome.Failed, connectResult );

    // While a sim game is still running, a failure is handled as a disconnect. Otherwise the wait
    // dialog turns into an error message and the helper is destroyed.
    if ( FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && ! FApp.VisWorld.SimWorld.IsDone ) {
      OnDisconnected();
    }
    else {
      EndWaitWithMessage( dialogText );
      Destroy();
    }
  }

  protected void OnDisconnected()
  {
    // Disconnects that arrive during shutdown, while a disconnect dialog is already up, or after
    // the client itself called Disconnect only end a running game, passing Fix64.Zero.
    if ( mShuttingDown || mShowingDisconnectedDialog || ( Connection != null && Connection.CalledDisconnect ) )
    {
      if ( FApp.VisWorld != null && ! FApp.VisWorld.GameOver )
      {
        FApp.VisWorld.HandleGameEnd( Fix64.Zero );
      }
      return;
    }

    // A pending graceful disconnect is reported by CheckGracefulDisconnect instead, so only one
    // path shows a dialog for it.
    if ( mGracefulDisconnectMessage != null ) {
      return;
    }

    // The flag is set even when no dialog opens, so later disconnects take the early branch above.
    mShowingDisconnectedDialog = true;
    if ( FApp.VisWorld != null && ! FApp.VisWorld.SimWorld.IsDone )
    {
      FApp.HUD.OpenOkDialog( FLoc.GetString( "MP.DisconnectedTitle" ), FLoc.GetString( "MP.DisconnectedBody" ), () => {
        FApp.QuitGame();
      } );
    }
  }

  protected void OnGracefulServerDisconnect( FGameServerMessageDisconnect message )
  {
    SendConnectionDisconnectedAnalytic( mGameStateId, true, message.Reason.ToString() );

    // The analytic above is sent in every case; the message is stored only when neither a shutdown
    // nor a disconnect dialog is in progress.
    if ( mShuttingDown ) {
      FCoreUtil.Log( "OnGracefulServerDisconnect -- ignoring because we're shutting down." );
    }
    else if ( mShowingDisconnectedDialog ) {
      FCoreUtil.Log( "OnGracefulServerDisconnect -- ignoring because we're showing disconnected dialog." );
    }
    else {
      FCoreUtil.Log( "OnGracefulServerDisconnect -- notifying. reason: " + message.Reason );
      mGracefulDisconnectMessage = message;
    }
  }

  protected void CheckGracefulDisconnect()
  {
    if ( mGracefulDisconnectMessage == null ) {
      return;
    }

    if ( FApp.VisWorld == null )
    {
      FCoreUtil.Log( "Had a graceful disconnect, but visworld was already gone" );
      mGracefulDisconnectMessage = null;
      return;
    }

    // Waits while the sim still has queued commands, so everything received before the disconnect
    // is applied first. The check repeats on each Update.
    if ( FApp.VisWorld.SimWorld.HasPendingSimCommands ) {
      return;
    }

    if ( FApp.VisWorld.SimWorld.IsDone )
    {
      FCoreUtil.Log( "Had a graceful disconnect, but game is already done" );
      mGracefulDisconnectMessage = null;
      return;
    }

    FGameServerMessageDisconnect.Reasons reason = mGracefulDisconnectMessage.Reason;
    // A GameOver reason shows nothing and leaves the message set. Each Update then checks again
    // until the sim is done or the vis world is gone, and the message is cleared there.
    if ( reason == FGameServerMessageDisconnect.Reasons.GameOver )
    {
      FCoreUtil.Log("Had a graceful disconnect, but game is over");
      return;
    }

    FCoreUtil.Log( "Had a graceful disconnect and we're going to show a message, reason: " + reason + ", sim world state: " + FApp.VisWorld.SimWorld.State );

    string title, body;
    // ClientDisconnect and ClientIdleTooLong show the other-player text; every other reason shows
    // the generic disconnected text.
    if ( reason == FGameServerMessageDisconnect.Reasons.ClientDisconnect
      || reason == FGameServerMessageDisconnect.Reasons.ClientIdleTooLong ) {
      title = FLoc.GetString( "MP.OtherPlayerDisconnectedTitle" );
      body = FLoc.GetString( "MP.OtherPlayerDisconnectedBody" );
    }
    else {
      title = FLoc.GetString( "MP.DisconnectedTitle" );
      body = FLoc.GetString( "MP.DisconnectedBody" );
    }
    mShowingDisconnectedDialog = true;
    FApp.HUD.OpenOkDialog( title, body, () => {
      FApp.QuitGame();
    } );

    mGracefulDisconnectMessage = null;
  }

  protected void SendConnectionCompleteAnalytic( Guid gameStateId, eGameServerConnectionOutcome outcome, FGameServerMessageConnectResponse.ConnectionResults? connectionResult )
  {
    // Sends null when the outcome carries no connect result, as for a cancel.
    string connectionResultString = connectionResult.HasValue ? connectionResult.Value.ToString() : null;

    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(
      FApp.MetaManager,
      "GameServerConnectionComplete",
      gameStateId.ToString(),
      FApp.MetaConnection.ConnectionState.ToString(),
      FApp.MetaManager.ConnectivityStatus.ToString(),
      Application.internetReachability.ToString(),
      outcome.ToString(),
      connectionResultString );
  }

  protected void SendConnectionDisconnectedAnalytic( Guid gameStateId, bool graceful, string reason )
  {
    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(
      FApp.MetaManager,
      "GameServerDisconnection",
      gameStateId.ToString(),
      FApp.MetaConnection.ConnectionState.ToString(),
      FApp.MetaManager.ConnectivityStatus.ToString(),
      Application.internetReachability.ToString(),
      ( graceful ? "1" : "0" ),
      reason );
  }

  protected void ClearWaitDialog()
  {
    if ( mWaitDialog == null ) {
      return;
    }

    mWaitDialog.ClearActions();
    mWaitDialog.Close();
    mWaitDialog = null;
    // Both flags are reset because all three states share this one dialog.
    mShowingUnresponsiveDialog = false;
    mShowingReconnectDialog = false;
  }

  /// <summary>
  /// Turns the open spinner dialog into an OK message and drops the reference without closing it,
  /// so the user dismisses it. With no dialog open, the message is not shown at all.
  /// </summary>
  protected void EndWaitWithMessage( string message )
  {
    if ( mWaitDialog == null ) {
      return;
    }

    mWaitDialog.SetButton0Visible( true );
    mWaitDialog.SetButton0Text( FLoc.GetString( "OkButton" ) );
    mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
    mWaitDialog.SetBodyText( message );
    mWaitDialog.TurnOffSpinner();

    mWaitDialog = null;
  }

  /// <summary>
  /// Only one wait dialog is open at a time: if one is already showing, this call keeps it and
  /// opens nothing new.
  /// </summary>
  protected void ShowWaitDialog( string title, string body, Action cancelPress = null )
  {
    if ( mWaitDialog != null ) {
      return;
    }

    mWaitDialog = FApp.HUD.OpenWaitDialog( title, body, cancelPress, null, cancelPress, FUIPage.TransitionStyles.Fade, cancelPress != null );
  }

  public void Update()
  {
    // After OnConnected turns this off, UpdateConnection has to be called from elsewhere, or the
    // connection is no longer updated.
    if ( mAutoUpdateConnection )
    {
      UpdateConnection();
    }
    CheckGracefulDisconnect();
  }

  public void UpdateConnection()
  {
    Connection.Update();

    // The reconnect analytic and dialog happen once per reconnect, and the dialog is closed when
    // reconnecting ends.
    if ( Connection.IsReconnecting() ) {
      if ( ! mShowingReconnectDialog ) {
        SendConnectionDisconnectedAnalytic( mGameStateId, false, "Reconnecting" );

        mShowingReconnectDialog = true;
        ShowWaitDialog( FLoc.GetString( "GameServer.Reconnecting.Title" ), FLoc.GetString( "GameServer.Reconnecting.Body" ) );
      }
    }
    else if ( mShowingReconnectDialog ) {
      ClearWaitDialog();
    }

    // The 15.0 check comes first so the longer threshold wins. If IsUnresponsive(15.0) holds, the
    // connection is dropped; if only IsUnresponsive(5.0) holds, the unresponsive dialog is shown;
    // once neither holds, that dialog is closed.
    if ( Connection.Connected && Connection.IsUnresponsive( 15.0 ) ) {
      ClearWaitDialog();
      Connection.Disconnect( false, true, null );

      SendConnectionDisconnectedAnalytic( mGameStateId, false, "Unresponsive" );
    }
    else if ( Connection.Connected && Connection.IsUnresponsive( 5.0 ) ) {
      // Skipped when any wait dialog is already open, such as the reconnect dialog.
      if ( mWaitDialog == null && ! mShowingUnresponsiveDialog ) {
        ShowWaitDialog( FLoc.GetString( "GameServer.Unresponsive.Title" ), FLoc.GetString( "GameServer.Unresponsive.Body" ) );
        mShowingUnresponsiveDialog = true;
      }
    }
    else if ( mShowingUnresponsiveDialog ) {
      ClearWaitDialog();
    }
  }

  public void OnDestroy()
  {
    // The analytic is sent only when Disconnect returns true.
    bool actuallyDisconnected = Connection.Disconnect( true, true, mDestroyStackTrace );

    if ( actuallyDisconnected )
    {
      SendConnectionDisconnectedAnalytic( mGameStateId, true, "Destroyed" );
    }
  }

  public void Destroy()
  {
    // Repeated calls are ignored once shutdown has begun.
    if ( mShuttingDown ) {
      return;
    }

    // Skipping one frame makes the trace start at the caller. mShuttingDown is set before
    // destroying, so disconnect events raised during teardown take the shutdown path in
    // OnDisconnected.
    mDestroyStackTrace = new StackTrace( 1, true ).ToString();
    mShuttingDown = true;
    Destroy( gameObject );
  }
}
