using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;



public class FBootstrap : MonoBehaviour 
{

	//---------------------------------------------------------------------------
	// PROPERTIES
	//---------------------------------------------------------------------------

	public enum StartModes
	{
		None,
		Game
	}

	//---------------------------------------------------------------------------
	// VARIABLES
	//---------------------------------------------------------------------------
	public Canvas LoadingCanvas; // Loading Canvas

	// Text displaying a percentage from 0 to 100 for how far gone the init is.
	public Text PercentInitializedText;
	public Text GameTipText;

	/// <summary>
	/// A tip stays up at least 10 seconds; MinValue makes the first tip appear at once.
	/// </summary>
	protected TimeSpan GameTipMinTimeSpan = new TimeSpan(0, 0, 10);
	protected DateTime GameTipChangeTime = DateTime.MinValue;

	// Loading Progress - panel holding text telling the user the asset download has failed
	public GameObject ErrorPanel;
	public Button ErrorButton; // button to retry the download
	public Text ErrorText;


	// BUG Button ---------------------
	public Button BugButton;

	// Background ---------------------
	public RawImage BackgroundDisplay;
	public Texture[] LoadingBackgrounds;
	/// <summary>
	/// Percent thresholds matched by index to LoadingBackgrounds; entry i shows once progress
	/// reaches step i.
	/// </summary>
	public int[] LoadingBackgroundSteps;
	protected int mCurrentLoadingBackground;

	// Scripts to bootstrap
	public List<GameObject> PreloadPrefabs = new List<GameObject> ();
	
	protected bool mBootstrapDone = false;

	// Build Mismatch Panel
	public GameObject BuildMismatchPanel;
	public Text BuildMismatchTitle;
	public Text BuildMismatchBody;
	public Text VersionText;

	// Downloading indicator
	public Image DownloadingIcon;
	public RawImage DownloadingSpinner;

	public StartModes StartMode;

	void Awake() {
		// Enable loading canvas now that we have it (so we don't show load screen for
		// other bootstraps).
		if (LoadingCanvas != null && FApp.NeedsBootstrap) {
			// The loading canvas is only shown when a bootstrap will run, so other bootstraps
			// don't flash the load screen.
			if (LoadingCanvas.gameObject != null) {
				LoadingCanvas.gameObject.SetActive(true);
			}
			LoadingCanvas.enabled = true;
		}

		// Setup the percent initialized text.
		if (PercentInitializedText != null) {
			PercentInitializedText.text = string.Empty;
			PercentInitializedText.enabled = true;
			PercentInitializedText.gameObject.SetActive(true);
		}

		if (GameTipText != null) {
			GameTipText.text = string.Empty;
			GameTipText.enabled = true;
		}

		if (ErrorPanel != null) {
			ErrorPanel.SetActive(false);
		}

		if (ErrorButton != null) {
			ErrorButton.onClick.AddListener(() => { 
				FAssetBundleManager.RetryDownload();
			});
		}

		if (DownloadingIcon != null) {
			DownloadingIcon.gameObject.SetActive(false);
		}

		if (DownloadingSpinner != null) {
			DownloadingSpinner.gameObject.SetActive(false);
		}

		if (BugButton != null) {
			BugButton.gameObject.SetActive(false);
			BugButton.onClick.AddListener(()=> {
				FPluginRelay.ReportBug("Pregame","Pregame asset bundle report");
				BugButton.gameObject.SetActive(false);
			});
		}


		// -1 means no stepped background has been shown yet, so step 0 is the next one checked.
		mCurrentLoadingBackground = -1;

		// Setup screen update to hide/show mentioned UIs.
		StartCoroutine(UpdateLoadingScreen());
	}

