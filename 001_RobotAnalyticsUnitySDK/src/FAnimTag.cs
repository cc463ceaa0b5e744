using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// What an animation tag does when its time in the clip is reached.
/// </summary>
public enum AnimTagTypes
{
	None,
	Sound,
	Impact,
	ImpactEffect,
	Spawn,
	LaunchProjectile,
	Block,
	Sequence,
	Tick,
	TickFake,
	TickHeal,
	PowerStartEffect,
	PowerEndEffect,
	DropGear,
	EquipGear,
	DetachSkinnedAttachment,
	DetachSkinnedAttachments,
	DetachSkinnedAttachmentsByTagTag,
}

/// <summary>
/// A tag at a point of an animation clip, given as a fraction of the clip (Percentage); the
/// primary tag of a kind is the one game logic waits for.
/// </summary>
public class FAnimTag
{
	public AnimTagTypes TagType { get; protected set; }
	public Fix64 Percentage { get; protected set; }
	public bool Primary { get; protected set; }

	/// <summary>
	/// The vis event the tag is held back for, if any; with OneWaitPerEvent each event releases
	/// the tag for one target only.
	/// </summary>
	public string WaitEvent { get; protected set; }
	public bool OneWaitPerEvent { get; protected set; }

	/// <summary>
	/// The kind comes from the Type attribute, else the element's name; an unknown kind gives null.
	/// </summary>
	public static FAnimTag CreateFromXml(XmlElement root)
	{
		if (root == null)
		{
			return null;
		}
		string typeName = root.HasAttribute("Type") ? root.GetAttribute("Type") : root.Name;
		AnimTagTypes tagType;
		if (!Enum.TryParse(typeName, true, out tagType))
		{
			return null;
		}
		FAnimTag tag;
		switch (tagType)
		{
			case AnimTagTypes.Sound: tag = new FAnimTagSound(); break;
			case AnimTagTypes.Impact:
			case AnimTagTypes.ImpactEffect: tag = new FAnimTagImpactEffect(); break;
			case AnimTagTypes.Spawn: tag = new FAnimTagSpawn(); break;
			case AnimTagTypes.Sequence: tag = new FAnimTagSequence(); break;
			case AnimTagTypes.Block: tag = new FAnimTagBlock(); break;
			case AnimTagTypes.DropGear: tag = new FAnimTagDropGear(); break;
			case AnimTagTypes.LaunchProjectile: tag = new FAnimTagLaunchProjectile(); break;
			case AnimTagTypes.PowerStartEffect: tag = new FAnimTagPowerStartEffect(); break;
			case AnimTagTypes.PowerEndEffect: tag = new FAnimTagPowerEndEffect(); break;
			case AnimTagTypes.DetachSkinnedAttachment: tag = new FAnimTagDetachSkinnedAttachment(); break;
			case AnimTagTypes.DetachSkinnedAttachments: tag = new FAnimTagDetachSkinnedAttachments(); break;
			case AnimTagTypes.DetachSkinnedAttachmentsByTagTag: tag = new FAnimTagDetachSkinnedAttachmentsByTag(); break;
			default: tag = new FAnimTag(); break;
		}
		tag.TagType = tagType;
		tag.LoadXml(root);
		return tag;
	}

	protected virtual void LoadXml(XmlElement root)
	{
		Percentage = root.GetAttrib("Percentage", Fix64.Zero);
		Primary = root.GetAttrib("Primary", false);
		WaitEvent = root.GetAttrib("WaitEvent", null);
		OneWaitPerEvent = root.GetAttrib("OneWaitPerEvent", false);
	}
}

public class FAnimTagSound : FAnimTag
{
	public string SoundSetName { get; protected set; }
	public string SoundSetNameVO { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		SoundSetName = root.GetAttrib("SoundSetName", null);
		SoundSetNameVO = root.GetAttrib("SoundSetNameVO", null);
	}
}

public class FAnimTagImpactEffect : FAnimTag
{
	public string ImpactEffectName { get; protected set; }

	/// <summary>
	/// OnTarget plays the effect on the target (else on the source); FirstTargetOnly plays it for
	/// the first target alone.
	/// </summary>
	public bool OnTarget { get; protected set; }
	public bool FirstTargetOnly { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		ImpactEffectName = root.GetAttrib("Name", null);
		OnTarget = root.GetAttrib("OnTarget", true);
		FirstTargetOnly = root.GetAttrib("FirstTargetOnly", false);
	}
}

public class FAnimTagSpawn : FAnimTag
{
	public string PrefabName { get; protected set; }
	public string GOTree { get; protected set; }

