/*
 * Turns a dotted command string into a flat list of (type, value) integer pairs, then lets callers
 * walk those pairs one at a time. Parse splits the string on '.'. Each segment becomes one of
 * three things: a token pair, a token pair followed by a bracket-index pair, or a plain index
 * pair. The TokenMap passed in turns names into numbers. Callers then call StartEnum and loop on
 * Next, reading CurrentType and CurrentValue, or look ahead with the Peek methods without moving.
 */
using System;
using System.Collections.Generic;

public class CommandParam
{
    public const int cToken = 1;
    public const int cIndex = 2;       //used for command verbs that take explicit indices and not tokens
    public const int cBracketIndex = 3; //used for keywords like Slot, [2]
    public const int cFunction = 4;    //used for function calls like Max() or F(mod)
    public const int cOperator = 5;
    public const int cValue = 6;

    /// <summary>
    /// Pairs are stored flattened: even positions hold a type constant and odd positions hold the
    /// value that goes with it.
    /// </summary>
    private List<int> mRaw = new List<int>();
    private int mIndex = 0;

    public int CurrentType = 0;
    public int CurrentValue = 0;

    public void StartEnum()
    {
        mIndex = 0;
    }
    /// <summary>
    /// Reads one pair and moves two slots. Returns false once every pair has been consumed.
    /// </summary>
    public bool Next()
    {
       if (mIndex >= mRaw.Count)
       {
           return false;
       }

       CurrentType = mRaw[mIndex];
       mIndex++;

       CurrentValue = mRaw[mIndex];
       mIndex++;
       return mIndex <= mRaw.Count;
    }
    public int PeekNextType()
    {
        if (mIndex >= mRaw.Count)
        {
            return (0);
        }
        return mRaw[mIndex];
    }
    public int PeekNextValue()
    {
        if (mIndex + 1 >= mRaw.Count)
        {
            return 0;
        }
        return mRaw[mIndex + 1];
    }

    /// <summary>
    /// Appends to any pairs already held, and pairs added before a failing segment stay in the
    /// list. For "Slot[2]", indexStart is 4 and the length is 7 - 6 = 1, so "2" is parsed into a
    /// cBracketIndex pair after the token for "Slot".
    /// </summary>
    public bool Parse(string s, TokenMap map)
    {
	    // Split it up by the "." operator
        foreach(string f in  s.Split('.'))
        {
            //Look for stuff like [indices(1),"Power.Of[Parenthesis]2"]
            int indexStart = f.IndexOf('[');
            int funcStart = f.IndexOf('(');
            if (indexStart > 0)
            {
                string sub = f.Substring(0, indexStart);
                int indexEnd = f.IndexOf(']', indexStart);
		        if (indexEnd <= -1)
		        {
	                return false;
                }
                int token = map.GetToken(sub);
                mRaw.Add(cToken);
                mRaw.Add(token);

                sub = f.Substring(indexStart + 1, f.Length - (indexStart + 2));
	            int index = 0;
	            if (int.TryParse(sub, out index) == false)
	            {
	                return false;
	            }
		        mRaw.Add(cBracketIndex);
		        mRaw.Add(index);
            }
            else if (funcStart > 0)
            {
                string sub = f.Substring(0, funcStart);
                int funcEnd = f.IndexOf(')', funcStart);

		        if (funcEnd <= -1)
		        {
	                return false;
                }
                int token = map.GetToken(sub);
                mRaw.Add(cToken);
                mRaw.Add(token);
            }
            else
            {
		        int index;
		        if (int.TryParse(f, out index))
		        {
		            mRaw.Add(cIndex);
		            mRaw.Add(index);
		        }
		        else
		        {
                    string sub = f;
                    int token = map.GetToken(sub);
                    mRaw.Add(cToken);
                    mRaw.Add(token);
		        }
	        }
        }
        return true;
    }
}
