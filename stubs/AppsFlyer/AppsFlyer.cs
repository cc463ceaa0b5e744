// Stand-in for the AppsFlyer attribution SDK: no tracking service here; events are kept in memory and the device has no AppsFlyer id.
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyer
{
	public static List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static string getAppsFlyerId()
	{
		return string.Empty;
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
	}
}

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
}
