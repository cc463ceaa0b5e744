/*
 * Returns the outcome of a craft request as an eCraftingOperationStatus after the shared header.
 * Serialization writes PacketType, SessionToken, SecurityToken, RequestID, two zero words and
 * Status, and deserialization reads that sequence in the same order and assigns each value. A
 * field added to one side must be added at the same position in the other.
 */
using System;

namespace NetworkProtocols
{
    public class ResponseCraftItem : BotNetMessage
    {
        public const uint cPacketType = 960861251u;

        public eCraftingOperationStatus Status { get; set; }

        public ResponseCraftItem()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseCraftItem(ulong sessionToken)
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
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            ArrayManager.WriteeCraftingOperationStatus(ref array, ref idx, Status);
            Array.Resize(ref array, idx);
            return array;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int idx = 0;
            // The PacketType read from data replaces the cPacketType set by the constructor and is
            // not compared against it here.
            PacketType = ArrayManager.ReadUInt32(data, ref idx);
            SessionToken = ArrayManager.ReadUInt64(data, ref idx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref idx);
            RequestID = ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            Status = ArrayManager.ReadeCraftingOperationStatus(data, ref idx);
        }

        private void InitRefTypes()
        {
            // Status defaults to Failure, so an instance that is never deserialized or assigned
            // reports failure.
            Status = eCraftingOperationStatus.Failure;
            RequestID = uint.MaxValue;
        }
    }
}
