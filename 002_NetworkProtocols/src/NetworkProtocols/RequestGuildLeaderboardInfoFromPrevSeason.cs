/*
 * Builds and parses the previous-season variant of the guild leaderboard request, with the same
 * window fields as the current-season request. After the common header, it carries StartRank as an
 * unsigned value and NumEntries as a signed one. The only difference on the wire is cPacketType,
 * so the packet type is what tells the two requests apart. Serialize and deserialize must keep the
 * same field order: header, then StartRank, then NumEntries.
 */
using System;

namespace NetworkProtocols
{
	public class RequestGuildLeaderboardInfoFromPrevSeason : BotNetMessage
	{
		public const uint cPacketType = 4202397915;

		public RequestGuildLeaderboardInfoFromPrevSeason()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public RequestGuildLeaderboardInfoFromPrevSeason( ulong sessionToken )
		{
      this.InitRefTypes();
      this.SessionToken = sessionToken;
      this.PacketType = cPacketType;
    }

		public uint StartRank { get; set; }

		public int NumEntries { get; set; }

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
      // The signed write here pairs with ReadInt32 in DeserializeMessage; changing either width or
      // sign on one side alone would shift what the reader sees.
      ArrayManager.WriteInt32(ref newArray, ref index, this.NumEntries);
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
      this.NumEntries = ArrayManager.ReadInt32(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      // With these defaults, a request that is never configured asks from rank 0 for zero entries.
      this.StartRank = 0U;
      this.NumEntries = 0;
      this.RequestID = uint.MaxValue;
    }
	}
}
