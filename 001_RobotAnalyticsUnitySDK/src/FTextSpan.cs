/*
 * Models rich text as a list of spans for word wrapping. A string span contributes its characters,
 * an image span counts as one character and wraps as a single space, and the base span is empty.
 * FTextSpanListHelper treats the list as one continuous index range, maps a global index to a span
 * and an offset within it, and builds the matching wrap string.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class FTextSpan
{
    public Color32 Color = UnityEngine.Color.white;

    public FTextSpan ()
    {
    }

    public virtual int Length
    {
        get { return 0; } 
    }

    public virtual string WrapString
    {
        get { return string.Empty; }
    }

    public virtual bool IsWhiteSpaceAtIndex(int index)
    {
        return false;
    }

    public virtual FAtlas Atlas
    {
        get { return null; }
    }
}

public class FTextSpanString : FTextSpan
{
    public string Text;
    public FFont Font;
    public float PointSize;

    public FTextSpanString()
    {
    }

    public override int Length
    {
        get { return Text != null ? Text.Length : 0; }
    }

    public override string WrapString
    {
        get
        {
            return Text;
        }
    }

    public override FAtlas Atlas
    {
        get
        { 
           return Font != null && Font.element != null ? Font.element.Atlas : null;
        }
    }

    public override bool IsWhiteSpaceAtIndex(int index)
    {
        // Indexes outside the text count as whitespace, so wrap scanning past either end of the
        // span sees a break.
        return index < 0 || index >= Text.Length ? true : char.IsWhiteSpace(Text[index]);
    }
}

public class FTextSpanImage : FTextSpan
{
    public FAtlasElement AtlasElement;

    public FTextSpanImage()
    {
    }

    public override int Length
    {
        get { return 1; }
    }

    /// <summary>
    /// One space matches Length 1, keeping wrap-string positions aligned with span indices.
    /// </summary>
    public override string WrapString
    {
        get
        {
            return " ";
        }
    }

    public override FAtlas Atlas
    {
        get
        { 
           return AtlasElement != null ? AtlasElement.Atlas : null; 
        }
    }
    public void SetElementByName(string elementName)
    {
        AtlasElement = Futile.AtlasManager.GetElementWithName(elementName, false);
    }
}

public class FTextSpanListHelper
{
    protected List<FTextSpan> mSpans;
    protected int mTotalLength;
    protected int mIndex;
    protected int mIndexWithinSpan;
    protected int mSpanIndex;
    protected FTextSpan mSpan;
 
    /// <summary>
    /// Sums span lengths; the cursor is set to index 0 only when the total is positive, since
    /// SetIndex would throw otherwise. With no content, Span stays null and IsWhiteSpace reports
    /// true.
    /// </summary>
    public FTextSpanListHelper(List<FTextSpan> spans)
    {
        mSpans = spans;
        for (int i = 0; i < spans.Count; ++i)
        {
            var span = spans[i];
            mTotalLength += span.Length;
        }
        if (mTotalLength > 0)
        {
            SetIndex(0);
        }
    }

    public int TotalLength
    {
        get { return mTotalLength; }
    }

    public FTextSpan Span
    {
        get { return mSpan; }
    }
    public int IndexWithinSpan
    {
        get { return mIndexWithinSpan;}
    }

    public bool IsWhiteSpace
    {
        get { return mSpan == null ? true : mSpan.IsWhiteSpaceAtIndex(IndexWithinSpan); }
    }

    /// <summary>
    /// Walks spans, accumulating start offsets. With lengths 3, 1 and 4, index 5 skips span 0
    /// (start becomes 3) and span 1 (start becomes 4), then lands in span 2 at offset 1.
    /// Zero-length spans are never chosen for in-range indices, and an index at or past the total
    /// throws.
    /// </summary>
    public void SetIndex(int index)
    {
        int span_start_index = 0;
        for (int i = 0; i < mSpans.Count; ++i)
        {
            var span = mSpans[i];
            int ilen = span.Length;
            int ioff = index - span_start_index; // index within string from start of span.

            if (ioff < ilen)
            {
                mIndex = index;
                mSpan = span;
                mIndexWithinSpan = ioff;
                return;
            }

            span_start_index += ilen;
        }
        throw new IndexOutOfRangeException();
    }

    /// <summary>
    /// Concatenates each span's wrap text, so its length equals TotalLength and its positions match
    /// SetIndex indices.
    /// </summary>
    public string GetWrapString()
    {
        var sb = new StringBuilder();
        for (int i =0; i < mSpans.Count; ++i)
        {
            var span = mSpans[i];
            sb.Append(span.WrapString);
        }
        return sb.ToString();
    }
}
