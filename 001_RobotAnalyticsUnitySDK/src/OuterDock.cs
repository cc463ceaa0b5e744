using UnityEngine;
using System;

/// <summary>
/// Enum for docking an object to the outside of another.
/// </summary>
public enum OuterDock
{
	/// <summary>
	/// Implicit values run 0 to 16; inserting a member renumbers those after it.
	/// </summary>
	TopLeft,
	Top,
	TopAlignLeft,
	TopAlignRight,
	TopRight,
	Left,
	LeftAlignTop,
	LeftAlignBottom,
	Right,
	RightAlignTop,
	RightAlignBottom,
	BottomLeft,
	Bottom,
	BottomAlignLeft,
	BottomAlignRight,
	BottomRight,
	Center,
}
