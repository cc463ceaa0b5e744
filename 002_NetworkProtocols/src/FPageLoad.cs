/*
 * Shows a modal loading page: a full-screen collider and dialog with key art, title, body, spinner
 * and either a rotating tip or a cancel button. Tips and the cancel button exclude each other.
 * Setting or clearing the cancel action goes through UpdateCancelButton and then SyncTipState,
 * which reparent the button and tip label and start or stop the ten-second tip cycle. Adding the
 * page to the stage sends an analytics event, lays the page out and slides the dialog in. When
 * that transition ends, OnFullyVisible runs and any CoroutineToWaitFor is started, and the page
 * pops itself once that coroutine finishes.
 */
using System;
using System.Collections;
using UnityEngine;

public class FPageLoad : FUIPage
{
    public FPageLoad(string name) : base(name)
    {
        SetDefaultTransitionInRight();
        Modal = true;

        mBackgroundCollider = new FUICollider("PageLoadCollider", false);
        mBackgroundCollider.SetParent(this);

        mDialog = new FNode("PageLoadDialog");
        mDialog.SetParent(this);

        mBackground = new FSprite("BlackSquare.png");
        mBackground.SetParent(mDialog);

        mBackground2 = new FSprite("AppLoadKeyArt.png");
        mBackground2.SetParent(mDialog);

        mTitleLabel = new FLabel("DefaultStyleStroke", mTitle, 72);
        mTitleLabel.Color = FUI.Colors.UITitle;
        mTitleLabel.Justify(FNode.Sides.Top, FNode.Sides.Bottom);
        mTitleLabel.SetParent(mDialog);

        mBodyLabel = new FLabel("DefaultStyleStroke", mBody, 48);
        mBodyLabel.Color = FColorNames.Get("UIBody");
        mBodyLabel.Justify(FNode.Sides.Top, FNode.Sides.Bottom);
        mBodyLabel.SetParent(mDialog);

        mSpinner = new FUISpinner();
        mSpinner.InitializeSpinner();
        mSpinner.Color = FColorNames.Get("UIBody");
        mSpinner.SetParent(mDialog);

        mTipLabel = new FLabel("DefaultStyle", "", 36f);
        mTipLabel.Color = FColorNames.Get("UIBody");
        mTipLabel.SetParent(mDialog);

        // AllowTips is set only after the tip label exists, because its setter calls SyncTipState,
        // which returns early while the label is null; with no cancel action yet, this starts the
        // first tip.
        AllowTips = true;

        mCancelButton = new FUIButton("Cancel");
        mCancelButton.SetBackground("SpindleButtonRed.png");
        mCancelButton.SetForegroundColor(FColorNames.Get("UITitle"));
        mCancelButton.SetText(FLoc.GetString("CancelButton", false), "DefaultStyleStroke", 36f, 14);
        mCancelButton.SetParent(mDialog);
        mCancelButton.AddHandleRelease(HandleCancelButtonRelease);

        mAddedToStageTime = DateTime.MinValue;
    }

    public bool AllowTips
    {
        get
        {
            return mAllowTips;
        }

        set
        {
            mAllowTips = value;
            SyncTipState();
        }
    }
    
    public Action OnFullyVisible { get; set; }

    public string Title
    {
        get
        {
            return mTitle;
        }
        set
        {
            mTitle = value;
            // The label may not exist yet; the constructor seeds it from mTitle, so a value set
            // earlier still appears.
            if (mTitleLabel != null)
                mTitleLabel.Text = mTitle;
        }
    }
    protected string mTitle = "";

    public string Body
    {
        get
        {
            return mBody;
        }
        set
        {
            mBody = value;
            if (mBodyLabel != null)
                mBodyLabel.Text = mBody;
        }
    }
    protected string mBody = "";

    public override void LayoutPage()
    {
        // Sizes are authored for a 1080-pixel-high screen: at 720 high the factor is about 0.667,
        // so the key art is about 467 square and sits about 85 below the top.
        float scaleFactor = Futile.Screen.Height / 1080f;

        base.LayoutPage();

        mBackgroundCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);

        mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);

        // The background is as wide as the screen height times the widest supported aspect ratio,
        // so it covers the screen at any supported shape.
        mBackground.DockInside(mDialog, InnerDock.Center, new Vector2(Futile.Screen.Height * FApp.GetMaxAspectRatio(), Futile.Screen.Height), 0, 0);

        mBackground2.DockInside(mDialog, InnerDock.Top, new Vector2(700 * scaleFactor, 700 * scaleFactor), 0, -128 * scaleFactor);

        // The body is docked above the cancel button and the title above the body, so this stack
        // must be placed bottom-up in this order; both keep that position even when the button is
        // later unparented.
        mCancelButton.DockInside(mDialog, InnerDock.Bottom, 200, 96, 0, 16);

        mBodyLabel.DockOutside(mCancelButton, OuterDock.Top, Futile.Screen.Width * 0.75f, 56, 0, 32);

        mTitleLabel.DockOutside(mBodyLabel, OuterDock.Top, Futile.Screen.Width * 0.75f, 82, 0, 0);

        mSpinner.DockInside(mDialog, InnerDock.BottomRight, 64, 64, -16, 16);

        mTipLabel.DockInside(mDialog, InnerDock.Bottom, Futile.Screen.Width, 128, 0, 0);

        // Runs last so the button's attachment reflects the current cancel action after every
        // layout.
        UpdateCancelButton();
    }

    protected void UpdateCancelButton()
    {
        if (mCancelButtonAction == null)
            mCancelButton.Unparent();
        else
        {
            // With a cancel action set, the button is attached to the dialog and marked dirty so
            // it redraws there.
            mCancelButton.SetParent(mDialog);
            mCancelButton.MarkDirtyRecursive();
        }

        SyncTipState();
    }

    protected void SyncTipState()
    {
        if (mTipLabel == null)
            return;

        // Clears pending actions, including a scheduled next tip, so re-syncing never leaves two
        // tip cycles running.
        RemoveAllActions();

        if (mCancelButtonAction == null && AllowTips)
        {
            mTipLabel.SetParent(mDialog);
            SetupWaitForNextTip();
        }
        else
            mTipLabel.Unparent();
    }

    
    public void TurnOffCancelButton()
    {
        mCancelButtonAction = null;
        UpdateCancelButton();
    }

    public void TurnOnCancelButton(Action cancelAction)
    {
        mCancelButtonAction = cancelAction;
        UpdateCancelButton();
    }

    protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
    {
        if (mCancelButtonAction != null)
            mCancelButtonAction();
    }

    public override void HandleAddedToStage()
    {
        DateTime now = FApp.UtcNow;
        mAddedToStageTime = now;
        // The timestamp is set to now first, so the elapsed time sent with this event is zero; the
        // removal event measures from this timestamp.
        TimeSpan loadTimeSpan = now - mAddedToStageTime;
        double loadTimeInSeconds = Math.Max(0, loadTimeSpan.TotalSeconds);
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientPageLoad(FApp.MetaManager,
            "PageLoadAddedToStage",
            false,
            now,
            mAddedToStageTime,
            loadTimeInSeconds,
            Title,
            Body);

        base.HandleAddedToStage();
        LayoutPage();
        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        DateTime now = FApp.UtcNow;
        TimeSpan loadTimeSpan = now - mAddedToStageTime;
        // Math.Max keeps the reported duration non-negative if the clock reads earlier than the
        // stored time.
        double loadTimeInSeconds = Math.Max(0, loadTimeSpan.TotalSeconds);
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientPageLoad(FApp.MetaManager,
            "PageLoadRemovedFromStage",
            true,
            now,
            mAddedToStageTime,
            loadTimeInSeconds,
            Title,
            Body);

        base.HandleRemovedFromStage();
        if (mWaitDialog != null)
            mWaitDialog = null;
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        // Invoked each time a transition-in completes, not just once.
        if (OnFullyVisible != null)
            OnFullyVisible();

        // This is used to stall the progress of the load until a given
        // coroutine completes running.
        if (CoroutineToWaitFor != null)
            WaitForCoroutine(CoroutineToWaitFor);
    }

    protected void SetupWaitForNextTip()
    {
        // Checked again on each tick, so the cycle stops once a cancel action appears or tips are
        // disallowed.
        if (mCancelButtonAction != null)
            return;

        if (!AllowTips)
            return;

        FTip tip = FTipManager.GetRandomTip();
        if (tip != null)
        {
			mTipLabel.Text = tip.Details;
        }

        // Re-schedules itself every 10 seconds, forming the tip cycle until SyncTipState clears
        // the actions.
        FEntityActionSequence sequence = new FEntityActionSequence(
            new FEntityActionDelay(10.0f),
            new FEntityActionCallMethod(SetupWaitForNextTip)
        );
        AddAction(sequence);
    }

    public void WaitForCoroutine(IEnumerator coroutineToStart)
    {
        // The given coroutine runs on the page, while the watcher runs through FGameUtil.
        Coroutine coroutine = StartCoroutine(coroutineToStart);
        FGameUtil.StartCoroutine(DoWaitForCoroutine(coroutine));
    }

    protected IEnumerator DoWaitForCoroutine(Coroutine coroutine)
    {
        yield return coroutine;
        // Cleared before popping so a later transition-in does not start the same coroutine again.
        CoroutineToWaitFor = null;

        FApp.HUD.PopPage(this, false);
    }

    public IEnumerator CoroutineToWaitFor;

    protected FPageOkDialog mWaitDialog;
    
    protected FUICollider mBackgroundCollider;
    protected FNode mDialog;

    protected FSprite mBackground;
    protected FSprite mBackground2;

    protected FLabel mTitleLabel;
    protected FLabel mBodyLabel;

    protected FLabel mTipLabel;

    protected FUISpinner mSpinner;

    protected FSlicedSprite mInnerBackground;

    
    protected FUIButton mCancelButton;
    /// <summary>
    /// Null means no cancel button is shown, which is the only state in which tips may show.
    /// </summary>
    protected Action mCancelButtonAction;

    protected DateTime mAddedToStageTime = DateTime.MinValue;
    protected bool mAllowTips = true;
}
