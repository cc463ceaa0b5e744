/*
 * Loads visual sequence definitions from XML assets into one static registry keyed by name. There
 * are two parsing routes. The older route uses per-class LoadXml methods. The LoadXml2 route in
 * GenericData records each attribute as a key/value pair, resolves {define} references once, and
 * applies the values through SetProperty before passing child elements to HandleSubElement. A
 * definition that names an already registered Parent starts as a deep copy of it and its own XML
 * overrides what it restates, so parents must be loaded before children. Definitions hold weighted
 * sequences of typed tags, define pairs, and nested sub-definitions whose define lookups fall back
 * to the enclosing definition.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;

// ================================================================================================
public class FVisSequenceDefManager : GenericData
{
	/// <summary>
	/// Filenames accumulate through AddSequenceDefs and are never removed here. LoadSequenceDefs
	/// reads them in insertion order, so a file holding a parent definition must be added before
	/// any file whose definitions name that parent.
	/// </summary>
	protected static List<string> mSequenceDefFilenames = new List<string>();
	public static List<string> SequenceDefFilenames
	{
		get { return mSequenceDefFilenames; }
	}

	/// <summary>
	/// Registry shared by both load routes. Both use Dictionary.Add, so a second definition with an
	/// already registered name throws ArgumentException rather than replacing the first.
	/// </summary>
	protected static Dictionary< string, FVisSequenceDef > mFVisSequenceDefs = new Dictionary< string, FVisSequenceDef >();
	
	/// <summary>
	/// Only the registry is emptied; the filename list survives, so a repeated LoadSequenceDefs
	/// reloads the same files.
	/// </summary>
	protected static void Clear()
	{
		mFVisSequenceDefs.Clear();
	}

	public static void		AddSequenceDefs( string name)
	{
		mSequenceDefFilenames.Add(name);
	}
	/// <summary>
	/// Clears the registry, then loads each file in order and stops at the first failure with
	/// false. Definitions from earlier files stay registered in that case. An empty filename list
	/// returns true and leaves the registry empty.
	/// </summary>
	public static bool		LoadSequenceDefs()
	{		
		Clear();
		
		for (int i = 0; i < mSequenceDefFilenames.Count; i++)
		{
			string curDefFilename = mSequenceDefFilenames[i];
			// A null root from the asset loader aborts the whole load, not just this file.
			XmlElement root = FUtil.LoadXmlAsset(curDefFilename);
			if (root == null)
			{
				return false;
			}

		    // A throwaway manager instance carries the file through GenericData.LoadXml2. Its own
		    // root attributes become its Properties, and each child element goes to the manager's
		    // HandleSubElement override, which builds and registers one definition. With a null
		    // resolver no define substitution runs on the root attributes. LoadXml2 does not pass
		    // HandleSubElement results back, so one failing child does not stop the rest of the
		    // file.
		    var sequenceDefManager = new FVisSequenceDefManager();
		    bool result = sequenceDefManager.LoadXml2(root, null);
			if (result == false)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Older route: only element children named SequenceDef are considered and everything else is
	/// skipped. An element whose LoadXml fails, meaning it has no Name, is skipped too. The method
	/// returns true however many elements were skipped.
	/// </summary>
	public static bool LoadXml( XmlElement root)
	{
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}			
			if (node.Name != "SequenceDef")
			{
				continue;
			}
			
			XmlElement element = (XmlElement)node;			
			string parentName = element.GetAttrib("Parent");

			FVisSequenceDef newSeqDef;			
			FVisSequenceDef parentDef = null;
			// TryGetValue sets parentDef to null on a miss. A Parent name that is not yet
			// registered therefore silently yields a fresh, uninherited definition.
			if (!string.IsNullOrEmpty(parentName) && mFVisSequenceDefs.TryGetValue( parentName, out parentDef) == true)
			{
				newSeqDef = parentDef.DeepCopy();				
			}
			else
			{
				newSeqDef = new FVisSequenceDef();
			}
			
			if (newSeqDef.LoadXml( (XmlElement)node, parentDef, null) == false)
			{
				continue;
			}
				
			mFVisSequenceDefs.Add( newSeqDef.Name, newSeqDef);
		}		
		return true;
	}
	
	/// <summary>
	/// Returns null for an unknown name. A null name makes Dictionary.TryGetValue throw
	/// ArgumentNullException.
	/// </summary>
	public static FVisSequenceDef GetSequenceDef(string name)
	{
		FVisSequenceDef visSeqDef;		
		if (mFVisSequenceDefs.TryGetValue( name, out visSeqDef) == false)
		{
			return null;
		}		
		return visSeqDef;
	}
	
	/// <summary>
	/// Starts from the definition's Time and reports it unscaled through total. It then looks only
	/// at the first sequence and scales Time by the first Block tag that has an explicit Time, as
	/// tag Time / definition Time capped at 1. Example: Time 4 with a Block at 1 gives pct 0.25, so
	/// the result is 1 and total is 4. A Block at 6 gives pct 1.5, capped to 1, so the result is 4.
	/// An unknown name gives 0 for both.
	/// </summary>
	public static float EstimateSequenceRunTime( string name, out float total)
	{
        total = 0f;
		float time = 0.0f;
		FVisSequenceDef visSeqDef = GetSequenceDef(name);
		if (visSeqDef != null)
		{
		    time = visSeqDef.Time;
            total = time;
			if (visSeqDef.Sequences.Count > 0)
			{
				// estimate based on first sequence only
				FVisSequence visSeq = visSeqDef.Sequences[0];
				for (int i = 0; i < visSeq.mSequenceTags.Count; ++i)
				{
					FSeqTag seqTag = visSeq.mSequenceTags[i];
					if (seqTag.TagType != SequenceTagTypes.Block)
						continue;
					if (seqTag.TimeSet == false)
						continue;
					float pct = seqTag.Time / visSeqDef.Time;
					if (pct > 1.0f)
						pct = 1.0f;
					time *= pct;	// yea - its an estimate...
					break;			// forget the rest
				}
			}
		}
		return time;
	}

	public static void LogSequenceTimes()
	{
		// The dictionary enumerator is used directly, so the registry must not be modified during
		// this walk; a Dictionary enumerator throws InvalidOperationException after a change.
		var defenumerator = mFVisSequenceDefs.GetEnumerator();
		while (defenumerator.MoveNext())
		{
		    float total;
			float timevalue = EstimateSequenceRunTime(defenumerator.Current.Key, out total);
		}
	}

    /// <summary>
    /// Called by LoadXml2 for every element child of a file root, with no check of the element
    /// name. When a registered Parent is found, the definition starts as its DeepCopy2 clone. The
    /// parent's Properties are copied first and the child's attributes are appended after them, so
    /// applying them in order lets the child win. Example: parent Time=2, child Time=3 gives final
    /// Time 3. If neither source supplies Name, Add receives null and throws.
    /// </summary>
    public override bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver)
    {
        FVisSequenceDef newSeqDef;
        string parentName = childElement.GetAttrib("Parent");

        FVisSequenceDef parentDef = null;
        if (!string.IsNullOrEmpty(parentName) && mFVisSequenceDefs.TryGetValue(parentName, out parentDef) == true)
        {
            newSeqDef = parentDef.DeepCopy2() as FVisSequenceDef;
        }
        else
        {
            newSeqDef = new FVisSequenceDef();
        }

        // Must be set before LoadXml2 so nested SequenceDef children can find same-named
        // sub-definitions of the parent to inherit from.
        newSeqDef.mParentDef = parentDef;
        // The parent, not the new definition, is passed as the define resolver. The top-level
        // attributes therefore resolve against the parent's defines, and with no parent they are
        // not resolved at all.
        bool result = newSeqDef.LoadXml2(childElement, parentDef);
        if (result == false)
        {
            return false;
        }

        mFVisSequenceDefs.Add(newSeqDef.Name, newSeqDef);
        return true;

    }

}

// ================================================================================================
public class FVisSequenceDef : GenericData, IResolveDefines
{
	/// <summary>
	/// Name is null until a Name attribute or property sets it. Both load routes register the
	/// definition under this value once loading ends.
	/// </summary>
	protected string	mName;
	public string Name { get { return this.mName; } }

	protected string	mParent;
	public string Parent { get { return this.mParent; } }

	protected float		mTime;
	public float Time { get { return this.mTime; } }

	/// <summary>
	/// Weighted alternatives; TotalWeight is the sum of their Weight values as loaded.
	/// </summary>
	public List<FVisSequence>				Sequences = new List<FVisSequence>();
	/// <summary>
	/// Keys are stored exactly as written in the Key attribute. ResolveDefines looks them up with
	/// braces included, so a Define must be written as Key="{Speed}" to match {Speed}. A later
	/// Define with the same key overwrites an earlier one.
	/// </summary>
	public Dictionary<string, string>		XMLDefines = new Dictionary<string, string>();
	/// <summary>
	/// Nested definitions keyed by their final name; a repeated name replaces the earlier entry.
	/// </summary>
	public Dictionary<string, FVisSequenceDef>	SubSequences = new Dictionary<string, FVisSequenceDef>();
	public float			TotalWeight;
	/// <summary>
	/// Enclosing definition of a nested one. LookupDefine climbs this chain when a key is missing
	/// locally.
	/// </summary>
	public FVisSequenceDef	OuterDef;
	public FVisSequenceDef	ParentDef;
	/// <summary>
	/// Parent definition used only for inheriting same-named sub-definitions in HandleSubElement;
	/// null when there is no parent.
	/// </summary>
	public FVisSequenceDef	mParentDef;
	
	/// <summary>
	/// The first Sequence element read clears everything inherited. A child that lists any Sequence
	/// therefore replaces all of the parent's sequences instead of appending to them, while one
	/// that lists none keeps them. Both copy methods leave this true on the copy.
	/// </summary>
	private bool			firstSequence= true;

	/// <summary>
	/// Returns false only when the Name lookup yields null. The parent argument is used solely to
	/// inherit same-named nested definitions; sequences and defines come from the copy the caller
	/// already made.
	/// </summary>
	public bool LoadXml( XmlElement root, FVisSequenceDef parent, FVisSequenceDef outerDef)
	{
		this.mName = root.GetAttrib("Name");
		if (this.mName == null)
			return false;
		this.mParent = root.GetAttrib("Parent"); 
		root.GetAttrib("Time", this, ref mTime);

		foreach (XmlNode node in root.ChildNodes)
{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = (XmlElement) node;
			// A Sequence whose load fails is skipped and adds nothing to TotalWeight.
			if (node.Name == "Sequence")
			{
				if (firstSequence)
				{
					firstSequence = false;
					TotalWeight = 0;
					Sequences.Clear();
				}
				
				FVisSequence vsq= new FVisSequence();
				if (vsq.LoadXml( (XmlElement)node, this) ==  false)
					continue;
				Sequences.Add( vsq);
				TotalWeight+= vsq.Weight;							
			}
			
			else if (node.Name == "Define")
			{
				// XmlElement.GetAttribute returns an empty string for a missing attribute, so a
				// Define without Key is stored under the empty key.
				string key	= element.GetAttribute("Key");
				string val	= element.GetAttribute("Value");
				XMLDefines[key] = val;
			}
			else if (node.Name == "SequenceDef")
			{
				string childName = element.GetAttrib("Name");

				FVisSequenceDef subSeqDef = new FVisSequenceDef();
				FVisSequenceDef parentSubSeqDef = null;
				if (parent != null && parent.SubSequences.ContainsKey(childName))
				{
					parentSubSeqDef = parent.SubSequences[childName];
					// The copy carries the parent sub-definition's OuterDef, so the assignment
					// below must come after it to point define lookups at this definition.
					subSeqDef = parentSubSeqDef.DeepCopy();
				}
				subSeqDef.OuterDef = this;
				// The nested LoadXml result is not checked; the sub-definition is stored under
				// whatever Name it ends with.
				subSeqDef.LoadXml( element, parentSubSeqDef, this);
				SubSequences[subSeqDef.Name] = subSeqDef;
			}
		}
		return true;
	}
	
    /// <summary>
    /// Unknown names return false. float.TryParse writes 0 on failure, so Time="abc" gives mTime 0.
    /// </summary>
    public override bool		SetProperty( string propName, string value)
    {
        bool result = true;
        switch (propName)
        {
            case "Name":
                mName = value;
                break;
            case "Parent":
                mParent = value;
                break;
            case "Time":
                float.TryParse(value, out mTime);
                break;

            default:
                result = false;
                break;
        }

        return result;
    }    




    /// <summary>
    /// LoadXml2 counterpart of the child loop in LoadXml. Returns false only when a Sequence fails
    /// to load. Elements with other names, or unrecognised ones, return true.
    /// </summary>
    public override bool		HandleSubElement( XmlElement childElement, IResolveDefines defineResolver)
    {
        if (childElement.Name == "Sequence")
        {
            if (firstSequence)
            {
                firstSequence = false;
                TotalWeight = 0;
                Sequences.Clear();
            }

            FVisSequence vsq = new FVisSequence();
            // Passing this as resolver means the sequence's attributes see only the Define
            // elements read so far. Defines must therefore appear before the elements that use
            // them.
            bool retBool = vsq.LoadXml2(childElement, this);
            if (retBool == false)
                return false;
            Sequences.Add(vsq);
            TotalWeight += vsq.Weight;
        }

        else if (childElement.Name == "Define")
        {
            string key = childElement.GetAttribute("Key");
            string val = childElement.GetAttribute("Value");
            XMLDefines[key] = val;
        }
        else if (childElement.Name == "SequenceDef")
        {
            string childName = childElement.GetAttrib("Name");

            var subSeqDef = new FVisSequenceDef();
            FVisSequenceDef parentSubSeqDef = null;
            // mParentDef is set by the outer definition when this one is itself nested, and by the
            // manager to the Parent of a top-level definition. With no parent it stays null and no
            // sub-definition is inherited.
            if (mParentDef != null && mParentDef.SubSequences.ContainsKey(childName))
            {
                parentSubSeqDef = mParentDef.SubSequences[childName];
                subSeqDef = parentSubSeqDef.DeepCopy2() as FVisSequenceDef;
            }

            subSeqDef.OuterDef = this;
            subSeqDef.mParentDef = parentSubSeqDef;
            // The sub-definition's attributes resolve through this definition, and through its
            // OuterDef chain, using the defines already read.
            subSeqDef.LoadXml2(childElement, this);
            SubSequences[subSeqDef.Name] = subSeqDef;
        }
        return true;
    }

    /// <summary>
    /// MemberwiseClone copies every field shallowly, including names, Time, TotalWeight, OuterDef
    /// and mParentDef. The three collections are then rebuilt with copied contents so that later
    /// loading into the copy cannot change the source.
    /// </summary>
    public override GenericData DeepCopy2()
    {
        GenericData returnObj = base.DeepCopy2();

        FVisSequenceDef retSeqDef = returnObj as FVisSequenceDef;
        // MemberwiseClone would carry over a false flag from a fully loaded source, which would
        // make the child append to the inherited sequences instead of replacing them.
        retSeqDef.firstSequence = true;

        retSeqDef.Sequences = new List<FVisSequence>();
        for (int i = 0; i < Sequences.Count; i++)
        {
            FVisSequence newSeq = Sequences[i].DeepCopy2() as FVisSequence;
            retSeqDef.Sequences.Add(newSeq);
        }

        retSeqDef.XMLDefines = new Dictionary<string, string>();
        Dictionary<string, string>.KeyCollection.Enumerator xmlDefEnumerator = XMLDefines.Keys.GetEnumerator();
        while (xmlDefEnumerator.MoveNext())
        {
            retSeqDef.XMLDefines[xmlDefEnumerator.Current] = XMLDefines[xmlDefEnumerator.Current];
        }

        retSeqDef.SubSequences = new Dictionary<string, FVisSequenceDef>();
        Dictionary<string, FVisSequenceDef>.KeyCollection.Enumerator subSeqEnumerator = SubSequences.Keys.GetEnumerator();
        while (subSeqEnumerator.MoveNext())
        {
            retSeqDef.SubSequences[subSeqEnumerator.Current] = SubSequences[subSeqEnumerator.Current].DeepCopy2() as FVisSequenceDef;
        }

        return returnObj;
    }

    /// <summary>
    /// Finds the first '{' and the first '}' in the string, replaces that span with its lookup
    /// value, and keeps the text around it. Example: with "{X}" defined as "1", "a{X}b" becomes
    /// "1b" and then "a1b". A missing define gives null, which concatenation treats as empty, so
    /// "{Y}z" becomes "z". A string with no '{' or no '}' is returned unchanged.
    /// </summary>
    public string ResolveDefines(string value)
	{
		int hasDefine = value.IndexOf( '{');
		if (hasDefine == -1)
			return value;

		int unHasDefine = value.IndexOf( '}');
		if (unHasDefine == -1)
			return value;
			
		string key		= value.Substring( hasDefine, (unHasDefine - hasDefine)+1);

		string val		= LookupDefine(key);

		string retVal	= val + value.Substring(unHasDefine+1, (value.Length - (unHasDefine+1)));		
		if (hasDefine > 0)
		{	
			string hasVal = value.Substring( 0, hasDefine);
			retVal = hasVal + retVal;
		}
		
		// When another '{' follows, the work recurses. If the lookup returned the key itself, as
		// happens for "{$" keys, the resolved prefix is kept literally and only the rest is
		// resolved. Otherwise the substituted string is resolved again, which also expands braces
		// introduced by the value.
		hasDefine= value.IndexOf( '{', unHasDefine);
		if (hasDefine >= 0)
		{
			if (val == key)
				retVal = value.Substring(0, unHasDefine + 1) + ResolveDefines(value.Substring(unHasDefine + 1));
			else
				retVal = ResolveDefines(retVal);
		}

		return retVal;
	}
	
	/// <summary>
	/// Expects the braced key produced by ResolveDefines, so it is at least two characters long. It
	/// searches this definition, then each OuterDef in turn, and returns null when the chain ends
	/// without a match. Parent definitions are not searched, because inherited defines arrive by
	/// copy.
	/// </summary>
	public string LookupDefine( string key)
	{
		string retVal= string.Empty;

        // Keys beginning "{$" are returned untouched and are never looked up.
        if (key[1] == '$')
            return key;

		if (XMLDefines.TryGetValue( key, out retVal) == false)
		{
			if (OuterDef != null)
			{
				retVal = OuterDef.LookupDefine(key);
			}
		}		
		return retVal;
	}
	
	/// <summary>
	/// Older-route copy. It copies name, parent name, OuterDef, Time, TotalWeight and deep copies
	/// of the three collections. The new object keeps its default firstSequence of true, and its
	/// Properties lists and mParentDef are left empty or null.
	/// </summary>
	public FVisSequenceDef DeepCopy()
	{
		FVisSequenceDef retObject = new FVisSequenceDef();
		retObject.mName	= mName;
		retObject.mParent	= mParent;

		retObject.OuterDef = OuterDef;		

		retObject.mTime = mTime;
		retObject.TotalWeight = TotalWeight;

		retObject.Sequences= new List<FVisSequence>();
		for (int i = 0; i < Sequences.Count; i++)
		{
			FVisSequence newSeq= Sequences[i].DeepCopy();
			retObject.Sequences.Add( newSeq);
		}		
	
		retObject.XMLDefines = new Dictionary<string, string>();
		Dictionary<string, string>.KeyCollection.Enumerator xmlDefEnumerator = XMLDefines.Keys.GetEnumerator();
		while (xmlDefEnumerator.MoveNext() == true)
		{
			retObject.XMLDefines[xmlDefEnumerator.Current] = XMLDefines[ xmlDefEnumerator.Current];
		}		

		retObject.SubSequences = new Dictionary<string, FVisSequenceDef>();
		Dictionary<string, FVisSequenceDef>.KeyCollection.Enumerator subSeqEnumerator = SubSequences.Keys.GetEnumerator();
		while (subSeqEnumerator.MoveNext())
		{
			retObject.SubSequences[subSeqEnumerator.Current] = SubSequences[subSeqEnumerator.Current].DeepCopy();
		}

		return retObject;
	}
	
	/// <summary>
	/// Returns null when no nested definition has that name.
	/// </summary>
	public FVisSequenceDef GetSubSequenceDef(string name)
	{
		FVisSequenceDef subSeqDef;
		SubSequences.TryGetValue(name, out subSeqDef);
		return subSeqDef;
	}
}


// ================================================================================================
public class FVisSequence : GenericData
{
	/// <summary>
	/// Default 1 when the attribute is absent, so an unweighted sequence still counts once in
	/// TotalWeight.
	/// </summary>
	protected int		mWeight = 1;
	public int Weight { get { return this.mWeight; } }

	public string		mSeqBehaviour = string.Empty;
	public string SeqBehaviour { get { return this.mSeqBehaviour; } }

	public List<FSeqTag> mSequenceTags = new List<FSeqTag>();

	// ============================================================================================
	public bool	LoadXml( XmlElement root, FVisSequenceDef parent)
	{		
		// Each element child goes to the tag factory, and elements that do not name a known tag
		// type come back null and are skipped. Existing tags are cleared only once a first tag
		// parses. Always returns true.
		mWeight = root.GetAttrib("Weight", 1);	
		mSeqBehaviour = root.GetAttribStr("SeqBehaviour", parent);

        bool firstTag = true;
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlElement element = (XmlElement)node;

			FSeqTag seqTag = FSeqTag.CreateFromXml(element, parent);
			if (seqTag != null)
			{
                if (firstTag)
                {
                    firstTag = false;
                    mSequenceTags.Clear();
                }
				mSequenceTags.Add(seqTag);
			}        
		}

		return true;
	}

	/// <summary>
	/// Copies weight, behaviour string and each tag through the tag's own DeepCopy, so tag
	/// subclasses keep their type.
	/// </summary>
	public FVisSequence DeepCopy()
	{
		FVisSequence retObject = new FVisSequence();
		retObject.mWeight		= mWeight;
		retObject.mSeqBehaviour= mSeqBehaviour;

		retObject.mSequenceTags= new List<FSeqTag>();
		for (int i = 0; i < mSequenceTags.Count; i++)
		{
			FSeqTag seqTag= mSequenceTags[i].DeepCopy();
			retObject.mSequenceTags.Add( seqTag);
		}
		return retObject;
	}

    /// <summary>
    /// The base clone carries weight and behaviour; only the tag list needs fresh copies.
    /// </summary>
    public override GenericData DeepCopy2()
    {
        GenericData returnObj = base.DeepCopy2();

        FVisSequence retSeq = returnObj as FVisSequence;

        retSeq.mSequenceTags = new List<FSeqTag>();
        for (int i = 0; i < mSequenceTags.Count; i++)
        {
            FSeqTag newTag = mSequenceTags[i].DeepCopy2() as FSeqTag;
            retSeq.mSequenceTags.Add(newTag);
        }
        return returnObj;
    }


    /// <summary>
    /// int.TryParse writes 0 on failure, so Weight="x" makes the sequence add 0 to TotalWeight.
    /// </summary>
    public override bool SetProperty(string propName, string value)
    {
        switch (propName)
        {
            case "Weight":
                int.TryParse(value, out mWeight);
                break;
            case "SeqBehaviour":
                mSeqBehaviour = value;
                break;
            default:
                return false;
        }
        return true;
    }    

    /// <summary>
    /// LoadXml2 calls this before the first element child, so tags inherited through a copy are
    /// replaced by this element's tags.
    /// </summary>
    public override void OnStartElementParse()
    {
        mSequenceTags.Clear();
    }

    /// <summary>
    /// Returns false when the element does not name a known tag type or the tag fails to load;
    /// LoadXml2 ignores the result either way.
    /// </summary>
    public override bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver)
    {
        FSeqTag seqTag = FSeqTag.CreateFromXml2(childElement, defineResolver);
        if (seqTag != null)
        {
            mSequenceTags.Add(seqTag);
            return true;
        }
        return false;
    }
}


/// <summary>
/// Base for the LoadXml2 route. Properties and ResolvedProperties must stay the same length and
/// index-aligned. After loading, ResolvedProperties holds the raw attribute text and Properties the
/// define-resolved text. A runtime resolve then writes its results into ResolvedProperties and
/// reapplies them.
/// </summary>
public class GenericData
{
    /// <summary>
    /// Makes define resolution happen once per object. The flag is set even when the resolver is
    /// null, so a later call with a real resolver does nothing. DeepCopy2 resets it so that a copy
    /// resolves the attributes appended to it.
    /// </summary>
    private bool mDefinesResolved = false;
    public List<KeyValuePair<string, string>> Properties = new List<KeyValuePair<string, string>>();
    public List<KeyValuePair<string, string>> ResolvedProperties = new List<KeyValuePair<string, string>>();


    public void PostLoad(IResolveDefines defineResolver)
    {
        if (mDefinesResolved)
            return;

        mDefinesResolved = true;
        if (defineResolver != null)
            this.LoadTimeDefineValueResolve(defineResolver);
    }

    /// <summary>
    /// Resolves each define-resolved value in Properties through the runtime resolver, stores the
    /// result at the same index of ResolvedProperties, and then reapplies all of them. A null
    /// resolver throws here unless Properties is empty; the FSeqTag override checks for null first.
    /// </summary>
    public virtual void RuntimeValueResolve(IResolveRuntimeValue resolver, IResolveDefines defineResolver)
    {
        this.PostLoad(defineResolver);
        for (int i = 0; i < Properties.Count; i++)
        {
            KeyValuePair<string, string> curProp = Properties[i];

            curProp = new KeyValuePair<string, string>(curProp.Key, resolver.ResolveRuntime(curProp.Value));

            ResolvedProperties[i] = curProp;
        }
        ReloadPropertiesFromResolvedData();
    }

    public void ReloadPropertiesFromResolvedData()
    {
        // Applied in list order, so when a key appears twice the later entry's value is the one
        // that remains.
        for (int i = 0; i < ResolvedProperties.Count; ++i)
        {
            KeyValuePair<string, string> curProp = ResolvedProperties[i];
            SetProperty(curProp.Key, curProp.Value);
        }
    }

    void LoadTimePropertyProcess()
    {
        for (int i = 0; i < Properties.Count; i++)
        {
            var kvp = Properties[i];
            SetProperty(kvp.Key, kvp.Value);
        }                
    }

    /// <summary>
    /// Reads the raw values from ResolvedProperties and writes the define-resolved values into
    /// Properties at the same index.
    /// </summary>
    public void LoadTimeDefineValueResolve(IResolveDefines defineResolver)
    {
        for (int i = 0; i < ResolvedProperties.Count; i++)
        {
            KeyValuePair<string, string> curProp = ResolvedProperties[i];

            curProp = new KeyValuePair<string, string>(curProp.Key, defineResolver.ResolveDefines(curProp.Value));

            Properties[i] = curProp;
        }
    }

    /// <summary>
    /// Appends this element's attributes after any pairs copied from a parent, resolves defines
    /// once, and applies every pair through SetProperty. Only then are child elements dispatched.
    /// Child handlers therefore see the element's own values, but those attributes cannot use
    /// Defines declared among its children. Returns true whatever the handlers report.
    /// </summary>
    public virtual bool LoadXml2(XmlElement root, IResolveDefines defineResolver)
    {
        foreach (XmlAttribute prop in root.Attributes)
        {
            var data = new KeyValuePair<string, string>(prop.Name, prop.Value);
            var resolved = new KeyValuePair<string, string>(prop.Name, prop.Value);
            Properties.Add(data);
            ResolvedProperties.Add(resolved);
        }

        PostLoad(defineResolver);
        LoadTimePropertyProcess();

        bool first = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if (first)
            {
                first = false;
                OnStartElementParse();
            }
            XmlElement element = (XmlElement)node;
            HandleSubElement(element, defineResolver);
        }


        return true;
    }
    public virtual void OnStartElementParse()
    {

    }
    public virtual bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver)
    {
        // Types that do not override this ignore all child elements.
        return false;
    }
    public virtual bool SetProperty(string propName, string value)
    {
        // Returns true for any name; FSeqTag overrides it to return false for unknown names, which
        // its subclasses rely on.
        return true;
    }
    public virtual GenericData DeepCopy2()
    {
        // MemberwiseClone copies every field of the actual subclass, so subclasses only need to
        // replace their collections. The KeyValuePair entries hold string references, which are
        // copied as they are.
        GenericData returnObj = base.MemberwiseClone() as GenericData;
        returnObj.Properties = new List<KeyValuePair<string, string>>();
        returnObj.ResolvedProperties = new List<KeyValuePair<string, string>>();
        returnObj.mDefinesResolved = false;
        for (int i = 0; i < Properties.Count; i++)
        {
            returnObj.Properties.Add(Properties[i]);
            returnObj.ResolvedProperties.Add(ResolvedProperties[i]);
        }
        return returnObj;
    }
}


// ================================================================================================
public class FSeqVisBehaviour : GenericData  
{
	/// <summary>
	/// Behaviour attached to a tag: a name, an optional child-object name, and every attribute kept
	/// as a property pair.
	/// </summary>
	protected string		mName;
    public string Name { get { return this.mName; } }

	protected string		mOnChildObj;
    public string OnChildObj { get { return this.mOnChildObj; } }

	public virtual bool		LoadXml( XmlElement root, FVisSequenceDef seqDef)
	{
		// A missing Name returns false before any properties are stored.
		mName = root.GetAttribStr("Name", seqDef);
		if (mName == null)
			return false;

		mOnChildObj = root.GetAttribStr("OnChildObj", seqDef);

        foreach (XmlAttribute prop in root.Attributes)
        {
            // This route resolves defines immediately through the sequence definition and stores
            // the same resolved pair in both lists, without going through SetProperty.
            KeyValuePair<string, string> data= new KeyValuePair<string,string>(prop.Name, seqDef.ResolveDefines(prop.Value));
            Properties.Add(data);
            ResolvedProperties.Add(data);
        }
        return true;
	}
    
    public override bool	SetProperty( string propName, string value)
    {
        // Every property name returns true. Names other than these two remain available only in
        // the property lists.
        switch (propName)  
        {
            case "Name":
                mName = value;
                break;
            case "OnChildObj":
                mOnChildObj = value;
                break;
            default:
                break;
        }
        return true;
    }	
	
	/// <summary>
	/// Creates a plain FSeqVisBehaviour. Both lists on the copy are filled from Properties, so
	/// ResolvedProperties starts out equal to Properties on the copy.
	/// </summary>
	public FSeqVisBehaviour DeepCopy()
	{
		FSeqVisBehaviour retObject= new FSeqVisBehaviour();
		retObject.mName= mName;
		retObject.mOnChildObj = mOnChildObj;

        for (int i = 0; i < Properties.Count; i++)
        {
            retObject.Properties.Add(Properties[i]);
            retObject.ResolvedProperties.Add(Properties[i]);
        }
		return retObject;
	}

    /// <summary>
    /// Builds a new object instead of cloning, which leaves mDefinesResolved false on the copy.
    /// </summary>
    public override GenericData DeepCopy2()
    {
        FSeqVisBehaviour retObject = new FSeqVisBehaviour();
        retObject.mName = mName;
        retObject.mOnChildObj = mOnChildObj;

        for (int i = 0; i < Properties.Count; i++)
        {
            retObject.Properties.Add(Properties[i]);
            retObject.ResolvedProperties.Add(Properties[i]);
        }
        return retObject;
    }
}

// ================================================================================================
public class FSeqTag : GenericData
{
	protected float		mPercentage;

    public float Percentage { 
        get { return mPercentage; }
        set { mPercentage = value; }
     }

	protected string		mOnTag = string.Empty;
	/// <summary>
	/// -1 until an OnTag name is given; otherwise the ID comes from FVisEvent.GetVisEventID.
	/// </summary>
	protected int			mOnTagID = -1;
    public int OnTag { get { return this.mOnTagID; } }
	
	protected float			mTime;
    public float Time { get { return this.mTime; } }
	
	/// <summary>
	/// True only when a Time attribute was read or a Time property was applied.
	/// EstimateSequenceRunTime skips Block tags where it is false.
	/// </summary>
	public bool				TimeSet = false;
	
	public List<FSeqVisBehaviour>	VisBehaviours = new List<FSeqVisBehaviour>();
	
	/// <summary>
	/// Set by the factory methods from the element name; it is not read from an attribute.
	/// </summary>
	public SequenceTagTypes	TagType;
	
	// ============================================================================================
	public virtual bool	LoadXml( XmlElement root, FVisSequenceDef seqDef)
	{		
		// Reads Percentage, Time and OnTag, then loads each VisBehaviour child. Other child
		// elements are ignored. Always returns true.
		root.GetAttrib("Percentage", ref mPercentage);
		if (root.GetAttrib("Time", ref mTime) == true)
		{
			TimeSet = true;
		}

		// The current mOnTag, an empty string by default, is passed as the fallback value.
		mOnTag = root.GetAttribStr("OnTag", seqDef, mOnTag);
		if (!string.IsNullOrEmpty(mOnTag))
		{
			mOnTagID = FVisEvent.GetVisEventID(mOnTag);
		}		
		
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}		
			XmlElement element = (XmlElement)node;
			if (element.Name == "VisBehaviour")
			{
				FSeqVisBehaviour visBehaviour = new FSeqVisBehaviour();
				visBehaviour.LoadXml(element, seqDef);				
				VisBehaviours.Add( visBehaviour);
			}
		}

		return true;
	}


    /// <summary>
    /// Returns false for names it does not handle, so subclasses can try their own. Time marks
    /// TimeSet even when the text does not parse, with 0 passed as the fallback to
    /// FParse.ParseFloat.
    /// </summary>
    public override bool SetProperty(string propName, string value)
    {
        switch (propName)
        {
            case "OnTag":
                mOnTag = value;
                if (!string.IsNullOrEmpty(mOnTag))
                {
                    mOnTagID = FVisEvent.GetVisEventID(mOnTag);
                }		
                break;
            case "Percentage":
                mPercentage = FParse.ParseFloat(value, 0f);
                break;
            case "Time":
                mTime = FParse.ParseFloat(value, 0f);
			    TimeSet = true;                
                break;
            default:
                return false;
        }
        return true;
    }


    /// <summary>
    /// Ignores every child not named VisBehaviour and always returns true. The behaviour's own
    /// LoadXml2 result is not checked.
    /// </summary>
    public override bool HandleSubElement(XmlElement childElement, IResolveDefines defineResolver)
    {
        if (childElement.Name == "VisBehaviour")
        {
            FSeqVisBehaviour visBehaviour = new FSeqVisBehaviour();
            visBehaviour.LoadXml2(childElement, defineResolver);
            VisBehaviours.Add(visBehaviour);
        }
        return true;
    }

    public override GenericData DeepCopy2()
    {
        GenericData returnObj = base.DeepCopy2();

        FSeqTag retObject = returnObj as FSeqTag;

        // The clone shares behaviour objects with the source until this list is rebuilt with
        // copies.
        retObject.VisBehaviours = new List<FSeqVisBehaviour>();
        for (int i = 0; i < VisBehaviours.Count; i++ )
        {
            retObject.VisBehaviours.Add(VisBehaviours[i].DeepCopy2() as FSeqVisBehaviour);
        }
        return returnObj;
    }


	/// <summary>
	/// The element name must parse as a SequenceTagTypes value and map to a subclass in
	/// AllocateForType; otherwise the result is null. A failing LoadXml also yields null.
	/// </summary>
	public static FSeqTag CreateFromXml(XmlElement root, FVisSequenceDef seqDef)
	{
		SequenceTagTypes tagType = SequenceTagTypes.Unknown;
		if (FEnum.TryParse(root.Name, ref tagType) == false)
			return null;
		
		FSeqTag tag = AllocateForType(tagType);
		if (tag == null)
			return null;

		tag.TagType = tagType;		
		if (tag.LoadXml(root, seqDef) == false)
		{
			return null;
		}

		return tag;
	}


    /// <summary>
    /// UnitAnimTag elements still use the older LoadXml, with the resolver cast to FVisSequenceDef;
    /// the cast gives null for any other resolver type. All other types use LoadXml2.
    /// </summary>
    public static FSeqTag CreateFromXml2(XmlElement root, IResolveDefines defineResolver)
    {
        SequenceTagTypes tagType = SequenceTagTypes.Unknown;
        if (FEnum.TryParse(root.Name, ref tagType) == false)
            return null;

        FSeqTag tag = AllocateForType(tagType);
        if (tag == null)
            return null;

        tag.TagType = tagType;

        if (tag.TagType == SequenceTagTypes.UnitAnimTag)
        {
            if (tag.LoadXml(root, defineResolver as FVisSequenceDef) == false)
            {
                return null;
            }
        }
        else
        {
            if (tag.LoadXml2(root, defineResolver) == false)
            {
                return null;
            }
        }

        return tag;
    }


    /// <summary>
    /// Returns null for Unknown and for any value without a case here. New tag types need a case to
    /// be loadable by either factory.
    /// </summary>
    public static FSeqTag AllocateForType(SequenceTagTypes tagType)
    {
        FSeqTag reval = null;

        switch (tagType)
        {
            case SequenceTagTypes.RunSubSequence:
                reval = new FSeqTagRunSubSequence();
                break;
            case SequenceTagTypes.ChangeVisuals:
                reval = new FSeqTagChangeVisuals();
                break;
            case SequenceTagTypes.UnitAnim:
                reval = new FSeqTagUnitAnim();
                break;
            case SequenceTagTypes.SpawnProjectile:
                reval = new FSeqTagSpawnProjectile();
                break;
            case SequenceTagTypes.CameraSettings:
                reval = new FSeqTagCameraSettings();
                break;
            case SequenceTagTypes.UIEffect:
                reval = new FSeqTagUIEffect();
                break;
            case SequenceTagTypes.Spawn:
                reval = new FSeqTagSpawn();
                break;
            case SequenceTagTypes.ImpactEffect:
                reval = new FSeqTagImpactEffect();
                break;
            case SequenceTagTypes.RaiseEvent:
                reval = new FSeqTagRaiseEvent();
                break;
            case SequenceTagTypes.Sound:
                reval = new FSeqTagSound();
                break;
            case SequenceTagTypes.UnitAnimTag:
                reval = new FSeqTagUnitAnimTag();
                break;
            case SequenceTagTypes.UnitReaction:
                reval = new FSeqTagUnitReaction();
                break;
            case SequenceTagTypes.VisBehaviourOnTarget:
                reval = new FSeqTagVisBehaviourOnTarget();
                break;
            case SequenceTagTypes.Block:
                reval = new FSeqTagBlock();
                break;
            case SequenceTagTypes.PathWaypoints:
                reval = new FSeqTagPathWaypoints();
                break;
            case SequenceTagTypes.DebugEcho:
                reval = new FSeqTagDebugEcho();
                break;

            default:
                break;
        }
        return reval;
    }


    /// <summary>
    /// Subclasses override this to create their own type and then call DeepCopyTo for the shared
    /// fields. The property lists are not copied.
    /// </summary>
    public virtual FSeqTag DeepCopy()
    {
        FSeqTag retObject = new FSeqTag();
        DeepCopyTo(retObject);
        return retObject;
    }
    
    protected void DeepCopyTo(FSeqTag to)
    {
        to.mOnTag = mOnTag;
        to.mOnTagID = mOnTagID;
        to.mPercentage = mPercentage;
        to.TagType = TagType;
        to.VisBehaviours = new List<FSeqVisBehaviour>();
        to.mTime = mTime;
        to.TimeSet = TimeSet;

        for (int i = 0; i < VisBehaviours.Count; i++ )
        {
            to.VisBehaviours.Add(VisBehaviours[i].DeepCopy());
        }
    }


    public bool WaitsForEvent()
    {
        // Decided by the OnTag text, not by mOnTagID.
        return !string.IsNullOrEmpty(mOnTag);
    }

    /// <summary>
    /// A null resolver returns at once, leaving the tag's own values and every behaviour's values
    /// unresolved. Otherwise the tag is resolved first, then each non-null behaviour.
    /// </summary>
    public override void RuntimeValueResolve(IResolveRuntimeValue resolver, IResolveDefines defineResolver)
    {
        if (resolver == null)
        {
            return;
        }
        base.RuntimeValueResolve(resolver, defineResolver);        

        for (int i = 0; i < VisBehaviours.Count; i++)
        {
            FSeqVisBehaviour curBehaviour = VisBehaviours[i];
            if (curBehaviour != null)
            {
                curBehaviour.RuntimeValueResolve(resolver, defineResolver);
            }
        }
    }
}

// ================================================================================================
public class FSeqTagRunSubSequence : FSeqTag
{
	/// <summary>
	/// Settings for a tag that runs a sub-sequence: name, target, how the run is spread, order, and
	/// excluded targets.
	/// </summary>
	protected string	mName;
    public string Name { get { return this.mName; } }

	public string		mTarget;

	public SpreadTypes	SpreadType = SpreadTypes.All;
	
	protected float		mSpreadTime;
    public float SpreadTime { get { return this.mSpreadTime; } }

	protected float		mSpreadMinCount;
    public float SpreadMinCount { get { return this.mSpreadMinCount; } }

	/// <summary>
	/// int.MaxValue stored as a float, which becomes 2147483648 after rounding.
	/// </summary>
	protected float		mSpreadMaxCount = int.MaxValue;
    public float SpreadMaxCount { get { return this.mSpreadMaxCount; } }


	protected int			mSpreadEvent= -1;	
    public int SpreadEvent { get { return this.mSpreadEvent; } }

	public bool			Reverse = false;
	public string		mExcludeTargets;
	
	// ============================================================================================
	public override bool	LoadXml( XmlElement root, FVisSequenceDef seqDef)
	{
		// The base call reads the shared tag attributes first. Each read below passes the current
		// field as the default, so an absent attribute keeps the existing value.
		base.LoadXml( root, seqDef);		
		mName			= root.GetAttribStr("Name", seqDef, this.mName);
		mTarget		= root.GetAttribStr("Target", seqDef, this.mTarget);
		
		string spreadType = root.GetAttribStr("SpreadType", seqDef, SpreadType.ToString());
		FEnum.TryParse( spreadType, ref this.SpreadType);

		root.GetAttrib("SpreadTime", seqDef, ref mSpreadTime);
		root.GetAttrib("SpreadMinCount", seqDef, ref mSpreadMinCount);
		root.GetAttrib("SpreadMaxCount", seqDef, ref mSpreadMaxCount);

		root.GetAttrib("Reverse", seqDef, ref Reverse);
		mExcludeTargets	= root.GetAttribStr("ExcludeTargets", seqDef, this.mExcludeTargets);
		return true;		
	}

    /// <summary>
    /// Copies the shared tag fields through DeepCopyTo, then this type's fields; mSpreadEvent is
    /// left at its default on the copy.
    /// </summary>
    public override FSeqTag DeepCopy()
    {
        FSeqTagRunSubSequence retObject = new FSeqTagRunSubSequence();

        base.DeepCopyTo(retObject);

        retObject.mName = this.mName;
        retObject.mTarget = this.mTarget;
        retObject.mSpreadTime = this.mSpreadTime;
        retObject.mSpreadMinCount = this.mSpreadMinCount;
        retObject.mSpreadMaxCount = this.mSpreadMaxCount;
        retObject.SpreadType = this.SpreadType;
        retObject.Reverse = this.Reverse;
        retObject.mExcludeTargets = this.mExcludeTargets;	
        return retObject;
    }

    public override bool SetProperty(string propName, string value)
    {
        // OnTag, Percentage and Time are handled by FSeqTag and never reach this switch.
        if (base.SetProperty(propName, value))
        {
            return true;
        }

        switch (propName)
        {
            case "Name":
                mName = value;
                break;
            case "Target":
                mTarget = value;
                break;
            case "SpreadType":
                FEnum.TryParse(value, ref SpreadType);
                break;
            case "SpreadTime":
                // These TryParse calls write 0 or false on failure, so SpreadMaxCount="abc"
                // becomes 0 instead of keeping int.MaxValue.
                float.TryParse(value, out mSpreadTime);
                break;
            case "SpreadMinCount":
                float.TryParse(value, out mSpreadMinCount);
                break;
            case "SpreadMaxCount":
                float.TryParse(value, out mSpreadMaxCount);
                break;
            case "Reverse":
                bool.TryParse(value, out Reverse);
                break;
            case "ExcludeTargets":
                mExcludeTargets = value;
                break;
            default: 
                return false;
        }
        return true;
    }

};

// ================================================================================================
public class FSeqTagChangeVisuals : FSeqTag	
{
	// ============================================================================================	

    public override FSeqTag DeepCopy()
    {
        // This type adds no fields, so copying the shared FSeqTag fields is enough.
        FSeqTagChangeVisuals retObject = new FSeqTagChangeVisuals();
        base.DeepCopyTo(retObject);
        return retObject;
    }
}
