/// <summary>
/// The four sides of something on the ground plane, North being its front.
/// </summary>
public enum Cardinal
{
	North,
	East,
	South,
	West
}
