/*
 * Defines a party-status request made of the shared header followed by a 64-bit PartyID.
 * SerializeMessage writes the fields through ArrayManager while advancing Index, then trims the
 * buffer to the written length. DeserializeMessage reads them back in the same order, so the order
 * of the calls is the wire format. The packet type read from the data replaces the one the
 * constructor set.
 */
using System;

namespace NetworkProtocols
{
	public class RequestPartyStatus : BotNetMessage
	{
		public const uint cPacketType = 0x1939AC3C;
		
		public RequestPartyStatus()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
		
		public RequestPartyStatus(ulong sessionToken)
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
			ArrayManager.WriteUInt64(ref newArray, ref Index, PartyID);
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
			// The two reserved words are read and discarded; skipping them moves Index onto
			// PartyID.
			ArrayManager.ReadUInt32(data, ref Index);
			ArrayManager.ReadUInt32(data, ref Index);
			PartyID = ArrayManager.ReadUInt64(data, ref Index);
		}
		
		/// <summary>
		/// PartyID starts at zero and RequestID at uint.MaxValue until a caller assigns them.
		/// </summary>
		private void InitRefTypes()
		{
			PartyID = 0uL;
			RequestID = 4294967295u;
		}
	}
}
