/*
 * Returns the result for a batch. Its layout matches RequestMetaBatch, except that a WasSuccess
 * Boolean sits between BatchId and Payload, all after the shared header. The two methods must
 * agree on this field sequence, since the reader relies on it alone to find each value. Defaults
 * are a zero BatchId, WasSuccess false and a null Payload, so an unfilled response reads as
 * unsuccessful.
 */
using System;

namespace NetworkProtocols
{
    public class ResponseMetaBatch : BotNetMessage
    {
        public ResponseMetaBatch()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Runs the defaults, then fills the header's session token and packet type.
        /// </summary>
        public ResponseMetaBatch(UInt64 sessionToken)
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

        public Boolean WasSuccess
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
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            // Second zero word; the reader skips it with a discarded ReadUInt32.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteInt32(ref buffer, ref currentIndex, BatchId);
            // WasSuccess sits between BatchId and Payload; changing its position on one side only
            // would make the reader take a payload byte as the flag.
            ArrayManager.WriteBoolean(ref buffer, ref currentIndex, WasSuccess);
            ArrayManager.WriteByteArray(ref buffer, ref currentIndex, Payload);

            // Trims the buffer to currentIndex, so the array length equals the serialized size.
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
            // Read in the same slot it was written, after BatchId and before Payload.
            WasSuccess = ArrayManager.ReadBoolean(data, ref currentIndex);
            Payload = ArrayManager.ReadByteArray(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            BatchId = 0;
            WasSuccess = false;
            Payload = null;
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 3268242892;
    }
}
