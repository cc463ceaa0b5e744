/*
 * Asks for guild leaderboard entries and carries no payload of its own. The message is just the
 * BotNetMessage header: PacketType, SessionToken, SecurityToken, RequestID and two zero UInt32
 * values. ResponseGuildLeaderboardEntries is the message that carries the entries back.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class RequestGuildLeaderboardEntries : BotNetMessage
    {
        public const uint cPacketType = 2955247423;

        public RequestGuildLeaderboardEntries()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestGuildLeaderboardEntries(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		

        /// <summary>
        /// With no payload, the trimmed array ends right after the second padding zero. The bytes
        /// differ from other header-only messages only in PacketType and the token and ID values.
        /// </summary>
        public override byte[] SerializeMessage()
        {
            var data = ArrayManager.GetNewArray();
            int currentBytePointer = 0;
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, PacketType );
            ArrayManager.WriteUInt64( ref data, ref currentBytePointer, SessionToken );
            ArrayManager.WriteUInt64( ref data, ref currentBytePointer, SecurityToken );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, RequestID );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, 0 );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, 0 );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        /// <summary>
        /// Reads only the header, so any bytes after the second padding value are ignored.
        /// PacketType is taken as read, not compared with cPacketType.
        /// </summary>
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
        }

        /// <summary>
        /// Only RequestID needs setting, to UInt32.MaxValue, because this class declares no payload
        /// properties.
        /// </summary>
        private void InitRefTypes()
        {
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class RequestGuildLeaderboardEntries
} //end namespace NetworkProtocols
