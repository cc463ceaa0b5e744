/*
 * One tappable list row for a single chat report reason, showing a localized title above a
 * localized description on a sliced background, with a collider covering the row. Pressing scales
 * the container to 0.95, and release or cancel restores it. Release also plays a sound, calls the
 * click callback, then calls the pick callback with this row's reason. RefreshItemSize derives the
 * row height from the two labels' text heights, and Layout docks the children into that size.
 */
using System;
using UnityEngine;
using NetworkProtocols;

public class FReportReasonEntry : FUIScrollListItem {
    protected FNode mContainer;
    protected FUICollider mCollider;
    protected FLabel mReasonName;
    protected FLabel mReasonDesc;
    protected FSlicedSprite mDescBackground;

    protected eChatReportReason mReportReason;

    protected Action<eChatReportReason> mPickEvent;
    protected Action mClickEvent;

    public FReportReasonEntry(eChatReportReason reportReason) : base() {
        mReportReason = reportReason;

        mContainer = new FNode(Name + ".Container");
        mContainer.SetParent(this);
        mContainer.ExpandToFill(this);

        // The collider reports press, release and cancel, and those signals drive the scale
        // feedback and the callbacks.
        mCollider = new FUICollider(Name + ".Collider", false);

        mCollider.AddSignalPress(HandlePress);
        mCollider.AddSignalRelease(HandleRelease);
        mCollider.AddSignalCancel(HandleCancel);

        mCollider.SetParent(mContainer);
        
        mDescBackground = new FSlicedSprite(Name + ".DescBackground", "DialogBackground001.png");
        mDescBackground.SetParent(mContainer);

        mReasonName = new FLabel("DefaultStyle", string.Empty, 48f);
        mReasonName.Color = FColorNames.Get("UITitle");
        mReasonName.SetParent(mContainer);
        mReasonName.Wrap = true;
        mReasonName.ShrinkToFitContainer();
        // The key has the same form FPageReportUser uses for its reason button, so the picked
        // row's title matches the button text. The description key adds ".Details".
        mReasonName.Text = FLoc.GetString(string.Format("PageReportUser.ReportReason.{0}", reportReason));

        mReasonDesc = new FLabel("DefaultStyle", string.Empty, 36f);
        mReasonDesc.Color = FColorNames.Get("UIBody");
        mReasonDesc.SetParent(mContainer);
        mReasonDesc.Wrap = true;
        mReasonDesc.ShrinkToFitContainer();
        mReasonDesc.Text = FLoc.GetString(string.Format("PageReportUser.ReportReason.{0}.Details", reportReason));

        // Sized at construction, so the row has an ItemSize before FPageReportReason refreshes it.
        RefreshItemSize();
    }

    public void Layout(Vector2 size) {
        mContainer.DockInside(this, InnerDock.Center, size);
        mDescBackground.DockInside(mContainer, InnerDock.Center, size);
        mCollider.DockInside(mContainer, InnerDock.Center, size);
        // An empty title falls back to 32 here, while RefreshItemSize counts it as 0.
        float reasonNameHeight = 32f;
        if(!string.IsNullOrEmpty(mReasonName.Text)) {
            reasonNameHeight = mReasonName.TextHeight;
        }
        mReasonName.DockInside(mDescBackground, InnerDock.Top, size.x - 8f, reasonNameHeight, 0f, -4f);
        // The description sits directly under the title and takes the rest of the height, size.y
        // minus the title height.
        mReasonDesc.DockOutside(mReasonName, OuterDock.Bottom, size.x - 8f, size.y - reasonNameHeight);
        MarkDirtyRecursive();
    }

    protected void HandleRelease(FUICollider collider, FTouch touch) {
        mContainer.Scale = 1.0f;
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Click runs before pick; FPageReportReason uses click to close its dialog.
        if (mClickEvent != null) {
            mClickEvent();
        }

        if(mPickEvent != null) {
            mPickEvent(mReportReason);
        }
    }

    protected void HandleCancel(FUICollider collider, FTouch touch) {
      mContainer.Scale = 1.0f;
    }

    protected void HandlePress(FUICollider collider, FTouch touch) {
        mContainer.Scale = 0.95f;
    }

    public void AddClickEvent(Action a) {//for things other than pages
        // Removing before adding keeps an equal delegate from being attached twice.
        mClickEvent -= a;//we only want to be able to press once within the listener
        mClickEvent += a;
    }

    public void AddPickEvent(Action<eChatReportReason> a) {//for things other than pages
        mPickEvent -= a;//we only want to be able to press once within the listener
        mPickEvent += a;
    }

    public override void Layout() {
        Layout(ItemSize);
    }
    
    /// <summary>
    /// Passes the list's collider on to this row's own collider, and does nothing when that
    /// collider is missing.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider) {
        if (mCollider != null) {
            mCollider.SetParentContainerCollider(parentCollider);
        }
    }

    public void RefreshItemSize() {
        float reasonDescHeight = 0f;
        if(!string.IsNullOrEmpty(mReasonDesc.Text)) {
            reasonDescHeight = mReasonDesc.TextHeight;
        }
        float reasonNameHeight = 0f;
        if(!string.IsNullOrEmpty(mReasonName.Text)) {
            reasonNameHeight = mReasonName.TextHeight;
        }

        float itemHeight = 0f;
        itemHeight += reasonDescHeight;
        itemHeight += reasonNameHeight;
        // Height is the description plus the title plus 8. For example, text heights of 90 and 48
        // give 146, and the width is fixed at 622.
        itemHeight += 8;

        ItemSize = new Vector2(FPageReportReason.cListEntrySize.x, itemHeight);
    }
}
