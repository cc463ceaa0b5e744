/*
 * Holds the player level prototypes in a static map keyed by level ID. It tracks the highest
 * loaded ID in MaxLevel and adds up XP costs to find the total XP needed to reach a level. The
 * data file list pairs this manager's name with LoadXml.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using TangoSim;

using BXPCoreUtil;

namespace TangoMeta
{

public class FMetaProtoPlayerLevelManager
{
	//_ Prototype Data
	protected static Dictionary<int, FMetaProtoPlayerLevel> mPlayerLevels = new Dictionary<int, FMetaProtoPlayerLevel>();
	public static Dictionary<int, FMetaProtoPlayerLevel> PlayerLevels { get { return mPlayerLevels; } }

	//_ Level Data
	public static int MaxLevel
	{ get; protected set; }

	//_ Manager
	protected static FSimDataFileList mDataFiles = new FSimDataFileList(
		"FMetaProtoPlayerLevelManager",
		LoadXml
	);


	public static bool LoadXml(XmlElement root)
	{
		bool xSuccess = true;

		//_ Prototypes
		mPlayerLevels.Clear();
		foreach (XmlNode xNode in root.ChildNodes)
		{
			if (xNode.NodeType == XmlNodeType.Element)
			{
				FMetaProtoPlayerLevel xPlayerLevel = new FMetaProtoPlayerLevel();
				bool xLoadSuccess = xPlayerLevel.LoadXml(xNode as XmlElement);

				if (xLoadSuccess)
				{
					if (mPlayerLevels.ContainsKey(xPlayerLevel.Id))
					{
						FCoreUtil.Error("Duplicate PlayerLevel ID: " + xPlayerLevel.Id);
					}
					else
					{
						mPlayerLevels.Add(xPlayerLevel.Id, xPlayerLevel);
						// MaxLevel only grows here. Neither Clear nor LoadXml resets it.
						MaxLevel = Math.Max(MaxLevel, xPlayerLevel.Id);
					}
				}
				else
				{
					xSuccess = false;
				}
			}
		}

		return xSuccess;
	}

	public static FMetaProtoPlayerLevel GetProtoPlayerLevel(int id)
	{
		// Prototypes
		FMetaProtoPlayerLevel xDef = null;
		if (mPlayerLevels.TryGetValue(id, out xDef))
		{
			return xDef;
		}

		return null;
	}

	/// <summary>
	/// Adds the XpCost of levels 2 through the given level. Level 1 or below costs 0. For example,
	/// level 3 gives the cost of level 2 plus the cost of level 3.
	/// </summary>
	public static int GetFullXPNeededForLevel(int level)
	{
		if (level <= 1)
		{
			return 0;
		}

		int xResult = 0;
		for (int i = 2; ; ++i)
		{
			var xMetaLevel = GetProtoPlayerLevel(i);
			if (xMetaLevel != null)
			{
				xResult += xMetaLevel.XpCost;
			}

			// The loop also stops at the first missing level. If level 3 is not loaded, asking for
			// level 5 returns only the cost of level 2.
			if (i >= level || xMetaLevel == null)
			{
				break;
			}
		}

		return xResult;
	}

	public static FSimDataFileList GetDataFiles()
	{
		return mDataFiles;
	}

	/// <summary>
	/// Only the level map is cleared. MaxLevel keeps its value.
	/// </summary>
	public static void Clear()
	{
		mPlayerLevels.Clear();
	}

}

}
