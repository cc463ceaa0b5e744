/*
 * FAnimEntry is one named clip with a selection weight and tags kept sorted by percentage.
 * FAnimSet is the weighted list of entries for one anim type. FAnimSet.LoadXml resolves its Type
 * attribute to an ID, creating one if the name is new, and loads each "Anim" child. Select picks
 * an entry with odds in proportion to its weight. EvaluateTags turns each tag's percentage into a
 * time on the clip and fires every tag whose time falls in the given window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;



public class FAnimEntry
{
	protected string mName;
	protected int mWeight = 1;
	protected List<FAnimTag> mTags = new List<FAnimTag>();

	public FAnimEntry()
	{
	}
	
	public string Name
	{
		get
		{
			return mName;
		}
	}
	
	public int Weight
	{
		get
		{
			return mWeight;
		}
	}
	
	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		if (mName == null)
		{
			return false;
		}
		mWeight = root.GetAttrib("Weight", 1);
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			FAnimTag tag = FAnimTag.CreateFromXml(node as XmlElement);
			if (tag == null)
			{
				continue;
			}
			mTags.Add(tag);
		}
		// Sorting makes tags fire in time order within a window. LINQ OrderBy is stable, so tags
		// with equal percentages keep their XML order.
		mTags = mTags.OrderBy(tag => tag.Percentage).ToList();
		return true;
	}
	
	public void EvaluateTags(Fix64 startTime, Fix64 endTime, Fix64 animDuration, int actionID, IAnimTagResponder TagResponder)
	{
		if (startTime == endTime)
		{
			return;
		}
		for (int i=0; i<mTags.Count; i++)
		{
			Fix64 timeOfTag = mTags[i].Percentage * animDuration;
			// The window is (start, end], so a tag on a boundary fires in exactly one of two
			// consecutive calls. A tag at 0 fires only when start is 0. With a duration of 2, a
			// tag at 0.5 sits at time 1: it fires for (0.8, 1.2] but not for (1, 1.5].
			if ((timeOfTag == Fix64.Zero && startTime == Fix64.Zero) ||
				(timeOfTag > startTime && timeOfTag <= endTime))
			{
				TagResponder.FireTag(mTags[i], actionID);
			}
		}
	}
	
	public int GetTagCount(AnimTagTypes tagType, bool primary)
	{
		int count = 0;
		for (int i=0; i<mTags.Count; i++)
		{
			if (mTags[i].TagType == tagType && mTags[i].Primary == primary)
			{
				count++;
			}
		}
		return count;
	}

	public override string ToString()
	{
		return string.Format("[FAnimEntry: Name={0}, Weight={1}]", Name, Weight);
	}

	public List<FAnimTag> GetAllTags()
	{
		return mTags;
	}
}


public class FAnimSet
{
	protected int mTotalWeight;
	protected int mAnimType = -1;
	protected List<FAnimEntry> mAnimEntries = new List<FAnimEntry>();
		
	public FAnimSet()
	{
	}
	
	public int AnimType
	{
		get
		{
			return mAnimType;
		}
	}
	
	public bool LoadXml(XmlElement root)
	{
		mAnimType = FAnimDefManager.GetOrCreateAnimTypeID(root.GetAttribute("Type"));
		// A missing Type attribute reads as an empty string, which gets -1, so the set is
		// rejected.
		if (mAnimType < 0)
		{
			return false;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			if (node.Name == "Anim")
			{
				FAnimEntry entry = new FAnimEntry();
				bool passed = entry.LoadXml(node as XmlElement);
				if (!passed)
				{
					continue;
				}
				mAnimEntries.Add(entry);
				// The running total is what Select draws from. Entries that fail to load add
				// nothing to it.
				mTotalWeight += entry.Weight;
			}
		}
		return true;
	}
	
	public FAnimEntry Select(FRandom random)
	{
		// Entries claim consecutive ranges of the roll. With weights 1 and 3, a roll of 0 picks
		// the first and 1 to 3 pick the second. A roll at or past the total weight gives null.
		int totalToGo = random.RangeInt(0, mTotalWeight - 1);
		int runningTotal = 0;
		foreach (FAnimEntry candidate in mAnimEntries)
		{
			runningTotal += candidate.Weight;
			if (totalToGo < runningTotal)
			{
				return candidate;
			}
		}
		return null;
	}
	
	public bool HasEntries()
	{
		return mAnimEntries.Count > 0;
	}
	
	public FAnimEntry GetAnimEntryByIndex(int index)
	{
		if (mAnimEntries != null && (index >= 0 && index < mAnimEntries.Count))
		{
			return mAnimEntries[index];
		}
		return null;
	}

	public int GetIndexForAnimEntry(FAnimEntry entry)
	{
		if (mAnimEntries == null)
		{
			return -1;
		}
		for (int i = 0; i < mAnimEntries.Count; i++)
		{
			if (mAnimEntries[i] == entry)
			{
				return i;
			}
		}
		return -1;
	}

	public override string ToString()
	{
		return string.Format("[FAnimSet: AnimType={0}]", AnimType);
	}
	
	public List<FAnimEntry> GetAllEntries()
	{
		return mAnimEntries;
	}
}
