/*
 * Forces a wind gust when invoked. Its duration and speed are floats taken from the XML "Duration"
 * and "Speed" attributes or from save data, written and read in that same order.
 */
using System.Xml;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffectWind : FVisEffect
{
	public FVisEffectWind() : base()
	{
	}

	public float Duration { get; protected set; }
	public float Speed { get; protected set; }
	
	public override string ToString()
	{
		return string.Format("Wind: Duration={0}, Speed={1}", Duration, Speed);
	}

	
	public override void Init()
	{
		base.Init();
		// Both fields start at -1.0f. Unless XML or save data replaces them, Invoke hands -1.0f to
		// ForceGust.
		Duration = -1.0f;
		Speed = -1.0f;
	}


	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{ return false; }

		Duration = root.GetAttrib("Duration", Duration);
		Speed = root.GetAttrib("Speed", Speed);
		return true;
	}
	
	
	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);
		FVisEffectWind effectWind = effect as FVisEffectWind;
		effectWind.Duration = Duration;
		effectWind.Speed = Speed;
	}


	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Duration);
		writer.Write(Speed);
	}
	
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Duration = reader.ReadFloat();
		Speed = reader.ReadFloat();
	}


	public override bool Invoke(FVisWorld visWorld)
	{
		// No precondition is checked, so every call reports success.
		FWindGenerator.ForceGust(Duration, Speed);
		return true;
	}
}
