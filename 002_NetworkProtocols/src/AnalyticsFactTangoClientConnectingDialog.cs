/*
 * Records an analytics fact for the connecting dialog opening or closing, with its event and
 * opened times, elapsed seconds and the title and body text shown. FillData resolves the action
 * name to a client action and fills the properties only when that action exists and its category
 * is ConnectingDialog.
 */
using System;
using RobotAnalyticsUnitySDK;
using TangoMeta;

public class AnalyticsFactTangoClientConnectingDialog : RobotAnalyticsClientEvent
{
    #region Constructors

    public AnalyticsFactTangoClientConnectingDialog()
    {
    }

    #endregion

    #region Properties

    public string ClientActionKey { get; set; }

    public bool IsClosing { get; set; }

    public DateTime EventTime { get; set; }

    public DateTime OpenedTime { get; set; }

    public double SecondsElapsed { get; set; }

    public string TitleText { get; set; }

    public string BodyText { get; set; }

    #endregion

    #region Fill Data

    public bool FillData(
        FPlayerData playerData,
        string clientActionName,
        bool isClosing,
        DateTime eventTime,
        DateTime openedTime,
        double secondsElapsed,
        string titleText,
        string bodyText
        )
    {
        // playerData is only checked for null; none of its values are copied into this fact.
        if (playerData == null)
        {
            return false;
        }

        FClientAction clientAction =
            FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        if (clientAction.Category != FClientActionCategory.ConnectingDialog)
        {
            return false;
        }

        // The stored key comes from the resolved client action, not from the caller's name string.
        ClientActionKey = clientAction.ClientActionKey;
        IsClosing = isClosing;
        EventTime = eventTime;
        OpenedTime = openedTime;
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
