/// <summary>
/// Vertical side on an object. Bottom, top, or center.
/// </summary>
public enum VertSide
{
	/// <summary>
	/// Use bottom as an object's vertical anchor side
	/// </summary>
	Bottom,
	/// <summary>
	/// Use top as an object's vertical anchor side
	/// </summary>
	Top,
	/// <summary>
	/// Use center as an object's vertical anchor side
	/// </summary>
	CenterY
}
