using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// A TangoClientWaitDialog event, this event is logged when a wait dialog blocker opens and closes.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientWaitDialog : RobotAnalyticsClientEvent
{
    #region Model
    
    /// <summary>
    /// A key used to identify the type of wait dialog this event corresponds to
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// Whether the dialog is opening or closing
    /// </summary>
    public FWaitDialogAction WaitDialogAction { get; set; }

    /// <summary>
    /// The time the dialog opened or closed, depending on the dialog action
    /// </summary>
    public DateTime EventTime { get; set; }

    /// <summary>
    /// Time when the dialog was opened
    /// </summary>
    public DateTime OpenedTime { get; set; }

    /// <summary>
    /// The time spent in the dialog since it was opened
    /// </summary>
    public double SecondsElapsed { get; set; }

    /// <summary>
    /// If this dialog has title text, we record it
    /// </summary>
    public string TitleText { get; set; }

    /// <summary>
    /// If this dialog has header text, we record it
    /// </summary>
    public string BodyText { get; set; }
    
    /// <summary>
    /// Fills out the wait dialog event
    /// </summary>
    public bool FillData(FPlayerData playerData, string clientActionName, FWaitDialogAction waitDialogAction, DateTime eventTime, DateTime openedTime, double secondsElapsed, string titleText, string bodyText)
    {

        // playerData is only checked for null; the times and elapsed seconds come from the caller.
        if (playerData == null)
        {
            return false;
        }

        // Grab our client's event corresponding to the dialog we've hit
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct event cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.WaitDialog)
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        WaitDialogAction = waitDialogAction; 
        EventTime = eventTime;
        OpenedTime = openedTime;
        // The elapsed seconds are taken as passed and are not derived from EventTime and
        // OpenedTime.
        SecondsElapsed = secondsElapsed; 
        TitleText = titleText;
        BodyText = bodyText;
        
        return true;
    }
    #endregion
    
    public override string ToString()
    {
        return base.ToString();
    }
}
