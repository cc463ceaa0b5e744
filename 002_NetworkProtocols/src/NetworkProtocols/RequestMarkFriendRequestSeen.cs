/*
 * Serializes a request that names two accounts, an originator SUID followed by a recipient SUID,
 * after the shared header of packet type, session token, security token, request ID and two zero
 * words. DeserializeMessage starts from index zero and reads back exactly what SerializeMessage
 * wrote, in the same order. A new field therefore has to go into the same position in both methods
 * and in InitRefTypes.
 */
using System;

namespace NetworkProtocols
{
    public class RequestMarkFriendRequestSeen : BotNetMessage
    {
        public RequestMarkFriendRequestSeen()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Session-bound form: the token goes into the header, while both SUIDs stay 0 and
        /// RequestID stays UInt32.MaxValue until they are set.
        /// </summary>
        public RequestMarkFriendRequestSeen(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }


        public UInt64 OriginatorAccountSUID
        {
            get;
            set;
        }

        public UInt64 RecipientAccountSUID
        {
            get;
            set;
        }

        public override byte[] SerializeMessage()
        {
            byte[] buffer = ArrayManager.GetNewArray();
            int currentIndex = 0;

            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, PacketType);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, SessionToken);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, SecurityToken);
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, RequestID);
            // Placeholder words that the reader skips with two discarded reads, which keeps the
            // two sides aligned.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, OriginatorAccountSUID);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, RecipientAccountSUID);

            // Trims the array to the bytes written, so no unused tail is sent.
            Array.Resize(ref buffer, currentIndex);
            return buffer;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int currentIndex = 0;

            PacketType = ArrayManager.ReadUInt32(data, ref currentIndex);
            SessionToken = ArrayManager.ReadUInt64(data, ref currentIndex);
            SecurityToken = ArrayManager.ReadUInt64(data, ref currentIndex);
            RequestID = ArrayManager.ReadUInt32(data, ref currentIndex);
            ArrayManager.ReadUInt32(data, ref currentIndex);
            ArrayManager.ReadUInt32(data, ref currentIndex);
            // Originator is read before recipient, matching the write order; swapping either pair
            // would silently exchange the two accounts.
            OriginatorAccountSUID = ArrayManager.ReadUInt64(data, ref currentIndex);
            RecipientAccountSUID = ArrayManager.ReadUInt64(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            OriginatorAccountSUID = 0;
            RecipientAccountSUID = 0;
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 805308524;
    }
}
