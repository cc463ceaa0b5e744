/*
 * Builds a modal dialog with a single-line text field, an optional randomize button, an
 * instruction label and an OK button. The constructor only creates and parents the child nodes,
 * and `Layout` must be called afterwards to size and place them. The default text is pushed into
 * the field only on the first `Layout`. The result reaches the caller through the callback set
 * with `SetHandleDone`. OK and Return pass the current text with `false`; Escape passes it with
 * `true`, and the close button passes an empty string with `true`. `Close` detaches the panel and
 * drops the callback, so later input cannot reach the old handler.
 */
using System;
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////////////////////////
/// FPanelTextEntry
///////////////////////////////////////////////////////////////////////////////////////////////////
public class FPanelTextEntry : FNode
{
    protected FUICollider mScreenCollider = null;
    protected FUICollider mBackgroundCollider = null;
    protected FSlicedSprite mBackground = null;
    protected FUITitleBar mTitleBar = null;
    protected FSlicedSprite mTextBackground = null;
    protected FTextEntry mText = null;
    /// <summary>
    /// Stays true from construction until the first `Layout`, so only that first call writes the
    /// default text and later calls leave typed text alone.
    /// </summary>
    protected bool mNeedToSetDefaultText = false;
    protected FLabel mInstruction = null;
    protected FUIButton mRandomizeButton = null;
    protected FUIButton mOkButton = null;

    protected Vector2 mSize = Vector2.zero;
    public Vector2 Size
    {
        get { return mSize; }
    }

    protected string mDefaultTextString = string.Empty;
    protected string mInstructionString = string.Empty;

    /// <summary>
    /// Receives the entered text and a flag, which is `true` for Escape and the title-bar close and
    /// `false` for OK and Return.
    /// </summary>
    protected event Action<string, bool> mHandleDone;

    public FPanelTextEntry(string titleString, string defaultTextString, string instructionString, bool showRandomButton, FKeyboardOptions keyboardOptions, int maxInputLength)
        : base("FPanelTextEntry")
    {
        mDefaultTextString = defaultTextString;
        mInstructionString = instructionString;

        mScreenCollider = new FUICollider(this.Name + ".ScreenCollider");
        mScreenCollider.SetParent(this);
        // A press on this collider calls `Close`, which detaches the panel without invoking the
        // done callback.
        mScreenCollider.AddSignalPress(HandleScreenCollider);

        mBackgroundCollider = new FUICollider(this.Name + ".Collider");
        mBackgroundCollider.SetParent(this);
        mBackgroundCollider.ExpandToFill(this, 0, 0);

        mBackground = new FSlicedSprite(this.Name + ".Background", "DialogBackground004.png", -1);
        mBackground.SetParent(this);

        mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
        mTitleBar.SetTitle(titleString);
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(this);

        //only allow randomized name for names in english.
        if (showRandomButton && FLoc.UILanguageShort == "en")
        {
            mRandomizeButton = new FUIButton(this.Name + ".RandomizeButton");
            mRandomizeButton.SetParent(this);
            mRandomizeButton.SetBackground("SpindleButtonReplay.png");
            mRandomizeButton.AddHandleRelease(this.HandleRandomizeButton);
        }

        mTextBackground = new FSlicedSprite(this.Name + ".TextBackground", "BlackSquare.png", -1);
        mTextBackground.SetParent(this);

        mText = new FTextEntry(this.Name + ".TextEntry", "DefaultStyleLight", 48, HorizSide.Left, VertSide.CenterY, maxInputLength, false, true);
        mText.SetParent(this);
        mText.KeyboardOptions = keyboardOptions;

        // The default text is applied in `Layout`, not here.
        mNeedToSetDefaultText = true;

        mInstruction = new FLabel(this.Name + ".Instruction", "DefaultStyleLight", mInstructionString, 36);
        mInstruction.SetParent(this);
        mInstruction.Color = FUI.Colors.UIEmphasis;
        mInstruction.Wrap = true;
        mInstruction.Justify(FNode.Sides.CenterX, FNode.Sides.Bottom);

        mOkButton = new FUIButton(this.Name + ".CloseButton");
        mOkButton.SetBackground("SpindleButtonGreen.png");
        mOkButton.SetForegroundColor(FColorNames.Get("UIBody"));
        mOkButton.SetText(FLoc.GetString("OkButton"), "DefaultStyleStroke", 36, 14);
        mOkButton.AddHandleRelease(this.HandleButtonOk);
        mOkButton.SetParent(this);

        this.SepiaUnder = true;
    }

