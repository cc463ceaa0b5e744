using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>
/// XmlElement helpers: typed attributes and child values (a missing or unparsable one keeps the
/// given default), child elements and simple dictionaries stored as entry elements.
/// </summary>
public static class FXmlElementExtensions
{
	/// <summary>
	/// Parses text as T: string, the number types, bool ("true"/"false"/"1"/"0"), Fix64, FPoint2,
	/// Guid, DateTime and enums (by name).
	/// </summary>
	public static bool TryParseValue<T>(string text, out T value)
	{
		value = default(T);
		if (text == null)
			return false;
		Type type = typeof(T);
		Type underlying = Nullable.GetUnderlyingType(type);
		if (underlying != null)
		{
			if (text.Length == 0)
				return true;
			type = underlying;
		}

		object result = null;
		CultureInfo ic = CultureInfo.InvariantCulture;
		string t = text.Trim();
		if (type == typeof(string))
			result = text;
		else if (type == typeof(bool))
		{
			if (t == "1" || string.Equals(t, "true", StringComparison.OrdinalIgnoreCase))
				result = true;
			else if (t == "0" || string.Equals(t, "false", StringComparison.OrdinalIgnoreCase))
				result = false;
		}
		else if (type == typeof(Fix64))
		{
			Fix64 f;
			if (Fix64.TryParse(t, out f))
				result = f;
		}
		else if (type == typeof(FPoint2))
		{
			FPoint2 p;
			if (FPoint2.TryParse(t, out p))
				result = p;
		}
		else if (type == typeof(Guid))
		{
			Guid g;
			if (Guid.TryParse(t, out g))
				result = g;
		}
		else if (type == typeof(DateTime))
		{
			DateTime d;
			if (DateTime.TryParse(t, ic, DateTimeStyles.RoundtripKind, out d))
				result = d;
		}
		else if (type.IsEnum)
		{
			object e;
			if (Enum.TryParse(type, t, true, out e))
				result = e;
		}
		else
		{
			try
			{
				result = Convert.ChangeType(t, type, ic);
			}
			catch (Exception)
			{
				result = null;
			}
		}

		if (result == null)
			return false;
		value = (T)result;
		return true;
	}

	static string ToText(object value)
	{
		if (value == null)
			return "";
		if (value is bool)
			return (bool)value ? "true" : "false";
		if (value is DateTime)
			return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	// -------- attributes --------
	public static string GetAttrib(this XmlElement element, string name)
	{
		return element.GetAttribute(name);
	}

	/// <summary>The attribute, or defaultValue (which may be null) when there is none.</summary>
	public static string GetAttrib(this XmlElement element, string name, string defaultValue)
	{
		if (element == null || !element.HasAttribute(name))
			return defaultValue;
		return element.GetAttribute(name);
	}

	public static T GetAttrib<T>(this XmlElement element, string name)
	{
		return element.GetAttrib(name, default(T));
	}

	public static T GetAttrib<T>(this XmlElement element, string name, T defaultValue)
	{
		T value;
		if (element == null || !element.HasAttribute(name) || !TryParseValue(element.GetAttribute(name), out value))
			return defaultValue;
		return value;
	}

	/// <summary>
	/// Sets value from the attribute when it is there and parses; says whether it did.
	/// </summary>
	public static bool GetAttrib<T>(this XmlElement element, string name, ref T value)
	{
		T parsed;
		if (element == null || !element.HasAttribute(name) || !TryParseValue(element.GetAttribute(name), out parsed))
			return false;
		value = parsed;
		return true;
	}

	public static T GetAttribEnum<T>(this XmlElement element, string name, T defaultValue) where T : struct
	{
		return element.GetAttrib(name, defaultValue);
	}

	public static XmlElement AddAttribute<T>(this XmlElement element, string name, T value)
	{
		element.SetAttribute(name, ToText(value));
		return element;
	}

	// -------- children --------
	public static IEnumerable<XmlElement> Elements(this XmlElement element)
	{
		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement child = node as XmlElement;
			if (child != null)
				yield return child;
		}
	}

	/// <summary>The child elements with that name (all of them for a null name).</summary>
	public static IEnumerable<XmlElement> Elements(this XmlElement element, string name)
	{
		foreach (XmlElement child in element.Elements())
		{
			if (name == null || child.Name == name)
				yield return child;
		}
	}

