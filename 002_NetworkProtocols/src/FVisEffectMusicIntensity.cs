/*
 * Changes the sound manager's music intensity when invoked, using an Op and a Value that come from
 * XML attributes, save data or a deep copy. SaveInternal and LoadInternal must keep the same field
 * order after the base data, or saved data is read into the wrong fields.
 */
using System.Xml;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisEffectMusicIntensity : FVisEffect
{
	public FVisEffectMusicIntensity() : base()
	{
	}

	public string Op { get; set; }
	public int Value { get; set; }

	public override string ToString()
	{
		return string.Format("MusicIntensity: Op={0} Value={1}", Op, Value);
	}


	public override void Init()
	{
		base.Init();
		Op = "None";
		Value = 0;
	}


	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{ return false; }

		Op = root.GetAttrib("Op", Op);
		Value = root.GetAttrib("Value", Value);
		return true;
	}
	
	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);
		FVisEffectMusicIntensity effectMusicIntensity = effect as FVisEffectMusicIntensity;
		effectMusicIntensity.Op = Op;
		effectMusicIntensity.Value = Value;
	}

	
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Op);
		writer.Write(Value);
	}
	
	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Op = reader.ReadString();
		Value = reader.ReadInt();
	}

	public override bool Invoke(FVisWorld visWorld)
	{
		// Op is matched case-insensitively, so "Set", "ADD" and "sub" all work. "sub" negates
		// Value, so Op="Sub" with Value=2 calls ChangeMusicIntensity(-2). Any other Op, including
		// the Init default "None", makes no call and returns false.
		if (Op.ToLower() == "set")
		{
			FApp.SoundManager.SetMusicIntensity(Value);
			return true;
		}
		else if (Op.ToLower() == "add")
		{
			FApp.SoundManager.ChangeMusicIntensity(Value);
			return true;
		}
		else if (Op.ToLower() == "sub")
		{
			FApp.SoundManager.ChangeMusicIntensity(-Value);
			return true;
		}
		else
		{
			return false;
		}
	}
}
