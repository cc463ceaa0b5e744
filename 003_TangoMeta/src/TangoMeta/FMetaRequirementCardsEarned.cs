/*
 * Requirement on how many copies of one card the player has earned beyond that card's deck limit,
 * compared with Count using Operator. Init sets the defaults that LoadXml falls back to. DeepCopy
 * and CreateDeepCopy clone the three settings, and SaveInternal and LoadInternal persist them
 * after the base fields in the same order. EvaluateCore and GetProgress compute the same excess
 * count; GetCount returns the target.
 */
using System;
using System.Xml;
using TangoSim;

namespace TangoMeta {
  public class FMetaRequirementCardsEarned : FMetaRequirementProgressRequirement {
    public string CardName { get; protected set; }
    public MathOperator Operator { get; protected set; }
    public int Count { get; protected set; }

    public override void Init() {
      base.Init();
      CardName = string.Empty;
      Operator = MathOperator.GREATER_THAN_OR_EQUAL;
      Count = 0;
    }

    public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
      base.DeepCopy(otherRequirement);

      var requirement = otherRequirement as FMetaRequirementCardsEarned;
      // Base fields are copied before the type check, so a source of another type still overwrites
      // them while this method returns false.
      if (requirement == null) { return false; }

      CardName = requirement.CardName;
      Operator = requirement.Operator;
      Count = requirement.Count;
      return true;
    }

    public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
      var req = new FMetaRequirementCardsEarned();
      req.DeepCopy(this);
      return req;
    }

    public override bool LoadXml(XmlElement root) {
      var loadSuccess = base.LoadXml(root);
      if (!loadSuccess) {
        return false;
      }

      CardName = root.GetAttrib("CardName", CardName);
      Count = root.GetAttrib("Count", Count);

      // A missing Op attribute defaults to GTE. A string that GetMathOperator rejects makes the
      // whole load fail, leaving Operator at its previous value although CardName and Count were
      // already set.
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

      // This stays 0 when CardName is empty, PlayerStats is null or the card name is unknown.
      var cardsEarnedAboveDeckLimit = 0;
      if (!string.IsNullOrEmpty(CardName) && data.PlayerStats != null) {
        var protoCard = FSimProtoCardManager.GetProtoCard(CardName);
        if (protoCard != null) {
          var deckLimit = protoCard.DeckLimit;

          var cardsEarned = data.PlayerMeta.GetCardsEarned(CardName);

          // Only copies past the deck limit count: earning 5 of a card with DeckLimit 3 gives 2,
          // and earning 2 gives 0 instead of -1.
          cardsEarnedAboveDeckLimit = Math.Max(cardsEarned - deckLimit, 0);
        }
      }

      return EvaluateCount(cardsEarnedAboveDeckLimit, Operator, Count, 0);
    }

    public override int GetProgress(FMetaRequirementData data) {
      if (data == null) {
        return 0;
      }

      if (data.PlayerMeta == null) {
        return 0;
      }

      // This must match the computation in EvaluateCore so that reported progress agrees with the
      // evaluated result.
      var cardsEarnedAboveDeckLimit = 0;
      if (!string.IsNullOrEmpty(CardName) && data.PlayerStats != null) {
        var protoCard = FSimProtoCardManager.GetProtoCard(CardName);
        if (protoCard != null) {
          var deckLimit = protoCard.DeckLimit;

          var cardsEarned = data.PlayerMeta.GetCardsEarned(CardName);

          cardsEarnedAboveDeckLimit = Math.Max(cardsEarned - deckLimit, 0);
        }
      }

      return cardsEarnedAboveDeckLimit;
    }

    public override int GetCount() {
      return Count;
    }

    public override void SaveInternal(FSavegameWriter writer) {
      base.SaveInternal(writer);

      writer.Write(CardName);
      writer.WriteEnum<MathOperator>(Operator);
      // The write order must match LoadInternal.
      writer.Write(Count);
    }

    public override void LoadInternal(FSavegameReader reader) {
      base.LoadInternal(reader);

      CardName = reader.ReadString();
      Operator = reader.ReadEnum(default(MathOperator));
      Count = reader.ReadInt();
    }
  }
}
