/*
 * Asks for a solo lobby to be created from a level and a deck name. It sends the six-value
 * BotNetMessage header followed by a signed Int32 and then a string, and reads them back in that
 * order. Constructors clear the payload through InitRefTypes and then set PacketType to
 * cPacketType. ResponseSoloLobbyCreate carries a single result code back.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class RequestSoloLobbyCreate : BotNetMessage
    {
        public const uint cPacketType = 267149097;

        public RequestSoloLobbyCreate()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestSoloLobbyCreate(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        /// <summary>
        /// Signed, so it goes out through WriteInt32 and comes back through ReadInt32, unlike the
        /// UInt32 header values.
        /// </summary>
        public int LevelDBID { get; set; }
        public string DeckName { get; set; }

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
            //User-defined data
            ArrayManager.WriteInt32( ref data, ref currentBytePointer, LevelDBID );
            ArrayManager.WriteString( ref data, ref currentBytePointer, DeckName );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // Reads the header in write order. PacketType is not compared with cPacketType, and
            // the two padding values are skipped.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            LevelDBID = ArrayManager.ReadInt32( data, ref currentBytePointer );
            DeckName = ArrayManager.ReadString( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			// The payload starts at 0 and an empty string rather than null. RequestID starts at
			// UInt32.MaxValue.
			LevelDBID = 0;
			DeckName = string.Empty;
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class RequestSoloLobbyCreate
} //end namespace NetworkProtocols
