using System;
using TangoSim;

/// <summary>
/// A TangoClientetNotification event, this event defines the option the player
/// selected for notification upsell page
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientNotificationOption : AnalyticsBaseTangoClientEvent
{
    public enum NotificationChoice
    {
        Yes,
        Later,
        Never
    }

#region Model
    /// <summary>
    /// Enum object with details about the user's decision/option chosen on the
    /// notification push upsell screen
    /// </summary>
    public NotificationChoice NotificationOptionChosen { get; set; }
    
    /// <summary>
    /// The # of times they chose [later] prior to the choice they've selected
    /// </summary>
    public uint CountLaterChosenPreviously { get; set; }
    
    /// <summary>
    /// Fills out the notification option event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, NotificationChoice notificationOptionChosen, uint numPriorDeferrals)
    {
        // Both values are stored as given; the deferral count can be zero, which means the player
        // never chose later before.
        if (!base.FillData(metaManager))
        {
            return false;
        }

        NotificationOptionChosen = notificationOptionChosen;
        CountLaterChosenPreviously = numPriorDeferrals;

        return true;
    }

    public override string ToString()
    {
        
        // Only the base text is printed, so the choice and deferral count do not appear in log
        // output.
        return $"{base.ToString()}";
    }
    #endregion
}
