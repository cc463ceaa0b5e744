using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using UnityEngine;
using TangoMeta;

// DLC, or "packs", are composed of parts. A part is any minigame, item, resource, player
// (ie. an asset that the config data system understands). A pack is a grouping of parts that
// player can buy as a unit.
//
// A prerequisite is a means to tying two packs together as a bundle. AKA, pack A depends on pack
// B or else we won't allow pack A to be purchased.
//
// The platform architecture is such that each platform has their own notion of store front ID
// (AppID, ProductID, GameCenterID, SteamID, etc.). But at the end, the player ends up with an
// entitlement which is associated with a particular pack. Each platform's implementation should
// have a reasonable mechanism to use in-app purhcase to instantiate these entitlements.
//
[Serializable]
public class FDLC
{
	public enum Categories
	{
		None,
		All,
		Item,
		Resource,
		PlayerCiv,
		Consumable,
		UnitCustomization,
		
		// Offers that will go in a special page that are not purchased with in game currency
		SpecialOffer,
	}

	protected int mID = 0;
	protected string mName;
	protected string mCustomization;
	protected string mVisibleName;
	protected string mPurchaseDetailName;
	protected string mDetails;
	protected string mIcon;
	protected string mBackground;
	protected float mCost;
	protected Categories mCategory;
	protected string mSortKey;
	protected Color mBackgroundColor;
	protected List<string> mSpecialOfferItems;
	
	public FDLC()
	{
	}
	
	public int ID
	{
		get { return this.mID; }
		set
		{
			mID = value;
		}
	}
	
	public string Name
	{
		get { return this.mName; }
		set
		{
			mName = value;
		}
	}
	
	public bool RequireFTUEDone
	{
		get;
		protected set;
	}
	
	public bool Ignore
	{
		get;
		protected set;
	}

	public string StoreID
	{
		get;
		set;
	}

	public bool ShowInventory
	{
		get;
		set;
	}

	public bool SinglePurchase
	{
		get;
		set;
	}

	public bool ShowInStore
	{
		get;
		set;
	}

	public string Prereq
	{
		get;
		set;
	}

	public Dictionary<string, int> Parts
	{
		get;
		protected set;
	}

	public Steamworks.AppId_t SteamID
	{
		get
		{
			uint appId;
			if (uint.TryParse(StoreID, out appId))
			{
				return new Steamworks.AppId_t(appId);
			}
			return new Steamworks.AppId_t();
		}
	}

	/// <summary>
	/// Returns false only when Name is missing or empty; every other attribute falls back to a
	/// default.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttribute("Name");
		if (String.IsNullOrEmpty(mName))
		{
			return false;
		}

		RequireFTUEDone = root.GetAttrib("RequireFTUEDone", false);
		Ignore = root.GetAttrib("Ignore", false);
		mCustomization = root.GetAttrib("Customization", string.Empty);
		// Display text is looked up by pack name, so renaming a pack in XML also changes its
		// localization keys.
		mVisibleName = FLoc.GetString("DLC." + mName + ".VisibleName");
		mDetails = FLoc.GetString("DLC." + mName + ".Details");

		mIcon = root.GetAttribute("Icon");
		if (String.IsNullOrEmpty(mIcon))
		{
			mIcon = "WhiteSquare.png";
		}

		mBackground = root.GetAttribute("Background");
		mSortKey = root.GetAttribute("SortKey");
		// The sort key is taken from the cost before Cost is parsed, so on a fresh instance it is
		// always "0".
		if (String.IsNullOrEmpty(mSortKey))
		{
			mSortKey = mCost.ToString();
		}

		ShowInStore = root.GetAttrib("ShowInStore", false);

		// Only the presence of ShowInventory counts, so ShowInventory="false" still sets it to
		// true.
		if (root.HasAttribute("ShowInventory"))
		{
			ShowInventory = true;
		}
		else
		{
			ShowInventory = false;
		}

		// As with ShowInventory, any SinglePurchase attribute, whatever its value, turns this on.
		if (root.HasAttribute ("SinglePurchase")) 
		{
			SinglePurchase = true;
		} 
		else 
		{
			SinglePurchase = false;
		}

		string v = root.GetAttribute("Category");
		// With no Category attribute the previous value is kept; an unknown name gives None.
		if (!string.IsNullOrEmpty(v))
		{
			if (Enum.IsDefined(typeof(Categories), v))
			{
				mCategory = (Categories)System.Enum.Parse(typeof(Categories), v);
			}
			else
			{
				mCategory = Categories.None;
			}
		}

		// A missing or unparsable Cost becomes 1.0.
		if (!float.TryParse(root.GetAttribute("Cost"), out mCost))
		{
			mCost = 1.0f;
		}

		// Each channel stays at white's 1.0 unless its own attribute parses, e.g. only
		// BGColorR="0.5" gives (0.5, 1, 1).
		mBackgroundColor = Color.white;
		float t;
		if (float.TryParse(root.GetAttribute("BGColorR"), out t))
		{
			mBackgroundColor.r = t;
		}
		if (float.TryParse(root.GetAttribute("BGColorG"), out t))
		{
			mBackgroundColor.g = t;
		}
		if (float.TryParse(root.GetAttribute("BGColorB"), out t))
		{
			mBackgroundColor.b = t;
		}

		// PlayID wins over StoreID when both are given.
		StoreID = root.GetAttribute("PlayID");
		if (String.IsNullOrEmpty(StoreID))
		{
			StoreID = root.GetAttribute("StoreID");
		}

		Prereq = root.GetAttribute("Prereq");

		Parts = new Dictionary<string, int>();
		foreach (XmlElement xp in root.GetChild("Parts").Elements("Part"))
		{
			string partName = xp.GetAttrib("Name");
			int grantCount = xp.GetAttrib("GrantCount", 0);

			// Dictionary.Add throws on a repeated part name, and a Part without GrantCount grants
			// 0.
			Parts.Add(partName, grantCount);
		}
		
		return true;
	}

	public bool Apply(FPlayerMeta playerMeta)
	{
		if (playerMeta == null)
		{
			return false;
		}

		// A pack that requires the first-time experience is not applied until the player has
		// finished it.
		if (RequireFTUEDone && !playerMeta.FTUEDone)
		{
			return false;
		}
		
		if (Parts != null)
		{
			playerMeta.Save(true);
		}

		return true;
	}
}
