/*
 * Builds and parses the left-guild push, which has no payload beyond the common header.
 * SerializeMessage writes packet type, session token, security token, request ID and two zero
 * words, then trims the buffer to the bytes written. DeserializeMessage reads those fields back in
 * the same order. The zero words exist only on the wire and are never stored.
 */
using System;

namespace NetworkProtocols
{
	public class PushLeftGuild : BotNetMessage
	{
		public const uint cPacketType = 3040623127;

		public PushLeftGuild()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public PushLeftGuild( ulong sessionToken )
		{
      // Only SessionToken comes from the argument; SecurityToken is not set by either constructor.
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
      // These reads exist only to move past the two zero words, so that the read order matches the
      // write order.
      ArrayManager.ReadUInt32(data, ref startIndex);
      ArrayManager.ReadUInt32(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      this.RequestID = uint.MaxValue;
    }
	}
}
