/*
 * Sets the text to one of two glyphs based on the toggle's isOn state, at Start and on every
 * toggle change.
 */
using UnityEngine;
using UnityEngine.UI;

public class FavoriteController : MonoBehaviour {
	public Toggle toggle;
	public Text text;
	void Start () {

		ChangeValue(false);

		toggle.onValueChanged.AddListener( delegate(bool b) {
			ChangeValue(b);
		});

	}
	
	void Update () {
	
	}

	public void ChangeValue(bool b){

		if(toggle.isOn ){
			text.text = "\uE01E";
		}else{
			text.text = "\uE01D";
		}


	}
}
