/*
 * Packs a ChatRoomState into a BotNetMessage packet identified by cPacketType. The header holds
 * PacketType, SessionToken, SecurityToken, RequestID and two zero UInt32 slots, and RoomState
 * follows it.
 */
using System;
using UnityEngine;

namespace NetworkProtocols
{
	public class JoinChatRoomPush : BotNetMessage
	{
		public const uint cPacketType = 0xE46F6812;
		public JoinChatRoomPush () { InitRefTypes(); PacketType = cPacketType; }
		public JoinChatRoomPush ( UInt64 sessionToken ) { InitRefTypes(); SessionToken = sessionToken; PacketType = cPacketType; }

		// Begin JoinChatRoomPush members.

		public ChatRoomState RoomState { get; set; }

		public override byte[] SerializeMessage ()
		{
			byte[] data = ArrayManager.GetNewArray ();
			Int32 i = 0;
			ArrayManager.WriteUInt32 ( ref data, ref i, PacketType );
			ArrayManager.WriteUInt64 ( ref data, ref i, SessionToken );
			ArrayManager.WriteUInt64 ( ref data, ref i, SecurityToken );
			ArrayManager.WriteUInt32 ( ref data, ref i, RequestID );
			// Both slots are always written as zero and skipped on read. Keep both, so that the
			// writer and the reader agree on where RoomState starts.
			ArrayManager.WriteUInt32 ( ref data, ref i, 0 );
			ArrayManager.WriteUInt32 ( ref data, ref i, 0 );
			ArrayManager.WriteChatRoomState ( ref data, ref i, RoomState );
			Array.Resize< byte > ( ref data, i );
			return data;
		}
		public override void DeserializeMessage ( byte[] data )
		{
			Int32 i = 0;
			PacketType = ArrayManager.ReadUInt32 ( data, ref i );
			SessionToken = ArrayManager.ReadUInt64 ( data, ref i );
			SecurityToken = ArrayManager.ReadUInt64 ( data, ref i );
			RequestID = ArrayManager.ReadUInt32 ( data, ref i );
			ArrayManager.ReadUInt32 ( data, ref i );
			ArrayManager.ReadUInt32 ( data, ref i );
			RoomState = ArrayManager.ReadChatRoomState ( data, ref i );
		}
		private void InitRefTypes ()
		{
			RoomState = new ChatRoomState ();
			// RequestID defaults to UInt32.MaxValue. Both constructors reach this line through
			// InitRefTypes.
			RequestID = UInt32.MaxValue;
		}
	}
}
