/*
 * Defines the guild wire messages and the headerless entry types they carry: applications, guild
 * details, leaderboard rows and roster members. Message classes pass their type constant to the
 * BotNetMessage base. Those with fields override SerializeMessage to write the header and then
 * each field through ArrayManager into one buffer trimmed to the bytes written. They override
 * DeserializeMessage to read from ReadHeader's returned offset in the same order. Entry classes
 * use the same write-then-trim pattern from offset zero and nest inside messages such as
 * ResponseGetGuildDetail through ArrayManager's list and item helpers.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	// Guild messages. Each message is the 32-byte header, then the fields
	// below in the order they are listed; the entries (plain classes with no header) travel in
	// them framed by ArrayManager.

	/// <summary>
	/// A player's application to join a guild.
	/// </summary>
	public class GuildApplication
	{
		/// <summary>
		/// Both strings default to empty so an application built in code can be serialized before
		/// its names are filled in.
		/// </summary>
		public GuildApplication()
		{
			PlayerName = string.Empty;
			GuildName = string.Empty;
		}

		/// <summary>
		/// ApplicationID identifies the application itself and is kept apart from PlayerAccountID,
		/// the account that applied.
		/// </summary>
		public UInt64 ApplicationID { get; set; }
		public UInt64 PlayerAccountID { get; set; }
		public string PlayerName { get; set; }
		public Int32 AvatarDBID { get; set; }
		public Int32 RankedScore { get; set; }
		public string GuildName { get; set; }

		/// <summary>
		/// No header here: the fields start at offset zero with two IDs, then the player name, two
		/// integers, and GuildName last; DeserializeMessage depends on this exact sequence.
		/// </summary>
		public byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt64(ref data, ref index, ApplicationID);
			ArrayManager.WriteUInt64(ref data, ref index, PlayerAccountID);
			ArrayManager.WriteString(ref data, ref index, PlayerName);
			ArrayManager.WriteInt32(ref data, ref index, AvatarDBID);
			ArrayManager.WriteInt32(ref data, ref index, RankedScore);
			ArrayManager.WriteString(ref data, ref index, GuildName);
			// Cuts the buffer down to index; if the last string ends at offset 40, the returned
			// array has length 40.
			Array.Resize(ref data, index);
			return data;
		}

		/// <summary>
		/// Reads from offset zero, so data must start at the application's first byte rather than
		/// at a message header.
		/// </summary>
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;
			ApplicationID = ArrayManager.ReadUInt64(data, ref index);
			PlayerAccountID = ArrayManager.ReadUInt64(data, ref index);
			PlayerName = ArrayManager.ReadString(data, ref index);
			AvatarDBID = ArrayManager.ReadInt32(data, ref index);
			RankedScore = ArrayManager.ReadInt32(data, ref index);
			GuildName = ArrayManager.ReadString(data, ref index);
		}
	}

	/// <summary>
	/// A guild's name, message of the day and standing.
	/// </summary>
	public class GuildDetail
	{
		/// <summary>
		/// Name, Tag and MOTD start empty so no null string reaches the writers.
		/// </summary>
		public GuildDetail()
		{
			Name = string.Empty;
			Tag = string.Empty;
			MOTD = string.Empty;
		}

		public UInt64 ID { get; set; }
		public string Name { get; set; }
		public string Tag { get; set; }
		public string MOTD { get; set; }
		/// <summary>
		/// These three counts are unsigned here, while GuildMemberEntry stores its RankedScore as
		/// an Int64.
		/// </summary>
		public UInt32 MemberCount { get; set; }
		public UInt32 Rank { get; set; }
		public UInt32 RankedScore { get; set; }
		public eGuildOpenStatus OpenStatus { get; set; }

		/// <summary>
		/// The three strings are written back to back between ID and the counts; changing their
		/// order on one side only would misalign MemberCount and everything after it.
		/// </summary>
		public byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt64(ref data, ref index, ID);
			ArrayManager.WriteString(ref data, ref index, Name);
			ArrayManager.WriteString(ref data, ref index, Tag);
			ArrayManager.WriteString(ref data, ref index, MOTD);
			ArrayManager.WriteUInt32(ref data, ref index, MemberCount);
			ArrayManager.WriteUInt32(ref data, ref index, Rank);
			ArrayManager.WriteUInt32(ref data, ref index, RankedScore);
			// OpenStatus is the last field and is written through its own enum writer; the entry
			// ends there.
			ArrayManager.WriteeGuildOpenStatus(ref data, ref index, OpenStatus);
			Array.Resize(ref data, index);
			return data;
		}

		/// <summary>
		/// Reads the same eight fields in write order from offset zero.
		/// </summary>
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;
			ID = ArrayManager.ReadUInt64(data, ref index);
			Name = ArrayManager.ReadString(data, ref index);
			Tag = ArrayManager.ReadString(data, ref index);
			MOTD = ArrayManager.ReadString(data, ref index);
			MemberCount = ArrayManager.ReadUInt32(data, ref index);
			Rank = ArrayManager.ReadUInt32(data, ref index);
			RankedScore = ArrayManager.ReadUInt32(data, ref index);
			OpenStatus = ArrayManager.ReadeGuildOpenStatus(data, ref index);
		}
	}

	public class GuildEntry
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	public class GuildInvite
	{
		public byte[] SerializeMessage() { return new byte[0]; }
		public void DeserializeMessage(byte[] data) { }
	}

	/// <summary>
	/// One guild of a guild list or leaderboard.
	/// </summary>
	public class GuildLeaderboardInfoForNetwork
	{
		/// <summary>
		/// Holds the same fields as GuildDetail except MOTD, with the ID named GuildID; a
		/// GuildDetail buffer does not decode as this type because MOTD sits where MemberCount is
		/// expected.
		/// </summary>
		public GuildLeaderboardInfoForNetwork()
		{
			Name = string.Empty;
			Tag = string.Empty;
		}

		public UInt64 GuildID { get; set; }
		public string Name { get; set; }
		public string Tag { get; set; }
		public UInt32 MemberCount { get; set; }
		public UInt32 Rank { get; set; }
		public UInt32 RankedScore { get; set; }
		public eGuildOpenStatus OpenStatus { get; set; }

		/// <summary>
		/// Layout from offset zero: GuildID, Name, Tag, then the three UInt32 counts in the order
		/// MemberCount, Rank, RankedScore, then OpenStatus.
		/// </summary>
		public byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt64(ref data, ref index, GuildID);
			ArrayManager.WriteString(ref data, ref index, Name);
			ArrayManager.WriteString(ref data, ref index, Tag);
			ArrayManager.WriteUInt32(ref data, ref index, MemberCount);
			ArrayManager.WriteUInt32(ref data, ref index, Rank);
			ArrayManager.WriteUInt32(ref data, ref index, RankedScore);
			ArrayManager.WriteeGuildOpenStatus(ref data, ref index, OpenStatus);
			Array.Resize(ref data, index);
			return data;
		}

		/// <summary>
		/// Mirrors the write order exactly; the three UInt32 reads must stay in MemberCount, Rank,
		/// RankedScore order, since the reader assigns values purely by position.
		/// </summary>
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;
			GuildID = ArrayManager.ReadUInt64(data, ref index);
			Name = ArrayManager.ReadString(data, ref index);
			Tag = ArrayManager.ReadString(data, ref index);
			MemberCount = ArrayManager.ReadUInt32(data, ref index);
			Rank = ArrayManager.ReadUInt32(data, ref index);
			RankedScore = ArrayManager.ReadUInt32(data, ref index);
			OpenStatus = ArrayManager.ReadeGuildOpenStatus(data, ref index);
		}
	}

	/// <summary>
	/// One member of a guild's roster.
	/// </summary>
	public class GuildMemberEntry
	{
		/// <summary>
		/// All three strings default to empty so serialization never starts from a null string.
		/// </summary>
		public GuildMemberEntry()
		{
			Name = string.Empty;
			GuildName = string.Empty;
			GuildTag = string.Empty;
		}

		public UInt64 AccountSUID { get; set; }
		public string Name { get; set; }
		public UInt64 GuildID { get; set; }
		public string GuildName { get; set; }
		public string GuildTag { get; set; }
		public Int32 AvatarDBID { get; set; }
		public UInt32 PlayerLevel { get; set; }
		/// <summary>
		/// RankedScore is an Int64 here, unlike the Int32 or UInt32 scores in the other entries,
		/// and it is written and read with the Int64 helpers; changing the property type means
		/// changing both calls and the layout the peer expects.
		/// </summary>
		public Int64 RankedScore { get; set; }
		public eGuildMemberRank MemberRank { get; set; }
		public ePlayerPresence Presence { get; set; }
		public DateTime LastLogout { get; set; }

		public byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			ArrayManager.WriteString(ref data, ref index, Name);
			ArrayManager.WriteUInt64(ref data, ref index, GuildID);
			ArrayManager.WriteString(ref data, ref index, GuildName);
			ArrayManager.WriteString(ref data, ref index, GuildTag);
			ArrayManager.WriteInt32(ref data, ref index, AvatarDBID);
			// PlayerLevel is unsigned and written with WriteUInt32, while FriendItem keeps its
			// Level as a signed Int32.
			ArrayManager.WriteUInt32(ref data, ref index, PlayerLevel);
			ArrayManager.WriteInt64(ref data, ref index, RankedScore);
			// MemberRank and Presence each use their own enum writer and sit between RankedScore
			// and LastLogout.
			ArrayManager.WriteeGuildMemberRank(ref data, ref index, MemberRank);
			ArrayManager.WriteePlayerPresence(ref data, ref index, Presence);
			// LastLogout closes the entry; its encoding is left to ArrayManager's DateTime writer.
			ArrayManager.WriteDateTime(ref data, ref index, LastLogout);
			Array.Resize(ref data, index);
			return data;
		}

		/// <summary>
		/// Reads the eleven fields from offset zero in write order, ending with LastLogout.
		/// </summary>
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
			Name = ArrayManager.ReadString(data, ref index);
			GuildID = ArrayManager.ReadUInt64(data, ref index);
			GuildName = ArrayManager.ReadString(data, ref index);
			GuildTag = ArrayManager.ReadString(data, ref index);
			AvatarDBID = ArrayManager.ReadInt32(data, ref index);
			PlayerLevel = ArrayManager.ReadUInt32(data, ref index);
			RankedScore = ArrayManager.ReadInt64(data, ref index);
			MemberRank = ArrayManager.ReadeGuildMemberRank(data, ref index);
			Presence = ArrayManager.ReadePlayerPresence(data, ref index);
			LastLogout = ArrayManager.ReadDateTime(data, ref index);
		}
	}

	public class ClearChatIDForGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 2725020781;

		public ClearChatIDForGuild() : base(cPacketType) { }
	}

	public class GuildPresenceChanged : BotNetMessage
	{
		public const UInt32 cPacketType = 2928865514;

		public GuildPresenceChanged() : base(cPacketType) { }
	}

	public class PushGuildApplicationAdded : BotNetMessage
	{
		public const UInt32 cPacketType = 2733645551;

		public PushGuildApplicationAdded() : base(cPacketType) { }
	}

	public class PushGuildApplicationCancelled : BotNetMessage
	{
		public const UInt32 cPacketType = 3736326188;

		public PushGuildApplicationCancelled() : base(cPacketType) { }
	}

	public class PushGuildApplicationRejected : BotNetMessage
	{
		public const UInt32 cPacketType = 3325042036;

		public PushGuildApplicationRejected() : base(cPacketType) { }
	}

	public class PushGuildDetailUpdate : BotNetMessage
	{
		public const UInt32 cPacketType = 3190542750;

		public PushGuildDetailUpdate() : base(cPacketType) { }
	}

	public class PushGuildInviteAdded : BotNetMessage
	{
		public const UInt32 cPacketType = 4077581278;

		public PushGuildInviteAdded() : base(cPacketType) { }
	}

	public class PushGuildInviteRemoved : BotNetMessage
	{
		public const UInt32 cPacketType = 3370528924;

		public PushGuildInviteRemoved() : base(cPacketType) { }
	}

	public class PushGuildMOTD : BotNetMessage
	{
		public const UInt32 cPacketType = 4056958469;

		public PushGuildMOTD() : base(cPacketType) { }
	}

	public class PushGuildMemberEntryAdded : BotNetMessage
	{
		public const UInt32 cPacketType = 3017243260;

		public PushGuildMemberEntryAdded() : base(cPacketType) { }
	}

	public class PushGuildMemberEntryRemoved : BotNetMessage
	{
		public const UInt32 cPacketType = 3232994734;

		public PushGuildMemberEntryRemoved() : base(cPacketType) { }
	}

	public class PushGuildMemberEntryUpdated : BotNetMessage
	{
		public const UInt32 cPacketType = 3091527972;

		public PushGuildMemberEntryUpdated() : base(cPacketType) { }
	}

	public class RequestAcceptGuildApplication : BotNetMessage
	{
		public const UInt32 cPacketType = 856260801;

		public RequestAcceptGuildApplication() : base(cPacketType) { }

		/// <summary>
		/// Identifies the application being accepted; RequestCancelGuildApplication and
		/// RequestRejectGuildApplication use the same header-plus-ApplicationID layout and differ
		/// only in type constant.
		/// </summary>
		public UInt64 ApplicationID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, ApplicationID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			// The offset ReadHeader returns is where ApplicationID starts; it is the single field.
			int index = ReadHeader(data);
			ApplicationID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class RequestAcceptGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 1635088610;

		public RequestAcceptGuildInvite() : base(cPacketType) { }
	}

	public class RequestApplyToGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 3731792054;

		/// <summary>
		/// Both strings start empty, so an application sent without a message still hands
		/// WriteString an empty Message.
		/// </summary>
		public RequestApplyToGuild() : base(cPacketType)
		{
			GuildName = string.Empty;
			Message = string.Empty;
		}

		public string GuildName { get; set; }
		public string Message { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// GuildName comes before Message; because both are strings, swapping the order on one
			// side only would quietly exchange their values.
			ArrayManager.WriteString(ref data, ref index, GuildName);
			ArrayManager.WriteString(ref data, ref index, Message);
			// As in every serializer here, the buffer is trimmed to index so the returned array
			// has no unused tail.
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			// Starting at ReadHeader's returned offset, GuildName is read first, then Message.
			int index = ReadHeader(data);
			GuildName = ArrayManager.ReadString(data, ref index);
			Message = ArrayManager.ReadString(data, ref index);
		}
	}

	public class RequestAssignGuildLeader : BotNetMessage
	{
		public const UInt32 cPacketType = 4104066817;

		public RequestAssignGuildLeader() : base(cPacketType) { }

		/// <summary>
		/// Account of the member to make leader; RequestDemoteGuildMember,
		/// RequestPromoteGuildMember and RequestRemoveGuildMember share this
		/// header-plus-AccountSUID layout.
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

	public class RequestCancelGuildApplication : BotNetMessage
	{
		public const UInt32 cPacketType = 3909660318;

		public RequestCancelGuildApplication() : base(cPacketType) { }

		/// <summary>
		/// Same layout as RequestAcceptGuildApplication: the header followed by one ApplicationID.
		/// </summary>
		public UInt64 ApplicationID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, ApplicationID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			ApplicationID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class RequestCancelGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 2501474871;

		public RequestCancelGuildInvite() : base(cPacketType) { }
	}

	public class RequestCheckForAbsenteeLeader : BotNetMessage
	{
		public const UInt32 cPacketType = 4012652900;

		public RequestCheckForAbsenteeLeader() : base(cPacketType) { }
	}

	public class RequestCheckGuildName : BotNetMessage
	{
		public const UInt32 cPacketType = 3563342773;

		public RequestCheckGuildName() : base(cPacketType)
		{
			Name = string.Empty;
		}

		/// <summary>
		/// Name starts empty so a check request has a string to write even if it is never set.
		/// </summary>
		public string Name { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// The name is the only field, so the message length is the header plus the encoded
			// name.
			ArrayManager.WriteString(ref data, ref index, Name);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Name = ArrayManager.ReadString(data, ref index);
		}
	}

	public class RequestCreateGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 2557329400;

		/// <summary>
		/// Name and Tag default to empty; OpenStatus has no initializer and keeps the enum's zero
		/// value unless assigned.
		/// </summary>
		public RequestCreateGuild() : base(cPacketType)
		{
			Name = string.Empty;
			Tag = string.Empty;
		}

		public string Name { get; set; }
		public string Tag { get; set; }
		public eGuildOpenStatus OpenStatus { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteString(ref data, ref index, Name);
			ArrayManager.WriteString(ref data, ref index, Tag);
			// OpenStatus follows the two strings; the reader takes Name, Tag, OpenStatus in that
			// sequence.
			ArrayManager.WriteeGuildOpenStatus(ref data, ref index, OpenStatus);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			// Reads Name and Tag before OpenStatus, matching the write order.
			Name = ArrayManager.ReadString(data, ref index);
			Tag = ArrayManager.ReadString(data, ref index);
			OpenStatus = ArrayManager.ReadeGuildOpenStatus(data, ref index);
		}
	}

	public class RequestDemoteGuildMember : BotNetMessage
	{
		public const UInt32 cPacketType = 420224718;

		public RequestDemoteGuildMember() : base(cPacketType) { }

		/// <summary>
		/// Member to demote, the single field after the header.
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

	public class RequestGetGuildDetail : BotNetMessage
	{
		public const UInt32 cPacketType = 248680754;

		public RequestGetGuildDetail() : base(cPacketType) { }

		/// <summary>
		/// The single field after the header, read back at the offset ReadHeader returns.
		/// </summary>
		public UInt64 GuildID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, GuildID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			GuildID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class RequestGetGuildDetailByTag : BotNetMessage
	{
		public const UInt32 cPacketType = 4163934884;

		public RequestGetGuildDetailByTag() : base(cPacketType) { }
	}

	public class RequestPromoteGuildMember : BotNetMessage
	{
		public const UInt32 cPacketType = 2496668806;

		public RequestPromoteGuildMember() : base(cPacketType) { }

		/// <summary>
		/// Member to promote; the layout is identical to RequestDemoteGuildMember, so only the type
		/// constant tells them apart.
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

	public class RequestRejectGuildApplication : BotNetMessage
	{
		public const UInt32 cPacketType = 1763839624;

		public RequestRejectGuildApplication() : base(cPacketType) { }

		/// <summary>
		/// Application to reject, sent in the same header-plus-ApplicationID form as accepting or
		/// cancelling one.
		/// </summary>
		public UInt64 ApplicationID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteUInt64(ref data, ref index, ApplicationID);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			ApplicationID = ArrayManager.ReadUInt64(data, ref index);
		}
	}

	public class RequestRejectGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 160435844;

		public RequestRejectGuildInvite() : base(cPacketType) { }
	}

	public class RequestRemoveGuildMember : BotNetMessage
	{
		public const UInt32 cPacketType = 3375728112;

		public RequestRemoveGuildMember() : base(cPacketType) { }

		/// <summary>
		/// Member to remove, the only field after the header.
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

	public class RequestSendGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 106595167;

		public RequestSendGuildInvite() : base(cPacketType) { }
	}

	public class RequestSetGuildDescription : BotNetMessage
	{
		public const UInt32 cPacketType = 4079833005;

		public RequestSetGuildDescription() : base(cPacketType) { }
	}

	public class RequestSetGuildMOTD : BotNetMessage
	{
		public const UInt32 cPacketType = 1407420368;

		public RequestSetGuildMOTD() : base(cPacketType)
		{
			MOTD = string.Empty;
		}

		/// <summary>
		/// MOTD starts empty, so a request built without text still has a non-null string to
		/// serialize.
		/// </summary>
		public string MOTD { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteString(ref data, ref index, MOTD);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			// Overwrites the empty default with the text read after the header.
			MOTD = ArrayManager.ReadString(data, ref index);
		}
	}

	public class ResponseAcceptGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 1782803239;

		public ResponseAcceptGuildInvite() : base(cPacketType) { }
	}

	public class ResponseApplyToGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 1764966259;

		public ResponseApplyToGuild() : base(cPacketType) { }
	}

	public class ResponseAssignGuildLeader : BotNetMessage
	{
		public const UInt32 cPacketType = 4289266884;

		public ResponseAssignGuildLeader() : base(cPacketType) { }
	}

	public class ResponseCancelGuildApplication : BotNetMessage
	{
		public const UInt32 cPacketType = 1229156781;

		public ResponseCancelGuildApplication() : base(cPacketType) { }
	}

	public class ResponseCancelGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 2653907442;

		public ResponseCancelGuildInvite() : base(cPacketType) { }
	}

	public class ResponseCreateGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 2024685958;

		public ResponseCreateGuild() : base(cPacketType) { }

		/// <summary>
		/// Has no constructor default, so an unset Status is passed to the writer as the enum's
		/// zero value.
		/// </summary>
		public eGuildOperationStatus Status { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// The status is the whole payload after the header.
			ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
		}
	}

	public class ResponseDemoteGuildMember : BotNetMessage
	{
		public const UInt32 cPacketType = 305794315;

		public ResponseDemoteGuildMember() : base(cPacketType) { }
	}

	public class ResponseDisbandGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 3461673725;

		public ResponseDisbandGuild() : base(cPacketType) { }
	}

	public class ResponseGetApplicationsForGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 1456395410;

		/// <summary>
		/// Applications starts empty so a response with no applications can still be written.
		/// </summary>
		public ResponseGetApplicationsForGuild() : base(cPacketType)
		{
			Applications = new List<GuildApplication>();
		}

		public eGuildOperationStatus Status { get; set; }
		public List<GuildApplication> Applications { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Status first, then the application list; ResponseGetOutgoingGuildApplications uses
			// the same order with the same types.
			ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);
			ArrayManager.WriteListGuildApplication(ref data, ref index, Applications);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
			// The list read starts at the offset left after Status, so the status read must come
			// first.
			Applications = ArrayManager.ReadListGuildApplication(data, ref index);
		}
	}

	public class ResponseGetGuildDetail : BotNetMessage
	{
		public const UInt32 cPacketType = 3639577521;

		/// <summary>
		/// Both the detail and the roster are created up front so SerializeMessage never has a null
		/// object to write.
		/// </summary>
		public ResponseGetGuildDetail() : base(cPacketType)
		{
			GuildDetail = new GuildDetail();
			Roster = new List<GuildMemberEntry>();
		}

		public eGuildOperationStatus Status { get; set; }
		public GuildDetail GuildDetail { get; set; }
		/// <summary>
		/// Roster entries are GuildMemberEntry objects, each carrying its own guild name and tag
		/// alongside the GuildDetail above.
		/// </summary>
		public List<GuildMemberEntry> Roster { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			// Written as status, guild detail, then roster list; the detail's strings and the list
			// vary in length, so each read depends on the index left by the one before.
			ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);
			ArrayManager.WriteGuildDetail(ref data, ref index, GuildDetail);
			ArrayManager.WriteListGuildMemberEntry(ref data, ref index, Roster);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
			GuildDetail = ArrayManager.ReadGuildDetail(data, ref index);
			// The roster is read last, starting where the nested GuildDetail ended.
			Roster = ArrayManager.ReadListGuildMemberEntry(data, ref index);
		}
	}

	public class ResponseGetGuildInvitesForGuild : BotNetMessage
	{
		public const UInt32 cPacketType = 2679650332;

		public ResponseGetGuildInvitesForGuild() : base(cPacketType) { }
	}

	public class ResponseGetIncomingGuildInvites : BotNetMessage
	{
		public const UInt32 cPacketType = 3091555472;

		public ResponseGetIncomingGuildInvites() : base(cPacketType) { }
	}

	public class ResponseGetOutgoingGuildApplications : BotNetMessage
	{
		public const UInt32 cPacketType = 20082191;

		/// <summary>
		/// Starts with an empty list for the same reason as ResponseGetApplicationsForGuild.
		/// </summary>
		public ResponseGetOutgoingGuildApplications() : base(cPacketType)
		{
			Applications = new List<GuildApplication>();
		}

		public eGuildOperationStatus Status { get; set; }
		public List<GuildApplication> Applications { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
			WriteHeader(ref data, ref index);
			ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);
			// Shares the status-then-list layout of ResponseGetApplicationsForGuild, so the two
			// are told apart only by their type constants.
			ArrayManager.WriteListGuildApplication(ref data, ref index, Applications);
			Array.Resize(ref data, index);
			return data;
		}

		public override void DeserializeMessage(byte[] data)
		{
			int index = ReadHeader(data);
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
			Applications = ArrayManager.ReadListGuildApplication(data, ref index);
		}
	}

	public class ResponseRejectGuildApplication : BotNetMessage
	{
		public const UInt32 cPacketType = 3379155387;

		public ResponseRejectGuildApplication() : base(cPacketType) { }
	}

	public class ResponseRejectGuildInvite : BotNetMessage
	{
		public const UInt32 cPacketType = 44440897;

		public ResponseRejectGuildInvite() : base(cPacketType) { }
	}

	public class ResponseRemoveGuildMember : BotNetMessage
	{
		public const UInt32 cPacketType = 3255014965;

		public ResponseRemoveGuildMember() : base(cPacketType) { }
	}
}