	/// <summary>
	/// The bone the spawned object hangs on; it fades out after Lifespan seconds (never when
	/// negative) over LifespanFadeTime and stays LifespanLingerTime more, as FSeqTagSpawn's do.
	/// </summary>
	public string SpawnAt { get; protected set; }
	public float Lifespan { get; protected set; }
	public float LifespanFadeTime { get; protected set; }
	public float LifespanLingerTime { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		PrefabName = root.GetAttrib("Prefab", null);
		GOTree = root.GetAttrib("GOTree", null);
		SpawnAt = root.GetAttrib("SpawnAt", null);
		Lifespan = root.GetAttrib("Lifespan", -1f);
		LifespanFadeTime = root.GetAttrib("LifespanFadeTime", 0.25f);
		LifespanLingerTime = root.GetAttrib("LifespanLingerTime", 1f);
	}
}

public class FAnimTagSequence : FAnimTag
{
	public string Name { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		Name = root.GetAttrib("Name", null);
	}
}

/// <summary>
/// Holds or releases the vis sub-step the animation belongs to.
/// </summary>
public class FAnimTagBlock : FAnimTag
{
	public bool Unblock { get; protected set; }
	public bool DisableProjectileEarlyExit { get; protected set; }
	public bool DisableAttackEarlyExit { get; protected set; }
	public float FixedDelay { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		Unblock = root.GetAttrib("Unblock", false);
		DisableProjectileEarlyExit = root.GetAttrib("DisableProjectileEarlyExit", false);
		DisableAttackEarlyExit = root.GetAttrib("DisableAttackEarlyExit", false);
		FixedDelay = root.GetAttrib("FixedDelay", -1f);
	}
}

public class FAnimTagDropGear : FAnimTag
{
	public FixVector3 DropOffset { get; protected set; }
	public FixVector3 DropForce { get; protected set; }
	public FixVector3 DropAngularVelocity { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		DropOffset = new FixVector3(root.GetAttrib("OffsetX", Fix64.Zero), root.GetAttrib("OffsetY", Fix64.Zero), root.GetAttrib("OffsetZ", Fix64.Zero));
		DropForce = new FixVector3(root.GetAttrib("ForceX", Fix64.Zero), root.GetAttrib("ForceY", Fix64.Zero), root.GetAttrib("ForceZ", Fix64.Zero));
		DropAngularVelocity = new FixVector3(root.GetAttrib("AngularVelocityX", Fix64.Zero), root.GetAttrib("AngularVelocityY", Fix64.Zero), root.GetAttrib("AngularVelocityZ", Fix64.Zero));
	}
}

public class FAnimTagLaunchProjectile : FAnimTag
{
	public string LaunchBone { get; protected set; }
	public string OnLandedEvent { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		LaunchBone = root.GetAttrib("LaunchBone", null);
		OnLandedEvent = root.GetAttrib("OnLandedEvent", null);
	}
}

public class FAnimTagPowerStartEffect : FAnimTag
{
	public string Name { get; protected set; }
	public string Bone { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		Name = root.GetAttrib("Name", null);
		Bone = root.GetAttrib("Bone", null);
	}
}

public class FAnimTagPowerEndEffect : FAnimTag
{
	public bool FinishTargetEffectsOnRemove { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		FinishTargetEffectsOnRemove = root.GetAttrib("FinishTargetEffectsOnRemove", false);
	}
}

/// <summary>
/// Skinned attachments (armour pieces) come off the unit, or off its target when OnTarget.
/// </summary>
public class FAnimTagDetachSkinnedAttachmentBase : FAnimTag
{
	public bool OnTarget { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		OnTarget = root.GetAttrib("OnTarget", false);
	}
}

public class FAnimTagDetachSkinnedAttachment : FAnimTagDetachSkinnedAttachmentBase
{
	public string Name { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		Name = root.GetAttrib("Name", null);
	}
}

public class FAnimTagDetachSkinnedAttachments : FAnimTagDetachSkinnedAttachmentBase
{
	/// <summary>
	/// How many come off; -1 for all.
	/// </summary>
	public int Count { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		Count = root.GetAttrib("Count", -1);
	}
}

public class FAnimTagDetachSkinnedAttachmentsByTag : FAnimTagDetachSkinnedAttachmentBase
{
	public List<string> TagNames { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		TagNames = new List<string>(root.GetAttrib("Tags", string.Empty).Split(new char[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
	}
}

/// <summary>
/// The animation types every anim def knows; names found only in the data get further IDs.
/// </summary>
public enum AnimTypes
{
	Idle,
}
