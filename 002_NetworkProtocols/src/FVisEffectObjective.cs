/*
 * Holds an objective text, a mobile variant of it and a hint, fills them from XML attributes or
 * save data, and on Invoke pushes them to the page vis world's objective display. Init resets all
 * three to empty strings, and LoadXml passes those current values as the defaults for the
 * attribute reads. The write order in SaveInternal and the read order in LoadInternal must stay
 * identical.
 */
using System.Xml;
using UnityEngine;

public class FVisEffectObjective : FVisEffect
{
	public FVisEffectObjective() : base()
	{
	}

	public string ObjectiveString { get; protected set; }
	public string MobileObjectiveString { get; protected set; }
	public string HintString { get; protected set; }
	
	public override string ToString()
	{
		return string.Format("Objective: Objective={0}, MobileObjective={1}, Hint={2}, {3}",
		                     ObjectiveString, MobileObjectiveString, HintString, base.ToString());
	}


	public override void Init()
	{
		base.Init();
		ObjectiveString = string.Empty;
		MobileObjectiveString = string.Empty;
		HintString = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{ return false; }
		
		ObjectiveString = root.GetAttrib("Objective", ObjectiveString);
		MobileObjectiveString = root.GetAttrib("MobileObjective", MobileObjectiveString);
		HintString = root.GetAttrib("Hint", HintString);
		return true;
	}

	protected override void DeepCopyData(FVisEffect effect)
	{
		base.DeepCopyData(effect);
		// The target must be an FVisEffectObjective: for any other type the as-cast gives null,
		// and the first assignment would throw.
		FVisEffectObjective effectObjective = effect as FVisEffectObjective;
		effectObjective.ObjectiveString = ObjectiveString;
		effectObjective.MobileObjectiveString = MobileObjectiveString;
		effectObjective.HintString = HintString;
	}

	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(ObjectiveString);
		writer.Write(MobileObjectiveString);
		writer.Write(HintString);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		ObjectiveString = reader.ReadString();
		MobileObjectiveString = reader.ReadString();
		HintString = reader.ReadString();
	}

	
	public override bool Invoke(FVisWorld visWorld)
	{
		// Stays false only when FApp.PageVisWorld is null, in which case no objective is updated.
		bool returnValue = false;

		FPageVisWorld pageVisWorld = FApp.PageVisWorld;
		if (pageVisWorld != null)
		{
			// On mobile, the mobile text is used only when it is non-empty. Otherwise
			// ObjectiveString is shown, so content without a MobileObjective attribute still
			// displays. The hint is passed in both cases.
			if (FApp.OnMobile() && !string.IsNullOrEmpty(MobileObjectiveString))
			{
				pageVisWorld.UpdateObjective(MobileObjectiveString, HintString, true);
			}
			else
			{
				pageVisWorld.UpdateObjective(ObjectiveString, HintString, true);
			}
			returnValue = true;
		}

		return returnValue;
	}
}
