/*
 * Runs a modal dialog where the player enters a guild name and a three-character tag, picks an
 * open status, and asks the server to create the guild. Editing either field clears that field's
 * valid flag. A server check is sent when focus leaves a field, when Return is pressed, or when
 * the app keyboard finishes. The check responses are handled only while the page is on stage; they
 * set the valid flags and store the last error text. UpdateCreateButton greys the create button
 * until both checks pass and the tag is exactly cMaxTagLength long, and CreateGuild runs its own
 * checks before sending. Focus lives in mFocusNode, is registered with Futile, and Tab cycles it
 * through mTabNodes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The constructor builds every child node once. LayoutPage positions them, and HandleAddedToStage
/// resets text, focus, validity and handlers each time the page is shown.
/// </summary>
public class FPageGuildCreate : FUIPage
{
    // Constants
    public static readonly Vector2 cDefaultSize = new Vector2(800f, 768f);
    public static readonly Vector2 cMargin = new Vector2(64f, 32f);
    /// <summary>
    /// Passed as the maximum input length of the name entry.
    /// </summary>
    public static readonly int cMaxNameLength = 24;
    /// <summary>
    /// Used both as the tag entry's maximum length and as an exact-length rule in
    /// UpdateCreateButton, so a valid one- or two-character tag still leaves the button grey.
    /// </summary>
    public static readonly int cMaxTagLength = 3;

    // Containment chain colliders.
    protected FUICollider mBackgroundCollider;
    protected FUICollider mCollider;

    // Main containers.
    protected FNode mDialog;
    protected FSlicedSprite mBackground;

    // Dialog header bar.
    protected FUITitleBar mTitleBar;

    // Name entry.
    protected FLabel mGuildNameLabel;
    protected FSlicedSprite mGuildNameTextBackground;
    protected FGuildTextEntry mGuildNameEntry;
    /// <summary>
    /// Becomes true only when a successful name-check response arrives; every edit or newly sent
    /// check sets it back to false.
    /// </summary>
    protected bool mGuildNameValid = false;
    /// <summary>
    /// Holds the localized message from the last failed name check and is emptied on success.
    /// CreateGuild shows it, or a generic message when it is null or empty, for example before any
    /// response has arrived.
    /// </summary>
    private string mLastGuildNameValidationError;

    // Tag entry.
    private string mLastGuildTagValidationError;
    protected FLabel mGuildTagLabel;
    protected FSlicedSprite mGuildTagTextBackground;
    protected FGuildTextEntry mGuildTagEntry;
    protected bool mGuildTagValid = false;

    // Tab behavior between entries.
    protected FNode mFocusNode = null;

    // Open status setting.
    protected FNodeStack mOpenStatusStack;
    protected FUIToggleButton mOpenStatusOpen;
    protected FUIToggleButton mOpenStatusRequest;

    // Final button event.
    protected FUIButton mCreateButton;

    // Manual settings.
    protected Vector2 mSize = cDefaultSize;
    /// <summary>
    /// Overwritten in the constructor with the localized label text.
    /// </summary>
    protected string mNameLabelString = "_Guild Name_";
    protected string mGuildNameString = string.Empty;
    protected string mTagLabelString = "_Tag_";
    protected string mTagString = string.Empty;
    /// <summary>
    /// Starts at the enum's default value and is not reset when the page is shown again; it is sent
    /// as-is with the create message.
    /// </summary>
    protected NetworkProtocols.eGuildOpenStatus mOpenStatus;
    /// <summary>
    /// Defines Tab order and also acts as the list of nodes HandleChildWantFocus will accept.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();
    /// <summary>
    /// When false, Escape is consumed without clearing text or closing; SetCanCancel keeps the
    /// title-bar close button in step with it.
    /// </summary>
    protected bool mCanCancel = true;

    public FPageGuildCreate() : base("GuildCreate")
    {
        // Background collider. Hit to exit.
        mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider", false);
        mBackgroundCollider.SetParent(this);
        mBackgroundCollider.AddSignalPress(HandleBackgroundCollider);

        // Dialog collider. Does nothing.
        mCollider = new FUICollider(Name + ".DialogCollider", false);
        mCollider.SetParent(this);

        // Container for the dialog.
        mDialog = new FNode("GuildDetailsDialog");
        mDialog.SetParent(this);
        mDialog.SepiaUnder = true;

        // Background for the dialog.
        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png", -1f);
        mBackground.SetParent(mDialog);

        // Title bar.
        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("GuildCreate.Title"));
        mTitleBar.SetCloseButton(CloseDialog);
        mTitleBar.SetParent(mDialog);

        // Name entry.
        mNameLabelString = FLoc.GetString("GuildCreate.GuildName");
        mGuildNameLabel = new FLabel("DefaultStyleLightStroke", mNameLabelString, 48, true, true);
        mGuildNameLabel.SetParent(mDialog);
        mGuildNameLabel.JustificationX = FNode.Sides.CenterX;
        mGuildNameTextBackground = new FSlicedSprite("GuildNameTextBackground", "BlackSquare.png", -1f);
        mGuildNameTextBackground.Color = FColorNames.Get("DarkGray");
        mGuildNameTextBackground.SetParent(mDialog);
        // Each entry gets four hooks: focus requests go to SetFocus, edits invalidate the field,
        // and check or app-keyboard completion sends a server check.
        mGuildNameEntry = new FGuildTextEntry("GuildNameEntry", "DefaultStyleLight", 48, HorizSide.Left, VertSide.CenterY, cMaxNameLength);
        mGuildNameEntry.SetParent(mDialog);
        mGuildNameEntry.AddHandleWantFocus(HandleChildWantFocus);
        mGuildNameEntry.AddInputChangedEvent(NameChangedEvent);
        mGuildNameEntry.AddCheckEvent(NameCheckEvent);
        mGuildNameEntry.AddHandleAppKeyboardFinished(AppKeyboardFinished);

        // Tag entry.
        mTagLabelString = FLoc.GetString("GuildCreate.GuildTag");
        mGuildTagLabel = new FLabel("DefaultStyleLightStroke", mTagLabelString, 48, true, true);
        mGuildTagLabel.SetParent(mDialog);
        mGuildTagLabel.JustificationX = FNode.Sides.CenterX;
        mGuildTagTextBackground = new FSlicedSprite("GuildTagTextBackground", "BlackSquare.png", -1f);
        mGuildTagTextBackground.Color = FColorNames.Get("DarkGray");
        mGuildTagTextBackground.SetParent(mDialog);
        mGuildTagEntry = new FGuildTextEntry("GuildTagEntry", "DefaultStyleLight", 48, HorizSide.Left, VertSide.CenterY, cMaxTagLength);
        mGuildTagEntry.SetParent(mDialog);
        mGuildTagEntry.AddHandleWantFocus(HandleChildWantFocus);
        mGuildTagEntry.AddInputChangedEvent(TagChangedEvent);
        mGuildTagEntry.AddCheckEvent(TagCheckEvent);
        mGuildTagEntry.AddHandleAppKeyboardFinished(AppKeyboardFinished);

        // Final button.
        mCreateButton = FUI.Buttons.AllocateStandardButton2("GuildCreate.ButtonCreate", HandleButtonCreate);
        mCreateButton.SetBackground("SpindleButtonGreen.png");
        mCreateButton.SetParent(mDialog);

        // Open status check buttons.
        float statusSideOffset = -20f;
        float statusHeight = 48f;
        mOpenStatusStack = new FNodeStack("OpenStatusStack", FNodeStack.Modes.Vertical, 8f);
        mOpenStatusStack.SetParent(mDialog);

        mOpenStatusOpen = new FUIToggleButton("OpenStatusOpen");
        mOpenStatusOpen.SetForeground("ButtonOn.png");
        mOpenStatusOpen.SetForegroundUnchecked("ButtonOff.png");
        mOpenStatusOpen.AddHandleRelease(HandleOpenStatusOpen);
        String locString = FLoc.GetString("Guild.OpenStatus.Open");
        // When localization yields null or empty, the key itself is shown so the toggle is never
        // blank.
        String displayString = String.IsNullOrEmpty(locString) ? "Guild.OpenStatus.Open" : locString;
        mOpenStatusOpen.SetText(displayString, "DefaultStyleLightStroke", statusHeight, 300f, true, statusSideOffset);
        // At construction mOpenStatus still holds its default value, so this reflects that
        // default; CheckOpenStatusButtons keeps the toggles in step later.
        mOpenStatusOpen.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.Open);
        mOpenStatusOpen.JustifyText(FNode.Sides.Left, FNode.Sides.Right);

        mOpenStatusRequest = new FUIToggleButton("OpenStatusRequest");
        mOpenStatusRequest.SetForeground("ButtonOn.png");
        mOpenStatusRequest.SetForegroundUnchecked("ButtonOff.png");
        mOpenStatusRequest.AddHandleRelease(HandleOpenStatusRequest);
        locString = FLoc.GetString("Guild.OpenStatus.Request");
        displayString = String.IsNullOrEmpty(locString) ? "Guild.OpenStatus.Request" : locString;
        mOpenStatusRequest.SetText(displayString, "DefaultStyleLightStroke", statusHeight, 300f, true, statusSideOffset);
        mOpenStatusRequest.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.AcceptingApplications);
        mOpenStatusRequest.JustifyText(FNode.Sides.Left, FNode.Sides.Right);

        

        // Set up tabbing behavior.
        mTabNodes.Add(mGuildNameEntry);
        mTabNodes.Add(mGuildTagEntry);
        mTabNodes.Add(mCreateButton);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        Vector2 buttonSize = new Vector2(224f, 96f);
        Vector2 titleSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
        Vector2 labelSize = new Vector2(124f, 84f);

        // With the default mSize the dialog is an 800x768 box centred on the page, and every other
        // element is docked relative to it or its children.
        mDialog.DockInside(this, InnerDock.Center, mSize);
        mBackground.DockInside(mDialog, InnerDock.TopLeft, mSize);
        // Centred on the dialog but screen-sized, so it extends past the dialog on every side.
        mBackgroundCollider.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);
        mCollider.DockInside(mDialog, InnerDock.TopLeft, mSize);
        mTitleBar.Layout(titleSize);
        mTitleBar.DockInside(mDialog, InnerDock.TopLeft, titleSize, 0f, -mTitleBar.ExteriorMargin);

        // Apply button.
        mCreateButton.DockInside(mBackground, InnerDock.Bottom, buttonSize, 0f, 32f);

        // Name text entry.
        mGuildNameLabel.DockOutside(mTitleBar, OuterDock.Bottom, labelSize, 190f, -48f);
        mGuildNameTextBackground.DockOutside(mGuildNameLabel, OuterDock.Right, new Vector2(500f, 96f), 24f, 0f);
        mGuildNameEntry.DockInside(mGuildNameTextBackground, InnerDock.Center, new Vector2(480f, 96f), 0f, 0f);

        // Tag text entry.
        mGuildTagLabel.DockOutside(mGuildNameLabel, OuterDock.BottomLeft, labelSize, 0f, -32f);
        mGuildTagTextBackground.DockOutside(mGuildTagLabel, OuterDock.Right, new Vector2(500f, 96f), 24f, 0f);
        mGuildTagEntry.DockInside(mGuildTagTextBackground, InnerDock.Center, new Vector2(480f, 96f), 0f, 0f);

        // Open Status setting.
        mOpenStatusStack.DockCustom(mBackground, HorizSide.Left, 32f, mBackground, HorizSide.Right, -32f, mGuildTagEntry, VertSide.Bottom, -32f, mCreateButton, VertSide.Top, 32f);
        // Clearing first makes each LayoutPage call restack the same two toggles from scratch
        // instead of adding to earlier entries.
        mOpenStatusStack.ClearStack();

        Vector2 openStatusBoxSize = new Vector2(64f, 64f);
        mOpenStatusStack.StackChild(mOpenStatusOpen, openStatusBoxSize, new Vector2(128f, 0f));
        mOpenStatusStack.StackChild(mOpenStatusRequest, openStatusBoxSize, new Vector2(128f, 0f));
    }

    /// <summary>
    /// The page is reset in a set order: layout, transition, cancel enabled, fields cleared, name
    /// focused, flags cleared, response handlers added, button colour refreshed.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Update the layout because this page is coming on-stage.
        LayoutPage();

        // Do a transition-in.
        TransitionIn(mDialog);
        SetCanCancel(true);

        // mFocusNode is cleared before SetFocus so a node left focused from an earlier showing
        // does not cause a server check of its text.
        mFocusNode = null;
        if (mGuildNameEntry != null)
        {
            mGuildNameEntry.SetText(String.Empty);
            SetFocus(mGuildNameEntry);
        }
        if (mGuildTagEntry != null)
        {
            mGuildTagEntry.SetText(String.Empty);
        }

        // Not initially valid.
        mGuildNameValid = false;
        mGuildTagValid = false;

        // Add events we need.
        FApp.GuildManager.AddOnResponseCreateGuild(GuildCreateEvent);
        FApp.GuildManager.AddOnResponseCheckGuildName(GuildNameCheckEvent);
        FApp.GuildManager.AddOnResponseCheckGuildTag(GuildTagCheckEvent);

        UpdateCreateButton();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Only Futile's registration is removed here; mFocusNode itself is reset on the next
        // HandleAddedToStage.
        Futile.Instance.RemoveFocusNode(mFocusNode);

        // Remove events we added.
        FApp.GuildManager.RemoveOnResponseCreateGuild(GuildCreateEvent);
        FApp.GuildManager.RemoveOnResponseCheckGuildName(GuildNameCheckEvent);
        FApp.GuildManager.RemoveOnResponseCheckGuildTag(GuildTagCheckEvent);
    }

    public bool IsTextEntryOn()
    {
        // Reports that text entry is active whenever the page is on stage, whatever is focused.
        return this.OnStage;
    }

    public void SetCanCancel(bool v)
    {
        mCanCancel = v;
        mTitleBar.ShowCloseButton(v);
    }

    /// <summary>
    /// The grey colour is only visual, so pressing the button always reaches CreateGuild, which
    /// performs its own validation.
    /// </summary>
    protected void HandleButtonCreate(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        CreateGuild();
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        // Fields and flags are left as they are here; HandleAddedToStage clears them when the page
        // is shown again.
        TransitionOut(mDialog);
    }

    public void HandleBackgroundCollider(FUICollider collider, FTouch touch)
    {
        CloseDialog();
    }

    protected void SetInitialFocus()
    {
        if (mGuildNameEntry != null)
        {
            SetFocus(mGuildNameEntry);
        }
    }

    /// <summary>
    /// When focus moves from a text entry to a different node, the entry's text is sent for a
    /// server check. For example, tabbing from name to tag sends a name check. Refocusing the same
    /// node sends nothing and only re-registers it.
    /// </summary>
    protected void SetFocus(FNode node)
    {
        if (mFocusNode != null)
        {
            if (mFocusNode != node)
            {
                if (mFocusNode == mGuildNameEntry)
                {
                    FApp.GuildManager.SendGuildCheckName(mGuildNameEntry.Text);
                }
                else if (mFocusNode == mGuildTagEntry)
                {
                    FApp.GuildManager.SendGuildCheckTag(mGuildTagEntry.Text);
                }
            }
            Futile.Instance.RemoveFocusNode(mFocusNode);
        }
        mFocusNode = node;
        if (mFocusNode != null)
        {
            Futile.Instance.AddFocusNode(mFocusNode);
        }
    }

    /// <summary>
    /// Linear search by reference; returns -1 for null or for any node not in mTabNodes.
    /// </summary>
    protected int GetTabIndex(FNode node)
    {
        for (int i = 0, icount = mTabNodes.Count; i < icount; i++)
        {
            if (mTabNodes[i] == node)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Focus requests from nodes outside mTabNodes are ignored.
    /// </summary>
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

    /// <summary>
    /// Returns true when a key is consumed. Tab with no tab-list focus goes to the name entry.
    /// Otherwise it walks forward, wrapping: from the tag (index 1) it tries the create button (2),
    /// and if that cannot take focus, (2+1+3)%3 = 0, the name entry. If no other node can take
    /// focus, the walk stops back at the start and falls through to the other key checks.
    /// </summary>
    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            int initialTabIndex = GetTabIndex(mFocusNode);
            if (initialTabIndex < 0)
            {
                SetInitialFocus();
                return true;
            }
            int dir = 1;
            int tabCursor = initialTabIndex + dir;
            while (tabCursor != initialTabIndex)
            {
                // The range checks catch the first step only, when initialTabIndex+1 equals the
                // count; later steps wrap with the modulo below.
                if (tabCursor >= mTabNodes.Count)
                {
                    tabCursor = 0;
                }
                else if (tabCursor < 0)
                {
                    tabCursor = mTabNodes.Count - 1;
                }
                if (mTabNodes[tabCursor].CanGainFocus())
                {
                    SetFocus(mTabNodes[tabCursor]);
                    return true;
                }
                tabCursor = (tabCursor + dir + mTabNodes.Count) % mTabNodes.Count;
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!mCanCancel)
            {
                return true;
            }
            // The first Escape clears a non-empty focused entry, and a second Escape on the
            // now-empty entry closes the dialog.
            if (mFocusNode is FTextEntry)
            {
                FTextEntry entry = mFocusNode as FTextEntry;
                if (!String.IsNullOrEmpty(entry.Text))
                {
                    FApp.SoundManager.PlaySoundSet("UIButton");
                    entry.SetText(String.Empty);
                }
                else
                {
                    CloseDialog();
                }
            }
            else
            {
                CloseDialog();
            }
            return true;
        }
        // Return moves name to tag to create button, sending a check for the field being left, and
        // on the create button runs CreateGuild. It is consumed even when nothing is focused.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            if (mFocusNode == mGuildNameEntry)
            {
                FApp.GuildManager.SendGuildCheckName(mGuildNameEntry.Text);
                SetFocus(mGuildTagEntry);
            }
            else if (mFocusNode == mGuildTagEntry)
            {
                FApp.GuildManager.SendGuildCheckTag(mGuildTagEntry.Text);
                SetFocus(mCreateButton);
            }
            else if (mFocusNode == mCreateButton)
            {
                CreateGuild();
            }
            return true;
        }
        return false;
    }

    // Event handling methods.
    protected void UpdateCreateButton()
    {
        if (mCreateButton == null)
        {
            return;
        }
        if (mGuildNameEntry == null || mGuildTagEntry == null)
        {
            mCreateButton.Color = Color.grey;
        }
        else if (String.IsNullOrEmpty(mGuildNameEntry.Text) || String.IsNullOrEmpty(mGuildTagEntry.Text))
        {
            mCreateButton.Color = Color.grey;
        }
        else if (!mGuildNameValid || !mGuildTagValid)
        {
            mCreateButton.Color = Color.grey;
        }
        else if (mGuildTagEntry.Text.Length != cMaxTagLength)
        {
            mCreateButton.Color = Color.grey;
        }
        else
        {
            mCreateButton.Color = Color.white;
        }
    }

    /// <summary>
    /// Stops at the first problem and shows its error: empty name, invalid name, empty tag, invalid
    /// tag. It returns true only after the create message has been sent, the social page has been
    /// told to delay its guild request, and the dialog has started closing.
    /// </summary>
    protected bool CreateGuild()
    {
        if ((mGuildNameEntry == null) || (mGuildTagEntry == null))
        {
            return false;
        }

        if (String.IsNullOrEmpty(mGuildNameEntry.Text))
        {
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Create.EmptyName"), true, 2f);
            return false;
        }

        if (!mGuildNameValid)
        {
            if (!String.IsNullOrEmpty(mLastGuildNameValidationError))
            {
                FApp.HUD.PageGenericError.TurnOnError(mLastGuildNameValidationError, true, 2f);
            }
            else
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Create.GuildName_GenericError"), true, 2f);
            }
            return false;
        }

        if (String.IsNullOrEmpty(mGuildTagEntry.Text))
        {
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Create.EmptyTag"), true, 2f);
            return false;
        }

        if (!mGuildTagValid)
        {
            if (!String.IsNullOrEmpty(mLastGuildTagValidationError))
            {
                FApp.HUD.PageGenericError.TurnOnError(mLastGuildTagValidationError, true, 2f);
            }
            else
            {
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Create.GuildTag_GenericError"), true, 2f);
            }
            return false;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.GuildManager.SendGuildCreateMessage(mGuildNameEntry.Text, mGuildTagEntry.Text, mOpenStatus);
        FApp.HUD.PageSocial.DelayAskForGuild();
        CloseDialog();
        return true;
    }

    /// <summary>
    /// Toggles may change their own checked state on release, so both are reassigned from
    /// mOpenStatus; pressing the already-selected toggle leaves it checked.
    /// </summary>
    protected void HandleOpenStatusOpen(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mOpenStatus = NetworkProtocols.eGuildOpenStatus.Open;
        CheckOpenStatusButtons();
    }

    protected void HandleOpenStatusRequest(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mOpenStatus = NetworkProtocols.eGuildOpenStatus.AcceptingApplications;
        CheckOpenStatusButtons();
    }

    /// <summary>
    /// Shows a not-ready message and resyncs the toggles without changing mOpenStatus.
    /// </summary>
    protected void HandleOpenStatusInviteOnly(FUIButton button, FTouch touch)
    {
        FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Create.InvitationOnly.NotReadyYet"), true, 2f);
        CheckOpenStatusButtons();
    }

    protected void CheckOpenStatusButtons()
    {
        mOpenStatusOpen.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.Open);
        mOpenStatusRequest.Checked = (mOpenStatus == NetworkProtocols.eGuildOpenStatus.AcceptingApplications);
    }


    public void GuildCreateEvent(NetworkProtocols.eGuildOperationStatus status)
    {
        if (status == NetworkProtocols.eGuildOperationStatus.Success)
        {
        }
    }

    /// <summary>
    /// Any edit marks the name unchecked until a new successful response arrives.
    /// </summary>
    public void NameChangedEvent()
    {
        mGuildNameValid = false;
        UpdateCreateButton();
    }

    public void TagChangedEvent()
    {
        mGuildTagValid = false;
        UpdateCreateButton();
    }

    /// <summary>
    /// Validity is cleared before sending, so the button stays grey until GuildNameCheckEvent
    /// reports the result.
    /// </summary>
    public void NameCheckEvent()
    {
        mGuildNameValid = false;
        FApp.GuildManager.SendGuildCheckName(mGuildNameEntry.Text);
        UpdateCreateButton();
    }

    public void TagCheckEvent()
    {
        mGuildTagValid = false;
        FApp.GuildManager.SendGuildCheckTag(mGuildTagEntry.Text);
        UpdateCreateButton();
    }

    /// <summary>
    /// Nodes are compared by reference; text from the app keyboard is copied into the matching
    /// entry and then checked.
    /// </summary>
    public void AppKeyboardFinished(FNode node, String text)
    {
        if (node == mGuildNameEntry)
        {
            mGuildNameEntry.SetText(text);
            NameCheckEvent();
        }
        else if (node == mGuildTagEntry)
        {
            mGuildTagEntry.SetText(text);
            TagCheckEvent();
        }
    }

    /// <summary>
    /// On failure the message key is "Guild.Create." followed by the status name, formatted with
    /// the entry's current text. The message is shown immediately and also kept for CreateGuild.
    /// </summary>
    public void GuildNameCheckEvent(NetworkProtocols.eGuildOperationStatus status)
    {
        if (status == NetworkProtocols.eGuildOperationStatus.Success)
        {
            mLastGuildNameValidationError = String.Empty;
            mGuildNameValid = true;
        }
        else
        {
            mGuildNameValid = false;
            mLastGuildNameValidationError = FLoc.Format("Guild.Create." + status.ToString(), mGuildNameEntry.Text);
            FApp.HUD.PageGenericError.TurnOnError(mLastGuildNameValidationError, true, 2f);
        }
        UpdateCreateButton();
    }

    /// <summary>
    /// Mirrors GuildNameCheckEvent for the tag, keeping its own flag and error text.
    /// </summary>
    public void GuildTagCheckEvent(NetworkProtocols.eGuildOperationStatus status)
    {
        if (status == NetworkProtocols.eGuildOperationStatus.Success)
        {
            mLastGuildTagValidationError = String.Empty;
            mGuildTagValid = true;
        }
        else
        {
            mGuildTagValid = false;
            mLastGuildTagValidationError = FLoc.Format("Guild.Create." + status.ToString(), mGuildTagEntry.Text);
            FApp.HUD.PageGenericError.TurnOnError(mLastGuildTagValidationError, true, 2f);
        }
        UpdateCreateButton();
    }
}
