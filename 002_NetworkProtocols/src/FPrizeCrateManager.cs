/*
 * Loads every prize crate element under one XML root into a dictionary keyed by crate name and
 * serves lookups by that name.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class FPrizeCrateManager
{
	public Dictionary<string, FPrizeCrate> PrizeCrates {get; protected set;}
	protected string mFilename;

	//=========================================================================
	public FPrizeCrateManager()
	{}

	public static FPrizeCrateManager CreateFromXmlFile(string filename)
	{
		FPrizeCrateManager manager = new FPrizeCrateManager();

		manager.LoadXml(filename);

		return manager;
	}

	/// <summary>
	/// Stores the file name even when the asset fails to load, and returns false in that case.
	/// </summary>
	public bool LoadXml(string filename)
	{
		mFilename = filename;
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null)
		{
			return false;
		}
		return LoadXml(root);
	}

	public bool LoadXml(XmlElement root)
	{
		// Each load replaces the dictionary, so crates from any earlier load are dropped.
		this.PrizeCrates = new Dictionary<string, FPrizeCrate>();
		bool result = true;

		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			FPrizeCrate prizeCrate = new FPrizeCrate();
			prizeCrate.LoadXml(node as XmlElement);
			// Elements whose Name fails Valid() are skipped; a repeated name makes Dictionary.Add
			// throw.
			if(!prizeCrate.Name.Valid())
			{
				continue;
			}

			PrizeCrates.Add(prizeCrate.Name, prizeCrate);
		}

		return result;
	}

	public FPrizeCrate GetPrizeCrate(string name)
	{
		FPrizeCrate crate = null;
		// Returns null for an unknown name; PrizeCrates must already have been set by LoadXml.
		PrizeCrates.TryGetValue(name, out crate);
		return crate;
	}

	//=========================================================================
	// Go through the CarePackage (non-buyable) prize crates
	public void AwardCarePackages(List<string> newCarePackages)
	{
		// sanity
		if(FApp.PlayerMeta == null)
		{
			return;
		}

		// Skips null entries and crates not flagged CarePackage.
		foreach(KeyValuePair<string, FPrizeCrate> pair in PrizeCrates)
		{
			FPrizeCrate crate = pair.Value;
			if(crate == null)
			{
				continue;
			}

			// Only care packages here
			if(!crate.CarePackage)
			{
				continue;
			}
		}
	}
}
