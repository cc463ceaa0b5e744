using System.Collections.Generic;
using System.Xml.XPath;
using BXPCoreUtil;
using UnityEngine;

public partial class FGOTreeManager
{
	/// <summary>
	/// Builders keyed by string, shared by every caller because the field is static; entries
	/// persist until removed.
	/// </summary>
	public static Dictionary<string, FGOTreeBuilder> mBuilders = new Dictionary<string, FGOTreeBuilder>();

	public static FGOTreeInstance mTempTreeInstance = null;

	public static string mDefaultMeshName = null;

	public static string mBaseSlotName = null;

	public static List<FReplaceTextureEntry> mTempReplaceTextures = new List<FReplaceTextureEntry>();

	public static List<FReplaceMaterialEntry> mTempReplaceMaterials = new List<FReplaceMaterialEntry>();

	public static List<FTransformColorEntry> mTempTransformColors = new List<FTransformColorEntry>();

	private static Dictionary<string, bool> LOD1Status = new Dictionary<string, bool>();
	
	/// <summary>
	/// When set, tree building records the prefabs and anim defs it touches into the two sets
	/// below.
	/// </summary>
	protected static bool mEnumerationMode = false;

	public static HashSet<string> mEnumeratedPrefabs = new HashSet<string>();

	public static HashSet<FAnimDef> mEnumeratedAnimDefs = new HashSet<FAnimDef>();
}
