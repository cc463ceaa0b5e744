/// <summary>
/// How a unit or item stands to the local player.
/// </summary>
public enum Relationship
{
	None,
	Player,
	Ally,
	Enemy,
}
