/*
 * Requirement met once the player's stats contain an entry for the named UI page in UIViewed; the
 * entry's value is not consulted. PageName is loaded from XML, cloned and persisted after the base
 * fields.
 */
using System.Xml;
using TangoSim;

namespace TangoMeta {
  public class FMetaRequirementUIViewed : FMetaRequirement {
    public string PageName { get; protected set; }

    public override void Init() {
      base.Init();
      PageName = string.Empty;
    }

    public override bool DeepCopy(FRequirement<FMetaRequirementData> otherRequirement) {
      base.DeepCopy(otherRequirement);

      var requirement = otherRequirement as FMetaRequirementUIViewed;
      // A source of another type returns false after the base fields have been copied.
      if (requirement == null) { return false; }

      PageName = requirement.PageName;
      return true;
    }

    public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
      var req = new FMetaRequirementUIViewed();
      req.DeepCopy(this);
      return req;
    }

    public override bool LoadXml(XmlElement root) {
      var loadSuccess = base.LoadXml(root);
      if (!loadSuccess) {
        return false;
      }

      PageName = root.GetAttrib("PageName", PageName);

      return true;
    }

    protected override FRequirement<FMetaRequirementData>.EvaluateReturnCode EvaluateCore(FMetaRequirementData data) {
      if (data == null) {
        return default(EvaluateReturnCode);
      }

      // This requirement depends only on PlayerStats, not on PlayerMeta.
      if (data.PlayerStats == null) {
        return default(EvaluateReturnCode);
      }

      // Missing data, missing stats or an empty PageName all yield the default return code instead
      // of not met.
      if (string.IsNullOrEmpty(PageName)) {
        return default(EvaluateReturnCode);
      }

      return data.PlayerStats.UIViewed.ContainsKey(PageName) ? EvaluateReturnCode.EVALUATE_MET : EvaluateReturnCode.EVALUATE_NOT_MET;
    }

    public override void SaveInternal(FSavegameWriter writer) {
      base.SaveInternal(writer);

      writer.Write(PageName);
    }

    public override void LoadInternal(FSavegameReader reader) {
      base.LoadInternal(reader);

      PageName = reader.ReadString();
    }
  }
}
