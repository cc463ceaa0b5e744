/*
 * Pairs a style color with the Unity UI graphic to tint; [Serializable] lets Unity store it in
 * inspector fields.
 */
namespace Xsolla
{
[System.Serializable]
public struct Elem
{
	public StyleManager.BaseColor color;

	public UnityEngine.UI.Graphic whatToColor;
}
}
