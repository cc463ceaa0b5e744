using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The one object that plugins and the engine send app-wide messages to (init complete, app quit),
/// which also runs coroutines for code that has no MonoBehaviour of its own and files bug reports.
/// </summary>
public class FPluginRelay : MonoBehaviour
{
	public static FPluginRelay Instance { get; private set; }

	public static bool IsAppShuttingDown { get; private set; }
	public static bool IsTakingScreenshot { get; set; }
	public static bool ScreenshotShowUI { get; set; }
	public static string RewardVideoPlacementName { get; set; }

	public bool IsAppInitComplete { get; private set; }

	public static void Init() {
		if (Instance != null) {
			return;
		}
		GameObject relayObject = new GameObject("FPluginRelay");
		DontDestroyOnLoad(relayObject);
		Instance = relayObject.AddComponent<FPluginRelay>();
	}

	public void AppInitComplete() {
		IsAppInitComplete = true;
	}

	void OnApplicationQuit() {
		IsAppShuttingDown = true;
	}

	/// <summary>
	/// Opens the bug report page, which asks for a name and details and comes back to
	/// ReportBug(name, details).
	/// </summary>
	public static void ReportBug() {
		if (FApp.HUD == null || FApp.HUD.PageBugReport == null) {
			return;
		}
		FApp.HUD.PushPage(FApp.HUD.PageBugReport, true, true);
	}

	/// <summary>
	/// Sends a bug report with the default bug report files attached.
	/// </summary>
	public static void ReportBug(string name, string details) {
		string title = string.Format("Tango Bug Report -- version: {0} / {1} ({2})", FVersionInfo.GetVersionString(), FVersionInfo.Branch, DateTime.Now.ToString());
		string body = "From: " + name + " (" + (FApp.PlayerData != null ? FApp.PlayerData.EmailAddress : "<unknown>") + ")";
		body += "\n\nComments:\n\n" + details + "\n\nPlatform: " + Application.platform + "\n";

		List<string> files = new List<string>();
		FApp.AddDefaultBugReportFiles(files);

		if (FEmail.CanShowComposer()) {
			FEmail.ShowComposerWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, title, body, null, 0.9f, files.ToArray(), null, null, true);
		} else {
			FEmail.APISendWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, title, body, null, 0.9f, files.ToArray(), null, null, true);
		}
	}
}
