using MiniJson2;

using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	/// <summary>
	/// Asks for the list of snapshots; the body holds only a version number.
	/// </summary>
	public class ListFrozenStates : BaseMessage {
		private const uint	cCurrentBinaryVersion = 0;
		public  const string MessageName = "LFS";

		public uint BinaryVersion;

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// Stored without comparison; any version is accepted.
			BinaryVersion = reader.ReadUInt();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
