using System;

/// <summary>
/// A TangoClientAppOpened event, logged when the app comes back to the foreground, with the local
/// notification it was opened from.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientAppOpened : AnalyticsBaseTangoClientEvent
{
    #region Model
    /// <summary>
    /// DBID of the local notification the app was opened from, or -1
    /// </summary>
    public int NotifDBID { get; set; }

    /// <summary>
    /// Whether the player allows notifications
    /// </summary>
    public bool AreNotificationsEnabled { get; set; }

    public bool FillData(TangoMeta.FMetaManager metaManager, int notifDBID, bool areNotificationsEnabled)
    {
        if (!base.FillData(metaManager))
        {
            return false;
        }

        NotifDBID = notifDBID;
        AreNotificationsEnabled = areNotificationsEnabled;

        return true;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
