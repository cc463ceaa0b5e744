/*
 * Pushes a list of FTangoPlayerBan records under the name PLAYER_BAN_PUSH, as a version word and a
 * binary-object list.
 */
using System.Collections.Generic;

using FCore = FCoreUtil;

namespace TangoMeta.Messages {
	public class PlayerBanPush: BaseMessage {
		private const uint cCurrentBinaryVersion = 0;
		public const string MessageName = "PLAYER_BAN_PUSH";

		public List<FTangoPlayerBan>	PlayerBans;

		public PlayerBanPush()
		{
			PlayerBans = new List<FTangoPlayerBan>();
		}

		/// <summary>
		/// Copies the collection's items into a new list, so later changes to the collection do not
		/// show in the message.
		/// </summary>
		public PlayerBanPush(FTangoPlayerBanCollection banCollection)
		{
			PlayerBans = new List<FTangoPlayerBan>(banCollection);
		}
		public override bool ChildBinRead(FBinReader reader) {
			// Any version is read as a plain list, replacing the list made by the constructor.
			reader.ReadUInt();	//	throw away binary version for now
			PlayerBans = reader.ReadBinaryObjectList<FTangoPlayerBan>();
			return true;
		}

		public override void ChildBinWrite(FBinWriter writer) {
			writer.Write(cCurrentBinaryVersion);
			writer.WriteBinaryObjectList(PlayerBans);
		}

		public override string GetMessageName() {
			return MessageName;
		}
	}
}
