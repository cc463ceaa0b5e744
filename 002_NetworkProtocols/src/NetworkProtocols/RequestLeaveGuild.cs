/*
 * Builds and parses the leave-guild request, which has the same header-only layout as the disband
 * request. Construction sets the packet type and a default RequestID. Serialization writes the
 * packet type, the two tokens, RequestID and two zero words, then trims the buffer.
 * Deserialization reads the same sequence back.
 */
using System;

namespace NetworkProtocols
{
    public class RequestLeaveGuild : BotNetMessage
    {
        public const uint cPacketType = 3763689372;

        public RequestLeaveGuild()
        {
            InitRefTypes();

            this.PacketType = cPacketType;
        }

        public RequestLeaveGuild(ulong sessionToken)
        {
            InitRefTypes();

            // The session token is stored on the base message. SecurityToken keeps whatever
            // default the base gives it.
            base.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();
            int offset = 0;
            
            ArrayManager.WriteUInt32(ref data, ref offset, PacketType);
            ArrayManager.WriteUInt64(ref data, ref offset, SessionToken);
            ArrayManager.WriteUInt64(ref data, ref offset, SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref offset, RequestID);
            // These zero words are written only as placeholders. The reader consumes and drops
            // them to stay aligned.
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            // The resize uses offset, the running write position, as the final length.
            Array.Resize<byte>(ref data, offset);
            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int offset = 0;
            
            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            // These reads advance offset past the two padding words, and their values are not
            // kept.
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
        }

        private void InitRefTypes()
        {
            this.RequestID = UInt32.MaxValue;
        }
    }
}
