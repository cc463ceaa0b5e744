using UnityEngine;

/// <summary>
/// Shows one area of the pregame scene at a time: the areas are the children, named after the
/// area, of the scene's PregameAreas object. Without that object there is nothing to show.
/// </summary>
public static class FPregameSceneManager
{
	public const string cAreasRootName = "PregameAreas";

	public static string ActiveArea { get; private set; }

	public static void ActivateArea(string areaName) {
		ActiveArea = areaName;
		GameObject root = GameObject.Find(cAreasRootName);
		if (root == null) {
			return;
		}
		for (int i = 0; i < root.transform.childCount; i++) {
			Transform area = root.transform.GetChild(i);
			area.gameObject.SetActive(area.name == areaName);
		}
	}

	public static void DeactivateAll() {
		ActivateArea(null);
	}
}
