/// <summary>
/// The running game's speed and pause state, published each frame by the vis world.
/// </summary>
public static class FGlobalsBackFromMainGameHack
{
	public static float GameSpeed = 1f;
	public static bool Paused;
}
