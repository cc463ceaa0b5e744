/*
 * Declares the account login, registration and confirmation-code messages, each a BotNetMessage
 * subclass that only hands its cPacketType constant to the base constructor. None declares
 * properties or overrides SerializeMessage or DeserializeMessage, so each serializes exactly as
 * BotNetMessage does and differs from the others only in its type value.
 */
using System;

namespace NetworkProtocols
{
	// Account login, registration and confirmation-code messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	public class RegexPattern
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class AuthLoginUserRequest : BotNetMessage
	{
		/// <summary>
		/// The constant is this class's message type, passed to the base constructor below.
		/// </summary>
		public const UInt32 cPacketType = 4120177164;

		public AuthLoginUserRequest() : base(cPacketType) { }
	}

	public class AuthLoginUserResponse : BotNetMessage
	{
		public const UInt32 cPacketType = 1471400544;

		public AuthLoginUserResponse() : base(cPacketType) { }
	}

	/// <summary>
	/// Request and response classes are separate types with separate constants; nothing in this
	/// code links a request to its response.
	/// </summary>
	public class PS4LoginUserRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 197131932;

		public PS4LoginUserRequest() : base(cPacketType) { }
	}

	public class PS4LoginUserResponse : BotNetMessage
	{
		public const UInt32 cPacketType = 2806149680;

		public PS4LoginUserResponse() : base(cPacketType) { }
	}

	/// <summary>
	/// Like the rest of this file, it has no body fields, so constructing it is all that is needed
	/// before sending it.
	/// </summary>
	public class RequestResendConfirmationCode : BotNetMessage
	{
		public const UInt32 cPacketType = 1010552243;

		public RequestResendConfirmationCode() : base(cPacketType) { }
	}

	public class RequestSubmitConfirmationCode : BotNetMessage
	{
		public const UInt32 cPacketType = 445162848;

		public RequestSubmitConfirmationCode() : base(cPacketType) { }
	}

	public class RequestSubmitSteamConfirmationCode : BotNetMessage
	{
		public const UInt32 cPacketType = 3183014289;

		public RequestSubmitSteamConfirmationCode() : base(cPacketType) { }
	}

	public class RequestValidateAccountForSteam : BotNetMessage
	{
		public const UInt32 cPacketType = 2357170998;

		public RequestValidateAccountForSteam() : base(cPacketType) { }
	}

	public class ResponseResendConfirmationCode : BotNetMessage
	{
		public const UInt32 cPacketType = 2624590464;

		public ResponseResendConfirmationCode() : base(cPacketType) { }
	}

	/// <summary>
	/// Only the type value tells this request apart from UserLoginRequest and the other login
	/// requests.
	/// </summary>
	public class SteamLoginRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 1796795828;

		public SteamLoginRequest() : base(cPacketType) { }
	}

	public class SteamLoginResponse : BotNetMessage
	{
		public const UInt32 cPacketType = 2459401689;

		public SteamLoginResponse() : base(cPacketType) { }
	}

	public class UserLoginRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 47558132;

		public UserLoginRequest() : base(cPacketType) { }
	}

	public class UserLoginResponse : BotNetMessage
	{
		public const UInt32 cPacketType = 3827495177;

		public UserLoginResponse() : base(cPacketType) { }
	}

	/// <summary>
	/// Registration uses its own request and response pair, built the same field-free way as the
	/// login messages.
	/// </summary>
	public class UserRegisterRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 2803163958;

		public UserRegisterRequest() : base(cPacketType) { }
	}

	public class UserRegisterResponse : BotNetMessage
	{
		public const UInt32 cPacketType = 2448266203;

		public UserRegisterResponse() : base(cPacketType) { }
	}
}
