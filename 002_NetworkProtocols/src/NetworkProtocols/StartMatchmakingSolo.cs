/*
 * Builds and parses the request to start solo matchmaking: the common header plus one game type.
 * Both methods walk the same field sequence with a shared position counter: the header first, then
 * the two signature words, then GameType. Adding a field means adding it at the matching spot in
 * each method.
 */
using System;

namespace NetworkProtocols
{
    public class StartMatchmakingSolo : BotNetMessage
    {
        new public const uint cPacketType = 0xD427083A;


        public StartMatchmakingSolo()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public StartMatchmakingSolo(ulong sessionToken)
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        public eGameType GameType { get; set; }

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

            ArrayManager.WriteeGameType(ref data, ref pos, this.GameType);

            // Trims the ArrayManager buffer to pos, the number of bytes the writes advanced
            // through.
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

            // The signature words are read and discarded; these calls only move pos past them to
            // reach GameType.
            ArrayManager.ReadUInt32(data, ref pos);  // header signature
            ArrayManager.ReadUInt32(data, ref pos);  // data signature

            this.GameType = ArrayManager.ReadeGameType(data, ref pos);
        }

        private void InitRefTypes()
        {
            this.GameType = eGameType.None;
            // 0xffffffff is the RequestID a freshly built message carries until a caller assigns
            // one.
            this.RequestID = 0xffffffff;
        }
    }
}
