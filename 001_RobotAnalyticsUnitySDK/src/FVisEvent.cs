using System.Collections.Generic;

/// <summary>
/// Vis event names and the IDs they are known by: each new name gets the next ID, so raising and
/// listening code compare ints.
/// </summary>
public static class FVisEvent
{
	static Dictionary<string, int> sIDs = new Dictionary<string, int>();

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
