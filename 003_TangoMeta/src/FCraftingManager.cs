/*
 * Holds crafting prototype data parsed from XML: crafting stations, craft loot tables keyed by
 * rarity, eggs and recipes. Each one is loaded by its own Load method into a list, and later
 * lookups search that list linearly. Each loader clears its lists first, so calling it again
 * replaces the data rather than merging it. Each loader stops at the first child that fails,
 * keeping whatever was added before it. Lookups return the first match in file order, or null or
 * an empty string when nothing matches.
 */
using System.Collections.Generic;
using System.Xml;


public class FCraftingManager
{
    public List<FProtoCraftingStation> CraftingStations
    {
        get { return mCraftingStations; }
    }

    /// <summary>
    /// Set only by LoadCraftingXml from a DefaultLootTable element; when that element lacks a Name
    /// attribute, the previous value is passed as the default and kept.
    /// </summary>
    public string DefaultLootTable
    {
        get;
        protected set;
    }

    public List<FCraftLootData> CraftLootData
    {
        get { return mCraftLootData; }
    }

    public enum CraftSlotIdentifier
    {
        Slot1 = 0,
        Slot2 = 1,
        Slot3 = 2
    }

    protected List<FProtoCraftingStation> mCraftingStations = new List<FProtoCraftingStation>();
    protected List<FCraftLootData> mCraftLootData = new List<FCraftLootData>();

    public List<FProtoEgg> mProtoEggs = new List<FProtoEgg>();
    public List<FProtoRecipe> mProtoRecipes = new List<FProtoRecipe>();

