/*
 * Turns client activity into analytics facts and puts them on the app's analytics client. Setup
 * registers five static release handlers on UI widget types, and each handler forwards the
 * widget's name as a UI event. The CreateAndSend methods share one path. Each checks its inputs
 * and the global state on FApp; most look up the named client action and require the expected
 * category, and some add a player-progress or per-map filter. It then creates a fact object, calls
 * its FillData and queues the fact only when FillData returns true. Some methods queue through
 * SendEvent, which tolerates a missing analytics client, while the rest check FApp.AnalyticsClient
 * themselves and enqueue with the concrete fact type. Every CreateAndSend method catches all
 * exceptions, so a failure means only that no event is sent.
 */
using System;

using SimCommandType = TangoSim.FSimCommand.CommandTypes;
using NotificationChoice = AnalyticsFactTangoClientNotificationOption.NotificationChoice;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// Has only static members and no fields. Everything it reads lives on FApp or on the objects
/// passed in, so these methods work only once those globals are set.
/// </summary>
public class AnalyticsHelper
{
    #region Setup and button entry binding

    /// <summary>
    /// Registers this class's handlers as generic release callbacks on five widget types. It must
    /// run before the first release that should be counted, because each handler is the only thing
    /// that turns a release into a UI event.
    /// </summary>
    public static void Setup()
    {
        FUIButton.AddHandleGenericRelease(AnalyticsHelper.HandleGenericButtonRelease);
        FUIScrollMapItem.AddHandleGenericRelease(AnalyticsHelper.HandleScrollMapItemRelease);
        FSpindleEntry.AddHandleGenericRelease(AnalyticsHelper.HandleSpindleEntryRelease);
        FPageSoloCampaignPoster.AddHandleGenericRelease(AnalyticsHelper.HandleSoloCampaignPosterRelease);
        FPageSoloChallengeEntry.AddHandleGenericRelease(AnalyticsHelper.HandleSoloChallengePosterRelease);
    }

    /// <summary>
    /// All five release handlers have the same shape. Each passes the global FApp.MetaManager, the
    /// event type for its widget kind and the widget's Name to CreateAndSendAnalyticsClientUIEvent.
    /// If FApp.MetaManager is still null, that method drops the event.
    /// </summary>
    public static void HandleGenericButtonRelease(FUIButton button)
    {
        AnalyticsHelper.CreateAndSendAnalyticsClientUIEvent(FApp.MetaManager, ClientUIEventTypes.ButtonRelease, button.Name);
    }

    public static void HandleScrollMapItemRelease(FUIScrollMapItem item)
    {
        AnalyticsHelper.CreateAndSendAnalyticsClientUIEvent(FApp.MetaManager, ClientUIEventTypes.ScrollMapItemRelease, item.Name);
    }

    public static void HandleSpindleEntryRelease(FSpindleEntry spindleEntry)
    {
        AnalyticsHelper.CreateAndSendAnalyticsClientUIEvent(FApp.MetaManager, ClientUIEventTypes.SpindleEntryRelease, spindleEntry.Name);
    }

    public static void HandleSoloCampaignPosterRelease(FPageSoloCampaignPoster campaignPoster)
    {
        AnalyticsHelper.CreateAndSendAnalyticsClientUIEvent(FApp.MetaManager, ClientUIEventTypes.SoloCampaignPosterRelease, campaignPoster.Name);
    }

    public static void HandleSoloChallengePosterRelease(FPageSoloChallengeEntry challengeEntry)
    {
        AnalyticsHelper.CreateAndSendAnalyticsClientUIEvent(FApp.MetaManager, ClientUIEventTypes.SoloChallengePosterRelease, challengeEntry.Name);
    }

    #endregion // Setup and button entry binding

    /// <summary>
    /// Queues events for the methods that do not touch the analytics client themselves. When
    /// FApp.AnalyticsClient is null the event is discarded without notice. The type argument is the
    /// base fact type here, unlike the methods that call EnqueueEvent with their concrete type.
    /// </summary>
    public static void SendEvent(AnalyticsBaseTangoClientEvent analyticsEvent)
    {
        if (FApp.AnalyticsClient != null)
        {
            FApp.AnalyticsClient.EnqueueEvent<AnalyticsBaseTangoClientEvent>(analyticsEvent);
        }
    }

    #region Client UI Events

