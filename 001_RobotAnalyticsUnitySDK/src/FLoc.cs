using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Localised strings by key, from the string tables added for the current language.
/// A string table is a tab separated text asset: a first line "Key", then one column a
/// language ("en", "fr" ...), then one key a line; "\n" in a value is a line break. A key missing
/// in the current language falls back to English.
/// </summary>
public static class FLoc
{
	public const string cDefaultLanguage = "en";

	static List<string> sTableNames = new List<string>();
	static Dictionary<string, string> sStrings = new Dictionary<string, string>();

	public static string Locale { get; private set; }
	public static string UILanguage { get; private set; } = cDefaultLanguage;

	/// <summary>
	/// The language part of UILanguage, such as "en" for "en-GB".
	/// </summary>
	public static string UILanguageShort
	{
		get { return UILanguage.Split('-', '_')[0].ToLowerInvariant(); }
	}

	public static CultureInfo SystemCulture
	{
		get { return CultureInfo.CurrentCulture; }
	}

	/// <summary>
	/// The device's locale, such as "en-US" ("en" when the system names none).
	/// </summary>
	public static string SystemLocale
	{
		get { return string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? cDefaultLanguage : CultureInfo.CurrentCulture.Name; }
	}

	/// <summary>
	/// The device's language, such as "en".
	/// </summary>
	public static string SystemLanguage
	{
		get { return string.IsNullOrEmpty(CultureInfo.CurrentCulture.TwoLetterISOLanguageName) || CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "iv" ? cDefaultLanguage : CultureInfo.CurrentCulture.TwoLetterISOLanguageName; }
	}

	/// <summary>
	/// Adds a string table (a text asset) to those read for the current language.
	/// </summary>
	public static void AddStringTable(string tableName)
	{
		if (!sTableNames.Contains(tableName))
		{
			sTableNames.Add(tableName);
		}
		LoadTable(tableName);
	}

	public static void SetLocaleAndLanguage(string locale, string language)
	{
		Locale = locale;
		UILanguage = string.IsNullOrEmpty(language) ? cDefaultLanguage : language;
		sStrings.Clear();
		foreach (string tableName in sTableNames)
		{
			LoadTable(tableName);
		}
	}

	static void LoadTable(string tableName)
	{
		TextAsset asset = Resources.Load<TextAsset>(tableName);
		if (asset == null)
		{
			Debug.LogWarning("FLoc: no string table " + tableName);
			return;
		}
		string[] lines = asset.text.Replace("\r", string.Empty).Split('\n');
		string[] header = null;
		foreach (string line in lines)
		{
			if (line.Length == 0 || line.StartsWith("//"))
			{
				continue;
			}
			string[] columns = line.Split('\t');
			if (header == null)
			{
				header = columns;
				continue;
			}
			int column = Array.IndexOf(header, UILanguageShort);
			string value = column > 0 && column < columns.Length && columns[column].Length > 0 ? columns[column] : null;
			if (value == null)
			{
				int english = Array.IndexOf(header, cDefaultLanguage);
				value = english > 0 && english < columns.Length ? columns[english] : string.Empty;
			}
			sStrings[columns[0]] = value.Replace("\\n", "\n");
		}
	}

	/// <summary>
	/// A key with no string gives the key back, so missing text shows where it belongs.
	/// </summary>
	public static string GetString(string key)
	{
		return GetString(key, false);
	}

	/// <summary>
	/// With quiet set, a key with no string gives an empty string instead of the key.
	/// </summary>
	public static string GetString(string key, bool quiet)
	{
		string value;
		if (key != null && sStrings.TryGetValue(key, out value))
		{
			return value;
		}
		return quiet ? string.Empty : key;
	}

	/// <summary>
	/// The key's string with {0}, {1} ... filled in from args.
	/// </summary>
	public static string Format(string key, params object[] args)
	{
		return FormatRaw(GetString(key), args);
	}

	/// <summary>
	/// Fills in a format string that is not looked up; a bad format gives the format back.
	/// </summary>
	public static string FormatRaw(string format, params object[] args)
	{
		try
		{
			return string.Format(format, args);
		}
		catch (FormatException)
		{
			return format;
		}
	}

	/// <summary>
	/// Format with the arguments' own markup (the '&lt;' and '&gt;' of names typed by players)
	/// taken out, so it shows as typed text and not as markup.
	/// </summary>
	public static string FormatEscapeText(string key, params object[] args)
	{
		object[] escaped = new object[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			escaped[i] = args[i] is string ? ((string)args[i]).Replace("<", string.Empty).Replace(">", string.Empty) : args[i];
		}
		return Format(key, escaped);
	}
}
