/* FOwnedDLC.cs
 *
 * Represents an owned or unowned piece of downloadable content.
 * This is used to track DLC that has been installed but not yet
 * either applied or reverted (by being purchased or not).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;



/// <summary>
/// Represents an owned or unowned piece of downloadable content.
/// 
/// This is used to track DLC that has been installed but not yet either applied or reverted (by being purchased or not).
/// </summary>
public class FOwnedDLC {

	#region Fields and Properties

	/// <summary>Gets the name of the DLC.</summary>
	public string Name { get; protected set; }

	/// <summary>Gets a value indicating whether or not the DLC has been applied.</summary>
	public bool IsApplied { get; protected set; }

	#endregion

	/// <summary>
	/// Parameterless constructor for Load, which fills in the fields from XML afterwards.
	/// </summary>
	public FOwnedDLC() {}

	public FOwnedDLC(string dlcName, bool isApplied = false) {
		Name = dlcName;
		IsApplied = isApplied;
	}

	/// <summary>Marks the DLC as applied.</summary>
	public void MarkApplied() {
		IsApplied = true;
	}

	/// <summary>Loads the FOwnedDLC from a XmlElement object.</summary>
	public bool Load(XmlElement root) {
		Name = root.GetAttrib("Name");
		IsApplied = root.GetAttrib("IsApplied", false);
		return true;
	}

	/// <summary>Saves the FOwnedDLC to an XmlElement object.</summary>
	public void Save(XmlElement parent) {
		parent.AddAttribute("Name", Name);
		parent.AddAttribute("IsApplied", IsApplied);
	}

}






// @class FOwnedDLCCollection : A collection of FOwnedDLC objects that can be accessed by key
public class FOwnedDLCCollection : KeyedCollection<string, FOwnedDLC> {
	public FOwnedDLCCollection() {}


	/// <summary>
	/// Duplicate names are rejected with false instead of the exception KeyedCollection would
	/// throw.
	/// </summary>
	public bool Add(string dlcName, bool isApplied = false) {
		if (Contains(dlcName)) {
			return false;
		}
		var dlc = new FOwnedDLC(dlcName, isApplied);
		Add(dlc);
		return true;
	}

	/// <summary>
	/// Returns how many names were new; duplicates already in the collection are skipped.
	/// </summary>
	public int Add(List<string> dlcNames, bool isApplied = false) {
		int numAdded = 0;
		for (int i = 0; i < dlcNames.Count; ++i) {
			if (Add(dlcNames[i], isApplied)) {
				++numAdded;
			}
		}
		return numAdded;
	}

	public bool HasApplied(string dlcName) {
		return Contains(dlcName) && this[dlcName].IsApplied;
	}

	/// <summary>Gets an unapplied DLC list</summary>
	public List<FOwnedDLC> GetUnapplied() {
		var unappliedDLC = new List<FOwnedDLC>(Count);
		for (int i = 0; i < Count; ++i) {
			if (!this[i].IsApplied) {
				unappliedDLC.Add(this[i]);
			}
		}
		return unappliedDLC;
	}


	/// <summary>Saves the collection to an XmlElement.</summary>
	public void Save(XmlElement root, string createParentName = null) {
		if (!String.IsNullOrEmpty(createParentName)) {
			root = root.AddChild(createParentName);
		}
		foreach (var dlc in this) {
			if (dlc != null) {
				var child = root.AddChild("DLC");
				dlc.Save(child);
			}
		}
	}

	/// <summary>Loads the collection from an XmlElement.</summary>
	public void Load(XmlElement root, string findParentName = null) {
		// If the named child is missing, the existing contents are kept rather than cleared.
		if (!String.IsNullOrEmpty(findParentName)) {
			root = root.GetChild(findParentName);
			if (root == null) return;
		}
		Clear();
		foreach (var element in root.Elements()) {
			if (element.Name == "DLC") {
				var dlc = new FOwnedDLC();
				if (dlc.Load(element)) {
					// A second DLC element with the same Name makes KeyedCollection throw here.
					Add(dlc);
				}
			}
		}
	}

	/// <summary>
	/// Name is the key, so renaming an item already in the collection would break lookups.
	/// </summary>
	protected override string GetKeyForItem(FOwnedDLC dlc) {
		return dlc.Name;
	}
	
}
