/*
 * Declares the store, Steam transaction and server configuration messages. Seven headerless entry
 * classes carry no packet type and expose only SerializeMessage and DeserializeMessage. Each
 * message class derives from BotNetMessage and forwards its public constant type number to the
 * base constructor, so an instance built with no arguments already holds its type. Initiating and
 * finalizing a Steam transaction are separate request types, and each has its own response type.
 */
using System;

namespace NetworkProtocols
{
	// Store, Steam transaction and server configuration messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	public class ContentBox
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class ContentDefinition
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class ContentTemplate
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class PacketHeroLevelReward
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class StoreDataOffer
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class StoreDataSaleItem
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class TrapTier
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	/// <summary>
	/// This is a Push message with no Request counterpart here. Only its number sets it apart from
	/// the others.
	/// </summary>
	public class PushLimitedTimeOffers : BotNetMessage
	{
		/// <summary>
		/// Because this is a const, the number is copied into referencing assemblies at compile
		/// time. Changing it means rebuilding them as well.
		/// </summary>
		public const UInt32 cPacketType = 357701359;

		/// <summary>
		/// Passing the constant to the base is what stamps each new instance with this type.
		/// </summary>
		public PushLimitedTimeOffers() : base(cPacketType) { }
	}

	/// <summary>
	/// Finalize and initiate are matched with ResponseFinalizeSteamTransaction and
	/// ResponseInitiateSteamTransaction by name only. Each of the four has its own number.
	/// </summary>
	public class RequestFinalizeSteamTransaction : BotNetMessage
	{
		public const UInt32 cPacketType = 4238955084;

		public RequestFinalizeSteamTransaction() : base(cPacketType) { }
	}

	public class RequestInitiateSteamTransaction : BotNetMessage
	{
		public const UInt32 cPacketType = 4045256113;

		public RequestInitiateSteamTransaction() : base(cPacketType) { }
	}

	public class RequestReconcileSteamDLC : BotNetMessage
	{
		public const UInt32 cPacketType = 3222202674;

		public RequestReconcileSteamDLC() : base(cPacketType) { }
	}

	public class RequestSceneContent : BotNetMessage
	{
		public const UInt32 cPacketType = 1035154563;

		public RequestSceneContent() : base(cPacketType) { }
	}

	public class RequestStoreData : BotNetMessage
	{
		public const UInt32 cPacketType = 257278965;

		public RequestStoreData() : base(cPacketType) { }
	}

	/// <summary>
	/// The virtual currency request has no ResponseVirtualCurrencyTransaction here.
	/// ResponseStoreTransaction and StoreTransactionComplete are separate types with their own
	/// numbers.
	/// </summary>
	public class RequestVirtualCurrencyTransaction : BotNetMessage
	{
		public const UInt32 cPacketType = 141406647;

		public RequestVirtualCurrencyTransaction() : base(cPacketType) { }
	}

	/// <summary>
	/// ResponseDashboardConfigs, ResponseLevelCurve and ResponseHeroLevelRewards appear without
	/// Request types in this file.
	/// </summary>
	public class ResponseDashboardConfigs : BotNetMessage
	{
		public const UInt32 cPacketType = 759795849;

		public ResponseDashboardConfigs() : base(cPacketType) { }
	}

	public class ResponseFinalizeSteamTransaction : BotNetMessage
	{
		public const UInt32 cPacketType = 514742386;

		public ResponseFinalizeSteamTransaction() : base(cPacketType) { }
	}

	public class ResponseHeroLevelRewards : BotNetMessage
	{
		public const UInt32 cPacketType = 2260294134;

		public ResponseHeroLevelRewards() : base(cPacketType) { }
	}

	public class ResponseInitiateSteamTransaction : BotNetMessage
	{
		public const UInt32 cPacketType = 320520079;

		public ResponseInitiateSteamTransaction() : base(cPacketType) { }
	}

	public class ResponseLevelCurve : BotNetMessage
	{
		public const UInt32 cPacketType = 3554474019;

		public ResponseLevelCurve() : base(cPacketType) { }
	}

	public class ResponseSceneContent : BotNetMessage
	{
		public const UInt32 cPacketType = 2330897222;

		public ResponseSceneContent() : base(cPacketType) { }
	}

	public class ResponseStoreData : BotNetMessage
	{
		public const UInt32 cPacketType = 1962576938;

		public ResponseStoreData() : base(cPacketType) { }
	}

	public class ResponseStoreTransaction : BotNetMessage
	{
		public const UInt32 cPacketType = 261889549;

		public ResponseStoreTransaction() : base(cPacketType) { }
	}

	public class StoreTransactionComplete : BotNetMessage
	{
		public const UInt32 cPacketType = 3084580504;

		public StoreTransactionComplete() : base(cPacketType) { }
	}
}
