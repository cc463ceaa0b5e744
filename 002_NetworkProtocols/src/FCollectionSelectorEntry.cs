/*
 * Shows a poster tile in a scroll list that stands for one faction, a set of factions, or a plain
 * non-faction button, such as the deck builder entry. The constructor builds every child node
 * once. The two SetData overloads choose the mode by setting either mFaction or mFactions, then
 * call Layout and UpdateStatus. Layout docks the children inside an ItemSize derived from the
 * poster's aspect ratio. UpdateStatus picks which children stay parented and fills the progress
 * bar and the new-count badge. A press and cancel scale the poster down and back, and a release
 * calls Select, which plays a sound and fires the per-instance callback followed by the static
 * generic event.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using TangoSim;
using TangoMeta;

public class FCollectionSelectorEntry : FUIScrollListItem
{
	protected FUICollider mCollider;
	protected FSprite mBackground;
	protected FSprite mLockedIcon;
	protected FLabel mLockedText;
	protected bool mLocked;
	protected FLabel mTitle;

	protected FSprite mNewBackground;
	protected FSprite mRewardCheckMark;
	protected FLabel mNewLabel;
	protected int mNewCount;

	protected FUIProgressBar mProgressBar;
	protected FLabel mProgressLabel;
	protected FSprite mDeckIcon;

	// Only valid if this selector represents a TFaction (when mFactions == null).
	protected FSimFaction mFaction;

	// Only valid if this selector represents TFactions (when mFaction is null).
	protected Dictionary<int, FSimFaction> mFactions;

	// Only valid if this represents a non-faction button.
	protected FSlicedSprite mDeckInstructionsBG;
	protected FLabel mDeckInstructions;

	/// <summary>
	/// Size of the selector poster art, in pixels. The width/height ratio must correspond to that of the asset.
	/// </summary>
	protected Vector2 mPosterSize = Vector2.zero;

	/// <summary>
	/// Given mFaction on selection, which is null for posters that do not represent a single
	/// faction.
	/// </summary>
	protected event Action<FSimFaction> mOnRelease;

	public FCollectionSelectorEntry(string name, Action<FSimFaction> onRelease)
	{
		// A default poster aspect is set before CalculateItemSize so ItemSize is valid from
		// construction on.
		mPosterSize = new Vector2(440f, 700f);
		CalculateItemSize();

		Name = name + ".Poster";
		// Removing before adding keeps the callback subscribed once.
		mOnRelease -= onRelease;
		mOnRelease += onRelease;

		mCollider = new FUICollider(Name + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);
		// The collider fills the whole poster, so any touch on it counts as a press.
		mCollider.ExpandToFill(this, 0, 0);

		mBackground = new FSprite(Name + ".Background", "BlackSquare.png");
		mBackground.SetParent(this);

		mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", string.Empty, 48.0f, true, true, false);
		mTitle.Color = FColorNames.Get("UIBody");
		mTitle.Wrap = true;
		mTitle.SetParent(this);

		// The new-count badge comes from the HUD and is only parented by UpdateStatus when the
		// count is above zero.
		FApp.HUD.AllocateNewCount(Name + ".ButtonCampaign.New", out mNewLabel, out mNewBackground);

		mLockedIcon = new FSprite(Name + ".LockedIcon", "Lock2.png");
		mLockedIcon.SetParent(this);

		mLockedText = new FLabel(Name + ".LockedText", "DefaultStyleStroke", string.Empty, 36f, true, true, false);
		mLockedText.Wrap = true;
		mLockedText.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
		mLockedText.SetParent(this);

		mProgressBar = new FUIProgressBar(Name + ".CollectionProgress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
		mProgressBar.SetBackgroundColor(FUI.Colors.UIEmphasis);
		mProgressBar.DefaultForegroundColor = FUI.Colors.White;
		mProgressBar.DefaultMidgroundColor = FUI.Colors.UIEmphasis;

		mProgressBar.SetParent(this);

		mProgressLabel = new FLabel(Name + ".ProgressLabel", "DefaultStyleStroke", string.Empty, 48.0f, true, true, false);
		mProgressLabel.SetParent(this);
		mProgressLabel.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
		mProgressLabel.Color = FColorNames.Get("UIBody");

		mDeckIcon = new FSprite(Name + ".DeckIcon", "DeckCouncil.png");
		mDeckIcon.SetParent(this);
	}

	public FSimFaction Faction
	{
		get { return mFaction; }
	}
	public FUICollider Collider
	{
		get { return mCollider; }
	}

	/// <summary>
	/// Shared by every instance; Select raises it after the instance callback, passing the entry
	/// itself.
	/// </summary>
	protected static event System.Action<FCollectionSelectorEntry> sHandleGenericRelease;
	public static void AddHandleGenericRelease(System.Action<FCollectionSelectorEntry> d)
	{
		sHandleGenericRelease -= d;
		sHandleGenericRelease += d;
	}
	public static void RemoveHandleGenericRelease(System.Action<FCollectionSelectorEntry> d)
	{
		sHandleGenericRelease -= d;
	}

	public void SetData(string bgImageName, string title, bool isDeckBuilder, Dictionary<int, FSimFaction> factions = null)
	{
		mPosterSize = new Vector2(440f, 700f);
		CalculateItemSize();

		// Clearing mFaction sends UpdateStatus down the non-faction path: with factions it shows
		// aggregate progress, and without them it hides the bar.
		mFaction = null;
		mFactions = factions;

		mBackground.SetSprite(bgImageName);
		mTitle.Text = title;

		if (isDeckBuilder)
		{	
			float offset = 64f;
			// The instructions banner and label are built on the first deck-builder call and
			// reused; a later call with isDeckBuilder false does not remove them.
			if (mDeckInstructionsBG == null)
			{
				mDeckInstructionsBG = new FSlicedSprite(Name + ".DeckInstructionsBG", "TextBannerColor.png");
				mDeckInstructionsBG.Color = Color.black;
				mDeckInstructionsBG.SetParent(this);
				// Spans the title horizontally and sits between 64 and 244 below the poster top.
				mDeckInstructionsBG.DockCustom(mTitle, HorizSide.Left, 0f, mTitle, HorizSide.Right, 0f, this, VertSide.Top, offset + 180f, this, VertSide.Top, offset);
			}

			if (mDeckInstructions == null)
			{
				mDeckInstructions = new FLabel(Name + ".DeckInstructions", "DefaultStyleLight", FLoc.GetString("CardCollection.DeckBuilderPoster.Instructions"), 36f, true, true, false);
				mDeckInstructions.Wrap = true;
				mDeckInstructions.Color = FColorNames.Get("UIDetail");
				mDeckInstructions.SetParent(this);
				mDeckInstructions.DockCustom(mTitle, HorizSide.Left, 10f, mTitle, HorizSide.Right, -10f, this, VertSide.Top, offset + 170f, this, VertSide.Top, offset + 10f);
			}
		}

		if (factions != null)
		{
			// Only show this if it's the collection selector, and not a single faction page.
			mProgressBar.DefaultMidgroundColor = FUI.Colors.UIEmphasis;
			mProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
		}

		Layout();
		MarkDirtyRecursive();

		UpdateStatus();
	}
	public void SetData(FSimFaction faction)
	{
		mFaction = faction;
		mFactions = null;

		// A null faction clears both modes and returns before the poster, title or status are
		// touched.
		if (faction == null)
		{
			return;
		}
		// The poster aspect comes from PosterSize x and z, which become the width and height.
		mPosterSize = new Vector2(faction.PosterSize.x, faction.PosterSize.z);
		CalculateItemSize();

		if (string.IsNullOrEmpty(faction.PosterName))
		{
			mBackground.SetSprite("PosterCouncilCampaign.png");
		}
		else
		{
			mBackground.SetSprite(faction.PosterName);
		}

		// When the faction has no PosterTitleBackgroundColor, both bar colours fall back to
		// UIEmphasis; otherwise both come from ProgressColor.
		if (string.IsNullOrEmpty(faction.PosterTitleBackgroundColor))
		{
			mProgressBar.DefaultMidgroundColor = FUI.Colors.UIEmphasis;
			mProgressBar.DefaultForegroundColor = FUI.Colors.UIEmphasis;
		}
		else
		{
			mProgressBar.DefaultMidgroundColor = FUtil.FromHex(Color, faction.ProgressColor);
			mProgressBar.DefaultForegroundColor = FUtil.FromHex(Color, faction.ProgressColor);
		}

		mTitle.Text = FLocUtil.VisibleName(faction);

		Layout();
		MarkDirtyRecursive();

		UpdateStatus();
	}

	protected void HandlePurchaseButton(FUIButton button, FTouch touch)
	{
		Select();
	}
	protected void Select()
	{
		// Are we locked?
		if (mLocked)
		{
			// Dialog's title
			string title = FLoc.GetString("Store.PlayerLevelLocked.Title", true);
			// The first lookup passes an extra flag and can return empty, in which case the plain
			// lookup of the same key is used.
			if (String.IsNullOrEmpty(title))
			{
				title = FLoc.GetString("Store.PlayerLevelLocked.Title");
			}

			FApp.HUD.OpenOkDialog(FLoc.GetString("Store.PlayerLevelLocked.Title"), title, null, null, null,
				FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}

		if (mFaction != null)
		{
			// The sound set name comes from the faction name; a faction named "Council" plays
			// "UIBanner_Council".
			string bannerName = "UIBanner_" + mFaction.Name;
			FApp.SoundManager.PlaySoundSet(bannerName);

		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}

		if (mOnRelease != null)
		{
			mOnRelease(mFaction);
		}

		if (sHandleGenericRelease != null)
		{
			sHandleGenericRelease(this);
		}
	}
	protected void CalculateItemSize()
	{
		var scrollablePageSize = GetDefaultItemSize();
		// Keeps the poster's aspect at the page height: a page height of 1000 with a 440 by 700
		// poster gives an item about 628.6 by 1000.
		ItemSize = new Vector2(scrollablePageSize.y*mPosterSize.x/mPosterSize.y , scrollablePageSize.y);
	}

	override public void Layout()
	{
		// Item size is recomputed first so docking matches the current poster aspect after
		// SetData.
		CalculateItemSize();

		float width = ItemSize.x * 0.8f;
		Vector2 titleSize = new Vector2(width, 128f);

		mBackground.DockInside(this, InnerDock.Center, ItemSize, 0.0f, 0.0f);
		mTitle.DockInside(this, InnerDock.Top, titleSize, 0.0f, -40f);

		mLockedIcon.DockInside(this, InnerDock.BottomRight, new Vector2(64f, 
			64f), 
			ItemSize.x * 0.1f, 
			ItemSize.x * 0.1f);

		mLockedText.DockOutside(mLockedIcon, OuterDock.Top, new Vector2(width - 64f, 
			200f), 
			0.0f, 
			0.0f);

		// Single-faction and plain posters shift the bar 16 sideways; the aggregate view centres
		// it. Both sit 160 above the bottom.
		if(mFactions == null)
		{
			mProgressBar.DockInside(this, InnerDock.Bottom, width * 0.65f, 
				60f, 
				16f, 
				160f);
		}
		else
		{
			mProgressBar.DockInside(this, InnerDock.Bottom, width * 0.65f,
				60f,
				0f,
				160f);
		}

		mProgressLabel.DockInside(mProgressBar, InnerDock.Center, new Vector2(titleSize.x, 48f), 0.0f, 0.0f);

		mDeckIcon.DockOutside(mProgressBar, OuterDock.Right, new Vector2(128f, 128f), 64f, 0.0f);
		mNewBackground.DockInside(this, InnerDock.TopRight, new Vector2(48f, 48f), -ItemSize.x * 0.05f, -ItemSize.x * 0.05f);
		
	}
	public void UpdateStatus()
	{
		// When locked, the progress bar, its label and the deck icon are hidden, and the lock icon
		// and text keep their current parent.
		if (mLocked)
		{
			mProgressBar.Unparent();
			mProgressLabel.Unparent();
			mDeckIcon.Unparent();
		}
		else if (mFaction == null)
		{
			// A plain button with no factions shows no progress.
			if (mFactions == null)
			{
				mProgressBar.Unparent();
				mProgressLabel.Unparent();
			}
			else
			{
				UpdateProgress();
			}
			mDeckIcon.Unparent();
			mLockedIcon.Unparent();
			mLockedText.Unparent();
		}
		else
		{
			if (!string.IsNullOrEmpty(mFaction.DeckArt))
			{
				mDeckIcon.SetSprite(mFaction.DeckArt);
			}
			mProgressBar.SetParent(this);
			mProgressLabel.SetParent(this);

			mDeckIcon.SetParent(this);

			UpdateProgress();
			mLockedIcon.Unparent();
			mLockedText.Unparent();
		}

		// The new count is computed only for single-faction posters, and the badge is hidden when
		// locked or when the count is zero.
		mNewCount = 0;
		if (FApp.PlayerMeta != null && mFaction != null)
		{
			FStatsManager stats = FApp.MetaManager.GetStatsManager();
			var data = new FMetaRequirementData
			{
				PlayerMeta = FApp.PlayerMeta,
				PlayerStats = stats != null ? stats.PlayerStatsReadable : null
			};
			mNewCount = FApp.PlayerMeta.GetNumRewardCardsReady(data, mFaction.DBID);
		}
		if (mNewCount > 0 && !mLocked)
		{
			mNewBackground.SetParent(this);
			mNewLabel.Text = mNewCount.ToString();
		}
		else
		{
			mNewBackground.Unparent();
		}
	}

	protected void UpdateProgress()
	{
		// Starting count at 1 means that without player data the bar reads 0 and the label reads 0
		// of 1.
		int count = 1;
		int unlocked = 0;
		if(FApp.PlayerMeta != null && mFaction != null)
		{
			FApp.PlayerMeta.GetSlottableCardCount(mFaction, out count, out unlocked);
		}
		else if(FApp.PlayerMeta != null && mFactions != null)
		{
			// In aggregate mode the count is reset and summed across factions: 4 of 10 plus 6 of
			// 20 gives 10 of 30, about 0.33.
			count = 0;
			foreach(var kvp in mFactions)
			{
				int innerUnlocked = 0;
				int innerCount = 0;
				FApp.PlayerMeta.GetSlottableCardCount(kvp.Value, out innerCount, out innerUnlocked);
				count += innerCount;
				unlocked += innerUnlocked;
			}
		}
		float progress = 0.0f;
		// A total of zero leaves progress at 0 instead of dividing.
		if(count > 0)
		{
			progress = (float)unlocked / (float)count;
		}
		mProgressBar.SetPercentage(progress, false, false);
		mProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", unlocked, count);
	}

	override public void SetParentContainerCollider(FUICollider parentCollider)
	{
		// The collider is built in the constructor, so the parent collider is passed on straight
		// away.
		if(mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

	public void HandlePress(FUICollider collider, FTouch touch)
	{
		SetPressed(true);
	}
	public void HandleCancel(FUICollider collider, FTouch touch)
	{
		SetPressed(false);
	}
	public void HandleRelease(FUICollider collider, FTouch touch)
	{
		SetPressed(false);
		// The scale is restored before Select runs, so a locked dialog or page change never sees
		// the pressed size.
		Select();
	}

	protected void SetPressed(bool pressed)
	{
		// Pressed feedback shrinks the poster to 95% and the release or cancel returns it to full
		// size.
		if (pressed)
		{
			Scale = 0.95f;
		}
		else
		{
			Scale = 1f;
		}
	}
}
