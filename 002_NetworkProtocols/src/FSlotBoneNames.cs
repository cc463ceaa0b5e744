using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Kept on a built tree's base: the bone names each skinning slot binds attachments to, and the
/// mesh each slot's attachment was put on.
/// </summary>
public class FSlotBoneNames : MonoBehaviour
{
	protected Dictionary<string, List<string>> mSlotBones = new Dictionary<string, List<string>>();
	protected Dictionary<string, string> mSlotMeshNames = new Dictionary<string, string>();

	public void AddSlotInfo(string slotName, params string[] boneNames)
	{
		mSlotBones[slotName] = new List<string>(boneNames);
	}

	public List<string> GetBoneNamesForSlot(string slotName)
	{
		List<string> boneNames;
		if (slotName != null && mSlotBones.TryGetValue(slotName, out boneNames))
		{
			return boneNames;
		}
		return null;
	}

	public void AddSlotMeshName(string slotName, string meshName)
	{
		mSlotMeshNames[slotName] = meshName;
	}

	public string GetSlotMeshName(string slotName)
	{
		string meshName;
		return mSlotMeshNames.TryGetValue(slotName, out meshName) ? meshName : null;
	}
}
