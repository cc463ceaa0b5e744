/*
 * Returns a leaderboard operation result and a list of guild leaderboard rows. After the six-value
 * BotNetMessage header, it writes Status through ArrayManager's enum helper and then the whole
 * list through a list helper specific to GuildLeaderboardEntryForNetwork. DeserializeMessage reads
 * both back in that order and replaces Entries with the list that ArrayManager returns.
 * Constructors start Status at Error and Entries as a new empty list, then set PacketType to
 * cPacketType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkProtocols {
    public class ResponseGuildLeaderboardEntries : BotNetMessage
    {
        public const uint cPacketType = 257250806;

        public ResponseGuildLeaderboardEntries()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseGuildLeaderboardEntries(
			UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }
		
        public eLeaderboardOperationResult Status { get; set; }
        /// <summary>
        /// A list with a public setter. A caller can replace it, and DeserializeMessage assigns a
        /// new list from ArrayManager rather than filling the existing one.
        /// </summary>
        public List<GuildLeaderboardEntryForNetwork> Entries { get; set; }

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
            ArrayManager.WriteeLeaderboardOperationResult( ref data, ref currentBytePointer, Status );
            // The list encoding, including how the entry count is stored, belongs to ArrayManager.
            // This class only passes Entries along.
            ArrayManager.WriteListGuildLeaderboardEntryForNetwork( ref data, ref currentBytePointer, Entries );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        public override void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            // PacketType is read without validation against cPacketType. The two padding values
            // are discarded before the payload.
            PacketType = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            SessionToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            SecurityToken = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            RequestID = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            ArrayManager.ReadUInt32( data, ref currentBytePointer ); //This is a data alignment serialization helper
            //User-defined data
            Status = ArrayManager.ReadeLeaderboardOperationResult( data, ref currentBytePointer );
            Entries = ArrayManager.ReadListGuildLeaderboardEntryForNetwork( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			// The default status is Error, not success. A response sent without setting Status
			// therefore reports Error.
			Status = eLeaderboardOperationResult.Error;
			// Starts as an empty list, so a response built without entries serializes an empty
			// list rather than passing null to the writer.
			Entries = new List<GuildLeaderboardEntryForNetwork>();
			RequestID = 4294967295; //RequestIDs initialize to "UInt32 MaxValue"
        }
    } //end of class ResponseGuildLeaderboardEntries
} //end namespace NetworkProtocols
