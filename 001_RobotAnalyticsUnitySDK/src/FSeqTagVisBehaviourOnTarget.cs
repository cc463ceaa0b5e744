/*
 * Sequence tag carrying one Target string, read from XML by LoadXml or set by name through
 * SetProperty; both let the base class handle its own fields first, and DeepCopy clones base state
 * before copying Target.
 */
using System.Xml;
using UnityEngine;

public class FSeqTagVisBehaviourOnTarget : FSeqTag
{
	protected string mTarget;
	public string Target { get { return mTarget; } }
	
	public FSeqTagVisBehaviourOnTarget() : base()
	{
	}

	public override bool LoadXml( XmlElement root, FVisSequenceDef seqDef )
	{
		base.LoadXml(root, seqDef);
		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		return true;
	}
	
	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagVisBehaviourOnTarget gen = new FSeqTagVisBehaviourOnTarget();
		DeepCopyTo(gen);
		gen.mTarget = mTarget;
		return gen;
	}
	
	// Attribute parsing.
	public override bool SetProperty( string propName, string value )
	{
		if (base.SetProperty(propName,value)) {
			return true;
		}

		switch( propName )
		{
			case "Target":
				mTarget = value;
				break;
			default:
				// False reports a name that neither this tag nor its base handles.
				return false;
		}
		return true;
	}
}
