/*
 * Placement choices; None is zero, so unset fields default to it.
 */
using UnityEngine;

public enum PlacementHelperMode
{
	None = 0,
	RowCenter,
	RowFirstOnSourcePlayerSide,
	RowLastOnSourcePlayerSide,
	MapCenter,
}
