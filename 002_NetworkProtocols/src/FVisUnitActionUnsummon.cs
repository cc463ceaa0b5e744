/*
 * Shrinks a unit away before its death is finished. SetState drives a chain from Unsummon through
 * FadeDelay and FadeOut to FinishUnsummon, and OnUpdate counts down mTimer in the timed states.
 * The first update hides the unit's UI. After a 0.1 s delay, the particles and trails are stopped,
 * a death poof spawns, and the scale falls linearly to zero over 0.1 s before VisUnit.FinishDeath
 * runs.
 */
using TangoMeta;
using System;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

/// <summary>
/// Unsummon: The action for the opposite of a Summon.  This might be done in preparation for deleting a unit.
/// </summary>
public class FVisUnitActionUnsummon : FVisUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        Unsummon,
        FadeDelay,
        FadeOut,
        FinishUnsummon
    }

    protected States mState = States.None;
    protected float mTimer;
    protected FVisUnit mKillingToolUnit;

    /// <summary>
    /// Used for both the delay and the shrink, so the whole unsummon takes about 0.2 s.
    /// </summary>
    const float mUnsummonFadeOutTime = 0.1f;

    public FVisUnitActionUnsummon(FVisUnit visUnit)
        : base(visUnit)
    {
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Unsummon: ID=" + ID + ", State=" + mState);
    }

    protected void SetState(States newState)
    {
        switch (newState)
        {
            case States.Unsummon:
                VisUnit.HideUIElements = true;
                // Returns before recording Unsummon, so after this call mState is FadeDelay.
                SetState(States.FadeDelay);
                return;

            case States.FadeDelay:
                mTimer = mUnsummonFadeOutTime;

                if (mTimer < FMath.Epsilon)
                {
                    SetState(States.FadeOut);
                }

                break;

            case States.FadeOut:

                mTimer = mUnsummonFadeOutTime;

                if (VisUnit.GO != null)
                {
                    VisUnit.GO.StopParticleSystemsAndTrailsRecursive(mTimer);
                }

                FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect( "GenericDeathPoof" );
                if( impactEffect != null )
                {
                    impactEffect.SpawnAtPosition( VisUnit.Position, false );
                }

                break;

            case States.FinishUnsummon:
                VisUnit.FinishDeath();
                break;
        }

        mState = newState;
    }

    public override bool OnUpdate(float deltaTime)
    {
        if (IsFirstUpdate)
        {
            IsFirstUpdate = false;

            SetState(States.Unsummon);
        }

        switch (mState)
        {
            case States.Unsummon:
                return true;

            case States.FadeDelay:
                mTimer -= deltaTime;
                if (mTimer <= 0)
                {
                    SetState(States.FadeOut);
                }
                return true;

            case States.FadeOut:
                mTimer -= deltaTime;

                // t is the remaining fraction of the shrink; for example, 0.05 s left gives a
                // scale of 0.5. It is clamped at 0 once the timer passes zero.
                float t = UnityEngine.Mathf.Clamp(mTimer / mUnsummonFadeOutTime, 0.0f, 1.0f);

                if (VisUnit.GO != null)
                {
                    VisUnit.GO.transform.localScale = new UnityEngine.Vector3(t, t, t);
                }

                if (mTimer > 0)
                {
                    return true;
                }

                // FinishUnsummon has no case in this switch, so the following update returns false
                // and the action ends.
                SetState(States.FinishUnsummon);

                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true in every state; only the Unsummon state moves on to FadeDelay.
    /// </summary>
    public override bool HandleEndTag()
    {
        if (mState == States.Unsummon)
        {
            SetState(States.FadeDelay);
        }

        return true;
    }
}
