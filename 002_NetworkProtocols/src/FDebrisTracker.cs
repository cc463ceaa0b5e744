using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the debris left in the world (gibs, wreckage) to a fixed number of pieces: once there are
/// more, the oldest piece is destroyed.
/// </summary>
public class FDebrisTracker
{
	public static FDebrisTracker Instance { get; private set; }

	protected int mMaxItems;
	protected Queue<GameObject> mItems = new Queue<GameObject>();

	public static void Init(int maxItems) {
		Instance = new FDebrisTracker();
		Instance.mMaxItems = maxItems;
	}

	public static void AddItem(GameObject item) {
		if (Instance == null || item == null) {
			return;
		}
		Instance.mItems.Enqueue(item);
		while (Instance.mItems.Count > Instance.mMaxItems) {
			GameObject oldest = Instance.mItems.Dequeue();
			if (oldest != null) {
				GameObject.Destroy(oldest);
			}
		}
	}
}
