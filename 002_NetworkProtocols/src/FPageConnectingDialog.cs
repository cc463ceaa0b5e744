/// <summary>
/// Shows a dialog whose contents grow with the wall-clock time elapsed since it was built. Each
/// HandleUpdate call moves a forward-only phase machine: None to Spinning, then ShowTitle once the
/// title threshold passes, then ShowTitleDetail once the details threshold passes, resizing the
/// background and re-laying out at each later step.
/// </summary>
public class FPageConnectingDialog : FPageOkDialog
{
    protected System.DateTime mStartTime;
    protected FPageConnectingDialog.ConnectingDialogPhase mPhase;
    protected float mTimeSecondsToShowTitle = -1f;
    protected float mTimeSecondsToShowDetails = -1f;

    public FPageConnectingDialog(string name, float timeSecondsToShowTitle, float timeSecondsToShowDetails) : base(name)
    {
        this.mTimeSecondsToShowTitle = timeSecondsToShowTitle;
        this.mTimeSecondsToShowDetails = timeSecondsToShowDetails;
        this.mStartTime = System.DateTime.UtcNow;
        this.mPhase = FPageConnectingDialog.ConnectingDialogPhase.None;
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        // Measured from construction time, so the thresholds count real seconds regardless of how
        // often updates run.
        float totalSeconds = (float)(System.DateTime.UtcNow - this.mStartTime).TotalSeconds;
        if (this.mPhase == FPageConnectingDialog.ConnectingDialogPhase.None)
        {
            this.mTitleBar.ShowTitle(true, false);
            this.mPhase = FPageConnectingDialog.ConnectingDialogPhase.Spinning;
        }
        // The else-if allows at most one threshold step per call. With thresholds 2 and 5 and a
        // first update at 6 seconds, this call reaches ShowTitle and the next reaches
        // ShowTitleDetail.
        if (totalSeconds >= this.mTimeSecondsToShowTitle && this.mPhase == FPageConnectingDialog.ConnectingDialogPhase.Spinning)
        {
            this.mPhase = FPageConnectingDialog.ConnectingDialogPhase.ShowTitle;
            this.mTitleBar.ShowTitle(true, true);
            this.SetupBackground(this.mSize + new UnityEngine.Vector2(0f, FUITitleBar.cDefaultHeight));
            this.Layout();
            this.HideDetails();
            this.TurnOffSpinner();
            this.TurnOnSpinner(InnerDock.Center, 0f, 16f);
        }
        else if (totalSeconds >= this.mTimeSecondsToShowDetails && this.mPhase == FPageConnectingDialog.ConnectingDialogPhase.ShowTitle)
        {
            this.mPhase = FPageConnectingDialog.ConnectingDialogPhase.ShowTitleDetail;
            this.SetupBackground(this.mSize + new UnityEngine.Vector2(0f, this.mBodySize.y));
            this.Layout();
            this.mSpinner.SetParent(this.mDialog);
        }
    }

    /// <summary>
    /// Phases are only ever entered in declaration order.
    /// </summary>
    protected enum ConnectingDialogPhase
    {
        None,
        Spinning,
        ShowTitle,
        ShowTitleDetail
    }
}
