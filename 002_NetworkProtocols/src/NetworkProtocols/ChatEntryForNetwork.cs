/*
 * Converts chat entries to and from byte arrays through ArrayManager. A base class holds the room
 * ID, creation time and entry type, and six subclasses each add their own fields. Every subclass
 * writes its own fields first and then appends the bytes returned by the base SerializeMessage, so
 * the base fields always form the tail of the payload. Deserializing mirrors this: a subclass
 * reads its fields from the front, copies whatever is left into a new array and hands that to the
 * base, which reads from offset zero. Each read method must keep its write method's field order
 * exactly, because position is tracked only through the shared index i. UniqueClassID is set by
 * each subclass constructor but is not written into any payload here.
 */
using System;

namespace NetworkProtocols
{
	// This is the base class for all the different types of ChatEntry objects.
	// We're organizing it this way to make sure we're being extensible. In the event that
	// we need to add new properties or send new chat entry types, we can do so by
	// having a new class derive from ChatEntryForNetwork.
	public class ChatEntryForNetwork
	{
		// Use this to fill in the unique class ID when sending networked ChatEntries.
		public UInt32 UniqueClassID;

		/// <summary>
		/// Leaves UniqueClassID at zero, since only the subclasses assign one. A subclass
		/// constructor runs this one first, so the base fields are reset before the subclass resets
		/// its own.
		/// </summary>
		public ChatEntryForNetwork () { InitRefTypes(); }

		// Begin ChatEntryForNetwork members.
		public UInt64 ChatRoomID { get; set; }
		public DateTime CreatedOn { get; set; }
		public eChatEntryType EntryType { get; set; }

		public virtual byte[] SerializeMessage ()
		{
			// The Write calls advance i past each field and take data by ref, which lets them hand
			// back a different array as the buffer fills.
			byte[] data = ArrayManager.GetNewArray ();
			Int32 i = 0;
			ArrayManager.WriteUInt64 ( ref data, ref i, ChatRoomID );
			ArrayManager.WriteDateTime ( ref data, ref i, CreatedOn );
			ArrayManager.WriteeChatEntryType ( ref data, ref i, EntryType );
			// Trims the buffer to exactly the i bytes written. Subclasses copy the whole returned
			// array into their payload, so any slack left here would end up inside their payload
			// too.
			Array.Resize< byte > ( ref data, i );
			return data;
		}
		/// <summary>
		/// Expects data to begin with the base fields. Subclasses therefore pass only the bytes
		/// that follow their own fields, not their full payload.
		/// </summary>
		public virtual void DeserializeMessage ( byte[] data )
		{
			Int32 i = 0;
			ChatRoomID = ArrayManager.ReadUInt64 ( data, ref i );
			CreatedOn = ArrayManager.ReadDateTime ( data, ref i );
			EntryType = ArrayManager.ReadeChatEntryType ( data, ref i );
		}
		/// <summary>
		/// Private, so a subclass method with the same name does not override it. Each constructor
		/// calls its own class's version, which means both versions run when a subclass is built.
		/// </summary>
		private void InitRefTypes ()
		{
			ChatRoomID = 0;
			CreatedOn = DateTime.MinValue;
			EntryType = eChatEntryType.None;
		}
	}

	public class ChatEntryTextForNetwork : ChatEntryForNetwork
	{
		/// <summary>
		/// The base constructor has already reset the shared fields. This constructor then sets the
		/// strings to empty rather than null and stamps the class ID.
		/// </summary>
		public ChatEntryTextForNetwork () { InitRefTypes(); UniqueClassID = 0xB869F444; }

		// Begin ChatEntryTextForNetwork members.
		public String Text { get; set; }
		public UInt64 SenderID { get; set; }
		public String SenderName { get; set; }
		public String SenderGuildName { get; set; }
		public String SenderGuildTag { get; set; }

