/*
 * Shows a full-screen chooser with two side-by-side posters, one starting the solo mode and one
 * the multiplayer mode. The constructor builds the node tree. LayoutPage places the posters in a
 * horizontal stack under a title. Each poster reports its mode back through HandlePosterRelease,
 * which fades the dialog out and hands the mode to the page blade. The mPressed flag is cleared
 * each time the page is added to the stage, so only the first poster release per showing takes
 * effect.
 */
using UnityEngine;

public class FPageGameModePicker : FUIPage
{
    /// <summary>
    /// Covers the whole screen behind the dialog; it has no signal handlers here.
    /// </summary>
    protected FUICollider mScreenCollider;
    protected FNode mDialog;
    protected FPageGameModePickerPoster mStoryPoster;
    protected FPageGameModePickerPoster mPVPPoster;
    protected FNodeStack mPosterStack;
    protected FLabel mTitle;

    /// <summary>
    /// Set by the first poster release and cleared in HandleAddedToStage, so repeated taps do not
    /// start a second page change.
    /// </summary>
    protected bool mPressed;

    public FPageGameModePicker(string name)
        : base(name)
    {
        SepiaUnder = true;

        mScreenCollider = new FUICollider(Name + ".ScreenCollider", false);
        mScreenCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mPosterStack = new FNodeStack(Name + ".PosterStack", FNodeStack.Modes.Horizontal, 32.0f);
        mPosterStack.SetParent(mDialog);

        // Both posters share HandlePosterRelease as their callback. They are only placed into the
        // tree through mPosterStack in LayoutPage.
        mStoryPoster = new FPageGameModePickerPoster(Name + ".Story", FPageBlade.Modes.Solo, HandlePosterRelease);
        mPVPPoster = new FPageGameModePickerPoster(Name + ".PVP", FPageBlade.Modes.Multiplayer, HandlePosterRelease);

        mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", FLoc.GetString("FlowProgress.GameModePicker.Title"), 72.0f);
        mTitle.Color = FColorNames.Get("UITitle");
        mTitle.SetParent(mDialog);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Layout runs before the transition so the scale animation starts from the final
        // positions.
        LayoutPage();

        TransitionStyle = TransitionStyles.Scale;
        TransitionIn(mDialog);

        mPressed = false;
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // Two 500-wide posters plus the 32-unit stack spacing take 1032 units, which fits inside
        // the 1100-wide stack area.
        Vector2 posterSize = new Vector2(500.0f, 800.0f);

        mPosterStack.DockInside(mDialog, InnerDock.Center, 1100.0f, 800.0f);
        // Clearing the stack first means repeated layout passes do not add the posters to the
        // stack twice.
        mPosterStack.ClearStack();
        mPosterStack.StackChild(mStoryPoster, posterSize);
        mStoryPoster.Layout(posterSize);
        mPosterStack.StackChild(mPVPPoster, posterSize);
        mPVPPoster.Layout(posterSize);

        // The title sits above the poster stack, matching its 1100 width, with a 16-unit vertical
        // offset.
        mTitle.DockOutside(mPosterStack, OuterDock.Top, 1100.0f, 96.0f, 0.0f, 16.0f);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    public void HandlePosterRelease(FPageBlade.Modes mode)
    {
        // Ignores releases after the first one until the page is shown again.
        if (mPressed)
            return;

        TransitionOut(mDialog);
        // Passes the chosen mode to the page blade together with a completion callback taken from
        // the blade itself.
        FApp.HUD.PageBlade.ForceToChangePage(mode, FApp.HUD.PageBlade.GameModeAnnounceComplete1);
        mPressed = true;
    }
}
