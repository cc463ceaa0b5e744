/*
 * JSON-backed response object with a Result string. Subclasses add payload fields and are read
 * with CreateFromJson, which logs a parse failure through FCoreUtil.Error and returns null instead
 * of throwing.
 */
using System;
using Newtonsoft.Json;

namespace TangoSim
{
    public class FHackyMetaResponse
    {
        public string Result;

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static T CreateFromJson<T>(string json) where T : FHackyMetaResponse
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                FCoreUtil.Error("Error parsing json: " + e);
            }

            return null;
        }
    }
}
