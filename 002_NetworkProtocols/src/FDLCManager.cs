/*
 * Loads store packs from XML into a collection keyed by pack name, and builds two lookup tables
 * beside it: StoreIDMap from store ID to pack, and mPartDlcMap from part name to every pack that
 * grants it. LoadXml must run before the store-ID lookups, because StoreIDMap is only created
 * there. Subclasses supply IsDLCInstalled, which CheckForNewDLC uses to filter packs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

using UnityEngine;
using TangoMeta;

public abstract class FDLCManager : KeyedCollection<string, FDLC>
{
	/// <summary>
	/// Created anew by each LoadXml(XmlElement) call, and holds only packs that are not ignored and
	/// have a non-empty store ID.
	/// </summary>
	public Dictionary<string, FDLC> StoreIDMap
	{
		get;
		protected set;
	}

	/// <summary>
	/// A part listed by two packs has both of them in its list, in load order.
	/// </summary>
	protected Dictionary<string, List<FDLC>> mPartDlcMap = new Dictionary<string, List<FDLC>>();

	protected FDLCManager()
	{
	}

	/// <summary>
	/// A missing asset, or any exception thrown while the packs are parsed, is logged and gives
	/// false.
	/// </summary>
	public bool LoadXml(string filename)
	{
		try
		{
			XmlElement xml = FUtil.LoadXmlAsset(filename);
			if (xml == null)
			{
				Debug.LogWarning("Unable to find xml file: " + filename);
				return false;
			}
			return LoadXml(xml);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Unable to load xml file: " + filename + " " + e.ToString());
		}
		return false;
	}

	public bool LoadXml(XmlElement root)
	{
		this.Clear();
		StoreIDMap = new Dictionary<string, FDLC>();

		bool loadedAll = true;
		foreach (XmlNode xn in root.ChildNodes)
		{
			if (xn.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			FDLC dlc = new FDLC();
			if (dlc != null)
			{
				// ID is the collection's count before this pack is added, so ignored packs take no
				// slot: packs A, B (Ignore) and C get IDs 0, 1 and 1.
				dlc.ID = this.Count;
				bool loadSuccess = dlc.LoadXml(xn as XmlElement);
				if (loadSuccess)
				{
					// A duplicate name is only logged here; the Add below then throws, because
					// KeyedCollection rejects a repeated key.
					if (this.Contains(dlc.Name)) { Debug.Log(String.Concat("DLC XML cannot contain duplicate pack names. ", dlc.Name)); }
					if (dlc.Ignore) { continue; }
					this.Add(dlc);
					if (!String.IsNullOrEmpty(dlc.StoreID))
					{
						StoreIDMap.Add(dlc.StoreID, dlc);
					}
					foreach (var partName in dlc.Parts)
					{
						string name = partName.Key;
						if (!mPartDlcMap.ContainsKey(name))
						{
							mPartDlcMap.Add(name, new List<FDLC>());
						}
						mPartDlcMap[name].Add(dlc);
					}
				}
				else
				{
					Debug.Log("Failed to load a pack from xml!");
					loadedAll = false;
				}
			}
		}
		// True only if every element child parsed; a pack with no Name attribute makes this false,
		// while an ignored pack does not.
		return loadedAll;
	}

	public virtual List<string> CheckForNewDLC(FPersona persona, FPlayerMeta playerMeta)
	{
		List<string> returnList = new List<string>();
		if (playerMeta == null)
		{
			return returnList;
		}
		
		List<FDLC> newPackages = new List<FDLC>();

		// is anything new?
		for (int i = 0; i < this.Count; i++)
		{
		}
		
		for (int i = 0; i < newPackages.Count; i++)
		{
			FDLC dlc = newPackages[i];
			if(IsDLCInstalled(persona, dlc))
			{
				{
					string name = dlc.Name;
					returnList.Add(name);
				}
			}
		}
		return returnList;
	}

	/// <summary>
	/// Gives null rather than throwing when no pack has this name.
	/// </summary>
	public FDLC GetDLC(string name)
	{
		FDLC dlc = null;
		if (this.Contains(name))
		{
			dlc = this[name];
		}
		return dlc;
	}
	
	public bool CheckPartIsValid(FOwnedDLCCollection ownedDlc, string partName)
	{
		if (mPartDlcMap.ContainsKey(partName))
		{
			var requiredDlcs = mPartDlcMap[partName];
			for (int i = 0; i < requiredDlcs.Count; i++)
			{
				if (!ownedDlc.Contains(requiredDlcs[i].Name))
				{
					string joiner = string.Join(", ", requiredDlcs.Select(dlc => dlc.Name).ToArray());
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Gives null when no pack has this store ID.
	/// </summary>
	public FDLC GetPackByStoreID(string storeID)
	{
		FDLC pack;
		StoreIDMap.TryGetValue(storeID, out pack);
		return pack;
	}

	public string GetStoreIDForDLC(string dlcName)
	{
		FDLC dlc = GetDLC(dlcName);
		if (dlc == null)
		{
			return null;
		}
		return dlc.StoreID;
	}

	/// <summary>
	/// The pack Name is the key used by Contains, the name indexer and the duplicate check.
	/// </summary>
	protected override string GetKeyForItem(FDLC item)
	{
		return item.Name;
	}

	protected abstract bool IsDLCInstalled(FPersona persona, FDLC dlc);
}
