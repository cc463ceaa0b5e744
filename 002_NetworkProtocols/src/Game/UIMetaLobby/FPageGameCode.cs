/*
 * Runs a modal dialog where the player types a game code, sends it with
 * FApp.MetaManager.CallRedeemGameCode, and reacts to the result. A redemption can yield new packs,
 * an error message or an OK dialog. While a request is pending, mWaitingForAuthentication is set,
 * the submit button is unparented, and a spinner stands in its place. The spinner is cleared
 * either by the result callback or by a 15-second timeout counted in HandleUpdate. HandleUpdate
 * also restores focus and enables the submit button only when text is present. SetGameCode has to
 * be called before the page reaches the stage, because HandleAddedToStage copies it into the
 * entry.
 */
namespace Game.UIMetaLobby
{
    using System;
    using System.Collections.Generic;
    using TangoMeta;
    using TangoMetaShared;
    using UnityEngine;

    public class FPageGameCode : FUIPage
    {
        public static readonly float cMargin = 32f;
        public static readonly float cTitleBarHeight = 96f;
        public static readonly float cNameNodeHeight = 96f;
        protected FUICollider mCollider;
        protected FNode mDialog;
        protected FSlicedSprite mBackground;
        protected FUITitleBar mTitleBar;
        protected FNode mGameCodeNode;
        protected FLabel mGameCodeLabel;
        protected FSlicedSprite mGameCodeTextBackground;
        protected FTextEntry mGameCodeTextEntry;
        protected FUIButton mSubmitButton;
        protected FNode mFocusNode;
        protected List<FNode> mTabNodes = new List<FNode>();
        /// <summary>
        /// Pre-filled code that HandleAddedToStage copies into the text entry. An empty string
        /// leaves the entry blank.
        /// </summary>
        protected string mGameCode = string.Empty;
        /// <summary>
        /// True from Submit until ClearWaitingForRedeemResponse runs. While set, HandleInput
        /// ignores Escape and Return.
        /// </summary>
        protected bool mWaitingForAuthentication;
        /// <summary>
        /// When false, Escape is ignored and the title bar close button is hidden (see
        /// SetCanCancel).
        /// </summary>
        protected bool mCanCancel = true;
        protected FUISpinner mSpinner;
        /// <summary>
        /// Seconds left before a pending redeem is given up. It is -1 when nothing is pending, and
        /// is only counted down while mSpinner exists.
        /// </summary>
        protected float mSpinnerTimeout = -1f;

