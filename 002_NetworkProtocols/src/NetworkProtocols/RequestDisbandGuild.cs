/*
 * Builds and parses the guild-disband request. The message carries only the common header. Both
 * constructors stamp cPacketType. SerializeMessage writes the header fields into a buffer and
 * trims it. DeserializeMessage reads the fields back in the same order.
 */
using System;

namespace NetworkProtocols
{
    public class RequestDisbandGuild : BotNetMessage
    {
        public const uint cPacketType = 2030660920;

        public RequestDisbandGuild()
        {
            InitRefTypes();

            this.PacketType = cPacketType;
        }

        public RequestDisbandGuild(ulong sessionToken)
        {
            InitRefTypes();

            // Only this overload sets SessionToken. The parameterless one leaves it at the base
            // default.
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
            // Two zero words close the header. DeserializeMessage skips them, so both methods must
            // keep the same field order.
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            // After the writes, offset equals the number of bytes written, so the resize trims the
            // buffer to the message length.
            Array.Resize<byte>(ref data, offset);
            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int offset = 0;
            
            // The packet type is taken as read and is not checked against cPacketType.
            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
        }

        private void InitRefTypes()
        {
            // RequestID starts at UInt32.MaxValue until a caller assigns one.
            this.RequestID = UInt32.MaxValue;
        }
    }
}
