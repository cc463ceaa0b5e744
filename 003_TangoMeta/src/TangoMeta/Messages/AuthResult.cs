/*
 * Returns an FTangoSession under the name AUTH_RESULT, serialized as a version word and the
 * session object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class AuthResult: BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "AUTH_RESULT";

		public FTangoSession Session { get; set; }
		public override string GetMessageName		() { return MessageName; }

		public AuthResult() { }
		public AuthResult(FTangoSession session) { Session = session; }

		public override bool ChildBinRead(FBinReader reader) {
			// The version is read only to move past it; the session object is read next, whatever
			// version was sent.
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