		public override byte[] SerializeMessage()
		{
			// The payload is Text, SenderID, SenderName, SenderGuildName and SenderGuildTag,
			// followed by the base fields.
			byte[] data = ArrayManager.GetNewArray();
			Int32 i = 0;
			ArrayManager.WriteString(ref data, ref i, Text);
			ArrayManager.WriteUInt64(ref data, ref i, SenderID);
			ArrayManager.WriteString(ref data, ref i, SenderName);
			ArrayManager.WriteString(ref data, ref i, SenderGuildName);
			ArrayManager.WriteString(ref data, ref i, SenderGuildTag);

			// base....
			byte[] baseData = base.SerializeMessage();
			// Grows data only when the base bytes will not fit after position i. For example, with
			// i at 20 and a 13-byte base payload, data must hold 33 bytes: the copy lands at
			// offsets 20 to 32 and i becomes 33.
			if (baseData.Length + i > data.Length)
				Array.Resize<byte>(ref data, baseData.Length + i);
			Array.Copy(baseData, 0, data, i, baseData.Length);
			i += baseData.Length;

			// Drops any unused tail, so the result is exactly the subclass fields plus the base
			// fields.
			Array.Resize< byte >(ref data, i);
			return data;
		}

		// Each deserialize function is written to match the serialize function above.
		public override void DeserializeMessage(byte[] data)
		{
			Int32 i = 0;
			Text = ArrayManager.ReadString(data, ref i);
			SenderID = ArrayManager.ReadUInt64(data, ref i);
			SenderName = ArrayManager.ReadString(data, ref i);
			SenderGuildName = ArrayManager.ReadString(data, ref i);
			SenderGuildTag = ArrayManager.ReadString(data, ref i);

			// base...
			byte[] baseData = new byte[data.Length - i];
			Array.Copy(data, i, baseData, 0, baseData.Length);
			// The base reads from offset zero of this copy. That is why the subclass bytes are cut
			// off first instead of passing data together with the index i. If the subclass reads
			// consumed every byte, the copy has zero length.
			base.DeserializeMessage(baseData);
		}

		private void InitRefTypes ()
		{
			Text = string.Empty;
			SenderID = 0;
			SenderName = string.Empty;
			SenderGuildName = string.Empty;
			SenderGuildTag = string.Empty;
		}
	}

	/// <summary>
	/// Uses the same field list as ChatEntryTextForNetwork plus AvatarDBID, and has its own class
	/// ID. The two cannot read each other's payloads, because each one reads exactly its own field
	/// list.
	/// </summary>
	public class ChatEntryTextWithAvatarDBIDForNetwork : ChatEntryForNetwork
	{
		public ChatEntryTextWithAvatarDBIDForNetwork() { InitRefTypes(); UniqueClassID = 0xDE254EBB; }

		// Begin ChatEntryTextWithAvatarDBIDForNetwork members.
		public String Text { get; set; }
		public UInt64 SenderID { get; set; }
		public String SenderName { get; set; }
		public String SenderGuildName { get; set; }
		public String SenderGuildTag { get; set; }
		public UInt64 AvatarDBID { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			Int32 i = 0;
			ArrayManager.WriteString(ref data, ref i, Text);
			ArrayManager.WriteUInt64(ref data, ref i, SenderID);
			ArrayManager.WriteString(ref data, ref i, SenderName);
			ArrayManager.WriteString(ref data, ref i, SenderGuildName);
			ArrayManager.WriteString(ref data, ref i, SenderGuildTag);
			// AvatarDBID sits between SenderGuildTag and the base fields, so DeserializeMessage
			// must read it at that same point.
			ArrayManager.WriteUInt64(ref data, ref i, AvatarDBID);

			// base....
			byte[] baseData = base.SerializeMessage();
			if (baseData.Length + i > data.Length)
				Array.Resize<byte>(ref data, baseData.Length + i);
			Array.Copy(baseData, 0, data, i, baseData.Length);
			i += baseData.Length;

			Array.Resize<byte>(ref data, i);
			return data;
		}

		// Each deserialize function is written to match the serialize function above.
		public override void DeserializeMessage(byte[] data)
		{
			Int32 i = 0;
			Text = ArrayManager.ReadString(data, ref i);
			SenderID = ArrayManager.ReadUInt64(data, ref i);
			SenderName = ArrayManager.ReadString(data, ref i);
			SenderGuildName = ArrayManager.ReadString(data, ref i);
			SenderGuildTag = ArrayManager.ReadString(data, ref i);
			AvatarDBID = ArrayManager.ReadUInt64(data, ref i);

			// base...
			byte[] baseData = new byte[data.Length - i];
			Array.Copy(data, i, baseData, 0, baseData.Length);
			base.DeserializeMessage(baseData);
		}

