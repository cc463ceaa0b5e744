/*
 * Holds the content and style of one history entry: text, sender, localisation flags, colour,
 * duration, sound set and minimum height. Entries come from either constructor or from an XML
 * element through CreateFromXml.
 */
using System.Xml;
using UnityEngine;

public class FPanelHistoryItemData
{
	public FPanelHistoryItemData()
	{
		// Default to white
		TextColor = Color.white;
	}
	
	/// <summary>
	/// Sets only text, type, colour, indent and bold; Sender, the localisation flags and the other
	/// properties keep their defaults.
	/// </summary>
	public FPanelHistoryItemData(string text, FPanelHistoryItem.Types textType, Color color, bool indent, bool bold)
	{
		Text = text;
		Type = textType;
		TextColor = color;
		Indented = indent;
		Bold = bold;
	}

	public FPanelHistoryItem.Types Type
	{
		get;
		set;
	}

	public string Text 
	{
		get;
		set;
	}

	public bool Localized
	{
		get;
		set;
	}

	public string Sender
	{
		get;
		set;
	}

	public bool SenderLocalized
	{
		get;
		set;
	}

	public float Duration
	{
		get;
		set;
	}

	public Color TextColor
	{
		get;
		set;
	}

	public bool Indented
	{
		get;
		set;
	}

	public bool Bold
	{
		get;
		set;
	}

	public string SoundSet
	{
		get;
		set;
	}

	public float MinHeight
	{
		get;
		set;
	}
	
	/// <summary>
	/// Used as the Duration when the XML omits the attribute.
	/// </summary>
	public static float cDefaultDuration = -1f;

	/// <summary>
	/// Each attribute falls back to a default when absent: empty strings, false flags,
	/// cDefaultDuration, and FPanelHistoryItem.cHeight (32) for MinHeight.
	/// </summary>
	public static FPanelHistoryItemData CreateFromXml(XmlElement root)
	{
		FPanelHistoryItemData itemData = new FPanelHistoryItemData();

		itemData.Text = root.GetAttrib("Text", string.Empty);
		itemData.Localized = root.GetAttrib("Loc", false);
		itemData.Sender = root.GetAttrib("Sender", string.Empty);
		itemData.SenderLocalized = root.GetAttrib("SenderLoc", false);
		itemData.Duration = root.GetAttrib("Duration", cDefaultDuration);
		itemData.SoundSet = root.GetAttrib("SoundSet", string.Empty);
		itemData.MinHeight = root.GetAttrib ("MinHeight", FPanelHistoryItem.cHeight);

		string color = root.GetAttrib("Color");
		// A missing or empty Color attribute gives white; otherwise the value is parsed as hex.
		if (!string.IsNullOrEmpty(color))
		{
			itemData.TextColor = FUtil.ColorFromHex(color);
		}
		else
		{
			itemData.TextColor = Color.white;
		}

		return itemData;
	}
}
