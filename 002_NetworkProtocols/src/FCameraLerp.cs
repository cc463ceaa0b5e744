/*
 * Tweens the attached camera from its current pose to a target position over a set duration using
 * a Go ease curve. One StartLerp overload turns the camera toward a look-at point and the other
 * slerps to a fixed rotation. Update advances the tween each frame, then refreshes the world's
 * unit UI nodes so screen-anchored UI follows the camera. Awake must have cached the Camera before
 * StartLerp is called.
 */
using System;
using UnityEngine;


public class FCameraLerp : MonoBehaviour
{
    protected Camera mCamera;
    protected Vector3 mStartPosition;
    protected Vector3 mTargetPosition;
    protected Vector3 mLookAtPosition;
    protected Quaternion mStartRotation;
    protected Quaternion mTargetRotation;
    protected bool mUseLookAt = false;
    protected float mTimeRemaining;
    protected float mDuration = 1.0f;
    protected bool mInterpolating = false;
    protected Func<float, float, float, float, float> mEaseFunction =
        GoEaseLinear.EaseNone;


    // === Properties =========================================================

    public bool IsInterpolating
    {
        get { return mInterpolating; }
    }


    // === Methods ============================================================

    public void Awake()
    {
        mCamera = GetComponent<Camera>();
    }


    public void Update()
    {
        if (!mInterpolating)
        {
            return;
        }

        mTimeRemaining -= Time.deltaTime;
        // Clamping the time to zero lets the final frame write the end pose exactly. The tween
        // then stops after that frame.
        if (mTimeRemaining < 0.0f)
        {
            mTimeRemaining = 0.0f;
            mInterpolating = false;
        }

        // The ease is evaluated on the remaining time and then inverted. For the linear ease with
        // duration 2 and 0.5 s elapsed, the ease gives 1.5 / 2 = 0.75, so t = 0.25.
        float t = 1.0f - mEaseFunction(mTimeRemaining, 0.0f, 1.0f, mDuration);

        mCamera.transform.position = Vector3.Lerp(mStartPosition, mTargetPosition, t);

        if (mUseLookAt)
        {
            Vector3 direction = (mLookAtPosition - mCamera.transform.position);
            direction.Normalize();
            Quaternion r = Quaternion.LookRotation(direction);
            // In look-at mode, each frame slerps from the current rotation and not from the start
            // rotation, so the turn leads the position curve and lands on the look direction when
            // t reaches 1.
            mCamera.transform.rotation = Quaternion.Slerp(
                mCamera.transform.rotation, r, t);
        }
        else
        {
            mCamera.transform.rotation = Quaternion.Slerp(
               mStartRotation, mTargetRotation, t);
        }

        if (FApp.VisWorld != null)
        {
            // Unit UI is refreshed after every camera move so screen-space markers stay on their
            // units during the tween.
            FApp.VisWorld.UpdateUnitUINodes();
        }
    }


    public void StartLerp(Vector3 targetPos, Vector3 lookAtPos, float duration,
        GoEaseType easeType = GoEaseType.QuadInOut)
    {
        mStartPosition = mCamera.transform.position;
        mStartRotation = mCamera.transform.rotation;

        mTargetPosition = targetPos;
        mLookAtPosition = lookAtPos;
        mDuration = duration;

        mTimeRemaining = duration;
        mInterpolating = true;
        mUseLookAt = true;

        mEaseFunction = GoTweenUtils.easeFunctionForType(easeType);
    }


    public void StartLerp(Vector3 targetPos,
        Quaternion targetRotation, float duration,
        GoEaseType easeType = GoEaseType.QuadInOut)
    {
        mStartPosition = mCamera.transform.position;
        mStartRotation = mCamera.transform.rotation;

        mTargetPosition = targetPos;
        mTargetRotation = targetRotation;

        mDuration = duration;

        mTimeRemaining = duration;
        mInterpolating = true;
        mUseLookAt = false;

        mEaseFunction = GoTweenUtils.easeFunctionForType(easeType);
    }
};
