/*
 * Holds one inventory entry's name, ID, count, seed and experience, and writes the name, ID and
 * count as attributes of an XML element and reads them back; seed and experience are not stored in
 * the XML.
 */
using System.Xml;

public class FInventoryItem
{
	public FInventoryItem()
	{
	}

	public int ID { get { return mID; } set { mID = value; } }
	public string Name { get { return mName; } set { mName = value; } }
	public int Seed { get { return mSeed; } set { mSeed = value; } }
	public int XP { get { return mXP; } }
	/// <summary>
	/// Setting goes through SetCount, so a negative value is stored as 0.
	/// </summary>
	public int Count { get { return mCount; } set { SetCount(value); } }
	public string NewThingString
	{
		get
		{
			return "Card." + mName;
		}
	}

	public int Rarity 
	{
		get { return GetRarity(); }
	}

	public static FInventoryItem CreateFromXml(XmlElement root)
	{
		FInventoryItem newItem = new FInventoryItem();
		newItem.Load(root);
		return newItem;
	}

	public XmlElement Save(XmlElement root, string name = "Item")
	{
		if( root == null )
		{
			return null;
		}

		XmlElement r = root.AddChild(name);
		r.AddAttribute("Name", mName);
		r.AddAttribute("ID", mID);
		r.AddAttribute("Count", mCount);
		return r;
	}

	public void Load(XmlElement root)
	{
		if( root == null )
		{
			return;
		}

		// Each missing attribute falls back to the current field, so a fresh item keeps ID -1 and
		// an empty name.
		mName = root.GetAttrib("Name", mName);
		mID = root.GetAttrib("ID", mID);
		mCount = root.GetAttrib("Count", mCount);
		// A loaded count of 0 or less becomes 1, while SetCount allows 0.
		if( mCount <= 0 )
		{
			mCount = 1;
		}
	}

	public void InitializeSeed()
	{
		mSeed = FRandom.Generic.RangeInt(0, int.MaxValue - 1);
	}

	public void AddXP(int v)
	{
		mXP += v;
	}

	public bool SetCount(int count)
	{
		mCount = count;
		if( mCount < 0 )
		{
			mCount = 0;
			return false;
		}
		return true;
	}

	public int GetSellCost()
	{
		return 0;
	}

	public int GetRarity()
	{
		return 0;
	}

	protected int mXP = 0;
	protected int mCount = 0;
	protected int mID = -1;
	protected string mName = string.Empty;
	protected int mSeed = -1;
}
