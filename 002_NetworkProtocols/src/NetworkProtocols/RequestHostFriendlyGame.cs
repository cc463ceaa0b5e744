/*
 * Defines the request to host a friendly game, whose body is a single FriendlyGameData written
 * after the shared message header. SerializeMessage writes the header fields, the two zero UInt32
 * slots and the game data, then trims the buffer to the bytes written; DeserializeMessage reads
 * the same sequence back and replaces GameData with the decoded value.
 */
using System;

namespace NetworkProtocols
{
    /// <summary>
    /// Request the server for a Friendly Match, containing all of the game settings
    /// </summary>
    public class RequestHostFriendlyGame : BotNetMessage
    {
        /// <summary>
        /// Assigned to PacketType by both constructors and written first.
        /// </summary>
        public const uint cPacketType = 3596763139;
        public RequestHostFriendlyGame()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestHostFriendlyGame(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        public override Byte[] SerializeMessage()
        {
            byte[] ret = ArrayManager.GetNewArray();
            Int32 idx = 0;
            ArrayManager.WriteUInt32(ref ret, ref idx, PacketType);
            ArrayManager.WriteUInt64(ref ret, ref idx, SessionToken);
            ArrayManager.WriteUInt64(ref ret, ref idx, SecurityToken);
            ArrayManager.WriteUInt32(ref ret, ref idx, RequestID);
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            ArrayManager.WriteUInt32(ref ret, ref idx, 0);
            // this. refers to the GameData property; its settings are written by
            // WriteFriendlyGameData as one unit right after the header.
            ArrayManager.WriteFriendlyGameData(ref ret, ref idx, this.GameData);
            Array.Resize(ref ret, idx);
            return ret;
        }

        public override void DeserializeMessage(Byte[] data)
        {
            Int32 idx = 0;
            PacketType = ArrayManager.ReadUInt32(data, ref idx);
            SessionToken = ArrayManager.ReadUInt64(data, ref idx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref idx);
            RequestID = ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            ArrayManager.ReadUInt32(data, ref idx);
            this.GameData = ArrayManager.ReadFriendlyGameData(data, ref idx);
        }

        /// <summary>
        /// GameData starts as a new FriendlyGameData, so a fresh request has a game-data object to
        /// write before the caller fills it in.
        /// </summary>
        private void InitRefTypes()
        {
            this.GameData = new FriendlyGameData();
            RequestID = UInt32.MaxValue;
        }

        //// Start Custom Code ////
        //// End Custom Code ////

        //// Start Properties ////
        public FriendlyGameData GameData { get; set; }
        //// End Properties ////
    }
}
