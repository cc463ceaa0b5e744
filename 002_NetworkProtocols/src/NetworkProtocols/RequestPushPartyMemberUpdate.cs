/*
 * Defines a message that carries a PartyID and an AccountSUID after the shared header of packet
 * type, session token, security token, request id and two zero words. Both constructors call
 * InitRefTypes first and then set PacketType, so the constant packet type is in place once the
 * object exists. SerializeMessage and DeserializeMessage mirror each other field by field, so the
 * two methods must change together.
 */
using System;

namespace NetworkProtocols
{
	public class RequestPushPartyMemberUpdate : BotNetMessage
	{
		public const uint cPacketType = 0xC1B5A9CF;
		
		public RequestPushPartyMemberUpdate()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
		
		public RequestPushPartyMemberUpdate(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		public ulong PartyID
		{
			get;
			set;
		}
		
		public ulong AccountSUID
		{
			get;
			set;
		}
		
		public override byte[] SerializeMessage()
		{
			byte[] newArray = ArrayManager.GetNewArray();
			int Index = 0;
			ArrayManager.WriteUInt32(ref newArray, ref Index, PacketType);
			ArrayManager.WriteUInt64(ref newArray, ref Index, SessionToken);
			ArrayManager.WriteUInt64(ref newArray, ref Index, SecurityToken);
			ArrayManager.WriteUInt32(ref newArray, ref Index, RequestID);
			ArrayManager.WriteUInt32(ref newArray, ref Index, 0u);
			ArrayManager.WriteUInt32(ref newArray, ref Index, 0u);
			// PartyID comes before AccountSUID. Both are 64-bit, so swapping the order on only one
			// side would mix the two ids up on read without raising any error.
			ArrayManager.WriteUInt64(ref newArray, ref Index, PartyID);
			ArrayManager.WriteUInt64(ref newArray, ref Index, AccountSUID);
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
			PartyID = ArrayManager.ReadUInt64(data, ref Index);
			AccountSUID = ArrayManager.ReadUInt64(data, ref Index);
		}
		
		/// <summary>
		/// Both ids start at zero and RequestID at uint.MaxValue before the constructor sets
		/// PacketType.
		/// </summary>
		private void InitRefTypes()
		{
			PartyID = 0uL;
			AccountSUID = 0uL;
			RequestID = 4294967295u;
		}
	}
}
