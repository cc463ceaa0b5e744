using System;
using TangoSim;

/// <summary>
/// A TangoClientMetaGameEvent defines a specific meta game e.g. win-back
/// event that the player encountered
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientMetaGameEvent : AnalyticsBaseTangoClientEvent
{
#region Model
    
    /// <summary>
    /// A key used to identify the type of meta game event
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// What type of action the user performed
    /// </summary>
    public TangoMeta.FMetaGameActionType ActionEvent { get; set; }

    /// <summary>
    /// Level of the player at the time of happening
    /// </summary>
    public uint Level { get; set; }
    
    /// <summary>
    /// Fills out the event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName)
    {
        if (metaManager == null)
        {
            return false;
        }

        TangoMeta.FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            return false;
        }

        // Grab our client's event corresponding to the meta game event we've hit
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

        // A MetaGame action must also carry an action type; None means the action is not a meta
        // game event.
        if (clientAction.MetaGameActionType == TangoMeta.FMetaGameActionType.None)
        {
            return false;
        }
        
        if (!base.FillData(metaManager))
        {
            return false;
        }

        ClientActionKey = clientAction.ClientActionKey;
        ActionEvent = clientAction.MetaGameActionType;
        // A level of zero or below is recorded as 0, so the cast to uint never wraps a negative
        // level.
        Level = (uint)(playerMeta.PlayerLevel > 0? playerMeta.PlayerLevel : 0);
        
        return true;
    }
    #endregion
    
    public override string ToString()
    {
        string type = ActionEvent.ToString();
        string baseStr = base.ToString();
        return $"AnalyticsFactTangoClientFTUEStep - ClientActionKey = {ClientActionKey}, ActionEvent = {type}, {baseStr}";
    }
}
