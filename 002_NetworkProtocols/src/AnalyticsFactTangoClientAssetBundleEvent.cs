/*
 * Carries one asset bundle analytics record as nullable fields, so a detail that is not given
 * stays null. FillData first resolves the action name through the client analytics manager and
 * then copies every argument across unchanged. It returns false and leaves every field as it was
 * when the player data is null or the name is unknown. In that case the caller holds an empty
 * record.
 */
using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// A TangoClientAssetBundleEvent, logged by the asset bundle manager as it reads and fetches the
/// asset bundles; every detail may be null.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientAssetBundleEvent : RobotAnalyticsClientEvent
{
    #region Model
    /// <summary>
    /// A key used to identify the type of event
    /// </summary>
    public string ClientActionKey { get; set; }

    public int? Phase { get; set; }
    public bool? IsBackground { get; set; }
    public long? PhaseBytes { get; set; }
    public double? ElapsedSec { get; set; }
    public long? BytesDownloaded { get; set; }
    public double? TransferRate { get; set; }
    public string BundleName { get; set; }
    public string BundleSha1String { get; set; }
    public long? BundleBytes { get; set; }
    public float? PhasePercentComplete { get; set; }
    public string RequestURL { get; set; }
    public int? RequestResponseCode { get; set; }
    public string RequestErrorMessage { get; set; }

    public bool FillData(FPlayerData playerData, string clientActionName, int? phase, bool? isBackground,
        long? phaseBytes, double? elapsedSec, long? bytesDownloaded, double? transferRate,
        string bundleName, string bundleSha1String, long? bundleBytes, float? phasePercentComplete,
        string requestURL, int? requestResponseCode, string requestErrorMessage)
    {
        if (playerData == null)
        {
            return false;
        }

        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        // Both checks run before any field is written, so a failed call never leaves a half-filled
        // record.
        if (clientAction == null)
        {
            return false;
        }

        // The stored key comes from the action that was looked up, not from the name that was
        // passed in.
        ClientActionKey = clientAction.ClientActionKey;
        Phase = phase;
        IsBackground = isBackground;
        PhaseBytes = phaseBytes;
        ElapsedSec = elapsedSec;
        BytesDownloaded = bytesDownloaded;
        TransferRate = transferRate;
        BundleName = bundleName;
        BundleSha1String = bundleSha1String;
        BundleBytes = bundleBytes;
        PhasePercentComplete = phasePercentComplete;
        RequestURL = requestURL;
        RequestResponseCode = requestResponseCode;
        RequestErrorMessage = requestErrorMessage;

        return true;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
