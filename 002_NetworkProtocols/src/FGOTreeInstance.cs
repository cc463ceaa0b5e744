/*
 * Plain data holders with no behaviour of their own. One describes a placed object: its base
 * objects, prefab, anchor offset, animation definition and canonical size. Others describe a
 * texture or material swap under a root object, optionally tied to a named skin; a colour for one
 * transform index and material; and per-item options for enumerating a tree.
 */
using UnityEngine;

public class FGOTreeInstance {
  public GameObject Base { get; set; }
  public GameObject NonHolderBase { get; set; }
  public GameObject BasePrefab { get; set; }
  public Vector3 AnchorOffset { get; set; }
  /// <summary>
  /// Public field that is also exposed through CanonicalSize; it defaults to unit scale (1, 1, 1).
  /// </summary>
  public Vector3 mCanonicalSize = new Vector3(1f, 1f, 1f);

  public FAnimDef AnimDef { get; set; }
  public Vector3 CanonicalSize { 
    get { return (mCanonicalSize); }
    set { mCanonicalSize = value; }
  }
}

public class FReplaceTextureEntry {
  public GameObject Root;
  public string OldTexture;
  public string NewTexture;
  public string Skin;
  public FReplaceTextureEntry(GameObject root, string oldTexture, string newTexture, string skin) {
    Root = root;
    OldTexture = oldTexture;
    NewTexture = newTexture;
    Skin = skin;
  }
  /// <summary>
  /// A null or empty Skin counts as the default skin.
  /// </summary>
  public bool IsSkinDefault { get { return string.IsNullOrEmpty(Skin); } }
  /// <summary>
  /// Builds a new entry with the same four fields; Root still refers to the same GameObject, which
  /// is not cloned.
  /// </summary>
  public FReplaceTextureEntry DeepCopy() {
    return new FReplaceTextureEntry(Root, OldTexture, NewTexture, Skin);
  }
}
public class FReplaceMaterialEntry {
  public GameObject Root;
  public string OldMaterial;
  public string NewMaterial;
  public string Skin;
  public FReplaceMaterialEntry(GameObject root, string oldMaterial, string newMaterial, string skin) {
    Root = root;
    OldMaterial = oldMaterial;
    NewMaterial = newMaterial;
    Skin = skin;
  }
  public bool IsSkinDefault { get { return string.IsNullOrEmpty(Skin); } }
  public FReplaceMaterialEntry DeepCopy() {
    return new FReplaceMaterialEntry(Root, OldMaterial, NewMaterial, Skin);
  }
}

public class FTransformColorEntry {
  public int TransformIndex;
  public Color TransformColor;
  public GameObject Root;
  public string MaterialName;
  public FTransformColorEntry(int transformIndex, Color transformColor, GameObject root, string materialName) {
    TransformIndex = transformIndex;
    TransformColor = transformColor;
    Root = root;
    MaterialName = materialName;
  }
}

public class FGOTreeEnumerationItem : FGOTreeItemInterface {
  public Color PlayerColor { get; set; }
  public Color PlayerColorB { get; set; }
  public Relationship Relationship { get; set; }
  public bool IsLeftFacing { get; set; }
  public int CrystalVanityID { get; set; }
  public string VanitySuffix { get; set; }
  public FGOTreeEnumerationItem() { }
}