        public FPageGameCode(string name) : base(name)
        {
            this.Modal = true;
            this.SepiaUnder = true;
            this.TransitionStyle = FUIPage.TransitionStyles.Scale;
            this.mCollider = new FUICollider(base.Name + ".Collider", false);
            this.mCollider.SetParent(this);
            this.mDialog = new FNode(base.Name + ".Dialog");
            this.mDialog.SetParent(this);
            this.mBackground = new FSlicedSprite(base.Name + ".Background", "DialogBackground004.png", -1f);
            this.mBackground.SetParent(this.mDialog);
            this.mTitleBar = new FUITitleBar(base.Name + ".TitleBar");
            this.mTitleBar.SetTitle(FLoc.GetString(base.Name + ".TitleLabel", false));
            this.mTitleBar.SetCloseButton(new System.Action(this.CloseDialog), true);
            this.mTitleBar.SetParent(this.mDialog);
            this.mGameCodeNode = new FNode(base.Name + ".GameCodeNode");
            this.mGameCodeNode.SetParent(this.mDialog);
            this.mGameCodeLabel = new FLabel(base.Name + ".GameCodeNode.GameCodeLabel", "DefaultStyleLight", string.Empty, 48f, true, true, false);
            this.mGameCodeLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
            this.mGameCodeLabel.SetParent(this.mGameCodeNode);
            this.mGameCodeLabel.Text = FLoc.GetString(base.Name + ".GameCodeLabel", false);
            this.mGameCodeLabel.Color = FUI.Colors.UITitle;
            this.mGameCodeTextBackground = new FSlicedSprite(base.Name + ".GameCodeNode.TextBackground", "BlackSquare.png", -1f);
            this.mGameCodeTextBackground.SetParent(this.mGameCodeNode);
            this.mGameCodeTextEntry = new FTextEntry(base.Name + ".GameCodeNode.TextEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Bottom, 0x40, false, true);
            this.mGameCodeTextEntry.SetKeyboardAutocorrect(false);
            this.mGameCodeTextEntry.SetParent(this.mGameCodeNode);
            this.mGameCodeTextEntry.AddHandleWantFocus(new System.Action<FNode>(this.HandleChildWantFocus));
            this.mSubmitButton = new FUIButton("PauseMainMenuButton");
            this.mSubmitButton.SetBackground("SpindleButtonGreen.png");
            this.mSubmitButton.SetForegroundColor(FUI.Colors.UIBody);
            this.mSubmitButton.SetText(FLoc.GetString(base.Name + ".SubmitButton", false), "DefaultStyleStroke", 36f, 0f);
            this.mSubmitButton.AddHandleRelease(new System.Action<FUIButton, FTouch>(this.HandleSubmitButton));
            this.mSubmitButton.WantsFocus = true;
            this.mSubmitButton.SetParent(this.mDialog);
            // Tab order is the code entry, then the submit button.
            this.mTabNodes.Add(this.mGameCodeTextEntry);
            this.mTabNodes.Add(this.mSubmitButton);
        }

        public override void LayoutPage()
        {
            base.LayoutPage();
            Vector2 dialogSize = new Vector2(1200f, 600f);
            Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
            // Inner area for the code row. With the 1200×600 dialog and cMargin 32, the width is
            // 1200 - 128 = 1072 and the height is 600 - 32 - titleBarHeight - 64.
            Vector2 size = new Vector2((dialogSize.x - (cMargin * 4f)), ((dialogSize.y - cMargin) - titleBarSize.y) - (cMargin + cMargin));
            Vector2 rowSize = new Vector2(dialogSize.x - (cMargin * 4f), cNameNodeHeight);
            // The label takes 20% of the row: 1072 × 0.2 = 214.4 wide. That leaves 857.6 for the
            // entry.
            Vector2 labelSize = new Vector2(rowSize.x * 0.2f, rowSize.y);
            Vector2 entrySize = new Vector2(rowSize.x - labelSize.x, rowSize.y);
            Vector2 buttonSize = new Vector2(300f, 96f);
            this.mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0f, 0f);
            this.mDialog.DockInside(this, InnerDock.Center, dialogSize, 0f, 0f);
            this.mBackground.DockInside(this.mDialog, InnerDock.Center, dialogSize, 0f, 0f);
            this.mTitleBar.Layout(titleBarSize);
            this.mTitleBar.DockInside(this.mDialog, InnerDock.Top, titleBarSize, 0f, -this.mTitleBar.ExteriorMargin);
            this.mGameCodeNode.DockInside(this.mDialog, InnerDock.Center, size, new Vector2(0f, cMargin));
            this.mGameCodeLabel.DockInside(this.mGameCodeNode, InnerDock.Left, labelSize, Vector2.zero);
            // The black background and the text entry are docked with the same size and side, so
            // the entry sits exactly on the background.
            this.mGameCodeTextBackground.DockInside(this.mGameCodeNode, InnerDock.Right, entrySize, Vector2.zero);
            this.mGameCodeTextEntry.DockInside(this.mGameCodeNode, InnerDock.Right, entrySize, Vector2.zero);
            this.mSubmitButton.DockInside(this.mDialog, InnerDock.Bottom, buttonSize, 0f, 64f);
            this.MarkDirtyRecursive();
        }

        /// <summary>
        /// Sets both the Escape behaviour in HandleInput and whether the close button is visible.
        /// </summary>
        public void SetCanCancel(bool v)
        {
            this.mCanCancel = v;
            this.mTitleBar.ShowCloseButton(v);
        }

        public override void TransitionOut()
        {
            this.TransitionOut(this.mDialog);
        }

        public override void HandleAddedToStage()
        {
            base.HandleAddedToStage();
            this.LayoutPage();
            this.TransitionIn(this.mDialog);
            // Resetting focus to null makes the next HandleUpdate move focus to the code entry.
            this.mFocusNode = null;
            if (this.mGameCodeTextEntry != null)
            {
                this.mGameCodeTextEntry.SetText(this.mGameCode, false);
            }
        }

        public override void HandleRemovedFromStage()
        {
            base.HandleRemovedFromStage();
            // Clears focus so no node of this page stays registered with Futile after removal.
            this.SetFocus(null);
        }

        protected override void HandleUpdate()
        {
            base.HandleUpdate();
            // Any time nothing is focused, focus returns to the code entry on the next frame.
            if (this.mFocusNode == null)
            {
                this.SetInitialFocus();
            }
            if ((this.mGameCodeTextEntry != null) && (this.mSubmitButton != null))
            {
                // The submit button is enabled or disabled every frame based on whether the entry
                // text is empty.
                if (string.IsNullOrEmpty(this.mGameCodeTextEntry.Text))
                {
                    this.mSubmitButton.Disable(true, false);
                }
                else
                {
                    this.mSubmitButton.Enable(true, false);
                }
            }
            if (this.mSpinner != null)
            {
                // Counts down by frame time. At zero or below, the waiting state is cleared even
                // if no result has arrived, which brings the submit button back.
                this.mSpinnerTimeout -= Time.deltaTime;
                if (this.mSpinnerTimeout <= 0f)
                {
                    this.ClearWaitingForRedeemResponse();
                }
            }
        }

