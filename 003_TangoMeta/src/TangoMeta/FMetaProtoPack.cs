/*
 * Holds one store pack definition read from XML. It covers prices in gold, gems or real money,
 * display strings, purchase limits and the requirements a player must meet. LoadXml sets every
 * field from attributes and then builds the Require child elements into a requirement list.
 * CheckRequirements then needs all of those requirements to pass. GetLootTable picks which loot
 * table an opened pack uses. Where the pack defines a run of numbered tables, it uses the player's
 * open count for this pack, and falls back to the base table otherwise.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using TangoSim;
using BXPCoreUtil;

namespace  TangoMeta
{

public class FMetaProtoPack
{
	/// <summary>
	/// DBIDs of the packs that commands grant by id (Packs.xml).
	/// </summary>
	public enum IDS : uint
	{
		NewPlayerGift = 1,
		GemPass = 101,
		DetentionCampaign = 201,
		DetentionCampaignEgg = 202,
	}

	public uint DBID { get; protected set; }
	public string Name { get; protected set; }
	public const string cStoreID = "StoreID";

	/// <summary>
	/// For example, a category "Gems" gives "StoreCostMult.Gems".
	/// </summary>
	public static string GetExperimentNameForCategory(string categoryName)
	{
		return string.Format("StoreCostMult.{0}", categoryName);
	}

	/// <summary>
	/// For example, a pack named "Starter" gives "StoreItemSalePrice.Starter".
	/// </summary>
	public static string GetExperimentNameForStoreItemSalePrice(string packName)
	{
		return string.Format("StoreItemSalePrice.{0}", packName);
	}

	public static string GetExperimentNameForStoreItemAvailable(string packName)
	{
		return string.Format("StoreItemAvailable.{0}", packName);
	}

	public string StoreCategory { get; protected set; }
	public string StoreBackground { get; protected set; }
	public string StoreImage { get; protected set; }
	public string InfoImage { get; protected set; }

	public bool IsCampaign { get; protected set; }
	public bool IsChallenge { get; protected set; }
	public string PlayGroupName { get; protected set; }
	public bool IsGemPass { get; protected set; }
	public bool AllowMultiPurchase { get; protected set; }
	public string TitleBackgroundColor { get; protected set; }
	public string OpenPackImage { get; protected set; }
	public string StoreName { get; protected set; }
	public string StoreTitle { get; protected set; }
	public string StoreDescription { get; protected set; }
	public bool ShowHintButton { get; protected set; }
	public string LootTableName { get; protected set; }
	public string StoreID { get; set; }
	public string ExternalCostString { get; set; }
	public float Cost { get; set; }
	public int USDCost { get; set; }
	public bool ExternalCostLoaded { get; set; }
	public bool SinglePurchase { get; set; }
	public bool AutoOpen { get; set; }
	public int UnlockedAtLevel { get; set; }
	public UInt64 PurchaseLimit { get; set; }
	public string ISOCurrencyCode { get; set; }
	public int GoldCost { get; protected set; }
	public int GemsCost { get; protected set; }
	public int StoreQuantity { get; protected set; }
	public bool Disabled { get; protected set; }
	/// <summary>
	/// LoadXml uses this value as the attribute default, so it stays "GenericPack" when the XML
	/// leaves RewardStyle out.
	/// </summary>
	public string RewardStyle = "GenericPack";
	public string AdornmentText { get; protected set; }
	public UInt64 CheckOpenCount { get; protected set; } //- how many times this pack has been opened to determine which loot table of a set to use
	public bool OnSale { get; protected set; }
	public bool LessFriction { get; protected set; }

	public string CampaignMapImage { get; protected set; }

	//- List of requirements, all must be satisfied
	public List<FRequirement<FMetaRequirementData>> Requirements { get; protected set; }

	public string UnopenedLocalNotifName { get; protected set; }
	public bool QuickBuy { get; set; }

	public bool SkipRandomize { get; protected set; }



	public bool HasStoreCategory {
		get { return (!string.IsNullOrEmpty(StoreCategory));}
	}

	public bool IsSoftCurrencyItem
	{
		// True only when a gold or gem price is set and the real-money Cost is zero or less.
		get {return (GoldCost > 0 || GemsCost > 0) && Cost <= 0;}
	}

	public int BonusRewardPos { get; protected set; }

	public bool LimitedTimeOffer { get; protected set; }

	public bool StarterPack { get; protected set; }

	/// <summary>
	/// Because of the Conditional attribute, calls to this method are removed unless the DEBUG_IAP
	/// symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_IAP")]
	public static void Log(string str)
	{
		FCoreUtil.Log(string.Format("DEBUG_IAP: {0}", str));
	}

	public void CancelPurchase()
	{
	}

	/// <summary>
	/// UnlockedAtLevel defaults to -1, so a pack without that attribute passes for any player level
	/// of -1 or higher.
	/// </summary>
	public bool CanPurchase(FPlayerMeta playerMeta)
	{
		if (playerMeta.PlayerLevel < UnlockedAtLevel)
		{
			return false;
		}

		return true;
	}

	public bool IsIAP
	{
		// A pack counts as an in-app purchase only when its StoreID attribute is present and not
		// empty.
		get { return !string.IsNullOrEmpty(StoreID);}
	}

	public bool LoadXml(XmlElement xmlRoot)
	{
		DBID = xmlRoot.GetAttrib<uint>("DBID", 0);

		Name = xmlRoot.GetAttribute("Name");

		StoreCategory = xmlRoot.GetAttrib<string>("StoreCategory", "");
		StoreBackground = xmlRoot.GetAttrib<string>("StoreBackground", "");
		StoreImage = xmlRoot.GetAttrib<string>("StoreImage", "");
		InfoImage = xmlRoot.GetAttrib<string>("InfoImage", "");
		IsGemPass = xmlRoot.GetAttrib<bool>("IsGemPass", false);
		IsCampaign = xmlRoot.GetAttrib<bool>("IsCampaign", false);
		IsChallenge = xmlRoot.GetAttrib<bool>("IsChallenge",false);
		PlayGroupName = xmlRoot.GetAttrib<string>("PlayGroupName", "");
		AllowMultiPurchase = xmlRoot.GetAttrib<bool>("AllowMultiPurchase", false);
		CampaignMapImage = xmlRoot.GetAttrib<string>("CampaignMapImage");
		LessFriction = xmlRoot.GetAttrib<bool>("LessFriction", false);
		TitleBackgroundColor = xmlRoot.GetAttrib<string>("TitleBackgroundColor", "");
		OpenPackImage = xmlRoot.GetAttrib<string>("OpenPackImage","");

		// These display strings come from Name rather than from XML attributes.
		StoreName = string.Format("Store.VisibleName.{0}", Name);
		StoreTitle = string.Format("Store.Title.{0}", Name);

		if (string.IsNullOrEmpty(StoreTitle))
		{
			StoreTitle = StoreName;
		}


		// A description string is built only for packs that have a store category. Otherwise it is
		// empty.
		if (!string.IsNullOrEmpty(StoreCategory))
		{
			StoreDescription = string.Format("Store.Details.{0}", Name);
		}
		else
		{
			StoreDescription = "";
		}

		LootTableName = xmlRoot.GetAttribute("LootTable");

		GoldCost = xmlRoot.GetAttrib<int>("GoldCost", 0);
		GemsCost = xmlRoot.GetAttrib<int>("GemsCost", 0);
		SkipRandomize = xmlRoot.GetAttrib<bool>("SkipRandomize", false);
		BonusRewardPos = xmlRoot.GetAttrib<int>("BonusRewardPos", 0);
		StoreQuantity = xmlRoot.GetAttrib<int>("StoreQuantity", 1);
		OnSale = xmlRoot.GetAttrib<bool>("OnSale", false);
		LimitedTimeOffer = xmlRoot.GetAttrib<bool>("LimitedTimeOffer", false);
		StarterPack = xmlRoot.GetAttrib<bool>("StarterPack",false);

		// StoreQuantity is clamped to at least 1. A zero or negative value becomes 1.
		if (StoreQuantity < 1)
		{
			StoreQuantity = 1;
		}


		// A quantity above 1 is kept only if the pack has a loot table or a gold or gem price.
		// Otherwise it falls back to 1.
		if (StoreQuantity > 1 && string.IsNullOrEmpty(LootTableName) && GoldCost <= 0 && GemsCost <= 0)
		{
			StoreQuantity = 1;
		}

		Cost = xmlRoot.GetAttrib<float>("Cost", 0);
		// if you are calculating like (int)(Cost * 100) you get 1284 from 12.84. We need to round it out.
		USDCost = (int)((decimal)Cost * 100M);
		// The currency code is always set to "USD" here, whatever the XML says.
		ISOCurrencyCode = "USD";

		SinglePurchase = xmlRoot.GetAttrib<bool>("SinglePurchase", false);
		AutoOpen = xmlRoot.GetAttrib<bool>("AutoOpen", false);
		PurchaseLimit = xmlRoot.GetAttrib<UInt64>("PurchaseLimit", 0);
		// Support for UnlockedAtLevel
		UnlockedAtLevel = xmlRoot.GetAttrib<int>("UnlockedAtLevel", -1);

		StoreID = xmlRoot.GetAttribute(cStoreID);
		// The external price string starts as "Loading..." with ExternalCostLoaded false. Other
		// code sets both afterward.
		ExternalCostString = "Loading...";
		ExternalCostLoaded = false;

		Disabled = xmlRoot.GetAttrib("Disabled", false);

		// The attribute is read as an int and then cast to ulong.
		CheckOpenCount = (ulong)xmlRoot.GetAttrib<int>("CheckOpenCount", 0);
		ShowHintButton = xmlRoot.GetAttrib<bool>("ShowHintButton", true);

		Requirements = new List<FRequirement<FMetaRequirementData>>();
		RewardStyle = xmlRoot.GetAttrib<string>("RewardStyle", RewardStyle);
		AdornmentText = xmlRoot.GetAttrib<string>("AdornmentText");

		// Both use their current value as the default, so an absent attribute leaves the existing
		// value in place.
		UnopenedLocalNotifName = xmlRoot.GetAttrib<string>("UnopenedLocalNotifName", UnopenedLocalNotifName);

		QuickBuy = xmlRoot.GetAttrib<bool>("QuickBuy", QuickBuy);

		if (xmlRoot.ChildNodes != null)
		{
			foreach (XmlNode xnodekid in xmlRoot.ChildNodes)
			{
				if (xnodekid.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				var xSubNode = xnodekid as XmlElement;

				// Only elements named "Require" become requirements. Any other child element is
				// ignored.
				if (xSubNode != null && xnodekid.Name == "Require")
				{
					var xReq = FRequirement<FMetaRequirementData>.CreateFromXml(xSubNode, FMeta.LootTableManager);

					if (xReq != null)
					{
						// Init runs before LoadXml. A requirement that CreateFromXml cannot build,
						// or that fails to load, is dropped without changing the return value.
						xReq.Init();

						var xSuccess = xReq.LoadXml(xSubNode);

						if (xSuccess)
						{
							Requirements.Add(xReq);
						}
					}
				}
			}
		}

		// Always returns true, even when some requirements were dropped.
		return true;
	}

	public bool HasCostSpecified
	{
		get {return (GoldCost > 0 || GemsCost > 0);}
	}

	/// <summary>
	/// Every requirement must pass, and the loop stops at the first failure. A pack with no
	/// requirements passes.
	/// </summary>
	public bool CheckRequirements(FMetaRequirementData data)
	{
		if (Requirements != null)
		{
			for (int i = 0, n = Requirements.Count; i < n; ++i)
			{
				//_ Check with Meta
				FRequirement<FMetaRequirementData> xReq = Requirements[i];

				var xSatisfied = xReq.Evaluate(data);

				if (!xSatisfied)
				{
					return false;
				}
			}
		}

		return true;
	}

	public FMetaLootTable GetLootTable(FMetaManager metaManager)
	{
		FMetaLootTable xLootTable = null;
		string xTableName = LootTableName;
		// Numbered tables apply only while the player has opened this pack fewer than
		// CheckOpenCount times.
		if (CheckOpenCount > 0 && metaManager != null)
		{
		  IPlayerStats xStats = metaManager.GetStatsManager ().PlayerStatsReadable;
		  if (xStats != null)
		  {
		    ulong xTimesOpened = 0;
		    xStats.CardPacksOpened.TryGetValue (Name, out xTimesOpened);
		    if (xTimesOpened < CheckOpenCount)
		    {
		      // For example, with LootTableName "Starter", CheckOpenCount 3 and one earlier
		      // opening, the count becomes 2 and the lookup is "Starter_02". After three openings
		      // the base "Starter" table is used.
		      xTimesOpened++; // Want to use the new loot table based on the count of the board to come.
		      xTableName = xTableName + "_" + xTimesOpened.ToString ("00");
		      xLootTable = FMeta.LootTableManager.GetLootTable (xTableName);
		    }
		  }
		}

		// This also covers the case where a numbered table was named but not found, so the base
		// table is the fallback.
		if (xLootTable == null)
		{
			xLootTable = FMeta.LootTableManager.GetLootTable (LootTableName);
		}

		return xLootTable;
	}

}

}
