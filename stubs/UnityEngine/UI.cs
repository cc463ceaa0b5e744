// Stand-in for the Unity engine's uGUI (UnityEngine.UI): components keep their values; nothing is drawn.
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}
}
