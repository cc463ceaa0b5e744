/*
 * Sends a WWWForm holding a text field and a four-byte binary field through HTTP.Request, then
 * checks the request each frame until it reports an exception, which is logged.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class WWWFormTest : MonoBehaviour 
{
	private string url = "http://www.form-test.example/";

	System.Collections.IEnumerator Start () 
	{
		WWWForm w = new WWWForm();

		w.AddField("hello", "world");

		w.AddBinaryData("file", new byte[] { 65, 65, 65, 65 });

		HTTP.Request r = new HTTP.Request (url, w);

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
