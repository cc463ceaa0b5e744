/*
 * Asks to set or clear a per-friend flag: a friend's account SUID and a Boolean, written after the
 * shared header of packet type, session and security tokens, request ID and two zero words. The
 * write and read methods walk the same sequence from index zero, and nothing else marks where one
 * field ends, so their orders must stay identical. InitRefTypes leaves the SUID at 0, the flag
 * false and RequestID at UInt32.MaxValue.
 */
using System;

namespace NetworkProtocols
{
    public class RequestSetIsBlockingFriendlyGamesForFriend : BotNetMessage
    {
        public RequestSetIsBlockingFriendlyGamesForFriend()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Runs the shared defaults, then records the session token and the packet type constant.
        /// </summary>
        public RequestSetIsBlockingFriendlyGamesForFriend(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }


        public UInt64 FriendAccountSUID
        {
            get;
            set;
        }

        public Boolean IsBlockingFriendlyGames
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
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            // Second of two zero words whose values the reader throws away.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, FriendAccountSUID);
            // The flag goes last, so the Boolean is the final value in the buffer.
            ArrayManager.WriteBoolean(ref buffer, ref currentIndex, IsBlockingFriendlyGames);

            // Resizes to the written length, which becomes the message size.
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
            FriendAccountSUID = ArrayManager.ReadUInt64(data, ref currentIndex);
            // Reads the flag from the position right after the SUID; this matches the write order.
            IsBlockingFriendlyGames = ArrayManager.ReadBoolean(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            FriendAccountSUID = 0;
            IsBlockingFriendlyGames = false;
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 3350488360;
    }
}
