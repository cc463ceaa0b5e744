using UnityEngine;




/// <summary>
/// An optional proxy class for MonoBehaviours. It implements multicast events for Object Manager messages.
/// </summary>
public class FObjectManagerEventHandler : MonoBehaviour {

	/// <summary>
	/// Lets several listeners subscribe to one GameObject's get and release notifications, which
	/// FObjectManager sends down the whole hierarchy.
	/// </summary>
	public delegate void EventHandler();

	public event EventHandler GetObject;
	public event EventHandler ReleaseObject;

	public void OnGetObject() {
		if (GetObject != null) {
			GetObject();
		}
	}
	
	public void OnReleaseObject() {
		if (ReleaseObject != null) {
			ReleaseObject();
		}
	}
}
