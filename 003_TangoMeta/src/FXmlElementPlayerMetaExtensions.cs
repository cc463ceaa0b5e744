/*
 * Writes a dictionary of reward video placement data into an XML child element and reads it back,
 * with one entry element per placement and its fields stored as attributes. Times are stored as
 * raw tick counts and loaded as UTC. The dictionary key is not written, so on load each entry is
 * keyed by its PlacementName.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using BXPCoreUtil;

// ----------------------------------------------------------------------------
// --- EXTENSION METHODS RELATED TO SAVING/LOADING PLAYERMETASHARED -----------
// ----------------------------------------------------------------------------

public static class FXmlElementPlayerMetaExtensions
{
	// RewardVideo data
    public static XmlElement AddChildDict(this System.Xml.XmlElement element, string childName, Dictionary<string, FRewardVideoPlacementData> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
    {
        // The child element is always added, and a null dictionary produces an empty one.
        XmlElement childDictElement = element.AddChild(childName);
        if (dict != null)
        {
            XmlElement dictEntry;
            foreach (KeyValuePair<string, FRewardVideoPlacementData> kvp in dict)
            {
                dictEntry = childDictElement.AddChild(entryName);
                dictEntry.AddAttribute("PlacementName", kvp.Value.PlacementName);
                dictEntry.AddAttribute("CooldownExpirationTicks", kvp.Value.CooldownExpiration.Ticks.ToString());
                dictEntry.AddAttribute("LastRewardTimeTicks", kvp.Value.LastRewardTime.Ticks.ToString());
                dictEntry.AddAttribute("LastDayRewardCount", kvp.Value.LastDayRewardCount);
            }
        }
        return childDictElement;
	}
	
    /// <summary>
    /// Returns null when the named child is absent, and an empty dictionary when the child has no
    /// usable entries.
    /// </summary>
    public static Dictionary<string, FRewardVideoPlacementData> GetChildDictFRewardVideoPlacementData(this System.Xml.XmlElement element, string childName, string keyName = "Key", string valueName = "Value")
    {
        XmlElement childDict = element.GetChild(childName);
        if (childDict == null)
        {
            return null;
        }

        Dictionary<string, FRewardVideoPlacementData> dict = new Dictionary<string, FRewardVideoPlacementData>();
        foreach (XmlNode entryNode in childDict.ChildNodes)
        {
            // Skipping non-element nodes ignores whitespace and comments inside the child.
            if (entryNode.NodeType == XmlNodeType.Element)
            {
                XmlElement entryElement = entryNode as XmlElement;
                FRewardVideoPlacementData curPlacementData = new FRewardVideoPlacementData();
                FRewardVideoPlacementData defaultData = new FRewardVideoPlacementData();
                curPlacementData.PlacementName = entryElement.GetAttrib("PlacementName", defaultData.PlacementName);
                // don't add entries with no name
                if (String.IsNullOrEmpty(curPlacementData.PlacementName))
                {
                    continue;
                }
                string loadStr = "";
                // An entry lacking either tick attribute, or whose value does not parse as a long,
                // is dropped entirely rather than loaded with defaults.
                if (!entryElement.GetAttrib("CooldownExpirationTicks", ref loadStr))
                {
                    continue;
                }
                long cooldownTicks = 0;
                if (!Int64.TryParse(loadStr, out cooldownTicks))
                {
                    continue;
                }
                // The original DateTimeKind is not stored, so a local time that was written out
                // comes back as UTC with the same ticks.
                curPlacementData.CooldownExpiration = new DateTime(cooldownTicks, DateTimeKind.Utc);
                loadStr = "";
                if (!entryElement.GetAttrib("LastRewardTimeTicks", ref loadStr))
                {
                    continue;
                }
                long lastRewardTicks = 0;
                if (!Int64.TryParse(loadStr, out lastRewardTicks))
                {
                    continue;
                }
                curPlacementData.LastRewardTime = new DateTime(lastRewardTicks, DateTimeKind.Utc);
                curPlacementData.LastDayRewardCount = entryElement.GetAttrib("LastDayRewardCount", defaultData.LastDayRewardCount);

                // A later entry with the same name overwrites an earlier one, so the last one
                // wins.
                dict[curPlacementData.PlacementName] = curPlacementData;
            }
        }
        return dict;
    }
}
