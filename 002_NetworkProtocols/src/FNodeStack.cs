using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node that lays its stacked children out one after another with a margin between them: in a
/// centred row or column, in a row growing left or right of its origin, in a column growing up
/// from its bottom, or fanned on an arc like a hand of cards. Each child keeps the size it was
/// stacked with and an extra offset.
/// </summary>
public class FNodeStack : FNode
{
	public enum Modes
	{
		Vertical,
		Horizontal,
		Left,
		Right,
		Bottom,
		Fan,
		FanUp,
		FanDown,
	}

	protected Modes mMode;
	protected float mMargin;
	protected List<FNode> mChildNodes = new List<FNode>();
	protected List<FStackEntry> mStackEntries = new List<FStackEntry>();
	protected Vector2 mStackSize = Vector2.zero;

	public Vector2 FanDimensions { get; set; }
	public float FanEndRotation { get; set; }
	public float FanRadius { get; set; }

	public FNodeStack(string name, Modes mode, float margin) : base(name)
	{
		mMode = mode;
		mMargin = margin;
	}

	public Modes Mode { get { return mMode; } }

	public float BetweenItemDefaultMargin
	{
		get { return mMargin; }
		set { mMargin = value; LayoutStack(); }
	}

	/// <summary>
	/// The extents of the stacked children, margins included.
	/// </summary>
	public Vector2 StackSize { get { return mStackSize; } }

	public List<FStackEntry> StackEntries { get { return mStackEntries; } }

	public void SetMode(Modes mode)
	{
		mMode = mode;
		LayoutStack();
	}

	public void StackChild(FNode node, Vector2 size)
	{
		StackChild(node, size, Vector2.zero);
	}

	public virtual void StackChild(FNode node, Vector2 size, Vector2 offset)
	{
		if (node == null)
		{
			return;
		}
		int index = mChildNodes.IndexOf(node);
		if (index >= 0)
		{
			mStackEntries[index].Size = size;
			mStackEntries[index].Offset = offset;
		}
		else
		{
			mChildNodes.Add(node);
			mStackEntries.Add(new FStackEntry(node, size, offset));
			node.SetParent(this);
		}
		LayoutStack();
	}

	public override void RemoveChild(FNode child)
	{
		base.RemoveChild(child);
		int index = mChildNodes.IndexOf(child);
		if (index >= 0)
		{
			mChildNodes.RemoveAt(index);
			mStackEntries.RemoveAt(index);
			LayoutStack();
		}
	}

	/// <summary>
	/// Takes every stacked child off; with cleanup their own children are taken off too.
	/// </summary>
	public virtual void ClearStack(bool cleanup = false)
	{
		FNode[] nodes = mChildNodes.ToArray();
		mChildNodes.Clear();
		mStackEntries.Clear();
		foreach (FNode node in nodes)
		{
			node.Unparent();
			if (cleanup)
			{
				node.RemoveChildren();
			}
		}
		mStackSize = Vector2.zero;
	}

	public void UpdateChildSize(FNode node, Vector2 size)
	{
		int index = mChildNodes.IndexOf(node);
		if (index >= 0)
		{
			mStackEntries[index].Size = size;
			LayoutStack();
		}
	}

	public void UpdateChildOffset(FNode node, Vector2 offset)
	{
		int index = mChildNodes.IndexOf(node);
		if (index >= 0)
		{
			mStackEntries[index].Offset = offset;
			LayoutStack();
		}
	}

	/// <summary>
	/// The layout pass places the stacked children again (a page's layout clears positions first).
	/// </summary>
	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		LayoutStack();
	}

	/// <summary>
	/// Places every stacked child by the mode.
	/// </summary>
	public virtual void LayoutStack()
	{
		int count = mChildNodes.Count;
		float totalX = 0f;
		float totalY = 0f;
		float maxX = 0f;
		float maxY = 0f;
		for (int i = 0; i < count; i++)
		{
			totalX += mStackEntries[i].Size.x + (i > 0 ? mMargin : 0f);
			totalY += mStackEntries[i].Size.y + (i > 0 ? mMargin : 0f);
			maxX = Mathf.Max(maxX, mStackEntries[i].Size.x);
			maxY = Mathf.Max(maxY, mStackEntries[i].Size.y);
		}
		bool horizontal = (mMode == Modes.Horizontal || mMode == Modes.Left || mMode == Modes.Right);
		bool fan = (mMode == Modes.Fan || mMode == Modes.FanUp || mMode == Modes.FanDown);
		mStackSize = (horizontal || fan) ? new Vector2(totalX, maxY) : new Vector2(maxX, totalY);

		float cursor;
		switch (mMode)
		{
			case Modes.Left: cursor = 0f; break;
			case Modes.Right: cursor = 0f; break;
			case Modes.Vertical: cursor = totalY * 0.5f; break;
			case Modes.Bottom: cursor = totalY; break;
			default: cursor = -totalX * 0.5f; break;
		}
		for (int i = 0; i < count; i++)
		{
			Vector2 size = mStackEntries[i].Size;
			Vector2 position;
			float rotation = 0f;
			switch (mMode)
			{
				case Modes.Left:
					position = new Vector2(cursor - size.x * 0.5f, 0f);
					cursor -= size.x + mMargin;
					break;
				case Modes.Right:
					position = new Vector2(cursor + size.x * 0.5f, 0f);
					cursor += size.x + mMargin;
					break;
				case Modes.Vertical:
				case Modes.Bottom:
					position = new Vector2(0f, cursor - size.y * 0.5f);
					cursor -= size.y + mMargin;
					break;
				case Modes.Fan:
				case Modes.FanUp:
				case Modes.FanDown:
					position = FanPosition(i, count, cursor + size.x * 0.5f, out rotation);
					cursor += size.x + mMargin;
					break;
				default:
					position = new Vector2(cursor + size.x * 0.5f, 0f);
					cursor += size.x + mMargin;
					break;
			}
			FNode node = mChildNodes[i];
			// Each child takes the size it was stacked with, so what fills it (ExpandToFill) gets
			// that size too.
			node.SetSize(size);
			node.Position = position + mStackEntries[i].Offset;
			node.Rotation = rotation;
			FVisCard card = node as FVisCard;
			if (card != null)
			{
				card.HackFinalRotation = rotation;
			}
		}
	}

	/// <summary>
	/// Along an arc of FanRadius (a straight row when there is none), rotated towards the ends by
	/// up to FanEndRotation; the whole fan is squeezed into FanDimensions' width when it is wider.
	/// </summary>
	protected Vector2 FanPosition(int index, int count, float x, out float rotation)
	{
		float width = mStackSize.x;
		if (FanDimensions.x > 0f && width > FanDimensions.x)
		{
			x *= FanDimensions.x / width;
		}
		float t = (count > 1) ? (index / (float)(count - 1)) * 2f - 1f : 0f;
		rotation = t * FanEndRotation;
		float y = 0f;
		if (FanRadius > 0f)
		{
			float angle = Mathf.Asin(Mathf.Clamp(x / FanRadius, -1f, 1f));
			y = FanRadius * (Mathf.Cos(angle) - 1f);
		}
		if (mMode == Modes.FanDown)
		{
			y = -y;
			rotation = -rotation;
		}
		return new Vector2(x, y);
	}
}
