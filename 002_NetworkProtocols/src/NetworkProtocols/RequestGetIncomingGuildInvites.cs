/*
 * Builds and parses a request for incoming guild invites, which needs nothing beyond the common
 * header. The header is written as packet type, session token, security token, request ID and two
 * zero words. It is read back in the same sequence, so the field order here is the whole wire
 * contract. The buffer comes from ArrayManager and is cut to its used length before it is
 * returned.
 */
using System;

namespace NetworkProtocols
{
	public class RequestGetIncomingGuildInvites : BotNetMessage
	{
		public const uint cPacketType = 120933977;

		public RequestGetIncomingGuildInvites()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public RequestGetIncomingGuildInvites( ulong sessionToken )
		{
      this.InitRefTypes();
      this.SessionToken = sessionToken;
      this.PacketType = cPacketType;
    }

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
      // Without this trim, the returned array would keep whatever unused capacity GetNewArray gave
      // it.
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
    }

		private void InitRefTypes()
		{
      // RequestID starts at uint.MaxValue instead of 0 unless a caller assigns one before
      // serializing.
      this.RequestID = uint.MaxValue;
    }
	}
}
