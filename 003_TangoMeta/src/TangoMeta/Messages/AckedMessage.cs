/*
 * Wraps a message in a carrier that gets a fresh Guid and takes the payload's send time. It also
 * defines the reply that lists the Guids of received carriers. A carrier serializes its payload
 * whole, with the payload's own base header, after a flag, so the reader can rebuild it through
 * BaseMessage.BinRead. An ack built from a carrier, or grown with Add, collects those same Guids.
 * Both types write a version word first and reject bodies with a higher version by returning
 * false.
 */
using System;
using System.Collections.Generic;

using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class AckedMessageAck : BaseMessage {
		public const string MessageName = "AMA";	//	I didn't want to use the name of the class because this needs to be small
		private const uint cCurrentVersion = 0;

		/// <summary>
		/// Filled in the order of Add calls; ChildBinRead replaces the whole list with the one read
		/// from the wire.
		/// </summary>
		public List<Guid>	MessageIds { get; set; }

		public AckedMessageAck() {
			MessageIds = new List<Guid>();
		}

		public AckedMessageAck(AckedMessageCarrier carrier): this() {
			MessageIds.Add(carrier.MessageId);
		}

		public override string GetMessageName		() { return MessageName; }
		/// <summary>
		/// Null carriers are skipped. Duplicates are not checked, so adding the same carrier twice
		/// lists its Guid twice.
		/// </summary>
		public void Add(AckedMessageCarrier carrier) {
			if (carrier == null)
				return;
			MessageIds.Add(carrier.MessageId);
		}

		public override bool ChildBinRead(FBinReader reader) {
			uint version = reader.ReadUInt();
			if (version > cCurrentVersion) {
				FCore.Warning("AckedMessageAck packet version ({0}) is a higher than we understand ({1})", version, cCurrentVersion);
				return false;
			}
			MessageIds = reader.ReadGuidList();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);
			writer.Write(MessageIds);
		}
	}

	public class AckedMessageCarrier : BaseMessage {
		public const string MessageName = "AMC";	//	(this one doesn't really matter because it's never processed by the message hub)
		/// <summary>
		/// Version 0 bodies carry the name and body as strings; version 1 bodies carry a flag and a
		/// nested message. Writing always uses version 1.
		/// </summary>
		private const uint cCurrentBinaryVersion = 1;

		public Guid		MessageId		{ get; set; }
		public DateTime	CreatedOn		{ get; set; }
		public string	CarriedMessageName	{ get; set; }
		public string	CarriedMessageBody	{ get; set; }
		public BaseMessage	CarriedMessage	{ get; set; }

		public AckedMessageCarrier() { }
		/// <summary>
		/// Stamps a new Guid that an AckedMessageAck can echo. CreatedOn comes from the payload's
		/// SendTimeUtc, so it reflects when the payload was made, not when it was wrapped.
		/// </summary>
		public AckedMessageCarrier(BaseMessage payload) {
			FBinWriter writer = new FBinWriter();
			payload.BinWrite(writer);

			MessageId			= Guid.NewGuid();
			CreatedOn			= payload.SendTimeUtc;
			CarriedMessageName	= payload.GetMessageName();
			CarriedMessage		= payload;
		}

		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			uint version = reader.ReadUInt();
			if (version > cCurrentBinaryVersion) {
				FCore.Warning("BotNetMessageCarrier packet version ({0}) is a higher than we understand ({1})", version, cCurrentBinaryVersion);
				return false;
			}
			MessageId = reader.ReadGuid();
			CreatedOn = reader.ReadDateTime();
			// Version 0 layout has no nested message, so CarriedMessage stays null and only the
			// two strings are filled.
			if (version == 0) {
				CarriedMessageName = reader.ReadNullableString();
				CarriedMessageBody = reader.ReadNullableString();
			}
			else {
				bool includeMessage = reader.ReadBool();
				if (includeMessage) {
					// The nested message is read with its full base header. If its own
					// ChildBinRead rejects the body, it comes back null and CarriedMessageName is
					// left unset.
					CarriedMessage = BaseMessage.BinRead(reader);
					if (CarriedMessage != null)
						CarriedMessageName = CarriedMessage.GetMessageName();
				}
			}
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			writer.Write(MessageId);
			writer.Write(CreatedOn);
			// A null CarriedMessage writes only a false flag, which reads back as a carrier
			// without a payload.
			bool includesMessage = (CarriedMessage != null);
			writer.Write(includesMessage);
			if (includesMessage == true)
				CarriedMessage.BinWrite(writer);
		}
	}
}
