/*
 * Moves a tornado from a start waypoint to a target waypoint. It carries the unit named by
 * TargetID along, spinning and lifting it, then drops it at the target. Start fixes all timings
 * from the distance, and Update runs the intro, carry and outro phases. Each On...Once method
 * fires its sound or event only the first time its phase is reached, guarded by its own flag. It
 * reuses the base seeker's SetProperty but replaces Start and Update, so both waypoints are
 * required and paths, input positions and DelayTime play no part.
 */
using System;
using UnityEngine;

public class VisTornado : VisSeeker
{
    public float SecondsPerTile = 0.3f;
    public float MaxTime = 1.2f;

    public string StartSound = string.Empty;
    public string IdleSound = string.Empty;
    public string DropSound = string.Empty;
    public string EndSound = string.Empty;

    private float mPrimaryRunTime;

    private Vector3 mIntroPos = Vector3.zero;
    private Vector3 mOutroPos = Vector3.zero;

    private float mIntroTime = 0.2f;
    private float mOutroTime = 0.3f;

    private bool mOutroTriggered;
    private float SpinDegrees = 360;

    private FVisUnit TargetUnit;
    private float UnitInitalRotY;

    private bool mOnIdle;
    private bool mOnStart;
    private bool mOnDrop;
    private bool mOnSpinDown;

    private FAudioHelper mIdleSound;

    /// <summary>
    /// Both mStart and mTarget must be set, because they are dereferenced here. Run time is
    /// distance times SecondsPerTile, capped at MaxTime: distance 3 gives 0.9s, and distance 5
    /// gives 1.5s, capped to 1.2s.
    /// </summary>
    public override void Start()
    {
        mStartTime = Time.time;
        mTransform = transform;

        mStartInitialPos = mStart.Position;
        mTargetInitialPos = mTarget.Position;

        Vector3 travelDir = mTargetInitialPos - mStartInitialPos;
        float totalDistance = travelDir.magnitude;


        mPrimaryRunTime = totalDistance * SecondsPerTile;
        mPrimaryRunTime = Mathf.Min(mPrimaryRunTime, MaxTime);
        
        travelDir.Normalize();
        float travelScale = 1f;
        // The intro point lies one unit before the start, and the outro point one unit past the
        // target, along the travel direction.
        mIntroPos = travelDir * travelScale * -1 + mStartInitialPos;
        mOutroPos = travelDir * travelScale + mTargetInitialPos;

        // One full spin per whole unit of distance, with at least one; for example, distance 2.7
        // gives 720 degrees.
        int spinCount = (int) totalDistance;

        if (spinCount == 0)
            spinCount = 1;

        SpinDegrees = 360 * spinCount;

        TargetUnit = FApp.VisWorld.GetVisUnit(this.TargetID.ID);

        if (TargetUnit != null)
        {
            UnitInitalRotY = TargetUnit.Rotation.eulerAngles.y;
        }
    }

