/*
 * Switches buff and debuff visual effects on or off for the whole vis world by copying two flags
 * onto it. Init enables both, so LoadXml changes only the attributes actually present. Invoke
 * fails only when no vis world is given.
 */
using System.Xml;
using UnityEngine;
using BXPCoreUtil;


[SaveVersion(0)]
public class FVisEffectGlobalBuffFX : FVisEffect
{
	public bool AllowBuffFX { get; protected set; } = false;
	public bool AllowDebuffFX { get; protected set; } = false;

	public FVisEffectGlobalBuffFX()
	{
	}

	public override string ToString()
	{
		return string.Format("FVisEffectGlobalBuffFX: AllowBuffFX={0}, AllowDebuffFX={1}", AllowBuffFX, AllowDebuffFX);
	}

	public override void Init()
	{
		base.Init();

		// These defaults make an omitted attribute mean "allowed". For example,
		// AllowDebuffFX="false" alone disables debuffs but keeps buff effects.
		AllowBuffFX = true;
		AllowDebuffFX = true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		AllowBuffFX = root.GetAttrib("AllowBuffFX", AllowBuffFX);
		AllowDebuffFX = root.GetAttrib("AllowDebuffFX", AllowDebuffFX);

		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);

		FVisEffectGlobalBuffFX e = (FVisEffectGlobalBuffFX)effect;
		e.AllowBuffFX = AllowBuffFX;
		e.AllowDebuffFX = AllowDebuffFX;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(AllowBuffFX);
		writer.Write(AllowDebuffFX);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		AllowBuffFX = reader.ReadBool();
		AllowDebuffFX = reader.ReadBool();
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		if (visWorld != null)
		{
			visWorld.AllowBuffFX = AllowBuffFX;
			visWorld.AllowDebuffFX = AllowDebuffFX;
			return true;
		}
		return false;
	}
}
