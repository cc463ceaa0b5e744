using System;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using TangoMeta;
using TangoSim;

namespace TangoMeta
{
    [Serializable]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "These are created via reflection.")]
    public class FMetaLootTable
    {
        public int DBID;
        public string Name;
        public FLootNode<FMetaRequirementData, FMetaChange> Root = new FLootNodeAnd<FMetaRequirementData, FMetaChange>(FMeta.LootTableManager);

        #region Methods
        public void Evaluate(FMetaRequirementData data, List<FMetaChange> resultItems, FRandom random)
        {
            Root.Evaluate(data, resultItems, random);
        }

        public bool LoadXml(XmlElement xmlRoot)
        {
            Name = xmlRoot.GetAttribute("Name");
            DBID = xmlRoot.GetAttrib("DBID", -1);
            // -1 is the default when DBID is missing, so a table cannot use -1 as a real DBID.
            if (DBID == -1)
            {
                FCoreUtil.Error("MetaLootTable with Name={0} does not have a DBID", Name);
                return false;
            }

            return Root.LoadXml(xmlRoot);
        }
        #endregion
    }
}

namespace TangoMeta
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "These are created via reflection.")]
    public class FMetaLootTableManager : ILootTableManager<FMetaRequirementData, FMetaChange>, IRequirementManager<FMetaRequirementData>
    {
        #region Members
        public Dictionary<string, FMetaLootTable> LootTables
        {
            get { return mLootTables; }
        }

        protected Dictionary<string, FMetaLootTable> mLootTables = new Dictionary<string, FMetaLootTable>();
        // A new and unique identifier for each loot table
        public Dictionary<int, FMetaLootTable> mDBIDs = new Dictionary<int, FMetaLootTable>();


        protected FSimDataFileList mDataFiles;

        #endregion

        #region Methods


        public FMetaLootTableManager()
        {
            // The list calls LoadXml for each file it loads.
            mDataFiles = new FSimDataFileList("FMetaLootTableManager", LoadXml); // Load and Validate
        }

        public bool AddLootTables(string filename)
        {
            int oldCount = mLootTables.Count;
            // The logged count is the net number of new names, so replaced tables are not counted.
            mDataFiles.AddCanonicalFile(filename);
            FCoreUtil.Log("FMetaLootTableManager::CreateFromXmlFile: Complete, loaded " + (mLootTables.Count - oldCount) + " LootTables from '" + filename + "'.");
            return true;
        }

        public bool LoadXml(XmlElement root)
        {
            bool success = true;

            // Iterate through the top level loot tables
            foreach (XmlNode childNode in root.ChildNodes)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    // Create a loot table object
                    FMetaLootTable lootTable = new FMetaLootTable();

                    // Load from Xml into our object
                    bool success1 = lootTable.LoadXml(childNode as XmlElement);
                    if ( success1 )
                    {
                        // Put it in the loot table list
                        FMetaLootTable found = mLootTables.Get(lootTable.Name);
                        // A table with an existing name and the same DBID replaces the earlier
                        // one.
                        if ( found != null )
                        {
                            if ( found.DBID != lootTable.DBID )
                            {
                                FCoreUtil.Error(
                                    "Duplicate loot table name: " + lootTable.Name +
                                    " with mismatched DBIDs -- ignoring");
                                continue;
                            }
                        }
                        else
                        {
                            // A new name whose DBID is taken by another table is skipped, keeping
                            // the first table.
                            if ( mDBIDs.ContainsKey( lootTable.DBID ) )
                            {
                                FCoreUtil.Error(
                                    "Duplicate loot table DBID. Tables '{0}' and '{1}' both use DBID {2}.", lootTable.Name, mDBIDs[ lootTable.DBID ].Name, lootTable.DBID );
                                continue;
                            }
                        }
                        mDBIDs[ lootTable.DBID ] = lootTable;
                        mLootTables[ lootTable.Name ] = lootTable;
                    }
                    else
                    {
                        // A table that fails to load makes the whole call report failure, but the
                        // other tables still load.
                        success = false;
                    }
                }
            }

            return success;
        }

        public FMetaLootTable GetLootTable(string name)
        {
            FMetaLootTable lootTable = null;

            if (mLootTables.TryGetValue(name, out lootTable))
            {
                return lootTable;
            }

            return null;
        }

        public FSimDataFileList GetDataFiles()
        {
            return mDataFiles;
        }

        public void Clear()
        {
            mLootTables.Clear();
            mDBIDs.Clear();
        }

        #region Loot Evaluation

        /// <summary> Given a name, finds the root node of the loot table. </summary>
        public FLootNode<FMetaRequirementData, FMetaChange> GetRootNode(string name)
        {
            FMetaLootTable lootTable = GetLootTable(name);
            if (lootTable == null)
            {
                return null;
            }

            return lootTable.Root;
        }
        #endregion

        /// <summary>
        /// Given a Xml node, return a new FLootNode
        /// </summary>
        public FLootNode<FMetaRequirementData, FMetaChange> AllocateNodeForXmlElement(XmlElement xmlNode)
        {
            switch (xmlNode.Name)
            {
                case "String":
                    return new FMetaLootNodeString(this);
                case "CardGroup":
                    return new FMetaLootNodeCardGroup(this);
                case "ShardGroup":
                    return new FMetaLootNodeShardGroup(this);
                default:
                    // Unknown element names fall back to the generic node types.
                    return FLootNode<FMetaRequirementData, FMetaChange>.AllocateNodeForXmlElement(xmlNode, this);
            }
        }

        FMetaChange ILootTableManager<FMetaRequirementData, FMetaChange>.GetResultForXmlElement(XmlElement xmlNode)
        {
            return FMetaChange.CreateFromLootString(xmlNode.GetAttrib("Name"), xmlNode.GetAttrib("Count", 1));
        }

        public FRequirement<FMetaRequirementData> AllocateRequirementForXmlElement(XmlElement element)
        {
            return FMetaRequirement.AllocateRequirementForXmlElement(element);
        }
        #endregion

        [FLootNodeScriptMethod("DistributeValue")]  // Used to reference this script from loot xml.
        public class ScriptDistributeValue : FLootNodeScriptHandler<FMetaRequirementData, FMetaChange>
        {

            // Total value to distribute between the scoped nodes
            public int Amount = -1;

            // Value to always give to each node. Functionally, The count is (Amount - (Floor * Nodes)) + Floor. 
            public int Floor = 1;

            public override bool LoadXml(XmlElement root)
            {
                if (root == null)
                {
                    return false;
                }

                Amount = root.GetAttrib("Amount", Amount);
                // Amount starts at -1, so a missing Amount attribute fails the load.
                if (Amount < 1)
                {
                    return false;
                }

                Floor = root.GetAttrib("Floor", Floor);
                if (Floor < 0)
                {
                    return false;
                }

                return true;
            }

            // Iterate through the results scoped to this node, divvying up the results between the children nodes
            public override void Apply(FLootNodeScript<FMetaRequirementData, FMetaChange> scriptNode, List<FMetaChange> scopedResults, FRandom random)
            {
                if (scriptNode == null || scopedResults == null || scopedResults.Count == 0 || random == null)
                {
                    return;
                }

                // Store the amount to be distributed to each loot table.
                int[] buckets = new int[scopedResults.Count];

                // The total amount to distribute from.
                int remainingAmount = Amount;

                // Initialize the buckets ahead of randomizing. 
                // By doing so, we can pick a random bucket and increment it in Amount # of rolls and avoid remainder issues.
                for (int i = 0; i < buckets.Length; i++)
                {
                    buckets[i] = Floor;
                    // If Floor times the count exceeds Amount, remainingAmount goes negative, no
                    // random picks happen, and each result gets just Floor.
                    remainingAmount -= Floor;
                }

                // Randomly pick a bucket and increment, until we have distributed the total amount.
                while (remainingAmount > 0)
                {
                    // RangeInt is called with inclusive bounds here, so every index up to Length -
                    // 1 can be picked.
                    int roll = random.RangeInt(0, buckets.Length - 1, "FSimLootNodeScript - ScriptDistributeValue bucket roll");
                    buckets[roll]++;
                    remainingAmount--;
                }

                // Assigned the values determined above to the scoped results.
                for (int i = 0; i < scopedResults.Count; i++)
                {
                    // Overwrites each result's quantity; the buckets add up to Amount only when
                    // the floors fit within it.
                    scopedResults[i].Quantity = buckets[i];
                }
            }
        }
    }
}
