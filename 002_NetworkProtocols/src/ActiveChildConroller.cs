/*
 * Keeps a count of active children, showing this object when one activates and hiding it once the
 * count falls to zero.
 */
using UnityEngine;

public class ActiveChildConroller : MonoBehaviour {

	int count = 0;
	bool isActive = true;
	public void ActivateOne(){
		count++;
		if (!isActive) {
			GetComponent<UnityEngine.UI.LayoutElement>().gameObject.SetActive(true);
			isActive = true;
		}
	}
	public void DeactivateOne(){
		count--;
		if (count <= 0 && isActive) {
			GetComponent<UnityEngine.UI.LayoutElement>().gameObject.SetActive(false);
			isActive = false;
		}
	}
}
