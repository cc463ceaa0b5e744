/*
 * Encodes and decodes a message made of the shared header followed by one UInt64 AccountSUID. A
 * round trip keeps the values only because DeserializeMessage reads fields in exactly the order
 * SerializeMessage writes them; reordering or adding a field in one method alone shifts every
 * later offset.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
    public class RequestDeleteFriend : BotNetMessage
    {
        /// <summary>
        /// First value written by SerializeMessage, identifying this layout to whoever reads the
        /// bytes.
        /// </summary>
        public const UInt32 cPacketType = 0xf5cdc3ec;

        public RequestDeleteFriend()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public RequestDeleteFriend(UInt64 sessionToken) : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        // Properties
        public UInt64 AccountSUID { get; set; }

        public override byte[] SerializeMessage()
        {
            // Stays zero, so the header's length word is always 0 regardless of payload size.
            UInt16 message_length = 0;
            var array = ArrayManager.GetNewArray();
            int offset = 0;
            ArrayManager.WriteUInt32(ref array, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref array, ref offset, this.RequestID);
            ArrayManager.WriteUInt32(ref array, ref offset, 0);
            ArrayManager.WriteUInt32(ref array, ref offset, message_length);

            // The only payload field, placed right after the six header writes.
            ArrayManager.WriteUInt64(ref array, ref offset, this.AccountSUID);
            // Trims the buffer so its length is the final offset rather than whatever size
            // GetNewArray returned.
            Array.Resize(ref array, offset);
            return array;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int offset = 0;
            // PacketType is taken from the bytes as they are, so after this call it reflects the
            // data rather than cPacketType.
            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            // Skip the zero word and the length word to reach the payload.
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            this.AccountSUID = ArrayManager.ReadUInt64(data, ref offset);
        }

        private void InitRefTypes()
        {
            this.AccountSUID = 0;
            this.RequestID = UInt32.MaxValue;
        }
    }
}
