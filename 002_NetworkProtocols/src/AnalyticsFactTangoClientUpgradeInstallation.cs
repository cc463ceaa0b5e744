using System;
using RobotAnalyticsUnitySDK;
using UnityEngine;

[Serializable]
public class AnalyticsFactTangoClientUpgradeInstallation : RobotAnalyticsClientEvent
{
    #region Model
    
    /// <summary>
    /// The model of the device the client is being played on
    /// </summary>
    public string Model { get; set; }

    /// <summary>
    /// The operating system of the device the client is being played on
    /// </summary>
    public string OS { get; set; }

    /// <summary>
    /// Graphics device name included in system info
    /// </summary>
    public string GraphicsDeviceName { get; set; }

    /// <summary>
    /// Physical memory amount in Mbytes
    /// </summary>
    public int SystemMemorySize { get; set; }

    /// <summary>
    /// The store that the user downloaded the app from e.g. AppStore or
    /// GooglePlay
    /// </summary>
    public string Store { get; set; }
    
    /// <summary>
    /// An AppsFlyer ID used to track the user acquisition e.g. pair in-game activity
    /// with the ad network that the player came from. Currently only AF supports this.
    /// </summary>
    public string UserAcquisitionID { get; set; }

    public bool FillData(FPlayerData playerData)
    {
        if (playerData == null)
        {
            return false;
        }
        // The same device fields as the installation event are read again on upgrade, so they
        // reflect the current device and OS.
        Model = SystemInfo.deviceModel;
        OS = SystemInfo.operatingSystem;
        GraphicsDeviceName = SystemInfo.graphicsDeviceName;
        SystemMemorySize = SystemInfo.systemMemorySize;
        Store = "Google";
        // The AppsFlyer ID is read at fill time from the SDK.
        UserAcquisitionID = AppsFlyer.getAppsFlyerId();
        
        return true;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
