/*
 * Requests a nickname under the name SNN; the body is a version word and the nickname string.
 */
using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class SetNickname : BaseMessage {
		public  const string MessageName = "SNN";			//	stands for SetNickname
		private const uint cCurrentVersion = 1;

		public string	Nickname	{ get; set; }

		public SetNickname() {
			Nickname = "";
		}

		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			uint version = reader.ReadUInt();
			if (version > cCurrentVersion) {
				FCore.Warning("SetNickname packet version ({0}) is a higher than we understand ({1})", version, cCurrentVersion);
				return false;
			}

			Nickname = reader.ReadString();
			// Version 0 bodies carry one extra flag after the name. It must be consumed so that a
			// message nested in a list or carrier does not leave the reader one field behind.
			if (version == 0)
				reader.ReadBool();	//	no longer used

			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);
			writer.Write(Nickname);
		}
	}
}
