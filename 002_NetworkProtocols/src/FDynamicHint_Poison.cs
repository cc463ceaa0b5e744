/*
 * Raises a hint during the control player's turn when any of that player's heroes is poisoned, and
 * only for a turn count that differs from mLastUpdateTurn. Validate drops the hint once no hero of
 * the control player is poisoned. Neither check excludes knocked-out heroes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TangoSim;

public class FDynamicHint_Poison : FDynamicHint
{
    public FDynamicHint_Poison(
        string name,
        string clientActionName,
        FVisWorld visWorld,
        bool onlyShowOnce = true,
        bool ignoreHintBandwidthCheck = false,
        FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular )
            : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel) {}

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
        {
            return false;
        }

        // Skips a turn whose count matches mLastUpdateTurn, so the hint can be raised at most once
        // per turn count.
        if (mLastUpdateTurn == mVisWorld.SimWorld.TurnCount)
        {
            return false;
        }

        List<FSimUnit> heroPoisoned = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsPoisoned).ToList();
        if (heroPoisoned.Count <= 0)
        {
            return false;
        }

        mDebugLog += "Player has poisoned hero on beginning of their turn at step:" + mVisWorld.SimWorld.StepNumber + "\n";

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        // Uses the same filter as Evaluate, so the hint stays valid for as long as a poisoned hero
        // would raise it.
        List<FSimUnit> heroPoisoned = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsPoisoned).ToList();
        if (heroPoisoned.Count == 0)
        {
            mDebugLog += "Not valid due to number of poisoned hero = 0 at step:" + mVisWorld.SimWorld.StepNumber + "\n";
            return false;
        }

        return true;
    }
}
