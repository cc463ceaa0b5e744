/*
 * Shows another player's social profile in a full-screen info panel, with friend and friendly-game
 * buttons that depend on that player's relation to the local user. SetData stores the player and
 * fills the panel, and UpdateButtons then decides which buttons appear. UpdateButtons calls
 * UpdateFriendlyGameButtons for friends. HandleAddedToStage subscribes to presence, friends-data
 * and friendly-game events from SocialManager so the buttons refresh while the page is open.
 * CloseDialog removes those subscriptions and runs when the panel's close action fires. Button
 * handlers send requests through SocialManager.
 */
using System;
using NetworkProtocols;

public abstract class FPageSocialPlayerDetails : FUIPage
{
	protected FPanelPlayerInfo mPanelPlayerInfo;

	/// <summary>
	/// The player shown; UpdateButtons may replace it with the copy from SocialManager's friend
	/// data, so it can stop being the object passed to SetData.
	/// </summary>
	protected Assets.Scripts.Social.SocialPlayerData mSocialEntry;

	protected FUIButton mRemoveFriendButton;

	protected FUIButton mAddFriendButton;

	protected FUIButton mFriendlyGameButton;

	protected FUIButton mCancelFriendlyGameButton;

	protected FUIButton mBlockFriendlyGamesButton;

	public FPageSocialPlayerDetails(string name) : base(name)
	{
		this.mPanelPlayerInfo = new FPanelPlayerInfo(base.Name + ".PlayerInfoPanel");
		// Closing the panel runs CloseDialog, which also removes the SocialManager subscriptions
		// made in HandleAddedToStage.
		this.mPanelPlayerInfo.OnPanelCloseAction += new Action(this.CloseDialog);
		this.mPanelPlayerInfo.SetParent(this);
		this.mAddFriendButton = FUI.Buttons.AllocateStandardButton2("Friends.AddFriendButton", new Action<FUIButton, FTouch>(this.HandleAddFriendButton));
		this.mAddFriendButton.SetBackground("SpindleButtonGreen.png");
		this.mRemoveFriendButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.RemoveFriendButton", new Action<FUIButton, FTouch>(this.HandleRemoveFriendButton));
		this.mRemoveFriendButton.SetBackground("SpindleButtonRed.png");
		this.mFriendlyGameButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.FriendlyGameButton", new Action<FUIButton, FTouch>(this.HandleRequestFriendlyGame));
		this.mFriendlyGameButton.SetBackground("SpindleButtonGreen.png");
		this.mCancelFriendlyGameButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.CancelFriendlyGameButton", new Action<FUIButton, FTouch>(this.HandleCancelFriendlyGame));
		this.mCancelFriendlyGameButton.SetBackground("SpindleButtonWarden.png");
		this.mBlockFriendlyGamesButton = FUI.Buttons.AllocateStandardButton2("FriendDetails.BlockFriendlyGames", new Action<FUIButton, FTouch>(this.HandleBlockFriendlyGames));
		this.mBlockFriendlyGamesButton.SetBackground("SpindleButtonRed.png");
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		// The panel is docked at the full screen size, so it covers the whole page.
		this.mPanelPlayerInfo.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		this.mPanelPlayerInfo.Layout();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		this.LayoutPage();
		FApp.SocialManager.AddOnFriendPresenceChanged(new Action<FriendPresenceChanged>(this.OnPresenceChanged));
		FApp.SocialManager.AddOnFriendsDataChanged(new Action(this.UpdateButtons));
		FApp.SocialManager.AddOnFriendlyGamesUpdated(new Action(this.UpdateButtons));
		this.TransitionIn(this.mPanelPlayerInfo);
	}

