using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node whose content (mNodeToScroll) is dragged with its collider or scrolled by calls, within the
/// limits its content size leaves. ScrollPosition is the content's centre in this node's space: on the
/// y axis the top of the content shows at GetMinScrollY and its bottom at GetMaxScrollY, on the x axis
/// its left shows at GetMaxScrollX and its right at GetMinScrollX.
/// </summary>
public class FScrollNode : FNode
{
	protected FUICollider mCollider;
	protected FNode mNodeToScroll;

	protected bool mAllowDragging = true;
	protected bool mTouchStarted = false;
	protected bool mDragging = false;
	protected Vector2 mTouchStartPos = Vector2.zero;
	protected Vector2 mDragStartScrollPos = Vector2.zero;
	protected Vector2 mLastTouchPos = Vector2.zero;
	protected Vector2 mVelocity = Vector2.zero;
	// The item under a touch on the list: its colliders take touches only through this container.
	protected FSingleTouchableInterface mTouchedItem;

	protected Vector2 mScrollPosition = Vector2.zero;
	protected bool mInitScrollPending = true;
	protected bool mAnimating = false;
	protected Vector2 mScrollTarget = Vector2.zero;

	protected List<Action> mScrollCompleteActions = new List<Action>();

	public event Action ScrolledEvent;

	public FScrollNode(string name) : base(name)
	{
		CanScrollX = true;
		CanScrollY = true;
		DragThreshold = 10f;
		DefaultAnimationSpeed = 2000f;

		mCollider = new FUICollider(name + ".Collider");
		mCollider.AddSignalPress(HandleTapStart);
		mCollider.AddSignalMove(HandleTapMove);
		mCollider.AddSignalRelease(HandleTapEnd);
		mCollider.AddSignalCancel(HandleTapEnd);

		mNodeToScroll = new FNode(name + ".NodeToScroll");
		mNodeToScroll.SetParent(mCollider);
	}

	public FUICollider Collider { get { return mCollider; } }
	public FNode NodeToScroll { get { return mNodeToScroll; } }

	public bool CanZoom { get; set; }
	public float MinZoomScale { get; set; }
	public float MaxZoomScale { get; set; }

	public bool CanScrollX { get; set; }
	public bool CanScrollY { get; set; }
	public bool CanScrollWhenWidthFits { get; set; }
	public bool CanScrollWhenHeightFits { get; set; }
	public bool CanScrollAgainstTensionWhenWidthFits { get; set; }
	public bool CanScrollAgainstTensionWhenHeightFits { get; set; }

	public bool AllowDragging { get { return mAllowDragging; } set { mAllowDragging = value; } }
	public bool IsDragging { get { return mDragging; } }
	public float DragThreshold { get; set; }
	// units a second for an animated scroll
	public float DefaultAnimationSpeed { get; set; }

	public bool ItemsUseScrollNodeAsRootMotionParent { get; set; }

	public float ExtendClippingMarginTop { get; set; }
	public float ExtendClippingMarginBottom { get; set; }
	public float ExtendClippingMarginLeft { get; set; }
	public float ExtendClippingMarginRight { get; set; }

	// Called once, when the next scroll (animated or not) has come to rest.
	public Action ScrollCompleteAction { get; set; }

	public void AddScrollCompleteAction(Action action)
	{
		mScrollCompleteActions.Remove(action);
		mScrollCompleteActions.Add(action);
	}

	public float ScrollNodeWidth { get { return mNodeToScroll != null ? mNodeToScroll.Width : 0f; } }
	public float ScrollNodeHeight { get { return mNodeToScroll != null ? mNodeToScroll.Height : 0f; } }

	public Vector2 ScrollPosition { get { return mNodeToScroll != null ? mNodeToScroll.Position : Vector2.zero; } }

