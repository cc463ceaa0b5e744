using UnityEngine;

/// <summary>
/// Curves taken from an authored animation (on a prefab) for 2D flyoffs: position offset, scale and
/// alpha over normalised time.
/// </summary>
public class FAnimToCurveHelper : MonoBehaviour
{
	public AnimationCurve PositionX = AnimationCurve.Linear(0f, 0f, 1f, 0f);
	public AnimationCurve PositionY = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve Scale = AnimationCurve.Linear(0f, 1f, 1f, 1f);
	public AnimationCurve Alpha = AnimationCurve.Linear(0f, 1f, 1f, 0f);
}
