using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// A TangoClientPageLoad event, this event is logged when a user transitions into a PanelView.
/// Every transition has a corresponding loadInfo session so this contains both LoadIn and LoadOut
/// calls.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientPageLoad : RobotAnalyticsClientEvent
{
    #region Model
    
    /// <summary>
    /// A key used to identify the type of Page this event corresponds to
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// If isRemovingFromStage is true and isPopup exists on the loadInfo, we consider this a close
    /// </summary>
    public bool IsRemovingFromStage { get; set; }

    /// <summary>
    /// If isRemovingFromStage is false, the PANEL opened at time. Else, if isRemovingFromStage is true, the PANEL closed at time
    /// </summary>
    public DateTime EventTime { get; set; }

    /// <summary>
    /// Time when the panel was open, to be saved when isRemovingFromStage is false so that it's accessible later when isRemovingFromStage is true
    /// </summary>
    public DateTime OpenedTime { get; set; }

    /// <summary>
    /// If isRemovingFromStage is true, the time spent in the panel since last load in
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
    /// Fills out the Page load event
    /// </summary>
    public bool FillData(FPlayerData playerData, string clientActionName, bool isRemovingFromStage, DateTime eventTime, DateTime openedTime, double secondsElapsed, string titleText, string bodyText)
    {

        // playerData is only checked for null; the timing values are stored exactly as passed.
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
        if (clientAction.Category != TangoMeta.FClientActionCategory.PageLoad)
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        IsRemovingFromStage = isRemovingFromStage; 
        EventTime = eventTime;
        OpenedTime = openedTime;
        // The elapsed time is taken from the caller and not recomputed from the two times, so it
        // can differ from EventTime minus OpenedTime.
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
