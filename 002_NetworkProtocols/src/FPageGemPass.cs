/*
 * Runs a modal dialog that shows the player's Gem Pass state and lets them claim the current day's
 * reward. HandleUpdate rebuilds the visible state every frame from PlayerMeta.GemPass: it removes
 * the optional widgets and re-adds only those that fit the current case (pass finished, final day
 * claimed, or a day in progress with a countdown). The claim button starts a meta-server call
 * behind a wait dialog and closes this dialog straight away. HandleClaimGemPassDayResult then
 * applies the loot, marks the day claimed, shows the rewards page and saves the player data.
 * Tapping outside the dialog, the close button or OK all go through CloseDialog.
 */
using UnityEngine;

public class FPageGemPass : FUIPage
{
    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUITitleBar mTitleBar;
    protected FLabel mDescriptionText;
    protected FLabel mActiveDayText;
    protected FLabel mClaimStatusText;
    protected FLabel mClaimCooldown;
    protected FUIButton mClaimButton;
    protected FUIButton mOKButton;

    protected Vector2 mDialogSize = Vector2.zero;
    /// <summary>
    /// Shared by the claim and OK buttons, which sit in the same spot; HandleUpdate parents only
    /// one of them at a time.
    /// </summary>
    private Vector2 mDefaultButtonSize = new Vector2(280.0f, 96.0f);

    /// <summary>
    /// Kept so the result callback can close the wait dialog opened when the claim request was
    /// sent.
    /// </summary>
    private FPageOkDialog mWaitDialog;

    public FPageGemPass(string name)
        : base(name)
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

        mBackground = new FUICollider(Name + ".Collider", false);
        mBackground.SetParent(this);
        // Any release on the full-screen collider behind the dialog closes the dialog.
        mBackground.AddSignalRelease(HandleScreenColliderTouchRelease);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
        mDialogBackground.SetParent(mDialog);

        mClaimButton = FUI.Buttons.AllocateStandardButton2(Name + ".ClaimButton", HandleClaimButton);
        mClaimButton.SetParent(mDialog);

        mOKButton = FUI.Buttons.AllocateStandardButton2("OkButton", HandleBackButton);
        mOKButton.SetParent(mDialog);

