/*
 * Shows a seven-step punch card reward chest as a modal dialog, where the player claims one punch
 * at a time and waits for a countdown between punches. FPagePunchCardChest owns seven FPunchNode
 * cells in a horizontal scroll grid and passes each cell the chest's art, reward text and the
 * player's last and next punch levels through SetData. Once on stage, HandleUpdate runs every
 * frame to ask the chest whether the next punch is claimable, then toggles the claim button, the
 * countdown text, the highlight pulse and the progress bar. Pressing the button sends an
 * asynchronous claim whose callback opens the reward pack and closes the dialog, or shows an error
 * dialog.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

/// <summary>
/// One cell of the punch card for a fixed 1-based level; SetData decides from the player's progress
/// whether it looks punched and whether it carries the countdown timer.
/// </summary>
public class FPunchNode : FUIScrollListItem {
    protected FUICollider mCollider;
    protected FSprite mArt;
    protected FLabel mInstructions;
    protected FLabel mReward;
    protected FLabel mTimer;
    protected FSprite mProgressCheckpoint;
    /// <summary>
    /// Tracks whether the tint pulse is running, so repeated Highlight calls with the same value
    /// add or remove nothing.
    /// </summary>
    protected bool mHighlighted;
    protected int mLevel = 1;

    public FPunchNode(string name, int level) {
        mLevel = level;
        mCollider = new FUICollider(Name + ".Collider");
        mCollider.SetParent(this);

        // The art starts on a placeholder; SetData swaps in the real ".Open" or ".Closed" sprite.
        mArt = new FSprite("Art", "BlackSquare.png");
        mArt.SetParent(this);

        mProgressCheckpoint = new FSprite(Name + ".ProgressCheckpoint", "ButtonOff.png");
        mProgressCheckpoint.SetParent(this);

        mInstructions = new FLabel(string.Format("{0}.Instructions", name), "DefaultStyle");
        mInstructions.SetParent(this);
        mInstructions.Justify(FNode.Sides.Top, FNode.Sides.Left);
        mInstructions.Color = FColorNames.Get("UIBody");

        mReward = new FLabel(string.Format("{0}.Reward", name), "DefaultStyleLight");
        mReward.Wrap = true;
        mReward.JustificationY = FNode.Sides.Bottom;
        mReward.SetParent(this);

        mTimer = new FLabel(string.Format("{0}.Timer", name), "DefaultStyleLight");
        mTimer.SetParent(this);
        mTimer.JustificationY = FNode.Sides.Top;
        mTimer.Color = FUI.Colors.UIEmphasis;
    }

    /// <summary>
    /// Stacks the cell vertically: a 64x64 checkpoint at the top with the instructions centred on
    /// it, art at the bottom, and the reward text filling the gap between them.
    /// </summary>
    override public void Layout() {
        mProgressCheckpoint.DockInside(this, InnerDock.Top, 64, 64);
        mInstructions.DockInside(mProgressCheckpoint, InnerDock.Center, 64, 64);

        // Art keeps a 220:165 aspect ratio from the cell width, e.g. a 222.3-wide cell gives art
        // about 166.7 tall.
        Vector2 artSize = new Vector2(ItemSize.x, ItemSize.x * 165.0f/220.0f);
        mArt.DockInside(this, InnerDock.Bottom, artSize);

        // Reward height is whatever remains after the checkpoint and art, so it shrinks if the
        // cell gets narrower relative to its height.
        mReward.DockOutside(mProgressCheckpoint, OuterDock.Bottom, ItemSize.x, ItemSize.y - 64 - artSize.y);

        // The 50-tall timer band overlaps the bottom of the art.
        mTimer.DockInside(this, InnerDock.Bottom, ItemSize.x, 50);
    }
    override public void SetParentContainerCollider(FUICollider parentCollider) {
        if (mCollider != null) {
            mCollider.SetParentContainerCollider(parentCollider);
        }
    }

    /// <summary>
    /// Reward text uses a separate ".Before4" localisation key while the player's level is below 4;
    /// with no player meta the plain key is used.
    /// </summary>
    public void SetData(string art, string instructions, string rewardDetails, int lastPunchLevel, int nextPunchLevel, bool showPreviousState) {
        mInstructions.Text = FLoc.GetString(instructions);
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel < 4) {
            mReward.Text = FLoc.GetString(rewardDetails + ".Before4");
        } else {
            mReward.Text = FLoc.GetString(rewardDetails);
        }

        // A cell shows as punched when the player has reached its level, except that reaching
        // level 7 shows every cell closed unless the previous state is being shown. E.g. last=3
        // opens levels 1–3; last=7 with showPreviousState false closes all seven.
        if (lastPunchLevel >= mLevel &&
            (lastPunchLevel < 7 || showPreviousState)) {
            mArt.SetSprite(art + ".Open.png");
            mProgressCheckpoint.SetSprite("ButtonOn.png");
        } else {
            mArt.SetSprite(art + ".Closed.png");
            mProgressCheckpoint.SetSprite("ButtonOff.png");
        }

        // Only the cell for the next punch level keeps the timer attached; on level 1 it is
        // detached when showing the previous state. Visibility is controlled by parenting, not by
        // hiding.
        if (nextPunchLevel == mLevel) {
            if (mLevel == 1) {
                if (!showPreviousState) {
                    mTimer.SetParent(this);
                } else {
                    mTimer.Unparent();
                }
            } else {
                mTimer.SetParent(this);
            }
        } else {
            mTimer.Unparent();
        }
    }
    
    /// <summary>
    /// Text is written only while the timer is attached, so cells without a timer ignore updates.
    /// </summary>
    public void SetTimerText(string timerText) {
        if (mTimer.HasParent) {
            mTimer.Text = timerText;
        }
    }

    /// <summary>
    /// Enabling starts an endless pulse of the additive tint, 1 second out to the hint tint and 1
    /// second back. Disabling removes every action on the node, not only the pulse, and restores
    /// the base tint.
    /// </summary>
    public void Highlight(bool enable) {
        if (mHighlighted == enable) {
            return;
        } else if (enable) {
            FEntityActionSequence hintSequence = new FEntityActionSequence(new FEntityAction[] {
            new FEntityActionTweenPropertyToColor(1, "AdditiveTintColor", FPageStoreItem.BaseTint, FPageStoreItem.HintTint, GoEaseType.QuadInOut),
            new FEntityActionTweenPropertyToColor(1, "AdditiveTintColor", FPageStoreItem.HintTint, FPageStoreItem.BaseTint, GoEaseType.QuadInOut)
            });
            FEntityActionRepeat repeateHintSequence = new FEntityActionRepeat(-1, hintSequence);
            AddAction(repeateHintSequence);
        } else {
            RemoveAllActions();
            AdditiveTintColor = FPageStoreItem.BaseTint;
        }
        mHighlighted = enable;        
    }
}

public class FPagePunchCardChest : FUIPage {
    /// <summary>
    /// 86400 seconds; the progress bar spans six such days, one for each gap between the seven
    /// punches.
    /// </summary>
    protected static readonly double cSecondsInDay = new TimeSpan(1, 0, 0, 0).TotalSeconds;
    protected static readonly double CSecondsTotal = (cSecondsInDay * 6.0);

    protected FUICollider mScreenCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected Vector2 mSize = Vector2.zero;
    /// <summary>
    /// True while a claim request is in flight; blocks a second claim and hides the button until
    /// the callback clears it.
    /// </summary>
    protected bool mIsClaiming;
    protected bool mHideTimers;
    protected bool mIsPreviousState;
    protected bool mIsCompleteCard;
    protected string mPunchCardChestName = string.Empty;
    /// <summary>
    /// Holds the 1-based next punch level. HandleUpdate indexes mAllPunches[mCurrPunchIndex - 1],
    /// so it relies on this being 1 to 7.
    /// </summary>
    protected int mCurrPunchIndex;

    protected FUITitleBar mTitleBar;
    protected FUIButton mPunchButton;
    protected FLabel mComeBackLaterMessage;
    protected FLabel mCardCompleteMessage;
    protected FSprite mPunchHolderBG;
    protected FUIScrollListGrid mPunchHolder;
    protected List<FPunchNode> mAllPunches = new List<FPunchNode>();
    protected FUIProgressBar mChestProgress;

    /// <summary>
    /// While set, DoCloseDialog does nothing, so the close button and Escape cannot dismiss the
    /// dialog; a successful claim clears it.
    /// </summary>
    protected bool mTeachingMode;
    
    protected FGameObjectNode mClickableNode;

    public FPagePunchCardChest(string name) : base(name) {
        Modal = true;
        TransitionStyle = TransitionStyles.Fade;
        SepiaUnder = true;
        
        mScreenCollider = new FUICollider(Name + ".ScreenCollider");
        mScreenCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
        mBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetCloseButton(DoCloseDialog);
        mTitleBar.SetParent(mDialog);

        mCardCompleteMessage = new FLabel(Name + ".CardCompleteMessage", "DefaultStyle");
        mCardCompleteMessage.SetParent(mDialog);
        mCardCompleteMessage.Color = FUI.Colors.UIEmphasis;

        // PUNCH LIST
        mPunchHolderBG = new FSprite(Name + ".PunchCardBG", "BlackSquare.png");
        mPunchHolderBG.SetParent(mDialog);

        mPunchHolder = new FUIScrollListGrid(Name + ".PunchList", FUIScrollListGrid.Orientations.Horizontal, false);
        mPunchHolder.ClipToExtents = true;
        mPunchHolder.SetParent(mDialog);

        // Cells are created for levels 1 to 7, so index i-1 holds level i.
        for (int i = 1; i < 8; ++i) {
            mAllPunches.Add(new FPunchNode("Punch" + i, i));
        }

        // The button is left unparented here; HandleUpdate attaches and docks it each frame when
        // it should be shown.
        mPunchButton = new FUIButton(Name + ".PunchButton");
        mPunchButton.SetBackground("SpindleButtonBlue.png");
        mPunchButton.AddHandleRelease(HandlePunchCardButton);
        mPunchButton.SetForegroundColor(FUI.Colors.UIBody);
        mPunchButton.SetText(FLoc.GetString("PunchCard.ClaimRewardNow"), "DefaultStyleStroke", 36, 14);

        mComeBackLaterMessage = new FLabel("ComeBackLaterMessage", "DefaultStyleLight", FLoc.GetString("PunchCard.Explanation")); 
        mComeBackLaterMessage.Color = FColorNames.Get("UIDetail");
        mComeBackLaterMessage.SetParent(mDialog);

        mChestProgress = new FUIProgressBar(Name + ".Progress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mChestProgress.SetBackgroundColor(FUI.Colors.UIDisabled);
        mChestProgress.DefaultForegroundColor = FUI.Colors.UIEmphasis;
        mChestProgress.DefaultMidgroundColor = FUI.Colors.UIEmphasis;
    }

    /// <summary>
    /// Returns without changing anything when the chest or player meta is missing, so the page
    /// keeps whatever card it last showed.
    /// </summary>
    public void SetPunchCardChest(string punchCardChestName, bool showPreviousState) {
        FPunchCardChest punchCardChest = TangoMeta.FMeta.RewardChestManager.GetPunchCardChest(punchCardChestName);
        if(punchCardChest == null) {
            return;
        }

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null) {
            return;
        }

        mPunchCardChestName = punchCardChestName;
        mTitleBar.Title = FLoc.GetString(string.Format("Store.VisibleName.{0}", punchCardChestName)); 
        // Showing the previous state also suppresses countdown text in HandleUpdate.
        mHideTimers = showPreviousState;
        mIsPreviousState = showPreviousState;
        mIsCompleteCard = playerMeta.IsPunchCardComplete(punchCardChestName);

        mCardCompleteMessage.Text = FLoc.GetString("PunchCard.Complete");

        int lastPunch = playerMeta.GetLastPunchLevel(punchCardChestName);
        int nextPunch = playerMeta.GetNextPunchLevel(punchCardChestName);

        // Each cell receives the same last and next levels and picks its own state from its level,
        // so the call order does not matter.
        mAllPunches[0].SetData(punchCardChest.Art1, "PunchCard.Level1.Instructions", punchCardChest.Level1Details, lastPunch, nextPunch, showPreviousState);
        mAllPunches[1].SetData(punchCardChest.Art2, "PunchCard.Level2.Instructions", punchCardChest.Level2Details, lastPunch, nextPunch, showPreviousState);
        mAllPunches[2].SetData(punchCardChest.Art3, "PunchCard.Level3.Instructions", punchCardChest.Level3Details, lastPunch, nextPunch, showPreviousState);
        mAllPunches[3].SetData(punchCardChest.Art4, "PunchCard.Level4.Instructions", punchCardChest.Level4Details, lastPunch, nextPunch, showPreviousState);
        mAllPunches[4].SetData(punchCardChest.Art5, "PunchCard.Level5.Instructions", punchCardChest.Level5Details, lastPunch, nextPunch, showPreviousState);
        mAllPunches[5].SetData(punchCardChest.Art6, "PunchCard.Level6.Instructions", punchCardChest.Level6Details, lastPunch, nextPunch, showPreviousState);
        mAllPunches[6].SetData(punchCardChest.Art7, "PunchCard.Level7.Instructions", punchCardChest.Level7Details, lastPunch, nextPunch, showPreviousState);

        mCurrPunchIndex = nextPunch;

        // Re-laid out immediately so the new sprites and texts are sized and docked.
        LayoutPage();
    }

    override public void LayoutPage() {
        base.LayoutPage();
        float itemMargin = 32;

        // Fixed 1600x800 dialog centred over a full-screen collider that catches touches behind
        // it.
        mSize = new Vector2(1600, 800);
        mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mDialog.DockInside(this, InnerDock.Center, mSize);

        mBackground.DockInside(mDialog, InnerDock.Center, mSize);

        Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(mBackground, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);
        
        itemMargin = 2;
        mPunchHolder.ItemMargin = new Vector2(itemMargin, 0);

        Vector2 punchHolderBGSize = new Vector2(mSize.x - 32, 370 );
        // Seven cells with six 2-unit gaps fill the 1568-unit row: (1568 - 12) / 7 ≈ 222.3 wide,
        // 370 tall.
        Vector2 punchSize = new Vector2((punchHolderBGSize.x - itemMargin * 6) / 7, punchHolderBGSize.y );
        Vector2 minSize = new Vector2(punchHolderBGSize.x, 32);

        mPunchHolderBG.DockInside(mBackground, InnerDock.Top, punchHolderBGSize, 0, -150);
        mPunchHolder.DockInside(mBackground, InnerDock.Top, punchHolderBGSize, 0, -150);

        mPunchHolder.UpdateSizes(punchHolderBGSize, punchSize, minSize);
        foreach (FPunchNode punchNode in mAllPunches) {
            mPunchHolder.AddItem(punchNode);
        }
        
        mPunchHolder.LayoutListContents(true, false);

        // The progress bar is parented to the cell container, so it scrolls with the cells, and it
        // is docked above the first cell.
        mChestProgress.SetParent(mAllPunches[0].Parent);
        // Six cell widths plus six gaps, about 1345.7 units, spanning level 1 to level 7.
        Vector2 progressSize = new Vector2(punchSize.x * 6 + itemMargin * 6, 24);
        mChestProgress.DockOutside(mAllPunches[0], OuterDock.Top, progressSize, -95, -48);
        mChestProgress.MoveToBottom();
        
        mPunchButton.DockOutside(mPunchHolder, OuterDock.Bottom, 384, 96, 0, -64);
        mComeBackLaterMessage.DockInside(mBackground, InnerDock.Bottom, punchHolderBGSize.x, 96, 0, 16);
        mCardCompleteMessage.DockInside(mBackground, InnerDock.Center, new Vector2(800,96));
        // The completion message sits centred across the dialog at a 30-degree tilt.
        mCardCompleteMessage.SetRotation(-30);

        MarkDirtyRecursive();
    }
     
    /// <summary>
    /// Escape goes through DoCloseDialog, so it is ignored in teaching mode; returning true marks
    /// the key as consumed.
    /// </summary>
    override public bool HandleInput() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            DoCloseDialog();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A true result only means the claim request was sent, not that it succeeded; the reward sound
    /// plays before the server answers.
    /// </summary>
    protected void HandlePunchCardButton(FUIButton button, FTouch touch) {
        if (ReallyHandleButton() == true) {
            FApp.SoundManager.PlaySoundSet("UI.Home.DailyReward");
        } else {
            FApp.SoundManager.PlaySoundSet("UIButton");
        }
    }

    /// <summary>
    /// Each guard returns false without side effects; mIsClaiming is set only after all pass, so a
    /// refused press leaves the page claimable.
    /// </summary>
    protected bool ReallyHandleButton() {
        if (mIsClaiming) {
            return false;
        }

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null) {
            return false;
        }

        FRewardChestManager rewardChestManager = TangoMeta.FMeta.RewardChestManager;
        if (rewardChestManager == null) {
            return false;
        }

        FPunchCardChest pcc = rewardChestManager.GetPunchCardChest(mPunchCardChestName);
        if (pcc == null) {
            return false;
        }

        FPageMultiplayer pageMultiplayer = FApp.HUD.PageMultiplayer;
        if (pageMultiplayer == null) {
            return false;
        }

        // A true result from TryConcernBlock means the meta manager is blocking commands, so no
        // claim is sent.
        if (FApp.MetaManager.TryConcernBlock(true)) {
            return false;
        }

        mIsClaiming = true;
        FApp.MetaManager.CallClaimPunchCardChest(pcc.Name, (returnedCommand, result) => {
            // Cleared first so HandleUpdate shows the button again on any result, including
            // unhandled failure kinds that open no dialog.
            mIsClaiming = false;

            if (result.WasSuccessful()) {
                // Deferred until the player continues past the rewards page, and then only
                // requests local notifications if that feature is unlocked.
                FApp.HUD.PageRewards.ContinuePressAction += () => {
                    if (playerMeta.IsPlayerFeatureUnlocked(TangoMeta.PlayerFeatures.Notifications)) {
                        FApp.HUD.PageBlade.RequestLocalNotifs = true;
                    }
                };
                pageMultiplayer.HandleOpenPack(null, null, true);

                mHideTimers = true;
                // Teaching mode must be cleared before DoCloseDialog, which otherwise returns
                // early and leaves the dialog open.
                mTeachingMode = false;
                mPunchButton.Unparent();
                DoCloseDialog();
            } else if (result.Validity == FMetaCommandValidity.InvalidPunchCardChest) {
                string title = FLoc.GetString("Store.InvalidPunchCardChest.Title");
                string desc = FLoc.Format("Store.InvalidPunchCardChest.Description", FLoc.GetString(pcc.StoreName)); ;
                FApp.HUD.OpenOkDialog(title, desc, null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            } else if (result.Validity == FMetaCommandValidity.InvalidPunchCardChestClaimTime) {
                string title = FLoc.GetString("Store.InvalidClaimTime.Title");
                string desc = FLoc.Format("Store.InvalidClaimTime.Description", FLoc.GetString(pcc.StoreName));
                FApp.HUD.OpenOkDialog(title, desc, null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            } else if (result.Validity == FMetaCommandValidity.InvalidPunchCardChestLevel) {
                string title = FLoc.GetString("Store.InvalidPunchCardChestLevel.Title");
                string desc = FLoc.Format("Store.InvalidPunchCardChestLevel.Description", FLoc.GetString(pcc.StoreName));
                FApp.HUD.OpenOkDialog(title, desc, null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            }
        });

        return true;
    }

    /// <summary>
    /// Runs every frame while on stage. DeterminePunchStatus reports whether the next punch can be
    /// claimed now and the seconds left until it can.
    /// </summary>
    override protected void HandleUpdate() {
        base.HandleUpdate();

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null) {
            return;
        }

        FPunchCardChest pcc = TangoMeta.FMeta.RewardChestManager.GetPunchCardChest(mPunchCardChestName);
        if (pcc == null) {
            return;
        }

        int chestReadyDelayCompletionTimeSec = 0;
        int chestAvailabilityPunchLevel = 1;
        string instruction = string.Empty;

        FPunchNode currPunchNode = mAllPunches[mCurrPunchIndex - 1];
        bool chestReadyToBeClaimed = pcc.DeterminePunchStatus(FApp.UtcNow, playerMeta,
                      out chestReadyDelayCompletionTimeSec, out chestAvailabilityPunchLevel);

        // A completed card viewed in its previous state shows only the completion message and no
        // button.
        if (mIsCompleteCard && mIsPreviousState) {
            if (!mCardCompleteMessage.HasParent) {
                mCardCompleteMessage.SetParent(mDialog);
            }
            if (mPunchButton.HasParent) {
                mPunchButton.Unparent();
            }
        } else {

            if (mCardCompleteMessage.HasParent) {
                mCardCompleteMessage.Unparent();
            }

            // Reattached and redocked every frame; the branches below may detach it again in the
            // same frame.
            mPunchButton.SetParent(mDialog);
            mPunchButton.DockOutside(mPunchHolder, OuterDock.Bottom, 384, 96, 0, -64);
            if (chestReadyToBeClaimed) {
                if (mIsClaiming && mPunchButton.HasParent) {
                    mPunchButton.Unparent();
                } else {
                    mPunchButton.SetText(FLoc.GetString("PunchCard.ClaimRewardNow"));
                    mPunchButton.Enable();
                    currPunchNode.Highlight(true);
                }
            } else if (!mIsClaiming) {
                // The countdown comes from TimeSpan.ToString, e.g. 3725 seconds shows as
                // "01:02:05". With timers hidden the button gets empty text.
                TimeSpan timeSpan = new TimeSpan(0, 0, chestReadyDelayCompletionTimeSec);
                if (!mHideTimers) {
                    instruction = FLoc.Format("Store.PunchCardChestAvailable.Description", timeSpan.ToString());
                }
                mPunchButton.SetText(instruction);
                mPunchButton.Disable();
                currPunchNode.Highlight(false);
            } else {
                mPunchButton.Unparent();
            }
        }

        // Progress counts whole days before the current gap plus the elapsed part of the current
        // day. E.g. next punch 4 with 21600 s left: 2·86400 + 64800 = 237600 of 518400 ≈ 0.458;
        // next punch 1 gives 0; next punch 7 with 0 s left gives 1.0.
        int daysUnlocked = Mathf.Max(0, mCurrPunchIndex - 2);
        float totalSecsUnlocked = (float)cSecondsInDay * daysUnlocked;
        if (mCurrPunchIndex > 1) {
            totalSecsUnlocked += (float)cSecondsInDay - chestReadyDelayCompletionTimeSec;
        }
        mChestProgress.SetPercentage(totalSecsUnlocked / (float)CSecondsTotal, false);        
    }

	/// <summary>
	/// Each time the page appears it re-lays out, fades the dialog in and shows timers again.
	/// </summary>
	override public void HandleAddedToStage() {
        base.HandleAddedToStage();

        LayoutPage();
        TransitionIn(mDialog);
        mHideTimers = false;
        // Removing before adding keeps HandleUpdate from being registered twice if the page is
        // added again without being removed.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        // Jumps to the start without animation, then animates to the next punch's cell.
        mPunchHolder.ScrollToIndex(0, false);
        mPunchHolder.ScrollToIndex(mCurrPunchIndex - 1, true);
    }

    override public void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected void DoCloseDialog() {
        if (mTeachingMode) {
            return;
        }

        // If the daily punch card flow is the current flow, it is marked complete before the
        // dialog closes.
        if (FApp.HUD.PageBlade.CurrentFlow == TangoMeta.FlowProgress.PunchCardDaily) {
            FApp.HUD.PageBlade.DailyChestAnnounceFlowComplete();
        }

        CloseDialog();
    }

    /// <summary>
    /// Restores the close button and stops the button's teaching pulse, so the page is in a normal
    /// state if opened again.
    /// </summary>
    protected void CloseDialog() {
        mTitleBar.ShowCloseButton();
        if (mClickableNode != null) {
            FNode.Cleanup(mClickableNode);
            mClickableNode = null;
        }

        mPunchButton.RemoveAllActions();

        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Hides the close button and loops the punch button's scale from 1 to 1.2 and back, half a
    /// second each way, until CloseDialog removes the actions.
    /// </summary>
    public void EnterTeachingMode() {
        mTeachingMode = true;
        mTitleBar.ShowCloseButton(false);

        FUIButton button = mPunchButton;
        button.RemoveAllActions();
        FEntityActionSequence seq = new FEntityActionSequence(new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1, 1.2f, GoEaseType.Linear),
                                                              new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.2f, 1, GoEaseType.BounceIn));
        FEntityActionRepeat loop = new FEntityActionRepeat(-1, seq);
        button.AddAction(loop);
    }
}
