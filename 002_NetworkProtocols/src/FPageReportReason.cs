/*
 * Lists every chat report reason except None as tappable rows in a scrolling list inside a modal
 * dialog. HandleAddedToStage rebuilds the rows with FillEntries, then lays them out and animates
 * the dialog in. Each row gets two callbacks: one closes this dialog, the other passes the chosen
 * reason to the handler last given to SetReportReasonHandler. That handler is read only while
 * filling, so it must be set before the page is added to the stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NetworkProtocols;

public class FPageReportReason : FUIPage {
    public static readonly Vector2 cDialogSize = new Vector2(800f, 800f);
    /// <summary>
    /// The height is the dialog height minus the title bar, its exterior margin and 32. The 32
    /// matches the bottom offset used when docking the list in LayoutPage.
    /// </summary>
    public static readonly Vector2 cScrollViewSize = new Vector2(686f,
                                                                 cDialogSize.y - FUITitleBar.cDefaultHeight - FUITitleBar.cDefaultExteriorMargin - 32f);
    public static readonly Vector2 cScrollBarSize = new Vector2(32f, cScrollViewSize.y);
    /// <summary>
    /// The width leaves room for twice the scroll bar: 686 - 2 × 32 = 622. FReportReasonEntry also
    /// uses this width for its ItemSize.
    /// </summary>
    public static readonly Vector2 cListEntrySize = new Vector2(cScrollViewSize.x - cScrollBarSize.x * 2f, 150f);

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUITitleBar mTitleBar;
    protected FUIScrollListGrid mReasonList;

    /// <summary>
    /// Attached to each row as it is built. If it is still null, Delegate.Combine leaves the row's
    /// pick event null and no reason is delivered.
    /// </summary>
    protected Action<eChatReportReason> mReportReasonClicked = null;

    protected List<FReportReasonEntry> mListEntries = new List<FReportReasonEntry>();

    public FPageReportReason(string name)
        : base(name) {
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogOutEaseType = GoEaseType.BackIn;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;
        TransitionStyle = TransitionStyles.Fade;
        Modal = true;
        SepiaUnder = true;

        //background
        mBackground = new FUICollider(Name + ".Collider", false);
        mBackground.SetParent(this);

        //dialog
        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        //dialog bg
        mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
        mDialogBackground.SetParent(mDialog);
        //titlebar
        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString(Name + ".Title"));
        mTitleBar.SetCloseButton(() => CloseDialog());
        mTitleBar.SetParent(mDialog);

        mReasonList = new FUIScrollListGrid(Name + ".FactionList", FUIScrollListGrid.Orientations.Vertical, true);
        mReasonList.UpdateSizes(cScrollViewSize, cListEntrySize, cScrollBarSize);
        mReasonList.ItemMargin = new Vector2(0f, 8f);
        mReasonList.SetParent(mDialog);
        mReasonList.ClipToExtents = true;
    }

    public override void LayoutPage() {
        base.LayoutPage();

        Vector2 titleBarSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);

        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
        mDialog.DockInside(this, InnerDock.Center, cDialogSize);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, cDialogSize);
        

        mTitleBar.Layout(titleBarSize);
        mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0, -mTitleBar.ExteriorMargin);

        mReasonList.DockInside(mDialog, InnerDock.Bottom, cScrollViewSize, 0, 32f);

        // Recomputes each row's height from its text before the list lays out its contents. Items
        // that are not FReportReasonEntry are skipped by the as cast.
        for (int i = 0; i < mReasonList.NumberItems; i++) {
            FReportReasonEntry entry = mReasonList.GetItem(i) as FReportReasonEntry;
            if (entry != null) {
                entry.RefreshItemSize();
                entry.DisableRenderLayerSharingRecursive(true);
            }
        }

        mReasonList.LayoutListContents(true, false);

        MarkDirtyRecursive();

        // Scrolling to the top comes after the layout, so the list opens at the first reason.
        mReasonList.ScrollToTop();
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        // Rows are built before LayoutPage, so the layout sizes the fresh set.
        FillEntries();

        LayoutPage();
        TransitionIn(mDialog);
    }

    protected void FillEntries() {
        // Both the list and the backing collection are cleared first, so reopening the page does
        // not duplicate rows.
        mReasonList.RemoveItems(false);
        mListEntries.Clear();

        // Enum.GetValues yields values in ascending numeric order, so rows appear in that order.
        foreach (eChatReportReason reason in Enum.GetValues(typeof(eChatReportReason))) {
            if (reason == eChatReportReason.None) {
                continue;
            }

            mListEntries.Add(new FReportReasonEntry(reason));
        }

        foreach (FReportReasonEntry entry in mListEntries) {
            // A row fires its click callback before its pick callback, so the dialog begins
            // closing before the handler receives the reason.
            entry.AddClickEvent(() => { CloseDialog(); });

            entry.AddPickEvent(mReportReasonClicked);

            entry.RefreshItemSize();
            mReasonList.AddItem(entry);
        }

        mReasonList.LayoutListContents(true, false);
        mReasonList.ScrollToTop();
    }

    protected void CloseDialog() {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        TransitionOut(mDialog);
    }

    public override bool HandleInput() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            CloseDialog();
            return true;
        }
        return false;
    }

	/// <summary>
	/// Only affects rows built by a later FillEntries; rows already on screen keep the handler they
	/// were given.
	/// </summary>
	public void SetReportReasonHandler(Action<eChatReportReason> handler)
	{
        mReportReasonClicked = handler;
    }
}
