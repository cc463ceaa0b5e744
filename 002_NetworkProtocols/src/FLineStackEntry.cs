/*
 * Groups one or more text lines into a single node. It sizes itself to the widest line and the sum
 * of the line heights, then stacks the lines bottom-up inside an FNodeStack centered on itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class FLineStackEntry : FNode
{
    protected UnityEngine.Vector2 mSize = Vector2.zero;
    protected FNodeStack mLineStack;

    protected List<FLineStackEntryLine> mEntries = new List<FLineStackEntryLine>();

    public FLineStackEntry(string name) : base(name)
    {
        mLineStack = new FNodeStack(name + ".LineStack", FNodeStack.Modes.Bottom, 0f);
        mLineStack.SetParent(this);

        mSize = Vector2.zero;
    }

    public Vector2 Size
    {
        get { return mSize; }
    }

    /// <summary>
    /// For example, lines of size (100, 20) and (80, 30) give a Size of (100, 50). Call Layout
    /// after adding lines, because it docks the stack at this size.
    /// </summary>
    public void AddLine(string text, string font, float pointSize, Sides justify, Vector2 size)
    {
        FLineStackEntryLine entry = new FLineStackEntryLine(text, font, pointSize, justify, size);
        mEntries.Add(entry);

        if (size.x > mSize.x)
        {
            mSize.x = size.x;
        }
        mSize.y += size.y;
    }

    public void Layout()
    {
        // The stack is docked before the lines are added, so it is placed using the full
        // accumulated size.
        mLineStack.DockInside(this, InnerDock.Center, mSize);

        for (int i=0; i<mEntries.Count; i++)
        {
            mEntries[i].Layout();
            mLineStack.StackChild(mEntries[i], mEntries[i].Size);
        }
    }

    /// <summary>
    /// Compares with string ==, which is an exact, case-sensitive ordinal match.
    /// </summary>
    public bool ContainsLine(string text)
    {
        for (int i=0; i<mEntries.Count; i++)
        {
            if (mEntries[i].Text == text)
            {
                return true;
            }
        }
        return false;
    }
}
