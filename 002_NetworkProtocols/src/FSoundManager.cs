/*
 * Plays game audio from named sound sets loaded from XML, using a pool of FAudioHelper objects.
 * FSoundManager owns the sound-set dictionary and the helper pool. It also owns two
 * LoopingSoundCategory instances, one for music and one for the ambient bed, and reference-counted
 * looping sounds keyed by sound-set name. PlayClipAtPoint and PlayClipAtGameObject take helpers
 * from the pool through GetAudioHelper, and ReleaseHelper puts them back. The volume setters push
 * new master, music or effect levels into the long-lived sounds, while clips take their volume
 * only when they start.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// One looping sound shared by any number of callers. The first AddRef starts it and fades it in,
/// later calls only count, and the sound fades out once ReleaseRef brings the count to zero. Its
/// volume is effect × master × set max volume × entry volume, for example 1 × 0.8 × 0.5 × 1 = 0.4.
/// </summary>
public class ExistSoundEntry{
public ExistSoundEntry(String soundSetName){
mSoundSetName = soundSetName;
var soundSet = FApp.SoundManager.GetSoundSet(mSoundSetName);
mSoundSetVolume = soundSet.PlaybackInfo.MaxVolume;
}
public void AddRef(){
if(mCurrentAudioHelper == null){
// The sound starts looping at volume 0 and does not self-destruct, and the fade-in below raises
// it. If the set is missing, the count still rises, so later ReleaseRef calls stay balanced.
mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(mSoundSetName, 0, 1f, true, false);
if(mCurrentAudioHelper != null)
mCurrentAudioHelper.FadeIn(0.25f, FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume, 0f, true );		
}
mRefCount++;
}
public void ReleaseRef(){
mRefCount--;
if(mRefCount > 0){ return;}
// The fade-out releases the helper, and clearing the field makes the next AddRef start a fresh
// playback.
if(mCurrentAudioHelper == null){ return;}
mCurrentAudioHelper.FadeOut(0.25f, true, true);
mCurrentAudioHelper = null;
}
public void SetVolume(float volume){
mVolume = volume;
VolumeChange();
}
/// <summary>
/// The manager calls this when the master or effect volume changes. It recomputes the same product
/// used by the fade-in.
/// </summary>
public void VolumeChange(){
if(mCurrentAudioHelper != null){
mCurrentAudioHelper.SetVolume(mVolume * mSoundSetVolume * FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume);
}
}
protected int mRefCount = 0;
protected string mSoundSetName;
protected FAudioHelper mCurrentAudioHelper;
protected float mSoundSetVolume = 1.0f;
protected float mVolume = 1.0f;
};

/// <summary>
/// A positional variant. The audio plays at the position given when nothing is playing, and later
/// positions are only recorded. Each stored position counts as one reference.
/// </summary>
public class PositionalExistSoundEntry : ExistSoundEntry{
public PositionalExistSoundEntry(String soundSetName) : base(soundSetName){
}
public void AddRefAtPos(Vector3 pos){
if(mCurrentAudioHelper == null){
mCurrentAudioHelper = FApp.SoundManager.PlaySoundSetAtPoint(mSoundSetName, pos, 0, 1f, true, false);
if(mCurrentAudioHelper != null){
mCurrentAudioHelper.mPositionalExist = this;
mCurrentAudioHelper.FadeIn(0.25f, FApp.SoundManager.EffectVolume * FApp.SoundManager.MasterVolume * mSoundSetVolume * mVolume, 0f, true );
}
}
Positions.Add(pos);
mRefCount++;
}
/// <summary>
/// Removes only the first stored position that is epsilon-equal to pos, and releases one reference
/// for it. A position that was never added does nothing.
/// </summary>
public void ReleaseRefAtPos(Vector3 pos){
for(int i = 0; i < Positions.Count; i++){
if( FUtil.EpsilonEqual(Positions[i], pos) ){
Positions.RemoveAt(i);
ReleaseRef();
break;
}
}
}
public List<Vector3> Positions = new List<Vector3>();
};


/// <summary>
/// One looping track plus optional intensity layers. Music and the ambient bed each use one
/// instance. Play swaps the track and rebuilds the layers, and SetIntensity fades layers in and
/// out.
/// </summary>
public class LoopingSoundCategory{
public LoopingSoundCategory(){
}
public int CurrentIntensity{
get{ return mCurrentIntensity;}
}
/// <summary>
/// Asking for the set already playing does nothing. The old track fades out before the new set is
/// looked up, so an unknown name leaves the category silent.
/// </summary>
public void Play(string soundsetName, float volume, float fadeOutTime, float fadeInTime, bool fadeIfNotCrossFading, float fadeInStartDelay){
if(soundsetName == mCurrentSoundSetName){
return;
}
bool faded = FadeOut(fadeOutTime);
FSoundSet soundsetInfo = FApp.SoundManager.GetSoundSet(soundsetName);
if(soundsetInfo == null){ return;}
mSoundSetVolume = soundsetInfo.PlaybackInfo.MaxVolume;
mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(soundsetName, volume, 1f, true, false);
if(mCurrentAudioHelper == null) {
return;
}
bool crossFading = false;
if(faded || fadeIfNotCrossFading){
crossFading = true;
mCurrentAudioHelper.FadeIn(fadeInTime, volume * mSoundSetVolume, fadeInStartDelay, true);
}else{
mCurrentAudioHelper.SetVolume(volume * mSoundSetVolume);
}
mCurrentSoundSetName = soundsetName;
// All layers start inactive, even level 1, until SetIntensity or ChangeIntensity turns them on.
// mMaxIntensity ends at the highest layer key and is never below 1.
mCurrentIntensity = 1;
mMaxIntensity = 1;
mIntensityLevels.Clear();
if(!FConfig.DisableMusicIntensityLevels){
foreach(var intensityLevel in soundsetInfo.Intensities){
IntensityLevel level = new IntensityLevel();
// Layers start silent beside the base track. While crossfading they get the same fadeInStartDelay
// as the base track.
level.Play(soundsetInfo, intensityLevel.Key, volume * mSoundSetVolume, crossFading? fadeInStartDelay : 0f);
mIntensityLevels.Add(level);
if(intensityLevel.Key > mMaxIntensity){
mMaxIntensity = intensityLevel.Key;
}
}
}
}
/// <summary>
/// Returns false when nothing is playing. Otherwise it fades out the base track, fades out and
/// releases every layer, resets the intensity to 1 and returns true.
/// </summary>
public bool FadeOut(float fadeOutTime){
if(mCurrentAudioHelper == null){
return false;
}
mCurrentAudioHelper.FadeOut(fadeOutTime, true, true);
mCurrentAudioHelper = null;
mCurrentSoundSetName = null;
if(mIntensityLevels == null){
return false;
}
for(int i = 0; i < mIntensityLevels.Count; i++){
if(mIntensityLevels[i] == null) { continue;}
mIntensityLevels[i].FadeOut(fadeOutTime, true);
}
mIntensityLevels.Clear();
mCurrentIntensity = 1;
mMaxIntensity = 1;
return true;
}
public bool IsPlaying(){
if(mCurrentAudioHelper == null){ return false;}
return mCurrentAudioHelper.GetComponent<AudioSource>().isPlaying;
}
/// <summary>
/// The caller passes music × master. Both the base track and the layers multiply it by the set's
/// max volume, as in Play.
/// </summary>
public void SetVolume(float volume){
if(mCurrentAudioHelper != null){
mCurrentAudioHelper.SetVolume(mSoundSetVolume * volume);
}
for(int i = 0; i < mIntensityLevels.Count; i++){
mIntensityLevels[i].SetVolume(mSoundSetVolume * volume);
}
}
/// <summary>
/// Clamps the intensity to 1..mMaxIntensity. With layers 1, 2 and 3, SetIntensity(5) becomes 3 and
/// all three fade in over 4 s. A later ChangeIntensity(-2) gives 1, so layers 2 and 3 fade out but
/// keep their helpers and can fade back in.
/// </summary>
public void SetIntensity(int intensity){
if(intensity < 1) { intensity = 1;}
if(intensity > mMaxIntensity) { intensity = mMaxIntensity;}
mCurrentIntensity = intensity;
for(int i = 0; i < mIntensityLevels.Count; i++){
IntensityLevel level = mIntensityLevels[i];
if(level.Level > 0 && level.Level <= intensity){
if(!level.Active){
level.FadeIn(4f);
}
}else{
if(level.Active){
level.FadeOut(4f,false);
}
}
}
}
public void ChangeIntensity(int delta){
 SetIntensity( mCurrentIntensity + delta);
}
public string GetDebugInfo(string indention, string indent){
if(!this.IsPlaying()){ return indention + "Nothing Playing";}
string Result = indention + "Currently Playing " + mCurrentSoundSetName + "\n";
Result += indention + indent + "Base\n";
Result += indention + indent + indent + mCurrentAudioHelper.GetDebugInfo();
if(mIntensityLevels.Count > 0 ){
Result += "\n" + indention + indent + "Intensity: " + mCurrentIntensity + "/" + mMaxIntensity;
for(int i = 0; i < mIntensityLevels.Count; i++){
Result +=  "\n" + mIntensityLevels[i].GetDebugInfo(indention + indent + indent, indent);
}
}
return Result;
}
public class IntensityLevel{
public IntensityLevel(){}
public int Level{
get{ return mLevel;}
}
public bool Active{
get{ return mActive;}
}
public void Play(FSoundSet soundSet, int lvl, float volumeScalar, float timeStartOffset){
// Resetting to -1 first means a failed Play leaves a layer that SetIntensity's Level > 0 test
// never activates.
mLevel = -1;
mVolumeScalar = 0f;
mActive = false;
if(soundSet == null){
return;
}
mLevel = lvl;
mVolumeScalar = volumeScalar;
mCurrentAudioHelper = FApp.SoundManager.PlayIntensityLevel(soundSet, lvl, 0, 1f, true, false);
if(mCurrentAudioHelper == null){
return;
}
// A positive offset schedules a near-instant fade to volume 0 after that delay. Without one, the
// layer keeps playing at the volume 0 it started with.
if(timeStartOffset > 0f){
mCurrentAudioHelper.FadeIn(0.01f, 0f, timeStartOffset, true);
}
}
public void FadeIn(float time){
if(mCurrentAudioHelper == null){ return;}
mCurrentAudioHelper.FadeIn(time, mVolumeScalar, 0f, false);
mActive = true;
}
public void FadeOut(float time, bool releaseWhenDone){
if(mCurrentAudioHelper == null){ return;}
mCurrentAudioHelper.FadeOut(time, releaseWhenDone, false);
mActive = false;
if(releaseWhenDone){
mCurrentAudioHelper = null;
}
}
/// <summary>
/// The volume is stored even while the layer is inactive, so the next FadeIn targets it. It is
/// applied at once only when the layer is active.
/// </summary>
public void SetVolume(float volume){
if(mCurrentAudioHelper == null){ return;}
mVolumeScalar = volume;
if(mActive){
mCurrentAudioHelper.SetVolume(volume);
}
}
public string GetDebugInfo(string indention, string indent){
string result = indention + string.Format("I{0}: {1} vol:{2}\n", Level, Active? "Active":"Inactive", mVolumeScalar);
if(mCurrentAudioHelper == null){
result += indention + indent + "null";
}else{
result += indention + indent + mCurrentAudioHelper.GetDebugInfo();
}
return result;
}
protected FAudioHelper mCurrentAudioHelper;
protected float mVolumeScalar;
protected bool mActive;
protected int mLevel = -1;
};
protected FAudioHelper mCurrentAudioHelper;
protected string mCurrentSoundSetName;
protected float mSoundSetVolume = 1f;
protected List<IntensityLevel> mIntensityLevels = new List<IntensityLevel>();
protected int mCurrentIntensity = 1;
protected int mMaxIntensity = 1;

}

public class FSoundManager
{
	/// <summary>
	/// In play mode this fills the pool with 64 helpers cloned from the AudioHelper prefab, under
	/// one parent kept across scene loads. A missing prefab leaves the pool empty. A clone without
	/// an FAudioHelper stops the filling at that point.
	/// </summary>
	public FSoundManager()
	{
		if(Application.isPlaying)
		{
	      	GameObject prefab = FApp.PrefabPool.GetPrefab("AudioHelper");
			if(prefab == null) { return;}
			
	       	mAudioHelpersParent = new GameObject("zzzzzzAudioHelpers");
			GameObject.DontDestroyOnLoad(mAudioHelpersParent);
			
	       	for(int i = 0; i < 64; i++){
	           	GameObject newGO = GameObject.Instantiate<GameObject>(prefab);
				newGO.transform.parent = mAudioHelpersParent.transform;
				FAudioHelper newGOHelper = newGO.GetComponent<FAudioHelper>();
				if(newGOHelper == null) { return;}
	           	ReleaseHelper(newGOHelper);
	       }
		}
	}
	
	public float MasterVolume
	{
		get { return mMasterVolume; }
		set 
		{ 
			mMasterVolume = value;
			// Music and the ambient bed use music × master, and the reference-counted sounds
			// recompute their volume from master and effect.
			mMusic.SetVolume(mMusicVolume * mMasterVolume);
			mAmbientBed.SetVolume(mMusicVolume * mMasterVolume);
			foreach(var sound in mExistSoundEntries)
			{
				sound.Value.VolumeChange();
			}
			foreach(var sound in mPositionalExistSoundEntries)
			{
				sound.Value.VolumeChange();
			}
		}
	}
	
	public float MusicVolume
	{
		get { return mMusicVolume; }
		set 
		{ 
			mMusicVolume = value;
			mMusic.SetVolume(mMusicVolume * mMasterVolume);
			mAmbientBed.SetVolume(mMusicVolume * mMasterVolume);
		}
	}
	
	public int MusicIntensity
	{
		get 
		{ 
			return mMusic.CurrentIntensity;
		}
	}
	
	public float EffectVolume
	{
		get { return mEffectVolume; }
		set 
		{ 
			// Only the reference-counted sounds change here. Music and the ambient bed do not use
			// the effect volume.
			mEffectVolume = value;
			foreach(var sound in mExistSoundEntries)
			{
				sound.Value.VolumeChange();
			}
			foreach(var sound in mPositionalExistSoundEntries)
			{
				sound.Value.VolumeChange();
			}
		}
	}
	
	/// <summary>
	/// Returns false only when the XML asset cannot be loaded. Errors that LoadXml reports for
	/// single entries do not change the result.
	/// </summary>
	public bool AddSoundSets(string filename)
	{
		XmlElement rootXml = FUtil.LoadXmlAsset(filename); 
		if(rootXml != null)
		{
			LoadXml(rootXml);
		}
		else
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Calls Unload on each set, or does nothing while SoundDataUnloading is off. The entries stay
	/// in SoundSets, so their names still resolve afterwards.
	/// </summary>
	public void UnloadSoundData()
	{
		if(!FConfigCore.SoundDataUnloading) {return; }
		if(FConfigCore.SoundFix && SoundSets == null) { return; }
		
		Dictionary<string, FSoundSet>.Enumerator dictEnum = SoundSets.GetEnumerator();
		
		while(dictEnum.MoveNext())
		{
			if(FConfigCore.SoundFix)
			{
				if (dictEnum.Current.Value == null)
					continue;
			}
			dictEnum.Current.Value.Unload();
		}
	}

	/// <summary>
	/// Outside play mode this returns true without loading anything. Non-element nodes are skipped,
	/// and for a duplicate name the first set loaded is kept. A failing entry is dropped, loading
	/// goes on, and the result becomes false.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		if(!Application.isPlaying)
		{
			return true;
		}
		
		bool foundErrors = false;
		
		foreach(XmlNode n in root.ChildNodes)
		{
			if(n.NodeType != XmlNodeType.Element)
			{
				continue;
			}
		
			FSoundSet soundsetInfo = new FSoundSet();
			
			bool success = soundsetInfo.LoadXml(n as XmlElement);
			
			if(success)
			{
				if(!SoundSets.ContainsKey(soundsetInfo.Name))
				{
					SoundSets.Add(soundsetInfo.Name, soundsetInfo);
				}
			}
			else
			{
				foundErrors = true;
			}
		}
		
		return !foundErrors;
	}
	
	public FSoundSet GetSoundSet(string name)
	{
		FSoundSet soundsetInfo = null;
		
		if(SoundSets.TryGetValue(name, out soundsetInfo))
		{
			return soundsetInfo;
		}
		
		return null;
	}
	
	public FAudioHelper PlaySoundSet(string soundSetName)
	{
		// Uses the defaults for a one-shot sound: at the origin, volume 1, pitch 1, no looping,
		// self-destructing.
		return PlaySoundSetAtPoint(soundSetName, Vector3.zero, 1, 1, false, true);
	}
	
	public FAudioHelper PlaySoundSet(string soundSetName, float volume, float pitch, bool looping = false, bool selfDestruct = true)
	{
		return PlaySoundSetAtPoint(soundSetName, Vector3.zero, volume, pitch, looping, selfDestruct);
	}
	
	public FAudioHelper PlaySoundSetAtPoint(string soundSetName, Vector3 position, float volume = 1, float pitch = 1, bool looping = false, bool selfDestruct = true)
	{
		if(soundSetName == null) {return null;} 
		FSoundSet soundsetInfo = GetSoundSet(soundSetName);
		if(soundsetInfo == null) {return null;}
		FAudioHelper helper = soundsetInfo.PlayAtPoint(position, volume, pitch, looping, selfDestruct);
		return helper;
	}
	
	/// <summary>
	/// By default it starts looping, without self-destructing, at volume 0, which is how
	/// IntensityLevel starts its layers.
	/// </summary>
	public FAudioHelper PlayIntensityLevel(FSoundSet soundSet, int level, float volume = 0.0f, float pitch = 1.0f, bool looping = true, bool selfDestruct = false)
	{
		if(soundSet == null){ return null;}
		FAudioHelper helper = soundSet.PlayIntensity(level, volume, pitch, looping, selfDestruct);
		return helper;
	}
	
	public FAudioHelper PlaySoundSetAtGameObject(string soundSetName, GameObject parentGO, float volume = 1, float pitch = 1, bool looping = false, bool selfDestruct = true)
	{
		if(soundSetName == null) {return null;}
		FSoundSet soundsetInfo = GetSoundSet(soundSetName);
		if(soundsetInfo == null) {return null;}
		FAudioHelper helper = soundsetInfo.PlayAtGameObject(parentGO, volume, pitch, looping, selfDestruct);
		return helper;
	}
	
	/// <summary>
	/// The pool is used as a stack, taking from the end. An entry is removed and activated only
	/// after its helper, GameObject and AudioSource all exist. An empty pool gives null.
	/// </summary>
	public FAudioHelper GetAudioHelper()
	{
		if(mFreeHelpers == null) { return null;}
		
		int count = mFreeHelpers.Count - 1;
		
		if(count < 0) { return null;}
		
		FAudioHelper helper = mFreeHelpers[count];
		
		if(helper == null) { return null;}
		
		GameObject helperGO = helper.gameObject;
		if(helperGO == null) { return null;}
		
		AudioSource source = helper.GetComponent<AudioSource>();
		if(source == null) { return null;}
		
		helperGO.SetActive(true);
		
		mFreeHelpers.RemoveAt(count);
		
		return helper;
	}	
	
	public FAudioHelper PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance, bool alwaysPlay = false)
	{
		if(clip == null) { return null;}
		FAudioHelper helper = GetAudioHelper();
		if(helper == null) { return null;}
		
		// The volume is scaled by effect × master once, at start: 0.5 × 1 × 0.8 plays at 0.4.
		helper.PlayAtPoint(clip, position, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance, alwaysPlay);		
		
		return helper;
	}
	
	public FAudioHelper PlayClipAtGameObject(AudioClip clip, GameObject parentGO, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
	{
		if(clip == null) { return null;}
		FAudioHelper helper = GetAudioHelper();
		if(helper == null) { return null;}
		
		helper.PlayAtGameObject(clip, parentGO, volume * EffectVolume * MasterVolume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);		
		
		return helper;
	}
	
	/// <summary>
	/// Re-parents the helper under the pool parent, resets and deactivates it, and then returns it
	/// to the pool. The constructor uses this to fill the pool.
	/// </summary>
	public void ReleaseHelper(FAudioHelper helper)
	{
		helper.transform.parent = mAudioHelpersParent.transform;
		helper.OnReleaseObject();	
		helper.gameObject.SetActive(false);
		mFreeHelpers.Add(helper);
	}
	
	/// <summary>
	/// Skipped when music is disabled in the config or the set is not downloaded. Otherwise the
	/// music category plays it at music × master.
	/// </summary>
	public void PlayMusic(string soundsetName, float fadeOutTime = 1.0f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 1.0f){
		if(FConfig.Music == false) return;
		if(IsSoundSetDownloaded(soundsetName) == false) return;
		mMusic.Play(soundsetName, MusicVolume * MasterVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
	}
	
	public void SetMusicIntensity(int level){
		mMusic.SetIntensity(level);
	}
	
	public void ChangeMusicIntensity(int delta){
		mMusic.ChangeIntensity(delta);
	}
	
	public string GetMusicDebugInfo(string indention, string indent){
		return mMusic.GetDebugInfo(indention, indent);
	}
	
	public bool IsSoundSetDownloaded(string soundsetName)
	{
		// Goes through FApp.SoundManager rather than this instance. An unknown set counts as not
		// downloaded.
		FSoundSet soundSetInfo = FApp.SoundManager.GetSoundSet(soundsetName);
		if(soundSetInfo == null){ return false;}
		return soundSetInfo.IsDownloaded();
	}
	
	public bool FadeOutMusic(float fadeTime){
		return mMusic.FadeOut(fadeTime);
	}
	
	public bool IsMusicPlaying(){
		return mMusic.IsPlaying();
	}
    #region Ambient
    /// <summary>
    /// The ambient bed shares the music volume and the music config switch. It has shorter default
    /// fades and no start delay.
    /// </summary>
    public void PlayAmbientBed(string soundsetName, float fadeOutTime = 0.25f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 0.0f){
		if(FConfig.Music == false) return;
		if(IsSoundSetDownloaded(soundsetName) == false) return;
		mAmbientBed.Play(soundsetName, MusicVolume * MasterVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
	}
	
	
	public bool FadeOutAmbientBed(float fadeTime = 0.25f){
		return mAmbientBed.FadeOut(fadeTime);
	}
    #endregion

    #region Existant Sound

    /// <summary>
    /// Creates one entry per name on first use and keeps it for reuse. Each call adds one
    /// reference.
    /// </summary>
    public void PlayExistSound(string soundSetName){
ExistSoundEntry entry = null;
if(!mExistSoundEntries.TryGetValue(soundSetName, out entry)){
entry = new ExistSoundEntry(soundSetName);
mExistSoundEntries.Add(soundSetName, entry);
}
entry.AddRef();
}
/// <summary>
/// Unknown names are ignored. Each call removes one reference.
/// </summary>
public void StopExistSound(string soundSetName){
ExistSoundEntry entry = null;
mExistSoundEntries.TryGetValue(soundSetName, out entry);
if(entry == null) { return;}
entry.ReleaseRef();
}
/// <summary>
/// Entries are kept per name. Each call records the position and adds one reference.
/// </summary>
public void PlayExistSoundAtPoint(string soundSetName, Vector3 position){
PositionalExistSoundEntry entry = null;
if(!mPositionalExistSoundEntries.TryGetValue(soundSetName, out entry)){
entry = new PositionalExistSoundEntry(soundSetName);
mPositionalExistSoundEntries.Add(soundSetName, entry);
}
entry.AddRefAtPos(position);
}
public void StopExistSoundAtPoint(string soundSetName, Vector3 position){
PositionalExistSoundEntry entry = null;
mPositionalExistSoundEntries.TryGetValue(soundSetName, out entry);
if(entry == null) { return;}
entry.ReleaseRefAtPos(position);
}
    #endregion Existant Sound
#region DEFAULTS
    public static float DefaultMasterVolume = 1f;
    public static float DefaultMusicVolume = 0.5f;
    public static float DefaultEffectVolume = 1f; 
#endregion
	// Map from a sound set ID to an audio set
	public Dictionary<string, FSoundSet> SoundSets = new Dictionary<string, FSoundSet>();
	protected float mMasterVolume;
	protected float mMusicVolume = 0.5f;
	protected float mEffectVolume = 1.0f;
	
	/// <summary>
	/// Inactive helpers ready for use, taken from the end by GetAudioHelper.
	/// </summary>
	protected List<FAudioHelper> mFreeHelpers = new List<FAudioHelper>();	
	protected LoopingSoundCategory mMusic = new LoopingSoundCategory();
	protected LoopingSoundCategory mAmbientBed = new LoopingSoundCategory();
	protected GameObject mAudioHelpersParent;
	/// <summary>
	/// Reference-counted looping sounds keyed by sound-set name. Entries are never removed, and the
	/// volume setters update each one.
	/// </summary>
	protected Dictionary<string, ExistSoundEntry> mExistSoundEntries = new Dictionary<string, ExistSoundEntry>();
	protected Dictionary<string, PositionalExistSoundEntry> mPositionalExistSoundEntries = new Dictionary<string, PositionalExistSoundEntry>();
}
