/*
 * Keeps named loot tables parsed from XML and acts as the factory those tables call while parsing.
 * Elements named "Prefab" become result nodes, and their results are GameObjects fetched from the
 * asset bundles by their Name attribute. Tables come either from an XML asset through
 * AddLootTables or from an element through LoadXml. Name lookups return null when no table
 * matches.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FGibLootTableManager : ILootTableManager<FVisPlayer, GameObject>, IRequirementManager<FVisPlayer> {
  protected Dictionary<string, FGibLootTable> mLootTables = new();
  public Dictionary<string, FGibLootTable> LootTables => mLootTables;

  public FGibLootTableManager() {
  }
  public bool AddLootTables(string filename) {
    var node = FUtil.LoadXmlAsset(filename);
    // If the asset does not load, the method returns false and the existing tables stay untouched.
    if (node == null) return false;
    // Snapshot taken before LoadXml clears the dictionary and restored afterwards, so when both
    // sets hold a name, the earlier table overwrites the one from the new file.
    var previous = new Dictionary<string, FGibLootTable>(mLootTables);
    LoadXml(node);
    foreach (var pair in previous) mLootTables[pair.Key] = pair.Value;
    return (true);
  }
  public bool LoadXml(XmlElement root) {
    var success = true;
    // Every load replaces all tables; AddLootTables puts the earlier files' tables back.
    mLootTables.Clear();
    foreach (XmlNode childNode in root.ChildNodes) {
      if (childNode.NodeType != XmlNodeType.Element) continue;
      var lootTable = new FGibLootTable();
      var loaded = lootTable.LoadXml(childNode as XmlElement);
      if (loaded == true) {
        // Within one load, the first table with a given name is kept; later duplicates are skipped
        // without affecting the result.
        if (mLootTables.ContainsKey(lootTable.Name)) continue;
        else mLootTables.Add(lootTable.Name, lootTable);
      } else {
        // A child that fails to parse makes the result false, but the remaining children still
        // load.
        success = false;
      }
    }
    return (success);
  }
  public FGibLootTable GetLootTable(string name) {
    FGibLootTable lootTable = null;
    if (mLootTables.TryGetValue(name, out lootTable) == true) return lootTable;
    return (null);
  }
  public void Clear() {
    mLootTables.Clear();
  }

  #region ILootTableManager<FVisPlayer,GameObject> Members
  public FLootNode<FVisPlayer, GameObject> GetRootNode(string name) {
    var table = GetLootTable(name);
    if (table == null) return null;
    return (table.Root);
  }

  public FLootNode<FVisPlayer, GameObject> AllocateNodeForXmlElement(XmlElement xmlNode) {
    // A result node bound to this manager resolves its GameObject through GetResultForXmlElement;
    // every other element name goes to the base allocator.
    if (xmlNode.Name == "Prefab") {
      return new FLootNodeResult<FVisPlayer, GameObject>(this);
    } else {
      return (FLootNode<FVisPlayer, GameObject>.AllocateNodeForXmlElement(xmlNode, this));
    }
  }
  public GameObject GetResultForXmlElement(XmlElement xmlNode) {
    var name = xmlNode.GetAttrib("Name");
    return (FAssetBundleManager.Get<GameObject>(name));
  }
  #endregion

  #region IRequirementManager<FVisPlayer> Members

  public FRequirement<FVisPlayer> AllocateRequirementForXmlElement(XmlElement element) {
    return (FVisPlayerRequirement.AllocateRequirementForXmlElement(element));
  }

  #endregion
}
