/*
 * Carries a guild operation status as the answer to a guild name check, encoding it to and from
 * bytes. It uses the same header layout as the other guild messages here: packet type, session
 * token, security token, request ID and two zero words, then one status value. The read order in
 * DeserializeMessage mirrors the write order.
 */
namespace NetworkProtocols
{
    public class ResponseCheckGuildName : BotNetMessage
    {
        public const uint cPacketType = 0x02595136;

        public ResponseCheckGuildName()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Also stamps the given session token; SecurityToken is not set here.
        /// </summary>
        public ResponseCheckGuildName(ulong sessionToken)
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
            ArrayManager.ReadUInt32(data, ref index);
            ArrayManager.ReadUInt32(data, ref index);
            Status = ArrayManager.ReadeGuildOperationStatus(data,ref index);
        }

        private void InitRefTypes()
        {
            // RequestID starts at uint.MaxValue, so a message built here and serialized without
            // assigning one carries that value in its header.
            Status = eGuildOperationStatus.None;
            RequestID = uint.MaxValue;
        }
    }
}
