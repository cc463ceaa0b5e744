using UnityEngine;

/// <summary>
/// Holds a scene object made for the UI (a summon ghost, a beam impact): either an object that
/// already exists or a fresh copy of the prefab. Dispose destroys the object unless it was handed
/// over from elsewhere and not copied.
/// </summary>
public class FGameObjectWrapper
{
	public GameObject GO { get; protected set; }
	public GameObject Prefab { get; protected set; }
	public bool AttachedToWorld { get; set; }

	/// <summary>
	/// With clone the prefab is copied at the position; otherwise the given object is used.
	/// </summary>
	public FGameObjectWrapper(GameObject go, bool clone, GameObject prefab, Vector3 position)
	{
		Prefab = prefab;
		if (clone && prefab != null)
		{
			GO = prefab.Clone(position);
		}
		else
		{
			GO = go;
		}
		if (GO != null && position != Vector3.zero)
		{
			GO.transform.position = position;
		}
	}

	public void SetPosition(Vector3 position)
	{
		if (GO != null)
		{
			GO.transform.position = position;
		}
	}

	public void Dispose()
	{
		if (AttachedToWorld && FApp.VisWorld != null)
		{
			FApp.VisWorld.RemoveAttachment(this, false);
		}
		if (GO != null)
		{
			GO.transform.parent = null;
			Object.Destroy(GO);
			GO = null;
		}
	}
}
