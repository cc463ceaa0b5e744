using UnityEngine;

/// <summary>
/// The object that destroys queued objects a few at a time over the following frames.
/// </summary>
public class FDelayedDestroyQueue : MonoBehaviour
{
	public static FDelayedDestroyQueue Instance { get; private set; }

	public static void Init() {
		if (Instance != null) {
			return;
		}
		GameObject queueObject = new GameObject("FDelayedDestroyQueue");
		DontDestroyOnLoad(queueObject);
		Instance = queueObject.AddComponent<FDelayedDestroyQueue>();
	}
}
