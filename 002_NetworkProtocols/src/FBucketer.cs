using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The test buckets a player can fall into, loaded from an XML file of Bucket elements.
/// </summary>
public static class FBucketer
{
	static List<string> mBuckets = new List<string>();

	public static void Init(string filename) {
		mBuckets.Clear();
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null) {
			return;
		}
		foreach (XmlNode node in root.ChildNodes) {
			XmlElement element = node as XmlElement;
			if (element != null && element.Name == "Bucket") {
				mBuckets.Add(element.GetAttribute("Name"));
			}
		}
	}
}
