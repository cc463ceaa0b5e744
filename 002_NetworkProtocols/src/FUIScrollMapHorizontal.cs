/*
 * Builds a horizontal strip of sprites placed side by side, sizes the scrolled node to it, and
 * scrolls items into view by index, by buttons or by the mouse wheel. SetMapSprites needs the
 * scrolled node; the strip width it stores sets the button step.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIScrollMapHorizontal : FUIScrollMap
{
  protected Vector2 mTotalSize = Vector2.zero;

  public FUIScrollMapHorizontal(string name, Vector2 defaultListSize, bool allocateScrollbar) : base(name, defaultListSize) {
    ClipToExtents = true;
    CanScrollX = true;
    CanScrollY = false;
    if(allocateScrollbar) {
      mScrollbar = new FUIScrollbar(name + ".Scrollbar", FUIScrollbar.Orientations.Horizontal, this);
      mScrollbar.SetParent(this);
    }
  }

  public override void UpdateSizes(Vector2 defaultListSize, Vector2 defaultListItemSize, Vector2 scrollbarSize) {
    base.UpdateSizes(defaultListSize, defaultListItemSize, scrollbarSize);
    if(mScrollbar != null) {
      mScrollbar.UpdateSize(scrollbarSize);
    }
  }

  /// <summary>
  /// Names and sizes are paired by index; width is the sum and height the tallest. Example: 200×100
  /// and 300×150 give 500×150.
  /// </summary>
  public void SetMapSprites(List<string> spriteNames, List<Vector2> spriteSizes) {
    if(mNodeToScroll == null) {
      return;
    }
    CleanupMap();
    mTotalSize = Vector2.zero;
    for(int i = 0; i < spriteNames.Count; ++i) {
      InitNewMapSprite(spriteSizes[i], spriteNames[i]);
      mTotalSize.x += spriteSizes[i].x;
      mTotalSize.y = Mathf.Max(spriteSizes[i].y, mTotalSize.y);
    }
    mNodeToScroll.DockInside(this, InnerDock.Left, mTotalSize);
    if(mScrollbar != null) {
      mScrollbar.Layout();
      mScrollbar.DockInside(this, InnerDock.Bottom, mScrollbarSize);
    }
  }

  /// <summary>
  /// Centres the item by negating its centre x, clamped to the scroll range; returns 0 for missing
  /// or unconstrained items.
  /// </summary>
  public float GetScrollToItemX(int index) {
    FUIScrollMapItem item = GetItem(index);
    if(item == null) {
      return 0f;
    }
    if(!item.HasConstraints()) {
      return 0f;
    }
    float scrollX = Mathf.Clamp(-item.Extents.center.x, GetMinScrollX(), GetMaxScrollX());
    return scrollX;
  }

  public override void ScrollToIndex(int index) {
    FUIScrollMapItem item = GetItem(index);
    if(item == null || !item.HasConstraints()) {
      return;
    }
    float itemX = item.Extents.center.x;
    // Visible range from the node's position and half the view width; an item centre already
    // inside it leaves the scroll unchanged.
    float scrollMin = -mNodeToScroll.x - this.Width / 2.0f;
    float scrollMax = scrollMin + this.Width;
    if(scrollMin <= itemX && itemX <= scrollMax) {
      return;
    }
    float scrollX = GetScrollToItemX(index);
    SetScrollPosition(new Vector2(scrollX, ScrollPosition.y));
  }

  /// <summary>
  /// Each press moves a quarter of the strip width, e.g. 125 for a 500-wide strip.
  /// </summary>
  public override void ScrollLeftButton(bool animate) {
    base.ScrollLeft(mTotalSize.x / 4.0f, animate);
  }
  public override void ScrollRightButton(bool animate) {
    base.ScrollRight(mTotalSize.x / 4.0f, animate);
  }

  /// <summary>
  /// Wheel up scrolls left and wheel down right, only while the collider is touchable.
  /// </summary>
  protected override void HandleUpdate() {
    base.HandleUpdate();
    float scroll = Input.GetAxis("Mouse ScrollWheel");
    bool up = (scroll > 0);
    bool down = (scroll < 0);
    if(up || down) {
      string debugString = string.Empty;
      FTouchManager.eIsColliderTouchable result = Futile.TouchManager.IsColliderTouchable(mCollider, false, out debugString);
      if(result == FTouchManager.eIsColliderTouchable.Yes) {
        if(up) {
          ScrollLeftButton(true);
        }
        else {
          ScrollRightButton(true);
        }
      }
    }
  }
}
