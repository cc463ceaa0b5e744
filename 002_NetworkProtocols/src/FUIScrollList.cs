/*
 * Abstract base for scrolling lists with zoom disabled. A full-size collider and a container node
 * docked at the top hold the items. AddItem and InsertItem parent each item into that container,
 * link it back to the list and hand it the list's collider. Subclasses supply layout and button or
 * index scrolling. While a touch is dragging, deselect listeners fire once the container has moved
 * farther than DeselectDistance from where the drag started. SelfResizeExtents keeps the scroll
 * position across resizes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FUIScrollList : FScrollNode {
	public const float cBeginFadeoutMinGlideVelocity = 0.1f;

	protected List<FUIScrollListItem> mListItems = new List<FUIScrollListItem>();
	
	protected Vector2 mDefaultListSize = Vector2.zero;
	protected Vector2 mDefaultListItemSize = Vector2.zero;
	
	protected Vector2 mScrollbarSize = Vector2.zero;
	
	public FUIScrollList (string name, Vector2 defaultListSize, Vector2 defaultListItemSize) : base(name) {
		this.CanZoom = false;
		this.MinZoomScale = 1f;
		this.MaxZoomScale = 1f;

		// Half the smaller list dimension, e.g. a 300x200 list gets 100. AddSignalDeselect
		// overwrites this value.
		this.DeselectDistance = Mathf.Min(defaultListSize.x, defaultListSize.y)/2f;

		this.mDefaultListSize = defaultListSize;
		this.mDefaultListItemSize = defaultListItemSize;

		this.mCollider.SetParent(this);
		this.mCollider.ExpandToFill(this);

		// This container is what actually scrolls. Items become its children, and the deselect
		// check measures its movement.
		this.mNodeToScroll = new FDimNode(Name+"ListContainer");
		this.mNodeToScroll.SetParent(this);
		this.mNodeToScroll.DockInside(this, InnerDock.Top, defaultListSize);

		this.ButtonScrollIncrement = Vector2.zero;
		this.ItemMargin = Vector2.zero;
	}

	public List<FUIScrollListItem> ListItems { get { return this.mListItems; } }
	public int NumberItems { get { return this.mListItems.Count; } }
	public Vector2 DefaultListItemSize { get { return this.mDefaultListItemSize; } }

	public Vector2 ItemMargin { get; set; }
	public Vector2 ButtonScrollIncrement { get; set; }

	public float DeselectDistance { get; set; }
	
	/// <summary>
	/// Raised from HandleTapMove whenever the drag distance exceeds DeselectDistance, which can
	/// happen on every move event past that point.
	/// </summary>
	protected event Action mSignalDeselect;
	
	/// <summary>
	/// Recomputes DeselectDistance the same way as the constructor, so a distance passed to
	/// AddSignalDeselect is lost here. The container is re-docked only if it exists.
	/// </summary>
	public virtual void UpdateSizes (Vector2 defaultListSize, Vector2 defaultListItemSize, Vector2 scrollbarSize) {
		this.DeselectDistance = Mathf.Min(defaultListSize.x, defaultListSize.y)/2f;

		this.mDefaultListSize = defaultListSize;
		this.mDefaultListItemSize = defaultListItemSize;
		this.mScrollbarSize = scrollbarSize;

		if (this.mNodeToScroll != null) {
			this.mNodeToScroll.DockInside(this, InnerDock.Top, this.mDefaultListSize);
		}
	}

	protected override void HandleTapMove (FUICollider collider, FTouch touch) {
		base.HandleTapMove(collider, touch);
		
		// We don't always want to deselect when we're strictly scrolling, but we want a slight movement to deselect
		// The distance we drag determines whether to deselect or not
		if (this.mTouchStarted && this.mSignalDeselect != null) {
			// Squared lengths are compared so no square root is needed. For example, a distance of
			// 100 becomes a threshold of 10000.
			float distSqr = (this.mNodeToScroll.Position-this.mDragStartScrollPos).sqrMagnitude;
			float distReqSqr = this.DeselectDistance*this.DeselectDistance;
			if (distSqr > distReqSqr) {
				this.mSignalDeselect();
			}
		}
	}
	
	/// <summary>
	/// Removing before adding keeps a handler from being subscribed twice. The distance replaces
	/// DeselectDistance for the whole list, and the default of 0 means any movement at all
	/// deselects.
	/// </summary>
	public void AddSignalDeselect (Action d, float distance = 0f) {
		this.mSignalDeselect -= d;
		this.mSignalDeselect += d;
		this.DeselectDistance = distance;
	}

	public override void SelfResizeExtents () {
		// The scroll position is captured before the base resize and written back after it, so
		// resizing does not jump the list.
		Vector2 pos = this.ScrollPosition;
		base.SelfResizeExtents();
		this.SetScrollPositionInternal(pos, false);
	}

	public FUIScrollListItem GetItem (int index) {
		if (index >= 0 && index < this.mListItems.Count) {
			return this.mListItems[index];
		}

		return null;
	}

	/// <summary>
	/// Returns false for a null node, a missing container or a node already in the list. The list
	/// order is what GetItem and GetHoverItem use.
	/// </summary>
	public bool AddItem (FUIScrollListItem node) {
		if (node == null || this.mNodeToScroll == null) {
			return false;
		}
		
		if (this.mListItems.Contains(node)) {
			return false;
		}
		
		this.mListItems.Add(node);
		
		node.SetParent(this.mNodeToScroll);
		node.List = this;
		node.MarkDirtyRecursive();
		
		// Unless items share the scroll node's root motion, each item becomes its own root-motion
		// root.
		if (!this.ItemsUseScrollNodeAsRootMotionParent) {
			node.SetRootMotionRecursiveThisAsRoot();
		}

		node.SetParentContainerCollider(this.Collider);
		
		return true;
	}

	public bool InsertItem (int index, FUIScrollListItem node) {
		if (node == null || this.mNodeToScroll == null) {
			return false;
		}
		
		if (this.mListItems.Contains(node)) {
			return false;
		}
		
		// List.Insert throws ArgumentOutOfRangeException for an index below 0 or above Count,
		// before the node is parented.
		this.mListItems.Insert(index, node);
		
		node.SetParent(this.mNodeToScroll);
		node.List = this;
		node.MarkDirtyRecursive();
		
		if (!this.ItemsUseScrollNodeAsRootMotionParent) {
			node.SetRootMotionRecursiveThisAsRoot();
		}

		node.SetParentContainerCollider(this.Collider);
		
		return true;
	}

	/// <summary>
	/// With fullCleanUpNodes each item goes through FNode.Cleanup. Otherwise it is only detached
	/// and stripped of constraints, so it can be reused. The list is emptied either way.
	/// </summary>
	public void RemoveItems (bool fullCleanUpNodes = true) {
		for (int i = 0; i < this.mListItems.Count; ++i) {
			FNode node = this.mListItems[i];
			if (fullCleanUpNodes) {
				FNode.Cleanup(node);
			} else {
				node.Unparent();
				node.RemoveConstraints();
			}
		}
		
		this.mListItems.Clear();
	}

	/// <summary>
	/// Returns null unless the mouse is inside the list's collider. When items overlap, the first
	/// match in list order wins.
	/// </summary>
	public FUIScrollListItem GetHoverItem () {
		Vector2 mousePos = Futile.GetMousePosition();
		FUIScrollListItem hoveringItem = null;

		if (this.mCollider.ContainsPoint(mousePos)) {
			for (int i = 0; i < this.mListItems.Count; i++) {
				if (this.mListItems[i].IsMouseOver(mousePos)) {
					hoveringItem = this.mListItems[i];
					break;
				}
			}
		}

		return hoveringItem;
	}

	public abstract void LayoutListContents (bool layoutItems = true, bool layoutInColums = false);
	public abstract void ScrollToIndex (int index, bool animate);
	public abstract void ScrollUpButton (bool animate);
	public abstract void ScrollDownButton (bool animate);
	public abstract void ScrollLeftButton (bool animate);
	public abstract void ScrollRightButton (bool animate);
}
