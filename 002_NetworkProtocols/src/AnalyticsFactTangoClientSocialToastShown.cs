using System;
using RobotAnalyticsUnitySDK;

/// <summary>
/// For tracking when a player sends a toast for a social event like "CrewmateFavorited" etc.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientSocialToastShown : AnalyticsBaseTangoClientEvent
{
    #region Model
    
    /// <summary>
    /// A key used to identify the type of social toast action
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// The account SUID of the user that sent the toast thus the toast recipient
    /// is associated with this account in SUI
    /// </summary>
    public ulong TriggerAccountSUID { get; set; }

    /// <summary>
    /// The toast type string e.g. CrewmateFavorited etc.
    /// </summary>
    public NetworkProtocols.eToastType ToastType { get; set; }

    public string ToastPayload { get; set; }

    public bool FillData(FPlayerData playerData, string clientActionName,
    ulong triggerAccountSUID, NetworkProtocols.eToastType toastType,
    string toastPayload)
    {
        // playerData is only checked for null and not read.
        if (playerData == null)
        {
            return false;
        }

        // Grab our client's event corresponding to the toast we've shown
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct click cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.MetaGameEvent)
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        TriggerAccountSUID = triggerAccountSUID;
        ToastType = toastType;
        // The payload is stored as given, without length limit or parsing.
        ToastPayload = toastPayload;
        return true;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
