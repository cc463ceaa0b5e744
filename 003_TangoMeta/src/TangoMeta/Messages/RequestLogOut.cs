/*
 * Sends a device ID under the name RLO after a version word; the reader rejects any version above
 * 0 by returning false.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class RequestLogOut : BaseMessage {
		public  const string MessageName = "RLO";
		private const uint cCurrentBinaryVersion = 0;

		public string			DeviceId					{ get; set; }

		public override string GetMessageName() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			// The version is kept only in this local and is not stored on the message, unlike the
			// messages that keep it in a Version property.
			uint binaryVersion = reader.ReadUInt();
			if (binaryVersion > cCurrentBinaryVersion) {
				FCore.Warning("RequestLogOut packet version ({0}) is a higher than we understand ({1})", binaryVersion, cCurrentBinaryVersion);
				return false;
			}

			DeviceId						= reader.ReadString();

			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);

			writer.Write(DeviceId);
		}
	}
}
