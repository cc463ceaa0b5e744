/*
 * Builds and parses the joined-guild push, whose only payload is a GuildID. GuildID follows the
 * common header: packet type, session token, security token, request ID and two zero words. The
 * reader must walk the same header in the same order before it can reach GuildID. Both
 * constructors call InitRefTypes, which sets GuildID to 0 and RequestID to uint.MaxValue until a
 * caller or DeserializeMessage sets them.
 */
using System;

namespace NetworkProtocols
{
	public class PushJoinedGuild : BotNetMessage
	{
		public const uint cPacketType = 117710877;

		public PushJoinedGuild()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public PushJoinedGuild( ulong sessionToken )
		{
      this.InitRefTypes();
      this.SessionToken = sessionToken;
      this.PacketType = cPacketType;
    }

		public ulong GuildID { get; set; }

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
      // GuildID is the last field, so the Array.Resize below trims the buffer just after it.
      ArrayManager.WriteUInt64(ref newArray, ref index, this.GuildID);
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
      // The two zero words are read and dropped only to move the cursor, because GuildID sits
      // directly after them.
      ArrayManager.ReadUInt32(data, ref startIndex);
      ArrayManager.ReadUInt32(data, ref startIndex);
      this.GuildID = ArrayManager.ReadUInt64(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      this.GuildID = 0UL;
      this.RequestID = uint.MaxValue;
    }
	}
}
