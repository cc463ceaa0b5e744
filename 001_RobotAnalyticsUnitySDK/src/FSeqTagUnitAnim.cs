using UnityEngine;
using System;
using System.Xml;

/// <summary>
/// Unit animation. Will attempt to play the "AnimType" animation, using the "HeroAnimTypes" converter.
/// </summary>
public class FSeqTagUnitAnim : FSeqTag
{
	protected string mAnimType;

	/// <summary>
	/// The animation type that would be played by default.
	/// </summary>
	public string AnimType
	{
		get { return mAnimType; }
	}
	protected bool mHold;

	/// <summary>
	/// Should we keep the animation state afterwards.
	/// </summary>
	public bool Hold
	{
		get { return mHold; }
	}
	protected string mFallbackAnimType;

	/// <summary>
	/// The animation type that would be played if the "AnimType" (deprecated, but maybe?) is not available.
	/// </summary>
	public string FallbackAnimType
	{
		get { return mFallbackAnimType; }
	}
	public string mTarget;

	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagUnitAnim()
		: base()
	{
	}
	
	/// <summary>
	/// Fills out the sequence tag.
	/// </summary>
	/// <param name="root">The xml source.</param>
	/// <param name="seqDef">The sequence definition.</param>
	public override bool LoadXml(XmlElement root, FVisSequenceDef seqDef)
	{
		// Base fields are read first so this tag's own attributes come after whatever the base
		// class sets from the same element.
		base.LoadXml(root, seqDef);
		// Each read passes the current value as the default, so a missing attribute keeps what the
		// field already held rather than clearing it.
		mAnimType = root.GetAttribStr("AnimType", seqDef, mAnimType);
		mFallbackAnimType = root.GetAttribStr("FallbackAnimType", seqDef, mFallbackAnimType);
		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		// Hold is left unchanged when the attribute is absent.
		root.GetAttrib("Hold", seqDef, ref mHold);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagUnitAnim gen = new FSeqTagUnitAnim();
		DeepCopyTo(gen);
		gen.mAnimType = mAnimType;
		gen.mFallbackAnimType = mFallbackAnimType;
		gen.mTarget = mTarget;
		gen.mHold = mHold;
		return gen;
	}
	
	// Attribute parsing.
	public override bool SetProperty(string propName, string value)
	{
		// Base properties win: a name the base class accepts is never routed to this tag's fields.
		if (base.SetProperty(propName, value))
		{
			return true;
		}

		switch (propName)
		{
			case "AnimType":
				mAnimType = value;
				break;
			case "FallbackAnimType":
				mFallbackAnimType = value;
				break;
			case "Target":
				mTarget = value;
				break;
			case "Hold":
				// A value that does not parse as a bool sets Hold to false, since TryParse writes
				// false on failure.
				bool.TryParse(value, out mHold);
				break;
			default:
				// Returning false tells the caller the property name belongs to neither this tag
				// nor its base.
				return false;
		}
		return true;
	}
}
