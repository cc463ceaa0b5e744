using System;
using UnityEngine;

/// <summary>
/// Sits on a camera and holds how strongly that camera's view is tinted sepia (0 none, 1 full);
/// Futile sets the factor each render while a sepia-under node is showing. Whoever registers it
/// with Futile.AddSepiaCameraHelper hears of its end through ActionOnDestroy.
/// </summary>
public class FUISepiaCameraHelper : MonoBehaviour
{
	public float SepiaFactor = 0.0f;

	public event Action ActionOnDestroy;

	protected void OnDestroy()
	{
		if (ActionOnDestroy != null)
		{
			ActionOnDestroy();
		}
	}
}
