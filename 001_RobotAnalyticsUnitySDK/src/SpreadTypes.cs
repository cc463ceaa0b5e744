/// <summary>
/// Spread kinds; Unknown is zero, so unset values read as Unknown.
/// </summary>
public enum SpreadTypes
{
	Unknown=0,
	All,
	Next,
	OnEvent,
	Random,
	Remaining,
	Reset,
	Expand
}
