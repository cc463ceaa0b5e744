/*
 * Holds a friend's account and social-network identity and converts it to a byte array and back
 * using ArrayManager.
 */
namespace NetworkProtocols
{
    public class FacebookFriend
    {
        public ulong AccountSUID { get; set; }
        public string PlayerName { get; set; }
        public ulong FacebookID { get; set; }
        public string FacebookName { get; set; }

        public FacebookFriend()
        {
            // Strings start empty rather than null and the IDs start at zero.
            InitRefTypes();
        }

        public byte[] SerializeMessage()
        {
            byte[] buffer = ArrayManager.GetNewArray();
            int offset = 0;

            // Field order here is the wire format; DeserializeMessage must read in the same order.
            ArrayManager.WriteUInt64(ref buffer, ref offset, AccountSUID);
            ArrayManager.WriteString(ref buffer, ref offset, PlayerName);
            ArrayManager.WriteUInt64(ref buffer, ref offset, FacebookID);
            ArrayManager.WriteString(ref buffer, ref offset, FacebookName);

            // Trims the working array to the bytes actually written.
            System.Array.Resize(ref buffer, offset);
            return buffer;
        }

        public void DeserializeMessage(byte[] data)
        {
            int offset = 0;

            AccountSUID = ArrayManager.ReadUInt64(data, ref offset);
            PlayerName = ArrayManager.ReadString(data, ref offset);
            FacebookID = ArrayManager.ReadUInt64(data, ref offset);
            FacebookName = ArrayManager.ReadString(data, ref offset);
        }

        private void InitRefTypes()
        {
            AccountSUID = 0;
            PlayerName = string.Empty;
            FacebookID = 0;
            FacebookName = string.Empty;
        }
    }
}
