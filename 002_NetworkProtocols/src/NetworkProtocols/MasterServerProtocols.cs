/*
 * Builds and parses binary messages for friendly games and guild donations, along with two payload
 * classes, FriendlyGameData and FriendlyGameInfo, which have no packet header. Each BotNetMessage
 * subclass stamps its own cPacketType in its constructors. Serialization writes a shared header,
 * then the class's own fields, into an ArrayManager buffer and trims the buffer to the bytes used.
 * Deserialization reads the same fields in the same order from offset zero. A single int cursor,
 * passed by ref through every read or write call, carries the position from one field to the next,
 * so the write order and the read order of each class must match exactly.
 */
using System;
using System.Collections.Generic;
namespace NetworkProtocols
{
	/// <summary>
	/// A headerless payload: it writes only its seven fields, with no packet type or tokens. Guest
	/// deck name is written before guest social name here, while FriendlyGameInfo uses the opposite
	/// order, so the two layouts cannot be swapped for each other.
	/// </summary>
	public class FriendlyGameData
	{
		public ulong HostSUID { get; set; }
		public string HostSocialName { get; set; }
		public string HostDeckName { get; set; }
		public ulong GuildID { get; set; }
		public ulong GuestSUID { get; set; }
		public string GuestDeckName { get; set; }
		public string GuestSocialName { get; set; }

		/// <summary>
		/// Running InitRefTypes here means a new instance has empty strings rather than null, so
		/// SerializeMessage never passes null to WriteString unless a caller assigns null later.
		/// </summary>
		public FriendlyGameData()
		{
			InitRefTypes();
		}

		public byte[] SerializeMessage()
		{
			// The buffer goes to every write by ref, so a write call is able to replace it with a
			// different array; always use the variable after the writes, never an earlier copy of
			// it.
			byte[] retBuffer = ArrayManager.GetNewArray();
			// The cursor starts at zero, and each Write call moves it past the bytes it stored.
			// After the last write it equals the total length of the message.
			int index = 0;
			ArrayManager.WriteUInt64(ref retBuffer, ref index, HostSUID);
			ArrayManager.WriteString(ref retBuffer, ref index, HostSocialName);
			ArrayManager.WriteString(ref retBuffer, ref index, HostDeckName);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, GuildID);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, GuestSUID);
			ArrayManager.WriteString(ref retBuffer, ref index, GuestDeckName);
			ArrayManager.WriteString(ref retBuffer, ref index, GuestSocialName);
			// Trims the work buffer to the bytes actually written. For example, if the writes
			// leave index at 45, the returned array is exactly 45 bytes long, and no unused
			// capacity is sent.
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public void DeserializeMessage(byte[] data)
		{
			// Reading starts at offset zero, so data must begin with this payload's first field.
			// The reads follow the write order above field for field, and any bytes after the last
			// field are ignored.
			int index = 0;
			HostSUID = ArrayManager.ReadUInt64(data, ref index);
			HostSocialName = ArrayManager.ReadString(data, ref index);
			HostDeckName = ArrayManager.ReadString(data, ref index);
			GuildID = ArrayManager.ReadUInt64(data, ref index);
			GuestSUID = ArrayManager.ReadUInt64(data, ref index);
			GuestDeckName = ArrayManager.ReadString(data, ref index);
			GuestSocialName = ArrayManager.ReadString(data, ref index);
		}

