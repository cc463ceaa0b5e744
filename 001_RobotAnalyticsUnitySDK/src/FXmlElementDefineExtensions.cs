using System.Xml;
using UnityEngine;

/// <summary>
/// XmlElement attributes read through a define resolver (a sequence definition), so values such as
/// "$Target" are replaced before parsing; a missing or unparsable attribute keeps the value given.
/// </summary>
public static class FXmlElementDefineExtensions
{
	public static string GetAttribStr(this XmlElement element, string name, IResolveDefines defines, string defaultValue = null)
	{
		if (element == null || !element.HasAttribute(name))
		{
			return defaultValue;
		}
		string value = element.GetAttribute(name);
		return defines != null ? defines.ResolveDefines(value) : value;
	}

	public static bool GetAttrib<T>(this XmlElement element, string name, IResolveDefines defines, ref T value)
	{
		string text = element.GetAttribStr(name, defines, null);
		if (text == null)
		{
			return false;
		}
		if (typeof(T) == typeof(Vector3))
		{
			Vector3 v;
			if (!FParseUnityTypes.TryParseVector3(text, out v, Vector3.zero))
			{
				return false;
			}
			value = (T)(object)v;
			return true;
		}
		T parsed;
		if (!FXmlElementExtensions.TryParseValue(text, out parsed))
		{
			return false;
		}
		value = parsed;
		return true;
	}
}
