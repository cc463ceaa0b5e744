/*
 * Sends the player's own Steam ID together with a list of Steam IDs, after the common header.
 * SerializeMessage writes the header, the single ID and then the list. DeserializeMessage consumes
 * the same fields in the same order from index zero. InitRefTypes gives the list an empty
 * instance, so a freshly built request serializes an empty list rather than null unless the caller
 * replaces it.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    public class RequestSyncSteamFriends : BotNetMessage
    {
        public RequestSyncSteamFriends()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Like the parameterless form, but the session token goes into the header.
        /// </summary>
        public RequestSyncSteamFriends(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }



        public UInt64 PlayerSteamID
        {
            get;
            set;
        }

        public List<UInt64> SteamIDs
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
            // Second reserved zero; its value is read and discarded on the receiving side.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, PlayerSteamID);
            // The list comes last; WriteListUInt64 advances currentIndex past it, and the resize
            // below uses that final index.
            ArrayManager.WriteListUInt64(ref buffer, ref currentIndex, SteamIDs);

            // Keeps only the bytes written, dropping the rest of the working array.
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
            PlayerSteamID = ArrayManager.ReadUInt64(data, ref currentIndex);
            // Replaces the empty list from InitRefTypes with the one decoded from the data.
            SteamIDs = ArrayManager.ReadListUInt64(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            PlayerSteamID = 0;
            SteamIDs = new List<ulong>();
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 2214913706;
    }
}
