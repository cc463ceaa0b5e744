/*
 * Full-screen, non-modal, non-blocking page shown while the player hosts a friendly game. It shows
 * a bottom-left status panel with a cancel button, a countdown when a guest is set, and a label
 * that rises and fades once the server reaches the lobby. SetData stores the game info, and
 * LayoutPage builds the view from it each time the page is added to the stage. Server-state and
 * friendly-game update handlers are attached on add and detached on removal. DoUpdate re-reads the
 * game by DocID and removes the page once it is gone, and cancelling sends a cancel request before
 * removing the page.
 */
using UnityEngine;
using NetworkProtocols;

public class FPageFriendlyGameHosting : FUIPage
{
		protected FMatchmakingPlayerCount mPlayerCount;
		protected FUIButton mCancelButton;
		protected FLabel mGameFound; 
		protected FLabel mCountDownLabel;

		protected FriendlyGameInfo mFriendlyGameInfo; 

		public FPageFriendlyGameHosting(string name) : base(name)
		{
				Modal = false;

				mPlayerCount = new FMatchmakingPlayerCount(Name + ".PlayerCount");
				mPlayerCount.sortZ = 1.1f;
				mPlayerCount.SetParent(this);

				// Set dimensions for host-ready location
				Vector2 screenSize = Futile.Screen.Size;
				// The extents cover the whole screen with the origin at its center; a 1920x1080
				// screen gives a corner at (-960, -540) and a size of 1920x1080.
				SetExtents(-screenSize.x / 2f, -screenSize.y / 2f, screenSize.x, screenSize.y);

				mCancelButton = new FUIButton(Name + "CloseButton");
				mCancelButton.SetParent(mPlayerCount);
				mCancelButton.SetBackground("SpindleButtonClose.png");
				mCancelButton.AddHandleRelease(HandleCancelButton);

				mGameFound = new FLabel(Name + ".GameFound", "DefaultStyleStroke", FLoc.GetString("Social.Guild.FriendlyGameFound"), 72f);
				// Created once but parented only when LayoutPage finds a guest on the game.
				mCountDownLabel = new FLabel(Name + ".CountDownLabel", "DefaultStyleStroke", string.Empty, 40f, false, true); 

				Blocking = false;
		}

		public void SetData(FriendlyGameInfo friendlyGameInfo)
		{
				mFriendlyGameInfo = friendlyGameInfo;
		}

		public override void LayoutPage()
		{
				mPlayerCount.SetText(FLoc.GetString("Social.Guild.LookingForFriendlyGame"));
				// Without game info, the generic "looking for game" text stays and the countdown
				// label's parenting is left unchanged.
				if(mFriendlyGameInfo != null)
				{
						// A nonzero guest id switches the panel to the guest-named text and shows
						// the seconds left on the invite. Otherwise the countdown is removed.
						if(mFriendlyGameInfo.GuestSUID != 0)
						{
								mPlayerCount.SetText(FLoc.Format("Social.FriendlyGameRequest.HostDirect", mFriendlyGameInfo.GuestSocialName));
								mCountDownLabel.Text = FApp.SocialManager.GetSecondsLeftForDirectInvite(mFriendlyGameInfo.DocID).ToString();
								mCountDownLabel.DockOutside(mPlayerCount, OuterDock.Bottom, new Vector2(48.0f, 48.0f), -80.0f);
								mCountDownLabel.SetParent(mPlayerCount); 
						}
						else
						{
								mCountDownLabel.Unparent(); 
						}
				}

				mPlayerCount.ClearPosition();
				// The x inset adds the device corner offset to 8, keeping the panel clear of
				// rounded screen corners.
				mPlayerCount.DockInside(this, InnerDock.BottomLeft, FMatchmakingPlayerCount.cDefaultSize, FApp.GetIPhoneXCornerOffset() + 8.0f, 8f);

				// Slides the panel in from the right by its own default width, tweening x from
				// docked x + width back to docked x over 0.2 seconds.
				mPlayerCount.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "x", mPlayerCount.x + FMatchmakingPlayerCount.cDefaultSize.x, mPlayerCount.x));

				mCancelButton.DockInside(mPlayerCount, InnerDock.Right, new Vector2(72f, 72f), 36f, 0f);
				// A relayout hides any "game found" label left from an earlier lobby transition.
				mGameFound.Unparent();
		}

		public override void HandleAddedToStage()
		{
				base.HandleAddedToStage();

				LayoutPage();

				// Removing before adding keeps the handler from being registered twice when the
				// page is added to the stage again.
				FApp.ServerGameManager.CurrentStateChangedEvent -= OnServerCurrentStateChanged;
				FApp.ServerGameManager.CurrentStateChangedEvent += OnServerCurrentStateChanged;

				FApp.SocialManager.AddOnFriendlyGamesUpdated(DoUpdate); 
		}

		public override void HandleRemovedFromStage()
		{
				base.HandleRemovedFromStage();

				// Stops any running tweens, including the panel's slide-in, so none keep running
				// after removal.
				RemoveAllActions();
				mPlayerCount.RemoveAllActions();

				FApp.ServerGameManager.CurrentStateChangedEvent -= OnServerCurrentStateChanged;

				FApp.SocialManager.RemoveOnFriendlyGamesUpdated(DoUpdate); 
		}


		protected void HandleCancelButton(FUIButton button, FTouch touch)
		{
				CancelFriendlyGame();
		}

		protected void OnServerCurrentStateChanged(GameServerState oldState, GameServerState newState)
		{
				//Start the game!
				if(oldState == GameServerState.Invalid && newState == GameServerState.InLobby)
				{
						FApp.SoundManager.PlaySoundSet("UISuccess");
						mGameFound.SetParent(this);
						mGameFound.DockInside(this, InnerDock.Center, 512.0f, 96.0f); 
						// The spawn runs both tweens together: the label rises 100 over 4 seconds
						// while its alpha fades to zero over 0.5 seconds.
						FEntityActionSequence actionSequence = new FEntityActionSequence(new FEntityAction[] 
						{
								new FEntityActionSpawn(new FEntityAction[] 
								{
										new FEntityActionTweenPropertyToFloat(4.0f, "y", mGameFound.y, mGameFound.y + 100f),
										new FEntityActionTweenPropertyToFloat(0.5f, "Alpha", 1.0f, 0.0f)
								})
						});
						mGameFound.AddAction(actionSequence); 
				}
		}

		private void CancelFriendlyGame()
		{
				FApp.SoundManager.PlaySoundSet("UIButton");
				// Without game info, no cancel request is sent, but the page is still removed.
				if(mFriendlyGameInfo != null)
				{
						FApp.SocialManager.SendRequestCancelFriendlyGame(mFriendlyGameInfo.DocID);
				}
				FApp.HUD.RemovePage(this);
		}

		public virtual void DoUpdate() 
		{
				// No stored game means there is nothing to track, so the page closes.
				if(mFriendlyGameInfo == null)
				{
						FApp.HUD.RemovePage(this);
				}
				else
				{
						// The stored info is replaced by the latest copy; null means the game is
						// no longer listed, and the page closes.
						mFriendlyGameInfo = FApp.SocialManager.GetFriendlyGameByDocID(mFriendlyGameInfo.DocID);
						if(mFriendlyGameInfo == null)
						{
								FApp.HUD.RemovePage(this);
						}
						else
						{
								if(mFriendlyGameInfo.GuestSUID != 0)
								{
										mCountDownLabel.Text = FApp.SocialManager.GetSecondsLeftForDirectInvite(mFriendlyGameInfo.DocID).ToString(); 
								}
						}
				}
		}
}
