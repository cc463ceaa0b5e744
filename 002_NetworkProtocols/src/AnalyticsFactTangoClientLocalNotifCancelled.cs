using System;
using TangoSim;

/// <summary>
/// A TangoClientLocalNotifCancelled event, logged when a user has canceled the
/// outstanding scheduled notification
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientLocalNotifCancelled : AnalyticsBaseTangoClientEvent
{
#region Model
    
    /// <summary>
    /// DBID of the type of local push notification that was scheduled
    /// </summary>
    public uint NotificationDBID { get; set; }

    /// <summary>
    /// Fills out the local notification cancelled event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, uint _notificationDBID)
    {
        if (metaManager == null)
        {
            return false;
        }

        // No notification validation is done; any uint, including zero, is recorded as given.
        if (!base.FillData(metaManager))
        {
            return false;
        }

        NotificationDBID = _notificationDBID;

        return true;
    }

    public override string ToString()
    {
        return base.ToString();
    }
    #endregion
}
