using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Game-wide helpers: coroutines and delayed calls for code without a MonoBehaviour of its own
/// (run on one host object kept across scenes), time intervals as short localized text, and log
/// uploads.
/// </summary>
public static class FGameUtil
{
	public class Host : MonoBehaviour
	{
	}

	static Host sHost;

	static Host CoroutineHost {
		get {
			if (sHost == null) {
				GameObject hostObject = new GameObject("FGameUtil");
				UnityEngine.Object.DontDestroyOnLoad(hostObject);
				sHost = hostObject.AddComponent<Host>();
			}
			return sHost;
		}
	}

	public static Coroutine StartCoroutine(IEnumerator routine) {
		return CoroutineHost.StartCoroutine(routine);
	}

	public static void StopCoroutine(Coroutine routine) {
		if (routine != null && sHost != null) {
			sHost.StopCoroutine(routine);
		}
	}

	public static void DelayExecute(float seconds, Action action) {
		StartCoroutine(DelayExecuteRoutine(seconds, action));
	}

	public static void ExecuteNextFrame(Action action) {
		StartCoroutine(ExecuteNextFrameRoutine(action));
	}

	public static void ExecuteAtEndOfFrame(Action action) {
		StartCoroutine(ExecuteAtEndOfFrameRoutine(action));
	}

	static IEnumerator DelayExecuteRoutine(float seconds, Action action) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	static IEnumerator ExecuteNextFrameRoutine(Action action) {
		yield return null;
		action();
	}

	static IEnumerator ExecuteAtEndOfFrameRoutine(Action action) {
		yield return new WaitForEndOfFrame();
		action();
	}

	/// <summary>
	/// Writes an interval such as "2d 05h" from its largest unit down: at most maxUnits units and at
	/// least minUnits, each padded to its digit count. longNames uses whole unit names.
	/// </summary>
	public static string LocalizedTimeIntervalToShortString(float seconds, int maxUnits = 2, bool longNames = false, int dayDigits = 1, int hourDigits = 1, int minuteDigits = 1, int secondDigits = 1, int minUnits = 1) {
		long total = (long)Math.Max(0.0, Math.Ceiling(seconds));
		long[] values = { total / 86400, (total / 3600) % 24, (total / 60) % 60, total % 60 };
		int[] digits = { dayDigits, hourDigits, minuteDigits, secondDigits };
		string[] keys = { "Days", "Hours", "Minutes", "Seconds" };

		int first = 0;
		while (first < values.Length - 1 && values[first] == 0) {
			first++;
		}
		int count = Math.Min(Math.Max(maxUnits, minUnits), values.Length - first);

		List<string> parts = new List<string>();
		for (int i = first; i < first + count; i++) {
			string number = values[i].ToString().PadLeft(Math.Max(1, digits[i]), '0');
			parts.Add(FLoc.Format((longNames ? "TimeInterval." : "TimeInterval.Short.") + keys[i], number));
		}
		return string.Join(" ", parts.ToArray());
	}

	/// <summary>
	/// PUTs the data to the S3 bucket at key and calls onSuccess or onFailure with the finished request.
	/// </summary>
	public static void UploadToS3(string accessKey, string secretKey, string bucket, string region, string key, byte[] data, Action<UnityWebRequest> onSuccess, Action<UnityWebRequest> onFailure) {
		StartCoroutine(UploadToS3Routine(string.Format("https://{0}.s3.{1}.amazonaws.com/{2}", bucket, region, key), data, onSuccess, onFailure));
	}

	static IEnumerator UploadToS3Routine(string url, byte[] data, Action<UnityWebRequest> onSuccess, Action<UnityWebRequest> onFailure) {
		UnityWebRequest request = UnityWebRequest.Put(url, data);
		yield return request.SendWebRequest();
		if (string.IsNullOrEmpty(request.error)) {
			if (onSuccess != null) {
				onSuccess(request);
			}
		} else if (onFailure != null) {
			onFailure(request);
		}
	}
}