	public float GetMinScrollX() { return -Mathf.Max(0f, (ScrollNodeWidth - Width) / 2f); }
	public float GetMaxScrollX() { return Mathf.Max(0f, (ScrollNodeWidth - Width) / 2f); }
	public float GetMinScrollY() { return -Mathf.Max(0f, (ScrollNodeHeight - Height) / 2f); }
	public float GetMaxScrollY() { return Mathf.Max(0f, (ScrollNodeHeight - Height) / 2f); }

	public bool IsAtTop() { return ScrollPosition.y <= GetMinScrollY() + 0.5f; }
	public bool IsAtBottom() { return ScrollPosition.y >= GetMaxScrollY() - 0.5f; }
	public bool IsAtLeft() { return ScrollPosition.x >= GetMaxScrollX() - 0.5f; }
	public bool IsAtRight() { return ScrollPosition.x <= GetMinScrollX() + 0.5f; }

	// Only an axis that can scroll is held within its limits; the other keeps where its docking puts it.
	protected Vector2 ClampScroll(Vector2 pos)
	{
		Vector2 docked = ScrollPosition;
		pos.x = CanScrollX ? Mathf.Clamp(pos.x, GetMinScrollX(), GetMaxScrollX()) : docked.x;
		pos.y = CanScrollY ? Mathf.Clamp(pos.y, GetMinScrollY(), GetMaxScrollY()) : docked.y;
		return pos;
	}

	// The next layout puts the content back where its docking places it (its top or left showing).
	public void InitScrollPosition()
	{
		StopMovement();
		mInitScrollPending = true;
	}

	public void StopMovement()
	{
		mAnimating = false;
		mVelocity = Vector2.zero;
	}

	public void SetScrollPosition(Vector2 pos)
	{
		SetScrollPositionInternal(pos, false);
	}

	public void SetScrollPositionInternal(float x, float y)
	{
		SetScrollPositionInternal(new Vector2(x, y), false);
	}

	public void SetScrollPositionInternal(Vector2 pos, bool animate)
	{
		if (mNodeToScroll == null)
		{
			return;
		}
		mInitScrollPending = false;
		pos = ClampScroll(pos);
		if (animate && DefaultAnimationSpeed > 0f)
		{
			mScrollTarget = pos;
			mAnimating = true;
			return;
		}
		mAnimating = false;
		ApplyScrollPosition(pos);
		HandleScrollComplete();
	}

	protected void ApplyScrollPosition(Vector2 pos)
	{
		mScrollPosition = pos;
		if (mNodeToScroll.Position != pos)
		{
			mNodeToScroll.Position = pos;
			if (ScrolledEvent != null)
			{
				ScrolledEvent();
			}
		}
	}

	protected void HandleScrollComplete()
	{
		Action action = ScrollCompleteAction;
		ScrollCompleteAction = null;
		if (action != null)
		{
			action();
		}
		foreach (Action a in mScrollCompleteActions.ToArray())
		{
			a();
		}
	}

	public void ScrollUp(float amount, bool animate) { SetScrollPositionInternal(ScrollPosition - new Vector2(0f, amount), animate); }
	public void ScrollDown(float amount, bool animate) { SetScrollPositionInternal(ScrollPosition + new Vector2(0f, amount), animate); }
	public void ScrollLeft(float amount, bool animate) { SetScrollPositionInternal(ScrollPosition + new Vector2(amount, 0f), animate); }
	public void ScrollRight(float amount, bool animate) { SetScrollPositionInternal(ScrollPosition - new Vector2(amount, 0f), animate); }

	public void ScrollToTop() { SetScrollPositionInternal(new Vector2(ScrollPosition.x, GetMinScrollY()), false); }
	public void ScrollToBottom() { SetScrollPositionInternal(new Vector2(ScrollPosition.x, GetMaxScrollY()), false); }
	public void ScrollToLeft() { SetScrollPositionInternal(new Vector2(GetMaxScrollX(), ScrollPosition.y), false); }

