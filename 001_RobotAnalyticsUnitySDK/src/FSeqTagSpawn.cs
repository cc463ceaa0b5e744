using UnityEngine;
using System;
using System.Xml;

/// <summary>
/// Sequence tag for spawning prefabs that we don't have in cache already.
/// </summary>
public class FSeqTagSpawn : FSeqTag
{
	/// <summary>
	/// The item string name to attempt to load.
	/// </summary>
	protected string mPrefab;

	/// <summary>
	/// The item string name to attempt to load.
	/// </summary>
	public string Prefab
	{
		get
		{
			return mPrefab;
		}
	}
	/// <summary>
	/// A value of -1 is the unset default.
	/// </summary>
	protected float mLifespan = -1;

	public float Lifespan
	{
		get { return mLifespan; }
	}
	protected float mLifespanFadeTime = 0.25f;

	public float LifespanFadeTime
	{
		get { return mLifespanFadeTime; }
	}
	protected float mLifespanLingerTime = 1f;

	public float LifespanLingerTime
	{
		get { return mLifespanLingerTime; }
	}
	protected Vector3 mRandomOffset = Vector3.zero;

	public Vector3 RandomOffset
	{
		get { return mRandomOffset; }
	}
	protected RotateHelperMode mRotateMode;

	/// <summary>
	/// Rotation mode to specify, will override the mode on the resource.
	/// </summary>
	public RotateHelperMode RotateMode
	{
		get { return mRotateMode; }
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

	/// <summary>
	/// Default ctor.
	/// </summary>
	public FSeqTagSpawn()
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
		mPrefab = root.GetAttribStr("Prefab", seqDef, mPrefab);
		// Each attribute keeps its field's default when absent: Lifespan -1, fade 0.25, linger 1,
		// no random offset.
		root.GetAttrib("Lifespan", seqDef, ref mLifespan);
		root.GetAttrib("LifespanFadeTime", seqDef, ref mLifespanFadeTime);
		root.GetAttrib("LifespanLingerTime", seqDef, ref mLifespanLingerTime);
		root.GetAttrib("RandomOffset", seqDef, ref mRandomOffset);

		// Rotation mode parsing.
		string rotateModeString = root.GetAttribStr("RotateMode", seqDef, mRotateMode.ToString());
		// The current enum value is the default, so a missing attribute leaves the mode unchanged.
		FEnum.TryParse<RotateHelperMode>(rotateModeString, ref mRotateMode);

		// Placement mode parsing.
		string placementModeString = root.GetAttribStr("PlacementMode", seqDef, mPlacementMode.ToString());
		FEnum.TryParse<PlacementHelperMode>(placementModeString, ref mPlacementMode);

		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy()
	{
		FSeqTagSpawn gen = new FSeqTagSpawn();
		DeepCopyTo(gen);
		gen.mPrefab = mPrefab;
		gen.mLifespan = mLifespan;
		gen.mLifespanFadeTime = mLifespanFadeTime;
		gen.mLifespanLingerTime = mLifespanLingerTime;
		gen.mRandomOffset = mRandomOffset;
		gen.mRotateMode = mRotateMode;
		gen.mPlacementMode = mPlacementMode;
		gen.mTarget = mTarget;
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
			case "Prefab":
				mPrefab = value;
				break;
			case "Lifespan":
				// An unparsable value writes 0, not the -1 default, since TryParse writes 0 on
				// failure.
				float.TryParse(value, out mLifespan);
				break;
			case "LifespanFadeTime":
				// An unparsable value writes 0 here as well.
				float.TryParse(value, out mLifespanFadeTime);
				break;
			case "LifespanLingerTime":
				float.TryParse(value, out mLifespanLingerTime);
				break;
			case "RandomOffset":
				// On a failed parse the previous offset is passed as the fallback.
				FParseUnityTypes.TryParseVector3(value, out mRandomOffset, mRandomOffset);
				break;
			case "RotateMode":
				// Let FEnum do the logging.
				FEnum.TryParse<RotateHelperMode>(value, ref mRotateMode);
				break;
			case "PlacementMode":
				// Let FEnum do the logging.
				FEnum.TryParse<PlacementHelperMode>(value, ref mPlacementMode);
				break;
			case "Target":
				mTarget = value;
				break;
			default:
				return false;
		}
		return true;
	}
}
