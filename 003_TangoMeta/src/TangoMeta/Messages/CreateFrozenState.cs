/*
 * Sends an optional comment under the name CFS, written as a version word and a nullable string.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class CreateFrozenState : BaseMessage {
		private const uint	cCurrentBinaryVersion = 0;
		public  const string MessageName = "CFS";

		/// <summary>
		/// Holds the version read from the wire; writing ignores it and always sends the current
		/// constant.
		/// </summary>
		public uint BinaryVersion;

		public string Comment;

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
            BinaryVersion = reader.ReadUInt();
			Comment = reader.ReadNullableString();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			// Uses the nullable write form to match ReadNullableString on the read side.
			writer.WriteNullableString(Comment);
		}
	}
}
