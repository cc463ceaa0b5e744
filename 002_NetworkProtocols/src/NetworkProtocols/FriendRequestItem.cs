/*
 * Holds one friend-request entry and converts it to and from a byte array in a fixed field order:
 * account id, three strings, three 32-bit ints, presence and the seen flag. SerializeMessage
 * writes each field through ArrayManager while advancing one shared Index. DeserializeMessage
 * reads the same fields back from offset zero in the same order, so any field change must be made
 * in both methods together.
 */
using System;

namespace NetworkProtocols
{
	public class FriendRequestItem
	{
		public FriendRequestItem()
		{
			InitRefTypes();
		}
		public ulong AccountSUID { get; set; }
		public string PlayerName { get; set; }
		public string GuildTag { get; set; }
		public string GuildName { get; set; }
		public int AvatarDBID { get; set; }
		public int RankedScore { get; set; }
		public int Level { get; set; }
		public ePlayerPresence Presence { get; set; }
		public bool SeenByPlayer { get; set; }
		public byte[] SerializeMessage()
		{
			byte[] newArray = ArrayManager.GetNewArray();
			int Index = 0;
			ArrayManager.WriteUInt64(ref newArray, ref Index, AccountSUID);
			ArrayManager.WriteString(ref newArray, ref Index, PlayerName);
			ArrayManager.WriteString(ref newArray, ref Index, GuildTag);
			ArrayManager.WriteString(ref newArray, ref Index, GuildName);
			ArrayManager.WriteInt32(ref newArray, ref Index, AvatarDBID);
			ArrayManager.WriteInt32(ref newArray, ref Index, RankedScore);
			ArrayManager.WriteInt32(ref newArray, ref Index, Level);
			ArrayManager.WriteePlayerPresence(ref newArray, ref Index, Presence);
			ArrayManager.WriteBoolean(ref newArray, ref Index, SeenByPlayer);
			// Shrinks the buffer to Index, the count of bytes actually written, so the result
			// carries no unused tail.
			Array.Resize<byte>(ref newArray, Index);
			return newArray;
		}
		public void DeserializeMessage(byte[] data)
		{
			int Index = 0;
			AccountSUID = ArrayManager.ReadUInt64(data, ref Index);
			PlayerName = ArrayManager.ReadString(data, ref Index);
			GuildTag = ArrayManager.ReadString(data, ref Index);
			GuildName = ArrayManager.ReadString(data, ref Index);
			AvatarDBID = ArrayManager.ReadInt32(data, ref Index);
			RankedScore = ArrayManager.ReadInt32(data, ref Index);
			Level = ArrayManager.ReadInt32(data, ref Index);
			Presence = ArrayManager.ReadePlayerPresence(data, ref Index);
			SeenByPlayer = ArrayManager.ReadBoolean(data, ref Index);
		}
		/// <summary>
		/// Runs from the constructor so the three strings start as empty strings and the presence
		/// starts as PlayerPresence_None before any serialization.
		/// </summary>
		private void InitRefTypes()
		{
			AccountSUID = 0;
			PlayerName = string.Empty;
			GuildTag = string.Empty;
			GuildName = string.Empty;
			AvatarDBID = 0;
			RankedScore = 0;
			Level = 0;
			Presence = ePlayerPresence.PlayerPresence_None;
			SeenByPlayer = false;
		}
	}
}
