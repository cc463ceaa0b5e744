using System;
using TangoSim;

/// <summary>
/// An AnalyticsFactTangoClientOutOfSync event for logging info from game state out of sync
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientOutOfSync : AnalyticsBaseTangoClientEvent
{
#region Model
    
    /// <summary>
    /// A key used to identify the type of out of sync event this is
    /// </summary>
    public string ClientActionKey { get; set; }
    
    /// <summary>
    /// The relevant information to log for analytics about the out of sync case
    /// </summary>
    public string Information { get; set; }

    /// <summary>
    /// Fills out the out of sync client action
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName,
        string _information)
    {
        // Grab our client action
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        // This does not check the meta manager for null first; the base fill below handles it, and
        // it runs only after the action is found.
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct action type
        if (clientAction.Category != TangoMeta.FClientActionCategory.OutOfSync)
        {
            return false;
        }

        if (!base.FillData(metaManager))
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        // Information is stored untruncated, unlike the IronSource fields.
        Information = _information;

        return true;
    }
    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
