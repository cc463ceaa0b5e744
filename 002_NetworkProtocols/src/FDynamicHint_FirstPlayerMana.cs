using TangoSim;
using UnityEngine;

/// <summary>
/// Tells a level-5-or-lower player who moves first that they start with less mana.
/// </summary>
public class FDynamicHint_FirstPlayerMana : FDynamicHint
{
    public FDynamicHint_FirstPlayerMana(string name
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

        if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel > 5)
        {
            return false;
        }

        // Blocks solo games that are not practice games; if PageSolo is null, non-PVP games pass
        // this check.
        if (!mVisWorld.SimWorld.IsPlayerVsPlayerGame() && FApp.HUD.PageSolo != null && !FApp.HUD.PageSolo.IsInPracticeGame )
        {
            return false;//only works on PVP OR solo tutorial games (battle ground games solo tutorial skip this because we need our custom script visual to pop up
        }

        // Turn 1 on the player's own turn means the player took the first turn.
        if (mVisWorld.SimWorld.TurnCount != 1)
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
        {
            return false;
        }

        mDebugLog += "Player goes first, start with less Mana.";
        return true; 
    }
}
