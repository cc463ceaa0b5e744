using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Enum helpers: parsing names, reading attributes on enum values, first and last values.
/// </summary>
public static class FEnum
{
	/// <summary>
	/// Parses a defined name (any case) into value; on failure value keeps what it had.
	/// </summary>
	public static bool TryParse<T>(string s, ref T value) where T : struct
	{
		T result;
		if (!TryParse(s, out result, true))
			return false;
		value = result;
		return true;
	}

	/// <summary>
	/// Parses a defined name into value; on failure value is the enum's default.
	/// </summary>
	public static bool TryParse<T>(string s, out T value, bool ignoreCase = true) where T : struct
	{
		value = default(T);
		if (string.IsNullOrEmpty(s))
			return false;
		T result;
		if (!Enum.TryParse(s.Trim(), ignoreCase, out result) || !Enum.IsDefined(typeof(T), result))
			return false;
		value = result;
		return true;
	}

	/// <summary>
	/// The attribute of type A on the enum value's declaration, or null.
	/// </summary>
	public static A GetEnumAttrib<A>(Enum value) where A : Attribute
	{
		FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
		if (field == null)
			return null;
		return field.GetCustomAttribute<A>(false);
	}

	/// <summary>
	/// Maps each type named by a Creates attribute on T's values to that value.
	/// </summary>
	public static Dictionary<Type, T> BuildCreatesTypeToEnumDict<T>() where T : struct, Enum
	{
		var result = new Dictionary<Type, T>();
		foreach (T value in Enum.GetValues(typeof(T)))
		{
			CreatesAttribute creates = GetEnumAttrib<CreatesAttribute>(value);
			if (creates != null)
				result[creates.CreatesType] = value;
		}
		return result;
	}

	public static T FromInt<T>(int i) where T : struct, Enum
	{
		return (T)Enum.ToObject(typeof(T), i);
	}

	/// <summary>
	/// The value numbered i when T defines it, else defaultValue (and false).
	/// </summary>
	public static bool FromInt<T>(int i, out T value, T defaultValue) where T : struct, Enum
	{
		if (Enum.IsDefined(typeof(T), i))
		{
			value = FromInt<T>(i);
			return true;
		}
		value = defaultValue;
		return false;
	}

	public static T First<T>() where T : struct, Enum
	{
		T[] values = (T[])Enum.GetValues(typeof(T));
		return values[0];
	}

	public static T Last<T>() where T : struct, Enum
	{
		T[] values = (T[])Enum.GetValues(typeof(T));
		return values[values.Length - 1];
	}
}
