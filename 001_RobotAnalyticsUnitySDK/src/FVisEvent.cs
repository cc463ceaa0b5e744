using System.Collections.Generic;
using TangoSim;

/// <summary>
/// A vis event raised for a sim object (a unit, a tile, or Invalid for none). Event names are known
/// by IDs: each new name gets the next ID, so raising and listening code compare ints.
/// </summary>
public class FVisEvent
{
	static Dictionary<string, int> sIDs = new Dictionary<string, int>();

	public FSimID SimID;
	public int TagID;

	public FVisEvent(FSimID simID, string eventString)
	{
		SimID = simID;
		TagID = GetVisEventID(eventString);
	}

	public static int GetVisEventID(string name)
	{
		int id;
		if (!sIDs.TryGetValue(name, out id))
		{
			id = sIDs.Count;
			sIDs[name] = id;
		}
		return id;
	}
}
