using UnityEngine;
using SimpleJSON;
using JsonWriter = SimpleJSON.JSONObject;
using TangoMetaShared;

/// <summary>
/// Only empty Unity lifecycle hooks; attaching this component has no runtime effect.
/// </summary>
public class RequestShop : MonoBehaviour
{
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
