// Stand-in for the Futile 2D renderer's sprites and labels (FSprite, FSlicedSprite, FLabel): they keep their element, colour, text and size; nothing is drawn.
using System;
using UnityEngine;

public class FSprite : FFacetNode
{
	protected FSprite()
	{
	}

	public FSprite(string elementName) : this(elementName, elementName)
	{
	}

	public FSprite(string name, string elementName) : base(name)
	{
		SetSprite(elementName);
	}

	public void SetSprite(string elementName)
	{
		SetSprite(Futile.AtlasManager.GetElementWithName(elementName));
	}

	public virtual void SetSprite(FAtlasElement element)
	{
		Init(element, 4);
	}

	// a new sprite starts at its element's size
	public override void HandleElementChanged()
	{
		if (mElement != null && !HasConstraints() && mExtents.width == 0f && mExtents.height == 0f)
		{
			SetSize(mElement.SourceSize);
		}
	}

	public void SetShouldSortByZ(bool shouldSortByZ)
	{
		ShouldSortByZ = shouldSortByZ;
	}

	public bool ShouldSortByZ { get; protected set; }
}

// a sprite drawn as nine slices; a border of -1 takes the element's own
public class FSlicedSprite : FSprite
{
	protected float mBorderLeft = -1f;
	protected float mBorderTop = -1f;
	protected float mBorderRight = -1f;
	protected float mBorderBottom = -1f;

	protected FSlicedSprite()
	{
	}

	public FSlicedSprite(string name, string elementName, float border) : this(name, elementName, border, border, border, border)
	{
	}

	public FSlicedSprite(string elementName, float border) : this(elementName, elementName, border)
	{
	}

	public FSlicedSprite(string name, string elementName, float borderLeft, float borderTop, float borderRight, float borderBottom)
	{
		mName = name ?? string.Empty;
		SetSprite(Futile.AtlasManager.GetElementWithName(elementName), borderLeft, borderTop, borderRight, borderBottom);
	}

	public void SetSprite(FAtlasElement element, float borderLeft, float borderTop, float borderRight, float borderBottom)
	{
		mBorderLeft = borderLeft;
		mBorderTop = borderTop;
		mBorderRight = borderRight;
		mBorderBottom = borderBottom;
		SetSprite(element);
	}
}

public class FLabel : FNode
{
	protected string mText = string.Empty;
	protected string mFontName;
	protected float mFontSize;
	protected FFont mFont;
	protected bool mShrinkToFit;

	public FLabel(string fontName, string text, float fontSize, bool wrap, bool usesMarkup, bool shrinkToFit) : this(string.Empty, fontName, text, fontSize, wrap, usesMarkup, shrinkToFit)
	{
	}

	public FLabel(string name, string fontName, string text, float fontSize, bool wrap, bool usesMarkup, bool shrinkToFit) : base(name)
	{
		mFontName = fontName;
		mFontSize = fontSize;
		mFont = Futile.AtlasManager != null ? Futile.AtlasManager.GetFontWithName(fontName) : null;
		Wrap = wrap;
		UsesMarkup = usesMarkup;
		mShrinkToFit = shrinkToFit;
		JustificationX = Sides.CenterX;
		JustificationY = Sides.CenterY;
		Text = text;
	}

	public string Text
	{
		get { return mText; }
		set
		{
			mText = value ?? string.Empty;
			if (!HasConstraints())
			{
				SetSize(TextWidth, TextHeight);
			}
		}
	}

	public bool Wrap { get; set; }
	public bool UsesMarkup { get; set; }
	public float FontSize { get { return mFontSize; } }
	public string FontName { get { return mFontName; } }
	public Sides JustificationX { get; set; }
	public Sides JustificationY { get; set; }

	public void Justify(Sides justificationX, Sides justificationY)
	{
		JustificationX = justificationX;
		JustificationY = justificationY;
	}

	public void SetFont(string fontName, float fontSize, bool keepSize)
	{
		mFontName = fontName;
		mFontSize = fontSize;
		mFont = Futile.AtlasManager != null ? Futile.AtlasManager.GetFontWithName(fontName) : null;
	}

	public void ShrinkToFitContainer(bool shrink)
	{
		mShrinkToFit = shrink;
	}

	// Text is measured with fixed advances: half the point size a character, one point size a line.
	float CharWidth { get { return mFontSize * 0.5f; } }

	string[] Lines
	{
		get
		{
			string plain = UsesMarkup ? System.Text.RegularExpressions.Regex.Replace(mText, "<[^>]*>", string.Empty) : mText;
			string[] lines = plain.Split('\n');
			if (!Wrap || mExtents.width <= 0f || !HasConstraints())
			{
				return lines;
			}
			int perLine = Math.Max(1, (int)(mExtents.width / CharWidth));
			System.Collections.Generic.List<string> wrapped = new System.Collections.Generic.List<string>();
			foreach (string line in lines)
			{
				string rest = line;
				while (rest.Length > perLine)
				{
					int cut = rest.LastIndexOf(' ', perLine);
					if (cut <= 0)
					{
						cut = perLine;
					}
					wrapped.Add(rest.Substring(0, cut));
					rest = rest.Substring(cut).TrimStart(' ');
				}
				wrapped.Add(rest);
			}
			return wrapped.ToArray();
		}
	}

	public float TextWidth
	{
		get
		{
			int longest = 0;
			foreach (string line in Lines)
			{
				longest = Math.Max(longest, line.Length);
			}
			return longest * CharWidth;
		}
	}

	public float TextHeight
	{
		get { return mText.Length == 0 ? 0f : Lines.Length * mFontSize; }
	}

	// where the next character goes, in this label's space
	public Vector2 CursorPosition
	{
		get
		{
			string[] lines = Lines;
			string last = lines[lines.Length - 1];
			Vector2 start = DefaultCursorPosition;
			float x = JustificationX == Sides.Left ? start.x + last.Length * CharWidth : (JustificationX == Sides.Right ? start.x : start.x + last.Length * CharWidth / 2f);
			return new Vector2(x, start.y - (lines.Length - 1) * mFontSize);
		}
	}

	// where the cursor stands when there is no text
	public Vector2 DefaultCursorPosition
	{
		get
		{
			float x = JustificationX == Sides.Left ? mExtents.xMin : (JustificationX == Sides.Right ? mExtents.xMax : mExtents.center.x);
			float y = JustificationY == Sides.Top ? mExtents.yMax - mFontSize / 2f : (JustificationY == Sides.Bottom ? mExtents.yMin + mFontSize / 2f : mExtents.center.y);
			return new Vector2(mX + x, mY + y);
		}
	}
}
