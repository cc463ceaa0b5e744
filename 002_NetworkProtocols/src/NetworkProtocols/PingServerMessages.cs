using System;
using System.Net.Sockets;
using UnityEngine.Networking;



namespace NetworkProtocols
{
	// Requests a response from the server
	public class ClientPingRequest : BotNetMessage
	{
		/// <summary>
		/// Written as the first four bytes of every packet of this message, so both ends must use
		/// the same value to recognise it.
		/// </summary>
		public const uint cPacketType = 3300795992;
		
		//INITS
		public ClientPingRequest()
		{
			InitRefTypes();

			PacketType = cPacketType;
		}
		
		
		public ClientPingRequest( ulong sessionToken )
		{
			InitRefTypes();

			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		
		
		
		//MARKER: SERIALIZE
		public override byte[] SerializeMessage()
		{			
			// The layout is fixed: 4 (type) + 8 (session) + 8 (security) + 4 (request ID) + 4 + 4
			// (reserved) = 32 bytes, so offset is 32 when the trim runs.
			byte[] returnArray = ArrayManager.GetNewArray();
			int offset = 0; //prep the buffer for packet writing
			
			//writing the packet type at the beginning of the buffer is required!
			ArrayManager.WriteUInt32(ref returnArray, ref offset, PacketType);

			// BotNetMessage
			ArrayManager.WriteUInt64(ref returnArray, ref offset, SessionToken);
			ArrayManager.WriteUInt64(ref returnArray, ref offset, SecurityToken);
			ArrayManager.WriteUInt32(ref returnArray, ref offset, RequestID);
			// The reserved slots are always written as zero, which keeps every packet of this
			// message at 32 bytes.
			ArrayManager.WriteUInt32(ref returnArray, ref offset, 0); //reserved 5
			ArrayManager.WriteUInt32(ref returnArray, ref offset, 0); //reserved 6
			
			//trim to actual size
			Array.Resize<byte>(ref returnArray, offset);
			return returnArray; //this is the packet that will be sent over the network now
		}
		
		/// <summary>
		/// Reads must follow the same order and widths as SerializeMessage. A field added or moved
		/// on one side has to be mirrored on the other, or every later value is read from the wrong
		/// offset.
		/// </summary>
		public override void DeserializeMessage(Byte[] data)
		{			
			int offset = 0; 
			PacketType = ArrayManager.ReadUInt32( data, ref offset );


			// BotNetMessage
			SessionToken = ArrayManager.ReadUInt64( data, ref offset );
			SecurityToken = ArrayManager.ReadUInt64( data, ref offset );
			RequestID = ArrayManager.ReadUInt32( data, ref offset );
			// These values are read and discarded only to move offset past the reserved fields.
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 5
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 6	
		}
		
		//deal with reference types that we need
		private void InitRefTypes()
		{
			// A new message carries uint.MaxValue as RequestID until a caller sets it or
			// DeserializeMessage overwrites it.
			RequestID = uint.MaxValue;
		}
	}
	
	
	// The response to a client ping request
	public class ClientPingResponse : BotNetMessage
	{
		/// <summary>
		/// This goes first in the packet and must match the value the other end expects for a ping
		/// reply.
		/// </summary>
		public const uint cPacketType = 998536513;
		
		//INITS
		public ClientPingResponse()
		{
			InitRefTypes();

			PacketType = cPacketType;
		}
		
		
		public ClientPingResponse( ulong sessionToken )
		{
			InitRefTypes();

			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		
		
		
		//MARKER: SERIALIZE
		public override byte[] SerializeMessage()
		{			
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
