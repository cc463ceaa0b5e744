using System;

public enum eRouterManagerEventType
{
    SendingQuery,
    QueryResponse,
    RoutingStateChanged
}

/// <summary>
/// A AnalyticsFactTangoClientRouterManagerState event, this event corresponds to state
/// changes in the RouterManager meta class
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientRouterManagerState : AnalyticsBaseTangoClientEvent
{
#region Model
    /// <summary>
    /// Enum object detainling the cause of this event
    /// </summary>
    public eRouterManagerEventType EventType { get; set; }
    
    /// <summary>
    /// Enum object with details about our current state
    /// </summary>
    public RoutingState CurrentRoutingState { get; set; }
    
    /// <summary>
    /// Enum object with details about our last state
    /// </summary>
    public RoutingState? PrevRoutingState { get; set; }

    /// <summary>
    /// How many times have we tried to get a successful connection
    /// </summary>
    public int ConsecutiveFailures { get; set; }
    
    /// <summary>
    /// Uri to the SC that we tried to connect to
    /// </summary>
    public string ServerURI { get; set; }
    
    /// <summary>
    /// The HTTP code returned by the SC upon handling our request for connection use, if any
    /// </summary>
    public RoutingResultCode? ResultCode { get; set; }
    
    /// <summary>
    /// The SC that we've been redirected to connect to, if applicable
    /// </summary>
    public string RedirectURI { get; set; }
    
    /// <summary>
    /// Whether or not the server string has been overwritten, and if so, to which instance of
    /// redirect list
    /// </summary>
    public int? Override { get; set; }
    
    /// <summary>
    /// The server string containing SC's we've been redirected to
    /// </summary>
    public string RouterString { get; set; }
    
    /// <summary>
    /// Fills out the model based on the provided inputs
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager _metaManager, eRouterManagerEventType _eventType,
        RoutingState _currentRoutingState, RoutingState? _prevRoutingState, int _consecutiveFailures,
        string _serverURI, RoutingResultCode? _resultCode, string _redirectURI,
        int? _override, string _routerString)
    {
        // The meta manager null check is left to the base fill; nothing here validates the URIs or
        // strings.
        if (!base.FillData(_metaManager))
        {
            return false;
        }

        EventType = _eventType;
        CurrentRoutingState = _currentRoutingState;
        PrevRoutingState = _prevRoutingState;
        ConsecutiveFailures = _consecutiveFailures;
        ServerURI = _serverURI;
        ResultCode = _resultCode;
        RedirectURI = _redirectURI;
        // A null Override is stored as null, which separates "no override" from override index 0.
        Override = _override;
        RouterString = _routerString;

        return true;
    }
    #endregion
}
