// Stands in for the master server's chat: the global room every player joins, a room for each guild, chat lines
// broadcast to a room's members with the room's recent history for those who join, and chat reports.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;

namespace MasterServer
{
	class ChatRoom
	{
		public ulong ID;
		public eChatRoomType Type;
		public string Name;
		public readonly HashSet<ulong> Members = new HashSet<ulong>();
		public readonly List<ChatEntryForNetwork> History = new List<ChatEntryForNetwork>();
	}

	public partial class Master
	{
		/// <summary>
		/// The lines a room keeps for those who join it later.
		/// </summary>
		const int cChatHistoryLength = 50;

		readonly Dictionary<ulong, ChatRoom> mChatRooms = new Dictionary<ulong, ChatRoom>();
		ulong mNextChatRoomId = 1;
		ChatRoom mGlobalChatRoom;

		void AddChatHandlers()
		{
			// On connecting the client asks for the global room; a member of a guild is pushed its room too.
			On<RequestGetGlobalChatRoom>((from, request) => {
				if (mGlobalChatRoom == null)
					mGlobalChatRoom = NewChatRoom(eChatRoomType.Global, "Global");
				mGlobalChatRoom.Members.Add(from.AccountId);
				from.Send(new ResponseGetGlobalChatRoom { RoomState = StateOf(mGlobalChatRoom) });
				Guild guild = Social(from.AccountId).Guild;
				if (guild != null)
					JoinChatRoom(guild.ChatRoom, from.AccountId);
			});
			On<RequestSendChat>((from, request) => {
				ChatRoom room;
				if (string.IsNullOrEmpty(request.Text) || !mChatRooms.TryGetValue(request.ChatRoomID, out room) || !room.Members.Contains(from.AccountId))
					return;
				SocialPlayer sender = Social(from.AccountId);
				ChatEntryTextWithAvatarDBIDForNetwork entry = new ChatEntryTextWithAvatarDBIDForNetwork {
					ChatRoomID = room.ID,
					CreatedOn = DateTime.UtcNow,
					Text = request.Text,
					SenderID = sender.AccountId,
					SenderName = sender.Name,
					SenderGuildName = sender.Guild != null ? sender.Guild.Name : string.Empty,
					SenderGuildTag = sender.Guild != null ? sender.Guild.Tag : string.Empty,
					AvatarDBID = (ulong)sender.AvatarDBID
				};
				room.History.Add(entry);
				if (room.History.Count > cChatHistoryLength)
					room.History.RemoveAt(0);
				Program.Log("Chat in {0}: {1}: {2}", room.Name, sender.Name, request.Text);
				foreach (ulong member in room.Members.ToList())
					SendTo(member, new BroadcastChatToRoom { ChatEntry = entry });
			});
			On<RequestReportChatUser>((from, request) => {
				ChatRoom room;
				bool known = mChatRooms.TryGetValue(request.ChatID, out room) && room.Members.Contains(from.AccountId) && SocialByName(request.Username) != null;
				if (known)
					Program.Log("Chat report: {0} reports {1} in {2} ({3})", Social(from.AccountId).Name, request.Username, room.Name, request.Reason);
				from.Send(new ResponseReportChatUser { Status = known ? eChatReportStatus.Success : eChatReportStatus.None });
			});
		}

		ChatRoom NewChatRoom(eChatRoomType type, string name)
		{
			ChatRoom room = new ChatRoom { ID = mNextChatRoomId++, Type = type, Name = name };
			mChatRooms[room.ID] = room;
			return room;
		}

		void JoinChatRoom(ChatRoom room, ulong accountId)
		{
			room.Members.Add(accountId);
			SendTo(accountId, new JoinChatRoomPush { RoomState = StateOf(room) });
		}

		/// <summary>
		/// A player who goes offline stops hearing the rooms; their guild's room takes them back when they next ask
		/// for the global one.
		/// </summary>
		void LeaveChatRooms(SocialPlayer player)
		{
			foreach (ChatRoom room in mChatRooms.Values)
				room.Members.Remove(player.AccountId);
		}

		static ChatRoomState StateOf(ChatRoom room)
		{
			return new ChatRoomState { ChatID = room.ID, ChatRoomType = room.Type, RoomName = room.Name, History = room.History.ToList() };
		}
	}
}
