using UnityEngine;

/// <summary>
/// A spot on a model where hits land, and the side it faces.
/// </summary>
public class FImpactPoint
{
	public Transform Transform;
	public Cardinal Direction;

	public FImpactPoint(Transform transform, Cardinal direction)
	{
		Transform = transform;
		Direction = direction;
	}
}
