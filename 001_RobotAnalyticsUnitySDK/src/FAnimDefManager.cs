/*
 * Keeps static tables that map animation type names to dense integer IDs in both directions, plus
 * the loaded FAnimDef objects keyed by name. The static constructor registers the AnimTypes enum
 * names first, so they take IDs 0, 1, 2 and so on in the order Enum.GetNames returns them. Callers
 * queue asset names with AddAnimDefs and then call LoadAnimDefs, which clears the tables and reads
 * every queued file again. Type names that are not in the enum, met by FAnimSet.LoadXml, are
 * appended with the next free ID.
 */
using System.Collections.Generic;
using System.Xml;

public class FAnimDefManager
{
	protected static Dictionary<string, int> mAnimTypeIDs;

	protected static Dictionary<int, string> mAnimReverseTypeIDs;

	protected static Dictionary<string, FAnimDef> mAnimDefs;

	protected static List<string> mAnimDefFilenames;

	static FAnimDefManager()
	{
		mAnimTypeIDs = new Dictionary<string, int>();
		mAnimReverseTypeIDs = new Dictionary<int, string>();
		mAnimDefs = new Dictionary<string, FAnimDef>();
		mAnimDefFilenames = new List<string>();
		string[] names = System.Enum.GetNames(typeof(AnimTypes));
		foreach (string name in names)
		{
			GetOrCreateAnimTypeID(name);
		}
	}

	public static List<string> AnimDefFilenames
	{
		get
		{
			return mAnimDefFilenames;
		}
	}
	
	/// <summary>
	/// The type IDs are cleared too, then the enum names are registered again first so their IDs
	/// stay the same; other names are reassigned in the order met while loading. The filename list is kept.
	/// </summary>
	protected static void Clear()
	{
		mAnimTypeIDs.Clear();
		mAnimReverseTypeIDs.Clear();
		mAnimDefs.Clear();
		foreach (string name in System.Enum.GetNames(typeof(AnimTypes)))
		{
			GetOrCreateAnimTypeID(name);
		}
	}

	public static void AddAnimDefs(string name)
	{
		mAnimDefFilenames.Add(name);
	}
	
	public static bool LoadAnimDefs()
	{
		// Each load starts from empty tables, so calling it twice re-reads every file without
		// tripping the duplicate-name Add below.
		Clear();
        foreach (string filename in AnimDefFilenames)
        {
			XmlElement root = FUtil.LoadXmlAsset(filename);
            if (root == null)
            {
				// Stops at the first file that cannot be read, and definitions from earlier files
				// in the list stay loaded.
				return false;
            }

            if (!LoadXml(root))
            {
				return false;
            }
        }
        return true;
	}
	
	public static bool LoadXml(XmlElement root)
	{
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			FAnimDef animDef = new FAnimDef();
			bool passed = animDef.LoadXml(node as XmlElement);
			if (!passed)
			{
				continue;
			}
			// Throws if two definitions share a Name, including across different files.
			mAnimDefs.Add(animDef.Name, animDef);
		}
		return true;
	}
	
	public static FAnimDef GetAnimDef(string name)
	{
		if (name == null)
		{
			return null;
		}
		FAnimDef result;
		if (!mAnimDefs.TryGetValue(name, out result))
		{
			return null;
		}
		return result;
	}
	
	/// <summary>
	/// Looks a name up without registering it, so an unknown, empty or null name gives -1.
	/// </summary>
	public static int GetAnimTypeID(string name)
	{
		if(name == null)
		{
			return -1;
		}
		if (name.Length==0)
		{
			return -1;
		}
		int animTypeID = -1;
		if(mAnimTypeIDs.TryGetValue(name,out animTypeID))
		{
			return animTypeID;
		}
		return -1;
	}
	
	public static int GetOrCreateAnimTypeID(string name)
	{
		if(name == null)
		{
			return -1;
		}
		if (name.Length==0)
		{
			return -1;
		}
		int animTypeID = -1;
		if (mAnimTypeIDs.TryGetValue(name, out animTypeID))
		{
			return animTypeID;
		}
		// The new ID equals the current count, so with five names registered the next one gets 5.
		// Nothing but Clear removes entries, so IDs stay dense and the reverse table always
		// matches.
		int count = mAnimTypeIDs.Count;
		mAnimTypeIDs.Add(name, count);
		mAnimReverseTypeIDs.Add(count, name);
		return count;
	}

	/// <summary>
	/// An unknown ID gives an empty string rather than null.
	/// </summary>
	public static string GetAnimTypeByID(int typeID)
	{
		string result = string.Empty;
		if (mAnimReverseTypeIDs.TryGetValue(typeID, out result))
		{
			return result;
		}
		return string.Empty;
	}
}
