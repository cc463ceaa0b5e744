/*
 * Carries a request to craft one recipe, identified by RecipeGUID, with an IsCampaign flag, on top
 * of BotNetMessage's header fields. Both constructors run InitRefTypes and then set PacketType to
 * cPacketType, and the second also stores a session token. SerializeMessage writes the header and
 * then the recipe fields, and DeserializeMessage reads the same sequence back, so the two must
 * change together.
 */
using System;

namespace NetworkProtocols
{
    public class RequestCraftItem : BotNetMessage
    {
        public const uint cPacketType = 1122687900u;

        public ulong RecipeGUID { get; set; }
        public bool IsCampaign { get; set; }

        public RequestCraftItem()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestCraftItem(ulong sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public override byte[] SerializeMessage()
        {
            byte[] array = ArrayManager.GetNewArray();
            int idx = 0;
            ArrayManager.WriteUInt32(ref array, ref idx, PacketType);
            ArrayManager.WriteUInt64(ref array, ref idx, SessionToken);
            ArrayManager.WriteUInt64(ref array, ref idx, SecurityToken);
            ArrayManager.WriteUInt32(ref array, ref idx, RequestID);
            // Two zero words follow RequestID in the header, and DeserializeMessage reads and
            // discards them to keep its index aligned.
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            ArrayManager.WriteUInt64(ref array, ref idx, RecipeGUID);
            ArrayManager.WriteBoolean(ref array, ref idx, IsCampaign);
            // The buffer from GetNewArray is shrunk to idx, the count of bytes actually written.
            Array.Resize(ref array, idx);
            return array;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int idx = 0;
            PacketType = ArrayManager.ReadUInt32(data, ref idx);
            SessionToken = ArrayManager.ReadUInt64(data, ref idx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref idx);
            RequestID = ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            RecipeGUID = ArrayManager.ReadUInt64(data, ref idx);
            IsCampaign = ArrayManager.ReadBoolean(data, ref idx);
        }

        private void InitRefTypes()
        {
            RecipeGUID = 0UL;
            IsCampaign = false;
            // RequestID starts at uint.MaxValue until a caller assigns one.
            RequestID = uint.MaxValue;
        }
    }
}
