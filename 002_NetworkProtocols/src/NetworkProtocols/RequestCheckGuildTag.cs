/*
 * Carries a guild tag string in a request message and converts it to and from a byte array. The
 * constructors reset fields and stamp the packet type. SerializeMessage writes a fixed header
 * followed by Tag, and DeserializeMessage reads the same fields in the same order, so the two
 * methods must change together.
 */
namespace NetworkProtocols
{
    public class RequestCheckGuildTag : BotNetMessage
    {
        public const uint cPacketType = 0x2175E898;

        public RequestCheckGuildTag()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestCheckGuildTag(ulong sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public string Tag { get; set; }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();

            int index = 0;

            ArrayManager.WriteUInt32(ref data, ref index, PacketType);
            ArrayManager.WriteUInt64(ref data, ref index, SessionToken);
            ArrayManager.WriteUInt64(ref data, ref index, SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref index, RequestID);
            // Two zero words sit between RequestID and the payload, and DeserializeMessage reads
            // and discards them at the same positions; dropping either side shifts every later
            // field.
            ArrayManager.WriteUInt32(ref data, ref index, 0);
            ArrayManager.WriteUInt32(ref data, ref index, 0);
            ArrayManager.WriteString(ref data, ref index, Tag);

            // Trims the buffer from GetNewArray down to the bytes actually written, which index
            // now counts.
            System.Array.Resize(ref data, index);

            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int index = 0;

            // PacketType is taken from the data as read, replacing the value the constructor set.
            PacketType = ArrayManager.ReadUInt32(data, ref index);
            SessionToken = ArrayManager.ReadUInt64(data, ref index);
            SecurityToken = ArrayManager.ReadUInt64(data, ref index);
            RequestID = ArrayManager.ReadUInt32(data, ref index);
            ArrayManager.ReadUInt32(data, ref index);
            ArrayManager.ReadUInt32(data, ref index);
            Tag = ArrayManager.ReadString(data, ref index);
        }

        private void InitRefTypes()
        {
            Tag = string.Empty;
            RequestID = uint.MaxValue;
        }
    }
}
