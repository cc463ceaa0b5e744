/*
 * Builds tooltip panels from lists of line descriptions. FUITooltipLine carries each line's text
 * and styling, and FUITooltip.Show rebuilds one label per line under a sliced background sprite,
 * stacking them downward and sizing the panel from their summed heights plus margins. The
 * background and optional border are re-docked at the start and end of each Show to match the new
 * size. FUITooltipDialog adds a collider behind the text that closes the dialog on press unless a
 * callback was registered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Read-only text and style for one tooltip line; being a struct, each list entry is its own copy.
/// </summary>
public struct FUITooltipLine{
	private string mText;
	private bool mUsesMarkup;
	private bool mWrap;
	private string mFontName;
	private float mPointSize;
	private Color mTextColor;
	private HorizSide mJustifyX;

	public FUITooltipLine(string text, bool usesMarkup, bool wrap, string fontName, float pointSize) : this(text, usesMarkup, wrap, fontName, pointSize, Color.white, HorizSide.CenterX) {
	}

	public FUITooltipLine(string text, bool usesMarkup, bool wrap, string fontName, float pointSize, Color textColor, HorizSide justifyX = HorizSide.CenterX) {
		// Null text is stored as an empty string, so Text never returns null.
		this.mText = text == null ? string.Empty : text;
		this.mUsesMarkup = usesMarkup;
		this.mWrap = wrap;
		this.mFontName = fontName;
		this.mPointSize = pointSize;
		this.mTextColor = textColor;
		this.mJustifyX = justifyX;
	}

	public string Text{ get { return mText; } }
	
	public bool UsesMarkup { get { return mUsesMarkup; } }
	
	public bool Wrap { get { return mWrap; } }
	
	public string FontName { get { return mFontName; } }

	public float PointSize { get { return mPointSize; } }

	public Color TextColor { get { return mTextColor; } }

	public HorizSide JustifyX { get { return mJustifyX; } }

}

public class FUITooltip : FNode
{	
	
	protected const string cBackgroundImage 	= "HitPointBack2.png";
	
	protected Vector2 mTooltipSize;
	
	protected FSlicedSprite mBackground;
	
	protected FSlicedSprite mBorder;

	protected Vector2 mMargin;
	
	protected readonly Vector2 cDefaultBackgroundMargin = new Vector2(16f, 16f);
	
	public FUITooltip(string name) : base(name) 
	{
		mBackground = new FSlicedSprite(name+".Background", cBackgroundImage, -1);
		mBackground.SetParent(this);
		
		mMargin = cDefaultBackgroundMargin;
		
		mDeferRedraw = true;
		
		mUseConcatenatedColor = false;
	}
	
	//create a custom tooltip background from other images
	public FUITooltip(string name, string background, string border, Vector2 margin) : base(name)
	{
		mBackground = new FSlicedSprite(background, -1);
		mBackground.SetParent(this);
		if(!string.IsNullOrEmpty(border))
		{
			mBorder = new FSlicedSprite(border, -1);
			mBorder.SetParent(mBackground);
		}

		mMargin = margin;
		
		mDeferRedraw = true;
		
		mUseConcatenatedColor = false;
	}
	
	public Vector2 TooltipSize{ get { return mTooltipSize; } }
	
	public virtual void Show(float textWidth, List<FUITooltipLine> textLines)
	{
		mBackground.SetParent(this);
		// Docks to the size from the previous Show, since mTooltipSize is only recomputed further
		// down.
		mBackground.DockInside(this, InnerDock.Center, this.TooltipSize, 0f, 0f);
		// Clears the previous Show's labels; this also detaches the border, which is why it is
		// reparented just after.
		mBackground.RemoveChildren();
		if(mBorder != null)
		{
			mBorder.SetParent(mBackground);
			mBorder.DockInside(mBackground, InnerDock.Center, this.TooltipSize, 0f, 0f);
		}

		// A negative width is clamped to zero.
		textWidth = Mathf.Max(textWidth, 0f);
			
		// The running height starts at the top margin and doubles as the downward offset for the
		// next label.
		float textHeight = mMargin.y;
		
		if(textLines != null)
		{
			for(int i = 0; i < textLines.Count; ++i)
			{
				FLabel newLine = new FLabel(textLines[i].FontName, textLines[i].Text, textLines[i].PointSize, false, textLines[i].UsesMarkup, false);
				newLine.SetParent(mBackground);
				newLine.Color = textLines[i].TextColor;// always set color before anchoring so that if compound, color propogates down to the kids
				newLine.Wrap = textLines[i].Wrap;
				newLine.Justify(GetSideFromHorizSide(textLines[i].JustifyX), FNode.Sides.CenterY);
				// Docked first with a placeholder height of 100, then again with its measured
				// TextHeight, offset down by the height stacked so far.
				newLine.DockInside(mBackground, InnerDock.Top, textWidth, 100, 0f,0f);
				newLine.DockInside(mBackground, InnerDock.Top, textWidth, newLine.TextHeight, 0f, -textHeight);
				
				textHeight += newLine.TextHeight;
			}
		}
		
		textHeight += mMargin.y;
		
		// Example: width 400, margins (16,16) and two 40-high lines give 16+40+40+16 = 112, so the
		// size is (432, 112).
		mTooltipSize = new Vector2(textWidth+2f*mMargin.x, textHeight);
		
		mBackground.DockInside(this, InnerDock.Center, this.TooltipSize, 0f, 0f);
		
		if(mBorder != null)
		{
			mBorder.DockInside(mBackground, InnerDock.Center, this.TooltipSize, 0f, 0f);
		}
		
		MarkDirtyRecursive();
	}
}

public class FUITooltipDialog : FUITooltip
{
	protected event Action mPressCallback;
	
	protected FUICollider mBackgroundCollider;	
	
	/// <summary>
	/// With screenCollider the collider is centered at twice the screen size, catching presses well
	/// beyond the dialog; otherwise it only fills the dialog.
	/// </summary>
	public FUITooltipDialog(string name, bool screenCollider = true) : base(name)
	{
		mBackgroundCollider = new FUICollider(this.Name+".BackgroundCollider");
		if(screenCollider)
			mBackgroundCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size*2f, 0f, 0f);
		else
			mBackgroundCollider.ExpandToFill(this, 0f, 0f);
		
		mBackgroundCollider.AddSignalPress( HandleBackgroundColliderPress );
		mBackgroundCollider.SetParent(this);
	}
	
	public void AddPressCallback(Action a)
	{
		// Removing first keeps one subscription per delegate.
		mPressCallback -= a;
		mPressCallback += a;
	}
	
	public override void Show(float textWidth, List<FUITooltipLine> textLines)
	{
		//the tooltip show background logic actually moves the bg sprite to the top every time its called.
		//for this tooltip, we want the bg sprite to work as a background with one of our labels on top of it,
		//so we're undoing that by going back to the bottom

		base.Show(textWidth,textLines);
		
		mBackground.MoveToBottom();
	}
	
	protected void HandleBackgroundColliderPress(FUICollider button, FTouch touch)
	{
		// A registered callback replaces the default close.
		if(mPressCallback != null)
		{
			mPressCallback();			
		}
		else
		{
			Close();
		}
	}
	
	public void Close()
	{
		Unparent();
	}
}
