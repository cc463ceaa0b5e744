/*
 * Carries the outcome of a friend request as a header followed by a PlayerName string, an
 * AccountSUID and an eCreateFriendRequestStatus. Because PlayerName is variable length and comes
 * first, the positions of AccountSUID and Status depend on how many bytes the string takes.
 * InitRefTypes gives every payload property a default so a message built and sent without setting
 * them still serializes.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
    public class ResponseCreateFriendRequestByAccountSUID : BotNetMessage
    {
        public const UInt32 cPacketType = 0x6a948156;

        public ResponseCreateFriendRequestByAccountSUID()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public ResponseCreateFriendRequestByAccountSUID(UInt64 sessionToken) : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        // Properties
        public String PlayerName { get; set; }
        /// <summary>
        /// Written after PlayerName, so its position in the byte array shifts with the name's
        /// length.
        /// </summary>
        public UInt64 AccountSUID { get; set; }
        /// <summary>
        /// Encoded and decoded through the enum-specific ArrayManager helpers rather than a plain
        /// integer write.
        /// </summary>
        public eCreateFriendRequestStatus Status { get; set; }

        public override byte[] SerializeMessage()
        {
            // Left at zero, so the length word is always 0 even though this message has a
            // variable-length string.
            UInt16 message_length = 0;
            var array = ArrayManager.GetNewArray();
            int offset = 0;
            ArrayManager.WriteUInt32(ref array, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref array, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref array, ref offset, this.RequestID);
            ArrayManager.WriteUInt32(ref array, ref offset, 0);
            ArrayManager.WriteUInt32(ref array, ref offset, message_length);

            // The string goes first in the payload; WriteString decides its byte layout, and the
            // following writes continue from wherever it leaves offset.
            ArrayManager.WriteString(ref array, ref offset, this.PlayerName);
            ArrayManager.WriteUInt64(ref array, ref offset, this.AccountSUID);
            ArrayManager.WriteeCreateFriendRequestStatus(ref array, ref offset, this.Status);
            // Trims the buffer to the written length, which here varies with the PlayerName
            // string.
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
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            // ReadString must consume exactly what WriteString produced, or AccountSUID and Status
            // below are read from the wrong offsets.
            this.PlayerName = ArrayManager.ReadString(data, ref offset);
            this.AccountSUID = ArrayManager.ReadUInt64(data, ref offset);
            this.Status = ArrayManager.ReadeCreateFriendRequestStatus(data, ref offset);
        }

        private void InitRefTypes()
        {
            // String.Empty rather than null, so WriteString receives a non-null value when no name
            // is set.
            this.PlayerName = String.Empty;
            this.AccountSUID = 0;
            // A new message reports Failure until a caller sets another status.
            this.Status = eCreateFriendRequestStatus.CreateFriendRequestStatus_Failure;
            this.RequestID = UInt32.MaxValue;
        }
    }
}
