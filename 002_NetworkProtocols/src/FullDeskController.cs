/*
 * Opening moves this object under its parent Canvas and shows it. Closing returns it to the
 * assigned parent, zeroes its anchored position and hides it.
 */
using UnityEngine;

public class FullDeskController : MonoBehaviour {

	public Transform  parent;
	bool isFirstTime = true;


	public bool getIsFirstTime()
	{
		return isFirstTime;
	}

	// Use this for initialization
	void Start () {

	
	}
	
	public void Open(bool b)
	{
		if(b){
			gameObject.transform.SetParent(GetComponentInParent<Canvas>().transform);
		}else
		{
			gameObject.transform.SetParent(parent);
			GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
		}

		gameObject.SetActive(b);

	}



}
