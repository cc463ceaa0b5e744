/*
 * Defines the request for recommended guilds and its response, serialized through ArrayManager.
 * The request is the shared header alone: PacketType, SessionToken, SecurityToken, RequestID and
 * two zero UInt32 slots. The response body is an operation Status followed by a
 * GuildLeaderboardInfoForNetwork list, the same body layout as ResponseFindGuilds, so with equal
 * header values the two responses differ in their bytes only by PacketType.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    /// <summary>
    /// Request the server's list of recommended guilds
    /// </summary>
    public class RequestRecommendedGuilds : BotNetMessage
    {
        /// <summary>
        /// Written as PacketType; since the request has no body, this value is what distinguishes
        /// it from the other header-only requests.
        /// </summary>
        public const uint cPacketType = 3030469913;
        public RequestRecommendedGuilds()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestRecommendedGuilds(UInt64 sessionToken)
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
            // The two zero slots end the header, and here they end the whole message.
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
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
            // The two discarded reads step over the zero slots, and nothing follows them.
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
        }

        private void InitRefTypes()
        {
            // RequestID defaults to UInt32.MaxValue until a caller assigns one.
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        //// End Properties ////
    }
    /// <summary>
    /// Response from the server to the request for the recommended/top guilds
    /// </summary>
    public class ResponseRecommendedGuilds : BotNetMessage
    {
        public const uint cPacketType = 3214368476;
        public ResponseRecommendedGuilds()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseRecommendedGuilds(UInt64 sessionToken)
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
            // Status precedes the list, and DeserializeMessage reads it first.
            ArrayManager.WriteeGuildOperationStatus(ref ret, ref idx, Status);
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
            // Assigning the list read from data replaces the empty one made by InitRefTypes.
            GuildList = ArrayManager.ReadListGuildLeaderboardInfoForNetwork(data, ref idx);
        }

        /// <summary>
        /// GuildList starts empty and Status at None, so a response with no guilds still has a
        /// non-null list to write.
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
