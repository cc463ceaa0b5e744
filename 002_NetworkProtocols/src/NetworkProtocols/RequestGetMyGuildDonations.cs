/*
 * Describes guild donation data with two plain record types, DonationRequest and Donation, plus a
 * request and response message pair. The record types have their own SerializeMessage and
 * DeserializeMessage but no header; they write only their fields, in a fixed order, starting at
 * offset zero. The request is a header-only message, and the response appends an operation Status,
 * two lists of DonationRequest (Requests, then MyRequests) and one list of Donation (MyDonations).
 * All of them use ArrayManager readers and writers that advance a shared idx cursor, so field
 * order must match exactly in each pair of serialize and deserialize methods.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    /// <summary>
    /// A donation request record; it derives from nothing, so it has no PacketType, tokens or
    /// header fields.
    /// </summary>
    public class DonationRequest
    {
        /// <summary>
        /// Runs InitRefTypes so every property has a defined starting value.
        /// </summary>
        public DonationRequest()
        {
            InitRefTypes();
        }

        public UInt64 DonationID { get; set; }
        public UInt64 PlayerID { get; set; }
        public UInt64 GuildID { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ExpiresOn { get; set; }
        public Int32 ItemID { get; set; }
        /// <summary>
        /// MaxCount and CurrentCount are UInt16, so each holds only 0 to 65535.
        /// </summary>
        public UInt16 MaxCount { get; set; }
        public UInt16 CurrentCount { get; set; }

        /// <summary>
        /// Writes the eight properties in declaration order, DonationID through CurrentCount, with
        /// no type marker or header in front.
        /// </summary>
        public Byte[] SerializeMessage()
        {
            byte[] ret = ArrayManager.GetNewArray();
            Int32 idx = 0;
            ArrayManager.WriteUInt64(ref ret, ref idx, DonationID);
            ArrayManager.WriteUInt64(ref ret, ref idx, PlayerID);
            ArrayManager.WriteUInt64(ref ret, ref idx, GuildID);
            ArrayManager.WriteDateTime(ref ret, ref idx, CreatedOn);
            ArrayManager.WriteDateTime(ref ret, ref idx, ExpiresOn);
            ArrayManager.WriteInt32(ref ret, ref idx, ItemID);
            ArrayManager.WriteUInt16(ref ret, ref idx, MaxCount);
            ArrayManager.WriteUInt16(ref ret, ref idx, CurrentCount);
            Array.Resize(ref ret, idx);
            return ret;
        }

        /// <summary>
        /// Reads from offset 0 of data, so data must begin with this record's own bytes, not with a
        /// message header.
        /// </summary>
        public void DeserializeMessage(Byte[] data)
        {
            Int32 idx = 0;
            DonationID = ArrayManager.ReadUInt64(data, ref idx);
            PlayerID = ArrayManager.ReadUInt64(data, ref idx);
            GuildID = ArrayManager.ReadUInt64(data, ref idx);
            CreatedOn = ArrayManager.ReadDateTime(data, ref idx);
            ExpiresOn = ArrayManager.ReadDateTime(data, ref idx);
            ItemID = ArrayManager.ReadInt32(data, ref idx);
            MaxCount = ArrayManager.ReadUInt16(data, ref idx);
            CurrentCount = ArrayManager.ReadUInt16(data, ref idx);
        }

        /// <summary>
        /// CreatedOn and ExpiresOn start as the default DateTime value, DateTime.MinValue, and
        /// every numeric property starts at 0.
        /// </summary>
        private void InitRefTypes()
        {
            DonationID = 0;
            PlayerID = 0;
            GuildID = 0;
            CreatedOn = new DateTime();
            ExpiresOn = new DateTime();
            ItemID = 0;
            MaxCount = 0;
            CurrentCount = 0;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        //// End Properties ////
    }
    /// <summary>
    /// A smaller donation record holding an ID, a player ID, a count and a creation time.
    /// </summary>
    public class Donation
    {
        public Donation()
        {
            InitRefTypes();
        }

        public UInt64 DonationID { get; set; }
        public UInt64 PlayerID { get; set; }
        public UInt16 CurrentCount { get; set; }
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// CurrentCount is written before CreatedOn here, the reverse of their order in
        /// DonationRequest, so code that handles either layout must follow each class's own order.
        /// </summary>
        public Byte[] SerializeMessage()
        {
            byte[] ret = ArrayManager.GetNewArray();
            Int32 idx = 0;
            ArrayManager.WriteUInt64(ref ret, ref idx, DonationID);
            ArrayManager.WriteUInt64(ref ret, ref idx, PlayerID);
            ArrayManager.WriteUInt16(ref ret, ref idx, CurrentCount);
            ArrayManager.WriteDateTime(ref ret, ref idx, CreatedOn);
            Array.Resize(ref ret, idx);
            return ret;
        }

        /// <summary>
        /// Reads DonationID, PlayerID, CurrentCount and CreatedOn from offset 0, in the same order
        /// SerializeMessage writes them.
        /// </summary>
        public void DeserializeMessage(Byte[] data)
        {
            Int32 idx = 0;
            DonationID = ArrayManager.ReadUInt64(data, ref idx);
            PlayerID = ArrayManager.ReadUInt64(data, ref idx);
            CurrentCount = ArrayManager.ReadUInt16(data, ref idx);
            CreatedOn = ArrayManager.ReadDateTime(data, ref idx);
        }

        private void InitRefTypes()
        {
            DonationID = 0;
            PlayerID = 0;
            CurrentCount = 0;
            CreatedOn = new DateTime();
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        //// End Properties ////
    }
    /// <summary>
    /// Asks for the guild donation lists; it is the shared header with no body, so no field in the
    /// message names a guild or a player.
    /// </summary>
    public class RequestGetMyGuildDonations : BotNetMessage
    {
        public const uint cPacketType = 3098487694;
        public RequestGetMyGuildDonations()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestGetMyGuildDonations(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        /// <summary>
        /// Serializes only the header fields and the two zero slots, then trims the buffer.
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
    /// ResponseGetMyGuildDonations is a Response for RequestGetMyGuildDonations
    /// </summary>
    public class ResponseGetMyGuildDonations : BotNetMessage
    {
        /// <summary>
        /// Stored in PacketType by both constructors and written first, as in every message here.
        /// </summary>
        public const uint cPacketType = 2325496429;
        public ResponseGetMyGuildDonations()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseGetMyGuildDonations(UInt64 sessionToken)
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
            // Requests and MyRequests have the same type, so only their position tells them apart;
            // swapping these two writes, or the matching two reads, would exchange the lists with
            // no error raised.
            ArrayManager.WriteListDonationRequest(ref ret, ref idx, Requests);
            ArrayManager.WriteListDonationRequest(ref ret, ref idx, MyRequests);
            // MyDonations comes last and uses the shorter Donation record rather than
            // DonationRequest.
            ArrayManager.WriteListDonation(ref ret, ref idx, MyDonations);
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
            // Reads the lists back in write order: Requests, then MyRequests, then MyDonations.
            Requests = ArrayManager.ReadListDonationRequest(data, ref idx);
            MyRequests = ArrayManager.ReadListDonationRequest(data, ref idx);
            MyDonations = ArrayManager.ReadListDonation(data, ref idx);
        }

        /// <summary>
        /// All three lists start empty and Status starts at None, so a response built with only
        /// Status set still has three non-null lists to write.
        /// </summary>
        private void InitRefTypes()
        {
            Status = eGuildOperationStatus.None;
            Requests = new List<DonationRequest>();
            MyRequests = new List<DonationRequest>();
            MyDonations = new List<Donation>();
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        public eGuildOperationStatus Status { get; set; }
        public List<DonationRequest> Requests { get; set; }
        public List<DonationRequest> MyRequests { get; set; }
        public List<Donation> MyDonations { get; set; }
        //// End Properties ////
    }
}
