/*
 * Builds and parses a logout request as a fixed field sequence: packet type, session token,
 * security token, request ID, then two zero padding words. The constructors stamp the type
 * constant and a default request ID. SerializeMessage writes the fields in that order into a
 * buffer from ArrayManager, and DeserializeMessage reads them back in the same order.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NetworkProtocols
{
    public class UserLogoutRequest : BotNetMessage
    {
        //uint PacketType ( 4 bytes )
        //ulong SessionToken ( 8 bytes)
        //ulong SecurityToken ( 8 bytes)
        //uint RequestID ( 4 bytes )
        public const uint cPacketType = 618274097;

        public UserLogoutRequest()
        {
            InitRefTypes();

            this.PacketType = cPacketType;
        }

        public UserLogoutRequest(ulong sessionToken)
        {
            InitRefTypes();

            this.SessionToken = sessionToken;
            // PacketType is set after InitRefTypes, so the type constant does not depend on the
            // order of those two steps.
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
            // Trims the buffer to the bytes written: with the sizes listed above plus two 4-byte
            // pads, that is 32 bytes.
            System.Array.Resize(ref data, offset);
            return data;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            int offset = 0;
            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            // Pads are read only to advance offset past them, and their values are discarded.
            ArrayManager.ReadUInt32(data, ref offset); //padding
            ArrayManager.ReadUInt32(data, ref offset); //padding
        }

        private void InitRefTypes()
        {
            // Unless the caller sets RequestID, it goes out as UInt32.MaxValue rather than zero.
            RequestID = UInt32.MaxValue;
        }
    }
}
