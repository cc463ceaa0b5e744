/*
 * Scroll-list entry backed by an FUIButton, whose selection swaps the button's background and
 * toggles an optional highlight sprite. The button, visual and background names are only read
 * here. With no button, selection and hit tests do nothing.
 */
using UnityEngine;

public class FUIScrollListItemButton : FUIScrollListItem
{
  protected FUIButton mButton;
  public FUICollider Collider { get { return mButton.Collider; } }

  protected FNode mVisual;

  protected int mIndex = -1;
  public int Index { get { return mIndex; } }
  protected System.Action<int, FTouch> mButtonAction;

  protected Vector2 mVisualSize = Vector2.zero;
  protected Vector2 mMargin = Vector2.zero;
  protected string mBackground = string.Empty;
  protected string mSelectedBackground = string.Empty;
  protected bool mSelected = false;
  protected FSprite mSelectionBackground;

  public FUIScrollListItemButton(string name) {
    Name = name;
  }

  public override void SetParentContainerCollider(FUICollider parentCollider) {
    if(mButton != null && mButton.Collider != null) {
      mButton.Collider.SetParentContainerCollider(parentCollider);
    }
  }

  public override void Layout() {}

  public override void Select(bool v, bool force = false) {
    if(mButton == null) {
      return;
    }
    // Reselecting the same state is skipped unless forced. Selecting without a selected
    // background, or deselecting, falls back to mBackground when it is set.
    if(v == mSelected && !force) {
      return;
    }
    if(v && !string.IsNullOrEmpty(mSelectedBackground)) {
      mButton.SetBackground(mSelectedBackground);
    }
    else if(!string.IsNullOrEmpty(mBackground)) {
      mButton.SetBackground(mBackground);
    }
    mSelected = v;
    if(mSelectionBackground != null) {
      mSelectionBackground.Visible = mSelected;
    }
    MarkDirtyRecursive();
  }

  public override bool IsMouseOver(Vector2 mousePos) {
    if(mButton != null && mButton.Collider.ContainsPoint(mousePos)) {
      return true;
    }
    return false;
  }
  
  public static Vector2 cNewTextSize = new Vector2(72f, 40f);
}
