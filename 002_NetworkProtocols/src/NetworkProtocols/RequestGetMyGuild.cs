/*
 * Defines the request for the caller's own guild and the response that returns it, each serialized
 * to and from a byte array through ArrayManager. The request is the shared header alone:
 * PacketType, SessionToken, SecurityToken, RequestID and two zero UInt32 slots, with no body, so
 * no field in the message names a guild. The response appends an operation Status, a GuildDetail
 * and a roster list of GuildMemberEntry, in that order, and DeserializeMessage reads them back in
 * the same order with one advancing idx cursor.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    /// <summary>
    /// Request the server for the user's own guild
    /// </summary>
    public class RequestGetMyGuild : BotNetMessage
    {
        /// <summary>
        /// Stored in PacketType; with no body, this is the only field that sets this request apart
        /// from the other header-only requests in these files.
        /// </summary>
        public const uint cPacketType = 4070482028;
        public RequestGetMyGuild()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestGetMyGuild(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        /// <summary>
        /// Writes the header and nothing else, so the returned array holds just those six fields.
        /// </summary>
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
        }

        /// <summary>
        /// Only RequestID needs a default, since the request has no body fields.
        /// </summary>
        private void InitRefTypes()
        {
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        //// End Properties ////
    }
    /// <summary>
    /// Response from the server for the guild request, carrying the operation status, the guild info and its roster.
    /// </summary>
    public class ResponseGetMyGuild : BotNetMessage
    {
        public const uint cPacketType = 3834232934;
        public ResponseGetMyGuild()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseGetMyGuild(UInt64 sessionToken)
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
            // this. points at the property named GuildDetail, which shares its name with the
            // GuildDetail type.
            ArrayManager.WriteGuildDetail(ref ret, ref idx, this.GuildDetail);
            ArrayManager.WriteListGuildMemberEntry(ref ret, ref idx, Roster);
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
            // Status is read before the guild detail and the roster, matching the write order.
            Status = ArrayManager.ReadeGuildOperationStatus(data, ref idx);
            this.GuildDetail = ArrayManager.ReadGuildDetail(data, ref idx);
            Roster = ArrayManager.ReadListGuildMemberEntry(data, ref idx);
        }

        /// <summary>
        /// GuildDetail and Roster start as new, empty objects, so a response serialized with only
        /// Status set still has a detail object and a roster list to write.
        /// </summary>
        private void InitRefTypes()
        {
            Status = eGuildOperationStatus.None;
            this.GuildDetail = new GuildDetail();
            Roster = new List<GuildMemberEntry>();
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        public eGuildOperationStatus Status { get; set; }
        public GuildDetail GuildDetail { get; set; }
        public List<GuildMemberEntry> Roster { get; set; }
        //// End Properties ////
    }
}
