/*
 * Builds and drives a panel that shows the player's current deck, a play button that can be
 * swapped for a cancel button, a deck-selection entry and, on the home page, a duel chest button.
 * The constructor creates every child node once. LayoutStory, LayoutHomePage or LayoutPractice
 * then positions them and records the mode. Fill decides which children are attached, based on the
 * deck and on the lock, highlight, alternate-disable and cancel flags; SetPlayButtonState and
 * SetPageDepth store those flags and re-run Fill with the stored deck. While on stage, a per-frame
 * update refreshes the duel chest from FApp.PlayerMeta. Taps raise the Action events that callers
 * add, or open dialogs and send meta commands whose callbacks show the outcome.
 */
using System;
using BXPCoreUtil;
using TangoMeta;
using TangoMetaShared;
using TangoSim;
using UnityEngine;

/// <summary>
/// The panel on the home page which lets the user learn all about their current deck and to PLAY!
/// </summary>
public class FPanelPlayDeck : FNode
{
	// [0] Modes.
	public enum Modes
	{
		None,
		HomePage,
		Story,
		Practice
	}
	
	/// <summary>
	/// Last size passed to a Layout method, returned by Size; it stays zero until one of them runs.
	/// </summary>
	protected Vector2 mSize = Vector2.zero;
	/// <summary>
	/// Set by each Layout method to the layout it applied; HomePage is the value before any layout
	/// call.
	/// </summary>
	protected Modes mMode = Modes.HomePage;
	//
	protected bool mIsChallenge;
	/// <summary>
	/// Deck from the last Fill call. Null hides the deck entry and shows the select-deck button
	/// instead. SetPlayButtonState replays Fill with this value.
	/// </summary>
	protected FSimDeck mDeck;
	//
	protected FUICollider mBackgroundCollider;
	protected FSlicedSprite mBackground1;
	/// <summary>
	/// The play glow is attached only when both this flag (from SetPlayButtonState) and
	/// mButtonPlayCanHighlight (from SetPageDepth) are true.
	/// </summary>
	protected bool mButtonPlayWantsHighlight = true;
	protected bool mButtonPlayCanHighlight = true;
	/// <summary>
	/// Stored so that SetPageDepth can re-apply the enabled state; Fill combines it with mLocked.
	/// </summary>
	protected bool mButtonPlayEnabled = true;
	
	/// <summary>
	/// Tapping this entry routes through HandleSelectDeckCollider to HandleSelectDeck. It is
	/// attached only by Fill when a deck is present.
	/// </summary>
	protected FDeckPickerEntry2 mDeckEntry;
	
	protected FUIButton mSelectDeckButton;
	protected FSlicedSprite mSelectDeckBackground;
	protected FLabel mSelectDeckLabel;
	/// <summary>
	/// Written only by SetDeckButtonState.
	/// </summary>
	protected bool mButtonSelectDeckEnabled = true;
	
	protected FSprite mButtonPlayPicture;
	protected FUIButton mButtonPlay;
	protected FSprite mLockedImage;
	/// <summary>
	/// Glow effect that the constructor never attaches; Fill and ShowCancelButton attach it to the
	/// panel or detach it.
	/// </summary>
	protected FGameObjectNode mButtonPlayHighlight;
	
	protected FUIButton mButtonCancel;
	
	/// <summary>
	/// When true, Fill shows the cancel button in place of the play button, lock image and glow;
	/// ShowCancelButton sets it.
	/// </summary>
	protected bool mCancelMode = false;
	
	/// <summary>
	/// Only when true does the constructor create the play picture and the duel chest widgets.
	/// </summary>
	protected bool mHomePage = false;
	/// <summary>
	/// When set, the play button stays visible with the lock image on it, and a tap plays "UIFail"
	/// and raises the play-disabled event instead of the play event.
	/// </summary>
	protected bool mButtonPlayAlternateDiable = false;

	/// <summary>
	/// Locked disables the play button in Fill, hides the select-deck header, and makes a
	/// deck-selection tap play an error sound.
	/// </summary>
	protected bool mLocked = false;
	/// <summary>
	/// From Fill; when false, HandleSelectDeck returns at once and the header shows campaign or
	/// challenge text instead of the select prompt.
	/// </summary>
	protected bool mDeckSelectAllowed = false;
	
	/// <summary>
	/// Multicast delegates filled through the Add*Event methods and invoked only when non-null.
	/// </summary>
	protected Action mDeckChangedEvent;
	protected Action mPlayEvent;
	protected Action mPlayDisabledEvent;
	protected Action mCancelEvent;

	protected FUIButton mDuelChestButton = null;
	protected FGameObjectNode mDuelChestHighlight = null;
	protected FSprite mDuelChestForeground = null;
	protected FLabel mDuelChestButtonTitle = null;
	protected FUIProgressBar mDuelChestProgress = null;
	protected FLabel mDuelChestText = null;
	/// <summary>
	/// DBID of the chest whose sprite and title are shown. -1 matches no chest, so the first chest
	/// seen by UpdateDualChest sets the sprite and title.
	/// </summary>
	protected int mDuelChestDBID = -1;
	/// <summary>
	/// Forces UpdateDualChest's parenting pass on its next run even if the chest state is
	/// unchanged.
	/// </summary>
	private bool mRefreshDuelChestState = true;
	/// <summary>
	/// State that the last parenting pass was applied for; compared each frame to detect a change.
	/// </summary>
	private FPlayerMeta.DuelChestState mLastUIDuelChestState = FPlayerMeta.DuelChestState.NoChest;
	protected FSprite mDuelChestCountBackground;
	protected FLabel mDuelChestCountText;
	
