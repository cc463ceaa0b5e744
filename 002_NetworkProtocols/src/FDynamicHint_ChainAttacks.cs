using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

/// <summary>
/// Tip for one attack that hits two or more units. The data comes from TriggerHint, not from
/// reading the board.
/// </summary>
public class FDynamicHint_ChainAttacks : FDynamicHint
{    
    protected FVisUnit mInitiator;
    protected List<FVisUnit> mVictims;

    public FDynamicHint_ChainAttacks(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {        
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        // Without a trigger there is nothing to report.
        if (mInitiator == null || mVictims == null)
            return false;

        // we currently read the params when hint is triggered. So we will only show hint if hit more than one body
        if (mVictims.Count < 2)
            return false;

        string victimNames = string.Empty;
        string staffName = mInitiator.VisibleName;
        for (int i = 0; i < mVictims.Count; i++)
        {
            FVisUnit v = mVictims[i];
            victimNames += "'" + v.VisibleName + "'";
            if (i != mVictims.Count - 1)
            {
                victimNames += ", ";
            }
        }

        mDebugLog += victimNames + " attacked by staff hero'" + staffName + "' with chain attack at step:" + mVisWorld.SimWorld.StepNumber + "\n";
        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate()) // The default validation checks general rules
        {
            return false;
        }

        // the validating step attaches far future from triggering time, so we should double check the params here
        if (mInitiator == null)
        {
            mDebugLog += "Not valid due to initiator is null at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        // Only null entries are rejected. An empty list passes here.
        foreach (var u in mVictims)
        {
            if (u == null)
            {
                mDebugLog += "Not valid due to one of the victims is null at step:" + mVisWorld.SimWorld.StepNumber;
                return false;
            }
        }
        
        return true;
    }
    
    /*
     *  Behavior for hint triggers:
     *  Show when player targets "knight" with "chain" attack in the same action where "Panda" also lands. Ex: Goldfist Duel, Blue Beam, massive blast, quake.
     */
    public void TriggerHint(FVisUnit initiator, List<FVisUnit> victims)
    {
        mInitiator = initiator;
        mVictims = victims;        
    }

    public override void Clear()
    {
        base.Clear();
        if (mVictims != null)
        {
            mVictims.Clear();
            mVictims = null;
        }
        mInitiator = null;
    }

    public override void NotifyFailedToQueue() // anticipating the board query needs to happen until end of the animation so just keep retry until queued up
    {
        base.NotifyFailedToQueue();
        if (mVictims != null)
        {
            mVictims.Clear();
            mVictims = null;
        }
        mInitiator = null;
    }
}
