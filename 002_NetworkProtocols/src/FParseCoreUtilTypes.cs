/// <summary>
/// Parses the sim's core types from text, in the manner of FParseUnityTypes.
/// </summary>
public static class FParseCoreUtilTypes
{
	/// <summary>
	/// Two whole numbers "x,z" (brackets allowed); on failure the value becomes the default.
	/// </summary>
	public static bool TryParseFPoint2(string s, ref FPoint2 value, FPoint2 defaultValue = default(FPoint2))
	{
		value = defaultValue;
		if (string.IsNullOrEmpty(s))
		{
			return false;
		}
		string[] parts = s.Trim('(', ')', '[', ']', ' ').Split(',');
		int x;
		int z;
		if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out x) || !int.TryParse(parts[1].Trim(), out z))
		{
			return false;
		}
		value = new FPoint2(x, z);
		return true;
	}
}
