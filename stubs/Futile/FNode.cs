// Stand-in for the Futile 2D renderer's node tree (FNode, FContainer): positions, scale, rotation, alpha, colour, extents, docking and focus; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FNode : FInputHandlerInterface, IDelayedDispose
{
	public enum Sides
	{
		Left,
		Right,
		Top,
		Bottom,
		CenterX,
		CenterY
	}

	public static bool RootMotionEnabled = false;

	protected string mName = string.Empty;
	protected FNode mParent;
	protected List<FNode> mChildren = new List<FNode>();
	protected float mX;
	protected float mY;
	protected float mScaleX = 1f;
	protected float mScaleY = 1f;
	protected float mRotation;
	protected float mAlpha = 1f;
	protected Color mColor = Color.white;
	protected bool mVisible = true;
	protected bool mOnStage;
	protected FStage mStage;
	protected int mDepth;
	protected bool mWantsFocus;
	protected bool mDeferRedraw;
	protected bool mUseConcatenatedColor = true;
	protected bool mIsDirty = true;
	protected Rect _mExtentsDoNotCallDirectly = new Rect(0f, 0f, 0f, 0f);
	protected List<FConstraint> mConstraints = new List<FConstraint>();
	protected float mConstraintWidth = -1f;
	protected float mConstraintHeight = -1f;
	protected Rect mCalculatedExtents;
	protected List<FEntityAction> mActions = new List<FEntityAction>();

	public FNode()
	{
	}

	public FNode(string name)
	{
		mName = name ?? string.Empty;
	}

	public string Name { get { return mName; } set { mName = value; } }
	public FNode Parent { get { return mParent; } }
	public FStage Stage { get { return mStage; } }
	public bool IsOnStage { get { return mOnStage; } }
	public int ChildCount { get { return mChildren.Count; } }
	public FNode GetChildAt(int index) { return mChildren[index]; }
	public int GetChildCount() { return mChildren.Count; }

	public float x { get { return mX; } set { mX = value; } }
	public float y { get { return mY; } set { mY = value; } }
	public Vector2 Position { get { return new Vector2(mX, mY); } set { mX = value.x; mY = value.y; } }
	public float ScaleX { get { return mScaleX; } set { mScaleX = value; } }
	public float ScaleY { get { return mScaleY; } set { mScaleY = value; } }
	public float Scale { get { return mScaleX; } set { mScaleX = value; mScaleY = value; } }
	public float Rotation { get { return mRotation; } set { mRotation = value; } }
	public virtual float Alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public virtual Color Color { get { return mColor; } set { mColor = value; } }
	public Color AdditiveTintColor { get; set; }
	public bool Visible { get { return mVisible; } set { mVisible = value; } }
	public bool ClipToExtents { get; set; }
	public bool NestedClipping { get; set; }
	public bool IsDirty { get { return mIsDirty; } }
	public bool Dirty { get { return mIsDirty; } }
	public bool OnStage { get { return mOnStage; } }
	public bool WantsFocus { get { return mWantsFocus; } set { mWantsFocus = value; } }
	public float sortZ { get; set; }
	public float SkewX { get; set; }
	public bool NoRenderLayerSharing { get; set; }
	public FNode RootMotion { get; protected set; }

	// what the code that made the node keeps on it
	public object mData;

	// the global transform of this node: where its x and y axes and its origin lie on the stage
	public FMatrix ConcatenatedMatrix
	{
		get
		{
			Vector2 origin = LocalToGlobal(Vector2.zero);
			Vector2 xAxis = LocalToGlobal(new Vector2(1f, 0f)) - origin;
			Vector2 yAxis = LocalToGlobal(new Vector2(0f, 1f)) - origin;
			return new FMatrix { a = xAxis.x, b = xAxis.y, c = yAxis.x, d = yAxis.y, tx = origin.x, ty = origin.y };
		}
	}

	// the sepia effect darkens what lies under this node while it is on stage
	public bool SepiaUnder
	{
		get { return mSepiaUnder; }
		set
		{
			mSepiaUnder = value;
			if (mStage != null)
			{
				if (value)
				{
					mStage.SepiaUnderNode = this;
				}
				else if (mStage.SepiaUnderNode == this)
				{
					mStage.SepiaUnderNode = null;
				}
			}
		}
	}

	bool mSepiaUnder;

	public float ConcatenatedAlpha
	{
		get { return mParent == null ? mAlpha : mAlpha * mParent.ConcatenatedAlpha; }
	}

	public virtual int TouchPriority { get { return mDepth; } set { } }

	// children ------------------------------------------------------------------

	public void SetParent(FNode parent)
	{
		if (parent == mParent)
		{
			return;
		}
		if (mParent != null)
		{
			mParent.RemoveChild(this);
		}
		if (parent != null)
		{
			parent.AddChild(this);
		}
	}

	public void Unparent()
	{
		if (mParent != null)
		{
			mParent.RemoveChild(this);
		}
	}

	public bool HasParent
	{
		get { return mParent != null; }
	}

	public bool HasParentInHierarchy(FNode node)
	{
		for (FNode p = mParent; p != null; p = p.mParent)
		{
			if (p == node)
			{
				return true;
			}
		}
		return false;
	}

	public virtual void AddChild(FNode child)
	{
		AddChildAtIndex(child, mChildren.Count);
	}

	public virtual void AddChildAtIndex(FNode child, int index)
	{
		if (child.mParent == this)
		{
			mChildren.Remove(child);
			mChildren.Insert(Math.Min(index, mChildren.Count), child);
			return;
		}
		if (child.mParent != null)
		{
			child.mParent.RemoveChild(child);
		}
		child.mParent = this;
		mChildren.Insert(Math.Min(index, mChildren.Count), child);
		if (mOnStage)
		{
			child.SetStage(mStage);
			child.HandleAddedToStage();
		}
		MarkDirtyRecursive();
	}

	public virtual void RemoveChild(FNode child)
	{
		if (child.mParent != this)
		{
			return;
		}
		if (child.mOnStage)
		{
			child.HandleRemovedFromStage();
		}
		child.mParent = null;
		mChildren.Remove(child);
	}

	public void RemoveChildren()
	{
		foreach (FNode child in mChildren.ToArray())
		{
			RemoveChild(child);
		}
	}

	public void MoveToTop()
	{
		if (mParent != null)
		{
			mParent.AddChildAtIndex(this, mParent.mChildren.Count);
		}
	}

	public void MoveToBottom()
	{
		if (mParent != null)
		{
			mParent.AddChildAtIndex(this, 0);
		}
	}

	protected void SetStage(FStage stage)
	{
		mStage = stage;
		foreach (FNode child in mChildren)
		{
			child.SetStage(stage);
		}
	}

	public virtual void HandleAddedToStage()
	{
		mOnStage = true;
		mIsDirty = true;
		if (mSepiaUnder && mStage != null)
		{
			mStage.SepiaUnderNode = this;
		}
		foreach (FNode child in mChildren.ToArray())
		{
			child.mStage = mStage;
			child.HandleAddedToStage();
		}
	}

	public virtual void HandleRemovedFromStage()
	{
		mOnStage = false;
		foreach (FNode child in mChildren.ToArray())
		{
			child.HandleRemovedFromStage();
		}
		if (Futile.Instance != null)
		{
			Futile.Instance.RemoveFocusNode(this);
		}
		if (mStage != null && mStage.SepiaUnderNode == this)
		{
			mStage.SepiaUnderNode = null;
		}
		mStage = null;
	}

	// coordinates -------------------------------------------------------------------

	// this node's space to its parent's space
	public Vector2 LocalToParent(Vector2 local)
	{
		float sx = local.x * mScaleX, sy = local.y * mScaleY;
		float radians = -mRotation * Mathf.Deg2Rad;
		float cos = Mathf.Cos(radians), sin = Mathf.Sin(radians);
		return new Vector2(mX + sx * cos - sy * sin, mY + sx * sin + sy * cos);
	}

	public Vector2 ParentToLocal(Vector2 parentPoint)
	{
		float dx = parentPoint.x - mX, dy = parentPoint.y - mY;
		float radians = mRotation * Mathf.Deg2Rad;
		float cos = Mathf.Cos(radians), sin = Mathf.Sin(radians);
		float rx = dx * cos - dy * sin, ry = dx * sin + dy * cos;
		return new Vector2(mScaleX != 0f ? rx / mScaleX : 0f, mScaleY != 0f ? ry / mScaleY : 0f);
	}

	public Vector2 LocalToGlobal(Vector2 local)
	{
		Vector2 point = local;
		for (FNode n = this; n != null; n = n.mParent)
		{
			point = n.LocalToParent(point);
		}
		return point;
	}

	public Vector2 GlobalToLocal(Vector2 global)
	{
		List<FNode> chain = new List<FNode>();
		for (FNode n = this; n != null; n = n.mParent)
		{
			chain.Add(n);
		}
		Vector2 point = global;
		for (int i = chain.Count - 1; i >= 0; i--)
		{
			point = chain[i].ParentToLocal(point);
		}
		return point;
	}

	// screen pixels (origin bottom left) from this node's space, and back
	public Vector2 LocalToScreen(Vector2 local)
	{
		return Futile.GlobalPosToScreen(LocalToGlobal(local));
	}

	public Vector2 ScreenToLocal(Vector2 screen)
	{
		Vector2 global = new Vector2((screen.x - Futile.Screen.OriginX * Futile.Screen.PixelWidth) * Futile.DisplayScaleInverse, (screen.y - Futile.Screen.OriginY * Futile.Screen.PixelHeight) * Futile.DisplayScaleInverse);
		return GlobalToLocal(global);
	}

	// grows min and max (screen pixels) to hold this node's extents, and its children's when asked
	public virtual void CalculateExtentsInScreenSpace(ref Vector2 min, ref Vector2 max, bool recursive)
	{
		Rect r = _mExtentsDoNotCallDirectly;
		foreach (Vector2 corner in new Vector2[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax) })
		{
			Vector2 p = LocalToScreen(corner);
			min = Vector2.Min(min, p);
			max = Vector2.Max(max, p);
		}
		if (recursive)
		{
			foreach (FNode child in mChildren)
			{
				child.CalculateExtentsInScreenSpace(ref min, ref max, true);
			}
		}
	}

	public Vector2 OtherToLocal(FNode other, Vector2 otherPoint)
	{
		return GlobalToLocal(other.LocalToGlobal(otherPoint));
	}

	// extents and docking -------------------------------------------------------------

	public Rect Extents { get { return _mExtentsDoNotCallDirectly; } set { _mExtentsDoNotCallDirectly = value; } }
	public float Width { get { return _mExtentsDoNotCallDirectly.width; } }
	public float Height { get { return _mExtentsDoNotCallDirectly.height; } }

	public void SetSize(float width, float height)
	{
		_mExtentsDoNotCallDirectly = new Rect(-width / 2f, -height / 2f, width, height);
		mIsDirty = true;
	}

	public void SetSize(int width, int height)
	{
		SetSize((float)width, (float)height);
	}

	public void SetSize(Vector2 size)
	{
		SetSize(size.x, size.y);
	}

	public bool HasConstraints()
	{
		return mConstraints.Count > 0;
	}

	public void ClearConstraints()
	{
		mConstraints.Clear();
		mDockOrder = 0;
		mConstraintWidth = -1f;
		mConstraintHeight = -1f;
	}

	public void AddConstraint(FConstraint constraint)
	{
		mConstraints.RemoveAll(c => c.Side == constraint.Side);
		mConstraints.Add(constraint);
		mIsDirty = true;
	}

	public static FNode.Sides GetSideFromHorizSide(HorizSide side)
	{
		switch (side)
		{
			case HorizSide.Left: return Sides.Left;
			case HorizSide.Right: return Sides.Right;
			default: return Sides.CenterX;
		}
	}

	// where a side of this node lies in its parent's space
	public float GetSide(Sides side)
	{
		Rect r = RectInParent();
		switch (side)
		{
			case Sides.Left: return r.xMin;
			case Sides.Right: return r.xMax;
			case Sides.Top: return r.yMax;
			case Sides.Bottom: return r.yMin;
			case Sides.CenterX: return r.center.x;
			default: return r.center.y;
		}
	}

	protected Rect RectInParent()
	{
		Vector2 a = LocalToParent(new Vector2(_mExtentsDoNotCallDirectly.xMin, _mExtentsDoNotCallDirectly.yMin));
		Vector2 b = LocalToParent(new Vector2(_mExtentsDoNotCallDirectly.xMax, _mExtentsDoNotCallDirectly.yMax));
		return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
	}

	// the side of another node, in this node's parent space
	float SideOf(FNode other, Sides side)
	{
		Rect r = other._mExtentsDoNotCallDirectly;
		Vector2 local;
		switch (side)
		{
			case Sides.Left: local = new Vector2(r.xMin, r.center.y); break;
			case Sides.Right: local = new Vector2(r.xMax, r.center.y); break;
			case Sides.Top: local = new Vector2(r.center.x, r.yMax); break;
			case Sides.Bottom: local = new Vector2(r.center.x, r.yMin); break;
			default: local = r.center; break;
		}
		Vector2 global = other.LocalToGlobal(local);
		Vector2 mine = mParent != null ? mParent.GlobalToLocal(global) : global;
		return side == Sides.Left || side == Sides.Right || side == Sides.CenterX ? mine.x : mine.y;
	}

	public void DockInside(FNode target, InnerDock dock, float width, float height, float xShift = 0f, float yShift = 0f)
	{
		KeepDockedFromTopLeft();
		ClearConstraints();
		mConstraintWidth = width;
		mConstraintHeight = height;
		Sides horizontal = Sides.CenterX, vertical = Sides.CenterY;
		switch (dock)
		{
			case InnerDock.TopLeft: horizontal = Sides.Left; vertical = Sides.Top; break;
			case InnerDock.Top: vertical = Sides.Top; break;
			case InnerDock.TopRight: horizontal = Sides.Right; vertical = Sides.Top; break;
			case InnerDock.Left: horizontal = Sides.Left; break;
			case InnerDock.Right: horizontal = Sides.Right; break;
			case InnerDock.BottomLeft: horizontal = Sides.Left; vertical = Sides.Bottom; break;
			case InnerDock.Bottom: vertical = Sides.Bottom; break;
			case InnerDock.BottomRight: horizontal = Sides.Right; vertical = Sides.Bottom; break;
		}
		mConstraints.Add(new FConstraint(horizontal, target, horizontal, xShift));
		mConstraints.Add(new FConstraint(vertical, target, vertical, yShift));
		mDockOrder = ++sDockOrder;
		SelfResizeExtents();
	}

	static int sDockOrder;
	// when this node was last docked inside another (0: never)
	protected int mDockOrder;

	// A node docked at this node's bottom-left since this node's last dock, i.e. before this node is
	// sized anew (as a scroll list's rows are docked in its content node before the content is sized
	// to them), keeps its offsets from this node's top-left, not from the bottom of its final size.
	void KeepDockedFromTopLeft()
	{
		if (mDockOrder == 0)
		{
			return;
		}
		foreach (FNode child in mChildren)
		{
			if (child.mDockOrder > mDockOrder && child.mConstraints.Exists(c => c.Constraint == this && c.Side == Sides.Left && c.ConstraintSide == Sides.Left))
			{
				foreach (FConstraint c in child.mConstraints)
				{
					if (c.Constraint == this && c.Side == Sides.Bottom && c.ConstraintSide == Sides.Bottom)
					{
						c.Side = Sides.Top;
						c.ConstraintSide = Sides.Top;
					}
				}
			}
		}
	}

	public void DockInside(FNode target, InnerDock dock, Vector2 size, float xShift = 0f, float yShift = 0f)
	{
		DockInside(target, dock, size.x, size.y, xShift, yShift);
	}

	public void DockInside(FNode target, InnerDock dock, Vector2 size, Vector2 offset)
	{
		DockInside(target, dock, size.x, size.y, offset.x, offset.y);
	}

	public void DockInside(FNode target, InnerDock dock, float width, float height, Vector2 offset)
	{
		DockInside(target, dock, width, height, offset.x, offset.y);
	}

	public void DockOutside(FNode target, OuterDock dock, float width, float height, float xShift = 0f, float yShift = 0f)
	{
		ClearConstraints();
		mConstraintWidth = width;
		mConstraintHeight = height;
		Sides mySideX = Sides.CenterX, targetSideX = Sides.CenterX, mySideY = Sides.CenterY, targetSideY = Sides.CenterY;
		string name = dock.ToString();
		if (name.StartsWith("Top")) { mySideY = Sides.Bottom; targetSideY = Sides.Top; }
		else if (name.StartsWith("Bottom")) { mySideY = Sides.Top; targetSideY = Sides.Bottom; }
		else if (name.StartsWith("Left")) { mySideX = Sides.Right; targetSideX = Sides.Left; }
		else if (name.StartsWith("Right")) { mySideX = Sides.Left; targetSideX = Sides.Right; }
		if (name == "TopLeft" || name == "BottomLeft") { mySideX = Sides.Right; targetSideX = Sides.Left; }
		if (name == "TopRight" || name == "BottomRight") { mySideX = Sides.Left; targetSideX = Sides.Right; }
		if (name.EndsWith("AlignLeft")) { mySideX = Sides.Left; targetSideX = Sides.Left; }
		if (name.EndsWith("AlignRight")) { mySideX = Sides.Right; targetSideX = Sides.Right; }
		if (name.EndsWith("AlignTop")) { mySideY = Sides.Top; targetSideY = Sides.Top; }
		if (name.EndsWith("AlignBottom")) { mySideY = Sides.Bottom; targetSideY = Sides.Bottom; }
		mConstraints.Add(new FConstraint(mySideX, target, targetSideX, xShift));
		mConstraints.Add(new FConstraint(mySideY, target, targetSideY, yShift));
		SelfResizeExtents();
	}

	public void DockOutside(FNode target, OuterDock dock, Vector2 size, Vector2 offset)
	{
		DockOutside(target, dock, size.x, size.y, offset.x, offset.y);
	}

	public void DockOutside(FNode target, OuterDock dock, Vector2 size, float xShift = 0f, float yShift = 0f)
	{
		DockOutside(target, dock, size.x, size.y, xShift, yShift);
	}

	// each edge follows a side of another node (left, right, top, bottom), plus its offset
	public void DockCustom(FNode leftNode, HorizSide leftSide, float leftOffset, FNode rightNode, HorizSide rightSide, float rightOffset, FNode topNode, VertSide topSide, float topOffset, FNode bottomNode, VertSide bottomSide, float bottomOffset = 0f)
	{
		ClearConstraints();
		mConstraints.Add(new FConstraint(Sides.Left, leftNode, GetSideFromHorizSide(leftSide), leftOffset));
		mConstraints.Add(new FConstraint(Sides.Right, rightNode, GetSideFromHorizSide(rightSide), rightOffset));
		mConstraints.Add(new FConstraint(Sides.Top, topNode, GetSideFromVertSide(topSide), topOffset));
		mConstraints.Add(new FConstraint(Sides.Bottom, bottomNode, GetSideFromVertSide(bottomSide), bottomOffset));
		SelfResizeExtents();
	}

	public static FNode.Sides GetSideFromVertSide(VertSide side)
	{
		switch (side)
		{
			case VertSide.Top: return Sides.Top;
			case VertSide.Bottom: return Sides.Bottom;
			default: return Sides.CenterY;
		}
	}

	public void RemoveConstraints()
	{
		ClearConstraints();
	}

	// lays this node and everything under it out again from their constraints
	public void ResizeConstraintsInGraph()
	{
		SelfResizeExtents();
		foreach (FNode child in mChildren.ToArray())
		{
			child.ResizeConstraintsInGraph();
		}
	}

	// a constraint that leaves an axis open
	protected virtual bool HasConstraintError()
	{
		return HasConstraints() && !CalculateExtents();
	}

	public void SetExtents(float x, float y, float width, float height)
	{
		_mExtentsDoNotCallDirectly = new Rect(x, y, width, height);
		mIsDirty = true;
	}

	public void ClearPosition()
	{
		mX = 0f;
		mY = 0f;
	}

	public void ClearPositionRecursive()
	{
		ClearPosition();
		foreach (FNode child in mChildren)
		{
			child.ClearPositionRecursive();
		}
	}

	public void ExpandToFill(FNode target)
	{
		ExpandToFill(target, 0f, 0f);
	}

	public void ExpandToFill(FNode target, float padding)
	{
		ExpandToFill(target, padding, padding);
	}

	// padding moves each side inwards; a negative padding leaves room outside
	public void ExpandToFill(FNode target, float paddingX, float paddingY)
	{
		ClearConstraints();
		mConstraints.Add(new FConstraint(Sides.Left, target, Sides.Left, paddingX));
		mConstraints.Add(new FConstraint(Sides.Right, target, Sides.Right, -paddingX));
		mConstraints.Add(new FConstraint(Sides.Bottom, target, Sides.Bottom, paddingY));
		mConstraints.Add(new FConstraint(Sides.Top, target, Sides.Top, -paddingY));
		SelfResizeExtents();
	}

	// Works out the rect (in the parent's space) that the constraints ask for; false when one axis is left open.
	public virtual bool CalculateExtents()
	{
		float? left = null, right = null, bottom = null, top = null, centerX = null, centerY = null;
		foreach (FConstraint c in mConstraints)
		{
			if (c.Constraint == null)
			{
				continue;
			}
			float value = SideOf(c.Constraint, c.ConstraintSide) + c.ConstraintOffset;
			switch (c.Side)
			{
				case Sides.Left: left = value; break;
				case Sides.Right: right = value; break;
				case Sides.Bottom: bottom = value; break;
				case Sides.Top: top = value; break;
				case Sides.CenterX: centerX = value; break;
				case Sides.CenterY: centerY = value; break;
			}
		}
		float xMin, xMax, yMin, yMax;
		if (!Resolve(left, right, centerX, mConstraintWidth >= 0f ? mConstraintWidth : _mExtentsDoNotCallDirectly.width, out xMin, out xMax) ||
			!Resolve(bottom, top, centerY, mConstraintHeight >= 0f ? mConstraintHeight : _mExtentsDoNotCallDirectly.height, out yMin, out yMax))
		{
			return false;
		}
		mCalculatedExtents = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
		return true;
	}

	static bool Resolve(float? min, float? max, float? center, float size, out float resultMin, out float resultMax)
	{
		resultMin = resultMax = 0f;
		if (min.HasValue && max.HasValue) { resultMin = min.Value; resultMax = max.Value; }
		else if (min.HasValue) { resultMin = min.Value; resultMax = min.Value + size; }
		else if (max.HasValue) { resultMin = max.Value - size; resultMax = max.Value; }
		else if (center.HasValue) { resultMin = center.Value - size / 2f; resultMax = center.Value + size / 2f; }
		else return false;
		return true;
	}

	// the calculated rect in this node's own space (from where it stands now), which becomes its extents
	protected Rect GetExtentsForSelfResizeOverload()
	{
		_mExtentsDoNotCallDirectly = new Rect(mCalculatedExtents.xMin - mX, mCalculatedExtents.yMin - mY, mCalculatedExtents.width, mCalculatedExtents.height);
		return _mExtentsDoNotCallDirectly;
	}

	// Moves and sizes this node to what its constraints ask for.
	public virtual void SelfResizeExtents()
	{
		if (HasConstraints() && CalculateExtents())
		{
			Vector2 center = mCalculatedExtents.center;
			mX = center.x;
			mY = center.y;
			GetExtentsForSelfResizeOverload();
		}
	}

	public void MarkDirtyRecursive()
	{
		mIsDirty = true;
		foreach (FNode child in mChildren)
		{
			child.MarkDirtyRecursive();
		}
	}

	public virtual void Redraw(bool shouldForceDirty, bool shouldUpdateDepth, bool depthChangeNeeded)
	{
		Redraw(shouldForceDirty, shouldUpdateDepth || depthChangeNeeded);
	}

	// Lays out dirty nodes top-down and numbers the nodes in drawing order.
	public virtual void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		if (mDeferRedraw)
		{
			mDeferRedraw = false;
			return;
		}
		if (mIsDirty || shouldForceDirty)
		{
			SelfResizeExtents();
			mIsDirty = false;
			shouldForceDirty = true;
		}
		if (mStage != null)
		{
			mDepth = mStage.NextDepth();
		}
		PrimeAtlas();
		PopulateRenderLayer();
		bool clipped = ClipToExtents && Futile.Screen != null;
		if (clipped)
		{
			Vector2 min = LocalToGlobal(new Vector2(_mExtentsDoNotCallDirectly.xMin, _mExtentsDoNotCallDirectly.yMin));
			Vector2 max = LocalToGlobal(new Vector2(_mExtentsDoNotCallDirectly.xMax, _mExtentsDoNotCallDirectly.yMax));
			Futile.StartRedraw(this, min.x, min.y, max.x, max.y);
		}
		else
		{
			Futile.StartRedraw(this);
		}
		foreach (FNode child in mChildren.ToArray())
		{
			if (child.mVisible)
			{
				child.Redraw(shouldForceDirty, shouldUpdateDepth);
			}
		}
		Futile.StopRedraw(clipped);
	}

	public void SetRotation(float rotation)
	{
		mRotation = rotation;
	}

	public void SetMatrixDirty()
	{
		mIsDirty = true;
	}

	public void MarkDirty()
	{
		mIsDirty = true;
	}

	public void SetVisibleRecursive(bool visible)
	{
		mVisible = visible;
		foreach (FNode child in mChildren)
		{
			child.SetVisibleRecursive(visible);
		}
	}

	public void SetNestedClippingRecursive(bool enable)
	{
		NestedClipping = enable;
		foreach (FNode child in mChildren)
		{
			child.SetNestedClippingRecursive(enable);
		}
	}

	public bool DebugMe { get; set; }

	public void SetDebugMeRecursive(bool debugMe)
	{
		DebugMe = debugMe;
		foreach (FNode child in mChildren)
		{
			child.SetDebugMeRecursive(debugMe);
		}
	}

	public void PrimeAtlasRecursive()
	{
		PrimeAtlas();
		foreach (FNode child in mChildren)
		{
			child.PrimeAtlasRecursive();
		}
	}

	// runs the routine on Futile's engine object, as nodes are no engine objects themselves
	public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
	{
		return Futile.Instance.StartCoroutine(routine);
	}

	// render layers are not shared with other nodes (nothing is drawn, so only the flag is kept)
	public void DisableRenderLayerSharingRecursive(bool disable = true)
	{
		NoRenderLayerSharing = disable;
		foreach (FNode child in mChildren)
		{
			child.DisableRenderLayerSharingRecursive(disable);
		}
	}

	// the node that moves this subtree's 3D objects along with it
	public virtual void SetRootMotionRecursive(FNode refMotion)
	{
		RootMotion = refMotion;
		foreach (FNode child in mChildren)
		{
			child.SetRootMotionRecursive(refMotion);
		}
	}

	public virtual void SetRootMotionRecursive()
	{
		SetRootMotionRecursive(RootMotion);
	}

	public virtual void SetRootMotionRecursiveThisAsRoot()
	{
		SetRootMotionRecursive(this);
	}

	public void DisableRootMotionRecursive()
	{
		SetRootMotionRecursive(null);
	}

	public virtual void Refresh()
	{
	}

	/// <summary>
	/// Builds an engine object for this node (each child node too when recursive), with an
	/// F3DTracker on each tying it to its node; a given object and tracker are refilled, their
	/// parts the build does not reuse are dropped. Nothing is drawn, so the objects hold no meshes.
	/// </summary>
	public GameObject Make3D(bool recursive, bool updateDepths, F3DTracker reuseTracker, GameObject reuseGO, bool ghost)
	{
		GameObject go = reuseGO != null ? reuseGO : new GameObject(mName);
		F3DTracker tracker = reuseTracker != null ? reuseTracker : go.GetComponent<F3DTracker>();
		if (tracker == null)
		{
			tracker = go.AddComponent<F3DTracker>();
		}
		tracker.PrepForRecycle();
		tracker.Node = this;
		tracker.Recycled = true;
		if (recursive)
		{
			for (int i = 0; i < mChildren.Count; i++)
			{
				F3DTracker old = i < tracker.ChildTrackers.Count ? tracker.ChildTrackers[i] : null;
				GameObject childGO = mChildren[i].Make3D(true, false, old, old != null ? old.gameObject : null, ghost);
				childGO.transform.SetParent(go.transform, false);
				childGO.transform.localPosition = new Vector3(mChildren[i].x, mChildren[i].y, 0f);
				if (old == null)
				{
					tracker.ChildTrackers.Add(childGO.GetComponent<F3DTracker>());
				}
			}
			tracker.CleanUnRecycled();
		}
		if (updateDepths)
		{
			tracker.UpdateDepths();
		}
		return go;
	}

	// input handling: a node that uses this frame's input returns true
	public virtual bool HandleInput()
	{
		return false;
	}

	// takes the node out of its parent and drops its actions, and its children's
	public virtual void Dispose()
	{
		RemoveAllActions();
		Unparent();
		foreach (FNode child in mChildren.ToArray())
		{
			child.Dispose();
		}
	}

	public virtual void DelayedDispose()
	{
		Dispose();
	}

	public static void Cleanup(FNode node)
	{
		if (node != null)
		{
			node.Dispose();
		}
	}

	// the node cleans itself up once the time is over
	public void BeginLifespan(float seconds)
	{
		AddAction(new FEntityActionLifespan(seconds));
	}

	class FEntityActionLifespan : FEntityAction
	{
		float mLeft;

		public FEntityActionLifespan(float seconds)
		{
			mLeft = seconds;
		}

		public override bool Update(float dt)
		{
			mLeft -= dt;
			if (mLeft > 0f)
			{
				return false;
			}
			Cleanup((FNode)mTarget);
			return true;
		}
	}

	protected virtual void PrimeAtlas()
	{
	}

	/// <summary>
	/// An empty body here; in Futile, sprites and labels override this to write their vertices into
	/// a render layer, so in this stub nothing reaches the screen.
	/// </summary>
	public virtual void PopulateRenderLayer()
	{
	}

	protected virtual void HandleUpdate()
	{
	}

	// focus and keys -------------------------------------------------------------------

	public virtual bool CanGainFocus()
	{
		return mWantsFocus;
	}

	public virtual void HandleGainFocus()
	{
		if (Futile.Instance != null)
		{
			Futile.Instance.AddSignalKeyInput(HandleKeyInput);
		}
	}

	public virtual void HandleLoseFocus()
	{
		if (Futile.Instance != null)
		{
			Futile.Instance.RemoveSignalKeyInput(HandleKeyInput);
		}
	}

	public virtual void HandleKeyInput(string input)
	{
	}

	// actions ---------------------------------------------------------------------------

	public virtual void AddAction(FEntityAction action)
	{
		mActions.Add(action);
		action.Start(this);
		if (mActions.Count == 1 && Futile.Instance != null)
		{
			Futile.Instance.AddSignalUpdate(UpdateActions);
		}
	}

	public virtual void RemoveAction(FEntityAction action)
	{
		mActions.Remove(action);
	}

	public void RemoveAllActions()
	{
		mActions.Clear();
	}

	// finish: the actions jump to their ends first; else they stop where they are
	public void StopAllActions(bool finish = true)
	{
		FEntityAction[] actions = mActions.ToArray();
		mActions.Clear();
		if (finish)
		{
			foreach (FEntityAction action in actions)
			{
				action.Finish();
			}
		}
	}

	public void FinishAllActions()
	{
		StopAllActions(true);
	}

	public void StopTweenActionsOfProperty(string property)
	{
		mActions.RemoveAll(a => a.TweensProperty(property));
	}

	// drops the tweens running on this node (its tween actions and GoKit tweens), and on its children when recursive
	public void KillTweens(bool recursive)
	{
		mActions.RemoveAll(a => a.TweensProperty(null));
		Go.killAllTweensWithTarget(this);
		if (recursive)
		{
			foreach (FNode child in mChildren)
			{
				child.KillTweens(true);
			}
		}
	}

	// finish: the actions jump to their ends first (see StopAllActions)
	public void RemoveAllActionsRecursive(bool finish = false)
	{
		StopAllActions(finish);
		foreach (FNode child in mChildren)
		{
			child.RemoveAllActionsRecursive(finish);
		}
	}

	public bool HasActions { get { return mActions.Count > 0; } }

	// the actions running on the node
	public List<FEntityAction> EntityActionList { get { return mActions; } }

	void UpdateActions()
	{
		foreach (FEntityAction action in mActions.ToArray())
		{
			if (action.Update(Time.deltaTime))
			{
				mActions.Remove(action);
			}
		}
		if (mActions.Count == 0 && Futile.Instance != null)
		{
			Futile.Instance.RemoveSignalUpdate(UpdateActions);
		}
	}

	public override string ToString()
	{
		return GetType().Name + "(" + mName + ")";
	}
}

public class FContainer : FNode
{
	public FContainer()
	{
	}

	public FContainer(string name) : base(name)
	{
	}
}
