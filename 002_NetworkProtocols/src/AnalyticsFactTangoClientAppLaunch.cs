using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// A TangoClientAppLaunch event, logged once each time the app starts.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientAppLaunch : RobotAnalyticsClientEvent
{
    #region Model
    /// <summary>
    /// Fills out the launch event
    /// </summary>
    public bool FillData(FPlayerData playerData)
    {
        return playerData != null;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
