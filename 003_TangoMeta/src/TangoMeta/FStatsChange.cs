/*
 * Holds one stats change: a verb applied with a quantity to a named property and an optional key,
 * at a given time. It reads and writes itself in a binary form whose field order both methods must
 * share.
 */
using System;

namespace TangoMeta {
    public class FStatsChange : IBinReadWrite {
        private const uint cCurrentVersion = 0;
        public StatsChangeVerb Verb { get; set; }
        public string PropertyName { get; set; }
        public string Key { get; set; }
        public ulong Quantity { get; set; }
        public DateTime Timestamp { get; set; }

        public FStatsChange() {}
        public FStatsChange(StatsChangeVerb verb, string propertyName, string key, ulong quantity, DateTime timestamp)
        {
            Verb = verb;
            PropertyName = propertyName;
            Key = key;
            Quantity = quantity;
            Timestamp = timestamp;
        }
        public bool BinRead(FBinReader reader)
        {
            uint version = reader.ReadUInt();
            // The verb is read from its int form, with None passed as the fallback value.
            Verb = reader.ReadUnremappedEnumFromInt<StatsChangeVerb>(StatsChangeVerb.None);
            PropertyName = reader.ReadString();
            // Key is the only field written and read as nullable.
            Key = reader.ReadNullableString();
            Quantity = reader.ReadUlong();
            Timestamp = reader.ReadDateTime();
            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentVersion);
            writer.Write((int)Verb);
            writer.Write(PropertyName);
            writer.WriteNullableString(Key);
            writer.Write(Quantity);
            writer.Write(Timestamp);
        }
    }
}
