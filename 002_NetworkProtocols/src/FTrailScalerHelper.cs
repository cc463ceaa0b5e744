using UnityEngine;

/// <summary>
/// Sits on each trail of a built object and keeps the trail's width in step with the object's
/// scale.
/// </summary>
public class FTrailScalerHelper : MonoBehaviour
{
	public float BaseScale = 1f;

	public static void AddTrailScalerRecursive(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		foreach (TrailRenderer trail in go.GetComponentsInChildren<TrailRenderer>(true))
		{
			FTrailScalerHelper helper = trail.gameObject.GetOrCreateComponent<FTrailScalerHelper>();
			helper.BaseScale = trail.transform.lossyScale.x;
		}
	}
}