		private void InitRefTypes ()
		{
			Text = string.Empty;
			SenderID = 0;
			SenderName = string.Empty;
			SenderGuildName = string.Empty;
			SenderGuildTag = string.Empty;
			AvatarDBID = 0;
		}
	}

	public class ChatEntryGuildOperationForNetwork : ChatEntryForNetwork
	{
		public ChatEntryGuildOperationForNetwork () { InitRefTypes(); UniqueClassID = 0x627B0C87; }

		// Begin ChatEntryGuildOperationForNetwork members.
		public eGuildOperationType OpType { get; set; }
		public String ActorName { get; set; }
		public String ActeeName { get; set; }

		public override byte[] SerializeMessage ()
		{
			// The payload is OpType, ActorName and ActeeName, followed by the base fields.
			byte[] data = ArrayManager.GetNewArray();
			Int32 i = 0;
			ArrayManager.WriteeGuildOperationType ( ref data, ref i, OpType );
			ArrayManager.WriteString ( ref data, ref i, ActorName );
			ArrayManager.WriteString ( ref data, ref i, ActeeName );

			// base....
			byte[] baseData = base.SerializeMessage();
			if (baseData.Length + i > data.Length)
				Array.Resize<byte> ( ref data, baseData.Length + i );
			Array.Copy ( baseData, 0, data, i, baseData.Length );
			i += baseData.Length;

			Array.Resize< byte > ( ref data, i );
			return data;
		}

		// Each deserialize function is written to match the serialize function above.
		public override void DeserializeMessage ( byte[] data )
		{
			Int32 i = 0;
			OpType = ArrayManager.ReadeGuildOperationType ( data, ref i );
			ActorName = ArrayManager.ReadString ( data, ref i );
			ActeeName = ArrayManager.ReadString ( data, ref i );

			// base...
			byte[] baseData = new byte[data.Length - i];
			Array.Copy ( data, i, baseData, 0, baseData.Length );
			base.DeserializeMessage ( baseData );
		}

		/// <summary>
		/// Has no access modifier, so it is private by default. Like the other InitRefTypes
		/// methods, it runs only from this class's constructor.
		/// </summary>
		void InitRefTypes ()
		{
			OpType = eGuildOperationType.None;
			ActorName = String.Empty;
			ActeeName = String.Empty;
		}
	}

	public class ChatEntryDonationNoticeForNetwork : ChatEntryForNetwork
	{
		public ChatEntryDonationNoticeForNetwork() { InitRefTypes(); UniqueClassID = 0xB09A7DEC; }

		public string DonorName { get; set; }
		public string RecipientName { get; set; }
		public Int32 ShardType { get; set; }
		/// <summary>
		/// Declared as UInt16, so amounts above 65535 cannot be stored.
		/// </summary>
		public UInt16 DonationAmount { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			Int32 i = 0;
			// The payload is DonorName, RecipientName, ShardType and DonationAmount, followed by
			// the base fields.
			ArrayManager.WriteString ( ref data, ref i, DonorName );
			ArrayManager.WriteString ( ref data, ref i, RecipientName );
			ArrayManager.WriteInt32 ( ref data, ref i, ShardType );
			ArrayManager.WriteUInt16 ( ref data, ref i, DonationAmount );

			// base....
			byte[] baseData = base.SerializeMessage();
			if (baseData.Length + i > data.Length)
				Array.Resize<byte>(ref data, baseData.Length + i);
			Array.Copy(baseData, 0, data, i, baseData.Length);
			i += baseData.Length;

			Array.Resize<byte>(ref data, i);
			return data;
		}

		// Each deserialize function is written to match the serialize function above.
		public override void DeserializeMessage(byte[] data)
		{
			Int32 i = 0;
			DonorName = ArrayManager.ReadString ( data, ref i );
			RecipientName = ArrayManager.ReadString ( data, ref i );
			ShardType = ArrayManager.ReadInt32 ( data, ref i );
			DonationAmount = ArrayManager.ReadUInt16 ( data, ref i );

			// base...
			byte[] baseData = new byte[data.Length - i];
			Array.Copy ( data, i, baseData, 0, baseData.Length );
			base.DeserializeMessage ( baseData );
		}