        public bool IsTextEntryOn()
        {
            return this.OnStage;
        }

        protected void HandleSubmitButton(FUIButton button, FTouch touch)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            this.Submit();
        }

        /// <summary>
        /// Focuses the code entry. HandleUpdate and the Tab handler use this as the fallback when
        /// no Tab node is focused.
        /// </summary>
        protected void SetInitialFocus()
        {
            if (this.mGameCodeTextEntry != null)
            {
                this.SetFocus(this.mGameCodeTextEntry);
            }
        }

        /// <summary>
        /// Unregisters the previous node from Futile's focus set before registering the new one.
        /// Passing null leaves nothing registered.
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

        public override bool HandleInput()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                int tabIndex = this.GetTabIndex(this.mFocusNode);
                if (tabIndex < 0)
                {
                    this.SetInitialFocus();
                    return true;
                }
                // Steps forward through mTabNodes modulo the count, stopping when it returns to
                // the focused index. With the entry (0) focused, i = 1 selects the submit button.
                // With the button (1) focused, i = 2 is wrapped to 0 in the body.
                for (int i = 1 + tabIndex; i != tabIndex; i = (i + 1) % this.mTabNodes.Count)
                {
                    if (i >= this.mTabNodes.Count)
                    {
                        i = 0;
                    }
                    else if (i < 0)
                    {
                        i = this.mTabNodes.Count - 1;
                    }
                    if (this.mTabNodes[i].CanGainFocus())
                    {
                        this.SetFocus(this.mTabNodes[i]);
                        return true;
                    }
                }
            }
            // Escape closes the dialog only when no redeem is pending and cancelling is allowed.
            // It is swallowed in every case.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (this.mWaitingForAuthentication)
                {
                    return true;
                }
                if (!this.mCanCancel)
                {
                    return true;
                }
                this.CloseDialog();
                return true;
            }
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (this.mWaitingForAuthentication)
                {
                    return true;
                }
                FApp.SoundManager.PlaySoundSet("UIButton");
                // Return submits only while the submit button holds focus. With the entry focused
                // it plays the sound and does nothing else.
                if (this.mFocusNode == this.mSubmitButton)
                {
                    this.Submit();
                }
                return true;
            }
            // Keys not handled above return false.
            return false;
        }

        public void HandleChildWantFocus(FNode childNode)
        {
            // Any node in the Tab list can claim focus by asking for it, not only the text entry.
            if ((childNode != null) && this.mTabNodes.Contains(childNode))
            {
                this.SetFocus(childNode);
            }
        }

        /// <summary>
        /// Returns false and sends nothing when the entry is missing or empty. Otherwise it sends
        /// EscapedText rather than Text, after switching to the waiting state.
        /// </summary>
        protected bool Submit()
        {
            if (this.mGameCodeTextEntry == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(this.mGameCodeTextEntry.Text))
            {
                return false;
            }
            string gameCode = this.mGameCodeTextEntry.EscapedText;
            this.SetWaitingForRedeemResponse();
            FApp.MetaManager.CallRedeemGameCode(gameCode, new MetaCommandCallback(this.HandleGameCodeResult));
            return true;
        }

        protected void HandleGameCodeResult(FMetaCommand command, FMetaCommandResult result)
        {
            // The waiting state is cleared first, for every result.
            this.ClearWaitingForRedeemResponse();
            if (result.WasSuccessful())
            {
                this.mGameCodeTextEntry.SetText(string.Empty, false);
                // On success the entry is cleared and the returned new packs are handled. Each
                // failure validity maps to a localized string named base.Name + "." + the
                // validity.
                this.HandleNewPacks(result.PlayerDelta.NewPacks);
            }
            else if (result.Validity == FMetaCommandValidity.GameCodeInvalid)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(base.Name + ".GameCodeInvalid", false), true, 2f);
            }
            else if (result.Validity == FMetaCommandValidity.GameCodeAlreadyRedeemed)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(base.Name + ".GameCodeAlreadyRedeemed", false), true, 2f);
            }
            else if (result.Validity == FMetaCommandValidity.GameCodeExpired)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(base.Name + ".GameCodeExpired", false), true, 2f);
            }
            else if (result.Validity == FMetaCommandValidity.GameCodeInactive)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(base.Name + ".GameCodeInactive", false), true, 2f);
            }
            else if (result.Validity == FMetaCommandValidity.GameCodeLimitReached)
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(base.Name + ".GameCodeLimitReached", false), true, 2f);
            }
            else if (result.Validity == FMetaCommandValidity.GameCodePackLimitReached)
            {
                // The two pack-related failures open an OK dialog with a title and body instead of
                // the short error banner used by the other failures.
                FApp.HUD.OpenOkDialog(FLoc.GetString(base.Name + ".GameCodePackLimitReached.Title", false), FLoc.GetString(base.Name + ".GameCodePackLimitReached.Body", false), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            }
            else if (result.Validity == FMetaCommandValidity.GameCodePackLocked)
            {
                FApp.HUD.OpenOkDialog(FLoc.GetString(base.Name + ".GameCodePackLocked.Title", false), FLoc.GetString(base.Name + ".GameCodePackLocked.Body", false), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            }
            else
            {
                // Any validity not listed above falls back to a generic unknown-error message.
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(base.Name + ".UnknownError", false), true, 2f);
            }
        }

        /// <summary>
        /// Only the first pack's prototype decides which path runs. Null or empty lists do nothing.
        /// </summary>
        protected void HandleNewPacks(List<FPlayerPack> newPacks)
        {
            if ((newPacks != null) && (newPacks.Count != 0))
            {
                FMetaProtoPack protoPack = newPacks[0].GetProtoPack();
                if (protoPack != null)
                {
                    if (protoPack.IsGemPass)
                    {
                        FApp.HUD.PageMultiplayer.HandleBuyGemPass();
                    }
                    else
                    {
                        FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
                        // Quick-buy packs are opened one by one, and only the last call passes
                        // true to HandleOpenPackResult. For example, with 3 packs, indices 0 and 1
                        // pass false and index 2 passes true.
                        if (protoPack.QuickBuy)
                        {
                            for (int i = 0; i < newPacks.Count; i++)
                            {
                                if (i == (newPacks.Count - 1))
                                {
                                    FApp.HUD.PageMultiplayer.HandleOpenPack(newPacks[i], delegate (FMetaCommand command, FMetaCommandResult result) {
                                        FApp.HUD.PageMultiplayer.HandleOpenPackResult(this.Name + ".GameCodeRewardNode.", command, result, true);
                                    }, false);
                                }
                                else
                                {
                                    FApp.HUD.PageMultiplayer.HandleOpenPack(newPacks[i], delegate (FMetaCommand command, FMetaCommandResult result) {
                                        FApp.HUD.PageMultiplayer.HandleOpenPackResult(this.Name + ".GameCodeRewardNode.", command, result, false);
                                    }, false);
                                }
                            }
                        }
                        else if (newPacks.Count <= 1)
                        {
                            FApp.HUD.PageMultiplayer.HandleOpenPack(null, null, true);
                        }
                    }
                }
            }
        }

        protected void SetWaitingForRedeemResponse()
        {
            if (this.mSpinner == null)
            {
                this.mSpinner = new FUISpinner();
                if (this.mSpinner != null)
                {
                    this.mSpinner.InitializeSpinner();
                    this.mSpinner.SetParent(this.mDialog);
                    // The spinner is docked at the bottom with the same 64 offset as the submit
                    // button, so it takes the button's place.
                    this.mSpinner.DockInside(this.mDialog, InnerDock.Bottom, new Vector2(96f, 96f), 0f, 64f);
                }
            }
            // Restarts the 15-second timeout even if a spinner already exists.
            this.mSpinnerTimeout = 15f;
            this.mWaitingForAuthentication = true;
            if (this.mSubmitButton != null)
            {
                // The submit button is unparented so it cannot be pressed while waiting.
                // ClearWaitingForRedeemResponse parents it to the dialog again.
                this.mSubmitButton.Unparent();
            }
            this.MarkDirtyRecursive();
        }

        /// <summary>
        /// Called from both the result callback and the timeout in HandleUpdate. It restores the
        /// button, disposes of the spinner and resets the timer to -1.
        /// </summary>
        protected void ClearWaitingForRedeemResponse()
        {
            if (this.mSubmitButton != null)
            {
                this.mSubmitButton.SetParent(this.mDialog);
            }
            if (this.mSpinner != null)
            {
                Cleanup(this.mSpinner);
                this.mSpinner = null;
            }
            this.mSpinnerTimeout = -1f;
            this.mWaitingForAuthentication = false;
            this.MarkDirtyRecursive();
        }

        protected void CloseDialog()
        {
            FApp.SoundManager.PlaySoundSet("UIButtonClose");
            this.TransitionOut(this.mDialog);
        }

        /// <summary>
        /// Only stored here. The entry shows it the next time HandleAddedToStage runs.
        /// </summary>
        public void SetGameCode(string code)
        {
            this.mGameCode = code;
        }
    }
}
