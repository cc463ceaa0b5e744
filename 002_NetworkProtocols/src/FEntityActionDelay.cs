using System;
using UnityEngine;

/// <summary>
/// Waits for a duration. A pausable delay stands still while the game UI is paused (SetPaused, see
/// FPanelHistoryLog.DoPauseGameUI).
/// </summary>
public class FEntityActionDelay : FEntityAction
{
	protected static bool sPaused = false;

	protected float mDuration;
	protected float mElapsed;
	protected bool mPausable;

	public FEntityActionDelay(float duration, bool pausable = true)
	{
		mDuration = duration;
		mPausable = pausable;
	}

	public static void SetPaused(bool paused)
	{
		sPaused = paused;
	}

	public override void Start(object target)
	{
		base.Start(target);
		mElapsed = 0f;
	}

	public override bool Update(float dt)
	{
		if (mPausable && sPaused)
		{
			return false;
		}
		mElapsed += dt;
		return mElapsed >= mDuration;
	}
}
