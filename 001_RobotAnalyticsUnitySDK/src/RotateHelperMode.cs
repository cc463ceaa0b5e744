/*
 * Rotation choices; None is zero, so unset fields default to it.
 */
using UnityEngine;

public enum RotateHelperMode
{
	None = 0,
	KeepOnScreenByTileY,
	FromPlayerSideKeepOnScreen,
	FromPlayerSide
}
