using UnityEngine;

/// <summary>
/// Converts between the sim's fixed-point vectors and the engine's float vectors.
/// </summary>
public static class FFixedPointHelpers
{
	public static Vector3 ToVector3(this FixVector3 v)
	{
		return new Vector3((float)v.x, (float)v.y, (float)v.z);
	}

	public static FixVector3 ToFixVector3(Vector3 v)
	{
		return new FixVector3((Fix64)v.x, (Fix64)v.y, (Fix64)v.z);
	}
}
