/*
 * Holds a named set of effect, sound set, title color and pack-display settings read from an XML
 * element's attributes.
 */
using System.Xml;
using UnityEngine;

public class FPageRewardsStyle
{
	public string Name = null;
	public string IntroFX = null;
	public string IntroSoundSet = null;
	public Color TitleColor;
	public string LoopFX = null;
	public bool PackDisplay = false;

	public FPageRewardsStyle()
	{
	}

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name");

		// Returns false before reading anything else when Name is missing or empty.
		if (string.IsNullOrEmpty(Name))
			return false;

		// IntroFX, IntroSoundSet and LoopFX fall back to their current values when the attribute
		// is absent.
		IntroFX = root.GetAttrib("IntroFX", IntroFX);
		IntroSoundSet = root.GetAttrib("IntroSoundSet", IntroSoundSet);
		var titleColorStr = root.GetAttrib("TitleColor", string.Empty);
		TitleColor = FColorNames.Get(titleColorStr);

		LoopFX = root.GetAttrib("LoopFX", LoopFX);

		PackDisplay = root.GetAttrib("PackDisplay", false);

		return true;
	}
}
