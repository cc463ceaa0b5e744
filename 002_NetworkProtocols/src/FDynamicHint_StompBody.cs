/*
 * Raises a hint when a friendly hero that can still act is within move range of a KO'd enemy hero.
 * Evaluate skips the scan while the inherited mLastUpdateSimStep equals the current step. It then
 * pairs every KO'd enemy hero with every friendly hero that is not KO'd, not stunned and has
 * action points. Validate only checks that both lists are non-empty and does not test distance.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_StompBody : FDynamicHint
{
    public FDynamicHint_StompBody(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        // Optimization, don't run the check every frame unless sim changes
        if (mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
            return false;

        List<FSimUnit> validStompStaffList = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && !u.IsStunned && u.ActionPoints > 0).ToList();
        List<FSimUnit> validKOList = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsKO).ToList();

        bool pass = false;
        foreach (var body in validKOList)
        {
            foreach (var staff in validStompStaffList)
            {
                // Distance runs from the friendly hero to the body's tile and is compared with
                // that hero's current move range. Example: with range 3, a distance of 3 passes
                // and a distance of 4 does not.
                if (staff.DistanceToTile(body.Position) <= staff.GetMoveRange())
                {
                    pass = true;
                    mDebugLog += "Hero '" + staff.ProtoUnit.Name + "' can move to KO'd hero '" + body.ProtoUnit.Name + "' to stomp the body at step:" + mVisWorld.SimWorld.StepNumber + "\n";
                    // The break leaves only the inner loop, so each reachable body adds its own
                    // log line and the outer scan goes on.
                    break;
                }
            }
        }

        if (!pass)
            return false;

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        List<FSimUnit> validStompStaffList = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && !u.IsStunned && u.ActionPoints > 0).ToList();
        if (validStompStaffList.Count == 0)
        {
            mDebugLog += "Not valid due to no friendly unit that can stomp on enemy body at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }
        List<FSimUnit> validKOList = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsKO).ToList();
        if (validKOList.Count == 0)
        {
            mDebugLog += "Not valid due to no enemy body remains on the board at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }
}
