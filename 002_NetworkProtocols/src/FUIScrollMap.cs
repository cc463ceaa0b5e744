/*
 * Abstract scrollable map with zoom fixed at 1. Its scroll node holds a left-to-right row of
 * background sprites and items placed at free positions. The first background sprite docks to the
 * scroll node's left edge, and each later one docks outside the right side of the one before it.
 * Items dock at a top-left offset inside the same scroll node and take this map's collider as
 * their container collider. Dragging the scroll node farther than DeselectDistance from where the
 * drag began raises the deselect event. Subclasses supply the one-argument ScrollToIndex, and list
 * layout and the scroll buttons do nothing here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FUIScrollMap : FUIScrollList
{
    /// <summary>
    /// Both base sizes are the default size. DeselectDistance starts at half the shorter side, so
    /// 800x600 gives 300, but AddSignalDeselect later overwrites it.
    /// </summary>
    public FUIScrollMap(string name, Vector2 defaultSize) : base(name, defaultSize, defaultSize) {
        CanZoom = false;
        MinZoomScale = 1;
        MaxZoomScale = 1;

        DeselectDistance = Mathf.Min(defaultSize.x, defaultSize.y)/2;

        mDefaultSize = defaultSize;

        mCollider.SetParent(this);
        mCollider.ExpandToFill(this);

        // We have to reparent the scroll node to a dim node, because we can't
        // place sprites directly under a collider.
        mNodeToScroll = new FDimNode(Name + ".NodeToScroll");
        mNodeToScroll.SetParent(this);
        mNodeToScroll.DockInside(this, InnerDock.Top, defaultSize);

        // Two black fade sprites, each 500 wide and as tall as the default size, dock at the
        // scroll node's left and right edges with offsets of -350 and 350.
        mMapSides = new FSprite[2];
        for (int i = 0; i < 2; ++i) {
            mMapSides[i] = new FSprite("BlackFade.png");
            mMapSides[i].SetParent(mNodeToScroll);
            mMapSides[i].DockInside(mNodeToScroll,
                    i==0?InnerDock.Left:InnerDock.Right, 500, mDefaultSize.y, (i==0?-350:350));
            mMapSides[i].Color = Color.black;
        }

    }

    public List<FUIScrollMapItem> MapItems {
        get { return mMapItems; }
    }
    public float DeselectDistance { get; set; }
    protected event Action mSignalDeselect;

    /// <summary>
    /// Replaces every background sprite with one sprite of the given name and size. It then
    /// re-docks the scroll node at this map's top with that size, so the scroll extents follow the
    /// new sprite. It does nothing if the scroll node is missing.
    /// </summary>
    public void SetMapSprite(string spriteName, Vector2 spriteSize) {
        if (mNodeToScroll == null) {
            return;
        }

        // Note situations where items could have been in this node still, and we cull them out of pool.
        CleanupMap();

        InitNewMapSprite(spriteSize, spriteName);
        mNodeToScroll.DockInside(this, InnerDock.Top, spriteSize);
    }

    protected void CleanupMap() {
        foreach (FSprite mapSprite in mMapSprites) {
            FNode.Cleanup(mapSprite);
        }
        mMapSprites.Clear();
    }

    /// <summary>
    /// Appends a background sprite, docks it at the next place in the row and moves it to the
    /// bottom of the node order. With no size given, DockSprite uses the texture rect size.
    /// </summary>
    protected FSprite InitNewMapSprite(Vector2? size = null, string spriteName = "BlackSquare.png") {
        int index = mMapSprites.Count;
        mMapSprites.Add(new FSprite(Name + ".MapSprite", spriteName));

        DockSprite(index, size);

        mMapSprites[index].MoveToBottom();

        return mMapSprites[index];
    }

    /// <summary>
    /// Index 0 docks inside the scroll node's left side, and index 2 docks outside index 1's right
    /// side, so the sprites form a chain. The index must exist in mMapSprites.
    /// </summary>
    protected void DockSprite(int index, Vector2? size = null) {
        FSprite sprite = mMapSprites[index];
        sprite.SetParent(mNodeToScroll);

        Vector2 actualSize = size.HasValue ? size.Value : sprite.TextureRect.size;
        if (index == 0) {
            sprite.DockInside(mNodeToScroll, InnerDock.Left, actualSize);

        } else {
            sprite.DockOutside(mMapSprites[index-1], OuterDock.Right, actualSize);
        }
    }

    protected override void HandleTapMove(FUICollider collider, FTouch touch)
    {
        base.HandleTapMove(collider, touch);

        // Squared lengths are compared, so no square root is needed. With DeselectDistance 10, a
        // drag of 11 units gives 121 > 100 and fires the event. It fires again on every later move
        // while past the threshold.
        if (mTouchStarted && mSignalDeselect != null) {
            float diff = (mNodeToScroll.Position - mDragStartScrollPos).sqrMagnitude;
            float deselectMag = DeselectDistance*DeselectDistance;
            if (diff > deselectMag) {
                mSignalDeselect();
            }
        }
    }

    /// <summary>
    /// Removing the handler before adding it keeps it from being registered twice. The distance
    /// replaces DeselectDistance for all handlers, and with the default of 0 any movement at all
    /// fires the event.
    /// </summary>
    public void AddSignalDeselect(Action d, float distance = 0f) {
        mSignalDeselect -= d;
        mSignalDeselect += d;
        DeselectDistance = distance;
    }

    /// <summary>
    /// Saves the scroll position, then sizes the list, and restores the scroll position by scrolling by the delta
    /// amount if needed.
    /// </summary>
    public override void SelfResizeExtents() {
        Vector2 originalScroll = ScrollPosition;

        base.SelfResizeExtents();

        SetScrollPositionInternal(originalScroll, false);
    }

    #region Scroll Children
    public FUIScrollMapItem GetItem(int index) {
        if (index < 0 || index >= mMapItems.Count) {
            return null;
        }

        return mMapItems[index];
    }

    /// <summary>
    /// Returns false for a null node, a missing scroll node or a node already on the map. Otherwise
    /// the node is parented to the scroll node, linked back through Map and docked top-left at its
    /// own Size, offset by position.
    /// </summary>
    public bool AddItem(FUIScrollMapItem node, Vector2 position) {
        if (node == null || mNodeToScroll == null) {
            return false;
        }

        // Ignore if we already have it.
        if (mMapItems.Contains(node)) {
            return false;
        }

        mMapItems.Add(node);

        node.SetParent(mNodeToScroll);
        node.Map = this;
        node.MarkDirtyRecursive();
        node.SetParentContainerCollider(Collider);
        node.DockInside(mNodeToScroll, InnerDock.TopLeft, node.Size, position);

        return true;
    }

    /// <summary>
    /// Full cleanup destroys each node through FNode.Cleanup. Otherwise nodes are only detached and
    /// unconstrained, so the caller can reuse them. The list is cleared either way.
    /// </summary>
    public void RemoveItems(bool fullCleanUpNodes = true) {
        for (int i = 0, iend = mMapItems.Count; i < iend; i++) {
            FNode node = mMapItems[i];
            if (fullCleanUpNodes) {
                FNode.Cleanup(node);
            } else {
                node.Unparent();
                node.RemoveConstraints();
            }
        }

        mMapItems.Clear();
    }

    protected FSprite[] mMapSides;

    #endregion
    #region Remaining Stubs

    public override void LayoutListContents(bool layoutItems, bool layoutInColums = false) {
    }

    /// <summary>
    /// The animate flag is dropped, and scrolling is left to the subclass's one-argument overload.
    /// </summary>
    public override void ScrollToIndex(int index, bool animate) {
        ScrollToIndex(index);
    }

    public override void ScrollUpButton(bool animate) {
        
    }

    public override void ScrollDownButton(bool animate) {
        
    }

    public abstract void ScrollToIndex(int index);

    protected FUIScrollbar mScrollbar;

    protected Vector2 mDefaultSize;

    protected List<FSprite> mMapSprites = new List<FSprite>();
    protected List<FUIScrollMapItem> mMapItems = new List<FUIScrollMapItem>();

    #endregion
}
