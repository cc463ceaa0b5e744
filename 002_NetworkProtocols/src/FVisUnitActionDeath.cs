/*
 * Runs a unit's death as a small timed state machine: play a death animation, wait briefly, shrink
 * the model away while stopping its particles and spawning a death or execute effect, then finish
 * the unit's death. Knocked-out units skip the animation and go straight to the fade-out. SetState
 * performs each state's entry work, and OnUpdate advances the timers. The animation's loop or end
 * tag moves Death on to FadeDelay, and a watchdog forces completion when no tag arrives.
 */
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

/// <summary>
/// All of our unit deaths happen through this action.  A death is a death is a death...
/// thus no subclassing of this class.
/// </summary>
public class FVisUnitActionDeath : FVisUnitAction
{
    [SaveEnum]
    public enum States
    {
        None,
        Death,
		FadeDelay,
        FadeOut,
        FinishDeath
    }
    
    protected States mState;
    protected float mTimer;
    protected FVisUnit mKillingToolUnit;
    protected bool mUnitIsKO;
    protected bool mIsExecute;
    /// <summary>
    /// Always replaced by the constructor argument.
    /// </summary>
    protected string mAnimationName = "Death";

    public int FlyoffDamage
    {
        get;
        set;
    }

    /// <summary>
    /// Seconds the Death state may last before completion is forced, counted down only in that
    /// state.
    /// </summary>
    public float WatchDog = 4.0f;

    public FVisUnitActionDeath(FVisUnit visUnit, bool unitIsKO, bool isExecute, string animationName) : base(visUnit)
    {
        mAnimationName = animationName;
        FlyoffDamage = 0;
        mUnitIsKO = unitIsKO;
        mIsExecute = isExecute;
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Death: ID=" + ID + ", UnitIsKO=" + mUnitIsKO + ", State=" + mState);
    }

    /// <summary>
    /// Runs the entry work for the new state and then records it. States may chain directly, so one
    /// call can pass through several states.
    /// </summary>
    protected void SetState(States newState)
    {
        switch (newState)
        {
            case States.Death:
                {
                    VisUnit.HideUIElements = true;

                    string animationName = VisUnit.GetLeftAnimationIfPossible (mAnimationName, true);
                    // When the unit lacks the animation or it fails to play, the fade delay starts
                    // right away instead.
                    if (!VisUnit.HasAnimation (animationName) || !VisUnit.PlayAnim(animationName, FApp.VisWorld.GameSpeed * FVisWorld.cSpeedUpFactor, ID, true, -1f))
                    {
                        SetState(States.FadeDelay);
                        // The return keeps the state chosen by the nested call from being
                        // overwritten with Death.
                        return;
                    }
                }

                break;

            case States.FadeDelay:
                VisUnit.VisWorld.NotifyEvent(VisUnit.SimID, "Event.DeathStartFadeDelay");
                VisUnit.VisWorld.NotifyEvent(VisUnit.SimID, "Event.DeathOrKO");
                mTimer = 0.1f;
                if (mTimer < FMath.Epsilon)
                {
                    // Instant fade out.
                    SetState(States.FadeOut);
                }
                break;
            case States.FadeOut:
                // The fade lasts 0.1 seconds; particles and trails are told to stop over the same
                // time.
                mTimer = 0.100f;
                if (VisUnit.GO != null)
                {
                    VisUnit.GO.StopParticleSystemsAndTrailsRecursive(mTimer);
                }

                // Spawn death effect after stopping particle systems so that the additional effect(s) are not stopped.
                if (VisUnit.ClientInfo != null)
                {
                    // The execute effect is used only for a real death, not a knockout, and only
                    // when one is defined; otherwise the death effect is used if one is named.
                    if (mIsExecute && !mUnitIsKO && !string.IsNullOrEmpty(VisUnit.ClientInfo.ExecuteFX))
                    {
                        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect (VisUnit.ClientInfo.ExecuteFX);
                        if (impactEffect != null)
                        {
                            impactEffect.SpawnOnTarget (null, VisUnit);
                        }
                    }
                    else if (!string.IsNullOrEmpty(VisUnit.ClientInfo.DeathFX))
                    {
                        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(VisUnit.ClientInfo.DeathFX);
                        if (impactEffect != null)
                        {
                            impactEffect.SpawnOnTarget(null, VisUnit);
                        }
                    }
                }
                break;

            case States.FinishDeath:
                // The command step is notified before the unit's own death finishes.
                ActionFinished();
                VisUnit.FinishDeath();
                break;
        }
        mState = newState;
    }

    public override bool OnUpdate(float deltaTime)
    {
        // True only during the first update, so the watchdog cannot force completion in the frame
        // the death starts.
        bool watchdogTimerStarted = IsFirstUpdate;

        if (IsFirstUpdate)
        {
            // Knockouts detach skinned attachments and skip the flyoff and the death animation.
            if (mUnitIsKO)
            {
                VisUnit.DetachSkinnedAttachments();
                SetState(States.FadeOut);
            }
            else
            {
                if (FlyoffDamage > 0)
                {
                    VisUnit.FlyoffDamage(FlyoffDamage);
                }
                
                if (VisUnit.IsTag("Crystal") && VisUnit.PlayerID == FApp.VisWorld.ControlPlayerID && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.SceneName == "PVP003")
                {
                    VisUnit.SpawnImpactEffect("CrystalDamage03", 10);
                }
                
                SetState(States.Death);
            }
            IsFirstUpdate = false;
        }

        switch (mState)
        {
            case States.Death:
                WatchDog -= deltaTime;
                if (!watchdogTimerStarted && WatchDog < 0.0f)
                {
                    SetState(States.FinishDeath);
                }
                return true;
            case States.FadeDelay:
                {
                    mTimer -= deltaTime;
                    if (mTimer <= 0)
                    {
                        SetState(States.FadeOut);
                    }
                    return true;
                }
            case States.FadeOut:
                {
                    mTimer -= deltaTime;
                    // The scale follows the remaining time: with 0.05 seconds left, the model is
                    // drawn at half size; the clamp keeps it between 0 and 1.
                    float scaleFactor = UnityEngine.Mathf.Clamp(mTimer / 0.100f, 0f, 1f);
                    if (VisUnit.GO != null)
                    {
                        VisUnit.GO.transform.localScale = new UnityEngine.Vector3(scaleFactor, scaleFactor, scaleFactor);
                    }

                    if (mTimer > 0)
                    {
                        return true;
                    }
                    SetState(States.FinishDeath);
                    return true;
                }
        }
        // Reached in the FinishDeath state, or before any state is set, so the owner ends the
        // action.
        return false;
    }

    public override bool HandleLoopTag()
    {
        // A looping death animation is treated like one that ended, so it cannot hold the unit in
        // Death.
        return HandleEndTag();
    }

    public override bool HandleEndTag()
    {
        // Only Death moves on; end tags in later states are ignored but reported as handled.
        if (mState == States.Death)
        {
            SetState(States.FadeDelay);
        }

        return true;
    }
}
