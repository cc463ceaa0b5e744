/*
 * Builds and parses the byte form of a request that holds just the common header. Once
 * InitRefTypes and the packet type are set, SerializeMessage writes the type, session token,
 * security token, request id and two zero words. DeserializeMessage must consume the same fields
 * in the same order.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
	public class RequestGetGuildInvitesForGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 0x20C812D5;
        
		public RequestGetGuildInvitesForGuild()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
        
		public RequestGetGuildInvitesForGuild(UInt64 sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
        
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
			// Array.Resize shrinks the buffer from GetNewArray down to position, the count of
			// bytes written.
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
		}
        
		private void InitRefTypes()
		{
			// The request id holds UInt32.MaxValue until a caller assigns it.
			RequestID = UInt32.MaxValue;
		}
	}
}
