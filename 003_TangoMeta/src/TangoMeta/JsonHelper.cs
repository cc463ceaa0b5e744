/*
 * Wraps Newtonsoft.Json with two shared settings objects. DefaultSettings omits nulls and default
 * values; VerboseSettings writes them. Both honor IgnoreDataMember through a custom contract
 * resolver and emit type names only where the runtime type differs from the declared one.
 * Serialize falls back to DefaultSettings when given none. Deserialize always uses
 * DefaultSettings, whose Populate flag also sets DefaultValue-attributed members that are missing
 * from the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using System.Runtime.Serialization;

namespace TangoMeta
{
    public static class JsonHelper
    {
        static public string SerializeVerbose(object value)
        {
            return Serialize(value, VerboseSettings);
        }

        static public string Serialize(object value, JsonSerializerSettings settings = null)
        {
            if (settings == null)
            {
                settings = DefaultSettings;
            }
            // Formatting.None produces compact single-line JSON.
            return JsonConvert.SerializeObject(value, Formatting.None, settings);
        }

        static public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, DefaultSettings);
        }

        public class TangoContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // Members carrying IgnoreDataMember, including inherited ones, are dropped on top
                // of what DefaultContractResolver already decides.
                if (member.GetCustomAttributes(typeof(IgnoreDataMemberAttribute), true).Length > 0)
                {
                    property.Ignored = true;
                }
                return property;
            }
        }

        public static JsonSerializerSettings DefaultSettings = new JsonSerializerSettings()
            {
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ContractResolver = new TangoContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Ignore | DefaultValueHandling.Populate,
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
            };

        public static JsonSerializerSettings VerboseSettings = new JsonSerializerSettings()
            {
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ContractResolver = new TangoContractResolver(),
                DefaultValueHandling = DefaultValueHandling.Include,
                NullValueHandling = NullValueHandling.Include,
                TypeNameHandling = TypeNameHandling.Auto,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
            };
    }

}
