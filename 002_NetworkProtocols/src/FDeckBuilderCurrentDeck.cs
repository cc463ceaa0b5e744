/*
 * Shows the deck being edited in the deck builder: a header entry for the deck, a scrolling grid
 * of card tiles grouped under Summon, Gear and Spell separators, and footer buttons for details
 * and card suggestions. Fill turns a deck into per-group lists of card counts and rebuilds the
 * grid, reusing tiles where it can. Layout sizes every child from the panel size and the column
 * count. Both share mDeck, mCardCounts and the separators, and Fill calls Layout whenever the
 * suggest button appears or disappears, since that button takes list height. House powers are
 * edited through the power picker page: PowerButtonAction registers the callback and
 * HandleRemovedFromStage removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TangoSim;
using UnityEngine;

public class FDeckBuilderCurrentDeck : FNode
{
    public static readonly Vector2 cMargin = new Vector2( 16.0f, 16.0f );

    protected IDeckBuilderCardEntryRecipient mEntryRecipient = null; 
    protected Vector2 mSize = Vector2.zero;
    /// <summary>
    /// Collider is parented to parentNode rather than to this node; it is exposed through Collider
    /// and docked over the whole panel in Layout.
    /// </summary>
    protected FUICollider mBackgroundCollider = null;
    protected FSlicedSprite mBackground = null;
    protected FDeckPickerEntry2 mDeckEntry = null;
    protected FSimDeck mDeck = null;
    /// <summary>
    /// Emphasis-colored overlay over the list area; ShowHighlight switches its alpha between 0.3
    /// and 0.
    /// </summary>
    public FSprite mHighlight = null;
    protected FUIScrollListGrid mList = null;
    protected Vector2 mListSize = Vector2.zero;
    protected Vector2 mListEntrySize = Vector2.zero;
    /// <summary>
    /// Stays false here, so Layout never reserves scrollbar width and the grid is created without a
    /// scrollbar.
    /// </summary>
    protected bool mShowScrollbar = false;
    protected FUIButton mButtonSuggestCards = null;
    protected FUIButton mButtonDetails = null;

    /// <summary>
    /// Key handed to the header entry and every card tile; tiles pass it back to the recipient on
    /// release.
    /// </summary>
    protected int mUniqueKey = -1;

    /// <summary>
    /// The deck's card counts sorted by cost, then by name; cleared when no deck is set.
    /// </summary>
    protected List< FSimDeckCardCount > mCardCounts = new List< FSimDeckCardCount >();
    /// <summary>
    /// Per-group lists rebuilt on each Fill, keyed by the card type tag that placed the card in the
    /// group.
    /// </summary>
    protected Dictionary< string, List< FSimDeckCardCount > > mTempCardCounts = new Dictionary< string, List< FSimDeckCardCount > >();
    /// <summary>
    /// Separators are created once per group key and kept, so Layout can resize them and later
    /// Fills reuse them.
    /// </summary>
    protected Dictionary< string, FUIScrollListItemSeparator > mSeparators = new Dictionary< string, FUIScrollListItemSeparator >();

    /// <summary>
    /// Number of grid columns; zero or less makes Layout fall back to two.
    /// </summary>
    protected int mCurrentDeckWidth = 3;

    /// <summary>
    /// Builds all children once but sizes none of them; HasBeenLayedOut stays false until Layout
    /// runs, which makes the first Fill trigger a layout.
    /// </summary>
    public FDeckBuilderCurrentDeck( FNode parentNode, IDeckBuilderCardEntryRecipient entryRecipient, int uniqueKey, string name ) : base( name )
    {
        mEntryRecipient = entryRecipient;
        mUniqueKey = uniqueKey;

        SetParent( parentNode );
        HasBeenLayedOut = false;

        mBackgroundCollider = new FUICollider( Name + ".BackgroundCollider", false );
        mBackgroundCollider.SetParent( parentNode );

        mBackground = new FSlicedSprite( Name + ".Background", "DialogBackground003.png" );
        mBackground.SetParent(this);

        mDeckEntry = new FDeckPickerEntry2( Name + ".DeckEntry", null, false, mUniqueKey, mEntryRecipient );
        mDeckEntry.SetParent( this );

        mList = new FUIScrollListGrid( Name + ".List", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar );
        mList.SetParent( this );
        mList.ClipToExtents = true;
        
        mHighlight = new FSprite( Name + ".Highlight", "WhiteSquare.png" );
        mHighlight.SetParent( this );
        mHighlight.Color = FUI.Colors.UIEmphasis;
        mHighlight.Alpha = 0.0f;
        
        mButtonDetails = FUI.Buttons.AllocateStandardButton2( Name + ".ButtonSuggestCards", HandleButtonStats );
        mButtonDetails.SetParent( this );

        mButtonDetails.SetText( FLoc.GetString( "DeckBuilder.CurrentDeck.Details", false ) );

        mButtonSuggestCards = FUI.Buttons.AllocateStandardButton2( Name + ".ButtonSuggestCards", HandleButtonSuggestCards );
        mButtonSuggestCards.SetParent( this );

        mButtonSuggestCards.SetText( FLoc.GetString( "DeckBuilder.CurrentDeck.AddCard", false ) );
    }

    public FUICollider Collider
    {
        get { return mBackgroundCollider; }
    }

    public Vector2 Size
    {
        get { return mSize; }
    }

    public FUIScrollList List
    {
        get { return mList; }
    }

    public Vector2 ListEntrySize
    {
        get { return mListEntrySize; }
    }

    public bool Highlighted { get; private set; }

    protected bool HasBeenLayedOut { get; set; }

    public int CurrentDeckWidth
    {
        get
        {
            return mCurrentDeckWidth;
        }

        set
        {
            // Only an actual change triggers a relayout at the current size; setting the same
            // width does nothing.
            if( value != mCurrentDeckWidth)
            {
                mCurrentDeckWidth = value;

                Layout( mSize );
            }
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Unregisters the callback added in PowerButtonAction, so the picker stops calling
        // SetHousePowers once the panel is off stage.
        FApp.HUD.PageHousePowerPicker.RemoveCurrentPowersAction( SetHousePowers );
    }

    /// <summary>
    /// Recomputes every child's size and position from size and the current deck; mDeck decides
    /// whether room is kept for the suggest button.
    /// </summary>
    public void Layout( Vector2 size )
    {
        mSize = size;

        mDeckEntry.ItemSize = new Vector2( mSize.x, 172.0f );

        Vector2 footerSize = new Vector2( mSize.x - 32.0f, 72.0f );

        float listHeight = mSize.y;
        // The list gets what remains after 32 of top padding, the 172-high deck entry, two 16 gaps
        // and one footer row; for example, height 900 leaves 900 - 308 = 592.
        listHeight -= 32.0f + mDeckEntry.ItemSize.y + 16.0f + 16.0f + footerSize.y;

        // A deck that is not yet full also shows the suggest button, which costs another footer
        // row plus an 8 gap, so 592 becomes 512.
        if (mDeck != null && mDeck.GetIsDeckFullOfCards() == false)
        {
            listHeight -= 8.0f + footerSize.y;
        }

        float listWidth = Mathf.Floor( mSize.x - 32.0f );
        Vector2 scrollbarSize = new Vector2( 16.0f, listHeight );
        float gridWidth = listWidth;

        if( mShowScrollbar )
        {   
            gridWidth -= ( scrollbarSize.x + 4.0f );
        }

        float gridForcedColumns = 2;
        if( CurrentDeckWidth > 0)
        {
            gridForcedColumns = CurrentDeckWidth;
        }

        // Columns share the grid width minus 16; for example, width 400 with 3 columns gives
        // floor(368) = 368 and (368 - 16) / 3 ≈ 117.3.
        float entryWidth = ( gridWidth - 16.0f ) / gridForcedColumns;

        // Height keeps a 223:202 width-to-height ratio, so an entry 117.3 wide is about 106.3
        // high.
        float entryHeight = ( entryWidth / 223.0f ) * 202.0f;

        mListEntrySize = new Vector2( entryWidth, entryHeight );
        mListSize = new Vector2( listWidth, listHeight );

        mBackgroundCollider.DockInside( this, InnerDock.Center, mSize, 0.0f, 0.0f );
        mBackground.DockInside( this, InnerDock.Center, mSize.x + 20.0f, mSize.y, 0.0f, 0.0f );

        mDeckEntry.DockInside( this, InnerDock.Top, mDeckEntry.ItemSize, 0.0f, -24.0f );
        mDeckEntry.Layout();

        // Separators span the panel width less 32; the guard keeps that width positive when the
        // panel is 32 wide or less.
        if ( mSize.x > 32.0f )
        {
            foreach ( var kvp in mSeparators )
            {
                kvp.Value.SetCustomItemSize( new Vector2( mSize.x - 32.0f, FUIScrollListItemSeparator.cLabelHeight ) );
            }
        }

        mHighlight.DockInside( mList, InnerDock.Top, mListSize, 0.0f, 0.0f );

        mList.UpdateSizes( mListSize, mListEntrySize, scrollbarSize );

        mList.ItemMargin = new Vector2( 8.0f, 8.0f );

        mList.AddSignalDeselect( HandleEntryDeselect, mListEntrySize.x * 0.5f );
        // Places the list below the deck entry at an offset of -(20 + 172 + 36) = -228 from the
        // top.
        mList.DockInside( this, InnerDock.Top, mListSize, 0.0f, -20.0f - mDeckEntry.ItemSize.y - 36.0f );
        mList.LayoutListContents( layoutItems: true );


        mButtonDetails.DockInside( this, InnerDock.Bottom, footerSize, 0.0f, 8.0f );
        // The suggest button stacks 4 above the details button, which sits at the bottom; it is
        // only visible while Fill keeps it parented.
        mButtonSuggestCards.DockOutside( mButtonDetails, OuterDock.Top, footerSize, 0.0f, 4.0f );

        MarkDirtyRecursive();

        // Every layout resets the scroll to the top; Fill restores a saved position afterwards
        // when it refills the same deck.
        mList.ScrollToTop();

        HasBeenLayedOut = true;
    }

    /// <summary>
    /// Rebuilds the grid from deck; passing the same deck again counts as a refill and keeps the
    /// scroll position. cardToPop names a card whose first tile gets a punch-scale animation and is
    /// scrolled into view.
    /// </summary>
    public void Fill( FSimDeck deck, string cardToPop = "" )
    {
        bool isRefilling = false;

        if( mDeck == deck )
        {
            isRefilling = true;
        }
        else
        {
            mDeck = deck;
        }

        if( mDeck == null )
        {
            // With no deck, the header entry and details button are detached and the grid is left
            // with empty groups.
            mDeckEntry.Unparent();

            mCardCounts.Clear();

            mButtonDetails.Unparent();
        }
        else
        {
            mDeckEntry.SetParent( this );
            mDeckEntry.SetData( mDeck, false, PowerButtonAction );
            mButtonDetails.SetParent( this );

            // The sort key is cost, with cards missing from the proto manager ranked at -1 so they
            // come first; ties break on card name.
            mCardCounts = mDeck.GetCardCounts().OrderBy( cc => 
            {
                FSimProtoCard proto = FSimProtoCardManager.GetProtoCard( cc.CardName );
                if( proto == null ) 
                {
                    return -1;
                }

                return proto.Cost;
            } ).ThenBy( cc => 
            {
                return cc.CardName;
            }).ToList();
        }

        mTempCardCounts.Clear();

        // All three groups are recreated every time, so each separator appears even when its group
        // is empty, with a count of zero.
        mTempCardCounts.Add( "SummonCard", new List< FSimDeckCardCount >() );
        mTempCardCounts.Add( "GearCard", new List< FSimDeckCardCount >() );
        mTempCardCounts.Add( "SpellCard", new List< FSimDeckCardCount >() );

        for( int i = 0; i < mCardCounts.Count; ++i )
        {
            FSimProtoCard proto = FSimProtoCardManager.GetProtoCard( mCardCounts[ i ].CardName );
            if( proto == null )
            {
                continue;
            }

            // House power cards are edited through the power picker and never get a tile here; any
            // card that is neither Summon nor Gear lands under Spell.
            if( proto.IsTag( "HousePowerCard" ) )
            {
                continue;
            }
            else if( proto.IsTag( "SummonCard" ) )
            {
                mTempCardCounts[ "SummonCard" ].Add( mCardCounts[ i ] );
            }
            else if( proto.IsTag( "GearCard" ) )
            {
                mTempCardCounts[ "GearCard" ].Add( mCardCounts[ i ] );
            }
            else
            {
                mTempCardCounts[ "SpellCard" ].Add( mCardCounts[ i ] );
            }
        }

        // With no valid cardToPop the search counts as already done, so no tile pops.
        bool foundCardToPop = !FCoreUtil.Valid( cardToPop );
        int popToIndex = -1;

        Vector2 oldScrollPosition = mList.ScrollPosition;

        // Card tiles are collected before RemoveItems so they can be handed new cards instead of
        // being rebuilt; separators are not collected because they persist in mSeparators.
        List<FDeckBuilderDeckEntry> itemsAvailableForReusage = mList.ListItems.Where( i => i is FDeckBuilderDeckEntry ).Select( i => i as FDeckBuilderDeckEntry ).ToList(); //perf hack to try not to recreate these all the time
        mList.RemoveItems( false );

        foreach ( var kvp in mTempCardCounts )
        {
            if ( !mSeparators.ContainsKey( kvp.Key ) )
            {
                mSeparators.Add( kvp.Key, new FUIScrollListItemSeparator( kvp.Key ) );
            }
            // Separator text counts copies, not distinct cards: two names with counts 2 and 1 show
            // 3.
            int totalCount = 0;
            for ( int i = 0; i < kvp.Value.Count; i++ )
            {
                totalCount += kvp.Value[ i ].Count;
            }

            mSeparators[ kvp.Key ].SetText( FLoc.Format( "DeckBuilder.CurrentDeck." + kvp.Key, totalCount ) );
            mList.AddItem( mSeparators[ kvp.Key ] );

            for ( int i = 0; i < kvp.Value.Count; i++ )
            {
                FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard( kvp.Value[ i ].CardName );

                // Each copy becomes its own tile with count 1, so a card held three times fills
                // three cells.
                for ( int j = 0; j < kvp.Value[ i ].Count; j++ )
                {
                    FDeckBuilderDeckEntry cardEntry = null;
                    if (itemsAvailableForReusage.Count > 0)
                    {
                        // Reused tiles are taken in their old list order and only get SetCard, so
                        // each keeps the index it was built with.
                        cardEntry = itemsAvailableForReusage[0];
                        itemsAvailableForReusage.RemoveAt(0);
                        cardEntry.SetCard(protoCard, 1);
                    }
                    else {
                        cardEntry = new FDeckBuilderDeckEntry( this, mEntryRecipient, mUniqueKey, i, protoCard, 1 );
                    }
                    

                    cardEntry.Scale = 1.0f;

                    // Only the first copy of cardToPop pops; popToIndex takes the item count
                    // before AddItem, which is the index the tile is about to occupy.
                    if (!foundCardToPop && protoCard.Name == cardToPop)
                    {
                        FApp.HUD.CreateAndAddPunchScaleAction( cardEntry, 0.25f, 0.5f );

                        foundCardToPop = true;

                        popToIndex = mList.NumberItems;
                    }

                    mList.AddItem( cardEntry );
                }
            }
        }

        // Tiles left over when the deck has fewer copies than before are passed to Cleanup and
        // their slots are nulled.
        for (int i = 0; i < itemsAvailableForReusage.Count; i++)
        {
            Cleanup(itemsAvailableForReusage[i]);
            itemsAvailableForReusage[i] = null;
        }

        // A relayout is needed on the first fill, or when the suggest button's visibility flips,
        // because Layout subtracts that button's row from the list height.
        bool needsReLayout = !HasBeenLayedOut;
        if ( mDeck != null && mDeck.GetIsDeckFullOfCards() == false )
        {
            if (!mButtonSuggestCards.OnStage)
            {
                needsReLayout = true;
            }
            mButtonSuggestCards.SetParent( this );
        }
        else
        {
            if (mButtonSuggestCards.OnStage)
            {
                needsReLayout = true;
            }
            mButtonSuggestCards.Unparent();
        }

        if( needsReLayout )
        {
            Layout( mSize );
        }

        // Contents are laid out again even without a full relayout, since the items were replaced.
        mList.LayoutListContents( layoutItems: true );

        // The same deck keeps the saved scroll offset and a new deck starts at the top; a popped
        // card then overrides either one by scrolling to its index.
        if( isRefilling )
        {
            mList.SetScrollPosition( oldScrollPosition );
        }
        else
        {
            mList.ScrollToTop();
        }

        if( popToIndex >= 0 )
        {
            mList.ScrollToIndex( popToIndex, true );
        }

    }

    /// <summary>
    /// Rebuilds from the current deck; because the deck is unchanged, Fill treats this as a refill
    /// and keeps the scroll offset.
    /// </summary>
    public void Refill()
    {
        Fill( mDeck );
    }

    public void HandleEntryDeselect()
    {
    }

    public void HandleCloseButton( FUIButton button, FTouch touch )
    {
        FApp.HUD.PageDeckBuilder.SetCurrentDeck( null, force: true );
    }

    protected void HandleButtonMenu( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );

        FApp.HUD.PageDeckBuilder.SetCurrentDeck();
    }

    protected void HandleButtonStats( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );

        FApp.HUD.PageDeckBuilder.OpenCurrentDeckMenu();
    }

    protected void HandleButtonCreate( FUIButton button, FTouch touch )
    {
        FApp.HUD.PageDeckBuilder.HandleButtonCreateDeck( button, touch );
    }

    protected void HandleButtonSelect( FUIButton button, FTouch touch )
    {
        FApp.HUD.PageDeckBuilder.HandleButtonSelectDeck( button, touch );
    }

    /// <summary>
    /// Highlighted mirrors whether the overlay is shown.
    /// </summary>
    public void ShowHighlight( bool show )
    {
        if( show == true )
        {
            mHighlight.Alpha = 0.30f;
            Highlighted = true;
        }
        else
        {
            mHighlight.Alpha = 0.0f;
            Highlighted = false;
        }
    }
    

    public void HandleButtonSuggestCards( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );

        FApp.HUD.PageDeckBuilder.ShowCardSuggesterizer();
    }

    /// <summary>
    /// Opens the power picker for this deck. The title is the localized visible name, falling back
    /// to the raw name when localization returns nothing, and stays empty when there is no visible
    /// name. SetHousePowers is registered as the result callback before the page is pushed.
    /// </summary>
    public void PowerButtonAction()
    {
        if ( mDeck == null )
        {
            return;
        }

        string title = string.Empty;

        if ( !string.IsNullOrEmpty( mDeck.VisibleName ) )
        {
            string localized = FLoc.GetString( mDeck.VisibleName, true );
            if ( !string.IsNullOrEmpty( localized ) )
            {
                title = localized;
            }
            else
            {
                title = mDeck.VisibleName;
            }
        }

        FApp.HUD.PageHousePowerPicker.SetDataJustPickingPowers( title, mDeck.FactionID, mDeck.GetPowerProtoCards() );
        FApp.HUD.PageHousePowerPicker.TransitionStyle = FUIPage.TransitionStyles.Right;

        FApp.HUD.PageHousePowerPicker.AddCurrentPowersAction( SetHousePowers );
        FApp.HUD.PushPage( FApp.HUD.PageHousePowerPicker );
    }

    /// <summary>
    /// Replaces the deck's powers. It returns without change when there is no deck or no list, when
    /// the deck is committed to matchmaking or a hosted friendly game, or when the meta manager's
    /// concern block returns true. Otherwise it issues a remove call for each current power and an
    /// add call for each new one, then Refill rebuilds the grid from mDeck.
    /// </summary>
    public void SetHousePowers( List<FSimProtoCard> newPowers )
    {
        if ( mDeck == null )
        {
            return;
        }

        if( newPowers == null )
        {
            return;
        }

        if( IsMatchmakingWithCurrentDeck() )
        {
            return;
        }

        if ( FApp.MetaManager.TryConcernBlock() )
        {
            return;
        }

        List<FSimProtoCard> currentPowerCards = mDeck.GetPowerProtoCards();

        for ( int i = 0; i < currentPowerCards.Count; i++ )
        {
            FApp.MetaManager.CallRemoveCardFromDeck( currentPowerCards[ i ].Name, mDeck.Name, HandleRemoveCardFromDeckCommandResult );
        }

        for ( int i = 0; i < newPowers.Count; i++ )
        {
            FApp.MetaManager.CallAddCardToDeck( newPowers[ i ].Name, mDeck.Name, HandleAddCardToDeckCommandResult );
        }

        Refill();
    }

    /// <summary>
    /// True only when the server is matchmaking or hosting a friendly game with this deck's name
    /// committed; showDialog only controls whether the fail sound plays.
    /// </summary>
    protected bool IsMatchmakingWithCurrentDeck( bool showDialog = true )
    {
        if( mDeck == null )
        {
            return false;
        }

        if( FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking &&
            mDeck.Name == FApp.ServerGameManager.CommittedDeckName )
        {
            if( showDialog )
            {
                FApp.SoundManager.PlaySoundSet( "UIFail" );
            }

            return true;
        }
        else if( FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame &&
            mDeck.Name == FApp.ServerGameManager.CommittedDeckName )
        {
            if( showDialog )
            {
                FApp.SoundManager.PlaySoundSet( "UIFail" );
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing while PlayerMeta is null. On success it plays the add sound; on failure it
    /// plays the fail sound only when the card name taken from the command resolves to a proto.
    /// </summary>
    protected void HandleAddCardToDeckCommandResult( FMetaCommand command, FMetaCommandResult result )
    {
        if ( FApp.PlayerMeta == null )
        {
            return;
        }

        bool success = result.WasSuccessful();

        FMetaCommandAddCardToDeck cmd = command as FMetaCommandAddCardToDeck;

        string cardName = string.Empty;
        if( cmd != null )
        {
            cardName = cmd.CardName;
        }

        if( success == true )
        {
            FApp.SoundManager.PlaySoundSet( "UI.DeckBuilder.AddCard" );
        }
        else
        {
            FSimProtoCard proto = FSimProtoCardManager.GetProtoCard( cardName );
            if( proto == null )
            {
                return;
            }

            {
                FApp.SoundManager.PlaySoundSet( "UIFail" );
            }
        }
    }

    protected void HandleRemoveCardFromDeckCommandResult( FMetaCommand command, FMetaCommandResult result )
    {
        if ( FApp.PlayerMeta == null )
        {
            return;
        }

        bool success = result.WasSuccessful();

        FMetaCommandRemoveCardFromDeck cmd = command as FMetaCommandRemoveCardFromDeck;

        if( success == true && cmd != null )
        {
        }
        else if( cmd != null )
        {
        }
    }
}
