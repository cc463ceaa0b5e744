/*
 * Flies a visual projectile from an owner unit's launch bone, or the owner's position, to a point
 * on the target along a closed-form ballistic or straight path, then hides it and queues it for
 * removal. The constructor runs one update at once, which calls Start to compute the flight time,
 * initial velocity and gravity, and advances the projectile by the pre-update time. OnUpdate then
 * steps through Move, PreFinish and Finish. Entering Finish sends the landing events to the owner
 * and leaves the GameObject to a fade component.
 */
using TangoMeta;
using UnityEngine;

public class FVisUnitActionProjectile : FVisUnitAction
{
    /// <summary>
    /// Shared by all projectiles and read in Start: true gives the parabolic arc, false gives a
    /// straight line with zero gravity.
    /// </summary>
    public static bool ProjectileArcs = true;
    protected FVisUnit mOwnerUnit;
    protected string mLaunchBone;
    protected FVisUnit mTarget;
    protected FVisUnitActionProjectile.States mState = FVisUnitActionProjectile.States.None;
    protected float mMaxHeight = 0;
    protected float mFlightTime = 0;
    protected Vector3 mInitialVelocity = Vector3.zero;
    protected float mTime = 0;
    protected float mGravity;
    public string OnLandedEvent;
    public bool mEventSent = false;

    protected Vector3 mStart = UnityEngine.Vector3.zero;
    protected Vector3 mGoal = UnityEngine.Vector3.zero;
    protected float mSpeed = 3.0f;
    protected float mParabolicHeight = 1.25f;

    /// <summary>
    /// Seconds the projectile is advanced at construction; the constructor clamps it to at least
    /// 0.001.
    /// </summary>
    protected float mProjectilePreUpdate = 0.1f;

    public FVisUnitActionProjectile(FVisUnit visUnit, FVisUnit ownerUnit, string launchBone, FVisUnit targetUnit, float speed, float parabolicHeight, float projectilePreUpdate)
        : base(visUnit)
    {
        mOwnerUnit = ownerUnit;
        mLaunchBone = launchBone;
        mTarget = targetUnit;
        mSpeed = speed;
        mParabolicHeight = parabolicHeight;
        mEventSent = false;
        mProjectilePreUpdate = System.Math.Max(0.001f, projectilePreUpdate);

        // When IsFirstUpdate is set, this runs Start to build the trajectory and then moves the
        // projectile mProjectilePreUpdate seconds along it before its first regular frame.
        OnUpdate(mProjectilePreUpdate);
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Projectile: ID=" + ID + ", State=" + mState);
    }

    public void SetState(FVisUnitActionProjectile.States newState)
    {
        // Only entering Finish does work here; Move and PreFinish just record the state.
        switch (newState)
        {
            case FVisUnitActionProjectile.States.Move:
                break;

            case FVisUnitActionProjectile.States.PreFinish:
                break;

            case FVisUnitActionProjectile.States.Finish:

				// Send an event to the sim that we have landed.
				
                RaiseProjectileLandedEvent();
				
				GameObject projGO = VisUnit.GO;

                if (projGO != null)
                {
					// adjust projectile position a final time to deal with deltaTime variations
					projGO.transform.position = VisUnit.Position;

                    // Zero delay and fade time with a 5 second linger keep the object around while
                    // its trails play out, after the visible mesh is hidden below.
                    FFadeLifespan fade = projGO.AddComponent<FFadeLifespan>();

                    Renderer[] renderers = projGO.GetComponentsInChildren<Renderer>();
                    if (renderers != null)
                    {
                        // Trail and particle renderers stay enabled so they can finish; every
                        // other renderer is hidden at the landing point.
                        for (int i = 0; i < renderers.Length; ++i)
                        {
                            Renderer renderer = renderers[i];

                            if (renderer is TrailRenderer)
                            {
                                continue;
                            }
                            
                            if (renderer is ParticleSystemRenderer)
                            {
                                continue;
                            }
                            
                            renderer.enabled = false;
                        }
                    }

                    MeltaRa.Effects.Trails.SmoothTrail smoothTrail = projGO.GetComponentInChildren<MeltaRa.Effects.Trails.SmoothTrail>();

                    if (smoothTrail != null)
                    {
                        float trailTime = smoothTrail.TrailData.Lifetime;
                        smoothTrail.gameObject.FadeLifespan(0, trailTime, 0.1f, true, null, null);
                    }

                    fade.FadeDelay = 0;
                    fade.FadeTime = 0;
                    fade.Linger = 5; // keep the trailRenderer for its life (must be longer than MeltaRa.Effects.Trails.SmoothTrail's Lifetime)
                    // GO is cleared after the fade component is attached, so the GameObject is no
                    // longer reached through this vis unit, which is queued for removal next.
                    VisUnit.GO = null;
                }

                FApp.VisWorld.QueueVisUnitForRemoval(VisUnit);

                break;
        }

        mState = newState;
    }

