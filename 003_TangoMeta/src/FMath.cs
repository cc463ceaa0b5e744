using System;

/// <summary>
/// Float helpers shared by the meta game and the client.
/// </summary>
public static class FMath
{
	public const float Epsilon = 1e-5f;

	public static float Clamp01(float value)
	{
		return Math.Min(Math.Max(value, 0.0f), 1.0f);
	}

	/// <summary>
	/// Eases a 0..1 ratio in and out: 3x^2 - 2x^3, clamped to 0..1.
	/// </summary>
	public static float smoothstep(float x)
	{
		x = Clamp01(x);
		return x * x * (3.0f - 2.0f * x);
	}
}
