/*
 * Builds and parses the guild-disbanded push, which carries only the common message header and no
 * fields of its own. SerializeMessage writes the header into a buffer from ArrayManager in a fixed
 * order: packet type, session token, security token, request ID, then two zero words.
 * DeserializeMessage reads the same fields back in that exact order, so any change to one method
 * must be matched in the other.
 */
using System;

namespace NetworkProtocols
{
	public class PushGuildDisbanded : BotNetMessage
	{
		public const uint cPacketType = 451289441;

		public PushGuildDisbanded()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public PushGuildDisbanded( ulong sessionToken )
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
      // Array.Resize trims the buffer to the write cursor, so the returned array is exactly as
      // long as the data written.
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
      // These two reads consume the zero words written by SerializeMessage and discard them, which
      // keeps the cursor aligned with the writer.
      ArrayManager.ReadUInt32(data, ref startIndex);
      ArrayManager.ReadUInt32(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      this.RequestID = uint.MaxValue;
    }
	}
}
