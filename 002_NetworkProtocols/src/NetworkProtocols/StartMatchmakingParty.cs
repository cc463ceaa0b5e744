/*
 * Builds and parses the request to start party matchmaking: the common header followed by a party
 * ID and a game type. SerializeMessage appends PartyID then GameType after the two zero signature
 * words. DeserializeMessage reads them from the same positions, so both methods must keep the same
 * field order.
 */
using System;

namespace NetworkProtocols
{
    public class StartMatchmakingParty : BotNetMessage
    {
        new public const uint cPacketType = 0x25F290AC;


        public StartMatchmakingParty()
        {
            this.InitRefTypes();
            this.PacketType = cPacketType;
        }

        public StartMatchmakingParty(ulong sessionToken)
        {
            // InitRefTypes runs before the token and type are set, giving PartyID 0, GameType None
            // and RequestID 0xffffffff unless they are changed later.
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = cPacketType;
        }

        public ulong PartyID { get; set; }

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

            // The payload starts after the signature words; moving it ahead of them would shift
            // every offset the reader expects.
            ArrayManager.WriteUInt64(ref data, ref pos, this.PartyID);
            ArrayManager.WriteeGameType(ref data, ref pos, this.GameType);

            Array.Resize(ref data, pos);
            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int pos = 0;

            // PacketType is overwritten with whatever value the data holds, not taken from
            // cPacketType.
            this.PacketType = ArrayManager.ReadUInt32(data, ref pos);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref pos);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref pos);
            this.RequestID = ArrayManager.ReadUInt32(data, ref pos);

            ArrayManager.ReadUInt32(data, ref pos);  // header signature
            ArrayManager.ReadUInt32(data, ref pos);  // data signature

            // Read only after both signature words are skipped, matching the write order.
            this.PartyID = ArrayManager.ReadUInt64(data, ref pos);
            this.GameType = ArrayManager.ReadeGameType(data, ref pos);
        }

        private void InitRefTypes()
        {
            this.PartyID = 0;
            this.GameType = eGameType.None;
            this.RequestID = 0xffffffff;
        }
    }
}
