/*
 * Pushes a purchase outcome under the name XRP: a 64-bit purchase ID, a 32-bit pack ID and a ready
 * flag after a version word.
 */
using System;

using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class XsollaResultPush : BaseMessage {
		public const string MessageName = "XRP";
		private const uint cCurrentVersion = 0;

		public uint Version 				{ get; set; }

		public UInt64 XsollaPurchaseID	{ get; set; }
        public UInt32 PackDBID          { get; set; }
        public Boolean ReadyToClaim     { get; set; }

        public override bool ChildBinRead(FBinReader reader)
        {
			// Stored but not checked, so a newer version is read with this layout.
			Version = reader.ReadUInt();

			// Field widths must match the writer: unsigned 64-bit, then unsigned 32-bit, then a
			// bool.
			XsollaPurchaseID = reader.ReadUlong();
			PackDBID = reader.ReadUInt();
            ReadyToClaim = reader.ReadBool();

			return true;
		}

		public override void ChildBinWrite(FBinWriter writer)
        {
			writer.Write(cCurrentVersion);

			writer.Write(XsollaPurchaseID);
			writer.Write(PackDBID);
            writer.Write(ReadyToClaim);
		}

		public override string GetMessageName()
        {
			return MessageName;
		}
	}	//	XsollaResultPush
}
