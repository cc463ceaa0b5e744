/*
 * Builds and parses a guild leaderboard request that asks for a window of entries. StartRank is an
 * unsigned value and NumEntries is signed, and both follow the common header: packet type, session
 * token, security token, request ID and two zero words. DeserializeMessage reads the header, then
 * StartRank, then NumEntries, in the same order as SerializeMessage. Both constructors call
 * InitRefTypes, which sets StartRank and NumEntries to 0 and RequestID to uint.MaxValue.
 */
using System;

namespace NetworkProtocols
{
	public class RequestGuildLeaderboardInfo : BotNetMessage
	{
		public const uint cPacketType = 1820294114;

		public RequestGuildLeaderboardInfo()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public RequestGuildLeaderboardInfo( ulong sessionToken )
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
      // NumEntries is signed, so it goes through WriteInt32, and ReadInt32 on the read side must
      // match it.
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
      // StartRank is read only after both zero words have been consumed, because that is where the
      // writer placed it.
      this.StartRank = ArrayManager.ReadUInt32(data, ref startIndex);
      this.NumEntries = ArrayManager.ReadInt32(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      this.StartRank = 0U;
      this.NumEntries = 0;
      this.RequestID = uint.MaxValue;
    }
	}
}
