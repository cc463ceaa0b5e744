using System;
using UnityEngine;

/// <summary>
/// Moves a Vector2 property of the target (such as "Position") to a value over a duration.
/// </summary>
public class FEntityActionTweenPropertyToVector2 : FEntityActionTweenProperty<Vector2>
{
	public FEntityActionTweenPropertyToVector2(float duration, string property, Vector2 from, Vector2 to, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mFrom = from;
		mTo = to;
		mHasFrom = true;
	}

	public FEntityActionTweenPropertyToVector2(float duration, string property, Vector2 to, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mTo = to;
	}

	protected override Vector2 Lerp(Vector2 from, Vector2 to, float t)
	{
		return Vector2.LerpUnclamped(from, to, t);
	}
}
