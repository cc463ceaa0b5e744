/*
 * Requirement on how many slottable cards the player owns for a named faction, compared with Count
 * using Operator and exposed as progress through GetProgress and GetCount. The faction is resolved
 * by name on each evaluation. The count comes from the player meta's GetSlottableCardCount.
 * Settings load from XML with GTE as the default operator, clone through DeepCopy, and persist
 * after the base fields as Faction, Operator, Count.
 */
using System.Xml;
using TangoSim;

namespace TangoMeta {
  public class FMetaRequirementSlottableCardsOwned : FMetaRequirementProgressRequirement {
    public string Faction { get; protected set; }
    public MathOperator Operator { get; protected set; }
    public int Count { get; protected set; }

    public override void Init() {
      base.Init();
      Faction = string.Empty;
      Operator = MathOperator.GREATER_THAN_OR_EQUAL;
      Count = 0;
    }

    public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
      base.DeepCopy(otherRequirement);

      var requirement = otherRequirement as FMetaRequirementSlottableCardsOwned;
      // A source of another type returns false after the base fields have been copied.
      if (requirement == null) { return false; }

      Faction = requirement.Faction;
      Operator = requirement.Operator;
      Count = requirement.Count;
      return true;
    }

    public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
      var req = new FMetaRequirementSlottableCardsOwned();
      req.DeepCopy(this);
      return req;
    }

    public override bool LoadXml(XmlElement root) {
      var loadSuccess = base.LoadXml(root);
      if (!loadSuccess) {
        return false;
      }

      // Faction and Count fall back to their Init values when the attributes are missing.
      Faction = root.GetAttrib("Faction", Faction);
      Count = root.GetAttrib("Count", Count);

      var mathOpString = root.GetAttrib("Op", "GTE");
      MathOperator mathOp = default(MathOperator);
      if (!GetMathOperator(mathOpString, out mathOp)) {
        return false;
      }

      Operator = mathOp;

      return true;
    }

    protected override FRequirement<FMetaRequirementData>.EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
      if (data == null) {
        return default(EvaluateReturnCode);
      }

      if (data.PlayerMeta == null) {
        return default(EvaluateReturnCode);
      }

      // This stays 0 when Faction is empty or names no known faction.
      var slottableCardsOwned = 0;
      if (!string.IsNullOrEmpty(Faction)) {
        var factionRef = FSimFactionManager.GetFaction(Faction);
        var cardCount = 0;


        if (factionRef != null) {
          // GetSlottableCardCount returns two counts; only the second is compared, and cardCount
          // is discarded.
          data.PlayerMeta.GetSlottableCardCount(factionRef, out cardCount, out slottableCardsOwned);
        }
      }

      return EvaluateCount(slottableCardsOwned, Operator, Count, 0);
    }

    public override int GetProgress(FMetaRequirementData data) {
      if (data == null) {
        return 0;
      }

      if (data.PlayerMeta == null) {
        return 0;
      }


      // This repeats the EvaluateCore computation, so the two must change together.
      var slottableCardsOwned = 0;
      if (!string.IsNullOrEmpty(Faction)) {
        var factionRef = FSimFactionManager.GetFaction(Faction);
        var cardCount = 0;


        if (factionRef != null) {
          data.PlayerMeta.GetSlottableCardCount(factionRef, out cardCount, out slottableCardsOwned);
        }

      }


      return slottableCardsOwned;
    }

    public override int GetCount() {
      return Count;
    }

    /// <summary>
    /// The write order must match LoadInternal.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer) {
      base.SaveInternal(writer);

      writer.Write(Faction);
      writer.WriteEnum<MathOperator>(Operator);
      writer.Write(Count);
    }

    public override void LoadInternal(FSavegameReader reader) {
      base.LoadInternal(reader);

      Faction = reader.ReadString();
      Operator = reader.ReadEnum(default(MathOperator));
      Count = reader.ReadInt();
    }
  }
}
