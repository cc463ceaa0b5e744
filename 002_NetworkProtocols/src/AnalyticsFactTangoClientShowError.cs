using System;
using TangoSim;

/// <summary>
/// A TangoClientShowError event, these are player actions that occur when an error message has been
/// shown but not due to a drag event.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientShowError : AnalyticsBaseTangoClientEvent
{
#region Model

    /// <summary>
    /// The unique ID of the game state instance that this event is associated with.
    /// </summary>
    public Guid? GameStateID { get; set; }
    
    /// <summary>
    /// A key used to identify the type of error
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// The unique ID of the map that the event occurred on, this is optional
    /// </summary>
    public uint? GameMapID { get; set; }

    /// <summary>
    /// The full error message contained in the error message panel we show the user e.g.
    /// 'Cannot deploy a passenger to the specified tile'
    /// </summary>
    public string ErrorMessage {get;set;}

    /// <summary>
    /// Fills out the show error event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName, string errorMessage)
    {
        if (metaManager == null)
        { return false; }

        TangoMeta.FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            return false;
        }

        // Show errors are logged only while the FTUE is unfinished.
        if (playerMeta.FTUEDone)
        {
            return false;
        }

        if (!base.FillData(metaManager))
        {
            return false;
        }

        TangoMeta.FStatsManager tangoStatsManager = metaManager.GetStatsManager();
        if (tangoStatsManager == null)
        {
            return false;
        }

        // Grab our client's event corresponding to the click action we've hit
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct click cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.ShowError)
        {
            return false;
        }
        
        // Null optional fields
        GameStateID = null;
        // These are reset so a reused instance never reports the previous game's map.
        GameMapID = null;
        
        // Add our map info if it's valid
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            GameStateID = FApp.VisWorld.SimWorld.GameGuid;

            TangoMeta.IPlayerStats playerStats = tangoStatsManager.PlayerStatsReadable;
            
            string mapName = FApp.VisWorld.SimWorld.MapName;
            int mapID = TangoMeta.FMeta.GetMapDBIDFromMapName(mapName);
            // Map names the lookup does not know, giving zero or less, leave GameMapID null.
            if (mapID > 0)
            {
                GameMapID = (uint)mapID;
            }

            // Do we care about logging FTUE stuff for this map since they're outdated
            if (!AnalyticsHelper.ShouldLogClientEventForMap(tangoStatsManager, mapName))
            {
                // Maps the helper excludes drop the event even after the map fields are set.
                return false;
            }
        }

        ClientActionKey = clientAction.ClientActionKey;
        ErrorMessage = errorMessage;
        
        return true;
    }
    #endregion
}
