using System;

using TangoMeta;

public class AnalyticsFactTangoClientDynamicHint : AnalyticsBaseTangoClientEvent
{
    #region Constructors

    public AnalyticsFactTangoClientDynamicHint()
    {
    }    
    #endregion

    #region Properties

    public Guid? GameStateID { get; set; }

    public string ClientActionKey { get; set; }

    public bool IsFirstPlaythrough { get; set; }

    public uint? MapDBID { get; set; }
    #endregion

    #region Fill Data

    /// <summary>
    /// Returns false if the manager, stats manager or action is missing, or if the category is not
    /// DynamicHint. It also returns false once this player has counted the action at least once.
    /// Each hint panel therefore yields at most one fact.
    /// </summary>
    public bool FillData(
        FMetaManager metaManager,
        string clientActionName
        )
    {
        if (metaManager == null)
        {
            return false;
        }

        if (!base.FillData(metaManager))
        {
            return false;
        }

        FStatsManager statsManager = metaManager.GetStatsManager();
        if (statsManager == null)
        {
            return false;
        }

        FClientAction clientAction =
            FMeta.ClientAnalyticsManager.GetClientActionFromName(clientActionName);
        if (clientAction == null)
        {
            return false;
        }

        // We only want to send dynamic hint viewed events.
        if (clientAction.Category != FClientActionCategory.DynamicHint)
        {
            return false;
        }

        // When playerStats is null, the once-only check is skipped and the fact may still be sent.
        IPlayerStats playerStats = statsManager.PlayerStatsReadable;
        // Panels only trigger once each, so check if any of these have been triggered yet
        if ((playerStats != null) &&
            playerStats.ClientActionCount.ContainsKey(clientAction.ClientActionKey) &&
            (playerStats.ClientActionCount[clientAction.ClientActionKey] >= 1))
        {
            // Don't send them another fact for this panel
            return false;
        }

        // These are reset before the world check, so a reused object never keeps game values from
        // an earlier fill.
        GameStateID = null;
        IsFirstPlaythrough = false;
        MapDBID = null;

        // Logging a tip my mean that we're in the middle of a game.
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            // The game ID and map are recorded only while a sim world exists. Outside a game, they
            // stay null and IsFirstPlaythrough stays false.
            GameStateID = FApp.VisWorld.SimWorld.GameGuid;

            String MapName = FApp.VisWorld.SimWorld.MapName;
            int foundMapDBID = FMeta.GetMapDBIDFromMapName(MapName);
            // A lookup result of zero or less is treated as not found, and MapDBID stays null.
            if (foundMapDBID > 0)
            {
                MapDBID = (uint)foundMapDBID;
            }

            // Are we in the middle of a first playthrough?
            if ((playerStats != null) &&
                (!playerStats.GamesPlayed.ContainsKey(MapName) ||
                (playerStats.GamesPlayed[MapName] < 1)))
            {
                IsFirstPlaythrough = true;
            }
        }

        // All checks have passed: so we can give out param and tips to the user
        ClientActionKey = clientAction.ClientActionKey;
        return true;
    }

    #endregion

    public override string ToString()
    {
        return base.ToString();
    }
}
