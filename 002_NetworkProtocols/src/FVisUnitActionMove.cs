/*
 * Moves a unit along tile waypoints at its movement speed. On the first update it plays Jog, sped
 * up when the client info asks for speed scaling. Each frame it spends speed times deltaTime
 * across the waypoints, facing the current segment. Once past the last waypoint it sends
 * Event.MoveComplete and ends the action.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Our combat snaps things to tile positions, but this VisAction allows the simulation to set 
/// waypoints the unit will travel between.
/// </summary>
public class FVisUnitActionMove : FVisUnitAction
{
    protected int mCurrentWaypointIndex;
    protected List<Vector3> Waypoints = new List<Vector3>();

    public FVisUnitActionMove(FVisUnit visUnit, IList<FPoint2> tileWaypoints) : base(visUnit)
    {
        foreach (var waypoint in tileWaypoints)
        {
            var position = FApp.VisWorld.GetTileVisualCenterPoint(waypoint);
            Waypoints.Add(position);
        }
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Move: ID=" + ID + ", CurrentWaypointIndex=" + mCurrentWaypointIndex);
    }

    public override bool OnUpdate(float deltaTime)
    {
        if (IsQueuedForRemoval)
        {
            return false;
        }

        var movementSpeed = VisUnit.GetMovementSpeed();
        var adjustedMovementSpeed = movementSpeed * deltaTime;

        float multiSpeed;
        if (VisUnit.ClientInfo != null && VisUnit.ClientInfo.DefaultMovementSpeedScaling)
        {
            // The animation rate follows the speed ratio: a unit twice the default speed jogs at
            // twice game speed.
            multiSpeed = VisUnit.GetMovementSpeed() / FSimProtoUnitClientInfo.DefaultMovementSpeed;
        }
        else
        {
            multiSpeed = 1.0f;
        }

        if (IsFirstUpdate)
        {
            var animName = VisUnit.GetLeftAnimationIfPossible("Jog");
            VisUnit.PlayAnim(animName, FApp.VisWorld.GameSpeed*multiSpeed, ID);
            IsFirstUpdate = false;
        }

        while (adjustedMovementSpeed > 0.0f)
        {
            // An empty waypoint list completes on the first update that has a positive deltaTime.
            if (mCurrentWaypointIndex >= Waypoints.Count)
            {
                VisUnit.VisWorld.NotifyEvent(VisUnit.SimID, "Event.MoveComplete", false, false);
                return false;
            }

            var deltaPosition = Waypoints[mCurrentWaypointIndex] - VisUnit.Position;
            var deltaMagnitude = deltaPosition.magnitude;
			// A zero-length segment skips normalising and facing, then snaps and advances.
			if (deltaMagnitude > Mathf.Epsilon)
            {
				deltaPosition *= (1.0f / deltaMagnitude);
				VisUnit.FaceDirection(deltaPosition, 0.1f);

				if (adjustedMovementSpeed < deltaMagnitude)
				{
					VisUnit.Position += adjustedMovementSpeed * deltaPosition;
					break;
				}
			}

            // The waypoint is reached: snap to it and carry the leftover distance to the next one.
            VisUnit.Position = Waypoints[mCurrentWaypointIndex];
            adjustedMovementSpeed -= deltaMagnitude;
            mCurrentWaypointIndex++;
        }

        return true;
    }
}
