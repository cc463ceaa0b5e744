/*
 * Builds read-only definitions for reward cards, recipes, eggs and crafting stations from proto
 * XML elements. Each type's LoadXml reads its attributes, checks the required ones and returns
 * false to reject the element. It then walks the child elements to build nested objects: a reward
 * card holds levels keyed by level number, and each level holds requirements evaluated against
 * FMetaRequirementData. A crafting station does not parse recipes or eggs itself but looks them up
 * by name in FMeta.CraftingManager, so those must be loaded before any station. Recipes render
 * their slot costs into a string of inline image tags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;


using TangoMeta;
using TangoSim;

// card is created from data inside proto XML

public class FProtoRewardCardLevel
{
	public int Level { get; protected set; }
	public string CollectString { get; protected set; }
	public string ProgressString { get; protected set; }
	public List<FRequirement<TangoMeta.FMetaRequirementData>> RewardRequirements { get; protected set; }

	/// <summary>
	/// Returns false only when Level is missing or negative. Requirement children that
	/// CreateFromXml cannot build, or that fail their own LoadXml, are dropped without failing the
	/// level. The string attributes are read before the level check, so they are set even on a
	/// rejected element.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		Level = root.GetAttrib("Level", -1);
		CollectString = root.GetAttrib("CollectString", string.Empty);
		ProgressString = root.GetAttrib("ProgressString", string.Empty);
		if (Level < 0)
			return false;

		RewardRequirements = new List<FRequirement<TangoMeta.FMetaRequirementData>>();

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement element = node as XmlElement;
			if (element == null)
				continue;
			if (node.Name == "RewardRequirement")
			{
				var req = FRequirement<TangoMeta.FMetaRequirementData>.CreateFromXml(element, TangoMeta.FMeta.LootTableManager);
				if (req != null)
				{
					// Init runs on each new requirement before LoadXml reads its settings from the
					// same element.
					req.Init();
					bool readSuccess = req.LoadXml(element);
					if (readSuccess)
						RewardRequirements.Add(req);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Every requirement must pass, and the loop stops at the first failure. A null or empty list
	/// counts as met.
	/// </summary>
	public bool CheckRewardRequirements(TangoMeta.FMetaRequirementData data)
	{
		if (RewardRequirements != null)
		{
			int numRequires = RewardRequirements.Count;
			for (int i = 0; i < numRequires; i++)
			{
				bool result = RewardRequirements[i].Evaluate(data);
				if (result == false)
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Sums progress and required count over the slottable-cards-owned requirements only; other
	/// types log a warning and are skipped. Returns false when there is none of that type, leaving
	/// both outputs at 0. Example: requirements at 2 of 3 and 4 of 4 give progress 6 and total 7.
	/// </summary>
	public bool GetProgressInfo(TangoMeta.FMetaRequirementData data, out int progress, out int total)
	{
		progress = 0;
		total = 0;
		bool foundRequirement = false;

		if (RewardRequirements != null)
		{
			int numRequires = RewardRequirements.Count;
			for (int i = 0; i < numRequires; i++)
			{
				var prereq = RewardRequirements[i] as TangoMeta.FMetaRequirementSlottableCardsOwned;
				if (prereq == null)
				{
					FCoreUtil.Warning("Trying to get reward card progress for unsupported requirement (" + RewardRequirements[i].GetType().ToString() + ")");
					continue;
				}
				progress += prereq.GetProgress(data);
				total += prereq.Count;
				foundRequirement = true;
			}
		}
		return foundRequirement;
	}

	/// <summary>
	/// Ready only when the summed progress reaches the total: 6 of 7 gives 0.857 and false, while 7
	/// of 7 or 8 of 7 gives true. A zero total, or no progress-capable requirement, also gives
	/// false, even though CheckRewardRequirements passes an empty list.
	/// </summary>
	public bool IsReadyToCollect(TangoMeta.FMetaRequirementData data)
	{
		bool haveProgress = false;
		int progress, total;
		if (GetProgressInfo(data, out progress, out total))
		{
			if (total > 0)
			{
				float perc = (float)progress / (float)total;
				if (perc >= 1.0f)
				{
					haveProgress = true;
				}
			}
		}
		return haveProgress;
	}

	/// <summary>
	/// Returns the faction of the first slottable-cards-owned requirement, logging a warning for
	/// each other requirement before it. Returns an empty string when there is none.
	/// </summary>
	public string GetFaction()
	{
		if (RewardRequirements != null)
		{
			int numRequires = RewardRequirements.Count;
			for (int i = 0; i < numRequires; i++)
			{
				var prereq = RewardRequirements[i] as TangoMeta.FMetaRequirementSlottableCardsOwned;
				if (prereq == null)
				{
					FCoreUtil.Warning("Trying to get reward card progress for unsupported requirement (" + RewardRequirements[i].GetType().ToString() + ")");
					continue;
				}
				return prereq.Faction;
			}
		}
		return "";
	}
}

// card is created from data inside proto XML
public class FProtoRewardCard
{
	public int DBID { get; protected set; }
	public int ProtoCardDBID { get; protected set; }
	public int ImportanceLevel { get; protected set; }

	/// <summary>
	/// Keyed by each RewardLevel's Level attribute, so two levels with the same number make
	/// Dictionary.Add throw during loading.
	/// </summary>
	protected Dictionary<int, FProtoRewardCardLevel> RewardLevels = new Dictionary<int, FProtoRewardCardLevel>();

	/// <summary>
	/// DBID falls back to 0, ProtoCardDBID to -1 and ImportanceLevel to 10. One invalid RewardLevel
	/// rejects the whole card, but levels added before it stay in the dictionary.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		DBID = root.GetAttrib("DBID", 0);
		ProtoCardDBID = root.GetAttrib("ProtoCardDBID", -1);
		ImportanceLevel = root.GetAttrib("ImportanceLevel", 10);

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement element = node as XmlElement;
			if (element == null)
				continue;
			if (node.Name == "RewardLevel")
			{
				FProtoRewardCardLevel rewardCardLevel = new FProtoRewardCardLevel();
				if (!rewardCardLevel.LoadXml(element))
					return false;
				RewardLevels.Add(rewardCardLevel.Level, rewardCardLevel);
			}
		}
		return true;
	}

	public bool CheckRewardRequirements(TangoMeta.FMetaRequirementData data, int level)
	{
		// An unknown level returns false rather than throwing, because ContainsKey is checked
		// before the indexer.
		return RewardLevels.ContainsKey(level) && RewardLevels[level].CheckRewardRequirements(data);
	}

	public FProtoRewardCardLevel GetRewardCardLevel(int level)
	{
		if (RewardLevels == null)
			return null;
		if (RewardLevels.ContainsKey(level))
			return RewardLevels[level];
		return null;
	}

	public int NumRewardLevels()
	{
		if (RewardLevels != null)
		{
			return RewardLevels.Count;
		}
		return 0;
	}
}

public class FProtoRecipe
{
	/// <summary>
	/// Placed between ingredients in GetCraftingItemCostString, never before the first one.
	/// </summary>
	public static readonly string cIngredientSpacing = "   ";

	public uint DBID { get; protected set; }
	public string Name { get; protected set; }
	public string Icon { get; protected set; }
	public string LootTable { get; protected set; }
	public bool SpecificCard { get; protected set; }  // if this is true, then do NOT roll loot, use loot Table name to specify exact card 
	public int SpecificRarity { get; protected set; } // if this is true, then use this rarity for crafting

	public List<FProtoRecipeSlot> RecipeSlots = new List<FProtoRecipeSlot>();

	public bool LoadXml(XmlElement root)
	{
		// NOTE: we allow reparsing so be safe and clear the slots first
		RecipeSlots.Clear();

		DBID = root.GetAttrib("DBID", (uint)0);
		Name = root.GetAttrib("Name", string.Empty);
		Icon = root.GetAttrib("Icon", string.Empty);
		// Appends the extension only when it is missing: "forge" becomes "forge.png" and
		// "forge.png" stays as is. An empty Icon stays empty and is rejected below.
		if (!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png"))
			Icon += ".png";
		LootTable = root.GetAttrib("LootTable", string.Empty);
		SpecificCard = root.GetAttrib("SpecificCard", false);
		SpecificRarity = root.GetAttrib("SpecificRarity", -1);

		if (string.IsNullOrEmpty(Name))
		{
			FCoreUtil.Error("Recipe has an invalid Name");
			return false;
		}
		if (string.IsNullOrEmpty(Icon))
		{
			FCoreUtil.Error("Recipe has an invalid Icon");
			return false;
		}
		// A specific-card recipe may omit LootTable; any other recipe with an empty loot table is
		// rejected.
		if (string.IsNullOrEmpty(LootTable) && SpecificCard == false)
		{
			FCoreUtil.Error("Recipe has an invalid LootTable");
			return false;
		}

		// parse subnodes
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = node as XmlElement;
			if (element.Name == "Slot")
			{
				FProtoRecipeSlot recipeSlot = new FProtoRecipeSlot();
				// A slot that fails to load ends slot parsing, but the recipe still returns true
				// with the slots read before it.
				if (!recipeSlot.LoadXml(element))
					break;
				RecipeSlots.Add(recipeSlot);
			}
		}
		return true;
	}

	/// <summary>
	/// Each slot becomes an image tag for its material icon followed by its count. Example: slots
	/// with counts 2 and 5 give "&lt;image name='A'/&gt; 2   &lt;image name='B'/&gt; 5", where A
	/// and B are what FMaterialCostHelper returns. No slots give an empty string.
	/// </summary>
	public string GetCraftingItemCostString()
	{
		StringBuilder sb = new StringBuilder(64);
		sb.Length = 0;
		for (int ii = 0; ii < RecipeSlots.Count; ii++)
		{
			if (sb.Length > 0)
			{
				sb.Append(cIngredientSpacing);
			}
			sb.AppendFormat("<image name='{0}'/> {1}", TangoMeta.FMaterialCostHelper.GetMaterialIcon(RecipeSlots[ii]), RecipeSlots[ii].Count);
		}
		return sb.ToString();
	}
}

public class FProtoRecipeSlot
{
	public uint RarityDBID { get; protected set; }
	public string ResourceName { get; protected set; }
	public int Count { get; protected set; }

	public bool LoadXml(XmlElement root)
	{
		//set defaults
		RarityDBID = root.GetAttrib("SealRarityDBID", (uint)0);      // sealrarity dbid
		ResourceName = root.GetAttrib("Resource", string.Empty);    // material - resource name
		Count = root.GetAttrib("Count", 1);  // number of seal/resource

		// A slot must name a resource or a nonzero seal rarity, and either one alone is enough.
		// Count falls back to 1.
		if (string.IsNullOrEmpty(ResourceName) && RarityDBID == 0)
		{
			FCoreUtil.Error("RecipeSlot Needs a Resource or a Seal Rarity Defined");
			return false;
		}

		return true;
	}
}

public class FProtoEgg
{
	public uint DBID { get; protected set; }
	public string Name { get; protected set; }
	public string Icon { get; protected set; }
	public int HatchTimeInSeconds { get; protected set; }
	public string LootTable { get; protected set; }
	public bool SpecificCard { get; protected set; }  // if this is true, then do NOT roll loot, use loot Table name to specify exact card 
	public int SpecificRarity { get; protected set; } // if this is true, then use this rarity for crafting


	/// <summary>
	/// Name and Icon are checked before the loot table is read, so a rejection there leaves
	/// LootTable, SpecificCard, SpecificRarity and HatchTimeInSeconds unset. Hatch time falls back
	/// to 300 seconds.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		DBID = root.GetAttrib("DBID", (uint)0);
		Name = root.GetAttrib("Name", string.Empty);
		Icon = root.GetAttrib("Icon", string.Empty);
		if (!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png"))
			Icon += ".png";

		if (string.IsNullOrEmpty(Name))
		{
			FCoreUtil.Error("Egg has an invalid Name");
			return false;
		}
		if (string.IsNullOrEmpty(Icon))
		{
			FCoreUtil.Error("Egg has an invalid Icon");
			return false;
		}

		LootTable = root.GetAttrib("LootTable", string.Empty);
		SpecificCard = root.GetAttrib("SpecificCard", false);
		if (string.IsNullOrEmpty(LootTable) && SpecificCard == false)
		{
			FCoreUtil.Error("Egg has an invalid Loot Table");
			return false;
		}

		SpecificRarity = root.GetAttrib("SpecificRarity", -1);

		HatchTimeInSeconds = root.GetAttrib("HatchTimeInSeconds", 300);

		return true;
	}
}


// card is created from data inside proto XML
public class FProtoCraftingStation
{
	public uint DBID { get; protected set; }
	public string Name { get; protected set; }
	public string Icon { get; protected set; }
	public string Background { get; protected set; }
	public int Uses { get; protected set; }
	public string LocalNotifName { get; protected set; }
	public string HideWithExperiment { get; protected set; }
	public int PanelOrder { get; protected set; }
	public bool QuickReward { get; protected set; }     // client doesn't need to roll card, use the generated name to lookup the card in the loot manager

	public Dictionary<string, FProtoRecipe> Recipes { get; protected set; }
	public Dictionary<string, FProtoEgg> Eggs { get; protected set; }

	public bool LoadXml(XmlElement root)
	{
		DBID = root.GetAttrib("DBID", (uint)0);
		Name = root.GetAttrib("Name", string.Empty);
		Icon = root.GetAttrib("Icon", string.Empty);
		if (!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png"))
			Icon += ".png";
		Background = root.GetAttrib("Background", string.Empty);
		if (!string.IsNullOrEmpty(Background) && !Background.EndsWith(".png"))
			Background += ".png";
		Uses = root.GetAttrib("Uses", -1);
		// These three fall back to the property's current value rather than a constant. On a fresh
		// object a missing attribute leaves null, null and 0; on a reload it keeps the previous
		// value.
		LocalNotifName = root.GetAttrib("LocalNotifName", LocalNotifName);
		HideWithExperiment = root.GetAttrib("HideWithExperiment", HideWithExperiment);
		PanelOrder = root.GetAttrib("PanelOrder", PanelOrder);
		QuickReward = root.GetAttrib("QuickReward", false);
		if (string.IsNullOrEmpty(Name))
		{
			FCoreUtil.Error("CraftingStation has an invalid Name");
			return false;
		}
		if (string.IsNullOrEmpty(Icon))
		{
			FCoreUtil.Error("CraftingStation has an invalid Icon");
			return false;
		}

		// The collections are created only after Name and Icon pass. A rejected station therefore
		// keeps whatever Recipes and Eggs it had before (null on a fresh object), which is why the
		// GetFirst methods test for null.
		Recipes = new Dictionary<string, FProtoRecipe>();
		Eggs = new Dictionary<string, FProtoEgg>();

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = node as XmlElement;
			if (element.Name == "Recipe")
			{
				ParseRecipeNode(element);
			}
			else if (element.Name == "Egg")
			{
				ParseEggNode(element);
			}
		}
		return true;
	}

	/// <summary>
	/// The recipe is shared from FMeta.CraftingManager by name, not parsed here. An unnamed or
	/// unknown recipe logs a warning and is skipped without failing the station, and a name listed
	/// twice makes Dictionary.Add throw.
	/// </summary>
	protected void ParseRecipeNode(XmlElement root)
	{
		string name = root.GetAttrib("Name", "");
		if (string.IsNullOrEmpty(name))
		{
			FCoreUtil.Warning("Crafting station '{0}'({1}) has a recipe without a name", Name, DBID);
			return;
		}

		var recipe = FMeta.CraftingManager.GetProtoRecipeByName(name);
		if (recipe == null)
		{
			FCoreUtil.Warning("Crafting station '{0}'({1}) could not find recipe named '{2}'", Name, DBID, name);
			return;
		}
		Recipes.Add(name, recipe);
	}

	/// <summary>
	/// Works like ParseRecipeNode, but resolves eggs through GetProtoEggByName.
	/// </summary>
	protected void ParseEggNode(XmlElement root)
	{
		string name = root.GetAttrib("Name", "");
		if (string.IsNullOrEmpty(name))
		{
			FCoreUtil.Warning("Crafting station '{0}'({1}) has an egg without a name", Name, DBID);
			return;
		}

		var egg = FMeta.CraftingManager.GetProtoEggByName(name);
		if (egg == null)
		{
			FCoreUtil.Warning("Crafting station '{0}'({1}) could not find egg named '{2}'", Name, DBID, name);
			return;
		}
		Eggs.Add(name, egg);
	}

	/// <summary>
	/// Returns whichever recipe FCoreUtil.First yields from the dictionary's values. Returns null
	/// when the station has none or never finished loading.
	/// </summary>
	public FProtoRecipe GetFirstProtoRecipe()
	{
		if (Recipes == null)
			return null;
		if (Recipes.Count == 0)
			return null;

		return FCoreUtil.First(Recipes.Values);
	}

	/// <summary>
	/// Works like GetFirstProtoRecipe, but over the eggs.
	/// </summary>
	public FProtoEgg GetFirstProtoEgg()
	{
		if (Eggs == null)
			return null;
		if (Eggs.Count == 0)
			return null;

		return FCoreUtil.First(Eggs.Values);
	}
}
