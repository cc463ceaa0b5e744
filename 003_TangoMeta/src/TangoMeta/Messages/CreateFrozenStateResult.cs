/*
 * Reports a single success flag under the name CFSR, after a version word.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class CreateFrozenStateResult : BaseMessage {
		private const uint	cCurrentBinaryVersion = 0;
		public  const string MessageName = "CFSR";

		/// <summary>
		/// Keeps the version read from the wire; ChildBinWrite ignores it and writes the current
		/// constant.
		/// </summary>
		public uint BinaryVersion;

		public bool Success;

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
            BinaryVersion = reader.ReadUInt();
			Success = reader.ReadBool();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Success);
		}
	}
}
