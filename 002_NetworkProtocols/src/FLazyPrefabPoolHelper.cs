/*
 * Unregisters its destroyed object from the app's shared prefab pool.
 */
using UnityEngine;

public class FLazyPrefabPoolHelper : MonoBehaviour
{
	public void OnDestroy()
	{

		FApp.PrefabPool.ObjectDestroyed(gameObject);
	}
}
