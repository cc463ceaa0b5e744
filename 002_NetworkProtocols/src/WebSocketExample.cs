using System.Collections.Generic;
using UnityEngine;
 
public class WebSocketExample : MonoBehaviour 
{
	System.Collections.IEnumerator Start () 
	{
		// Yields one frame before the socket is created.
		yield return null;

		HTTP.WebSocket ws = new HTTP.WebSocket();
			
		// Make sure to call the dispatcher. It allows every threaded event to
		// be rewired and executed in the primary (main) thread.
		
		StartCoroutine(ws.Dispatcher());
		
		Debug.Log (ws);

		ws.Connect("http://websocket-test.example:8080/");

		ws.OnTextMessageRecv += delegate(string e) {
			Debug.Log ("Reply came from server -> " + e);
		};

		// Let us send a few messages to the server.

		ws.Send("Hello");
		ws.Send("Hello again!");
		ws.Send("Goodbye");
	}
}
