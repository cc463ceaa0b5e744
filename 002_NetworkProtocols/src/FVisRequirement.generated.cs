/*
 * Maps the "Type" attribute of a requirement XML element to a new instance of the matching
 * requirement class, and gives every requirement a default DebugInfo text.
 */
using System.Xml;

public class FVisRequirement : FRequirement<FVisWorld>
{
	public static FRequirement<FVisWorld> AllocateRequirementForXmlElement(XmlElement element)
	{
		// XmlElement.GetAttribute returns an empty string when the attribute is absent. A missing
		// or unknown Type, or one in a different case such as "roundcount", therefore falls
		// through to null. Only the constructor runs here; no other attribute is read.
		switch (element.GetAttribute("Type"))
		{
		case "RoundCount":
			return new FVisRequirementRoundCount();
		case "Variable":
			return new FVisRequirementVariable();
		case "DistanceBetweenUnits":
			return new FVisRequirementDistanceBetweenUnits();
		case "UnitCount":
			return new FVisRequirementUnitCount();
		case "ManaCount":
			return new FVisRequirementManaCount();
		case "UnitPosition":
			return new FVisRequirementUnitPosition();
		case "NoDialogBubbles":
			return new FVisRequirementNoDialogBubbles();
		case "VisTriggerState":
			return new FVisRequirementVisTriggerState();
		case "HasCardInHand":
			return new FVisRequirementHasCardInHand();
		case "PlayerTurn":
			return new FVisRequirementPlayerTurn();
		case "AllIdle":
			return new FVisRequirementAllIdle();
		case "CameraIntroDone":
			return new FVisRequirementCameraIntroDone();
		case "CanPlayCard":
			return new FVisRequirementCanPlayCard();
		case "MusicIntensity":
			return new FVisRequirementMusicIntensity();
		}
		return null;
	}
	
	public virtual string DebugInfo(FVisWorld visWorld)
	{
		return "No requirement data";
	}
}
