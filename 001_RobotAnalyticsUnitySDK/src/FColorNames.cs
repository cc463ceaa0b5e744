using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Named UI colours (themes refer to them by name).
/// </summary>
public static class FColorNames
{
	static Dictionary<string, Color> sColors = new Dictionary<string, Color>();

	/// <summary>
	/// An unknown name gives white.
	/// </summary>
	public static Color Get(string name)
	{
		Color color;
		return name != null && sColors.TryGetValue(name, out color) ? color : Color.white;
	}

	public static void Set(string name, Color color)
	{
		sColors[name] = color;
	}

	public const string DarkGray = "DarkGray";

	/// <summary>
	/// Adds the colours of an XML asset: Color elements with Name and Value ("rrggbb" or "rrggbbaa").
	/// </summary>
	public static void AddColorsXml(string path)
	{
		XmlElement root = FUtil.LoadXmlAsset(path);
		if (root == null)
		{
			return;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element != null && element.Name == "Color")
			{
				Set(element.GetAttribute("Name"), element.GetAttribute("Value"));
			}
		}
	}

	public static void Set(string name, string hex)
	{
		Set(name, FUtil.ColorFromHex(hex));
	}

	/// <summary>
	/// The value as text, coloured StatBuffed when above its base value and StatDebuffed when below.
	/// </summary>
	public static string CreateCompareString(int value, int baseValue)
	{
		if (value == baseValue)
		{
			return value.ToString();
		}
		return "<color hex='" + FUtil.HexFromColor(Get(value > baseValue ? "StatBuffed" : "StatDebuffed")) + "'>" + value + "</color>";
	}
}
