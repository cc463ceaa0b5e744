/*
 * Returns an FTangoSession under the name CREATE_SERENITY_ACCOUNT_RESULT, with the same
 * version-then-session layout as AuthResult.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	//	this is the same message code that authresult uses
	public class CreateSerenityAccountResult : BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "CREATE_SERENITY_ACCOUNT_RESULT";

		public override string GetMessageName() { return MessageName; }

		public FTangoSession Session { get; set; }

		public CreateSerenityAccountResult() { }
		public CreateSerenityAccountResult(FTangoSession session): this() {
			Session = session;
		}

		public override bool ChildBinRead(FBinReader reader) {
			// The version is read and dropped, so the session object always follows it directly.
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