    /// <summary>
    /// Sets the bool on every Animator on this object and its children.
    /// </summary>
    private void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true)
    {
        Animator[] anims = base.gameObject.GetComponentsInChildren<Animator>();

        for (int i = 0; i < anims.Length; i++)
        {
            anims[i].SetBool(paramName, paramValue);
        }
    }

    public override void Update()
    {
        // Update does nothing unless both waypoints are set.
        if (mTarget != null && mStart != null)
        {
            float timeSinceStart = Time.time - mStartTime;

            OnStartOnce();

            if (timeSinceStart < mIntroTime)
            {
                mTransform.position = mIntroPos;
                float introLerp = timeSinceStart / mIntroTime;
                mTransform.position = Vector3.Lerp(mIntroPos, mStartInitialPos, introLerp);
            }
            else if (timeSinceStart < mIntroTime + mPrimaryRunTime)
            {
                OnIdleOnce();

                float lerp = (timeSinceStart - mIntroTime) / mPrimaryRunTime;
                mTransform.position = Vector3.Lerp(mStartInitialPos, mTargetInitialPos, lerp);

                UpdateCarriedUnit(lerp);
            }
            else if (timeSinceStart < mIntroTime + mPrimaryRunTime + mOutroTime)
            {
                OnDropOnce();

                // Spin-down starts after 30% of the outro, which is 0.09s into a 0.3s outro.
                if (timeSinceStart > mIntroTime + mPrimaryRunTime + (mOutroTime * 0.3f))
                {
                    OnSpinDownOnce();
                }

                UpdateCarriedUnit(1f);

                mTransform.position = mOutroPos;

                float outroLerp = (timeSinceStart - (mPrimaryRunTime + mIntroTime)) / mOutroTime;
                mTransform.position = mTargetInitialPos;

                // Fades from 0.8 alpha at the start of the outro to 0 at its end.
                base.gameObject.SetAlphaRecursive(0.8f * (1f - outroLerp));

                if(!mOutroTriggered)
                {
                    SetAnimatorBool("IdleDone", true);
                    mOutroTriggered = true;
                }
            }
            else
            {
                mTransform.position = mTargetInitialPos;
                GameObject.Destroy(this);
                return;
            }
        }

    }

    /// <summary>
    /// Runs the drop step even if the component is destroyed before its outro. Any exception it
    /// throws is caught and discarded.
    /// </summary>
    private void OnDestroy()
    {
        try
        {
            OnDropOnce();
        }
        catch (System.Exception e)
        {
            e.ToString();
        }
    }

    private void OnStartOnce()
    {
        if(!mOnStart)
        {
            mOnStart = true;

            if (StartSound.Valid())
            {
                FApp.SoundManager.PlaySoundSetAtPoint(StartSound, mIntroPos);
            }
        }
    }

    private void OnIdleOnce()
    {
        if (!mOnIdle)
        {
            mOnIdle = true;

            if (IdleSound.Valid())
            {
                mIdleSound = FApp.SoundManager.PlaySoundSetAtPoint(IdleSound, mTransform.position, 1f, 1f, true);
            }
        }
    }

    private void OnDropOnce()
    {
        // During app shutdown, nothing is played or notified, and mOnDrop stays false.
        if(FPluginRelay.IsAppShuttingDown)
        {
            return;
        }

        if(!mOnDrop)
        {
            mOnDrop = true;

            if (DropSound.Valid() && FApp.SoundManager != null)
            {
                FApp.SoundManager.PlaySoundSetAtPoint(DropSound, mTransform.position, 1f, 1f, false);
            }

            if (TargetUnit != null && FApp.VisWorld != null && FApp.VisWorld.VisCommandQueue != null && FApp.VisWorld.VisSubStepManager != null)
            {
                FApp.VisWorld.NotifyEvent(this.TargetUnit.SimID, "UnitDropped", false);
            }
        }
    }

    private void OnSpinDownOnce()
    {
        if(!mOnSpinDown)
        {
            mOnSpinDown = true;

            // Releases the idle sound handle started in OnIdleOnce, if there is one.
            if (mIdleSound != null)
            {
                mIdleSound.Release();
            }

            if (EndSound.Valid())
            {
                FApp.SoundManager.PlaySoundSetAtPoint(EndSound, mTransform.position, 1f, 1f, false);
            }
        }
    }

    /// <summary>
    /// Places the carried unit for a travel fraction lerp. The unit rides the straight line, shifts
    /// by up to minus cVisualCenterOffset.z in z, and rises in a triangle that peaks at 1 at lerp
    /// 0.5 (0.5 at lerp 0.25 and 0.75). It also turns SpinDegrees times lerp from its starting yaw.
    /// The unit is looked up again on each call.
    /// </summary>
    private void UpdateCarriedUnit(float lerp)
    {
        Vector3 worldOffsetP0 = new Vector3();
        worldOffsetP0.x = 0;
        worldOffsetP0.y = 0;
        worldOffsetP0.z = FVisWorld.cVisualCenterOffset.z * -1;
        worldOffsetP0 = lerp * worldOffsetP0;

        float squishLerp = Mathf.Lerp(0, SpinDegrees, lerp);

        float raiseLerp = (0.5f - Math.Abs(lerp - 0.5f)) * 2f;

        Vector3 toBase = Vector3.Lerp(mStartInitialPos, mTargetInitialPos, lerp);

        //Update the position of the unit
        TargetUnit = FApp.VisWorld.GetVisUnit(this.TargetID.ID);

        if (TargetUnit != null)
        {
            toBase += worldOffsetP0;
            toBase.y += raiseLerp;

            TargetUnit.Position = toBase;
            TargetUnit.Rotation = Quaternion.Euler(0, UnitInitalRotY + squishLerp, 0);
        }
    }

    public override bool SetProperty(string propName, string value)
    {
        bool handled = false;

        if (propName == "SecondsPerTile")
        {
            FParse.TryParseFloat(value, out SecondsPerTile, 0.3f);
            handled = true;
        }
        else if (propName == "MaxTime")
        {
            FParse.TryParseFloat(value, out MaxTime, 1.2f);
            handled = true;
        }
        else if (propName == "StartSound")
        {
            StartSound = value;
            handled = true;
        }
        else if (propName == "IdleSound")
        {
            IdleSound = value;
            handled = true;
        }
        else if (propName == "DropSound")
        {
            DropSound = value;
            handled = true;
        }
        else if (propName == "EndSound")
        {
            EndSound = value;
            handled = true;
        }
        else
        {
            handled = base.SetProperty(propName, value);
        }

        return handled;
    }
}
