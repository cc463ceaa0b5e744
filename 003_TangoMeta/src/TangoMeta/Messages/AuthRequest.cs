/*
 * Carries an FTangoAuth under the name AUTH, serialized as a version word followed by the auth
 * object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class AuthRequest: BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "AUTH";

		public FTangoAuth Auth { get; set; }
		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// Any version is accepted, so every body is read as a single FTangoAuth.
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
