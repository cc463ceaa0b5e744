/*
 * Wraps one FLabel in a node of a caller-given size and centers the justified label inside it. The
 * reported Size is the given size, not one measured from the text.
 */
using UnityEngine;

public class FLineStackEntryLine : FNode
{
    protected FLabel mLabel;
    protected Vector2 mSize = Vector2.zero;
    protected FNode.Sides mJustify;
    protected string mText = string.Empty;
    protected string mFont = "Plain";
    protected float mPointSize = 20;

    public FLineStackEntryLine(string text, string font, float pointSize, Sides justify, Vector2 size)
    {
        mText = text;
        mFont = font;
        mPointSize = pointSize;
        mJustify = justify;
        mSize = size;

        mLabel = new FLabel(mFont, mText, mPointSize);
        mLabel.Justify(mJustify);
        mLabel.SetParent(this);
    }

    public Vector2 Size
    {
        get { return mSize; }
    }

    public string Text
    {
        get { return mText; }
    }

    public void Layout()
    {
        // Re-docks the label at the stored size; the entry's Layout calls this before stacking the
        // line.
        mLabel.DockInside(this, InnerDock.Center, mSize);
    }
}
