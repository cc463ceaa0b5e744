/*
 * Builds one row of a guild list with the guild's tag and name, rank, member count and a join or
 * apply button, all filled in by SetData. Tapping the row opens an FPanelGuildInfo dialog for the
 * stored guild. The row's button and the dialog's button both end in SendApplyMessage. If the
 * player already has a pending application, that method first asks them to confirm through a
 * yes/no dialog. The row keeps at most one open dialog, tracked in mGuildInfoPage and dropped by
 * CloseGuildInfoDialog before a new one opens or an application is sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FGuildGuildItem : FUIScrollListItem
{
	/// <summary>
	/// Fills the whole row, so a release anywhere on the row opens the guild info dialog.
	/// </summary>
	protected FUICollider mCollider;

	protected FSlicedSprite mBackground;

	protected FUIButton mButtonJoin;

	protected FLabel mName;

	protected FLabel mRank;

	protected FSprite mRankSprite;

	protected FLabel mMemberCount;

	protected FSprite mMemberCountSprite;

	/// <summary>
	/// Stays null until SetData gets a non-null value, and until then Layout, the tap handler and
	/// SendApplyMessage all do nothing.
	/// </summary>
	protected NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;

	protected FPanelGuildInfo mGuildInfoPage;

	public FGuildGuildItem() : base()
	{
		// MoveToBottom keeps the background behind the labels and sprites added after it.
		this.mBackground = new FSlicedSprite(base.Name + ".Background", "TextBackTitle.png", -1f);
		this.mBackground.ExpandToFill(this, 0f, 0f);
		this.mBackground.SetParent(this);
		this.mBackground.MoveToBottom();

		this.mCollider = new FUICollider(base.Name + ".Collider", false);
		this.mCollider.ExpandToFill(this, 0f, 0f);
		this.mCollider.SetParent(this);
		this.mCollider.AddSignalRelease(this.HandleSignalReleased);

		// Starts with empty text, and SetData later picks the caption and colour from the guild's
		// open status.
		this.mButtonJoin = FUI.Buttons.AllocateStandardButton2(string.Empty, this.HandleButtonJoin);
		this.mButtonJoin.SetBackground("SpindleButtonGreen.png");
		this.mButtonJoin.SetParent(this);

		this.mRankSprite = new FSprite(base.Name + ".Emblem", "IconArmor.48.png");
		this.mRankSprite.SetParent(this);
		this.mRank = new FLabel(base.Name + ".Rank", "DefaultStyleLight", "_GuildRank_", 36f, false, false, false);
		this.mRank.JustificationX = FNode.Sides.Left;
		this.mRank.SetParent(this);
		this.mName = new FLabel(base.Name + ".Name", "DefaultStyleLight", "_GuildName_", 44f, false, false, true);
		this.mName.SetParent(this);
		this.mName.JustificationX = FNode.Sides.Left;

		this.mMemberCountSprite = new FSprite(base.Name + ".Emblem", "MembersIcon.png");
		this.mMemberCountSprite.SetParent(this);
		this.mMemberCount = new FLabel(base.Name + ".MemberCount", "DefaultStyleLight", "_MemberCount_", 36f, false, false, false);
		this.mMemberCount.SetParent(this);
		this.mMemberCount.JustificationX = FNode.Sides.Right;
		this.mMemberCount.Wrap = true;

		this.MarkDirtyRecursive();
	}

	protected void HandleSignalReleased(FUICollider collider, FTouch touch)
	{
		// A tap before SetData has supplied a guild is ignored.
		if (this.mGuildInfo == null)
		{
			return;
		}
		// Closes any dialog this row already opened, so repeated taps replace it instead of
		// stacking copies.
		this.CloseGuildInfoDialog();
		FNode dialogParent;
		// The dialog goes on PageBlade while that page is on stage, otherwise on this row's
		// parent, and on the row itself only when it has no parent.
		if (FApp.HUD.PageBlade.OnStage)
		{
			dialogParent = FApp.HUD.PageBlade;
		}
		else
		{
			dialogParent = ((base.Parent != null) ? base.Parent : this);
		}
		this.mGuildInfoPage = new FPanelGuildInfo(base.Name + ".GuildInfoDialog");
		this.mGuildInfoPage.SetParent(dialogParent);
		this.mGuildInfoPage.SetData(this.mGuildInfo);
		// The dialog gets its own join button only when the row's button is showing, and that copy
		// takes its caption from the row's button and calls the same handler.
		if (this.mButtonJoin != null && this.mButtonJoin.OnStage)
		{
			FUIButton joinButton = FUI.Buttons.AllocateStandardButton2(string.Empty, this.HandleButtonJoin);
			joinButton.SetBackground("SpindleButtonGreen.png");
			joinButton.SetText(this.mButtonJoin.Text);
			this.mGuildInfoPage.AddButton(joinButton, -1);
		}
		this.mGuildInfoPage.Layout();
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (this.mCollider != null)
		{
			this.mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	public override void Layout()
	{
		if (this.mGuildInfo == null)
		{
			return;
		}
		Vector2 iconSize = new Vector2(48f, 48f);

		// Width left for the name after two icon widths and the fixed widths of the other
		// controls, which add up to 664, are taken away; an ItemSize of 1200 by 100 gives 536 by
		// 76.
		Vector2 nameSize = new Vector2(base.ItemSize.x - iconSize.x * 2f - 264f - 80f - 60f - 64f - 100f, base.ItemSize.y - 24f);
		this.mName.DockInside(this, InnerDock.Left, nameSize, 30f, 0f);


		// The button is docked first because the member-count icon is placed relative to it, and
		// the rank icon relative to that icon, so changing this order moves the whole chain.
		this.mButtonJoin.DockInside(this, InnerDock.Right, new Vector2(264f, 80f), -12f, 0f);
		this.mMemberCountSprite.DockOutside(this.mButtonJoin, OuterDock.Left, iconSize, -150f, 0f);
		this.mMemberCount.DockOutside(this.mMemberCountSprite, OuterDock.Right, new Vector2(100f, 60f), 20f, 0f);

		this.mRankSprite.DockOutside(this.mMemberCountSprite, OuterDock.Left, iconSize, -100f, 0f);
		this.mRank.DockOutside(this.mRankSprite, OuterDock.Right, new Vector2(60f, 60f), 20f, 0f);
	}

	public void SetData(NetworkProtocols.GuildLeaderboardInfoForNetwork guildInfo)
	{
		// A null guild keeps whatever the row showed before.
		if (guildInfo == null)
		{
			return;
		}
		this.mGuildInfo = guildInfo;
		this.mName.Text = FLoc.Format("Guild.List.Name", this.mGuildInfo.Tag, this.mGuildInfo.Name);
		this.mRank.Text = this.mGuildInfo.Rank.ToString();
		// The second format argument is always 50, whatever the guild reports.
		this.mMemberCount.Text = FLoc.Format("Guild.List.MemberCount", this.mGuildInfo.MemberCount, 50);
		// Guilds accepting applications get the apply caption on a blue button, and every other
		// status gets the join caption on a green one.
		if (this.mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.AcceptingApplications)
		{
			this.mButtonJoin.SetText(FLoc.GetString("Guild.List.ButtonApply", false));
			this.mButtonJoin.SetBackground("SpindleButtonBlue.png");
			return;
		}
		this.mButtonJoin.SetText(FLoc.GetString("Guild.List.ButtonJoin", false));
		this.mButtonJoin.SetBackground("SpindleButtonGreen.png");
	}

	protected void HandleButtonJoin(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The dialog is closed first, so a join pressed from inside the dialog also removes it.
		this.CloseGuildInfoDialog();
		this.SendApplyMessage();
	}

	protected void CloseGuildInfoDialog()
	{
		if (this.mGuildInfoPage == null)
		{
			return;
		}
		this.mGuildInfoPage.Unparent();
		this.mGuildInfoPage = null;
	}

	protected void HandleRegisterSuccess()
	{
		// Unregisters itself first so that one login success sends one application.
		FApp.HUD.PageRegister.RemoveLoginSuccessAction(this.HandleRegisterSuccess);
		this.SendApplyMessage();
		FApp.HUD.PageBlade.SetMode(FPageBlade.Modes.Social, false, string.Empty);
	}

	protected void SendApplyMessage()
	{
		if (this.mGuildInfo == null)
		{
			return;
		}
		// With a pending application, the send is deferred to the Yes choice of a confirm dialog
		// that names the first pending guild and this one; No does nothing.
		if (FApp.GuildManager.MyGuildApplications != null && FApp.GuildManager.MyGuildApplications.Count > 0)
		{
			NetworkProtocols.GuildApplication first = FCoreUtil.First<NetworkProtocols.GuildApplication>(FApp.GuildManager.MyGuildApplications);
			// An Open guild takes the join wording and any other status takes the apply wording.
			string description = (this.mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.Open) ? FLoc.Format("Guild.PendingApplication.JoinDescription", first.GuildName, this.mGuildInfo.Name) : FLoc.Format("Guild.PendingApplication.ApplyDescription", first.GuildName, this.mGuildInfo.Name);
			FApp.HUD.OpenYesNoDialog(FLoc.GetString("Guild.PendingApplication.Title", false), description, FLoc.GetString("YesButton", false), delegate
			{
				FApp.GuildManager.SendGuildApplyMessage(this.mGuildInfo.Name, string.Empty);
			}, FLoc.GetString("NoButton", false), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
			return;
		}
		FApp.GuildManager.SendGuildApplyMessage(this.mGuildInfo.Name, string.Empty);
	}
}
