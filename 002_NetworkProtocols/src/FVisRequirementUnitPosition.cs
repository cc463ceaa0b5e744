/*
 * Checks whether a unit stands on a configured tile, in one of two modes. If a trigger unit name
 * is set, only that named unit's tile position is compared. Otherwise the named player's units,
 * filtered by tags and a reference player, are searched for one whose position equals the tile.
 * DebugInfo follows the same two paths so its message explains the result. Every setting is saved
 * and restored in one fixed order.
 */
using System.Collections.Generic;
using System.Xml;
using TangoSim;
using UnityEngine;

public class FVisRequirementUnitPosition : FVisRequirement
{
    //==== Constructors and Initialization ====
    public FVisRequirementUnitPosition()
    {
    }

    //==== Properties ====
    public string PlayerName { get; protected set; }
    public string ReferencePlayerName { get; protected set; }
    public List<string> Tags { get; protected set; }
    public string TriggerUnitName { get; protected set; }
    public FPoint2 Tile { get; protected set; }

    //==== Methods ====
    public override void Init()
    {
        base.Init();
        PlayerName = string.Empty;
        ReferencePlayerName = string.Empty;
        Tags = new List<string>();
        TriggerUnitName = string.Empty;
        // FPoint2.invalid stays if "Tile" is missing from the XML.
        Tile = FPoint2.invalid;
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        bool success = base.LoadXml(root);
        if (!success)
        {
            return false;
        }
        PlayerName = root.GetAttrib("Player", PlayerName);
        // The fallback is PlayerName, read on the line above, so a missing "ReferencePlayer" means
        // the player itself. Swapping these two lines would make the fallback empty.
        ReferencePlayerName = root.GetAttrib("ReferencePlayer", PlayerName);
        string tagsString = root.GetAttrib("Tag", string.Empty);
        // Split on dots as in the unit-count requirement: an absent attribute still produces one
        // empty-string tag.
        string[] tagStrings = tagsString.Split('.');
        if (tagStrings.Length > 0)
        {
            for (int i = 0; i < tagStrings.Length; i++)
            {
                Tags.Add(tagStrings[i]);
            }
        }
        TriggerUnitName = root.GetAttrib("TriggerUnit", TriggerUnitName);
        Tile = root.GetAttrib("Tile", Tile);
        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
    {
        if (visWorld == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FSimWorld simWorld = visWorld.SimWorld;
        if (simWorld == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        // A non-empty TriggerUnitName selects the named-unit mode. PlayerName, Tags and
        // ReferencePlayerName are then not used.
        if(!string.IsNullOrEmpty(TriggerUnitName))
        {
            FVisUnit visUnit = visWorld.GetUnitByTriggerName(TriggerUnitName);
            // If no unit has that trigger name, control falls through to the final NOT_MET rather
            // than returning an error.
            if(visUnit != null)
            {
                if(visUnit.GetTilePosition() == Tile)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
                return EvaluateReturnCode.EVALUATE_NOT_MET;
            }
        }
        else
        {
            // A missing player is an error, but ReferencePlayerName is looked up without a check
            // and its result is handed straight to GetUnits.
            FSimPlayer simPlayer = simWorld.GetPlayer(PlayerName);
            if (simPlayer == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
            FSimPlayer referencePlayer = simWorld.GetPlayer(ReferencePlayerName);
            List<FSimUnit> simUnits = new List<FSimUnit>();
            simPlayer.GetUnits(referencePlayer, Tags, 0, simUnits);
            // Stops at the first unit on the tile. An empty list, or no unit on the tile, reaches
            // NOT_MET below.
            for (int identifier = 0; identifier < simUnits.Count; identifier++)
            {
                FSimUnit simUnit = simUnits[identifier];
                if (simUnit.Position == Tile)
                {
                    return EvaluateReturnCode.EVALUATE_MET;
                }
            }
        }
        // Reached when the named unit is absent, or when no listed unit stands on the tile.
        return EvaluateReturnCode.EVALUATE_NOT_MET;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(PlayerName);
        writer.Write(ReferencePlayerName);
        writer.Write(Tags);
        writer.Write(TriggerUnitName);
        // Five fields after the base fields. LoadInternal reads them in exactly this order.
        writer.Write(Tile);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        PlayerName = reader.ReadString();
        ReferencePlayerName = reader.ReadString();
        Tags = reader.ReadStringList();
        TriggerUnitName = reader.ReadString();
        Tile = reader.ReadFPoint2();
    }

    public override string DebugInfo(FVisWorld visWorld)
    {
        if (visWorld == null) { return "No vis world"; }
        FSimWorld simWorld = visWorld.SimWorld;
        if (simWorld == null) { return "No sim world"; }
        // Same mode choice as EvaluateCore. Here a missing trigger unit gets its own message
        // instead of falling through.
        if (!string.IsNullOrEmpty(TriggerUnitName))
        {
            FVisUnit visUnit = visWorld.GetUnitByTriggerName(TriggerUnitName);
            if (visUnit != null)
            {
                return string.Format("Unit '{0}' on tile {1}, target is {2}"
                    , TriggerUnitName, visUnit.GetTilePosition(), Tile);
            }
            else
            {
                return string.Format("Could not find unit '{0}'", TriggerUnitName);
            }
        }
        else
        {
            FSimPlayer simPlayer = simWorld.GetPlayer(PlayerName);
            if (simPlayer == null) { return string.Format("Could not find player '{0}'", PlayerName); }
            FSimPlayer referencePlayer = simWorld.GetPlayer(ReferencePlayerName);
            List<FSimUnit> simUnits = new List<FSimUnit>(); 
            simPlayer.GetUnits(referencePlayer, Tags, 0, simUnits);
            for (int identifier = 0; identifier < simUnits.Count; identifier++)
            {
                FSimUnit simUnit = simUnits[identifier];
                if (simUnit.Position == Tile)
                {
                    // In this branch TriggerUnitName is empty, so the quoted name in the message
                    // comes out blank.
                    return string.Format("Unit '{0}' on tile {1}, target is {2}"
                        , TriggerUnitName, simUnit.Position, Tile);
                }
            }
        }
        // Reached only in player mode when no unit matched.
        return string.Format("No units found on tile {0}", Tile);
    }
}
