/*
 * Holds one level/XP pair and converts it to and from bytes. SerializeMessage writes Level then XP
 * and trims the buffer to the bytes written, and DeserializeMessage reads them back from index
 * zero in that same order.
 */
using System;

namespace NetworkProtocols
{
    public class PacketLevelCurveEntry
    {
        public uint Level { get; set; }
        public uint XP { get; set; }

        public PacketLevelCurveEntry()
        {
            InitRefTypes();
        }

        public byte[] SerializeMessage()
        {
            byte[] array = ArrayManager.GetNewArray();
            int idx = 0;
            ArrayManager.WriteUInt32(ref array, ref idx, Level);
            ArrayManager.WriteUInt32(ref array, ref idx, XP);
            Array.Resize(ref array, idx);
            return array;
        }

        public void DeserializeMessage(byte[] data)
        {
            int idx = 0;
            Level = ArrayManager.ReadUInt32(data, ref idx);
            XP = ArrayManager.ReadUInt32(data, ref idx);
        }

        private void InitRefTypes()
        {
            Level = 0;
            XP = 0;
        }
    }
}
