/*
 * Shows or hides the action-point display of one unit, found by its trigger name. Init defaults
 * Hide to true and TriggerName to empty. LoadXml overrides them from attributes, and the savegame
 * writes and reads both fields in the same order.
 */
using System.Xml;
using TangoSim;
using UnityEngine;
using BXPCoreUtil;


[SaveVersion(0)]
public class FVisEffectHideAP : FVisEffect
{
	public string TriggerName { get; protected set; } = null;
	public bool Hide { get; protected set; } = false;

	public FVisEffectHideAP()
	{
	}

	public override string ToString()
	{
		return string.Format("HideAP: TriggerName={0}, Hide={1}", TriggerName, Hide);
	}

	public override void Init()
	{
		base.Init();

		TriggerName = string.Empty;
		Hide = true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		TriggerName = root.GetAttrib("TriggerName", TriggerName);
		Hide = root.GetAttrib("Hide", Hide);

		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);

		FVisEffectHideAP e = (FVisEffectHideAP)effect;
		e.TriggerName = TriggerName;
		e.Hide = Hide;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(TriggerName);
		writer.Write(Hide);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		TriggerName = reader.ReadString();
		Hide = reader.ReadBool();
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		// If no unit matches the trigger name, nothing changes, but the effect still reports
		// success.
		FVisUnit unit = visWorld.GetUnitByTriggerName(TriggerName);
		if(unit != null)
		{
			unit.HideActionPoints = Hide;
		}
		return true;
	}
}
