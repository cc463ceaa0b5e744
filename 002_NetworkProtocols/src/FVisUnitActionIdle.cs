/*
 * Runs a unit's idle-time animations as a small state machine. SetState picks and plays the
 * animation for each state and resets the counters it needs. OnUpdate counts time in Idle toward a
 * delayed special animation or a bored one, and HandleLoopTag and HandleEndTag decide what plays
 * next when an animation reaches a tag. Damage, dodge and hitpoint callbacks switch to reaction
 * animations or refresh the hurt idle. mTimer and mTimeout are shared by the bored countdown, the
 * special-animation delay and the Crystal bone lerp, so a state change that resets them affects
 * all three.
 */
using UnityEngine;
public class FVisUnitActionIdle : FVisUnitAction
{
    public enum States
    {
        None,
        Idle,
        Special,
        Bored,
        Damage,
        Dodge,
        KO,
        Wave,
    }

    /// <summary>
    /// Stays None until the first OnUpdate picks KO or Idle.
    /// </summary>
    protected States mState = States.None;

    protected string mCurrentAnimationName = string.Empty;
    /// <summary>
    /// Counts up in Idle toward mTimeout, and in Damage drives the bone lerp; SetState(Idle),
    /// Damage entry and a delayed PlaySpecialAnimation reset it.
    /// </summary>
    protected float mTimer = 0f;
    /// <summary>
    /// Either the randomized bored timeout or a special-animation delay; a value of -1 disables the
    /// Idle trigger.
    /// </summary>
    protected float mTimeout = 0f;
    protected string mSpecialAnimationName = string.Empty;
    /// <summary>
    /// Owner of the current special animation; StopSpecialAnimation only stops it when the caller
    /// passes this ID, and -1 means none.
    /// </summary>
    protected int mSpecialAnimationUnitID = -1;
    /// <summary>
    /// 0 = start, 1 = loop, 2 = end; advanced by HandleLoopTag and StopWaveAnimation.
    /// </summary>
    protected int mWaveAnimPhase;
    /// <summary>
    /// When true, a special animation replays at its loop tag instead of returning to Idle.
    /// </summary>
    protected bool mSpecialAnimationHold = false;
    /// <summary>
    /// Set when the bored timeout elapses or ForceBoredAnimation is called; consumed at the next
    /// loop or end tag.
    /// </summary>
    protected bool mDoBored = false;

    /// <summary>
    /// Set only for units tagged Crystal; it changes the PlayAnim arguments in Idle and Damage and
    /// enables the bone lerp.
    /// </summary>
    bool mIdleReturnHack;
    Transform mHackCrystalBone;
    /// <summary>
    /// Start and goal local positions of the crystal bone, lerped during Damage.
    /// </summary>
    Vector3 mHackCrystalBonePos = Vector3.zero;
    Vector3 mHackCrystalBoneGoal = Vector3.zero;

    public FVisUnitActionIdle(FVisUnit visUnit)
        : base(visUnit)
    {
        IsBlockUserCommands = false;
        if (visUnit.ProtoUnit.IsTag("Crystal"))
        {
            mIdleReturnHack = true;
            if (visUnit.GO!=null)
            {
                // If the unit has no GO or the bone is absent, mHackCrystalBone stays null; Damage
                // then skips the bone movement but still uses the Crystal PlayAnim call.
                var BoneCrystal001 = visUnit.GO.FindFirstRecursive("BoneCrystal001");
                if (BoneCrystal001!=null)
                {
                    mHackCrystalBone = BoneCrystal001.transform;
                }
            }
        }
    }

    public bool IsKO
    {
        get { return (mState == States.KO); }
    }

    public override void Dump(string indention, string indent, System.Action<string> log)
    {
        log(indention + "Idle: Anim=" + mCurrentAnimationName + ", State=" + mState + ", Timer=" + mTimer.ToString("F3")
            + ", Timeout=" + mTimeout.ToString("F3") + ",");
        log(indention + indent + "SpecialAnimation=" + mSpecialAnimationName + ", SpecialActionUnitID=" + mSpecialAnimationUnitID
            + ", Hold=" + mSpecialAnimationHold + ".");
    }

