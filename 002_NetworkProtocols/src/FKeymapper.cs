/*
 * Maps action names to default Unity key codes read from an XML asset, and resolves keys by
 * preferring the user's own mapping in FUserOptions over those defaults. LoadXml rebuilds the
 * default table from Action elements and skips entries with a missing name or key, a repeated
 * name, or key text that does not parse as a KeyCode.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FKeymapper
{
	protected Dictionary<string, KeyCode> mDefaultKeymapping = new Dictionary<string, KeyCode>();
	
	public FKeymapper()
	{
	}

	public Dictionary<string, KeyCode> DefaultKeymapping { get { return mDefaultKeymapping; } }

	public int NumMappedKeys
	{
		get
		{
			if(mDefaultKeymapping != null)
				return mDefaultKeymapping.Count;
			else
				return 0;
		}
	}

	public static FKeymapper CreateFromXmlFile(string filename)
	{
		FKeymapper newKeymapper = new FKeymapper();
		newKeymapper.LoadXml(filename);

		return newKeymapper;
	}

	public bool LoadXml(string filename)
	{
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null)
		{
			return false;
		}

		return LoadXml(root);
	}

	public bool LoadXml(XmlElement root)
	{
		mDefaultKeymapping.Clear();
		bool hasSomeValues = true;

		foreach(XmlNode childNode in root.ChildNodes)
		{
			XmlElement element = childNode as XmlElement;
			if(element == null)
				continue;

			if( childNode.Name == "Action" )
			{
				string action = element.GetAttrib("Name", string.Empty);
				string keyValue = element.GetAttrib("DefaultKey", string.Empty);

				//we gotta have some values before going forward
				if(!action.Valid())
					continue;
				//we don't allow duplicates
				if(mDefaultKeymapping.ContainsKey(action))
					continue;
				if(!keyValue.Valid())
					continue;

				KeyCode keyValuEnum = 0;
				if(!FEnum.TryParse(keyValue, ref keyValuEnum))
					continue;

				// The first Action with a given name wins, because later ones were skipped by the
				// duplicate check above.
				mDefaultKeymapping.Add(action, keyValuEnum);
			}
		}

		return hasSomeValues;
	}

	/// <summary>
	/// The user mapping wins; KeyCode.None means the action is in neither table.
	/// </summary>
	public KeyCode GetKey(string action)
	{
		if(FUserOptions.UserKeymapping.ContainsKey(action))
			return FUserOptions.UserKeymapping[action];
		else if(mDefaultKeymapping.ContainsKey(action))
			return mDefaultKeymapping[action];
		else
			return KeyCode.None;
	}

	/// <summary>
	/// A default binding counts only when its action has no user override, so a default key whose
	/// action the user moved to another key reports as free.
	/// </summary>
	public bool IsKeyMapped(KeyCode code)
	{
		if(FUserOptions.UserKeymapping.ContainsValue(code))
		{
			return true;
		}
		else if(mDefaultKeymapping.ContainsValue(code))
		{
			foreach(var keymap in mDefaultKeymapping)
			{
				if(keymap.Value == code && 
					!FUserOptions.UserKeymapping.ContainsKey(keymap.Key))
					return true;
			}
			
		}

		return false;
	}
}
