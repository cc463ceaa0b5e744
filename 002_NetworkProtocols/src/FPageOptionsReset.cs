/*
 * Lists the server's frozen states in a modal dialog and lets the user reset to one or create a
 * new one with a comment. LayoutPage sizes the list and then calls FetchFrozenStates, which sends
 * ListFrozenStates only when mNeedToFill is set. The reply handler rebuilds the list with a
 * synthetic "Reset to start" row first and the server's entries after it. mNeedToFill and
 * mFetching together decide whether showing the page sends a new request. The create button sends
 * CreateFrozenState, and a successful reply triggers a refetch.
 */
using System;
using System.Collections.Generic;
using TangoMeta.Messages;
using TangoSim;
using UnityEngine;

public class FPageOptionsReset : FUIPage
{
    protected FUICollider  mBackground;
    protected FNode        mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUITitleBar  mTitleBar;
    protected FUIScrollListGrid mList;
    protected FUISpinner mSpinner;
    protected FUIButton mCreateButton;
    protected FLabel mCreateLabel;
    protected FTextEntry mCreateTextEntry;

    /// <summary>
    /// Set when the list must be refetched by the next FetchFrozenStates; cleared as soon as a
    /// request is sent.
    /// </summary>
    protected bool mNeedToFill = false;
    /// <summary>
    /// True from sending ListFrozenStates until its result arrives.
    /// </summary>
    protected bool mFetching = false;

    protected Vector2 mSize = Vector2.zero;
    protected Vector2 mHeaderSize = Vector2.zero;
    protected Vector2 mListSize = Vector2.zero;
    protected Vector2 mListEntrySize = Vector2.zero;

    protected bool mShowScrollbar = true;

    public FPageOptionsReset(string name) : base(name)
    {
        TransitionStyle = TransitionStyles.Fade;

        Modal = true;
        SepiaUnder = true;

        mBackground = new FUICollider("Reset", false);
        mBackground.SetParent(this);

        mDialog = new FNode("DialogOptionsReset");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite("DialogBackground004.png", -1f);
        mDialogBackground.ExpandToFill(mDialog);
        mDialogBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("Reset.Title"));
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(mDialog);

        mCreateButton = FUI.Buttons.AllocateStandardButton2("Reset.CreateFrozenState", HandleCreateButton);
        mCreateButton.SetParent(mDialog);

        mCreateLabel = new FLabel("DefaultStyle", "DefaultStyleLight", string.Empty, 48.0f);
        mCreateLabel.SetParent(mDialog);

        // The text entry is a child of the create label and is later centred inside it.
        mCreateTextEntry = new FTextEntry("CreateFrozenStateEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.CenterY, 200, false, true);
        mCreateTextEntry.SetParent(mCreateLabel);

        mList = new FUIScrollListGrid(Name + ".List", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
        mList.SetParent(this);
        mList.ClipToExtents = true;

        // Set here so that the first LayoutPage sends a request.
        mNeedToFill = true;
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        mSize = new Vector2(768.0f, 1024.0f);

        Vector2 headerSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);

        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        mDialog.DockInside(this, InnerDock.Center, mSize);

        mTitleBar.Layout(headerSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, headerSize, 0.0f, -mTitleBar.ExteriorMargin);

        Vector2 createButtonSize = new Vector2(300.0f, 96.0f);
        Vector2 createLabelSize = new Vector2(mSize.x - createButtonSize.x, createButtonSize.y);

        // The list width is 384 scaled by 768/424 and floored: 384 × 1.811 ≈ 695.5, which gives
        // 695. Its height is what remains below the title bar after the 96-high create row.
        float cardSizeRatio = mSize.x / 424.0f;
        mListSize = new Vector2((float)Math.Floor(384.0f * cardSizeRatio), mSize.y - createButtonSize.y - headerSize.y - mTitleBar.ExteriorMargin);

        Vector2 listScrollBarSize = new Vector2(32.0f, mListSize.y);
        // With the 32-wide scrollbar shown, each row is 695 - 32 = 663 wide and 112 high.
        float itemSizeX = mShowScrollbar ? mListSize.x - listScrollBarSize.x : mListSize.x;
        mListEntrySize = new Vector2(itemSizeX, 112.0f);

        // The create controls are shown only when the connection supports bot-net messages;
        // otherwise they are removed from the tree.
        if (FApp.MetaConnection.SupportsBotNetMessages)
        {
            mCreateButton.DockInside(mDialog, InnerDock.BottomRight, createButtonSize);
            mCreateLabel.DockInside(mDialog, InnerDock.BottomLeft, createLabelSize);
            mCreateTextEntry.DockInside(mCreateLabel, InnerDock.Center, createLabelSize);
        }
        else
        {
            mCreateButton.Unparent();
            mCreateLabel.Unparent();
            mCreateTextEntry.Unparent();
        }

        mList.UpdateSizes(mListSize, mListEntrySize, listScrollBarSize);

        // Rows are separated vertically by the row class's own margin, which is 4.
        mList.ItemMargin = new Vector2(0.0f, FFrozenStateListEntry.cMargin.y);

        mList.AddSignalDeselect(HandleEntryDeselect, mListEntrySize.x * 0.5f);

        mList.DockOutside(mTitleBar, OuterDock.Bottom, mListSize);
        mList.LayoutListContents(true, false);

        MarkDirtyRecursive();

        // Fetching last means the reply fills a list that already has its sizes; the call does
        // nothing unless mNeedToFill is set.
        FetchFrozenStates();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // While a request is outstanding, no second one is queued; the pending reply refills the
        // list.
        if (mFetching == false)
        {
            mNeedToFill = true;
        }

        LayoutPage();
        TransitionIn(mDialog);
    }

