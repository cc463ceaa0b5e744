/// <summary>
/// The engine's mouse button numbers.
/// </summary>
public static class FConst
{
	public const int MouseLeftButton = 0;
	public const int MouseRightButton = 1;
	public const int MouseMiddleButton = 2;
}
