using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A named debris loot table: its root node picks the gib prefabs a break spawns.
/// </summary>
public class FGibLootTable
{
	public string Name;
	public FLootNode<FVisPlayer, GameObject> Root = new FLootNodeAnd<FVisPlayer, GameObject>(FApp.GibLootTableManager);

	public FGibLootTable()
	{
	}

	public void Evaluate(FVisPlayer visPlayer, List<GameObject> resultItems, FRandom random)
	{
		Root.Evaluate(visPlayer, resultItems, random);
	}

	public bool LoadXml(XmlElement xmlRoot)
	{
		Name = xmlRoot.GetAttribute("Name");
		return Root.LoadXml(xmlRoot);
	}
}