	/// <summary>
	/// homePage decides whether the picture and duel chest widgets exist. Nothing is positioned
	/// here until a Layout method is called.
	/// </summary>
	public FPanelPlayDeck(string name, bool homePage, string backgroundName) : base(name)
	{
		mHomePage = homePage;
	
		// Background.
		mBackgroundCollider = new FUICollider(this.Name + ".BackgroundCollider", false);
		mBackgroundCollider.SetParent(this);
		mBackground1 = new FSlicedSprite(this.Name + ".Background1", backgroundName, -1);
		mBackground1.SetParent(this);
		
		// Not attached yet; Fill attaches it only when there is a deck.
		mDeckEntry = new FDeckPickerEntry2(this.Name + ".DeckEntry", HandleSelectDeckCollider, false, -1, null, false);
		
		// Fills the same slot as the deck entry and is shown instead of it when Fill gets a null
		// deck.
		mSelectDeckButton = new FUIButton(this.Name + ".SelectDeckButton");
		mSelectDeckButton.SetBackground("SpindleButtonBlue.png");
		mSelectDeckButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mSelectDeckButton.AddHandleRelease(HandleSelectDeckButton);
		mSelectDeckButton.SetText(FLoc.GetString("SelectDeckButton", false), "DefaultStyleStroke", 48, 0);
		mSelectDeckButton.ClearTooltip();
		mSelectDeckButton.AddSmartTooltipLine("PanelPlayDeck.PickDeckButton.Rollover.Title");
		mSelectDeckButton.AddSmartTooltipLine("PanelPlayDeck.PickDeckButton.Rollover.Details");
		mSelectDeckButton.TooltipDock = OuterDock.Top;
		mSelectDeckButton.SetParent(this);
		
		mSelectDeckBackground = new FSlicedSprite(this.Name + ".SelectDeckBackground", "TextBackTitle.png", -1);
		mSelectDeckBackground.SetParent(this);
		
		mSelectDeckLabel = new FLabel(this.Name + ".SelectDeckLabel", "DefaultStyle", FLoc.GetString("DeckBuilder.ButtonSelectDeck", false), 24f, true, true, false);
		mSelectDeckLabel.Color = FColorNames.Get("UIDetail");
		mSelectDeckLabel.SetParent(mSelectDeckBackground);
		// Expanded to its parent's bounds, so the label follows the header background wherever a
		// layout docks it.
		mSelectDeckLabel.ExpandToFill(mSelectDeckBackground);
		
		// Only home-page panels get the picture here; LayoutPractice creates it if it is missing.
		if (mHomePage)
		{
			mButtonPlayPicture = new FSprite(this.Name + ".PlayPicture", "DuelBattle000.png");
			mButtonPlayPicture.SetParent(this);
		}
	
		mButtonPlay = new FUIButton(this.Name + ".Play");
		mButtonPlay.SetBackground("PlayButton.png");
		mButtonPlay.SetForegroundColor(FColorNames.Get("UIBody"));
		mButtonPlay.AddHandleRelease(HandleButtonPlay);
		mButtonPlay.SetText(FLoc.GetString("DuelButton", false), "DefaultStyleStrokeDrop", 72, 0);
		mButtonPlay.SetParent(this);

		// Not attached here; the highlight rules in Fill decide when it appears.
		mButtonPlayHighlight = new FGameObjectNode("Prefabs/UI/FXHomeBoxGlow");
		mButtonPlayHighlight.Scale = 0.6f;

		mLockedImage = new FSprite(this.Name + ".LockedImage", "Lock2.png");
		// A child of the play button, so it moves with the button and disappears whenever the
		// button is detached.
		mLockedImage.SetParent(mButtonPlay);

		// Every layout docks this in the same rectangle as the play button; Fill and
		// ShowCancelButton detach whichever of the two is not in use.
		mButtonCancel = new FUIButton(this.Name + ".Play");
		mButtonCancel.SetBackground("CancelButton.png");
		mButtonCancel.SetForegroundColor(FColorNames.Get("UIBody"));
		mButtonCancel.AddHandleRelease(HandleButtonCancel);
		mButtonCancel.SetText(FLoc.GetString("CancelButton", false), "DefaultStyleStrokeDrop", 72, 0);
		mButtonCancel.SetParent(this);

		// Every later use of the duel chest widgets checks mDuelChestButton for null first,
		// because they exist only on the home page.
		if (mHomePage)
		{
			// The button itself is not attached here; LayoutHomePage attaches it only while the
			// DuelChests feature is available.
			mDuelChestButton = new FUIButton(name + ".DuelChestButton");
			mDuelChestButton.SetBackground("OpenPackBorder.png");
			mDuelChestButton.AddHandleRelease(HandleDuelChestButton);
			mDuelChestHighlight = new FGameObjectNode("Prefabs/UI/FXChestsHighlight");
			mDuelChestForeground = new FSprite("DuelChest001.png");
			mDuelChestForeground.SetParent(mDuelChestButton);
			// A negative X scale mirrors the chest art horizontally.
			mDuelChestForeground.ScaleX = -1f;
			mDuelChestButtonTitle = new FLabel(
				name + ".DuelChestTitle",
				"DefaultStyleStroke",
				FLoc.GetString("DuelChest.Title", false),
				36f);
			mDuelChestButtonTitle.Color = FColorNames.Get("UITitle");
			mDuelChestButtonTitle.SetParent(mDuelChestButton);
			mDuelChestProgress = new FUIProgressBar(
				this.Name + ".DuelChestProgress",
				"ProgressBack2.png",
				"Progress2.png",
				"Progress2.png");
			mDuelChestProgress.SetBackgroundColor(FColorNames.Get("UIDuelChestProgress"));
			mDuelChestProgress.DefaultForegroundColor = FColorNames.Get("UIDuelChestProgress");
			mDuelChestProgress.DefaultMidgroundColor = FColorNames.Get("UIDuelChestProgress");
			mDuelChestProgress.SetParent(mDuelChestButton);
			mDuelChestText = new FLabel(
				name + ".DuelChestText",
				"DefaultStyleStroke",
				String.Empty,
				24);
			mDuelChestText.Color = FColorNames.Get("UIBody");
			mDuelChestText.SetParent(mDuelChestButton);
			mDuelChestDBID = -1;
			// HUD supplies a notification count label and its background through the out
			// parameters; only the background is attached to the chest button here.
			FApp.HUD.AllocateNewCount(
				this.Name + ".DuelChestNotif",
				out mDuelChestCountText,
				out mDuelChestCountBackground);
			mDuelChestCountBackground.SetParent(mDuelChestButton);
		}
	}
	
