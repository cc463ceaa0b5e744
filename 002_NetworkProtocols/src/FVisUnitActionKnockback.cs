/*
 * Slides a unit along a path of tile centres at three times its movement speed while playing the
 * hurt idle. Each frame spends a distance budget of speed times deltaTime, snapping through
 * waypoints it reaches and carrying the leftover to the next. The action ends once the index
 * passes the last waypoint.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FVisUnitActionKnockback : FVisUnitAction
{
    protected int mCurrentWaypointIndex;
    protected List<Vector3> Waypoints = new List<Vector3>();

    public FVisUnitActionKnockback(FVisUnit visUnit, IList<FPoint2> tileWaypoints) : base(visUnit)
    {
        foreach (var waypoint in tileWaypoints)
        {
            var position = FApp.VisWorld.GetTileVisualCenterPoint(waypoint);
            Waypoints.Add(position);
        }
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Knockback: CurrentWaypointIndex=" + mCurrentWaypointIndex);
    }

    public override bool OnUpdate(float deltaTime)
    {
        if (IsQueuedForRemoval)
        {
            return false;
        }

        if (IsFirstUpdate)
        {
            var animName = VisUnit.GetLeftAnimationIfPossible("IdleHurt", true);
            VisUnit.PlayAnim(animName, FApp.VisWorld.GameSpeed, ID);
            IsFirstUpdate = false;
        }

        // For example, speed 2 and deltaTime 0.05 give 6 × 0.05 = 0.3 units of travel this frame.
        var movementSpeed = VisUnit.GetMovementSpeed() * 3.0f;
        var adjustedMovementSpeed = movementSpeed * deltaTime;

        while (adjustedMovementSpeed > 0.0f)
        {
            if (mCurrentWaypointIndex >= Waypoints.Count)
            {
                return false;
            }

            var deltaPosition = Waypoints[mCurrentWaypointIndex] - VisUnit.Position;
            var deltaMagnitude = deltaPosition.magnitude;
            deltaPosition *= (1.0f / deltaMagnitude);
            if (adjustedMovementSpeed < deltaMagnitude)
            {
                VisUnit.Position += adjustedMovementSpeed * deltaPosition;
                break;
            }

            // The waypoint is reached: snap to it and spend the rest of the budget on the next
            // one.
            VisUnit.Position = Waypoints[mCurrentWaypointIndex];
            adjustedMovementSpeed -= deltaMagnitude;
            mCurrentWaypointIndex++;
        }

        return true;
    }
}
