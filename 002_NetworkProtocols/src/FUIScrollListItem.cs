/*
 * Base for scroll-list entries: each reports its own custom size if set, else its list's default
 * item size, and carries the page number given by grid layout. Allocation hooks default to always
 * allocated with no work.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FUIScrollListItem : FNode
{
  public FUIScrollList List { get; set; }

  protected Vector2 mCustomItemSize;
  protected bool mHasCustomItemSize;
  public Vector2 ItemSize { get { return GetItemSize(); } set {SetCustomItemSize(value);} }
  public bool HasCustomItemSize { get { return mHasCustomItemSize; } }
  public bool HasDefaultItemSize { get { return !mHasCustomItemSize; } }
  public int PageNumber { get; set; }

  public FUIScrollListItem() {
    List = null;
    mCustomItemSize = new Vector2(0f, 0f);
    mHasCustomItemSize = false;
    // Stays -1 until a grid layout assigns a page.
    PageNumber = -1;
  }

  /// <summary>
  /// Without a custom size or an owning list the size falls back to 1 by 1.
  /// </summary>
  public Vector2 GetItemSize() {
    if(mHasCustomItemSize) {
      return mCustomItemSize;
    }
    if(List != null) {
      return List.DefaultListItemSize;
    }
    return Vector2.one;
  }

  public Vector2 GetDefaultItemSize() {
    if(List != null) {
      return List.DefaultListItemSize;
    }
    return Vector2.one;
  }

  public virtual void SetCustomItemSize(Vector2 v) {
    mCustomItemSize = v;
    mHasCustomItemSize = true;
  }

  public virtual void RemoveCustomItemSize() {
    mHasCustomItemSize = false;
  }

  public virtual bool IsAllocated { get { return true; } }
  public virtual void Allocate() {}
  public virtual void Deallocate() {}

  public virtual void Select(bool v, bool force = false) {}
  public abstract void Layout();
  public abstract void SetParentContainerCollider(FUICollider parentCollider);

  public virtual bool IsMouseOver() {return false;}
  public virtual bool IsMouseOver(Vector2 mousePos) {return false;}
}
