using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// A one-shot GET or POST request: Send starts it once, FWebRequestRunner polls Update each frame,
/// and OnComplete runs when the request leaves Waiting.
/// </summary>
public class FWebRequest
{
	public enum RequestTypes
	{
		GET,
		POST
	}

	public enum Statuses
	{
		Unsent,
		Waiting,
		Success,
		Canceled,
		TimedOut,
		Error
	}

	/// <summary>
	/// The default amount of time to wait before a request times out, in milliseconds.
	/// </summary>
	public static long DefaultTimeoutMS = 10 * 1000;

	public FWebRequest( string baseUrl, params string[] keysAndValues )
	{
		BaseUrl = baseUrl;
		AddParameters( keysAndValues );
	}

	/// <summary>
	/// The URL to send the request to.
	/// </summary>
	public string BaseUrl
	{
		get; set;
	}

	/// <summary>
	/// The parameters of the request.
	/// </summary>
	protected Dictionary<string, string> mParameters = new Dictionary<string, string>();

	/// <summary>
	/// HTTP/HTTPS request type.
	/// </summary>
	protected RequestTypes mRequestType;
	public RequestTypes RequestType
	{
		get { return mRequestType; }
		set { mRequestType = value; }
	}

	/// <summary>
	/// A callback function to use when done. Will be called from call to Update.
	/// </summary>
	public Action<FWebRequest> OnComplete;

	/// <summary>
	/// The URL connection.
	/// </summary>
	protected WWW mWWW;

	/// <summary>
	/// The current status of the request.
	/// </summary>
	protected Statuses mStatus;




	/// <summary>
	/// Amount of time before the request times out, in milliseconds.
	/// </summary>
	protected long mTimeoutMS = DefaultTimeoutMS;
	public long TimeoutMS
	{
		get { return mTimeoutMS; }
		set { mTimeoutMS = value; }
	}
	
	/// <summary>
	/// A stopwatch to track how long the request has been active, for timeout purposes.
	/// </summary>
	protected Stopwatch mStopwatch = new Stopwatch();

	/// <summary>
	/// Time that has passed since the request has been active.
	/// </summary>
	public long ElapsedTimeMS
	{
		get { return mStopwatch.ElapsedMilliseconds; }
	}

	/// <summary>
	/// True if the request has timed out.
	/// </summary>
	public bool TimedOut
	{
		// The timeout is measured from Send, since the stopwatch starts there; an unsent request
		// never times out.
		get { return ElapsedTimeMS > TimeoutMS; }
	}

	public Statuses Status
	{
		get { return mStatus; }
	}

	public bool Success
	{
		get { return Status == Statuses.Success; }
	}



	public static FWebRequest Get( string baseUrl, params string[] keysAndValues )
	{
		return new FWebRequest( baseUrl, keysAndValues );
	}

	public static FWebRequest Post( string baseUrl, params string[] keysAndValues )
	{
		// Requests are GET unless built through Post or changed before Send.
		return new FWebRequest( baseUrl, keysAndValues )
		{
			RequestType = RequestTypes.POST
		};
	}


	public void AddParameter( string key, string val )
	{
		// A repeated key overwrites the earlier value.
		mParameters[ key ] = val;
	}



	public void AddParameters( params string[] keysAndValues )
	{
		if ( keysAndValues == null )
		{
			return;
		}

		// The array must hold alternating key, value entries, such as ("id","5","mode","x"); an
		// odd count throws before any parameter is added.
		if ( ( keysAndValues.Length % 2 ) != 0 )
		{
			throw new System.ArgumentException( "Must pass key/value pairs" );
		}

		for ( int i = 0; i < ( keysAndValues.Length-1 ); i += 2 )
		{
			mParameters[ keysAndValues[ i ] ] = keysAndValues[ i + 1 ];
		}
	}
	


	public void Send( Action<FWebRequest> onComplete )
	{
		OnComplete = onComplete;
		Send();
	}



	public void Send()
	{
		// A request is sent only once; any later call after it leaves Unsent does nothing.
		if ( Status != Statuses.Unsent ) return;

		mStatus = Statuses.Waiting;

		// With a GET request, the parameters are sent as part of the URL.
		if ( RequestType == RequestTypes.GET )
		{
			string fullUrl = BaseUrl;
			if(mParameters.Count > 0)
			{
				fullUrl += "?";
				mParameters.ForEach(
					(kvp, index, isLast) =>
					{
						// Keys and values are escaped separately so '&' or '=' inside them does
						// not break the query string.
						fullUrl += WWW.EscapeURL( kvp.Key ) + "=" + WWW.EscapeURL( kvp.Value );
						// No separator goes after the last pair, so {a:1, b:2} becomes "?a=1&b=2".
						if ( !isLast ) fullUrl += "&";
					}
				);
			}
			mWWW = new WWW( fullUrl );
		}
		//With a POST request, the parameters are sent as an external form.
		else
		{
			var form = new WWWForm();
			foreach ( var kvp in mParameters )
			{
				form.AddField( kvp.Key,kvp.Value );
			}
			
			mWWW = new WWW( BaseUrl, form );
		}

		// The stopwatch starts after the WWW object is created, so the timeout counts time after
		// the request begins.
		mStopwatch.Start();

		// Polling begins here; without the runner, Update is never called and OnComplete never
		// fires.
		FWebRequestRunner.AddRequest( this );
	}

	/// <summary>
	/// To be called on request completion; will update status and call callback.
	/// </summary>
	/// <returns></returns>
	public bool Update()
	{
		// All cases where we're done with the request.
		if ( !string.IsNullOrEmpty(mWWW.error) )
		{
			mStatus = Statuses.Error;
		}
		else if ( mWWW.isDone ) 
		{
			mStatus = Statuses.Success;
		}
		else if ( TimedOut )
		{
			mStatus = Statuses.TimedOut;
		}

		// Done with our request, so make the callback and stop the loop.
		if ( Status != Statuses.Waiting )
		{
			// If someone's listening, call their callback.
			if ( OnComplete != null )
			{
				OnComplete( this );
			}

			// Returning false stops the runner's coroutine, so the callback runs once.
			return false;
		}

		return true;
	}

	public void Cancel()
	{
		// Only a request that is waiting can be canceled; the callback still runs on the next
		// Update, with status Canceled.
		if ( Status != Statuses.Waiting ) return;

		mStatus = Statuses.Canceled;
	}
	
	/// <summary>
	/// The string that we get back from the web server.
	/// </summary>
	public string ResponseString
	{
		get
		{
			if ( mWWW == null ) return null;
			// Text is returned only after Success or Error; while waiting, or after a timeout or
			// cancel, the result is null.
			if ( Status != Statuses.Success && Status != Statuses.Error ) return null;

			return mWWW.text;
		}
	}

	public string ErrorString
	{
		get
		{
			// A timeout is reported before mWWW is checked, because WWW has no error of its own
			// for this case.
			if ( Status == Statuses.TimedOut )
			{
				return "Request timed out.";
			}
			else if ( mWWW == null )
			{
				return "Null request state";
			}
			else
			{
				return mWWW.error;
			}
		}
	}
}
