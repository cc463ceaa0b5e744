// Stand-in for the Facebook SDK for Unity (Facebook.Unity): this machine has no Facebook app, so nobody is ever signed in.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public class AccessToken
	{
		public string UserId { get; private set; }
	}

	public static class FB
	{
		private const string cNotSignedIn = "Not signed in to Facebook";

		private class Result : ILoginResult, IAppRequestResult
		{
			public string Error { get { return cNotSignedIn; } }
			public bool Cancelled { get { return false; } }
			public AccessToken AccessToken { get { return null; } }
			public string RequestID { get { return null; } }
			public IEnumerable<string> To { get { return new string[0]; } }
		}

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		/// <summary>
		/// Calls back at once with an error result and a null AccessToken; the SDK instead shows a
		/// login dialog and reports what the user chose.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (callback != null)
				callback(new Result());
		}

		public static void AppRequest(string message, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			if (callback != null)
				callback(new Result());
		}

		public static void LogOut()
		{
		}
	}
}
