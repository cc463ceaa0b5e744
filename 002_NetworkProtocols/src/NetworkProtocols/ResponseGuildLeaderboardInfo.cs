/*
 * Builds and parses the current-season guild leaderboard response. After the common header, the
 * payload is StartRank, an operation Status, the list of guild entries, and NumAllGuilds. The list
 * has a variable length, so the reader can find NumAllGuilds only after
 * ReadListGuildLeaderboardInfoForNetwork has consumed the whole list. Both constructors call
 * InitRefTypes, which sets Status to None, creates an empty GuildList rather than leaving it null,
 * and zeroes the counters.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	public class ResponseGuildLeaderboardInfo : BotNetMessage
	{
		public const uint cPacketType = 1431239497;

		public ResponseGuildLeaderboardInfo()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public ResponseGuildLeaderboardInfo( ulong sessionToken )
		{
      this.InitRefTypes();
      this.SessionToken = sessionToken;
      this.PacketType = cPacketType;
    }

		public uint StartRank { get; set; }

		public eGuildOperationStatus Status { get; set; }

		public List<GuildLeaderboardInfoForNetwork> GuildList { get; set; }

		public int NumAllGuilds { get; set; }

		public override byte[] SerializeMessage()
		{
      byte[] newArray = ArrayManager.GetNewArray();
      int index = 0;
      ArrayManager.WriteUInt32(ref newArray, ref index, this.PacketType);
      ArrayManager.WriteUInt64(ref newArray, ref index, this.SessionToken);
      ArrayManager.WriteUInt64(ref newArray, ref index, this.SecurityToken);
      ArrayManager.WriteUInt32(ref newArray, ref index, this.RequestID);
      ArrayManager.WriteUInt32(ref newArray, ref index, 0);
      ArrayManager.WriteUInt32(ref newArray, ref index, 0);
      ArrayManager.WriteUInt32(ref newArray, ref index, this.StartRank);
      // Status and GuildList are encoded by ArrayManager helpers for these specific types, so
      // their layout is set there, not here.
      ArrayManager.WriteeGuildOperationStatus(ref newArray, ref index, this.Status);
      ArrayManager.WriteListGuildLeaderboardInfoForNetwork(ref newArray, ref index, this.GuildList);
      // NumAllGuilds is written after the list, so its offset depends on how many entries the list
      // holds.
      ArrayManager.WriteInt32(ref newArray, ref index, this.NumAllGuilds);
      Array.Resize<byte>(ref newArray, index);

			return newArray;
		}

		public override void DeserializeMessage( byte[] data )
		{
      int startIndex = 0;
      this.PacketType = ArrayManager.ReadUInt32(data, ref startIndex);
      this.SessionToken = ArrayManager.ReadUInt64(data, ref startIndex);
      this.SecurityToken = ArrayManager.ReadUInt64(data, ref startIndex);
      this.RequestID = ArrayManager.ReadUInt32(data, ref startIndex);
      ArrayManager.ReadUInt32(data, ref startIndex);
      ArrayManager.ReadUInt32(data, ref startIndex);
      this.StartRank = ArrayManager.ReadUInt32(data, ref startIndex);
      this.Status = ArrayManager.ReadeGuildOperationStatus(data, ref startIndex);
      // The list read must consume exactly what the writer emitted; otherwise the following
      // NumAllGuilds read lands in the wrong place.
      this.GuildList = ArrayManager.ReadListGuildLeaderboardInfoForNetwork(data, ref startIndex);
      this.NumAllGuilds = ArrayManager.ReadInt32(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      this.StartRank = 0U;
      this.Status = eGuildOperationStatus.None;
      // A fresh response holds an empty list, and DeserializeMessage later replaces it with
      // whatever ReadListGuildLeaderboardInfoForNetwork returns.
      this.GuildList = new List<GuildLeaderboardInfoForNetwork>();
      this.NumAllGuilds = 0;
      this.RequestID = uint.MaxValue;
    }
	}
}
