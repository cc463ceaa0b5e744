/*
 * Shows a two-tab social page, with a list on the left rebuilt from the social and guild managers
 * and a chat panel on the right. While on stage the page subscribes to friend data, guild detail
 * and guild search events, which only set mListDirty. HandleUpdate then reruns LayoutContent,
 * which docks everything again, restacks the current mode's buttons and calls FillList to rebuild
 * the list and clear the flag. Switching tabs runs the same layout at once. GetNewStuffCount adds
 * up unseen friend requests and social rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Social;

/// <summary>
/// The social page of the blade. The Friends tab lists friend requests and friends, the Guild tab
/// the player's guild roster and the applications to it (or the guilds a search found and the ways to
/// find or found one); the chat panel sits beside both.
/// </summary>
public class FPageSocial : FPageTabbed
{
	/// <summary>
	/// These mode numbers are assigned by AddMode in AddTabs and compared with mMode to pick the
	/// list, buttons and tab.
	/// </summary>
	protected int mModeFriends;
	protected int mModeGuild;

	protected FSlicedSprite mListBackground;
	protected FUIScrollListGrid mList;
	protected FNodeStack mListButtons;
	protected FUIButton mAddFriendButton;
	protected FUIButton mGuildSearchButton;
	protected FUIButton mGuildCreateButton;
	protected FUIButton mGuildSettingsButton;
	protected FUIButton mGuildLeaderboardButton;

	protected FPanelChat mPanelChat;
	protected FLabel mChatExplanation;
	protected FNodeStack mChatButtons;
	protected FUIButton mGlobalChatButton;
	protected FUIButton mGuildChatButton;

	/// <summary>
	/// The flag starts true so the first update on stage fills the list. Events set it, and only
	/// FillList clears it.
	/// </summary>
	protected bool mListDirty = true;

	public FPageSocial() : base("PageSocial")
	{
		mListBackground = new FSlicedSprite(Name + ".ListBackground", "FrameRoundedCorners.png");
		mListBackground.SetParent(mContents);

		mList = new FUIScrollListGrid(Name + ".List", FUIScrollListGrid.Orientations.Vertical, true);
		mList.SetParent(mListBackground);

		mListButtons = new FNodeStack(Name + ".ListButtons", FNodeStack.Modes.Horizontal, 16f);
		mListButtons.SetParent(mContents);

		mAddFriendButton = FUI.Buttons.AllocateStandardButton2("Friends.AddFriendButton", HandleAddFriendButton);
		mGuildSearchButton = FUI.Buttons.AllocateStandardButton2("Guild.ButtonSearch", HandleGuildSearchButton);
		mGuildCreateButton = FUI.Buttons.AllocateStandardButton2("Guild.ButtonCreate", HandleGuildCreateButton);
		mGuildSettingsButton = FUI.Buttons.AllocateStandardButton2("Guild.ButtonSettings", HandleGuildSettingsButton);
		mGuildLeaderboardButton = FUI.Buttons.AllocateStandardButton2("Guild.ButtonLeaderboard", HandleGuildLeaderboardButton);

		mPanelChat = new FPanelChat(Name + ".Chat");
		mPanelChat.SetParent(mContents);

		mChatExplanation = new FLabel(Name + ".ChatExplanation", "DefaultStyleLight", string.Empty, 30f, true, true);
		mChatExplanation.Color = FUI.Colors.UIBody;
		mChatExplanation.SetParent(mContents);

		mChatButtons = new FNodeStack(Name + ".ChatButtons", FNodeStack.Modes.Horizontal, 16f);
		mChatButtons.SetParent(mContents);
		mGlobalChatButton = FUI.Buttons.AllocateStandardButton2("Social.GlobalChatButton", HandleGlobalChatButton);
		mGuildChatButton = FUI.Buttons.AllocateStandardButton2("Social.GuildChatButton", HandleGuildChatButton);
	}

	protected override void AddTabs()
	{
		mModeFriends = AddMode("Friends");
		mModeGuild = AddMode("Guild");

		FPageTabbedTab tab = AllocateTabButton(Name + ".ButtonFriends", mModeFriends, HandleButtonFriends);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton(Name + ".ButtonGuild", mModeGuild, HandleButtonGuild);
		mButtonTabs.Add(tab);

		FinishAddTabs(null, 256, 96);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		FApp.SocialManager.AddOnFriendsDataChanged(MarkListDirty);
		FApp.GuildManager.AddGuildDetailsChangedEvent(MarkListDirty);
		FApp.GuildManager.AddFoundGuildsEvent(HandleFoundGuilds);
		// Marking dirty on every add makes the list reflect data that changed while the page was
		// off stage.
		MarkListDirty();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FApp.SocialManager.RemoveOnFriendsDataChanged(MarkListDirty);
		FApp.GuildManager.RemoveFoundGuildsEvent(HandleFoundGuilds);
	}

	/// <summary>
	/// The list on the left, its buttons under it; the chat on the right, its channel buttons and
	/// explanation above it.
	/// </summary>
	protected override void LayoutContent()
	{
		float margin = 32f;
		Vector2 buttonSize = new Vector2(240f, 80f);
		// With contents 1600 wide, the list is 720 wide and the chat 1600 - 720 - 96 = 784,
		// leaving margins left of the list, between the two, and right of the chat. The inner list
		// is 32 smaller each way, and its rows are 96 tall and 32 narrower than it.
		Vector2 listSize = new Vector2(mContentsSize.x * 0.45f, mContentsSize.y * cGridScale - buttonSize.y - margin);
		Vector2 listInnerSize = listSize - new Vector2(margin, margin);
		// The chat is 48 shorter than the list, the height of the explanation label docked above
		// it.
		Vector2 chatSize = new Vector2(mContentsSize.x - listSize.x - margin * 3f, listSize.y - 48f);

		mListBackground.DockInside(mContents, InnerDock.TopLeft, listSize, margin, -margin);
		mList.UpdateSizes(listInnerSize, new Vector2(listInnerSize.x - 32f, 96f), new Vector2(32f, listInnerSize.y));
		mList.DockInside(mListBackground, InnerDock.Center, listInnerSize);

		// The stack is cleared and all five buttons unparented before restacking, so only the
		// current mode's buttons remain.
		mListButtons.ClearStack();
		mListButtons.DockOutside(mListBackground, OuterDock.Bottom, listSize.x, buttonSize.y, 0f, -16f);
		mAddFriendButton.Unparent();
		mGuildSearchButton.Unparent();
		mGuildCreateButton.Unparent();
		mGuildSettingsButton.Unparent();
		mGuildLeaderboardButton.Unparent();
		// Friends shows Add Friend. Guild with a guild shows settings and leaderboard; without one
		// it shows search, create and leaderboard.
		if (mMode == mModeFriends)
		{
			mListButtons.StackChild(mAddFriendButton, buttonSize);
		}
		else if (FApp.GuildManager.HasGuild())
		{
			mListButtons.StackChild(mGuildSettingsButton, buttonSize);
			mListButtons.StackChild(mGuildLeaderboardButton, buttonSize);
		}
		else
		{
			mListButtons.StackChild(mGuildSearchButton, buttonSize);
			mListButtons.StackChild(mGuildCreateButton, buttonSize);
			mListButtons.StackChild(mGuildLeaderboardButton, buttonSize);
		}

		mChatButtons.ClearStack();
		mChatButtons.DockInside(mContents, InnerDock.TopRight, chatSize.x, buttonSize.y, -margin, -margin);
		mChatButtons.StackChild(mGlobalChatButton, buttonSize);
		mChatButtons.StackChild(mGuildChatButton, buttonSize);
		// These form a chain: the channel buttons at the top right, the explanation under them,
		// and the chat panel under the explanation.
		mChatExplanation.DockOutside(mChatButtons, OuterDock.Bottom, chatSize.x, 48f, 0f, 0f);
		mPanelChat.DockOutside(mChatExplanation, OuterDock.Bottom, chatSize, 0f, 0f);
		mPanelChat.Layout(chatSize);

		FillList();
	}

	protected override void OnSetMode(int oldMode, int currentMode)
	{
		// Tabs are laid out again for the new selection, then the content, which also rebuilds the
		// list for the new mode.
		LayoutTabs();
		LayoutContent();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// The rebuild happens only on stage. Changes made off stage wait until the page returns,
		// when HandleAddedToStage marks the list dirty anyway.
		if (mListDirty && OnStage)
		{
			LayoutContent();
		}
	}

	protected void MarkListDirty()
	{
		mListDirty = true;
	}

	protected void HandleFoundGuilds(NetworkProtocols.ResponseFindGuilds response)
	{
		MarkListDirty();
	}

	/// <summary>
	/// Friends: the requests, then the friends, each under a title. Guild: the roster of the
	/// player's guild, then the applications to it; without a guild, the guilds a search found.
	/// </summary>
	protected void FillList()
	{
		mListDirty = false;
		// Every rebuild starts from an empty list.
		mList.RemoveItems(true);

		if (mMode == mModeFriends)
		{
			List<NetworkProtocols.FriendRequestItem> requests = FApp.SocialManager.GetFriendRequests();
			// The requests title appears only when there are requests, while the friends title
			// always appears, even with no friends.
			if (requests.Count > 0)
			{
				mList.AddItem(new FSocialPlayerListItemTitle(Name + ".RequestsTitle", FLoc.GetString("Friends.FriendRequests")));
				foreach (NetworkProtocols.FriendRequestItem request in requests)
				{
					FFriendsFriendRequestItem item = new FFriendsFriendRequestItem(Name + ".Request");
					item.SetData(request);
					mList.AddItem(item);
				}
			}

			mList.AddItem(new FSocialPlayerListItemTitle(Name + ".FriendsTitle", FLoc.GetString("Friends.Friends")));
			List<NetworkProtocols.FriendItem> friends = FApp.SocialManager.GetFriends();
			for (int i = 0; i < friends.Count; i++)
			{
				FFriendsFriendItem item = new FFriendsFriendItem(Name + ".Friend");
				// Friends are numbered from 1 in the order the manager returns them.
				item.SetData(i + 1, FApp.SocialManager.GetFriendSocialDataForEntry(friends[i]));
				mList.AddItem(item);
			}
		}
		else if (FApp.GuildManager.HasGuild())
		{
			mList.AddItem(new FSocialPlayerListItemTitle(Name + ".GuildTitle", FLoc.Format("Guild.List.Name", FApp.GuildManager.Details.Tag, FApp.GuildManager.Details.Name)));
			// OrderByDescending is a stable sort, so members with equal MemberRank keep their
			// roster order.
			foreach (NetworkProtocols.GuildMemberEntry entry in FApp.GuildManager.Roster.OrderByDescending(x => x.MemberRank))
			{
				FGuildMemberItem item = new FGuildMemberItem(Name + ".Member");
				item.SetData(FApp.SocialManager.GetGuildSocialDataForEntry(entry));
				mList.AddItem(item);
			}
			if (FApp.GuildManager.GuildApplications.Count > 0)
			{
				mList.AddItem(new FSocialPlayerListItemTitle(Name + ".ApplicationsTitle", FLoc.GetString("Guild.Application.Details.Title")));
			}
			foreach (NetworkProtocols.GuildApplication application in FApp.GuildManager.GuildApplications)
			{
				FGuildMemberRequestItem item = new FGuildMemberRequestItem(Name + ".Application");
				item.SetData(application);
				mList.AddItem(item);
			}
		}
		else
		{
			mList.AddItem(new FSocialPlayerListItemTitle(Name + ".NoGuildTitle", FLoc.GetString("Guild.NoGuild")));
			foreach (NetworkProtocols.GuildLeaderboardInfoForNetwork guild in FApp.GuildManager.FoundGuilds)
			{
				FGuildGuildItem item = new FGuildGuildItem();
				item.SetData(guild);
				mList.AddItem(item);
			}
		}

		mList.LayoutListContents(true, false);
		// Every rebuild, including one set off by a data event, scrolls the list back to the top.
		mList.ScrollToTop();
	}

	public override int GetNewStuffCount()
	{
		if (FApp.SocialManager == null)
		{
			return 0;
		}

		// For example, three requests with one already seen plus two rewards give 2 + 2 = 4; with
		// no social manager the count is 0.
		return FApp.SocialManager.GetFriendRequests().Count(x => !x.SeenByPlayer) + FApp.SocialManager.SocialRewards.Count;
	}

	public void SetChatExplanation(string text)
	{
		mChatExplanation.Text = text;
	}

	/// <summary>
	/// A new guild reaches the server's guild lists a moment after it is founded, so the player's
	/// guild is asked for again after a second.
	/// </summary>
	public void DelayAskForGuild()
	{
		AddAction(new FEntityActionSequence(
			new FEntityActionDelay(1f, false),
			new FEntityActionCallMethod(() => FApp.GuildManager.SendGetMyGuild())));
	}

	/// <summary>
	/// The chat entry takes the typed keys whenever the page is up.
	/// </summary>
	public bool IsTextEntryOn()
	{
		return OnStage;
	}

	protected void HandleButtonFriends(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode(mModeFriends, false);
	}

	protected void HandleButtonGuild(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode(mModeGuild, false);
	}

	protected void HandleAddFriendButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageAddFriend);
	}

	protected void HandleGuildSearchButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageGuildSearch);
	}

	protected void HandleGuildCreateButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageGuildCreate);
	}

	protected void HandleGuildSettingsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageGuildSettings);
	}

	protected void HandleGuildLeaderboardButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageGuildLeaderboard);
	}

	protected void HandleGlobalChatButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		mPanelChat.HandleGlobalChatButtonPress();
	}

	protected void HandleGuildChatButton(FUIButton button, FTouch touch)
	{
		// A false result from HandleGuildButtonPress plays the failure sound instead of the button
		// sound.
		FApp.SoundManager.PlaySoundSet(mPanelChat.HandleGuildButtonPress() ? "UIButton" : "UIFail");
	}
}
