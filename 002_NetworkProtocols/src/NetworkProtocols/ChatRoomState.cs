namespace NetworkProtocols
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Fields are written and read in one fixed order. SerializeMessage and DeserializeMessage must
    /// change together, or every later field shifts.
    /// </summary>
    public class ChatRoomState
    {
        public ChatRoomState()
        {
            this.InitRefTypes();
        }

        public ulong ChatID { get; set; }
        public eChatRoomType ChatRoomType { get; set; }
        public string RoomName { get; set; }
        public ulong WhisperAccountSUID { get; set; }
        public List<ChatEntryForNetwork> History { get; set; }

        public byte[] SerializeMessage()
        {
		    byte[] data = ArrayManager.GetNewArray();
		    int offset = 0;

            ArrayManager.WriteUInt64(ref data, ref offset, ChatID);
            ArrayManager.WriteeChatRoomType(ref data, ref offset, ChatRoomType);
            ArrayManager.WriteString(ref data, ref offset, RoomName);
            ArrayManager.WriteUInt64(ref data, ref offset, WhisperAccountSUID);
            ArrayManager.WriteListChatEntryForNetwork(ref data, ref offset, History);

            // Trims the working buffer to exactly the bytes written.
            Array.Resize(ref data, offset);
		    return data;
	    }

	    public void DeserializeMessage(byte[] data)
        {
		    int offset = 0;

            ChatID = ArrayManager.ReadUInt64(data, ref offset);
            ChatRoomType = ArrayManager.ReadeChatRoomType(data, ref offset);
            RoomName = ArrayManager.ReadString(data, ref offset);
            WhisperAccountSUID = ArrayManager.ReadUInt64(data, ref offset);
            History = ArrayManager.ReadListChatEntryForNetwork(data, ref offset);
	    }
        /// <summary>
        /// Gives RoomName and History non-null defaults, so a new instance can be serialized
        /// without assigning them.
        /// </summary>
        private void InitRefTypes()
        {
            ChatID = 0;
            ChatRoomType = eChatRoomType.None;
            RoomName = String.Empty;
            WhisperAccountSUID = 0;
            History = new List<ChatEntryForNetwork>();
        }
    }
}
