using System;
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
	DetachSkinnedAttachments,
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
			case AnimTagTypes.ImpactEffect: tag = new FAnimTagImpactEffect(); break;
			case AnimTagTypes.Spawn: tag = new FAnimTagSpawn(); break;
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
	}
}

public class FAnimTagSound : FAnimTag
{
	public string SoundSetName { get; protected set; }
	public string SoundSetNameVO { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		SoundSetName = root.GetAttrib("SoundSetName", (string)null);
		SoundSetNameVO = root.GetAttrib("SoundSetNameVO", (string)null);
	}
}

public class FAnimTagImpactEffect : FAnimTag
{
	public string EffectName { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		EffectName = root.GetAttrib("Name", (string)null);
	}
}

public class FAnimTagSpawn : FAnimTag
{
	public string PrefabName { get; protected set; }
	public string GOTree { get; protected set; }

	protected override void LoadXml(XmlElement root)
	{
		base.LoadXml(root);
		PrefabName = root.GetAttrib("Prefab", (string)null);
		GOTree = root.GetAttrib("GOTree", (string)null);
	}
}

/// <summary>
/// The animation types every anim def knows; names found only in the data get further IDs.
/// </summary>
public enum AnimTypes
{
	Idle,
}