	protected IEnumerator UpdateLoadingScreen() {
		float previousInitPercentage = -1f;
		// Runs once per frame until init finishes or the bootstrap coroutine marks itself done.
		while (!FApp.InitComplete && !mBootstrapDone) {
			// Get current percentage and check that it has changed, odds are that it has
			// every frame in the early steps of the bootstrap.
			float currentInitPercentage = FApp.InitPercentage;
			if (previousInitPercentage != currentInitPercentage) {
				previousInitPercentage = currentInitPercentage;

				// Update percentage text
				if (PercentInitializedText != null) {
					string displayText = string.Format("{0}%", Mathf.FloorToInt(currentInitPercentage));
					PercentInitializedText.text = displayText;
				}

				// Advance the background once the percentage reaches its step
				if (currentInitPercentage >= 1) {
					TrySetBackground(Mathf.FloorToInt(currentInitPercentage));
				}
			}
	            
			// Change the game tip?
			if (GameTipText != null) {
				if (DateTime.UtcNow > GameTipChangeTime) {
					FTip tip = FTipManager.GetRandomTip();
					if (tip != null) {
						GameTipText.text = tip.Details;
						// The tip timer is only reset when a tip was returned, so an empty tip
						// list is retried every frame.
						GameTipChangeTime = DateTime.UtcNow + GameTipMinTimeSpan;
					}
				}
			}

			// Set Downloading icon/spinner
			if (DownloadingIcon != null && DownloadingSpinner != null) {
				if (FAssetBundleManager.IsDownloading) {
					DownloadingIcon.gameObject.SetActive(true);
					DownloadingSpinner.gameObject.SetActive(true);

					// The spinner turns 240 degrees per second clockwise, wrapped to one turn.
					DownloadingSpinner.transform.localEulerAngles = new Vector3(0, 0, -(Time.timeSinceLevelLoad * 240f) % 360f);
					// These toggle PercentInitializedText without a null check, so it must be
					// assigned whenever both download visuals are.
					PercentInitializedText.gameObject.SetActive(false);
					TrySetDownloadingBackground();
				} else {
					DownloadingIcon.gameObject.SetActive(false);
					DownloadingSpinner.gameObject.SetActive(false);
					PercentInitializedText.gameObject.SetActive(true);
				}
			}

			// Toggle error panel based on download error state.
			if (ErrorPanel != null) {
				// ErrorText and ErrorButton are used unchecked here, so they are needed whenever
				// ErrorPanel is set.
				if (FAssetBundleManager.State == FAssetBundleManager.States.Error) {
					ErrorPanel.SetActive(true);
					ErrorText.text = FLoc.GetString("Downloading.Error");
					ErrorButton.GetComponentInChildren<Text>().text = FLoc.GetString("Downloading.Retry");
				} else {
					ErrorPanel.SetActive(false);
				}
			}

			// Check for build mismatch panel
			bool showVersion = false;
			// Priority order: waiting for the Steam client, then router rejection, then the
			// unsupported Steam plus embedded config. Only the rejection shows the version.
			if (BuildMismatchPanel != null) {

				// Check if we're waiting for the steam client
				if (FApp.SteamManager != null && FApp.SteamManager.WaitingForClient) {
					BuildMismatchPanel.SetActive(true);
					BuildMismatchTitle.text = FLoc.GetString("NoSteamClient.Title");
					BuildMismatchBody.text = FLoc.GetString("NoSteamClient.Body");
				}

				// Check if build mismatch
				else if (FApp.RouterManager != null && FApp.RouterManager.CurrentState == RoutingState.Rejected) {
					BuildMismatchPanel.SetActive(true);
					showVersion = true;
					BuildMismatchTitle.text = FLoc.GetString("Router.Upgrade.Hard.Title");
					BuildMismatchBody.text = FLoc.GetString("Router.Upgrade.Hard.Body");
				}

				// Check Unsupported Configurations
				else if (FConfig.UseSteam && FConfig.MetaServerMode == MetaManagerMode.Offline) {
					BuildMismatchPanel.SetActive(true);
					BuildMismatchTitle.text = "Unsupported Config";
					BuildMismatchBody.text = "Steam cannot be used while running in Embeded Mode";
				}

				// Otherwise, disable the panel
				else {
					BuildMismatchPanel.SetActive(false);
				}
				
				
			}

			// Version Text
			if (VersionText != null && showVersion) {
				VersionText.enabled = true;
				VersionText.text = FVersionInfo.GetVersionString();
			} else if (VersionText != null) {
				VersionText.enabled = false;
			}

			yield return null;
		}
	}

