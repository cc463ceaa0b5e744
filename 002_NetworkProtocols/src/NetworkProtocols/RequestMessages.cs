using System;
using System.Net.Sockets;
using UnityEngine.Networking;



namespace NetworkProtocols
{
	// The request for player stats (PlayerStatsPush)
	public class RequestPlayerStats : BotNetMessage
	{
		/// <summary>
		/// Written as the first four bytes of the packet and must match the value the receiving end
		/// uses for this request.
		/// </summary>
		public const uint cPacketType = 2580637859;
		
		//INITS
		public RequestPlayerStats()
		{
			InitRefTypes();

			PacketType = cPacketType;
		}
		
		
		public RequestPlayerStats( ulong sessionToken )
		{
			InitRefTypes();

			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		
		
		
		//MARKER: SERIALIZE
		public override byte[] SerializeMessage()
		{			
			// Total size: 4 + 8 + 8 + 4 + 4 + 4 = 32 bytes. The request carries no stats-specific
			// fields, only the common header.
			byte[] returnArray = ArrayManager.GetNewArray();
			int offset = 0; //prep the buffer for packet writing
			
			//writing the packet type at the beginning of the buffer is required!
			ArrayManager.WriteUInt32(ref returnArray, ref offset, PacketType);

			// BotNetMessage
			ArrayManager.WriteUInt64(ref returnArray, ref offset, SessionToken);
			ArrayManager.WriteUInt64(ref returnArray, ref offset, SecurityToken);
			ArrayManager.WriteUInt32(ref returnArray, ref offset, RequestID);
			// Zeros are always written here so that the packet length and the reader's offsets
			// stay fixed.
			ArrayManager.WriteUInt32(ref returnArray, ref offset, 0); //reserved 5
			ArrayManager.WriteUInt32(ref returnArray, ref offset, 0); //reserved 6
			
			//trim to actual size
			Array.Resize<byte>(ref returnArray, offset);
			return returnArray; //this is the packet that will be sent over the network now
		}
		
		/// <summary>
		/// This reads back exactly what SerializeMessage wrote, in the same order. Both methods
		/// have to change together.
		/// </summary>
		public override void DeserializeMessage(Byte[] data)
		{			
			int offset = 0; 
			PacketType = ArrayManager.ReadUInt32( data, ref offset );


			// BotNetMessage
			SessionToken = ArrayManager.ReadUInt64( data, ref offset );
			SecurityToken = ArrayManager.ReadUInt64( data, ref offset );
			RequestID = ArrayManager.ReadUInt32( data, ref offset );
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 5
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 6	
		}
		
		//deal with reference types that we need
		private void InitRefTypes()
		{
			// RequestID starts at uint.MaxValue until a caller assigns it.
			RequestID = uint.MaxValue;
		}
	}
	
	
	// The request for player decks (PlayerDecksPush)
	public class RequestPlayerDecks : BotNetMessage
	{
		/// <summary>
		/// This is the only value separating this request from RequestPlayerStats, because their
		/// layouts are identical.
		/// </summary>
		public const uint cPacketType = 1835714875;
		
		//INITS
		public RequestPlayerDecks()
		{
			InitRefTypes();

			PacketType = cPacketType;
		}
		
		
		public RequestPlayerDecks( ulong sessionToken )
		{
			InitRefTypes();

			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		
		
		
		//MARKER: SERIALIZE
		public override byte[] SerializeMessage()
		{			
			// Same 32-byte header-only layout as RequestPlayerStats.
			byte[] returnArray = ArrayManager.GetNewArray();
			int offset = 0; //prep the buffer for packet writing
			
			//writing the packet type at the beginning of the buffer is required!
			ArrayManager.WriteUInt32(ref returnArray, ref offset, PacketType);

			// BotNetMessage
			ArrayManager.WriteUInt64(ref returnArray, ref offset, SessionToken);
			ArrayManager.WriteUInt64(ref returnArray, ref offset, SecurityToken);
			ArrayManager.WriteUInt32(ref returnArray, ref offset, RequestID);
			ArrayManager.WriteUInt32(ref returnArray, ref offset, 0); //reserved 5
			ArrayManager.WriteUInt32(ref returnArray, ref offset, 0); //reserved 6
			
			//trim to actual size
			Array.Resize<byte>(ref returnArray, offset);
			return returnArray; //this is the packet that will be sent over the network now
		}
		
		public override void DeserializeMessage(Byte[] data)
		{			
			int offset = 0; 
			PacketType = ArrayManager.ReadUInt32( data, ref offset );


			// BotNetMessage
			SessionToken = ArrayManager.ReadUInt64( data, ref offset );
			SecurityToken = ArrayManager.ReadUInt64( data, ref offset );
			RequestID = ArrayManager.ReadUInt32( data, ref offset );
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 5
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 6	
		}
		
		//deal with reference types that we need
		private void InitRefTypes()
		{
			RequestID = uint.MaxValue;
		}
	}
}