    /// <summary>
    /// Builds a UI fact from the event type and element name. There is no client-action lookup or
    /// category check for UI events. Only a null meta manager or a false FillData result stops the
    /// send.
    /// </summary>
    public static void CreateAndSendAnalyticsClientUIEvent(FMetaManager metaManager, ClientUIEventTypes eventType, string elementName)
    {
        AnalyticsFactTangoClientUIEvent eventData = null;
        try
        {
            if (metaManager == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientUIEvent();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(metaManager, eventType, elementName))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // Client UI Events

    #region Server Connections and Notifications

    /// <summary>
    /// Reports a router manager state change. Unlike most methods here, a null meta manager is not
    /// rejected up front; it goes to FillData, which decides. The trailing optional values default
    /// to null and are passed on unchanged, so a caller can omit them and give only the event type,
    /// states, failure count and server URI.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientRouterManagerState(
        FMetaManager _metaManager, 
        eRouterManagerEventType _eventType,
        RoutingState _currentRoutingState,
        System.Nullable<RoutingState> _prevRoutingState,
        int _consecutiveFailures,
        string _serverURI,
        System.Nullable<RoutingResultCode> _resultCode = null,
        string _redirectURI = null,
        System.Nullable<int> _override = null,
        string _routerString = null)
    {
        AnalyticsFactTangoClientRouterManagerState eventData = null;
        try
        {
            eventData = new AnalyticsFactTangoClientRouterManagerState();
            if (eventData == null)
            {
                return;
            }

            // The previous state is nullable so that a first transition with no prior state can
            // still be reported. All arguments reach FillData in declaration order.
            if (!eventData.FillData(_metaManager, _eventType, _currentRoutingState, 
                    _prevRoutingState, _consecutiveFailures, _serverURI, _resultCode,
                    _redirectURI, _override, _routerString))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Follows the same flow as the router report, here for meta connection state changes. There is
    /// no meta manager check, no client-action lookup and no map filter, so FillData alone decides
    /// whether the event goes out.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientMetaConnectionState(
        FMetaManager _metaManager, 
        eMetaConnectionEventType _eventType,
        MetaConnectionState _currentConnectionState,
        System.Nullable<MetaConnectionState> _prevConnectionState,
        int _consecutiveAbnormalFailures)
    {
        AnalyticsFactTangoClientMetaConnectionState eventData = null;
        try
        {
            eventData = new AnalyticsFactTangoClientMetaConnectionState();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _eventType, _currentConnectionState, 
                    _prevConnectionState, _consecutiveAbnormalFailures))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Records which notification option was chosen and how many deferrals came before it. The
    /// deferral count is unsigned, so a caller cannot pass a negative value.
    /// </summary>
    public static void CreateAndSendAnalyticsClientNotificationOption(
        FMetaManager metaManager, 
        NotificationChoice notificationOptionChosen, 
        uint numPriorDeferrals)
    {
        AnalyticsFactTangoClientNotificationOption eventData = null;
        try
        {
            if (metaManager == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientNotificationOption();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(metaManager, notificationOptionChosen, numPriorDeferrals))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // Server Connections and Notifications

    #region Client FTUE Steps

    /// <summary>
    /// Reports an FTUE step named by a client action. The name must resolve to an action in the
    /// FTUEStep category whose FTUEStepType is not None; otherwise nothing is sent.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientFTUEStep(FMetaManager _metaManager, string _clientActionName)
    {
        AnalyticsFactTangoClientFTUEStep eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            // An unknown name yields null and ends the call, so a misspelled action name is
            // dropped without any error.
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.FTUEStep)
            {
                return;
            }

            if (clientAction.FTUEStepType == FFTUEStepType.None)
            {
                return;
            }

            // The per-map filter runs only while a sim world exists. Outside a game, the step is
            // sent without consulting map stats.
            if ((FApp.VisWorld != null) && (FApp.VisWorld.SimWorld != null))
            {
                String      mapName = FApp.VisWorld.SimWorld.MapName;
                // The stats manager is not null-checked in this method. If it is null,
                // ShouldLogClientEventForMap returns true and the step is sent.
                FStatsManager statsMgr = _metaManager.GetStatsManager();
                if (!ShouldLogClientEventForMap(statsMgr, mapName))
                {
                    return;
                }
            }

            eventData = new AnalyticsFactTangoClientFTUEStep();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _clientActionName))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // Client FTUE Steps

    #region LocalNotifications

    /// <summary>
    /// Reports that a local notification was scheduled. The database id must be positive; zero or a
    /// negative id stops the call before FillData.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoLocalNotifScheduled(FMetaManager _metaManager, int _notifDBID, System.DateTime _scheduledTimeInUTC)
    {
        AnalyticsFactTangoClientLocalNotifScheduled eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientLocalNotifScheduled();
            if (eventData == null)
            {
                return;
            }

            if (_notifDBID <= 0)
            {
                return;
            }

            // The cast to uint comes after the positive check, so the value is unchanged. An id of
            // 42 is sent as 42u, and -1 never reaches this line.
            if (!eventData.FillData(_metaManager, (uint)_notifDBID, _scheduledTimeInUTC))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports an app open, with a notification id and whether notifications are enabled. Unlike
    /// the scheduled and cancelled reports, the id has no range check and stays a signed int, so
    /// zero or negative values reach FillData.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientAppOpened(FMetaManager _metaManager, int _notifDBID, bool _areNotificationsEnabled)
    {
        AnalyticsFactTangoClientAppOpened eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientAppOpened();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _notifDBID, _areNotificationsEnabled))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports a cancelled local notification. It uses the same positive-id rule and uint cast as
    /// the scheduled report.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoLocalNotifCancelled(FMetaManager _metaManager, int _notifDBID)
    {
        AnalyticsFactTangoClientLocalNotifCancelled eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientLocalNotifCancelled();
            if (eventData == null)
            {
                return;
            }

            if (_notifDBID <= 0)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, (uint)_notifDBID))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // LocalNotifications

    #region Client Board/Selector Drag Errors (Before Cooldown)

    /// <summary>
    /// Reports a drag error on the board or selector. Sending needs all of these: a meta manager
    /// with a session, player meta whose FTUEDone is still false, a PostDragError client action and
    /// a stats manager. When a sim world exists, the map must also pass ShouldLogClientEventForMap.
    /// Once FTUEDone is true, these reports stop.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoPostDragError(
        FMetaManager _metaManager, 
        String _clientActionName,
        FPoint2 _tile, 
        String _errorMessage)
    {
        AnalyticsFactTangoClientPostDragError eventData = null;
        try
        {
            // Basic Guard Clauses
            if (_metaManager == null)
            {
                return;
            }

            // The session is only checked for existence; nothing else in this method reads it.
            FTangoSession session = _metaManager.GetSession();
            if (session == null)
            {
                return;
            }

            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null)
            {
                return;
            }

            if (playerMeta.FTUEDone)
            {
                return;
            }

            // Client Action Guard Clauses
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.PostDragError)
            {
                return;
            }

