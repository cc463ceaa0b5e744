using UnityEngine;

/// <summary>
/// DEPRECATED. USE FSeqTagPlayScreenEffect.
/// </summary>
public class FSeqTagUIEffect : FSeqTag
{
	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagUIEffect()
		: base()
	{
	}
	
	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		// There are no fields of its own; only base state is copied.
		FSeqTagUIEffect gen = new FSeqTagUIEffect();
		DeepCopyTo(gen);
		return gen;
	}
}
