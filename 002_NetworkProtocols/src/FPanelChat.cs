/*
 * Drives a chat panel: a scrolling history of the current global or guild channel, a text entry
 * that sends to that channel, and a player popup with friend, report and friendly-game buttons.
 * Chat manager updates set per-channel dirty flags. The per-frame update runs only while the panel
 * is on stage. It rebuilds the list only when the current channel is dirty, merging guild extras
 * by time. RefreshHistory then lays the list out and restores the user's scroll position on the
 * next frame. Layout(size) must run first, because it sets the sizes RefreshHistory passes to the
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPanelChat : FNode
{
	public enum ChatMode
	{
		cNone,
		cGlobal,
		cGuild
	}

	public Vector2 Size => mSize;

	protected FUICollider mCollider;

	protected FPanelPlayerInfo mPanelPlayerInfo;

	protected FUIScrollListGrid mHistoryList;

	protected FTextEntry mCommandLineEntry;

	protected FSlicedSprite mCommandLineBackground;

	protected FUIButton mReportButton;

	protected FUIButton mAddFriendButton;

	protected FUIButton mRemoveFriendButton;

	protected FUIButton mFriendlyGameButton;

	protected FUIButton mBlockFriendlyGamesButton;

	protected FUIButton mCancelFriendlyGameButton;

	protected FPanelChatItem mSelectedChatItem;

	protected Vector2 mSize = Vector2.zero;

	protected Vector2 mHistoryListSize = Vector2.zero;

	protected Vector2 mHistoryListItemSize = Vector2.zero;

	protected Vector2 mHistoryScrollbarSize = Vector2.zero;

	/// <summary>
	/// Serves as both the entry font size and the history row height. The constructor sets it to 48
	/// on mobile and 36 elsewhere.
	/// </summary>
	protected float mChatSize = 36f;

	/// <summary>
	/// True while a next-frame scroll restore is pending. It stops RefreshHistory from queuing a
	/// second restore and stops HandleUpdate from recording the scroll position in the meantime.
	/// </summary>
	protected bool mChatLayoutInProgress;

	/// <summary>
	/// Records where the guild message of the day was placed in the rebuilt list, or -1 before it
	/// is first placed. While the text stays the same, the notice is reinserted at this index on
	/// each rebuild.
	/// </summary>
	protected int mGuildMOTDIndex = -1;

	protected string mGuildMOTD = string.Empty;

	protected ChatMode mChatMode;

	/// <summary>
	/// Holds the current channel id. Zero means no channel has been chosen yet.
	/// </summary>
	protected ulong mChatChannel;

	protected Action<ulong> mChannelChangeAction;

	/// <summary>
	/// Set once the user presses the guild or global button. After that, HandleAddedToStage no
	/// longer forces guild mode.
	/// </summary>
	protected bool mUserChangedModes;

	/// <summary>
	/// Stores the saved scroll position per channel. A null value means the user was at the bottom,
	/// so the next refresh scrolls to the bottom again.
	/// </summary>
	private Dictionary<ulong, Vector2?> mLastUserScrollPosition = new Dictionary<ulong, Vector2?>();

	protected Dictionary<ulong, bool> mDirtyFlags = new Dictionary<ulong, bool>();

	public FPanelChat(string name)
		: base(name)
	{
		mChatSize = 48f;
		if (!FApp.OnMobile())
		{
			mChatSize = 36f;
		}
		mCollider = new FUICollider(base.Name + ".Collider");
		mCollider.SetParent(this);
		mCollider.ExpandToFill(this);
		// Every chat manager channel update marks that channel dirty. The list is then rebuilt in
		// HandleUpdate only if it is the current channel.
		FApp.ChatManager.AddChatChannelUpdatedEvent(MarkChatChannelDirtyFlag);
		mHistoryList = new FUIScrollListGrid(base.Name + ".HistoryList", FUIScrollListGrid.Orientations.Vertical, true);
		mHistoryList.SetParent(this);
		mHistoryList.ItemsUseScrollNodeAsRootMotionParent = true;
		mHistoryList.CanScrollAgainstTensionWhenHeightFits = true;
		mHistoryList.SetNestedClippingRecursive(true);
		mCommandLineBackground = new FSlicedSprite(base.Name + ".CommandLineBackground", "FrameRoundedCorners3.png");
		mCommandLineBackground.Color = new Color(0.7f, 0.7f, 0.8f);
		mCommandLineBackground.SetParent(this);
		mCommandLineEntry = new FTextEntry(base.Name + ".CommandLineEntry", "DefaultStyleLightStroke", mChatSize, HorizSide.Left, VertSide.CenterY, 512);
		mCommandLineEntry.SetParent(this);
		mCommandLineEntry.AddHandleAppKeyboardFinished(HandleAppKeyboardFinished);
		mReportButton = FUI.Buttons.AllocateStandardButton2(base.Name + ".ReportButton", HandleReportButton);
		mReportButton.SetBackground("SpindleButtonRed.png");
		mAddFriendButton = FUI.Buttons.AllocateStandardButton2("Friends.AddFriendButton", HandleAddFriendButton);
		mAddFriendButton.SetBackground("SpindleButtonGreen.png");
		mRemoveFriendButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.RemoveFriendButton", HandleRemoveFriendButton);
		mRemoveFriendButton.SetBackground("SpindleButtonRed.png");
		mFriendlyGameButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.FriendlyGameButton", HandleRequestFriendlyGame);
		mFriendlyGameButton.SetBackground("SpindleButtonGreen.png");
		mBlockFriendlyGamesButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.BlockFriendlyGames", HandleBlockFriendlyGames);
		mBlockFriendlyGamesButton.SetBackground("SpindleButtonRed.png");
		mCancelFriendlyGameButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.CancelFriendlyGameButton", HandleCancelHostingDirectFriendlyGame);
		mCancelFriendlyGameButton.SetBackground("SpindleButtonWarden.png");
	}

	public void AddChannelChangeAction(Action<ulong> changeAction)
	{
		// Removing before adding keeps repeated calls with the same delegate down to a single
		// subscription.
		mChannelChangeAction -= changeAction;
		mChannelChangeAction += changeAction;
	}

	public void SetWaitingMessage(string msg)
	{
		mCommandLineEntry.SetWiatingMessage(msg);
	}

	public void MarkChatChannelDirtyFlag(ulong channelID)
	{
		if (mDirtyFlags.ContainsKey(channelID))
		{
			mDirtyFlags[channelID] = true;
		}
		else
		{
			mDirtyFlags.Add(channelID, value: true);
		}
	}

	/// <summary>
	/// Channels that have never been marked report as clean.
	/// </summary>
	protected bool IsChatChannelDirty(ulong channelID)
	{
		if (mDirtyFlags.ContainsKey(channelID))
		{
			return mDirtyFlags[channelID];
		}
		return false;
	}

	protected void ClearChatChannelDirtyFlag(ulong channelID)
	{
		// Only resets channels that already have an entry. It never adds one.
		if (mDirtyFlags.ContainsKey(channelID))
		{
			mDirtyFlags[channelID] = false;
		}
	}

	public void Layout(Vector2 size)
	{
		// Example on desktop (chat size 36) with size 400x600: the input background is 384x54 and
		// the entry 368x54. The list is 376x510 (600-54-36), rows are 332x36 (376-32-12), and the
		// scrollbar is 32x510.
		mSize = size;
		Vector2 margin = new Vector2(12f, 12f);
		Vector2 inputFieldBkSize = new Vector2(mSize.x - 16f, mChatSize * 1.5f);
		Vector2 inputFieldEntrySize = new Vector2(inputFieldBkSize.x - 16f, inputFieldBkSize.y);
		mHistoryListSize = new Vector2(mSize.x - margin.x * 2f, mSize.y - inputFieldBkSize.y - margin.y * 3f);
		mHistoryListItemSize = new Vector2(mHistoryListSize.x - 32f - margin.x, mChatSize);
		mHistoryScrollbarSize = new Vector2(32f, mHistoryListSize.y);
		mHistoryList.DockInside(this, InnerDock.Center, mHistoryListSize, 0f, 0f - margin.y);
		mCommandLineBackground.DockInside(this, InnerDock.BottomRight, inputFieldBkSize, 8f, 8f);
		mCommandLineEntry.DockInside(mCommandLineBackground, InnerDock.Left, inputFieldEntrySize);
		// Clears only when the entry is already empty, so text the user has typed survives a
		// relayout.
		ClearCommandLine(onlyIfEmpty: true);
		RefreshHistory();
	}

	/// <summary>
	/// Pushes the current sizes into the list and relays it out. It then queues one next-frame step
	/// that restores the channel's saved scroll position or scrolls to the bottom. While that step
	/// is pending, further calls only relay out.
	/// </summary>
	public void RefreshHistory()
	{
		mHistoryList.UpdateSizes(mHistoryListSize, mHistoryListItemSize, mHistoryScrollbarSize);
		mHistoryList.LayoutListContents(true, false);
		mHistoryList.MarkDirtyRecursive();
		if (!mChatLayoutInProgress)
		{
			mChatLayoutInProgress = true;
			Vector2? lastScrollPos;
			// The lookup is captured now. A missing entry and a null entry (user at the bottom)
			// both lead to ScrollToBottom.
			bool hasLastScrollPos = mLastUserScrollPosition.TryGetValue(mChatChannel, out lastScrollPos);
			FGameUtil.ExecuteNextFrame(delegate
			{
				if (hasLastScrollPos && lastScrollPos.HasValue)
				{
					mHistoryList.SetScrollPosition(lastScrollPos.Value);
				}
				else
				{
					mHistoryList.ScrollToBottom();
				}
				mChatLayoutInProgress = false;
			});
		}
		// Re-applying the current mode also marks the current channel dirty, clears its unread
		// entries and notifies channel listeners.
		SetChatMode(mChatMode, syncButtons: true);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.Instance.AddSignalUpdate(HandleUpdate);
		// With no guild manager or no guild, the panel uses global chat. With a guild, it switches
		// to guild chat unless the user has already picked a mode.
		if (FApp.GuildManager == null || FApp.GuildManager.CurrentState != GuildManagerState.HasGuild)
		{
			SetChatMode(ChatMode.cGlobal);
		}
		else if (!mUserChangedModes)
		{
			SetChatMode(ChatMode.cGuild);
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Unregistering here means HandleUpdate only runs while the panel is on stage.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	public void SendChat(string text)
	{
		FApp.ChatManager.SendChat(text, mChatChannel);
	}

	public ulong GetChatChannel()
	{
		return mChatChannel;
	}

	/// <summary>
	/// cNone only updates the explanation text and returns, leaving the channel unchanged. For
	/// global or guild, a channel lookup of 0 records the mode but keeps the previous channel. For
	/// example, guild mode with no guild room leaves mChatChannel as it was.
	/// </summary>
	public void SetChatMode(ChatMode mode, bool syncButtons = true)
	{
		mChatMode = mode;
		ulong newChatChannel = 0uL;
		switch (mChatMode)
		{
		case ChatMode.cNone:
			FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.NotInAnyChatChannel"));
			return;
		case ChatMode.cGlobal:
			FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.WelcomeToGlobalChat"));
			newChatChannel = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Global);
			break;
		case ChatMode.cGuild:
			FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.WelcomeToGuildChat"));
			newChatChannel = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Guild);
			break;
		}
		if (newChatChannel != 0)
		{
			mChatChannel = newChatChannel;
			MarkChatChannelDirtyFlag(newChatChannel);
			// Requires ChatHistory to already hold an entry for the channel, since the indexer is
			// used rather than TryGetValue.
			FApp.ChatManager.ChatHistory[newChatChannel].ClearUnreadEntries();
			mChannelChangeAction?.Invoke(newChatChannel);
		}
	}

	/// <summary>
	/// Returns true only when a guild room exists and the player has a guild. It switches only if
	/// not already in that guild channel and mode.
	/// </summary>
	public bool HandleGuildButtonPress()
	{
		mUserChangedModes = true;
		ulong newChatChannel = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Guild);
		if (newChatChannel != 0 && FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
		{
			if (mChatChannel != newChatChannel || mChatMode != ChatMode.cGuild)
			{
				SetChatMode(ChatMode.cGuild, syncButtons: false);
			}
			return true;
		}
		return false;
	}

	public bool HandleGlobalChatButtonPress()
	{
		mUserChangedModes = true;
		// Returns true even when already in global mode, without re-applying it.
		if (mChatMode != ChatMode.cGlobal)
		{
			SetChatMode(ChatMode.cGlobal, syncButtons: false);
		}
		return true;
	}

	public void UpdateChannelNewCounts()
	{
	}

	public override bool HandleInput()
	{
		// Escape is consumed only when there is text to clear. Otherwise false lets other handlers
		// see the key.
		if (Input.GetKeyDown(KeyCode.Escape) && !string.IsNullOrEmpty(mCommandLineEntry.Text))
		{
			ClearCommandLine();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sends the entry's current Text rather than the text argument. Nothing is sent or cleared
	/// when FCoreUtil.Valid rejects it.
	/// </summary>
	public void HandleAppKeyboardFinished(FNode node, string text)
	{
		if (!FCoreUtil.Valid(mCommandLineEntry.Text))
		{
			return;
		}
		FApp.ChatManager.SendChat(mCommandLineEntry.Text, mChatChannel);
		ClearCommandLine();
	}

	public void HandleAppKeyboardPlayerReportFinished(FNode node, string text)
	{
	}

	protected void HandleReportButton(FUIButton button, FTouch touch)
	{
		FPageReportUser pageReportUser = FApp.HUD.PageReportUser;
		pageReportUser.SetChannelID(mChatChannel);
		// Without a selected message, the report page gets only the channel.
		if (mSelectedChatItem != null)
		{
			pageReportUser.SetReportPlayerName(mSelectedChatItem.SenderName);
		}
		FApp.HUD.PushPage(pageReportUser);
	}

	protected void HandleAddFriendButton(FUIButton button, FTouch touch)
	{
		if (mSelectedChatItem != null)
		{
			FApp.SocialManager.SendRequestCreateFriendRequestBySUID(mSelectedChatItem.SenderID);
			// Disables the button after sending so the same request isn't sent again until
			// UpdatePanelPlayerInfoButtons re-enables it.
			button.Enable(false);
		}
	}

	protected void HandleRemoveFriendButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (mSelectedChatItem != null)
		{
			string title = FLoc.GetString("Friends.RemoveFriend.Confirm.Title");
			string msg = FLoc.Format("Friends.RemoveFriend.Confirm.Body", mSelectedChatItem.SenderName);
			// On confirmation, sends the removal and swaps the popup's buttons back to Add Friend
			// in slot 0.
			FApp.HUD.OpenYesNoDialog(title, msg, FLoc.GetString("YesButton"), delegate
			{
				FApp.SocialManager.SendRemoveFriend(mSelectedChatItem.SenderID);
				mPanelPlayerInfo.RemoveButton(mRemoveFriendButton);
				mPanelPlayerInfo.RemoveButton(mFriendlyGameButton);
				mPanelPlayerInfo.AddButton(mAddFriendButton, 0);
				mAddFriendButton.Enable(true);
			}, FLoc.GetString("NoButton"), null, null, null, FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1);
		}
	}

	protected void HandleRequestFriendlyGame(FUIButton button, FTouch touch)
	{
		if (mSelectedChatItem == null)
		{
			return;
		}
		// Does nothing unless the sender is found in the friend data.
		Assets.Scripts.Social.SocialPlayerData friendData = FApp.SocialManager.GetFriendSocialDataForAccountSUID(mSelectedChatItem.SenderID);
		if (friendData != null)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			FApp.SocialManager.OnHostDirectFriendlyGame(friendData);
		}
	}

	protected void HandleBlockFriendlyGames(FUIButton button, FTouch touch)
	{
		if (mSelectedChatItem == null)
		{
			return;
		}
		Assets.Scripts.Social.SocialPlayerData friendData = FApp.SocialManager.GetFriendSocialDataForAccountSUID(mSelectedChatItem.SenderID);
		if (friendData != null)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			// Requests the opposite of the friend's current blocked state.
			FApp.SocialManager.ToggleBlockFriendlyGamesForFriend(friendData.AccountSUID, !friendData.FriendlyGamesBlocked);
		}
	}

	protected void HandleCancelHostingDirectFriendlyGame(FUIButton button, FTouch touch)
	{
		if (mSelectedChatItem != null)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			NetworkProtocols.FriendlyGameInfo fg = FApp.SocialManager.GetFriendlyGameWithGuestSUID(mSelectedChatItem.SenderID);
			// Cancels only a game this account is hosting with the sender as guest.
			if (fg != null && fg.HostSUID == FApp.MetaConnection.GetAccountId())
			{
				FApp.SocialManager.SendRequestCancelFriendlyGame(fg.DocID);
			}
		}
	}

	/// <summary>
	/// Keeps the popup buttons and the saved scroll position current every frame. It then picks a
	/// channel if none is set and rebuilds the history when that channel is dirty.
	/// </summary>
	protected override void HandleUpdate()
	{
		UpdatePanelPlayerInfoButtons();
		if (!mChatLayoutInProgress)
		{
			// A scroll y at or past GetMaxScrollY counts as the bottom and is stored as null.
			// Anything less is remembered so a rebuild keeps the user's place.
			if (mHistoryList.NodeToScroll.y < mHistoryList.GetMaxScrollY())
			{
				mLastUserScrollPosition[mChatChannel] = new Vector2(mHistoryList.NodeToScroll.x, mHistoryList.NodeToScroll.y);
			}
			else
			{
				mLastUserScrollPosition[mChatChannel] = null;
			}
		}
		base.HandleUpdate();
		// Until a channel exists, the global room is adopted as soon as the chat manager reports
		// one. Until then, nothing is rebuilt.
		if (mChatChannel == 0L)
		{
			ulong globalChatChannel = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Global);
			if (globalChatChannel != 0)
			{
				mChatChannel = globalChatChannel;
				mChatMode = ChatMode.cGlobal;
				FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.WelcomeToGlobalChat"));
				MarkChatChannelDirtyFlag(globalChatChannel);
			}
			else
			{
				return;
			}
		}
		if (!IsChatChannelDirty(mChatChannel))
		{
			return;
		}
		// The list is cleared before the lookup, so a channel with no history ends up empty.
		ClearHistory();
		if (!FApp.ChatManager.ChatHistory.TryGetValue(mChatChannel, out var chatChannel) || chatChannel == null)
		{
			return;
		}
		List<FChatChannelEntry> chatHistory = chatChannel.ChannelHistory;
		List<FPanelChatItem> panelHistory = new List<FPanelChatItem>();
		// Each chat entry becomes a row that opens the player popup when released.
		for (int count = chatHistory.Count, i = 0; i < count; i++)
		{
			FPanelChatItem panelItem = new FPanelChatItem(chatHistory[i]);
			panelItem.AddOnChatItemReleased(ShowPlayerInfoPanel);
			panelHistory.Add(panelItem);
		}
		if (chatChannel.ChatRoomType == NetworkProtocols.eChatRoomType.Guild)
		{
			foreach (FPanelChatItem item in panelHistory)
			{
				// Rows whose sender is in the guild roster show that member's presence. Other rows
				// keep their default.
				NetworkProtocols.GuildMemberEntry matchedEntry = FApp.GuildManager.Roster.Find((NetworkProtocols.GuildMemberEntry m) => m.AccountSUID == item.SenderID);
				if (matchedEntry != null)
				{
					item.SetPresence(matchedEntry.Presence);
				}
			}
			if (FApp.GuildManager.DonationRequests != null && FApp.GuildManager.DonationRequests.Count > 0)
			{
				for (int count = FApp.GuildManager.DonationRequests.Count, j = 0; j < count; j++)
				{
					NetworkProtocols.DonationRequest donationRequest = FApp.GuildManager.DonationRequests[j];
					FPanelDonationRequestItem donationItem = new FPanelDonationRequestItem(donationRequest, string.Empty, donationRequest.CreatedOn);
					// Requests whose panel update returns false are left out.
					if (!donationItem.UpdatePanel(donationRequest))
					{
						continue;
					}
					bool added = false;
					// Inserts before the first row with a later time, or appends if there is none.
					// Example: rows at 10:00, 10:05 and 10:10 with a request at 10:03 put it at
					// index 1. A tie goes after the existing row.
					for (int k = 0; k < panelHistory.Count; k++)
					{
						if (donationItem.TimeStamp.CompareTo(panelHistory[k].TimeStamp) == -1)
						{
							panelHistory.Insert(k, donationItem);
							added = true;
							break;
						}
					}
					if (!added)
					{
						panelHistory.Add(donationItem);
					}
				}
			}
			List<Assets.Scripts.Social.FriendlyGameCachedInfo> friendlyGames = FApp.SocialManager.GetGuildFriendlyGames();
			for (int i = 0; i < friendlyGames.Count; i++)
			{
				NetworkProtocols.FriendlyGameInfo friendlyGame = friendlyGames[i];
				// The row's own timestamp is the current time, but its position is chosen by the
				// game's CreatedOnUTC. Later insertions compare against that current time.
				FPanelFriendlyGameRequestItem friendlyGameItem = new FPanelFriendlyGameRequestItem(friendlyGame.DocID, string.Empty, DateTime.UtcNow);
				if (!friendlyGameItem.UpdatePanel(friendlyGame.DocID))
				{
					continue;
				}
				bool added = false;
				for (int k = 0; k < panelHistory.Count; k++)
				{
					if (friendlyGame.CreatedOnUTC.CompareTo(panelHistory[k].TimeStamp) == -1)
					{
						panelHistory.Insert(k, friendlyGameItem);
						added = true;
						break;
					}
				}
				if (!added)
				{
					panelHistory.Add(friendlyGameItem);
				}
			}
			if (chatChannel.ChatRoomType == NetworkProtocols.eChatRoomType.Guild && FApp.GuildManager.Details != null && !string.IsNullOrEmpty(FApp.GuildManager.Details.MOTD))
			{
				FPanelChatItem motdItem = new FPanelChatItem(FPanelChatItem.Types.Notice, FApp.GuildManager.Details.MOTD, DateTime.UtcNow);
				motdItem.SetTitle(FLoc.GetString("Guild.Mine.Details.Title"), FUI.Colors.UITitle);
				// The first time, or when the text changes, the notice is appended and its index
				// saved. Otherwise it is reinserted at the saved index, clamped to the list
				// length. For example, a saved 12 with 10 rows inserts at 10.
				if (mGuildMOTDIndex == -1 || mGuildMOTD != motdItem.Text)
				{
					mGuildMOTD = motdItem.Text;
					mGuildMOTDIndex = panelHistory.Count;
					panelHistory.Add(motdItem);
				}
				else
				{
					if (mGuildMOTDIndex > panelHistory.Count)
					{
						mGuildMOTDIndex = panelHistory.Count;
					}
					panelHistory.Insert(mGuildMOTDIndex, motdItem);
				}
			}
		}
		for (int i = 0; i < panelHistory.Count; i++)
		{
			mHistoryList.AddItem(panelHistory[i]);
		}
		panelHistory.Clear();
		// RefreshHistory reapplies the chat mode, which marks the channel dirty again. Clearing
		// the flag only afterwards keeps the next frame from rebuilding.
		RefreshHistory();
		ClearChatChannelDirtyFlag(mChatChannel);
	}

	public void ClearHistory()
	{
		mHistoryList.RemoveItems();
		mHistoryList.MarkDirtyRecursive();
	}

	public void ClearCommandLine(bool onlyIfEmpty = false)
	{
		if (!onlyIfEmpty || string.IsNullOrEmpty(mCommandLineEntry.Text))
		{
			mCommandLineEntry.SetText(string.Empty);
		}
	}

	/// <summary>
	/// Replaces any open popup. It attaches to the blade page when that page is on stage, otherwise
	/// to this panel's parent, or to the panel itself. The popup fades in from alpha 0 to 1 over
	/// 0.2 seconds.
	/// </summary>
	public void ShowPlayerInfoPanel(FPanelChatItem chatEntry)
	{
		ClosePlayerInfoPanel();
		FNode parent;
		if (FApp.HUD.PageBlade.OnStage)
		{
			parent = FApp.HUD.PageBlade;
		}
		else
		{
			parent = ((base.Parent != null) ? base.Parent : this);
		}
		string avatarIcon = TangoMeta.FMeta.AvatarManager.GetAvatarIcon((int)chatEntry.AvatarDBID);
		mPanelPlayerInfo = new FPanelPlayerInfo("Chat.PlayerInfoDialog");
		mPanelPlayerInfo.Alpha = 0f;
		mPanelPlayerInfo.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1f, GoEaseType.Linear));
		mPanelPlayerInfo.SetParent(parent);
		mPanelPlayerInfo.SetSocialData(avatarIcon, chatEntry.SenderID, chatEntry.SenderName, chatEntry.GuildName);
		// The user's own messages get no action buttons. For other messages, the selection and
		// friend-data subscription are set up here and undone when the popup closes.
		if (!chatEntry.IsMyMessage)
		{
			// Runs before mSelectedChatItem is set, so the friend buttons appear once HandleUpdate
			// calls this again with the selection in place.
			UpdatePanelPlayerInfoButtons();
			FApp.SocialManager.AddOnFriendsDataChanged(UpdatePanelPlayerInfoButtons);
			mSelectedChatItem = chatEntry;
			mPanelPlayerInfo.AddButton(mReportButton, 1);
			mPanelPlayerInfo.OnPanelCloseAction += delegate
			{
				mSelectedChatItem = null;
				FApp.SocialManager.RemoveOnFriendsDataChanged(UpdatePanelPlayerInfoButtons);
			};
		}
		mPanelPlayerInfo.Layout();
	}

	public void ClosePlayerInfoPanel()
	{
		if (mPanelPlayerInfo != null)
		{
			// Detaching the popup also drops the selection, so later button handlers and per-frame
			// updates do nothing.
			mPanelPlayerInfo.Unparent();
			mPanelPlayerInfo = null;
			mSelectedChatItem = null;
		}
	}

	/// <summary>
	/// Rebuilds the popup's buttons from the sender's friend data. For a friend, slot 0 holds Add
	/// Friend if auto-added, else Remove Friend, and slots 2 and 3 hold the game and block buttons.
	/// The game button is disabled if offline; both game buttons go if the feature is locked. It is
	/// enabled if hosting is possible, replaced by Cancel if already hosting this friend, and
	/// disabled otherwise.
	/// </summary>
	protected void UpdatePanelPlayerInfoButtons()
	{
		if (mPanelPlayerInfo == null || mSelectedChatItem == null)
		{
			return;
		}
		Assets.Scripts.Social.SocialPlayerData friendData = FApp.SocialManager.GetFriendSocialDataForAccountSUID(mSelectedChatItem.SenderID);
		if (friendData != null)
		{
			if (friendData.IsAutoAddFriend)
			{
				mPanelPlayerInfo.AddButton(mAddFriendButton, 0);
				mPanelPlayerInfo.RemoveButton(mRemoveFriendButton);
			}
			else
			{
				mPanelPlayerInfo.RemoveButton(mAddFriendButton);
				mPanelPlayerInfo.AddButton(mRemoveFriendButton, 0);
			}
			mFriendlyGameButton.Enable(true);
			mPanelPlayerInfo.AddButton(mFriendlyGameButton, 2);
			mPanelPlayerInfo.AddButton(mBlockFriendlyGamesButton, 3);
			// The block button becomes a green Allow button when games are blocked, and a red
			// Block button otherwise.
			if (friendData.FriendlyGamesBlocked)
			{
				mBlockFriendlyGamesButton.SetBackground("SpindleButtonGreen.png");
				mBlockFriendlyGamesButton.SetText(FLoc.GetString("FriendDetails.AllowFriendlyGames"));
			}
			else
			{
				mBlockFriendlyGamesButton.SetBackground("SpindleButtonRed.png");
				mBlockFriendlyGamesButton.SetText(FLoc.GetString("FriendDetails.BlockFriendlyGames"));
			}
			if (friendData.Presence == NetworkProtocols.ePlayerPresence.PlayerPresence_Offline)
			{
				mFriendlyGameButton.Enable(false);
			}
			else if (FApp.PlayerMeta != null && !FApp.PlayerMeta.IsPlayerFeatureUnlocked(TangoMeta.PlayerFeatures.DirectFriendlyGames))
			{
				mPanelPlayerInfo.RemoveButton(mFriendlyGameButton);
				mPanelPlayerInfo.RemoveButton(mBlockFriendlyGamesButton);
			}
			else if (FApp.SocialManager.CanHostDirectFriendlyGame())
			{
				mFriendlyGameButton.Enable(true);
				mCancelFriendlyGameButton.Enable(false);
				mPanelPlayerInfo.RemoveButton(mCancelFriendlyGameButton);
			}
			else if (FApp.SocialManager.IsHostingDirectFriendlyGameWith(friendData.AccountSUID))
			{
				mFriendlyGameButton.Enable(false);
				mPanelPlayerInfo.RemoveButton(mFriendlyGameButton);
				mRemoveFriendButton.Enable(false);
				mCancelFriendlyGameButton.Enable(true);
				mPanelPlayerInfo.AddButton(mCancelFriendlyGameButton, 2);
			}
			else
			{
				mFriendlyGameButton.Enable(false);
			}
		}
		else
		{
			// For a sender who isn't a friend, only Add Friend is offered. Any friendly game where
			// the sender is the guest gets a cancel request, and this check repeats each frame
			// while the popup is open.
			mAddFriendButton.Enable(true);
			mPanelPlayerInfo.RemoveButton(mFriendlyGameButton);
			mPanelPlayerInfo.RemoveButton(mRemoveFriendButton);
			mPanelPlayerInfo.AddButton(mAddFriendButton, 0);
			NetworkProtocols.FriendlyGameInfo matchMakingFg = FApp.SocialManager.GetFriendlyGameWithGuestSUID(mSelectedChatItem.SenderID);
			if (matchMakingFg != null)
			{
				FApp.SocialManager.SendRequestCancelFriendlyGame(matchMakingFg.DocID);
				mPanelPlayerInfo.RemoveButton(mCancelFriendlyGameButton);
			}
		}
		mPanelPlayerInfo.Layout();
	}
}
