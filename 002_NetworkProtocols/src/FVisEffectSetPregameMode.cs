/*
 * Stores a mode and a sub-mode, loaded from the XML "Mode" and "SubMode" attributes or from save
 * data. On Invoke it records them on the HUD's blade page as its last entered mode. Both start
 * empty, set in the constructor and again in Init.
 */
using System.Xml;
using UnityEngine;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffectSetPregameMode : FVisEffect
{
	public FVisEffectSetPregameMode() : base()
	{
		Mode = string.Empty;
		SubMode = string.Empty;
	}

	public string Mode { get; protected set; }
	public string SubMode { get; protected set; }
	
	public override string ToString()
	{
		return string.Format("FVisEffectSetPregameMode: Mode={0}, SubMode={1}.", Mode, SubMode);
	}


	public override void Init()
	{
		base.Init();
		Mode = string.Empty;
		SubMode = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{ return false; }
		
		Mode = root.GetAttrib("Mode", Mode);
		SubMode = root.GetAttrib("SubMode", SubMode);
		return true;
	}

	
	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);
		FVisEffectSetPregameMode effectSetPregameMode = effect as FVisEffectSetPregameMode;
		effectSetPregameMode.Mode = Mode;
		effectSetPregameMode.SubMode = SubMode;
	}


	/// <summary>
	/// LoadInternal reads Mode and then SubMode right after the base data, so this write order has
	/// to match it.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Mode);
		writer.Write(SubMode);
	}

	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Mode = reader.ReadString();
		SubMode = reader.ReadString();
	}


	public override bool Invoke(FVisWorld visWorld)
	{
		// A missing HUD or blade page returns false. Otherwise the result of SetLastEnteredMode is
		// passed through.
		if (FApp.HUD == null || FApp.HUD.PageBlade == null)
		{
			return false;
		}

		return FApp.HUD.PageBlade.SetLastEnteredMode(Mode, SubMode);
	}
}
