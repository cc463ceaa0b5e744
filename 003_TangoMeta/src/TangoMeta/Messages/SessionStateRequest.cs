/*
 * Sends the last successful batch ID under the name SS, as a version word followed by one int.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class SessionStateRequest : BaseMessage {
		public  const string MessageName = "SS";	//	Session State
		private const uint cCurrentBinaryVersion = 0;

		public int LastSuccessfulBatchId	{ get; set; }

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// The version is dropped without a check, so the int is always read next.
			reader.ReadUInt();	//	throw away binary version for now
			LastSuccessfulBatchId = reader.ReadInt();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
            writer.Write(cCurrentBinaryVersion);
			writer.Write(LastSuccessfulBatchId);
		}
	}
}
