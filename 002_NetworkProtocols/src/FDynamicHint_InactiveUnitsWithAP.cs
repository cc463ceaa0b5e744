/*
 * Raises a hint when the controlling player stays idle for 30 seconds on their own turn while at
 * least one living hero still has action points. Evaluate adds frame time to mInactiveTime only
 * while the inherited mLastUpdateSimStep still equals the current sim step, such a hero exists and
 * no "InactiveSummonCard" hint is queued. Any miss resets the timer to zero. Validate checks the
 * same conditions again before the hint is shown, and Clear zeroes the timer.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_InactiveUnitsWithAP : FDynamicHint
{
    protected float mInactiveTime;

    public FDynamicHint_InactiveUnitsWithAP(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {
    }

    /// <summary>
    /// True only when the page vis world exists and its queued hints include one named
    /// "InactiveSummonCard". It both pauses this timer and fails validation, so this hint stays out
    /// while that one waits.
    /// </summary>
    protected bool mInactiveWithSummonableCardsHintAlreadyQueued // common condition to disable while the other card summon hint in progress            
    {
        get
        {
            if (mVisWorld.PageVisWorld == null)
                return false;

            if (mVisWorld.PageVisWorld.QueuedHints.Find(h => { return h.Name == "InactiveSummonCard"; }) == null)
                return false;

            return true;
        }
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
            return false;

        // A hero qualifies only if it is tagged Hero, is not KO'd and has ActionPoints above zero,
        // so a KO'd hero with points left does not count.
        List<FSimUnit> unitsWithAps = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && u.ActionPoints > 0).ToList();

        // effective condition for this hint
        if (mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber && unitsWithAps.Count > 0  && !mInactiveWithSummonableCardsHintAlreadyQueued)        
            mInactiveTime += Time.deltaTime;
        else
            mInactiveTime = 0f;

        // Example: if Evaluate runs once per frame at 60 frames per second, about 1800 unbroken
        // qualifying calls reach 30, and one failing call restarts the count from zero.
        if (mInactiveTime < 30f)
            return false;

        mDebugLog += "Player has been inactive for 30 seconds with alive heroes with AP on board at step:" + mVisWorld.SimWorld.StepNumber + "\n";

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate()) // The default validation checks general rules
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
        {
            mDebugLog += "Not valid due to not control player's turn at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        if (mInactiveWithSummonableCardsHintAlreadyQueued)
        {
            mDebugLog += "Not valid due to hint of summonable cards is in queue at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        List<FSimUnit> heroesWithAps = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && u.ActionPoints > 0).ToList();

        if (heroesWithAps.Count == 0)
        {
            mDebugLog += "Not valid due to number of alive heroes with APs is 0 at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        // This is the same step test that resets the timer in Evaluate.
        if (mLastUpdateSimStep != mVisWorld.SimWorld.StepNumber)
        {
            mDebugLog += "Not valid due to simStep changes at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }

    public override void Clear()
    {
        base.Clear();

        mInactiveTime = 0f;
    }
}
