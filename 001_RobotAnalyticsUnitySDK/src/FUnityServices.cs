using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Runs work on the engine's main thread for other threads, and waits on web requests there.
/// Init puts its runner object in place; queued work runs on the runner's next Update.
/// </summary>
public class FUnityServices : MonoBehaviour
{
	static FUnityServices sInstance;
	static readonly Queue<Action> sMainThreadQueue = new Queue<Action>();

	public static void Init()
	{
		if (sInstance == null)
		{
			GameObject go = new GameObject("UnityServices");
			sInstance = go.AddComponent<FUnityServices>();
			DontDestroyOnLoad(go);
		}
	}

	/// <summary>
	/// Safe from any thread; the action runs on the main thread in a later frame.
	/// </summary>
	public static void ExecuteOnMainThread(Action action)
	{
		lock (sMainThreadQueue)
		{
			sMainThreadQueue.Enqueue(action);
		}
	}

	/// <summary>
	/// Sends the request and calls back on the main thread once it has finished.
	/// </summary>
	public static void WaitForUnityWebRequest(UnityWebRequest request, Action<UnityWebRequest> callback)
	{
		Init();
		sInstance.StartCoroutine(WaitForRequest(request, callback));
	}

	static IEnumerator WaitForRequest(UnityWebRequest request, Action<UnityWebRequest> callback)
	{
		yield return request.SendWebRequest();
		callback(request);
	}

	protected void Update()
	{
		while (true)
		{
			Action action;
			lock (sMainThreadQueue)
			{
				if (sMainThreadQueue.Count == 0)
				{
					break;
				}
				action = sMainThreadQueue.Dequeue();
			}
			action();
		}
	}
}
