/*
 * Holds a rarity DBID and a count and stores both as attributes of one XML element. LoadXml passes
 * the current values as the fallbacks for missing attributes.
 */
using System;
using System.Linq;
using System.Xml;

public class FCraftSlot
{
	public int RarityDBID { get; set; }
	public int Count { get; set; }

	public FCraftSlot(int rarityDBID, int count)
	{
		RarityDBID = rarityDBID;
		Count = count;
	}

	public void SetRarityDBID(int rarityDBID, int count)
	{
		RarityDBID = rarityDBID;
		Count = count;
	}

	public void SaveXml(XmlElement root)
	{
		root.AddAttribute("RarityDBID", this.RarityDBID);
		root.AddAttribute("Count", this.Count);
	}

	public void LoadXml(XmlElement root)
	{
		RarityDBID = root.GetAttrib("RarityDBID", RarityDBID);
		Count = root.GetAttrib("Count", Count);
	}
}
