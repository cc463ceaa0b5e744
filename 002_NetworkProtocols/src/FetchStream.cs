/*
 * Sends one GET request at startup, then checks it at the end of every frame; the loop ends only
 * when the request reports an exception, which is logged before the finish message.
 */
using System.Collections.Generic;
using UnityEngine;

public class FetchStream : MonoBehaviour 
{
	private string url = "http://stream-test.example:1337/";

	System.Collections.IEnumerator Start () 
	{
		HTTP.Request r = new HTTP.Request ("GET", url);

		r.Send();

		while (true) 
		{
			if (r.exception != null) {
				Debug.Log (r.exception.ToString());
				break;
			}

			yield return new WaitForEndOfFrame();
		}

		Debug.Log ("Stream has finished");
	}
}
