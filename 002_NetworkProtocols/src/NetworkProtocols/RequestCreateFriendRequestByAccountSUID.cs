/*
 * Builds and parses a binary message whose payload is a single UInt64 AccountSUID.
 * SerializeMessage writes a common header (packet type, session token, security token, request ID,
 * a zero word, then a length word) and then the AccountSUID. DeserializeMessage reads the same
 * fields in the same order, so the two methods must change together.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
    public class RequestCreateFriendRequestByAccountSUID : BotNetMessage
    {
        /// <summary>
        /// Written as the first header field so the receiver can tell which message layout the
        /// following bytes use.
        /// </summary>
        public const UInt32 cPacketType = 0x11b23b50;

        public RequestCreateFriendRequestByAccountSUID()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public RequestCreateFriendRequestByAccountSUID(UInt64 sessionToken) : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        // Properties
        public UInt64 AccountSUID { get; set; }

        public override byte[] SerializeMessage()
        {
            // Never updated after this, and it is widened into a 32-bit write, so the length word
            // on the wire is always 0.
            UInt16 message_length = 0;
            var array = ArrayManager.GetNewArray();
            int offset = 0;
            ArrayManager.WriteUInt32(ref array, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref array, ref offset, this.RequestID);
            ArrayManager.WriteUInt32(ref array, ref offset, 0);
            ArrayManager.WriteUInt32(ref array, ref offset, message_length);

            ArrayManager.WriteUInt64(ref array, ref offset, this.AccountSUID);
            // Cuts the working buffer down to exactly the bytes written, so the returned array's
            // length equals the final offset.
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
            // These two reads only move offset past the zero word and the length word; their
            // values are discarded.
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            this.AccountSUID = ArrayManager.ReadUInt64(data, ref offset);
        }

        private void InitRefTypes()
        {
            this.AccountSUID = 0;
            // Both constructors run this, so a new message carries RequestID UInt32.MaxValue until
            // a caller assigns one.
            this.RequestID = UInt32.MaxValue;
        }
    }
}
