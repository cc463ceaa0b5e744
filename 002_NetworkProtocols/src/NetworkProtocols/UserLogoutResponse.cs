/*
 * Mirrors the logout request byte for byte, carrying the same tokens, request ID and two padding
 * words, and differs only in its packet type constant. The constructors set that constant. The
 * serializer and deserializer walk the fields in one shared order with a running offset, so a
 * change to one must be matched in the other.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NetworkProtocols
{
    public class UserLogoutResponse : BotNetMessage
    {
        //uint PacketType ( 4 bytes )
        //ulong SessionToken ( 8 bytes)
        //ulong SecurityToken ( 8 bytes)
        //uint RequestID ( 4 bytes )
        public const uint cPacketType = 252364934;

        public UserLogoutResponse()
        {
            InitRefTypes();

            this.PacketType = cPacketType;
        }

        public UserLogoutResponse(ulong sessionToken)
        {
            InitRefTypes();

            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        public override Byte[] SerializeMessage()
        {
            Byte[] data = ArrayManager.GetNewArray();
            int offset = 0;

            ArrayManager.WriteUInt32(ref data, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref offset, this.RequestID);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);  //padding
            ArrayManager.WriteUInt32(ref data, ref offset, 0);  //padding
            // Shrinks the array to offset so the caller gets only the written bytes, 32 for this
            // layout.
            System.Array.Resize(ref data, offset);
            return data;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            int offset = 0;
            // PacketType is taken from the data as read and is not compared with cPacketType here.
            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset); //padding
            ArrayManager.ReadUInt32(data, ref offset); //padding
        }

        private void InitRefTypes()
        {
            // Default request ID used until one is set.
            RequestID = UInt32.MaxValue;
        }
    }
}
