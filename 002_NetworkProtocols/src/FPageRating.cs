/*
 * Runs a modal rating dialog that asks for a star rating and then either opens a store page or
 * collects written feedback to send by email. HandleAddedToStage starts it in RATING through
 * SetMode, and every later stage change also goes through SetMode. SetMode shows the controls for
 * the stage, sets the localized texts and calls LayoutPage, which docks everything inside a dialog
 * whose height depends on the stage. The Okay button and the Return key both go through
 * DoOkayButtonThing. From RATING it moves to APPSTORE or FEEDBACK, and from those stages it acts
 * and closes. Keyboard focus is tracked in mFocusNode, which is registered with Futile, and Tab
 * cycles through mTabNodes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FPageRating : FUIPage
{
    /// <summary>
    /// The stages of the dialog in the order they are reached. SetMode chooses the visible
    /// controls, the dialog height and the localization key suffix for each one.
    /// </summary>
    protected enum Modes
    {
        RATING,
        APPSTORE,
        FEEDBACK
    }

    protected FUICollider mBackground;

    /// <summary>
    /// The width stays at 768 from the constructor, while SetMode changes the height to 512, 400 or
    /// 768 for each stage before LayoutPage uses it.
    /// </summary>
    protected Vector2 mDialogSize = Vector2.zero;

    protected FNode mDialog;

    protected FUITitleBar mTitleBar;

    protected FLabel mInstructionsLabel;

    protected FSlicedSprite mDialogBackground;

    protected FUIButton mOkayButton;

    protected FUIButton mCancelButton;

    protected FUIToggleButton[] mStarButtons;

    protected FNodeStack mStarStack;

    protected FSprite mFeedbackBG;

    protected FTextEntry mFeedbackEntry;

    /// <summary>
    /// Holds the chosen star index plus one, so 1 to 5. A value of 0 means no star is chosen, and
    /// SetMode(RATING) resets it to 0.
    /// </summary>
    protected int mRating;

    protected FPageRating.Modes mMode;

    /// <summary>
    /// Sets the Tab order: the feedback entry first, then the Okay button. HandleChildWantFocus
    /// also uses it to filter focus requests.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();

    /// <summary>
    /// The one node registered with Futile for focus. SetFocus removes the old one before adding
    /// the new one.
    /// </summary>
    protected FNode mFocusNode;

    public FPageRating(string name) : base(name)
    {
        this.TransitionStyle = FUIPage.TransitionStyles.Scale;
        this.Modal = true;
        this.SepiaUnder = true;
        // The collider is sized to the whole screen in LayoutPage, behind the dialog.
        this.mBackground = new FUICollider("Debug", false);
        this.mBackground.SetParent(this);
        this.mDialog = new FNode("DialogOptionsDebug");
        this.mDialog.SetParent(this);
        this.mDialogBackground = new FSlicedSprite("DialogBackground004.png", -1f);
        this.mDialogBackground.ExpandToFill(this.mDialog, 0f, 0f);
        this.mDialogBackground.SetParent(this.mDialog);
        this.mTitleBar = new FUITitleBar(base.Name + ".TitleBar");
        this.mTitleBar.SetParent(this.mDialog);
        this.mInstructionsLabel = new FLabel("DefaultStyleLight", string.Empty, 36f, true, true, false);
        this.mInstructionsLabel.Color = FColorNames.Get("UIBody");
        this.mInstructionsLabel.SetParent(this.mDialog);
        this.mInstructionsLabel.Wrap = true;
        this.mStarStack = new FNodeStack(base.Name + ".StarStack", FNodeStack.Modes.Horizontal, 16f);
        this.mStarStack.SetParent(this.mDialog);
        this.mOkayButton = FUI.Buttons.AllocateStandardButton2("Submit", new Action<FUIButton, FTouch>(this.HandleOkayButton));
        this.mOkayButton.SetBackground("SpindleButtonBlue.png");
        this.mOkayButton.SetParent(this.mDialog);
        this.mCancelButton = FUI.Buttons.AllocateStandardButton2("Cancel", new Action<FUIButton, FTouch>(this.HandleCancelButton));
        this.mCancelButton.SetBackground("SpindleButtonRed.png");
        this.mCancelButton.SetParent(this.mDialog);

        // The star buttons are created here because GetToggleList parents them to mDialog, which
        // must already exist.
        this.mStarButtons = this.GetToggleList("StarButton", 5, new Action<FUIButton, FTouch>(this.HandleStarButton));
      
        this.mFeedbackEntry = new FTextEntry(base.Name + ".FeedbackEntry", "DefaultStyleLightStroke", 36f, HorizSide.Left, VertSide.Top, 512, true, false);
        this.mFeedbackEntry.AddHandleWantFocus(new Action<FNode>(this.HandleChildWantFocus));
        // The feedback background and entry are not parented here. SetMode attaches them only in
        // FEEDBACK.
        this.mFeedbackBG = new FSprite(base.Name + ".FeedbackBG", "BlackSquare.png");
        this.mFeedbackBG.ExpandToFill(this.mFeedbackEntry, 0f, 0f);
        this.mDialogSize = new Vector2(768f, 512f);
        this.mTabNodes.Add(this.mFeedbackEntry);
        this.mTabNodes.Add(this.mOkayButton);
    }

    /// <summary>
    /// A focus request is honoured only for nodes in mTabNodes, so only the feedback entry or the
    /// Okay button can take focus this way.
    /// </summary>
    public void HandleChildWantFocus(FNode childNode)
    {
        if (childNode == null)
        {
            return;
        }
        if (!this.mTabNodes.Contains(childNode))
        {
            return;
        }
        this.SetFocus(childNode);
    }

    protected void SetInitialFocus()
    {
        if (this.mFeedbackEntry != null)
        {
            this.SetFocus(this.mFeedbackEntry);
        }
    }

    /// <summary>
    /// Passing null clears focus: the previous node is still deregistered and nothing new is added.
    /// </summary>
    protected void SetFocus(FNode node)
    {
        if (this.mFocusNode != null)
        {
            Futile.Instance.RemoveFocusNode(this.mFocusNode);
        }
        this.mFocusNode = node;
        if (this.mFocusNode != null)
        {
            Futile.Instance.AddFocusNode(this.mFocusNode);
        }
    }

    /// <summary>
    /// A linear search that returns -1 when the node is not in the tab list, including when it is
    /// null.
    /// </summary>
    protected int GetTabIndex(FNode node)
    {
        for (int i = 0; i < this.mTabNodes.Count; i++)
        {
            if (this.mTabNodes[i] == node)
            {
                return i;
            }
        }
        return -1;
    }

    public override void LayoutPage()
    {
        base.LayoutPage();
        this.mBackground.SetSize(Futile.Screen.Size);
        this.mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
        // The dialog is centered on the page at mDialogSize. Every other control is docked
        // relative to it or to a sibling, from the title bar downward.
        this.mDialog.DockInside(this, InnerDock.Center, this.mDialogSize, 0f, 0f);
        Vector2 titleBarSize = new Vector2(this.mDialogSize.x, FUITitleBar.cDefaultHeight);
        this.mTitleBar.Layout(titleBarSize);
        this.mTitleBar.DockInside(this.mDialog, InnerDock.Top, titleBarSize, 0f, -this.mTitleBar.ExteriorMargin);
        this.mInstructionsLabel.DockOutside(this.mTitleBar, OuterDock.Bottom, 700f, 128f, 0f, -8f);
        this.mStarStack.DockOutside(this.mInstructionsLabel, OuterDock.Bottom, 760f, 96f, 0f, 0f);
   
        foreach (FUIToggleButton fUIToggleButton in this.mStarButtons)
        {
            // Each star is 96x96 with 16 spacing, so five stars take 5*96 + 4*16 = 544 of the
            // stack's 760 width.
            this.mStarStack.StackChild(fUIToggleButton, new Vector2(96f, 96f), default(Vector2));
        }
        
        if (this.mMode == FPageRating.Modes.RATING && this.mRating == 0)
        {
            // While rating with no star chosen, a layout pass selects the last star, so the rating
            // starts at 5 (index 4 + 1) on entry through SetMode.
            this.mRating = this.ToggleAndReturnIndex(this.mStarButtons[this.mStarButtons.Length - 1], this.mStarButtons) + 1;
        }
       
        // The entry is 768 - 64 = 704 wide and 256 tall, 16 below the stars. It only shows in
        // FEEDBACK because SetMode unparents it otherwise.
        this.mFeedbackEntry.DockOutside(this.mStarStack, OuterDock.Bottom, this.mDialogSize.x - 64f, 256f, 0f, -16f);
        // The Okay and Cancel buttons sit side by side at the bottom, offset +175 and -175 from
        // center.
        this.mOkayButton.DockInside(this.mDialog, InnerDock.Bottom, 300f, 96f, 175f, 40f);
        this.mCancelButton.DockInside(this.mDialog, InnerDock.Bottom, 300f, 96f, -175f, 40f);
        this.MarkDirtyRecursive();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // SetMode resets the rating and texts before the first layout and the transition in. Focus
        // then goes to Okay, so Return submits the default rating.
        this.SetMode(FPageRating.Modes.RATING);
        this.LayoutPage();
        this.TransitionIn(this.mDialog);
        this.MarkDirtyRecursive();
        if (this.mOkayButton != null)
        {
            this.SetFocus(this.mOkayButton);
        }
    }

    /// <summary>
    /// Returns true on every path, so this page consumes input while it is active.
    /// </summary>
    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The first Escape only clears typed feedback. Escape closes the dialog only when the
            // entry is empty.
            if (this.mFeedbackEntry != null && !string.IsNullOrEmpty(this.mFeedbackEntry.Text))
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                this.mFeedbackEntry.SetText(string.Empty, false);
            }
            else
            {
                FApp.SoundManager.PlaySoundSet("UIButtonClose");
                this.TransitionOut(this.mDialog);
            }
            return true;
        }
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            int tabIndex = this.GetTabIndex(this.mFocusNode);
            // If no tab node has focus, Tab puts focus on the feedback entry instead of stepping.
            if (tabIndex < 0)
            {
                this.SetInitialFocus();
                return true;
            }
            int step = 1;
            // Steps forward with wrap-around until a node accepts focus or the loop comes back to
            // the start. With two nodes and focus on the entry (0), it tries index 1, then
            // (1+1+2)%2 = 0 ends the loop. When no node accepts focus, control falls through to
            // the Return check.
            int index = tabIndex + step;
            while (index != tabIndex)
            {
                if (index >= this.mTabNodes.Count)
                {
                    index = 0;
                }
                else if (index < 0)
                {
                    index = this.mTabNodes.Count - 1;
                }
                if (this.mTabNodes[index].CanGainFocus())
                {
                    this.SetFocus(this.mTabNodes[index]);
                    return true;
                }
                index = (index + step + this.mTabNodes.Count) % this.mTabNodes.Count;
            }
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            // In FEEDBACK it takes two presses. Return in a non-empty entry moves focus to Okay,
            // and Return on Okay submits. Return on an empty entry or with no focus does nothing.
            // Other stages submit at once.
            if (this.mMode == FPageRating.Modes.FEEDBACK)
            {
                if (this.mFocusNode == this.mFeedbackEntry)
                {
                    if (!string.IsNullOrEmpty(this.mFeedbackEntry.Text))
                    {
                        this.SetFocus(this.mOkayButton);
                    }
                }
                else if (this.mFocusNode == this.mOkayButton)
                {
                    this.DoOkayButtonThing();
                }
            }
            else
            {
                this.DoOkayButtonThing();
            }
            return true;
        }
        return true;
    }

    protected void HandleCancelButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        this.TransitionOut(this.mDialog);
    }

    protected void HandleOkayButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        this.DoOkayButtonThing();
    }

    protected void DoOkayButtonThing()
    {
        switch (this.mMode)
        {
            case FPageRating.Modes.RATING:
                // Only a 5-star rating goes to APPSTORE, and 1 to 4 stars go to FEEDBACK. The
                // rating carries over because SetMode resets it only in RATING.
                if (this.mRating > 4)
                {
                    this.SetMode(FPageRating.Modes.APPSTORE);
                    return;
                }
                this.SetMode(FPageRating.Modes.FEEDBACK);
                return;
            case FPageRating.Modes.APPSTORE:
                LoadAppStore();
                this.TransitionOut(this.mDialog);
                return;
            case FPageRating.Modes.FEEDBACK:
                // The dialog closes even when SendFeedback returns early because there is no
                // player meta or no text.
                SendFeedback();
                this.TransitionOut(this.mDialog);
                return;
            default:
                return;
        }
    }

    protected void SetMode(FPageRating.Modes mode)
    {
        this.mMode = mode;
        // Every optional control is detached first, so each stage attaches only what it shows.
        // APPSTORE shows neither the stars nor the entry.
        this.mFeedbackBG.Unparent();
        this.mFeedbackEntry.Unparent();
        this.mStarStack.Unparent();
        string modeSuffix = string.Empty;
        switch (this.mMode)
        {
            case FPageRating.Modes.RATING:
                this.mDialogSize.y = 512f;
                this.mRating = 0;
                this.mStarStack.SetParent(this.mDialog);
                foreach (FUIToggleButton fUIToggleButton in this.mStarButtons)
                {
                    fUIToggleButton.Enable(true, false);
                }
                modeSuffix = "Rate";
                break;
            case FPageRating.Modes.APPSTORE:
                this.mDialogSize.y = 400f;
                modeSuffix = "GoToAppstore";
                break;
            case FPageRating.Modes.FEEDBACK:
                this.mDialogSize.y = 768f;
                // In FEEDBACK the stars stay visible but disabled, showing the chosen rating
                // without letting it change.
                this.mStarStack.SetParent(this.mDialog);
                foreach (FUIToggleButton starButton in this.mStarButtons)
                {
                    starButton.Enable(false, false);
                }
                this.mFeedbackBG.SetParent(this.mDialog);
                this.mFeedbackEntry.SetParent(this.mDialog);
                modeSuffix = "LeaveFeedback";
                if (this.mFeedbackEntry != null)
                {
                    this.SetFocus(this.mFeedbackEntry);
                }
                break;
        }
        // Keys are built from the stage suffix, for example "Rating.OkayButton.Rate" or
        // "Rating.Title.LeaveFeedback".
        this.mOkayButton.SetText(FLoc.GetString("Rating.OkayButton." + modeSuffix, false));
        this.mCancelButton.SetText(FLoc.GetString("Rating.CancelButton." + modeSuffix, false));
        this.mInstructionsLabel.Text = FLoc.GetString("Rating.Instructions." + modeSuffix, false);
        this.mTitleBar.Title = FLoc.GetString("Rating.Title." + modeSuffix, false);
        // Layout runs last so the new dialog height and the newly parented controls are docked
        // together.
        this.LayoutPage();
    }

    protected void HandleStarButton(FUIButton button, FTouch touch)
    {
        // Presses are ignored outside RATING, on top of the buttons being disabled.
        if (this.mMode != FPageRating.Modes.RATING)
        {
            return;
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        this.mRating = this.ToggleAndReturnIndex(button, this.mStarButtons) + 1;
    }

    /// <summary>
    /// Walks from the last button down to the first. Once the pressed button is found, it and every
    /// lower-index button are checked and animated, and higher ones are unchecked. Returns -1 if
    /// the button is not in the group, leaving all buttons unchecked.
    /// </summary>
    protected int ToggleAndReturnIndex(FUIButton button, FUIToggleButton[] group)
    {
        int result = -1;
        for (int i = group.Length - 1; i > -1; i--)
        {
            FUIToggleButton fUIToggleButton = group[i];
            // Any pulse still running from an earlier press is cleared before a new one is added.
            fUIToggleButton.RemoveAllActions();
            if (fUIToggleButton == button)
            {
                result = i;
            }
            if (result > -1)
            {
                FEntityActionSequence action = new FEntityActionSequence(new FEntityAction[]
                {
                    new FEntityActionDelay(0.02f * ((float)result - (float)i), false),
                    new FEntityActionSpawn(new FEntityAction[]
                    {
                        new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1.2f, GoEaseType.QuadOut)
                    }),
                    new FEntityActionSpawn(new FEntityAction[]
                    {
                        new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 1f, GoEaseType.BackOut)
                    })
                });
                fUIToggleButton.AddAction(action);
                fUIToggleButton.Checked = true;
            }
            else
            {
                fUIToggleButton.Checked = false;
            }
        }
        return result;
    }

    protected FUIToggleButton[] GetToggleList(string name, int number, Action<FUIButton, FTouch> callback)
    {
        // Buttons are named with their index, from "_0" up to "_" + (number - 1), and all start
        // unchecked with the same release callback.
        FUIToggleButton[] buttons = new FUIToggleButton[number];
        for (int i = 0; i < buttons.Length; i++)
        {
            FUIToggleButton fUIToggleButton = new FUIToggleButton(name + "_" + i);
            fUIToggleButton.SetBackground("IconStarEmpty.64.png");
            fUIToggleButton.SetForeground("IconStar.64.png");
            fUIToggleButton.Checked = false;
            fUIToggleButton.AddHandleRelease(callback);
            fUIToggleButton.SetParent(this.mDialog);
            buttons[i] = fUIToggleButton;
        }
        return buttons;
    }

    protected void SendFeedback()
    {
        // Nothing is sent without player meta or typed feedback.
        if (FApp.PlayerMeta == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(this.mFeedbackEntry.Text))
        {
            return;
        }
        string messageSubject = "Hero Academy 2 User Feedback - Rating: " + this.mRating + "/5";


        string userName = FApp.PlayerMeta.UserName;
        // Falls back to "<unknown>" for the address when there is no player data. The rating
        // appears as "N/5" in both the subject and the body.
        string messageBody = "From: " + userName + " (" +
                           (FApp.PlayerData != null ? FApp.PlayerData.EmailAddress : "<unknown>") + ")";
        messageBody += "\n\nRating:\n\n" + this.mRating + "/5\n\n";
        messageBody += "\n\nFeedback:\n\n" + this.mFeedbackEntry.Text + "\n\n";
        // Uses the device's mail composer when one is available. Otherwise it sends through the
        // email API under the player's user name. In both cases the message goes to and from
        // FConfig.SupportEmail.
        if (FEmail.CanShowComposer())
        {
            FEmail.ShowComposerWithImageAndFiles(FConfig.SupportEmail, FConfig.SupportEmail, messageSubject, messageBody, null, 0.9f, new string[0], null, null, true);
            return;
        }
        FEmail.APISendBasic(userName, FConfig.SupportEmail, FConfig.SupportEmail, messageSubject, messageBody, true);
    }

    protected void LoadAppStore()
    {
        string platformUrl = string.Empty;

        platformUrl = "market://details?id=com.example.game";

        // Opening the store page is skipped when no URL is set.
        if (string.IsNullOrEmpty(platformUrl))
            return;

        Application.OpenURL(platformUrl);
    }
}
