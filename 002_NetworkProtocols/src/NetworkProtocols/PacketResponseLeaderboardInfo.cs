/*
 * Defines the network message that answers a leaderboard query: an operation status plus a list of
 * leaderboard entries, along with the entry type and two enums it uses. SerializeMessage writes a
 * fixed header (packet type, session token, security token, request ID, two reserved zero words),
 * then the status and the entry list, through ArrayManager into a buffer trimmed to the bytes
 * written. DeserializeMessage reads the same fields in the same order, so the two methods must
 * always change together. LeaderboardEntryForNetwork follows the same write, trim and read pattern
 * for a single entry.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    public class ResponseLeaderboardInfo : BotNetMessage
    {
        /// <summary>
        /// Set by both constructors and written as the first field of every serialized message.
        /// </summary>
        public const UInt32 cPacketType = 0x3642F6BE;

        /// <summary>
        /// The parameterless form suits messages about to be filled by DeserializeMessage; defaults
        /// are Success, an empty entry list and RequestID UInt32.MaxValue.
        /// </summary>
        public ResponseLeaderboardInfo()
        {
            this.InitRefTypes();
            this.PacketType = ResponseLeaderboardInfo.cPacketType;
        }

        public ResponseLeaderboardInfo(ulong sessionToken)
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = ResponseLeaderboardInfo.cPacketType;
        }

        public override byte[] SerializeMessage()
        {
            // Each Write call stores at curByteIndex and advances it. The header fills 4 + 8 + 8 +
            // 4 + 4 + 4 = 32 bytes, so the status starts at byte 32.
            Byte[] data = ArrayManager.GetNewArray();
            int curByteIndex = 0;

            ArrayManager.WriteUInt32(ref data, ref curByteIndex, this.PacketType);
            ArrayManager.WriteUInt64(ref data, ref curByteIndex, this.SessionToken);
            ArrayManager.WriteUInt64(ref data, ref curByteIndex, this.SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref curByteIndex, this.RequestID);

            // reserved header bytes 
            ArrayManager.WriteUInt32(ref data, ref curByteIndex, 0);
            ArrayManager.WriteUInt32(ref data, ref curByteIndex, 0);

            ArrayManager.WriteeLeaderboardOperationResult(ref data, ref curByteIndex, this.Status);
            ArrayManager.WriteListLeaderboardEntryForNetwork(ref data, ref curByteIndex, this.Entries);

            // Shrinks the buffer to the bytes actually written, so the returned length equals the
            // serialized size.
            Array.Resize(ref data, curByteIndex);
            return data;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            int curByteIndex = 0;

            // PacketType is taken from the data as read; it is not compared with cPacketType here.
            this.PacketType = ArrayManager.ReadUInt32(data, ref curByteIndex);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref curByteIndex);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref curByteIndex);
            this.RequestID = ArrayManager.ReadUInt32(data, ref curByteIndex);

            // reserved header bytes 
            ArrayManager.ReadUInt32(data, ref curByteIndex);
            ArrayManager.ReadUInt32(data, ref curByteIndex);

            this.Status = ArrayManager.ReadeLeaderboardOperationResult(data, ref curByteIndex);
            this.Entries = ArrayManager.ReadListLeaderboardEntryForNetwork(data, ref curByteIndex);
        }

        private void InitRefTypes()
        {
            this.Status = eLeaderboardOperationResult.Success;
            this.Entries = new List<LeaderboardEntryForNetwork>();
            // RequestID starts at UInt32.MaxValue until a caller assigns a real request ID.
            this.RequestID = UInt32.MaxValue;
        }

        // public members
        public eLeaderboardOperationResult Status { get; set; }
        public List<LeaderboardEntryForNetwork> Entries { get; set; }
    }

    /**************************************************************************
						   * NETWORK ONLY CLASSES *
    All the classes below are used for Network only, they do not reprsent
    any kind of internal usage paradigm
	**************************************************************************/

    public class LeaderboardEntryForNetwork
    {
        public LeaderboardEntryForNetwork()
        {
            this.InitRefTypes();
        }

        /// <summary>
        /// Field order: entry type, 8-byte SUID, player name, guild name, guild tag, then 4-byte
        /// score and 4-byte rank; DeserializeMessage must mirror this order.
        /// </summary>
        public Byte[] SerializeMessage()
        {
            Byte[] data = ArrayManager.GetNewArray();
            int curByteIndex = 0;

            ArrayManager.WriteeLeaderboardType(ref data, ref curByteIndex, this.EntryType);
            ArrayManager.WriteUInt64(ref data, ref curByteIndex, this.SUID);
            ArrayManager.WriteString(ref data, ref curByteIndex, this.PlayerName);
            ArrayManager.WriteString(ref data, ref curByteIndex, this.GuildName);
            ArrayManager.WriteString(ref data, ref curByteIndex, this.GuildTag);
            ArrayManager.WriteUInt32(ref data, ref curByteIndex, this.Score);
            ArrayManager.WriteUInt32(ref data, ref curByteIndex, this.Rank);

            Array.Resize(ref data, curByteIndex);
            return data;
        }

        /// <summary>
        /// Reading starts at offset 0 of the given array and follows the same field order as
        /// SerializeMessage.
        /// </summary>
        public void DeserializeMessage(Byte[] data)
        {
            int curByteIndex = 0;

            this.EntryType = ArrayManager.ReadeLeaderboardType(data, ref curByteIndex);
            this.SUID = ArrayManager.ReadUInt64(data, ref curByteIndex);
            this.PlayerName = ArrayManager.ReadString(data, ref curByteIndex);
            this.GuildName = ArrayManager.ReadString(data, ref curByteIndex);
            this.GuildTag = ArrayManager.ReadString(data, ref curByteIndex);
            this.Score = ArrayManager.ReadUInt32(data, ref curByteIndex);
            this.Rank = ArrayManager.ReadUInt32(data, ref curByteIndex);
        }

        /// <summary>
        /// The strings start empty rather than null, and the numeric fields start at zero.
        /// </summary>
        private void InitRefTypes()
        {
            this.EntryType = eLeaderboardType.None;
            this.SUID = 0;
            this.PlayerName = String.Empty;
            this.GuildName = String.Empty;
            this.GuildTag = String.Empty;
            this.Score = 0;
            this.Rank = 0;
        }

        public eLeaderboardType EntryType { get; set; }
        public ulong SUID { get; set; }
        public String PlayerName { get; set; }
        public String GuildName { get; set; }
        public String GuildTag { get; set; }
        public UInt32 Score { get; set; }
        public UInt32 Rank { get; set; }
    }

    /// <summary>
    /// Implicit numbering gives Guild the value 1 and IntraGuild the value 2.
    /// </summary>
    public enum eLeaderboardType
    {
        None = 0,
        Guild,
    	IntraGuild
    }

    /// <summary>
    /// Implicit numbering gives Me the value 1 and Top the value 2.
    /// </summary>
    public enum eLeaderboardSearch
    {
        None = 0,
        Me,
        Top
    }
}
