/*
 * Decides whether a rewarded video can be shown for a placement and starts it. It also provides a
 * full-screen black modal page that serves as a backdrop. LaunchIronSourceVideo first asks the
 * Android activity whether external storage may be written. If so, it goes straight to
 * LaunchIronSourceVideoInternal; otherwise it stores the placement on FPluginRelay and asks the
 * activity to request the permission. LaunchIronSourceVideoInternal re-runs
 * GetIronSourceVideoStatus and calls the ad agent only when the status is Available.
 */
using TangoMeta;
using UnityEngine;

public class FPageIronSourceVideoBackground : FUIPage
{
	protected FSlicedSprite mBackground;
	protected FUICollider mCollider;

	#region Init

	public FPageIronSourceVideoBackground(string name) : base(name)
	{
		this.Modal = true;
		this.PlacementName = null;

		this.mBackground = new FSlicedSprite(this.Name + ".Background", "BlackSquare.png");
		this.mBackground.SetParent(this);

		this.mCollider = new FUICollider(this.Name + ".Collider", false);
		this.mCollider.SetParent(mBackground);
	}

	protected string PlacementName { get; set; }

	#endregion
	
	#region IronSource

	public static bool HasPermission_WriteExternalStorage()
	{
		// Any exception from the Java bridge yields false, such as when the Unity player class
		// cannot be found. A false result sends LaunchIronSourceVideo down the request path.
		bool bResult = true;
		try
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject joCurrentActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			bResult = joCurrentActivity.Call<bool>("HasPermission_WriteExternalStorage",joCurrentActivity);
		}
		catch
		{
			bResult = false;
		}
		return bResult;
	}

	public static void RequestPermission_WriteExternalStorage()
	{
		try
		{
			AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject joCurrentActivity = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			// The name of LaunchIronSourceVideoInternal is passed along with the request.
			// Exceptions are swallowed, so the caller gets no sign of failure.
			joCurrentActivity.Call("RequestPermission_WriteExternalStorage", joCurrentActivity, "LaunchIronSourceVideoInternal");
		}
		catch
		{
		}
	}

	/// <summary>
	/// Checks run in a fixed order, and the first one that fails decides the result. The order is:
	/// missing placement or data, locked feature, pregame, unclaimed reward, no video from the
	/// network, daily limit, cooldown, and finally the backdrop page already being on stage.
	/// </summary>
	public static IronSourceVideoStatus GetIronSourceVideoStatus(string placementName)
	{
		if (string.IsNullOrEmpty(placementName)) return IronSourceVideoStatus.NotAvailable_Error;

		FPlayerMeta pdm = FApp.PlayerMeta;
		if (pdm == null) return IronSourceVideoStatus.NotAvailable_Error;

		FPlayerData pd = FApp.PlayerData;
		if (pd == null) return IronSourceVideoStatus.NotAvailable_Error;

		FRewardVideoVariables rewardVars = TangoMeta.FMeta.GameVariables.GetRewardVideoVariablesForPlacement(placementName);
		if (rewardVars == null) return IronSourceVideoStatus.NotAvailable_Error;

		if (!pdm.IsPlayerFeatureUnlocked(TangoMeta.PlayerFeatures.IronSource))
		{
			return IronSourceVideoStatus.NotAvailable_FeatureLocked;
		}

		FServerGameManager sgm = FApp.ServerGameManager;
		if (sgm != null && sgm.IsPreGame)
		{
			return IronSourceVideoStatus.NotAvailable_InPreGame;
		}

		if (pd.HasRewardVideoToClaim())
		{
			return IronSourceVideoStatus.NotAvailable_HasVideoToClaim;
		}

		if(FApp.IronSourceRewardedVideoAvailable == false || IronSource.Agent.isRewardedVideoAvailable() == false)
		{
			return IronSourceVideoStatus.NotAvailable_NetworkUnavailable;
		}

		FRewardVideoPlacementData rvpd = pdm.GetRewardVideoPlacementData(placementName);

		// The daily limit applies only while the last reward falls on today's UTC date or later.
		// Example: with MaxDailyRewards 3, a count of 3 and the last reward yesterday, this check
		// passes and the cooldown check decides.
		if(rvpd != null && rvpd.LastDayRewardCount >= rewardVars.MaxDailyRewards)
		{
			if( FApp.UtcNow.Date <= rvpd.LastRewardTime.Date )
			{
				return IronSourceVideoStatus.NotAvailable_DailyLimitReached;
			}
		}

		if (rvpd != null && FApp.UtcNow < rvpd.CooldownExpiration)
		{
			return IronSourceVideoStatus.NotAvailable_InCooldown;
		}

		if(FApp.HUD.PageIronSourceVideoBackground.OnStage)
		{
			return IronSourceVideoStatus.NotAvailable_AlreadyOnStage;
		}

		return IronSourceVideoStatus.Available;
	}

	public static void LaunchIronSourceVideo(string placementName)
	{
		// Check permission first

		bool hasPermission = HasPermission_WriteExternalStorage();

		if(hasPermission == true)
		{
			LaunchIronSourceVideoInternal(placementName);
		}
		else
		{
			// The placement is kept on FPluginRelay because this path does not launch the video
			// itself.
			FPluginRelay.RewardVideoPlacementName = placementName;
			RequestPermission_WriteExternalStorage();
		}
	}

	public static void LaunchIronSourceVideoInternal(string placementName)
	{
		IronSourceVideoStatus status = GetIronSourceVideoStatus(placementName);

		if (status != IronSourceVideoStatus.Available) return;

		IronSource.Agent.showRewardedVideo(placementName);
	}

	#endregion

	#region Virtual Implementations

	public override void LayoutPage()
	{
		base.LayoutPage();

		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0, 0);
	}
	#endregion

	#region Events

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		// Cleared on removal so the next showing does not keep an old placement.
		this.PlacementName = null;
	}

	#endregion
}
