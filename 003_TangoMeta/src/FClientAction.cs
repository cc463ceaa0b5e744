/*
 * Parses one client-action XML element into typed fields, checking each attribute in turn and
 * returning false after logging an error at the first problem. DBID also serves as the client key.
 * Category decides which extra attribute is read: FTUEStep reads FTUEStepType, MetaGameEvent reads
 * MetaGameActionType, a fixed list of other categories reads nothing more, and any other category
 * is rejected. Properties assigned before a failure keep their values, so a false return leaves
 * the object partly filled.
 */
using System.Xml;

namespace TangoMeta;

public class FClientAction {
  //Auto-generation column-declaration-marker-start
  public int DBID { get; set; }
  public string ClientActionKey { get; set; }
  public string Name { get; set; }
  public string DisplayName { get; set; }
  public FClientActionCategory Category { get; set; }
  public FFTUEStepType FTUEStepType { get; set; }
  public FMetaGameActionType MetaGameActionType { get; set; }
  //Auto-generation column-declaration-marker-end

  public bool LoadXml(XmlElement root) {

    //begin standard item parsing
    DBID = root.GetAttrib("DBID", -1);
    // A missing DBID attribute falls back to -1, so it fails this check just as zero or a negative
    // value does.
    if (DBID <= 0) {
      FCoreUtil.Error("FClientAction.DBID is <= 0!");
      return false;
    }
    // The key is the decimal text of DBID, so a DBID of 42 gives the key "42".
    ClientActionKey = DBID.ToString(); //client key is just the db id

    Name = root.GetAttrib("Name", "");
    if (string.IsNullOrEmpty(Name)) {
      FCoreUtil.Error("FClientAction.Name is null or empty!");
      return false;
    }
    DisplayName = root.GetAttrib("DisplayName", "");
    if (string.IsNullOrEmpty(DisplayName)) {
      FCoreUtil.Error("FClientAction.DisplayName is null or empty!");
      return false;
    }
    // The check is strictly greater than 30, so a 30-character name loads and a 31-character one
    // fails.
    if (DisplayName.Length > 30) {
      //redshift has a hard limit of 30 characters. If we fix that, this limit can be removed.
      FCoreUtil.Error("FClientAction.DisplayName {0} must be < 30 characters due to redshift limit, but is {1} characters!", DisplayName, DisplayName.Length);
      return false;
    }
    // A missing Category attribute defaults to "None", which parses but is rejected below, so the
    // attribute is required in practice; only an empty value is caught by the next check.
    string clientActionCategoryName = root.GetAttrib("Category", FClientActionCategory.None.ToString());
    if (string.IsNullOrEmpty(clientActionCategoryName)) {
      FCoreUtil.Error("FClientAction.clientActionCategoryName is null or empty!");
      return false;
    }
    FClientActionCategory category = FClientActionCategory.None;
    if (!FEnum.TryParse(clientActionCategoryName, ref category)) {
      FCoreUtil.Error("FClientAction.clientActionCategoryName {0} could not be parsed to an FClientActionCategory!", clientActionCategoryName);
      return false;
    }
    // Category is stored before the None check, so a rejected None is still left on the object.
    Category = category;
    if (category == FClientActionCategory.None) {
      FCoreUtil.Error("FClientAction.Category == FClientActionCategory.None!");
      return false;
    }
    // Both sub-types are reset first so that categories which never read them end with None, even
    // when LoadXml is called again on an object that was loaded before.
    FTUEStepType = FFTUEStepType.None;
    MetaGameActionType = FMetaGameActionType.None;
    if (Category == FClientActionCategory.FTUEStep) {
      // Unlike Category, a missing FTUEStepType defaults to "None" and is accepted.
      string ftueStepTypeName = root.GetAttrib("FTUEStepType", FFTUEStepType.None.ToString());
      if (string.IsNullOrEmpty(ftueStepTypeName)) {
        FCoreUtil.Error("FClientAction.ftueStepType is null or empty!");
        return false;
      }
      FFTUEStepType ftueStepType = FFTUEStepType.None;
      if (!FEnum.TryParse(ftueStepTypeName, ref ftueStepType)) {
        FCoreUtil.Error("FClientAction.FTUEStepType {0} could not be parsed to an FFTUEStepType!", ftueStepTypeName);
        return false;
      }
      FTUEStepType = ftueStepType;
    }
    else if (Category == FClientActionCategory.MetaGameEvent) {
      // A missing MetaGameActionType also defaults to "None" and is accepted.
      string metaGameActionTypeName = root.GetAttrib("MetaGameActionType", FMetaGameActionType.None.ToString());
      if (string.IsNullOrEmpty(metaGameActionTypeName)) {
        FCoreUtil.Error("FClientAction.metaGameActionType is null or empty!");
        return false;
      }
      FMetaGameActionType metaGameActionType = FMetaGameActionType.None;
      if (!FEnum.TryParse(metaGameActionTypeName, ref metaGameActionType)) {
        FCoreUtil.Error("FClientAction.MetaGameActionType {0} could not be parsed to an FMetaGameActionType!", metaGameActionTypeName);
        return false;
      }
      MetaGameActionType = metaGameActionType;
    }
    else if (Category == FClientActionCategory.DynamicHint
      || Category == FClientActionCategory.TechEvent
      || Category == FClientActionCategory.PostDragError
      || Category == FClientActionCategory.SummonCardError
      || Category == FClientActionCategory.ShowError
      || Category == FClientActionCategory.ConnectingDialog
      || Category == FClientActionCategory.PageLoad
      || Category == FClientActionCategory.WaitDialog
      || Category == FClientActionCategory.IAPFlow
      || Category == FClientActionCategory.TeachFlow
      || Category == FClientActionCategory.AssetBundleEvent
      || Category == FClientActionCategory.OutOfSync
      || Category == FClientActionCategory.IronSource
    ) {
      //nothing special
    }
    else {
      // A category that parses but is not handled above fails here, so a new category loads only
      // once it is added to one of the branches.
      FCoreUtil.Error("FClientAction.Category is unsupported type!");
      return false;
    }
    return true;
  }
}
