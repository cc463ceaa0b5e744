/*
 * Asks for a custom lobby to be created for a party. It carries the party ID, a game type, a lobby
 * name and a map handle behind the standard six-value BotNetMessage header. The payload is written
 * and read in that order: one UInt64, one eGameType through ArrayManager's enum helpers, then two
 * strings. Constructors reset the payload through InitRefTypes and stamp PacketType with
 * cPacketType.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class RequestCustomLobbyCreateParty : BotNetMessage
    {
        public const uint cPacketType = 1149888560;

        public RequestCustomLobbyCreateParty()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestCustomLobbyCreateParty(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        public UInt64 PartyID { get; set; }
        /// <summary>
        /// Serialized with ArrayManager's dedicated eGameType writer and reader, not as a raw
        /// integer in this class. Defaults to eGameType.None.
        /// </summary>
        public eGameType GameType { get; set; }
        public string LobbyName { get; set; }
        public string MapHandle { get; set; }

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
            ArrayManager.WriteUInt64( ref data, ref currentBytePointer, PartyID );
            ArrayManager.WriteeGameType( ref data, ref currentBytePointer, GameType );
            // The two strings follow the enum in this order. Reversing them here or in
            // DeserializeMessage would swap the lobby name and the map handle on the other side.
            ArrayManager.WriteString( ref data, ref currentBytePointer, LobbyName );
            ArrayManager.WriteString( ref data, ref currentBytePointer, MapHandle );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // Header values are read in the same order they were written. The two padding reads
            // are discarded, and PacketType is not checked against cPacketType.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            PartyID = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            GameType = ArrayManager.ReadeGameType( data, ref currentBytePointer );
            LobbyName = ArrayManager.ReadString( data, ref currentBytePointer );
            MapHandle = ArrayManager.ReadString( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			PartyID = 0;
			// Unset fields go out as PartyID 0, eGameType.None and two empty strings, not null.
			// RequestID starts at UInt32.MaxValue.
			GameType = eGameType.None;
			LobbyName = string.Empty;
			MapHandle = string.Empty;
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class RequestCustomLobbyCreateParty
} //end namespace NetworkProtocols
