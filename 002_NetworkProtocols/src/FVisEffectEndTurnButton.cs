/*
 * Shows or hides the end-turn button by setting a flag on the world page. Init defaults Enabled to
 * true, so XML without an Enabled attribute shows the button. Invoke returns false only when there
 * is no world page.
 */
using System.Xml;
using UnityEngine;
using BXPCoreUtil;


[SaveVersion(0)]
public class FVisEffectEndTurnButton : FVisEffect
{
	public bool Enabled { get; protected set; } = false;

	public FVisEffectEndTurnButton()
	{
	}

	public override string ToString()
	{
		return string.Format("FVisEffectEndTurnButton: Enabled={0}", Enabled);
	}

	public override void Init()
	{
		base.Init();

		Enabled = true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		Enabled = root.GetAttrib("Enabled", Enabled);

		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);

		FVisEffectEndTurnButton e = (FVisEffectEndTurnButton)effect;
		e.Enabled = Enabled;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);

		writer.Write(Enabled);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);

		Enabled = reader.ReadBool();
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		FPageVisWorld pageVisWorld = FApp.PageVisWorld;
		if(pageVisWorld != null)
		{
			pageVisWorld.ShowEndTurnButton = Enabled;
			return true;
		}
		return false;
	}
}
