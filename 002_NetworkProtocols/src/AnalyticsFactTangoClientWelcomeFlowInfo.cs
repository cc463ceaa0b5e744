using System;
using RobotAnalyticsUnitySDK;

[Serializable]
public class AnalyticsFactTangoClientWelcomeFlowInfo : RobotAnalyticsClientEvent
{
    #region Model

    /// <summary>
    /// Whether or not we showed the welcome flow upon opening the game from cold start
    /// </summary>
    public bool ShowWelcomeFlow
    {
        get; set;
    }

    /// <summary>
    /// This event has no player or action checks and always succeeds.
    /// </summary>
    public bool FillData(bool showWelcomeFlow)
    {
        // Set appropriate model var
        ShowWelcomeFlow = showWelcomeFlow;
        
        return true;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
