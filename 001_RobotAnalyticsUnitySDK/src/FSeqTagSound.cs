using System;
using System.Xml;

/// <summary>
/// Sequence tag for playing a sound set.
/// </summary>
public class FSeqTagSound : FSeqTag
{
	/// <summary>
	/// The sound string name to attempt to load.
	/// </summary>
	protected string mSoundSetName;

	/// <summary>
	/// The sound string name to attempt to load.
	/// </summary>
	public string SoundSetName
	{
		get
		{
			return mSoundSetName;
		}
	}

	/// <summary>
	/// The sound string name to attempt to load.
	/// </summary>
	protected string mSoundSetNameVO;

	/// <summary>
	/// The sound string name to attempt to load.
	/// </summary>
	public string SoundSetNameVO
	{
		get
		{
			return mSoundSetNameVO;
		}
	}

	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagSound()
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
		// The XML attribute for the sound set is "Name", and for the VO set it is "VOName".
		mSoundSetName = root.GetAttribStr("Name", seqDef, mSoundSetName);
		mSoundSetNameVO = root.GetAttribStr("VOName", seqDef, mSoundSetNameVO);
		return true;
	}
	
	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagSound gen = new FSeqTagSound();
		DeepCopyTo(gen);
		gen.mSoundSetName = mSoundSetName;
		gen.mSoundSetNameVO = mSoundSetNameVO;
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
			case "Name":
				// The property name here is "Name", matching the XML attribute rather than the
				// field name.
				mSoundSetName = value;
				break;
			case "VOName":
				mSoundSetNameVO = value;
				break;
			default:
				return false;
		}
		return true;
	}	
}