            FStatsManager statsMgr = _metaManager.GetStatsManager();
            if (statsMgr == null)
            {
                return;
            }

            // Without a vis world or sim world the map filter is skipped, and the error is still
            // sent.
            if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
            { 
                String      mapName = FApp.VisWorld.SimWorld.MapName;
                if (!ShouldLogClientEventForMap(statsMgr, mapName))
                {
                    return;
                }
            }

            eventData = new AnalyticsFactTangoClientPostDragError();
            if (eventData == null)
            {
                return;
            }

            // The tile is forwarded exactly as the caller supplied it; this method makes no
            // validity check on it.
            if (!eventData.FillData(_metaManager, _clientActionName, _tile, _errorMessage ))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports a failed card summon. The card must carry a proto card with a positive DBID, because
    /// that DBID is the card identity sent with the fact. The remaining gates match the drag-error
    /// report, except that the category must be SummonCardError.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoSummonCardError(
        FMetaManager _metaManager, 
        String _clientActionName, 
        TangoSim.FSimCard _simCard, 
        String _errorMessage)
    {
        AnalyticsFactTangoClientSummonCardError eventData = null;
        try
        {
            // Basic Guard Clauses
            if (_metaManager == null)
            {
                return;
            }

            if (_simCard == null)
            {
                return;
            }

            if (_simCard.ProtoCard == null)
            {
                return;
            }

            // Rejecting a DBID of zero or less keeps the later UInt32 cast value-preserving. A
            // DBID of 7 is sent as 7u.
            if (_simCard.ProtoCard.DBID <= 0)
            {
                return;
            }

            FTangoSession session = _metaManager.GetSession();
            if (session == null)
            {
                return;
            }

            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null)
            {
                return;
            }

            if (playerMeta.FTUEDone)
            {
                return;
            }

            // Client Action Guard Clauses
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.SummonCardError)
            {
                return;
            }

            FStatsManager statsMgr = _metaManager.GetStatsManager();
            if (statsMgr == null)
            {
                return;
            }

            if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
            {
                String      mapName = FApp.VisWorld.SimWorld.MapName;
                if (!ShouldLogClientEventForMap(statsMgr, mapName))
                {
                    return;
                }
            }

            eventData = new AnalyticsFactTangoClientSummonCardError();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _clientActionName,  (UInt32)_simCard.ProtoCard.DBID,  _errorMessage))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }
    
    /// <summary>
    /// Decides whether events for a map should still be logged, based on wins. It returns false
    /// only when stats have an entry for the map and either the player has won it more than once,
    /// or has won it once and the current game is not that win. A missing stats manager, sim world,
    /// map name, readable stats or map entry all lead to true. Examples: no entry gives true; 1 win
    /// with the control player's result Won gives true; 1 win with any other result gives false; 2
    /// wins gives false.
    /// </summary>
    public static Boolean ShouldLogClientEventForMap(FStatsManager statsManager, String mapname)
    {
        if ((statsManager != null) && (FApp.VisWorld != null) && (FApp.VisWorld.SimWorld != null) && (!String.IsNullOrEmpty(mapname)))
        {
            // This stays false when there is no control player. A single recorded win is then
            // treated as an earlier game, and logging is blocked.
            Boolean lastGameWonByMe = false;
            if (FApp.VisWorld.ControlPlayer != null)
            {
                lastGameWonByMe = (FApp.VisWorld.ControlPlayer.GameResult == FSimPlayer.GameResults.Won);
            }

            IPlayerStats stats = statsManager.PlayerStatsReadable;
            if (stats != null)
            {
                if (stats.GamesWon.ContainsKey(mapname))
                {
                    UInt64  numGamesWon = stats.GamesWon[mapname];
                    // The single-win case passes only while the recorded win can be the current
                    // game. Any count above one blocks logging regardless of the current result.
                    if (numGamesWon > 1 || (numGamesWon == 1 && !lastGameWonByMe))
                    {
                        return false;       
                    }
                }
            }
        }

        return true;
    }
    
    #endregion // Client Board/Selector Drag Errors (Before Cooldown)

    #region Client Show Errors

    /// <summary>
    /// Reports an error shown to the player. It is gated the same way as the drag-error report, but
    /// the action must be in the ShowError category.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoShowError(
        FMetaManager _metaManager, 
        String _clientActionName, 
        String _errorMessage)
    {
        AnalyticsFactTangoClientShowError eventData = null;
        try
        {
            // Basic Guard Clauses
            if (_metaManager == null)
            {
                return;
            }

            FTangoSession session = _metaManager.GetSession();
            if (session == null)
            {
                return;
            }

            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null)
            {
                return;
            }

            if (playerMeta.FTUEDone)
            {
                return;
            }

            // Client Action Guard Clauses
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.ShowError)
            {
                return;
            }

            FStatsManager statsMgr = _metaManager.GetStatsManager();
            if (statsMgr == null)
            {
                return;
            }

            if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
            {
                String      mapName = FApp.VisWorld.SimWorld.MapName;
                if (!ShouldLogClientEventForMap(statsMgr, mapName))
                {
                    return;
                }
            }

            eventData = new AnalyticsFactTangoClientShowError();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _clientActionName, _errorMessage))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // Client Show Errors

    #region Client Game Sync Events

    /// <summary>
    /// Out-of-sync reports skip the session and map filters. They are sent whenever the action is
    /// in the OutOfSync category.
    /// </summary>
    public static void CreateAndSendAnalyticsFactOutOfSync(FMetaManager _metaManager, string _clientActionName, string _information)
    {
        // The information text reaches FillData as given. No player meta, FTUE or stats lookups
        // are made on this path.
        AnalyticsFactTangoClientOutOfSync eventData = null;

        try
        {
            if (_metaManager == null)
            {
                return;
            }

            // Client Action Guard Clauses
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);

            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.OutOfSync)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientOutOfSync();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _clientActionName, _information))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }
    #endregion // Client Game Sync Events

    #region Client Meta Game Events

    /// <summary>
    /// Reports a meta-game action. The action must be in MetaGameEvent and carry a
    /// MetaGameActionType other than None. No session, FTUE or map filter applies.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoMetaGameEvent(FMetaManager _metaManager, string _clientActionName)
    {
        AnalyticsFactTangoClientMetaGameEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.MetaGameEvent)
            {
                return;
            }

            if (clientAction.MetaGameActionType == FMetaGameActionType.None)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientMetaGameEvent();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _clientActionName))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // Client Meta Game Events

    #region Client Dynamic Hint Events

    /// <summary>
    /// Reports a dynamic hint at most once per client action, as counted in the player's
    /// ClientActionCount. It needs a session, player meta, a DynamicHint action and a stats
    /// manager.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientDynamicHint(FMetaManager _metaManager, string _clientActionName)
    {
        AnalyticsFactTangoClientDynamicHint eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FTangoSession session = _metaManager.GetSession();
            if (session == null)
            {
                return;
            }

            FPlayerMeta playerMeta = FApp.PlayerMeta;
            if (playerMeta == null)
            {
                return;
            }

            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.DynamicHint)
            {
                return;
            }

            FStatsManager statsMgr = _metaManager.GetStatsManager();
            if (statsMgr == null)
            {
                return;
            }

            // Skips the hint when the action's count is already 1 or more. With no readable stats,
            // or no entry for the key, the hint counts as first-time and is sent. Example: a count
            // of 0 or a missing entry sends; a count of 1 returns here.
            IPlayerStats stats = statsMgr.PlayerStatsReadable;
            if( stats != null
                && stats.ClientActionCount.ContainsKey(clientAction.ClientActionKey)
                && stats.ClientActionCount[clientAction.ClientActionKey] >= 1)
            {
                return;
            }
            eventData = new AnalyticsFactTangoClientDynamicHint();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _clientActionName))
            {
                return;
            }

            SendEvent(eventData);
            // Logs the client action through FApp.MetaManager, not through the meta manager
            // parameter, after SendEvent. This step also runs when SendEvent dropped the event
            // because there was no analytics client, but not when FillData returned false.
            FApp.MetaManager.CallLogClientAction(clientAction);
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // Client Dynamic Hint Events

    #region Client TeachFlow Events

    /// <summary>
    /// Reports a teach flow step. Flow name, state, step numbers and step type are optional. Their
    /// defaults (null, eTeachFlowState.None, -1, -1, null) go to FillData as they are.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientTeachFlow(
        FMetaManagerClient _metaManager, 
        string _clientActionName, 
        string _flowName = null,
        eTeachFlowState _flowState = eTeachFlowState.None,
        int _numCurrentStep = -1, 
        int _numMaxStep = -1,
        string _stepType = null)
    {
        AnalyticsFactTangoClientTeachFlow eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.TeachFlow)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientTeachFlow();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _clientActionName, _flowName, _flowState, _numCurrentStep, _numMaxStep, _stepType))
            {
                return;
            }

            SendEvent(eventData);
        }
        catch (System.Exception)
        {
        }
    }
    #endregion // Client TeachFlow Events

    #region Client Technical Events

    /// <summary>
    /// Reports a technical event with up to ten free-form strings. The meta manager only has to be
    /// non-null; the fact itself is filled from FApp.PlayerData. FillData and the enqueue both run
    /// only while FApp.AnalyticsClient exists.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientTechEvent(
        FMetaManagerClient _metaManager, 
        string _clientActionName,
        string _data1 = null, string _data2 = null, string _data3 = null, string _data4 = null, string _data5 = null,
        string _data6 = null, string _data7 = null, string _data8 = null, string _data9 = null, string _data10 = null)
    {
        AnalyticsFactTangoClientTechEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.TechEvent)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientTechEvent();
            if (eventData == null)
            {
                return;
            }

            // The client is checked before FillData, so no fill work is done when there is no
            // analytics client.
            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(playerData, _clientActionName, _data1, _data2, _data3, _data4, _data5, _data6, _data7, _data8, _data9, _data10))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientTechEvent>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports an asset bundle phase. Every detail is optional and is forwarded in declaration
    /// order, and the action must be in AssetBundleEvent.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientAssetBundleEvent(
        FMetaManagerClient _metaManager,
        string clientActionName,
        System.Nullable<int> phase = null,
        bool? isBackground = null,
        System.Nullable<long> phaseBytes = null,
        System.Nullable<double> elapsedSec = null,
        System.Nullable<long> bytesDownloaded = null,
        System.Nullable<double> transferRate = null,
        String bundleName = null,
        String bundleSha1String = null,
        System.Nullable<long> bundleBytes = null,
        System.Nullable<float> phasePercentComplete = null,
        String requestURL = null,
        System.Nullable<int> requestResponseCode = null,
        String requestErrorMessage = null)
    {
        AnalyticsFactTangoClientAssetBundleEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.AssetBundleEvent)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientAssetBundleEvent();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            {
                // This check is written as a positive test. The event is queued only when FillData
                // succeeds, which matches the early-return form used elsewhere.
                if (eventData.FillData(playerData, clientActionName, phase, isBackground,
                    phaseBytes, elapsedSec, bytesDownloaded, transferRate,
                    bundleName, bundleSha1String, bundleBytes, phasePercentComplete,
                    requestURL, requestResponseCode, requestErrorMessage))
                {
                    FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientAssetBundleEvent>(eventData);
                }
            }
        }
        catch (System.Exception)
        {
        }
    }

    #endregion // Client Technical Events

    #region Client ConnectingDialog Events

    /// <summary>
    /// Reports the connecting dialog opening or closing. Event time, opened time and elapsed
    /// seconds come from the caller and are not checked against each other here. The title and body
    /// text are passed on as given.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientConnectingDialog(
        FMetaManagerClient _metaManager, 
        string _clientActionName,
        bool _isClosing, System.DateTime _eventTime, System.DateTime _openedTime, double _secondsElapsed, String _titleText, String _bodyText )
    {
        AnalyticsFactTangoClientConnectingDialog eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.ConnectingDialog)
            {
                return;
            }
            
            eventData = new AnalyticsFactTangoClientConnectingDialog();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(playerData, _clientActionName, _isClosing, _eventTime, _openedTime, _secondsElapsed, _titleText, _bodyText))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientConnectingDialog >(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }
    #endregion // Client ConnectingDialog Events

    #region Client PageLoad Events

    /// <summary>
    /// Has the same shape as the connecting dialog report, here for page loads. The flag says
    /// whether the page is being removed from the stage, and the action must be in PageLoad.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientPageLoad(
        FMetaManagerClient _metaManager, 
        string _clientActionName,
        bool _removingFromStage,
        System.DateTime _eventTime, System.DateTime _openedTime, double _secondsElapsed, String _titleText, String _bodyText )
    {
        AnalyticsFactTangoClientPageLoad eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.PageLoad)
            {
                return;
            }
            
            eventData = new AnalyticsFactTangoClientPageLoad();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            {
                if (!eventData.FillData(playerData, _clientActionName, _removingFromStage, _eventTime, _openedTime, _secondsElapsed, _titleText, _bodyText))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientPageLoad>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }
    #endregion // Client PageLoad Events

    #region Client WaitDialog Events

    /// <summary>
    /// Has the same shape again, here for wait dialogs. The FWaitDialogAction value replaces the
    /// closing flag, and the action must be in WaitDialog.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientWaitDialog(
        FMetaManagerClient _metaManager, 
        string _clientActionName,
        FWaitDialogAction _waitDialogAction, 
        System.DateTime _eventTime, System.DateTime _openedTime, double _secondsElapsed, String _titleText, String _bodyText )
    {
        AnalyticsFactTangoClientWaitDialog eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(_clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.WaitDialog)
            {
                return;
            }
            
            eventData = new AnalyticsFactTangoClientWaitDialog();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(playerData, _clientActionName, _waitDialogAction, _eventTime, _openedTime, _secondsElapsed, _titleText, _bodyText))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientWaitDialog >(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }
    #endregion // Client WaitDialog Events

    #region Client Battle Events

    /// <summary>
    /// Reports a discard in battle. The battle reports do no client-action lookup; they need only a
    /// meta manager and FApp.AnalyticsClient, which is read once into a local and used for the
    /// enqueue. Every battle method fills the same positional FillData layout and passes null in
    /// the slots a command does not use.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientBattleEventDiscard(
        FMetaManagerClient _metaManager, 
        Guid _gameStateID, 
        int _controlPlayerID,
        int _selectedCardID)
    {
        AnalyticsFactTangoClientBattleEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            RobotAnalyticsUnitySDK.RobotAnalyticsClient analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient == null)
            {
                return;
            }

            // The proto card is looked up from the selected card id to get its DBID. An id with no
            // proto card ends the call, so unknown cards are never reported.
            FSimProtoCard cardDetail = FSimProtoCardManager.GetProtoCard(_selectedCardID);
            if (cardDetail == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientBattleEvent();
            if (eventData == null)
            {
                return;
            }

            // The selected id and the looked-up DBID go into the same two card slots that PlayCard
            // fills with its card id and card DBID.
            if (!eventData.FillData(_metaManager, _gameStateID, SimCommandType.Discard,
                                    null, null, null, null, null,
                                    null, _controlPlayerID, null, null, _selectedCardID,
                                    cardDetail.DBID, null, null, null, null, null))
            {
                return;
            }

            analyticsClient.EnqueueEvent<AnalyticsFactTangoClientBattleEvent>(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports a concession. Only the game state id, the command type and the control player are
    /// filled; every other slot is null.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientBattleEventConcede(
        FMetaManagerClient _metaManager, 
        Guid _gameStateID, 
        int _controlPlayerID)
    {
        AnalyticsFactTangoClientBattleEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            RobotAnalyticsUnitySDK.RobotAnalyticsClient analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientBattleEvent();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _gameStateID, SimCommandType.Concede, 
                                    null, null, null, null, null, 
                                    null, _controlPlayerID, null, null, null,
                                    null, null, null, null, null, null))
            {
                return;
            }

            analyticsClient.EnqueueEvent<AnalyticsFactTangoClientBattleEvent>(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports an end of turn together with the caller's wait time.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientBattleEventEndTurn(
        FMetaManagerClient _metaManager, 
        Guid _gameStateID, 
        int _controlPlayerID,
        Fix64 _waitTime)
    {
        AnalyticsFactTangoClientBattleEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            RobotAnalyticsUnitySDK.RobotAnalyticsClient analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientBattleEvent();
            if (eventData == null)
            {
                return;
            }

            // The Fix64 wait time is converted to float for the wait slot. No other battle method
            // fills that slot.
            if (!eventData.FillData(_metaManager, _gameStateID, SimCommandType.EndTurn, 
                                    null, null, null, null, null, 
                                    (float)_waitTime, _controlPlayerID, null, null, null,
                                    null, null, null, null, null, null))
            {
                return;
            }
            
            analyticsClient.EnqueueEvent<AnalyticsFactTangoClientBattleEvent>(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports a unit move. The ID type is fixed to Tile, and the source and destination x/z values
    /// fill the four position slots. The unit id and DBID fill the unit slots, and none of the
    /// coordinates are validated here.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientBattleEventMove(
        FMetaManagerClient _metaManager, 
        Guid _gameStateID, 
        int _controlPlayerID,
        int _unitID,
        int _unitDBID,
        int _sourcePosX,
        int _sourcePosZ, 
        int _destPosX, 
        int _destPosZ)
    {
        AnalyticsFactTangoClientBattleEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            RobotAnalyticsUnitySDK.RobotAnalyticsClient analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientBattleEvent();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _gameStateID, SimCommandType.Move, 
                                    FSimID.IDTypes.Tile , _sourcePosX, _sourcePosZ, _destPosX, _destPosZ, 
                                    null, _controlPlayerID, _unitID, _unitDBID, null,
                                    null, null, null, null, null, null ))
            {
                return;
            }

            analyticsClient.EnqueueEvent<AnalyticsFactTangoClientBattleEvent>(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports a unit spell. The caller chooses the target type, and source and target positions
    /// fill the position slots. Gear and spell names and the optional target unit id and DBID each
    /// have their own slot. Those target fields are nullable, so a spell without a unit target can
    /// still be reported.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientBattleEventUnitSpell(
        FMetaManagerClient _metaManager, 
        Guid _gameStateID, 
        int _controlPlayerID, 
        FSimID.IDTypes _targetType,
        int _unitID,
        int _unitDBID,
        String _gearName, 
        String _spellName,
        int? _targetUnitID,
        int? _targetUnitDBID,
        int _sourcePosX,
        int _sourcePosZ,
        int _targetPosX,
        int _targetPosZ)
    {
        AnalyticsFactTangoClientBattleEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            RobotAnalyticsUnitySDK.RobotAnalyticsClient analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient == null)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientBattleEvent();
            if (eventData == null)
            {
                return;
            }

            if (!eventData.FillData(_metaManager, _gameStateID, SimCommandType.UnitSpell,
                                    _targetType, _sourcePosX, _sourcePosZ, _targetPosX, _targetPosZ, 
                                    null, _controlPlayerID, _unitID, _unitDBID, null,
                                    null, _gearName, _spellName, _targetUnitID, _targetUnitDBID, null ))
            {
                return;
            }

            analyticsClient.EnqueueEvent<AnalyticsFactTangoClientBattleEvent>(eventData);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Reports a played card. Only the first target is examined, and its type decides how the
    /// target position and unit fields are derived. The whole target data also goes into the last
    /// slot as its string form.
    /// </summary>
    public static void CreateAndSendAnalyticsFactTangoClientBattleEventPlayCard(
        FMetaManagerClient _metaManager, 
        Guid _gameStateID, 
        int _controlPlayerID, 
        int _cardID,
        int _cardDBID,
        FSimTargetData _targetData)
    {
        AnalyticsFactTangoClientBattleEvent eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            RobotAnalyticsUnitySDK.RobotAnalyticsClient analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient == null)
            {
                return;
            }

            // Target data, a vis world and a sim world are all required, because unit and tile
            // targets are resolved against the live sim world.
            if (_targetData == null)
            {
                return;
            }

            FVisWorld visWorld = FApp.VisWorld;
            if (visWorld == null)
            {
                return; 
            }

            FSimWorld simWorld = visWorld.SimWorld;
            if (simWorld == null)
            {
                return; 
            }

            // A null or empty target list ends the call, so the Targets[0] read below always finds
            // an element.
            if((_targetData.Targets == null) || (_targetData.Targets.Count <= 0))
            {
                return;           
            }

            eventData = new AnalyticsFactTangoClientBattleEvent();
            if (eventData == null)
            {
                return;
            }

            // The target fields start as null. They stay null for target types this method does
            // not resolve, such as None, and the event is still sent with that ID type.
            FSimID  targetData = _targetData.Targets[0];
            int?    targetPosX = null; 
            int?    targetPosZ = null;
            int?    targetUnitID = null;
            int?    targetUnitDBID = null;

            if (targetData.IDType == FSimID.IDTypes.None)
            {
                // Global cast card has no target, so no fields are updated.
            }
            else if (targetData.IDType == FSimID.IDTypes.Unit)
            {
                // Resolves the target id as a unit. If no unit has that id, the whole report is
                // dropped rather than sent without target details. A found unit supplies its id,
                // proto unit id and x/z position.
                FSimUnit targetUnit = simWorld.GetUnitByID(targetData.ID);
                {
                    if (targetUnit == null)
                    {
                        return;
                    }

                    targetUnitID = targetUnit.ID;
                    targetUnitDBID = targetUnit.ProtoUnitID;

                    targetPosX = targetUnit.Position.x;
                    targetPosZ = targetUnit.Position.z;
                }
            }
            else if (targetData.IDType == FSimID.IDTypes.Tile)
            {
                // Converts the tile id to board coordinates. An invalid point drops the report.
                FPoint2 tilePos = simWorld.ConvertIDToFPoint2(targetData.ID);
                if (tilePos.IsInvalid)
                {
                    return;
                }

                targetPosX = tilePos.x;
                targetPosZ = tilePos.z;
            }

            // The source position slots are null for cards, so only the target position is
            // recorded.
            if(!eventData.FillData(_metaManager, _gameStateID, SimCommandType.PlayCard, 
                                    targetData.IDType, null , null , targetPosX, targetPosZ, 
                                    null, _controlPlayerID, null, null, _cardID,
                                    _cardDBID, null, null, targetUnitID, targetUnitDBID, _targetData.ToString() ))
            {
                return;
            }

            analyticsClient.EnqueueEvent<AnalyticsFactTangoClientBattleEvent>(eventData);
        }
        catch (System.Exception)
        {
        }
    }
    #endregion // Client Battle Events

    #region Client IAP Flow

    // Client IAP Flow

    public static void CreateAndSendAnalyticsFactTangoClientIAPFlow(
        FMetaManagerClient metaMgr,
        string clientActionName,
        string storeID = null,
        string platform = null, 
        string iapTransactionData = null, 
        string productID = null, 
        string storeConfirmationTime = null, 
        string base64Receipt = null,
        bool? isProductionBuild = null,
        string storeItemName = null,
        string isoCurrencyCode = null,
        float? cost = null,
        string purchaseData = null,
        bool? repurchase = null,
        bool? fakePurchase = null)
    {
        // Reports a step of an in-app purchase flow. Every purchase detail is optional and reaches
        // FillData unchanged in declaration order. The action must be in IAPFlow.
        AnalyticsFactTangoClientIAPFlow eventData = null;
        try
        {
            if (metaMgr == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.IAPFlow)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientIAPFlow();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(playerData, 
                                        clientActionName, 
                                        storeID, 
                                        platform, 
                                        iapTransactionData, 
                                        productID, 
                                        storeConfirmationTime,
                                        base64Receipt,
                                        isProductionBuild,
                                        storeItemName,
                                        isoCurrencyCode,
                                        cost,
                                        purchaseData,
                                        repurchase,
                                        fakePurchase))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientIAPFlow>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }
    
    #endregion // Client IAP Flow

    #region Client Iron Source

    // Client Iron Source

    public static void CreateAndSendAnalyticsFactTangoClientIronSource(
        FMetaManagerClient metaMgr,
        string clientActionName,
        bool? availabilityChanged, 
        string placementName, 
        string rewardName, 
        int? rewardAmount,
        int? errorCode,
        string errorDescription)
    {
        // Reports availability, reward and error details for the named action, which must be in
        // the IronSource category. Unlike the neighbouring methods, FillData here receives the
        // meta manager rather than FApp.PlayerData, although PlayerData must still exist.
        AnalyticsFactTangoClientIronSource eventData = null;
        try
        {
            if (metaMgr == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.IronSource)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientIronSource();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            {
                if (!eventData.FillData(metaMgr, clientActionName, 
                                        availabilityChanged, 
                                        placementName, 
                                        rewardName, 
                                        rewardAmount, 
                                        errorCode, 
                                        errorDescription))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientIronSource>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }
    
    #endregion // Client Iron Source

    #region Client Facebook

    // Client Facebook Timings

    public static void CreateAndSendAnalyticsFactTangoClientFacebookTimings(
        FMetaManagerClient _metaManager, 
        UInt64 facebookID, 
        double loginMS, 
        double playerInfoMS, 
        double friendInfoMS, 
        Int32 numberOfFriends)
    {
        // The name is fixed and must match a registered client action in the FacebookTiming
        // category. If it is not registered, every call returns without sending.
        const String clientActionName = "FacebookTimings";

        // Reports three timing values and a friend count exactly as the caller passes them;
        // nothing is measured in this method.
        AnalyticsFactTangoClientFacebookTimings     eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.FacebookTiming)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientFacebookTimings();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(
                        playerData, 
                        clientActionName,
                        facebookID, 
                        loginMS, 
                        playerInfoMS, 
                        friendInfoMS, 
                        numberOfFriends))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientFacebookTimings>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }
    
    // Client Facebook App Invite Requests

    public static void CreateAndSendAnalyticsFactTangoClientFacebookAppInviteRequest(
        FMetaManagerClient _metaManager, 
        UInt64 facebookID, 
        UInt64 accountSUID, 
        UInt64 requestID, 
        Int32 numberOfRecipients)
    {
        // Fixed action name. It must be registered under FacebookAppInvite, or nothing is sent.
        const String clientActionName = "FacebookAppInviteRequest";

        // Reports an invite request with the sender's ids, the request id and the recipient count,
        // all forwarded without checks.
        AnalyticsFactTangoClientFacebookAppInviteRequest     eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.FacebookAppInvite)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientFacebookAppInviteRequest();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(
                        playerData, 
                        clientActionName,
                        facebookID,
                        accountSUID,
                        requestID,
                        numberOfRecipients
                        ))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientFacebookAppInviteRequest>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }
        
    // Client Facebook App Invite Recipient

    public static void CreateAndSendAnalyticsFactTangoClientFacebookAppInviteRecipient(
        FMetaManagerClient _metaManager, 
        UInt64 appInviteRequestID,
        UInt64 invitedFacebookID)
    {
        // Fixed action name. It must be registered under FacebookAppInvite, or nothing is sent.
        const String clientActionName = "FacebookAppInviteRecipient";

        // Reports one invited recipient per call and carries the request id supplied by the
        // caller.
        AnalyticsFactTangoClientFacebookAppInviteRecipient     eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.FacebookAppInvite)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientFacebookAppInviteRecipient();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(
                        playerData, 
                        clientActionName,
                        appInviteRequestID,
                        invitedFacebookID))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientFacebookAppInviteRecipient>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }

    // Client Social Toast Shown Events

    public static void CreateAndSendAnalyticsFactTangoClientSocialToastShown(
        FMetaManagerClient _metaManager, 
        UInt64 triggerAccountSUID,
        NetworkProtocols.eToastType toastType,
        String toastPayload)
    {
        // This fixed name must resolve to a client action in the MetaGameEvent category, which the
        // check below requires. Otherwise every call returns without sending.
        const String clientActionName = "SocialToastShown";

        // Reports a toast shown to the player, with the triggering account, the toast type and the
        // payload text. The fact is filled from FApp.PlayerData.
        AnalyticsFactTangoClientSocialToastShown     eventData = null;
        try
        {
            if (_metaManager == null)
            {
                return;
            }

            FPlayerData playerData = FApp.PlayerData;
            if (playerData == null)
            {
                return;
            }
            
            FClientAction clientAction = TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
            if (clientAction == null)
            {
                return;
            }

            if (clientAction.Category != FClientActionCategory.MetaGameEvent)
            {
                return;
            }

            eventData = new AnalyticsFactTangoClientSocialToastShown();
            if (eventData == null)
            {
                return;
            }

            if (FApp.AnalyticsClient != null) 
            { 
                if (!eventData.FillData(
                        playerData, 
                        clientActionName,
                        triggerAccountSUID,
                        toastType,
                        toastPayload))
                {
                    return;
                }

                FApp.AnalyticsClient.EnqueueEvent<AnalyticsFactTangoClientSocialToastShown>(eventData);
            }
        }
        catch (System.Exception)
        {
        }
    }    

    #endregion // Client Facebook
}
