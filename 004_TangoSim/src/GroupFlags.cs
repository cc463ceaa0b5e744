/*
 * Keeps a growable list of int bitmasks, one per group index, where each flagBit argument selects
 * bit 1 << flagBit. Setting or adding at an index first pads the list with zero masks. The queries
 * treat an index past the end as having no flags.
 */
using System;
using System.Collections.Generic;

public class GroupFlags
{
    public List<int> mFlags = new List<int>();

    public void SetGroupFlag(int index, int flagBit)
    {
        while (mFlags.Count <= index)
        {
            mFlags.Add(0);
        }

        // Replaces the whole mask. SetGroupFlag(2, 3) on an empty list gives [0, 0, 8], and a
        // later AddGroupFlag(2, 0) makes index 2 equal 9.
        int newBit = (1 << flagBit);
        mFlags[index] = newBit;
    }
    public void AddGroupFlag(int index, int flagBit)
    {
        while (mFlags.Count <= index)
        {
            mFlags.Add(0);
        }

        int flags = mFlags[index];
        flags = flags | (1 << flagBit);
        mFlags[index] = flags;
    }
    public void AddGroupFlag(int flagBit)
    {
        int newBit = (1 << flagBit);
        mFlags.Add(newBit);
    }

    public void AddToLastAddedFlag(int flagBit)
    {
        if (mFlags.Count <= 0)
        {
            return;
        }

        AddGroupFlag(mFlags.Count - 1, flagBit);
    }

    public bool HasAllFlags(int index, int flags)
    {
        if (mFlags.Count > index)
        {
            int groupFlags = mFlags[index];
            if ((flags & groupFlags) == flags)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAnyFlags(int index, int flags)
    {
        if (mFlags.Count > index)
        {
            int groupFlags = mFlags[index];
            if ((flags & groupFlags) > 0)
            {
                return true;
            }
        }

        return false;
    }

    public GroupFlags DeepCopy()
    {
        GroupFlags copy = new GroupFlags();
        copy.mFlags = new List<int>();
        copy.mFlags.AddRange(mFlags);
        return copy;
    }
}
