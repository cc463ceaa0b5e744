/*
 * Carries an FMetaCommandBatchResult under the name BATCH, as a version word followed by the
 * result object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class MetaBatchResultMessage : BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "BATCH";

		public FMetaCommandBatchResult BatchResult { get; set; }
		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// No version check: the result object is read straight after the dropped version word.
			reader.ReadUInt();	//	throw away binary version for now
			BatchResult = reader.ReadBinaryObject<FMetaCommandBatchResult>();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			writer.Write(BatchResult);
		}
	}
}
