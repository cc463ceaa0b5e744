/*
 * Wraps one audio clip named in XML. The clip is fetched from the asset bundle manager at load
 * time, or deferred and fetched the first time Clip is read, when on-demand loading is configured
 * or the clip is missing but LoadIfAvailable is set. Reading Clip also reloads audio data that
 * Unload released. Clips whose names contain Music or UI, and streaming clips, are never unloaded.
 * The play methods layer the entry's own random volume and pitch on the caller's values before
 * handing off to FApp.SoundManager.
 */
using UnityEngine;
using System.Xml;

public class FSoundSetEntry
{
	/// <summary>
	/// Reading this field directly skips the lazy load that the Clip getter performs.
	/// </summary>
	public AudioClip mClip;
	public AudioClip Clip
	{
		get
		{
			LoadIfNeeded();
			return mClip;
		}
		protected set
		{
			mClip = value;
		}
	}

	protected string mAssetName;
	public string AssetName
	{
		get { return mAssetName; }
	}

	public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();

	public int Weight = 1;

	protected bool mError;

	/// <summary>
	/// Cleared for Music or UI names and for streaming clips, so Unload leaves their data in
	/// memory.
	/// </summary>
	private bool mUnloadable = true;
	protected string mLoadOnDemand = string.Empty;

	void LoadIfNeeded()
	{
		// With no clip and no deferred name there is nothing to load, and Clip returns null.
		if(mClip == null && mLoadOnDemand == string.Empty) return;
		// After one failed fetch, later reads do not try the bundle again.
		if(mError) return;
		if (mClip == null && mLoadOnDemand != string.Empty)
		{
			mClip = FAssetBundleManager.Get<AudioClip>("Sounds/" + mLoadOnDemand);
			if(mClip == null)
			{
				mError = true;
				return;
			}

			// Repeated here because a deferred clip was still null when LoadXml checked the
			// streaming load type.
			if(mLoadOnDemand.Contains("Music") || mLoadOnDemand.Contains("UI") || mClip.loadType == AudioClipLoadType.Streaming)
				mUnloadable = false;
		}

		// Restores data released by Unload before the clip is handed to the sound manager.
		if(mClip.loadState == AudioDataLoadState.Unloaded)
			mClip.LoadAudioData();
	}

	public bool IsDownloaded()
	{
		if(mClip != null) return true;
		// When the clip is deferred, the answer comes from the bundle manager, looked up by the
		// deferred name.
		return FAssetBundleManager.IsAssetDownloaded("Sounds/" + mLoadOnDemand);
	}

	public bool LoadXml(XmlElement xmlRoot)
	{
		string name = xmlRoot.GetAttribute("Name");
		if(string.IsNullOrEmpty(name))
			return false;

		mAssetName = name;

		bool onDemand = FConfigCore.LoadOnDemandSound;

		if(onDemand)
		{
			mLoadOnDemand = name;
			// Defers the fetch to the first read of Clip.
			mClip = null;
		}
		else
		{
			mClip = FAssetBundleManager.Get<AudioClip>("Sounds/" + name);

			if(mClip == null)
			{
				if(FConfigCore.LoadIfAvailable)
				{
					// Only try and access this, good for partial bundles
					mLoadOnDemand = name;
					mClip = null;
				}
				else
				{
					// The entry is rejected, and FSoundSet does not add it or its weight.
					return false;
				}
			}
		}

		// For a deferred clip mClip is null here, so only the name test applies until LoadIfNeeded
		// runs.
		if((name.Contains("Music") || name.Contains("UI") || mClip != null && mClip.loadType == AudioClipLoadType.Streaming)) mUnloadable = false;

		PlaybackInfo.LoadXml(xmlRoot);

		Weight = xmlRoot.GetAttrib("Weight", Weight);

		return true;
	}

	public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume, float parentPitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false)
	{
		// Reading Clip triggers the lazy load, so the first play of a deferred entry fetches the
		// clip.
		FAudioHelper soundHandle = FApp.SoundManager.PlayClipAtPoint(Clip, position, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance, alwaysPlay);

		return soundHandle;
	}

	public FAudioHelper PlayAtGameObject(GameObject parentGO, float parentVolume, float parentPitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
	{
		FAudioHelper soundHandle = FApp.SoundManager.PlayClipAtGameObject(Clip, parentGO, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);

		return soundHandle;
	}

	public void Unload()
	{
		if(mClip != null && mUnloadable)
			mClip.UnloadAudioData();
	}
}
