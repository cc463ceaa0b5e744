/*
 * Encodes and decodes a message that consists only of the shared header, with nothing after it.
 * The constructors stamp cPacketType and a default RequestID; SerializeMessage writes the header
 * and trims the buffer, and DeserializeMessage reads the header back.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
    public class RequestGetFriends : BotNetMessage
    {
        public const UInt32 cPacketType = 0xfaf3dbe5;

        public RequestGetFriends()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public RequestGetFriends(UInt64 sessionToken) : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        public override byte[] SerializeMessage()
        {
            // Remains zero, so the length word written below is always 0.
            UInt16 message_length = 0;
            var array = ArrayManager.GetNewArray();
            int offset = 0;
            ArrayManager.WriteUInt32(ref array, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref array, ref offset, this.RequestID);
            // A constant zero word sits between RequestID and the length word.
            ArrayManager.WriteUInt32(ref array, ref offset, 0);
            ArrayManager.WriteUInt32(ref array, ref offset, message_length);

            // Since nothing follows the header, the trimmed array holds the header fields alone.
            Array.Resize(ref array, offset);
            return array;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int offset = 0;
            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            // Header words consumed only to advance offset; nothing is stored from them.
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
        }

        private void InitRefTypes()
        {
            // The only default this type needs, as it has no payload properties.
            this.RequestID = UInt32.MaxValue;
        }
    }
}
