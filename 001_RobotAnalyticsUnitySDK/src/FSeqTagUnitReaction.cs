using System;
using System.Xml;

/// <summary>
/// Sequence tag for making units react to an action.
/// </summary>
public class FSeqTagUnitReaction : FSeqTag
{
	/// <summary>
	/// The object that will do the reaction.
	/// </summary>
	protected string mActionUnit;
	public string ActionUnit
	{
		get { return mActionUnit; }
	}

	/// <summary>
	/// An object (or set of objects, seperated by spaces) that will react.
	/// </summary>
	protected string mTarget;
	public string Target
	{
		get { return mTarget; }
	}

	/// <summary>
	/// The name of the reaction. Check _ActionUnitDatabase.fsp for a list.
	/// </summary>
	protected string mAction;
	public string Action
	{
		get { return mAction; }
	}

	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagUnitReaction()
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
		base.LoadXml(root, seqDef);
		mActionUnit = root.GetAttribStr("ActionUnit", seqDef, mActionUnit);
		// Target may list several objects separated by spaces and is stored as one string.
		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		mAction = root.GetAttribStr("Action", seqDef, mAction);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagUnitReaction gen = new FSeqTagUnitReaction();
		DeepCopyTo(gen);
		gen.mActionUnit = mActionUnit;
		gen.mTarget = mTarget;
		gen.mAction = mAction;
		return gen;
	}
	
	// Attribute parsing.
	public override bool SetProperty(string propName, string value)
	{
		if (base.SetProperty(propName, value))
		{
			return true;
		}
		
		switch (propName)
		{
			case "ActionUnit":
				mActionUnit = value;
				break;
			case "Target":
				mTarget = value;
				break;
			case "Action":
				mAction = value;
				break;
			default:
				return false;
		}
		return true;
	}	
}
