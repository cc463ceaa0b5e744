/*
 * Keeps loot tables by name and acts as the factory the generic loot and requirement code calls
 * while parsing. Child elements named String become result leaves whose result is their Name
 * attribute, other elements go to the shared node factory, and requirements go to FVisRequirement.
 * LoadXml replaces the whole set, while AddLootTables merges one more file into it.
 */
using System.Collections.Generic;
using System.Xml;

public class FVisLootTableManager : ILootTableManager<FVisWorld, string>, IRequirementManager<FVisWorld>
{
	protected Dictionary<string, FVisLootTable>	mLootTables = new Dictionary<string, FVisLootTable>();

	public FVisLootTableManager()
	{
	}

	public Dictionary<string, FVisLootTable> LootTables
	{
		get { return mLootTables; }
	}

	public bool AddLootTables(string filename)
	{
		XmlElement xmlRoot = FUtil.LoadXmlAsset(filename);
		if (xmlRoot == null)
		{
			return false;
		}

		// Snapshot taken before LoadXml clears the map; copying it back afterwards means a table
		// already loaded keeps its entry when the new file reuses its name.
		Dictionary<string, FVisLootTable> previous = new Dictionary<string, FVisLootTable>(mLootTables);
		LoadXml(xmlRoot);
		foreach (KeyValuePair<string, FVisLootTable> pair in previous) mLootTables[pair.Key] = pair.Value;
		return true;
	}

	public bool LoadXml(XmlElement root)
	{
		bool ret = true;

		mLootTables.Clear();

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element) continue;

			// Create and load the vis loot table
			FVisLootTable lootTable = new FVisLootTable();
			// A failed table makes the result false, but loading continues with the next element;
			// with duplicate names the first table read is kept.
			bool loadSuccess = lootTable.LoadXml(node as XmlElement);
			if (loadSuccess)
			{
				if (mLootTables.ContainsKey(lootTable.Name)) continue;

				mLootTables.Add(lootTable.Name, lootTable);
			}
			else
			{
				ret = false;
			}
		}

		return ret;
	}

	public FVisLootTable GetLootTable(string name)
	{
		FVisLootTable ret = null;
		if (mLootTables.TryGetValue(name, out ret))
		{
			return ret;
		}

		return null;
	}

	public void Clear()
	{
		mLootTables.Clear();
	}

	// ILootTableManager<FVisWorld, string> implementation

	public FLootNode<FVisWorld, string> GetRootNode(string name)
	{
		FVisLootTable lootTable = GetLootTable(name);
		if (lootTable == null)
		{
			return null;
		}

		return lootTable.Root;
	}

	public FLootNode<FVisWorld, string> AllocateNodeForXmlElement(XmlElement xmlNode)
	{
		if (xmlNode.Name == "String")
		{
			return new FLootNodeResult<FVisWorld, string>(this);
		}
		return FLootNode<FVisWorld, string>.AllocateNodeForXmlElement(xmlNode, this);
	}

	public string GetResultForXmlElement(XmlElement xmlNode)
	{
		return xmlNode.GetAttrib("Name");
	}

	// IRequirementManager<FVisWorld> implementation

	public FRequirement<FVisWorld> AllocateRequirementForXmlElement(XmlElement element)
	{
		return FVisRequirement.AllocateRequirementForXmlElement(element);
	}
}
