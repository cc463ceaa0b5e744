/*
 * Serializes and parses the result status of sending a guild invite. The constructors apply
 * defaults and cPacketType. SerializeMessage appends Status after the header of type, tokens,
 * request id and two zero words. DeserializeMessage mirrors that order, so any added field must
 * sit in the same place in both methods.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
	public class ResponseSendGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 0x723D6CDF;
        
		public ResponseSendGuildInvite()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
        
		public ResponseSendGuildInvite(UInt64 sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		/// <summary>
		/// Starts as eGuildOperationStatus.None, which InitRefTypes sets.
		/// </summary>
		public eGuildOperationStatus Status { get; set; }
        
		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int position = 0;
			ArrayManager.WriteUInt32(ref data, ref position, PacketType);
			ArrayManager.WriteUInt64(ref data, ref position, SessionToken);
			ArrayManager.WriteUInt64(ref data, ref position, SecurityToken);
			ArrayManager.WriteUInt32(ref data, ref position, RequestID);
			ArrayManager.WriteUInt32(ref data, ref position, 0);
			ArrayManager.WriteUInt32(ref data, ref position, 0);
			ArrayManager.WriteeGuildOperationStatus(ref data, ref position, Status);
			// Trims to position so no unused buffer bytes follow Status.
			Array.Resize(ref data, position);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int position = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref position);
			SessionToken = ArrayManager.ReadUInt64(data, ref position);
			SecurityToken = ArrayManager.ReadUInt64(data, ref position);
			RequestID = ArrayManager.ReadUInt32(data, ref position);
			ArrayManager.ReadUInt32(data, ref position);
			ArrayManager.ReadUInt32(data, ref position);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref position);
		}
        
		private void InitRefTypes()
		{
			Status = eGuildOperationStatus.None;
			// UInt32.MaxValue serves as the request id until the sender assigns one.
			RequestID = UInt32.MaxValue;
		}
	}
}
