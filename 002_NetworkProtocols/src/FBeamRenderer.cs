using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A beam drawn through a list of points (spell beams between units, the attack arc); its two ends
/// can be moved to follow what they connect.
/// </summary>
public class FBeamRenderer : MonoBehaviour
{
	public List<FBeamPoint> Points = new List<FBeamPoint>() { new FBeamPoint(Vector3.zero, Color.white, 1f), new FBeamPoint(Vector3.zero, Color.white, 1f) };

	public int PointCount { get { return Points.Count; } }

	public void SetPoints(List<FBeamPoint> points)
	{
		Points = new List<FBeamPoint>(points);
	}

	public void SetPointPosition(int index, Vector3 position)
	{
		if (index < 0 || index >= Points.Count)
		{
			return;
		}
		FBeamPoint point = Points[index];
		point.Position = position;
		Points[index] = point;
	}
}
