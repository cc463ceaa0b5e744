/*
 * Raises a hint when one of the control player's staff units stops being able to reach a hero
 * through a chain that starts at a world-player unit, after it was earlier found able to. Evaluate
 * runs CheckIfCouldAttackViaEnvObj at most once per sim step. That check finds, for each ready
 * staff, a world-player unit within its damage range, builds a chain from it with FindChainTarget,
 * and notes whether the chain contains a living hero. The dictionary keeps the staffs recorded as
 * able from one call to the next. When a recorded staff drops out, the flag is set and stays set
 * until Clear or NotifyFailedToQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;

public class FDynamicHint_ChainViaEnvObj : FDynamicHint
{
    /// <summary>
    /// CheckIfCouldAttackViaEnvObj only ever sets this to true. Once set, Evaluate keeps passing
    /// this check on each new step until a reset.
    /// </summary>
    protected bool mCouldButNeverChainAttackViaEnvObj = false;
    /// <summary>
    /// Holds only staffs found able to chain to a hero, so every stored value is true.
    /// </summary>
    protected Dictionary<FSimUnit, bool> mStaffCouldAttackViaEnvObjDict = new Dictionary<FSimUnit, bool>();

    public FDynamicHint_ChainViaEnvObj(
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
        
        if (mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
        {
            return false;
        }

        CheckIfCouldAttackViaEnvObj();

        if (!mCouldButNeverChainAttackViaEnvObj)
        {
            return false;
        }

        return true;
    }

    public override void Clear()
    {
        base.Clear();
        mCouldButNeverChainAttackViaEnvObj = false;
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();

        mCouldButNeverChainAttackViaEnvObj = false;
    }

    protected void CheckIfCouldAttackViaEnvObj()
    {
        // Chain starts are taken from the world player's units. With no world player, nothing is
        // checked and the flag is left unchanged.
        FSimPlayer enemyPlayer = mVisWorld.SimWorld.GetWorldPlayer();
        if (enemyPlayer == null)
        {
            return;
        }
        // A staff qualifies only with damage above zero, a chain value of at least two, action
        // points left, and not knocked out, so a staff that spends its action points leaves this
        // set.
        IEnumerable<FSimUnit> staffs = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Staff") && u.GetDamage() > 0 && u.Chain.Value > 1 && u.ActionPoints > 0 && !u.IsKO); 
        IEnumerable<FSimUnit> enemyUnits = enemyPlayer.SearchableUnits.Where(o => o.Hitpoints > 0 );

        List<FSimUnit> couldAttackStaffs = new List<FSimUnit>();
        foreach (FSimUnit staff in staffs)
        {
            int chainMaxTargets = staff.Chain.Value;
            foreach (FSimUnit enemyUnit in enemyUnits)
            {
                // first enemy is directly within attack range

                int d = staff.DistanceToTile(enemyUnit.Position);
                // The first target must lie between the staff's minimum and maximum damage range,
                // both ends inclusive.
                bool dWithinS = staff.GetDamageMinimumRange() <= d && d <= staff.GetDamageMaximumRange();
                if (!dWithinS)
                {
                    continue;
                }
                // try to find chain targets and add it to the list
                List<FSimUnit> chainTargets = new List<FSimUnit>();
                chainTargets.Add(enemyUnit);
                // Chain.Value counts the first target, so a value of 3 allows up to two
                // FindChainTarget calls. The loop stops at the first call that returns false, and
                // the hero scan below reads the list after these calls.
                for (int k = 1; k < chainMaxTargets; k++)
                {
                    if (!mVisWorld.SimWorld.FindChainTarget(staff, chainTargets, staff.ProtoUnit.ChainDistance, staff.ProtoUnit.ChainAngle, false, false ))
                    {
                        break;
                    }
                }

                bool couldAttackHeroViaEnvObject = false;
                string targetName = string.Empty; 

                foreach (FSimUnit potentialTarget in chainTargets) 
                {
                    if (potentialTarget.IsTag("Hero") && potentialTarget.Hitpoints > 0 && !potentialTarget.IsKO)
                    {
                        couldAttackHeroViaEnvObject = true;
                        targetName = potentialTarget.ProtoUnit == null ? string.Empty : potentialTarget.ProtoUnit.Name;
                        break;
                    }
                }

                // A staff is recorded only the first time it is found able; later successes keep
                // the existing entry.
                if (!mStaffCouldAttackViaEnvObjDict.ContainsKey(staff))
                {
                    if (couldAttackHeroViaEnvObject)
                    {
                        mDebugLog += "Hero '" + staff.ProtoUnit.Name + "' can attack '" + targetName + "' via environment object at step:" + mVisWorld.SimWorld.StepNumber + "\n";
                        mStaffCouldAttackViaEnvObjDict[staff] = couldAttackHeroViaEnvObject;                        
                    }
                }

                // The first world-player unit whose chain reaches a hero is enough; the remaining
                // units are not tried for this staff.
                if (couldAttackHeroViaEnvObject)
                {
                    couldAttackStaffs.Add(staff);
                    break;
                }
            }
        }

        // Keys are removed after the scan because a Dictionary cannot be changed while its Keys
        // are being enumerated. A removed staff can be recorded again if it later becomes able.
        List<FSimUnit> outOfUsedKeys = new List<FSimUnit>();
        foreach (FSimUnit staffKey in mStaffCouldAttackViaEnvObjDict.Keys)
        {
            if (!couldAttackStaffs.Contains(staffKey))
            {
                outOfUsedKeys.Add(staffKey);
                mCouldButNeverChainAttackViaEnvObj = true;
            }
        }

        foreach (FSimUnit usedKey in outOfUsedKeys)
        {
            mStaffCouldAttackViaEnvObjDict.Remove(usedKey);
        }
    }
}
