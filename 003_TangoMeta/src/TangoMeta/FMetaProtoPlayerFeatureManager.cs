/*
 * Loads player feature prototypes from XML into a static map keyed by name. It looks them up by
 * name or by PlayerFeatures value, and asks each one to check its unlock requirements against the
 * player. Feature availability is a bitwise test against GlobalUnlockedPlayerFeatures, which
 * LoadXml sets after parsing.
 */
using System.Collections.Generic;
using System.Xml;

using TangoSim;

using BXPCoreUtil;

namespace TangoMeta
{
public class FMetaProtoPlayerFeatureManager
{

	/// <summary>
	/// This map is static, so every instance of the manager shares it.
	/// </summary>
	protected static Dictionary<string, FProtoPlayerFeature> mPlayerFeatures = new Dictionary<string, FProtoPlayerFeature>();

	public PlayerFeatures GlobalUnlockedPlayerFeatures { get; protected set; }

	public ulong PlayerFeaturesAll = 4294967295ul;


	// Player Features
	public bool LoadXml(XmlElement root)
	{
		bool xSuccess = true;

		//_ Prototypes
		mPlayerFeatures.Clear();
		foreach (XmlNode xNode in root.ChildNodes)
		{
			if (xNode.NodeType == XmlNodeType.Element)
			{
				FProtoPlayerFeature xPlayerFeat = new FProtoPlayerFeature();
				bool xLoadSuccess = xPlayerFeat.LoadXml(xNode as XmlElement);

				if (xLoadSuccess)
				{
					if (mPlayerFeatures.ContainsKey(xPlayerFeat.Name))
					{
						// A duplicate name is logged and skipped without failing the load. A parse
						// failure does fail it, and the loop goes on.
						FCoreUtil.Error("Duplicate PlayerFeature : " + xPlayerFeat.Name);
					}
					else
					{
						mPlayerFeatures.Add(xPlayerFeat.Name, xPlayerFeat);
					}
				}
				else
				{
					xSuccess = false;
				}
			}
		}

		// Reads PlayerFeaturesAll through the global FMeta.PlayerFeatureManager instance rather
		// than through this one.
		GlobalUnlockedPlayerFeatures = (PlayerFeatures)FMeta.PlayerFeatureManager.PlayerFeaturesAll;

		return xSuccess;

	}


	public FProtoPlayerFeature GetProtoPlayerFeature(string name)
	{
		//_ Prototypes
		FProtoPlayerFeature xDef;
		if (mPlayerFeatures.TryGetValue(name, out xDef))
		{
			return xDef;
		}

		return null;
	}

	/// <summary>
	/// Does a linear scan that matches each prototype's Name against the enum value's ToString
	/// text.
	/// </summary>
	public FProtoPlayerFeature GetProtoPlayerFeature(PlayerFeatures feature)
	{
		string featureString = feature.ToString();
		foreach (KeyValuePair<string, FProtoPlayerFeature> xKVP in mPlayerFeatures)
		{
			if (xKVP.Value.Name == featureString)
			{
				return xKVP.Value;
			}
		}
		return null;
	}

	public void CheckRequirements(FMetaRequirementData data)
	{
		if (mPlayerFeatures == null)
		{
			return;
		}

		//_ Check Player Meta for specific unlocks
		foreach (KeyValuePair<string, FProtoPlayerFeature> xkvp in mPlayerFeatures)
		{
			if (xkvp.Value != null)
			{
				// Hands the player's UnlockPlayerFeature method to each feature's own requirement
				// check.
				xkvp.Value.CheckRequirements(data, data.PlayerMeta.UnlockPlayerFeature);
			}
		}
	}
	public bool GetFeatureAvailable(PlayerFeatures feature)
	{
		// Tests the feature's bits against the global mask. A feature value of 0 always returns
		// false.
		if ((GlobalUnlockedPlayerFeatures & feature) == 0)
		{
			return false;
		}
		else
		{
		return true;
		}
	}
}

}
