using UnityEngine;
using System;
/// <summary>
/// Enum for docking an object to the inside of another.
/// </summary>
public enum InnerDock
{
	Center,
	Top,
	Bottom,
	Left,
	Right,
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight,
}
