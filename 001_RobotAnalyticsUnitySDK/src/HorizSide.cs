/// <summary>
/// Horizontal side on an object. Left, right, or center.
/// </summary>
public enum HorizSide
{
	/// <summary>
	/// Use left as an object's horizontal anchor side
	/// </summary>
	Left,
	/// <summary>
	/// Use right as an object's horizontal anchor side
	/// </summary>
	Right,
	/// <summary>
	/// Use center as an object's horizontal anchor side
	/// </summary>
	CenterX
}
