/*
 * Keeps the avatar prototypes read from XML and answers lookups by name or DBID. The lookups, the
 * list and the name and DBID maps are static, so every instance shares the same avatar data.
 * LoadXml fills the lists and maps together, so call it before any lookup. The other methods read
 * that shared state, and CheckRequirements gives each prototype the player's avatar unlock method.
 */
using System.Collections.Generic;
using System.Xml;

using TangoSim;

using BXPCoreUtil;

namespace TangoMeta
{
public class FMetaAvatarManager
{
	/// <summary>
	/// Returns the static list, in load order, so every instance exposes the same list.
	/// </summary>
	public List<FMetaProtoAvatar> AvatarList
	{ get { return mAvatarList; } }

	//_ Prototype Data
	protected static List<FMetaProtoAvatar> mAvatarList = new List<FMetaProtoAvatar>();
	protected static Dictionary<string, FMetaProtoAvatar> mAvatars = new Dictionary<string, FMetaProtoAvatar>();
	protected static Dictionary<int, FMetaProtoAvatar> mAvatarsByDBID = new Dictionary<int, FMetaProtoAvatar>();

	//_ Level Data
	public static int MaxLevel
	{ get; protected set; }


	public bool LoadXml(XmlElement root)
	{
		bool xSuccess = true;

		//_ Prototypes
		mAvatars.Clear();
		mAvatarsByDBID.Clear();
		// All three collections are cleared together so that after a load they hold exactly the
		// same avatars.
		mAvatarList.Clear();

		foreach (XmlNode xNode in root.ChildNodes)
		{
			if (xNode.NodeType == XmlNodeType.Element)
			{
				FMetaProtoAvatar xAvatar = new FMetaProtoAvatar();
				bool xLoadSuccess = xAvatar.LoadXml(xNode as XmlElement);

				if (xLoadSuccess)
				{
					// A name clash is checked before a DBID clash. Either one logs an error and
					// skips the avatar, but the load result is not set to false.
					if (mAvatars.ContainsKey(xAvatar.Name))
					{
						FCoreUtil.Error("Duplicate Avatar : " + xAvatar.Name);
					}
					else if (mAvatarsByDBID.ContainsKey(xAvatar.DBID))
					{
						FCoreUtil.Error("Duplicate Avatar : " + xAvatar.DBID);
					}
					else
					{
						// The avatar goes into all three collections at once or into none of them.
						mAvatars.Add(xAvatar.Name, xAvatar);
						mAvatarList.Add(xAvatar);
						mAvatarsByDBID.Add(xAvatar.DBID, xAvatar);
					}
				}
				else
				{
					// A failed parse marks the whole load as failed, but the loop goes on with the
					// remaining elements.
					xSuccess = false;
				}
			}
		}

		return xSuccess;
	}

	public bool HasAvatarName(string name)
	{
		if (mAvatars == null)
		{
			return false;
		}

		return mAvatars.ContainsKey(name);
	}

	public string GetDefaultAvatarName()
	{
		if (mAvatars != null && mAvatars.Count > 0)
		{
			// Returns the key of the entry FCoreUtil.First picks. With no avatars loaded the
			// method returns an empty string.
			return FCoreUtil.First(mAvatars).Key;
		}

		return string.Empty;
	}

	public string GetAvatarIcon(int dbid)
	{
		if (mAvatarsByDBID != null && mAvatarsByDBID.ContainsKey(dbid))
		{
			return mAvatarsByDBID[dbid].Icon;
		}

		return string.Empty;
	}

	public string GetAvatarIcon(string avatarName)
	{
		if (mAvatars != null && mAvatars.ContainsKey(avatarName))
		{
			return mAvatars[avatarName].Icon;
		}

		return string.Empty;
	}

	public FMetaProtoAvatar GetProtoAvatar(string name)
	{
		//_ Prototypes
		FMetaProtoAvatar xDef;
		if (mAvatars.TryGetValue(name, out xDef))
		{
			return xDef;
		}

		return null;
	}

	public FMetaProtoAvatar GetProtoAvatar(int dbid)
	{
		//_ Prototypes
		FMetaProtoAvatar xDef;
		if (mAvatarsByDBID.TryGetValue(dbid, out xDef))
		{
			return xDef;
		}

		return null;
	}

	/// <summary>
	/// Names with no prototype are skipped, so the result can be shorter than the input. Order is
	/// kept, and a null list gives an empty result.
	/// </summary>
	public List<int> NamesToDBIDs(List<string> avatarNames)
	{
		List<int> xResult = new List<int>();

		if (avatarNames != null)
			for (int i = 0; i < avatarNames.Count; ++i)
			{
				FMetaProtoAvatar xAvatar = GetProtoAvatar(avatarNames[i]);
				if (xAvatar != null)
				{
					xResult.Add(xAvatar.DBID);
				}
			}

		return xResult;
	}

	/// <summary>
	/// This is the reverse of NamesToDBIDs. Unknown DBIDs are dropped, and a null list gives an
	/// empty result.
	/// </summary>
	public List<string> DBIDsToNames(List<int> avatarDbids)
	{
		List<string> xResult = new List<string>();

		if (avatarDbids != null)
			for (int i = 0; i < avatarDbids.Count; ++i)
			{
				FMetaProtoAvatar xAvatar = GetProtoAvatar(avatarDbids[i]);
				if (xAvatar != null)
				{
					xResult.Add(xAvatar.Name);
				}
			}

		return xResult;
	}

	public void CheckRequirements(FMetaRequirementData data)
	{
		if (mAvatars == null)
		{
			return;
		}

		//_ Check Player Meta for specific unlocks
		foreach (KeyValuePair<string, FMetaProtoAvatar> xkvp in mAvatars)
		{
			if (xkvp.Value != null)
			{
				// Hands the player's UnlockAvatar method to each avatar's own requirement check.
				xkvp.Value.CheckRequirements(data, data.PlayerMeta.UnlockAvatar);
			}
		}
	}
}

}
