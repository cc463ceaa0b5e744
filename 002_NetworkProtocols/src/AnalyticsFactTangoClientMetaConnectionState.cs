using System;

public enum eMetaConnectionEventType
{
    ConnectionStateChanged
}

/// <summary>
/// A TangoClientMetaConnectionState event, this event indicates the changes in the meta server
/// connection state
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientMetaConnectionState : AnalyticsBaseTangoClientEvent
{
#region Model
    /// <summary>
    /// Enum object detailing the cause of this event
    /// </summary>
    public eMetaConnectionEventType EventType { get; set; }
    
    /// <summary>
    /// Enum object with details about our current state
    /// </summary>
    public MetaConnectionState CurrentConnectionState { get; set; }
    
    /// <summary>
    /// Enum object with details about our last state
    /// </summary>
    public MetaConnectionState? PrevConnectionState { get; set; }
    
    /// <summary>
    /// How many times have we encountered an abnormal error code since diverging from
    /// normal operation.
    /// </summary>
    public int ConsecutiveAbnormalFailures { get; set; }
    
    /// <summary>
    /// Fills out the model based on the provided inputs
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager _metaManager, eMetaConnectionEventType _eventType,
        MetaConnectionState _currentConnectionState, MetaConnectionState? _prevConnectionState, int _consecutiveAbnormalFailures)
    {
        // This skips the null check on the meta manager and leaves it to the base fill; a false
        // from the base drops the event.
        if (!base.FillData(_metaManager))
        {
            return false;
        }

        EventType = _eventType;
        CurrentConnectionState = _currentConnectionState;
        // A null previous state is kept as null, for example on the first transition, where there
        // is no earlier state.
        PrevConnectionState = _prevConnectionState;
        // The failure count is copied without bounds, so negative values pass through unchanged.
        ConsecutiveAbnormalFailures = _consecutiveAbnormalFailures;

        return true;
    }
    #endregion
}
