/*
 * Builds and parses the request to stop matchmaking, which has no payload beyond the common
 * header: packet type, session token, security token, request ID and two signature words.
 * SerializeMessage writes them into an ArrayManager buffer trimmed to the bytes written.
 * DeserializeMessage reads them back in the same order.
 */
using System;

namespace NetworkProtocols
{
    public class StopMatchmaking : BotNetMessage
    {
        new public const uint cPacketType = 0x4D0743CE;


        public StopMatchmaking()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        /// <summary>
        /// Sets only the session token; SecurityToken keeps whatever the base class gives it, since
        /// nothing here assigns it.
        /// </summary>
        public StopMatchmaking(ulong sessionToken)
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

            // Both signature words are written as zero here, and the reader skips them.
            ArrayManager.WriteUInt32(ref data, ref pos, 0);  // header signature
            ArrayManager.WriteUInt32(ref data, ref pos, 0);  // data signature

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
