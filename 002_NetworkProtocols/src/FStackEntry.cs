using UnityEngine;

/// <summary>
/// A node stacked in an FNodeStack, with the size it takes in the stack and its extra offset.
/// </summary>
public class FStackEntry
{
	public FNode Node;
	public Vector2 Size;
	public Vector2 Offset;

	public FStackEntry(FNode node, Vector2 size, Vector2 offset)
	{
		Node = node;
		Size = size;
		Offset = offset;
	}
}