	/// <summary>The first child element with that name, or null.</summary>
	public static XmlElement GetChild(this XmlElement element, string name)
	{
		foreach (XmlNode node in element.ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element && node.Name == name)
				return (XmlElement)node;
		}
		return null;
	}

	/// <summary>
	/// Adds a child element; value, when not null, becomes its text, and the attributes are given
	/// as name, value pairs.
	/// </summary>
	public static XmlElement AddChild(this XmlElement element, string name, object value = null, params object[] attributes)
	{
		XmlElement child = element.OwnerDocument.CreateElement(name);
		element.AppendChild(child);
		if (value != null)
			child.InnerText = ToText(value);
		for (int i = 0; i + 1 < attributes.Length; i += 2)
			child.SetAttribute(ToText(attributes[i]), ToText(attributes[i + 1]));
		return child;
	}

	/// <summary>The text of the named child, parsed as T; defaultValue when missing or unparsable.</summary>
	public static T GetChildValue<T>(this XmlElement element, string name, T defaultValue)
	{
		XmlElement child = element.GetChild(name);
		T value;
		if (child == null || !TryParseValue(child.InnerText, out value))
			return defaultValue;
		return value;
	}

	/// <summary>A date child, read as the given kind.</summary>
	public static DateTime GetChildValue(this XmlElement element, string name, DateTime defaultValue, DateTimeKind kind)
	{
		DateTime value = element.GetChildValue(name, defaultValue);
		return value == defaultValue ? value : DateTime.SpecifyKind(value, kind);
	}

	// -------- dictionaries: <childName><entryName keyName=".." valueName=".."/>...</childName> --------
	public static XmlElement AddChildDict<K, V>(this XmlElement element, string childName, Dictionary<K, V> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
	{
		XmlElement child = element.AddChild(childName);
		if (dict != null)
		{
			foreach (var kvp in dict)
				child.AddChild(entryName, null, keyName, kvp.Key, valueName, kvp.Value);
		}
		return child;
	}

	public static XmlElement AddChildDictDateTimeTicks(this XmlElement element, string childName, Dictionary<string, DateTime> dict, string keyName = "Key", string valueName = "Value", string entryName = "Entry")
	{
		XmlElement child = element.AddChild(childName);
		if (dict != null)
		{
			foreach (var kvp in dict)
				child.AddChild(entryName, null, keyName, kvp.Key, valueName, kvp.Value.Ticks);
		}
		return child;
	}

	/// <summary>
	/// Reads a dictionary written by AddChildDict; null when the child is missing. Entries whose
	/// key or value does not parse are skipped.
	/// </summary>
	public static Dictionary<K, V> GetChildDict<K, V>(this XmlElement element, string childName, string keyName = "Key", string valueName = "Value")
	{
		XmlElement child = element.GetChild(childName);
		if (child == null)
			return null;
		var dict = new Dictionary<K, V>();
		foreach (XmlElement entry in child.Elements())
		{
			K key;
			V value;
			if (TryParseValue(entry.GetAttribute(keyName), out key) && TryParseValue(entry.GetAttribute(valueName), out value))
				dict[key] = value;
		}
		return dict;
	}

	public static Dictionary<string, int> GetChildDictInt(this XmlElement element, string childName, string keyName = "Key", string valueName = "Value")
	{
		return element.GetChildDict<string, int>(childName, keyName, valueName);
	}

	public static Dictionary<string, string> GetChildDictString(this XmlElement element, string childName, string keyName = "Key", string valueName = "Value")
	{
		return element.GetChildDict<string, string>(childName, keyName, valueName);
	}

	/// <summary>
	/// As GetChildDict, with entries whose value does not parse taking defaultValue.
	/// </summary>
	public static Dictionary<int, int> GetChildDictIntInt(this XmlElement element, string childName, int defaultValue, string keyName = "Key", string valueName = "Value")
	{
		XmlElement child = element.GetChild(childName);
		if (child == null)
			return null;
		var dict = new Dictionary<int, int>();
		foreach (XmlElement entry in child.Elements())
		{
			int key;
			if (TryParseValue(entry.GetAttribute(keyName), out key))
				dict[key] = entry.GetAttrib(valueName, defaultValue);
		}
		return dict;
	}

	public static Dictionary<string, DateTime> GetChildDictDateTimeTicks(this XmlElement element, string childName, string keyName = "Key", string valueName = "Value")
	{
		Dictionary<string, long> ticks = element.GetChildDict<string, long>(childName, keyName, valueName);
		if (ticks == null)
			return null;
		var dict = new Dictionary<string, DateTime>();
		foreach (var kvp in ticks)
			dict[kvp.Key] = new DateTime(kvp.Value);
		return dict;
	}

	// -------- documents --------
	/// <summary>
	/// The element's whole document as indented text, with the XML declaration when writeHeader.
	/// </summary>
	public static string ConvertDocToString(this XmlElement element, bool writeHeader)
	{
		XmlNode node = (XmlNode)element.OwnerDocument ?? element;
		var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = !writeHeader, Encoding = new UTF8Encoding(false) };
		using (var stream = new MemoryStream())
		{
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
				node.WriteTo(writer);
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}
}
