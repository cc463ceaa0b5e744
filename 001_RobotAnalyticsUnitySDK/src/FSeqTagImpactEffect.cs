using System;
using System.Xml;
using UnityEngine;

/**
 * Each tag will tell the FX to fire, but to a specific target or at a xyz position. Will do a 1 frame initial check for proximity to FX location to see if it
 * is close enough to be relevant and could have effects, otherwise it can throw it away early.
 */
public class FSeqTagImpactEffect : FSeqTag {
	/* String for what the tag is called (like "Slam_FancyPants"). */
	protected string mName;
	public string Name { get { return mName; } }

	/**
	 * A string to targets in this scene with. If the target matches, the FX will be played, otherwise it will be checked for
	 * proximity to the Position. If this is unset, no FX will be played. 
	 */
	protected string mTarget;
	public string Target { get { return mTarget; } }

	/**
	 * Will be ignored if Target is set (so make Target empty) The FX location to play this impact.
	 */
	public bool HasPositionSet;
	/// <summary>
	/// mPosition is meaningful only when HasPositionSet is true; zero alone does not mean unset.
	/// </summary>
	protected Vector3 mPosition = Vector3.zero;
	public Vector3 Position { get { return mPosition; } }

	/**
	 * The object sending the FX. Will be used to perform targeting if necessary. If Target is not set, the FX must be within 2m of Source. 
	 */
	protected string mSource;
	public string Source { get { return mSource; } }

	public FSeqTagImpactEffect() : base()
	{
	}

	public override bool LoadXml( System.Xml.XmlElement root, FVisSequenceDef seqDef ) {
		base.LoadXml(root, seqDef);
		mName = root.GetAttribStr("Name", seqDef, mName);
		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		mSource = root.GetAttribStr("Source", seqDef, mSource);
		// HasPositionSet records whether the Position attribute was read, so a position of (0,0,0)
		// still counts as set.
		HasPositionSet = root.GetAttrib("Position", seqDef, ref mPosition);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagImpactEffect gen = new FSeqTagImpactEffect();
		DeepCopyTo(gen);
		gen.mName = mName;
		gen.mTarget = mTarget;
		gen.mSource = mSource;
		gen.mPosition = mPosition;
		gen.HasPositionSet = HasPositionSet;
		return gen;
	}
	
	// Attribute parsing.
	public override bool SetProperty( string propName, string value ) {
		if (base.SetProperty(propName,value)) {
			return true;
		}

		switch( propName ) {
			case "Name":
				mName = value;
				break;
			case "Target":
				mTarget = value;
				break;
			case "Source":
				mSource = value;
				break;
			case "Position":
				// The flag follows the parse result, so a bad value clears HasPositionSet even if
				// an earlier position was set.
				HasPositionSet = FParseUnityTypes.TryParseVector3(value, out mPosition, mPosition);
				break;
			default:
				return false;
		}
		return true;
	}
}
