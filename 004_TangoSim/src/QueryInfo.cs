/// <summary>
/// Names two kinds of query: by tile or by screen position.
/// </summary>
public enum QueryInfo
{
	tile,
	screenpos
}
