using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads assets ahead of use, a few each time UpdateQueue runs, and keeps the loaded assets
/// referenced until ClearMultiRefs, so they are not unloaded in between.
/// </summary>
public static class FAssetPreloader
{
	public const int cLoadsPerUpdate = 4;

	public static bool AppInitFinished { get; set; }

	static Queue<string> mAssetQueue = new Queue<string>();
	static Queue<FAssetBundleEntry> mBundleQueue = new Queue<FAssetBundleEntry>();
	static List<Object> mLoadedAssets = new List<Object>();

	public static void QueuePreloadAsset(string assetPath, bool async) {
		if (!string.IsNullOrEmpty(assetPath)) {
			mAssetQueue.Enqueue(assetPath);
		}
	}

	public static void QueuePreloadAssetBundle(FAssetBundleEntry bundle) {
		if (bundle != null) {
			mBundleQueue.Enqueue(bundle);
		}
	}

	public static int GetQueueLength() {
		return mAssetQueue.Count + mBundleQueue.Count;
	}

	public static void UpdateQueue() {
		if (mBundleQueue.Count > 0) {
			mBundleQueue.Dequeue().LoadBundleFromLocalFile(FAssetBundleManager.mAssetPathToBundleMap, FAssetBundleManager.mSceneNameMap, false, true, string.Empty);
			return;
		}
		for (int i = 0; i < cLoadsPerUpdate && mAssetQueue.Count > 0; i++) {
			Object asset = FAssetBundleManager.Get<Object>(mAssetQueue.Dequeue());
			if (asset != null) {
				mLoadedAssets.Add(asset);
			}
		}
	}

	public static void ClearMultiRefs() {
		mLoadedAssets.Clear();
	}
}
