using System;
using System.Collections.Generic;
using NetworkProtocols;

/// <summary>
/// Keeps the history of each chat room the player is in (global, guild), keyed by room ID, from
/// the master server's chat messages, and sends the player's chat lines and reports.
/// </summary>
public class FChatManager
{
	public FChatManager()
	{
		ChatHistory = new Dictionary<ulong, FChatChannel>();
		Init();
	}

	public Dictionary<ulong, FChatChannel> ChatHistory { get; protected set; }

	public void Init()
	{
		// Clearing first lets Init run again without Add throwing on duplicate keys.
		mMessageHandlers.Clear();
		mMessageHandlers.Add(typeof(ResponseGetGlobalChatRoom), Handle_ResponseGetGlobalChatRoom);
		mMessageHandlers.Add(typeof(JoinChatRoomPush), Handle_JoinChatRoomPush);
		mMessageHandlers.Add(typeof(BroadcastChatToRoom), Handle_BroadcastChatToRoom);
		mMessageHandlers.Add(typeof(ResponseReportChatUser), Handle_ResponseReportChatUser);
	}

	/// <summary>
	/// Asks for the global room, preferring the one we were in before a reconnect.
	/// </summary>
	public void OnConnected()
	{
		if (!FApp.MetaConnection.CanSendMessage(true))
			return;

		RequestGetGlobalChatRoom req = new RequestGetGlobalChatRoom();
		req.PreferredChatID = GetChatChannelOfType(eChatRoomType.Global);
		FApp.MetaConnection.SendMessageToServer(req);
	}

	/// <summary>
	/// Forgets every room, as when another account logs in.
	/// </summary>
	public void Reset()
	{
		ChatHistory.Clear();
	}

	/// <summary>
	/// Returns 0 when the player is in no room of that type.
	/// </summary>
	public ulong GetChatChannelOfType(eChatRoomType chatRoomType)
	{
		foreach (FChatChannel channel in ChatHistory.Values)
		{
			if (channel.ChatRoomType == chatRoomType)
				return channel.ChatChannelID;
		}
		return 0;
	}

	public void SendChat(string text, ulong chatChannel)
	{
		if (string.IsNullOrEmpty(text) || chatChannel == 0 || !FApp.MetaConnection.CanSendMessage(true))
			return;

		RequestSendChat req = new RequestSendChat();
		req.ChatRoomID = chatChannel;
		req.Text = text;
		FApp.MetaConnection.SendMessageToServer(req);
	}

	public void SendChatReport(ulong chatChannel, string userName, eChatReportReason reason)
	{
		if (!FApp.MetaConnection.CanSendMessage(true))
			return;

		RequestReportChatUser req = new RequestReportChatUser();
		req.ChatID = chatChannel;
		req.Username = userName;
		req.Reason = reason;
		FApp.MetaConnection.SendMessageToServer(req);
	}

	public void AddChatChannelUpdatedEvent(Action<ulong> action)
	{
		// Removing first keeps a handler from being added twice when it subscribes again.
		OnChatChannelUpdated -= action;
		OnChatChannelUpdated += action;
	}

	public void AddChatReportResponseEvent(Action<eChatReportStatus> action)
	{
		OnChatReportResponse -= action;
		OnChatReportResponse += action;
	}

	public void RemoveChatReportResponseEvent(Action<eChatReportStatus> action)
	{
		OnChatReportResponse -= action;
	}

	/// <summary>
	/// Returns false for unhandled message types so the caller can try other handlers.
	/// </summary>
	public bool OnBotNetMessage(BotNetMessage message)
	{
		Type t = message.GetType();
		if(mMessageHandlers.ContainsKey(t))
		{
			mMessageHandlers[t](message);
		}
		else
		{
			return false;
		}
		return true;
	}

	protected void Handle_ResponseGetGlobalChatRoom(BotNetMessage msg)
	{
		ResponseGetGlobalChatRoom res = (ResponseGetGlobalChatRoom)msg;
		JoinRoom(res.RoomState);
	}

	protected void Handle_JoinChatRoomPush(BotNetMessage msg)
	{
		JoinChatRoomPush push = (JoinChatRoomPush)msg;
		JoinRoom(push.RoomState);
	}

	protected void Handle_BroadcastChatToRoom(BotNetMessage msg)
	{
		BroadcastChatToRoom push = (BroadcastChatToRoom)msg;
		FChatChannel channel;
		if (push.ChatEntry == null || !ChatHistory.TryGetValue(push.ChatEntry.ChatRoomID, out channel))
			return;

		AddEntry(channel, push.ChatEntry, true);
		if (OnChatChannelUpdated != null)
			OnChatChannelUpdated(channel.ChatChannelID);
	}

	protected void Handle_ResponseReportChatUser(BotNetMessage msg)
	{
		ResponseReportChatUser res = (ResponseReportChatUser)msg;
		if (OnChatReportResponse != null)
			OnChatReportResponse(res.Status);
	}

	/// <summary>
	/// A room joined again replaces the old one, history included. Only one room of each type is
	/// kept, so joining a new guild room drops the previous guild's.
	/// </summary>
	protected void JoinRoom(ChatRoomState roomState)
	{
		if (roomState == null || roomState.ChatID == 0)
			return;

		ulong oldChannel = GetChatChannelOfType(roomState.ChatRoomType);
		if (oldChannel != 0)
			ChatHistory.Remove(oldChannel);

		FChatChannel channel = new FChatChannel(roomState.ChatID, roomState.ChatRoomType);
		if (roomState.History != null)
		{
			foreach (ChatEntryForNetwork entry in roomState.History)
				AddEntry(channel, entry, false);
		}
		ChatHistory[channel.ChatChannelID] = channel;

		if (OnChatChannelUpdated != null)
			OnChatChannelUpdated(channel.ChatChannelID);
	}

	/// <summary>
	/// Only chat lines are shown; other entry kinds are left out of the history.
	/// </summary>
	protected void AddEntry(FChatChannel channel, ChatEntryForNetwork entry, bool addToUnread)
	{
		ChatEntryTextWithAvatarDBIDForNetwork withAvatar = entry as ChatEntryTextWithAvatarDBIDForNetwork;
		if (withAvatar != null)
		{
			channel.AddChat(new FChatChannelEntry(withAvatar.SenderID, withAvatar.SenderName, withAvatar.Text, withAvatar.CreatedOn, withAvatar.SenderGuildName, withAvatar.AvatarDBID), addToUnread);
			return;
		}

		ChatEntryTextForNetwork text = entry as ChatEntryTextForNetwork;
		if (text != null)
		{
			channel.AddChat(new FChatChannelEntry(text.SenderID, text.SenderName, text.Text, text.CreatedOn, text.SenderGuildName, 0), addToUnread);
		}
	}

	protected event Action<ulong> OnChatChannelUpdated;
	protected event Action<eChatReportStatus> OnChatReportResponse;
	protected Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();
}
