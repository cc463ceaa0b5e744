using UnityEngine;

/// <summary>
/// Sits on a camera and holds how strongly that camera's view is tinted sepia (0 none, 1 full);
/// Futile sets the factor each render while a sepia-under node is showing.
/// </summary>
public class FUISepiaCameraHelper : MonoBehaviour
{
	public float SepiaFactor = 0.0f;

	protected void OnEnable()
	{
		Futile.AddSepiaCameraHelper(this);
	}

	protected void OnDisable()
	{
		Futile.RemoveSepiaCameraHelper(this);
	}
}
