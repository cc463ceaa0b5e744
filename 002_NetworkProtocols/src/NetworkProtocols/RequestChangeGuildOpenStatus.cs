/*
 * Defines the request and response pair for changing a guild's open status, each flattened to a
 * byte array and rebuilt from one through ArrayManager. Both messages write the same header in the
 * same order: PacketType, SessionToken, SecurityToken, RequestID and two zero UInt32 slots,
 * followed by the message's own fields. The request body is GuildID then NewOpenStatus, while the
 * response body is NewOpenStatus then Status. DeserializeMessage must read fields in exactly the
 * order SerializeMessage writes them, because every read and write advances one idx cursor and
 * nothing in the shown layout marks where a field starts.
 */
using System;

namespace NetworkProtocols
{
    /// <summary>
    /// Request the server change a guild's open status.
    /// </summary>
    public class RequestChangeGuildOpenStatus : BotNetMessage
    {
        /// <summary>
        /// Assigned to PacketType by both constructors and written as the first field of the
        /// serialized message.
        /// </summary>
        public const uint cPacketType = 502563096;
        public RequestChangeGuildOpenStatus()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        /// <summary>
        /// Same as the parameterless constructor, but also stores the caller's session token;
        /// SecurityToken is not set here.
        /// </summary>
        public RequestChangeGuildOpenStatus(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public override Byte[] SerializeMessage()
        {
            // ret is passed by ref to every writer, so a writer may replace the array, and idx is
            // the running write position that each writer advances.
            byte[] ret = ArrayManager.GetNewArray();
            Int32 idx = 0;
            ArrayManager.WriteUInt32(ref ret, ref idx, PacketType);
            ArrayManager.WriteUInt64(ref ret, ref idx, SessionToken);
            ArrayManager.WriteUInt64(ref ret, ref idx, SecurityToken);
            ArrayManager.WriteUInt32(ref ret, ref idx, RequestID);
            // Two zero UInt32 slots close the header; DeserializeMessage reads and discards the
            // same two values, so dropping them on one side only would shift every later field.
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            ArrayManager.WriteUInt64(ref ret, ref idx, GuildID);
            ArrayManager.WriteeGuildOpenStatus(ref ret, ref idx, NewOpenStatus);
            // Cuts the buffer to idx, so the returned array holds only the bytes that were
            // written.
            Array.Resize(ref ret, idx);
            return ret;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            Int32 idx = 0;
            // PacketType is taken from the data as read and is not compared with cPacketType here.
            PacketType = ArrayManager.ReadUInt32(data, ref idx);
            SessionToken = ArrayManager.ReadUInt64(data, ref idx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref idx);
            RequestID = ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            GuildID = ArrayManager.ReadUInt64(data, ref idx);
            NewOpenStatus = ArrayManager.ReadeGuildOpenStatus(data, ref idx);
        }

        /// <summary>
        /// Sets the starting values: RequestID is UInt32.MaxValue, GuildID is 0 and NewOpenStatus
        /// is Open, so a fresh request sent unchanged asks to open guild 0.
        /// </summary>
        private void InitRefTypes()
        {
            GuildID = 0;
            NewOpenStatus = eGuildOpenStatus.Open;
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        public UInt64 GuildID { get; set; }
        public eGuildOpenStatus NewOpenStatus { get; set; }
        //// End Properties ////
    }
    /// <summary>
    /// Response from the server to changing the guild's openstatus request
    /// </summary>
    public class ResponseChangeGuildOpenStatus : BotNetMessage
    {
        public const uint cPacketType = 1556728568;
        public ResponseChangeGuildOpenStatus()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseChangeGuildOpenStatus(UInt64 sessionToken)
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
            // The response echoes the open status before the operation result and, unlike the
            // request, carries no GuildID.
            ArrayManager.WriteeGuildOpenStatus(ref ret, ref idx, NewOpenStatus);
            ArrayManager.WriteeGuildOperationStatus(ref ret, ref idx, Status);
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
            NewOpenStatus = ArrayManager.ReadeGuildOpenStatus(data, ref idx);
            Status = ArrayManager.ReadeGuildOperationStatus(data, ref idx);
        }

        /// <summary>
        /// Status starts at None, so a response serialized before the outcome is assigned reports
        /// None.
        /// </summary>
        private void InitRefTypes()
        {
            NewOpenStatus = eGuildOpenStatus.Open;
            Status = eGuildOperationStatus.None;
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        public eGuildOpenStatus NewOpenStatus { get; set; }
        public eGuildOperationStatus Status { get; set; }
        //// End Properties ////
    }
}