	protected virtual void UpdateButtons()
	{
		// Returning here covers SetData being given null and leaves the buttons as they were.
		if (this.mSocialEntry == null || this.mPanelPlayerInfo == null)
		{
			return;
		}
		// On the local user's own profile, no friend or friendly-game buttons are added.
		if (this.mSocialEntry.IsMe)
		{
			return;
		}
		Assets.Scripts.Social.SocialPlayerData friendSocialDataForAccountSUID = FApp.SocialManager.GetFriendSocialDataForAccountSUID(this.mSocialEntry.AccountSUID);
		// When no friend entry exists for this SUID, the entry from SetData is kept, which is the
		// usual case for a non-friend.
		if (friendSocialDataForAccountSUID != null)
		{
			this.mSocialEntry = friendSocialDataForAccountSUID;
		}
		if (this.mSocialEntry.IsFriend)
		{
			// An auto-added friend keeps the Add button in slot 0, and manually added friends get
			// Remove there instead; slots 2 and 3 hold the friendly-game and block buttons.
			if (this.mSocialEntry.IsAutoAddFriend)
			{
				this.mPanelPlayerInfo.AddButton(this.mAddFriendButton, 0);
				this.mPanelPlayerInfo.RemoveButton(this.mRemoveFriendButton);
			}
			else
			{
				this.mPanelPlayerInfo.RemoveButton(this.mAddFriendButton);
				this.mPanelPlayerInfo.AddButton(this.mRemoveFriendButton, 0);
			}
			// Remove stays disabled while this page's player is hosting a direct friendly game
			// with them, and is enabled again once no such game remains.
			if (FApp.SocialManager.IsHostingDirectFriendlyGameWith(this.mSocialEntry.AccountSUID))
			{
				this.mRemoveFriendButton.Enable(false, false);
			}
			else
			{
				this.mRemoveFriendButton.Enable(true, false);
			}
			this.mPanelPlayerInfo.AddButton(this.mFriendlyGameButton, 2);
			this.mPanelPlayerInfo.AddButton(this.mBlockFriendlyGamesButton, 3);
			this.UpdateFriendlyGameButtons();
		}
		else
		{
			// A non-friend gets only the Add button, re-enabled here after HandleAddFriendButton
			// disabled it.
			this.mAddFriendButton.Enable(true, false);
			this.mPanelPlayerInfo.RemoveButton(this.mBlockFriendlyGamesButton);
			this.mPanelPlayerInfo.RemoveButton(this.mFriendlyGameButton);
			this.mPanelPlayerInfo.RemoveButton(this.mRemoveFriendButton);
			this.mPanelPlayerInfo.AddButton(this.mAddFriendButton, 0);
			// Any friendly game found for this player as guest is cancelled, since friendly games
			// are offered only to friends.
			FriendlyGameInfo friendlyGameWithGuestSUID = FApp.SocialManager.GetFriendlyGameWithGuestSUID(this.mSocialEntry.AccountSUID);
			if (friendlyGameWithGuestSUID != null)
			{
				FApp.SocialManager.SendRequestCancelFriendlyGame(friendlyGameWithGuestSUID.DocID);
				this.mPanelPlayerInfo.RemoveButton(this.mCancelFriendlyGameButton);
			}
		}
		// Layout runs once at the end, after all AddButton and RemoveButton calls, so the panel
		// arranges the final set.
		this.mPanelPlayerInfo.Layout();
	}

	protected void UpdateFriendlyGameButtons()
	{
		// The block button shows the opposite action: green "Allow" when games are blocked, red
		// "Block" otherwise.
		if (this.mSocialEntry.FriendlyGamesBlocked)
		{
			this.mBlockFriendlyGamesButton.SetBackground("SpindleButtonGreen.png");
			this.mBlockFriendlyGamesButton.SetText(FLoc.GetString("FriendDetails.AllowFriendlyGames", false));
		}
		else
		{
			this.mBlockFriendlyGamesButton.SetBackground("SpindleButtonRed.png");
			this.mBlockFriendlyGamesButton.SetText(FLoc.GetString("FriendDetails.BlockFriendlyGames", false));
		}
		// Checks run in priority order. Offline disables the request, a locked feature removes
		// both game buttons, and a live game in either direction swaps the request for Cancel in
		// slot 2. Otherwise the request is enabled only when SocialManager allows hosting.
		if (this.mSocialEntry.Presence == ePlayerPresence.PlayerPresence_Offline)
		{
			this.mFriendlyGameButton.Enable(false, false);
		}
		else if (FApp.PlayerMeta != null && !FApp.PlayerMeta.IsPlayerFeatureUnlocked(TangoMeta.PlayerFeatures.DirectFriendlyGames))
		{
			this.mPanelPlayerInfo.RemoveButton(this.mFriendlyGameButton);
			this.mPanelPlayerInfo.RemoveButton(this.mBlockFriendlyGamesButton);
		}
		else if (FApp.SocialManager.IsHostingDirectFriendlyGameWith(this.mSocialEntry.AccountSUID) || FApp.SocialManager.IsGuestingDirectFriendlyGameWith(this.mSocialEntry.AccountSUID))
		{
			this.mFriendlyGameButton.Enable(false, false);
			this.mPanelPlayerInfo.RemoveButton(this.mFriendlyGameButton);
			this.mCancelFriendlyGameButton.Enable(true, false);
			this.mPanelPlayerInfo.AddButton(this.mCancelFriendlyGameButton, 2);
		}
		else if (FApp.SocialManager.CanHostDirectFriendlyGame())
		{
			this.mFriendlyGameButton.Enable(true, false);
			this.mCancelFriendlyGameButton.Enable(false, false);
			this.mPanelPlayerInfo.RemoveButton(this.mCancelFriendlyGameButton);
		}
		else
		{
			this.mFriendlyGameButton.Enable(false, false);
		}
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		FApp.SocialManager.RemoveOnFriendPresenceChanged(new Action<FriendPresenceChanged>(this.OnPresenceChanged));
		FApp.SocialManager.RemoveOnFriendsDataChanged(new Action(this.UpdateButtons));
		FApp.SocialManager.RemoveOnFriendlyGamesUpdated(new Action(this.UpdateButtons));
		this.TransitionOut(this.mPanelPlayerInfo);
	}

