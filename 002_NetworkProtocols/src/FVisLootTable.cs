/*
 * Wraps a named loot table around an And root node: LoadXml takes Name from the element and passes
 * that same element to the root, and Evaluate passes the world, result list and random source to
 * the root.
 */
using System.Collections.Generic;
using System.Xml;

public abstract class FVisLootNode : FLootNode<FVisWorld, string>
{
	private FVisLootNode(FVisLootTableManager manager) : base(manager)
	{
	}
}

public class FVisLootTable
{
	public string		Name;
	public FLootNode<FVisWorld, string>	Root = new FLootNodeAnd<FVisWorld, string>(FApp.VisLootTableManager);

	public FVisLootTable()
	{
	}

	public void Evaluate(FVisWorld visWorld, List<string> resultItems, FRandom random)
	{
		Root.Evaluate(visWorld, resultItems, random);
	}

	public bool LoadXml(XmlElement xmlRoot)
	{
		Name = xmlRoot.GetAttribute("Name");
		return Root.LoadXml(xmlRoot);
	}
}
