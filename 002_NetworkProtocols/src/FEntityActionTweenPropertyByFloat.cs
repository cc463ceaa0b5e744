using System;
using UnityEngine;

/// <summary>
/// Changes a float property of the target by an amount over a duration, from its value at the start
/// or from a given value.
/// </summary>
public class FEntityActionTweenPropertyByFloat : FEntityActionTweenProperty<float>
{
	protected float mBy;

	public FEntityActionTweenPropertyByFloat(float duration, string property, float from, float by, GoEaseType ease) : base(duration, property, ease)
	{
		mFrom = from;
		mHasFrom = true;
		mBy = by;
	}

	public FEntityActionTweenPropertyByFloat(float duration, string property, float by, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mBy = by;
	}

	public override void Start(object target)
	{
		base.Start(target);
		mTo = mFrom + mBy;
	}

	protected override float Lerp(float from, float to, float t)
	{
		return Mathf.LerpUnclamped(from, to, t);
	}
}
