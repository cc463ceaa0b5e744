using System;

namespace NetworkProtocols
{
	/// <summary>
	/// Same layout as the other header-only notices; only cPacketType tells them apart.
	/// </summary>
	public class PushLeftGuild : BotNetMessage
	{
		public const uint cPacketType = (uint) 3040623127L;

		public PushLeftGuild()
		{
      this.InitRefTypes();
      this.PacketType = cPacketType;
    }

		public PushLeftGuild( ulong sessionToken )
		{
      this.InitRefTypes();
      this.SessionToken = sessionToken;
      this.PacketType = cPacketType;
    }

		public override byte[] SerializeMessage()
		{
      byte[] newArray = ArrayManager.GetNewArray();
      int num1 = 0;
      ArrayManager.WriteUInt32(ref newArray, ref num1, this.PacketType);
      ArrayManager.WriteUInt64(ref newArray, ref num1, this.SessionToken);
      ArrayManager.WriteUInt64(ref newArray, ref num1, this.SecurityToken);
      ArrayManager.WriteUInt32(ref newArray, ref num1, this.RequestID);
      ArrayManager.WriteUInt32(ref newArray, ref num1, 0);
      ArrayManager.WriteUInt32(ref newArray, ref num1, 0);
      Array.Resize<byte>(ref newArray, num1);

			return newArray;
		}

		public override void DeserializeMessage( byte[] data )
		{
      int startIndex = 0;
      this.PacketType = ArrayManager.ReadUInt32(data, ref startIndex);
      this.SessionToken = ArrayManager.ReadUInt64(data, ref startIndex);
      this.SecurityToken = ArrayManager.ReadUInt64(data, ref startIndex);
      this.RequestID = ArrayManager.ReadUInt32(data, ref startIndex);
      // SerializeMessage writes two zero words here, so they must still be read even though their
      // values are discarded.
      ArrayManager.ReadUInt32(data, ref startIndex);
      ArrayManager.ReadUInt32(data, ref startIndex);
    }

		private void InitRefTypes()
		{
      // RequestID starts at uint.MaxValue. Both constructors run this before setting PacketType.
      this.RequestID = uint.MaxValue;
    }
	}
}
