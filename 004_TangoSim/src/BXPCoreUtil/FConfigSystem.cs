/*
 * Keeps a list of registered types and applies config text to their public static members by
 * reflection. ProcessString splits the text into lines and each line into a name and a value. Set
 * then finds the first registered type with a matching writable field or property, and the value
 * is converted through Parse. A line that cannot be split or matched logs a warning and is
 * skipped, so one bad line does not stop the rest. Types must be registered with AddClass before
 * the text is processed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Sets the public static fields and properties of registered classes (and their base classes)
/// from config text: one "Name = Value" or "Name Value" per line ("Class.Name" when two classes
/// share a name); lines starting with // or # are comments.
/// </summary>
public static class FConfigSystem
{
	/// <summary>
	/// Search order for Set: the earliest registered type with a matching member wins.
	/// </summary>
	static List<Type> sClasses = new List<Type>();

	public static void AddClass(Type type)
	{
		if (!sClasses.Contains(type))
			sClasses.Add(type);
	}

	public static void ProcessString(string text)
	{
		if (text == null)
			return;
		foreach (string rawLine in text.Split('\n'))
		{
			string line = rawLine.Trim();
			if (line.Length == 0 || line.StartsWith("//") || line.StartsWith("#"))
				continue;
			int eq = line.IndexOf('=');
			// '=' takes priority; without one, the first space or tab separates name and value, so
			// "Speed 5" sets Speed to 5.
			if (eq < 0)
				eq = line.IndexOfAny(new[] { ' ', '\t' });
			// 0 means the line starts with the separator and has no name.
			if (eq <= 0)
			{
				FCoreUtil.Warning("FConfigSystem: can't read line '" + line + "'.");
				continue;
			}
			string name = line.Substring(0, eq).Trim();
			string value = line.Substring(eq + 1).Trim();
			if (!Set(name, value))
				FCoreUtil.Warning("FConfigSystem: no setting '" + name + "' takes '" + value + "'.");
		}
	}

	static bool Set(string name, string value)
	{
		string className = null;
		int dot = name.LastIndexOf('.');
		if (dot > 0)
		{
			className = name.Substring(0, dot);
			name = name.Substring(dot + 1);
		}
		// Names match ignoring case, and FlattenHierarchy finds static members inherited from base
		// classes.
		const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy;
		foreach (Type type in sClasses)
		{
			if (className != null && type.Name != className)
				continue;
			FieldInfo field = type.GetField(name, flags);
			// Readonly and const fields are passed over, falling through to the property lookup
			// and then to later types.
			if (field != null && !field.IsInitOnly && !field.IsLiteral)
			{
				object parsed;
				// A parse failure returns at once; later types with the same member name are not
				// tried.
				if (!Parse(value, field.FieldType, out parsed))
					return false;
				field.SetValue(null, parsed);
				return true;
			}
			PropertyInfo property = type.GetProperty(name, flags);
			if (property != null && property.CanWrite)
			{
				object parsed;
				if (!Parse(value, property.PropertyType, out parsed))
					return false;
				property.SetValue(null, parsed);
				return true;
			}
		}
		return false;
	}

	static bool Parse(string text, Type type, out object result)
	{
		result = null;
		var method = typeof(FXmlElementExtensions).GetMethod("TryParseValue").MakeGenericMethod(type);
		// Surrounding double quotes are stripped, so "\"Hard\"" and "Hard" give the same value.
		var args = new object[] { text.Trim('"'), null };
		if (!(bool)method.Invoke(null, args))
			return false;
		result = args[1];
		return true;
	}
}
