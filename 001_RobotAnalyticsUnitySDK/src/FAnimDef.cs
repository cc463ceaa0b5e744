/*
 * Holds one named animation definition loaded from an XML element, in which each child element
 * becomes an FAnimSet keyed by its integer anim type. Lookups find a set by type and let it choose
 * an entry with a random source. SaveRef and LoadRef store only a presence flag and the name, and
 * LoadRef resolves that name through FAnimDefManager, so the manager's definitions must be loaded
 * before any reference is read back.
 */
using System.Collections.Generic;
using System.Xml;


public class FAnimDef
{
	protected string mName;
	protected Dictionary<int, FAnimSet> mAnimSets = new Dictionary<int, FAnimSet>();

	public FAnimDef()
	{
	}
	
	public string Name
	{
		get
		{
			return mName;
		}
	}
	
	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		if (mName == null)
		{
			return false;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			FAnimSet set = new FAnimSet();
			bool passed = set.LoadXml(node as XmlElement);
			if (!passed)
			{
				continue;
			}
			// Dictionary.Add throws if two child sets resolve to the same anim type, which aborts
			// the whole load.
			mAnimSets.Add(set.AnimType, set);
		}
		return true;
	}
	
	public FAnimSet GetAnimSet(int animType)
	{
		FAnimSet set;
		if (!mAnimSets.TryGetValue(animType, out set))
		{
			return null;
		}
		return set;
	}
	
	public FAnimEntry SelectForType(int animType, FRandom random)
	{
		FAnimSet set = GetAnimSet(animType);
		if (set == null)
		{
			return null;
		}
		return set.Select(random);
	}
	
	public bool HasAnim(int animType)
	{
		FAnimSet set = GetAnimSet(animType);
		if (set == null)
		{
			return false;
		}
		return set.HasEntries();
	}

	public static void SaveRef(FBinWriter writer, FAnimDef animDef)
	{
		if (animDef == null || string.IsNullOrEmpty(animDef.Name))
		{
			writer.Write(false);
			return;
		}
		writer.Write(true);
		writer.Write(animDef.Name);
	}

	public static FAnimDef LoadRef(FBinReader reader)
	{
		bool hasDef = reader.ReadBool();
		if (!hasDef)
		{
			return null;
		}
		string key = reader.ReadString();
		return FAnimDefManager.GetAnimDef(key);
	}

	public override string ToString()
	{
		return string.Format("[FAnimDef: Name={0}]", Name);
	}

	public List<FAnimSet> GetAllAnimSets()
	{
		return new List<FAnimSet>(mAnimSets.Values);
	}
}
