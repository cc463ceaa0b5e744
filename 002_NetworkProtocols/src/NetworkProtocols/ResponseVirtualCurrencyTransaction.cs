/*
 * Reports the result of a virtual-currency transaction: the offer it concerned (OfferID) and its
 * eVirtualCurrencyTransactionStatus. It reuses the header layout of the other BotNetMessage types
 * and then appends OfferID and Status. Construction runs InitRefTypes before PacketType is set, so
 * the constructor's cPacketType stays in effect until DeserializeMessage overwrites it from the
 * data.
 */
using System;

namespace NetworkProtocols
{
    public class ResponseVirtualCurrencyTransaction : BotNetMessage
    {
        public const uint cPacketType = 2843582931u;

        public ulong OfferID { get; set; }
        public eVirtualCurrencyTransactionStatus Status { get; set; }

        public ResponseVirtualCurrencyTransaction()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseVirtualCurrencyTransaction(ulong sessionToken)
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
            // These zero words fill header positions, and the reader skips them by reading and
            // discarding.
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            ArrayManager.WriteUInt32(ref array, ref idx, 0);
            ArrayManager.WriteUInt64(ref array, ref idx, OfferID);
            ArrayManager.WriteeVirtualCurrencyTransactionStatus(ref array, ref idx, Status);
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
            // OfferID must be read before Status because SerializeMessage writes it first.
            OfferID = ArrayManager.ReadUInt64(data, ref idx);
            Status = ArrayManager.ReadeVirtualCurrencyTransactionStatus(data, ref idx);
        }

        private void InitRefTypes()
        {
            OfferID = 0UL;
            // Unlike the crafting response, Status defaults to Success here.
            Status = eVirtualCurrencyTransactionStatus.Success;
            // RequestID holds uint.MaxValue until one is set.
            RequestID = uint.MaxValue;
        }
    }
}
