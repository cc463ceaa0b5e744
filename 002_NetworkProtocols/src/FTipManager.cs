/*
 * Loads tips from the localization keys Tip.0000, Tip.0001 and so on into a static list, stopping
 * at the first key with no valid string, and returns one of them at random.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Text; 
using UnityEngine; 
 
public class FTipManager { 
	 
	protected static List<FTip> mTips = new List<FTip>(); 
 
	public FTipManager() { 
	} 
 
	public static bool Init() { 
 
		bool lContinue = true; 
		int i = 0; 
		while(lContinue == true) { 
 
			// D4 pads to four digits, so index 7 reads Tip.0007; a gap in the numbering ends
			// loading.
			string lTipString = "Tip." + string.Format("{0:D4}", i); 
			string lString = FLoc.GetString(lTipString, true); 
 
			if(FCoreUtil.Valid(lString) == false) { 
				break; 
			} 
 
			FTip lTip = new FTip(mTips.Count); 
			lTip.Name = lTipString; 
			lTip.Details = lString; 
 
			mTips.Add(lTip); 
 
			++i; 
		} 
 
		return true; 
	} 
 
	public static FTip GetRandomTip() { 
		// Returns null until Init has loaded at least one tip.
		if(mTips.Count == 0) { 
			return null; 
		} 
 
		int lRandomIndex = FRandom.Generic.RangeIntExclusive(0, mTips.Count); 
		return mTips[lRandomIndex]; 
	} 
} 
