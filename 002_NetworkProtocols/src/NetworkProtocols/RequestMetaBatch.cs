/*
 * Sends a numbered batch: a signed BatchId and an opaque byte payload, after the common header.
 * SerializeMessage writes the header, then BatchId, then Payload. DeserializeMessage reads them
 * back in the same sequence from index zero. Payload starts as null, so a message sent without one
 * passes null to WriteByteArray.
 */
using System;

namespace NetworkProtocols
{
    public class RequestMetaBatch : BotNetMessage
    {
        public RequestMetaBatch()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Same defaults as the parameterless form, plus the session token in the header.
        /// </summary>
        public RequestMetaBatch(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }


        public Int32 BatchId
        {
            get;
            set;
        }

        public byte[] Payload
        {
            get;
            set;
        }

        public override byte[] SerializeMessage()
        {
            byte[] buffer = ArrayManager.GetNewArray();
            int currentIndex = 0;

            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, PacketType);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, SessionToken);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, SecurityToken);
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, RequestID);
            // These two zeros are written but never kept; the reader discards two UInt32 values at
            // the same position.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            // BatchId is the only signed field and uses WriteInt32, matched by ReadInt32 on the
            // other side.
            ArrayManager.WriteInt32(ref buffer, ref currentIndex, BatchId);
            ArrayManager.WriteByteArray(ref buffer, ref currentIndex, Payload);

            // Cuts the array down to the final index so the result holds only written bytes.
            Array.Resize(ref buffer, currentIndex);
            return buffer;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int currentIndex = 0;

            PacketType = ArrayManager.ReadUInt32(data, ref currentIndex);
            SessionToken = ArrayManager.ReadUInt64(data, ref currentIndex);
            SecurityToken = ArrayManager.ReadUInt64(data, ref currentIndex);
            RequestID = ArrayManager.ReadUInt32(data, ref currentIndex);
            ArrayManager.ReadUInt32(data, ref currentIndex);
            ArrayManager.ReadUInt32(data, ref currentIndex);
            BatchId = ArrayManager.ReadInt32(data, ref currentIndex);
            // Payload is read last, so any field appended after it must also be written after
            // WriteByteArray.
            Payload = ArrayManager.ReadByteArray(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            BatchId = 0;
            Payload = null;
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 3110216211;
    }
}
