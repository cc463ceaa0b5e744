using UnityEngine;

/// <summary>
/// Class for the sequence tag.  Call for various camera settings (like +zoom, FOV, etc.)
/// </summary>
public class FSeqTagCameraSettings : FSeqTag
{
	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagCameraSettings()
		: base()
	{
	}
	
	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		// There are no fields of its own, so copying the base state is the whole clone.
		FSeqTagCameraSettings gen = new FSeqTagCameraSettings();
		DeepCopyTo(gen);
		return gen;
	}
}
