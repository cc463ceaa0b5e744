/*
 * Raises a hint during the control player's turn when any of that player's heroes with maximum
 * armor above zero is poisoned, and only for a turn count that differs from mLastUpdateTurn.
 * Validate keeps the hint only while such a hero exists. Neither check excludes knocked-out
 * heroes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TangoSim;

public class FDynamicHint_PoisonArmor : FDynamicHint
{
    public FDynamicHint_PoisonArmor(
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

        if (mLastUpdateTurn == mVisWorld.SimWorld.TurnCount)
        {
            return false;
        }

        // Requires a nonzero maximum armor rather than current armor, so a poisoned hero whose
        // armor is fully gone still counts.
        List<FSimUnit> heroPoisonedWithArmor = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsPoisoned && u.MaximumArmor.Value > 0).ToList();
        if (heroPoisonedWithArmor.Count <= 0)
        {
            return false;
        }

        mDebugLog += "Player has poisoned armor hero on beginning of their turn at step:" + mVisWorld.SimWorld.StepNumber + "\n";

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        // Uses the same filter as Evaluate, so the hint stays valid for as long as a poisoned
        // armored hero would raise it.
        List<FSimUnit> heroPoisonedWithArmor = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsPoisoned && u.MaximumArmor.Value > 0).ToList();
        if (heroPoisonedWithArmor.Count == 0)
        {
            mDebugLog += "Not valid due to number of poisoned armor hero = 0 at step:" + mVisWorld.SimWorld.StepNumber + "\n";
            return false;
        }

        return true;
    }
}