    /// <summary>
    /// Units with at most 1 maximum hitpoint return plain "Idle" early, without the
    /// GetLeftAnimationIfPossible lookup.
    /// </summary>
    public string GetIdleAnimationName()
    {
        var result = "Idle";
        if (VisUnit.MaximumHitpoints <= 1)
        {
            return result;
        }

        // Half is rounded up: maximum 5 gives ceil(2.5) = 3, so at 3 hitpoints or fewer the unit
        // uses IdleHurt if it has it.
        int halfHP = Mathf.CeilToInt(VisUnit.MaximumHitpoints / 2.0f);

        if (VisUnit.Hitpoints <= halfHP)
        {
            if (VisUnit.HasAnimation("IdleHurt"))
            {
                result = "IdleHurt";
            }
        }

        return VisUnit.GetLeftAnimationIfPossible(result, true);
    }

    public string GetBoredAnimationName()
    {
        return VisUnit.GetLeftAnimationIfPossible("Bored", true);
    }

    public string GetDamageAnimationName()
    {
        return VisUnit.GetLeftAnimationIfPossible("DamageTaken", true);
    }

    public string GetDodgeAnimationName()
    {
        return VisUnit.GetLeftAnimationIfPossible("Dodge", true);
    }

    public string GetWaveAnimationName(int phase)
    {
        switch (phase)
        {
            case 0:
                return VisUnit.GetLeftAnimationIfPossible("WaveStart", true);
            case 1:
                return VisUnit.GetLeftAnimationIfPossible("WaveLoop", true);
            case 2:
                return VisUnit.GetLeftAnimationIfPossible("WaveEnd", true);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Returns -1 when there is no client info or the base timeout is negative; Idle then never
    /// triggers bored because OnUpdate requires a positive timeout.
    /// </summary>
    public float CalculateBoredTimeout()
    {
        if ((VisUnit.ClientInfo == null) || (VisUnit.ClientInfo.BoredTimeout < 0.0f))
        {
            return -1.0f;
        }

        float boredTimeoutVariance = VisUnit.ClientInfo.BoredTimeoutVariance;
        float boredTimeout = VisUnit.ClientInfo.BoredTimeout;

        // Spreads the timeout evenly around the base: base 10 with variance 4 gives a value
        // between 8 and 12.
        boredTimeout += FRandom.Generic.RangeFloat(-boredTimeoutVariance / 2.0f, boredTimeoutVariance / 2.0f);

        return boredTimeout;
    }

    /// <summary>
    /// Cases that return early (missing Damage, Dodge or Wave animations) leave mState unchanged,
    /// while Bored and KO set the state even when nothing was played.
    /// </summary>
    protected void SetState(States newState)
    {
        // The random 0.9–1.1 rate is applied only to Idle, Special and Bored, so idling units
        // drift out of step; reactions play at game speed and KO at the speed-up factor.
        var rate = FRandom.Generic.RangeFloat(0.9f, 1.1f);
        
        switch (newState)
        {
            case States.Idle:
                // Entering Idle clears any pending or held special request and restarts the bored
                // countdown with a fresh random timeout.
                mSpecialAnimationName = string.Empty;
                mSpecialAnimationUnitID = -1;
                mSpecialAnimationHold = false;
                mTimer = 0.0f;
                mTimeout = CalculateBoredTimeout();
                mCurrentAnimationName = GetIdleAnimationName();
                // Crystal units pass extra PlayAnim arguments here; other units use the defaults.
                if (mIdleReturnHack)
                {
                    VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed * rate, ID, true, 0.245f);
                }
                else
                {
                    VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed * rate, ID);
                }
                break;

            case States.Special:
                {
                    mCurrentAnimationName = mSpecialAnimationName;
                    VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed * rate, ID);
                }
                break;

            case States.Bored:
                {
                    // Cleared before playing so one request yields one bored animation; without a
                    // Bored animation the state still becomes Bored and the previous animation
                    // keeps playing.
                    mDoBored = false;

                    var animName = GetBoredAnimationName();
                    if (VisUnit.HasAnimation(animName))
                    {
                        mCurrentAnimationName = animName;
                        VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed * rate, ID);
                    }
                }
                break;

