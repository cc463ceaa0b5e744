/*
 * Implements a text input node that keeps the raw string in mTextString and shows it through a
 * child label, with a press collider and a blinking cursor sprite. Text changes arrive through
 * SetText, through HandleKeyInput (per character, or as a whole replacement while the touch-screen
 * keyboard is visible), or through the app-keyboard callback opened by ApplyWantFocus. Each of
 * these paths ends in SyncDisplay, which masks secure text, shows the placeholder, shifts
 * justification on overflow and places the cursor. Focus changes toggle mEditing, which gates key
 * input and cursor visibility.
 */
using System;
using UnityEngine;

public class FTextEntry : FDimNode
{
    public enum Modes
    {
        None,
        Alphanumeric,
        Alpha,
        Numeric,
    }
    protected FLabel mTextDisplay;
    protected FUICollider mCollider;
    protected FSprite mCursor;
    protected Modes mMode = Modes.Alphanumeric;
    protected string mTextString = string.Empty;
    /// <summary>
    /// Placeholder text, shown by SyncDisplay only while the displayed text is empty.
    /// </summary>
    protected string mWaitingString = string.Empty;
    protected event Action<FNode, string> mHandleAppKeyboardFinished;
    protected event Action<FNode> mHandleWantFocus;
    protected FNode.Sides mDefaultJustificationX = FNode.Sides.CenterX;
    protected Color mTextColor = Color.white;
    protected float mCursorWidth = 16;
    protected Vector2 mCursorOffset = new Vector2(32, 0);
    /// <summary>
    /// Length cap, applied by SetText (truncation) and ProcessAdd (rejection).
    /// </summary>
    protected readonly int cMaxInputLength;

