/*
 * Holds the static catalogue of store packs loaded from XML and answers price and availability
 * questions for a player. LoadXml rebuilds three lookup maps (by name, by DBID and by StoreID),
 * then sorts the accepted packs into per-category lists. All of this is shared static state, so
 * each load replaces what earlier loads built. GetItemPurchaseInfo combines a pack's listed gold
 * or gems cost, experiment variants for a category price multiplier, a sale price and forced
 * unavailability, and the player's purchase history into one ItemPurchaseInfo.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using TangoSim;

namespace TangoMeta
{
	public class FMetaProtoPackManager
	{	
		#region ItemPurchaseInfo
		/// <summary>
		/// Result of GetItemPurchaseInfo; the constructor's values (zero costs, currency None,
		/// every flag false) are what callers get back when any input is missing.
		/// </summary>
		public class ItemPurchaseInfo
		{
			public int TotalCostFinal { get; set; }
			public int TotalCostMSRP { get; set; }
			public int PercentDiscount { get; set; }
			public int PlayerResourceAmount { get; set; }
			public ResourceType CurrencyType { get; set; }
			public bool ItemAvailableForSale { get; set; }
			public bool PlayerCanAfford { get; set; }
			/// <summary>
			/// Set only when the quantity or multiplier pushes a total past int range; the costs
			/// are then left at zero.
			/// </summary>
			public bool CostOverflow { get; set; }

			public ItemPurchaseInfo()
			{
				TotalCostFinal = 0;
				TotalCostMSRP = 0;
				PercentDiscount = 0;
				PlayerResourceAmount = 0;
				CurrencyType = ResourceType.None;
				ItemAvailableForSale = false;
				PlayerCanAfford = false;
				CostOverflow = false;
			}
		}
		#endregion

		#region Data Files
		protected static Dictionary<string, FMetaProtoPack> mPacks = new Dictionary<string, FMetaProtoPack>();
		public static Dictionary<string, FMetaProtoPack> Packs { get { return mPacks; } }
		/// <summary>
		/// Constructed with LoadXml as a method group; GetDataFiles hands this object out.
		/// </summary>
		protected static FSimDataFileList mDataFiles = new FSimDataFileList("FMetaProtoPackManager", LoadXml);
		protected static Dictionary<uint, FMetaProtoPack> mPacksByDBID = new Dictionary<uint, FMetaProtoPack>();
		protected static Dictionary<string, FMetaProtoPack> mPacksByStoreID = new Dictionary<string, FMetaProtoPack>();

		public static List<FMetaProtoPack> ChestItems { get; protected set; }
		public static List<FMetaProtoPack> SpecialChestItems { get; protected set; }
		public static List<FMetaProtoPack> GoldItems { get; protected set; }
		public static List<FMetaProtoPack> GemsItems { get; protected set; }
		public static List<FMetaProtoPack> CampaignItems { get; protected set; }
		public static List<FMetaProtoPack> PetItems { get; protected set; }
		public static List<FMetaProtoPack> VanityAItems { get; protected set; }
		public static List<FMetaProtoPack> VanityBItems { get; protected set; }
		public static List<FMetaProtoPack> VanityCItems { get; protected set; }
		public static List<FMetaProtoPack> SoftCurrencyItems { get; protected set; }

		/// <summary>
		/// Static field initializers run before this body, so the category lists are created here
		/// before any LoadXml call can clear them.
		/// </summary>
		static FMetaProtoPackManager()
		{
			ChestItems = new List<FMetaProtoPack>();
			SpecialChestItems = new List<FMetaProtoPack>();
			GoldItems = new List<FMetaProtoPack>();
			GemsItems = new List<FMetaProtoPack>();
			CampaignItems = new List<FMetaProtoPack>();
			PetItems = new List<FMetaProtoPack>();
			VanityAItems = new List<FMetaProtoPack>();
			VanityBItems = new List<FMetaProtoPack>();
			VanityCItems = new List<FMetaProtoPack>();
			SoftCurrencyItems = new List<FMetaProtoPack>();
		}

		public static bool LoadXml(XmlElement root)
		{
			ChestItems.Clear();
			SpecialChestItems.Clear();
			GoldItems.Clear();
			GemsItems.Clear();
			CampaignItems.Clear();
			PetItems.Clear();
			VanityAItems.Clear();
			VanityBItems.Clear();
			VanityCItems.Clear();
			SoftCurrencyItems.Clear();
			// Stays true unless some pack element fails its own LoadXml; loading carries on past
			// failures and duplicates either way.
			bool result = true;
			mPacks.Clear();
			mPacksByDBID.Clear();
			mPacksByStoreID.Clear();
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					FMetaProtoPack pack = new FMetaProtoPack();
					bool ret = pack.LoadXml(node as XmlElement);
					if (ret)
					{
						// A repeated name drops the pack completely: it enters no map and, because
						// categorizing walks mPacks, no list.
						if (mPacks.ContainsKey(pack.Name))
						{
							FCoreUtil.Error("Duplicate pack name: " + pack.Name);
						}
						else
						{
							// The pack is already in mPacks before the DBID check, so a pack with
							// a repeated DBID stays findable by name and listed by category, but
							// is not reachable by DBID or StoreID.
							mPacks.Add(pack.Name, pack);
							if (mPacksByDBID.ContainsKey(pack.DBID))
							{
								FCoreUtil.Error("Duplicate pack DBID: " + pack.DBID);
							}
							else
							{
								mPacksByDBID.Add(pack.DBID, pack);

								// Packs without a StoreID are simply not indexed by StoreID.
								if (!String.IsNullOrEmpty(pack.StoreID))
								{
									if (mPacksByStoreID.ContainsKey(pack.StoreID))
									{
										FCoreUtil.Error("Duplicate StoreID name: " + pack.StoreID);
									}
									else
									{
										mPacksByStoreID.Add(pack.StoreID, pack);
									}
								}
							}
						}
					}
					else
					{
						result = false;
					}
				}
			}

			foreach (KeyValuePair<string, FMetaProtoPack> protoPackPair in mPacks)
			{
				FMetaProtoPack protoPack = protoPackPair.Value;

				// Any other StoreCategory value puts the pack in none of these nine lists; the
				// soft-currency test below is separate, so one pack can land in two lists.
				switch (protoPack.StoreCategory)
				{
					case "Chests":
						ChestItems.Add(protoPack);
						break;
					case "SpecialChests":
						SpecialChestItems.Add(protoPack);
						break;
					case "Gold":
						GoldItems.Add(protoPack);
						break;
					case "Gems":
						GemsItems.Add(protoPack);
						break;
					case "Campaign":
						CampaignItems.Add(protoPack);
						break;
					case "Pets":
						PetItems.Add(protoPack);
						break;
					case "VanityA":
						VanityAItems.Add(protoPack);
						break;
					case "VanityB":
						VanityBItems.Add(protoPack);
						break;
					case "VanityC":
						VanityCItems.Add(protoPack);
						break;
				}

				if (protoPack.HasStoreCategory && protoPack.IsSoftCurrencyItem)
				{
					SoftCurrencyItems.Add(protoPack);
				}
			}

			return result;
		}
		#endregion

		#region Querys
		static bool IsItemAvailableForSale(FPlayerMeta playerMeta, FStatsManager statsManager, FMetaProtoPack pack)
		{
			if (playerMeta == null)
			{
				return false;
			}

			if (statsManager == null)
			{
				return false;
			}

			if (pack == null)
			{
				return false;
			}

			IPlayerStats playerStats = statsManager.PlayerStatsReadable;
			if (playerStats == null)
			{
				return false;
			}

			//Check Max Purchases
			if (pack.PurchaseLimit > 0)
			{
				// A limit of zero or less means unlimited; otherwise the count bought is looked up
				// by pack name, and a pack never bought passes.
				if (playerStats.CardPacksBought != null && playerStats.CardPacksBought.ContainsKey(pack.Name))
				{
					if (playerStats.CardPacksBought[pack.Name] >= pack.PurchaseLimit)
					{
						//We hit the purchase limit...
						return false;
					}
				}
			}

			//Now check the experiment to see if we're forcing this item unavailable
			FExperimentVariant availableVariant = playerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemAvailable(pack.Name));
			// The variant can only switch the item off: a value that fails to read counts as
			// available, and so does having no variant.
			if (availableVariant != null)
			{
				bool available = true;
				if (!availableVariant.GetVariantValue<bool>(out available, available))
				{
					available = true;
				}

				if (!available)
				{
					//Experiment is forcing this item unavailable...
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the default ItemPurchaseInfo early when an input is missing or quantity is below
		/// 1.
		/// </summary>
		public static ItemPurchaseInfo GetItemPurchaseInfo(FMetaManager metaManager, FMetaProtoPack pack, int quantity)
		{
			ItemPurchaseInfo purchaseInfo = new ItemPurchaseInfo();

			if (metaManager == null)
			{
				return purchaseInfo;
			}

			if (pack == null)
			{
				return purchaseInfo;
			}

			if (quantity < 1)
			{
				return purchaseInfo;
			}

			FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
			if (playerMeta == null)
			{
				return purchaseInfo;
			}
			
			FStatsManager statsManager = metaManager.GetStatsManager();
			if (statsManager == null)
			{
				return purchaseInfo;
			}

			//Check Availability
			purchaseInfo.ItemAvailableForSale = IsItemAvailableForSale(playerMeta, statsManager, pack);


			//Grab the MSRP Cost, we'll use this below if we don't have a sale price
			int gemsCost = pack.GemsCost;
			int goldCost = pack.GoldCost;
			int protoGoldCost = goldCost;
			int protoGemsCost = gemsCost;

			//Check Experiment Tuning
			float storeMultiplier = 1.0f;
			FExperimentVariant storeMultiplierVariant;
			if (playerMeta != null)
			{
				storeMultiplierVariant = playerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForCategory(pack.StoreCategory));
				if (storeMultiplierVariant != null)
				{
					storeMultiplierVariant.GetVariantValue(out storeMultiplier, storeMultiplier);
				}
			}

			//Get Sale Price
			FExperimentVariant salePriceVariant = playerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemSalePrice(pack.Name));
			// A positive sale price replaces whichever of the two costs is positive; it is a
			// per-unit value that still gets the multiplier and quantity applied below, and a
			// missing or unreadable sale leaves the listed costs.
			if (salePriceVariant != null)
			{
				int sale = 0;
				if (!salePriceVariant.GetVariantValue(out sale, sale))
				{
					sale = 0;
				}

				if (goldCost > 0 && sale > 0)
				{
					goldCost = sale;
				}

				if (gemsCost > 0 && sale > 0)
				{
					gemsCost = sale;
				}
			}

			//Calculate Store Multiplier
			try
			{
				// Rounds up per unit before multiplying by quantity: GoldCost 10 with multiplier
				// 1.25 gives ceil(12.5) = 13, and quantity 3 makes 39. The proto values start from
				// the listed cost, and checked makes both the cast and the product throw instead
				// of wrapping.
				protoGoldCost = checked((int)Math.Ceiling(pack.GoldCost * storeMultiplier) * quantity);
				protoGemsCost = checked((int)Math.Ceiling(pack.GemsCost * storeMultiplier) * quantity);
				goldCost = checked((int)Math.Ceiling(goldCost * storeMultiplier) * quantity);
				gemsCost = checked((int)Math.Ceiling(gemsCost * storeMultiplier) * quantity);
			}
			catch (OverflowException)
			{
				//If this happens then something is way off with the calculations...
				//Either a bad experiment, or a bad # of items purchase amount...
				//Who knows, at the bottom of the day, this prevents gold/gems overflow
				purchaseInfo.ItemAvailableForSale = false;

				purchaseInfo.PlayerCanAfford = false;
				purchaseInfo.CostOverflow = true;
				return purchaseInfo;
			}

			//Just use one currency
			if (goldCost > 0)
			{
				// Gold takes precedence when both totals are positive, and gems are used only when
				// the gold total is not positive; with both at zero, the result keeps zero costs
				// and currency None.
				purchaseInfo.TotalCostFinal = goldCost;
				purchaseInfo.TotalCostMSRP = protoGoldCost;

				//Recalculate the percent off of the sale
				if (protoGoldCost > goldCost)
				{
					// Example: listed 200 gold, sale 150, multiplier 1, quantity 2 gives MSRP 400
					// and final 300, so (400 - 300) / 400 * 100 = 25 percent, rounded up to a
					// whole number.
					float percentDiscount = (float)(protoGoldCost - goldCost) / (float)(protoGoldCost) * 100.0f;
					purchaseInfo.PercentDiscount = (int)Math.Ceiling(percentDiscount);
				}

				purchaseInfo.PlayerResourceAmount = playerMeta.Gold;
				purchaseInfo.CurrencyType = ResourceType.Gold;
				// Compares the total for the whole quantity against the player's current gold.
				purchaseInfo.PlayerCanAfford = playerMeta.Gold >= goldCost;
			}
			else if (gemsCost > 0)
			{
				purchaseInfo.TotalCostFinal = gemsCost;
				purchaseInfo.TotalCostMSRP = protoGemsCost;

				//Recalculate the percent off of the sale
				if (protoGemsCost > gemsCost)
				{
					float percentDiscount = (float)(protoGemsCost - gemsCost) / (float)(protoGemsCost) * 100.0f;
					purchaseInfo.PercentDiscount = (int)Math.Ceiling(percentDiscount);
				}

				purchaseInfo.PlayerResourceAmount = playerMeta.Gems;
				purchaseInfo.CurrencyType = ResourceType.Gems;
				purchaseInfo.PlayerCanAfford = playerMeta.Gems >= gemsCost;
			}

			return purchaseInfo;
		}

		public static FMetaProtoPack GetProtoPack(uint dbid)
		{
			FMetaProtoPack pack = null;
			// TryGetValue leaves pack null when the DBID is unknown, and that null is what callers
			// get.
			mPacksByDBID.TryGetValue(dbid, out pack);
			return pack;
		}

		public static string GetProtoPackCampaignMapImage(uint dbid)
		{
			FMetaProtoPack pack = null;
			mPacksByDBID.TryGetValue(dbid, out pack);
			if (pack == null)
			{
				return null;
			}
			return pack.CampaignMapImage;
		}

		public static FMetaProtoPack GetProtoPack(string name)
		{
			FMetaProtoPack pack = null;
			if (mPacks.TryGetValue(name, out pack))
			{
				return pack;
			}
			return null;
		}

		public static FMetaProtoPack GetProtoPackByStoreID(string storeID)
		{
			FMetaProtoPack pack = null;
			if (mPacksByStoreID.TryGetValue(storeID, out pack))
			{
				return pack;
			}
			return null;
		}

		public static FSimDataFileList GetDataFiles()
		{
			return mDataFiles;
		}

		/// <summary>
		/// Only the three lookup maps are emptied; the category lists keep their contents until the
		/// next LoadXml.
		/// </summary>
		public static void Clear()
		{
			mPacks.Clear();
			mPacksByDBID.Clear();
			mPacksByStoreID.Clear();
		}
		#endregion
	}
}
