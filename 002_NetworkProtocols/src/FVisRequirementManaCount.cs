/*
 * Checks a named player's mana against the operator and one or two bounds inherited from the
 * two-value base class. The player name comes from the "Player" XML attribute and is saved after
 * the base fields. EvaluateCore and DebugInfo do the same world, sim world and player lookups, so
 * any lookup that finds nothing gives an error code from one and a matching message from the
 * other.
 */
using System.Xml;
using TangoSim;
using UnityEngine;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisRequirementManaCount : FVisRequirementTwoValueIntOperator
{
    //==== Constructors and Initialization ====
    public FVisRequirementManaCount()
    {
    }

    //==== Properties ====
    public string PlayerName { get; protected set; }

    //==== Methods ====
    public override void Init()
    {
        base.Init();
        // Empty until LoadXml reads "Player". If the attribute is absent it stays empty, and that
        // empty name is what GetVisPlayer is asked for.
        PlayerName = string.Empty;
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        bool success = base.LoadXml(root);
        if (!success)
        {
            return false;
        }
        // The base LoadXml has already read the bounds and the operator, so a bad "Op" value
        // rejects the element before the player name is read.
        PlayerName = root.GetAttrib("Player", PlayerName);
        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
    {
        if (visWorld == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FSimWorld simWorld = visWorld.SimWorld;
        if (simWorld == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FVisPlayer visPlayer = visWorld.GetVisPlayer(PlayerName);
        if (visPlayer == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        // Mana goes into the shared comparison, so Operator, Value1 and Value2 mean the same here
        // as for every other subclass.
        return EvaluateFloatCount(visPlayer.Mana, Operator, Value1, Value2);
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        // This write comes after the base fields, and LoadInternal reads it at the same point.
        // Both sides must change together.
        writer.Write(PlayerName);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        PlayerName = reader.ReadString();
    }

    public override string DebugInfo(FVisWorld visWorld)
    {
        if (visWorld == null) { return "No vis world"; }
        if (visWorld.SimWorld == null) { return "No sim world"; }
        FVisPlayer visPlayer = visWorld.GetVisPlayer(PlayerName);
        if (visPlayer == null) { return string.Format("Could not find player '{0}'", PlayerName); }
        return string.Format("Mana is {0}, {1}", visPlayer.Mana
            , EvaluateDebugInfo(visPlayer.Mana, Operator, Value1, Value2));
    }
}
