using UnityEngine;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;


public class FWebRequestRunner : MonoBehaviour
{
	#region Singleton

	/// <summary>
	/// Singleton instance.
	/// </summary>
	protected static FWebRequestRunner mInstance;

	/// <summary>
	/// Provides global access to the FWebRequestRunner instance.
	/// </summary>
	public static FWebRequestRunner Instance
	{
		get
		{
			// The first access creates a persistent GameObject that hosts the polling coroutines
			// across scene loads.
			if ( mInstance == null )
			{
				GameObject go = new GameObject( "WebRequestRunner" );
				mInstance = go.AddComponent<FWebRequestRunner>();
				DontDestroyOnLoad( go );
			}

			return mInstance;
		}
	}
	#endregion // Singleton



	public static void AddRequest( FWebRequest request )
	{
		// Each request gets its own coroutine on the shared instance.
		Instance.StartCoroutine( WaitForRequest( request ) );
	}



	protected static IEnumerator WaitForRequest( FWebRequest request )
	{
		// Keep waiting until we're done. Clever, right?
		while ( request.Update() )
		{
			yield return null;
		}
	}
}
