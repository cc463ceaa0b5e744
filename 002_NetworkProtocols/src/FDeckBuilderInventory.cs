/*
 * Builds and runs the card inventory grid of the deck-building screen: a horizontal, paginated
 * scroll list of card entries, with filter, sort and search buttons above it, left and right
 * arrows beside it and a page-count label below. Fill walks the global proto-card table and keeps
 * a card only if it is deck-usable, is not a house power, is owned (unless mAllCards), matches the
 * current deck's faction, and passes every filter tag. It then insertion-sorts the kept cards by
 * mSort and recycles entry nodes from two pools into the list. Layout sizes cards from the
 * available area and re-docks every widget, but skips that work when the size and deck-builder
 * mode have not changed. Filter, sort and search changes come in through AddFilterTag,
 * RemoveFilterTag, ToggleFilterTag, SetSort and HandleSearchReturn, and each one leads to a
 * refill. SyncCommandBar must run after any page change so that the arrows, the page label and the
 * per-entry colliders match the visible page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using TangoSim;

public class FDeckBuilderInventory : FNode
{
	/// <summary>
	/// Sort modes for Fill's insertion sort. GetSortRestrictions reads the optional
	/// DeckBuilderSortRestriction attribute placed on a member.
	/// </summary>
	public enum ListSorts
	{
		/// <summary>
		/// CanFuse is the only member carrying a restriction, so GetSortRestrictions returns
		/// {"Fusion"} for it and null for every other mode.
		/// </summary>
		[DeckBuilderSortRestriction(new string[]{"Fusion"})]
		CanFuse,
		IncreasingCost, 
		DecreasingCost, 
		IncreasingRarity, 
		DecreasingRarity, 
		Alphabetical,
		/// <summary>
		/// Cards flagged as new inventory sort first, and the rest sort alphabetically by visible
		/// name.
		/// </summary>
		New
	}
	
	/// <summary>
	/// Handed to every entry that Fill has to construct because the unused pool is empty.
	/// </summary>
	protected IDeckBuilderCardEntryRecipient mEntryRecipient = null;
	
	/// <summary>
	/// Parented to parentNode rather than to this node, and receives the press, move, release and
	/// cancel signals used for swipe paging.
	/// </summary>
	protected FUICollider mBackgroundCollider = null;
	
	protected Vector2 mSize = Vector2.zero;
	/// <summary>
	/// Layout returns early on any non-positive size, so the zero start value never equals a valid
	/// size and the first real Layout always runs in full.
	/// </summary>
	protected Vector2 mLastSize = Vector2.zero;
	protected int mLastDeckBuilderMode = -1;
	/// <summary>
	/// Plain tags require the card to have that tag, "Not." tags exclude cards that have it, and a
	/// "Search." tag holds the search term. "AllMyCards" and "AllCards" are never stored here; they
	/// set the two booleans below instead.
	/// </summary>
	protected List<string>	mFilterTags = new List<string>();
	protected ListSorts mSort = ListSorts.IncreasingCost;
	
	protected FSlicedSprite mCardsBackground = null;
	protected FUIButton mButtonFilter = null;
	protected FUIButton mFilterBackground = null;
	protected FLabel mFilterLabel = null;
	protected FUIButton mButtonSort = null;
	protected FUIButton mSortBackground = null;
	protected FLabel mSortLabel = null;
	protected FNode mSearchNode = null;
	/// <summary>
	/// The current search term, mirrored on the deck builder page as the filter "Search."+term.
	/// </summary>
	protected string mButtonSearchText = string.Empty;
	protected string mFilterText = string.Empty;
	protected string mSortText = string.Empty;
	protected FLabel mCardCountLabel = null;
	protected FPanelTextEntry mTextEntry = null;
	protected FUIButton mButtonSearch = null;
	protected FLabel mButtonSearchLabel = null;
	protected FUIScrollListGrid mList = null;
	protected Vector2 mListSize = Vector2.zero;
	protected Vector2 mListEntrySize = Vector2.zero;
	protected int mUniqueKey = -1;
	/// <summary>
	/// When set, Fill no longer hides cards of other non-neutral factions, but unowned cards stay
	/// hidden.
	/// </summary>
	protected bool mAllMyCards = false;
	/// <summary>
	/// When set, Fill drops both the faction rule and the owned-count rule, so every deck-usable
	/// card is listed.
	/// </summary>
	protected bool mAllCards = false;
	
	protected FUIButton mListLeftButton = null;
	protected FUIButton mListRightButton = null;

    /// <summary>
    /// Filled by the first pass of Fill: owned copies capped at each card's DeckLimit, summed over
    /// cards that pass the faction and tag filters, whether or not they are owned.
    /// </summary>
    protected int mOwnedCount = 0;
	protected int mTotalCount = 0;

	/// <summary>
	/// Set from GetFilterString at the end of every Fill.
	/// </summary>
	protected string mCommandBarString = string.Empty;
	
	/// <summary>
	/// Scratch list that Fill clears and rebuilds in sorted order on each call.
	/// </summary>
	protected List<FSimProtoCard> mTempCards = new List<FSimProtoCard>();

	/// <summary>
	/// Entry nodes currently in the list. Their order matches the list's item order, which
	/// ScrollToCard relies on.
	/// </summary>
	protected List<FDeckBuilderInventoryEntry> mUsedEntries = new List<FDeckBuilderInventoryEntry>();
	/// <summary>
	/// Pool of detached entries that Fill reuses before it constructs new ones.
	/// </summary>
	protected List<FDeckBuilderInventoryEntry> mUnusedEntries = new List<FDeckBuilderInventoryEntry>();
	
	protected Vector2 mSwipeStart = Vector2.zero;
	/// <summary>
	/// Fraction of screen width a release must travel to count as a swipe. For example, at a width
	/// of 1920 the threshold is 96 pixels.
	/// </summary>
	protected float mSwipeDistPercent = 0.05f;
	
	public FDeckBuilderInventory(  FNode parentNode, IDeckBuilderCardEntryRecipient entryRecipient, int uniqueKey, string name )
		: base( name )
	{
		mEntryRecipient = entryRecipient;
		mUniqueKey = uniqueKey;
		
		SetParent( parentNode );
		
		// A cancelled touch is routed to HandlePressEnd too, so a long enough drag still turns the
		// page even if the touch is cancelled.
		mBackgroundCollider = new FUICollider( Name + ".BackgroundCollider", false );
		mBackgroundCollider.SetParent( parentNode );
		mBackgroundCollider.AddSignalPress( HandlePressStart );
		mBackgroundCollider.AddSignalMove( HandlePressMove );
		mBackgroundCollider.AddSignalRelease( HandlePressEnd );
		mBackgroundCollider.AddSignalCancel( HandlePressEnd );

		mCardsBackground = new FSlicedSprite( Name + ".CardsBG", "DialogBackground003.png" );
		mCardsBackground.SetParent( this );

		mSearchNode = new FNode( Name + ".BottomBackground" );
		mSearchNode.SetParent( this );
		
		mCardCountLabel = new FLabel( Name + ".CardCount", "DefaultStyle", string.Empty, 36f, true );
		mCardCountLabel.Color = FColorNames.Get( "UIDetail" );
		mCardCountLabel.Justify(FNode.Sides.Right, FNode.Sides.Top);
		mCardCountLabel.SetParent( this );
		
		mFilterBackground = new FUIButton( Name + ".FilterBackground" );
		mFilterBackground.SetBackground( "TextBackTitle.png" );
		mFilterBackground.SetParent( this );
		// The background pill and the small icon button both open the filter menu, so the whole
		// control responds to a press.
		mFilterBackground.AddHandleRelease( HandleButtonFilter );
		mFilterBackground.ClearTooltip();
		mFilterBackground.AddSmartTooltipLine( "CardFilterButton.Rollover.Title" );
		mFilterBackground.AddSmartTooltipLine( "CardFilterButton.Rollover.Details" );
		mFilterBackground.TooltipDock = OuterDock.Left;
		
		mFilterLabel = new FLabel(Name+".FilterText", "DefaultStyle", FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.AllCards", false ), 36f, true );
		mFilterLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
		mFilterLabel.SetParent( this );
		
		mButtonFilter = new FUIButton( Name + ".ButtonFilter" );
		mButtonFilter.SetBackground( "SpindleButtonFilter.png" );
		mButtonFilter.AddHandleRelease( HandleButtonFilter );
		mButtonFilter.SetParent( this );
		mButtonFilter.ClearTooltip();
		mButtonFilter.AddSmartTooltipLine( "CardFilterButton.Rollover.Title" );
		mButtonFilter.AddSmartTooltipLine( "CardFilterButton.Rollover.Details" );
		mButtonFilter.TooltipDock = OuterDock.Left;
		
		mSortBackground = new FUIButton( Name + ".SortBackground" );
		mSortBackground.SetBackground( "TextBackTitle.png" );
		mSortBackground.SetParent( this );
		// The sort controls follow the same pattern: both the background and the icon call
		// HandleButtonSort.
		mSortBackground.AddHandleRelease( HandleButtonSort );
		mSortBackground.ClearTooltip();
		mSortBackground.AddSmartTooltipLine( "CardSortButton.Rollover.Title" );
		mSortBackground.AddSmartTooltipLine( "CardSortButton.Rollover.Details" );
		mSortBackground.TooltipDock = OuterDock.Left;
		
		mSortLabel = new FLabel(Name+".SortText", "DefaultStyle", FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Sort", false ), 36f, true );
		mSortLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
		mSortLabel.SetParent( this );
		
		
		mButtonSort = new FUIButton( Name + ".ButtonSort" );
		mButtonSort.SetBackground( "SpindleButtonSort.png" );
		mButtonSort.AddHandleRelease( HandleButtonSort );
		mButtonSort.SetParent( this );
		mButtonSort.ClearTooltip();
		mButtonSort.AddSmartTooltipLine( "CardSortButton.Rollover.Title" );
		mButtonSort.AddSmartTooltipLine( "CardSortButton.Rollover.Details" );
		mButtonSort.TooltipDock = OuterDock.Left;
		
		mButtonSearch = new FUIButton( Name + ".SearchButton" );
		mButtonSearch.SetBackground( "TextBackTitle.png" );
		mButtonSearch.SetParent( this );
		mButtonSearch.AddHandleRelease( HandleButtonSearch );

		mButtonSearchLabel = new FLabel( Name + ".ButtonSearchText", "DefaultStyle", FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Search", false ), 36f, true );
		mButtonSearchLabel.Justify(FNode.Sides.Left, FNode.Sides.Top);
		// Parented to the search button rather than to this node, so it is docked relative to the
		// button.
		mButtonSearchLabel.SetParent( mButtonSearch );
		
		mList = new FUIScrollListGrid(Name+".List", FUIScrollListGrid.Orientations.Horizontal, false );
		mList.AddSignalDeselect( HandleEntryDeselect, 100.0f );
		mList.ItemMargin = Vector2.zero;
		mList.Paginated = true;
		// Keeps the arrows, the page label and the entry colliders in step whenever the list
		// scrolls, including drag scrolling that does not go through PageLeft or PageRight.
		mList.ScrolledEvent += SyncCommandBar;
        mList.DefaultAnimationSpeed = 3500;
		mList.SetParent( this );
		mList.Collider.PassThrough = true;
		mList.ExtendClippingMarginBottom = -60;
		mList.ExtendClippingMarginLeft = -6f;
		mList.ExtendClippingMarginRight = 10f;

		mListLeftButton = new FUIButton( Name + ".ListLeftButton" );
		mListLeftButton.SetBackground( "DialogWoodArrow.png" );
		mListLeftButton.AddHandleRelease( HandleButtonListLeft );
		mListLeftButton.ColliderScale = new Vector2(1.5f, 1.5f);
		mListLeftButton.SetParent( this );
		
		mListRightButton = new FUIButton( Name + ".ListRightButton" );
		mListRightButton.SetBackground( "DialogWoodArrow.png" );
		// The right arrow reuses the left arrow art, mirrored by a negative X scale. ScaleNormal
		// and ScalePressed also keep X negative so the press animation does not flip it back.
		mListRightButton.ScaleX = -1f;
		mListRightButton.ScaleNormal = new Vector2(-1, 1);
		mListRightButton.ScalePressed = new Vector2(-0.95f, 0.95f);
		mListRightButton.ColliderScale = new Vector2(1.5f, 1.5f);
		mListRightButton.AddHandleRelease( HandleButtonListRight );
		mListRightButton.SetParent( this );


		mAllMyCards = false;
		mAllCards = false;
		
		mSort = ListSorts.IncreasingCost;
	}

	public Vector2 Size
	{
		get
		{
			return mSize;
		}
	}

	public ListSorts Sort
	{
		get
		{
			return mSort;
		}
	}

	public Vector2 ListEntrySize
	{
		get
		{
			return mListEntrySize;
		}
	}

	public FUIScrollListGrid List
	{
		get
		{
			return mList;
		}
	}
	
	/// <summary>
	/// Stores the size and re-docks the background on every valid call. The full layout runs only
	/// when force is set or when the size or the deck builder's Mode differs from the last full
	/// layout.
	/// </summary>
	public void Layout( Vector2 size, bool force = false )
	{
		if (size.x <= 0f || size.y <= 0f)
		{
			return;
		}
		
		mSize = size;
		mCardsBackground.DockInside( this, InnerDock.Center, mSize, 0f, 0f );
		if (!force && mSize == mLastSize && FApp.HUD.PageDeckBuilder.Mode == mLastDeckBuilderMode)
		{
			return;
		}
		
		mLastSize = mSize;
		mLastDeckBuilderMode = FApp.HUD.PageDeckBuilder.Mode;
		
		// Width left for card columns: 192 for the list's side margins plus a further 48, with 128
		// taken off the height.
		Vector2 tooltipBounds = new Vector2(mSize.x - 192f - 48f, mSize.y - 128f);
		
		// Remembers the first item on the current page so the same cards stay in view after the
		// list is resized.
		int newIndex = -1;
		if (mList.NumberPages > 0)
		{
			newIndex = mList.GetFirstItemIndexOnPage(mList.CurrentPage);
		}

		float cardAreaHeight =  mSize.y - 156;
		mListSize = new Vector2(mSize.x - 192f, cardAreaHeight);
		
		int maxItemsVertical = 2;

		// Two rows: subtract margins, 18 per row and 100, then halve. For example, mSize.y 900
		// gives a list height of 744 and (744 - 0 - 36 - 100) / 2 = 304. The next line then gives
		// a width of floor(304 / 420 * 300) = 217 at the 300:420 card aspect.
		float cardHeight = (mListSize.y - ( mList.ItemMargin.y * (maxItemsVertical - 1)) - (18 * maxItemsVertical) - 100f) / maxItemsVertical;
		cardHeight = Mathf.Floor(cardHeight);
		float cardWidth = Mathf.Floor(cardHeight / 420f * 300f);
		
		// Makes sure at least four columns fit. With mSize.x 1000 the bound is 760, and 760 / 217
		// ≈ 3.5, so the width becomes 190 and the height 190 * 420 / 300 = 266.
		if((tooltipBounds.x / cardWidth) < 4)
		{
			cardWidth = tooltipBounds.x / 4;
			cardHeight = cardWidth * 420f / 300f; 
		}
		
		mListEntrySize = FDeckBuilderInventoryEntry.CalculateSize(cardWidth, cardHeight );
		// mListSize is replaced by what the list's CreateSize returns for this entry size, then
		// grown by 10.
		mListSize = mList.CreateSize( mListSize, mListEntrySize, Vector2.zero );
		mListSize.y += 10;
		
		mBackgroundCollider.DockInside( this, InnerDock.Center, mSize, Vector2.zero );
		mBackgroundCollider.MoveToBottom();
		mList.UpdateSizes( mListSize, mListEntrySize, new Vector2(mListSize.x, 32f) );
		mList.DockInside( mCardsBackground, InnerDock.Center, mListSize, 0f, -30f );
		mList.LayoutListContents(true, false);
		
		Vector2 arrowSize = new Vector2(96f, 96f);
	    // The top bar spans the width between the two 96-wide arrows, less 32.
	    Vector2 topBarSize = new Vector2(mSize.x - (arrowSize.x * 2f) - 32f, FUITitleBar.cDefaultHeight - 16f);
		mListLeftButton.DockInside( mCardsBackground, InnerDock.Left, arrowSize, 24f, -4f );	
		mListRightButton.DockInside( mCardsBackground, InnerDock.Right, arrowSize, -24f, -4f );		
		
		Vector2 buttonSize = new Vector2(256f, 64f);
		Vector2 searchButtonSize = new Vector2(384f, buttonSize.y);
		
		mSearchNode.DockInside( mCardsBackground, InnerDock.Top, topBarSize, 40, -32f );
		mCardCountLabel.DockInside( mCardsBackground, InnerDock.Bottom, new Vector2(384, 48), 0f, 24 );
		mFilterBackground.DockInside( mSearchNode, InnerDock.Right, buttonSize, -16f, 0f );
		mFilterLabel.DockInside( mFilterBackground, InnerDock.Center, buttonSize.x - 60, buttonSize.y, 24f, 0f );
		mButtonFilter.DockInside( mFilterBackground, InnerDock.Left, 72f, 72f, -36f, 0 );
		// Sort and search are docked outside the control to their left with a -56 offset, so each
		// one overlaps its neighbour slightly.
		mSortBackground.DockOutside( mFilterBackground, OuterDock.Right, buttonSize, -56f, 0f );
		mSortLabel.DockInside( mSortBackground, InnerDock.Center, buttonSize.x - 60, buttonSize.y, 24f, 0f );
		mButtonSort.DockInside( mSortBackground, InnerDock.Left, 72f, 72f, -36f, 0 );
		mButtonSearch.DockOutside( mSortBackground, OuterDock.Right, searchButtonSize, -56f, 0f );
		mButtonSearchLabel.DockInside( mButtonSearch, InnerDock.Center, searchButtonSize.x - 24f, searchButtonSize.y, 0f, 0f );

		// Re-enables filter and sort, which EnableSortButton and EnableFilterButton may have
		// turned off.
		mButtonFilter.Enable( true );
		mButtonSort.Enable( true );
		
		MarkDirtyRecursive();
		
		// Stops any scroll animation, then returns to the page that holds the remembered item, or
		// to page 0 if the list was empty.
		mList.StopMovement();
		if (newIndex >= 0)
		{
			mList.ScrollToIndex( newIndex, false );
		}
		else
		{
			mList.ScrollToPage( 0, false );
		}
		
		// Runs after the scroll so the arrows and the "page x of y" label reflect the restored
		// page.
		SyncCommandBar();
		
		UpdateSortText();
		UpdateFilterText();
	}
	
	public void UpdateFilterText()
	{
		// Only card-type tags change the label, checked in order hero, spell, gear, so hero wins
		// if several are present. Power, "Not." and "Search." tags leave the "all cards" text.
		mFilterText = FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.AllCards", false );
		if (mFilterTags != null)
		{
			if (mFilterTags.Contains("SummonCard"))
			{
				mFilterText = FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.HeroCards", false );
			}
			else if (mFilterTags.Contains("SpellCard"))
			{
				mFilterText = FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.SpellCards", false );
			}
			else if (mFilterTags.Contains("GearCard"))
			{
				mFilterText = FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.GearCards", false );
			}
		}
		
		mFilterLabel.Text = mFilterText;
	}
	
	public void UpdateSortText()
	{
		// The localization key is built from the enum name, for example
		// "DeckBuilder.Sort.IncreasingCost". An empty lookup falls back to the generic "Sort"
		// label.
		mSortText = FLoc.GetString( "DeckBuilder.Sort."+mSort, true );
		if (string.IsNullOrEmpty(mSortText))
		{
			mSortLabel.Text = FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Sort", false );
		}
		else
		{
			mSortLabel.Text = mSortText;
		}
	}
	
	public void UpdateSearch()
	{
		// Reads the term back from the deck builder page rather than from this object, so the
		// button shows the page's value, or the placeholder when it is empty.
		mButtonSearchText = FApp.HUD.PageDeckBuilder.GetFilterSearchText();
		
		if (string.IsNullOrEmpty(mButtonSearchText))
		{
			mButtonSearchLabel.Text = FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Search", false );
		}
		else
		{
			mButtonSearchLabel.Text = mButtonSearchText;
		}
	}

	protected void HandleButtonResetSearch( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
		ResetSearch();
	}
	
	/// <summary>
	/// Removes the page's search filter and clears the local term. It does not refresh the label;
	/// UpdateSearch does that.
	/// </summary>
	protected void ResetSearch()
	{
		if (string.IsNullOrEmpty(mButtonSearchText) == false)
		{
			FApp.HUD.PageDeckBuilder.HandleRemoveFilter("Search."+mButtonSearchText);
		}
		
		mButtonSearchText = string.Empty;
	}
	
	protected void HandleButtonSearch( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
		// The keyboard reports didFinish, which is inverted into canceled. The current term
		// pre-fills the keyboard.
		FApp.HUD.PageKeyboard.OpenKeyboard( (didFinish, text) => HandleSearchReturn(text, !didFinish ), FKeyboardOptions.Default, mButtonSearchText, FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Search.Title", false ) );
	    
	}
	
	/// <summary>
	/// Acts only when the keyboard was not cancelled and the text changed. A term with characters
	/// other than letters, digits or whitespace shows an error and returns straight away, which
	/// skips the close and label refresh at the end.
	/// </summary>
	protected void HandleSearchReturn( string resultString, bool canceled )
	{
        FApp.SoundManager.PlaySoundSet( "UIButton" );
		
		if (canceled == false)
		{
			if (resultString != mButtonSearchText)
			{
				if (FCoreUtil.IsAlphanumericOrWhitespace(resultString) == false)
				{
					FApp.HUD.PageGenericError.TurnOnMessage( FLoc.GetString( "DeckBuilder.InventorySortMenu.Error.SpecialCharacters", false ), true, 2.0f );
					if (mTextEntry != null)
					{
						mTextEntry.SetText(string.Empty);
					}
					
					return;
				}
				
				// The old "Search." filter is removed before the new one is added, so at most one
				// search filter exists. For example, "orc" then "elf" removes "Search.orc" and
				// adds "Search.elf". An empty result only removes the old one.
				if (string.IsNullOrEmpty(mButtonSearchText) == false)
				{
					FApp.HUD.PageDeckBuilder.HandleRemoveFilter("Search."+mButtonSearchText);
				}
				
				mButtonSearchText = resultString;
				
				if (string.IsNullOrEmpty(mButtonSearchText) == false)
				{
					FApp.HUD.PageDeckBuilder.HandleAddFilter("Search."+mButtonSearchText, false);
				}
			}
		}
		
		if (mTextEntry != null)
		{
			mTextEntry.Close();
		}
		
		UpdateSearch();
	}
	
	/// <summary>
	/// True only while this node and the text entry panel are both on stage.
	/// </summary>
	public bool IsTextEntryOn()
    {
        if (OnStage == false)
            return false;
		
        if (mTextEntry != null && mTextEntry.OnStage == true)
			return true;
		else
			return false;
	}
	
	/// <summary>
	/// This node consumes no input itself; touches are handled by its colliders and buttons.
	/// </summary>
	public override bool HandleInput()
    {
		return false;
	}

	protected void HandleToggleSearchCancel( FUIButton button, FTouch touch )
	{
		// Returns silently, with no sound, when no search is active.
		if (string.IsNullOrEmpty(mButtonSearchText) == true)
        {
			return;
        }
		
        FApp.SoundManager.PlaySoundSet( "UIButton" );

		if (string.IsNullOrEmpty(mButtonSearchText) == false)
		{
			FApp.HUD.PageDeckBuilder.HandleRemoveFilter("Search."+mButtonSearchText);
			mButtonSearchText = string.Empty;
		}		

		UpdateSearch();
	}
	
	public void HandlePressStart( FUICollider coll, FTouch touch )
	{
		// Start point for the horizontal swipe test in HandlePressEnd.
		mSwipeStart = touch.Position;
	}
	
	/// <summary>
	/// Left empty; paging is decided only on release.
	/// </summary>
	public void HandlePressMove( FUICollider coll, FTouch touch )
	{
		
	}
	
	public void HandlePressEnd( FUICollider coll, FTouch touch )
	{
		// Only X movement counts. For example, at a screen width of 1920 a release 150 pixels left
		// of the start exceeds the 96-pixel threshold and calls PageRight. A drag to the right
		// calls PageLeft, and any shorter drag does nothing.
		float swipeDiff = touch.Position.x - mSwipeStart.x;

		if (Mathf.Abs(swipeDiff) < (mSwipeDistPercent * Futile.Screen.Width) )
        {
            return;
        }
        else
        {
            if (swipeDiff > 0f)
            {
                //Left
                PageLeft();
            }
            else
            {
                //Right
                PageRight();
            }
        }		
	}
	/// <summary>
	/// Rebuilds the list from scratch. cardDetailSetting is passed to every entry. Returns with the
	/// list unchanged when there is no player meta.
	/// </summary>
	public void Fill( bool maintainScrollIndex, bool cardDetailSetting = true )
    {
        FVisCard.Modes mode = FVisCard.Modes.Self;

        if (FApp.PlayerMeta == null)
        {
            return;
        }

        FSimFaction currentDeckFaction = null;
        // The current deck's faction is used below to hide cards of other non-neutral factions.
        // With no deck, no faction filtering happens.
        FSimDeck currentDeck = FApp.HUD.PageDeckBuilder.GetCurrentDeck();
        if (currentDeck != null)
        {
            currentDeckFaction = FSimFactionManager.GetFactionByDBID(currentDeck.FactionID);
        }

        //Do an initial pass to determine how many owned and how many total
        mOwnedCount = 0;
		mTotalCount = 0;
		// The first pass counts owned and total copies for the cards that pass the faction and tag
		// filters. It does not skip unowned cards, so totals cover the whole collection and not
		// just the listed cards.
		for (int cardIndex = 0; cardIndex < FSimProtoCardManager.ProtoCardsByID.Count; ++cardIndex)
		{
			FSimProtoCard card = FSimProtoCardManager.ProtoCardsByID[cardIndex];
			if (card == null)
			{
				continue;
			}
			
			if (card.UseableInPlayerDecks == false || card.Rarity < 0)
			{
				continue;
			}
			
			if (card.IsTag("HousePowerCard"))
			{
				continue;
			}

			int cardOwnedCount = FApp.PlayerMeta.CardsOwned( card.Name );
			int cardLimit = card.DeckLimit;
			// Ownership is capped at the deck limit. For example, owning 5 copies of a card with a
			// limit of 3 counts as 3 owned out of 3.
			if (cardOwnedCount > cardLimit)
			{
				cardOwnedCount = cardLimit;
			}

			FSimFaction cardFaction = FSimFactionManager.GetFactionByDBID(card.FactionID);
			// Skips a card only when neither "all" flag is set, the deck and card factions are
			// both known, they differ, and the card's faction is not neutral.
			if ((mAllMyCards == false) && (mAllCards == false) && (currentDeckFaction != null) && (cardFaction != null) && (cardFaction != currentDeckFaction) && (cardFaction.Neutral == false))
			{
				continue;
			}

			if (!CheckFilterTags(card, cardFaction))
			{
				continue;
			}

			{
				mOwnedCount += cardOwnedCount;
				mTotalCount += cardLimit;
			}

		}

		// Name of the first card on the current page, used after the rebuild to scroll back to the
		// page holding that card.
		string oldRepCard = string.Empty;
		
		if (mList.NumberPages > 0)
		{
			int oldFirstItemIndex = mList.GetFirstItemIndexOnPage( mList.CurrentPage );
			if (oldFirstItemIndex >= 0)
			{
				FDeckBuilderInventoryEntry oldFirstItem = mList.GetItem( oldFirstItemIndex ) as FDeckBuilderInventoryEntry;
				if (oldFirstItem != null && oldFirstItem.SimProtoCard != null)
				{
					oldRepCard = oldFirstItem.SimProtoCard.Name;
				}
			}

            // The arrows are re-attached here, and the end of Fill may detach them again if only
            // one page results.
            mListLeftButton.SetParent(this);
            mListRightButton.SetParent(this);
            
		}



        mTempCards.Clear();
		
		int collectSum = 0;
		int cardNumOwned = 0;
		int totalNumCards = 0;
				
		for (int cardIndex = 0; cardIndex < FSimProtoCardManager.ProtoCardsByID.Count; ++cardIndex)
		{
			FSimProtoCard card = FSimProtoCardManager.ProtoCardsByID[cardIndex];
			if (card == null)
			{
				continue;
			}
			
			if (card.UseableInPlayerDecks == false || card.Rarity < 0)
			{
				continue;
			}
			
			if (card.IsTag("HousePowerCard"))
			{
				continue;
			}

			int cardOwnedCount = FApp.PlayerMeta.CardsOwned( card.Name );
			int shardCount = FApp.PlayerMeta.ShardsOwned( card.Name );
			int cardLimit = card.DeckLimit;
	 
			if (cardOwnedCount > cardLimit)
			{
				cardOwnedCount = cardLimit;
			}

			// Unowned cards are shown only with mAllCards; mAllMyCards does not bring them in.
			if (cardOwnedCount <= 0 && !mAllCards)
			{
				continue;
			}
			
			FSimFaction cardFaction = FSimFactionManager.GetFactionByDBID(card.FactionID);
			if ((mAllMyCards == false) && (mAllCards == false) && (currentDeckFaction != null) && (cardFaction != null) && (cardFaction != currentDeckFaction) && (cardFaction.Neutral == false))
			{
				continue;
			}
			
			if (!CheckFilterTags(card, cardFaction))
			{
				continue;
			}
						
			// Insertion sort: the card goes before the first existing card that should follow it,
			// or is appended. Inside the switch, continue moves on to the next existing card and
			// break leaves only the switch; the found check then ends the scan. For example, costs
			// [2,3,5] plus a new 3 give [2,3,3,5].
			bool found = false;
			for (int tempIndex = 0; tempIndex < mTempCards.Count; ++tempIndex)
			{
				FSimProtoCard tempCard = mTempCards[tempIndex];
				switch (mSort)
				{
				case ListSorts.IncreasingCost:
					// Using <= and >= in the cost and rarity cases places equal keys after
					// existing ones, so ties keep the table's order.
					if (tempCard.Cost <= card.Cost)
					{
						continue;
					}
					mTempCards.Insert( tempIndex, card );
					found = true;
					break;
				case ListSorts.DecreasingCost:
					if (tempCard.Cost >= card.Cost)
					{
						continue;
					}
					mTempCards.Insert( tempIndex, card );
					found = true;
					break;
				case ListSorts.IncreasingRarity:
					if (tempCard.Rarity <= card.Rarity)
					{
						continue;
					}
					mTempCards.Insert( tempIndex, card );
					found = true;
					break;
				case ListSorts.DecreasingRarity:
					if (tempCard.Rarity >= card.Rarity)
					{
						continue;
					}
					mTempCards.Insert( tempIndex, card );
					found = true;
					break;
				case ListSorts.Alphabetical:
					// Equal names stop the scan, so a card with the same visible name goes before
					// the existing one.
					if (string.Compare(FVisCard.GetVisibleName(tempCard), FVisCard.GetVisibleName(card)) < 0)
					{
						continue;
					}
					mTempCards.Insert( tempIndex, card );
					found = true;
					break;
				case ListSorts.New:
					// A new card goes in front of the first non-new card, keeping its order among
					// other new cards. A non-new card passes every new card and then sorts
					// alphabetically.
					if (FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, tempCard.DBID) == true)
                    {
						continue;
                    }
					if (FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, card.DBID) == false && string.Compare(FVisCard.GetVisibleName(tempCard), FVisCard.GetVisibleName(card)) < 0)
                    {
						continue;
                    }
					mTempCards.Insert( tempIndex, card );
					found = true;
					break;
				case ListSorts.CanFuse:
					// Descending fusable amount; ties keep table order.
					if (FApp.PlayerMeta.AmountCanFuse(tempCard) >= FApp.PlayerMeta.AmountCanFuse(card))
                    {
						continue;
                    }
					mTempCards.Insert( tempIndex, card );
					found = true;
					break;
				// An unmatched mode leaves found false, so cards are appended in table order.
				default:
					break;
				}
				if (found == true)
				{
					break;
				}
			}
			if (found == false)
			{
				mTempCards.Add( card );
			}

			totalNumCards += cardOwnedCount;
			++collectSum;
			cardNumOwned += shardCount;
		}
		
		int newIndex = -1;
		bool selectedCardInList = false;
		
		mList.RemoveItems( false );
		// Every used entry is detached, and the entries are pushed onto the pool in reverse.
		// Popping from the end below hands them back in their old order: used [A,B,C] pushes
		// C,B,A, and the pops return A, then B, then C.
		for (int unusedIndex = 0; unusedIndex < mUsedEntries.Count; ++unusedIndex)
		{
			mUsedEntries[unusedIndex].Unparent();
			mUsedEntries[unusedIndex].RemoveConstraints();
			mUnusedEntries.Add(mUsedEntries[mUsedEntries.Count - unusedIndex - 1]);
		}
		mUsedEntries.Clear();
		for (int tempIndex = 0; tempIndex < mTempCards.Count; ++tempIndex)
		{
			FSimProtoCard card = mTempCards[tempIndex];
			
			FDeckBuilderInventoryEntry newEntry = null;
			if (mUnusedEntries.Count > 0)
			{
				int index = mUnusedEntries.Count - 1;
				newEntry = mUnusedEntries[index];
				mUnusedEntries.RemoveAt(index);
			}
			else
			{
				// A new entry is constructed only when the pool is exhausted, which happens when
				// this fill lists more cards than any earlier one.
				newEntry = new FDeckBuilderInventoryEntry( mEntryRecipient, mUniqueKey, tempIndex, cardDetailSetting, mode );
			}
			
			mUsedEntries.Add( newEntry );
			newEntry.SetProtoCard( card, cardDetailSetting, mode );
			newEntry.MarkDirtyRecursive();
			mList.AddItem( newEntry );
			
			// Records where the remembered card now sits, so the scroll below can return to its
			// page.
			if (oldRepCard == card.Name)
			{
				selectedCardInList = true;
				newIndex = tempIndex;
			}
		}

		// The list is laid out and scrolled only after Layout has given it a positive size. The
		// arrows stay attached only when there is more than one page.
		if (mSize.x > 0f && mSize.y > 0f)
		{
			mList.LayoutListContents( true, false );
			mList.StopMovement();
			if (newIndex >= 0 && selectedCardInList)
			{
				mList.ScrollToIndex( newIndex, false );
			}
			else
			{
				mList.ScrollToPage( 0, false );
			}

			if(mList.NumberPages > 1)
			{
				mListLeftButton.SetParent(this);
				mListRightButton.SetParent(this);
			}
			else
			{
				mListLeftButton.Unparent();
				mListRightButton.Unparent();
			}
		}
		
		UpdateFilterText();
		
		// The command-bar text, the filter label and the arrow and page state are refreshed after
		// every rebuild.
		string newCommandString = GetFilterString();
		
		mCommandBarString = newCommandString;

		SyncCommandBar();
    }
	
	/// <summary>
	/// Every tag must pass (AND). A card passes only if it satisfies each tag in turn, and an empty
	/// tag list lets every card through.
	/// </summary>
	protected bool CheckFilterTags(FSimProtoCard simProtoCard, FSimFaction simProtoCardFaction)
	{
		bool valid = true;
		
		for (int index = 0; index < mFilterTags.Count; ++index)
		{
			string tag = mFilterTags[index];
			// A search term matches, case-insensitively after trimming, against the card's visible
			// name or search details, its faction name, its rarity name, its class and search tag
			// names, and the summoned unit's class tags and melee or ranged type. It also matches
			// the equipped gear's melee or ranged type. The first match passes this tag.
			if (tag.Contains("Search."))
			{
				string searchTerm = tag.Replace("Search.", string.Empty).Trim().ToLower();
				
				string simProtoCardName = FLocUtil.VisibleName(simProtoCard).ToLower();
				string simProtoCardDetails = FLocUtil.SearchDetails(simProtoCard).ToLower();
				
				if (simProtoCardName.Contains(searchTerm) || simProtoCardDetails.Contains(searchTerm))
				{
					continue;
				}
				
				if (simProtoCardFaction != null)
				{
					string simProtoCardFactionName = FLocUtil.VisibleName(simProtoCardFaction).ToLower();
					if (simProtoCardFactionName.Contains(searchTerm))
	    			{
						continue;
					}
				}
				
				FSimProtoCardRarity simProtoCardRarity = FSimProtoCardManager.GetCardRarity( simProtoCard.Rarity );
				if (simProtoCardRarity != null)
				{
					string simProtoCardRarityName = FLocUtil.VisibleName(simProtoCardRarity).ToLower();
					if (simProtoCardRarityName.Contains(searchTerm))
	    			{
						continue;
					}
				}
				
				bool containsClassTagName = false;
				for (int tagIndex = 0; tagIndex < simProtoCard.ClassTagIDs.Count; ++tagIndex)
				{
					// Tag names are localized through "VisibleClass."+name, so the search compares
					// against the text the player sees rather than internal tag names.
					string tagName = FLoc.GetString( "VisibleClass."+FSimTagManager.GetTagName(simProtoCard.ClassTagIDs[tagIndex]), false ).ToLower();
					if (tagName.Contains(searchTerm))
	    			{
						containsClassTagName = true;
						break;
					}
				}
				
				if (!containsClassTagName)
				{
    				for (int tagIndex = 0; tagIndex < simProtoCard.SearchTagIDs.Count; ++tagIndex)
    				{
    					string tagName = FLoc.GetString( "VisibleClass."+FSimTagManager.GetTagName(simProtoCard.SearchTagIDs[tagIndex]), false ).ToLower();
    					if (tagName.Contains(searchTerm))
    					{
    						containsClassTagName = true;
    						break;
    					}
    				}
    			}
				
				if(containsClassTagName)
				{
					continue;
				}
				
				FSimProtoUnit simProtoUnit = FSimProtoUnitManager.GetProtoUnit(simProtoCard.GetSummonProtoUnit());
				if(simProtoUnit != null)
				{
					bool containsSummonTag = false;
					for (int tagIndex = 0; tagIndex < simProtoUnit.ClassTagIDs.Count; ++tagIndex)
					{
						string tagName = FLoc.GetString( "VisibleClass."+FSimTagManager.GetTagName(simProtoUnit.ClassTagIDs[tagIndex]), false ).ToLower();
						if (tagName.Contains(searchTerm))
		    			{
							containsSummonTag = true;
							break;
						}
					}
					
					if (containsSummonTag)
					{
						continue;
					}
					
					// Melee is tested before Ranged, and the two checks are exclusive, so a unit
					// tagged both is matched only on the melee text.
					if(simProtoUnit.IsTag("Melee"))
					{
						string tagName = FLoc.GetString( "VisibleClass.Melee", false ).ToLower();
						if (tagName.Contains(searchTerm))
						{
							continue;
						}
					}
					else if (simProtoUnit.IsTag("Ranged"))
					{
						string tagName = FLoc.GetString( "VisibleClass.Ranged", false ).ToLower();
						if (tagName.Contains(searchTerm))
		    			{
							continue;
						}
					}
				}
				
				FSimProtoGear simProtoGear = FSimProtoGearManager.GetProtoGear(simProtoCard.GetEquipProtoGear());
				if(simProtoGear != null)
				{
					if(simProtoGear.IsTag("Melee"))
					{
						string tagName = FLoc.GetString( "VisibleClass.Melee", false ).ToLower();
						if (tagName.Contains(searchTerm))
						{
							continue;
						}
					}
					else if (simProtoGear.IsTag("Ranged"))
					{
						string tagName = FLoc.GetString( "VisibleClass.Ranged", false ).ToLower();
						if (tagName.Contains(searchTerm))
		    			{
							continue;
						}
					}
				}
				
				// Nothing matched the term, so the card fails the search.
				valid = false;
				break;
			}
			else if (tag.Contains("Not."))
			{
				// A "Not." tag rejects cards that carry the named tag. For example,
				// "Not.HousePowerCard" hides house powers.
				string trimmedTag = tag.Replace("Not.", string.Empty);
				if (!simProtoCard.IsTag(trimmedTag))
				{
					continue;
				}
				
				valid = false;
				break;
			}
			else
			{
				// A plain tag rejects cards that lack it.
				if (!simProtoCard.IsTag(tag))
				{
					valid = false;
					break;
				}
				else
				{
					continue;
				}
			}
		}
		
		return valid;
	}
	
	public void SyncCommandBar()
	{
		// The arrows are disabled at the ends. The label shows a one-based page, for example "1 of
		// 3" on the first of three pages.
		mListLeftButton.Enable( !mList.IsAtFirstPage );
		mListRightButton.Enable( !mList.IsAtLastPage );
		
		{
			string cardCountString = FLoc.Format("DeckBuilder.Inventory.PageCount", (mList.CurrentPage + 1).ToString(), mList.NumberPages.ToString());
			mCardCountLabel.Text = cardCountString;
		}
		
		foreach (FUIScrollListItem item in mList.ListItems)
		{
			// A hard cast, so every list item must be an FDeckBuilderInventoryEntry.
			FDeckBuilderInventoryEntry acquiredEntry = (FDeckBuilderInventoryEntry)(item);
			if (acquiredEntry.Collider == null)
			{
				continue;
			}
			
			// Only entries on the current page keep an enabled collider, so entries from
			// neighbouring pages that are still laid out cannot be touched.
			acquiredEntry.Collider.Enabled = (acquiredEntry.PageNumber == mList.CurrentPage);
		}
	}

	/// <summary>
	/// Any later SyncCommandBar resets the arrows from the list's page position.
	/// </summary>
	public void EnableScrollButtons( bool enable )
	{
		mListLeftButton.Enable( enable );
		mListRightButton.Enable( enable );
	}

	public void EnableSortButton( bool enable )
	{
		mButtonSort.Enable( enable );
	}

	public void EnableFilterButton( bool enable )
	{
		mButtonFilter.Enable( enable );
	}
	public void Refill()
	{
		Fill( true );
	}
	/// <summary>
	/// Registered with the list in the constructor with a value of 100; it does nothing.
	/// </summary>
	public void HandleEntryDeselect()
	{
	}

	/// <summary>
	/// Acts on the current page only; items on other pages are skipped.
	/// </summary>
	public void TurnOffPipFXsOnItemsInCurrentPage()
	{
		for (int index = 0; index < mList.ListItems.Count; ++index)
		{
			if (mList.ListItems[index].PageNumber != mList.CurrentPage)
			{
				continue;
			}

			FDeckBuilderInventoryEntry dbie = mList.ListItems[index] as FDeckBuilderInventoryEntry;
			if (dbie != null)
			{
				dbie.TurnOffPipFXs();
			}
		}
	}

	public void UpdatePipFXsOnItemsInCurrentPage()
	{
		for (int index = 0; index < mList.ListItems.Count; ++index)
		{
			if (mList.ListItems[index].PageNumber != mList.CurrentPage)
			{
				continue;
			}
		
			FDeckBuilderInventoryEntry dbie = mList.ListItems[index] as FDeckBuilderInventoryEntry;
			if (dbie != null)
			{
				dbie.UpdatePipFXs();
			}
		}
	}

	/// <summary>
	/// Turns off effects on the outgoing page and queues the update to run once the animated scroll
	/// ends, so the incoming page gets its effects. Then syncs the controls.
	/// </summary>
	public void PageLeft()
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		TurnOffPipFXsOnItemsInCurrentPage();
		mList.AddScrollCompleteAction(UpdatePipFXsOnItemsInCurrentPage);
		mList.ScrollToPreviousPage( true );
		SyncCommandBar();
	}
	
	public void PageRight()
	{
        FApp.SoundManager.PlaySoundSet( "UIButton" );
		TurnOffPipFXsOnItemsInCurrentPage();
		mList.AddScrollCompleteAction(UpdatePipFXsOnItemsInCurrentPage);
		mList.ScrollToNextPage( true );
		SyncCommandBar();
	}
	
	protected void HandleButtonListLeft( FUIButton button, FTouch touch )
    {
		PageLeft();
	}
	
	protected void HandleButtonListRight( FUIButton button, FTouch touch )
    {
		PageRight();
	}
	
	public void HandleButtonFilter( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PageDeckBuilder.OpenInventoryFilterMenu();
    }
	
	/// <summary>
	/// Clears both "all" flags and every tag, including the search tag, then refills.
	/// </summary>
	public void SetDefaultFilters()
	{
		mAllMyCards = false;
		mAllCards = false;
		mFilterTags.Clear();
		Fill( false );
	}
	
	public void SetFiltersForCards()
	{
		mAllMyCards = false;
		mAllCards = false;
		// With exclusive set, AddFilterTag clears all tags before adding "Not.HousePowerCard" and
		// refills. The Fill after it then refills once more.
		AddFilterTag("Not.HousePowerCard", true);
		Fill( false );
	}
	
	public void SetFiltersForPowers()
	{
		mAllMyCards = false;
		mAllCards = false;
		mFilterTags.Clear();
		AddFilterTag("HousePowerCard", false);
		Fill( false );
	}
	
	/// <summary>
	/// "AllMyCards" and "AllCards" only set their flag. Other tags clear the list first when
	/// exclusive is set, and are added and refilled only if not already present, so a non-exclusive
	/// duplicate changes nothing.
	/// </summary>
	public void AddFilterTag( string tag, bool exclusive )
	{
		if (tag == "AllMyCards")
		{
			mAllMyCards = true;
            Fill(false, true);
			return;
		}
		
		if (tag == "AllCards")
		{
			mAllCards = true;
            Fill(false, true);
			return;
		}
		
		if (exclusive == true)
		{
			mFilterTags.Clear();
		}
		
		if (!mFilterTags.Contains( tag ))
		{
			mFilterTags.Add( tag );
            Fill(false, true);
		}	
	}
	
	/// <summary>
	/// The special names clear their flag. Other tags are removed and refilled only if present.
	/// </summary>
	public void RemoveFilterTag( string tag )
	{
		if (tag == "AllMyCards")
		{
			mAllMyCards = false;
            Fill(false, true);
			return;
		}
		if (tag == "AllCards")
		{
			mAllCards = false;
			Fill( false );
			return;
		}
		
		if (mFilterTags.Contains( tag ))
		{
			mFilterTags.Remove( tag );
			Fill( false );
		}
	}
	
	/// <summary>
	/// The special names flip their flag. Other tags are removed if present, or otherwise added,
	/// and exclusive only applies when adding. Fill always runs.
	/// </summary>
	public void ToggleFilterTag( string tag, bool exclusive )
	{
		if (tag == "AllMyCards")
		{
			mAllMyCards = !mAllMyCards;
			Fill( false );
			return;
		}
		
		if (tag == "AllCards")
		{
			mAllCards = !mAllCards;
			Fill( false );
			return;
		}
		
		if (mFilterTags.Contains( tag ))
		{
			mFilterTags.Remove( tag );
		}
		else
		{
			if (exclusive == true)
			{
				mFilterTags.Clear();
			}
			mFilterTags.Add( tag );
		}
		Fill( false );
	}
	
	public bool IsFilterTagOn( string tag )
	{
		if (tag == "AllMyCards")
		{
			return mAllMyCards;
		}
		
		if (tag == "AllCards")
		{
			return mAllCards;
		}
		
		if (mFilterTags.Contains( tag ))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns empty when all four card-type tags are on with no search and no "all" flag.
	/// Otherwise it joins the active parts with " + " in a fixed order. For example, AllMyCards,
	/// SummonCard and search "orc" give the all-my-cards text, then the hero text, then 'orc'.
	/// </summary>
	public string GetFilterString()
	{
		string result = string.Empty;
		
		string searchText = GetSearchText();
		
		bool isHousePower = mFilterTags.Contains("HousePowerCard");
		bool isSummon = mFilterTags.Contains("SummonCard");
		bool isGear = mFilterTags.Contains("GearCard");
		bool isSpell = mFilterTags.Contains("SpellCard");
		
		if (isHousePower && isSummon && isGear && isSpell && string.IsNullOrEmpty(searchText) && mAllMyCards == false && mAllCards == false)
		{
			return string.Empty;
		}
		
		if (mAllMyCards == true)
		{
			if (string.IsNullOrEmpty(result) == false)
			{
				result += " + ";
			}
			result += FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.AllMyCards", false );
		}
		
		if (mAllCards == true)
		{
			if (string.IsNullOrEmpty(result) == false)
			{
				result += " + ";
			}
			result += FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.AllCards", false );
		}
		
		if (isHousePower == true)
		{
			if (string.IsNullOrEmpty(result) == false)
			{
				result += " + ";
			}
			result += FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.HousePowerCards", false );
		}
		
		if (isSummon == true)
		{
			if (string.IsNullOrEmpty(result) == false)
			{
				result += " + ";
			}
			result += FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.HeroCards", false );
		}
		
		if (isGear == true)
		{
			if (string.IsNullOrEmpty(result) == false)
			{
				result += " + ";
			}
			result += FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.GearCards", false );
		}
		
		if (isSpell == true)
		{
			if (string.IsNullOrEmpty(result) == false)
			{
				result += " + ";
			}
			result += FLoc.GetString( "DeckBuilder.InventoryFilterMenu.Filter.SpellCards", false );
		}
		
		if (string.IsNullOrEmpty(searchText) == false)
		{
			if (string.IsNullOrEmpty(result) == false)
			{
				result += " + ";
			}
			result += "'"+searchText+"'";
		}
		
		return result;
	}
	
	public void HandleButtonSort( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PageDeckBuilder.OpenInventorySortMenu();
    }
	
	/// <summary>
	/// Refills only when the mode actually changes, then updates the label.
	/// </summary>
	public void SetSort( ListSorts newSort )
	{
		if (mSort != newSort)
		{
			mSort = newSort;
			Fill( false );
			UpdateSortText();
		}
	}
	
	/// <summary>
	/// Looks up the enum member by name through reflection and returns its restriction list, or
	/// null when the member has none.
	/// </summary>
	public static string[] GetSortRestrictions( ListSorts value )
	{
		Type type = typeof( ListSorts );
		System.Reflection.MemberInfo[] memInfo = type.GetMember( value.ToString() );
        object[] attributes = memInfo[0].GetCustomAttributes( typeof(DeckBuilderSortRestriction), false );
		
		if (attributes.Length > 0)
		{
			return ((DeckBuilderSortRestriction)attributes[0]).RestrictedTo;
		}
		
		return null;
	}

	public void UpdateCard( string cardName )
	{
		if (mList == null)
		{
			return;
		}
		
		if (mUsedEntries == null)
		{
			return;
		}

		// Case-insensitive lookup. Only the first entry showing that card is laid out again.
		FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardCaseInsensitive( cardName );
		if (protoCard == null)
		{
			return;
		}

		for (int entryIndex = 0; entryIndex < mUsedEntries.Count; ++entryIndex)
		{
			if (mUsedEntries[ entryIndex ].SimProtoCard == protoCard)
			{
				mUsedEntries[ entryIndex ].Layout();
				return;
			}
		}
	}

	public void ScrollToCard( string cardName )
	{
		if (mList == null)
		{
			return;
		}
		
		if (mUsedEntries == null)
		{
			return;
		}

		FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardCaseInsensitive( cardName );
		if (protoCard == null)
		{
			return;
		}

		for (int entryIndex = 0; entryIndex < mUsedEntries.Count; ++entryIndex)
		{
			if (mUsedEntries[ entryIndex ].SimProtoCard == protoCard)
			{
				// Indices in mUsedEntries match the list's item indices, because Fill adds entries
				// to both in the same order.
				mList.ScrollToIndex( entryIndex, true );
				return;
			}
		}
	}

	public void ScrollToPercentage( float p )
	{
		if (mList != null)
			mList.ScrollToPercentageY(p);
	}
	
	/// <summary>
	/// Flips the saved card-details setting, saves it, and forces a full Layout at the current
	/// size.
	/// </summary>
	protected void HandleButtonDetails( FUIButton button, FTouch touch )
    {
		FApp.PlayerData.CardDetails = !FApp.PlayerData.CardDetails;
		FApp.PlayerData.Save();
		
		Layout( mSize, true );
	}
	
	/// <summary>
	/// Returns the text after the prefix of the first "Search." tag, or empty when there is none.
	/// </summary>
	public string GetSearchText()
	{
		string result = string.Empty;
		for (int index = 0; index < mFilterTags.Count; ++index)
		{
			if (mFilterTags[index].Contains("Search."))
			{
				result = mFilterTags[index].Replace("Search.", string.Empty);
				break;
			}
		}
		return result;
	}

	public void ClearNewFlag( FSimProtoCard simProtoCard )
	{
		// Clears the flag on every entry showing the card, not only the first one.
		for (int index = 0; index < mUsedEntries.Count; ++index)
		{
			if (mUsedEntries[index].SimProtoCard == simProtoCard)
			{
				mUsedEntries[index].ClearNew();
			}
		}
	}

}
