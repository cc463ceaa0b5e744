/*
 * Describes per-card vanity options loaded from proto XML, each with its own requirements and
 * progress. FProtoVanityCard keys options by DBID. An option's completion is judged only by
 * requirements that report progress, by summing their progress against their counts. An option
 * with no requirements counts as complete, which matters because the vanity manager unlocks every
 * option whose IsComplete returns true.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using TangoSim;

// card is created from data inside proto XML
public class FProtoVanityCardOption
{
	public string Name { get; protected set; }
	public int DBID { get; protected set; }
	public string Suffix { get; protected set; }
	public string CollectString { get; protected set; }
	public string ProgressString { get; protected set; }
	public List<FRequirement<TangoMeta.FMetaRequirementData>> VanityRequirements { get; protected set; }

	/// <summary>
	/// Name and Suffix are both required. VanityRequirement children that cannot be built or loaded
	/// are dropped without failing the option.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);
		DBID = root.GetAttrib("DBID", 0);
		Suffix = root.GetAttrib("Suffix", string.Empty);
		CollectString = root.GetAttrib("CollectString", string.Empty);
		ProgressString = root.GetAttrib("ProgressString", string.Empty);

		if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Suffix))
			return false;

		VanityRequirements = new List<FRequirement<TangoMeta.FMetaRequirementData>>();

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement element = node as XmlElement;
			if (element == null)
				continue;
			if (node.Name == "VanityRequirement")
			{
				var req = FRequirement<TangoMeta.FMetaRequirementData>.CreateFromXml(element, TangoMeta.FMeta.LootTableManager);
				if (req != null)
				{
					req.Init();
					bool readSuccess = req.LoadXml(element);
					if (readSuccess)
						VanityRequirements.Add(req);
				}
			}
		}
		return true;
	}

	public bool CheckOptionRequirements(TangoMeta.FMetaRequirementData data)
	{
		if (VanityRequirements != null)
		{
			int numRequires = VanityRequirements.Count;
			for (int i = 0; i < numRequires; i++)
			{
				bool result = VanityRequirements[i].Evaluate(data);
				if (result == false)
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// With no requirements it reports 1 of 1, so IsComplete treats the option as done. Otherwise
	/// it sums only progress requirements and ignores other types without a warning: 3 of 5 and 2
	/// of 2 give 5 of 7. Returns false when there is no progress requirement.
	/// </summary>
	public bool GetProgressInfo(TangoMeta.FMetaRequirementData data, out int progress, out int total)
	{
		progress = 0;
		total = 0;
		bool foundRequirement = false;

		if (VanityRequirements == null || VanityRequirements.Count <= 0)
		{
			progress = 1;
			total = 1;
			return true;
		}

		int numRequires = VanityRequirements.Count;
		for (int i = 0; i < numRequires; i++)
		{
			var prereq = VanityRequirements[i] as TangoMeta.FMetaRequirementProgressRequirement;
			if (prereq != null)
			{
				progress += prereq.GetProgress(data);
				total += prereq.GetCount();
				foundRequirement = true;
			}
		}
		return foundRequirement;
	}

	/// <summary>
	/// Returns the first progress requirement, or null when there is none.
	/// </summary>
	public TangoMeta.FMetaRequirementProgressRequirement GetLockedFormatRequirement()
	{
		if (VanityRequirements != null)
		{
			int numRequires = VanityRequirements.Count;
			for (int i = 0; i < numRequires; i++)
			{
				var prereq = VanityRequirements[i] as TangoMeta.FMetaRequirementProgressRequirement;
				if (prereq != null)
				{
					return prereq;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Sums the counts as GetProgressInfo does, but gives 0, not 1, when there are no progress
	/// requirements.
	/// </summary>
	public int GetTotalNeeded()
	{
		int total = 0;
		if (VanityRequirements != null)
		{
			int numRequires = VanityRequirements.Count;
			for (int i = 0; i < numRequires; i++)
			{
				var prereq = VanityRequirements[i] as TangoMeta.FMetaRequirementProgressRequirement;
				if (prereq != null)
				{
					total += prereq.GetCount();
				}
			}
		}
		return total;
	}

	/// <summary>
	/// Complete when progress reaches the total: 5 of 7 is 0.71 and false, while 7 of 7 is true.
	/// Unlike CheckOptionRequirements, requirement types that do not report progress have no effect
	/// here.
	/// </summary>
	public bool IsComplete(TangoMeta.FMetaRequirementData data)
	{
		int progress, total;
		bool haveProgress = false;
		if (GetProgressInfo(data, out progress, out total))
		{
			if (total > 0)
			{
				float perc = (float)progress / (float)total;
				if (perc >= 1.0f)
				{
					haveProgress = true;
				}
			}
		}
		return haveProgress;
	}

	/// <summary>
	/// Looks for slottable-cards-owned requirements, not progress ones, logging a warning for each
	/// other requirement before the first match. Returns an empty string when there is none.
	/// </summary>
	public string GetFaction()
	{
		if (VanityRequirements != null)
		{
			int numRequires = VanityRequirements.Count;
			for (int i = 0; i < numRequires; i++)
			{
				var prereq = VanityRequirements[i] as TangoMeta.FMetaRequirementSlottableCardsOwned;
				if (prereq == null)
				{
					FCoreUtil.Warning("Trying to get reward card progress for unsupported requirement (" + VanityRequirements[i].GetType().ToString() + ")");
					continue;
				}
				return prereq.Faction;
			}
		}
		return "";
	}
}

// card is created from data inside proto XML
public class FProtoVanityCard
{
	public int ProtoCardDBID { get; protected set; }

	/// <summary>
	/// Keyed by each option's DBID, which falls back to 0. Options that lack a DBID therefore share
	/// key 0, and Dictionary.Add throws on the second one.
	/// </summary>
	protected Dictionary<int, FProtoVanityCardOption> mVanityOptions = new Dictionary<int, FProtoVanityCardOption>();
	public Dictionary<int, FProtoVanityCardOption> VanityOptions { get { return mVanityOptions; } }

	/// <summary>
	/// One invalid option rejects the card, but options added before it stay in place.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		ProtoCardDBID = root.GetAttrib("ProtoCardDBID", -1);

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement element = node as XmlElement;
			if (element == null)
				continue;
			if (node.Name == "VanityOption")
			{
				FProtoVanityCardOption vanityCardOption = new FProtoVanityCardOption();
				if (!vanityCardOption.LoadXml(element))
					return false;
				mVanityOptions.Add(vanityCardOption.DBID, vanityCardOption);
			}
		}
		return true;
	}

	public bool CheckOptionRequirements(TangoMeta.FMetaRequirementData data, int option)
	{
		// An unknown option id returns false.
		return mVanityOptions.ContainsKey(option) && mVanityOptions[option].CheckOptionRequirements(data);
	}

	public int NumOptions()
	{
		if (mVanityOptions != null)
		{
			return mVanityOptions.Count;
		}
		return 0;
	}
}
