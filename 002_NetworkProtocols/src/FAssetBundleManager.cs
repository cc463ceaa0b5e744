using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One asset bundle of the manifest, with the assets and scenes it holds.
/// </summary>
public class FAssetBundleEntry
{
	public string Name { get; set; }
	public int Phase { get; set; }
	public List<string> AssetPaths = new List<string>();
	public List<string> SceneNames = new List<string>();

	/// <summary>
	/// The loaded bundle; null until it is loaded.
	/// </summary>
	public object Bundle { get; set; }

	/// <summary>
	/// Loads the bundle from the data folder and enters its assets and scenes in the lookup maps.
	/// </summary>
	public void LoadBundleFromLocalFile(Dictionary<string, FAssetBundleEntry> assetPathToBundleMap, Dictionary<string, FAssetBundleEntry> sceneNameMap, bool async, bool registerContents, string variant) {
		Bundle = this;
		if (!registerContents) {
			return;
		}
		foreach (string assetPath in AssetPaths) {
			assetPathToBundleMap[assetPath] = this;
		}
		foreach (string sceneName in SceneNames) {
			sceneNameMap[sceneName] = this;
		}
	}
}

/// <summary>
/// Knows the asset bundles the game is split into, the download phases they come in (phase i holds
/// FTUEMaps[i]) and where each asset is. This build ships every asset in its data folder, which is
/// read through Resources, so nothing is downloaded: once the manifest is read every phase is
/// complete.
/// </summary>
public static class FAssetBundleManager
{
	public enum States
	{
		NotStarted,
		Introspecting,
		Downloading,
		Done,
		Error
	}

	public delegate void LogEventHandler(string clientActionName, int? phase, bool? isBackground, long? phaseBytes, double? elapsedSec, long? bytesDownloaded, double? transferRate, string bundleName, string bundleSha1String, long? bundleBytes, float? phasePercentComplete, string requestURL, int? requestResponseCode, string requestErrorMessage);

	public static States State { get; private set; }
	public static event Action<int> OnDownloadPhaseComplete;

	public static Dictionary<string, FAssetBundleEntry> mAssetPathToBundleMap = new Dictionary<string, FAssetBundleEntry>();
	public static Dictionary<string, FAssetBundleEntry> mSceneNameMap = new Dictionary<string, FAssetBundleEntry>();

	static List<FAssetBundleEntry> mBundles = new List<FAssetBundleEntry>();
	static string mManifestPath;
	static LogEventHandler mLogEvent;

	public static string[] FTUEMaps { get; private set; } = new string[0];

	public static bool IsDownloading { get { return State == States.Downloading; } }
	public static bool IsDownloadError { get { return State == States.Error; } }
	public static bool IsFinishedDownloading { get { return State == States.Done; } }
	public static bool IntrospectingBundles { get { return State == States.Introspecting; } }

	/// <summary>
	/// Reads the manifest: Phase elements (Map attribute) holding Bundle elements (Name attribute)
	/// whose Asset and Scene children name what they hold.
	/// </summary>
	public static IEnumerator Init(string manifestPath, LogEventHandler logEvent) {
		mManifestPath = manifestPath;
		mLogEvent = logEvent;
		State = States.Introspecting;
		Log("AssetBundleIntrospect");

		mBundles.Clear();
		mAssetPathToBundleMap.Clear();
		mSceneNameMap.Clear();
		List<string> phaseMaps = new List<string>();

		XmlElement root = FUtil.LoadXmlAsset(manifestPath);
		if (root != null) {
			foreach (XmlElement phaseElement in root.GetElementsByTagName("Phase")) {
				int phase = phaseMaps.Count;
				phaseMaps.Add(phaseElement.GetAttribute("Map"));
				foreach (XmlElement bundleElement in phaseElement.GetElementsByTagName("Bundle")) {
					FAssetBundleEntry entry = new FAssetBundleEntry();
					entry.Name = bundleElement.GetAttribute("Name");
					entry.Phase = phase;
					foreach (XmlElement child in bundleElement.ChildNodes.OfType<XmlElement>()) {
						if (child.Name == "Asset") {
							entry.AssetPaths.Add(child.GetAttribute("Path"));
						} else if (child.Name == "Scene") {
							entry.SceneNames.Add(child.GetAttribute("Name"));
						}
					}
					entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, false, true, string.Empty);
					mBundles.Add(entry);
				}
			}
		}
		FTUEMaps = phaseMaps.ToArray();
		yield return null;

		State = States.Done;
		for (int phase = 0; phase < FTUEMaps.Length; phase++) {
			Log("AssetBundlePhaseComplete", phase);
			if (OnDownloadPhaseComplete != null) {
				OnDownloadPhaseComplete(phase);
			}
		}
	}

	public static void RetryDownload() {
		if (State == States.Error) {
			FGameUtil.StartCoroutine(Init(mManifestPath, mLogEvent));
		}
	}

	static void Log(string actionName, int? phase = null) {
		if (mLogEvent != null) {
			mLogEvent(actionName, phase, null, null, null, null, null, null, null, null, null, null, null, null);
		}
	}

	public static T Get<T>(string assetPath) where T : UnityEngine.Object {
		return Resources.Load<T>(assetPath);
	}

	public static bool IsAssetDownloaded(string assetPath) {
		return IsFinishedDownloading;
	}

	public static bool CanStartMap(string mapName) {
		return IsFinishedDownloading;
	}

	/// <summary>
	/// The part of the phase that is downloaded, 0 to 1; a negative phase asks for all of them.
	/// </summary>
	public static float GetPhaseDownloadedPercent(int phase) {
		return IsFinishedDownloading ? 1.0f : 0.0f;
	}

	public static FAssetBundleEntry GetBundleForScene(string sceneName) {
		FAssetBundleEntry entry;
		mSceneNameMap.TryGetValue(sceneName, out entry);
		return entry;
	}

	/// <summary>
	/// Loads the bundles not loaded yet, except those whose names start with one of ignoredPrefixes.
	/// </summary>
	public static void LoadDelayLoadingAssetBundles(List<string> ignoredPrefixes) {
		foreach (FAssetBundleEntry entry in mBundles) {
			if (entry.Bundle != null || ignoredPrefixes.Exists((string prefix) => { return entry.Name.StartsWith(prefix); })) {
				continue;
			}
			entry.LoadBundleFromLocalFile(mAssetPathToBundleMap, mSceneNameMap, false, true, string.Empty);
		}
	}

	/// <summary>
	/// Unloads the loaded bundles whose names start with prefix; they load again when next needed.
	/// </summary>
	public static void UnloadAssetBundles(string prefix) {
		foreach (FAssetBundleEntry entry in mBundles) {
			if (entry.Name.StartsWith(prefix)) {
				entry.Bundle = null;
			}
		}
	}

	public static void LoadScene(string sceneName, LoadSceneMode mode) {
		SceneManager.LoadScene(sceneName, mode);
	}

	public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
		return SceneManager.LoadSceneAsync(sceneName, mode);
	}
}