    /// <summary>
    /// Uses a fixed 768x512 panel. The text box is 672 wide (768 minus four 24-unit margins) and 96
    /// tall, or 576 wide when the randomize button takes 72 plus a margin. The instruction area is
    /// 672 by 96 (512-32-96-32-160-96), docked directly above the OK button.
    /// </summary>
    public void Layout()
    {
        // Twice the screen size, so the collider still covers the whole screen wherever the panel
        // is centred.
        mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size * 2f, 0, 0);

        mSize = new Vector2(768, 512);

        float kMargin = 24;
        Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        Vector2 textSize = new Vector2(mSize.x - kMargin * 4, 96);
        if (mRandomizeButton != null)
        {
            textSize.x -= (72 + kMargin);
        }
        Vector2 textInstructionSize = new Vector2(mSize.x - kMargin * 4, mSize.y - 32 - 96 - 32 - 160 - textSize.y);

        mBackground.DockInside(this, InnerDock.Center, mSize);
        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(this, InnerDock.TopRight, titleBarSize, 0, -mTitleBar.ExteriorMargin);

        mTextBackground.DockInside(this, InnerDock.Top, textSize, kMargin * 2, -160);
        mText.DockInside(mTextBackground, InnerDock.Center, textSize, 0, 0);

        if  (mRandomizeButton != null)
        {
            mRandomizeButton.DockOutside(mTextBackground, OuterDock.Right, new Vector2(72, 72), kMargin, 0);
        }

        mOkButton.DockInside(this, InnerDock.Bottom, new Vector2(300, 96), 0, 32);
        mInstruction.DockOutside(mOkButton, OuterDock.Top, textInstructionSize, 0, 0);

		// Clearing the flag before setting the text keeps later relayouts from overwriting user
		// input.
		if (mNeedToSetDefaultText)
		{
			mNeedToSetDefaultText = false;
			mText.SetText(mDefaultTextString);
		}
    }

    public void SetText(string text)
    {
        mText.SetText(text);
    }

    protected void HandleButtonOk( FUIButton button, FTouch touch )
    {
        if(mHandleDone != null && mText != null)
        {
            mHandleDone( mText.Text, false );
        }
    }

    /// <summary>
    /// Returns `true` when Escape or Return was consumed, whether or not a callback is set, and
    /// `false` for any other input.
    /// </summary>
    public override bool HandleInput()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(mHandleDone != null )
            {
                mHandleDone(mText.Text, true );
            }

            return true;
        }
        else if(Input.GetKeyDown(KeyCode.Return))
        {
            if(mHandleDone != null)
            {
                mHandleDone(mText.Text, false);
            }

            return true;
        }

        return false;
    }

    protected void HandleRandomizeButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mText.SetText(FApp.NameGenerator.GetName());
    }

    protected void CloseDialog()
    {
        if (mHandleDone != null )
        {
            mHandleDone(string.Empty, true);
        }
    }

    public void HandleScreenCollider( FUICollider collider, FTouch touch)
    {
        this.Close();
    }

    public void Close()
    {
        // Setting the callback to null after unparenting means Escape, Return or OK after closing
        // do nothing.
        this.Unparent();
        mHandleDone = null;
    }

    public void SetHandleDone(Action<string, bool> d)
    {
        mHandleDone = d;
    }
}
