/*
 * Asks the simulation whether a named player could play a named card right now, and turns the
 * answer into a requirement result, optionally inverted by the inherited Negate flag. PlayerName
 * and CardName come from the XML "Player" and "CardName" attributes or from save data. DebugInfo
 * repeats the same lookups, so its message shows which step failed.
 */
using System.Xml;
using TangoSim;

public class FVisRequirementCanPlayCard : FVisRequirement
{
	public FVisRequirementCanPlayCard() : base()
	{
	}

    public string PlayerName { get; protected set; }
    public string CardName { get; protected set; }

	public override void Init()
	{
		base.Init();
        PlayerName = string.Empty;
        CardName = string.Empty;
	}


	public override bool LoadXml(XmlElement root)
	{
		bool returnValue = base.LoadXml(root);
		if (!returnValue)
		{ return false; }

        PlayerName = root.GetAttrib("Player", PlayerName);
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

        // Each lookup failure returns EVALUATE_ERROR rather than NOT_MET, so Negate never turns a
        // missing world, card name, player or card into a met requirement.
        if (string.IsNullOrEmpty(CardName))
        {
            return EvaluateReturnCode.EVALUATE_ERROR;
        }

        FSimWorld simWorld = visWorld.SimWorld;
        if (simWorld == null)
        {
            return EvaluateReturnCode.EVALUATE_ERROR;
        }

        // The player is found on the vis world, but the playability check runs on that player's
        // SimPlayer.
        FVisPlayer visPlayer = visWorld.GetVisPlayer(PlayerName);
        if (visPlayer == null)
        {
            return EvaluateReturnCode.EVALUATE_ERROR;
        }

        FSimCard simCard = simWorld.GetCardByName(CardName);
        if (simCard == null)
        {
            return EvaluateReturnCode.EVALUATE_ERROR;
        }

        CanPlayCardResults canPlay = visPlayer.SimPlayer.CanPlayCard(FRandom.Generic, simCard, null, -1);

        bool value = (canPlay == CanPlayCardResults.Success);
        // Negate flips only a real answer. A playable card with Negate set gives EVALUATE_NOT_MET,
        // and an unplayable one gives EVALUATE_MET.
        if (Negate)
        {
            value = !value;
        }

        if (value)
        {
            return EvaluateReturnCode.EVALUATE_MET;
        }
        return EvaluateReturnCode.EVALUATE_NOT_MET;
	}
	
	/// <summary>
	/// The field order here must match LoadInternal: PlayerName, then CardName, after the base
	/// data.
	/// </summary>
	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
        writer.Write(PlayerName);
        writer.Write(CardName);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
        PlayerName = reader.ReadString();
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

        FSimWorld simWorld = visWorld.SimWorld;
        if (simWorld == null)
        {
            return "No sim world";
        }

        FVisPlayer visPlayer = visWorld.GetVisPlayer(PlayerName);
        if (visPlayer == null)
        {
            return string.Format("Couldn't find player {0}", PlayerName); 
        }

        FSimCard simCard = simWorld.GetCardByName(CardName);
        if (simCard == null)
        {
            return string.Format("Couldn't find card {0}", CardName);
        }

        CanPlayCardResults canPlay = visPlayer.SimPlayer.CanPlayCard(FRandom.Generic, simCard, null, -1);
        bool value = (canPlay == CanPlayCardResults.Success);
        string returnValue;
        if (value)
        {
            returnValue = string.Format("Can play {0}", CardName);
        }
        else
        {
            returnValue = string.Format("Cannot play {0}", CardName);
        }

        // The text reports the raw playability first and then notes Negate. An unplayable card
        // with Negate set reads "Cannot play ... but NEGATE", which EvaluateCore counts as met.
        if (Negate)
        {
            returnValue += " but NEGATE";
        }

        return returnValue;
	}
}
