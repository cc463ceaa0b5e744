/*
 * Defines serializable records and network messages for account profiles, named stat counts and
 * guild operations. Each type writes its properties in a fixed order into an array from
 * ArrayManager, advancing a shared index, then trims the array to the bytes used. Deserialization
 * reads the same fields in the same order, starting at offset zero. The three BotNetMessage
 * subclasses share one header of packet type, session token, security token, request ID and two
 * zero fillers, and put their own field after it. Every constructor runs InitRefTypes first, so
 * properties start at defined values before any caller sets them.
 */
using System;
using System.Collections.Generic;
using Random = System.Random;
using BXPCoreUtil;
using TangoSim;
using TangoMetaShared;

namespace NetworkProtocols
{	//Dictionary entry for PlayerStatsDocument
	/// <summary>
	/// A name and a 64-bit count; AccountPlayerProfile keeps lists of these in place of a
	/// dictionary, so nothing here prevents two entries with the same name.
	/// </summary>
	public class PlayerStatsDocumentDictionary	
	{
		public PlayerStatsDocumentDictionary()
		{
			InitRefTypes();
		}	
		public string Name
		{
			get;
			set;
		}
		public UInt64 Value
		{
			get;
			set;
		}
		
		/// <summary>
		/// Name is written before Value, and DeserializeMessage must read them in that same order;
		/// Array.Resize cuts the buffer to exactly index bytes, so the returned array holds only
		/// this entry.
		/// </summary>
		public Byte[] SerializeMessage()
		{
			Byte[] data = ArrayManager.GetNewArray();
			int index = 0;
	
			ArrayManager.WriteString(ref data, ref index, Name);
			ArrayManager.WriteUInt64(ref data, ref index, Value);

			Array.Resize(ref data, index);
			return data;
		}
		/// <summary>
		/// Reading starts at offset zero, so data must begin with this entry; any bytes after Value
		/// are ignored.
		/// </summary>
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;

			Name = ArrayManager.ReadString(data, ref index);
			Value = ArrayManager.ReadUInt64(data, ref index);
		}
	
