/*
 * Defines the lobby, matchmaking and game-start messages, each a BotNetMessage subclass that
 * passes its own cPacketType constant to the base constructor. Every SerializeMessage follows one
 * path. It takes a buffer from ArrayManager.GetNewArray and lets WriteHeader fill the start. It
 * then appends each property with the matching ArrayManager writer while one index is advanced by
 * ref, and finally trims the buffer to that index with Array.Resize. DeserializeMessage mirrors
 * it: ReadHeader gives the offset after the header, and each reader consumes one field in the same
 * order. The bytes carry no field names, so a class's writer list and reader list must stay in
 * lockstep.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	// Lobby, matchmaking and game-start messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	public class DataPlayerStats
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class DataTeamStats
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class GameLobbyMember
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class GameMap
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class LobbyListEntry
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class MatchmakingBonusXPConfig
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class MatchmakingGamePlayer
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	/// <summary>
	/// A chat line said in the player's lobby.
	/// </summary>
	public class DataLobbyChat : BotNetMessage
	{
		/// <summary>
		/// Handed to the BotNetMessage constructor as this message's type; nothing else in the
		/// class reads it.
		/// </summary>
		public const UInt32 cPacketType = 3375915592;

		/// <summary>
		/// Strings start as string.Empty, so a message built and serialized without setting them
		/// writes empty strings rather than passing null to the writer.
		/// </summary>
		public DataLobbyChat() : base(cPacketType)
		{
			PlayerName = string.Empty;
			ChatLine = string.Empty;
		}

		public string PlayerName { get; set; }
		public string ChatLine { get; set; }
		/// <summary>
		/// Left unset, an enum property holds its zero value, and that is what gets written.
		/// </summary>
		public eLobbyChatTypes ChatType { get; set; }

		public override byte[] SerializeMessage()
		{
			// The buffer's starting length does not matter to the result, because the Array.Resize
			// below cuts it to the bytes actually written.
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			// WriteHeader must run first: it starts at index 0 and moves index past what it wrote,
			// which is where the first field goes.
			WriteHeader(ref data, ref index);
			ArrayManager.WriteString(ref data, ref index, PlayerName);
			ArrayManager.WriteString(ref data, ref index, ChatLine);
			ArrayManager.WriteeLobbyChatTypes(ref data, ref index, ChatType);
			// Trims the buffer to the written length. For example, if the last field ends at index
			// 57, the returned array holds exactly 57 bytes and none of the buffer's unused tail.
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			// ReadHeader returns the offset where the body begins; each read below moves it on, so
			// these reads must match the writes in SerializeMessage one for one.
			int index = ReadHeader(data);
			PlayerName = ArrayManager.ReadString(data, ref index);
			ChatLine = ArrayManager.ReadString(data, ref index);
			ChatType = ArrayManager.ReadeLobbyChatTypes(data, ref index);
		}
	}

	/// <summary>
	/// The state of the player's lobby, sent as it changes.
	/// </summary>
	public class DataLobbyDetail : BotNetMessage
	{
		public const UInt32 cPacketType = 2990657820;

		/// <summary>
		/// Both string properties start empty for the same reason as in DataLobbyChat: a fresh
		/// message never hands null to WriteString.
		/// </summary>
		public DataLobbyDetail() : base(cPacketType)
		{
			Name = string.Empty;
			GameMapHandle = string.Empty;
		}

		public UInt64 LobbyID { get; set; }
		public string Name { get; set; }
		public eLobbyState CurrentState { get; set; }
		public eGameType GameType { get; set; }
		public string GameMapHandle { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// The layout is UInt64, string, two enums, string. Moving any one line shifts every
			// later field, and the reader then decodes the wrong bytes.
			ArrayManager.WriteUInt64(ref data, ref index, LobbyID);
			ArrayManager.WriteString(ref data, ref index, Name);
			ArrayManager.WriteeLobbyState(ref data, ref index, CurrentState);
			ArrayManager.WriteeGameType(ref data, ref index, GameType);
			ArrayManager.WriteString(ref data, ref index, GameMapHandle);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			LobbyID = ArrayManager.ReadUInt64(data, ref index);
			Name = ArrayManager.ReadString(data, ref index);
			// The two enum reads must stay in this order. Swapping them would put the state in
			// GameType and the game type in CurrentState.
			CurrentState = ArrayManager.ReadeLobbyState(data, ref index);
			GameType = ArrayManager.ReadeGameType(data, ref index);
			GameMapHandle = ArrayManager.ReadString(data, ref index);
		}
	}

	/// <summary>
	/// An event in the player's lobby, such as leaving it or a crash of its game server.
	/// </summary>
	public class DataLobbyEvent : BotNetMessage
	{
		public const UInt32 cPacketType = 1963338851;

		public DataLobbyEvent() : base(cPacketType) { }

		public UInt64 LobbyID { get; set; }
		public eLobbyEventCodes EventCode { get; set; }
		/// <summary>
		/// A plain Int32 written after the event code. Nothing in this class ties its meaning to
		/// EventCode.
		/// </summary>
		public Int32 Value { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, LobbyID);
			ArrayManager.WriteeLobbyEventCodes(ref data, ref index, EventCode);
			ArrayManager.WriteInt32(ref data, ref index, Value);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			LobbyID = ArrayManager.ReadUInt64(data, ref index);
			EventCode = ArrayManager.ReadeLobbyEventCodes(data, ref index);
			Value = ArrayManager.ReadInt32(data, ref index);
		}
	}

	/// <summary>
	/// Carries only its packet type. It overrides neither SerializeMessage nor DeserializeMessage,
	/// so both come unchanged from BotNetMessage.
	/// </summary>
	public class DataLobbyList : BotNetMessage
	{
		public const UInt32 cPacketType = 3899484410;

		public DataLobbyList() : base(cPacketType) { }
	}

	/// <summary>
	/// Where the lobby's game runs: the game server's address and port, and the keys to join it.
	/// </summary>
	public class DataStartGame : BotNetMessage
	{
		public const UInt32 cPacketType = 394845444;

		public DataStartGame() : base(cPacketType)
		{
			// Only TargetAddress needs a start value; the Guid and UInt32 properties default to
			// Guid.Empty and 0.
			TargetAddress = string.Empty;
		}

		public Guid GameStateID { get; set; }
		public Guid PlayerJoinKey { get; set; }
		public string TargetAddress { get; set; }
		public UInt32 Port { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Two Guids are written back to back. Swapping these lines, or the matching reads,
			// would silently exchange GameStateID and PlayerJoinKey, since both have the same
			// type.
			ArrayManager.WriteGuid(ref data, ref index, GameStateID);
			ArrayManager.WriteGuid(ref data, ref index, PlayerJoinKey);
			// The address string comes before the port, so the reader must finish the string to
			// find where Port begins.
			ArrayManager.WriteString(ref data, ref index, TargetAddress);
			ArrayManager.WriteUInt32(ref data, ref index, Port);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			GameStateID = ArrayManager.ReadGuid(data, ref index);
			PlayerJoinKey = ArrayManager.ReadGuid(data, ref index);
			TargetAddress = ArrayManager.ReadString(data, ref index);
			Port = ArrayManager.ReadUInt32(data, ref index);
		}
	}

	/// <summary>
	/// Like DataLobbyList, it has no fields and inherits both serialization methods from
	/// BotNetMessage.
	/// </summary>
	public class GameMapList : BotNetMessage
	{
		public const UInt32 cPacketType = 1173273169;

		public GameMapList() : base(cPacketType) { }
	}

	/// <summary>
	/// The player's matchmaking state and wait times, sent while matchmaking.
	/// </summary>
	public class MatchmakingUserUpdate : BotNetMessage
	{
		public const UInt32 cPacketType = 1009527074;

		public MatchmakingUserUpdate() : base(cPacketType) { }

		public eMatchmakingState State { get; set; }
		public UInt32 AverageWaitTimeMS { get; set; }
		public UInt32 CurrentWaitTimeMS { get; set; }
		public eGameType GameType { get; set; }
		public eMatchmakingType MatchmakingType { get; set; }
		public Int32 PlayerCount { get; set; }
		public eApproximatePopulation Population { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Seven fields, mixing enums, UInt32 and Int32. The order here must be copied exactly
			// by DeserializeMessage below.
			ArrayManager.WriteeMatchmakingState(ref data, ref index, State);
			// The two UInt32 wait times sit next to each other, so reordering them would go
			// undetected: each would simply arrive in the other property.
			ArrayManager.WriteUInt32(ref data, ref index, AverageWaitTimeMS);
			ArrayManager.WriteUInt32(ref data, ref index, CurrentWaitTimeMS);
			ArrayManager.WriteeGameType(ref data, ref index, GameType);
			ArrayManager.WriteeMatchmakingType(ref data, ref index, MatchmakingType);
			ArrayManager.WriteInt32(ref data, ref index, PlayerCount);
			ArrayManager.WriteeApproximatePopulation(ref data, ref index, Population);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			State = ArrayManager.ReadeMatchmakingState(data, ref index);
			AverageWaitTimeMS = ArrayManager.ReadUInt32(data, ref index);
			CurrentWaitTimeMS = ArrayManager.ReadUInt32(data, ref index);
			GameType = ArrayManager.ReadeGameType(data, ref index);
			MatchmakingType = ArrayManager.ReadeMatchmakingType(data, ref index);
			PlayerCount = ArrayManager.ReadInt32(data, ref index);
			Population = ArrayManager.ReadeApproximatePopulation(data, ref index);
		}
	}

	/// <summary>
	/// Holds no fields; its serialization is BotNetMessage's own.
	/// </summary>
	public class PushLobbyJoined : BotNetMessage
	{
		public const UInt32 cPacketType = 2556482078;

		public PushLobbyJoined() : base(cPacketType) { }
	}

	/// <summary>
	/// A match was found; the player answers with RequestMatchmakingGameFoundSetReady or SetDeclined.
	/// </summary>
	public class PushMatchmakingGameFound : BotNetMessage
	{
		public const UInt32 cPacketType = 3851876137;

		public PushMatchmakingGameFound() : base(cPacketType)
		{
			// Players starts as an empty list, so a fresh message gives the list writer an empty
			// list instead of null.
			Players = new List<MatchmakingGamePlayer>();
		}

		public UInt64 MatchmakingGameID { get; set; }
		public List<MatchmakingGamePlayer> Players { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, MatchmakingGameID);
			// The whole list is written as one field after the game ID, with each
			// MatchmakingGamePlayer entry framed by ArrayManager.
			ArrayManager.WriteListMatchmakingGamePlayer(ref data, ref index, Players);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			MatchmakingGameID = ArrayManager.ReadUInt64(data, ref index);
			// Assigns the list returned by the reader, replacing the one made in the constructor
			// rather than filling it.
			Players = ArrayManager.ReadListMatchmakingGamePlayer(data, ref index);
		}
	}

	/// <summary>
	/// Every player of the found match is ready.
	/// </summary>
	public class PushMatchmakingGameFoundComplete : BotNetMessage
	{
		public const UInt32 cPacketType = 3623514798;

		public PushMatchmakingGameFoundComplete() : base(cPacketType) { }

		public UInt64 MatchmakingGameID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, MatchmakingGameID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			MatchmakingGameID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	/// <summary>
	/// A player of the found match declined it.
	/// </summary>
	public class PushMatchmakingGameFoundPlayerDeclined : BotNetMessage
	{
		public const UInt32 cPacketType = 2624349486;

		public PushMatchmakingGameFoundPlayerDeclined() : base(cPacketType) { }

		public UInt64 MatchmakingGameID { get; set; }
		public UInt64 AccountSUID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, MatchmakingGameID);
			// Game ID first, then account. Both are UInt64, so if the order of either side
			// changed, the reader would mix the two IDs with no error.
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			MatchmakingGameID = ArrayManager.ReadUInt64(data, ref index);
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	/// <summary>
	/// A player of the found match is ready.
	/// </summary>
	public class PushMatchmakingGameFoundPlayerReady : BotNetMessage
	{
		public const UInt32 cPacketType = 3976803159;

		public PushMatchmakingGameFoundPlayerReady() : base(cPacketType) { }

		public UInt64 MatchmakingGameID { get; set; }
		public UInt64 AccountSUID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Same two-UInt64 layout as PushMatchmakingGameFoundPlayerDeclined, game ID first; the
			// two classes differ on the wire only by packet type.
			ArrayManager.WriteUInt64(ref data, ref index, MatchmakingGameID);
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			MatchmakingGameID = ArrayManager.ReadUInt64(data, ref index);
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	/// <summary>
	/// No fields and no serialization overrides: the type alone is the request.
	/// </summary>
	public class RequestApplyLeaverPenalty : BotNetMessage
	{
		public const UInt32 cPacketType = 3715818711;

		public RequestApplyLeaverPenalty() : base(cPacketType) { }
	}

	public class RequestLobbyJoin : BotNetMessage
	{
		public const UInt32 cPacketType = 528372036;

		public RequestLobbyJoin() : base(cPacketType) { }
	}

	public class RequestLobbyLeave : BotNetMessage
	{
		public const UInt32 cPacketType = 4068564391;

		public RequestLobbyLeave() : base(cPacketType) { }

		public UInt64 LobbyID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// The only body field; the message is the header followed by one UInt64.
			ArrayManager.WriteUInt64(ref data, ref index, LobbyID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			LobbyID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class RequestLobbyMap : BotNetMessage
	{
		public const UInt32 cPacketType = 1411369296;

		public RequestLobbyMap() : base(cPacketType) { }
	}

	public class RequestLobbySelectDeck : BotNetMessage
	{
		public const UInt32 cPacketType = 4101520268;

		public RequestLobbySelectDeck() : base(cPacketType) { }
	}

	public class RequestLobbySelectReady : BotNetMessage
	{
		public const UInt32 cPacketType = 1956461478;

		public RequestLobbySelectReady() : base(cPacketType) { }
	}

	/// <summary>
	/// Sent by the creator of a solo lobby to start its game.
	/// </summary>
	public class RequestLobbyStartGame : BotNetMessage
	{
		public const UInt32 cPacketType = 1133738214;

		public RequestLobbyStartGame() : base(cPacketType) { }

		/// <summary>
		/// Chains to the parameterless constructor so the packet type is set before SessionToken,
		/// which is declared on BotNetMessage, is assigned.
		/// </summary>
		public RequestLobbyStartGame(UInt64 sessionToken) : this()
		{
			SessionToken = sessionToken;
		}

		public UInt64 LobbyID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// LobbyID is the one body field. SessionToken set by the constructor above is not
			// written here, so any use of it happens in BotNetMessage.
			ArrayManager.WriteUInt64(ref data, ref index, LobbyID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			LobbyID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	/// <summary>
	/// Field-free like the other bare requests; it relies entirely on BotNetMessage.
	/// </summary>
	public class RequestMapList : BotNetMessage
	{
		public const UInt32 cPacketType = 947528557;

		public RequestMapList() : base(cPacketType) { }
	}

	public class RequestMatchmakingGameFoundSetDeclined : BotNetMessage
	{
		public const UInt32 cPacketType = 2535039156;

		public RequestMatchmakingGameFoundSetDeclined() : base(cPacketType) { }

		public UInt64 MatchmakingGameID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Declining carries only the game ID, whereas SetReady also carries a deck name.
			ArrayManager.WriteUInt64(ref data, ref index, MatchmakingGameID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			MatchmakingGameID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	/// <summary>
	/// Accepts a found match with the deck to play it with.
	/// </summary>
	public class RequestMatchmakingGameFoundSetReady : BotNetMessage
	{
		public const UInt32 cPacketType = 1564432359;

		public RequestMatchmakingGameFoundSetReady() : base(cPacketType)
		{
			// DeckName starts empty, so a ready reply sent without choosing a deck writes an empty
			// string.
			DeckName = string.Empty;
		}

		public UInt64 MatchmakingGameID { get; set; }
		public string DeckName { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, MatchmakingGameID);
			// The string follows the fixed-size ID, so the reader takes the ID first and then the
			// string.
			ArrayManager.WriteString(ref data, ref index, DeckName);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			MatchmakingGameID = ArrayManager.ReadUInt64(data, ref index);
			DeckName = ArrayManager.ReadString(data, ref index);
		}
	}

	public class RequestSendLobbyChat : BotNetMessage
	{
		public const UInt32 cPacketType = 4072129988;

		public RequestSendLobbyChat() : base(cPacketType)
		{
			// Only ChatLine needs a start value; LobbyID, TeamOnly and ChatType default to 0,
			// false and the enum's zero value.
			ChatLine = string.Empty;
		}

		public UInt64 LobbyID { get; set; }
		public string ChatLine { get; set; }
		public bool TeamOnly { get; set; }
		public eLobbyChatTypes ChatType { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, LobbyID);
			ArrayManager.WriteString(ref data, ref index, ChatLine);
			// The Boolean sits between the string and the enum. The reader must take it in the
			// same place, or ChatType would be read from the wrong bytes.
			ArrayManager.WriteBoolean(ref data, ref index, TeamOnly);
			ArrayManager.WriteeLobbyChatTypes(ref data, ref index, ChatType);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			LobbyID = ArrayManager.ReadUInt64(data, ref index);
			ChatLine = ArrayManager.ReadString(data, ref index);
			TeamOnly = ArrayManager.ReadBoolean(data, ref index);
			ChatType = ArrayManager.ReadeLobbyChatTypes(data, ref index);
		}
	}

	/// <summary>
	/// The one answer to every lobby request.
	/// </summary>
	public class ResponseLobbyRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 349583411;

		public ResponseLobbyRequest() : base(cPacketType) { }

		/// <summary>
		/// Every lobby request is answered with this one type, so the caller tells requests apart
		/// by LobbyID and Result, not by the message type.
		/// </summary>
		public UInt64 LobbyID { get; set; }
		public eLobbyRequestResult Result { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, LobbyID);
			// The result enum is written after the lobby ID and is read back in the same order.
			ArrayManager.WriteeLobbyRequestResult(ref data, ref index, Result);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			LobbyID = ArrayManager.ReadUInt64(data, ref index);
			Result = ArrayManager.ReadeLobbyRequestResult(data, ref index);
		}
	}
}
