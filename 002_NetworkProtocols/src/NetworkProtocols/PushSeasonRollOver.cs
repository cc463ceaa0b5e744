/*
 * Reports a season change: the old season's ID and score, the new season's ID, the peak score, the
 * champion rank, when the new season ends, and whether rewards apply. It follows the same
 * BotNetMessage layout as the other messages here: six header values, then the seven payload
 * fields in declaration order. SerializeMessage and DeserializeMessage must walk that order
 * identically, because positions depend only on sequence. The constructors reset every payload
 * field through InitRefTypes before setting PacketType.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class PushSeasonRollOver : BotNetMessage
    {
        public const uint cPacketType = 1283037105;

        public PushSeasonRollOver()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public PushSeasonRollOver(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        public UInt32 OldSeasonID { get; set; }
        public UInt32 OldScore { get; set; }
        public UInt32 NewSeasonID { get; set; }
        public UInt32 PeakScore { get; set; }
        public UInt32 ChampionRank { get; set; }
        /// <summary>
        /// Written and read with ArrayManager's DateTime helpers. The default, new
        /// System.DateTime(), is DateTime.MinValue, so an unset end date goes out as that value
        /// rather than as an empty field.
        /// </summary>
        public System.DateTime NewSeasonEndOn { get; set; }
        public bool EligibleForRewards { get; set; }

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
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, OldSeasonID );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, OldScore );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, NewSeasonID );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, PeakScore );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, ChampionRank );
            ArrayManager.WriteDateTime( ref data, ref currentBytePointer, NewSeasonEndOn );
            // The Boolean is the last payload value, so the trimmed array ends right after it.
            ArrayManager.WriteBoolean( ref data, ref currentBytePointer, EligibleForRewards );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // PacketType is overwritten from the data without comparison to cPacketType. The two
            // discarded reads below must stay, or OldSeasonID would be read from the padding.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            OldSeasonID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            OldScore = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            NewSeasonID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            PeakScore = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ChampionRank = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            NewSeasonEndOn = ArrayManager.ReadDateTime( data, ref currentBytePointer );
            // Reading stops here. Any bytes after the Boolean are ignored.
            EligibleForRewards = ArrayManager.ReadBoolean( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			OldSeasonID = 0;
			OldScore = 0;
			NewSeasonID = 0;
			PeakScore = 0;
			ChampionRank = 0;
			// Equals DateTime.MinValue, matching what a default DateTime field would hold.
			NewSeasonEndOn = new System.DateTime();
			EligibleForRewards = false;
			// Keeps RequestID at UInt32.MaxValue until a caller assigns one, as in the other
			// message classes.
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class PushSeasonRollOver
} //end namespace NetworkProtocols
