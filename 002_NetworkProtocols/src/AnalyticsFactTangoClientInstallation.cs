using System;
using RobotAnalyticsUnitySDK;
using UnityEngine;

/// <summary>
/// This event corresponds to a new installation of the the client, it will be fired when a user
/// installs the game and first logs in with that installation.
///
/// This corresponds to metrics that should only be recorded on an initial installation:
///     1. Device type, platform, model, etc.
///     2. User acquisition ID e.g. AF Attribution Code
///
/// This metrics IS NOT subject to change on subsequent sessions by a player e.g. after an upgrade.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientInstallation : RobotAnalyticsClientEvent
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
    
    /// <summary>
    /// Sets the general model fields from the init
    /// </summary>
    public bool FillData(FPlayerData playerData)
    {
        // playerData is only checked for null; every field below comes from the device and the
        // AppsFlyer SDK.
        if (playerData == null)
        {
            return false;
        }
        Model = SystemInfo.deviceModel;
        OS = SystemInfo.operatingSystem;
        GraphicsDeviceName = SystemInfo.graphicsDeviceName;
        // This is reported by Unity in megabytes.
        SystemMemorySize = SystemInfo.systemMemorySize;
        Store = "Google";
        // The AppsFlyer ID is read at fill time, so it is whatever the SDK holds at that moment.
        UserAcquisitionID = AppsFlyer.getAppsFlyerId();
        
        return true;
    }
    #endregion
    
    public override string ToString()
    {
        return base.ToString();
    }
}
