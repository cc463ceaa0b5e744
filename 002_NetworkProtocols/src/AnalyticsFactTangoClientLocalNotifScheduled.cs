using System;
using TangoSim;

/// <summary>
/// A TangoClientLocalNotifScheduled event, logged when a user moves to the background, and a push
/// notification is scheduled
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientLocalNotifScheduled : AnalyticsBaseTangoClientEvent
{
#region Model
    
    /// <summary>
    /// DBID of the type of local push notification that was scheduled
    /// </summary>
    public uint NotificationDBID { get; set; }

    /// <summary>
    /// Time that the local notification is being sent i.e. time the user
    /// is currently sending the client to the background
    /// </summary>
    public DateTime ScheduledTimeInUTC { get; set; }

    /// <summary>
    /// Fills out the local notification scheduled event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, uint _notificationDBID,
        DateTime _scheduledTimeInUTC)
    {
        if (metaManager == null)
        {
            return false;
        }

        // The scheduled time is stored as passed; the code does not convert it to UTC or check its
        // Kind.
        if (!base.FillData(metaManager))
        {
            return false;
        }

        NotificationDBID = _notificationDBID;
        ScheduledTimeInUTC = _scheduledTimeInUTC;

        return true;
    }

    public override string ToString()
    {
        return base.ToString();
    }
    #endregion
}
