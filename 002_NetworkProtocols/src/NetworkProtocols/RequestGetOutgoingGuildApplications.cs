/*
 * Builds and parses a request for outgoing guild applications that carries only the common header.
 * Serialize and deserialize both walk the same sequence: packet type, session token, security
 * token, request ID, then two zero words. The writer emits the zero words and the reader discards
 * them. The serialized array is trimmed to the write cursor, so its length matches the header
 * exactly.
 */
using System;

namespace NetworkProtocols
{
	public class RequestGetOutgoingGuildApplications : BotNetMessage
	{
		public const uint cPacketType = 487879128;

		public RequestGetOutgoingGuildApplications()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public RequestGetOutgoingGuildApplications( ulong sessionToken )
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
      // RequestID defaults to uint.MaxValue from InitRefTypes when no caller has set it.
      ArrayManager.WriteUInt32(ref newArray, ref index, this.RequestID);
      ArrayManager.WriteUInt32(ref newArray, ref index, 0);
      ArrayManager.WriteUInt32(ref newArray, ref index, 0);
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
      // Both zero words must be consumed even though nothing is kept from them, so the reader
      // stays in step with the writer.
      ArrayManager.ReadUInt32(data, ref startIndex);
      ArrayManager.ReadUInt32(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      this.RequestID = uint.MaxValue;
    }
	}
}
