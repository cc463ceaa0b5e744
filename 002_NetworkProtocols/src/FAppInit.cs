using UnityEngine;

/// <summary>
/// Script placed in the starting scene to ensure FApp is set up.
/// </summary>
public class FAppInit : MonoBehaviour
{
	/// <summary>
	/// Awake runs before any Start in this scene, so FApp is initialized before other scripts use
	/// it.
	/// </summary>
	private void Awake()
	{
		FApp.Init();
	}
}