	private void RaiseProjectileLandedEvent()
	{
		// Only do this event once per projectile (the projectile is subject to update-rate anomalies)
		if(mOwnerUnit != null && !mEventSent)
		{
			mEventSent = true;
			// Both events go to the owner's SimID: the generic one always, and OnLandedEvent only
			// when FCoreUtil.Valid accepts it.
			FApp.VisWorld.NotifyEvent(mOwnerUnit.SimID, "ProjectileLanded");
			
		    if(FCoreUtil.Valid(OnLandedEvent))
			{
				FApp.VisWorld.NotifyEvent(mOwnerUnit.SimID, OnLandedEvent);
			}
		}
	}

    /// <summary>
    /// Returns false and leaves mState at None when the owner or target is null. Otherwise it
    /// places the projectile, computes the trajectory and enters Move, or enters Finish at once
    /// when there is no horizontal distance.
    /// </summary>
    protected bool Start(FVisUnit ownerUnit, FVisUnit target)
    {
        if (ownerUnit == null || target == null)
        {
            return false;
        }

        //start mStart at the launch bone if need be
        Transform fireBone = ownerUnit.FindBoneRecursive(mLaunchBone);
        if (fireBone != null)
        {
            VisUnit.Position = fireBone.position;
        }
        else
        {
            VisUnit.Position = ownerUnit.Position;
        }

        //orient user to face target
        VisUnit.FacePositionInstant(target.Position);

		// Always make sure we reset the particle system startTimes.
		if (VisUnit.GO != null)
		{
			VisUnit.GO.ResetParticleSystemsAndTrailsRecursive(false);
		}

        mTarget = target;

        mStart = VisUnit.Position;
        mGoal = target.Position;

        if (target != null)
        {
            bool hasTargetAnchorPoint = false;
            // The goal is the target's anchor point for this source, or 0.5 above the target's
            // position when it has none.
            mGoal = target.GetTargetPointForSource(ownerUnit, out hasTargetAnchorPoint);

            if (!hasTargetAnchorPoint)
            {
                //give it default position
                mGoal = target.Position;
                mGoal.y += 0.5f;
            }

            Vector3 dir = target.Position - mStart;
            dir.y = 0;
        }

        // The apex is parabolicHeight above the launch point but never below the start or the
        // goal, so the product under the square root in the arc formula is never negative.
        mMaxHeight = VisUnit.Position.y + mParabolicHeight;

        if (mMaxHeight < mGoal.y)
        {
            mMaxHeight = mGoal.y;
        }

        if (mMaxHeight < mStart.y)
        {
            mMaxHeight = mStart.y;
        }

        Vector3 goalDelta = mGoal - mStart;
        goalDelta.y = 0;

        float dist = goalDelta.magnitude;
		// Flight time uses horizontal distance only, so speed is ground speed; for example, 6
		// units at speed 3 gives 2 seconds.
		mFlightTime = dist / mSpeed;

        // A goal straight above or below the start finishes immediately: the landing event fires
        // and the unit is queued for removal.
        if (mFlightTime < 0.001f)
        {
            SetState(States.Finish);

            return true;
        }

        float vx = (mGoal.x - mStart.x) / mFlightTime;

        float vy;

        if (ProjectileArcs)
        {
            // Chooses vy so that the arc peaks at mMaxHeight and comes down at the goal height at
            // mFlightTime. For example, with start and goal at y 0, an apex of 1.25 and a time of
            // 2, vy = 2*(1.25+1.25)/2 = 2.5.
            vy = 2.0f * (Mathf.Sqrt((mMaxHeight - mGoal.y) * (mMaxHeight - mStart.y)) + mMaxHeight - mStart.y) / mFlightTime;
        }
        else
        {
            vy = (mGoal.y - mStart.y) / mFlightTime;
        }

        float vz = (mGoal.z - mStart.z) / mFlightTime;

        mInitialVelocity = new Vector3(vx, vy, vz);

        if (ProjectileArcs)
        {
            float yDelta = mMaxHeight - mStart.y;

            if (yDelta > 0.001f)
            {
                // Apex height is vy squared over 2g, so g = 0.5*vy*vy/yDelta. In the example this
                // is 0.5*6.25/1.25 = 2.5, which peaks at t=1 and returns to y 0 at t=2.
                mGravity = 0.5f * vy * vy / yDelta;
            }
            else
            {
                // With the apex at the start height, vy is 0, so this gravity alone drops the
                // projectile from start.y to goal.y over the flight time.
                mGravity = 2.0f * (mStart.y - mGoal.y) / (mFlightTime * mFlightTime);
            }
        }
        else
        {
            mGravity = 0.0f;
        }

        mTime = 0.0f;

        SetState(States.Move);

        return true;
    }

