/*
 * Keeps the state of one chat channel: an ordered history of display entries, an unread count, and
 * a list of raw network chat entries held for later handling. Entries are either system items
 * built from a panel item type and text, or chat lines that also carry sender, guild and avatar
 * data. Nothing in these classes removes items from either list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FChatChannelEntry {
    /// <summary>
    /// Builds a non-chat entry, so the sender, guild and avatar fields stay at their defaults (zero
    /// or null).
    /// </summary>
    public FChatChannelEntry(FPanelChatItem.Types _type, string _text, DateTime _timeStamp) {
        EntryType = _type;
        Text = _text;
        TimeStamp = _timeStamp;
    }
    /// <summary>
    /// Chat lines always get the Chat entry type, whatever the caller would display them as.
    /// </summary>
    public FChatChannelEntry(ulong _senderID, string _senderName, string _text, DateTime _timeStamp, string _guildName, UInt64 _avatarDBID) {
        EntryType = FPanelChatItem.Types.Chat;
        SenderID = _senderID;
        SenderName = _senderName;
        Text = _text;
        TimeStamp = _timeStamp;

        GuildName = _guildName;
        AvatarDBID = _avatarDBID;
    }

    public FPanelChatItem.Types EntryType { get; protected set; }
    public ulong SenderID { get; protected set; }
    public string SenderName { get; protected set; }
    public string Text { get; protected set; }
    public DateTime TimeStamp { get; protected set; }

    public UInt64 AvatarDBID { get; protected set; }
    public string GuildName { get; protected set; }
}

public class FChatChannel {
    public FChatChannel(ulong _channelID, NetworkProtocols.eChatRoomType _chatRoomType) {
        ChatChannelID = _channelID;
        ChatRoomType = _chatRoomType;
        ChannelHistory = new List<FChatChannelEntry>();
        DelayedProcessingQueue = new List<NetworkProtocols.ChatEntryForNetwork>();
    }

    public ulong ChatChannelID { get; protected set; }
    public NetworkProtocols.eChatRoomType ChatRoomType { get; protected set; }

    public List<FChatChannelEntry> ChannelHistory { get; protected set; }
    public int NumUnreadEntries { get { return mNumUnread; } }
    /// <summary>
    /// Counts only entries added with addToUnread set, so it can differ from ChannelHistory.Count;
    /// ClearUnreadEntries zeroes it and leaves the history in place.
    /// </summary>
    protected int mNumUnread = 0;

    public List<NetworkProtocols.ChatEntryForNetwork> DelayedProcessingQueue { get; protected set; }

    public void AddChat(FChatChannelEntry entry, bool addToUnread = false) {
        ChannelHistory.Add(entry);
        if (addToUnread) mNumUnread++;
    }

    public void QueueForProcessing(NetworkProtocols.ChatEntryForNetwork entry) {
        DelayedProcessingQueue.Add(entry);
    }

    public void ClearUnreadEntries() {
        mNumUnread = 0;
    }
}
