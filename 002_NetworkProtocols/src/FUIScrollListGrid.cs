/*
 * Lays out scroll-list items in a grid that wraps at the list's default size, can split them into
 * pages, and drives scrolling, paging and per-page allocation. LayoutListContents walks the items
 * in order, docks each at a running offset, and records that offset in mLayoutOffsets and the
 * start of each page in mPageOffsets. It also tags each item with its page. The scroll, page,
 * preload and deallocation methods later read those lists and tags, so a layout must run before
 * them. Touch, button and mouse-wheel input change pages when paginated and scroll by fixed steps
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUIScrollListGrid : FUIScrollList
{
  public enum Orientations { Vertical, Horizontal }
  /// <summary>
  /// Set only by the constructor here; it fixes which axis scrolls, where the scrollbar docks, how
  /// the wheel maps to buttons and which wrap branches LayoutListContents takes.
  /// </summary>
  public Orientations Orientation { get; protected set; }
  public bool IsVertical { get { return (Orientation == Orientations.Vertical); } }
  public bool IsHorizontal { get { return (Orientation == Orientations.Horizontal); } }

  protected FUIScrollbar mScrollbar;
  public FUIScrollbar Scrollbar { get { return mScrollbar; } }

  /// <summary>
  /// Becomes true once UpdateSizes has run; nothing in this class clears it.
  /// </summary>
  protected bool mSizesSet = false;
  public bool SizesSet { get { return mSizesSet; } }
  /// <summary>
  /// Dock offset of each item, indexed like mListItems and rebuilt on every layout; y only
  /// decreases as rows advance, so later rows have more negative y.
  /// </summary>
  protected List<Vector2> mLayoutOffsets = new List<Vector2>();
  /// <summary>
  /// Starting offset of each page, so entry N belongs to page N; after any layout it holds at least
  /// the entry for page 0.
  /// </summary>
  protected List<Vector2> mPageOffsets = new List<Vector2>();
  /// <summary>
  /// Offset of the first item only; new pages and line breaks reset x to computed values that
  /// ignore it.
  /// </summary>
  public Vector2 ItemInitPositionOffset = Vector2.zero;

  /// <summary>
  /// One-shot callbacks: HandleUpdate invokes one on the next matching wheel movement and then
  /// clears it, so it must be set again to fire again.
  /// </summary>
  public System.Action ScrollUpAction { get; set; }
  public System.Action ScrollDownAction { get; set; }

  protected bool mPaginated;
  public bool Paginated {
    get { return mPaginated; }
    set { SetPaginated(value); }
  }
  /// <summary>
  /// Zero until the first layout, which restarts it at 1 and adds one per new page.
  /// </summary>
  public int NumberPages { get; protected set; }
  public int CurrentPage { get; protected set; }
  public bool IsAtFirstPage { get { return (CurrentPage <= 0); } }
  /// <summary>
  /// Before any layout NumberPages is 0, so CurrentPage 0 is both &gt;= -1 and &lt;= 0 and both
  /// first and last report true.
  /// </summary>
  public bool IsAtLastPage { get { return (CurrentPage >= NumberPages - 1); } }
  public Vector2 PageSize { get; protected set; }
  /// <summary>
  /// When on, a drag past DragThreshold flips one page per touch; the next two fields track that
  /// touch.
  /// </summary>
  protected bool mScrollToChangePage = false;
  protected bool mPageChangedThisTouch = false;
  protected Vector2 mTapStartPos = Vector2.zero;

  /// <summary>
  /// Item indices after which layout forces a new line. AddLineBreak records the current last
  /// index, so it belongs right after adding that item; with no items it records -1, which matches
  /// no item.
  /// </summary>
  protected List<int> mLineBreaks = new List<int>();
  public void AddLineBreak() { mLineBreaks.Add(NumberItems - 1); }
  public void ClearLineBreaks() { mLineBreaks.Clear(); }

  /// <summary>
  /// Paginating turns off free dragging, and scroll-to-change-page can only be on while paginated;
  /// the Paginated setter always passes false for it.
  /// </summary>
  public void SetPaginated(bool v, bool scrollToChangePage = false) {
    mPaginated = v;
    mAllowDragging = !mPaginated;
    mScrollToChangePage = mPaginated && scrollToChangePage;
  }

  /// <summary>
  /// Starts with zero list and item sizes, so UpdateSizes must supply real sizes before layout.
  /// Only the axis matching the orientation scrolls, and the optional scrollbar is a child docked
  /// during layout.
  /// </summary>
  public FUIScrollListGrid(string name, Orientations orientation, bool allocateScrollbar = false) : base(name, Vector2.zero, Vector2.zero) {
    Orientation = orientation;
    mPaginated = false;
    NumberPages = 0;
    CurrentPage = 0;
    PageSize = Vector2.zero;

    ClipToExtents = true;
    if(Orientation == Orientations.Vertical) {
      CanScrollX = false;
      CanScrollY = true;
    }
    else {
      CanScrollX = true;
      CanScrollY = false;
    }
    if(allocateScrollbar) {
      if(Orientation == Orientations.Vertical) {
        mScrollbar = new FUIScrollbar(name + ".Scrollbar", FUIScrollbar.Orientations.Vertical, this);
        mScrollbar.SetParent(this);
      }
      else {
        mScrollbar = new FUIScrollbar(name + ".Scrollbar", FUIScrollbar.Orientations.Horizontal, this);
        mScrollbar.SetParent(this);
      }
    }
  }

  /// <summary>
  /// Size of a rows-by-columns grid with margins only between items, plus the scrollbar thickness
  /// across the scroll axis. Example: 3 columns of 100 with margin 10 give 3*100 + 2*10 = 320 wide.
  /// Zero or negative counts give a zero size.
  /// </summary>
  public Vector2 CreateSize(int numberRows, int numberColumns, Vector2 itemSize, Vector2 itemMargin) {
    if(numberRows <= 0 || numberColumns <= 0) {
      return Vector2.zero;
    }
    Vector2 out_size = Vector2.zero;
    out_size.x = numberColumns * itemSize.x + (numberColumns - 1) * itemMargin.x;
    out_size.y = numberRows * itemSize.y + (numberRows - 1) * itemMargin.y;
    if(mScrollbar != null) {
      if(Orientation == Orientations.Vertical) { 
        out_size.x += mScrollbar.ButtonSize.x; }
      else { 
        out_size.y += mScrollbar.ButtonSize.y; }
    }
    return out_size;
  }

  /// <summary>
  /// Fits whole items into the maximum size after reserving the scrollbar's thickness, then adds it
  /// back. Example, no scrollbar, maximum width 350, item 100, margin 10: width goes 100, 210, 320;
  /// the next test is 420 &gt; 350, so it stops at 320. Comparisons are floored to whole units.
  /// </summary>
  public Vector2 CreateSize(Vector2 maximumSize, Vector2 itemSize, Vector2 itemMargin) {
    if(mScrollbar != null) {
      if(Orientation == Orientations.Vertical) { 
        maximumSize.x -= mScrollbar.ButtonSize.x; 
      }
      else { 
        maximumSize.y -= mScrollbar.ButtonSize.y; 
      }
    }
    Vector2 out_size = Vector2.zero;
    while(Mathf.FloorToInt(out_size.x + itemSize.x) <= Mathf.FloorToInt(maximumSize.x)) {
      if(out_size.x > Mathf.Epsilon) {
        out_size.x += itemMargin.x;
      }
      out_size.x += itemSize.x;
    }
    while(Mathf.FloorToInt(out_size.y + itemSize.y) <= Mathf.FloorToInt(maximumSize.y)) {
      if(out_size.y > Mathf.Epsilon) {
        out_size.y += itemMargin.y;
      }
      out_size.y += itemSize.y;
    }
    if(mScrollbar != null) {
      if(Orientation == Orientations.Vertical) { 
        out_size.x += mScrollbar.ButtonSize.x; }
      else { 
        out_size.y += mScrollbar.ButtonSize.y; }
    }
    return out_size;
  }

  /// <summary>
  /// Marks sizes as set before delegating, then resizes the scrollbar to the given thickness.
  /// </summary>
  public override void UpdateSizes(Vector2 listSize, Vector2 defaultItemSize, Vector2 scrollbarSize) {
    mSizesSet = true;
    base.UpdateSizes(listSize, defaultItemSize, scrollbarSize);
    if(mScrollbar != null) {
      mScrollbar.UpdateSize(scrollbarSize);
    }
  }

  /// <summary>
  /// Rebuilds positions, page tags and the scrolled node's extent from scratch. Row mode (the
  /// default) fills rows left to right and wraps when the next item would pass the page width.
  /// Column mode fills columns downward and wraps when the next item would pass the page height.
  /// When paginated, a wrap that no longer fits starts a new page, stacked below for vertical lists
  /// and to the right for horizontal ones.
  /// </summary>
  public override void LayoutListContents(bool layoutItems = true, bool layoutInColums = false) {
    mCollider.ExpandToFill(this);
    base.InitScrollPosition();
    
    if(layoutItems) {
      for(int i = 0; i < mListItems.Count; ++i) {
        mListItems[i].Layout();
      }
    }
    mLayoutOffsets.Clear();
    mPageOffsets.Clear();
    // curXHeightOffset holds the tallest item of the current row and curYWidthOffset the widest of
    // the current column; each resets to 0 when its line wraps.
    float curXHeightOffset = 0f;
    float curYWidthOffset = 0f;
    Vector2 curOffset = ItemInitPositionOffset;
    Vector2 maxOffset = Vector2.zero;
    // Pages are the size of the list view, and every layout restarts at page 0 with page 0
    // starting at the initial offset.
    PageSize = mDefaultListSize;
    NumberPages = 1;
    CurrentPage = 0;
    mPageOffsets.Add(curOffset);
    
    if(layoutInColums) {
      for(int i = 0; i < mListItems.Count; ++i) {
        FUIScrollListItem curItem = mListItems[i];
        Vector2 curItemSize = curItem.ItemSize;

        // The item is docked at the current offset and tagged with the page that is open at that
        // moment.
        curItem.DockInside(mNodeToScroll, InnerDock.BottomLeft, curItemSize, curOffset);
        curItem.PageNumber = NumberPages - 1;
        mLayoutOffsets.Add(curOffset);
        // Column mode steps down by the item's height; the margin is added later, only when the
        // next item stays in this column.
        curOffset.y -= curItemSize.y;
        if(curOffset.y > maxOffset.y) {
          maxOffset.y = curOffset.y;
        }
        if(curItemSize.x > curYWidthOffset) {
          curYWidthOffset = curItemSize.x;
        }
        // The right edge of the widest column so far sets the content width.
        if(curOffset.x + curYWidthOffset > maxOffset.x) {
          maxOffset.x = curOffset.x + curYWidthOffset;
        }

        // The last item needs no next position, so the wrap logic is skipped for it.
        if(i < mListItems.Count - 1) {
          float nextXOffset = mListItems[i + 1].ItemSize.x;
          float nextYOffset = mListItems[i + 1].ItemSize.y; 
          float pageStartX = mPageOffsets[NumberPages - 1].x;
          float pageStartY = mPageOffsets[NumberPages - 1].y;
          // Wrap when the next item, after a margin, would fall below the current page's bottom.
          // Example: page top 0, list height 300, offset -250, margin 10, next item 50: -250 - 10
          // - 50 = -310 < -300, so the column wraps.
          if(curOffset.y - ItemMargin.y - nextYOffset < pageStartY - mDefaultListSize.y) {
            // Vertical orientation
            if(Orientation == Orientations.Vertical) {
              // Paginated
              if(Paginated) {
                // If there is enough width to fit the next item on this line, do so
                if(curOffset.x + curItemSize.x + ItemMargin.x + nextXOffset <= mDefaultListSize.x) {
                  // Next column starts back at the page's top, shifted right by the widest item of
                  // the finished column.
                  curOffset.x += curYWidthOffset;
                  curOffset.y = pageStartY;
                  curYWidthOffset = 0f;
                }
                // Otherwise, start a new page
                else {
                  // A new vertical page starts at x 0 and one list height lower per page; the
                  // third page starts at y -2 × list height.
                  NumberPages += 1;
                  curOffset.x = 0f;
                  curOffset.y = -mDefaultListSize.y * (NumberPages - 1);
                  mPageOffsets.Add(curOffset);
                  pageStartX = curOffset.x;
                  curYWidthOffset = 0f;
                }
              }
              // Not paginated
              else {
                // Without pages the next column restarts at y 0 with no horizontal margin.
                curOffset.x += curYWidthOffset;
                curOffset.y = 0f;
                curYWidthOffset = 0f;
              }
            }
            // Horizontal orientation
            else {
              // Paginated
              if(Paginated) {
                // If there is enough width to fit the next item on this line, do so
                if(curOffset.x + curItemSize.x + ItemMargin.x + nextXOffset <= pageStartX + mDefaultListSize.x) {
                  curOffset.x += curYWidthOffset;
                  curOffset.y = 0f;
                  curYWidthOffset = 0f;
                }
                // Otherwise, start a new page
                else {
                  NumberPages += 1;
                  // Horizontal pages sit side by side, one list width apart, each starting at y 0.
                  curOffset.x = mDefaultListSize.x * (NumberPages - 1);
                  curOffset.y = 0f;
                  mPageOffsets.Add(curOffset);
                  pageStartX = curOffset.x;
                  curYWidthOffset = 0f;
                }
              }
              // Not paginated
              else {
                // An explicit line break drops the horizontal margin between the two columns.
                if(mLineBreaks.Contains(i)) {
                  curOffset.x += curYWidthOffset;
                }
                else {
                  curOffset.x += ItemMargin.x + curYWidthOffset;
                }
                curOffset.y = 0f;
                curYWidthOffset = 0f;
              }
            }
          }
          else {
            // Handle line breaks
            if(mLineBreaks.Contains(i)) {
              // Go to a new line
              curOffset.x = 0f;
              curOffset.y -= ItemMargin.y + curXHeightOffset;
              curXHeightOffset = 0f;
            }
            else {
              // No wrap: leave one margin before the next item below.
              curOffset.y -= ItemMargin.y;
            }
          }
        }
      }
    }
    else {
      for(int i = 0; i < mListItems.Count; ++i) {
        FUIScrollListItem curItem = mListItems[i];
        Vector2 curItemSize = curItem.ItemSize;

        curItem.DockInside(mNodeToScroll, InnerDock.BottomLeft, curItemSize, curOffset);
        curItem.PageNumber = NumberPages - 1;
        mLayoutOffsets.Add(curOffset);
        // Row mode steps right by the item's width; the margin is added only when the next item
        // stays on this row.
        curOffset.x += curItemSize.x;
        if(curOffset.x > maxOffset.x) {
          maxOffset.x = curOffset.x;
        }
        // The tallest item in the row decides how far the next row drops.
        if(curItemSize.y > curXHeightOffset) {
          curXHeightOffset = curItemSize.y;
        }
        // maxOffset.y tracks the lowest bottom edge reached, a negative value in row mode.
        if(curOffset.y - curXHeightOffset < maxOffset.y) {
          maxOffset.y = curOffset.y - curXHeightOffset;
        }

        if(i < mListItems.Count - 1) {
          float nextXOffset = mListItems[i + 1].ItemSize.x;
          float nextYOffset = mListItems[i + 1].ItemSize.y;
          float pageStartX = mPageOffsets[NumberPages - 1].x;
          float pageStartY = mPageOffsets[NumberPages - 1].y;
          // Wrap when the next item, after a margin, would pass the current page's right edge.
          // Example: page x 0, width 320, items 100, margin 10: the third item goes at 220 and
          // ends at 320; then 320 + 10 + 100 = 430 > 320, so the fourth wraps.
          if(curOffset.x + ItemMargin.x + nextXOffset > pageStartX + mDefaultListSize.x) {
            // Vertical orientation
            if(Orientation == Orientations.Vertical) {
              // Tests whether the next row fits on this page, measured from the page top. Example:
              // page top 0, offset -200, item 80, margin 10, next item 80 gives -370; below -300
              // for a list height of 300, so a new page starts.
              float newOffsetY = curOffset.y - pageStartY;
              newOffsetY -= curItemSize.y + ItemMargin.y + nextYOffset;
              // Paginated
              if(Paginated) {
                // If there is enough height to fit the next item on this line, do so
                if(newOffsetY >= -mDefaultListSize.y) {
                  // Next row starts at the page's left edge, dropped by the margin and the tallest
                  // item of the finished row.
                  curOffset.x = pageStartX;
                  curOffset.y -= ItemMargin.y + curXHeightOffset;
                  curXHeightOffset = 0f;
                }
                // Otherwise, start a new page
                else {
                  // A new vertical page starts at x 0 and one list height lower per page.
                  NumberPages += 1;
                  curOffset.x = 0f;
                  curOffset.y = -mDefaultListSize.y * (NumberPages - 1);
                  mPageOffsets.Add(curOffset);
                  pageStartX = curOffset.x;
                  curXHeightOffset = 0f;
                }
              }
              else {
                // Without pages, a vertical list wraps to a new row and grows downward without
                // limit.
                curOffset.x = pageStartX;
                curOffset.y -= ItemMargin.y + curXHeightOffset;
                curXHeightOffset = 0f;
              }
            }
            // Horizontal orientation
            else {
              // Paginated
              if(Paginated) {
                // If there is enough height to fit the next item on this line, do so
                if(curOffset.y - curItemSize.y - ItemMargin.y - nextYOffset >= -mDefaultListSize.y) {
                  curOffset.x = pageStartX;
                  curOffset.y -= ItemMargin.y + curXHeightOffset;
                  curXHeightOffset = 0f;
                }
                // Otherwise, start a new page
                else {
                  NumberPages += 1;
                  // A new horizontal page starts one list width further right per page, at y 0.
                  curOffset.x = mDefaultListSize.x * (NumberPages - 1);
                  curOffset.y = 0f;
                  mPageOffsets.Add(curOffset);
                  pageStartX = curOffset.x;
                  curXHeightOffset = 0f;
                }
              }
              // Not paginated
              else {
                // An unpaginated horizontal list keeps extending right past the view, wrapping
                // only at explicit line breaks.
                if(mLineBreaks.Contains(i)) {
                  curOffset.x = 0f;
                  curOffset.y -= ItemMargin.y + curXHeightOffset;
                  curXHeightOffset = 0f;
                }
                else {
                  curOffset.x += ItemMargin.x;
                }
              }
            }
          }
          else {
            // Handle line breaks
            if(mLineBreaks.Contains(i)) {
              // Go to a new line
              curOffset.x = 0f;
              // Line break: back to x 0 and down by the margin plus the tallest item of this row.
              curOffset.y -= ItemMargin.y + curXHeightOffset;
              curXHeightOffset = 0f;
            }
            else {
              // No wrap: leave one margin before the next item on this row.
              curOffset.x += ItemMargin.x;
            }
          }
        }
      }
    }
    // maxOffset becomes the size of the scrolled node, which sets how far the list can scroll.
    if(Orientation == Orientations.Vertical) {
      if(Paginated) {
        // Paginated vertical content is one list wide, and its height grows with the page count.
        maxOffset.x = mDefaultListSize.x;
        maxOffset.y = (NumberPages) * mDefaultListSize.y + (ItemMargin.y * (NumberPages) - 1);
      }
      else {
        // Row-mode content height is the distance from 0 to the bottom of the last row; a last row
        // at -220 with tallest item 100 gives 320.
        maxOffset.y = -(curOffset.y - curXHeightOffset);
        // Content narrower than the view is padded to the view's width unless
        // CanScrollWhenWidthFits is set without CanScrollAgainstTensionWhenWidthFits; height
        // follows the same rule.
        if(maxOffset.x < mDefaultListSize.x) {
          if(!CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits) {
            maxOffset.x = mDefaultListSize.x;
          }
        }
        if(maxOffset.y < mDefaultListSize.y) {
          if(!CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits) {
            maxOffset.y = mDefaultListSize.y;
          }
        }
      }
    }
    else {
      if(Paginated) {
        // Paginated horizontal content is one list high, and its width grows with the page count.
        maxOffset.x = (NumberPages) * mDefaultListSize.x + (ItemMargin.x * (NumberPages) - 1);
        maxOffset.y = mDefaultListSize.y;
      }
      else {
        // Same padding rules as the unpaginated vertical case.
        if(maxOffset.x < mDefaultListSize.x) {
          if(!CanScrollWhenWidthFits || CanScrollAgainstTensionWhenWidthFits) {
            maxOffset.x = mDefaultListSize.x;
          }
        }
        if(maxOffset.y < mDefaultListSize.y) {
          if(!CanScrollWhenHeightFits || CanScrollAgainstTensionWhenHeightFits) {
            maxOffset.y = mDefaultListSize.y;
          }
        }
      }
    }

    // Sizing the scrolled node applies the computed extent. The scrollbar docks on the right for
    // vertical lists and at the bottom otherwise, and the whole tree is marked dirty.
    mNodeToScroll.DockInside(this, InnerDock.BottomLeft, maxOffset);
    if(mScrollbar != null) {
      mScrollbar.Layout();
      if(IsVertical) {
        mScrollbar.DockInside(this, InnerDock.Right, mScrollbarSize);
      }
      else {
        mScrollbar.DockInside(this, InnerDock.Bottom, mScrollbarSize);
      }
    }
    MarkDirtyRecursive();
  }

  /// <summary>
  /// Linear search by page tag; returns -1 when no item carries that page.
  /// </summary>
  public int GetFirstItemIndexOnPage(int pageNumber) {
    for(int i = 0; i < mListItems.Count; ++i) {
      if(mListItems[i].PageNumber == pageNumber) {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// Returns an item's box from the last layout: min is its dock offset, max.x adds the width and
  /// max.y subtracts the height, so max.y lies below min.y. Fails for an index outside either list,
  /// such as an item added since the last layout.
  /// </summary>
  protected bool GetMinMaxItemIndex(int index, out Vector2 min, out Vector2 max) {
    min = Vector2.zero;
    max = Vector2.zero;
    if(index < 0 || index >= mLayoutOffsets.Count || index >= mListItems.Count) {
      return false;
    }
    min.x = mLayoutOffsets[index].x;
    max.x = min.x + mListItems[index].ItemSize.x;
    min.y = mLayoutOffsets[index].y;
    max.y = min.y - mListItems[index].ItemSize.y;
    return true;
  }

  /// <summary>
  /// Jumps without animation so the item's left edge meets the view's left edge, with vertical
  /// scroll at its minimum. An unknown index falls back to page 0, which does nothing unless
  /// paginated. Any glide is stopped both before and after the jump.
  /// </summary>
  public void ScrollIndexToLeft(int index) {
    StopMovement();
    mNodeToScroll.ResizeConstraintsInGraph();
    FUIScrollListItem item = GetItem(index);
    if(item == null) {
      ScrollToPage(0, false);
      return;
    }
    Vector2 min, max;
    if(!GetMinMaxItemIndex(index, out min, out max)) {
      return;
    }
    // The scroll position is the negated sum of the minimum scroll and the item's x offset.
    float scrollX = GetMinScrollX() + min.x;
    SetScrollPositionInternal(-scrollX, GetMinScrollY());
    StopMovement();
  }

  /// <summary>
  /// When paginated, this scrolls to the item's whole page. Otherwise it scrolls so the item's box
  /// from the last layout is shown. Items never tagged with a page (-1) also use the box path.
  /// </summary>
  public override void ScrollToIndex(int index, bool animate = false) {
    if(mNodeToScroll == null) {
      return;
    }
    FUIScrollListItem item = GetItem(index);
    if(item == null) {
      ScrollToPage(0, animate);
      return;
    }
    if(Paginated) {
      if(item.PageNumber >= 0) {
        ScrollToPage(item.PageNumber, animate);
        return;
      }
    }
    Vector2 min, max;
    if(!GetMinMaxItemIndex(index, out min, out max)) {
      return;
    }
    // Layout y runs negative; negating gives positive-down values. Example: offset y -220 with
    // height 100 gives min.y 220 and max.y 320, which are then shifted by half the scrolled node's
    // size before ScrollToBox.
    min.y = -min.y; max.y = -max.y;
    Vector2 adjusted = new Vector2(mNodeToScroll.Width * 0.5f, mNodeToScroll.Height * 0.5f);
    min -= adjusted; max -= adjusted;
    ScrollToBox(min, max, animate);
  }

  /// <summary>
  /// Ignored when not paginated, out of range, or without a scrolled node. It sets CurrentPage
  /// first, scrolls to the page's box, then allocates, lays out and marks dirty any unallocated
  /// items on that page; neighbouring pages are left to DoOnePreload.
  /// </summary>
  public void ScrollToPage(int pageNumber, bool animate = true) {
    if(!Paginated) {
      return;
    }
    if(pageNumber < 0 || pageNumber >= NumberPages) {
      return;
    }
    if(mNodeToScroll == null) {
      return;
    }
    CurrentPage = pageNumber;

    Vector2 min = mPageOffsets[pageNumber];
    Vector2 max = new Vector2(min.x + PageSize.x, min.y - PageSize.y);
    min.y = -min.y; max.y = -max.y;
    Vector2 adjusted = new Vector2(mNodeToScroll.Width * 0.5f, mNodeToScroll.Height * 0.5f);
    min -= adjusted; max -= adjusted;
    ScrollToBox(min, max, animate);
    for(int i = 0; i < mListItems.Count; ++i) {
      if(mListItems[i].PageNumber != CurrentPage) {
        continue;
      }
      if(mListItems[i].IsAllocated) {
        continue;
      }
      mListItems[i].Allocate();
      mListItems[i].Layout();
      mListItems[i].MarkDirtyRecursive();
      // Allocated items take the scrolled node as root motion parent, or themselves, following the
      // list's setting.
      if(ItemsUseScrollNodeAsRootMotionParent) {
        mListItems[i].SetRootMotionRecursive(mNodeToScroll);
      }
      else {
        mListItems[i].SetRootMotionRecursiveThisAsRoot();
      }
    }
    mNodeToScroll.SetMatrixDirty();
  }

  /// <summary>
  /// Allocates at most one unallocated item per call on a page one away from the current page, then
  /// runs the base preload. Items still tagged -1 are one away from page 0 and count as neighbours.
  /// </summary>
  protected override void DoOnePreload() {
    int nwaysAway = 1;
    int curDelta = 0;
    for(int i = 0; i < mListItems.Count; ++i) {
      if(mListItems[i].PageNumber == CurrentPage) {
        continue;
      }
      if(mListItems[i].IsAllocated) {
        continue;
      }
      curDelta = mListItems[i].PageNumber - CurrentPage;
      if(Mathf.Abs(curDelta) > nwaysAway) {
        continue;
      }
      mListItems[i].Allocate();
      mListItems[i].Layout();
      mListItems[i].MarkDirtyRecursive();
      mListItems[i].PrimeAtlasRecursive();
      break; // just one
    }
    base.DoOnePreload();
  }

  /// <summary>
  /// Frees up to count allocated items three or more pages from the current page, in list order,
  /// then runs the base pass with the same count. Example: on page 1, items on pages 4 and beyond
  /// are freed and pages 0 to 3 kept. Pages two away are neither preloaded nor freed.
  /// </summary>
  protected override void DoDeallocation(int count) {
    int curCount = count;
    int nwaysAway = 3;
    int curDelta = 0;
    for(int i = 0; i < mListItems.Count; ++i) {
      if(!mListItems[i].IsAllocated) {
        continue;
      }
      curDelta = mListItems[i].PageNumber - CurrentPage;
      if(Mathf.Abs(curDelta) < nwaysAway) {
        continue;
      }
      mListItems[i].Deallocate();
      --curCount;
      if(curCount <= 0) {
        break;
      }
    }
    base.DoDeallocation(count);
  }

  /// <summary>
  /// ScrollToPage's own checks make both page steps no-ops when not paginated.
  /// </summary>
  public void ScrollToPreviousPage(bool animate = true) {
    if(CurrentPage > 0) {
      ScrollToPage(CurrentPage - 1, animate);
    }
  }

  public void ScrollToNextPage(bool animate = true) {
    if(CurrentPage < NumberPages - 1) {
      ScrollToPage(CurrentPage + 1, animate);
    }
  }

  /// <summary>
  /// Paginated lists step one page per press; others scroll half a default item height.
  /// </summary>
  public override void ScrollUpButton(bool animate) {
    if(Paginated) {
      ScrollToPreviousPage(animate);
    }
    else {
      base.ScrollUp(mDefaultListItemSize.y / 2.0f, animate);
    }
  }

  public override void ScrollDownButton(bool animate) {
    if(Paginated) {
      ScrollToNextPage(animate);
    }
    else {
      base.ScrollDown(mDefaultListItemSize.y / 2.0f, animate);
    }
  }

  /// <summary>
  /// Horizontal buttons step a page when paginated, or half a default item width otherwise.
  /// </summary>
  public override void ScrollLeftButton(bool animate) {
    if(Paginated) {
      ScrollToPreviousPage(animate);
    }
    else {
      base.ScrollLeft(mDefaultListItemSize.x / 2.0f, animate);
    }
  }

  public override void ScrollRightButton(bool animate) {
    if(Paginated) {
      ScrollToNextPage(animate);
    }
    else {
      base.ScrollRight(mDefaultListItemSize.x / 2.0f, animate);
    }
  }

  /// <summary>
  /// Records where the touch began and re-arms the one-flip-per-touch guard.
  /// </summary>
  protected override void HandleTapStart(FUICollider collider, FTouch touch) {
    base.HandleTapStart(collider, touch);
    if(!mScrollToChangePage) {
      return;
    }
    mPageChangedThisTouch = false;
    mTapStartPos = touch.Position;
  }

  /// <summary>
  /// Once a touch moves past DragThreshold from its start in any direction, the sign of its x
  /// movement picks the page: right goes back, left or purely vertical goes forward. The base still
  /// handles the move.
  /// </summary>
  protected override void HandleTapMove(FUICollider collider, FTouch touch) {
    if(mScrollToChangePage && !mPageChangedThisTouch) {
      Vector2 deltaPos = touch.Position - mTapStartPos;
      if(deltaPos.magnitude > this.DragThreshold) {
        // Scroll to the next page
        if(deltaPos.x > 0f) {
          ScrollToPreviousPage(true);
        }
        else {
          ScrollToNextPage(true);
        }
        mPageChangedThisTouch = true;
      }
    }
    base.HandleTapMove(collider, touch);
  }

  /// <summary>
  /// A touch that already flipped a page skips the base end handling.
  /// </summary>
  protected override void HandleTapEnd(FUICollider collider, FTouch touch) {
    if(mScrollToChangePage && mPageChangedThisTouch) {
      return;
    }
    base.HandleTapEnd(collider, touch);
  }

  /// <summary>
  /// Wheel up fires and clears ScrollUpAction, wheel down ScrollDownAction, even when the list is
  /// not touchable. The scroll itself needs a touchable collider; vertical lists map the wheel to
  /// up and down, horizontal lists to left and right.
  /// </summary>
  protected override void HandleUpdate() {
    base.HandleUpdate();
    float scroll = Input.GetAxis("Mouse ScrollWheel");
    bool up = (scroll > 0);
    bool down = (scroll < 0);
    bool v = (Orientation == Orientations.Vertical);
    if(up || down) {
      if(up && ScrollUpAction != null) {
        ScrollUpAction();
        ScrollUpAction = null;
      }
      if(down && ScrollDownAction != null) {
        ScrollDownAction();
        ScrollDownAction = null;
      }
      string debugString = string.Empty;
      FTouchManager.eIsColliderTouchable result = Futile.TouchManager.IsColliderTouchable(mCollider, false, out debugString);
      if(result == FTouchManager.eIsColliderTouchable.Yes) {
        if(up && v) {
          ScrollUpButton(true);
        }
        else if(up && !v) {
          ScrollLeftButton(true);
        }
        else if(down && v) {
          ScrollDownButton(true);
        }
        else if(down && !v) {
          ScrollRightButton(true);
        }
      }
    }
    if(mScrollbar != null) {
      // A non-mobile scrollbar always shows; a mobile-style one shows only while dragging or while
      // vertical glide speed exceeds cBeginFadeoutMinGlideVelocity.
      mScrollbar.ShouldBeVisible = (!mScrollbar.MobileScrollbarStyle || (mDragging || Mathf.Abs(mVelocity.y) > cBeginFadeoutMinGlideVelocity));
    }
  }
}
