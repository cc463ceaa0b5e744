/*
 * Fires count GET requests back to back, then polls them once a second until every one reports
 * done, and finally logs each response body or exception.
 */
using System.Collections.Generic;
using UnityEngine;

// This script tests keep-alive support by sending a number of requests in immediate succession.

public class KeepAlive : MonoBehaviour 
{
	private string url = "http://keepalive-test.example:1337/";

	public int count = 30;

	System.Collections.IEnumerator Start () 
	{
		List<HTTP.Request> requests = new List<HTTP.Request>();

		while (count > 0)
		{
			count--;

			var r = new HTTP.Request ("GET", url);

			r.Send();

			requests.Add(r);
		}

		while (true) 
		{
			// Reset each pass and ANDed with every isDone below, so one unfinished request keeps
			// the loop polling; with no requests it ends after one wait.
			bool done = true;

			foreach (HTTP.Request r in requests)
			{
				if (r.exception != null) {
					Debug.Log (r.exception.ToString());
				}

				done &= r.isDone;
			}

			yield return new WaitForSeconds(1.0f);

			if (done == true) break;
		}

		foreach (HTTP.Request r in requests)
		{
			if (r.exception != null) {
				Debug.Log (r.exception.ToString());
			} else {
				Debug.Log (r.response.Text);
			}
		}

		Debug.Log ("Finished.");
	}
}
