/// <summary>
/// String formatting as the standard library does it.
/// </summary>
public static class StdUtil
{
	public static string Format(string format, params object[] args)
	{
		return string.Format(format, args);
	}
}
