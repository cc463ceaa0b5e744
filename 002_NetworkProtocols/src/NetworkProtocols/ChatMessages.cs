/*
 * Defines the chat-room message types. Each class passes its type constant to the BotNetMessage
 * base constructor. Only RequestSendChat adds fields. Its serializer fills a buffer from
 * ArrayManager with the header, then the room ID, then the text, and trims the buffer to the bytes
 * written. Its deserializer reads the header to learn where the fields start and then reads them
 * back in that same order.
 */
using System;

namespace NetworkProtocols
{
	// Chat room messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	public class ChatRoomClosed : BotNetMessage
	{
		public const UInt32 cPacketType = 715640203;

		public ChatRoomClosed() : base(cPacketType) { }
	}

	public class LeftChatRoomPush : BotNetMessage
	{
		public const UInt32 cPacketType = 138217706;

		public LeftChatRoomPush() : base(cPacketType) { }
	}

	public class RequestChatFilterOptionChange : BotNetMessage
	{
		public const UInt32 cPacketType = 1350491743;

		public RequestChatFilterOptionChange() : base(cPacketType) { }
	}

	public class RequestCreateChatRoom : BotNetMessage
	{
		public const UInt32 cPacketType = 1843771463;

		public RequestCreateChatRoom() : base(cPacketType) { }
	}

	public class RequestLeaveChatRoom : BotNetMessage
	{
		public const UInt32 cPacketType = 2627607225;

		public RequestLeaveChatRoom() : base(cPacketType) { }
	}

	public class RequestSendChat : BotNetMessage
	{
		public const UInt32 cPacketType = 185325717;

		public RequestSendChat() : base(cPacketType)
		{
			// Starting from an empty string means a newly built message never hands a null Text to
			// WriteString.
			Text = string.Empty;
		}

		public UInt64 ChatRoomID { get; set; }
		public string Text { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, ChatRoomID);
			ArrayManager.WriteString(ref data, ref index, Text);
			// Trims the working buffer to the bytes actually written; if writing stopped at offset
			// 50, the returned array is 50 bytes long.
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			ChatRoomID = ArrayManager.ReadUInt64(data, ref index);
			Text = ArrayManager.ReadString(data, ref index);
		}
	}

	public class ResponseChatFilterOptionChange : BotNetMessage
	{
		public const UInt32 cPacketType = 4030005612;

		public ResponseChatFilterOptionChange() : base(cPacketType) { }
	}

	public class ResponseCreateChatRoom : BotNetMessage
	{
		public const UInt32 cPacketType = 3151536836;

		public ResponseCreateChatRoom() : base(cPacketType) { }
	}

	public class SendWhisper : BotNetMessage
	{
		public const UInt32 cPacketType = 1612224104;

		public SendWhisper() : base(cPacketType) { }
	}
}
