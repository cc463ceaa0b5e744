/*
 * Builds and parses the leave-guild response. It is the request header followed by one Status
 * value that reports the outcome. The constructors set the packet type and the defaults.
 * SerializeMessage appends Status after the header. DeserializeMessage reads the header, skips the
 * two padding words, and then reads Status. The field order on both sides must match exactly, or
 * Status is read from the wrong position.
 */
using System;

namespace NetworkProtocols
{
    public class ResponseLeaveGuild : BotNetMessage
    {
        public const uint cPacketType = 4131534742;

        public ResponseLeaveGuild()
        {
            InitRefTypes();

            this.PacketType = cPacketType;
        }

        public ResponseLeaveGuild(ulong sessionToken)
        {
            InitRefTypes();

            // Besides the packet type, only the session token is filled in here. Status and
            // RequestID come from InitRefTypes.
            base.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        /// <summary>
        /// Status of Guild operation.
        /// </summary>
        public eGuildOperationStatus Status
        {
            get;
            set;
        }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();
            int offset = 0;
            
            ArrayManager.WriteUInt32(ref data, ref offset, PacketType);
            ArrayManager.WriteUInt64(ref data, ref offset, SessionToken);
            ArrayManager.WriteUInt64(ref data, ref offset, SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref offset, RequestID);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            // Status is written last, after the padding words, so its position depends on every
            // header field before it.
            ArrayManager.WriteeGuildOperationStatus(ref data, ref offset, Status);
            // The buffer is cut to offset so the returned array holds the header plus Status and
            // nothing more.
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
            ArrayManager.ReadUInt32(data, ref offset);
            ArrayManager.ReadUInt32(data, ref offset);
            // This read only lines up because both padding words were consumed just before it.
            this.Status = ArrayManager.ReadeGuildOperationStatus(data, ref offset);
        }

        private void InitRefTypes()
        {
            // A new response reports None until Status is set, and RequestID starts at
            // UInt32.MaxValue.
            this.Status = eGuildOperationStatus.None;
            this.RequestID = UInt32.MaxValue;
        }
    }
}
