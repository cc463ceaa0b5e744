using UnityEngine;

/// <summary>
/// Marks an object the world camera outlines (FOutlineRenderer) while enabled, in the colour given.
/// </summary>
public class FOutlineHelper : MonoBehaviour
{
	public Color OutlineColor = Color.white;
}
