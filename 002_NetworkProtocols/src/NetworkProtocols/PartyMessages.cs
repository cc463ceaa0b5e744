/*
 * Declares the party messages. Every message class derives from BotNetMessage and hands its own
 * fixed packet-type number to the base constructor, so an instance made with the parameterless
 * constructor already carries the number that identifies it. The numbers are public constants,
 * which lets code compare an incoming type against a class without building an instance.
 * NetworkPartyMember is the one headerless entry class here; it has a
 * SerializeMessage/DeserializeMessage pair instead of a packet type.
 */
using System;

namespace NetworkProtocols
{
	// Party messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	public class NetworkPartyMember
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	/// <summary>
	/// Every message below has the same shape: a const type number and a constructor that forwards
	/// it. Only the number differs from class to class.
	/// </summary>
	public class NewLeaderSelected : BotNetMessage
	{
		/// <summary>
		/// Because this is a const, its value is copied into each assembly that references it when
		/// that assembly is compiled. Changing a number therefore means rebuilding every user of
		/// it, not just this one.
		/// </summary>
		public const UInt32 cPacketType = 3452175722;

		/// <summary>
		/// Reads the constant rather than repeating the literal, so the class and its number cannot
		/// drift apart.
		/// </summary>
		public NewLeaderSelected() : base(cPacketType) { }
	}

	public class PartyClosed : BotNetMessage
	{
		public const UInt32 cPacketType = 269093686;

		public PartyClosed() : base(cPacketType) { }
	}

	public class PlayerJoinedParty : BotNetMessage
	{
		public const UInt32 cPacketType = 2633880644;

		public PlayerJoinedParty() : base(cPacketType) { }
	}

	public class PlayerLeftParty : BotNetMessage
	{
		public const UInt32 cPacketType = 282448013;

		public PlayerLeftParty() : base(cPacketType) { }
	}

	public class PushPartyMemberUpdate : BotNetMessage
	{
		public const UInt32 cPacketType = 2558117204;

		public PushPartyMemberUpdate() : base(cPacketType) { }
	}

	public class PushPlayerKickedFromParty : BotNetMessage
	{
		public const UInt32 cPacketType = 4274991488;

		public PushPlayerKickedFromParty() : base(cPacketType) { }
	}

	/// <summary>
	/// The invite request and response messages are distinct classes with distinct numbers. They
	/// are paired by name only, and nothing in these classes links one to the other.
	/// </summary>
	public class RecipientRequestInviteToParty : BotNetMessage
	{
		public const UInt32 cPacketType = 3426490374;

		public RecipientRequestInviteToParty() : base(cPacketType) { }
	}

	public class RecipientResponseInviteToParty : BotNetMessage
	{
		public const UInt32 cPacketType = 3405142812;

		public RecipientResponseInviteToParty() : base(cPacketType) { }
	}

	public class RequestKickPlayerFromParty : BotNetMessage
	{
		public const UInt32 cPacketType = 3477894252;

		public RequestKickPlayerFromParty() : base(cPacketType) { }
	}

	public class RequestPartyChatID : BotNetMessage
	{
		public const UInt32 cPacketType = 1957759188;

		public RequestPartyChatID() : base(cPacketType) { }
	}

	public class ResponseKickPlayerFromParty : BotNetMessage
	{
		public const UInt32 cPacketType = 4252966287;

		public ResponseKickPlayerFromParty() : base(cPacketType) { }
	}

	public class ResponsePartyChatID : BotNetMessage
	{
		public const UInt32 cPacketType = 2490562218;

		public ResponsePartyChatID() : base(cPacketType) { }
	}

	public class ResponsePartyStatus : BotNetMessage
	{
		public const UInt32 cPacketType = 4193931842;

		public ResponsePartyStatus() : base(cPacketType) { }
	}

	public class ResponseServerAckInviteToParty : BotNetMessage
	{
		public const UInt32 cPacketType = 3442345621;

		public ResponseServerAckInviteToParty() : base(cPacketType) { }
	}

	public class ResponseServerInviteToParty : BotNetMessage
	{
		public const UInt32 cPacketType = 1044700862;

		public ResponseServerInviteToParty() : base(cPacketType) { }
	}

	public class ServerAckInviteToParty : BotNetMessage
	{
		public const UInt32 cPacketType = 182542086;

		public ServerAckInviteToParty() : base(cPacketType) { }
	}

	public class ServerAckLeaveParty : BotNetMessage
	{
		public const UInt32 cPacketType = 4177834193;

		public ServerAckLeaveParty() : base(cPacketType) { }
	}

	public class ServerAckPromoteNewLeader : BotNetMessage
	{
		public const UInt32 cPacketType = 4112255981;

		public ServerAckPromoteNewLeader() : base(cPacketType) { }
	}

	public class ServerInviteToParty : BotNetMessage
	{
		public const UInt32 cPacketType = 938897425;

		public ServerInviteToParty() : base(cPacketType) { }
	}

	public class ServerLeaveParty : BotNetMessage
	{
		public const UInt32 cPacketType = 2901968593;

		public ServerLeaveParty() : base(cPacketType) { }
	}

	public class ServerPromoteNewLeader : BotNetMessage
	{
		public const UInt32 cPacketType = 2109342607;

		public ServerPromoteNewLeader() : base(cPacketType) { }
	}
}
