/*
 * Loads named loot tables from XML files and looks them up by name. FSimLootTableManager registers
 * its LoadXml as the handler for a data file list, so each file added through AddLootTables is
 * parsed into FSimLootTable objects. Each table is rooted at an FLootNodeAnd, and its child nodes
 * are built through the manager's allocation callbacks. Evaluate passes the world, a result list
 * and a random source to the root node, which appends result names to the list.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
	[Serializable]
	public class FSimLootTable
	{
		public string Name;

		/// <summary>
		/// The root is built with the global FSim.LootTableManager, which is not necessarily the
		/// manager loading this table.
		/// </summary>
		public FLootNode<FSimWorld, string> Root = new FLootNodeAnd<FSimWorld, string>(FSim.LootTableManager);

		public void Evaluate(FSimWorld simWorld, List<string> resultItems, FRandom random)
		{
			this.Root.Evaluate(simWorld, resultItems, random);
		}

		public bool LoadXml(XmlElement xmlRoot)
		{
			// XmlElement.GetAttribute returns an empty string when Name is absent, so such a table
			// is stored under the empty key.
			this.Name = xmlRoot.GetAttribute("Name");

			// mixing FSimxml with FXml, ought to be ok since they both use XmlElement as their xml data holder.
			bool success = this.Root.LoadXml(xmlRoot);

			return success;
		}
	}

	public class FSimLootTableManager : ILootTableManager<FSimWorld, string>, IRequirementManager<FSimWorld>
	{
		protected FSimDataFileList mDataFiles;

		public Dictionary<string, FSimLootTable> LootTables { get { return this.mLootTables; } }
		protected Dictionary<string, FSimLootTable> mLootTables = new Dictionary<string, FSimLootTable>();


		public FSimLootTableManager()
		{
			this.mDataFiles = new FSimDataFileList("FSimLootTableManager", this.LoadXml);
		}

		/// <summary>
		/// This can be called multiple times to load files...
		/// </summary>
		public bool AddLootTables(string filename)
		{
			// The count difference reports only net growth, so tables that replace existing names
			// are not counted. The method always returns true.
			int before = this.mLootTables.Count;
			this.mDataFiles.AddCanonicalFile(filename);
			FSim.LogFile("FSimLootTableManager::CreateFromXmlFile: Complete, loaded " + (this.mLootTables.Count - before) + " LootTables from '" + filename + "'.");

			return true;
		}

		public bool LoadXml(XmlElement root)
		{
			bool success = true;
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					FSimLootTable newTable = new FSimLootTable();
					bool thisSuccess = newTable.LoadXml(node as XmlElement);
					if (thisSuccess)
					{
						// A later table with the same name overwrites the earlier one. A table
						// that fails to load is not stored, but its siblings still load and the
						// overall result becomes false.
						this.mLootTables[newTable.Name] = newTable;
					}
					else
						success = false;
				}
			}
			return success;
		}


		public FSimLootTable GetLootTable(string name)
		{
			FSimLootTable result = null;
			// A null name makes TryGetValue throw ArgumentNullException.
			if (this.mLootTables.TryGetValue(name, out result))
				return result;
			return null;
		}

		#region PersistencyBase Save/Load

		public FSimDataFileList GetDataFiles()
		{
			return this.mDataFiles;
		}

		public void Clear()
		{
			this.mLootTables.Clear();
		}
		#endregion

		#region ILootTableManager<FSimWorld, string>

		public FLootNode<FSimWorld, string> GetRootNode(string name)
		{
			FSimLootTable table = this.GetLootTable(name);
			if (table == null)
				return null;
			return table.Root;
		}

		public FLootNode<FSimWorld, string> AllocateNodeForXmlElement(XmlElement xmlNode)
		{
			// Elements named "String" become result nodes. All other element names go to the base
			// allocator.
			if (xmlNode.Name == "String")
			{
				return new FLootNodeResult<FSimWorld, string>(this);
			}

			return FLootNode<FSimWorld, string>.AllocateNodeForXmlElement(xmlNode, this);
		}

		public string GetResultForXmlElement(XmlElement xmlNode)
		{
			// A result's value is the element's Name attribute.
			return xmlNode.GetAttrib("Name");
		}
		#endregion

		public FRequirement<FSimWorld> AllocateRequirementForXmlElement(XmlElement element)
		{
			return FSimRequirement.AllocateRequirementForXmlElement(element);
		}
	}


}
