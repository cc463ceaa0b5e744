using UnityEngine;

/// <summary>
/// On the world camera: draws the outlines of objects carrying an FOutlineHelper, with an outline
/// and a blur pass.
/// </summary>
public class FOutlineRenderer : MonoBehaviour
{
	public Material Outline2Material;
	public Material BlurMaterial;
}
