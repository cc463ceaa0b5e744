using UnityEngine;
using System;
using System.Xml;

/// <summary>
/// Sequence tag for moving a set of waypoints. Can lerp or snap to new poisition.
/// </summary>
public class FSeqTagPathWaypoints : FSeqTag
{
	protected string mName;

	/// <summary>
	/// The target of the tag. Strfind to match.
	/// </summary>
	public string Name
	{
		get
		{
			return mName;
		}
	}
	private bool mClear;

	/// <summary>
	/// Should everything on this resource be removed, and this group used?
	/// </summary>
	public bool Clear
	{
		get
		{
			return mClear;
		}
	}
	public bool PositionSet = false;

	/// <summary>
	/// If set, use this position instead of polygon-polygon center.
	/// </summary>
	public string PositionString;
	public bool Position2Set = false;

	/// <summary>
	/// If set, use this position instead of polygon-polygon center.
	/// </summary>
	public string Position2String;
	public bool ScaleSet = false;

	/// <summary>
	/// An x,y,z scaling factor for placed objects.
	/// </summary>
	public string ScaleString = string.Empty;

	/// <summary>
	/// An x,y,z scaling factor for placed objects.
	/// </summary>
	public Vector3 ScaleVector = Vector3.one;

	/// <summary>
	/// Time to lerp from polygon to new point.  Default 0.7sec
	/// </summary>
	public float Lerp;
	public bool LerpSet = false;
	private Vector3 mOffset = Vector3.zero;

	/// <summary>
	/// Offset to apply to position.
	/// </summary>
	public Vector3 Offset
	{
		get { return mOffset; }
	}
	protected PlacementHelperMode mPlacementMode;

	/// <summary>
	/// Placement mode to specify, will override the mode on the resource.
	/// </summary>
	public PlacementHelperMode PlacementMode
	{
		get { return mPlacementMode; }
	}
	protected string mTarget;

	/// <summary>
	/// Used in the same way as the FVisEvent target.
	/// </summary>
	public string Target
	{
		get { return mTarget; }
	}
	protected string mExcludeTargets;

	/// <summary>
	/// Used in the same way as the FVisEvent target.
	/// </summary>
	public string ExcludeTargets
	{
		get { return mExcludeTargets; }
	}

	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagPathWaypoints()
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
		mName = root.GetAttribStr("Name", seqDef, mName);
		root.GetAttrib("Clear", seqDef, ref mClear);
		PositionString = root.GetAttribStr("Position", seqDef, PositionString);
		// PositionSet follows whether the string is valid per FCoreUtil.Valid, so an empty
		// attribute leaves it false.
		PositionSet = FCoreUtil.Valid(PositionString);
		Position2String = root.GetAttribStr("Position2", seqDef, Position2String);
		Position2Set = FCoreUtil.Valid(Position2String);
        // This read does not pass seqDef, unlike the others, and LerpSet records whether the
        // attribute was found.
        LerpSet = root.GetAttrib("Lerp", ref Lerp);
		root.GetAttrib("Offset", seqDef, ref mOffset);

		// Placement mode parsing.
		string placementModeString = root.GetAttribStr("PlacementMode", seqDef, mPlacementMode.ToString());
		// The current mode's name is the default, so a missing attribute parses back to the same
		// value.
		FEnum.TryParse<PlacementHelperMode>(placementModeString, ref mPlacementMode);

		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		mExcludeTargets = root.GetAttribStr("ExcludeTargets", seqDef, mExcludeTargets);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		// The Set flags are copied with their strings and values, so the clone treats the same
		// fields as overridden.
		FSeqTagPathWaypoints gen = new FSeqTagPathWaypoints();
		DeepCopyTo(gen);
		gen.mName = mName;
		gen.mClear = mClear;
		gen.PositionString = PositionString;
		gen.PositionSet = PositionSet;
		gen.Position2String = Position2String;
		gen.Position2Set = Position2Set;
		gen.ScaleString = ScaleString;
		gen.ScaleVector = ScaleVector;
		gen.ScaleSet = ScaleSet;
		gen.Lerp = Lerp;
		gen.LerpSet = LerpSet;
		gen.mOffset = mOffset;
		gen.mPlacementMode = mPlacementMode;
		gen.mTarget = mTarget;
		gen.mExcludeTargets = mExcludeTargets;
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
			case "Clear":
				bool.TryParse(value, out mClear);
				break;
			case "Position":
				PositionString = value;
				// Through this path the flag is set for any value, even an empty one, unlike
				// LoadXml, which checks validity.
				PositionSet = true;
				break;
			case "Position2":
				Position2String = value;
				Position2Set = true;
				break;
			case "Lerp":
				float lerpValue;
				// LerpSet changes only on a successful parse, so a bad value leaves both Lerp and
				// LerpSet as they were.
				if (FParse.TryParseFloat(value, out lerpValue, 0.5f))
				{
					Lerp = lerpValue;
					LerpSet = true;
				}
				break;
			case "Offset":
				// On a failed parse the previous offset is passed as the fallback.
				FParseUnityTypes.TryParseVector3(value, out mOffset, mOffset);
				break;
			case "PlacementMode":
				// Let FEnum do the logging.
				FEnum.TryParse<PlacementHelperMode>(value, ref mPlacementMode);
				break;
			case "Target":
				mTarget = value;
				break;
			case "ExcludeTargets":
				mExcludeTargets = value;
				break;
			case "Scale":
				ScaleString = value;
				// A full x,y,z vector is tried first; a single number such as "2" then becomes the
				// uniform scale (2,2,2).
				if (FParseUnityTypes.TryParseVector3(value, out ScaleVector, ScaleVector))
				{
					ScaleSet = true;
				}
				else
				{
					float scaleValue;
					if (float.TryParse(value, out scaleValue))
					{
						ScaleSet = true;
						ScaleVector = new Vector3(scaleValue, scaleValue, scaleValue);
					}
				}
				break;
			default:
				return false;
		}
		return true;
	}

}
