/*
 * Extension helpers that turn objects and string-keyed dictionaries into JSON text and parse JSON
 * back into a dictionary with Newtonsoft.Json. Any exception is swallowed and turned into a null
 * return, so callers must check for null rather than catch.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public static class JsonExtensions
{
    public static string ToJson(this object obj, Formatting formatting = Formatting.Indented)
    {
        try
        {
            return JsonConvert.SerializeObject(obj, formatting);
        }
        catch
        {
            return null;
        }
    }

    public static string toJson(this Dictionary<string, object> obj, Formatting formatting = Formatting.Indented)
    {
        try
        {
            return JsonConvert.SerializeObject(obj, formatting);
        }
        catch
        {
            return null;
        }
    }

    public static Dictionary<string, object> dictionaryFromJson(this string json)
    {
        try
        {
            // The custom converter does the parsing; the "as" cast also yields null when the
            // result is not a concrete Dictionary<string, object>.
            return JsonConvert.DeserializeObject<IDictionary<string, object>>(json, new DictionaryConverter()) as Dictionary<string, object>;
        }
        catch
        {
            return null;
        }
    }
}
