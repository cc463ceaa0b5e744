/*
 * Holds one guild's leaderboard row (ID, Name, Tag, Score and Rank) and converts it to and from a
 * byte array through ArrayManager. Unlike the BotNetMessage classes, it writes no packet header,
 * so its bytes begin directly with ID. ResponseGuildLeaderboardEntries carries a list of these
 * entries.
 */
using System;
using UnityEngine;

namespace NetworkProtocols {
    public class GuildLeaderboardEntryForNetwork
    {
        public GuildLeaderboardEntryForNetwork()
        {
            InitRefTypes();
        }
		
        public UInt64 ID { get; set; }
        public string Name { get; set; }
        public string Tag { get; set; }
        public UInt32 Score { get; set; }
        public UInt32 Rank { get; set; }

        /// <summary>
        /// Writes the five fields in a fixed order, then shrinks the buffer with Array.Resize to
        /// the final write position, so the returned array holds only what was written.
        /// </summary>
        public byte[] SerializeMessage()
        {
            var data = ArrayManager.GetNewArray();
            int currentBytePointer = 0;
            ArrayManager.WriteUInt64( ref data, ref currentBytePointer, ID );
            ArrayManager.WriteString( ref data, ref currentBytePointer, Name );
            ArrayManager.WriteString( ref data, ref currentBytePointer, Tag );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, Score );
            ArrayManager.WriteUInt32( ref data, ref currentBytePointer, Rank );
            Array.Resize(ref data, currentBytePointer);
            return data;
        }
        
        /// <summary>
        /// Reads the fields in exactly the order SerializeMessage wrote them. The bytes carry no
        /// field markers, so any added or reordered field has to change both methods together.
        /// </summary>
        public void DeserializeMessage( byte[] data )
        {
            int currentBytePointer = 0;
            ID = ArrayManager.ReadUInt64( data, ref currentBytePointer );
            Name = ArrayManager.ReadString( data, ref currentBytePointer );
            Tag = ArrayManager.ReadString( data, ref currentBytePointer );
            Score = ArrayManager.ReadUInt32( data, ref currentBytePointer );
            Rank = ArrayManager.ReadUInt32( data, ref currentBytePointer );
        }

        private void InitRefTypes()
        {
			ID = 0;
			// Name and Tag start as empty strings, not null, so a freshly built entry never holds
			// a null string.
			Name = string.Empty;
			Tag = string.Empty;
			Score = 0;
			Rank = 0;
        }
    } //end of class GuildLeaderboardEntryForNetwork
} //end namespace NetworkProtocols
