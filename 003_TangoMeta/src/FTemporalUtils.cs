using System;

/// <summary>
/// Conversions of Unix times, as web services send them.
/// </summary>
public static class FTemporalUtils
{
	public static DateTime FromUnixTimestampSeconds(int seconds)
	{
		return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
	}
}
