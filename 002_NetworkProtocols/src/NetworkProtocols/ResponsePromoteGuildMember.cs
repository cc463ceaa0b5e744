/*
 * Encodes and decodes the status result of a guild member promotion. Construction leaves Status as
 * None and RequestID at uint.MaxValue. Callers fill Status and serialize to a trimmed byte array,
 * and the receiver rebuilds the object by reading the header fields, then Status, in the write
 * order.
 */
namespace NetworkProtocols
{
    public class ResponsePromoteGuildMember : BotNetMessage
    {
        public const uint cPacketType = 0x7FD524AA;

        public ResponsePromoteGuildMember()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponsePromoteGuildMember(ulong sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public eGuildOperationStatus Status { get; set; }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();

            int index = 0;

            ArrayManager.WriteUInt32(ref data, ref index, PacketType);
            ArrayManager.WriteUInt64(ref data, ref index, SessionToken);
            // Both tokens follow PacketType in this fixed order, and a reader built for any of
            // these messages relies on the same offsets.
            ArrayManager.WriteUInt64(ref data, ref index, SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref index, RequestID);
            ArrayManager.WriteUInt32(ref data, ref index, 0);
            ArrayManager.WriteUInt32(ref data, ref index, 0);
            ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);

            // Array.Resize copies into a new array of length index, so the returned array holds
            // only the header and status bytes.
            System.Array.Resize(ref data, index);

            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int index = 0;

            PacketType = ArrayManager.ReadUInt32(data, ref index);
            SessionToken = ArrayManager.ReadUInt64(data, ref index);
            SecurityToken = ArrayManager.ReadUInt64(data, ref index);
            RequestID = ArrayManager.ReadUInt32(data, ref index);
            ArrayManager.ReadUInt32(data, ref index);
            ArrayManager.ReadUInt32(data, ref index);
            Status = ArrayManager.ReadeGuildOperationStatus(data,ref index);
        }

        private void InitRefTypes()
        {
            Status = eGuildOperationStatus.None;
            RequestID = uint.MaxValue;
        }
    }
}
