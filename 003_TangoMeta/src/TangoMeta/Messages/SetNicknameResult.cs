/*
 * Returns the outcome of a nickname request under the name SNNR, as an FNicknameResultData and a
 * status message. Version 0 bodies spell the status as text, which is parsed here into the enum,
 * and carry the suggested name as a separate string. Version 1 bodies hold the result object
 * instead. Writing always uses version 1.
 */
using FCore = FCoreUtil;
using TangoMeta.Messages;

namespace TangoMeta.Messages {
	public class SetNicknameResult : BaseMessage {
		public  const string MessageName = "SNNR";	//	stands for SetNicknameResult
		private const uint cCurrentVersion = 1;

		public FNicknameResultData ResultData { get; set; }
		public string StatusMessage { get; set; }

		public SetNicknameResult() {
			StatusMessage = "";
		}

		public override string GetMessageName		() { return MessageName; }

		public override bool ChildBinRead(FBinReader reader) {
			uint version = reader.ReadUInt();
			if (version > cCurrentVersion) {
				FCore.Warning("SetNicknameResult packet version ({0}) is a higher than we understand ({1})", version, cCurrentVersion);
				return false;
			}

			if (version == 0) {
				string nicknameResult = reader.ReadString();
				NicknameResultStatus status = NicknameResultStatus.None;
				// Text that does not name a NicknameResultStatus value falls back to None rather
				// than failing the read.
				if (!FEnum.TryParse<NicknameResultStatus>(nicknameResult, ref status))
					status = NicknameResultStatus.None;

				ResultData = new FNicknameResultData();
				ResultData.Status = status;
				ResultData.SuggestedName = reader.ReadString();
				// A version 0 body holds StatusMessage once, after the suggested name.
				StatusMessage = reader.ReadString();
			}
			else {
				// The false flag matches the one passed to Write in ChildBinWrite, so both ends
				// use the same object form.
				ResultData = reader.ReadBinaryObject<FNicknameResultData>(false);
			}
			
			if (version != 0)
				StatusMessage = reader.ReadString();

			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentVersion);
			writer.Write(ResultData, false);
			writer.Write(StatusMessage);
		}
	}
}
