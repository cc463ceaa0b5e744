/*
 * Reports the outcome of a blocking change. It echoes the friend's account SUID and the Boolean
 * flag and adds an eFriendOperationStatus, all after the common header. SerializeMessage writes
 * these fields in that order and DeserializeMessage reads them back from index zero in the same
 * order. Status starts as Failure, so a response that is never filled in reports failure rather
 * than success.
 */
using System;

namespace NetworkProtocols
{
    public class ResponseSetIsBlockingFriendlyGamesForFriend : BotNetMessage
    {
        public ResponseSetIsBlockingFriendlyGamesForFriend()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Same defaults, with the session token stored in the header.
        /// </summary>
        public ResponseSetIsBlockingFriendlyGamesForFriend(UInt64 sessionToken)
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

        public eFriendOperationStatus Status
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
            // Both reserved zeros are written here and discarded on read, which keeps later
            // offsets aligned.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, FriendAccountSUID);
            ArrayManager.WriteBoolean(ref buffer, ref currentIndex, IsBlockingFriendlyGames);
            // Status is written last through its own enum writer, which must be paired with
            // ReadeFriendOperationStatus on the other side.
            ArrayManager.WriteeFriendOperationStatus(ref buffer, ref currentIndex, Status);

            // Shrinks the array to what was written.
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
            IsBlockingFriendlyGames = ArrayManager.ReadBoolean(data, ref currentIndex);
            // Status comes after the SUID and the flag, mirroring the write order.
            Status = ArrayManager.ReadeFriendOperationStatus(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            FriendAccountSUID = 0;
            IsBlockingFriendlyGames = false;
            Status = eFriendOperationStatus.Failure;
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 253680174;
    }
}