        // Setup the title label

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("GemPass.VisibleName"));
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(mDialog);

        mDescriptionText = new FLabel(Name + ".Description", "DefaultStyle", string.Empty, 48.0f);
        mDescriptionText.Color = FColorNames.Get("UIBody");
        mDescriptionText.SetParent(mDialog);

        mActiveDayText = new FLabel(Name + ".ActiveDay", "DefaultStyle", string.Empty, 64.0f);
        mActiveDayText.Color = FColorNames.Get("UIBody");
        mActiveDayText.SetParent(mDialog);

        mClaimCooldown = new FLabel(Name + ".ClaimCooldownValue", "DefaultStyleStroke", string.Empty, 48.0f);
        mClaimCooldown.Color = FColorNames.Get("UIEmphasis");
        mClaimCooldown.SetParent(mDialog);

        mClaimStatusText = new FLabel(Name + ".ClaimCooldownHelper", "DefaultStyle", string.Empty, 48.0f);
        mClaimStatusText.Color = FColorNames.Get("UIBody");
        mClaimStatusText.SetParent(mDialog);
    }

    /// <summary>
    /// Callback for CallClaimGemPassDay. It arrives after this dialog has already closed, so it
    /// reports through other HUD pages.
    /// </summary>
    public void HandleClaimGemPassDayResult(FMetaCommand command, FMetaCommandResult result)
    {
        // Without player meta there is nothing to update, and the wait dialog is left as it is.
        if (FApp.PlayerMeta == null)
        {
            return;
        }
        
        if (mWaitDialog != null)
        {
            mWaitDialog.Close();
        }

        FMetaCommandClaimGemPassDayResult RealResults = result as FMetaCommandClaimGemPassDayResult;
        // Either a result of the wrong type or an unsuccessful result leads to a warning and an
        // error dialog, and no local state is changed.
        if(RealResults == null || !RealResults.WasSuccessful())
        {
            FCoreUtil.Warning("Error claiming Gem Pass daily gems.  Validity={0}, Detail={1}", result.Validity.ToString(), result.Detail);
            FApp.HUD.OpenOkDialog(FLoc.GetString("GemPass.Claim.Error.Title"), FLoc.GetString("GemPass.Claim.Error.Details"));
            return;
        }

        // The local pass state and the inventory are updated from the server's result before
        // anything is shown, so the rewards page and the saved data agree.
        FApp.PlayerMeta.GemPass.ClaimDay(RealResults.DayClaimed);
        FApp.PlayerMeta.ApplyMetaChanges(RealResults.LootResults, FApp.MetaManager);

        FApp.HUD.PageRewards.ClearRewards();
        FApp.HUD.PageRewards.AddRewards(RealResults.LootResults);

        // DayClaimed is zero-based, so claiming index 0 is shown to the player as day 1.
        FApp.HUD.PageRewards.SetupDisplay(FLoc.Format("GemPass.Claim.DailyRewards", (RealResults.DayClaimed+1), (int)FApp.PlayerMeta.GemPass.PassType), "GenericPack");
        FApp.HUD.PageRewards.ShowStats = false;
        FApp.HUD.PushPage(FApp.HUD.PageRewards);

        // Saved last, after the claimed day and the loot have both been applied.
        FApp.PlayerData.Save();
    }

    public void HandleProcessClaimGemPassDay()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // The wait dialog covers the gap until HandleClaimGemPassDayResult runs and closes it.
        mWaitDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("GemPass.Claim.Wait.Title"), FLoc.GetString("GemPass.Claim.Wait.Details"));
        FApp.MetaManager.CallClaimGemPassDay(HandleClaimGemPassDayResult);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        Vector2 dialogSize = new Vector2(800.0f, 640.0f);
        Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);

        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mDialog.DockInside(this, InnerDock.Center, dialogSize);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

        mTitleBar.Layout(titleSize);
        // Shifted upward by the title bar's exterior margin so the bar overlaps the dialog's top
        // edge.
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0.0f, -mTitleBar.ExteriorMargin);

        mDescriptionText.DockOutside(mTitleBar, OuterDock.Top, new Vector2(800.0f, 100.0f), 0.0f, -16.0f);

        mActiveDayText.DockOutside(mDescriptionText, OuterDock.Top, new Vector2(400.0f, 100.0f), 0.0f, -30.0f);
        // The status text and the countdown below it are stacked from the active-day text with
        // growing offsets of 25 and 50.
        mClaimStatusText.DockOutside(mActiveDayText, OuterDock.Top, new Vector2(400.0f,100.0f), 0.0f, 25.0f);
        mClaimCooldown.DockOutside(mClaimStatusText, OuterDock.Top, new Vector2(400.0f, 100.0f), 0.0f, 50.0f);

        mClaimButton.DockInside(mDialog, InnerDock.Bottom, mDefaultButtonSize, 0.0f, 50.0f);
        // Docked in the same place as the claim button on purpose, since the two are never
        // parented together.
        mOKButton.DockInside(mDialog, InnerDock.Bottom, mDefaultButtonSize, 0.0f, 50.0f);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        TransitionIn(mDialog);
    }

    /// <summary>
    /// Runs every frame, so the countdown and the widget set follow the clock without any timer of
    /// their own.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        int WaitTimeSeconds = 0;
        int NextClaimErrorTimer = 0;
        if (FApp.PlayerMeta != null)
        {
            // Update Description
            mDescriptionText.Text = FLoc.Format("GemPass.Description", (int)FApp.PlayerMeta.GemPass.PassType);
            // WaitTimeSeconds and NextClaimErrorTimer are out values; the checks below treat -1 in
            // either as a special case, and otherwise use NextClaimErrorTimer as an index into
            // DayPeriods.
            bool bInCooldown = FApp.PlayerMeta.GemPass.DetermineClaimStatus(System.DateTime.UtcNow, out WaitTimeSeconds, out NextClaimErrorTimer);

            // Each frame starts with all optional widgets removed; each branch below re-adds only
            // the ones it needs.
            mActiveDayText.Unparent();
            mClaimCooldown.Unparent();
            mClaimButton.Unparent();
            mOKButton.Unparent();

            if (WaitTimeSeconds == -1)
            {
                // Gem pass is done.
                mClaimStatusText.Text = FLoc.GetString("GemPass.NoDaysLeftInPass");
                mOKButton.SetParent(mDialog);
            }
            else if (NextClaimErrorTimer == -1)
            {
                // We have already claimed the final day, and our WaitTimer was set to the end of the GemPass.
                mClaimStatusText.Unparent();
                mOKButton.SetParent(mDialog);
            }
            else
            {
                bool bHasBeenClaimed = FApp.PlayerMeta.GemPass.DayPeriods[NextClaimErrorTimer];
                // Shows the day as one-based out of the total number of day periods, so index 2 of
                // a 7-day pass reads as day 3 of 7.
                mActiveDayText.Text = FLoc.Format("GemPass.ActiveClaimDay", (NextClaimErrorTimer + 1), FApp.PlayerMeta.GemPass.DayPeriods.Count);

                mActiveDayText.SetParent(mDialog);
                mClaimCooldown.SetParent(mDialog);
                mClaimStatusText.SetParent(mDialog);
                mClaimButton.SetParent(mDialog);

                // Only the label text depends on the cooldown state; the countdown is shown in
                // both cases.
                if (bInCooldown)
                {
                    mClaimStatusText.Text = FLoc.GetString("GemPass.InClaimCooldown");
                }
                else
                {
                    mClaimStatusText.Text = FLoc.GetString("GemPass.NextClaimCooldown");
                }

                // Converts the seconds to a TimeSpan and back, rounding up. For example, 3725
                // seconds gives 3725.0, which is then formatted as a short localized interval.
                System.TimeSpan TimeTilCoolDown = new System.TimeSpan(0, 0, WaitTimeSeconds);
                float Seconds = Mathf.Ceil((float)TimeTilCoolDown.TotalSeconds);

                string Message = FGameUtil.LocalizedTimeIntervalToShortString(Seconds, 2);
                mClaimCooldown.Text = Message;

            }
        }
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        CloseDialog();
    }

    protected void HandleClaimButton(FUIButton button, FTouch touch)
    {
        // Sends the request first, then closes this dialog; the result is handled by
        // HandleClaimGemPassDayResult.
        HandleProcessClaimGemPassDay();
        CloseDialog();
    }

    private void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
    {
        CloseDialog();
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        // Each close path plays the close sound and fades the dialog out.
        TransitionOut(mDialog);
    }
}
