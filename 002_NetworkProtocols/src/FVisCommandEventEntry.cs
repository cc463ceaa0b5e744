using TangoSim;

/// <summary>
/// An event raised while the command queue was dispatching, replayed once the dispatch is done.
/// </summary>
public class FVisCommandEventEntry
{
	public FSimID SourceID;
	public string EventString;
	public bool IgnoreSimID;
	public bool ForceEventStart;

	public FVisCommandEventEntry(FSimID sourceID, string eventString)
	{
		SourceID = sourceID;
		EventString = eventString;
	}
}