	// 0 shows the top, 1 the bottom.
	public void ScrollToPercentageY(float percentage)
	{
		SetScrollPositionInternal(new Vector2(ScrollPosition.x, Mathf.Lerp(GetMinScrollY(), GetMaxScrollY(), percentage)), false);
	}

	// 0 shows the left, 1 the right.
	public void ScrollToPercentageX(float percentage)
	{
		SetScrollPositionInternal(new Vector2(Mathf.Lerp(GetMaxScrollX(), GetMinScrollX(), percentage), ScrollPosition.y), false);
	}

	/// <summary>
	/// Centres the box (corners measured from the content's centre, y running downward) in view, as far
	/// as the limits allow.
	/// </summary>
	public void ScrollToBox(Vector2 min, Vector2 max, bool animate)
	{
		Vector2 center = (min + max) * 0.5f;
		SetScrollPositionInternal(new Vector2(-center.x, center.y), animate);
	}

	protected virtual void HandleTapStart(FUICollider collider, FTouch touch)
	{
		StopMovement();
		mTouchStarted = mAllowDragging;
		mDragging = false;
		mTouchStartPos = touch.Position;
		mLastTouchPos = touch.Position;
		mDragStartScrollPos = ScrollPosition;
		mTouchedItem = Futile.TouchManager.ProcessSingleTouch(touch, mCollider, mNodeToScroll, false);
	}

	protected virtual void HandleTapMove(FUICollider collider, FTouch touch)
	{
		if (!mTouchStarted)
		{
			return;
		}
		Vector2 delta = touch.Position - mTouchStartPos;
		if (!mDragging && delta.magnitude <= DragThreshold)
		{
			return;
		}
		mDragging = true;
		if (mTouchedItem != null)
		{
			mTouchedItem.HandleSingleTouchCanceled(touch);
			mTouchedItem = null;
		}
		mVelocity = (touch.Position - mLastTouchPos) / Mathf.Max(Time.deltaTime, 0.001f) / 1000f;
		mLastTouchPos = touch.Position;
		mInitScrollPending = false;
		ApplyScrollPosition(ClampScroll(mDragStartScrollPos + delta));
	}

	protected virtual void HandleTapEnd(FUICollider collider, FTouch touch)
	{
		bool dragged = mDragging;
		mTouchStarted = false;
		mDragging = false;
		mVelocity = Vector2.zero;
		if (dragged)
		{
			HandleScrollComplete();
		}
		else if (mTouchedItem != null)
		{
			// a tap: the item is released (or cancelled with the touch)
			FSingleTouchableInterface item = mTouchedItem;
			mTouchedItem = null;
			if (touch.Phase == TouchPhase.Canceled)
			{
				item.HandleSingleTouchCanceled(touch);
			}
			else
			{
				item.HandleSingleTouchEnded(touch);
			}
		}
	}

	// Allocates content that is about to come into view, one item a frame.
	protected virtual void DoOnePreload()
	{
	}

	// Releases up to count pieces of content that are far out of view.
	protected virtual void DoDeallocation(int count)
	{
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mAnimating && mNodeToScroll != null)
		{
			Vector2 pos = Vector2.MoveTowards(ScrollPosition, mScrollTarget, DefaultAnimationSpeed * Time.deltaTime);
			ApplyScrollPosition(pos);
			if (pos == mScrollTarget)
			{
				mAnimating = false;
				HandleScrollComplete();
			}
		}
		DoOnePreload();
		DoDeallocation(1);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	// Layout moves the content to where its docking puts it; the scroll position is put back after it.
	public override void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		base.Redraw(shouldForceDirty, shouldUpdateDepth);
		if (mNodeToScroll == null)
		{
			return;
		}
		if (mInitScrollPending)
		{
			mScrollPosition = mNodeToScroll.Position;
			mInitScrollPending = false;
		}
		else
		{
			mNodeToScroll.Position = ClampScroll(mScrollPosition);
		}
	}
}