		void InitRefTypes()
		{
			DonorName = String.Empty;
			RecipientName = String.Empty;
			ShardType = 0;
			DonationAmount = 0;
		}
	};

	public class ChatEntryFriendlyGameNoticeForNetwork : ChatEntryForNetwork
	{
		public ChatEntryFriendlyGameNoticeForNetwork() { InitRefTypes(); UniqueClassID = 0x4D77CB49; }

		public String HostName { get; set; }
		public String GuestName { get; set; }
		public UInt64 GuildID { get; set; }
		public eFriendlyGameRequestStatus Status { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			Int32 i = 0;
			// The payload is HostName, GuestName, GuildID and Status, followed by the base fields.
			ArrayManager.WriteString(ref data, ref i, HostName);
			ArrayManager.WriteString(ref data, ref i, GuestName);
			ArrayManager.WriteUInt64(ref data, ref i, GuildID);
			ArrayManager.WriteeFriendlyGameRequestStatus(ref data, ref i, Status);

			// base....
			byte[] baseData = base.SerializeMessage();
			if (baseData.Length + i > data.Length)
				Array.Resize<byte>(ref data, baseData.Length + i);
			Array.Copy(baseData, 0, data, i, baseData.Length);
			i += baseData.Length;

			Array.Resize<byte>(ref data, i);
			return data;
		}

		// Each deserialize function is written to match the serialize function above.
		public override void DeserializeMessage(byte[] data)
		{
			Int32 i = 0;
			HostName = ArrayManager.ReadString(data, ref i);
			GuestName = ArrayManager.ReadString(data, ref i);
			GuildID = ArrayManager.ReadUInt64(data, ref i);
			Status = ArrayManager.ReadeFriendlyGameRequestStatus(data, ref i);

			// base...
			byte[] baseData = new byte[data.Length - i];
			Array.Copy(data, i, baseData, 0, baseData.Length);
			base.DeserializeMessage(baseData);
		}

		void InitRefTypes()
		{
			HostName = String.Empty;
			GuestName = String.Empty;
			GuildID = 0;
			Status = eFriendlyGameRequestStatus.None;
		}
	};

	public class ChatEntrySystemMessageForNetwork : ChatEntryForNetwork
	{
		public ChatEntrySystemMessageForNetwork() { InitRefTypes(); UniqueClassID = 0xD31C7587; }

		public eChatSystemMessageType SystemMessage { get; set; }
		public String GlobalMuteDetails { get; set; }
		public DateTime GlobalMuteCooldown { get; set; }

		public override byte[] SerializeMessage()
		{
			byte[] data = ArrayManager.GetNewArray();
			Int32 i = 0;
			ArrayManager.WriteeChatSystemMessageType(ref data, ref i, SystemMessage);
			ArrayManager.WriteString(ref data, ref i, GlobalMuteDetails);
			// A DateTime is written here ahead of the base fields, and the base fields add their
			// own CreatedOn DateTime after it. A read out of order would therefore not fail on
			// type, only on meaning.
			ArrayManager.WriteDateTime(ref data, ref i, GlobalMuteCooldown);

			// base....
			byte[] baseData = base.SerializeMessage();
			if (baseData.Length + i > data.Length)
				Array.Resize<byte>(ref data, baseData.Length + i);
			Array.Copy(baseData, 0, data, i, baseData.Length);
			i += baseData.Length;

			Array.Resize<byte>(ref data, i);
			return data;
		}

		// Each deserialize function is written to match the serialize function above.
		public override void DeserializeMessage(byte[] data)
		{
			Int32 i = 0;
			SystemMessage = ArrayManager.ReadeChatSystemMessageType(data, ref i);
			GlobalMuteDetails = ArrayManager.ReadString(data, ref i);
			GlobalMuteCooldown = ArrayManager.ReadDateTime(data, ref i);

			// base...
			byte[] baseData = new byte[data.Length - i];
			Array.Copy(data, i, baseData, 0, baseData.Length);
			base.DeserializeMessage(baseData);
		}

		void InitRefTypes()
		{
			SystemMessage = eChatSystemMessageType.None;
			GlobalMuteDetails = String.Empty;
			// Defaults to DateTime.MinValue, which is also the default used for CreatedOn.
			GlobalMuteCooldown = DateTime.MinValue;
		}
	}
}
