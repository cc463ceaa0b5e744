/*
 * Holds one prize crate definition read from an XML element: its name, loot table, icon, optional
 * resource cost and care-package flag, plus display text looked up in localization by the crate
 * name.
 */
using System.Xml;
using TangoSim;

public class FPrizeCrate
{
	public FPrizeCrate()
	{
	}

	public string Name {get; protected set;}
	public string LootTable {get; protected set;}
	public string Icon {get; protected set;}
	public FResourceBucket Cost {get; protected set;}
	public string VisibleName {get; protected set;}
	public string Details {get; protected set;}
	public bool CarePackage {get; protected set;}

	public bool HasCost {get {return (Cost != null);}}
	/// <summary>
	/// Returns zero for any resource when the crate has no Cost element.
	/// </summary>
	public Fix64 GetCost(string resourceName)
	{
		if(Cost == null)
		{
			return Fix64.Zero;
		}
		return Cost.GetAmount(resourceName);
	}

	//=========================================================================
	public static FPrizeCrate CreateFromXml(XmlElement root)
	{
		FPrizeCrate crate = new FPrizeCrate();
		crate.LoadXml(root);

		return crate;
	}

	public void LoadXml(XmlElement root)
	{
		Name = root.GetAttribute("Name");
		LootTable = root.GetChildValue("LootTable", LootTable);
		Icon = root.GetChildValue("Icon", Icon);
		// Appends a .png extension when it is missing; e.g. chest becomes chest.png, while
		// chest.png stays unchanged.
		if(!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png"))
		{
			Icon += ".png";
		}

		XmlElement costElem = root.GetChild("Cost");
		// Cost is only created when a Cost child exists, so HasCost is false for crates without
		// one.
		if(costElem != null)
		{
			Cost = new FResourceBucket();
			Cost.LoadXML(costElem, null);
		}

		// Display text comes from keys built from Name, e.g. PrizeCrate.Gold.VisibleName.
		VisibleName = FLoc.GetString("PrizeCrate." + Name + ".VisibleName", true);
		Details = FLoc.GetString("PrizeCrate." + Name + ".Details", true);
		CarePackage = root.GetAttrib("CarePackage", false);
	}

	public FPrizeCrate DeepCopy()
	{
		return new FPrizeCrate()
		{
			Name = Name,
			LootTable = LootTable,
			Icon = Icon,
			Cost = (Cost != null) ? Cost.DeepCopy() : null,
			CarePackage = CarePackage,
			VisibleName = VisibleName,
			Details = Details
		};
	}
}
