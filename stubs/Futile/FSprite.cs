// Stand-in for the Futile 2D renderer's sprites and labels (FSprite, FSlicedSprite, FLabel): they keep their element, colour, text and size; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FSprite : FFacetNode
{
	public FSprite()
	{
	}

	public FSprite(string elementName) : this(elementName, elementName)
	{
	}

	public FSprite(string name, string elementName) : base(name)
	{
		SetSprite(elementName);
	}

	// a size of 0 or more makes the sprite that size square; less keeps the element's size
	public FSprite(string name, string elementName, float size) : this(name, elementName)
	{
		if (size >= 0f)
		{
			SetSize(size, size);
		}
	}

	public bool FlippedX { get; private set; }
	public bool FlippedY { get; private set; }

	// the element's rect on its atlas image
	public Rect TextureRect
	{
		get { return mElement != null ? new Rect(Vector2.zero, mElement.SourceSize) : Rect.zero; }
	}

	public void FlipSprite(bool flipX, bool flipY)
	{
		FlippedX = flipX;
		FlippedY = flipY;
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
		if (mElement != null && !HasConstraints() && _mExtentsDoNotCallDirectly.width == 0f && _mExtentsDoNotCallDirectly.height == 0f)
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

	public FSlicedSprite(string elementName) : this(elementName, elementName, -1f)
	{
	}

	public FSlicedSprite(string name, string elementName) : this(name, elementName, -1f)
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

// a sprite shown as a pie slice: percentage of the full turn, from baseAngle (degrees), clockwise or not
public class FRadialWipeSprite : FSprite
{
	protected float mPercentage;

	public FRadialWipeSprite(string elementName) : this(elementName, true, 0f, 1f)
	{
	}

	public FRadialWipeSprite(string elementName, bool isClockwise, float baseAngle, float percentage) : base(elementName)
	{
		IsClockwise = isClockwise;
		BaseAngle = baseAngle;
		this.percentage = percentage;
	}

	public bool IsClockwise { get; set; }
	public float BaseAngle { get; set; }

	public float percentage
	{
		get { return mPercentage; }
		set { mPercentage = Mathf.Clamp01(value); }
	}
}

// a 2D transform: x axis (a, b), y axis (c, d), origin (tx, ty)
public class FMatrix
{
	public float a = 1f;
	public float b;
	public float c;
	public float d = 1f;
	public float tx;
	public float ty;

	public void SetScale(float scaleX, float scaleY)
	{
		a = scaleX;
		b = 0f;
		c = 0f;
		d = scaleY;
	}

	public void Translate(float deltaX, float deltaY)
	{
		tx += deltaX;
		ty += deltaY;
	}

	public void ApplyVector3FromLocalVector2(ref Vector3 result, Vector2 local)
	{
		result.x = a * local.x + c * local.y + tx;
		result.y = b * local.x + d * local.y + ty;
		result.z = 0f;
	}
}

// a line through points, each segment in its colour, LineWidth wide; Invalidate after changing the points (nothing is drawn)
public class FLineNode : FNode
{
	public List<Vector2> Points = new List<Vector2>();
	public List<Color> Colors = new List<Color>();

	public FLineNode(float lineWidth)
	{
		LineWidth = lineWidth;
	}

	public float LineWidth { get; set; }

	public void Invalidate()
	{
		mIsDirty = true;
	}
}

// a node drawn as one plain quad
public class FQuad : FFacetNode
{
}

public class FLabel : FNode
{
	public const float cDefaultPointSize = 36f;

	protected string mText = string.Empty;
	protected string mFontName;
	protected float mFontSize;
	protected FFont mFont;
	protected bool mShrinkToFit;
	protected bool mEllipsis;

	public FLabel(string fontName, string text, float pointSize, bool Center = true, bool Wrap = false, bool Ellipsis = false) : this(string.Empty, fontName, text, pointSize, Center, Wrap, Ellipsis)
	{
	}

	public FLabel(string name, string fontName, string text = "", float pointSize = cDefaultPointSize, bool Center = true, bool Wrap = false, bool Ellipsis = false) : base(name)
	{
		mFontName = fontName;
		mFontSize = pointSize;
		mFont = Futile.AtlasManager != null ? Futile.AtlasManager.GetFontWithName(fontName) : null;
		this.Wrap = Wrap;
		UsesMarkup = true;
		mEllipsis = Ellipsis;
		JustificationX = Center ? Sides.CenterX : Sides.Left;
		JustificationY = Center ? Sides.CenterY : Sides.Top;
		Text = text;
	}

	public FFont Font { get { return mFont; } }
	public FTextParams TextParams { get; } = new FTextParams();

	// the width the text is wrapped or cut at; less than 0 for none
	public float ClipWidth
	{
		get { return TextParams.ClipWidth; }
		set { TextParams.ClipWidth = value; }
	}

	// the text wraps at the width the label's constraints give it
	public void ClipAndWrap(bool enable = true)
	{
		Wrap = enable;
	}

	// a line too long for the width ends in "..."
	public void ConvertToEllipses(bool enable = true)
	{
		mEllipsis = enable;
	}

	public void SetPointSize(float pointSize)
	{
		mFontSize = pointSize;
		if (!HasConstraints())
		{
			SetSize(TextWidth, TextHeight);
		}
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

	public void Justify(Sides justificationX, Sides justificationY = Sides.CenterY)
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

	public void ShrinkToFitContainer(bool shrink = true)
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
			float limit = ClipWidth > 0f ? ClipWidth : (HasConstraints() ? _mExtentsDoNotCallDirectly.width : 0f);
			if (limit <= 0f || (!Wrap && !mEllipsis))
			{
				return lines;
			}
			int perLine = Math.Max(1, (int)(limit / CharWidth));
			if (!Wrap)
			{
				return Array.ConvertAll(lines, l => l.Length > perLine ? l.Substring(0, Math.Max(0, perLine - 3)) + "..." : l);
			}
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
			float x = JustificationX == Sides.Left ? _mExtentsDoNotCallDirectly.xMin : (JustificationX == Sides.Right ? _mExtentsDoNotCallDirectly.xMax : _mExtentsDoNotCallDirectly.center.x);
			float y = JustificationY == Sides.Top ? _mExtentsDoNotCallDirectly.yMax - mFontSize / 2f : (JustificationY == Sides.Bottom ? _mExtentsDoNotCallDirectly.yMin + mFontSize / 2f : _mExtentsDoNotCallDirectly.center.y);
			return new Vector2(mX + x, mY + y);
		}
	}
}
