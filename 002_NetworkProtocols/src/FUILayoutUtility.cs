/*
 * Builds composed UI entries from plain layout and text descriptions. FUILayoutData holds a size,
 * dock, offset and rotation, and FUITextLine holds one label's text and style. FUITextLineStack
 * turns its lines into stacked labels and measures their total height. FFancyMarketingEntry
 * combines an optional background, icon and text stack. Its parts are created by the Setup methods
 * but only parented and positioned when Layout runs, so text lines must be added after
 * SetupTextLineStack and before Layout.
 */
using System.Collections.Generic;
using UnityEngine;

// <summary>
// FUILayoutData
// </summary>
public class FUILayoutData
{
	public float Rotation = 0.0f;
	
	public Vector2 Size = Vector2.zero;
	public InnerDock Dock = InnerDock.Center;
	public Vector2 Offset = Vector2.zero;
	
	public FUILayoutData()
	{	
	}
	
	public FUILayoutData(Vector2 size, InnerDock dock, Vector2 offset, float rotation = 0.0f)
	{
		Size		= size;
		Dock		= dock;
		Offset		= offset;
		Rotation	= rotation;
	}
}

// <summary>
// FUITextLine
// </summary>
public class FUITextLine
{
	public string Text = string.Empty;
	public string Font = "DefaultStyle";
	public float PointSize = 36.0f;
	public Color TextColor = Color.white;
	public FNode.Sides JustifyX;
	public bool UsesMarkup = true;
	public bool Wrap = false;
	
	public FUITextLine(
		string		text,
		string		font,
		float		pointSize,
		Color		textColor,
		FNode.Sides justifyX,
		bool		usesMarkup = true,
		bool		wrap = false)
	{		
		Text		= text;
		Font		= font;
		PointSize	= pointSize;
		TextColor	= textColor;
		JustifyX	= justifyX;
		UsesMarkup	= usesMarkup;
		Wrap		= wrap;
	}
}

/// <summary>
/// FUITextLineStack
/// </summary>
public class FUITextLineStack : FNode
{
	protected FNodeStack		mStack			= null;
	protected float				mStackMargin;
	/// <summary>
	/// Added only between consecutive lines when measuring, while mStackMargin is counted twice in
	/// Size.
	/// </summary>
	protected float				mStackItemMargin;
	
	protected List<FUITextLine> mLines			= new List<FUITextLine>();
	protected List<FLabel>		mLabels			= new List<FLabel>();

	public FUITextLineStack(string name, FNodeStack.Modes stackMode, float stackMargin, float stackItemMargin) : base(name)
	{
		// The stack gets the same item margin that Layout adds between lines when it measures
		// height.
		mStack = new FNodeStack(Name + ".Stack", stackMode, stackItemMargin);
		mStack.ExpandToFill(this);
		mStack.SetParent(this);
		
		mStackMargin		= stackMargin;
		mStackItemMargin	= stackItemMargin;
	}

	/// <summary>
	/// Set only by Layout; zero until Layout first runs.
	/// </summary>
	public Vector2	Size { get; protected set; }

	public void AddLine(FUITextLine line)
	{
		mLines.Add(line);
	}

	/// <summary>
	/// Recreates every label from mLines on each call, so lines added after a layout appear at the
	/// next one. Each label is laid out at the given width.
	/// </summary>
	public void Layout(float width)
	{
		float totalHeight = 0.0f;
		
		mStack.ClearStack();
		for(int i = 0; i < mLines.Count; i++)
		{
			FLabel cachedLabel = new FLabel(mLines[i].Font, mLines[i].Text, mLines[i].PointSize, !mLines[i].Wrap, mLines[i].UsesMarkup, false);
			cachedLabel.Color = mLines[i].TextColor;
			cachedLabel.Wrap = mLines[i].Wrap;
			cachedLabel.Justify(mLines[i].JustifyX, FNode.Sides.CenterY);
			
			cachedLabel.SetParent(this);
			// The label is docked at the given width before TextHeight is read, then unparented so
			// it can be handed to the stack.
			cachedLabel.DockInside(this, InnerDock.Center, width, 64.0f, 0.0f, 0.0f);
			
			totalHeight += cachedLabel.TextHeight;
			cachedLabel.Unparent();
			
			// Each label gets exactly its measured height in the stack, with no offset.
			mStack.StackChild(cachedLabel, new Vector2(width, cachedLabel.TextHeight), Vector2.zero);
			
			if(i < mLines.Count - 1) // dont add on the last one.
			{
				totalHeight += mStackItemMargin;
			}
		}
		
		Size = new Vector2(width, totalHeight + (2.0f * mStackMargin));
		
		MarkDirtyRecursive();
	}
}

//
// FFancyMarketingEntry
//
public class FFancyMarketingEntry : FNode
{
	/// <summary>
	/// Only LayoutData and StackedInParent come from the arguments; every part stays null until its
	/// Setup method runs.
	/// </summary>
	public FFancyMarketingEntry(string name, FUILayoutData layoutData, bool stackedInParent) : base (name)
	{
		LayoutData		= layoutData;
		Background		= null;
		Icon			= null;
		IconLayoutData	= null;
		TextLineStack   = null;
		StackedInParent = stackedInParent;
	}
	
	public FUILayoutData		LayoutData		{ get; protected set; }	
	public FSlicedSprite		Background		{ get; protected set; }
	public FSprite				Icon			{ get; protected set; }
	public FUILayoutData		IconLayoutData	{ get; protected set; }
	public FUITextLineStack		TextLineStack	{ get; protected set; }
	public bool					StackedInParent	{ get; protected set; }

	public void SetupBackground(string background, float backgroundAlpha)
	{
		Background	= new FSlicedSprite(Name + ".Background", background);
		Background.Alpha = backgroundAlpha;
		
		// Sized to fill the entry but not parented until Layout.
		Background.ExpandToFill(this);
	}
	
	public void SetupIcon(string icon, FUILayoutData layoutData)
	{
		Icon = new FSprite(Name + ".Icon", icon);
		IconLayoutData = layoutData;
	}
	
	public void SetupTextLineStack(FNodeStack.Modes stackMode, float stackMargin, float itemStackMargin)
	{
		TextLineStack = new FUITextLineStack(Name + ".TextLineStack", stackMode, stackMargin, itemStackMargin);
		TextLineStack.ExpandToFill(this);
	}
	
	public bool AddTextLine(FUITextLine textLine)
	{
		// Drops the line and returns false when SetupTextLineStack has not been called.
		if(TextLineStack == null)
		{
			return false;
		}
		
		TextLineStack.AddLine(textLine);
		
		return true;
	}
	
	/// <summary>
	/// Parents and positions only the parts whose Setup method has been called.
	/// </summary>
	public void Layout()
	{
		if(Background != null)
		{
			Background.SetParent(this);
		}
		
		if(Icon != null)
		{
			Icon.SetParent(this);		
			// SetupIcon sets IconLayoutData together with Icon, so it is non-null here.
			Icon.DockInside(this, IconLayoutData.Dock, IconLayoutData.Size, IconLayoutData.Offset);
			Icon.Rotation = IconLayoutData.Rotation;
		}
		
		if(TextLineStack != null)
		{
			TextLineStack.SetParent(this);
			TextLineStack.Layout(LayoutData.Size.x);
			
			// LayoutData is the object passed to the constructor, so the caller's instance sees
			// the new height. The width is unchanged, because the stack's Size.x is the width it
			// was given.
			LayoutData.Size = TextLineStack.Size;
		}
	}
}
