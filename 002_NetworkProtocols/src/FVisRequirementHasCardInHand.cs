/*
 * Checks whether the SelfPlayerHand of FApp.PageVisWorld holds a card of the named type. The name
 * comes from the XML "CardName" attribute or from save data.
 */
using System.Xml;

public class FVisRequirementHasCardInHand : FVisRequirement
{
	public FVisRequirementHasCardInHand() : base()
	{
	}

    public string CardName { get; protected set; }

	public override void Init()
	{
		base.Init();
        CardName = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		bool returnValue = base.LoadXml(root);
		if (!returnValue)
		{ return false; }

        CardName = root.GetAttrib("CardName", CardName);
        return true;
	}
	
	protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
	{
		// Get out if passed a null vis world.
		if (visWorld == null)
		{
			return EvaluateReturnCode.EVALUATE_ERROR;
		}

        // The lookup goes through FApp.PageVisWorld, not the visWorld argument, which is only
        // null-checked. An empty CardName is NOT_MET rather than an error, and any card returned
        // by GetRightMost3dCardOfType makes the requirement met.
        if (!string.IsNullOrEmpty(CardName))
        {
            FVisCard3D cardToUse = FApp.PageVisWorld.SelfPlayerHand.GetRightMost3dCardOfType(CardName);
            if (cardToUse == null)
            {
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            }
            return EvaluateReturnCode.EVALUATE_MET;
        }

		return EvaluateReturnCode.EVALUATE_NOT_MET;
	}
	
	/// <summary>
	/// CardName is the only field saved after the base data, which matches LoadInternal.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
        writer.Write(CardName);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		CardName = reader.ReadString();
	}
	
	public override string DebugInfo(FVisWorld visWorld)
	{
		if (visWorld == null)
		{
			return "No vis world";
		}

        if (string.IsNullOrEmpty(CardName))
        {
            return "No card name";
        }

        FVisCard3D cardToUse = FApp.PageVisWorld.SelfPlayerHand.GetRightMost3dCardOfType(CardName);
        if (cardToUse == null)
        {
            return string.Format("Card '{0}' IS NOT in hand", CardName);
        }
        return string.Format("Card '{0}' IS in hand", CardName);
	}
}
