/*
 * An empty ping under the name REQUEST_PING whose body is only a version word.
 */
using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class RequestPing : BaseMessage {
		public const string MessageName = "REQUEST_PING";
		private const uint cCurrentVersion = 0;

		public uint Version { get; set; }

		public RequestPing() {}

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// Stored on the message; a value above 0 makes this read return false, so
			// BaseMessage.BinRead returns null.
			Version = reader.ReadUInt();
			if (Version > cCurrentVersion) {
				FCore.Warning("RequestPing packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
				return false;
			}
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);
		}
	}
}
