/*
 * Holds one award, a type and a value, and converts it to and from bytes with the shared
 * ArrayManager helpers. The fields go out as AwardType then Value, and DeserializeMessage must
 * read them in that same order starting at index zero.
 */
using System;

namespace NetworkProtocols
{
    public class PacketPlayerAward
    {
        public ePlayerAwardType AwardType { get; set; }
        public ulong Value { get; set; }

        public PacketPlayerAward()
        {
            InitRefTypes();
        }

        public byte[] SerializeMessage()
        {
            byte[] array = ArrayManager.GetNewArray();
            int idx = 0;
            ArrayManager.WriteePlayerAwardType(ref array, ref idx, AwardType);
            ArrayManager.WriteUInt64(ref array, ref idx, Value);
            Array.Resize(ref array, idx);
            return array;
        }

        public void DeserializeMessage(byte[] data)
        {
            int idx = 0;
            AwardType = ArrayManager.ReadePlayerAwardType(data, ref idx);
            Value = ArrayManager.ReadUInt64(data, ref idx);
        }

        private void InitRefTypes()
        {
            // Defaults to NoReward with a zero value.
            AwardType = ePlayerAwardType.NoReward;
            Value = 0UL;
        }
    }
}