	/// <summary>
	/// Extra actions are added to the panel's close event, so they run along with CloseDialog
	/// whenever the panel closes.
	/// </summary>
	public void AddOnPageCloseAction(Action action)
	{
		if (this.mPanelPlayerInfo != null)
		{
			this.mPanelPlayerInfo.OnPanelCloseAction += action;
		}
	}

	public virtual void SetData(Assets.Scripts.Social.SocialPlayerData entry)
	{
		this.mSocialEntry = entry;
		if (this.mSocialEntry == null)
		{
			return;
		}
		// Name, avatar and guild are set once here; later events refresh only the buttons.
		this.mPanelPlayerInfo.SetSocialData(this.mSocialEntry.AvatarName, this.mSocialEntry.AccountSUID, this.mSocialEntry.Name, this.mSocialEntry.GuildName);
		this.UpdateButtons();
	}

	private void OnPresenceChanged(FriendPresenceChanged presenceChanged)
	{
		if (presenceChanged == null || this.mSocialEntry == null)
		{
			return;
		}
		// Events for other accounts are ignored; for this player the stored presence is updated
		// before the buttons are recomputed, so going offline disables the friendly-game request.
		if (presenceChanged.AccountSUID == this.mSocialEntry.AccountSUID)
		{
			this.mSocialEntry.Presence = presenceChanged.Presence;
			this.UpdateButtons();
		}
	}

	protected void HandleAddFriendButton(FUIButton button, FTouch touch)
	{
		if (this.mSocialEntry != null)
		{
			FApp.SocialManager.SendRequestCreateFriendRequestBySUID(this.mSocialEntry.AccountSUID);
			// Disabling stops repeat requests; the non-friend branch of UpdateButtons enables the
			// button again.
			this.mAddFriendButton.Enable(false, false);
		}
	}

	protected void HandleRemoveFriendButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (this.mSocialEntry != null)
		{
			string title = FLoc.GetString("Friends.RemoveFriend.Confirm.Title", false);
			string body = FLoc.Format("Friends.RemoveFriend.Confirm.Body", this.mSocialEntry.Name);
			// Removal happens only after Yes. The buttons are then swapped locally at once,
			// without waiting for a friends-data update.
			FApp.HUD.OpenYesNoDialog(title, body, FLoc.GetString("YesButton", false), delegate
			{
				FApp.SocialManager.SendRemoveFriend(this.mSocialEntry.AccountSUID);
				this.mPanelPlayerInfo.RemoveButton(this.mRemoveFriendButton);
				this.mPanelPlayerInfo.AddButton(this.mAddFriendButton, 0);
				this.mPanelPlayerInfo.Layout();
			}, FLoc.GetString("NoButton", false), null, null, null, FUIPage.TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1);
		}
	}

	protected void HandleRequestFriendlyGame(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.SocialManager.OnHostDirectFriendlyGame(this.mSocialEntry);
	}

	protected void HandleBlockFriendlyGames(FUIButton button, FTouch touch)
	{
		if (this.mSocialEntry == null)
		{
			return;
		}
		// The current blocked flag is read from SocialManager's friend entry rather than
		// mSocialEntry, and its inverse is sent. Non-friends have no entry, so the click does
		// nothing.
		Assets.Scripts.Social.SocialPlayerData friendSocialDataForAccountSUID = FApp.SocialManager.GetFriendSocialDataForAccountSUID(this.mSocialEntry.AccountSUID);
		if (friendSocialDataForAccountSUID == null)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.SocialManager.ToggleBlockFriendlyGamesForFriend(friendSocialDataForAccountSUID.AccountSUID, !friendSocialDataForAccountSUID.FriendlyGamesBlocked);
	}

	protected void HandleCancelFriendlyGame(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The game is looked up by this player's SUID as guest; if none is found, nothing is sent.
		FriendlyGameInfo friendlyGameWithGuestSUID = FApp.SocialManager.GetFriendlyGameWithGuestSUID(this.mSocialEntry.AccountSUID);
		if (friendlyGameWithGuestSUID != null)
		{
			FApp.SocialManager.SendRequestCancelFriendlyGame(friendlyGameWithGuestSUID.DocID);
		}
	}

	protected void SendFriendlyGamerequest()
	{
		// Unsubscribes itself first, so a one-time registration on the friendly-games event sends
		// at most one host request.
		FApp.SocialManager.RemoveOnFriendlyGamesUpdated(new Action(this.SendFriendlyGamerequest));
		if (FApp.SocialManager.CanHostDirectFriendlyGame())
		{
			FApp.SocialManager.SendRequestHostDirectFriendlyGame(this.mSocialEntry.AccountSUID, this.mSocialEntry.Name);
		}
	}
}
