/*
 * Defines a message that carries only the common BotNetMessage header: packet type, session token,
 * security token, request id and two zero words. Both constructors run InitRefTypes before setting
 * PacketType, and the second also stores the session token. Serialize and deserialize walk the
 * header in the same order.
 */
using System;

namespace NetworkProtocols
{
	public class RemovePlayerFromPartyLeftGameEarly : BotNetMessage
	{
		public const uint cPacketType = 0x8D7D20DD;
		
		public RemovePlayerFromPartyLeftGameEarly()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
		
		public RemovePlayerFromPartyLeftGameEarly(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		public override byte[] SerializeMessage()
		{
			byte[] newArray = ArrayManager.GetNewArray();
			int Index = 0;
			ArrayManager.WriteUInt32(ref newArray, ref Index, PacketType);
			ArrayManager.WriteUInt64(ref newArray, ref Index, SessionToken);
			ArrayManager.WriteUInt64(ref newArray, ref Index, SecurityToken);
			ArrayManager.WriteUInt32(ref newArray, ref Index, RequestID);
			// These two 32-bit zeros fill the same header slots that the other messages here use,
			// and DeserializeMessage reads and discards them.
			ArrayManager.WriteUInt32(ref newArray, ref Index, 0u);
			ArrayManager.WriteUInt32(ref newArray, ref Index, 0u);
			Array.Resize<byte>(ref newArray, Index);
			return newArray;
		}
		
		public override void DeserializeMessage(byte[] data)
		{
			int Index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref Index);
			SessionToken = ArrayManager.ReadUInt64(data, ref Index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref Index);
			RequestID = ArrayManager.ReadUInt32(data, ref Index);
			ArrayManager.ReadUInt32(data, ref Index);
			ArrayManager.ReadUInt32(data, ref Index);
		}
		
		private void InitRefTypes()
		{
			// 4294967295 is uint.MaxValue and is the request id until a caller sets one.
			RequestID = 4294967295u;
		}
	}
}
