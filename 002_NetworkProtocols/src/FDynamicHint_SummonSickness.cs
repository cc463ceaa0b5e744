/*
 * Records, through TriggerHint, the unit the player tried to move without action points, and fires
 * only if that unit is one of the control player's heroes summoned in the current round. Evaluate
 * looks the recorded unit up among heroes whose CreatedRoundNumber equals RoundCount. A unit
 * recorded in an earlier round therefore stays stored but makes Evaluate return false. Validate
 * only requires a recorded unit. Clear and NotifyFailedToQueue forget it.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_SummonSickness : FDynamicHint
{
    protected FSimUnit mUnitWithNoAP = null;   
    
    public FDynamicHint_SummonSickness(string name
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

        if (mUnitWithNoAP == null)
        {
            return false;
        }

        // With RoundCount 3, a hero created in round 3 qualifies and one created in round 2 does
        // not.
        List<FSimUnit> heroesSummonedAtCurrentRound = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.CreatedRoundNumber == mVisWorld.SimWorld.RoundCount).ToList();
        bool isValidHero = false;
        foreach (FSimUnit hero in heroesSummonedAtCurrentRound)
        {
            // Matches only the exact unit stored by TriggerHint.
            if (hero == mUnitWithNoAP)
            {
                isValidHero = true;
                break;
            }
        }
        // The stored unit is not dropped here, so it keeps being checked on later steps until
        // Clear or NotifyFailedToQueue.
        if (!isValidHero)
        {
            return false;
        }

        mDebugLog += "Player tried to move hero '" + mUnitWithNoAP.ProtoUnit.Name + "' which has no AP and was summoned at this round at step:" + mVisWorld.SimWorld.StepNumber + "\n";
        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        if (mUnitWithNoAP == null)
        {
            mDebugLog += "Not valid due to unit with no AP is null.";
            return false;
        }

        return true;
    }
    
    public bool TriggerHint (FVisUnit unit)
    {
        // A null vis unit or a missing SimUnit leaves any earlier recorded unit untouched.
        if (unit != null && unit.SimUnit != null)
        {
            mUnitWithNoAP = unit.SimUnit;
            return true;
        }
        else
        {
            mDebugLog += "Failed at set unit with no AP";
            return false; 
        }
    }

    public override void Clear()
    {
        base.Clear();
        mUnitWithNoAP = null;
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mUnitWithNoAP = null;
    }
}
