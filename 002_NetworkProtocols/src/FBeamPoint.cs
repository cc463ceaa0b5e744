using UnityEngine;

/// <summary>
/// One point of a beam: where it is, its colour and its width.
/// </summary>
public struct FBeamPoint
{
	public Vector3 Position;
	public Color Color;
	public float Width;

	public FBeamPoint(Vector3 position, Color color, float width)
	{
		Position = position;
		Color = color;
		Width = width;
	}
}
