using System;
using System.Net.Sockets;
using UnityEngine.Networking;



namespace NetworkProtocols
{
	// Sent by the server to force the client to Disconnect and then Reconnect. This is the beginning of a Server Reconnect Flow.
	// The client response to this push is to send ReadyToReconnectRequest
	public class ForceReconnectPush : BotNetMessage
	{
		/// <summary>
		/// Written as the first four bytes of the packet, so the sender and the receiver of this
		/// push must use the same value.
		/// </summary>
		public const uint cPacketType = 2176573297;
		
		//INITS
		public ForceReconnectPush()
		{
			InitRefTypes();

			PacketType = cPacketType;
		}
		
		
		/// <summary>
		/// Only the session token is taken here. RequestID keeps the value from InitRefTypes, and
		/// SecurityToken is not set by this constructor.
		/// </summary>
		public ForceReconnectPush( ulong sessionToken )
		{
			InitRefTypes();

			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		
		
		
		//MARKER: SERIALIZE
		public override byte[] SerializeMessage()
		{			
			// This push has the same 32-byte layout as the other messages in this protocol: type,
			// session, security, request ID and two zeroed reserved words.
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
		
		/// <summary>
		/// Reads mirror SerializeMessage field for field. Changing the order or the width of one
		/// read shifts every value after it.
		/// </summary>
		public override void DeserializeMessage(Byte[] data)
		{			
			int offset = 0; 
			PacketType = ArrayManager.ReadUInt32( data, ref offset );


			// BotNetMessage
			SessionToken = ArrayManager.ReadUInt64( data, ref offset );
			SecurityToken = ArrayManager.ReadUInt64( data, ref offset );
			RequestID = ArrayManager.ReadUInt32( data, ref offset );
			// The reserved words are consumed without being stored, so offset stays aligned with
			// the writer.
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 5
			ArrayManager.ReadUInt32( data, ref offset ); //reserved 6	
		}
		
		//deal with reference types that we need
		private void InitRefTypes()
		{
			// uint.MaxValue is the RequestID until it is assigned or read from a packet.
			RequestID = uint.MaxValue;
		}
	}
	
	
	// The response to a player ready to reconnect.
	// Usually sent after a client has received a disconnect/reconnect message and it has cleaned up its old session.
	public class ReadyToReconnectRequest : BotNetMessage
	{
		/// <summary>
		/// This type code is the only thing that tells this reply apart from the push, because the
		/// two layouts are identical.
		/// </summary>
		public const uint cPacketType = 3026339892;
		
		//INITS
		public ReadyToReconnectRequest()
		{
			InitRefTypes();

			PacketType = cPacketType;
		}
		
		
		public ReadyToReconnectRequest( ulong sessionToken )
		{
			InitRefTypes();

			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		
		
		
		
		//MARKER: SERIALIZE
		public override byte[] SerializeMessage()
		{			
			// The layout matches ForceReconnectPush byte for byte; only the first four bytes
			// differ.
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
