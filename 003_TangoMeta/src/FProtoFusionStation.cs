/*
 * Reads a fusion station's DBID, name, icon and use count from XML, appending ".png" to an icon
 * that lacks it and rejecting an element whose name or icon is empty; Uses falls back to -1.
 */
using System;
using System.Xml;

public class FProtoFusionStation
{
	public uint DBID { get; protected set; }
	public string Name { get; protected set; }
	public string Icon { get; protected set; }
	public int Uses { get; protected set; }

	public bool LoadXml(XmlElement root)
	{
		DBID = root.GetAttrib("DBID", (uint)0);
		Name = root.GetAttrib("Name", string.Empty);
		Icon = root.GetAttrib("Icon", string.Empty);
		if (!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png"))
			Icon += ".png";
		Uses = root.GetAttrib("Uses", -1);
		if (string.IsNullOrEmpty(Name))
		{
			FCoreUtil.Error("FusionStation has an invalid Name");
			return false;
		}
		if (string.IsNullOrEmpty(Icon))
		{
			FCoreUtil.Error("FusionStation has an invalid Icon");
			return false;
		}
		return true;
	}
}
