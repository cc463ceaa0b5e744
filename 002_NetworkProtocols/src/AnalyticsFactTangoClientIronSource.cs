using System;
using TangoSim;

/// <summary>
/// A dedicated event table for IronSource more for server-side GA integration
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientIronSource : AnalyticsBaseTangoClientEvent
{
#region Model
    
    /// <summary>
    /// The key of the corresponding FClientAction that was clicked
    /// </summary>
    public string ClientActionKey { get; set; }

    public bool? AvailabilityChanged { get; set; }

    public string PlacementName { get; set; }
    
    public string RewardName { get; set; }
    
    public int? RewardAmount { get; set; }
    
    public int? ErrorCode { get; set; }
    
    public string ErrorDescription { get; set; }
    

    /// <summary>
    /// Fills out the IronSource event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName,
        bool? _availabilityChanged, string _placementName, string _rewardName, int? _rewardAmount,
        int? _errorCode, string _errorDescription)
    {
        if (metaManager == null)
        {
            return false;
        }

        // The player meta is fetched only to require it; a missing one drops the event even though
        // none of its fields are used.
        TangoMeta.FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            return false;
        }

        // Grab our client's event corresponding to our IronSource action
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct click cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.IronSource)
        {
            return false;
        }

        // Unlike some other events, the base fill runs only after the action is validated, so a
        // rejected action leaves the base fields untouched.
        if (!base.FillData(metaManager))
        {
            return false;
        }

        // The text fields are cut to 255 characters, which caps what is stored for each column;
        // the numeric fields pass through unchanged.
        ClientActionKey = FCoreUtil.Truncate(clientAction.ClientActionKey, 255);
        AvailabilityChanged = _availabilityChanged;
        PlacementName = FCoreUtil.Truncate(_placementName, 255);
        RewardName = FCoreUtil.Truncate(_rewardName, 255);
        RewardAmount = _rewardAmount;
        ErrorCode = _errorCode;
        ErrorDescription = FCoreUtil.Truncate(_errorDescription, 255);
        return true;
    }

#endregion
}
