/*
 * Asks for server protocol data with a message that carries only the shared header and no fields
 * of its own. The constructors set PacketType to cPacketType, the second also setting
 * SessionToken, and InitRefTypes sets RequestID to uint.MaxValue. SerializeMessage and
 * DeserializeMessage walk the same order: PacketType, SessionToken, SecurityToken, RequestID and
 * then two zero words.
 */
using System;

namespace NetworkProtocols
{
    public class RequestServerProtoData : BotNetMessage
    {
        public const uint cPacketType = 3415497552u;

        public RequestServerProtoData()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestServerProtoData(ulong sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public override byte[] SerializeMessage()
        {
            byte[] array = ArrayManager.GetNewArray();
            int idx = 0;
            ArrayManager.WriteUInt32(ref array, ref idx, PacketType);
            ArrayManager.WriteUInt64(ref array, ref idx, SessionToken);
            ArrayManager.WriteUInt64(ref array, ref idx, SecurityToken);
            ArrayManager.WriteUInt32(ref array, ref idx, RequestID);
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            Array.Resize(ref array, idx);
            return array;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int idx = 0;
            PacketType = ArrayManager.ReadUInt32(data, ref idx);
            SessionToken = ArrayManager.ReadUInt64(data, ref idx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref idx);
            RequestID = ArrayManager.ReadUInt32(data, ref idx);
            // The two words written as zero are read only to advance idx, and their values are
            // dropped.
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
        }

        private void InitRefTypes()
        {
            RequestID = uint.MaxValue;
        }
    }
}
