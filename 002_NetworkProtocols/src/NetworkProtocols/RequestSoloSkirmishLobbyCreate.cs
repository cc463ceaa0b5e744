/*
 * Asks for a solo skirmish lobby. It carries three strings (MapHandle, Difficulty, DeckName), a
 * Boolean practice flag and a signed faction value. SerializeMessage writes the six-value
 * BotNetMessage header and then these five values in that order, and DeserializeMessage reads the
 * same order. Constructors reset every payload field through InitRefTypes before setting
 * PacketType to cPacketType.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class RequestSoloSkirmishLobbyCreate : BotNetMessage
    {
        public const uint cPacketType = 190644342;

        public RequestSoloSkirmishLobbyCreate()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestSoloSkirmishLobbyCreate(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        public string MapHandle { get; set; }
        /// <summary>
        /// Sent as a free-form string, not an enum. Any text set here reaches the wire unchanged by
        /// this class.
        /// </summary>
        public string Difficulty { get; set; }
        public string DeckName { get; set; }
        public bool PracticeGame { get; set; }
        public int AIFactionDBID { get; set; }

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
            ArrayManager.WriteString( ref data, ref currentBytePointer, MapHandle );
            ArrayManager.WriteString( ref data, ref currentBytePointer, Difficulty );
            ArrayManager.WriteString( ref data, ref currentBytePointer, DeckName );
            // The Boolean and Int32 come after all three strings, so their positions depend on the
            // preceding string lengths as handled by ArrayManager.
            ArrayManager.WriteBoolean( ref data, ref currentBytePointer, PracticeGame );
            ArrayManager.WriteInt32( ref data, ref currentBytePointer, AIFactionDBID );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // PacketType is accepted as read, with no check against cPacketType. The two padding
            // reads keep MapHandle at the offset SerializeMessage used.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            MapHandle = ArrayManager.ReadString( data, ref currentBytePointer );
            Difficulty = ArrayManager.ReadString( data, ref currentBytePointer );
            DeckName = ArrayManager.ReadString( data, ref currentBytePointer );
            PracticeGame = ArrayManager.ReadBoolean( data, ref currentBytePointer );
            // The final read matches the last write in SerializeMessage. Extra trailing bytes are
            // ignored.
            AIFactionDBID = ArrayManager.ReadInt32( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			// All three strings default to empty rather than null, PracticeGame to false and
			// AIFactionDBID to 0. RequestID starts at UInt32.MaxValue.
			MapHandle = string.Empty;
			Difficulty = string.Empty;
			DeckName = string.Empty;
			PracticeGame = false;
			AIFactionDBID = 0;
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class RequestSoloSkirmishLobbyCreate
} //end namespace NetworkProtocols
