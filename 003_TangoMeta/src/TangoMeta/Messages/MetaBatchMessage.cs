/*
 * Carries an FMetaCommandBatch under the name BATCH_RESULT, serialized as a version word and the
 * batch object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class MetaBatchMessage : BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "BATCH_RESULT";

		public FMetaCommandBatch Batch { get; set; }
		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// The version is discarded; the batch object is always read next.
			reader.ReadUInt();	//	throw away binary version for now
			Batch = reader.ReadBinaryObject<FMetaCommandBatch>();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Batch);
		}
	}
}
