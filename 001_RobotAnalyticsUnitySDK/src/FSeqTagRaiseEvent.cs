using System;
using System.Xml;

/// <summary>
/// Sequence tag for raising a VisEvent.
/// </summary>
public class FSeqTagRaiseEvent : FSeqTag
{
	/// <summary>
	/// The name/target of the event.
	/// </summary>
	protected string mName;

	/// <summary>
	/// The name/target of the event.
	/// </summary>
	public string Name
	{
		get
		{
			return mName;
		}
	}

	/// <summary>
	/// The type of the event.
	/// </summary>
	protected string mEventType;

	/// <summary>
	/// The type of the event.
	/// </summary>
	public string EventType
	{
		get
		{
			return mEventType;
		}
	}

	/// <summary>
	/// The tag of the event to send.
	/// </summary>
	protected int mTagID = -1;

	public string TagString = "";

	/// <summary>
	/// The tag of the event to send.
	/// </summary>
	public int Tag
	{
		get
		{
			return mTagID;
		}
	}

	public bool ForceEventStart = false;

	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagRaiseEvent() : base()
	{
	}
	
	/// <summary>
	/// Fills out the sequence tag.
	/// </summary>
	/// <param name="root">The xml source.</param>
	/// <param name="seqDef">The sequence definition.</param>
	public override bool LoadXml( System.Xml.XmlElement root, FVisSequenceDef seqDef )
	{
		base.LoadXml(root, seqDef);
		mName = root.GetAttribStr("Name", seqDef, mName);
		mEventType = root.GetAttribStr("Type", seqDef, mEventType);
		// The empty default lets the check below skip the ID lookup when the attribute is missing.
		string tag = root.GetAttribStr("Tag", seqDef, string.Empty);

		// An empty tag keeps the previous mTagID, while TagString below is still overwritten with
		// the empty value.
		if (!string.IsNullOrEmpty(tag))
		{
			mTagID = FVisEvent.GetVisEventID(tag);
		}
		TagString = tag;
		// ForceEventStart is read without seqDef, unlike the attributes above.
		root.GetAttrib("ForceEventStart", ref ForceEventStart);

		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagRaiseEvent gen = new FSeqTagRaiseEvent();
		DeepCopyTo(gen);
		gen.mName = mName;
		gen.mTagID = mTagID;
		gen.TagString = TagString;
		gen.mEventType = mEventType;
		gen.ForceEventStart = ForceEventStart;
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
				mName = value;
				break;
			case "Tag":
				string tag = value;
				// Same rule as LoadXml: an empty value keeps the old ID but still replaces
				// TagString.
				if (!string.IsNullOrEmpty(tag))
				{
					mTagID = FVisEvent.GetVisEventID(tag);
				}
				TagString = tag;
				break;
			case "Type":
				mEventType = value;
				break;
			case "ForceEventStart":
				// An unparsable value sets the flag to false.
				bool.TryParse(value, out ForceEventStart);
				break;
			default:
				return false;
		}

		return true;
	}

}
