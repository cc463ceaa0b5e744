/*
 * The reply to a ping, under the name RESPONSE_PING, with only a version word as its body.
 */
using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class ResponsePing : BaseMessage {
		public const string MessageName = "RESPONSE_PING";
		private const uint cCurrentVersion = 0;

		public uint Version { get; set; }

		public ResponsePing() {}

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// Kept in Version; 0 is the only accepted value, and anything higher fails the read.
			Version = reader.ReadUInt();
			if (Version > cCurrentVersion) {
				FCore.Warning("ResponsePing packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
				return false;
			}
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);
		}
	}
}
