/*
 * A modal dialog that collects an email address and, unless hidden, a password, then uses them to
 * sign in or link the player's account on the meta connection. The constructor builds the node
 * tree, LayoutPage docks it, and HandleAddedToStage refills the fields and decides whether the
 * password row stays. Submit checks the fields through CheckFields. It then either runs a can-auth
 * check first, or subscribes its result handlers and drives the connection according to its
 * current state. While mWaitingForAuth is set, a spinner replaces the submit button and input is
 * blocked until a callback calls ClearWaitingForAuth. HandleRemovedFromStage drops the focus
 * registration and unsubscribes the result handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;
using TangoSim;
using System.Net.Mail;

public partial class FPageEmail : FUIPage
{
    /// <summary>
    /// Inset from the dialog edge and gap between the two buttons; each form row is the dialog
    /// width less four margins, 1200 - 4 * 32 = 1072.
    /// </summary>
    public static readonly float cMargin = 32.0f;
    public static readonly float cTitleBarHeight = 96.0f;
    /// <summary>
    /// Height shared by the email row and the password row in LayoutPage.
    /// </summary>
    public static readonly float cNameNodeHeight = 96.0f;

    /// <summary>
    /// Docked at the full screen size in LayoutPage, not at the dialog size.
    /// </summary>
    protected FUICollider mCollider = null;

    /// <summary>
    /// Parent of every visible control; TransitionIn and TransitionOut animate this node, and the
    /// wait spinner is docked at its centre.
    /// </summary>
    protected FNode mDialog = null;
    protected FSlicedSprite mBackground = null;
    protected FUITitleBar mTitleBar = null;
    protected FLabel mDescription = null;

    protected FNode mEmailNode = null;
    protected FLabel mEmailLabel = null;
    protected FSlicedSprite mEmailTextBackground = null;
    protected FTextEntry mEmailTextEntry = null;

    protected FNode mPasswordNode = null;
    protected FLabel mPasswordLabel = null;
    protected FSlicedSprite mPasswordTextBackground = null;
    protected FTextEntry mPasswordTextEntry = null;

    protected FUIButton mSubmitButton = null;

    /// <summary>
    /// The one node registered with Futile focus; null makes the next HandleUpdate move focus to
    /// the email entry.
    /// </summary>
    protected FNode mFocusNode = null;

    /// <summary>
    /// True from SetWaitingForAuth until ClearWaitingForAuth; while set, Escape and Return are
    /// swallowed, CloseDialog returns early and CheckFields fails.
    /// </summary>
    protected bool mWaitingForAuth = false;
    protected FUISpinner mSpinner = null;
    /// <summary>
    /// Set by SetBadCredentials and cleared at the start of Submit; while set, OnEmailSuccess saves
    /// the email but skips the success dialog.
    /// </summary>
    protected bool mBadCredentials = false;

    /// <summary>
    /// Multicast delegate run by OnEmailSuccessOK once the success dialog is dismissed.
    /// </summary>
    protected System.Action mLoginSuccess;

    /// <summary>
    /// Tab order: email entry, password entry, submit button. The forgot-password button is not
    /// listed, so neither Tab nor HandleChildWantFocus can move focus to it.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();
    /// <summary>
    /// When false, Escape is consumed without closing; HandleAddedToStage sets it back to true each
    /// time the page is shown.
    /// </summary>
    protected bool mCanCancel = true;
    protected bool mShowPasswordEntry = true;

    protected FUIButton mForgotPasswordButton = null;

    /// <summary>
    /// When false, Submit first runs a can-auth check against an existing account before linking;
    /// LinkIt sets it back to true.
    /// </summary>
    public bool ThrowawayLocalProgress { get; set; }
    /// <summary>
    /// Refreshed in HandleAddedToStage; every analytics call in this class uses it to pick the FTUE
    /// step event or the meta game event.
    /// </summary>
    public bool IsWelcomePageOnStage { get; set; }

    /// <summary>
    /// Set true only after a can-auth check passes or the player confirms linking, so the next
    /// Submit skips the check; ClearWaitingForAuth resets it to false.
    /// </summary>
    protected bool mCanAuthComplete = false;

    /// <summary>
    /// Every child takes its node name and localisation key from the page Name, e.g. Name +
    /// ".EmailLabel"; nothing is positioned until LayoutPage runs.
    /// </summary>
    public FPageEmail(string name) : base(name)
    {
        Modal = true;
        SepiaUnder = true;

        ThrowawayLocalProgress = true;
        IsWelcomePageOnStage = false;
        TransitionStyle = TransitionStyles.Scale;

        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png", -1.0f);
        mBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString(Name + ".TitleLabel"));
        // The title bar's close button goes through CloseDialog, so it obeys the same wait guard
        // as Escape.
        mTitleBar.SetCloseButton(CloseDialog);
        mTitleBar.SetParent(mDialog);

        mDescription = new FLabel(Name + ".Description", "DefaultStyleLight", "", 36.0f, true);
        // Parented to the title bar rather than the dialog; LayoutPage docks it 50 units below the
        // title bar.
        mDescription.SetParent(mTitleBar);
        mDescription.Text = FLoc.GetString(Name + ".Description");
        mDescription.Wrap = true;
        mDescription.Color = FColorNames.Get("UIBody");

        mEmailNode = new FNode(Name + ".EmailNode");
        mEmailNode.SetParent(mDialog);

        mEmailLabel = new FLabel(Name + ".EmailNode.Label", "DefaultStyleLight", "", 36.0f, true);
        mEmailLabel.SetParent(mEmailNode);
        mEmailLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
        mEmailLabel.Text = FLoc.GetString(Name + ".EmailLabel");
        mEmailLabel.Color = FUI.Colors.UITitle;

        mEmailTextBackground = new FSlicedSprite(Name + ".EmailNode.TextBackground", "BlackSquare.png", -1.0f);
        mEmailTextBackground.SetParent(mEmailNode);

        mEmailTextEntry = new FTextEntry(Name + ".EmailNode.TextEntry", "DefaultStyleLight",
            48.0f, HorizSide.Left, VertSide.CenterY, 128, allowWrap: false, needsEscaped: true);
        mEmailTextEntry.SetParent(mEmailNode);
        // A touch on either entry asks for focus through HandleChildWantFocus, which accepts only
        // nodes in mTabNodes.
        mEmailTextEntry.AddHandleWantFocus(HandleChildWantFocus);
        mEmailTextEntry.KeyboardOptions = FKeyboardOptions.DefaultEmail;

        mPasswordNode = new FNode(Name + ".PasswordNode");
        mPasswordNode.SetParent(mDialog);

        mPasswordLabel = new FLabel(Name + ".PasswordNode.PasswordLabel", "DefaultStyleLight", "", 36.0f, true);
        mPasswordLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
        mPasswordLabel.SetParent(mPasswordNode);
        mPasswordLabel.Text = FLoc.GetString(Name + ".PasswordLabel");
        mPasswordLabel.Color = FUI.Colors.UITitle;

        mPasswordTextBackground = new FSlicedSprite(Name + ".PasswordNode.TextBackground", "BlackSquare.png", -1.0f);
        mPasswordTextBackground.SetParent(mPasswordNode);

        mPasswordTextEntry = new FTextEntry(Name + ".PasswordNode.TextEntry", "DefaultStyleLight",
            48.0f, HorizSide.Left, VertSide.CenterY, 512, allowWrap: false, needsEscaped: true);
        mPasswordTextEntry.SetParent(mPasswordNode);
        mPasswordTextEntry.AddHandleWantFocus(HandleChildWantFocus);
        mPasswordTextEntry.KeyboardOptions = FKeyboardOptions.DefaultPassword;

        mSubmitButton = new FUIButton("PauseMainMenuButton");
        mSubmitButton.SetBackground("SpindleButtonGreen.png");
        mSubmitButton.SetForegroundColor(FUI.Colors.UIBody);
        mSubmitButton.SetText(FLoc.GetString(Name + ".SubmitButton"), "DefaultStyleStroke", 36.0f);
        mSubmitButton.AddHandleRelease(HandleSubmitButton);
        mSubmitButton.WantsFocus = true;
        mSubmitButton.SetParent(mDialog);

        mForgotPasswordButton = new FUIButton("ForgotPasswordButton");
        mForgotPasswordButton.SetBackground("SpindleButtonRed.png");
        mForgotPasswordButton.SetForegroundColor(FUI.Colors.UIBody);
        mForgotPasswordButton.SetText(FLoc.GetString(Name + ".ForgotPasswordButton"), "DefaultStyleStroke", 36.0f);
        mForgotPasswordButton.SetTextWrap(true);
        mForgotPasswordButton.AddHandleRelease(HandleForgotPasswordButton);
        mForgotPasswordButton.WantsFocus = true;
        mForgotPasswordButton.SetParent(mDialog);
        
        // The order added here is the order Tab cycles through.
        mTabNodes.Add(mEmailTextEntry);
        mTabNodes.Add(mPasswordTextEntry);
        mTabNodes.Add(mSubmitButton);
    }

    public void AddLoginSuccessAction(System.Action action)
    {
        // Removing first makes adding idempotent: an action passed twice still runs once per
        // success.
        mLoginSuccess -= action;
        mLoginSuccess += action;
    }

    public void RemoveLoginSuccessAction(System.Action action)
    {
        mLoginSuccess -= action;
    }

    public override void LayoutPage()
    {
        // All sizes below are fixed for a 1200 x 880 dialog; e.g. each row is 1072 wide, its label
        // 20% of that (214.4) and its entry the remaining 857.6.
        base.LayoutPage();

        Vector2 dialogSize = new Vector2(1200, 880);


        Vector2 buttonSize = new Vector2(300, 96);
        Vector2 forgotPasswordButtonSize = new Vector2(400, 96);

        Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);

        Vector2 closeButtonSize = new Vector2(72, 72);

        Vector2 backNodeSize = new Vector2(dialogSize.x - cMargin * 4.0f, 256);

        Vector2 nameNodeSize = new Vector2(dialogSize.x - cMargin * 4.0f, cNameNodeHeight);

        Vector2 nameLabelSize = new Vector2(nameNodeSize.x * 0.2f, nameNodeSize.y);
        Vector2 nameTextEntrySize = new Vector2(nameNodeSize.x - nameLabelSize.x, nameNodeSize.y);

        Vector2 passwordNodeSize = new Vector2(dialogSize.x - cMargin * 4.0f, cNameNodeHeight);

        Vector2 passwordLabelSize = new Vector2(passwordNodeSize.x * 0.2f, passwordNodeSize.y);
        // Uses the email row width, which equals the password row width, so both entries are the
        // same size.
        Vector2 passwordTextEntrySize = new Vector2(nameNodeSize.x - passwordLabelSize.x, passwordNodeSize.y);

        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mDialog.DockInside(this, InnerDock.Center, dialogSize);

        mBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

        mTitleBar.Layout(titleSize);
        // Keeps the title bar against the dialog top, shifted by its own exterior margin.
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0.0f, -mTitleBar.ExteriorMargin);

        mDescription.DockOutside(mTitleBar, OuterDock.Bottom, backNodeSize, 0.0f, -50.0f);

        // The email row sits 400 below the title bar, leaving room for the wrapped description;
        // the password row then hangs 10 below it.
        mEmailNode.DockOutside(mTitleBar, OuterDock.Bottom, passwordNodeSize, 0.0f, -400.0f);

        mEmailLabel.DockInside(mEmailNode, InnerDock.Left, nameLabelSize, Vector2.zero);

        mEmailTextBackground.DockInside(mEmailNode, InnerDock.Right, nameTextEntrySize, Vector2.zero);
        mEmailTextEntry.DockInside(mEmailNode, InnerDock.Right, nameTextEntrySize, Vector2.zero);
        


        mPasswordNode.DockOutside(mEmailNode, OuterDock.Bottom, passwordNodeSize, 0.0f,  -10.0f);
        mPasswordLabel.DockInside(mPasswordNode, InnerDock.BottomLeft, passwordLabelSize, Vector2.zero);

        mPasswordTextBackground.DockInside(mPasswordNode, InnerDock.Right, passwordTextEntrySize, Vector2.zero);
        mPasswordTextEntry.DockInside(mPasswordNode, InnerDock.Right, passwordTextEntrySize, Vector2.zero);

        // Submit is inset one margin from the bottom-right corner, and the forgot-password button
        // is placed one margin to its left.
        mSubmitButton.DockInside(mDialog, InnerDock.BottomRight, buttonSize, -cMargin, cMargin);
        mForgotPasswordButton.DockOutside(mSubmitButton, OuterDock.Left, forgotPasswordButtonSize,-cMargin, 0.0f);

       

        // Marks the whole tree dirty so the new dock positions take effect.
        MarkDirtyRecursive();
    }

    public bool IsTextEntryOn()
    {
        // Reports whether the page is on stage, not whether an entry has focus.
        return OnStage;
    }

    public void SetCanCancel(bool v)
    {
        // Keeps the Escape behaviour and the visibility of the close button in step.
        mCanCancel = v;
        mTitleBar.ShowCloseButton(v);
    }

    public void SetNoPassword()
    {
        mShowPasswordEntry = false;
        if (mPasswordNode != null)
        {
            // Taking the row off the stage is what makes CheckFields stop requiring a password.
            mPasswordNode.Unparent();
        }
        if (mTitleBar != null)
        {
            mTitleBar.Title = FLoc.GetString(Name + ".TitleLabel.NoPassword");
        }
    }

    public override void TransitionOut() { TransitionOut(mDialog); }
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Layout and the transition run on every showing, not once in the constructor.
        LayoutPage();

        TransitionIn(mDialog);

        IsWelcomePageOnStage = FApp.HUD.PageWelcome.OnStage;
        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailOpened");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailOpenedNotFTUE");
        }


        SetCanCancel(true);

        // Dropping the stored focus makes the next HandleUpdate call SetInitialFocus.
        mFocusNode = null;

        if (mEmailTextEntry != null && mPasswordTextEntry != null)
        {
            if (FApp.PlayerData != null)
            {
                // The email is prefilled from saved player data; the password always starts empty.
                mEmailTextEntry.SetText(FApp.PlayerData.EmailAddress, false);
            }
            else
            {
                mEmailTextEntry.SetText("", false);
            }
            mPasswordTextEntry.SetText("", false);
        }

        var session = FApp.MetaConnection.GetSessionAuthSystem();
        // The session auth system is tested as a bit mask; any session with the HackMeta bit hides
        // the password row.
        if ((session & AuthSystem.HackMeta) != 0)
        {
            SetNoPassword();
        }

    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Unregisters the focused node from Futile so no focus is left on a page that is gone.
        SetFocus(null);

        // Undoes the subscriptions made in Submit, so callbacks cannot reach a page that has left
        // the stage.
        FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnEmailSuccess;

        if (FApp.MetaConnection != null)
        {
            FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;
            FApp.MetaConnection.CanAuthResultEvent -= OnCanAuthResult;
            FApp.MetaConnection.RemoveNicknameResultEvent(HandleNicknameResult);
        }   
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Runs every frame, so focus is restored whenever something clears it.
        if (mFocusNode == null)
        {
            SetInitialFocus();
        }

        // Handle submit button disabling.
        if (mEmailTextEntry != null && mPasswordTextEntry != null && mSubmitButton != null)
        {
            // Only the email is checked here; an empty password is caught later by CheckFields.
            if (string.IsNullOrEmpty(mEmailTextEntry.Text))
            {
                mSubmitButton.Disable();
            }
            else
            {
                mSubmitButton.Enable();
            }
        }
    }

    protected void HandleSubmitButton(FUIButton button, FTouch touch)
    {
        Submit();
    }

    protected void HandleForgotPasswordButton(FUIButton button, FTouch touch)
    {
        ForgotPassword();
    }

    protected void SetInitialFocus()
    {
        if (mEmailTextEntry != null)
        {
            // The email entry is the first tab node, so focus always starts there.
            SetFocus(mEmailTextEntry);
        }
    }

    protected void SetFocus(FNode node)
    {
        // Only one node is registered with Futile at a time: the old one is removed before the new
        // one is added, and null just clears it.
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
        // Linear search; gives -1 for null or for nodes outside the tab list, such as the
        // forgot-password button.
        for (int i = 0; i < mTabNodes.Count; i++)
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
            // Returns true whenever this page consumes the key and false when it leaves the key
            // for others.
            int focusIndex = GetTabIndex(mFocusNode);

            // No focus, put focus on email.
            if (focusIndex < 0)
            {
                SetInitialFocus();

                return true;
            }

            // Tab always moves forward; the branch for a negative index would only matter with a
            // negative delta.
            int delta = 1;

            int nextIndex = focusIndex + delta;
            // Walks forward from the focused node, wrapping at the end, and stops at the first
            // node that can take focus. E.g. from submit (2), index 3 wraps to 0, the email entry.
            // If none can take focus, the walk returns to the start and Tab is not consumed here.
            while (nextIndex != focusIndex)
            {
                if (nextIndex >= mTabNodes.Count)
                {
                    nextIndex = 0;
                }
                else if (nextIndex < 0)
                {
                    nextIndex = mTabNodes.Count - 1;
                }

                if (mTabNodes[nextIndex].CanGainFocus())
                {
                    SetFocus(mTabNodes[nextIndex]);
                    return true;
                }

                // Adding Count before the modulo keeps the result non-negative even for a negative
                // delta.
                nextIndex = (nextIndex + delta + mTabNodes.Count) % mTabNodes.Count;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Don't allow escape stroke in the middle of serenity login,
            // as the game can get into an impossible to recover state.
            if (mWaitingForAuth)
            {
                // Waiting for an auth result blocks Escape entirely, as the existing comment
                // explains.
                return true;
            }

            if (!mCanCancel)
            {
                return true;
            }

            // Escape in a focused entry that holds text only clears that text; a second Escape on
            // the now empty entry closes the dialog.
            if (mFocusNode is FTextEntry)
            {
                FTextEntry focusEntry = mFocusNode as FTextEntry;
                // first, back out of the edit by clearing the text entry.
                if (!string.IsNullOrEmpty(focusEntry.Text))
                {
                    FApp.SoundManager.PlaySoundSet("UIButton");
                    focusEntry.SetText("", false);

                    return true;
                }
            }
            CloseDialog();

            return true;
        }
        else if (Input.GetKeyDown(KeyCode.Return))
        {
            // Don't allow enter strokes in the middle of serenity login,
            // as the game can get into an impossible to recover state.
            if (mWaitingForAuth)
            {
                return true;
            }

            FApp.SoundManager.PlaySoundSet("UIButton");
            // Return moves focus email, password, submit; on submit or forgot-password it acts. An
            // empty email is refilled from the saved address instead of moving on.
            if (mFocusNode == mEmailTextEntry)
            {
                if (string.IsNullOrEmpty(mEmailTextEntry.Text))
                {
                    mEmailTextEntry.SetText(FApp.PlayerData.EmailAddress, false);
                }
                else
                {
                    SetFocus(mPasswordTextEntry);
                }
            }
            else if (mFocusNode == mPasswordTextEntry)
            {
                SetFocus(mSubmitButton);
            }
            else if (mFocusNode == mSubmitButton)
            {
                Submit();
            }
            else if (mFocusNode == mForgotPasswordButton)
            {
                ForgotPassword();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Callback for when a child node wants focus.
    /// </summary>
    public void HandleChildWantFocus(FNode childNode)
    {
        // Null children and nodes outside the tab list are ignored, so only the two entries and
        // the submit button can take focus this way.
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

    /// <summary>
    /// Set state to wait for callback
    /// </summary>
    protected void SetWaitingForAuth()
    {
        // Entering the wait state creates the spinner once, centred on the dialog, and unparents
        // the submit button so it cannot be pressed again.
        mWaitingForAuth = true;

        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailSetWaitAuth");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailSetWaitAuthNotFTUE");
        }

        // Add spinner.
        if (mSpinner == null)
        {
            mSpinner = new FUISpinner();
            if (mSpinner != null)
            {
                mSpinner.InitializeSpinner();
                mSpinner.SetParent(mDialog);
                mSpinner.DockInside(mDialog, InnerDock.Center, 96.0f, 96.0f);
            }
        }

        // Remove submit button.
        if (mSubmitButton != null)
        {
            mSubmitButton.Unparent();
        }

        MarkDirtyRecursive();
    }
    protected void ClearWaitingForAuth()
    {
        // Also resets mCanAuthComplete, so any caller that needs it true must set it after this
        // call, as OnCanAuthResult and LinkIt do.
        mWaitingForAuth = false;
        mCanAuthComplete = false;

        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailClearWaitAuth");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailClearWaitAuthNotFTUE");
        }

        // Restore submit button.
        if (mSubmitButton != null)
        {
            mSubmitButton.SetParent(mDialog);
        }

        // Remove spinner.
        if (mSpinner != null)
        {
            // The spinner is destroyed and nulled, so the next SetWaitingForAuth builds a new one.
            FNode.Cleanup(mSpinner);
            mSpinner = null;
        }

        MarkDirtyRecursive();
    }

    public void SetBadCredentials()
    {
        // Leaves the wait state, resets the email to the saved address (or empty) and clears the
        // password. The flag then keeps the next OnEmailSuccess from showing the success dialog.
        ClearWaitingForAuth();
        var email = "";
        if(!string.IsNullOrEmpty(FApp.PlayerData.EmailAddress)) {
            email = FApp.PlayerData.EmailAddress;
        }
        mEmailTextEntry.SetText(email);
        mPasswordTextEntry.SetText("");
        mBadCredentials = true;
    }

    public void ShowBadAccountCredentials()
    {
        // Reached from OnCanAuthResult when the account is rejected; it resets the fields and then
        // shows an OK dialog explaining why.
        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailBadCredentials");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailBadCredentialsNotFTUE");
        }

        SetBadCredentials();

        FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.InvalidSerenityAccount.Title"), FLoc.GetString("PageEmail.InvalidSerenityAccount.Body"));
    }

    public void ForgotPassword()
    {
        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "ForgotPWButtonPressed");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "ForgotPWButtonPressedNotFTUE");
        }
        // Opens the configured reset page through Unity's Application.OpenURL; the dialog stays as
        // it is.
        Application.OpenURL(FConfig.PasswordResetURL);
    }

    protected bool CheckFields()
    {
        // Each failing check returns false, and all but the first two show an OK dialog. The order
        // is: wait, entries present, email empty, password, same email, address parse.
        if (mWaitingForAuth)
        {
            return false;
        }

        // these should never be null, but the behavior of the menu is undefined if they are
        if (mEmailTextEntry == null || mPasswordTextEntry == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(mEmailTextEntry.Text))
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.InvalidEmail.Title"), FLoc.GetString("PageEmail.EmptyEmail.Details"));
            return false;
        }

        // A password is required unless the password row is off stage or the active auth is
        // HackMeta.
        bool hasPw = true;
        if (mPasswordNode != null && !mPasswordNode.OnStage)
        {
            hasPw = false;
        }

        if (FApp.AuthManager.ActiveAuth.AuthSystem == AuthSystem.HackMeta)
        {
            hasPw = false;
        }

        if (hasPw && string.IsNullOrEmpty(mPasswordTextEntry.Text))
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.InvalidPassword.Title"),
                                  FLoc.Format("PageEmail.InvalidPassword.Details", mEmailTextEntry.Text));
            return false;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        var usingSerenity = IsSerenity();
        var useSteam = FConfig.UseSteam;
        // HackMeta here means neither Serenity nor Steam is in use.
        var usingHackMeta = !usingSerenity && !useSteam;

        // Under HackMeta, re-entering the already saved email is rejected, since it would change
        // nothing.
        if (usingHackMeta && mEmailTextEntry.Text == FApp.PlayerData.EmailAddress)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.InvalidEmail.Title"),
                                  FLoc.Format("PageEmail.SameEmail.Details", mEmailTextEntry.Text));
            return false;
        }

        // scrubbing.
        string mailAddress = "";
        try
        {
            MailAddress confirmed = new MailAddress(mEmailTextEntry.Text);
            mailAddress = confirmed.Address;
        }
        catch (Exception)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.InvalidEmail.Title"),
                                  FLoc.Format("PageEmail.InvalidEmail.Details", mEmailTextEntry.Text));
            return false;
        }

        // fail these cases, ensure a proper domain email.
        if (string.IsNullOrEmpty(mailAddress) || !mailAddress.Contains("@"))
        {
            // A second guard after parsing; either failure shows the same invalid-email dialog.
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.InvalidEmail.Title"),
                                  FLoc.Format("PageEmail.InvalidEmail.Details", mEmailTextEntry.Text));
            return false;
        }

        // Submit's last branch adds OnDisconnected without removing it first, so this removal
        // keeps that subscription single.
        FApp.MetaConnection.DisconnectedEvent -= OnDisconnected;  // Usually should not be subscribed, but just in case

        return true;
    }

    /// <summary>
    /// Attempt to submit.
    /// </summary>
    protected bool Submit()
    {
        // Returns false only when CheckFields fails; any other path starts an auth request and
        // enters the wait state.
        mBadCredentials = false;
        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "LoginButtonPressed");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "LoginButtonPressedNotFTUE");
        }
        if (!CheckFields())
        {
            return false;
        }

        var usingSerenity = IsSerenity();
        var useSteam = FConfig.UseSteam;
        var usingHackMeta = !usingSerenity && !useSteam;

        // The entry texts are copied into locals here, and the branches below use these copies.
        var email = "";
        if (mEmailTextEntry != null)
        {
            // parse and freeze this 'cos the scripts get nuked at some point by email change.
            email = mEmailTextEntry.Text;
        }

        var password = "";
        if (mPasswordTextEntry != null)
        {
            // parse and freeze this 'cos the scripts get nuked at some point by email change.
            password = mPasswordTextEntry.Text;
        }

        // verify your password matches an extant account if we want to keep the
        // player progress, otherwise it's throwaway so just move on with
        // the email change.
        if (!ThrowawayLocalProgress && !mCanAuthComplete)
        {
            // requesting a can auth first to check if we have a pre-existing account.
            FApp.AuthManager.BackupActiveAuth();
            // Can-auth phase: the active auth is backed up before Serenity credentials replace it,
            // then a connect runs the check. OnCanAuthResult later restores or clears the backup
            // and may call Submit again with mCanAuthComplete set.
            FApp.MetaConnection.CanAuthResultEvent -= OnCanAuthResult;
            FApp.MetaConnection.CanAuthResultEvent += OnCanAuthResult;
            FApp.AuthManager.AddSerenityEmailAddress(email, password, AuthSystem.Serenity);
            FApp.AuthManager.AttemptCanAuth();
            SetWaitingForAuth();

            FApp.MetaConnection.Connect();

            return true;
        }

        // Remove-then-add keeps exactly one subscription of each handler across repeated submits.
        FApp.MetaManager.PlayerMetaStateReceivedEvent -= OnEmailSuccess;
        FApp.MetaManager.PlayerMetaStateReceivedEvent += OnEmailSuccess;

        FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;
        FApp.MetaConnection.ConnectionFailedEvent += OnConnectionFailed;

        FApp.MetaConnection.AddNicknameResultEvent(HandleNicknameResult);

        // The first matching state wins. If disconnected, OnDisconnected is called directly to
        // register the credentials and connect. If HackMeta has a socket, the email is added and
        // auth is attempted without reconnecting. If the session failed, credentials are re-added
        // and a connect is issued.
        if (FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected)
        {
            SetWaitingForAuth();
            OnDisconnected();
        }
        else if (usingHackMeta && FApp.MetaConnection.ConnectionState == MetaConnectionState.HaveSocket)
        {
            FApp.AuthManager.AddHackMetaEmailAddress(email);
            FApp.AuthManager.AttemptAuth();
            SetWaitingForAuth();
        }
        else if (usingSerenity && FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected)
        {
            FApp.AuthManager.AddSerenityEmailAddress(email, password, AuthSystem.Serenity);
            FApp.AuthManager.AttemptAuth();
            SetWaitingForAuth();

            FApp.MetaConnection.Connect();
        }
        else if (usingSerenity && FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed)
        {
            FApp.AuthManager.AddSerenityEmailAddress(email, password, AuthSystem.Serenity);
            FApp.AuthManager.AttemptAuth();
            SetWaitingForAuth();

            FApp.MetaConnection.Connect();
        }
        else if (useSteam && FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected)
        {
            FApp.AuthManager.AddSerenityEmailAddress(email, password, AuthSystem.Steam);
            FApp.AuthManager.AttemptAuth();
            SetWaitingForAuth();

            FApp.MetaConnection.Connect();
        }
        else if (useSteam && FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed)
        {
            FApp.AuthManager.AddSerenityEmailAddress(email, password, AuthSystem.Steam);
            FApp.AuthManager.AttemptAuth();
            SetWaitingForAuth();

            FApp.MetaConnection.Connect();
        }
        else
        {
            // Any other state, e.g. already connected, tears the session down first. Meta, player
            // UI flow, chat and social state are reset, and the DisconnectedEvent handler then
            // re-authenticates with the entered credentials.
            FApp.MetaConnection.DisconnectedEvent += OnDisconnected;
            FApp.MetaManager.Reset();
            FApp.MetaConnection.Disconnect();

            if (FApp.PlayerMeta != null)
            {
                FApp.PlayerMeta.ResetNewThings();
            }

            FApp.PlayerData.ResetUIFlow();
            FApp.ChatManager.Reset();
            FApp.SocialManager.LogOut();

            SetWaitingForAuth();
        }

        return true;
    }

    public void Exit()
    {
        // Removes the page directly, with no transition, sound or analytics, unlike CloseDialog.
        FApp.HUD.RemovePage(this);
    }

    protected void CloseDialog()
    {
        // The close sound plays even when the wait guard below blocks closing.
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        if (mWaitingForAuth)
        {
            return;
        }

        // A failed session is reconnected on close, under the Steam auth system when Steam is
        // configured, so closing does not leave the connection in the failed state.
        if (FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed)
        {
            if (FConfig.UseSteam)
            {
                FApp.AuthManager.ActiveAuth.AuthSystem = AuthSystem.Steam;
            }
            FApp.MetaConnection.Connect();
        }

        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailClosed");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailClosedNotFTUE");
        }
        TransitionOut(mDialog);
    }

    protected void OnDisconnected()
    {
        // Unsubscribes itself first, so each subscription triggers one reconnect.
        FApp.MetaConnection.DisconnectedEvent -= OnDisconnected;

        var usingSerenity = IsSerenity();

        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailOnDisconnected");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailOnDisconnectedNotFTUE");
        }

        bool connect = true;
        // Reads the entries' current text, not Submit's locals; any active auth that is not
        // Serenity takes the HackMeta branch.
        if (usingSerenity)
        {
            FApp.AuthManager.AddSerenityEmailAddress(mEmailTextEntry.Text, mPasswordTextEntry.Text, AuthSystem.Serenity);
        }
        else
        {
            FApp.AuthManager.AddHackMetaEmailAddress(mEmailTextEntry.Text);
        }

        // connect is never set to false here, so Connect always runs.
        if (connect)
        {
            FApp.MetaConnection.Connect();
        }
    }

    // The account is a Serenity (email and password) account when the active auth uses that system.
    protected bool IsSerenity()
    {
        // A missing active auth counts as not Serenity.
        return FApp.AuthManager.ActiveAuth != null && FApp.AuthManager.ActiveAuth.AuthSystemIsAny(TangoMeta.AuthSystem.Serenity);
    }

    protected void HandleNicknameResult(TangoMeta.FNicknameResultData resultData)
    {
        // Clears the wait first, so the CloseDialog below is not blocked by mWaitingForAuth.
        ClearWaitingForAuth();

        // A successful link closes the dialog and opens the success dialog, each of whose buttons
        // runs OnEmailSuccessOK. Any other status leaves the page open with its submit button back.
        if (resultData.Status == NicknameResultStatus.Success)
        {
            CloseDialog();

            FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.LinkAccountSuccess.Title"),
                                  FLoc.GetString("PageEmail.LinkAccountSuccess.Details"),
                                  OnEmailSuccessOK, OnEmailSuccessOK, OnEmailSuccessOK);
        }
    }

    /// <summary>
    /// Callback for when the user email has been successfully saved.
    /// </summary>
    public void OnEmailSuccess()
    {
        // Clears the wait, saves the entered email to player data, and shows the success dialog
        // unless the last attempt had bad credentials. In that case both flags are simply reset.
        ClearWaitingForAuth();

        if (mEmailTextEntry == null)
        {
            return;
        }

        // Stores the entry's current text, which may differ from what Submit sent if it was edited
        // meanwhile.
        FApp.PlayerData.EmailAddress = mEmailTextEntry.Text;
        FApp.PlayerData.Save();

        if (mBadCredentials)
        {
            mBadCredentials = false;
            mCanAuthComplete = false;
        }
        else
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.LinkAccountSuccess.Title"),
                                FLoc.GetString("PageEmail.LinkAccountSuccess.Details"),
                                OnEmailSuccessOK, OnEmailSuccessOK, OnEmailSuccessOK);
        }
        
    }

    /// <summary>
    /// Callback for when the user email address has been successfully changed.
    /// </summary>
    protected void OnEmailSuccessOK()
    {
        // Closing runs first; mLoginSuccess subscribers and the switch to the multiplayer blade
        // follow, the switch only when the welcome page is not showing.
        CloseDialog();

        if (mLoginSuccess != null)
        {
            mLoginSuccess();
        }

        if (!FApp.HUD.PageWelcome.OnStage)
        {
            FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Multiplayer, "");
        }
    }

    public void OnCanAuthResult(FTangoSession session)
    {
        // Three outcomes. An existing account restores the backup and asks the player. A rejected
        // account restores the backup and shows the bad-credentials dialog. Anything else discards
        // the backup and resubmits past the check.
        if (session.Status == eTangoAuthStatus.Failed_AccountAlreadyExists)
        {
            // put it back.
            FApp.AuthManager.RestoreActiveAuthBackup();

            ClearWaitingForAuth();
            // With Steam the player can only acknowledge; every button runs NoToAlreadyLinked, so
            // nothing is linked.
            if (FConfig.UseSteam)
            {
                FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.AlreadyLinked.Steam.Title"),
                                      FLoc.Format("PageEmail.AlreadyLinked.Steam.Details", FApp.AuthManager.ActiveAuth.SerenityEmail),
                                      NoToAlreadyLinked, NoToAlreadyLinked, NoToAlreadyLinked);
            }
            else
            {
                // Only Yes leads on, to a second confirmation in YesToAlreadyLinked; every other
                // button declines.
                FApp.HUD.OpenYesNoDialog(FLoc.GetString("PageEmail.AlreadyLinked.Title"),
                                         FLoc.Format("PageEmail.AlreadyLinked.Details", FApp.AuthManager.ActiveAuth.SerenityEmail),
                                         FLoc.GetString("YesButton"), YesToAlreadyLinked, FLoc.GetString("NoButton"), NoToAlreadyLinked, NoToAlreadyLinked, NoToAlreadyLinked);
            }
        }
        else if (session.Status == eTangoAuthStatus.Failed_InvalidSerenityAccount)
        {
            // put it back.
            FApp.AuthManager.RestoreActiveAuthBackup();

            ShowBadAccountCredentials();
        }
        else
        {
            FApp.AuthManager.ClearActiveAuthBackup();

            ClearWaitingForAuth();
            // Set after ClearWaitingForAuth, which resets it, so the Submit below skips the
            // can-auth phase and goes to the connection dispatch.
            mCanAuthComplete = true;
            Submit();
        }
    }

    protected void YesToAlreadyLinked()
    {
        // Only the Yes button is given an action, LinkIt.
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("PageEmail.EnsureLinkToPrevious.Title"),
                                 FLoc.Format("PageEmail.EnsureLinkToPrevious.Details", FApp.AuthManager.ActiveAuth.SerenityEmail),
                                 FLoc.GetString("YesButton"), LinkIt, FLoc.GetString("NoButton"));
    }

    protected void NoToAlreadyLinked()
    {
    }

    /// <summary>
    /// Declining leaves the page open with the restored auth and the fields as typed.
    /// </summary>
    protected void LinkIt()
    {
        // Same order as OnCanAuthResult: clear the wait, then mark the check done.
        // ThrowawayLocalProgress is set true so Submit bypasses the can-auth phase.
        ClearWaitingForAuth();
        mCanAuthComplete = true;
        ThrowawayLocalProgress = true;
        Submit();
    }

    /// <summary>
    /// Callback for when the connection failed to be established.
    /// </summary>
    public void OnConnectionFailed()
    {
        // Leaves the wait state so the submit button returns, then shows the connection error
        // through the generic error page.
        ClearWaitingForAuth();

        if (mEmailTextEntry == null)
        {
            return;
        }

        // user is left on the dialog, can retry
        FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("PageEmail.ConnectionError.Details"), true, 5.0f);
    }

}
