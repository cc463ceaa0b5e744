/*
 * Requirement comparing the player meta's CraftSlotValue against Value using Operator. Its
 * settings come from XML, can be cloned, and are persisted after the base fields as Value, then
 * Operator.
 */
using System.Xml;
using TangoSim;

namespace TangoMeta {
  public class FMetaRequirementCraftSlotValue : FMetaRequirement {
    public int Value { get; protected set; }
    public MathOperator Operator { get; protected set; }

    public override void Init() {
      base.Init();
      // -1 is also the LoadXml default when the Value attribute is missing.
      Value = -1;
      Operator = MathOperator.GREATER_THAN_OR_EQUAL;
    }

    public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
      base.DeepCopy(otherRequirement);

      var requirement = otherRequirement as FMetaRequirementCraftSlotValue;
      // A source of another requirement type returns false after the base fields were already
      // copied.
      if (requirement == null) { return false; }

      Value = requirement.Value;
      Operator = requirement.Operator;
      return true;
    }

    public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
      var req = new FMetaRequirementCraftSlotValue();
      req.DeepCopy(this);
      return req;
    }

    public override bool LoadXml(XmlElement root) {
      var loadSuccess = base.LoadXml(root);
      if (!loadSuccess) {
        return false;
      }

      Value = root.GetAttrib("Value", -1);

      // Unlike the other requirements here, Op has no GTE fallback, so the load fails whenever
      // GetMathOperator rejects the string that was read.
      var mathOpString = root.GetAttrib("Op", "");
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

      // Null data or null player meta yields the default EvaluateReturnCode instead of a
      // comparison.
      if (data.PlayerMeta == null) {
        return default(EvaluateReturnCode);
      }

      return EvaluateCount(data.PlayerMeta.CraftSlotValue, Operator, Value, 0);
    }

    public override void SaveInternal(FSavegameWriter writer) {
      base.SaveInternal(writer);

      // The write order must match LoadInternal.
      writer.Write(Value);
      writer.WriteEnum<MathOperator>(Operator);
    }

    public override void LoadInternal(FSavegameReader reader) {
      base.LoadInternal(reader);

      Value = reader.ReadInt();
      Operator = reader.ReadEnum(default(MathOperator));
    }
  }
}
