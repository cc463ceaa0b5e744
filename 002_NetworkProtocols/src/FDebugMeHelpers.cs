/// <summary>
/// A place to set a debugger breakpoint for objects marked DebugMe.
/// </summary>
public static class FDebugMeHelpers
{
	public static void DebugMeBreakpoint()
	{
	}
}
