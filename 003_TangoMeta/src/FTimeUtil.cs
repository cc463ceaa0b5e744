using System;

/// <summary>
/// The kinds that stored times are read back as (FXmlElementExtensions.GetChildValue).
/// </summary>
public static class FTimeUtil
{
	public const DateTimeKind kUnspecified = DateTimeKind.Unspecified;
	public const DateTimeKind kUtc = DateTimeKind.Utc;
}