    /// <summary>
    /// Returns true while the projectile is alive, and false only once Finish has been entered on
    /// an earlier update.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        if (IsFirstUpdate)
        {
			Start(mOwnerUnit, mTarget);

			IsFirstUpdate = false;
        }

        switch (mState)
        {
            case FVisUnitActionProjectile.States.Move:
                {
                    mTime += deltaTime;

                    if (mTime > mFlightTime)
                    {
                        // limit it, we will handle this next update (or the below update below that check for completion)
                        mTime = mFlightTime;
                    }

                    // Position is computed in closed form from mTime rather than integrated, so
                    // uneven frame times do not make the path drift.
                    Vector3 delta = new Vector3(mTime * mInitialVelocity.x, mTime * mInitialVelocity.y - 0.5f * mGravity * mTime * mTime, mTime * mInitialVelocity.z);

                    Vector3 position = delta + mStart;
					
                    Vector3 direction = position - VisUnit.Position;
                    float magnitude = direction.magnitude;
                    // A stationary frame never reassigns Forward from a zero-length vector; it
                    // finishes only once the flight time has been reached.
                    if (magnitude <= FMath.Epsilon)
                    {
                        //there is no movement, just end update, any frame after this should remove us
                        if (mTime >= mFlightTime)
                        {
                            SetState(States.PreFinish);
                        }
                        return true;
                    }


                    Vector3 normalizedDirection = (1.0f / magnitude) * direction;
                    

                    // Forward follows the chord between frames, so the projectile tilts along the
                    // arc.
                    VisUnit.Forward = normalizedDirection;


                    // The landing frame snaps to mGoal. Finish (events, fade, removal) follows on
                    // the next update via PreFinish, and the update after that returns false.
                    if (mTime >= mFlightTime)
                    {
                        VisUnit.Position = mGoal;
                        SetState(States.PreFinish);
                        return true;
                    }

                    //double check that we have not changed to the finish state
                    if ((mState != FVisUnitActionProjectile.States.Finish) && (mState != FVisUnitActionProjectile.States.PreFinish))
                    {
                        VisUnit.Position = position;
                    }
                }
                break;

            //Need a prefinish so that the visual/sound events happen even though we never update the projectile position to the last position in the
            //error frame range.
            case FVisUnitActionProjectile.States.PreFinish:
                {
                    SetState(States.Finish);
                }
                return true;

            case FVisUnitActionProjectile.States.Finish:
                return false;
        }

        return true;
    }

    public enum States
    {
        None,
        Move,
        PreFinish,
        Finish
    }
}