		private void InitRefTypes()
		{
			
			// Name starts empty instead of null, so serializing a new entry passes WriteString a
			// real string.
			Name = string.Empty;
			Value = 0;
		}
	}

	public class AccountPlayerProfile
	{
		public AccountPlayerProfile()
		{
			InitRefTypes();
		}
		public UInt64 AccountSUID
		{
			get;
			set;
		}
		public string Name
		{
			get;
			set;
		}
		public UInt32 AccountLevel
		{
			get;
			set;
		}
		public Int32 AvatarDBID
		{
			get;
			set;
		}
		public Int64 RankedScore
		{
			get;
			set;
		}
		public Int64 PeakRankedScore
		{
			get;
			set;
		}
		public ePlayerPresence Presence
		{
			get;
			set;
		}
		public DateTime LastLogout
		{
			get;
			set;
		}
		public List<PlayerStatsDocumentDictionary> GamesPlayed
		{
			get;
			set;
		}
		public List<PlayerStatsDocumentDictionary> GamesWon
		{
			get;
			set;
		}
		public List<PlayerStatsDocumentDictionary> FactionsPlayed
		{
			get;
			set;
		}
		public List<PlayerStatsDocumentDictionary> FactionsWon
		{
			get;
			set;
		}
		/// <summary>
		/// Field order here is the wire format: AccountSUID, Name, level, avatar, both scores,
		/// presence, logout time, then the lists played, won, factions played and factions won.
		/// Adding or reordering a write without the matching change in DeserializeMessage shifts
		/// every later read.
		/// </summary>
		public Byte[] SerializeMessage()
		{
			Byte[] data = ArrayManager.GetNewArray();
			int index = 0;
	
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);
			ArrayManager.WriteString(ref data, ref index, Name);
			ArrayManager.WriteUInt32(ref data, ref index, AccountLevel);
			ArrayManager.WriteInt32(ref data, ref index, AvatarDBID);
            ArrayManager.WriteInt64(ref data, ref index, RankedScore);
            ArrayManager.WriteInt64(ref data, ref index, PeakRankedScore);
			ArrayManager.WriteePlayerPresence(ref data, ref index, Presence);
			ArrayManager.WriteDateTime(ref data, ref index, LastLogout);
			ArrayManager.WriteListPlayerStatsDocumentDictionary(ref data, ref index, GamesPlayed);
			ArrayManager.WriteListPlayerStatsDocumentDictionary(ref data, ref index, GamesWon);
			ArrayManager.WriteListPlayerStatsDocumentDictionary(ref data, ref index, FactionsPlayed);
			ArrayManager.WriteListPlayerStatsDocumentDictionary(ref data, ref index, FactionsWon);
			Array.Resize(ref data, index);
			return data;
		}
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;

			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
			Name = ArrayManager.ReadString(data, ref index);
			AccountLevel = ArrayManager.ReadUInt32(data, ref index);
			AvatarDBID = ArrayManager.ReadInt32(data, ref index);
            RankedScore = ArrayManager.ReadInt64(data, ref index);
            PeakRankedScore = ArrayManager.ReadInt64(data, ref index);
			Presence = ArrayManager.ReadePlayerPresence(data, ref index);
			LastLogout = ArrayManager.ReadDateTime(data, ref index);
			// Each list property is replaced by the list the reader returns, so a list reference
			// held before this call no longer reflects the profile.
			GamesPlayed = ArrayManager.ReadListPlayerStatsDocumentDictionary(data, ref index);
			GamesWon = ArrayManager.ReadListPlayerStatsDocumentDictionary(data, ref index);
			FactionsPlayed = ArrayManager.ReadListPlayerStatsDocumentDictionary(data, ref index);
			FactionsWon = ArrayManager.ReadListPlayerStatsDocumentDictionary(data, ref index);
		}
	
		private void InitRefTypes()
		{
			
			AccountSUID = 0;
			Name = string.Empty;
			AccountLevel = 0;
			AvatarDBID = 0;
			RankedScore = 0;
            PeakRankedScore = 0;
			Presence = ePlayerPresence.PlayerPresence_None;
			// new DateTime() is DateTime.MinValue (zero ticks), the value LastLogout keeps until
			// one is set or read.
			LastLogout = new DateTime();
			// The four lists start empty rather than null, so a new profile hands the list writer
			// real lists.
			GamesPlayed = new List<PlayerStatsDocumentDictionary>();
			GamesWon = new List<PlayerStatsDocumentDictionary>();
			FactionsPlayed = new List<PlayerStatsDocumentDictionary>();
			FactionsWon = new List<PlayerStatsDocumentDictionary>();
		}
	}

	//Config value for guild operations
	public class GuildJoinRequirements
	{
		public GuildJoinRequirements()
		{
			InitRefTypes();
		}
		public UInt32 MinimumLevel
		{
			get;
			set;
		}

		/// <summary>
		/// Only MinimumLevel is written, so after trimming the array holds just the bytes
		/// WriteUInt32 used.
		/// </summary>
		public byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			int index = 0;
	
			ArrayManager.WriteUInt32(ref data, ref index, MinimumLevel);

			Array.Resize(ref data, index);
			return data;
		}
		public void DeserializeMessage(byte[] data)
		{
			int index = 0;

			MinimumLevel = ArrayManager.ReadUInt32(data, ref index);
		}
	
		private void InitRefTypes()
		{
			
			MinimumLevel = 0;
		}
	}

	/// <summary>
	/// Carries an eGuildOperationStatus after the common header; cPacketType is assigned in both
	/// constructors after InitRefTypes.
	/// </summary>
	public class ResponseSetGuildMOTD : BotNetMessage
	{
		public const UInt32 cPacketType = 3837663253;
		public ResponseSetGuildMOTD()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
		/// <summary>
		/// Used when the session is known; SecurityToken is left as it is, and RequestID keeps the
		/// UInt32.MaxValue set by InitRefTypes.
		/// </summary>
		public ResponseSetGuildMOTD(UInt64 sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		public eGuildOperationStatus Status
		{
			get;
			set;
		}

		public override byte[] SerializeMessage()
		{
			Byte[] data = ArrayManager.GetNewArray();
			int index	= 0;

			// Header order: packet type, session token, security token, request ID, then two
			// reserved UInt32 slots written as zero; the body follows at whatever index the header
			// leaves.
			ArrayManager.WriteUInt32(ref data, ref index, PacketType);
			ArrayManager.WriteUInt64(ref data, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref data, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref data, ref index, RequestID);
			ArrayManager.WriteUInt32(ref data, ref index, 0); // filler = ReservedData1
			ArrayManager.WriteUInt32(ref data, ref index, 0); // filler = ReservedData2
			ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);

			Array.Resize(ref data, index);
			return data;
		}
		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
	
			// PacketType is taken from the data as read, overwriting the cPacketType set by the
			// constructor.
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			// These reads are kept only to move index past the two reserved slots before the body.
			ArrayManager.ReadUInt32(data, ref index); // filler = ReservedData1
			ArrayManager.ReadUInt32(data, ref index); // filler = ReservedData2
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
		}

		private void InitRefTypes()
		{
			
			Status = eGuildOperationStatus.None;
			// UInt32.MaxValue stays as the request ID until a caller assigns one.
			RequestID = UInt32.MaxValue;
		}
	}

	/// <summary>
	/// Same header and body layout as ResponseSetGuildMOTD; only cPacketType differs, so the packet
	/// type alone tells the two apart on the wire.
	/// </summary>
	public class ResponseSetGuildDescription : BotNetMessage
	{
		public const UInt32 cPacketType = 3239978574;
		public ResponseSetGuildDescription()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
		public ResponseSetGuildDescription(UInt64 sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		public eGuildOperationStatus Status
		{
			get;
			set;
		}

		public override byte[] SerializeMessage()
		{
			Byte[] data = ArrayManager.GetNewArray();
			int index	= 0;

			ArrayManager.WriteUInt32(ref data, ref index, PacketType);
			ArrayManager.WriteUInt64(ref data, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref data, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref data, ref index, RequestID);
			ArrayManager.WriteUInt32(ref data, ref index, 0); // filler = ReservedData1
			ArrayManager.WriteUInt32(ref data, ref index, 0); // filler = ReservedData2
			ArrayManager.WriteeGuildOperationStatus(ref data, ref index, Status);

			Array.Resize(ref data, index);
			return data;
		}
		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
	
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index); // filler = ReservedData1
			ArrayManager.ReadUInt32(data, ref index); // filler = ReservedData2
			Status = ArrayManager.ReadeGuildOperationStatus(data, ref index);
		}

		private void InitRefTypes()
		{
			
			Status = eGuildOperationStatus.None;
			RequestID = UInt32.MaxValue;
		}
	}

	/// <summary>
	/// Request whose body is a single AccountSUID after the shared header.
	/// </summary>
	public class RequestPushGuildMOTD : BotNetMessage
	{
		public const UInt32 cPacketType = 2858233215;
		public RequestPushGuildMOTD()
		{
			InitRefTypes();
			PacketType = cPacketType;
		}
		public RequestPushGuildMOTD(UInt64 sessionToken)
		{
			InitRefTypes();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}
		public UInt64 AccountSUID
		{
			get;
			set;
		}

		public override byte[] SerializeMessage()
		{
			Byte[] data = ArrayManager.GetNewArray();
			int index	= 0;

			ArrayManager.WriteUInt32(ref data, ref index, PacketType);
			ArrayManager.WriteUInt64(ref data, ref index, SessionToken);
			ArrayManager.WriteUInt64(ref data, ref index, SecurityToken);
			ArrayManager.WriteUInt32(ref data, ref index, RequestID);
			ArrayManager.WriteUInt32(ref data, ref index, 0); // filler = ReservedData1
			ArrayManager.WriteUInt32(ref data, ref index, 0); // filler = ReservedData2
			// AccountSUID sits right after the second reserved slot, and DeserializeMessage reads
			// it at the same point.
			ArrayManager.WriteUInt64(ref data, ref index, AccountSUID);

			Array.Resize(ref data, index);
			return data;
		}
		public override void DeserializeMessage(byte[] data)
		{
			int index = 0;
	
			PacketType = ArrayManager.ReadUInt32(data, ref index);
			SessionToken = ArrayManager.ReadUInt64(data, ref index);
			SecurityToken = ArrayManager.ReadUInt64(data, ref index);
			RequestID = ArrayManager.ReadUInt32(data, ref index);
			ArrayManager.ReadUInt32(data, ref index); // filler = ReservedData1
			ArrayManager.ReadUInt32(data, ref index); // filler = ReservedData2
			AccountSUID = ArrayManager.ReadUInt64(data, ref index);
		}

		private void InitRefTypes()
		{
			
			// AccountSUID starts at 0 and RequestID at UInt32.MaxValue until the caller fills them
			// in.
			AccountSUID = 0;
			RequestID = UInt32.MaxValue;
		}
	}
}
