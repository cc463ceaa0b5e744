using System;
using UnityEngine;

/// <summary>
/// Moves a float property of the target from a value to one read anew every frame (a card flying
/// to a hand slot that moves while it flies).
/// </summary>
public class FEntityActionTweenPropertyToFloatCallback : FEntityActionTweenProperty<float>
{
	protected Func<float> mGetTo;

	public FEntityActionTweenPropertyToFloatCallback(float duration, string property, float from, Func<float> getTo, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mFrom = from;
		mHasFrom = true;
		mGetTo = getTo;
	}

	protected override float Lerp(float from, float to, float t)
	{
		return Mathf.LerpUnclamped(from, mGetTo(), t);
	}
}
