using System;
using UnityEngine;

/// <summary>
/// Counts an int property of the target (such as a shown quantity) from one value to another over a duration.
/// </summary>
public class FEntityActionTweenPropertyToInt : FEntityActionTweenProperty<int>
{
	public FEntityActionTweenPropertyToInt(float duration, string property, int from, int to, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mFrom = from;
		mTo = to;
		mHasFrom = true;
	}

	protected override int Lerp(int from, int to, float t)
	{
		return Mathf.RoundToInt(Mathf.LerpUnclamped(from, to, t));
	}
}
