/*
 * Encodes and decodes the status answer to a guild tag check. Its byte layout matches
 * ResponseCheckGuildName exactly and only cPacketType differs, so the leading packet type is the
 * only field that tells the two apart in a byte stream.
 */
namespace NetworkProtocols
{
    public class ResponseCheckGuildTag : BotNetMessage
    {
        public const uint cPacketType = 0xCACC8338;

        public ResponseCheckGuildTag()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseCheckGuildTag(ulong sessionToken)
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
            ArrayManager.WriteUInt64(ref data, ref index, SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref index, RequestID);
            ArrayManager.WriteUInt32(ref data, ref index, 0);
            ArrayManager.WriteUInt32(ref data, ref index, 0);
            // Status is the last field, and its encoding width comes from ArrayManager, so the
            // final length after trimming depends on it.
            ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);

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
            // These two reads only advance index past the zero words written by SerializeMessage;
            // their values are dropped.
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
