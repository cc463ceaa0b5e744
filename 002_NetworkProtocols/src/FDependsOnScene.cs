using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// Loads the scene you depend on additively when the game is running.
/// This allows users to string out scenes and test them together without worrying about issues.
[ExecuteInEditMode]
public class FDependsOnScene : MonoBehaviour
{

	public string SceneName;

	public void Awake()
	{
		// ExecuteInEditMode also runs Awake in the editor, so this guard stops the additive load
		// from firing while editing.
		if (Application.isPlaying)
		{
			FAssetBundleManager.LoadScene(SceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
		}
    }

	protected IEnumerator EditorLoadScene()
	{
        yield return null;
	}

}
