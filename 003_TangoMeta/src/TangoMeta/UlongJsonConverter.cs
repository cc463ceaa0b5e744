using System;
using Newtonsoft.Json;

namespace TangoMeta
{
    /// <summary>
    /// Writes a ulong as a decimal string, so readers that hold numbers as doubles keep every digit;
    /// reads it back from a string or a number.
    /// </summary>
    public class UlongJsonConverter : JsonConverter<ulong>
    {
        public override void WriteJson(JsonWriter writer, ulong value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override ulong ReadJson(JsonReader reader, Type objectType, ulong existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return Convert.ToUInt64(reader.Value);
        }
    }
}
