using System;

namespace NetworkProtocols
{
	/// <summary>
	/// Base of every master-server message. Each one starts with the same 32-byte header:
	/// PacketType, SessionToken, SecurityToken, RequestID and two reserved zero words. A message
	/// with fields of its own writes the header and then its fields; one without keeps the
	/// header-only SerializeMessage and DeserializeMessage below.
	/// </summary>
	public abstract class BotNetMessage
	{
		protected BotNetMessage()
		{
		}

		/// <summary>
		/// RequestIDs initialize to "UInt32 MaxValue", as in every message.
		/// </summary>
		protected BotNetMessage(UInt32 packetType)
		{
			PacketType = packetType;
			RequestID = UInt32.MaxValue;
		}

		public UInt32 PacketType { get; set; }
		public UInt64 SessionToken { get; set; }
		public UInt64 SecurityToken { get; set; }
		public UInt32 RequestID { get; set; }

		public virtual byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			Array.Resize(ref data, index);
			return data;
		}

		public virtual void DeserializeMessage(byte[] data)
		{
			ReadHeader(data);
		}

		protected void WriteHeader(ref byte[] data, ref int index)
		{
			ArrayManager.WriteUInt32(ref data, ref index, PacketType);
			ArrayManager.WriteUInt64(ref data, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref data, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref data, ref index, RequestID);
			ArrayManager.WriteUInt32(ref data, ref index, 0);
			ArrayManager.WriteUInt32(ref data, ref index, 0);
		}

		/// <summary>
		/// Returns the index of the first byte after the header, where the message's own fields
		/// start.
		/// </summary>
		protected int ReadHeader(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			return index;
		}
	}
}
