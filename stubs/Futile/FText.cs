// Stand-in for the Futile 2D renderer's text layout (FTextParams, FTextBuilder, letter quads): with no glyph tables no letter quads are made; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

// how a label lays its text out: wrapped or cut at ClipWidth (less than 0: no limit), along Spline when set
public class FTextParams
{
	public float ClipWidth = -1f;
	public FHermiteSpline<Vector2> Spline;
}

public class FLetterQuad
{
	public Vector2 topLeft;
	public Vector2 topRight;
	public Vector2 bottomRight;
	public Vector2 bottomLeft;
	public Vector2 uvTopLeft;
	public Vector2 uvTopRight;
	public Vector2 uvBottomRight;
	public Vector2 uvBottomLeft;
}

// the quads of one line that share an atlas and a colour
public class FLetterQuadGroup
{
	public List<FLetterQuad> Quads = new List<FLetterQuad>();
	public Color Color = Color.white;
	public FAtlas Atlas;
}

public class FLetterQuadLine
{
	public Rect Bounds;
	public List<FLetterQuadGroup> LetterQuadGroups = new List<FLetterQuadGroup>();

	// moves the line's quads by the offset and scales them
	public void CalculateVectors(float offsetX, float offsetY, float scale)
	{
		foreach (FLetterQuadGroup group in LetterQuadGroups)
		{
			foreach (FLetterQuad quad in group.Quads)
			{
				quad.topLeft = Place(quad.topLeft, offsetX, offsetY, scale);
				quad.topRight = Place(quad.topRight, offsetX, offsetY, scale);
				quad.bottomRight = Place(quad.bottomRight, offsetX, offsetY, scale);
				quad.bottomLeft = Place(quad.bottomLeft, offsetX, offsetY, scale);
			}
		}
	}

	static Vector2 Place(Vector2 p, float offsetX, float offsetY, float scale)
	{
		return new Vector2(p.x * scale + offsetX, p.y * scale + offsetY);
	}
}

public static class FTextBuilder
{
	static readonly List<Func<string>> sNicknameEvents = new List<Func<string>>();

	// asked for the player's nickname when text names it
	public static void AddNicknameEvent(Func<string> nicknameEvent)
	{
		sNicknameEvents.Add(nicknameEvent);
	}

	// letter quads come from the font's glyph table, which the stand-in does not have: no lines
	public static List<FLetterQuadLine> GetQuadInfoForText(List<FTextSpan> spans, FTextParams textParams, bool wrap, float scale, bool markup, FFont font, out bool dontSetTexture, bool ellipsis, int pointSize, FontStyle style)
	{
		dontSetTexture = true;
		return new List<FLetterQuadLine>();
	}
}
