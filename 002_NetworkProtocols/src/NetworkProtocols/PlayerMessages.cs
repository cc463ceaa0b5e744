/*
 * Declares the player stats, deck and tutorial messages. Six headerless entry classes come first;
 * they carry no packet type and expose only SerializeMessage and DeserializeMessage. Each message
 * class after them derives from BotNetMessage and passes a public constant type number to the base
 * constructor, so every parameterless instance is already stamped with its type. Request and
 * Response classes are paired by name only: each side has its own number and nothing here links
 * them.
 */
using System;

namespace NetworkProtocols
{
	// Player stats, deck and tutorial messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	public class DeckEntry
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class InventoryEntry
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class PacketTutorialProgress
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class PlayerHeroStats
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	/// <summary>
	/// Despite the Request prefix, this is an entry class and not a BotNetMessage. It has no
	/// cPacketType and no base constructor call.
	/// </summary>
	public class RequestPlayerPostDeckUpdateDetail
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	/// <summary>
	/// This is also an entry class with no packet type, whatever its Response prefix suggests.
	/// </summary>
	public class ResponsePlayerDeckDetailEntry
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class RequestAddTutorialProgress : BotNetMessage
	{
		/// <summary>
		/// Each cPacketType is a const, so its value is compiled into every referencing assembly.
		/// Changing it requires rebuilding those assemblies too.
		/// </summary>
		public const UInt32 cPacketType = 3184606052;

		/// <summary>
		/// Forwards the constant, so constructing the message is all it takes to set its type.
		/// </summary>
		public RequestAddTutorialProgress() : base(cPacketType) { }
	}

	public class RequestPlayerAddDeck : BotNetMessage
	{
		public const UInt32 cPacketType = 3235719861;

		public RequestPlayerAddDeck() : base(cPacketType) { }
	}

	public class RequestPlayerChangeDeckMeta : BotNetMessage
	{
		public const UInt32 cPacketType = 1900803170;

		public RequestPlayerChangeDeckMeta() : base(cPacketType) { }
	}

	public class RequestPlayerDeckDetail : BotNetMessage
	{
		public const UInt32 cPacketType = 2606440563;

		public RequestPlayerDeckDetail() : base(cPacketType) { }
	}

	public class RequestPlayerDeleteDeck : BotNetMessage
	{
		public const UInt32 cPacketType = 2241291131;

		public RequestPlayerDeleteDeck() : base(cPacketType) { }
	}

	public class RequestPlayerPostDeckUpdate : BotNetMessage
	{
		public const UInt32 cPacketType = 2772066866;

		public RequestPlayerPostDeckUpdate() : base(cPacketType) { }
	}

	public class RequestRemoveNewInventoryFlag : BotNetMessage
	{
		public const UInt32 cPacketType = 2491272374;

		public RequestRemoveNewInventoryFlag() : base(cPacketType) { }
	}

	/// <summary>
	/// Tutorial analytics reporting has a request type but no matching response type in this file.
	/// </summary>
	public class RequestReportTutorialProgressAnalytics : BotNetMessage
	{
		public const UInt32 cPacketType = 2077932908;

		public RequestReportTutorialProgressAnalytics() : base(cPacketType) { }
	}

	public class RequestResetTutorial : BotNetMessage
	{
		public const UInt32 cPacketType = 715169555;

		public RequestResetTutorial() : base(cPacketType) { }
	}

	public class ResponseAddTutorialProgress : BotNetMessage
	{
		public const UInt32 cPacketType = 2413974151;

		public ResponseAddTutorialProgress() : base(cPacketType) { }
	}

	public class ResponsePlayerAddDeck : BotNetMessage
	{
		public const UInt32 cPacketType = 727990549;

		public ResponsePlayerAddDeck() : base(cPacketType) { }
	}

	public class ResponsePlayerChangeDeckMeta : BotNetMessage
	{
		public const UInt32 cPacketType = 1215984841;

		public ResponsePlayerChangeDeckMeta() : base(cPacketType) { }
	}

	public class ResponsePlayerDeckDetail : BotNetMessage
	{
		public const UInt32 cPacketType = 1989657788;

		public ResponsePlayerDeckDetail() : base(cPacketType) { }
	}

	/// <summary>
	/// ResponsePlayerDecks has no Request counterpart in this file. Like the rest, it differs from
	/// its neighbours only in its number.
	/// </summary>
	public class ResponsePlayerDecks : BotNetMessage
	{
		public const UInt32 cPacketType = 2376677189;

		public ResponsePlayerDecks() : base(cPacketType) { }
	}

	public class ResponsePlayerDeleteDeck : BotNetMessage
	{
		public const UInt32 cPacketType = 1750828980;

		public ResponsePlayerDeleteDeck() : base(cPacketType) { }
	}

	public class ResponsePlayerPostDeckUpdate : BotNetMessage
	{
		public const UInt32 cPacketType = 2618024601;

		public ResponsePlayerPostDeckUpdate() : base(cPacketType) { }
	}

	public class ResponsePlayerStats : BotNetMessage
	{
		public const UInt32 cPacketType = 2031261405;

		public ResponsePlayerStats() : base(cPacketType) { }
	}

	public class ResponseResetTutorial : BotNetMessage
	{
		public const UInt32 cPacketType = 3239703731;

		public ResponseResetTutorial() : base(cPacketType) { }
	}
}
