namespace NetworkProtocols
{
    using System;

    /// <summary>
    /// Every message in this file starts with the same header: PacketType, SessionToken,
    /// SecurityToken, RequestID and two UInt32 slots, followed by its own fields. Writer and reader
    /// must keep this order field for field.
    /// </summary>
    public class RequestGetGlobalChatRoom : BotNetMessage
    {
        /// <summary>
        /// Written as the first field. DeserializeMessage takes PacketType from the data as is and
        /// does not compare it with this constant.
        /// </summary>
        public const uint cPacketType = 218009136u;

        public RequestGetGlobalChatRoom(): base()
        {
            this.InitRefTypes();
            this.PacketType = RequestGetGlobalChatRoom.cPacketType; 
        }

        /// <summary>
        /// Sets only SessionToken. SecurityToken keeps whatever the base constructor gave it, and
        /// RequestID keeps the InitRefTypes default.
        /// </summary>
        public RequestGetGlobalChatRoom(ulong sessionToken): base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = RequestGetGlobalChatRoom.cPacketType; 
        }

        public ulong PreferredChatID { get; set; }

        public override byte[] SerializeMessage()
        {
		    byte[] data = ArrayManager.GetNewArray();
		    int offset = 0;

		    ArrayManager.WriteUInt32(ref data, ref offset, this.PacketType);
		    ArrayManager.WriteUInt64(ref data, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref offset, this.RequestID);
            // This class always writes both header slots as zero.
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt64(ref data, ref offset, this.PreferredChatID);

            Array.Resize(ref data, offset);
		    return data;
	    }

	    public override void DeserializeMessage(byte[] data)
        {
		    int offset = 0;

            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            // These two reads only move offset past the header slots, so PreferredChatID is taken
            // from the right position. Their values are not stored.
            UInt32 expectedPayloadSize = ArrayManager.ReadUInt32(data, ref offset);
            UInt32 expectedPayloadSecurityToken = ArrayManager.ReadUInt32(data, ref offset);
            this.PreferredChatID = ArrayManager.ReadUInt64(data, ref offset);
	    }
        private void InitRefTypes()
        {
            this.PreferredChatID = 0;
            // RequestID defaults to uint.MaxValue, not 0, so an ID that was never assigned goes
            // out as uint.MaxValue.
            this.RequestID = uint.MaxValue;
        }
    }

    public class ResponseGetGlobalChatRoom : BotNetMessage
    {
        public const uint cPacketType = 130588149u;

        public ResponseGetGlobalChatRoom()
            : base()
        {
            this.InitRefTypes();
            this.PacketType = ResponseGetGlobalChatRoom.cPacketType; 
        }

        public ResponseGetGlobalChatRoom(ulong sessionToken)
            : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = ResponseGetGlobalChatRoom.cPacketType; 
        }

        public eGetGlobalChatRoomStatus Status { get; set; }
        public ChatRoomState RoomState { get; set; }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();
            int offset = 0;

            ArrayManager.WriteUInt32(ref data, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref offset, this.RequestID);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteeGetGlobalChatRoomStatus(ref data, ref offset, this.Status);
            ArrayManager.WriteChatRoomState(ref data, ref offset, this.RoomState);

            Array.Resize(ref data, offset);
            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int offset = 0;

            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            UInt32 expectedPayloadSize = ArrayManager.ReadUInt32(data, ref offset);
            UInt32 expectedPayloadSecurityToken = ArrayManager.ReadUInt32(data, ref offset);
            // Status is read before RoomState, matching the write order in SerializeMessage.
            this.Status = ArrayManager.ReadeGetGlobalChatRoomStatus(data, ref offset);
            this.RoomState = ArrayManager.ReadChatRoomState(data, ref offset);
        }

        private void InitRefTypes()
        {
            this.Status = eGetGlobalChatRoomStatus.None;
            // A new response holds an empty ChatRoomState rather than null, so it can be
            // serialized without assigning a room.
            this.RoomState = new ChatRoomState();
            this.RequestID = uint.MaxValue;
        }
    }

    public class RequestCreateWhisperChatRoom : BotNetMessage
    {
        public const uint cPacketType = 3746523256u;

        public RequestCreateWhisperChatRoom() : base()
        {
            this.InitRefTypes();
            this.PacketType = RequestCreateWhisperChatRoom.cPacketType; 
        }

        public RequestCreateWhisperChatRoom(ulong sessionToken) : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = RequestCreateWhisperChatRoom.cPacketType; 
        }

        public UInt64 AccountSUID { get; set; }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();
            int offset = 0;

            ArrayManager.WriteUInt32(ref data, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref offset, this.RequestID);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt64(ref data, ref offset, this.AccountSUID);

            Array.Resize(ref data, offset);
            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int offset = 0;

            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            UInt32 expectedPayloadSize = ArrayManager.ReadUInt32(data, ref offset);
            UInt32 expectedPayloadSecurityToken = ArrayManager.ReadUInt32(data, ref offset);
            this.AccountSUID = ArrayManager.ReadUInt64(data, ref offset);
        }

        private void InitRefTypes()
        {
            this.AccountSUID = 0;
            this.RequestID = uint.MaxValue;
        }
    }

    public class BroadcastChatToRoom : BotNetMessage
    {
        public const uint cPacketType = 305536938u;

        public BroadcastChatToRoom() : base()
        {
            this.InitRefTypes();
            this.PacketType = BroadcastChatToRoom.cPacketType; 
        }

        public BroadcastChatToRoom(ulong sessionToken) : base()
        {
            this.InitRefTypes();
            this.SessionToken = sessionToken;
            this.PacketType = BroadcastChatToRoom.cPacketType; 
        }

        public ChatEntryForNetwork ChatEntry { get; set; }

        public override byte[] SerializeMessage()
        {
            byte[] data = ArrayManager.GetNewArray();
            int offset = 0;

            ArrayManager.WriteUInt32(ref data, ref offset, this.PacketType);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SessionToken);
            ArrayManager.WriteUInt64(ref data, ref offset, this.SecurityToken);
            ArrayManager.WriteUInt32(ref data, ref offset, this.RequestID);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteUInt32(ref data, ref offset, 0);
            ArrayManager.WriteChatEntryForNetwork(ref data, ref offset, this.ChatEntry);

            Array.Resize(ref data, offset);
            return data;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int offset = 0;

            this.PacketType = ArrayManager.ReadUInt32(data, ref offset);
            this.SessionToken = ArrayManager.ReadUInt64(data, ref offset);
            this.SecurityToken = ArrayManager.ReadUInt64(data, ref offset);
            this.RequestID = ArrayManager.ReadUInt32(data, ref offset);
            UInt32 expectedPayloadSize = ArrayManager.ReadUInt32(data, ref offset);
            UInt32 expectedPayloadSecurityToken = ArrayManager.ReadUInt32(data, ref offset);
            this.ChatEntry = ArrayManager.ReadChatEntryForNetwork(data, ref offset);
        }

        private void InitRefTypes()
        {
            // ChatEntry starts as a new ChatEntryForNetwork rather than null, so a fresh broadcast
            // can be serialized without assigning one.
            this.ChatEntry = new ChatEntryForNetwork();
            this.RequestID = uint.MaxValue;
        }
    }
}
