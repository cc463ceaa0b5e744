/*
 * Reports whether a logout happened, under the name rLO, as a version word and one flag; versions
 * above 0 are rejected.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class ResponseLogOut : BaseMessage {
		public  const string MessageName = "rLO";
		private const uint cCurrentBinaryVersion = 0;

		public bool DidLogOut					{ get; set; }

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// A rejected version returns false, which makes BaseMessage.BinRead return null
			// instead of a message with DidLogOut unset.
			uint binaryVersion = reader.ReadUInt();
			if (binaryVersion > cCurrentBinaryVersion) {
				FCore.Warning("ResponseLogOut packet version ({0}) is a higher than we understand ({1})", binaryVersion, cCurrentBinaryVersion);
				return false;
			}

			DidLogOut						= reader.ReadBool();

			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);

			writer.Write(DidLogOut);
		}
	}
}