	protected void TrySetBackground(int percent) {
		if (BackgroundDisplay == null) { return; }
		if (LoadingBackgrounds == null || LoadingBackgrounds.Length == 0) { return; }
		// The stepped background only moves forward and stops at the end of the shorter of the two
		// arrays.
		if (mCurrentLoadingBackground >= LoadingBackgrounds.Length-1) { return; } // out of backgrounds to load
		if (mCurrentLoadingBackground >= LoadingBackgroundSteps.Length-1) { return; } // out of background steps
		if (percent < LoadingBackgroundSteps[mCurrentLoadingBackground+1]) { return; } // percentage not met yet

		mCurrentLoadingBackground++;

		BackgroundDisplay.texture = LoadingBackgrounds[mCurrentLoadingBackground];
	}

	protected void TrySetDownloadingBackground() {
		if (BackgroundDisplay == null) { return; }
		if (LoadingBackgrounds == null || LoadingBackgrounds.Length == 0) { return; }

		Texture target = LoadingBackgrounds[LoadingBackgrounds.Length-1];
		if (BackgroundDisplay.texture == target) { return; } // Currently displaying it

		// While downloading the last background is forced and the step index is reset, so steps
		// replay from the start after the download.
		mCurrentLoadingBackground = -1;
		BackgroundDisplay.texture = target;
	}


	void Start() {
		// If bootstrap needed, go through init process (which happens in
		// coroutine).  When done, destroy this bootstrap game object.
		if (FApp.NeedsBootstrap) {
			// Cleared before the coroutine starts so another bootstrap instance in the same
			// session skips init and destroys itself.
			FApp.NeedsBootstrap = false;
			StartCoroutine(Bootstrap());
		}
		// Otherwise, not doing bootstrap, just destroy this game object right away
		// (it will be recreated if we start back over from scratch).
		else {
			GameObject.DestroyObject(this.gameObject);
		}
	}

	IEnumerator Bootstrap() {
		mBootstrapDone = false;

		// Init
		yield return StartCoroutine(FApp.Init());
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSAppInitDone");

		// Wait for HUD initialized
		while (FApp.HUD == null || !FApp.HUD.Initialized) {
			yield return null;
		}
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSHudInitialized");

		yield return new WaitForSeconds(2);

		bool goToBlade = true;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSPrePushBlade");
		if (goToBlade) {
			// The blade page is pushed and given a frame before BootstrapComplete is called.
			FApp.HUD.PushPageToBottom(FApp.HUD.PageBlade, false);
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSPostPushBlade");
			yield return null;
		}


		FApp.BootstrapComplete();
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSFAppBSComplete");

		// Set before the destroy so the loading screen loop stops.
		mBootstrapDone = true;

		// Just delete myself
		GameObject.DestroyObject(this.gameObject);
		FUtil.UnloadUnusedAssets();
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSUnloadedUnusedAssets");


		// Register for local notifications if it's the first startup
		if (FApp.PlayerData != null && FApp.PlayerData.NextLocalNotifCheck != DateTime.MaxValue) {
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSPreRegisterForNotifs");
			FApp.PlayerData.AllowLocalNotif = true;
			FApp.PlayerData.NextLocalNotifCheck = DateTime.MaxValue;
			FApp.PlayerData.Save();
			FLocalNotifications.RegisterForNotifications(true);
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BSPostRegisterForNotifs");
		}
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "BS100PctComplete");
	}

	void Done() {
		// Delayed execute by 2 seconds to close the load page.
		FGameUtil.DelayExecute(2, CloseLoad);
	}

	void CloseLoad()
	{
		FApp.HUD.RemovePage(FApp.HUD.PageLoad);
	}
}
