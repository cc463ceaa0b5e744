/*
 * Requirement on how many distinct cards of a named faction the player owns at least one copy of,
 * compared with Count using Operator. Each evaluation resolves the faction, gathers its proto
 * cards into a new list and counts those with a nonzero owned count. The class derives from
 * FMetaRequirement directly, so GetProgress is declared here without override and there is no
 * GetCount. Settings load from XML with GTE as the default operator, clone through DeepCopy, and
 * persist as Faction, Operator, Count.
 */
using System.Collections.Generic;
using System.Xml;
using TangoSim;

namespace TangoMeta {
  public class FMetaRequirementUniqueCardsOwned : FMetaRequirement {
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

      var requirement = otherRequirement as FMetaRequirementUniqueCardsOwned;
      // A source of another type returns false after the base fields are copied.
      if (requirement == null) { return false; }

      Faction = requirement.Faction;
      Operator = requirement.Operator;
      Count = requirement.Count;
      return true;
    }

    public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
      var req = new FMetaRequirementUniqueCardsOwned();
      req.DeepCopy(this);
      return req;
    }

    public override bool LoadXml(XmlElement root) {
      var loadSuccess = base.LoadXml(root);
      if (!loadSuccess) {
        return false;
      }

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

      // This stays 0 when Faction is empty or unknown.
      int uniqueCardsOwned = 0;
      if (!string.IsNullOrEmpty(Faction)) {
        var factionRef = FSimFactionManager.GetFaction(Faction);
        if (factionRef != null) {
          var cardsForFaction = new List<FSimProtoCard>();
          // GetProtoCardsByFactionDBID fills the list using the faction's DBID; a fresh list per
          // call keeps evaluations from sharing state.
          FSimProtoCardManager.GetProtoCardsByFactionDBID(factionRef.DBID, true, cardsForFaction);

          // Each proto card counts once however many copies are owned: with protos A, B, C and D,
          // owning 3 of A and 1 of C gives 2.
          for (int i = 0; i < cardsForFaction.Count; i++) {
            if (data.PlayerMeta.CardsOwned(cardsForFaction[i].Name) > 0) {
              uniqueCardsOwned++;
            }
          }
        }
      }

      return EvaluateCount(uniqueCardsOwned, Operator, Count, 0);
    }

    public int GetProgress(FMetaRequirementData data) {
      if (data == null) {
        return 0;
      }

      if (data.PlayerMeta == null) {
        return 0;
      }

      // This must match EvaluateCore so that progress agrees with the evaluated result.
      int uniqueCardsOwned = 0;
      if (!string.IsNullOrEmpty(Faction)) {
        var factionRef = FSimFactionManager.GetFaction(Faction);
        if (factionRef != null) {
          var cardsForFaction = new List<FSimProtoCard>();
          FSimProtoCardManager.GetProtoCardsByFactionDBID(factionRef.DBID, true, cardsForFaction);

          for (int i = 0; i < cardsForFaction.Count; i++) {
            if (data.PlayerMeta.CardsOwned(cardsForFaction[i].Name) > 0) {
              uniqueCardsOwned++;
            }
          }
        }
      }

      return uniqueCardsOwned;
    }

    public override void SaveInternal(FSavegameWriter writer) {
      base.SaveInternal(writer);

      // The write order must match LoadInternal.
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