    //-----------------------------
    // CraftingStation
    public bool LoadCraftingXml(XmlElement root)
    {
        // Both lists are emptied before parsing so a reload replaces the old stations and loot
        // tables; DefaultLootTable is not reset here.
        mCraftLootData.Clear();
        mCraftingStations.Clear();

        bool success = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement elem = node as XmlElement;

                // Elements with any other name are skipped; the three name checks are separate
                // ifs, but an element can match only one of them.
                if (elem.Name == "CraftingStation")
                {
                    FProtoCraftingStation protoStation = LoadCraftingStationXml(elem);
                    if (protoStation == null)
                    {
                        success = false;
                        break;
                    }
                }

                if (elem.Name == "LootTable")
                {
                    FCraftLootData lootData = LoadCraftLootTableXml(elem);
                    if (lootData == null)
                    {
                        success = false;
                        break;
                    }
                }

                if (elem.Name == "DefaultLootTable")
                {
                    // When several DefaultLootTable elements appear, the last one carrying a Name
                    // wins.
                    DefaultLootTable = elem.GetAttrib("Name", DefaultLootTable);
                }
            }
        }
        return success;
    }

    public FCraftLootData LoadCraftLootTableXml(XmlElement child)
    {
        FCraftLootData protoLoot = new FCraftLootData();
        if (protoLoot == null)
        {
            return null;
        }

        // On success the entry is appended to mCraftLootData; on failure the error is logged and
        // the object is still returned, but it is not listed.
        bool loaded = protoLoot.LoadXml(child);
        if (loaded)
        {
            mCraftLootData.Add(protoLoot);
        }
        else
        {
            FCoreUtil.Error("Error loading Craft Loot data name '" + protoLoot.Name + "'.");
        }
        return protoLoot;
    }

    /// <summary>
    /// Scans loot tables in load order and returns the LootTable of the first whose RarityDBID
    /// matches, so later duplicates are never reached; returns string.Empty when none match or
    /// nothing is loaded.
    /// </summary>
    public string FindRarityLootTable(int rarityDBID)
    {
        string lootTable = string.Empty;
        for (int i = 0; i < mCraftLootData.Count; ++i)
        {
            if (mCraftLootData[i].RarityDBID == rarityDBID)
            {
                lootTable = mCraftLootData[i].LootTable;
                break;
            }
        }
        return lootTable;
    }

    public FProtoCraftingStation LoadCraftingStationXml(XmlElement child)
    {
        FProtoCraftingStation protoStation = new FProtoCraftingStation();
        if (protoStation == null)
        {
            return null;
        }

        // Same pattern as the loot loader: the station is appended only when LoadXml succeeds, and
        // is logged and returned unlisted otherwise.
        bool loaded = protoStation.LoadXml(child);
        if (loaded)
        {
            mCraftingStations.Add(protoStation);
        }
        else
        {
            FCoreUtil.Error("Error loading Crafting Station name '" + protoStation.Name + "'.");
        }
        return protoStation;
    }

    /// <summary>
    /// Linear search by exact, case-sensitive name; with duplicate names the earliest loaded
    /// station is returned.
    /// </summary>
    public FProtoCraftingStation GetProtoCraftingStation(string name)
    {
        if (mCraftingStations == null)
        {
            return null;
        }
        for (int i = 0; i < mCraftingStations.Count; i++)
        {
            if (mCraftingStations[i].Name == name)
            {
                return mCraftingStations[i];
            }
        }
        return null;
    }

    public FProtoCraftingStation GetProtoCraftingStation(uint dbid)
    {
        if (mCraftingStations == null)
        {
            return null;
        }
        for (int i = 0; i < mCraftingStations.Count; i++)
        {
            if (mCraftingStations[i].DBID == dbid)
            {
                return mCraftingStations[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a new array copy, so callers cannot change the manager's list through it.
    /// </summary>
    public FProtoCraftingStation[] GetAllProtoCraftingStations()
    {
        if (mCraftingStations == null)
        {
            return new FProtoCraftingStation[0];
        }
        return mCraftingStations.ToArray();
    }

    //------------------------
    // Eggs
    public bool LoadEggsXml(XmlElement root)
    {
        // Cleared first; an Egg that fails LoadXml ends the loop with a false result, leaving the
        // eggs loaded before it in the list.
        mProtoEggs.Clear();

        bool success = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
				if (child.Name == "Egg")
                {
                    FProtoEgg protoEgg = new FProtoEgg();
                    if (protoEgg.LoadXml(child))
                    {
                        mProtoEggs.Add(protoEgg);
                    }
                    else
                    {
                        success = false;
                        break;
                    }
                }
            }
        }
        return success;
    }

	public FProtoEgg GetProtoEggByDBID(int dbid)
    {
		if (mProtoEggs == null)
        {
            return null;
        }
		for (int i = 0; i < mProtoEggs.Count; ++i)
        {
			// Both sides are widened to long before comparing, so the int argument matches DBID by
			// numeric value.
			if ((long)(mProtoEggs[i].DBID) == dbid)
            {
				return mProtoEggs[i];
            }
        }
        return null;
    }

	public FProtoEgg GetProtoEggByName(string eggName)
    {
		if (mProtoEggs == null)
        {
            return null;
        }
		for (int i=0; i< mProtoEggs.Count; ++i)
        {
			if (mProtoEggs[i].Name == eggName)
            {
				return mProtoEggs[i];
            }
        }
        return null;
    }

    //----------------------
    // Recipes
    public bool LoadRecipeXml(XmlElement root)
    {
        // Same load rules as eggs: a reload replaces the list, and the first failing Recipe stops
        // parsing and returns false.
        mProtoRecipes.Clear();

        bool success = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                XmlElement child = node as XmlElement;
				if (child.Name == "Recipe")
                {
                    FProtoRecipe protoRecipe = new FProtoRecipe();
                    if (protoRecipe.LoadXml(child))
                    {
                        mProtoRecipes.Add(protoRecipe);
                    }
                    else
                    {
                        success = false;
                        break;
                    }
                }
            }
        }
        return success;
    }

    public FProtoRecipe GetProtoRecipeByDBID(int dbid)
    {
        if (mProtoRecipes == null)
        {
            return null;
        }
		for (int i = 0; i < mProtoRecipes.Count; ++i)
        {
			if ((long)(mProtoRecipes[i].DBID) == dbid)
            {
				return mProtoRecipes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first recipe in load order with an exactly equal name, or null.
    /// </summary>
    public FProtoRecipe GetProtoRecipeByName(string recipeName)
    {
        if (mProtoRecipes == null)
        {
            return null;
        }
		for (int i=0; i< mProtoRecipes.Count; ++i)
		{
			if (mProtoRecipes[i].Name == recipeName)
            {
				return mProtoRecipes[i];
            }
        }
        return null;
    }
}
