using System;
using TangoSim;

/// <summary>
/// A TangoClientPostDragError event, logged when an error message is shown to the player
/// after a unit has been dropped
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientPostDragError : AnalyticsBaseTangoClientEvent
{
#region Model

    /// <summary>
    /// The unique ID of the game state instance that this event is associated with.
    /// </summary>
    public Guid? GameStateID { get; set; }
    
    /// <summary>
    /// A key used to identify the type of post unit drop error
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// The unique ID of the map that the event occurred on, this is optional
    /// </summary>
    public uint? GameMapID { get; set; }
    
    /// <summary>
    /// Deployment tile coord e.g. TileX/Y
    /// </summary>
    public string Tile { get; set; }

    /// <summary>
    /// The full error message contained in the error message panel we show the user e.g.
    /// 'Cannot deploy a passenger to the specified tile'
    /// </summary>
    public string ErrorMessage {get;set;}

    /// <summary>
    /// Fills out the post drag error event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName,
        FPoint2 tile,
        string errorMessage)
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

        // Once the player has finished the FTUE, drop errors are no longer logged.
        if (playerMeta.FTUEDone)
        {
            return false;
        }


        // The base fill runs before the action lookup, so a later rejection can leave base fields
        // set.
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
        if (clientAction.Category != TangoMeta.FClientActionCategory.PostDragError)
        {
            return false;
        }
        
        // Null optional fields
        GameStateID = null;
        // These are reset so a reused instance does not keep stale map data when no world is
        // loaded.
        GameMapID = null;
        
        // Add our map info if it's valid
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            GameStateID = FApp.VisWorld.SimWorld.GameGuid;

            TangoMeta.IPlayerStats playerStats = tangoStatsManager.PlayerStatsReadable;
            
            String mapName = FApp.VisWorld.SimWorld.MapName;
            int mapID = TangoMeta.FMeta.GetMapDBIDFromMapName(mapName);
            // Unknown map names give zero or less, which leaves GameMapID null.
            if (mapID > 0)
            {
                GameMapID = (uint)mapID;
            }

            // Do we care about logging FTUE stuff for this map since they're outdated
            if (!AnalyticsHelper.ShouldLogClientEventForMap(tangoStatsManager, mapName))
            {
                // The map-based filter can still drop the event after the map fields have been
                // set.
                return false;
            }
        }

        ClientActionKey = clientAction.ClientActionKey;
        // The tile is stored as text, using the point's own ToString format.
        Tile = tile.ToString();
        ErrorMessage = errorMessage;
        
        return true;
    }
    #endregion
}
