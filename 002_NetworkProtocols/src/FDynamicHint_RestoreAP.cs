/*
 * Fires for players at level 5 or lower when at least two of the control player's heroes have
 * their action points at maximum. Evaluate counts only heroes that are not KO'd, while Validate
 * repeats the count before display without that filter.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_RestoreAP : FDynamicHint
{
    public FDynamicHint_RestoreAP(string name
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

        // A null PlayerMeta skips the level check, so the hint can still fire when no level is
        // known.
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel > 5)
        {
            return false;
        }

        // At least two heroes are needed: three heroes at 2/2, 2/2 and 1/2 AP give a count of 2
        // and pass.
        List<FSimUnit> heroesWithFullAP = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.ActionPoints == u.MaximumActionPoints.Value && !u.IsKO).ToList();
        if (heroesWithFullAP.Count < 2)
        {
            return false;
        }

        mDebugLog += "More than 2 heroes on board with full AP restored at step:" + mVisWorld.SimWorld.StepNumber + "\n";
        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        // Unlike in Evaluate, KO'd heroes are counted here as long as their AP equals the maximum.
        List<FSimUnit> heroesWithFullAP = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.ActionPoints == u.MaximumActionPoints.Value).ToList();
        if (heroesWithFullAP.Count < 2)
        {
            mDebugLog += "Not valid due to number of heroes with full AP is less than 2.";
            return false;
        }

        return true;
    }
}
