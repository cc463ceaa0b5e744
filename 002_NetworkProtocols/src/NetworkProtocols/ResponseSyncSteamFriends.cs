/*
 * Returns a list of PlatformFriendItem entries and an eSteamSyncOperationStatus, written after the
 * shared header. The reader walks the same fields in the same order as the writer, starting at
 * index zero. InitRefTypes starts with an empty list and a Failure status, so a default response
 * carries no friends and reports failure.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    public class ResponseSyncSteamFriends : BotNetMessage
    {
        public ResponseSyncSteamFriends()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Sets the defaults, then the session token and the packet type constant.
        /// </summary>
        public ResponseSyncSteamFriends(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }


        public List<PlatformFriendItem> SteamFriends
        {
            get;
            set;
        }

        public eSteamSyncOperationStatus Status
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
            // Second zero word, kept only so both sides stay in step.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            // The list precedes Status, so the status offset depends on however many bytes the
            // list encoding takes.
            ArrayManager.WriteListPlatformFriendItem(ref buffer, ref currentIndex, SteamFriends);
            ArrayManager.WriteeSteamSyncOperationStatus(ref buffer, ref currentIndex, Status);

            // Trims to the final index.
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
            // The list is read first because it was written first; only after it is consumed does
            // currentIndex point at Status.
            SteamFriends = ArrayManager.ReadListPlatformFriendItem(data, ref currentIndex);
            Status = ArrayManager.ReadeSteamSyncOperationStatus(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            SteamFriends = new List<PlatformFriendItem>();
            // Failure is the starting status, so success has to be set explicitly.
            Status = eSteamSyncOperationStatus.Failure;
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 1774715493;
    }
}
