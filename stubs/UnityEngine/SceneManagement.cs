// Stand-in for the Unity engine's scene loading: one scene only, whose objects the code makes itself, so a load changes nothing.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return new AsyncOperation();
		}
	}
}
