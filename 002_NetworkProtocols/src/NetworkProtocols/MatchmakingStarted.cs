/*
 * Builds and parses the matchmaking-started message, which carries only the common header: packet
 * type, session token, security token, request ID and two signature words. SerializeMessage writes
 * these fields in a fixed order into a buffer from ArrayManager and trims it to the bytes written.
 * DeserializeMessage reads them back in the same order, so the two methods must change together.
 */
using System;

namespace NetworkProtocols
{
    public class MatchmakingStarted : BotNetMessage
    {
        /// <summary>
        /// Hides the base constant with this type's own identifier, which every constructor copies
        /// into PacketType.
        /// </summary>
        new public const uint cPacketType = 0x31098ABD;


        public MatchmakingStarted()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public MatchmakingStarted(ulong sessionToken)
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();
            int pos = 0;

            ArrayManager.WriteUInt32(ref data, ref pos, this.PacketType);
            ArrayManager.WriteUInt64(ref data, ref pos, this.SessionToken);
            ArrayManager.WriteUInt64(ref data, ref pos, this.SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref pos, this.RequestID);

            ArrayManager.WriteUInt32(ref data, ref pos, 0);  // header signature
            ArrayManager.WriteUInt32(ref data, ref pos, 0);  // data signature

            // pos holds the count of bytes written, so the resize drops the unused tail of the
            // buffer.
            Array.Resize(ref data, pos);
            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int pos = 0;

            this.PacketType = ArrayManager.ReadUInt32(data, ref pos);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref pos);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref pos);
            this.RequestID = ArrayManager.ReadUInt32(data, ref pos);

            ArrayManager.ReadUInt32(data, ref pos);  // header signature
            ArrayManager.ReadUInt32(data, ref pos);  // data signature
        }

        private void InitRefTypes()
        {
            this.RequestID = 0xffffffff;
        }
    }
}
