/*
 * Builds and parses the previous-season guild leaderboard response. After the common header, it
 * carries StartRank, an operation Status and the list of guild entries. Unlike the current-season
 * response, it has no NumAllGuilds field, so the encoding ends with the list. DeserializeMessage
 * reads the fields in the order SerializeMessage writes them, and the packet type is what
 * separates this message from the current-season response.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	public class ResponseGuildLeaderboardInfoFromPrevSeason : BotNetMessage
	{
		public const uint cPacketType = 2274690793;

		public ResponseGuildLeaderboardInfoFromPrevSeason()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public ResponseGuildLeaderboardInfoFromPrevSeason( ulong sessionToken )
		{
      this.InitRefTypes();
      this.SessionToken = sessionToken;
      this.PacketType = cPacketType;
    }

		public uint StartRank { get; set; }

		public eGuildOperationStatus Status { get; set; }

		public List<GuildLeaderboardInfoForNetwork> GuildList { get; set; }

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
      ArrayManager.WriteeGuildOperationStatus(ref newArray, ref index, this.Status);
      // The list is the last field written, so the resize below trims the buffer right after the
      // encoded entries.
      ArrayManager.WriteListGuildLeaderboardInfoForNetwork(ref newArray, ref index, this.GuildList);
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
      // Nothing is read after the list, which matches the writer; adding a field here would
      // require a matching write after the list in SerializeMessage.
      this.GuildList = ArrayManager.ReadListGuildLeaderboardInfoForNetwork(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      this.StartRank = 0U;
      this.Status = eGuildOperationStatus.None;
      // GuildList starts as an empty list, so a response serialized before any entries are added
      // still passes a non-null list to the writer.
      this.GuildList = new List<GuildLeaderboardInfoForNetwork>();
      this.RequestID = uint.MaxValue;
    }
	}
}
