// Stand-in for the IronSource ads SDK: no ad network here, so no rewarded video is ever available or paid out.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class IronSourceAdUnits
{
	public const string REWARDED_VIDEO = "rewardedvideo";
}

public class IronSource
{
	static IronSource sAgent;
	public static IronSource Agent {
		get {
			if (sAgent == null) {
				sAgent = new IronSource();
			}
			return sAgent;
		}
	}

	public string AppKey { get; private set; }
	public string UserId { get; private set; }
	public string DynamicUserId { get; private set; }
	public bool TrackNetworkState { get; private set; }
	public List<string> AdUnits = new List<string>();

	public void init(string appKey, string[] adUnits)
	{
		AppKey = appKey;
		AdUnits.Clear();
		if (adUnits != null) {
			AdUnits.AddRange(adUnits);
		}
		// Reports rewarded video as unavailable at once, during init, while the SDK reports
		// availability later, as ads load.
		IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(false);
	}

	public void setUserId(string userId) { UserId = userId; }
	public void setDynamicUserId(string dynamicUserId) { DynamicUserId = dynamicUserId; }
	public void shouldTrackNetworkState(bool track) { TrackNetworkState = track; }

	/// <summary>
	/// A fixed false, while the SDK answers from the ads it has loaded.
	/// </summary>
	public bool isRewardedVideoAvailable() { return false; }

	public void showRewardedVideo(string placementName)
	{
		// The placement name is ignored, and the failure event fires before this returns.
		IronSourceEvents.RaiseRewardedVideoAdShowFailed(new IronSourceError(509, "No ads to show"));
	}
}

public class IronSourcePlacement
{
	string mPlacementName;
	string mRewardName;
	int mRewardAmount;

	public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
	{
		mPlacementName = placementName;
		mRewardName = rewardName;
		mRewardAmount = rewardAmount;
	}

	public string getPlacementName() { return mPlacementName; }
	public string getRewardName() { return mRewardName; }
	public int getRewardAmount() { return mRewardAmount; }
}

public class IronSourceError
{
	int mCode;
	string mDescription;

	public IronSourceError(int errorCode, string errorDescription)
	{
		mCode = errorCode;
		mDescription = errorDescription;
	}

	public int getCode() { return mCode; }
	public int getErrorCode() { return mCode; }
	public string getDescription() { return mDescription; }
}

public class IronSourceEvents : MonoBehaviour
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

	internal static void RaiseRewardedVideoAvailabilityChanged(bool available)
	{
		if (onRewardedVideoAvailabilityChangedEvent != null) {
			onRewardedVideoAvailabilityChangedEvent(available);
		}
	}

	internal static void RaiseRewardedVideoAdShowFailed(IronSourceError error)
	{
		if (onRewardedVideoAdShowFailedEvent != null) {
			onRewardedVideoAdShowFailedEvent(error);
		}
	}
}