            case States.Damage:
                {
                    var animName = GetDamageAnimationName();
                    if (!VisUnit.HasAnimation(animName))
                    {
                        return;
                    }
                    mCurrentAnimationName = animName;

                    if (mIdleReturnHack)
                    {
                        if (mHackCrystalBone != null)
                        {
                            mTimer = 0.0f;
                            // Records where the bone starts and resets mTimer so OnUpdate lerps it
                            // to the goal over 0.3 seconds.
                            Vector3 localPos = mHackCrystalBone.transform.localPosition;
                            mHackCrystalBonePos = localPos;
                            mHackCrystalBoneGoal = new Vector3(0.00f, 0.20f, 0.00f);
                        }
                        VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed, ID, true, 0.0f);
                    }
                    else
                    {
                        VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed, ID);
                    }
                }
                break;

            case States.Dodge:
                {
                    var animName = GetDodgeAnimationName();
                    if (!VisUnit.HasAnimation(animName))
                    {
                        return;
                    }
                    mCurrentAnimationName = animName;
                    VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed, ID);
                }
                break;

            case States.KO:
                {
                    var animName = VisUnit.GetLeftAnimationIfPossible("Death", true);

                    // Skips replaying the death animation if it is already playing, so entering KO
                    // does not restart it.
                    var currentAnimName = VisUnit.GetCurrentAnimName();
                    if (currentAnimName != animName)
                    {
                        if (VisUnit.HasAnimation(animName))
                        {
                            VisUnit.PlayAnim(animName, FApp.VisWorld.GameSpeed * FVisWorld.cSpeedUpFactor, ID);
                        }
                    }
                }
                break;

            case States.Wave:
                {
                    mWaveAnimPhase = 0;
                    var animName = GetWaveAnimationName(mWaveAnimPhase);
                    // All three wave phases must exist; otherwise the unit stays in its previous
                    // state.
                    if (!VisUnit.HasAnimation(animName) || !VisUnit.HasAnimation(GetWaveAnimationName(1)) || !VisUnit.HasAnimation(GetWaveAnimationName(2)))
                    {
                        return;
                    }
                    mCurrentAnimationName = animName;
                    VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed, ID);
                }
                break;
        }

        mState = newState;
    }

    public override bool OnUpdate(float deltaTime)
    {
        if (IsQueuedForRemoval)
        {
            return false;
        }

        if (IsFirstUpdate)
        {
            if (VisUnit.IsKO)
            {
                SetState(States.KO);
            }
            else
            {
                // Faces the default direction only when the unit does not use random rotation.
                if ((VisUnit.ClientInfo == null) || !VisUnit.ClientInfo.RandomRotation)
                {
                    VisUnit.FaceDefaultDirection(0.2f);
                }
                SetState(States.Idle);
            }
            IsFirstUpdate = false;
        }

        switch (mState)
        {
            case States.Idle:
                mTimer += deltaTime;
                // Fires only for a positive timeout; a pending special starts here, otherwise
                // bored is flagged and waits for the next tag while the timer keeps growing.
                if (mTimer >= mTimeout)
                {
                    if (mTimeout > 0.0f)
                    {
                        if (!string.IsNullOrEmpty(mSpecialAnimationName))
                        {
                            SetState(States.Special);
                        }
                        else
                        {
                            mDoBored = true;
                        }
                    }
                }
                break;

            
            case States.Damage:
                {
                    if (mHackCrystalBone != null)
                    {
                        mTimer += deltaTime;
                        // The fraction is clamped at 1: at 0.15 s the bone is halfway to (0, 0.2,
                        // 0), and from 0.3 s on it stays at the goal.
                        float r = System.Math.Min(mTimer / 0.3f, 1.0f);
                        Vector3 pos = Vector3.Lerp(mHackCrystalBonePos, mHackCrystalBoneGoal, r);
                        mHackCrystalBone.localPosition = pos;
                    }
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Ignored when no damage animation is requested or the unit is KO, and an ongoing Damage
    /// animation is not restarted.
    /// </summary>
    public override void OnDamageTaken(bool doDamageAnim)
    {
        if (!doDamageAnim)
        {
            return;
        }

        if (mState == States.KO)
        {
            return;
        }

        if (mState != States.Damage)
        {
            SetState(States.Damage);
        }
    }

    public override void OnDodge()
    {
        if (mState == States.KO)
        {
            return;
        }

        if (mState != States.Dodge)
        {
            SetState(States.Dodge);
        }
    }

    public override void OnMaximumHitpointsChange(int oldHitpoints, int newHitpoints)
    {
        SyncIdleAnimation();
    }

    public override void OnHitpointsChange(int oldHitpoints, int newHitpoints)
    {
        SyncIdleAnimation();
    }

    /// <summary>
    /// Only in Idle or Bored: when hitpoints cross the half mark the idle name changes, for example
    /// from Idle to IdleHurt, and re-entering Idle switches it and restarts the bored countdown.
    /// </summary>
    protected void SyncIdleAnimation()
    {
        if ((mState == States.Idle) || (mState == States.Bored))
        {
            string animName = GetIdleAnimationName();
            if (animName != mCurrentAnimationName)
            {
                SetState(States.Idle);
            }
        }
    }

    /// <summary>
    /// Checked in order: a running special (kept if held), the wave phases, a pending special, a
    /// bored request, and otherwise a return to Idle, which is how Damage, Dodge and Bored end.
    /// </summary>
    public override bool HandleLoopTag()
    {
        if (mState == States.Special)
        {
            if (!mSpecialAnimationHold)
            {
                SetState(States.Idle);
            }

            return true;
        }

        if (mState == States.Wave)
        {
            switch (mWaveAnimPhase)
            {
                case 0:
                    mWaveAnimPhase = 1;
                    mCurrentAnimationName = GetWaveAnimationName(1);
                    VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed, ID);
                    return true;
                case 1:
                    // The loop phase replays at every tag until StopWaveAnimation sets phase 2.
                    VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed, ID);
                    return true;
                case 2:
                    SetState(States.Idle);
                    return true;
            }
        }

        // A delayed special pending in Idle starts here at the next tag, even if its delay has not
        // yet elapsed.
        if (!string.IsNullOrEmpty(mSpecialAnimationName))
        {
            SetState(States.Special);
            return true;
        }
        else if (mDoBored)
        {
            SetState(States.Bored);
            return true;
        }
        else
        {
            if (mState != States.Idle)
            {
                SetState(States.Idle);
            }
        }

        return true;
    }

    public override bool HandleEndTag()
    {
        return HandleLoopTag();
    }

    /// <summary>
    /// Checks the primary name before the left-variant lookup; if it is missing, the fallback name
    /// goes through the same checks.
    /// </summary>
    public bool PlaySpecialAnimation(string animationName, string fallbackAnimationName, int unitID, bool hold, float delay)
    {
        if (VisUnit.HasAnimation(animationName))
        {
            return PlaySpecialAnimation(animationName, unitID, hold, delay);
        }

        return PlaySpecialAnimation(fallbackAnimationName, unitID, hold, delay);
    }

    public bool PlaySpecialAnimation(string animationName, int unitID, bool hold, float delay = 0f)
    {
        if (mState == States.KO)
        {
            return false;
        }

        var animName = VisUnit.GetLeftAnimationIfPossible(animationName, true);
        if (!VisUnit.HasAnimation(animName))
        {
            return false;
        }

        mSpecialAnimationName = animName;
        mSpecialAnimationUnitID = unitID;
        mSpecialAnimationHold = hold;

        // A delay below epsilon plays at once; otherwise the delay replaces the bored timeout and
        // OnUpdate starts the special once Idle's timer reaches it.
        if (delay < Mathf.Epsilon)
        {
            SetState(States.Special);
        }
        else
        {
            mTimer = 0.0f;
            mTimeout = delay;
        }

        return true;
    }

    public bool StopSpecialAnimation(int unitID)
    {
        // Hold is cleared even when the ID does not match, so a held special owned by another unit
        // ends at its next loop tag.
        mSpecialAnimationHold = false;

        if ((mState != States.Special) || (unitID != mSpecialAnimationUnitID))
        {
            return false;
        }

        SetState(States.Idle);
        return true;
    }

    public void ForceBoredAnimation()
    {
        // There is a race condition here such that a unit may start a special anim on the first Update here,
        // while this unit also is doning bored.  Since the bored has not yet run, we may thing our state is still
        // Idle.  This is the only scenario and only for training heroes.
        if (mState == States.Idle)
        {
            mDoBored = true;
        }
    }

    /// <summary>
    /// The result reflects only the KO check; SetState may still leave the state unchanged when a
    /// wave animation is missing.
    /// </summary>
    public bool PlayWaveAnimation()
    {
        if (mState == States.KO)
        {
            return false;
        }

        SetState(States.Wave);

        return true;
    }

    public bool StopWaveAnimation()
    {
        if(mState != States.Wave)
        {
            return false;
        }

        // Plays the end phase; its next loop or end tag returns the unit to Idle.
        mWaveAnimPhase = 2;
        mCurrentAnimationName = GetWaveAnimationName(2);
        return VisUnit.PlayAnim(mCurrentAnimationName, FApp.VisWorld.GameSpeed, ID);
    }

}
