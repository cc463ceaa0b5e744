/*
 * Shows a modal dialog announcing a social reward linked to an invited player, then claims it and
 * hands the loot to the rewards page. SetSocialReward must be called before display: it stores the
 * reward ID and type and fills the title, name and body from localisation keys built from the
 * reward type's name. Pressing the button closes the dialog and asks MetaManager to claim the
 * reward. ShowRewards receives the result and pushes the HUD rewards page with the awarded loot.
 * HandleUpdate re-decides every frame whether the button can be pressed.
 */
using System;
using System.Collections.Generic;
using NetworkProtocols;
using UnityEngine;

public class FPageSocialReward : FUIPage
{
	protected FUICollider mBackground;

	protected FNode mDialog;

	protected FSlicedSprite mDialogBackground;

	protected FUITitleBar mTitleBar;

	protected FLabel mDetail;

	protected FLabel mPlayerName;

	protected FUIButton mRewardsButton;

	private eSocialRewardType mRewardType;

	private ulong mRewardID;

	/// <summary>
	/// Holds the dialog size after LayoutPage and is used to size the labels.
	/// </summary>
	protected Vector2 mSize = Vector2.zero;

	protected int mBorderMargin = 32;

	/// <summary>
	/// Stays at MinValue until the first transition-in finishes; OnCompleteTransitionIn then sets
	/// it five seconds ahead.
	/// </summary>
	protected DateTime mTimeoutTime = DateTime.MinValue;

	private List<FMetaChange> mAwardedLoot = new List<FMetaChange>();

	public FPageSocialReward(string name) : base(name)
	{
		this.TransitionDialogInEaseType = GoEaseType.QuadOut;
		this.TransitionDialogOutEaseType = GoEaseType.QuadIn;
		this.TransitionDialogInTime = 0.15f;
		this.TransitionDialogOutTime = 0.15f;
		this.TransitionFadeInTime = 0.1f;
		this.TransitionFadeOutTime = 0.1f;
		this.TransitionStyle = FUIPage.TransitionStyles.ScalePosition;
		this.Modal = true;
		base.SepiaUnder = true;
		this.mBackground = new FUICollider(base.Name + ".Collider", false);
		this.mBackground.SetParent(this);
		this.mDialog = new FNode(base.Name + ".Dialog");
		this.mDialog.SetParent(this);
		this.mDialogBackground = new FSlicedSprite(base.Name + ".DialogBackground", "DialogBackground004.png", -1f);
		this.mDialogBackground.SetParent(this.mDialog);
		this.mRewardsButton = FUI.Buttons.AllocateStandardButton2(base.Name + ".ButtonRewards", new Action<FUIButton, FTouch>(this.HandleNextButton));
		this.mRewardsButton.SetParent(this.mDialog);
		this.mTitleBar = new FUITitleBar(base.Name + ".TitleBar");
		this.mTitleBar.SetParent(this.mDialog);
		this.mDetail = new FLabel("DefaultStyle", string.Empty, 48f, true, true, false);
		this.mDetail.Color = FColorNames.Get("UIBody");
		this.mDetail.SetParent(this.mDialog);
		this.mPlayerName = new FLabel("DefaultStyle", string.Empty, 64f, true, true, false);
		this.mPlayerName.Color = FColorNames.Get("UIEmphasis");
		this.mPlayerName.SetParent(this.mDialog);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		// The dialog is fixed at 900x650. mSize is set to that size so the label widths built
		// from it fit the dialog.
		Vector2 dialogSize = new Vector2(900f, 650f);
		this.mSize = dialogSize;
		Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		this.mBackground.SetSize(Futile.Screen.Size);
		this.mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
		this.mDialog.DockInside(this, InnerDock.Center, dialogSize, 0f, 0f);
		this.mDialogBackground.DockInside(this.mDialog, InnerDock.Center, dialogSize, 0f, 0f);
		this.mTitleBar.Layout(titleBarSize);
		this.mTitleBar.DockInside(this.mDialog, InnerDock.Top, titleBarSize, 0f, -this.mTitleBar.ExteriorMargin);
		// The name label spans the dialog width less a 32-unit margin on each side, so it is 900 -
		// 64 = 836 wide.
		this.mPlayerName.DockOutside(this.mTitleBar, OuterDock.Bottom, new Vector2(this.mSize.x - (float)(this.mBorderMargin * 2), 68f), 0f, -72f);
		// The body height is 650 * 0.66 = 429; its width also subtracts the title bar's x
		// position.
		this.mDetail.DockOutside(this.mPlayerName, OuterDock.Bottom, new Vector2(this.mSize.x - this.mTitleBar.x - (float)(this.mBorderMargin * 2), this.mSize.y * 0.66f), 0f, -120f);
		this.mRewardsButton.DockInside(this.mDialog, InnerDock.Bottom, new Vector2(300f, 96f), 0f, 50f);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		// The button is disabled only while a transition runs or PlayerMeta is null, and the
		// timeout has not passed. If the transition-in finished at t, a null PlayerMeta at t+3
		// disables it, and at t+6 it is enabled regardless. While mTimeoutTime is still MinValue,
		// the time check fails and the button stays enabled.
		if ((this.TransitionInInProgress || this.TransitionOutInProgress || FApp.PlayerMeta == null) && DateTime.UtcNow < this.mTimeoutTime)
		{
			this.mRewardsButton.Enable(false, false);
		}
		else
		{
			this.mRewardsButton.Enable(true, false);
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		this.LayoutPage();
		this.TransitionIn(this.mDialog);
		this.MarkDirtyRecursive();
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);
		this.mTimeoutTime = DateTime.UtcNow.AddSeconds(5.0);
	}

