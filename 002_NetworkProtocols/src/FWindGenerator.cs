using UnityEngine;

/// <summary>
/// The wind the scene's cloth blows in: calm, or a gust of a given speed for a while.
/// </summary>
public static class FWindGenerator
{
	static float sGustSpeed;
	static float sGustEndTime = -1f;

	public static float CurrentWindSpeed
	{
		get { return (Time.time < sGustEndTime) ? sGustSpeed : 0f; }
	}

	public static void ForceGust(float duration, float speed)
	{
		sGustSpeed = speed;
		sGustEndTime = Time.time + duration;
	}
}
