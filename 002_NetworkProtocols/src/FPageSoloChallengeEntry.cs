/*
 * Builds one selectable entry in a scrolling grid for a level set within a level group: a
 * background sprite, a wrapped title from the set's visible name, and a collider that listens only
 * for release. UpdateStatus recomputes the lock from the player meta and tints the background.
 * Select stores the selection flag and then reruns UpdateStatus, so the tint reflects both states.
 * Release plays a sound, calls the per-instance callback with the group and set names, then calls
 * the static handler shared by all entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;

/// <summary>
/// One level set in the solo page's challenge grid. It is locked while none of the set's levels is
/// unlocked for the player; releasing it calls the page back with the group and set names.
/// </summary>
public class FPageSoloChallengeEntry : FUIScrollListItem
{
	protected int mIndex;
	protected FMetaProtoLevelGroup mChallengeGroup;
	protected FMetaProtoLevelSet mChallengeSet;
	protected bool mLocked;
	protected bool mSelected;

	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected FLabel mTitle;

	protected event Action<string, string> mOnRelease;

	protected static event Action<FPageSoloChallengeEntry> sHandleGenericRelease;

	public int Index { get { return mIndex; } }
	public FMetaProtoLevelGroup ChallengeGroup { get { return mChallengeGroup; } }
	public FMetaProtoLevelSet ChallengeSet { get { return mChallengeSet; } }
	public bool IsLocked { get { return mLocked; } }
	public FUICollider Collider { get { return mCollider; } }

	public static void AddHandleGenericRelease(Action<FPageSoloChallengeEntry> d)
	{
		sHandleGenericRelease -= d;
		sHandleGenericRelease += d;
	}

	public static void RemoveHandleGenericRelease(Action<FPageSoloChallengeEntry> d)
	{
		sHandleGenericRelease -= d;
	}

	public FPageSoloChallengeEntry(int index, FMetaProtoLevelGroup challengeGroup, FMetaProtoLevelSet challengeSet, Action<string, string> onRelease)
	{
		// With a null set the name falls back to the index, so index 3 gives ChallengeEntry.3.
		Name = "ChallengeEntry." + (challengeSet != null ? challengeSet.Name : index.ToString());
		mIndex = index;
		mChallengeGroup = challengeGroup;
		mChallengeSet = challengeSet;
		// On a new instance this is the only subscription, so onRelease fires once per release.
		mOnRelease += onRelease;

		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(this);

		mTitle = new FLabel(Name + ".Title", "DefaultStyle", challengeSet != null ? FLocUtil.VisibleName(challengeSet) : String.Empty, 32.0f, true, true, false);
		mTitle.Wrap = true;
		mTitle.SetParent(this);

		mCollider = new FUICollider(Name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease(HandleRelease);
		mCollider.ExpandToFill(this);

		// Runs last because UpdateStatus tints mBackground, which must already exist.
		UpdateStatus();
	}

	/// <summary>
	/// Rereads the lock state from the player's meta.
	/// </summary>
	public void UpdateStatus()
	{
		// Starting locked means a missing player meta, group or set leaves the entry locked.
		mLocked = true;
		if (FApp.PlayerMeta != null && mChallengeGroup != null && mChallengeSet != null)
		{
			foreach (KeyValuePair<string, FMetaProtoLevel> pair in mChallengeSet.Levels)
			{
				// Null levels are skipped. A single unlocked difficulty is enough to unlock the
				// whole entry, so the loop stops at the first one.
				if (pair.Value != null && FApp.PlayerMeta.GetChallengeLevelUnlocked(mChallengeGroup.Name, mChallengeSet.Name, pair.Value.Difficulty))
				{
					mLocked = false;
					break;
				}
			}
		}
		// The lock takes priority over selection, so a locked entry stays gray even while
		// selected.
		mBackground.Color = mLocked ? Color.gray : (mSelected ? FUI.Colors.UIEmphasis : Color.white);
	}

	public string GetLockedString()
	{
		// Describes the lock using the first non-null level in the set's iteration order. It falls
		// back to a generic locked text when the set has no such level. The method expects a
		// non-null mChallengeSet.
		foreach (KeyValuePair<string, FMetaProtoLevel> pair in mChallengeSet.Levels)
		{
			if (pair.Value != null)
			{
				return FLocUtil.LockedDetails(mChallengeSet, pair.Value.Difficulty);
			}
		}
		return FLoc.GetString("Map.Locked.Details");
	}

	public override void Select(bool v, bool force = false)
	{
		// The force argument is not used; only the flag is stored before the status and tint are
		// rebuilt.
		mSelected = v;
		UpdateStatus();
	}

	public override void Layout()
	{
		mBackground.DockInside(this, InnerDock.Center, ItemSize, 0.0f, 0.0f);
		// The title box is 90% of the item size, which keeps the text inside the background's
		// edges.
		mTitle.DockInside(this, InnerDock.Center, ItemSize * 0.9f, 0.0f, 0.0f);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	public void HandleRelease(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Release is handled even on a locked entry. Only a missing group or set skips the name
		// callback, and the static handler always runs.
		if (mOnRelease != null && mChallengeGroup != null && mChallengeSet != null)
		{
			mOnRelease(mChallengeGroup.Name, mChallengeSet.Name);
		}
		if (sHandleGenericRelease != null)
		{
			sHandleGenericRelease(this);
		}
	}
}
