using UnityEngine;

public static class RectExtensions
{
	/// <summary>
	/// How far the point lies outside the rect; 0 inside or on its edge.
	/// </summary>
	public static float DistanceToPoint(this Rect rect, Vector2 point)
	{
		float dx = Mathf.Max(rect.xMin - point.x, 0f, point.x - rect.xMax);
		float dy = Mathf.Max(rect.yMin - point.y, 0f, point.y - rect.yMax);
		return Mathf.Sqrt(dx * dx + dy * dy);
	}
}