    /// <summary>
    /// Starts true, so a new entry accepts key input and shows its cursor before any focus event
    /// arrives.
    /// </summary>
    protected bool mEditing = true;
    /// <summary>
    /// Chooses whether Text returns the XML-escaped form or the raw string.
    /// </summary>
    protected bool mNeedsEscaped = true;
    /// <summary>
    /// Passed to the app keyboard on open; its Secure flag also makes SyncDisplay mask the text
    /// with asterisks.
    /// </summary>
    public FKeyboardOptions KeyboardOptions;
    public FTextEntry(string name, string font, float fontSize,
        HorizSide justificationX, VertSide justificationY, int maxInputLength, bool allowWrap = false, bool needsEscaped = true)
        : base(name)
    {
        cMaxInputLength = maxInputLength;
        this.mWantsFocus = true;
        this.ClipToExtents = true;
        this.mTextDisplay = new FLabel(font, string.Empty, fontSize, false, false, false);
        this.mTextDisplay.SetParent(this);
        this.mTextDisplay.Color = this.mTextColor;
        this.mTextDisplay.Wrap = allowWrap;
        this.mTextDisplay.UsesMarkup = false;
        // Any horizontal side other than Left or Right centers the text, and the result is kept as
        // the default that SyncDisplay restores.
        switch (justificationX)
        {
            case HorizSide.Left:
                this.mDefaultJustificationX = FNode.Sides.Left;
                break;
            case HorizSide.Right:
                this.mDefaultJustificationX = FNode.Sides.Right;
                break;
            default:
                this.mDefaultJustificationX = FNode.Sides.CenterX;
                break;
        }
        this.mTextDisplay.JustificationX = this.mDefaultJustificationX;

        switch (justificationY)
        {
            case VertSide.Top:
                this.mTextDisplay.JustificationY = FNode.Sides.Top;
                break;
            case VertSide.Bottom:
                this.mTextDisplay.JustificationY = FNode.Sides.Bottom;
                break;
            default:
                this.mTextDisplay.JustificationY = FNode.Sides.CenterY;
                break;
        }

        mNeedsEscaped = needsEscaped;

        // Expand to fill ourself with modest spacing between edges to make room for the cursor.
        this.mTextDisplay.ExpandToFill(this, -this.mCursorWidth * 2f);

        this.mCollider = new FUICollider(this.Name + "_Collider");
        this.mCollider.SetParent(this);
        this.mCollider.ExpandToFill(this);
        this.mCollider.AddSignalPress(this.HandleColliderPress);
        KeyboardOptions.KeyboardType = TouchScreenKeyboardType.Default;
        KeyboardOptions.Autocorrect = true;
        // Runs after the label inset but before the cursor is docked, so only the cursor uses the
        // narrower width.
        if (Futile.OnSmallScreen == false)
            this.mCursorWidth = 3f;
        this.mCursor = new FSprite("WhiteSquare.png");
        this.mCursor.SetParent(this);
        this.mCursor.Color = this.mTextColor;
        this.mCursor.DockInside(this, InnerDock.Center, this.mCursorWidth, fontSize, mCursorOffset);

        // The cursor blinks by fading to grey and back to white over 0.3 s each, repeated with a
        // count of -1.
        FEntityActionSequence sequence = new FEntityActionSequence(
            new FEntityActionTweenPropertyToColor(0.3f, "Color", Color.grey, GoEaseType.Linear),
            new FEntityActionTweenPropertyToColor(0.3f, "Color", Color.white, GoEaseType.Linear)
            );
        this.mCursor.AddAction(new FEntityActionRepeat(-1, sequence));
        // Applies the initial state so an empty entry shows its placeholder and a correctly placed
        // cursor.
        SyncDisplay();
    }
    /// <summary>
    /// Always escaped, whatever mNeedsEscaped says.
    /// </summary>
    public string EscapedText
    {
        get
        {
            return FCoreUtil.EscapeXML(mTextString);
        }
    }
    public string Text
    {
        get
        {
            if (mNeedsEscaped)
            {
                return EscapedText;
            }
            else
            {
                return mTextString;
            }
        }
    }
    public bool IsEditing
    {
        get
        {
            return mEditing;
        }
    }
    /// <summary>
    /// Removing before adding means registering the same delegate twice still calls it once.
    /// </summary>
    public void AddHandleAppKeyboardFinished(Action<FNode, string> d)
    {
        mHandleAppKeyboardFinished -= d;
        mHandleAppKeyboardFinished += d;
    }
    /// <summary>
    /// Resyncs before joining the stage, and removes the update handler before adding it so
    /// repeated stage additions do not double-subscribe.
    /// </summary>
    public override void HandleAddedToStage()
    {
        SyncDisplay();
        base.HandleAddedToStage();
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }
    /// <summary>
    /// Only stores the placeholder; it appears at the next SyncDisplay.
    /// </summary>
    public void SetWiatingMessage(string msg)
    {
        mWaitingString = msg;
    }
    /// <summary>
    /// Masking changes at the next SyncDisplay, not immediately.
    /// </summary>
    public void SetSecure(bool which)
    {
        KeyboardOptions.Secure = which;
    }
    public void SetKeyboardType(TouchScreenKeyboardType newType)
    {
        KeyboardOptions.KeyboardType = newType;
    }
    public void SetKeyboardMultiLine(bool multiline)
    {
        KeyboardOptions.Multiline = multiline;
    }
    public void SetKeyboardAutocorrect(bool autocorrect)
    {
        KeyboardOptions.Autocorrect = autocorrect;
    }
    protected void SyncDisplay()
    {
        string text = mTextString;
        if (KeyboardOptions.Secure)
        {
            // For example, "abc" in secure mode is displayed as "***".
            int length = mTextString.Length;
            text = new string('*', length);
        }
        if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(mWaitingString))
        {
            mTextDisplay.Text = mWaitingString;
            mTextDisplay.Color = FUtil.FromHex(Color, "5f5f5f");
        }
        else
        {
            mTextDisplay.Color = mTextColor;
            mTextDisplay.Text = text;
        }

        // Adjust justification so we don't draw off the right edge with a full string.
        float textWidth = 0;
        // Width is read only when the label is constrained and has text; otherwise it stays 0 and
        // the default justification is kept.
        if (mTextDisplay.HasConstraints() && !string.IsNullOrEmpty(mTextDisplay.Text))
        {
            textWidth = mTextDisplay.TextWidth;
        }

        // With Width 200, cursor width 3 and offset 32, text 170 wide gives 205 > 200, so the
        // label right-justifies to keep the end of the text and the cursor visible.
        if (textWidth > Mathf.Epsilon && textWidth + mCursorWidth + mCursorOffset.x > Width)
        {
            mTextDisplay.JustificationX = FNode.Sides.Right;
        }
        else
        {
            mTextDisplay.JustificationX = mDefaultJustificationX;
        }       

        // update cursor
        if (!mEditing)
        {
            mCursor.Visible = false;
        }
        else 
        {
            // Need to manually fix up the Cursor position for a slightly better looking cursor on mobile.
            Vector2 fixup = new Vector2(0, 0);
            if (Futile.OnSmallScreen)
                fixup.x = 6f;

            // An empty string uses the label's default cursor spot with no fixup; otherwise the
            // cursor follows the last glyph, shifted 6 units on small screens.
            this.mCursor.Position = string.IsNullOrEmpty(mTextString) ? mTextDisplay.DefaultCursorPosition : mTextDisplay.CursorPosition + fixup ;  
        }

