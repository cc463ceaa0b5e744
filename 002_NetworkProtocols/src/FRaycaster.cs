using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Casts a ray from a screen position through the camera GetCamera returns and collects the game
/// objects it hits on the given layers, nearest first.
/// </summary>
public class FRaycaster
{
	protected int mLayerMask;
	protected List<GameObject> mGameObjectResults = new List<GameObject>();
	
	public FRaycaster(int layerMask)
	{
		mLayerMask = layerMask;
	}
	
	public System.Func<Camera> GetCamera { get; set; }
	
	public List<GameObject> GameObjectResults
	{
		get { return mGameObjectResults; }
	}
	
	public void GetHits(Vector3 screenPosition)
	{
		ClearLists();
		
		Camera camera = GetCamera != null ? GetCamera() : null;
		if(camera == null)
		{
			return;
		}
		
		Ray ray = camera.ScreenPointToRay(screenPosition);
		RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, mLayerMask);
		System.Array.Sort(hits, (RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));
		for(int i = 0; i < hits.Length; ++i)
		{
			if(hits[i].collider != null)
			{
				AddGameObjectResult(hits[i].collider.gameObject);
			}
		}
	}
	
	protected virtual void ClearLists()
	{
		mGameObjectResults.Clear();
	}
	
	protected virtual void AddGameObjectResult(GameObject go)
	{
		mGameObjectResults.Add(go);
	}
}
