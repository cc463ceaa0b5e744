/*
 * Wraps an existing button as a scroll-list entry: the button becomes a child stretched to fill
 * it, the entry takes a name built from the button's, and collider parenting and hit tests go to
 * the button.
 */
using UnityEngine;

public class FUIScrollListItemButton2 : FUIScrollListItem
{
  protected FUIButton mButton;

  public FUIScrollListItemButton2(FUIButton button) {
    mButton = button;
    mButton.SetParent(this);
    mButton.ExpandToFill(this);
    Name = mButton.Name + ".ScrollListItem";
  }

  public FUICollider Collider { get { return mButton.Collider; } }

  public override void SetParentContainerCollider(FUICollider parentCollider) {
    if(mButton != null && mButton.Collider != null) {
      mButton.Collider.SetParentContainerCollider(parentCollider);
    }
  }

  public override void Layout() {}

  public override bool IsMouseOver(Vector2 mousePos) {
    if(mButton != null && mButton.Collider.ContainsPoint(mousePos)) {
      return true;
    }
    return false;
  }
}
