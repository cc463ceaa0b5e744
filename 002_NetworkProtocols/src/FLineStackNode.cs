/*
 * A node stack that wraps each added text line in its own FLineStackEntry, lays it out and stacks
 * it. It keeps a running Size: the widest line and the summed heights. The single-argument AddLine
 * fills font, point size, justification and size from the Default properties.
 */
using UnityEngine;

public class FLineStackNode : FNodeStack
{
    protected Vector2 mSize = Vector2.zero;

    public FLineStackNode(string name, FNodeStack.Modes mode, float margin = 0f) : base(name, mode, margin)
    {
        DefaultFont = "Plain";
        DefaultPointSize = 20;
        DefaultJustify = Sides.Left;
        DefaultSize = Vector2.zero;

        mSize = Vector2.zero;
    }

    public Vector2 Size
    {
        get { return mSize; }
    }

    public string DefaultFont
    {
        get;
        set;
    }

    public float DefaultPointSize
    {
        get;
        set;
    }

    public FNode.Sides DefaultJustify
    {
        get;
        set;
    }

    public Vector2 DefaultSize
    {
        get;
        set;
    }

    /// <summary>
    /// The running size is reset here, because the stacked children it measured are gone.
    /// </summary>
    public override void ClearStack(bool cleanup = false)
    {
        base.ClearStack(cleanup);
        mSize = Vector2.zero;
    }

    public void AddLine(string text)
    {
        AddLine(text, DefaultFont, DefaultPointSize, DefaultJustify, DefaultSize);
    }

    /// <summary>
    /// Each call creates a separate entry holding exactly one line, so the entry's Size equals the
    /// given size.
    /// </summary>
    public void AddLine(string text, string font, float pointSize, FNode.Sides justify, UnityEngine.Vector2 size)
    {
        FLineStackEntry newLine = new FLineStackEntry(Name + ".Line");
        newLine.AddLine(text, font, pointSize, justify, size);
        newLine.Layout();
        StackChild(newLine, newLine.Size);

        if (size.x > mSize.x)
        {
            mSize.x = newLine.Size.x;
        }
        mSize.y += newLine.Size.y;
    }

    /// <summary>
    /// Checks only direct children that are FLineStackEntry nodes; any other child type is skipped.
    /// </summary>
    public bool ContainsLine(string text)
    {
        for (int i=0; i<mChildNodes.Count; i++)
        {
            FLineStackEntry line = mChildNodes[i] as FLineStackEntry;
            if (line != null)
            {
                if (line.ContainsLine(text))
                {
                    return true;
                }
            }
        }
        return false;
    }
}
