using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a skinned attachment (armour, gear) bound to a unit's skeleton: remembers the tags it
/// was attached under, and can take it off again as loose debris on the given layer.
/// </summary>
public class FSkeletonRemapTracker : MonoBehaviour
{
	public GameObject Target;
	public string SlotName;
	public List<string> BoneNames = new List<string>();
	public List<string> Tags = new List<string>();

	public void AddTag(string tag)
	{
		if (!string.IsNullOrEmpty(tag) && !Tags.Contains(tag))
		{
			Tags.Add(tag);
		}
	}

	public bool HasTag(string tag)
	{
		return Tags.Contains(tag) || SlotName == tag;
	}

	public bool HasAnyTag(IEnumerable<string> tags)
	{
		if (tags == null)
		{
			return false;
		}
		foreach (string tag in tags)
		{
			if (HasTag(tag))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Leaves the target where it stands and falls free as debris on the layer.
	/// </summary>
	public void Detach(GameObject target, int layer)
	{
		if (Target != null && Target != target)
		{
			return;
		}
		transform.parent = null;
		gameObject.SetLayerRecursive(layer);
		Rigidbody body = gameObject.GetOrCreateComponent<Rigidbody>();
		body.isKinematic = false;
		Target = null;
	}
}
