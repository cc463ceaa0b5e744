/*
 * Parses numbers and engine vectors from text with the invariant culture, so '.' is the decimal
 * point whatever the device locale. The Try methods return whether parsing worked and put the
 * default into the out value on failure. The Parse methods return the default directly, so null,
 * empty or malformed text never throws.
 */
using System.Globalization;
using UnityEngine;

/// <summary>
/// Number parsing with the invariant culture; text that is not a number gives the default.
/// </summary>
public static class FParse
{
	public static bool TryParseFloat(string s, out float value, float defaultValue = 0f)
	{
		if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return true;
		}
		value = defaultValue;
		return false;
	}

	public static bool TryParseInt(string s, out int value, int defaultValue)
	{
		// NumberStyles.Integer allows a sign and surrounding spaces but no group separators, so
		// "1,000" gives the default.
		if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			return true;
		}
		value = defaultValue;
		return false;
	}

	public static float ParseFloat(string s, float defaultValue = 0f)
	{
		float value;
		return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static int ParseInt(string s, int defaultValue = 0)
	{
		int value;
		return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static long ParseLong(string s, long defaultValue = 0)
	{
		long value;
		return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}
}

/// <summary>
/// Parses engine types written as "x,y,z" (brackets and spaces allowed).
/// </summary>
public static class FParseUnityTypes
{
	public static bool TryParseVector3(string s, out Vector3 value, Vector3 defaultValue = default(Vector3))
	{
		value = defaultValue;
		if (string.IsNullOrEmpty(s))
		{
			return false;
		}
		// Only the ends are trimmed: "(1, 2, 3)" becomes "1, 2, 3", and each part is trimmed again
		// below.
		string[] parts = s.Trim('(', ')', ' ').Split(',');
		if (parts.Length < 2 || parts.Length > 3)
		{
			return false;
		}
		// With two parts the third slot stays 0, so "1,2" gives (1, 2, 0).
		float[] values = new float[3];
		for (int i = 0; i < parts.Length; i++)
		{
			if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
			{
				return false;
			}
		}
		// The value is written only after every part has parsed, so any failure leaves the default
		// set above.
		value = new Vector3(values[0], values[1], values[2]);
		return true;
	}
}
