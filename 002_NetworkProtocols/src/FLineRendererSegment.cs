/*
 * Holds a position and a start time, the time defaulting to -1.
 */
using UnityEngine;

public class FLineRendererSegment
{
	public Vector3 Position = Vector3.zero;
	public float StartTime = -1;
}
