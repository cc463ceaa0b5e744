/*
 * Forwards a child part's collisions to the parent set by SetParent, so a hit on any part can
 * break the whole.
 */
using UnityEngine;

public class FBreakableGibChildHelper : MonoBehaviour 
{
	protected FBreakableGib mParent;

	public void SetParent(FBreakableGib parent)
	{
		mParent = parent;
	}

	public void OnCollisionEnter(Collision collision)
	{
		mParent.OnCollisionEnter(collision);
	}

}
