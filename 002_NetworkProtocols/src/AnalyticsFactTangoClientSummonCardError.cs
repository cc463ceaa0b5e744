using System;
using TangoSim;

/// <summary>
/// A TangoClientSummonCardError event, logged when an error message has been shown for a
/// unit card that could not be summoned.
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientSummonCardError : AnalyticsBaseTangoClientEvent
{
#region Model

    /// <summary>
    /// The unique ID of the game state instance that this event is associated with.
    /// </summary>
    public Guid? GameStateID { get; set; }
    
    /// <summary>
    /// A key used to identify the type of summon button that was pressed
    /// </summary>
    public string ClientActionKey { get; set; }

    /// <summary>
    /// The unique ID of the map that the event occurred on, this is optional
    /// </summary>
    public uint? GameMapID { get; set; }

    /// <summary>
    /// The ID of the unit card this error refers 
    /// </summary>
    public uint CardDBID { get; set; }
    
    /// <summary>
    /// The full error message contained in the error message panel we show the user e.g.
    /// 'Cannot deploy a passenger to the specified tile'
    /// </summary>
    public string ErrorMessage {get;set;}

    /// <summary>
    /// Fills out the summon card error event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName,
        uint cardDBID, string errorMessage)
    {
        if (metaManager == null)
        { return false; }

        // Zero is the only value this rejects, since a uint cannot be negative.
        if (cardDBID <= 0)
        {
            return false;
        }
        
        TangoMeta.FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            return false;
        }

        // Summon errors are logged only before the FTUE is done.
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
        if (clientAction.Category != TangoMeta.FClientActionCategory.SummonCardError)
        {
            return false;
        }
        
        // Null optional fields
        GameStateID = null;
        // These are reset so stale map data never carries over when no world is loaded.
        GameMapID = null;
        
        // Add our map info if it's valid
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            GameStateID = FApp.VisWorld.SimWorld.GameGuid;

            TangoMeta.IPlayerStats playerStats = tangoStatsManager.PlayerStatsReadable;
            
            string mapName = FApp.VisWorld.SimWorld.MapName;
            int mapID = TangoMeta.FMeta.GetMapDBIDFromMapName(mapName);
            if (mapID > 0)
            {
                GameMapID = (uint)mapID;
            }

            // Do we care about logging FTUE stuff for this map since they're outdated
            if (!AnalyticsHelper.ShouldLogClientEventForMap(tangoStatsManager, mapName))
            {
                // Excluded maps drop the event after the map fields have been filled.
                return false;
            }
        }

        ClientActionKey = clientAction.ClientActionKey;
        CardDBID = cardDBID;
        ErrorMessage = errorMessage;
        
        return true;
    }
    #endregion
}
