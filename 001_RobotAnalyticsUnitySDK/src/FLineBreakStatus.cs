/// <summary>
/// Line break state at a position in a text.
/// </summary>
public enum FLineBreakStatus : byte
{
	/// <summary>
	/// Backed by byte, so each status fits in one byte; values are explicit.
	/// </summary>
	MustBreak = 0,
	AllowBreak = 1,
	NoBreak = 2,
	InsideAChar = 3
}
