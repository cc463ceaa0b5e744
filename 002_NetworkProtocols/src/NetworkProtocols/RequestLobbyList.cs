/*
 * Asks for a list of lobbies filtered by one game type. Its layout is the shared six-value
 * BotNetMessage header, then a single eGameType written and read through ArrayManager's enum
 * helpers. Constructors run InitRefTypes first, which sets GameType to None and RequestID to
 * UInt32.MaxValue, then stamp PacketType with cPacketType.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class RequestLobbyList : BotNetMessage
    {
        public const uint cPacketType = 1943499147;

        public RequestLobbyList()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestLobbyList(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        /// <summary>
        /// The sole payload value, sent as whatever ArrayManager's eGameType writer produces. It
        /// stays eGameType.None unless the caller changes it.
        /// </summary>
        public eGameType GameType { get; set; }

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
            ArrayManager.WriteeGameType( ref data, ref currentBytePointer, GameType );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // Header fields are read back in write order. PacketType is not validated here against
            // cPacketType.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            GameType = ArrayManager.ReadeGameType( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			// GameType's default of eGameType.None is what gets sent if a caller never assigns a
			// type.
			GameType = eGameType.None;
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class RequestLobbyList
} //end namespace NetworkProtocols
