/*
 * Defines the guild search request and its response, each turned into a byte array and back
 * through ArrayManager using the shared header of PacketType, SessionToken, SecurityToken,
 * RequestID and two zero UInt32 slots. The request body is an operation Status followed by the
 * GuildName string, and the response body is a Status followed by a list of
 * GuildLeaderboardInfoForNetwork entries. SerializeMessage and DeserializeMessage walk one idx
 * cursor through the same field order, so any new field has to be added at the same position in
 * both methods.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    /// <summary>
    /// Request the server search for guilds matching the provided name
    /// </summary>
    public class RequestFindGuilds : BotNetMessage
    {
        /// <summary>
        /// Stored in PacketType by both constructors and written first by SerializeMessage.
        /// </summary>
        public const uint cPacketType = 4272538066;
        public RequestFindGuilds()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestFindGuilds(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public override Byte[] SerializeMessage()
        {
            byte[] ret = ArrayManager.GetNewArray();
            Int32 idx = 0;
            ArrayManager.WriteUInt32(ref ret, ref idx, PacketType);
            ArrayManager.WriteUInt64(ref ret, ref idx, SessionToken);
            ArrayManager.WriteUInt64(ref ret, ref idx, SecurityToken);
            ArrayManager.WriteUInt32(ref ret, ref idx, RequestID);
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            // The request carries an operation Status ahead of the name, and the reader expects it
            // there, so GuildName cannot be moved before it on one side only.
            ArrayManager.WriteeGuildOperationStatus(ref ret, ref idx, Status);
            ArrayManager.WriteString(ref ret, ref idx, GuildName);
            Array.Resize(ref ret, idx);
            return ret;
        }

        /// <summary>
        /// Reads back the exact sequence SerializeMessage wrote; the two discarded UInt32 reads
        /// step over the zero header slots.
        /// </summary>
        public override void DeserializeMessage(Byte[] data)
        {
            Int32 idx = 0;
            PacketType = ArrayManager.ReadUInt32(data, ref idx);
            SessionToken = ArrayManager.ReadUInt64(data, ref idx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref idx);
            RequestID = ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            Status = ArrayManager.ReadeGuildOperationStatus(data, ref idx);
            GuildName = ArrayManager.ReadString(data, ref idx);
        }

        /// <summary>
        /// GuildName starts as String.Empty rather than null, so a fresh instance hands WriteString
        /// a real string; Status starts at None and RequestID at UInt32.MaxValue.
        /// </summary>
        private void InitRefTypes()
        {
            Status = eGuildOperationStatus.None;
            GuildName = String.Empty;
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        public eGuildOperationStatus Status { get; set; }
        public string GuildName { get; set; }
        //// End Properties ////
    }
    /// <summary>
    /// Response from the server for the find guilds request
    /// </summary>
    public class ResponseFindGuilds : BotNetMessage
    {
        public const uint cPacketType = 3904807384;
        public ResponseFindGuilds()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseFindGuilds(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public override Byte[] SerializeMessage()
        {
            byte[] ret = ArrayManager.GetNewArray();
            Int32 idx = 0;
            ArrayManager.WriteUInt32(ref ret, ref idx, PacketType);
            ArrayManager.WriteUInt64(ref ret, ref idx, SessionToken);
            ArrayManager.WriteUInt64(ref ret, ref idx, SecurityToken);
            ArrayManager.WriteUInt32(ref ret, ref idx, RequestID);
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            ArrayManager.WriteeGuildOperationStatus(ref ret, ref idx, Status);
            // The result list follows Status; when no entries are added, the empty GuildList made
            // by InitRefTypes is what gets written.
            ArrayManager.WriteListGuildLeaderboardInfoForNetwork(ref ret, ref idx, GuildList);
            Array.Resize(ref ret, idx);
            return ret;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            Int32 idx = 0;
            PacketType = ArrayManager.ReadUInt32(data, ref idx);
            SessionToken = ArrayManager.ReadUInt64(data, ref idx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref idx);
            RequestID = ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            Status = ArrayManager.ReadeGuildOperationStatus(data, ref idx);
            // Assigning the list read from data replaces the empty one created by InitRefTypes.
            GuildList = ArrayManager.ReadListGuildLeaderboardInfoForNetwork(data, ref idx);
        }

        /// <summary>
        /// GuildList starts as an empty list, so a response with no matches still has a non-null
        /// list to write.
        /// </summary>
        private void InitRefTypes()
        {
            Status = eGuildOperationStatus.None;
            GuildList = new List<GuildLeaderboardInfoForNetwork>();
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        public eGuildOperationStatus Status { get; set; }
        public List<GuildLeaderboardInfoForNetwork> GuildList { get; set; }
        //// End Properties ////
    }
}
