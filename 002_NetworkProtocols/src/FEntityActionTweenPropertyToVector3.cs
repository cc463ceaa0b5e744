using UnityEngine;

/// <summary>
/// Moves a Vector3 property of the target (such as "Anim_OffsetWorldPos") to a value over a
/// duration.
/// </summary>
public class FEntityActionTweenPropertyToVector3 : FEntityActionTweenProperty<Vector3>
{
	public FEntityActionTweenPropertyToVector3(float duration, string property, Vector3 to, GoEaseType ease = GoEaseType.Linear) : base(duration, property, ease)
	{
		mTo = to;
	}

	protected override Vector3 Lerp(Vector3 from, Vector3 to, float t)
	{
		return Vector3.LerpUnclamped(from, to, t);
	}
}
