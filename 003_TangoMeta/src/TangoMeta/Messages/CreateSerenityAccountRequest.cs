/*
 * Carries an FTangoAuth under the name CREATE_SERENITY_ACCOUNT, as a version word followed by the
 * auth object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class CreateSerenityAccountRequest : BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "CREATE_SERENITY_ACCOUNT";

		public override string GetMessageName() { return MessageName; }

		public FTangoAuth	Auth { get; set; }

		public CreateSerenityAccountRequest() { }
		/// <summary>
		/// Chains to the parameterless constructor, and through it to the base one, so SendTimeUtc
		/// is stamped before Auth is set.
		/// </summary>
		public CreateSerenityAccountRequest(FTangoAuth auth): this() {
			Auth = auth;
		}

		public override bool ChildBinRead(FBinReader reader) {
			reader.ReadUInt();	//	throw away binary version for now
			Auth = reader.ReadBinaryObject<FTangoAuth>();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Auth);
		}
	}
}
