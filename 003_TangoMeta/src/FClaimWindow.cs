/*
 * Models a named time window within a day, stored in seconds. It is built directly or read from
 * XML, where LoadXml converts minute attributes to seconds and then rejects out-of-range values.
 */
using System.Xml;

public class FClaimWindow
{
	public const int cMinutesInADay = 24 * 60;
	public const int cSecondsInADay = 60 * cMinutesInADay;

	public string Name { get; protected set; }
	public int BeginSec { get; protected set; }
	public int DurationSec { get; protected set; }
	public int EndSec { get; protected set; }

	public FClaimWindow()
	{

	}

	public FClaimWindow(string name, int beginSec, int durationSec)
	{
		Name = name;
		BeginSec = beginSec;
		DurationSec = durationSec;
		EndSec = beginSec + durationSec;
	}

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);
		var beginMin = root.GetAttrib("BeginMin", 0);
		var durationMin = root.GetAttrib("DurationMin", 1);

		BeginSec = beginMin * 60;
		DurationSec = durationMin * 60;
		// For example, BeginMin 90 and DurationMin 30 give BeginSec 5400 and EndSec 7200. EndSec
		// is not checked against the length of a day.
		EndSec = (beginMin + durationMin) * 60;

		// sanity check
		if (string.IsNullOrEmpty(Name))
			return false;
		if (BeginSec < 0)
			return false;
		if (BeginSec >= cSecondsInADay)
			return false;
		if (DurationSec < 1)
			return false;
		if (DurationSec >= (cSecondsInADay - 1))
			return false;
		return true;
	}
}
