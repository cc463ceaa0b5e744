/*
 * Keeps the loaded client actions in two dictionaries, one keyed by DBID and one by Name, which
 * LoadClientActions fills together from the ClientAction children of a root element. Lookups
 * return null when nothing matches. A load clears both maps first and stops at the first bad or
 * duplicate entry, keeping whatever was added before it.
 */
using System.Collections.Generic;
using System.Xml;
using TangoMeta;

public class FClientAnalyticsManager {
  protected Dictionary<int, FClientAction> mClientActionsByDBID = new Dictionary<int, FClientAction>();
  protected Dictionary<string, FClientAction> mClientActionsByName = new Dictionary<string, FClientAction>();

  public Dictionary<int, FClientAction> ClientActionsByDBID {get {return mClientActionsByDBID;}}
  public Dictionary<string, FClientAction> ClientActionsByName {get {return mClientActionsByName;}}

  public FClientAction GetClientActionFromDBID(int _dbid) {
    FClientAction result = null;
    if (!mClientActionsByDBID.TryGetValue(_dbid, out result)) {
      result = null;
    }
    return result;
  }
  public FClientAction GetClientActionFromName(string _name) {
    FClientAction result = null;
    // A null or empty name returns null before the lookup, because a null key would make
    // TryGetValue throw.
    if (string.IsNullOrEmpty(_name)) {
      result = null;
    }
    else if (!mClientActionsByName.TryGetValue(_name, out result)) {
      result = null;
    }
    return result;
  }

  public bool LoadClientActions(XmlElement root) {
    mClientActionsByDBID.Clear();
    mClientActionsByName.Clear();

    // Text and comment nodes are skipped, and elements with any other name are ignored without
    // error.
    foreach (XmlNode node in root.ChildNodes) {
      if (node.NodeType != XmlNodeType.Element) {
        continue;
      }
      XmlElement xml = node as XmlElement;

      if (node.Name == "ClientAction") {
        FClientAction item = new FClientAction();
        if (!item.LoadXml(xml)) {
          FCoreUtil.Error("ClientAction node failed to load!");
          return false;
        }

        // Both duplicate checks run before either Add, so each item ends up in both maps or in
        // neither.
        if (mClientActionsByDBID.ContainsKey(item.DBID)) {
          FCoreUtil.Error("DBID {0} is duplicated across multiple ClientActions in ClientActions.xml", item.DBID);
          return false;
        }
        if (mClientActionsByName.ContainsKey(item.Name)) {
          FCoreUtil.Error("Name {0} is duplicated across multiple ClientActions in ClientActions.xml", item.Name);
          return false;
        }

        mClientActionsByDBID.Add(item.DBID, item);
        mClientActionsByName.Add(item.Name, item);
      }
    }

    return true;
  }
}
