/*
 * Loads one player feature definition from XML (its name, loot table, visibility and any Require
 * child elements) and later tests those requirements against player data, reporting a pass through
 * a callback the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using TangoMeta;

public class FProtoPlayerFeature
{
	#region Data Members
	public List<FRequirement<FMetaRequirementData>> Requirements { get; protected set; }

	protected string mName = string.Empty;
	public string Name { get { return mName; } }


	protected string mLootTable = string.Empty;
	public string LootTable { get { return mLootTable; } }

	protected bool mVisible = true;
	public bool Visible { get { return mVisible; } }
	#endregion

	#region Functions
	public bool LoadXml(XmlElement root)
	{
		mName = FXmlElementExtensions.GetAttrib(root, "Name", string.Empty);
		mLootTable = FXmlElementExtensions.GetAttrib(root, "LootTable", string.Empty);
		mVisible = FXmlElementExtensions.GetAttrib(root, "Visible", mVisible);
		// Created before the name check, so even a rejected feature has an empty, non-null list.
		Requirements = new List<FRequirement<FMetaRequirementData>>();

		if (!FCoreUtil.Valid(mName))
		{
			FCoreUtil.Error("Player Feature has an invalid Name");
			return false;
		}
		
		foreach (XmlNode node in root.ChildNodes)
		{
			if(node.NodeType == XmlNodeType.Element)
			{
				var requireNode = node as XmlElement;
				if(requireNode == null)
					continue;

				if(node.Name != "Require")
					continue;
				
				// A Require element that cannot be created or loaded is skipped silently, without
				// failing the feature.
				var req = FRequirement<FMetaRequirementData>.CreateFromXml(requireNode, FMeta.LootTableManager);
				if(req == null)
					continue;

				req.Init();
				bool ok = req.LoadXml(requireNode);

				if(!ok)
					continue;

				Requirements.Add(req);
			}
		}

		return true;
	}

	/// <summary>
	/// Every requirement must pass, and the loop stops at the first failure; with no requirements
	/// the check passes, and unlockFunc gets Name and LootTable on each passing call.
	/// </summary>
	public bool CheckRequirements(FMetaRequirementData data, Action<string, string> unlockFunc)
	{
		if (Requirements != null)
		{
			int count = Requirements.Count;
			for (int i = 0; i < count; ++i)
			{
				if (!Requirements[i].Evaluate(data))
					return false;
			}
		}

		if (unlockFunc != null)
		{
			unlockFunc(Name, LootTable);
		}

		return true;
	}
	#endregion
}
