/*
 * Counts IDs that the sim world returns for a named player and a set of tags, then tests that
 * count with the inherited operator and bounds. The tags come from one dot-separated "Tag"
 * attribute and are kept as a list. Evaluation and DebugInfo run the same query, so the count
 * reported in debug text is the count that was tested.
 */
using System.Collections.Generic;
using System.Xml;
using TangoSim;
using BXPCoreUtil;

[SaveVersion(0)]
public class FVisRequirementUnitCount : FVisRequirementTwoValueIntOperator
{
    //==== Constructors and Initialization ====
    public FVisRequirementUnitCount()
    {
    }

    //==== Properties ====
    public string PlayerName { get; protected set; }
    public List<string> Tags { get; protected set; }

    //==== Methods ====
    public override void Init()
    {
        base.Init();
        PlayerName = string.Empty;
        // LoadXml appends to this list rather than replacing it, so Init must run before LoadXml
        // or tags pile up.
        Tags = new List<string>();
    }

    public override bool LoadXml(System.Xml.XmlElement root)
    {
        bool success = base.LoadXml(root);
        if (!success)
        {
            return false;
        }
        PlayerName = root.GetAttrib("Player", PlayerName);
        string tagsString = root.GetAttrib("Tag", string.Empty);
        // String.Split always returns at least one element. "a.b" gives two tags, and an absent or
        // empty attribute gives a single empty-string tag.
        string[] tagStrings = tagsString.Split('.');
        if (tagStrings.Length > 0)
        {
            for (int i = 0; i < tagStrings.Length; i++)
            {
                Tags.Add(tagStrings[i]);
            }
        }
        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FVisWorld visWorld)
    {
        if (visWorld == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FSimWorld simWorld = visWorld.SimWorld;
        if (simWorld == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        FVisPlayer visPlayer = visWorld.GetVisPlayer(PlayerName);
        if (visPlayer == null) { return EvaluateReturnCode.EVALUATE_ERROR; }
        List<FSimID> simIDs = new List<FSimID>();
        List<FSimID> newCreatedSimIDs = new List<FSimID>();
        // Both output lists start empty on every call. Only newCreatedSimIDs is read after the
        // query, and simIDs is not looked at again.
        simWorld.GetLogicalSimIDs(FRandom.Generic, visPlayer.SimPlayer.SimID,
            FSimID.Invalid, visPlayer.SimPlayer, Tags, simIDs, null, newCreatedSimIDs);
        // The int count is widened to float for the shared comparison. For example, 3 IDs with
        // GREATER_THAN and Value1 = 2 is met.
        return EvaluateFloatCount(newCreatedSimIDs.Count, Operator, Value1, Value2);
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(PlayerName);
        // The name and the tag list follow the base fields, and LoadInternal reads them back in
        // the same order.
        writer.Write(Tags);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        PlayerName = reader.ReadString();
        // The loaded list replaces the one Init created, so a restored requirement does not depend
        // on having run Init or LoadXml.
        Tags = reader.ReadStringList();
    }

    public override string DebugInfo(FVisWorld visWorld)
    {
        if (visWorld == null) { return "No vis world"; }
        if (visWorld.SimWorld == null) { return "No sim world"; }
        FVisPlayer visPlayer = visWorld.GetVisPlayer(PlayerName);
        if (visPlayer == null) { return string.Format("Could not find player '{0}'", PlayerName); }
        List<FSimID> simIDs = new List<FSimID>();
        List<FSimID> newCreatedSimIDs = new List<FSimID>();
        // The same query as EvaluateCore, repeated so the reported count matches what the
        // evaluation sees at this moment.
        visWorld.SimWorld.GetLogicalSimIDs(FRandom.Generic, visPlayer.SimPlayer.SimID,
            FSimID.Invalid, visPlayer.SimPlayer, Tags, simIDs, null, newCreatedSimIDs);
        return string.Format("Count is {0}, {1}", newCreatedSimIDs.Count
            , EvaluateDebugInfo(newCreatedSimIDs.Count, Operator, Value1, Value2));
    }
}
