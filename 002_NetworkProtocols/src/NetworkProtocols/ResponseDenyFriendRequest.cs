/*
 * Encodes and decodes a reply holding an AccountSUID and an eFriendRequestActionStatus after the
 * shared header. SerializeMessage writes the header, then AccountSUID, then Status, and trims the
 * buffer; DeserializeMessage reads them back in that order. Both payload fields are fixed-width
 * types placed after a fixed header, so their positions in the byte array do not vary with
 * content.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
    public class ResponseDenyFriendRequest : BotNetMessage
    {
        public const UInt32 cPacketType = 0x1667409c;

        public ResponseDenyFriendRequest()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public ResponseDenyFriendRequest(UInt64 sessionToken) : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        // Properties
        public UInt64 AccountSUID { get; set; }
        /// <summary>
        /// Status is the last field in the byte array, so new payload fields placed after it would
        /// not disturb its offset.
        /// </summary>
        public eFriendRequestActionStatus Status { get; set; }

        public override byte[] SerializeMessage()
        {
            // Never changed, so the length word on the wire is always 0.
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
            // Status uses the eFriendRequestActionStatus helper, matching the read helper in
            // DeserializeMessage.
            ArrayManager.WriteeFriendRequestActionStatus(ref array, ref offset, this.Status);
            // Returns an array sized to the final offset rather than to the working buffer.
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
            // Move past the zero word and the length word without keeping them.
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            this.AccountSUID = ArrayManager.ReadUInt64(data, ref offset);
            // Read last to mirror the write order in SerializeMessage.
            this.Status = ArrayManager.ReadeFriendRequestActionStatus(data, ref offset);
        }

        private void InitRefTypes()
        {
            this.AccountSUID = 0;
            // A new message reports Failure until a caller sets another status.
            this.Status = eFriendRequestActionStatus.Failure;
            this.RequestID = UInt32.MaxValue;
        }
    }
}