	protected void HandleNextButton(FUIButton button, FTouch touch)
	{
		this.CloseDialog();
		// The dialog closes before the claim is sent; the rewards page appears only when the claim
		// callback runs.
		FApp.MetaManager.CallClaimSocialReward(this.mRewardID, this.mRewardType, new MetaCommandCallback(this.ShowRewards));
	}

	private void ShowRewards(FMetaCommand command, FMetaCommandResult result)
	{
		// The result is read as the claim-reward result type, and its loot list replaces whatever
		// this page held before.
		this.mAwardedLoot = (result as FMetaCommandClaimSocialRewardResult).LootResults;
		FApp.HUD.PageRewards.AddRewards(this.mAwardedLoot, true);
		FApp.HUD.PageRewards.SetupDisplay(FLoc.Format(base.Name + ".SocialReward", new object[0]), "Good", true);
		FApp.HUD.PageRewards.ShowStats = false;
		FApp.HUD.PageRewards.IsSeasonReward = false;
		FApp.HUD.PushPage(FApp.HUD.PageRewards, true, false);
	}

	internal void SetSocialReward(PlayerSocialReward nextReward)
	{
		this.mRewardID = nextReward.RewardID;
		this.mRewardType = nextReward.RewardType;
		// The reward type's enum name is joined into each key, so every type needs its own Title,
		// FriendName and Body strings.
		this.mTitleBar.Title = FLoc.GetString("Social.Rewards." + this.mRewardType + ".Title", false);
		string friendName = string.Empty;
		Assets.Scripts.Social.SocialPlayerData friendSocialDataForAccountSUID = FApp.SocialManager.GetFriendSocialDataForAccountSUID(nextReward.InvitedAccountSUID);
		// If the invited account is not among SocialManager's friends, a fixed English fallback
		// name is used instead of a localised one.
		if (friendSocialDataForAccountSUID != null)
		{
			friendName = friendSocialDataForAccountSUID.Name;
		}
		else
		{
			friendName = "A new friend";
		}
		this.mPlayerName.Text = FLoc.Format("Social.Rewards." + this.mRewardType + ".Details.FriendName", friendName);
		this.mDetail.Text = FLoc.GetString("Social.Rewards." + this.mRewardType + ".Details.Body", false);
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		this.TransitionOut(this.mDialog);
	}
}
