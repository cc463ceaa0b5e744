using UnityEngine;
using System.Collections;

/// <summary>
/// Helps to stop source when it's done playing, and provides a more intuitive interface for
/// interacting with the source.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class FAudioHelper : MonoBehaviour
{
	public PositionalExistSoundEntry mPositionalExist;
	protected float mBaseVolume = 1.0f;
	protected bool mInWorld = true;
	protected float mStartFadePct = 1.0f;
	protected float mEndFadePct = 1.5f;
	protected Coroutine mFadeRoutine;

	public GameObject TrackGameObject { get; set; }

	void Start()
	{
	}

	/// <summary>
	/// Volume follows a smoothstep curve from baseVolume down to zero, taking the starting volume
	/// as the caller's snapshot.
	/// </summary>
	protected IEnumerator DoFadeOut(float baseVolume, float fadeTime, bool releaseWhenDone, bool stopWhenDone)
	{
		float fadeTimeRemaining = fadeTime;
		float startBaseVolume = mBaseVolume;
		// A zero or negative fadeTime skips the loop, so the source stops or releases at once
		// without dividing by zero.
		while (fadeTimeRemaining > 0)
		{
			float ratio = fadeTimeRemaining / fadeTime;
			ratio = FMath.smoothstep(ratio);
			GetComponent<AudioSource>().volume = ratio * baseVolume;
			mBaseVolume = ratio * startBaseVolume;

			fadeTimeRemaining -= Time.deltaTime;

			yield return null;
		}

		// Releasing always stops the source first, whatever stopWhenDone says.
		if (releaseWhenDone || stopWhenDone)
		{
			GetComponent<AudioSource>().Stop();
		}

		if (releaseWhenDone)
		{
			Release();
		}
	}

	/// <summary>
	/// Waits startDelayTime, starts playback if needed, then smoothsteps the volume from zero up to
	/// targetVolume.
	/// </summary>
	protected IEnumerator DoFadeIn(float targetVolume, float fadeTime, float startDelayTime, bool restartTrackIfPlaying)
	{
		if (startDelayTime > 0)
		{
			//initialize to 0 volume
			GetComponent<AudioSource>().Stop();
		}

		//do the delay
		float delayTimeRemaining = startDelayTime;
		while (delayTimeRemaining > 0)
		{
			delayTimeRemaining -= Time.deltaTime;
			yield return null;
		}

		// With restartTrackIfPlaying false, a clip that is already playing keeps its position and
		// only its volume is faded.
		if (restartTrackIfPlaying || GetComponent<AudioSource>().isPlaying == false)
		{
			//play the track
			GetComponent<AudioSource>().Play();
		}

		//do the fade in
		float fadeTimeRemaining = fadeTime;
		// The loop ends once the remaining time reaches zero, so the last frame's volume can stop
		// just short of targetVolume.
		while (fadeTimeRemaining > 0)
		{
			//compute ratio
			float ratio = fadeTimeRemaining / fadeTime;
			ratio = FMath.smoothstep(ratio);

			//1 for at the beginning, 0 at the end
			GetComponent<AudioSource>().volume = (1 - ratio) * targetVolume;

			fadeTimeRemaining -= Time.deltaTime;

			yield return null;
		}
	}


	/// <summary>
	/// Puts the source back to defaults before reuse, so a recycled helper carries no clip, pitch,
	/// loop, tracked object or running fade over.
	/// </summary>
	public void OnReleaseObject()
	{
		this.GetComponent<AudioSource>().Stop();
		this.GetComponent<AudioSource>().clip = null;
		this.GetComponent<AudioSource>().pitch = 1;
		this.GetComponent<AudioSource>().volume = 1;
		this.GetComponent<AudioSource>().loop = false;
		TrackGameObject = null;
		StopAllCoroutines();
	}

	/// <summary>
	/// A null clip plays nothing, and it is handed back to the pool right away when selfDestruct is
	/// set.
	/// </summary>
	public void PlayAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping = false, bool selfDestruct = true, bool inWorld = false, 
		float minAttenuateDistance = 1.0f, float maxAttenuateDistance = 1.5f, bool alwaysPlay = false)
	{
		if (clip == null)
		{
			if (selfDestruct)
			{
				Release();
			}
			return;
		}

		this.transform.position = position;
		this.GetComponent<AudioSource>().clip = clip;
		this.GetComponent<AudioSource>().volume = volume;
		this.GetComponent<AudioSource>().pitch = pitch;
		this.GetComponent<AudioSource>().loop = looping;
		this.GetComponent<AudioSource>().panStereo = 0; //initialize to 0
		mBaseVolume = volume;
		mInWorld = inWorld;
		// The two distance values are kept as the fade band: full volume at or inside min, silent
		// at or beyond max, both in centered viewport units.
		mStartFadePct = minAttenuateDistance;
		mEndFadePct = maxAttenuateDistance;
		// A near-silent sound is not started unless alwaysPlay is set; SetVolume can start it
		// later.
		if( alwaysPlay || volume > FMath.Epsilon )
		{
			ComputeFadePan();
			this.GetComponent<AudioSource>().Play();
		}

		if (selfDestruct)
		{
			// The release waits for the clip length plus a margin, so a looping clip is still
			// released after one pass.
			StartCoroutine(WaitThenRelease());
		}
	}

	/// <summary>
	/// Track the specified game object and affix us to their position
	/// </summary>
	/// <param name="clip"></param>
	/// <param name="parentGO"></param>
	/// <param name="volume"></param>
	/// <param name="pitch"></param>
	/// <param name="looping"></param>
	/// <param name="selfDestruct"></param>
	/// <param name="inWorld"></param>
	/// <param name="minAttenuateDistance"></param>
	/// <param name="maxAttenuateDistance"></param>
	public void PlayAtGameObject(AudioClip clip, GameObject parentGO, float volume, float pitch, bool looping = false, bool selfDestruct = true, bool inWorld = false,
		float minAttenuateDistance = 1.0f, float maxAttenuateDistance = 1.5f)
	{
		if (clip == null)
		{
			if (selfDestruct)
			{
				Release();
			}
			return;
		}

		TrackGameObject = parentGO;
		this.GetComponent<AudioSource>().clip = clip;
		this.GetComponent<AudioSource>().volume = volume;
		this.GetComponent<AudioSource>().pitch = pitch;
		this.GetComponent<AudioSource>().loop = looping;
		this.GetComponent<AudioSource>().panStereo = 0; //initialize to 0
		mBaseVolume = volume;
		mInWorld = inWorld;
		mStartFadePct = minAttenuateDistance;
		mEndFadePct = maxAttenuateDistance;
		// Unlike PlayAtPoint there is no alwaysPlay override here, so a near-zero volume never
		// starts playback.
		if (volume > FMath.Epsilon)
		{
			ComputeFadePan();
			this.GetComponent<AudioSource>().Play();
		}

		if (selfDestruct)
		{
			StartCoroutine(WaitThenRelease());
		}
	}


	/// <summary>
	/// Sets the volume on a sound, will immediately start the sound for cases where
	/// volume is set after the position / parent is set 
	/// </summary>
	/// <param name="volume"></param>
	public void SetVolume(float volume)
	{
		// Stops any fade in progress so it does not overwrite the volume set here.
		if (mFadeRoutine != null)
		{
			StopCoroutine(mFadeRoutine);
		}
		if (!this.GetComponent<AudioSource>().isPlaying)
		{
			this.GetComponent<AudioSource>().Play();
		}

		this.GetComponent<AudioSource>().volume = volume;
		mBaseVolume = volume;
	}


	/// <summary>
	/// Fades the out. If releaseWhenDone is false and stopWhenDone is false, it will just
	/// smoothly set the volume down and keep playing. 
	/// </summary>
	/// <param name="fadeTime"></param>
	/// <param name="releaseWhenDone"></param>
	/// <param name="stopWhenDone"></param>
	public void FadeOut(float fadeTime, bool releaseWhenDone, bool stopWhenDone = true)
	{
		StopAllCoroutines();
		// The fade starts from the current volume, not mBaseVolume, so a sound that is already
		// faded does not jump back up.
		mFadeRoutine = StartCoroutine(DoFadeOut(this.GetComponent<AudioSource>().volume, fadeTime, releaseWhenDone, stopWhenDone));
	}

	/// <summary>
	/// Fades the track in. 
	/// </summary>
	/// <param name="fadeTime"></param>
	/// <param name="targetVolume"></param>
	/// <param name="startDelayTime"></param>
	/// <param name="restartTrackIfPlaying"></param>
	public void FadeIn(float fadeTime, float targetVolume, float startDelayTime, bool restartTrackIfPlaying = true)
	{
		StopAllCoroutines();
		// A delayed fade-in stops the source now, so it stays silent during the delay instead of
		// playing at its old volume.
		if (startDelayTime > 0)
		{
			//initialize to 0 volume
			this.GetComponent<AudioSource>().Stop();
		}

		mFadeRoutine = StartCoroutine(DoFadeIn(targetVolume, fadeTime, startDelayTime, restartTrackIfPlaying));
	}


	/// <summary>
	/// Releases the audio helper. Stops.
	/// </summary>
	public void Release()
	{
		FApp.SoundManager.ReleaseHelper(this);
	}

	protected IEnumerator WaitThenRelease()
	{
		//Wait for the clip to finish, then clean up
		float waitTime = GetComponent<AudioSource>().clip.length + 0.1f;// seconds
		yield return new WaitForSeconds(waitTime);
		Release();
	}

	public void Update()
	{
		// Stopped sources skip tracking and panning, so a silent helper does no per-frame work.
		if (!GetComponent<AudioSource>().isPlaying)
			return;

		if (TrackGameObject != null)
		{
			//track the game object we are parented to
			transform.position = TrackGameObject.transform.position;
		}

		ComputeFadePan();
	}

	/// <summary>
	/// Returns fade, pan and distance from screen center for one world position; with no VisWorld
	/// the result is full volume, centered, distance zero.
	/// </summary>
	protected void ComputeScreenSpaceFadePan(Vector3 pos, out float fade, out float pan, out float distSS)
	{
		fade = 1;
		pan = 0;
		distSS = 0.0f;
		if (FApp.VisWorld == null)
			return;


		//get a distance in ss and in camera local space
		Vector3 ssPos = FUtil.WorldToCenteredViewportPoint(FApp.VisWorld.Camera, pos);
		float ssx = ssPos.x;
		float ssy = ssPos.y;

		//A: straight euclidean distance (not square!)
		distSS = Mathf.Sqrt(ssx*ssx + ssy*ssy);	

		//B: max((sx-cx)^2, (sy-cy)^2)) (square! (and we know cx = cy = 0)
		float dist = Mathf.Max(Mathf.Abs(ssx), Mathf.Abs(ssy));

		//distance, 0-infinity, convert to some curve fade [1 at mStartFadePct, 0 at mEndFadePct]
		fade = Mathf.Clamp((mEndFadePct - dist) / (mEndFadePct - mStartFadePct), 0, 1);

		//pan using x position, -1 far left, +1 far right, should use distance to compute strength
		pan = ssx * 0.75f;		//just right, don't pan all the way to full left or right
	}

	/// <summary>
	/// Compute the fade volume and left/right channel pan
	/// </summary>
	protected void ComputeFadePan()
	{
		//update volume based on distance from camera/center of screen
		if (mInWorld && FApp.VisWorld != null)
		{
			float fade = 0;
			float pan = 0;

			// Several emitter positions are blended with weights of one over screen distance, so
			// the position closest to center has the most effect.
			if (mPositionalExist != null && mPositionalExist.Positions.Count > 0)
			{
				float totalWeight = 0;
				for (int i = 0; i < mPositionalExist.Positions.Count; i++)
				{
					float ssFade = 1;
					float ssPan = 0;
					float ssDistDontCare = 0.01f;
					ComputeScreenSpaceFadePan(mPositionalExist.Positions[i], out ssFade, out ssPan, out ssDistDontCare);

					// The distance floor of 0.01 caps each weight at 100 and prevents division by
					// zero for a position at screen center.
					ssDistDontCare = Mathf.Max(ssDistDontCare, 0.01f);
					float weight = 1.0f / ssDistDontCare;
					fade += ssFade * weight;
					pan += ssPan * weight;
					totalWeight += weight;
				}

				//normalize
				fade /= totalWeight;
				pan /= totalWeight;

				// In the multi-position path the fade is applied through the entry's SetVolume,
				// not to this source's volume.
				mPositionalExist.SetVolume(fade);
				GetComponent<AudioSource>().panStereo = pan;
			}
			else
			{
				float ssDistDontCare = 0.01f;
				ComputeScreenSpaceFadePan(transform.position, out fade, out pan, out ssDistDontCare);
				// The base volume is kept apart, so repeated per-frame fades scale from it instead
				// of compounding.
				GetComponent<AudioSource>().volume = mBaseVolume * fade;
				GetComponent<AudioSource>().panStereo = pan;
			}
		}
	}


	public void OnDestroy()
	{
		if (FPluginRelay.IsAppShuttingDown)
		{
			return;
		}

	}

	public string GetDebugInfo()
	{
		AudioSource a = GetComponent<AudioSource>();
		if (a == null)
		{
			return "null";
		}

		// Assumes a clip is assigned; a released helper has a null clip here.
		string s = string.Format("{0} vol: {1:N2}", a.clip.name, a.volume);
		if (a.isPlaying)
		{
			s += string.Format(" playing {0:N1}/{1:N1}", a.time, a.clip.length);
		}
		else
		{
			s += " stopped";
		}

		return s;
	}
}
