/*
 * A named set of sound entries loaded from XML. Each play picks one entry by weighted random,
 * in-order cycle or shuffled cycle, and the set's random volume and pitch are layered on top of
 * the entry's own. Intensity children are kept apart, keyed by a positive level, and played
 * directly by that level. Plays through Entries are throttled by MinTimeBetweenPlays against
 * Time.time. LoadXml must run first because it fills Entries and mTotalWeight and sets the cycle
 * index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class FSoundSet
{
	public string Name;

	public enum SelectType
	{
		Random,
		Cycle,
		ShuffledCycle
	}

	public List<FSoundSetEntry> Entries = new List<FSoundSetEntry>();
	/// <summary>
	/// Keys are levels above zero, and the first entry loaded for a level is the one kept.
	/// </summary>
	public Dictionary<int, FSoundSetEntry> Intensities = new Dictionary<int, FSoundSetEntry>();

	public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();

	public float MinTimeBetweenPlays = 0.01f;
	/// <summary>
	/// Negative infinity makes the first play pass the MinTimeBetweenPlays check.
	/// </summary>
	protected float mLastTimePlayed = float.NegativeInfinity;

	protected SelectType mSelectType = SelectType.Random;
	protected int mCurrentIndex = 0;

	/// <summary>
	/// Sum of the Weight of every loaded entry in Entries, used as the range for SelectRandom.
	/// </summary>
	protected int mTotalWeight = 0;

	public FSoundSet()
	{

	}

	public bool LoadXml(XmlElement xmlRoot)
	{
		Name = xmlRoot.GetAttribute("Name");

		FEnum.TryParse(xmlRoot.GetAttribute("SelectType"), ref mSelectType);

		MinTimeBetweenPlays = xmlRoot.GetAttrib("MinTimeBetweenPlays", MinTimeBetweenPlays);

		PlaybackInfo.LoadXml(xmlRoot);

		foreach(XmlNode xmlEntity in xmlRoot.ChildNodes)
		{
			if(xmlEntity.NodeType != XmlNodeType.Element) continue;

			if(xmlEntity.Name == "Sound")
			{
				XmlElement xmlEntityRoot = xmlEntity as XmlElement;

				FSoundSetEntry entry = new FSoundSetEntry();

				bool success = entry.LoadXml(xmlEntityRoot);

				if(success)
				{
					Entries.Add(entry);

					// Nothing is cleared first, so calling LoadXml again appends the entries and
					// adds their weights a second time.
					mTotalWeight += entry.Weight;
				}
			}
			else if(xmlEntity.Name == "Intensity")
			{
				XmlElement xmlEntityRoot = xmlEntity as XmlElement;

				// A missing Level attribute yields -1, which the next check skips.
				int level = xmlEntityRoot.GetAttrib("Level", -1);
				if(level <= 0) continue;

				if(Intensities.ContainsKey(level)) continue; // multiple intensities of same level is invalid

				FSoundSetEntry entry = new FSoundSetEntry();

				bool success = entry.LoadXml(xmlEntityRoot);

				if(success)
				{
					Intensities.Add(level, entry);
				}
			}
		}

		// start at a high index to start with a random sound
		mCurrentIndex = Entries.Count;
		return true;
	}

	protected FSoundSetEntry SelectRandom()
	{
		// Example: weights 1 and 3 give mTotalWeight 4. A draw of 0 returns the first entry
		// (running count 1), and draws of 1 to 3 return the second (running count 4).
		int selected = FRandom.Generic.RangeInt(0, mTotalWeight - 1);

		int count = 0;

		foreach(FSoundSetEntry entry in Entries)
		{
			count += entry.Weight;

			if(selected < count)
				return entry;
		}

		// Reached only when no running count exceeds the draw; callers treat null as nothing to
		// play.
		return null;
	}

	// play them in order, optionally shuffling when the end is reached
	protected FSoundSetEntry SelectCycle(bool shuffleOnRollover)
	{
		// LoadXml sets the index to Entries.Count, so the first call takes the rollover branch.
		mCurrentIndex++;

		if(mCurrentIndex >= Entries.Count)
		{
			// With one or two entries there is no shuffle, and the cycle keeps its loaded order.
			if(shuffleOnRollover && Entries.Count > 2)
			{
				// The entry just played sits at Count-1. Picking the new first element only from 0
				// to Count-2 keeps that entry from playing twice in a row: with A, B, C and C just
				// played, A or B goes first.
				int swapIndex = (int)FRandom.Generic.RangeUInt(0, (uint)(Entries.Count - 2)); // don't choose the last element to swap with

				// swap in another element
				FSoundSetEntry swap = Entries[swapIndex];
				Entries[swapIndex] = Entries[0];
				Entries[0] = swap;

				// now shuffle
				Entries.Shuffle(1, -1); // don't shuffle the first element
			}

			mCurrentIndex = 0;
		}

		// Callers return early on an empty Entries list, so index 0 exists after a rollover.
		return Entries[mCurrentIndex];
	}

	protected FSoundSetEntry Select()
	{
		switch(mSelectType)
		{
		case SelectType.Random:
			return SelectRandom();

		case SelectType.Cycle:
			return SelectCycle(false);

		case SelectType.ShuffledCycle:
			return SelectCycle(true);
		}

		// An unrecognised select type yields null, so no sound plays.
		return null;
	}

	/// <summary>
	/// Returns true only when every entry in both Entries and Intensities reports its clip
	/// downloaded.
	/// </summary>
	public bool IsDownloaded()
	{
		for(int i = 0; i < Entries.Count; i++)
		{
			FSoundSetEntry entry = Entries[i];

			if(!entry.IsDownloaded())
				return false;
		}

		foreach(KeyValuePair<int, FSoundSetEntry> pair in Intensities)
		{
			FSoundSetEntry entry = pair.Value;

			if(!entry.IsDownloaded())
				return false;
		}

		return true;
	}

	public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume = 1, float parentPitch = 1, bool looping = false, bool selfDestruct = true)
	{
		if(Entries.Count <= 0) return null;

		// Example: a play at 5.000 s followed by a call at 5.005 s gives 0.005, which is below the
		// default 0.01, so the call returns null.
		float time = Time.time - mLastTimePlayed;

		if(time < MinTimeBetweenPlays) return null;

		FSoundSetEntry entry = Select();

		if(entry == null)
			return null;

		// Volume and pitch are randomised twice: here by the set and again inside the entry. A set
		// volume of 0.5 and an entry volume of 0.8 with parent 1 give 0.4.
		FAudioHelper soundHandle = entry.PlayAtPoint(position, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
		if(soundHandle == null) return null;

		// The cooldown starts only after a handle comes back, so a failed play does not block the
		// next attempt.
		mLastTimePlayed = Time.time;

		return soundHandle;
	}

	/// <summary>
	/// Intensity plays skip the throttle and leave mLastTimePlayed alone. They play at Vector3.zero
	/// and pass alwaysPlay as true.
	/// </summary>
	public FAudioHelper PlayIntensity(int level, float parentVolume = 1, float parentPitch = 1, bool looping = false, bool selfDestruct = true)
	{
		if(Intensities == null) return null;

		if(!Intensities.ContainsKey(level)) return null;

		FSoundSetEntry entry = Intensities[level];

		if(entry == null) return null;

		FAudioHelper soundHandle = entry.PlayAtPoint(Vector3.zero, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance, true);
		if(soundHandle == null) return null;

		return soundHandle;
	}

	public FAudioHelper PlayAtGameObject(GameObject parentGO, float parentVolume = 1, float parentPitch = 1, bool looping = false, bool selfDestruct = true)
	{
		if(Entries.Count <= 0) return null;

		float time = Time.time - mLastTimePlayed;

		if(time < MinTimeBetweenPlays) return null;

		FSoundSetEntry entry = Select();

		if(entry == null)
			return null;

		FAudioHelper soundHandle = entry.PlayAtGameObject(parentGO, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
		if(soundHandle == null) return null;

		mLastTimePlayed = Time.time;

		return soundHandle;
	}

	public void Unload()
	{
		foreach(FSoundSetEntry entry in Entries)
		{
			// Null entries are skipped only when FConfigCore.SoundFix is set.
			if(FConfigCore.SoundFix && entry == null) continue;

			entry.Unload();
		}
	}
}