	public Vector2 Size { get { return mSize; } }
	public FUIButton ButtonPlay { get { return mButtonPlay; } }
	public FDeckPickerEntry2 SelectDeckEntry { get { return mDeckEntry; } }
	public FUIButton ButtonSelectDeck { get { return mSelectDeckButton; } }
	/// <summary>
	/// Null unless the panel was built for the home page.
	/// </summary>
	public FUIButton DuelChestButton {  get { return mDuelChestButton; } }

	/// <summary>
	/// Removing before adding means calling one of these methods twice with the same delegate still
	/// leaves a single subscription.
	/// </summary>
	public void AddDeckChangedEvent(Action a) { mDeckChangedEvent -= a; mDeckChangedEvent += a; }
	public void AddPlayEvent(Action a) { mPlayEvent -= a; mPlayEvent += a; }
	public void AddPlayDisabledEvent(Action a) { mPlayDisabledEvent -= a; mPlayDisabledEvent += a; }
	public void AddCancelEvent(Action a) { mCancelEvent -= a; mCancelEvent += a; }

	public void SetBackground(string backgroundName)
	{
		if (mBackground1 != null)
		{
			mBackground1.SetSprite(backgroundName);
		}
	}
	
	public void SetBackgroundVisible(bool v)
	{
		if (mBackground1 != null)
		{
			mBackground1.Visible = v;
		}
	}
	
	/// <summary>
	/// Story layout puts a wide play button at the bottom with the deck entry above it. For width
	/// 600 the button is 420 by 128, its text area 388 by 128, and the deck entry 504 by 232.
	/// </summary>
	public void LayoutStory(Vector2 size, bool isChallenge)
	{
		mSize = size;
		mMode = Modes.Story;
		mIsChallenge = isChallenge;
		
		mBackgroundCollider.DockInside(this, InnerDock.Center, mSize);
		mBackground1.DockInside(this, InnerDock.Center, new Vector2(mSize.x, mSize.y));
		
		// The size of the active full-screen duel button.
		Vector2 playButtonSize = new Vector2(mSize.x - 180f, 128f);
		Vector2 playButtonTextExtents = new Vector2(playButtonSize.x - 32f, playButtonSize.y);
		
		mButtonPlay.DockInside(this, InnerDock.Bottom, playButtonSize, 0f, 32f);
		mButtonPlay.SetTextExtents(playButtonTextExtents, new Vector2(0f, 8f));
		
		mButtonCancel.DockInside(this, InnerDock.Bottom, playButtonSize, 0f, 32f);
		mButtonCancel.SetTextExtents(playButtonSize, new Vector2(0f, 8f));
		// The glow is docked even while detached, so it is already positioned when Fill attaches
		// it.
		mButtonPlayHighlight.DockInside(mButtonPlay, InnerDock.Center, playButtonSize, 0f, 0f);
		
		mDeckEntry.ItemSize = new Vector2(mSize.x - 96f, 232f);
		mDeckEntry.DockOutside(mButtonPlay, OuterDock.Top, mDeckEntry.ItemSize, 0f, 48f);
		mDeckEntry.Layout();
		// Same slot and size as the deck entry, so whichever of the two Fill shows occupies the
		// same place.
		mSelectDeckButton.DockOutside(mButtonPlay, OuterDock.Top, mDeckEntry.ItemSize, 0f, 48f);
		// Header is 32 narrower than the entry and overlaps its top by 8.
		mSelectDeckBackground.DockOutside(mDeckEntry, OuterDock.Top, new Vector2(mDeckEntry.ItemSize.x - 32f, 48f), 0f, -8f);
		
		// Story mode has no picture, so an existing one is detached.
		if (mButtonPlayPicture != null)
		{
			mButtonPlayPicture.Unparent();
		}
	}
	
