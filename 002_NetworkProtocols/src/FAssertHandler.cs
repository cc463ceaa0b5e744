using UnityEngine;

/// <summary>
/// Lets scripts deal with the callbacks that reach only MonoBehaviours: the app going to the
/// background and coming back, and quitting.
/// </summary>
public class FAssertHandler : MonoBehaviour
{
	public static FAssertHandler Instance { get; private set; }

	public static void Init() {
		if (Instance != null) {
			return;
		}
		GameObject handlerObject = new GameObject("FAssertHandler");
		DontDestroyOnLoad(handlerObject);
		Instance = handlerObject.AddComponent<FAssertHandler>();
	}

	void OnApplicationPause(bool paused) {
		if (paused) {
			FApp.WillResignActive();
		} else {
			FApp.DidBecomeActive();
		}
	}

	void OnApplicationQuit() {
		FApp.WillResignActive();
	}
}
