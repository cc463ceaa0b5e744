using UnityEngine;
using System;
using System.Xml;

/// <summary>
/// Changes the blocking mode.
/// </summary>
public class FSeqTagBlock : FSeqTag
{
	private bool mUnblock;

	/// <summary>
	/// If set, will unblock instead.
	/// </summary>
	public bool Unblock
	{
		get { return mUnblock; }
	}
	private float mFixedDelay;

	/// <summary>
	/// If set, will use this delay instead of "dynamic".
	/// </summary>
	public float FixedDelay
	{
		get { return mFixedDelay; }
	}

	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagBlock()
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
		// Both attributes keep their current values when absent, so a fresh tag blocks with a
		// FixedDelay of 0.
		root.GetAttrib("Unblock", seqDef, ref mUnblock);
		root.GetAttrib("FixedDelay", seqDef, ref mFixedDelay);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagBlock gen = new FSeqTagBlock();
		DeepCopyTo(gen);
		gen.mUnblock = mUnblock;
		gen.mFixedDelay = mFixedDelay;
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
			case "Unblock":
				// An unparsable value sets Unblock to false, since TryParse writes false on
				// failure.
				bool.TryParse(value, out mUnblock);
				break;
			case "FixedDelay":
				// An unparsable value sets FixedDelay to 0, not to its previous value, since
				// TryParse writes 0 on failure.
				float.TryParse(value, out mFixedDelay);
				break;
			default:
				return false;
		}
		return true;
	}
}
