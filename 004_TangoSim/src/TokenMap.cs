using System;
using System.Collections.Generic;

/// <summary>
/// Maps names to integer tokens. Names never seen before get tokens counting up from 1000000, so
/// they stay clear of the smaller values that AddEnumMap puts in.
/// </summary>
public class TokenMap
{
    private int mUnassignedOffset = 1000000;
    public Dictionary<string, int> mTokenMap = new Dictionary<string,int>();

    public int GetToken(string str)
    {
        // Do we have this one listed?
        int result;
        if (mTokenMap.TryGetValue(str, out result) == false)
        {
            // create a new mapping, and incrememnt the count
            mTokenMap[str] = mUnassignedOffset;
            // The counter only advances when a new name is added, so asking again for the same
            // name returns the same token.
            mUnassignedOffset++;
            // return the new token
            return mUnassignedOffset - 1;
        }
        
        // it's in there, so we can just return that one
        return result;
    }

    /// <summary>
    /// Maps every name of the given enum type to its value.
    /// </summary>
    public void AddEnumMap(System.Type t)
    {
        string[] nameArray = System.Enum.GetNames(t);
        Array valArray = System.Enum.GetValues(t);

        // Names and values come back in the same order, so the same index pairs them. If a name is
        // already mapped, its old token is overwritten.
        for (int i = 0; i < nameArray.Length; i++)
        {
            int val = (int)valArray.GetValue(i);
            mTokenMap[nameArray[i]] = val;
        }
    }
}
