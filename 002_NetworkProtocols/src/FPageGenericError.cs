/*
 * Provides a banner page near the bottom of the screen that shows a transient message or error.
 * TurnOnMessage and TurnOnError push the page onto the HUD if it is not already on stage, set the
 * text and colour, and start a countdown. HandleUpdate counts that down each frame and calls
 * TurnOffError, which removes the page from the HUD. Calling either method again while the banner
 * is up replaces the text and restarts the countdown.
 */
using UnityEngine;

public class FPageGenericError : FUIPage
{
    protected FNode mDialog;
    protected FNode mErrorNode;
    protected FSlicedSprite mErrorBackground;
    protected FLabel mErrorLabel;
    /// <summary>
    /// Seconds left before the banner hides itself; zero or less means no countdown is running.
    /// </summary>
    protected float mErrorTimer;

    public FPageGenericError()
        : base("GenericError")
    {
        mDialog = new FNode("GenericErrorDialog");
        mDialog.SetParent(this);

        mErrorNode = new FNode("GenericErrorNode");
        mErrorNode.SetParent(mDialog);

        mErrorBackground = new FSlicedSprite(Name + ".Error.Background", "BlackSquare.png");
        mErrorBackground.Alpha = 0.7f;
        mErrorBackground.SetParent(mErrorNode);
        mErrorBackground.ExpandToFill(mErrorNode);

        mErrorLabel = new FLabel(Name + ".Error.Label", "DefaultStyleLightStroke", string.Empty, 36.0f);
        mErrorLabel.Color = FColorNames.Get("UIError");
        mErrorLabel.Wrap = true;
        mErrorLabel.SetParent(mErrorNode);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        // The dialog spans the whole screen, and the banner is placed inside it.
        Vector2 size = new Vector2(Futile.Screen.Width, Futile.Screen.Height);

        // Set dialog size

        if (mDialog != null)
            mDialog.DockInside(this, InnerDock.Center, size);

        // Set error position, label size, background size

        Vector2 messageSize = new Vector2(Mathf.Floor(Futile.Screen.Width * 0.50f), 96.0f);

        mErrorNode.DockInside(mDialog, InnerDock.Bottom, messageSize, 0.0f, 96.0f);
        // The label is 4 units smaller than the banner in each direction, and its clip width
        // matches, so long text wraps inside the background.
        mErrorLabel.DockInside(mErrorNode, InnerDock.Center, new Vector2(messageSize.x - 4.0f, messageSize.y - 4.0f), Vector2.zero);
        mErrorLabel.ClipWidth = messageSize.x - 4.0f;

        // Marks the whole tree dirty so the new sizes take effect on the next redraw.
        MarkDirtyRecursive();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        TransitionIn(mDialog);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mErrorTimer > 0.0f)
        {
            mErrorTimer -= UnityEngine.Time.deltaTime;
            // Checked against Epsilon rather than zero. With the default of 2.0 seconds at 60
            // frames per second, the banner hides after about 120 frames.
            if (mErrorTimer <= Mathf.Epsilon)
                TurnOffError(false);
        }
    }

    public void TurnOnMessage(string text, bool immediate = false, float timer = 2.0f)
    {
        if (mErrorNode == null || mErrorLabel == null)
            return;

        // The page pushes itself onto the HUD when needed, so callers only need a reference to it.
        if (!OnStage)
            FApp.HUD.PushPage(this);

        // Set error label

        if (mErrorLabel.Text != text)
        {
            FApp.SoundManager.PlaySoundSet("UISuccess");
            mErrorLabel.Text = text;
        }

        // The colour is set on every call because the same label is shared with TurnOnError, which
        // uses the error colour.
        mErrorLabel.Color = FColorNames.Get("UIEmphasis");

        // Start timer

        mErrorTimer = timer;
    }

    /// <summary>
    /// Same flow as TurnOnMessage, but with the failure sound and the error colour.
    /// </summary>
    public void TurnOnError(string text, bool immediate = false, float timer = 2.0f)
    {
        if (mErrorNode == null || mErrorLabel == null)
            return;

        if (!OnStage)
            FApp.HUD.PushPage(this);
        
        // Set error label

        if (mErrorLabel.Text != text)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            mErrorLabel.Text = text;
        }

        mErrorLabel.Color = FColorNames.Get("UIError");

        // Start timer

        mErrorTimer = timer;
    }

    public void TurnOffError(bool immediate)
    {
        // Does nothing when the node is missing or hidden, so calling it repeatedly is harmless.
        if (mErrorNode == null || !mErrorNode.Visible)
            return;

        // Hide label

        FApp.HUD.RemovePage(this);

        // Clear timer

        mErrorTimer = 0.0f;
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        TransitionOut(mDialog);
    }
}
