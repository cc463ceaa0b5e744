using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>
	/// A copy of the object (its components and children) placed at the given position.
	/// </summary>
	public static GameObject Clone(this GameObject go, Vector3 position)
	{
		GameObject copy = Object.Instantiate(go, position, go.transform.rotation);
		copy.name = go.name;
		return copy;
	}

	/// <summary>
	/// Plays the named clip on the object's Animation, from the given normalised time when it is
	/// 0 or more; returns the clip's length, 0 when there is no such clip.
	/// </summary>
	public static float PlayAnim(this GameObject go, string name, float speed, bool crossFade, float startTimeNormalized)
	{
		Animation animation = go.GetComponentInChildren<Animation>();
		AnimationState state = animation != null ? animation[name] : null;
		if (state == null)
		{
			return 0f;
		}
		state.enabled = true;
		state.speed = speed;
		state.weight = 1f;
		state.normalizedTime = startTimeNormalized >= 0f ? startTimeNormalized : 0f;
		return state.length;
	}

	/// <summary>
	/// Sets the speed of every clip of the object's Animation.
	/// </summary>
	public static void SetAnimSpeed(this GameObject go, float speed)
	{
		Animation animation = go.GetComponentInChildren<Animation>();
		if (animation != null)
		{
			foreach (AnimationState state in animation)
			{
				state.speed = speed;
			}
		}
	}
}
