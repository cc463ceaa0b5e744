/*
 * Optionally detaches the object at start, then each frame waits for the debris tracker to exist,
 * registers the object with it, and removes this component.
 */
using System;
using UnityEngine;

public class FBecomeDebris : MonoBehaviour
{

	[Tooltip("Unparent is useful if this is spawning attached to something that will get a lifespan")]
	public bool Unparent = true;

	public void Start()
	{
		if (Unparent)
		{
			this.gameObject.transform.parent = null;
		}
	}

	public void Update ()
	{
		if (FDebrisTracker.Instance == null)
		{
			return;
		}

		FDebrisTracker.AddItem(this.gameObject);

		// Removing only this component, not the object, keeps the object registered just once.
		UnityEngine.Object.Destroy(this);
    }

}
