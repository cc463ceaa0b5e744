/*
 * Returns the outcome of a solo lobby creation request as a single eSpecialLobbyEventCodes value.
 * It writes the six-value BotNetMessage header, then the code through ArrayManager's enum helper,
 * and reads them back in the same order. Constructors set ResponseCode to None and RequestID to
 * UInt32.MaxValue through InitRefTypes, then stamp PacketType with cPacketType.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class ResponseSoloLobbyCreate : BotNetMessage
    {
        public const uint cPacketType = 2072752297;

        public ResponseSoloLobbyCreate()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseSoloLobbyCreate(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        /// <summary>
        /// The only payload value. It uses ArrayManager's eSpecialLobbyEventCodes writer and
        /// reader, not a plain integer in this class.
        /// </summary>
        public eSpecialLobbyEventCodes ResponseCode { get; set; }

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
            ArrayManager.WriteeSpecialLobbyEventCodes( ref data, ref currentBytePointer, ResponseCode );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // PacketType comes from the data unchecked against cPacketType. The remaining header
            // reads must match SerializeMessage's order.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            ResponseCode = ArrayManager.ReadeSpecialLobbyEventCodes( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			// A response built without setting a code sends eSpecialLobbyEventCodes.None.
			ResponseCode = eSpecialLobbyEventCodes.None;
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class ResponseSoloLobbyCreate
} //end namespace NetworkProtocols
