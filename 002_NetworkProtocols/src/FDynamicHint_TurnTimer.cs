/*
 * Fires on a player's first real PvP game when the turn timer is on, at round 0 of the control
 * player's turn. It also requires player stats showing no PvP games played. If there is no meta
 * manager, stats manager or stats, isFirstTimer stays false and the hint never fires.
 */
using TangoSim;
using TangoMeta;
using UnityEngine;

public class FDynamicHint_TurnTimer : FDynamicHint
{
    public FDynamicHint_TurnTimer(string name
        , string clientActionName
        , FVisWorld visWorld
        , bool onlyShowOnce = true
        , bool ignoreHintBandwidthCheck = false
        , FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        if (!mVisWorld.SimWorld.TurnTimerEnabled)
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
        {
            return false;
        }

        if ( !mVisWorld.SimWorld.IsPlayerVsPlayerGame() )
        {
            return false; 
        }

        // Only round 0 qualifies, so the hint can appear only in the opening round.
        if (mVisWorld.SimWorld.RoundCount != 0)
        {
            return false;
        }

        FStatsManager statsManager = FApp.MetaManager == null ? null : FApp.MetaManager.GetStatsManager();
        IPlayerStats stats = statsManager == null ? null : statsManager.PlayerStatsReadable;
        bool isFirstTimer = false;
        if (stats != null)
        {
            // A missing "PVP" entry counts as a first game; an entry of 0 also qualifies, while an
            // entry of 3 does not.
            if (stats.GamesPlayed.ContainsKey("PVP"))
            {
                uint pvpGamesPlayed = (uint)stats.GamesPlayed["PVP"];
                isFirstTimer = pvpGamesPlayed == 0;
            }
            else
            {
                isFirstTimer = true; 
            }
        }

        if ( !isFirstTimer )
        {
            return false; 
        }

        mDebugLog += "First time player plays a real PVP game.";
        return true;
    }
}