	/// <summary>
	/// Home layout places the header, deck entry and duel chest in the left half and the picture
	/// with its play button in the right half.
	/// </summary>
	public void LayoutHomePage(Vector2 size)
	{
		mSize = size;
		mMode = Modes.HomePage;
		mIsChallenge = false;
		
		mBackgroundCollider.DockInside(this, InnerDock.Center, mSize);
		mBackground1.DockInside(this, InnerDock.Center, new Vector2(mSize.x, mSize.y));
		
		Vector2 deckChooseSize = new Vector2(420f, 48f);
		// Offset width/4 minus half the box width centres the 420-wide header on the first quarter
		// line; for width 1600 it is 400 - 210 = 190.
		mSelectDeckBackground.DockInside(this, InnerDock.TopLeft, deckChooseSize, mSize.x / 4f - deckChooseSize.x / 2f, -64f);
		mDeckEntry.ItemSize = new Vector2(452f, 232f);
		mDeckEntry.DockOutside(mSelectDeckBackground, OuterDock.Bottom, mDeckEntry.ItemSize, 0f, 8f);
		mDeckEntry.Layout();
		mSelectDeckButton.DockOutside(mSelectDeckBackground, OuterDock.Bottom, mDeckEntry.ItemSize, 0f, 0f);

		// Positions the chest only if the feature is on and the widgets were created.
		if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DuelChests)
			&& mDuelChestButton != null)
		{
			Vector2 duelChestPageSize = new Vector2(360f, 200f);
			mDuelChestButton.SetParent(this);
			// The same width/4 centring as the header; for width 1600 it is 400 - 180 = 220.
			mDuelChestButton.DockInside(this, InnerDock.Top, duelChestPageSize, mSize.x / 4f - duelChestPageSize.x / 2f, 52f);
			mDuelChestHighlight.DockInside(mDuelChestButton, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f);
			mDuelChestButtonTitle.DockInside(mDuelChestButton, InnerDock.Right, 174f, 96, -16, -24);
			mDuelChestForeground.DockInside(mDuelChestButton, InnerDock.Center, 210f, 210f, -32, 0);
			mDuelChestProgress.DockInside(mDuelChestButton, InnerDock.BottomRight, 154, 48, -24, 28);
			mDuelChestText.DockInside(mDuelChestButton, InnerDock.BottomRight, 154, 48, -24, 28);
			mDuelChestCountBackground.DockInside(mDuelChestButton, InnerDock.Right, new Vector2(48, 48), 0, 0);
		} 

		// The play and cancel buttons are docked to the picture, so without a picture this layout
		// leaves them where an earlier layout put them.
		if (mButtonPlayPicture != null)
		{
			Vector2 pictureSize = new Vector2(500f, 500f);
			// Offset is -width/4 plus half the picture width; for width 1600 it is -400 + 250 =
			// -150.
			mButtonPlayPicture.DockInside(this, InnerDock.Right, pictureSize, -mSize.x / 4f + pictureSize.x / 2f, -50);
			
			// The size of the active full-screen duel button.
			Vector2 playButtonSize = new Vector2(320f, 160f);
			Vector2 playButtonTextExtents = new Vector2(playButtonSize.x - 32f, playButtonSize.y);
			mButtonPlay.DockInside(mButtonPlayPicture, InnerDock.Bottom, playButtonSize, 0f, 32f);
			mButtonPlay.SetTextExtents(playButtonTextExtents, new Vector2(0f, 8f));
			
			mButtonCancel.DockInside(mButtonPlayPicture, InnerDock.Bottom, playButtonSize, 0f, 32f);
			mButtonCancel.SetTextExtents(playButtonTextExtents, new Vector2(0f, 8f));
			mButtonPlayHighlight.DockInside(mButtonPlay, InnerDock.Center, playButtonSize, 0f, 0f);
			
			// Only this layout positions the lock image on the play button.
			mLockedImage.DockInside(mButtonPlay, InnerDock.Right, 96f, 96f, 24f, 24f);
		}
	}
	
	/// <summary>
	/// Practice layout shrinks the background and its collider to 90% of the size and uses its own
	/// divisors for the left and right columns.
	/// </summary>
	public void LayoutPractice(Vector2 size)
	{
		mSize = size;
		mMode = Modes.Practice;
		mIsChallenge = false;
		
		mBackgroundCollider.DockInside(this, InnerDock.Center, mSize * 0.9f);
		mBackground1.DockInside(this, InnerDock.Center, mSize * 0.9f);
		
		Vector2 deckChooseSize = new Vector2(420f, 48f);
		// For width 1600 the X offset is 1600/4.4 - 420/3.2, about 363.6 - 131.3 = 232.4.
		mSelectDeckBackground.DockInside(this, InnerDock.TopLeft, deckChooseSize, mSize.x / 4.4f - deckChooseSize.x / 3.2f, -128);
		mDeckEntry.ItemSize = new Vector2(452f, 232f);
		mDeckEntry.DockOutside(mSelectDeckBackground, OuterDock.Bottom, mDeckEntry.ItemSize, 0f, 8f);
		mDeckEntry.Layout();
		mSelectDeckButton.DockOutside(mSelectDeckBackground, OuterDock.Bottom, mDeckEntry.ItemSize, 0f, 0f);

		// Practice panels built without homePage have no picture yet, so it is created on first
		// use.
		if (mButtonPlayPicture == null)
		{
			mButtonPlayPicture = new FSprite(this.Name + ".PlayPicture", "DuelBattle000.png");
		}
		// Attaches it again if it is detached, for example after LayoutStory.
		if (!mButtonPlayPicture.HasParent)
		{
			mButtonPlayPicture.SetParent(this);
		}
		// The picture may have been attached after the button, so the button is raised to draw
		// above it.
		mButtonPlay.MoveToTop();
		
		Vector2 pictureSize = new Vector2(500f, 500f);
		// For width 1600 the offset is -1600/3.6 + 250, about -194.4.
		mButtonPlayPicture.DockInside(this, InnerDock.Right, pictureSize, -mSize.x / 3.6f + pictureSize.x / 2f, -44);
		
		// The size of the active full-screen duel button.
		Vector2 playButtonSize = new Vector2(320f, 160f);
		Vector2 playButtonTextExtents = new Vector2(playButtonSize.x - 32f, playButtonSize.y);
		mButtonPlay.DockInside(mButtonPlayPicture, InnerDock.Bottom, playButtonSize, 0f, 32f);
		mButtonPlay.SetTextExtents(playButtonTextExtents, new Vector2(0f, 8f));
		
		mButtonCancel.DockInside(mButtonPlayPicture, InnerDock.Bottom, playButtonSize, 0f, 32f);
		mButtonCancel.SetTextExtents(playButtonTextExtents, new Vector2(0f, 8f));
		mButtonPlayHighlight.DockInside(mButtonPlay, InnerDock.Center, playButtonSize, 0f, 0f);
	}
	
	/// <summary>
	/// Stores the deck and the selection flag, then sets which children are attached. A null deck
	/// shows the select-deck button, shows the header only if selection is allowed, hides the entry
	/// and glow, and returns without changing the play or cancel buttons or their enabled state.
	/// </summary>
	public void Fill(FSimDeck deck, bool deckSelectAllowed)
	{
		mDeck = deck;
		mDeckSelectAllowed = deckSelectAllowed;
		if (mDeck == null)
		{
			if (mDeckSelectAllowed)
			{
				mSelectDeckLabel.Text = FLoc.GetString("DeckBuilder.ButtonSelectDeck", false);
				mSelectDeckBackground.SetParent(this);
			}
			else
			{
				mSelectDeckBackground.Unparent();
			}
			
			mSelectDeckButton.SetParent(this);
			
			mDeckEntry.Unparent();
			
			mButtonPlayHighlight.Unparent();
			return;
		}
		else
		{
			// This keeps the enabled flag set through SetPlayButtonState: a non-null deck enables
			// the button only when that flag is set and it is not locked.
			mButtonPlay.Enable(mButtonPlayEnabled && !mLocked, false);
			
			mDeckEntry.SetParent(this);
			// The second argument is the inverse of deckSelectAllowed.
			mDeckEntry.SetData(mDeck, !deckSelectAllowed);
			
			// The deck entry now fills this slot.
			mSelectDeckButton.Unparent();
			
			// A locked panel shows no header at all, whatever the selection flag.
			if (mLocked)
			{
				mSelectDeckBackground.Unparent();
			}
			else
			{
				if (mDeckSelectAllowed)
				{
					mSelectDeckLabel.Text = FLoc.GetString("DeckBuilder.ButtonSelectDeck", false);
				}
				else
				{
					if (mIsChallenge)
					{
						mSelectDeckLabel.Text = FLoc.GetString("Solo.ChallengeDeck", false);
					}
					else
					{
						mSelectDeckLabel.Text = FLoc.GetString("Solo.CampaignDeck", false);
					}
				}
				mSelectDeckBackground.SetParent(this);
			}
			
			// The play and cancel choice is made only for a non-null deck; with a null deck the
			// buttons keep their current attachment.
			if (mCancelMode == false)
			{
				mButtonCancel.Unparent();
				
				if (mButtonPlayWantsHighlight && mButtonPlayCanHighlight)
				{
					mButtonPlayHighlight.SetParent(this);
				}
				else
				{
					mButtonPlayHighlight.Unparent();
				}
				
				mButtonPlay.SetParent(this);
				// Raised after the glow is attached, so the button draws above the glow.
				mButtonPlay.MoveToTop();
				
				// The lock image follows the alternate-disable flag, not mLocked.
				if (mButtonPlayAlternateDiable)
				{
					mLockedImage.SetParent(mButtonPlay);
				}
				else
				{
					mLockedImage.Unparent();
				}
			}
			else
			{
				mButtonCancel.SetParent(this);
				
				mButtonPlay.Unparent();
				mLockedImage.Unparent();
				mButtonPlayHighlight.Unparent();
			}
		}
		
		// Reached only with a deck, keeping the entry above the buttons attached before it.
		mDeckEntry.MoveToTop();
	}
	
	public void SetPlayButtonString(string playButtonString)
	{
		// Changes only the label text; font and size stay as set in the constructor.
		mButtonPlay.SetText(playButtonString);
	}
	
	/// <summary>
	/// Stores all four flags and enables the button from playButtonEnabled alone, then calls Fill.
	/// With a deck, Fill re-enables it only if it is not locked: enabled true and locked true ends
	/// disabled. With a null deck, the value set here stands.
	/// </summary>
	public void SetPlayButtonState(bool playButtonEnabled, bool locked, bool highlightPlayButton, bool playButtonAlternateDisable = false)
	{
		mButtonPlayWantsHighlight = highlightPlayButton;
		mButtonPlayEnabled = playButtonEnabled;
		mLocked = locked;
		mButtonPlayAlternateDiable = playButtonAlternateDisable;
		
		mButtonPlay.Enable(mButtonPlayEnabled, false);
		
		Fill(mDeck, mDeckSelectAllowed);
	}
	
	/// Deeper pages shouldn't highlight the play button
	public void SetPageDepth(int depth)
	{
		// Depth 0 or 1 may show the glow; depth 2 or more never does.
		mButtonPlayCanHighlight = depth <= 1;
		
		// Re-applies the stored flags so the new highlight permission takes effect through Fill.
		SetPlayButtonState(mButtonPlayEnabled, mLocked, mButtonPlayWantsHighlight, mButtonPlayAlternateDiable);
	}
	
	/// <summary>
	/// Has no effect until Fill has stored a deck, and the next Fill call re-decides the header's
	/// visibility.
	/// </summary>
	public void SetDeckButtonState(bool deckButtonEnabled)
	{
		if (mDeck == null)
		{
			return;
		}
		
		mButtonSelectDeckEnabled = deckButtonEnabled;
		
		if (mButtonSelectDeckEnabled == true)
		{
			mSelectDeckBackground.SetParent(this);
		}
		else
		{
			mSelectDeckBackground.Unparent();
		}
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Removing first keeps a single update subscription if the panel is added to the stage
		// more than once.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		// Stops the per-frame chest refresh while the panel is off stage.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		UpdateDualChest();
	}
	
	/// <summary>
	/// Runs every frame while on stage. It always refreshes the chest text, but attaches or
	/// detaches parts only when the state changed or a refresh is forced.
	/// </summary>
	protected void UpdateDualChest()
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return;
		}
		
		if (mDuelChestButton != null)
		{
			if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DuelChests))
			{
				FDuelChest duelChest;
				FPlayerMeta.DuelChestState duelChestState = playerMeta.GetDuelChestState(
					out duelChest);
				
				// Sprite and title are replaced only when a different chest appears, not every
				// frame.
				if (duelChest != null && duelChest.DBID != mDuelChestDBID)
				{
					mDuelChestForeground.SetSprite(duelChest.Image);
					mDuelChestDBID = duelChest.DBID;
					mDuelChestButtonTitle.Text = FLoc.GetString(string.Format("DuelChest.VisibleName.Button.{0}", duelChest.Name));
				}
				
				if (duelChestState == FPlayerMeta.DuelChestState.Complete)
				{
					mDuelChestText.Text = FLoc.GetString("DuelChest.Complete");
				}
				else if (duelChestState == FPlayerMeta.DuelChestState.Cooldown)
				{
					mDuelChestText.Text = playerMeta.DuelChestCooldown.GetTimeLeft();
				}
				else if (duelChestState == FPlayerMeta.DuelChestState.Normal)
				{
					// Progress is floored to whole percent before being turned into a 0 to 1
					// fraction: 7 points of 30 gives 23.3, then 23, then 0.23.
					int duelChestProgressPct = Mathf.FloorToInt(100f * (playerMeta.DuelChestPoints / (float)duelChest.Capacity));
					float pct = (duelChestProgressPct) / 100f;
					mDuelChestText.Text = FLoc.Format(
						"DuelChest.ProgressXOfY",
						playerMeta.DuelChestPoints,
						duelChest.Capacity);
					mDuelChestProgress.SetPercentage(pct, force: true, skipTween: true);
				}
				else if (duelChestState == FPlayerMeta.DuelChestState.NoChest)
				{
					mDuelChestText.Text = string.Empty;
				}
				
				// only do this while visible, and then only if the duel chest state has changed
				if (mRefreshDuelChestState || mLastUIDuelChestState != duelChestState)
				{
					mRefreshDuelChestState = false;
					mLastUIDuelChestState = duelChestState;
					
					if (duelChestState == FPlayerMeta.DuelChestState.Complete)
					{
						mDuelChestHighlight.SetParent(mDuelChestButton);
						mDuelChestHighlight.MoveToBottom();
						mDuelChestForeground.SetParent(mDuelChestButton);
						mDuelChestButtonTitle.SetParent(mDuelChestButton);
						mDuelChestText.SetParent(mDuelChestButton);
						mDuelChestProgress.Unparent();
						mDuelChestCountBackground.SetParent(mDuelChestButton);
						// A complete chest shows a count of 1 on the notification badge.
						mDuelChestCountText.Text = "1";
					}
					else if (duelChestState == FPlayerMeta.DuelChestState.Cooldown)
					{
						mDuelChestHighlight.Unparent();
						mDuelChestForeground.SetParent(mDuelChestButton);
						mDuelChestButtonTitle.SetParent(mDuelChestButton);
						mDuelChestText.SetParent(mDuelChestButton);
						mDuelChestProgress.Unparent();
						mDuelChestCountBackground.Unparent();
					}
					else if (duelChestState == FPlayerMeta.DuelChestState.Normal)
					{
						mDuelChestHighlight.Unparent();
						mDuelChestForeground.SetParent(mDuelChestButton);
						mDuelChestButtonTitle.SetParent(mDuelChestButton);
						mDuelChestProgress.SetParent(mDuelChestButton);
						mDuelChestText.SetParent(mDuelChestButton);
						mDuelChestCountBackground.Unparent();
					}
					else if (duelChestState == FPlayerMeta.DuelChestState.NoChest)
					{
						mDuelChestHighlight.Unparent();
						// NoChest detaches the whole button; the other branches attach only its
						// parts, so the button itself is attached again only by LayoutHomePage.
						mDuelChestButton.Unparent();
						mDuelChestProgress.Unparent();
						mDuelChestCountBackground.Unparent();
					}
				}
			}
			else
			{
				// With the feature off, the button is hidden and the next pass is forced, so parts
				// are re-attached if the feature comes back.
				mRefreshDuelChestState = true;
				mDuelChestButton.Unparent();
			}
		}
	}

	/// <summary>
	/// Both tap handlers ignore their arguments and share HandleSelectDeck.
	/// </summary>
	protected void HandleSelectDeckCollider(FUICollider collider, bool isValid)
	{
		HandleSelectDeck();
	}
	
	protected void HandleSelectDeckButton(FUIButton button, FTouch touch)
	{
		HandleSelectDeck();
	}
	
	/// <summary>
	/// Does nothing unless selection is allowed. When locked it plays an error sound; otherwise it
	/// opens the deck picker and subscribes DeckChanged before finishing the picker.
	/// </summary>
	protected void HandleSelectDeck()
	{
		if (!mDeckSelectAllowed)
		{
			return;
		}
		
		if (mLocked == true)
		{
			FApp.SoundManager.PlaySoundSet("UIError");
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			
			if (FApp.PlayerMeta == null)
			{
				return;
			}
			
			FApp.SoundManager.PlaySoundSet("UIButton");
			
			FPageDeckPicker page = FApp.HUD.StartDeckPicker();
			page.AddChoiceChangedEvent(DeckChanged);
			FApp.HUD.FinishDeckPicker(page);
		}
	}
	
	/// <summary>
	/// Ignores empty names, missing player data and the deck that is already current; otherwise it
	/// asks the meta manager to switch decks.
	/// </summary>
	protected void DeckChanged(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.SimDecks == null)
		{
			return;
		}
		
		if (FApp.PlayerMeta.SimDecks.CurrentDeckName == name)
		{
			return;
		}
		
		FApp.MetaManager.CallSetCurrentDeck(name, DeckChangedCallback);
	}
	
	protected void DeckChangedCallback(FMetaCommand command, FMetaCommandResult result)
	{
		// Raised whatever the command result was.
		if (mDeckChangedEvent != null)
		{
			mDeckChangedEvent();
		}
	}
	
	#region Play Deck

	protected void HandleButtonPlay(FUIButton button, FTouch touch)
	{
		// Checked before the deck, so a panel with alternate disable set fails with "UIFail" even
		// when it has no deck.
		if (mButtonPlayAlternateDiable)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			
			if (mPlayDisabledEvent != null)
			{
				mPlayDisabledEvent();
			}
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UI.PlayDeck.Play");
		
		// Note that we assume that the deck is valid, since FSimDeck can only be constructed with a valid deck
		if (mDeck == null)
		{
			// Without a deck, the play sound still plays, then an error dialog appears and no play
			// event is raised.
			FApp.HUD.OpenOkDialog(
				FLoc.GetString("PlayDeck.InvalidDeck.Title"),
				FLoc.GetString("PlayDeck.InvalidDeck.Body"),
				null, null, null);
			return;
		}
		
		if (mPlayEvent != null)
		{
			mPlayEvent();
		}
	}

	protected void HandleButtonCancel(FUIButton button, FTouch touch)
	{
		// Cancel reuses the play sound set.
		FApp.SoundManager.PlaySoundSet("UI.PlayDeck.Play");
		
		if (mCancelEvent != null)
		{
			mCancelEvent();
		}
	}
	
	/// <summary>
	/// Repeats Fill's play and cancel switch without needing a deck. When showing play, it attaches
	/// the glow if allowed but does not detach it otherwise.
	/// </summary>
	protected void ShowCancelButton(bool show)
	{
		if (show == true)
		{
			mCancelMode = true;
			
			mButtonCancel.SetParent(this);
			mButtonCancel.MoveToTop();
			
			mButtonPlay.Unparent();
			mButtonPlayHighlight.Unparent();
			mLockedImage.Unparent();
		}
		else
		{
			mCancelMode = false;
			
			mButtonCancel.Unparent();
			
			if (mButtonPlayWantsHighlight && mButtonPlayCanHighlight)
			{
				mButtonPlayHighlight.SetParent(this);
			}
			
			mButtonPlay.SetParent(this);
			mButtonPlay.MoveToTop();

			if (mButtonPlayAlternateDiable)
			{
				mLockedImage.SetParent(mButtonPlay);
			}
			else
			{
				mLockedImage.Unparent();
			}
		}
	}
	
	/// <summary>
	/// Changes only whether the cancel button is enabled, not whether it is attached.
	/// </summary>
	public void EnableCancelButton(bool enable)
	{
		mButtonCancel.Enable(enable, false);
	}
	
	public void SwitchToCancelButton()
	{
		ShowCancelButton(true);
	}
	public void SwitchToPlayButton()
	{	
		ShowCancelButton(false);
	}
	
	#endregion Play Deck
	
	#region Duel Chest
	
	/// <summary>
	/// Re-reads the chest state at tap time rather than trusting the last UI state, then branches
	/// into a details dialog, a skip-cooldown offer or a claim request.
	/// </summary>
	protected void HandleDuelChestButton(FUIButton button, FTouch touch)
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null)
		{
			return;
		}
		
		FDuelChest duelChest;
		FPlayerMeta.DuelChestState duelChestState = playerMeta.GetDuelChestState(out duelChest);
		if (duelChestState == FPlayerMeta.DuelChestState.NoChest)
		{
			// should only have an active button if we can get a valid state
			return;
		}

		if (duelChest == null)
		{
			return;
		}
		
		if (duelChestState == FPlayerMeta.DuelChestState.Normal)
		{
			// Normal state only shows progress details, including the time left on this chest's
			// cooldown.
			FApp.SoundManager.PlaySoundSet("UIButton");
			string visibleName = FLoc.GetString(string.Format("DuelChest.VisibleName.{0}", duelChest.Name));
			string bodyText =
				FLoc.Format("DuelChest.Progress.Details", visibleName, playerMeta.DuelChestPoints, duelChest.Capacity) +
				"\n\n" +
				FLoc.GetString("DuelChest.Progress.Details01") +
				"\n\n" +
				FLoc.Format("DuelChest.Progress.Details02", FApp.PlayerMeta.GetCooldown(duelChest.Name).GetTimeLeft());
			FApp.HUD.OpenOkDialog(
				visibleName,
				bodyText,
				null, null, null);
		}
		else if (duelChestState == FPlayerMeta.DuelChestState.Cooldown)
		{
			// Returns before any sound or dialog when TryConcernBlock(true) reports true.
			if (FApp.MetaManager.TryConcernBlock(true))
			{
				return;
			}
			
			FApp.SoundManager.PlaySoundSet("UIFail");
			// Upper bound for the skip; it stays 0 when the player's chest DBID matches no chest,
			// which forces the skip time to 0.
			int cooldown = 0;
			FDuelChest duelChestWithCooldown = TangoMeta.FMeta.RewardChestManager.GetDuelChestByDBID(playerMeta.DuelChestDBID);
			if (duelChestWithCooldown != null)
			{
				cooldown = duelChestWithCooldown.Cooldown;
			}
			// This looks a little weird, but basically we don't want to ever send anything that isn't going to be in a valid
			//	range between 0 and the max allowable time to skip for this chest,
			// and it's theoretically possible that the DuelChestCooldown may be later than the current time but shouldn't
			//	actually be skipped because it's not aligned with the daily reset time (whether because of testing it not
			//	or a change in UTC time or whatever)
			int ffSeconds = Mathf.Clamp(
				Mathf.CeilToInt((float)(playerMeta.DuelChestCooldown - FApp.UtcNow).TotalSeconds),
				0,
				cooldown);
			
			// Runs when Yes is pressed, pricing the ffSeconds value captured at tap time and
			// sending the fast-forward only if the player has that many gems.
			Action YesAndHasGems = () =>
			{
				int ffGems = playerMeta.GetDuelChestFastForwardGemCost(ffSeconds);
				if (FApp.PlayerMeta.Gems >= ffGems)
				{
					FApp.MetaManager.CallDuelChestFastForward(ffSeconds, DuelChestFastForwardComplete);
				}
				else
				{
					// Used for both the Yes button and the back action, so either one opens the
					// gem store.
					Action NoGems = () =>
					{
						FApp.HUD.PageBlade.GoToBuyGemsPage();
					};
					FApp.HUD.OpenYesNoDialog(
						FLoc.GetString("DuelChest.NotEnoughGems"),
						FLoc.GetString("DuelChest.GoToStorePrompt"),
						FLoc.GetString("YesButton"),
						NoGems,
						FLoc.GetString("NoButton"),
						null,
						NoGems,
						null,
						FUIPage.TransitionStyles.Fade,
						FPageOkDialog.AndroidBackButtonType.Button1
						);
				}
			};

			FApp.HUD.OpenDuelChestFFDialog(
				duelChest,	// chest
				FLoc.GetString("DuelChest.SkipNowTitle"),  // Title
				string.Empty, // body text
				FLoc.GetString("YesButton"), // button0text
				YesAndHasGems, // button0event
				FLoc.GetString("CancelButton"),	// button1text
				null,	// button1event
				null,	// backbuttonevent
				null,	// setup
				FUIPage.TransitionStyles.Fade,
			    FPageOkDialog.AndroidBackButtonType.Button1);
		}
		else if (duelChestState == FPlayerMeta.DuelChestState.Complete)
		{
			// Claiming needs the same TryConcernBlock check, then a live connection; the request
			// carries the current UTC time.
			if (FApp.MetaManager.TryConcernBlock(true))
			{
				return;
			}
			
			if (FApp.HUD.PageMultiplayer.CheckIsConnected() == false)
			{
				return;
			}
			
			FApp.SoundManager.PlaySoundSet("UIButton");
			FApp.MetaManager.CallClaimDuelChest(System.DateTime.UtcNow, HandleClaimDuelChestResult);
		}
	}

	/// <summary>
	/// Shows a completion dialog only on success, and only if the player data and the chest can be
	/// found; a failure shows nothing here.
	/// </summary>
	protected void DuelChestFastForwardComplete(
		FMetaCommand command,
		FMetaCommandResult result)
	{
		if (result.WasSuccessful())
		{
			FPlayerMeta meta = FApp.PlayerMeta;
			if (meta == null)
			{
				return;
			}

			FRewardChestManager metaDuelChestManager = TangoMeta.FMeta.RewardChestManager;
			if (metaDuelChestManager == null)
			{
				return;
			}

			FDuelChest duelChest = metaDuelChestManager.GetDuelChestByDBID(meta.DuelChestDBID);
			if (duelChest == null)
			{
				return;
			}

			string visibleName = FLoc.GetString(string.Format("DuelChest.VisibleName.{0}", duelChest.Name));
			FApp.HUD.OpenOkDialog(
				FLoc.Format("DuelChest.Cooldown.Complete.Title", visibleName),
				FLoc.Format("DuelChest.Cooldown.Complete.Description", visibleName),
				null,
				null,
				null);
		}
	}

	protected void HandleClaimDuelChestResult(
		FMetaCommand command,
		FMetaCommandResult result )
	{
		FMetaCommandClaimDuelChestResult claimResult = result as FMetaCommandClaimDuelChestResult;
		// A result of the wrong type is treated the same as a failed claim.
		if (claimResult == null || !claimResult.WasSuccessful())
		{
			FCoreUtil.Warning("Error claiming duelc hest.  Validity={0}, Detail={1}", result.Validity.ToString(), result.Detail);
			FApp.HUD.OpenOkDialog(
				FLoc.GetString("DuelChest.Claim.Error.Title"),
				FLoc.GetString("DuelChest.Claim.Error.Details"),
				null,
				null,
				null);
			return;
		}
		
		// Cleared first so that only this claim's loot is shown.
		FApp.HUD.PageRewards.ClearRewards();

		string openingTitle = string.Empty;
		FDuelChest duelChest = TangoMeta.FMeta.RewardChestManager.GetDuelChestByDBID(claimResult.DuelChestDBID);
		if (duelChest != null)
		{
			openingTitle = FLoc.Format("DuelChest.Opening.Specific", FLoc.GetString(string.Format("DuelChest.VisibleName.{0}", duelChest.Name)));
		}
		// Falls back to a generic title when the claimed chest's DBID matches no chest.
		if (string.IsNullOrEmpty(openingTitle))
		{
			openingTitle = FLoc.GetString("DuelChest.Opening.Generic");
		}
		
		FApp.HUD.PageRewards.AddRewards(claimResult.LootResults, true);
		FApp.HUD.PageRewards.SetupDisplay(openingTitle, "Good", true);
		FApp.HUD.PageRewards.ShowStats = false;
		FApp.HUD.PushPage(FApp.HUD.PageRewards, doTransition: true);

		if (FApp.HUD.PageBlade.CurrentFlow == FlowProgress.PunchCardDaily)
		{
			// During the daily punch-card flow, pressing continue on the rewards page also
			// completes that flow.
			FApp.HUD.PageRewards.ContinuePressAction += FApp.HUD.PageBlade.DailyChestAnnounceFlowComplete;
		}
		
		// Saves player data after the rewards page is pushed, then refreshes the deck builder if
		// it is on stage and the open-pack button.
		FApp.PlayerData.Save();
		if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.OnStage)
		{
			FApp.HUD.PageDeckBuilder.HandleNewItems();
		}
		FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
	}
	
	#endregion Duel Chest
}
