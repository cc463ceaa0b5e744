/*
 * Reports its own enabling and disabling to the assigned parent counter.
 */
using UnityEngine;

public class ChildActivator : MonoBehaviour {

	public ActiveChildConroller parent;

	void OnEnable () {
	    parent.ActivateOne();
	}

	void OnDisable () {
		parent.DeactivateOne();
	}
}