        this.MarkDirtyRecursive();
    }
    /// <summary>
    /// Unescapes first, strips emoji, then truncates. With a cap of 5, "abcdefg" becomes "abcde",
    /// and emoji removed earlier do not count toward the cap.
    /// </summary>
    public void SetText(string text, bool escaped = false)
    {
        if(escaped)
        {
            text = FCoreUtil.UnEscapeXML(text);
        }
        text = FCoreUtil.StripEmoji(text);
        if(text.Length > cMaxInputLength)
        {
            text = text.Substring(0, cMaxInputLength);
        }
        mTextString = text;
        SyncDisplay();
    }

    /// <summary>
    /// Drops the last character; returns false on empty text so HandleKeyInput skips the refresh.
    /// </summary>
    protected bool ProcessDelete()
    {
        if (mTextString.Length > 0)
        {
            mTextString = mTextString.Remove(mTextString.Length - 1);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Appends only below the cap; at the cap, the character is dropped and false is returned.
    /// </summary>
    protected bool ProcessAdd(char letter)
    {
        if (mTextString.Length < cMaxInputLength)
        {
            mTextString = mTextString + letter;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Ignored while not editing. Otherwise each character is handled in order, so with empty text
    /// the input "ab" followed by a backspace leaves "a", and SyncDisplay runs once, only if
    /// something changed.
    /// </summary>
    public override void HandleKeyInput(string input)
    {
        if (mEditing == false)
            return;
        bool refresh = false;
        input = FCoreUtil.StripEmoji(input);
        // While the touch-screen keyboard is open, the input is taken as the whole current text
        // and replaces it rather than being appended.
        if(TouchScreenKeyboard.visible)
        {
            mTextString = input;
            SyncDisplay();
            return;
        }
        for (int i = 0; i < input.Length; ++i)
        {
            bool didAddOrDelete = false;
            if (input[i] == '`')
            {
                didAddOrDelete = ProcessAdd('`');
            }
            else if (input[i] == FUtil.ASCIILineFeed || input[i] == FUtil.ASCIICarriageReturn)
            {
                continue; // skip ENTER key
            }
            else if (input[i] == FUtil.ASCIIHorizontalTab || input[i] == FUtil.ASCIIVerticalTab)
            {
                continue; // skip tab/backtab
            }
            else if (input[i] == FUtil.ASCIIEscape)
            {
                continue; // skip escape
            }
            else if (input[i] == FUtil.ASCIIDelete || input[i] == FUtil.ASCIIBackspace)
            {
                didAddOrDelete = ProcessDelete();
            }
            else
            {
                didAddOrDelete = ProcessAdd(input[i]);
            }
            if (didAddOrDelete)
                refresh = true;
        }
        
        if (refresh)
        {
            SyncDisplay();
        }
    }

    public void AddHandleWantFocus(Action<FNode> d)
    {
        mHandleWantFocus -= d;
        mHandleWantFocus += d;
    }
    /// <summary>
    /// Only stores the flag and cursor visibility; the cursor position updates at the next
    /// SyncDisplay.
    /// </summary>
    public void SetEditing(bool v)
    {
        mEditing = v;
        mCursor.Visible = mEditing;
    }
    public virtual void HandleColliderPress(FUICollider collider, FTouch touch)
    {
        ApplyWantFocus();
    }
    /// <summary>
    /// Notifies want-focus listeners first, then opens the app keyboard if a hook is set. It passes
    /// the raw, unescaped text. A cancelled keyboard changes nothing. On finish, the text goes
    /// through SetText and listeners receive Text, which is escaped when mNeedsEscaped is set.
    /// </summary>
    public void ApplyWantFocus()
    {
        // for behaving inside a stack etc
        if (mHandleWantFocus != null)
        {
            mHandleWantFocus(this);
        }

        if (Futile.Instance.OpenAppKeyboard == null)
            return;
        Futile.Instance.OpenAppKeyboard((didFinish, text) => {
            if (didFinish == false)
                return;
            SetText(text);
            if (mHandleAppKeyboardFinished != null)
            {
                mHandleAppKeyboardFinished(this, Text);
            }
        }, KeyboardOptions, mTextString, string.Empty);
    }
    public override bool CanGainFocus()
    {
        return true;
    }
    /// <summary>
    /// Enables editing before syncing so the cursor is shown and placed at the current end of the
    /// text.
    /// </summary>
    public override void HandleGainFocus()
    {
        base.HandleGainFocus();

        SetEditing(true);

        SyncDisplay();
    }
    public override void HandleLoseFocus()
    {
        SetEditing(false);

        base.HandleLoseFocus();
    }
}
