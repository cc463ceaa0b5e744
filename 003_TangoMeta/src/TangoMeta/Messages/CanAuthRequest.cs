/*
 * Carries an FTangoAuth under the name CAN_AUTH, as a version word followed by the auth object.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class CanAuthRequest: BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "CAN_AUTH";

		public FTangoAuth Auth { get; set; }
		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// The version is discarded, so every version is read with the same single-object
			// layout.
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
