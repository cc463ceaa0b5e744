/*
 * Flies a projectile unit to its target, holds, then hides it and queues it for removal. Start
 * places the projectile above and beside the target, derives the flight time from horizontal
 * distance and ProjectileSpeed, and sets a constant velocity. OnUpdate advances Move by elapsed
 * time; entering Hold applies the damage and waits HoldTime, and Finish hides the body but keeps
 * trails so they fade. mTime and mFlightTime are reused by Hold as its own timer and duration.
 */
using UnityEngine;

public class FVisUnitActionMeteor : FVisUnitAction
{
    public enum States
    {
        None,
        Move,
        Hold,
        Finish,
    }

    /// <summary>
    /// Static tuning shared by every meteor: horizontal units per second and seconds spent in Hold.
    /// </summary>
    public static float ProjectileSpeed = 1.6f;
    public static float HoldTime = 0.5f;


    protected FVisUnit mTarget;

    protected States mState = States.None;

    protected Vector3 mStart = Vector3.zero;
    protected Vector3 mGoal = Vector3.zero;
    protected float mFlightTime;
    protected Vector3 mInitialVelocity;
    protected float mTime;
    protected int mDamage = -1;
    /// <summary>
    /// When false, no damage is applied at all on reaching Hold.
    /// </summary>
    protected bool mShowDamage = true;
    protected int mPierce;

    public FVisUnitActionMeteor(FVisUnit visUnit, FVisUnit targetUnit, int damage, bool showDamage, int pierce) : base(visUnit)
    {
        mTarget = targetUnit;
        mDamage = damage;
        mShowDamage = showDamage;
        mPierce = pierce;
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Meteor: ID=" + ID + ", State=" + mState);
    }

    public void SetState(States newState)
    {
        switch (newState)
        {
            case States.Move:
                {

                }
                break;

            case States.Hold:
                {
                    mTime = 0.0f;
                    // Reuses mFlightTime as the hold duration, so Hold ends after HoldTime
                    // seconds.
                    mFlightTime = HoldTime;

                    if (mTarget!=null && mShowDamage)
                    {
                        var actionDamage = mTarget.TakeDamage(mDamage, mDamage, true, true, mPierce, true);
                        // The damage action is registered against this action's LinkedCommand.
                        FVisUnitActionHelpers.RegisterCommand(actionDamage, LinkedCommand);
                    }
                }
                break;

            case States.Finish:
                {
                    var go = VisUnit.GO;
                    if (go != null)
                    {
                        go.transform.position = VisUnit.Position;
                        var fadeOut = go.AddComponent<FFadeLifespan>();

                        var renderers = go.GetComponentsInChildren<Renderer>();
                        if (renderers != null)
                        {
                            for (int i = 0; i < renderers.Length; ++i)
                            {
                                var renderer = renderers[i];
                                // Trail renderers stay enabled so the trail can fade under
                                // FFadeLifespan while the body is hidden.
                                if (renderer is TrailRenderer)
                                {
                                    continue;
                                }
                                renderer.enabled = false;
                            }
                        }

                        fadeOut.FadeDelay = 0.0f;
                        fadeOut.FadeTime = 3.0f;
                        fadeOut.Linger = 5.0f;
                    }

                    FApp.VisWorld.QueueVisUnitForRemoval(VisUnit);
                }
                break;
        }

        mState = newState;
    }

    // Return false to kill action
    protected bool Start(FVisUnit target)
    {
        if (target == null)
        {
            return false;
        }

        // Position at the target with an arc, and pointed forward.
        VisUnit.Position = new Vector3(target.Position.x + 1, target.Position.y + 5, target.Position.z + 1);
        VisUnit.FacePosition(target.Position, 0.2f);

        mTarget = target;
        mStart = VisUnit.Position;
        mGoal = target.Position;

        // If the target is right on top of us, don't do anything.
        if (target != null)
        {
            mGoal = target.Position;

            var deltaPosition = target.Position - mStart;
            deltaPosition.y = 0;

            // Only horizontal distance counts; with the fixed offset it is about 1.414, so flight
            // time is 1.414 / 1.6 ≈ 0.884 s.
            if (deltaPosition.magnitude < 0.5f)
            {
                SetState(States.Finish);
                return true;
            }
        }

        var goalDelta = mGoal - mStart;
        goalDelta.y = 0;
        var dist = goalDelta.magnitude;
        mFlightTime = dist / ProjectileSpeed;

        // Don't go if we either have 0 travel time, or are travelling directly straight down.
        if (mFlightTime < 0.001f)
        {
            SetState(States.Finish);
            return true;
        }

        // A straight line at constant velocity, with no gravity: in the example the y velocity is
        // -5 / 0.884 ≈ -5.66 per second.
        float xVelocity = (mGoal.x - mStart.x) / mFlightTime;
        float yVelocity = (mGoal.y - mStart.y) / mFlightTime;
        float zVelocity = (mGoal.z - mStart.z) / mFlightTime;
        mInitialVelocity = new Vector3(xVelocity, yVelocity, zVelocity);

        mTime = 0.0f;
        SetState(States.Move);

        FGameObjectExtensions.SetLayerRecursive(VisUnit.GO, FApp.VisWorld.InfrontOfUICameraLayerID);

        return true;
    }

    public override bool OnUpdate(float deltaTime)
    {
        if (IsFirstUpdate)
        {
            Start(mTarget);
            IsFirstUpdate = false;
        }

        switch (mState)
        {
            case States.Move:
                {
                    mTime += deltaTime;

                    // need to make sure we snap to goal time before or own internal forces make the
                    // visual move pass the goal

                    if (mTime > mFlightTime)
                    {
                        // Clamping keeps the computed position from overshooting the goal on a
                        // long frame.
                        mTime = mFlightTime;
                    }
                    var distance = new Vector3(mTime * mInitialVelocity.x, mTime * mInitialVelocity.y, mTime * mInitialVelocity.z);
                    var newPosition = distance + mStart;
                    var delta = newPosition - VisUnit.Position;

                    var m = delta.magnitude;
                    // No remaining movement means the goal is reached, so it switches to Hold.
                    if (m <= FMath.Epsilon)
                    {
                        SetState(States.Hold);
                        return true;
                    }
                    var direction = (1 / m) * delta;

                    VisUnit.Forward = direction;
                    if (mTime >= mFlightTime)
                    {
                        VisUnit.Position = mGoal;

                        SetState(States.Hold);
                        return true;
                    }

                    if (mState != States.Finish)
                    {
                        VisUnit.Position = newPosition;
                    }
                }
                break;

            case States.Hold:
                {
                    mTime += deltaTime;
                    if (mTime > mFlightTime)
                    {
                        SetState(States.Finish);
                        return true;
                    }
                }
                break;

            // Finish does nothing, and OnUpdate keeps returning true.
            case States.Finish:
                {

                }
                break;

            default: break;
        }

        return true;
    }
}