    void StartSpinner()
    {
        // Only one spinner exists at a time, so calling this again keeps the current one.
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
        MarkDirtyRecursive();
    }

    void StopSpinner()
    {
        if (mSpinner != null)
        {
            FNode.Cleanup(mSpinner);
            // Clearing the field lets the next StartSpinner build a new spinner.
            mSpinner = null;
        }
    }

    private void FetchFrozenStates()
    {
        if (mNeedToFill == false)
        {
            return;
        }

        // Without bot-net support, the handler is fed an empty result so the list still shows the
        // reset row. mNeedToFill stays set on this path, so each later layout rebuilds the list
        // the same way.
        if (!FApp.MetaConnection.SupportsBotNetMessages)
        {
            HandleListFrozenStatesResult(new TangoMeta.Messages.ListFrozenStatesResult());
            return;
        }

        mFetching = true;
        mNeedToFill = false;
        StartSpinner();

        var req = new TangoMeta.Messages.ListFrozenStates();
        // Removing before adding keeps exactly one subscription however often this runs, since
        // removing a handler that is not subscribed does nothing.
        FApp.MetaConnection.ListFrozenStatesResultEvent -= HandleListFrozenStatesResult;
        FApp.MetaConnection.ListFrozenStatesResultEvent += HandleListFrozenStatesResult;
        FApp.MetaConnection.SendMessageToServer(req);
    }

    private void HandleListFrozenStatesResult(TangoMeta.Messages.ListFrozenStatesResult frozenStatesResult)
    {
        mFetching = false;
        StopSpinner();
        // Unsubscribing here means a later ListFrozenStatesResult rebuilds the list only after a
        // new fetch.
        FApp.MetaConnection.ListFrozenStatesResultEvent -= HandleListFrozenStatesResult;

        mList.RemoveItems(true);

        List<TangoMeta.Messages.FrozenStateEntry> frozenStates = new List<TangoMeta.Messages.FrozenStateEntry>();

        // A null result or a null list is treated as empty, so the list then holds just the reset
        // row.
        if (frozenStatesResult != null && frozenStatesResult.FrozenStates != null)
        {
            frozenStates = frozenStatesResult.FrozenStates;
        }

        // The first row is a synthetic entry with a null ID, the current effective build number,
        // the current UTC time and zero sizes; pressing it passes that null ID to
        // FApp.DoResetData.
        FrozenStateEntry fakeResetEntry = new FrozenStateEntry();
        fakeResetEntry.ID = null;
        fakeResetEntry.Comment = "Reset to start";
        fakeResetEntry.ServerBuildNumber = FSim.EffectiveBuildNumber;
        fakeResetEntry.AccountBuildNumber = FSim.EffectiveBuildNumber;
        fakeResetEntry.CreatedOn = DateTime.UtcNow;
        fakeResetEntry.MetaBinaryLength = 0;
        fakeResetEntry.StatsJsonLength = 0;

        FFrozenStateListEntry frozenStateListEntry = new FFrozenStateListEntry(this, this, fakeResetEntry.ID, 0, fakeResetEntry);
        mList.AddItem(frozenStateListEntry);

        for (int i = 0; i < frozenStates.Count; ++i)
        {
            fakeResetEntry = frozenStates[i];
            // Server entries take the indexes after the synthetic row, e.g. three entries get 1, 2
            // and 3.
            frozenStateListEntry = new FFrozenStateListEntry(this, this, fakeResetEntry.ID, i + 1, fakeResetEntry);
            mList.AddItem(frozenStateListEntry);
        }

        mList.LayoutListContents(true, false);

        MarkDirtyRecursive();
    }

    private void HandleCreateButton(FUIButton arg1, FTouch arg2)
    {
        // An empty comment opens an explanation dialog instead of sending anything.
        if (!string.IsNullOrEmpty(mCreateTextEntry.Text))
        {
            FApp.MetaConnection.CreateFrozenStateResultEvent -= OnCreateFrozenStateResult;
            FApp.MetaConnection.CreateFrozenStateResultEvent += OnCreateFrozenStateResult;
            CreateFrozenState(mCreateTextEntry.Text);
            // The box is cleared right after sending, without waiting for the reply.
            mCreateTextEntry.SetText(string.Empty, false);
        }
        else
        {
            FApp.HUD.OpenOkDialog("Comment needed", "Please enter a comment in the awesome text box to the left of the create button",
                                  null, null, null,
                                  FUIPage.TransitionStyles.Fade,
                                  FPageOkDialog.AndroidBackButtonType.Button0);
        }
    }

    private void OnCreateFrozenStateResult(CreateFrozenStateResult result)
    {
        // Refetches only on success, and not when a refill is already pending.
        if (result.Success && !mNeedToFill)
        {
            mNeedToFill = true;
            FetchFrozenStates();
        }
    }

    private void CreateFrozenState(string comment)
    {
        var req = new CreateFrozenState();
        req.Comment = comment;
        FApp.MetaConnection.SendMessageToServer(req);
    }

    private void HandleEntryDeselect()
    {
    }

    /// <summary>
    /// Passed to the title bar as its close button handler.
    /// </summary>
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
    }
}
