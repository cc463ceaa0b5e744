/*
 * Shows a modal end-of-season dialog and then hands the season's rewards to the shared rewards
 * page. The constructor builds the dialog and registers OnSeasonRollOver with the season manager.
 * When the server push arrives, that handler stores the old and new season figures and fills in
 * the rank text. Pressing the button closes the dialog and asks the meta manager to apply the
 * rollover, passing ShowRewards as the callback. ShowRewards copies the returned loot, applies any
 * ranked-score change to the player and pushes the rewards page. The static FSeasonManager flags
 * mark the rollover as pending until that page is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using UnityEngine;

public class FPageSeasonRollOver : FUIPage
{
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FUITitleBar mTitleBar;
	protected FLabel mHighestRankAchieved;
	protected FLabel mRankLabel;
	protected FSprite mRankIcon;
	protected FUIButton mRewardsButton;

	/// <summary>
	/// Copied from the rollover push and later passed back to CallApplySeasonRolloverChanges, so
	/// these must be set by OnSeasonRollOver before the button is pressed.
	/// </summary>
	private uint mOldSeasonID;
	private int mOldSeasonScore;
	private int mOldSeasonPeakScore;
	private int mOldSeasonChampionRank;
	private uint mNewSeasonID;
	private bool mEligibleForRewards;
	private List<FMetaChange> mAwardedLoot = new List<FMetaChange>();
	protected Vector2 mDialogSize = Vector2.zero;
	/// <summary>
	/// DateTime.MinValue means no deadline has been set yet, so any current time already lies past
	/// it.
	/// </summary>
	protected DateTime mTimeoutTime = DateTime.MinValue;

	public FPageSeasonRollOver(string name) : base(name)
	{
		TransitionDialogInEaseType = GoEaseType.QuadOut;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;
		TransitionDialogInTime = 0.15f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		TransitionStyle = TransitionStyles.ScalePosition;			
		Modal = true;
		SepiaUnder = true;

		// Create Background collider, panel & children
		mBackground = new FUICollider(Name + ".Collider", false);
		mBackground.SetParent(this);

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
		mDialogBackground.SetParent(mDialog);

		mRewardsButton = FUI.Buttons.AllocateStandardButton2(Name + ".ButtonRewards", HandleNextButton);
		mRewardsButton.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetParent(mDialog);

		mHighestRankAchieved = new FLabel(Name + ".HighestRankAchieved", "DefaultStyle", string.Empty, 48, true, true, false);
		mHighestRankAchieved.Color = FColorNames.Get ("UIBody");
		mHighestRankAchieved.SetParent(mDialog);

		mRankIcon = new FSprite(Name + ".RankIcon", "RankIcon.png");
		mRankIcon.SetParent(mDialog);

		mRankLabel = new FLabel(Name + ".Rank", "DefaultStyleStroke", string.Empty, 48, true, true, false);
		mRankLabel.Color = FColorNames.Get("UIBody");
		mRankLabel.SetParent(mDialog);

		// Registered once per page instance, so the page reacts to rollover pushes even when it is
		// not on stage.
		FApp.SeasonManager.AddOnPushSeasonRollOver(this.OnSeasonRollOver);
	}

	public override void LayoutPage ()
	{
		base.LayoutPage();

		Vector2 dialogSize = new Vector2(750, 550);

		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

		mDialog.DockInside(this, InnerDock.Center, dialogSize);

		mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

		// Title bar
		Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

		// Vertical offsets are measured down from the dialog's top edge, so the heading sits 160
		// below the top and the icon 225 below it.
		mHighestRankAchieved.DockInside(mDialog, InnerDock.Top, new Vector2(dialogSize.x, 48), 	0, -160);
		mRankIcon.DockInside(mDialog, InnerDock.Top, new Vector2(192, 150), 0, -225);
		// The label is docked inside the icon at the icon's own size, so the rank number is drawn
		// over the icon.
		mRankLabel.DockInside(mRankIcon, InnerDock.Top, new Vector2(192, 150), 0, 0f);
		mRewardsButton.DockInside(mDialog, InnerDock.Bottom, new Vector2(300, 96), 0, 50);
	}

	protected override void HandleUpdate()
	{
	    base.HandleUpdate();

        // The button is disabled only while a transition runs or PlayerMeta is null and the time
        // is still before mTimeoutTime. Once that deadline passes it is enabled in every case.
        if( TransitionInInProgress || TransitionOutInProgress || FApp.PlayerMeta == null )
        {
            if (System.DateTime.UtcNow < mTimeoutTime)
                mRewardsButton.Enable(false);
            else
                mRewardsButton.Enable(true);
        }
        else
        {
            mRewardsButton.Enable(true);
        }
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();
		TransitionIn(mDialog);
		MarkDirtyRecursive();
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);

		// Starts the 5-second window used by HandleUpdate, measured from the end of the intro
		// animation.
		mTimeoutTime = DateTime.UtcNow.AddSeconds(5);
	}

	private void OnSeasonRollOver(NetworkProtocols.PushSeasonRollOver response)
	{
		// Marks the rollover as pending but not yet shown; ShowRewards sets mShowedRollOver once
		// the rewards page has been pushed.
		FSeasonManager.mHasRollOver = true;
		FSeasonManager.mShowedRollOver = false;

		mOldSeasonID = response.OldSeasonID;
		mOldSeasonScore = (int)response.OldScore;
		mOldSeasonPeakScore = (int)response.PeakScore;
		mOldSeasonChampionRank = (int)response.ChampionRank;
		mNewSeasonID = response.NewSeasonID;
		mEligibleForRewards = response.EligibleForRewards;

		SetUpSeasonRolloverText();
	}

	protected void HandleNextButton(FUIButton button, FTouch touch)
	{
		CloseDialog ();

		// PageBlade may be null, so its flows are reset only when it exists.
		if (FApp.HUD.PageBlade != null) 
		{
			FApp.HUD.PageBlade.ResetFlows ();
		}

		FApp.MetaManager.CallApplySeasonRolloverChanges (mOldSeasonID, mOldSeasonScore, mOldSeasonPeakScore, mEligibleForRewards, mNewSeasonID, ShowRewards);
	}

	private void ShowRewards(FMetaCommand command, FMetaCommandResult result)
	{
		var applyResult = result as FMetaCommandApplySeasonRolloverChangesResult;

		// Any other result type, including null, leaves the rewards page unshown and
		// mShowedRollOver false.
		if (applyResult == null) 
		{
			return;
		}

		SetUpSeasonRewards (applyResult);
		// Reads mAwardedLoot, so SetUpSeasonRewards must run first to fill it from this result.
		FApp.HUD.PageRewards.AddRewards(mAwardedLoot, true);
		FApp.HUD.PageRewards.SetupDisplay(FLoc.Format("PageSeasonRollOver.SeasonRewards", mOldSeasonID), "Good");
		FApp.HUD.PageRewards.ShowStats = false;
		FApp.HUD.PageRewards.IsSeasonReward = true;
		FApp.HUD.PushPage(FApp.HUD.PageRewards);
		FSeasonManager.mShowedRollOver = true;
	}

	protected void CloseDialog()
	{
        FApp.SoundManager.PlaySoundSet("UI.EndOfSeason");
		TransitionOut(mDialog);
	}

	internal void SetUpSeasonRolloverText()
	{
		int pregameRank;

		var rankedScore = mOldSeasonPeakScore;
		// Champion rank is added on top of the peak score only when it is positive. For example,
		// peak 2400 with champion rank 3 gives 2403, while rank 0 leaves 2400.
		if (mOldSeasonChampionRank > 0)
			rankedScore += mOldSeasonChampionRank;
		// The same call returns the icon sprite and, through pregameRank, the number shown over
		// it.
		mRankIcon.SetSprite(FMeta.GetPregameRankIconForRankedScore(rankedScore, out pregameRank));
		mRankLabel.Text = pregameRank.ToString();
		mHighestRankAchieved.Text = FLoc.GetString(Name + ".HighestRankAchieved");

		mTitleBar.Title = FLoc.Format(Name + ".SeasonOver", mOldSeasonID);
	}

	protected void SetUpSeasonRewards(FMetaCommandApplySeasonRolloverChangesResult results)
	{
		// Stores the result's list itself rather than a copy.
		mAwardedLoot = results.LootResults;

		var rankedScoreChange = results.LootResults.FirstOrDefault(x => x is FMetaChangeRankedScore);

		// Without a ranked-score change, or with no player meta loaded, the loot is still shown
		// but the player's ranked score is left as it is.
		if ((rankedScoreChange == null) || (FApp.PlayerMeta == null))
			return;
		FApp.PlayerMeta.HandleChangeSetRankedScore(rankedScoreChange as FMetaChangeRankedScore);
	}
}
