/*
 * Returns an FTangoSession under the name CAN_AUTH_RESULT; the body is a version word and then the
 * session object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class CanAuthResult: BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "CAN_AUTH_RESULT";

		public FTangoSession Session { get; set; }
		public override string GetMessageName		() { return MessageName; }

		public CanAuthResult() { }
		public CanAuthResult(FTangoSession session) { Session = session; }

		public override bool ChildBinRead(FBinReader reader) {
			// No version check is made: the session object is read directly after the discarded
			// version.
			reader.ReadUInt();	//	throw away binary version for now
			Session = reader.ReadBinaryObject<FTangoSession>();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Session);
		}
	}
}
