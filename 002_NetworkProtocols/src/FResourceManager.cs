using System.Collections.Generic;
using System.Xml;
using TangoSim;
using UnityEngine;

/// <summary>
/// One kind of resource the player holds (gold, gems ...): its icons and the colour of its fly-off
/// text. The visible name comes from the string table as Resource.Name.VisibleName.
/// </summary>
public class FResourceType
{
	public string Name { get; protected set; }
	public string VisibleName { get; protected set; }
	public string Icon { get; protected set; }
	public string MediumIcon { get; protected set; }
	public Color FlyoffTextColor { get; protected set; }

	public void LoadXml(XmlElement root) {
		Name = root.GetAttribute("Name");
		VisibleName = FLoc.GetString("Resource." + Name + ".VisibleName", true);
		Icon = root.GetAttrib("Icon", string.Empty);
		MediumIcon = root.GetAttrib("MediumIcon", Icon);
		FlyoffTextColor = FUtil.ColorFromHex(root.GetAttrib("FlyoffTextColor", "FFFFFF"));
	}
}

/// <summary>
/// Amounts of resources by name, such as a price. Its element holds one attribute a resource, for
/// example Gold="100".
/// </summary>
public class FResourceBucket
{
	protected Dictionary<string, Fix64> mAmounts = new Dictionary<string, Fix64>();

	/// <summary>
	/// With a manager, names it does not know are left out.
	/// </summary>
	public void LoadXML(XmlElement root, FResourceManager manager) {
		mAmounts.Clear();
		foreach (XmlAttribute attribute in root.Attributes) {
			if (manager != null && manager.GetType(attribute.Name) == null) {
				continue;
			}
			mAmounts[attribute.Name] = root.GetAttrib(attribute.Name, Fix64.Zero);
		}
	}

	public Fix64 GetAmount(string resourceName) {
		Fix64 amount;
		return mAmounts.TryGetValue(resourceName, out amount) ? amount : Fix64.Zero;
	}

	public FResourceBucket DeepCopy() {
		FResourceBucket copy = new FResourceBucket();
		copy.mAmounts = new Dictionary<string, Fix64>(mAmounts);
		return copy;
	}
}

/// <summary>
/// Loads the resource types from one data file and looks them up by name.
/// </summary>
public class FResourceManager
{
	public List<FResourceType> ResourceTypes { get; protected set; }

	public FResourceManager() {
		ResourceTypes = new List<FResourceType>();
	}

	public static FResourceManager CreateFromXmlFile(string filename) {
		FResourceManager manager = new FResourceManager();
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root != null) {
			manager.LoadXml(root);
		}
		return manager;
	}

	public void LoadXml(XmlElement root) {
		ResourceTypes.Clear();
		foreach (XmlNode node in root.ChildNodes) {
			XmlElement element = node as XmlElement;
			if (element == null) {
				continue;
			}
			FResourceType type = new FResourceType();
			type.LoadXml(element);
			if (!string.IsNullOrEmpty(type.Name)) {
				ResourceTypes.Add(type);
			}
		}
	}

	/// <summary>
	/// Null when no resource has that name.
	/// </summary>
	public FResourceType GetType(string name) {
		return ResourceTypes.Find((FResourceType t) => { return t.Name == name; });
	}
}
