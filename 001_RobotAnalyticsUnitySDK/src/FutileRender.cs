/*
 * Runs Futile.Instance.Render after its camera renders, surviving scene loads.
 */
using UnityEngine;

public class FutileRender  : MonoBehaviour
{
	public void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
	
	public void OnPostRender() 
	{
		Futile.Instance.Render();	
	}
}
