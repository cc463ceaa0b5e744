/// <summary>
/// Compares the sound manager's current music intensity with the inherited Operator, Value1 and
/// Value2, returning EVALUATE_ERROR when the vis world or FApp.SoundManager is null. Its Init,
/// LoadXml and save methods only defer to the base class, so all its stored data lives there.
/// </summary>
public class FVisRequirementMusicIntensity : FVisRequirementTwoValueIntOperator
{
	public FVisRequirementMusicIntensity() : base()
	{
	}

	public override void Init()
	{
		base.Init();
	}

	public override bool LoadXml(System.Xml.XmlElement root)
	{
		bool returnValue = base.LoadXml(root);
		if (!returnValue)
		{ return false; }

		return true;
	}

	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		if (visWorld == null || FApp.SoundManager == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}

		int musicIntensity = FApp.SoundManager.MusicIntensity;

		return EvaluateFloatCount(musicIntensity, Operator, Value1, Value2);
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
	}
}
