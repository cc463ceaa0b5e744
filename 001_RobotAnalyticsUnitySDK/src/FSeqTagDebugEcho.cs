using System;
using System.Xml;
using UnityEngine;
/**
 * Debug tag, mean to echo to the screen on play.
 */
public class FSeqTagDebugEcho : FSeqTag {
	//! A target to apply the debug message to.
	protected string mTarget;
	public string Target
	{
		get
		{
			return mTarget;
		}
	}

	//! A Debug message to send to the one and only, nonwithstanding potential targets.
	protected string mSomeAttribute;
	public string SomeAttribute
	{
		get
		{
			return mSomeAttribute;
		}
	}

	protected string mName = string.Empty;
	public string Name
	{
		get
		{
			return mName;
		}
	}

	public FSeqTagDebugEcho() : base()
	{
	}

	public override bool LoadXml( XmlElement root, FVisSequenceDef seqDef )
	{
	    base.LoadXml(root, seqDef);
		// LoadXml does not read Name; it can be set only through SetProperty, or it keeps its
		// empty default.
		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		mSomeAttribute = root.GetAttribStr("SomeAttribute", seqDef, mSomeAttribute);
		return true;
	}
	
	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagDebugEcho gen = new FSeqTagDebugEcho();
		DeepCopyTo( gen );
		gen.mTarget = mTarget;
		gen.mSomeAttribute = mSomeAttribute;
		gen.mName = mName;
		return gen;
	}
	
	// Attribute parsing.
	public override bool SetProperty( string propName, string value )
	{
	    if (base.SetProperty(propName,value)) {
	        return true;
	    }

	    switch( propName ) {
            case "Target":
			    mTarget = value;
			    break;
            case "SomeAttribute":
			    mSomeAttribute = value;
			    break;
            case "Name":
			    mName = value;
			    break;
            default:
                return false;
        }
	    return true;
	}
}
