using System;
using TangoSim;

/// <summary>
/// A TangoClientFTUEStep event, these are deprecated for new FTUE steps, but still defined and
/// logged for some historic FTUE steps
/// </summary>
[Serializable]
public class AnalyticsFactTangoClientFTUEStep : AnalyticsBaseTangoClientEvent
{
#region Model

    /// <summary>
    /// The unique ID of the game state instance that this event is associated with.
    /// </summary>
    public Guid? GameStateID { get; set; }
    
    /// <summary>
    /// A key used to identify the type of FTUE step this analytics event
    /// corresponds to
    /// </summary>
    public string ClientActionKey { get; set; }
    
    /// <summary>
    /// The type of FTUE step this analytics event corresponds to
    /// </summary>
    public TangoMeta.FFTUEStepType EventType { get; set; }
    
    /// <summary>
    /// A flag of whether or not the FTUE step is being viewed for the first time, this is needed
    /// because sometimes the FTUE step may be repeated in older maps (e.g. Blitz 1) if a player
    /// fails to select a card the first time.
    /// </summary>
    public bool IsFirstPlaythrough { get; set; }
    
    /// <summary>
    /// The unique ID of the map the player in playing when this FTUE step occurred
    /// </summary>
    public uint? MapDBID { get; set; }
    
    /// <summary>
    /// Fills out the FTUE step event
    /// </summary>
    public bool FillData(TangoMeta.FMetaManager metaManager, string clientActionName)
    {
        // Every check below returns false without throwing, so callers treat false as "do not send
        // this event".
        if (metaManager == null)
        {
            return false;
        }

        // The base fill runs before the client action lookup, so base fields may already be set
        // even when a later check rejects the event.
        if (!base.FillData(metaManager))
        {
            return false;
        }

        // Grab our client's event corresponding to the FTUE step we've hit
        TangoMeta.FClientAction clientAction =
            TangoMeta.FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        // An unknown action name gives no client action, and the event is dropped rather than sent
        // with an empty key.
        if (clientAction == null)
        {
            return false;
        }

        // Verify correct click cat
        if (clientAction.Category != TangoMeta.FClientActionCategory.FTUEStep)
        {
            return false;
        }

        // Any button named with this prefix is an FTUE step button
        if (clientAction.FTUEStepType == TangoMeta.FFTUEStepType.None)
        {
            // A client action in the FTUE step category must also carry a step type; None means it
            // is not a real step.
            return false;
        }
        
        // Default Optional Fields
        GameStateID = null;
        // These optional fields are reset so a reused instance never keeps map data from an
        // earlier fill when no world is loaded.
        IsFirstPlaythrough = false;
        MapDBID = null;

        // Add our map info if it's valid
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            // GameStateID is set before the stats manager check, so a false return can leave it
            // filled in.
            GameStateID = FApp.VisWorld.SimWorld.GameGuid;

            TangoMeta.FStatsManager tangoStatsManager = metaManager.GetStatsManager();
            if (tangoStatsManager == null)
            {
                return false;
            }
            
            TangoMeta.IPlayerStats playerStats = tangoStatsManager.PlayerStatsReadable;

            string mapName = FApp.VisWorld.SimWorld.MapName;
            int mapID = TangoMeta.FMeta.GetMapDBIDFromMapName(mapName);
            // A map name the lookup does not know gives zero or less, and MapDBID then stays null
            // instead of wrapping to a huge uint.
            if (mapID > 0)
            {
                MapDBID = (uint)mapID;
            }

            // Check to see if this is the first time playing the Blitz 1 for this particular
            // player, this is needed because sometimes the FTUE step may be repeated in
            // older maps (e.g. Blitz 1) if a player fails to select a card the first time.
            if (playerStats != null && (!playerStats.GamesPlayed.ContainsKey(mapName) || playerStats.GamesPlayed[mapName] < 1))
            {
                // The map counts as a first playthrough when it has no entry or its count is below
                // 1, so a player on their first game of the map gets true.
                IsFirstPlaythrough = true;
            }
            else
            {
                IsFirstPlaythrough = false;
            }
            
            // Do we care about logging FTUE stuff for this map since they're outdated
            if (!AnalyticsHelper.ShouldLogClientEventForMap(tangoStatsManager, mapName))
            {
                // The event is still dropped here for maps the helper excludes, even though the
                // map fields above were already filled.
                return false;
            }
        }
        
        // The key and type come from the looked-up action, not from the caller's name, so renamed
        // actions still log a stable key.
        ClientActionKey = clientAction.ClientActionKey;
        EventType = clientAction.FTUEStepType;
        return true;
    }

    public override string ToString()
    {
        // A nullable GUID is written as "null" so the log line keeps the same shape when no world
        // was loaded.
        string s = GameStateID.HasValue ? GameStateID.Value.ToString() : "null";
        string type = EventType.ToString();
        string baseStr = base.ToString();
        return $"AnalyticsFactTangoClientFTUEStep - GameStateID = {s}, ClientActionKey = {ClientActionKey}, EventType = {type}, IsFirstPlaythrough = {IsFirstPlaythrough}, {baseStr}";
    }
    #endregion
}
