/*
 * A modal dialog that edits one block of text and hands it back through a callback. A caller sets
 * TextToEdit and NewTextAccepted before showing the page. Adding it to the stage lays it out,
 * transitions the dialog in, loads the text and clears focus. The next update then focuses the
 * text entry and enables the OK button only while the text is non-empty. Tab moves focus through
 * the text entry and button, Escape closes, and OK passes the current text to the callback before
 * closing. While mWaitingForAuthentication is set, closing and keyboard actions are held back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageBackupInput : FUIPage
{
    public static readonly float cMargin = 32.0f;
    public static readonly float cTitleBarHeight = 96.0f;
    public static readonly float cNameNodeHeight = 96.0f;

    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FUITitleBar mTitleBar;

    /// <summary>
    /// Tab order for HandleInput; HandleChildWantFocus only accepts focus requests from nodes in
    /// this list.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();

    protected FNode mInputNode;
    protected FLabel mInputLabel;
    protected FSlicedSprite mInputBackground;
    protected FTextEntry mInputTextEntry;
    protected FUIButton mSubmitButton;

    protected FNode mFocusNode;
    /// <summary>
    /// While true, CloseDialog, Escape and Return keep the dialog open.
    /// </summary>
    protected bool mWaitingForAuthentication = false;
    protected bool mCanCancel = true;

    /// <summary>
    /// Copied into the text entry on each opening, so set it before the page is added to the stage.
    /// </summary>
    public String TextToEdit = String.Empty;

    /// <summary>
    /// Receives the entry's text when OK is pressed; it is not called when the dialog is closed any
    /// other way.
    /// </summary>
    public Action<string> NewTextAccepted;

    public FPageBackupInput(String name)
        : base(name)
    {
        Modal = true;
        SepiaUnder = true;
        TransitionStyle = TransitionStyles.Scale;

        mCollider = new FUICollider(Name + ".Collider");
        mCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
        mBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString(Name + ".TitleLabel"));
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(mDialog);

        mInputNode = new FNode(Name + ".NicknameNode");
        mInputNode.SetParent(mDialog);

        mInputBackground = new FSlicedSprite(Name + ".NicknameNode.TextBackground", "WhiteSquare.png");
        mInputBackground.Color = FColorNames.Get("DarkGray");
        mInputBackground.SetParent(mInputNode);

        mInputTextEntry = new FTextEntry(Name + ".NicknameNode.TextEntry", "FixedWidthStroke", 20, HorizSide.Left, VertSide.CenterY, 5000, allowWrap:false, needsEscaped:true);
        mInputTextEntry.SetKeyboardAutocorrect(false);
        mInputTextEntry.SetParent(mInputNode);
        mInputTextEntry.AddHandleWantFocus(HandleChildWantFocus);

        mSubmitButton = new FUIButton("PauseMainMenuButton");
        mSubmitButton.SetBackground("SpindleButtonGreen.png");
        mSubmitButton.SetForegroundColor(FUI.Colors.UITitle);
        mSubmitButton.SetText(FLoc.GetString("OkButton"), "DefaultStyleLight", 36);
        mSubmitButton.AddHandleRelease(HandleSubmitButton);
        mSubmitButton.WantsFocus = true;
        mSubmitButton.SetParent(mDialog);

        // List order is tab order: text entry, then OK button.
        mTabNodes.Add(mInputTextEntry);
        mTabNodes.Add(mSubmitButton);
    }

    //== FUIPage overrides ==
    public override void LayoutPage()
    {
        base.LayoutPage();

        Vector2 dialogSize = new Vector2(1920, 1024);
        Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
        Vector2 tabSize = new Vector2(dialogSize.x - cMargin * 4, dialogSize.y - cMargin - titleBarSize.y - cMargin - cMargin);
        Vector2 nameNodeSize = new Vector2(dialogSize.x - cMargin * 4, cNameNodeHeight);
        Vector2 labelSize = new Vector2(nameNodeSize.x * 0.2f, nameNodeSize.y);
        Vector2 inputSize = new Vector2(nameNodeSize.x - labelSize.x, nameNodeSize.y);
        Vector2 buttonSize = new Vector2(300, 96);

        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mDialog.DockInside(this, InnerDock.Center, dialogSize);
        mBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

        // Fixed sizes replace the margin-based tab and input sizes computed above for these docks.
        tabSize = new Vector2(1800, 850);
        inputSize = new Vector2(1600, 800);
        mInputNode.DockInside(mDialog, InnerDock.Top, tabSize, new Vector2(0, cMargin));
        mInputBackground.DockInside(mInputNode, InnerDock.Center, inputSize, Vector2.zero);
        mInputTextEntry.DockInside(mInputNode, InnerDock.Center, inputSize, Vector2.zero);
        mSubmitButton.DockInside(mDialog, InnerDock.Bottom, buttonSize, 0, 64);

        MarkDirtyRecursive();

        // Turns on multi-line keyboard input, even though the entry was created with wrapping off.
        mInputTextEntry.SetKeyboardMultiLine(true);
    }

    public bool IsTextEntryOn()
    {
        // Reports whether this page is on stage, not the state of the text entry.
        return OnStage;
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();
        TransitionIn(mDialog);

        // Cleared without releasing the old node; HandleRemovedFromStage already released it, and
        // HandleUpdate picks the initial focus on the next frame.
        mFocusNode = null;

        if (mInputTextEntry != null)
        {
            mInputTextEntry.SetText(TextToEdit);
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        SetFocus(null);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mFocusNode == null)
        {
            SetInitialFocus();
        }

        if (mInputTextEntry != null && mSubmitButton != null)
        {
            // Empty text disables OK, so through the button the callback only receives non-empty
            // text.
            if (String.IsNullOrEmpty(mInputTextEntry.Text))
            {
                mSubmitButton.Disable();
            }
            else
            {
                mSubmitButton.Enable();
            }
        }
    }

    protected void HandleCloseButton(FUIButton button, FTouch touch)
    {
        CloseDialog();
    }

    protected void HandleSubmitButton(FUIButton button, FTouch touch)
    {
        if (NewTextAccepted != null)
        {
            NewTextAccepted.Invoke(mInputTextEntry.Text);
        }

        CloseDialog();
    }

    protected void SetInitialFocus()
    {
        if (mInputTextEntry != null)
        {
            SetFocus(mInputTextEntry);
        }
    }

    /// <summary>
    /// Keeps one registered focus node: the old one is removed from Futile before the new one is
    /// added, and null just releases focus.
    /// </summary>
    protected void SetFocus(FNode node)
    {
        if (mFocusNode != null)
        {
            Futile.Instance.RemoveFocusNode(mFocusNode);
        }
        mFocusNode = node;
        if (mFocusNode != null)
        {
            Futile.Instance.AddFocusNode(mFocusNode);
        }
    }

    protected int GetTabIndex(FNode node)
    {
        for (int i = 0; i < mTabNodes.Count; ++i)
        {
            if (mTabNodes[i] == node)
            {
                return i;
            }
        }
        return -1;
    }

    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // A focus node outside the tab list, or none, gets index -1 and resets to the text
            // entry.
            int index = GetTabIndex(mFocusNode);
            if (index < 0)
            {
                SetInitialFocus();
                return true;
            }

            int dir = 1;
            int nextIndex = index + dir;
            // Steps forward with wraparound until a node that can gain focus is found. From the
            // entry, index 0, it tries 1, the button; from the button it tries 2, wraps to 0. If
            // it gets back to the starting index, Tab is not consumed and the checks below still
            // run.
            while (nextIndex != index)
            {
                if (nextIndex >= mTabNodes.Count)
                {
                    nextIndex = 0;
                }
                else if (nextIndex < 0)
                {
                    // Only reached when stepping backwards; dir is always 1 here.
                    nextIndex = mTabNodes.Count - 1;
                }

                if (nextIndex == index)
                {
                    break;
                }

                if (mTabNodes[nextIndex].CanGainFocus())
                {
                    SetFocus(mTabNodes[nextIndex]);
                    return true;
                }

                nextIndex += dir;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (mWaitingForAuthentication)
            {
                return true; // eat input, but don't close
            }
            if (!mCanCancel)
            {
                return true; // eat input, but don't close
            }

            CloseDialog();
            return true;
        }

            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (mWaitingForAuthentication)
                {
                    return true; // eat input, but don't close
                }

                // Return only plays the button sound and consumes the key; it does not submit.
                FApp.SoundManager.PlaySoundSet("UIButton");

                return true;
            }
        return false;
    }

    public void HandleChildWantFocus(FNode childNode)
    {
        if (childNode == null)
        {
            return;
        }
        if (!mTabNodes.Contains(childNode))
        {
            return;
        }
        SetFocus(childNode);
    }

    protected void CloseDialog()
    {
        // The close sound plays even when the authentication wait then keeps the dialog open.
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        if (mWaitingForAuthentication)
        {
            return;
        }

        TransitionOut(mDialog);
    }
}
