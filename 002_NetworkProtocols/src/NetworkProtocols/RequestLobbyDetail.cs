/*
 * Asks for the details of one lobby, identified by LobbyID. It writes the six-value BotNetMessage
 * header and then a single UInt64, and reads them back in the same order. Both constructors reset
 * LobbyID and RequestID through InitRefTypes before setting PacketType to cPacketType.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class RequestLobbyDetail : BotNetMessage
    {
        public const uint cPacketType = 3759057617;

        public RequestLobbyDetail()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestLobbyDetail(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        /// <summary>
        /// The only payload value. It defaults to 0 when the caller does not set it.
        /// </summary>
        public UInt64 LobbyID { get; set; }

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
            ArrayManager.WriteUInt64( ref data, ref currentBytePointer, LobbyID );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // PacketType is overwritten with the value read from the data, whether or not it
            // matches cPacketType. The next five reads must mirror SerializeMessage's header
            // writes.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            LobbyID = ArrayManager.ReadUInt64( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			// RequestID starts at UInt32.MaxValue, so a message built without setting it still
			// serializes that value.
			LobbyID = 0;
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class RequestLobbyDetail
} //end namespace NetworkProtocols
