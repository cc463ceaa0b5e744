/*
 * A modal form for reporting a player, with a name entry, a button that opens the reason picker,
 * and a submit button. While on stage it listens for chat report responses; being added resets the
 * reason to None and lays out the form, and being removed clears focus and unsubscribes.
 * HandleUpdate enables Submit only when a name is entered and a reason other than None is chosen.
 * Tab cycles focus through mTabNodes, and Return steps from name to reason to submit. A submission
 * sends the channel id, name and reason to the chat manager; a Success response closes the dialog
 * and any other status opens an error dialog keyed by that status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NetworkProtocols;

public class FPageReportUser : FUIPage {
    protected static readonly Vector2 cDialogSize = new Vector2(1000f, 650f);
    protected static readonly Vector2 cScrollViewSize = new Vector2(900f, 650f);
    protected static readonly Vector2 cScrollViewOffset = new Vector2(0f, 25f);
    
    public static readonly float cMargin = 24;
    public static readonly float cNameNodeHeight = 72.0f;
    public static readonly float cSubmitButtonHeight = 96;
    /// <summary>
    /// Passed to the name text entry's constructor.
    /// </summary>
    public const int MAX_NAME_LENGTH = 30;
    
    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FUITitleBar mTitleBar;
    
    protected FNode mNameNode;
    protected FLabel mNameLabel;
    protected FSlicedSprite mNameTextBackground;
    protected FTextEntry mNameTextEntry;

    protected FUIButton mReasonChangeButton;
    protected FUIButton mSubmitButton;

    protected FLabel mWarningLabel;

    /// <summary>
    /// Set by SetChannelID and sent with every report; it stays 0 if never set.
    /// </summary>
    protected ulong mChannelID;
    
    /// <summary>
    /// Current keyboard focus target that Tab and Return read. SetFocus keeps Futile's focus set in
    /// step with it.
    /// </summary>
    protected FNode mFocusNode;
    protected FNodeStack mContents;

    protected eChatReportReason mReportReason;

    /// <summary>
    /// Its order sets the Tab cycle, and HandleChildWantFocus accepts only nodes in this list.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();
    
    public FPageReportUser(string n)
        : base(n) {     
        Modal = true;
        SepiaUnder = true;
        
        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite("DialogBackground004.png");
        mBackground.SetParent(mDialog);
        mBackground.ExpandToFill(mDialog);
        
        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString(Name + ".TitleBar"));
        mTitleBar.ShowTitle(true, true);
        mTitleBar.SetCloseButton(() => CloseDialog());
        mTitleBar.SetQuestionButton(() => HandleQuestionButton());
        mTitleBar.SetParent(mDialog);

        // Created horizontal, but LayoutPage switches it to vertical on every layout.
        mContents = new FNodeStack(Name + ".Contents", FNodeStack.Modes.Horizontal, cMargin);
        mContents.SetParent(mDialog);

        // Name
        mNameNode = new FNode(Name + ".NameNode");
        // The label starts with the key as its text; the localized string replaces it below.
        mNameLabel = new FLabel("DefaultStyleLight", Name + ".NameNode.NameLabel", 36f);
        mNameLabel.SetParent(mNameNode);
        mNameLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
        mNameLabel.Text = FLoc.GetString(Name + ".NameNode.NameLabel");
        mNameLabel.Color = FUI.Colors.UITitle;
        mNameTextBackground = new FSlicedSprite(Name + ".NameNode.NameTextBackground", "BlackSquare.png");
        mNameTextBackground.SetParent(mNameNode);
        mNameTextEntry = new FTextEntry(Name + ".NameNode.TextEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Bottom, MAX_NAME_LENGTH, false);
        mNameTextEntry.SetParent(mNameNode);
        mNameTextEntry.AddHandleWantFocus(HandleChildWantFocus);
        mNameTextEntry.SetKeyboardAutocorrect(false);

        // The key matches what RefreshReportReasonLabel builds for None, so the initial text and
        // the reset text agree.
        mReasonChangeButton = FUI.Buttons.AllocateStandardButton2("PageReportUser.ReportReason.None", HandleReasonChangeButton);

        // Button to submit the report
        mSubmitButton = FUI.Buttons.AllocateStandardButton2(Name + ".SubmitReportButton", HandleSubmitButton);
        mSubmitButton.SetBackground("SpindleButtonGreen.png");
        // Starts disabled; HandleUpdate re-evaluates this every frame.
        mSubmitButton.Enable(false);

        TransitionStyle = TransitionStyles.Fade;

        mTabNodes.Add(mNameTextEntry);
        mTabNodes.Add(mReasonChangeButton);
        mTabNodes.Add(mSubmitButton);
    }
    
    public override void LayoutPage() {
        base.LayoutPage();
        
        //background
        mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        
        mDialog.DockInside(this, InnerDock.Center, cDialogSize);
        Vector2 titleBarSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);
        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

        // With a 24 margin this gives 1000 - 96 = 904 wide and 650 - 24 - 96 - titleBarHeight
        // high.
        Vector2 contentSize = new Vector2(cDialogSize.x - cMargin * 4, cDialogSize.y - cMargin - titleBarSize.y - cMargin * 4);
        mContents.DockInside(mDialog, InnerDock.Bottom, contentSize, new Vector2(0, cMargin));
        mContents.ClearStack(false);
        mContents.BetweenItemDefaultMargin = cMargin;
        mContents.SetMode(FNodeStack.Modes.Vertical);


        // Name
        Vector2 nameNodeSize = new Vector2(contentSize.x, cNameNodeHeight);
        mContents.StackChild(mNameNode, nameNodeSize);

        // The label takes 30% of the row, 904 × 0.3 = 271.2, and the text area gets the remaining
        // 632.8.
        Vector2 nameLabelSize = new Vector2(nameNodeSize.x * 0.3f, nameNodeSize.y);
        mNameLabel.DockInside(mNameNode, InnerDock.Left, nameLabelSize, Vector2.zero);
        Vector2 nameTextSize = new Vector2(nameNodeSize.x - nameLabelSize.x, nameNodeSize.y);
        mNameTextBackground.DockInside(mNameNode, InnerDock.Right, nameTextSize, Vector2.zero);
        
        if(FApp.IsOnPC())
        {
            // On PC the entry is shortened by the row height plus 8 and shifted left by the same
            // amount. With a 72 row height that is 632.8 - 80 = 552.8 wide, leaving the right end
            // of the background free.
            mNameTextEntry.DockInside(mNameNode, InnerDock.Right, nameTextSize.x - nameTextSize.y - 8, nameTextSize.y, -nameTextSize.y - 8, 0.0f);
        }
        else
        {
            mNameTextEntry.DockInside(mNameNode, InnerDock.Right, nameTextSize, Vector2.zero);
        }

        // Report Reason
        mContents.StackChild(mReasonChangeButton, new Vector2(360, 96));
        // Submit
        mContents.StackChild(mSubmitButton, new Vector2(360, 96));
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        FApp.ChatManager.AddChatReportResponseEvent(HandleReportResponse);

        // The reason resets each time the page is shown, but the name text is left as it was.
        mReportReason = eChatReportReason.None;
        RefreshReportReasonLabel();

        if (mNameTextEntry != null) {
            // Assigned directly rather than through SetFocus, so Tab and Return treat the name
            // entry as current from the start.
            mFocusNode = mNameTextEntry;
        }

        LayoutPage();
        
        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        SetFocus(null);
        FApp.ChatManager.RemoveChatReportResponseEvent(HandleReportResponse);
    }

    private void RefreshReportReasonLabel() {
        // Builds the key from the enum name, e.g. "PageReportUser.ReportReason.None". This is the
        // same form as the row titles in FReportReasonEntry.
        mReasonChangeButton.SetText(FLoc.GetString(string.Format("PageReportUser.ReportReason.{0}", mReportReason)));
    }

    protected void HandleButtonResetTextEntry(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        if(mNameTextEntry != null && !string.IsNullOrEmpty(mNameTextEntry.Text))
        {
            mNameTextEntry.SetText(string.Empty);
        }
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");
        TransitionOut(mDialog);
    }

    public override bool HandleInput() {
        
        if (Input.GetKeyDown(KeyCode.Escape)) 
        {
            CloseDialog();
            return true;
        }
        
        if (Input.GetKeyDown( KeyCode.Tab )) {
            // A focus node outside mTabNodes, including null, gives -1 and resets focus to the
            // name entry.
            int currentNodeIndex = GetTabIndex(mFocusNode);
            
            if( currentNodeIndex < 0) {
                SetInitialFocus();
                return true;
            }
            
            int dir = 1;
            int nextNodeIndex = currentNodeIndex + dir;
            // Walks forward with wraparound to the first node that can take focus. For example,
            // from submit (index 2) it tries index 0. If no other node qualifies, the walk returns
            // to the start and falls through without consuming Tab.
            while( nextNodeIndex != currentNodeIndex ) {
                if( nextNodeIndex >= mTabNodes.Count ) {
                    nextNodeIndex = 0;
                } else if( nextNodeIndex < 0 ) {
                    nextNodeIndex = mTabNodes.Count - 1;
                }

                if( mTabNodes[nextNodeIndex].CanGainFocus() ) {
                    SetFocus( mTabNodes[nextNodeIndex] );
                    return true;
                }

                // Adding Count before the modulo keeps the index in range for either direction;
                // dir is always 1 here.
                nextNodeIndex = (nextNodeIndex + dir + mTabNodes.Count) % mTabNodes.Count;
            }
        }

        if( Input.GetKeyDown( KeyCode.Return ) ) {
            // An empty name does not advance. From the reason button, focus moves to submit as
            // soon as the picker opens, before a reason is chosen. From submit, a report is sent
            // only while the button is enabled.
            if (mFocusNode == mNameTextEntry) {
                if( !string.IsNullOrEmpty(mNameTextEntry.Text) ) {
                    SetFocus(mReasonChangeButton);
                }
            } else if (mFocusNode == mReasonChangeButton) {
                ShowPageReportReason();
                SetFocus(mSubmitButton);
            } else if(mFocusNode == mSubmitButton) {
                if(mSubmitButton.Enabled) {
                    FApp.ChatManager.SendChatReport(mChannelID, mNameTextEntry.Text, mReportReason);
                }
            }  
        }

        return false;
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();
        
        // The check runs every frame, so a name set by SetReportPlayerName or a reason from the
        // picker enables Submit on the next update.
        if (mSubmitButton != null && mNameTextEntry != null) {
            bool hasName = !String.IsNullOrEmpty(mNameTextEntry.Text);
            bool hasReason = mReportReason != eChatReportReason.None;

            mSubmitButton.Enable(hasName && hasReason);
        }
    }

    public void HandleChildWantFocus(FNode childNode) {
        if (childNode == null) {
            return;
        }
        
        // Focus requests from nodes outside the tab list are ignored.
        if (!mTabNodes.Contains(childNode)) {
            return;
        }
        
        SetFocus(childNode);
    }

    protected void SetInitialFocus() {
        if (mNameTextEntry != null) {
            SetFocus(mNameTextEntry);
        }
    }

    /// <summary>
    /// The old node is removed from Futile's focus set before the new one is added. Passing null,
    /// as HandleRemovedFromStage does, leaves nothing focused.
    /// </summary>
    protected void SetFocus( FNode node ) {
        if (mFocusNode != null) {
            Futile.Instance.RemoveFocusNode(mFocusNode);
        }

        mFocusNode = node;
        
        if (mFocusNode != null) {
            Futile.Instance.AddFocusNode(mFocusNode);
        }
    }

    /// <summary>
    /// Compares by reference and returns -1 when the node is absent or null.
    /// </summary>
    protected int GetTabIndex( FNode node ) {
        for( int i = 0; i < mTabNodes.Count; i++ ) {
            if( mTabNodes[i] == node ) {
                return i;
            }
        }
        return -1;
    }

    private void HandleReasonChangeButton(FUIButton button, FTouch touch) {
        ShowPageReportReason();
    }

    protected void ShowPageReportReason() {
        // The handler is set before the push, because FPageReportReason reads it when it fills its
        // rows on being added to the stage.
        FApp.HUD.PageReportReason.SetReportReasonHandler((eChatReportReason reason) => { HandleReportReasonChanged(reason); });

        FApp.HUD.PushPage(FApp.HUD.PageReportReason);
    }

    private void HandleReportReasonChanged(eChatReportReason inReason) {
        mReportReason = inReason;
        RefreshReportReasonLabel();
    }

    private void HandleSubmitButton(FUIButton button, FTouch touch) {
        // Sends the same three values as the Return path on the submit button.
        FApp.ChatManager.SendChatReport(mChannelID, mNameTextEntry.Text, mReportReason);
    }

    private void HandleReportResponse(eChatReportStatus status)
    {
        if (status == eChatReportStatus.Success)
        {
            CloseDialog();
        }
        else
        {
            // The detail key combines the page name and the status name,
            // "<Name>.ReportError.<status>", so each failure status can have its own text.
            FApp.HUD.OpenOkDialog(FLoc.GetString(Name + ".ReportError.Title"), 
                FLoc.GetString(string.Format("{0}.ReportError.{1}", Name, status.ToString())),
                null, 
                null, 
                null,
                FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
        } 
    }

    private void HandleQuestionButton()
    {
        FApp.HUD.OpenOkDialog(FLoc.GetString(Name + ".Question.Title"), 
            FLoc.GetString(Name + ".Question.Details"),
            null, 
            null, 
            null,
            FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
    }

    public void SetReportPlayerName(string name) {
        // Only the text is set; Submit enables on the next update once a reason is also chosen.
        mNameTextEntry.SetText(name);
    }

    public void SetChannelID(ulong inID) {
        mChannelID = inID;
    }
}
