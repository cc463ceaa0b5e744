/*
 * Stores the name of a sound set, read from the XML "Sound" attribute or from save data, and plays
 * it through the sound manager when invoked.
 */
using System.Xml;
using UnityEngine;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffectPlaySound : FVisEffect
{
	public FVisEffectPlaySound() : base()
	{
	}

	public string SoundName { get; protected set; }
	
	public override string ToString()
	{
		return string.Format("PlaySound: SoundName={0}", SoundName);
	}


	public override void Init()
	{
		base.Init();
		SoundName = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{ return false; }
		
		SoundName = root.GetAttrib("Sound", SoundName);
		return true;
	}

	
	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);
		FVisEffectPlaySound effectPlaySound = effect as FVisEffectPlaySound;
		effectPlaySound.SoundName = SoundName;
	}


	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(SoundName);
	}

	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		SoundName = reader.ReadString();
	}

	
	public override bool Invoke(FVisWorld visWorld)
	{
		// A null or empty name skips playback and reports false. That is the outcome after Init
		// unless XML or save data supplies a name.
		if (!string.IsNullOrEmpty(SoundName))
		{
			FApp.SoundManager.PlaySoundSet(SoundName);
			return true;
		}
		return false;
	}
}
