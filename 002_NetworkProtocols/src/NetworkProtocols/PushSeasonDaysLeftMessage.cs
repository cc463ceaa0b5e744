/*
 * Carries a season ID and the number of days left in that season, as a BotNetMessage.
 * SerializeMessage writes the shared header (PacketType, SessionToken, SecurityToken, RequestID
 * and two zero UInt32 values) followed by the two payload values. DeserializeMessage reads that
 * same sequence back in the same order. Both constructors run InitRefTypes and then stamp
 * PacketType with cPacketType; the second constructor also sets SessionToken.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class PushSeasonDaysLeftMessage : BotNetMessage
    {
        /// <summary>
        /// Written as the first header value and used as this class's identity on the wire. It must
        /// stay different from every other message class's cPacketType.
        /// </summary>
        public const uint cPacketType = 174005990;

        public PushSeasonDaysLeftMessage()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public PushSeasonDaysLeftMessage(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        public UInt32 SeasonID { get; set; }
        public UInt32 DaysLeft { get; set; }

        public override byte[] SerializeMessage()
        {
            var data = ArrayManager.GetNewArray();
            int currentBytePointer = 0;
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, PacketType );
            ArrayManager.WriteUInt64( ref data, ref currentBytePointer, SessionToken );
            ArrayManager.WriteUInt64( ref data, ref currentBytePointer, SecurityToken );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, RequestID );
            // These two zeros pad the header. DeserializeMessage reads and discards them, so
            // SeasonID always follows the same six header values.
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, 0 );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, 0 );
            //User-defined data
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, SeasonID );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, DaysLeft );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // PacketType is taken from the data as read and is not checked against cPacketType.
            // The caller has to choose this class before handing it the bytes.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            SeasonID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            DaysLeft = ArrayManager.ReadUInt32( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			SeasonID = 0;
			DaysLeft = 0;
			// Both constructors call this, so an instance serializes UInt32.MaxValue as its
			// RequestID until a caller assigns another value.
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class PushSeasonDaysLeftMessage
} //end namespace NetworkProtocols
