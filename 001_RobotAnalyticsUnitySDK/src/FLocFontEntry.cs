using System.Xml;
using UnityEngine;

/// <summary> A loc font entry. </summary>
public class FLocFontEntry {
	 /// <summary> Initializes a new instance of the FLocFontEntry class. </summary>
	 public FLocFontEntry() {
	 }
	 /// <summary> Gets or sets the name. </summary>
	/// <value> The name. </value>
	 public string Name { get; set; }
	 /// <summary> Gets or sets the image. </summary>
	/// <value> The image. </value>
	 public string Image { get; set; }
	 /// <summary> Gets or sets the configuration. </summary>
	/// <value> The configuration. </value>
	 public string Config { get; set; }
	 /// <summary> Gets or sets the size of the point. </summary>
	/// <value> The size of the point. </value>
	 public float PointSize { get; set; }
	 /// <summary> Gets or sets the line height offset. </summary>
	/// <value> The line height offset. </value>
	 public float LineHeightOffset { get; set; }
	 /// <summary> Loads an XML. </summary>
	/// <param name="root"> The root. </param>
	/// <returns> true if it succeeds, false if it fails. </returns>
	 public bool LoadXml(XmlElement root) {
		 Name = root.GetAttrib("Name");
		 Image = root.GetAttrib("Image");
		 Config = root.GetAttrib("Config");
		 // A missing PointSize attribute leaves -1, so readers of PointSize must treat negative
		 // values as unset rather than a real size.
		 PointSize = root.GetAttrib("PointSize", -1.0f);
		 // A missing LineHeightOffset defaults to zero, leaving line height unchanged.
		 LineHeightOffset = root.GetAttrib("LineHeightOffset", 0.0f);
		 // Always reports success; a missing attribute falls back to a default instead of failing
		 // the load.
		 return true;
	 }
}
