/*
 * Keeps the player's custom key bindings, a map from action name to KeyCode, in static state and
 * stores it as XML in a save file. Init must run first: it creates the save file object, loads it
 * and fills the map from a Keymap element, and any parse error is swallowed, leaving the map as
 * filled so far. ChangeUserKeymapping and ClearUserKeymapping rewrite the whole file through Save
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;

public class FUserOptions
{
	protected const string									sProfilesFilename = "PlayerOptions.xml";

	protected static FSaveFile								sSaveFile = null;
	protected static Dictionary<string,UnityEngine.KeyCode>		mUserKeymapping = new Dictionary<string, UnityEngine.KeyCode>();

	public  static Dictionary<string, UnityEngine.KeyCode>	UserKeymapping						{ get { return mUserKeymapping; } }

	private FUserOptions()
	{
	}

	public static void Init()
	{
		sSaveFile = new FSaveFile(sProfilesFilename, true, true, true, true, true);
		sSaveFile.Load();
		string playerOptionsStr = sSaveFile.DataAsUTF8String;
		if (playerOptionsStr == null)
		{
			return;
		}

		XmlDocument doc = new XmlDocument();
		// A null resolver keeps the parser from fetching external entities or DTDs named in the
		// file.
		doc.XmlResolver = null;
		try
		{
			doc.LoadXml(playerOptionsStr);
			XmlElement root = doc.DocumentElement;
			if(root == null)
			{
				return;
			}

			Load (root);
		}
		catch(Exception)
		{
		}
	}

	/// <summary>
	/// Replaces the dictionary reference, so the caller's dictionary becomes the live map and later
	/// edits to it take effect without a save.
	/// </summary>
	public static void ChangeUserKeymapping (Dictionary<string, UnityEngine.KeyCode> mapping)
	{
		if (mapping == null)
			return;

		mUserKeymapping = mapping;
		Save ();
	}

	public static void ClearUserKeymapping ()
	{
		mUserKeymapping.Clear ();
		Save ();
	}

	public static bool IsActionDefinedByUser (string action)
	{
		if (!action.Valid ())
			return false;

		// An entry bound to KeyCode.None counts as not defined.
		if (UserKeymapping == null || !UserKeymapping.ContainsKey (action) || UserKeymapping [action] == UnityEngine.KeyCode.None)
			return false;
		return true;
	}

	// ==========================================================
	// Private
	// ==========================================================

	protected static void Save()
	{
		XmlElement parent = FCoreUtil.CreateXmlDoc ("Options");

		parent.AppendChild(SaveKeymap (parent.OwnerDocument));

		sSaveFile.Save(parent);
	}

	protected static void Load(XmlElement root)
	{
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement child = node as XmlElement;
			if (child == null)
			{
				continue;
			}

			// Elements other than Keymap are ignored.
			if (node.Name == "Keymap")
			{
				LoadKeymap(child);
			}
		}
	}

	protected static void LoadKeymap(XmlElement root)
	{
		mUserKeymapping.Clear ();
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement child = node as XmlElement;
			if (child == null)
			{
				continue;
			}

			if (node.Name == "Action")
			{
				string action = child.GetAttrib("Name", string.Empty);
				string key = child.GetAttrib ("Key", string.Empty);
				if (!action.Valid())
					continue;

				// When a name repeats, the first entry wins.
				if (mUserKeymapping.ContainsKey (action))
					continue;

				if (!key.Valid ())
					continue;

				UnityEngine.KeyCode keyCode = UnityEngine.KeyCode.None;
				// Key names that do not parse as a KeyCode are skipped.
				if (!FEnum.TryParse (key, out keyCode))
					continue;

				mUserKeymapping.Add (action, keyCode);
			}
		}
	}

	/// <summary>
	/// Writes one Action element per entry with Name and Key attributes, the shape LoadKeymap reads
	/// back.
	/// </summary>
	public static XmlElement SaveKeymap(XmlDocument doc)
	{
		XmlElement root = doc.CreateElement("Keymap");

		foreach (var keyValue in mUserKeymapping)
		{
			root.AddChild ("Action", string.Empty,
				"Name", keyValue.Key,
				"Key", keyValue.Value);
		}

		return root;
	}
}
