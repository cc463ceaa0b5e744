using UnityEngine;

/// <summary>
/// What a GO tree recipe reads from the item it builds for: the owner's colours and relationship,
/// its facing and the cosmetic choice that picks prefabs and materials.
/// </summary>
public interface FGOTreeItemInterface
{
	Color PlayerColor { get; }
	Color PlayerColorB { get; }
	Relationship Relationship { get; }
	bool IsLeftFacing { get; }
	int CrystalVanityID { get; }
	string VanitySuffix { get; }
}
