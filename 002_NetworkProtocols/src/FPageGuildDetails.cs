/*
 * Shows a modal guild details dialog. SetData fills the labels from a guild leaderboard entry, and
 * LayoutPage positions everything and then chooses between Join and Leave from the local player's
 * guild state. Adding the page to the stage lays it out and transitions the dialog in, so SetData
 * must come first for the buttons to match the shown guild. Every exit path, whether the close
 * button, a tap outside the dialog, or a join or leave action, ends in CloseDialog.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class FPageGuildDetails : FUIPage
{
	public static readonly Vector2 cDefaultSize = new Vector2(800.0f, 568.0f);
	public static readonly Vector2 cMargin = new Vector2(64.0f, 96.0f);

	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUITitleBar mTitleBar;
	protected FLabel mNameLabel;
	protected FSprite mMemberCountSprite;
	protected FLabel mMemberCountLabel;
	protected FLabel mRankedScoreLabel;
	protected FUIButton mButtonJoin;
	protected FUIButton mButtonLeave;
	protected NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;

	protected Vector2 mSize = cDefaultSize;

	public FPageGuildDetails()
		: base("GuildDetails")
	{
		// LayoutPage gives this collider the whole screen's size behind the dialog, so a tap
		// outside the dialog closes the page.
		mCollider = new FUICollider(Name + ".BackgroundCollider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandleBackgroundCollider);

		mDialog = new FNode("GuildDetailsDialog");
		mDialog.SetParent(this);
		mDialog.SepiaUnder = true;

		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("GuildDetails.Title"));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);

		mNameLabel = new FLabel("DefaultStyle", string.Empty, 64.0f, false, true, true);
		mNameLabel.SetParent(mBackground);
		mNameLabel.JustificationX = FNode.Sides.Left;

		mMemberCountSprite = new FSprite(Name + ".Emblem", "MembersIcon.png");
		mMemberCountSprite.SetParent(this);

		mMemberCountLabel = new FLabel("DefaultStyle", "_memberCount_", 36.0f, true, true, false);
		mMemberCountLabel.SetParent(mBackground);
		mMemberCountLabel.Color = FColorNames.Get("UIDetailGuild");

		mRankedScoreLabel = new FLabel("DefaultStyle", "_rankedScore_", 36.0f, true, true, false);
		mRankedScoreLabel.SetParent(mBackground);
		mRankedScoreLabel.Color = FColorNames.Get("UIDetailGuild");

		// Join and Leave are docked at the same spot at the bottom of the background; in the
		// HasGuild and NoGuild states UpdateButtons keeps at most one of them attached.
		mButtonJoin = FUI.Buttons.AllocateStandardButton2("Guild.List.ButtonJoin", HandleButtonJoin);
		mButtonJoin.SetBackground("SpindleButtonGreen.png");
		mButtonJoin.SetParent(this);

		mButtonLeave = FUI.Buttons.AllocateStandardButton2("Guild.ButtonLeave", HandleButtonLeave);
		mButtonLeave.SetBackground("SpindleButtonRed.png");
		mButtonLeave.SetParent(this);
	}

	// Public Methods

	public override void LayoutPage()
	{
		base.LayoutPage();

		Vector2 buttonSize = new Vector2(224.0f, 96.0f);
		Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
		Vector2 memberIconSize = new Vector2(48.0f, 48.0f);
		// Labels span the dialog width less the horizontal margin: 800 - 64 = 736 at the default
		// size.
		Vector2 labelSize = new Vector2(mSize.x - cMargin.x, 128.0f);

		mDialog.DockInside(this, InnerDock.Center, mSize);
		mBackground.DockInside(mDialog, InnerDock.Top, mSize);
		mCollider.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);

		// title
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0.0f, -mTitleBar.ExteriorMargin);

		// dialog
		mNameLabel.DockOutside(mTitleBar, OuterDock.Bottom, labelSize, 0.0f, -20.0f);
		// Member count and ranked score sit 25 below the name, shifted 100 left and 100 right so
		// they stand side by side; the icon docks to the left of the member label.
		mMemberCountLabel.DockOutside(mNameLabel, OuterDock.Bottom, new Vector2(100.0f, 60.0f), -100.0f, -25.0f);
		mMemberCountSprite.DockOutside(mMemberCountLabel, OuterDock.Left, memberIconSize);
		mRankedScoreLabel.DockOutside(mNameLabel, OuterDock.Bottom, new Vector2(200.0f, 60.0f), 100.0f, -25.0f);

		// buttons
		mButtonJoin.DockInside(mBackground, InnerDock.Bottom, buttonSize, 0.0f, 32.0f);
		mButtonLeave.DockInside(mBackground, InnerDock.Bottom, buttonSize, 0.0f, 32.0f);

		// Button choice runs last and on every layout, so a change of guild state only shows after
		// the next layout.
		UpdateButtons();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();

		TransitionIn(mDialog);
	}

	public void SetData(NetworkProtocols.GuildLeaderboardInfoForNetwork guildInfo)
	{
		// A null entry leaves the previous guild's data and labels in place.
		if (guildInfo == null)
		{
			return;
		}

		mGuildInfo = guildInfo;
		// Setting the data does not re-run UpdateButtons; a later LayoutPage applies the new guild
		// to the buttons.
		mNameLabel.Text = FLoc.Format("Guild.List.Name", mGuildInfo.Tag, mGuildInfo.Name);
		mMemberCountLabel.Text = FLoc.Format("Guild.List.MemberCount", mGuildInfo.MemberCount, 50);
		mRankedScoreLabel.Text = FLoc.Format("Guild.List.RankedScore", mGuildInfo.RankedScore);
	}

	// Protected Methods

	protected void HandleButtonJoin(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SendApplyMessage();
	}

	protected void SendApplyMessage()
	{
		// With no guild data nothing is sent, but the dialog still closes.
		if (mGuildInfo != null)
		{
			// The application is sent with an empty message, and the guild leaderboard page is
			// removed as well if it is on stage.
			FApp.GuildManager.SendGuildApplyMessage(mGuildInfo.Name, string.Empty);

			if (FApp.HUD.PageGuildLeaderboard.OnStage)
			{
				FApp.HUD.RemovePage(FApp.HUD.PageGuildLeaderboard);
			}
		}

		CloseDialog();
	}

	protected void HandleButtonLeave(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Leaving needs confirmation: Yes sends the leave request, No has no callback, and the
		// last callback closes this dialog.
		FApp.HUD.OpenYesNoDialog(
			FLoc.GetString("GuildDetails.LeaveVerify.Title"),
			FLoc.GetString("GuildDetails.LeaveVerify.Details"),
			FLoc.GetString("YesButton"),
			() => { SendLeaveGuildMessage(); },
			FLoc.GetString("NoButton"),
			null,
			() => { CloseDialog(); });
	}

	protected void SendLeaveGuildMessage()
	{
		if (mGuildInfo != null)
		{
			FApp.GuildManager.SendGuildLeaveMessage();
		}

		CloseDialog();
	}

	protected void UpdateButtons()
	{
		// In a guild, Join is never shown, and Leave is shown only when this dialog displays the
		// player's own guild, matched by ID; in states other than HasGuild and NoGuild neither
		// button is touched.
		if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
		{
			mButtonJoin.Unparent();
			
			if (mGuildInfo != null && mGuildInfo.GuildID == FApp.GuildManager.Details.ID)
			{
				mButtonLeave.SetParent(mBackground);
			}
			else
			{
				mButtonLeave.Unparent();
			}
		}
		else if (FApp.GuildManager.CurrentState == GuildManagerState.NoGuild)
		{
			// With no guild data yet, Join keeps whatever parent it already had.
			if (mGuildInfo != null)
			{
				// Invitation-only guilds get no button; other guilds get Join, labelled Apply when
				// the guild accepts applications.
				if (mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.InvitiationOnly)
				{
					mButtonJoin.Unparent();
				}
				else
				{
					// Leave is detached before Join is attached, so the two never overlap.
					mButtonLeave.Unparent();
					mButtonJoin.SetParent(this);

					if (mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.AcceptingApplications)
					{
						mButtonJoin.SetText(FLoc.GetString("Guild.List.ButtonApply"));
					}
					else
					{
						mButtonJoin.SetText(FLoc.GetString("Guild.List.ButtonJoin"));
					}
				}
			}
			
			// Leave is removed in every branch of the no-guild case.
			mButtonLeave.Unparent();
		}
	}

	/// <summary>
	/// Plays the close sound and transitions the dialog out; the title bar close button, a
	/// background tap and the join and leave actions all reach it.
	/// </summary>
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}

	public void HandleBackgroundCollider(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}
}
