/*
 * Converts JSON into plain .NET containers for any target assignable to IDictionary<string,
 * object>. ReadJson loads the whole token, and ToPlain walks it recursively. Because CanWrite is
 * false, writing is left to the serializer's default.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads a JSON object as Dictionary&lt;string, object&gt;, nested objects as dictionaries and
/// arrays as List&lt;object&gt;, with plain values left as they are.
/// </summary>
public class DictionaryConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return typeof(IDictionary<string, object>).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		return ToPlain(JToken.Load(reader));
	}

	static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					// Recursion goes as deep as the JSON nests, so an object inside an array
					// inside an object comes back as dictionary, list and dictionary.
					dict[property.Name] = ToPlain(property.Value);
				}
				return dict;
			case JTokenType.Array:
				List<object> list = new List<object>();
				foreach (JToken item in (JArray)token)
				{
					list.Add(ToPlain(item));
				}
				return list;
			default:
				// Anything that is not an object or an array is a JValue here, and its raw CLR
				// value is returned, so an integer arrives as long rather than int.
				return ((JValue)token).Value;
		}
	}

	public override bool CanWrite { get { return false; } }

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException();
	}
}
