/*
 * Defines the friend-list wire messages and the FriendItem entry they carry. Every message class
 * hands its type constant to the BotNetMessage base constructor. Those with fields override
 * SerializeMessage to write the header and then each field through ArrayManager into one buffer,
 * trimmed to the bytes written. They override DeserializeMessage to take the post-header offset
 * from ReadHeader and read the fields back in the identical order. FriendItem has no header and
 * starts at offset zero, so it is nested inside messages such as PushFriendUpdate or
 * ResponseGetFriends. Reader and writer share only the running index, so the two field orders are
 * the whole contract.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	// Friend list messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	/// <summary>
	/// One friend of the player's friend list.
	/// </summary>
	public class FriendItem
	{
		/// <summary>
		/// Defaulting the three strings to empty keeps a newly made item from passing null strings
		/// to WriteString when it is serialized before every property is set.
		/// </summary>
		public FriendItem()
		{
			PlayerName = string.Empty;
			GuildTag = string.Empty;
			GuildName = string.Empty;
		}

		public UInt64 AccountSUID { get; set; }
		public string PlayerName { get; set; }
		public UInt64 FacebookID { get; set; }
		public UInt64 SteamID { get; set; }
		public string GuildTag { get; set; }
		public string GuildName { get; set; }
		public Int32 AvatarDBID { get; set; }
		public Int32 RankedScore { get; set; }
		public Int32 Level { get; set; }
		public ePlayerPresence Presence { get; set; }
		public DateTime LastLogout { get; set; }
		public bool FriendlyGamesBlocked { get; set; }
		public bool IsFacebookAutoAddFriend { get; set; }
		public bool IsSteamAutoAddFriend { get; set; }

		/// <summary>
		/// Writes the fields with no header, starting at offset zero, in exactly the order
		/// DeserializeMessage reads them; inserting, removing or reordering a call here without the
		/// matching change there shifts every later field.
		/// </summary>
		public byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			ArrayManager.WriteString(ref data, ref index, PlayerName);
			ArrayManager.WriteUInt64(ref data, ref index, FacebookID);
			ArrayManager.WriteUInt64(ref data, ref index, SteamID);
			ArrayManager.WriteString(ref data, ref index, GuildTag);
			ArrayManager.WriteString(ref data, ref index, GuildName);
			ArrayManager.WriteInt32(ref data, ref index, AvatarDBID);
			ArrayManager.WriteInt32(ref data, ref index, RankedScore);
			ArrayManager.WriteInt32(ref data, ref index, Level);
			// Presence and the later LastLogout go through type-specific ArrayManager writers, so
			// their encoding is decided there and not in this class.
			ArrayManager.WriteePlayerPresence(ref data, ref index, Presence);
			ArrayManager.WriteDateTime(ref data, ref index, LastLogout);
			ArrayManager.WriteBoolean(ref data, ref index, FriendlyGamesBlocked);
			ArrayManager.WriteBoolean(ref data, ref index, IsFacebookAutoAddFriend);
			ArrayManager.WriteBoolean(ref data, ref index, IsSteamAutoAddFriend);
			// Array.Resize copies the written prefix into an array of length index; for example,
			// if the last boolean ends at offset 70, the result is 70 bytes, dropping the unused
			// tail of the buffer from GetNewArray.
			Array.Resize(ref data, index);
			return data;
		}

		/// <summary>
		/// Expects data to begin at the item's first byte, since index starts at zero; passing a
		/// whole message buffer here would read the header bytes as AccountSUID.
		/// </summary>
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
			PlayerName = ArrayManager.ReadString(data, ref index);
			FacebookID = ArrayManager.ReadUInt64(data, ref index);
			SteamID = ArrayManager.ReadUInt64(data, ref index);
			GuildTag = ArrayManager.ReadString(data, ref index);
			GuildName = ArrayManager.ReadString(data, ref index);
			AvatarDBID = ArrayManager.ReadInt32(data, ref index);
			RankedScore = ArrayManager.ReadInt32(data, ref index);
			Level = ArrayManager.ReadInt32(data, ref index);
			Presence = ArrayManager.ReadePlayerPresence(data, ref index);
			LastLogout = ArrayManager.ReadDateTime(data, ref index);
			FriendlyGamesBlocked = ArrayManager.ReadBoolean(data, ref index);
			IsFacebookAutoAddFriend = ArrayManager.ReadBoolean(data, ref index);
			IsSteamAutoAddFriend = ArrayManager.ReadBoolean(data, ref index);
		}
	}

	/// <summary>
	/// Carries one account ID and its presence after the header.
	/// </summary>
	public class FriendPresenceChanged : BotNetMessage
	{
		public const UInt32 cPacketType = 140578634;

		public FriendPresenceChanged() : base(cPacketType) { }

		public UInt64 AccountSUID { get; set; }
		public ePlayerPresence Presence { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			// The header goes first so that ReadHeader on the receiving side can return the offset
			// where AccountSUID begins.
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			ArrayManager.WriteePlayerPresence(ref data, ref index, Presence);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			// ReadHeader both consumes the header and yields the offset of the first field, so
			// index is never set to zero here as it is in FriendItem.
			int index = ReadHeader(data);
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
			Presence = ArrayManager.ReadePlayerPresence(data, ref index);
		}
	}

	/// <summary>
	/// The friend removed the player from their list.
	/// </summary>
	public class FriendRemoved : BotNetMessage
	{
		public const UInt32 cPacketType = 3934755070;

		public FriendRemoved() : base(cPacketType) { }

		/// <summary>
		/// The only field; the message is the header plus this one account ID.
		/// </summary>
		public UInt64 FriendAccountSUID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, FriendAccountSUID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			FriendAccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class FriendRequestAccepted : BotNetMessage
	{
		public const UInt32 cPacketType = 2710198925;

		public FriendRequestAccepted() : base(cPacketType) { }
	}

	/// <summary>
	/// Another player asked to become the player's friend.
	/// </summary>
	public class FriendRequestReceived : BotNetMessage
	{
		public const UInt32 cPacketType = 519804164;

		/// <summary>
		/// Strings start empty so a message that is built but only partly filled still serializes
		/// without nulls.
		/// </summary>
		public FriendRequestReceived() : base(cPacketType)
		{
			OriginatorName = string.Empty;
			GuildTag = string.Empty;
			GuildName = string.Empty;
		}

		public UInt64 OriginatorAccountSUID { get; set; }
		public string OriginatorName { get; set; }
		public Int32 Level { get; set; }
		public string GuildTag { get; set; }
		public string GuildName { get; set; }
		public Int32 AvatarDBID { get; set; }
		public Int32 RankedScore { get; set; }

		/// <summary>
		/// Level sits between the two strings OriginatorName and GuildTag, so the reader must take
		/// it at that same position; any slip in order misaligns every field after it.
		/// </summary>
		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, OriginatorAccountSUID);
			ArrayManager.WriteString(ref data, ref index, OriginatorName);
			ArrayManager.WriteInt32(ref data, ref index, Level);
			ArrayManager.WriteString(ref data, ref index, GuildTag);
			ArrayManager.WriteString(ref data, ref index, GuildName);
			ArrayManager.WriteInt32(ref data, ref index, AvatarDBID);
			ArrayManager.WriteInt32(ref data, ref index, RankedScore);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			OriginatorAccountSUID = ArrayManager.ReadUInt64(data, ref index);
			OriginatorName = ArrayManager.ReadString(data, ref index);
			Level = ArrayManager.ReadInt32(data, ref index);
			GuildTag = ArrayManager.ReadString(data, ref index);
			GuildName = ArrayManager.ReadString(data, ref index);
			AvatarDBID = ArrayManager.ReadInt32(data, ref index);
			RankedScore = ArrayManager.ReadInt32(data, ref index);
		}
	}

	/// <summary>
	/// A friend's entry changed, or a new friend was added.
	/// </summary>
	public class PushFriendUpdate : BotNetMessage
	{
		public const UInt32 cPacketType = 84025690;

		/// <summary>
		/// Starting with an empty FriendItem means SerializeMessage always has an object to pass to
		/// WriteFriendItem, even if the caller never assigns one.
		/// </summary>
		public PushFriendUpdate() : base(cPacketType)
		{
			UpdatedFriendItem = new FriendItem();
		}

		public FriendItem UpdatedFriendItem { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// The whole entry follows the header as one nested value; nothing else is written
			// after it, so the message ends where the item ends.
			ArrayManager.WriteFriendItem(ref data, ref index, UpdatedFriendItem);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			// Assigns the item read at the post-header offset, replacing the reference the
			// constructor created.
			UpdatedFriendItem = ArrayManager.ReadFriendItem(data, ref index);
		}
	}

	public class RequestAcceptFriendRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 2162058774;

		public RequestAcceptFriendRequest() : base(cPacketType) { }

		public UInt64 AccountSUID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class RequestCreateFriendRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 929024488;

		public RequestCreateFriendRequest() : base(cPacketType) { }
	}

	public class RequestCreateFriendRequestByName : BotNetMessage
	{
		public const UInt32 cPacketType = 1956477434;

		/// <summary>
		/// PlayerName starts empty, so serializing before it is set passes an empty string, never
		/// null.
		/// </summary>
		public RequestCreateFriendRequestByName() : base(cPacketType)
		{
			PlayerName = string.Empty;
		}

		public string PlayerName { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteString(ref data, ref index, PlayerName);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			PlayerName = ArrayManager.ReadString(data, ref index);
		}
	}

	public class RequestDenyFriendRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 491869017;

		public RequestDenyFriendRequest() : base(cPacketType) { }

		/// <summary>
		/// Same layout as RequestAcceptFriendRequest, a header and then one account ID; the two
		/// classes differ only in the type constant passed to the base.
		/// </summary>
		public UInt64 AccountSUID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class RequestGetFriendRequests : BotNetMessage
	{
		public const UInt32 cPacketType = 2538380145;

		public RequestGetFriendRequests() : base(cPacketType) { }
	}

	/// <summary>
	/// Asks for a player's profile by account or, with no account, by name.
	/// </summary>
	public class RequestGetPlayerProfile : BotNetMessage
	{
		public const UInt32 cPacketType = 1710476665;

		public RequestGetPlayerProfile() : base(cPacketType)
		{
			TargetPlayerName = string.Empty;
		}

		public UInt64 TargetAccountSUID { get; set; }
		public string TargetPlayerName { get; set; }

		/// <summary>
		/// Both the account ID and the name are always written, whichever one the receiver uses, so
		/// the layout is fixed: header, UInt64, string.
		/// </summary>
		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, TargetAccountSUID);
			ArrayManager.WriteString(ref data, ref index, TargetPlayerName);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			TargetAccountSUID = ArrayManager.ReadUInt64(data, ref index);
			TargetPlayerName = ArrayManager.ReadString(data, ref index);
		}
	}

	public class ResponseAcceptFriendRequest : BotNetMessage
	{
		public const UInt32 cPacketType = 3001880565;

		public ResponseAcceptFriendRequest() : base(cPacketType)
		{
			// Status defaults to Failure, so a response serialized without an explicit status
			// reports failure.
			Status = eFriendRequestActionStatus.Failure;
		}

		public eFriendRequestActionStatus Status { get; set; }
		public UInt64 AccountSUID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Status goes before AccountSUID; ResponseDeleteFriend uses the same
			// status-then-account order with a different status type.
			ArrayManager.WriteeFriendRequestActionStatus(ref data, ref index, Status);
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Status = ArrayManager.ReadeFriendRequestActionStatus(data, ref index);
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class ResponseCreateFriendRequestByName : BotNetMessage
	{
		public const UInt32 cPacketType = 3038667611;

		public ResponseCreateFriendRequestByName() : base(cPacketType)
		{
			PlayerName = string.Empty;
			// As with the other responses in this file, the status starts at its failure member
			// until the sender sets it.
			Status = eCreateFriendRequestStatus.CreateFriendRequestStatus_Failure;
		}

		public string PlayerName { get; set; }
		public eCreateFriendRequestStatus Status { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteString(ref data, ref index, PlayerName);
			ArrayManager.WriteeCreateFriendRequestStatus(ref data, ref index, Status);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			PlayerName = ArrayManager.ReadString(data, ref index);
			Status = ArrayManager.ReadeCreateFriendRequestStatus(data, ref index);
		}
	}

	public class ResponseDeleteFriend : BotNetMessage
	{
		public const UInt32 cPacketType = 1116757033;

		public ResponseDeleteFriend() : base(cPacketType)
		{
			Status = eDeleteFriendStatus.DeleteFriendStatus_Failure;
		}

		public eDeleteFriendStatus Status { get; set; }
		public UInt64 AccountSUID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteeDeleteFriendStatus(ref data, ref index, Status);
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Status = ArrayManager.ReadeDeleteFriendStatus(data, ref index);
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	/// <summary>
	/// The player's open friend requests, blocking settings and friend limit.
	/// </summary>
	public class ResponseGetFriendRequests : BotNetMessage
	{
		public const UInt32 cPacketType = 2625276084;

		public ResponseGetFriendRequests() : base(cPacketType)
		{
			// An empty list rather than null lets a response with no requests be passed to
			// WriteListFriendRequestItem without a null.
			FriendRequests = new List<FriendRequestItem>();
		}

		public List<FriendRequestItem> FriendRequests { get; set; }
		public bool IsBlockingNewRequests { get; set; }
		public bool IsBlockingFriendlyGames { get; set; }
		public Int32 FriendLimit { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// The list is written first and its length varies with the entry count, so the two
			// flags and FriendLimit land at an offset known only after the reader has consumed the
			// list.
			ArrayManager.WriteListFriendRequestItem(ref data, ref index, FriendRequests);
			ArrayManager.WriteBoolean(ref data, ref index, IsBlockingNewRequests);
			ArrayManager.WriteBoolean(ref data, ref index, IsBlockingFriendlyGames);
			ArrayManager.WriteInt32(ref data, ref index, FriendLimit);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			// Must run before the boolean reads, because the index it leaves behind is where
			// IsBlockingNewRequests starts.
			FriendRequests = ArrayManager.ReadListFriendRequestItem(data, ref index);
			IsBlockingNewRequests = ArrayManager.ReadBoolean(data, ref index);
			IsBlockingFriendlyGames = ArrayManager.ReadBoolean(data, ref index);
			FriendLimit = ArrayManager.ReadInt32(data, ref index);
		}
	}

	public class ResponseGetFriends : BotNetMessage
	{
		public const UInt32 cPacketType = 3974413295;

		public ResponseGetFriends() : base(cPacketType)
		{
			// Friends starts empty so a response with no friends still has a list to write.
			Friends = new List<FriendItem>();
		}

		public List<FriendItem> Friends { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// The list is the only field, so the message ends where the list's framing ends.
			ArrayManager.WriteListFriendItem(ref data, ref index, Friends);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Friends = ArrayManager.ReadListFriendItem(data, ref index);
		}
	}

	public class ResponseGetPlayerProfile : BotNetMessage
	{
		public const UInt32 cPacketType = 2285840822;

		public ResponseGetPlayerProfile() : base(cPacketType)
		{
			// MemberDetail starts as a fresh AccountPlayerProfile so WriteAccountPlayerProfile
			// always gets an object.
			MemberDetail = new AccountPlayerProfile();
		}

		/// <summary>
		/// Status has no constructor default, so it holds the enum's zero value until assigned.
		/// </summary>
		public eGuildOperationStatus Status { get; set; }
		public AccountPlayerProfile MemberDetail { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Status is written before the profile, so a reader can check it first; the profile
			// bytes follow whatever the status value is.
			ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);
			ArrayManager.WriteAccountPlayerProfile(ref data, ref index, MemberDetail);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
			MemberDetail = ArrayManager.ReadAccountPlayerProfile(data, ref index);
		}
	}
}