		/// <summary>
		/// Sets every field to a neutral value, zero for the ids and string.Empty for the texts, so
		/// a fresh instance serializes without null strings.
		/// </summary>
		private void InitRefTypes()
		{
			HostSUID = 0ul;
			HostSocialName = string.Empty;
			HostDeckName = string.Empty;
			GuildID = 0ul;
			GuestSUID = 0ul;
			GuestDeckName = string.Empty;
			GuestSocialName = string.Empty;
		}
	}

	/// <summary>
	/// Carries the guest's social name and an eFriendlyGameOperationStatus after the common header.
	/// Status is the only field here with a typed status enum, and it starts as Failure instead of
	/// None.
	/// </summary>
	public class ResponseHostFriendlyGame : BotNetMessage
	{
		/// <summary>
		/// The packet type is stamped into the message by the constructors and written first on the
		/// wire. DeserializeMessage reads this slot back but never compares it with this constant.
		/// </summary>
		public const uint cPacketType = 1001301196u;

		public string GuestSocialName { get; set; }
		public eFriendlyGameOperationStatus Status { get; set; }

		/// <summary>
		/// InitRefTypes runs before PacketType is set, and it also sets RequestID, so every
		/// constructor ends with the same defaults.
		/// </summary>
		public ResponseHostFriendlyGame()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		/// <summary>
		/// Identical to the parameterless constructor, except that it also records the session
		/// token written in the header. SecurityToken is not set by either constructor.
		/// </summary>
		public ResponseHostFriendlyGame(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			// The common header has six fields in a fixed order: packet type, session token,
			// security token, request id and two uint32 slots. Every BotNetMessage in this file
			// writes them the same way, so a change here must be made in every class and in every
			// deserializer.
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			// The two uint32 slots are always written as zero. They hold a place in the layout and
			// carry no data.
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteString(ref retBuffer, ref index, GuestSocialName);
			ArrayManager.WriteeFriendlyGameOperationStatus(ref retBuffer, ref index, Status);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			// PacketType is replaced with whatever value the buffer holds. A buffer from another
			// message type is parsed without complaint, and its fields are read as this layout.
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			// These two reads throw away the placeholder slots. They still have to run, because
			// skipping them would leave the cursor eight bytes or more short, and every later
			// field would be read from the wrong offset.
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			GuestSocialName = ArrayManager.ReadString(data, ref index);
			Status = ArrayManager.ReadeFriendlyGameOperationStatus(data, ref index);
		}

		private void InitRefTypes()
		{
			GuestSocialName = string.Empty;
			// Failure is the default, so a response whose Status is never set reads as a failure
			// rather than as success.
			Status = eFriendlyGameOperationStatus.Failure;
			// RequestID defaults to uint.MaxValue rather than zero. Every InitRefTypes in this
			// file does the same, so a message that was never tied to a request carries that
			// marker value.
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Asks to cancel the friendly game identified by DocID. HostSUID, GuildID and GuestSUID follow
	/// it after the header.
	/// </summary>
	public class RequestCancelFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 723806280u;

		public Guid DocID { get; set; }
		public ulong HostSUID { get; set; }
		public ulong GuildID { get; set; }
		public ulong GuestSUID { get; set; }

		public RequestCancelFriendlyGame()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public RequestCancelFriendlyGame(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			// The Guid comes right after the header, and the three ulong ids follow in the order
			// host, guild, guest. DeserializeMessage must keep the same sequence.
			ArrayManager.WriteGuid(ref retBuffer, ref index, DocID);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, HostSUID);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, GuildID);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, GuestSUID);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			DocID = ArrayManager.ReadGuid(data, ref index);
			HostSUID = ArrayManager.ReadUInt64(data, ref index);
			GuildID = ArrayManager.ReadUInt64(data, ref index);
			GuestSUID = ArrayManager.ReadUInt64(data, ref index);
		}

		private void InitRefTypes()
		{
			// The ids start at default values, so a cancel request sent without setting them
			// carries the default Guid and zero ids.
			DocID = default(Guid);
			HostSUID = 0ul;
			GuildID = 0ul;
			GuestSUID = 0ul;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// The reply to a cancel request: DocID is echoed back with an eGuildOperationStatus, which
	/// starts as None.
	/// </summary>
	public class ResponseCancelFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 3223414884u;

		public Guid DocID { get; set; }
		public eGuildOperationStatus Status { get; set; }

		public ResponseCancelFriendlyGame()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public ResponseCancelFriendlyGame(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			// The layout after the header is Guid then status, the same as
			// ResponseAcceptFriendlyGame; only the packet type tells the two apart.
			ArrayManager.WriteGuid(ref retBuffer, ref index, DocID);
			ArrayManager.WriteeGuildOperationStatus(ref retBuffer, ref index, Status);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			DocID = ArrayManager.ReadGuid(data, ref index);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
		}

		private void InitRefTypes()
		{
			DocID = default(Guid);
			Status = eGuildOperationStatus.None;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Sent when a guest accepts the friendly game named by DocID. The guest's id and deck name
	/// follow the Guid.
	/// </summary>
	public class RequestAcceptFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 3714654737u;

		public Guid DocID { get; set; }
		public ulong GuestSUID { get; set; }
		public string GuestDeckName { get; set; }

		public RequestAcceptFriendlyGame()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public RequestAcceptFriendlyGame(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteGuid(ref retBuffer, ref index, DocID);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, GuestSUID);
			// GuestDeckName is the last field, so its string encoding sets the end of the message
			// and the final Resize length.
			ArrayManager.WriteString(ref retBuffer, ref index, GuestDeckName);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			DocID = ArrayManager.ReadGuid(data, ref index);
			GuestSUID = ArrayManager.ReadUInt64(data, ref index);
			GuestDeckName = ArrayManager.ReadString(data, ref index);
		}

		private void InitRefTypes()
		{
			DocID = default(Guid);
			GuestSUID = 0ul;
			GuestDeckName = string.Empty;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Has the same fields, defaults and layout as ResponseCancelFriendlyGame. Only cPacketType
	/// differs, so anyone dispatching on the header must compare the packet type to tell them
	/// apart.
	/// </summary>
	public class ResponseAcceptFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 913056317u;

		public Guid DocID { get; set; }
		public eGuildOperationStatus Status { get; set; }

		public ResponseAcceptFriendlyGame()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public ResponseAcceptFriendlyGame(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteGuid(ref retBuffer, ref index, DocID);
			ArrayManager.WriteeGuildOperationStatus(ref retBuffer, ref index, Status);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			DocID = ArrayManager.ReadGuid(data, ref index);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
		}

		private void InitRefTypes()
		{
			DocID = default(Guid);
			Status = eGuildOperationStatus.None;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Asks for friendly games by a single PlayerSUID, which is the only field after the header.
	/// </summary>
	public class RequestGetFriendlyGames : BotNetMessage
	{
		public const uint cPacketType = 1620404627u;

		public ulong PlayerSUID { get; set; }

		public RequestGetFriendlyGames()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public RequestGetFriendlyGames(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, PlayerSUID);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			// This is the final read, so the cursor ends eight bytes or more past the header,
			// depending on how ArrayManager encodes a ulong.
			PlayerSUID = ArrayManager.ReadUInt64(data, ref index);
		}

		private void InitRefTypes()
		{
			PlayerSUID = 0ul;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// A headerless record of a friendly game with ten fields. PushFriendlyGameRequestUpdate and
	/// ResponseGetFriendlyGames embed it through ArrayManager's FriendlyGameInfo helpers, not
	/// through these methods directly.
	/// </summary>
	public class FriendlyGameInfo
	{
		public Guid DocID { get; set; }
		public ulong HostSUID { get; set; }
		public string HostSocialName { get; set; }
		public string HostDeckName { get; set; }
		public ulong GuildID { get; set; }
		public ulong GuestSUID { get; set; }
		public string GuestSocialName { get; set; }
		public string GuestDeckName { get; set; }
		public DateTime CreatedOnUTC { get; set; }
		public DateTime ExpiresOnUTC { get; set; }

		public FriendlyGameInfo()
		{
			InitRefTypes();
		}

		public byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			// DocID leads, followed by the host block, the guild id and the guest block. The guest
			// social name comes before the guest deck name here, the reverse of FriendlyGameData.
			ArrayManager.WriteGuid(ref retBuffer, ref index, DocID);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, HostSUID);
			ArrayManager.WriteString(ref retBuffer, ref index, HostSocialName);
			ArrayManager.WriteString(ref retBuffer, ref index, HostDeckName);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, GuildID);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, GuestSUID);
			ArrayManager.WriteString(ref retBuffer, ref index, GuestSocialName);
			ArrayManager.WriteString(ref retBuffer, ref index, GuestDeckName);
			// The two timestamps are the last fields, with creation first and expiry second. A
			// reader built from FriendlyGameData would fail on these extra fields.
			ArrayManager.WriteDateTime(ref retBuffer, ref index, CreatedOnUTC);
			ArrayManager.WriteDateTime(ref retBuffer, ref index, ExpiresOnUTC);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public void DeserializeMessage(byte[] data)
		{
			int index = 0;
			DocID = ArrayManager.ReadGuid(data, ref index);
			HostSUID = ArrayManager.ReadUInt64(data, ref index);
			HostSocialName = ArrayManager.ReadString(data, ref index);
			HostDeckName = ArrayManager.ReadString(data, ref index);
			GuildID = ArrayManager.ReadUInt64(data, ref index);
			GuestSUID = ArrayManager.ReadUInt64(data, ref index);
			GuestSocialName = ArrayManager.ReadString(data, ref index);
			GuestDeckName = ArrayManager.ReadString(data, ref index);
			CreatedOnUTC = ArrayManager.ReadDateTime(data, ref index);
			// The reads mirror SerializeMessage exactly. Adding a field means adding it at the
			// same position in both methods and in InitRefTypes.
			ExpiresOnUTC = ArrayManager.ReadDateTime(data, ref index);
		}

		private void InitRefTypes()
		{
			DocID = default(Guid);
			HostSUID = 0ul;
			HostSocialName = string.Empty;
			HostDeckName = string.Empty;
			GuildID = 0ul;
			GuestSUID = 0ul;
			GuestSocialName = string.Empty;
			GuestDeckName = string.Empty;
			// The timestamps default to default(DateTime), the minimum DateTime value, so an unset
			// record still serializes.
			CreatedOnUTC = default(DateTime);
			ExpiresOnUTC = default(DateTime);
		}
	}

	/// <summary>
	/// Pushes a single friendly game along with an eFriendlyGameRequestStatus. The game record is
	/// embedded after the status.
	/// </summary>
	public class PushFriendlyGameRequestUpdate : BotNetMessage
	{
		public const uint cPacketType = 2842932791u;

		public eFriendlyGameRequestStatus Status { get; set; }
		public FriendlyGameInfo FriendlyGame { get; set; }

		public PushFriendlyGameRequestUpdate()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public PushFriendlyGameRequestUpdate(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteeFriendlyGameRequestStatus(ref retBuffer, ref index, Status);
			// The nested record is written in place, on the same buffer and cursor, through
			// ArrayManager. Its length comes from that helper and not from this class.
			ArrayManager.WriteFriendlyGameInfo(ref retBuffer, ref index, FriendlyGame);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			Status = ArrayManager.ReadeFriendlyGameRequestStatus(data, ref index);
			// ReadFriendlyGameInfo replaces the instance created in InitRefTypes with whatever the
			// helper returns.
			FriendlyGame = ArrayManager.ReadFriendlyGameInfo(data, ref index);
		}

		private void InitRefTypes()
		{
			Status = eFriendlyGameRequestStatus.None;
			// Allocating an empty FriendlyGameInfo means FriendlyGame is not null after
			// construction, so SerializeMessage can run before a caller assigns it.
			FriendlyGame = new FriendlyGameInfo();
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Returns a list of friendly games with an eGuildOperationStatus. The status is written before
	/// the list.
	/// </summary>
	public class ResponseGetFriendlyGames : BotNetMessage
	{
		public const uint cPacketType = 2371456348u;

		public eGuildOperationStatus Status { get; set; }
		public List<FriendlyGameInfo> FriendlyGames { get; set; }

		public ResponseGetFriendlyGames()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public ResponseGetFriendlyGames(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteeGuildOperationStatus(ref retBuffer, ref index, Status);
			// The whole list goes through a single ArrayManager helper. Its count and element
			// encoding belong to that helper, and ReadListFriendlyGameInfo must mirror it.
			ArrayManager.WriteListFriendlyGameInfo(ref retBuffer, ref index, FriendlyGames);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
			FriendlyGames = ArrayManager.ReadListFriendlyGameInfo(data, ref index);
		}

		private void InitRefTypes()
		{
			Status = eGuildOperationStatus.None;
			// Starts as an empty list, not null, so a response with no games serializes an empty
			// collection. DeserializeMessage assigns a different list object from the reader.
			FriendlyGames = new List<FriendlyGameInfo>();
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Asks for a guild donation of a single item. The signed int32 ItemID is the only field after
	/// the header.
	/// </summary>
	public class RequestCreateGuildDonation : BotNetMessage
	{
		public const uint cPacketType = 1732027157u;

		public int ItemID { get; set; }

		public RequestCreateGuildDonation()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public RequestCreateGuildDonation(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			// ItemID is written as a signed 32-bit value, so negative ids survive a round trip
			// unchanged.
			ArrayManager.WriteInt32(ref retBuffer, ref index, ItemID);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ItemID = ArrayManager.ReadInt32(data, ref index);
		}

		private void InitRefTypes()
		{
			ItemID = 0;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Reply to a donation request that carries only a status after the header. It has no id of the
	/// created donation.
	/// </summary>
	public class ResponseCreateGuildDonation : BotNetMessage
	{
		public const uint cPacketType = 1427098358u;

		public eGuildOperationStatus Status { get; set; }

		public ResponseCreateGuildDonation()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public ResponseCreateGuildDonation(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			// Status is the last field, so the length of this message is the header plus whatever
			// WriteeGuildOperationStatus stores.
			ArrayManager.WriteeGuildOperationStatus(ref retBuffer, ref index, Status);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
		}

		private void InitRefTypes()
		{
			Status = eGuildOperationStatus.None;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Pushes one DonationRequest along with a ShouldDelete flag. The flag follows the embedded
	/// donation.
	/// </summary>
	public class PushGuildDonationUpdate : BotNetMessage
	{
		public const uint cPacketType = 2343162324u;

		public DonationRequest UpdatedDonation { get; set; }
		public bool ShouldDelete { get; set; }


		public PushGuildDonationUpdate()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public PushGuildDonationUpdate(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			// The donation record is written inline by an ArrayManager helper on the shared
			// cursor, so its encoded size sets where the bool lands.
			ArrayManager.WriteDonationRequest(ref retBuffer, ref index, UpdatedDonation);
			ArrayManager.WriteBoolean(ref retBuffer, ref index, ShouldDelete);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			UpdatedDonation = ArrayManager.ReadDonationRequest(data, ref index);
			ShouldDelete = ArrayManager.ReadBoolean(data, ref index);
		}

		private void InitRefTypes()
		{
			// A new DonationRequest means UpdatedDonation is not null after construction.
			// ShouldDelete starts false.
			UpdatedDonation = new DonationRequest();
			ShouldDelete = false;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Contributes an amount of one item to the donation named by DonationID. The fields after the
	/// header are ulong, int32 and ushort, in that order.
	/// </summary>
	public class RequestContributeToDonation : BotNetMessage
	{
		public const uint cPacketType = 354767222u;

		public ulong DonationID { get; set; }
		public int ItemDonated { get; set; }
		/// <summary>
		/// Being a ushort, the amount can only range from 0 to 65535 per message.
		/// </summary>
		public ushort AmountDonated { get; set; }

		public RequestContributeToDonation()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public RequestContributeToDonation(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, DonationID);
			ArrayManager.WriteInt32(ref retBuffer, ref index, ItemDonated);
			// AmountDonated is written as a 16-bit value, so the reader must use ReadUInt16 at
			// this position, as DeserializeMessage does.
			ArrayManager.WriteUInt16(ref retBuffer, ref index, AmountDonated);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			DonationID = ArrayManager.ReadUInt64(data, ref index);
			ItemDonated = ArrayManager.ReadInt32(data, ref index);
			AmountDonated = ArrayManager.ReadUInt16(data, ref index);
		}

		private void InitRefTypes()
		{
			// All three contribution fields start at zero, so an unfilled request asks for a zero
			// amount of item zero on donation zero.
			DonationID = 0ul;
			ItemDonated = 0;
			AmountDonated = 0;
			RequestID = uint.MaxValue;
		}
	}

	/// <summary>
	/// Reply to a contribution that carries only an eGuildOperationStatus after the header. It has
	/// the same layout as ResponseCreateGuildDonation but a different packet type.
	/// </summary>
	public class ResponseContributeToDonation : BotNetMessage
	{
		public const uint cPacketType = 739561949u;

		public eGuildOperationStatus Status { get; set; }

		public ResponseContributeToDonation()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}

		public ResponseContributeToDonation(ulong sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage()
		{
			byte[] retBuffer = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt32(ref retBuffer, ref index, PacketType);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref retBuffer, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, RequestID);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteUInt32(ref retBuffer, ref index, 0u);
			ArrayManager.WriteeGuildOperationStatus(ref retBuffer, ref index, Status);
			Array.Resize<byte>(ref retBuffer, index);
			return retBuffer;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index);
			// Status is read last and sets the end of the parsed data. The two placeholder reads
			// above must stay in place for this offset to be correct.
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
		}

		/// <summary>
		/// Status starts as None and RequestID as uint.MaxValue, the same defaults as the other
		/// guild responses in this file.
		/// </summary>
		private void InitRefTypes()
		{
			Status = eGuildOperationStatus.None;
			RequestID = uint.MaxValue;
		}
	}
}
