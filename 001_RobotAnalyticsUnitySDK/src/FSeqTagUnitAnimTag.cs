using System.Xml;

/// <summary>
/// Unit animation tag, designed for plugging into the other FUnitAnimTags.
/// </summary>
public class FSeqTagUnitAnimTag : FSeqTag
{
	//! Wrapped animation tag.
	public FAnimTag mWrappedTag;


	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagUnitAnimTag()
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
		
		// The wrapped tag is built from the same element, so its attributes live alongside the
		// base attributes.
		mWrappedTag = FAnimTag.CreateFromXml(root);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagUnitAnimTag gen = new FSeqTagUnitAnimTag();
		// Base state is copied; the wrapped tag is shared with the clone.
		DeepCopyTo(gen);
		gen.mWrappedTag = mWrappedTag;
		return gen;
	}
}
