/*
 * Defines a request that reports a chat user by chat ID, username and reason, together with the
 * response that carries the report status. Both are BotNetMessage packets with the same header:
 * PacketType, SessionToken, SecurityToken and RequestID, then two UInt32 slots that are written as
 * zero and discarded on read. The request appends ChatID, Username and Reason after the header,
 * while the response appends only Status. Each DeserializeMessage reads fields in the same order
 * its SerializeMessage writes them. Each constructor sets PacketType to its class's cPacketType
 * after InitRefTypes, and that value is the first thing written to the payload.
 */
using System;

namespace NetworkProtocols
{
	// --- RequestReportChatUser ---
	public class RequestReportChatUser : BotNetMessage
	{
		public const UInt32 cPacketType = 0xD048D592;

		public RequestReportChatUser () { InitRefTypes(); PacketType = cPacketType; }
		public RequestReportChatUser ( System.UInt64 sessionToken ) { InitRefTypes(); SessionToken = sessionToken; PacketType = cPacketType; }

		// ChatID = the database ID of the destination chat ID.
		public UInt64 ChatID { get; set; }
		// Username = the name of the user sent to the chat database.
		public String Username { get; set; }
		// Reason = the reason why we're reporting this chat item.
		public eChatReportReason Reason { get; set; }

		public override byte [] SerializeMessage ()
		{
			byte [] data = ArrayManager.GetNewArray ();
			Int32 i = 0;
			ArrayManager.WriteUInt32 ( ref data, ref i, PacketType );
			ArrayManager.WriteUInt64 ( ref data, ref i, SessionToken );
			ArrayManager.WriteUInt64 ( ref data, ref i, SecurityToken );
			ArrayManager.WriteUInt32 ( ref data, ref i, RequestID );
			// These are zero placeholders. DeserializeMessage reads the same two values and throws
			// them away.
			ArrayManager.WriteUInt32 ( ref data, ref i, 0 );
			ArrayManager.WriteUInt32 ( ref data, ref i, 0 );
			ArrayManager.WriteUInt64 ( ref data, ref i, ChatID );
			ArrayManager.WriteString ( ref data, ref i, Username );
			ArrayManager.WriteeChatReportReason( ref data, ref i, Reason );
			Array.Resize< byte > ( ref data, i );
			return data;
		}
		public override void DeserializeMessage ( byte [] data )
		{
			Int32 i = 0;
			// PacketType is taken from the data as it stands. This method does not compare it with
			// cPacketType.
			PacketType = ArrayManager.ReadUInt32 ( data, ref i );
			SessionToken = ArrayManager.ReadUInt64 ( data, ref i );
			SecurityToken = ArrayManager.ReadUInt64 ( data, ref i );
			RequestID = ArrayManager.ReadUInt32 ( data, ref i );
			ArrayManager.ReadUInt32 ( data, ref i );
			ArrayManager.ReadUInt32 ( data, ref i );
			ChatID = ArrayManager.ReadUInt64 ( data, ref i );
			Username = ArrayManager.ReadString ( data, ref i );
			Reason = ArrayManager.ReadeChatReportReason( data, ref i );
		}

		private void InitRefTypes()
		{
			ChatID = 0;
			Username = String.Empty;
			Reason = eChatReportReason.None;
			// RequestID starts at UInt32.MaxValue unless a caller assigns one before serializing.
			RequestID = UInt32.MaxValue;
		}
	};

	// --- ResponseReportChatUser ---
	public class ResponseReportChatUser : BotNetMessage
	{
		public const UInt32 cPacketType = 0x0675CF11;

		public ResponseReportChatUser () { InitRefTypes(); PacketType = cPacketType; }
		public ResponseReportChatUser ( System.UInt64 sessionToken ) { InitRefTypes(); SessionToken = sessionToken; PacketType = cPacketType; }

		// Status = success or failure state (reason stated)
		public eChatReportStatus Status { get; set; }

		public override byte [] SerializeMessage ()
		{
			byte [] data = ArrayManager.GetNewArray ();
			Int32 i = 0;
			ArrayManager.WriteUInt32 ( ref data, ref i, PacketType );
			ArrayManager.WriteUInt64 ( ref data, ref i, SessionToken );
			ArrayManager.WriteUInt64 ( ref data, ref i, SecurityToken );
			ArrayManager.WriteUInt32 ( ref data, ref i, RequestID );
			ArrayManager.WriteUInt32 ( ref data, ref i, 0 );
			ArrayManager.WriteUInt32 ( ref data, ref i, 0 );
			// Status is the only field after the header, so the response payload is the header
			// plus one encoded eChatReportStatus.
			ArrayManager.WriteeChatReportStatus( ref data, ref i, Status );
			Array.Resize< byte > ( ref data, i );
			return data;
		}
		public override void DeserializeMessage ( byte [] data )
		{
			Int32 i = 0;
			PacketType = ArrayManager.ReadUInt32 ( data, ref i );
			SessionToken = ArrayManager.ReadUInt64 ( data, ref i );
			SecurityToken = ArrayManager.ReadUInt64 ( data, ref i );
			RequestID = ArrayManager.ReadUInt32 ( data, ref i );
			ArrayManager.ReadUInt32 ( data, ref i );
			ArrayManager.ReadUInt32 ( data, ref i );
			Status = ArrayManager.ReadeChatReportStatus( data, ref i );
		}

		private void InitRefTypes()
		{
			Status = eChatReportStatus.None;
			RequestID = UInt32.MaxValue;
		}
	};
}
