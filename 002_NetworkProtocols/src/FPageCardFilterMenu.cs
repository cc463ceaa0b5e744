/*
 * Runs a modal dialog where the player sets a card search string, a card-type filter, a sort order
 * and, in all-cards mode, a house filter. The toggle handlers write the working fields; Apply
 * copies them into the mPrevious snapshot, invokes the registered filter actions and closes, while
 * Cancel copies the snapshot back. Other code calls CheckFilters to test each card against the
 * current choices and reads SortChoice. UpdateQualifiedCardNumber runs every card the player can
 * use through the same test to show a live count on the Apply button. LayoutPage sizes the dialog
 * from the collection page's mode each time the page is added to the stage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using TangoSim;

/// <summary>
/// Modal page that owns its widgets and the working and previous copies of every choice. It is laid
/// out, synced and transitioned in again on each HandleAddedToStage.
/// </summary>
public class FPageCardFilterMenu : FUIPage
{
    /// <summary>
    /// Shared spacing: x is the horizontal inset for the stacks and the bottom buttons, and y is
    /// the vertical gap between stacked rows. LayoutPage derives stack widths and heights from both
    /// values.
    /// </summary>
    public static readonly Vector2 cMargin = new Vector2( 24.0f, 32.0f );

    /// <summary>
    /// Only the chosen value is stored here and exposed through SortChoice; this class never sorts
    /// any cards itself.
    /// </summary>
    public enum SortChoices
    {
        ManaInc,
        ManaDec,
        Alpha,
        NewCards,
    }

    /// <summary>
    /// Card-type filter used by CheckFilters: Heroes, Gear and Spell map to card tags, Craftable
    /// maps to a direct-buy eligibility check, and All applies no type test.
    /// </summary>
    public enum FilterChoices
    {
        All,
        Heroes,
        Gear,
        Spell,
        Craftable,
    }

    /// <summary>
    /// House filter, used only while the collection page is in all-cards mode. Each non-All value
    /// is matched to a faction looked up by name in CheckFilters.
    /// </summary>
    public enum HouseChoices
    {
        All,
        House000,
        House004,
        House001
    }

    /// <summary>
    /// Full-screen collider behind the dialog. A press anywhere on it cancels and closes the page.
    /// </summary>
    protected FUICollider       mScreenCollider;

    protected FNode             mDialog;
    /// <summary>
    /// Collider under the dialog background, docked to the same size as mBackground.
    /// </summary>
    protected FUICollider       mBackgroundCollider;
    protected FSlicedSprite     mBackground;

    protected FUITitleBar       mTitleBar;

    /// <summary>
    /// Committed search text for the current session. CheckFilters, HasFilterActive and the search
    /// button label all read it, and Apply snapshots it into mPreviousSearchText.
    /// </summary>
    protected string            mButtonSearchText  = string.Empty;
    protected string            mSearchText        = string.Empty;
    protected string            mPreviousSearchText = string.Empty;
    /// <summary>
    /// Only checked for null and stage state in the shown code; every call on it is guarded by a
    /// null check.
    /// </summary>
    protected FPanelTextEntry   mTextEntry;

    protected FLabel            mSearchInstructions;
    protected FUIButton         mButtonSearch;
    protected FLabel            mButtonSearchLabel;

    protected FLabel            mFilterLabel;
    /// <summary>
    /// Vertical stack of the five filter rows; each row node holds one toggle docked to its left
    /// edge.
    /// </summary>
    protected FNodeStack        mFilterStack;

    protected FNode             mFilterAllNode;
    protected FNode             mFilterHeroNode;
    protected FNode             mFilterGearNode;
    protected FNode             mFilterSpellNode;
    protected FNode             mFilterCraftableNode;

    protected FUIToggleButton   mFilterButtonAllCards;
    protected FUIToggleButton   mFilterButtonHeroCards;
    protected FUIToggleButton   mFilterButtonGearCards;
    protected FUIToggleButton   mFilterButtonSpellCards;
    protected FUIToggleButton   mFilterButtonCraftableCards;

    protected FLabel            mSortLabel;
    /// <summary>
    /// Vertical stack of the four sort rows, laid out on the right side of the dialog.
    /// </summary>
    protected FNodeStack        mSortStack;

    protected FNode             mSortManaIncNode;
    protected FNode             mSortManaDecNode;
    protected FNode             mSortAlphaNode;
    protected FNode             mSortNewNode;

    protected FUIToggleButton   mSortButtonManaInc;
    protected FUIToggleButton   mSortButtonManaDec;
    protected FUIToggleButton   mSortButtonAlpha;
    protected FUIToggleButton   mSortButtonNew;

    protected FLabel            mHouseLabel;
    /// <summary>
    /// House rows are parented under the dialog only in all-cards mode. Otherwise LayoutPage
    /// unparents the stack and its label.
    /// </summary>
    protected FNodeStack        mHouseStack;

    protected FNode             mHouseHouseAllNode;
    protected FNode             mHouseHouse000Node;
    protected FNode             mHouseHouse004Node;
    protected FNode             mHouseHouse001Node;

    protected FUIToggleButton   mHouseButtonHouseAll;
    protected FUIToggleButton   mHouseButtonHouse000;
    protected FUIToggleButton   mHouseButtonHouse004;
    protected FUIToggleButton   mHouseButtonHouse001;

    protected FUIButton         mResetButton;
    protected FUIButton         mOKButton;

    /// <summary>
    /// Dialog size from the last LayoutPage call; it stays zero until the page is first laid out.
    /// </summary>
    protected Vector2           mSize = Vector2.zero;
    public Vector2              Size            { get { return mSize; } }

    /// <summary>
    /// Working values change immediately when a toggle is pressed. The mPrevious values change only
    /// on Apply or in SetCraftableFilter, and a cancel copies them back.
    /// </summary>
    protected FilterChoices     mFilterChoice   = FilterChoices.All;
    /// <summary>
    /// Not initialized, so it starts at FilterChoices.All, the enum's zero value. A cancel before
    /// any Apply therefore falls back to All.
    /// </summary>
    protected FilterChoices     mPreviousFilterChoice;

    protected SortChoices       mSortChoice     = SortChoices.Alpha;
    public SortChoices          SortChoice      { get { return mSortChoice; } }
    /// <summary>
    /// Starts at Alpha, the same default as mSortChoice, so a cancel before any Apply keeps the
    /// alphabetical sort.
    /// </summary>
    protected SortChoices       mPreviousSortChoice = SortChoices.Alpha;

    protected HouseChoices      mHouseChoice    = HouseChoices.All;
    /// <summary>
    /// Defaults to HouseChoices.All, the enum's zero value, so a cancel before any Apply clears the
    /// house filter.
    /// </summary>
    protected HouseChoices      mPreviousHouseChoice;

    /// <summary>
    /// Number of new cards, formatted into the NewFirst sort label by SetNewCount and again on each
    /// HandleAddedToStage.
    /// </summary>
    protected int               NewCount        { get; set; }

    /// <summary>
    /// Set by SetCraftableFilter when Craftable was forced on. Apply clears it; CheckForcedFilter
    /// reverts the filter while it is still set.
    /// </summary>
    protected bool              mForcedCraftingFilter;

    /// <summary>
    /// True when any filter narrows the card set; the sort choice is never counted. The house
    /// choice counts only in all-cards mode, matching where CheckFilters applies it. For example,
    /// Heroes with no search text gives true, while House000 outside all-cards mode with an empty
    /// search gives false.
    /// </summary>
    public bool                 HasFilterActive
    {
        get
        {
            if ( mFilterChoice != FilterChoices.All )
                return true;

            if ( FApp.HUD.PageCollection.AllCardsMode && mHouseChoice != HouseChoices.All )
                return true;

            if ( string.IsNullOrEmpty( mButtonSearchText ) == false )
                return true;

            return false;
        }
    }

    //  Filter Action Event  
    protected Action        mFilterAction;

    /// <summary>
    /// Builds every widget once and wires each toggle to a handler that sets one choice field. The
    /// Checked values passed to AllocateToggleButton are replaced by UpdateFilters, UpdateSorts and
    /// UpdateHouseChoice when the page is added to the stage, so the choice fields decide what is
    /// shown. Positions and sizes are left to LayoutPage, and filter actions are attached later
    /// through AddFilterAction.
    /// </summary>
    public FPageCardFilterMenu( string name ) : base( name )
    {
        TransitionDialogInEaseType = GoEaseType.QuadOut;
        TransitionDialogOutEaseType = GoEaseType.QuadIn;

        TransitionDialogInTime = 0.15f;
        TransitionDialogOutTime = 0.15f;

        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;

        TransitionStyle = TransitionStyles.ScalePosition;

        // Modal keeps input on this page while it is open.
        Modal = true;
        NewCount = 0;

        mScreenCollider = new FUICollider( Name + ".ScreenCollider", false );
        mScreenCollider.SetParent( this );
        // A press outside the dialog goes through HandleScreenCollider to CloseByCancel, so the
        // choices go back to the last applied values.
        mScreenCollider.AddSignalPress( HandleScreenCollider );

        mDialog = new FNode( Name + ".Dialog" );
        // Flag set on the dialog node; it is not read anywhere in the shown code.
        mDialog.SepiaUnder = true;
        mDialog.SetParent( this );

        mBackgroundCollider = new FUICollider( Name + ".BackgroundCollider", false );
        mBackgroundCollider.SetParent( mDialog );

        mBackground = new FSlicedSprite( Name + ".Background", "DialogBackground004.png" );
        mBackground.SetParent( mDialog );

        // TITLE BAR
        mTitleBar = new FUITitleBar( Name + ".TitleBar" );
        mTitleBar.SetTitle( FLoc.GetString("CardFilterMenu.Title") );
        // The title bar close button takes the cancel path, just like the screen collider.
        mTitleBar.SetCloseButton( CloseByCancel );
        mTitleBar.SetParent( mDialog );

        // SEARCH
        mButtonSearch = new FUIButton( Name + ".SearchButton" );
        mButtonSearch.SetBackground( "TextBackTitle.png" );
        mButtonSearch.SetParent( mBackground );
        // Pressing the search button opens the on-screen keyboard rather than an inline text
        // field.
        mButtonSearch.AddHandleRelease( HandleButtonSearch );

        mButtonSearchLabel = new FLabel( Name + ".ButtonSearchText", "DefaultStyle", FLoc.GetString("DeckBuilder.InventoryFilterMenu.Search"), 36.0f );
        mButtonSearchLabel.Justify(FNode.Sides.Left, FNode.Sides.Right);
        mButtonSearchLabel.SetParent( mButtonSearch );

        mSearchInstructions = new FLabel( "DefaultStyleLight", FLoc.GetString("DeckBuilder.InventoryFilterMenu.Search.Details"), 32.0f );
        mSearchInstructions.SetParent( mBackground );
        mSearchInstructions.Color = FColorNames.Get( "UIBody" );
        mSearchInstructions.JustificationY = FNode.Sides.Bottom;
        mSearchInstructions.ClipAndWrap( true );

        Color titleColor = FColorNames.Get( "UITitle" );
        Color bodyColor = FColorNames.Get( "UIBody" );

        // FILTERS
        mFilterLabel = new FLabel( "DefaultStyle", FLoc.GetString("CardFilterMenu.Filter.Title"), 48.0f );
        mFilterLabel.SetParent( mBackground );
        mFilterLabel.Color = titleColor;

        mFilterStack = new FNodeStack( Name + ".FilterStack", FNodeStack.Modes.Vertical, cMargin.y );
        mFilterStack.SetParent( mDialog );

        mFilterAllNode = new FNode( Name + ".AllNode" );
        // The positional arguments are localization key, initial Checked state, font size, a width
        // (200 here, 352 for the sort rows), font inset, release handler and text color.
        mFilterButtonAllCards = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Filter.All",
                                                                  true,
                                                                  48, // font size
                                                                  200,
                                                                  -24, // font inset
                                                                  HandleToggleAllMyCards,
                                                                  bodyColor);
        mFilterButtonAllCards.SetParent( mFilterAllNode );

        mFilterHeroNode = new FNode( Name + ".HeroNode" );
        mFilterButtonHeroCards = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Filter.Heroes",
                                                                   false,
                                                                   48, // font size
                                                                   200,
                                                                   -24, // font inset
                                                                   HandleToggleHeroCards,
                                                                   bodyColor);
        mFilterButtonHeroCards.SetParent( mFilterHeroNode );

        mFilterGearNode = new FNode( Name + ".GearNode" );
        mFilterButtonGearCards = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Filter.Weapons",
                                                                   false,
                                                                   48, // font size
                                                                   200,
                                                                   -24, // font inset
                                                                   HandleToggleGearCards,
                                                                   bodyColor);
        mFilterButtonGearCards.SetParent( mFilterGearNode );

        mFilterSpellNode = new FNode( Name + ".SpellNode" );
        mFilterButtonSpellCards = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Filter.Spells",
                                                                    false,
                                                                    48, // font size
                                                                    200,
                                                                    -24, // font inset
                                                                    HandleToggleSpellCards,
                                                                    bodyColor);
        mFilterButtonSpellCards.SetParent( mFilterSpellNode );

        mFilterCraftableNode = new FNode( Name + ".Craftable" );
        mFilterButtonCraftableCards = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Filter.Craftable",
                                                                        false,
                                                                        48, // font size
                                                                        200,
                                                                        -24, // font inset
                                                                        HandleToggleCraftableCards,
                                                                        bodyColor);
        mFilterButtonCraftableCards.SetParent( mFilterCraftableNode );

        // SORTS
        mSortLabel = new FLabel( "DefaultStyle", FLoc.GetString("CardFilterMenu.Sort.Title"), 48.0f );
        mSortLabel.SetParent( mBackground );
        mSortLabel.Color = titleColor;

        mSortStack = new FNodeStack( Name + ".SortStack", FNodeStack.Modes.Vertical, cMargin.y );
        mSortStack.SetParent( mDialog );

        mSortAlphaNode = new FNode( Name + ".AlphaNode" );
        mSortButtonAlpha = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Sort.Alphabetical",
                                                             false,
                                                             48, // font size
                                                             352,
                                                             -24, // font inset
                                                             HandleToggleAlpha,
                                                             bodyColor);
        mSortButtonAlpha.SetParent( mSortAlphaNode );

        mSortManaIncNode = new FNode( Name + ".ManaIncNode" );
        mSortButtonManaInc = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Sort.ManaInc",
                                                               true,
                                                               48, // font size
                                                               352,
                                                               -24, // font inset
                                                               HandleToggleManaInc,
                                                               bodyColor);
        mSortButtonManaInc.SetParent( mSortManaIncNode );

        mSortManaDecNode = new FNode( Name + ".ManaDecNode" );
        mSortButtonManaDec = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Sort.ManaDec",
                                                               false,
                                                               48, // font size
                                                               352,
                                                               -24, // font inset
                                                               HandleToggleManaDec,
                                                               bodyColor);
        mSortButtonManaDec.SetParent( mSortManaDecNode );

        mSortNewNode = new FNode( Name + ".NewNode" );
        mSortButtonNew = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.Sort.NewFirst",
                                                               false,
                                                               48, // font size
                                                               352,
                                                               -24, // font inset
                                                               HandleToggleNew,
                                                               bodyColor);
        mSortButtonNew.SetParent( mSortNewNode );

        // HOUSE
        mHouseLabel = new FLabel( "DefaultStyle", FLoc.GetString("CardFilterMenu.House.Title"), 48.0f );
        mHouseLabel.SetParent( mBackground );
        mHouseLabel.Color = titleColor;

        // The house stack and its label are built here but attached or detached on each
        // LayoutPage, depending on all-cards mode.
        mHouseStack = new FNodeStack( Name + ".SortStack", FNodeStack.Modes.Vertical, cMargin.y );
        mHouseStack.SetParent( mDialog );

        mHouseHouseAllNode = new FNode( Name + ".AllNode" );
        mHouseButtonHouseAll = FUI.Buttons.AllocateToggleButton( "CardFilterMenu.House.All",
                                                                 false,
                                                                 48, // font size
                                                                 200,
                                                                 -24, // font inset
                                                                 HandleToggleHouseAll,
                                                                 bodyColor);
        mHouseButtonHouseAll.SetParent( mHouseHouseAllNode );

        mHouseHouse000Node = new FNode( Name + ".House000" );
        mHouseButtonHouse000 = FUI.Buttons.AllocateToggleButton( "Faction.VisibleName.Faction000",
                                                                 false,
                                                                 48, // font size
                                                                 200,
                                                                 -24, // font inset
                                                                 HandleToggleHouse000,
                                                                 bodyColor);
        mHouseButtonHouse000.SetParent( mHouseHouse000Node );

        mHouseHouse004Node = new FNode( Name + ".House004" );
        mHouseButtonHouse004 = FUI.Buttons.AllocateToggleButton( "Faction.VisibleName.Faction004",
                                                                 true,
                                                                 48, // font size
                                                                 200,
                                                                 -24, // font inset
                                                                 HandleToggleHouse004,
                                                                 bodyColor);
        mHouseButtonHouse004.SetParent( mHouseHouse004Node );

        mHouseHouse001Node = new FNode( Name + ".House001" );
        mHouseButtonHouse001 = FUI.Buttons.AllocateToggleButton( "Faction.VisibleName.Faction001",
                                                                 false,
                                                                 48, // font size
                                                                 200,
                                                                 -24, // font inset
                                                                 HandleToggleHouse001,
                                                                 bodyColor);
        mHouseButtonHouse001.SetParent( mHouseHouse001Node );

        // BUTTONS
        mResetButton = new FUIButton( Name + ".ResetButton" );
        mResetButton.SetBackground( "SpindleButtonRed.png" );
        mResetButton.SetForegroundColor( FColorNames.Get( "UIBody" ) );
        mResetButton.SetText( FLoc.GetString("ResetButton"), "DefaultStyleStroke", 36.0f, 14.0f );
        // Reset only clears the working values and refreshes the widgets. The snapshot is
        // untouched, so a cancel afterwards restores the last applied choices.
        mResetButton.AddHandleRelease( HandleResetRelease );
        mResetButton.SetParent( mBackground );

        mOKButton = new FUIButton( Name + ".OKButton" );
        mOKButton.SetBackground( "SpindleButtonGreen.png" );
        mOKButton.SetForegroundColor( FColorNames.Get( "UIBody" ) );
        mOKButton.SetText( FLoc.GetString("ApplyButton"), "DefaultStyleStroke", 36.0f, 14.0f );
        // Apply is the only path that commits the choices and notifies the filter actions.
        mOKButton.AddHandleRelease( HandleApplyRelease );
        mOKButton.SetParent( mBackground );
    }

    /// <summary>
    /// Returns false and does nothing else, so this page handles no input through this override.
    /// </summary>
    public override bool HandleInput()
    {
        return false;
    }

    /// <summary>
    /// Computes every size from rowHeight and cMargin and docks the widgets. The dialog is
    /// 1152x1080, or 1536 wide in all-cards mode to make room for the middle house column. With
    /// rowHeight 64 and a margin of (24, 32), the filter stack is (400 - 48, (64 + 32) * 5) = (352,
    /// 480) with 304-wide rows, the sort stack is (602, 384) with 554-wide rows, and the house
    /// stack is (352, 384).
    /// </summary>
    public override void LayoutPage()
    {
        // Screen Collider
        mScreenCollider.DockInside( this, InnerDock.Center, Futile.Screen.Size );

        // Determine the size of the modal
        bool allCardsMode = FApp.HUD.PageCollection.AllCardsMode;
        float rowHeight = 64.0f;
        Vector2 mainSize = new Vector2( 1152, 1080 );
        // The extra 384 units of width make room for the house column docked at the top centre.
        if ( allCardsMode == true)
            mainSize.x = 1536;

        mSize = new Vector2( mainSize.x, mainSize.y );

        Vector2 titleSize = new Vector2( mSize.x,  FUITitleBar.cDefaultHeight );
        // Height is five rows of 64 plus a 32 gap each, one per filter choice; the sort and house
        // stacks use four.
        Vector2 cardFilterStackSize = new Vector2( 400 - cMargin.x * 2, ( rowHeight + cMargin.y ) * 5 );
        Vector2 cardFilterButtonSize = new Vector2( cardFilterStackSize.x - cMargin.x * 2, rowHeight );
        Vector2 sortStackSize = new Vector2( 650 - cMargin.x * 2, ( rowHeight + cMargin.y ) * 4 );
        Vector2 sortButtonSize = new Vector2( sortStackSize.x - cMargin.x * 2, rowHeight );
        Vector2 houseStackSize = new Vector2( 400 - cMargin.x * 2, ( rowHeight + cMargin.y ) * 4 );
        Vector2 houseButtonSize = new Vector2( houseStackSize.x - cMargin.x * 2, rowHeight );

        // Position the main Menu in the center of the Screen
        mDialog.DockInside( this, InnerDock.Center, mSize );
        mBackground.DockInside( mDialog, InnerDock.Top, mainSize );
        mBackgroundCollider.DockInside( mDialog, InnerDock.Top, mainSize );

        // TITLEBAR
        mTitleBar.Layout( titleSize );
        mTitleBar.DockInside( mDialog, InnerDock.Top, titleSize, 0, -mTitleBar.ExteriorMargin );

        // SEARCH
        Vector2 searchButtonSize = new Vector2( mSize.x * 0.74f, 96 );
        mButtonSearch.DockOutside( mTitleBar, OuterDock.Bottom, searchButtonSize, 0, -cMargin.y * 0.75f );
        mButtonSearchLabel.DockInside( mButtonSearch, InnerDock.Center, searchButtonSize.x - 24.0f, searchButtonSize.y );

        // Placed just below the search button, at 90% of the dialog width, with a 4-unit downward
        // offset.
        mSearchInstructions.DockOutside( mButtonSearch, OuterDock.Bottom, mSize.x * 0.9f, 96.0f, 0, -4.0f );

        // FILTERS
        float dockVert = -420.0f;

        // Offset cMargin.x * 3 (72 units) from the left edge; the sort stack uses the mirrored -72
        // from the right edge.
        mFilterStack.DockInside( mDialog, InnerDock.Left, cardFilterStackSize, cMargin.x * 3, dockVert );
        mFilterButtonAllCards.DockInside( mFilterAllNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
        mFilterButtonHeroCards.DockInside( mFilterHeroNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
        mFilterButtonGearCards.DockInside( mFilterGearNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
        mFilterButtonSpellCards.DockInside( mFilterSpellNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
        mFilterButtonCraftableCards.DockInside( mFilterCraftableNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );

        // Each StackChild call adds the row below the previous one, so the order of these calls
        // sets the on-screen order of the rows.
        mFilterStack.StackChild( mFilterAllNode, cardFilterButtonSize );
        mFilterStack.StackChild( mFilterHeroNode, cardFilterButtonSize );
        mFilterStack.StackChild( mFilterGearNode, cardFilterButtonSize );
        mFilterStack.StackChild( mFilterSpellNode, cardFilterButtonSize );
        mFilterStack.StackChild( mFilterCraftableNode, cardFilterButtonSize );

        // Pulls each section title 88 units left of its stack, past the 64-wide toggle column plus
        // 24 units.
        float labelPad = rowHeight + 24;
        mFilterLabel.DockOutside( mFilterStack, OuterDock.Top, cardFilterStackSize.x * 0.5f, 96.0f, -labelPad, 0.0f );

        // SORTS
        mSortStack.DockInside( mDialog, InnerDock.Right, sortStackSize, -cMargin.x * 3.0f, dockVert );
        mSortButtonAlpha.DockInside( mSortAlphaNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
        mSortButtonManaInc.DockInside( mSortManaIncNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
        mSortButtonManaDec.DockInside( mSortManaDecNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
        mSortButtonNew.DockInside( mSortNewNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );

        mSortStack.StackChild( mSortAlphaNode, sortButtonSize );
        mSortStack.StackChild( mSortManaIncNode, sortButtonSize );
        mSortStack.StackChild( mSortManaDecNode, sortButtonSize );
        mSortStack.StackChild( mSortNewNode, sortButtonSize );

        mSortLabel.DockOutside( mSortStack, OuterDock.Top, sortStackSize.x * 0.5f, 96.0f, -labelPad, 0.0f );

        // HOUSE
        if ( allCardsMode == true )
        {
            mHouseLabel.SetParent( mBackground );

            mHouseStack.SetParent( mDialog );
            mHouseStack.DockInside( mDialog, InnerDock.Top, houseStackSize, -96, dockVert );
            mHouseButtonHouseAll.DockInside( mHouseHouseAllNode, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
            mHouseButtonHouse000.DockInside( mHouseHouse000Node, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
            mHouseButtonHouse004.DockInside( mHouseHouse004Node, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );
            mHouseButtonHouse001.DockInside( mHouseHouse001Node, InnerDock.Left, new Vector2( rowHeight, rowHeight ) );

            mHouseStack.StackChild( mHouseHouseAllNode, houseButtonSize );
            mHouseStack.StackChild( mHouseHouse000Node, houseButtonSize );
            mHouseStack.StackChild( mHouseHouse004Node, houseButtonSize );
            mHouseStack.StackChild( mHouseHouse001Node, houseButtonSize );

            mHouseLabel.DockOutside( mHouseStack, OuterDock.Top, houseStackSize.x * 0.5f, 96.0f, -labelPad, 0.0f );
        }
        else
        {
            mHouseStack.Unparent();
            mHouseLabel.Unparent();
        }

        // BUTTONS
        Vector2 buttonSize = new Vector2( 300.0f, 96.0f );
        // Both buttons sit cMargin.y above the bottom edge, offset ±(150 + 24) = ±174 from centre,
        // which leaves a 48-unit gap between them.
        mResetButton.DockInside( mBackground, InnerDock.Bottom, buttonSize, -(buttonSize.x * 0.5f) - cMargin.x, cMargin.y);
        mOKButton.DockInside( mBackground, InnerDock.Bottom, buttonSize, (buttonSize.x * 0.5f) + cMargin.x, cMargin.y);

        // Flags the whole subtree for redraw after the re-docking above.
        MarkDirtyRecursive();
    }

    public override void TransitionOut()
    {
        TransitionOut( mDialog );
    }

    /// <summary>
    /// Each time the page is shown, it lays out first so the docking matches the current mode, then
    /// syncs every widget to the working choices. The New sort label is refreshed last because
    /// AllocateToggleButton gave it only the plain key text.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();
        TransitionIn( mDialog );

        FullUpdate();

        mSortButtonNew.SetText( FLoc.Format( "CardFilterMenu.Sort.NewFirst", NewCount ) );
        mSortButtonNew.MarkDirtyRecursive();
    }

    /// <summary>
    /// Refreshes the search label and all three toggle groups from the working fields.
    /// UpdateQualifiedCardNumber runs twice here, once from UpdateFilters and once from
    /// UpdateHouseChoice.
    /// </summary>
    public void FullUpdate()
    {
        UpdateSearch();
        UpdateFilters();
        UpdateSorts();
        UpdateHouseChoice();
    }

    /// <summary>
    /// Stores the count and refreshes the label at once, so a call made while the page is open
    /// shows straight away. HandleAddedToStage formats it again on the next opening.
    /// </summary>
    public void SetNewCount( int newCount )
    {
        NewCount = newCount;
        mSortButtonNew.SetText( FLoc.Format( "CardFilterMenu.Sort.NewFirst", NewCount ) );
        mSortButtonNew.MarkDirtyRecursive();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// An empty search shows the localized placeholder; otherwise the raw search text is shown. It
    /// does not recount the Apply total.
    /// </summary>
    public void UpdateSearch()
    {
        if ( string.IsNullOrEmpty( mButtonSearchText ) )
        {
            mButtonSearchLabel.Text = FLoc.GetString("CardFilterMenu.Search");
        }
        else
        {
            mButtonSearchLabel.Text = mButtonSearchText;
        }
    }

    /// <summary>
    /// Exactly one filter toggle ends up checked, because each compares against the single
    /// mFilterChoice value. The Apply count is recomputed because the filter changes which cards
    /// qualify.
    /// </summary>
    public void UpdateFilters()
    {
        mFilterButtonAllCards.Checked = (mFilterChoice == FilterChoices.All);
        mFilterButtonHeroCards.Checked = (mFilterChoice == FilterChoices.Heroes);
        mFilterButtonGearCards.Checked = (mFilterChoice == FilterChoices.Gear);
        mFilterButtonSpellCards.Checked = (mFilterChoice == FilterChoices.Spell);
        mFilterButtonCraftableCards.Checked = (mFilterChoice == FilterChoices.Craftable);

        UpdateQualifiedCardNumber();
    }

    /// <summary>
    /// Sort toggles are synced only. There is no recount because sorting does not change which
    /// cards qualify.
    /// </summary>
    public void UpdateSorts()
    {
        mSortButtonManaInc.Checked = (mSortChoice == SortChoices.ManaInc);
        mSortButtonManaDec.Checked = (mSortChoice == SortChoices.ManaDec);
        mSortButtonAlpha.Checked = (mSortChoice == SortChoices.Alpha);
        mSortButtonNew.Checked = (mSortChoice == SortChoices.NewCards);
    }

    public void UpdateHouseChoice()
    {
        mHouseButtonHouseAll.Checked = (mHouseChoice == HouseChoices.All);
        mHouseButtonHouse000.Checked = (mHouseChoice == HouseChoices.House000);
        mHouseButtonHouse004.Checked = (mHouseChoice == HouseChoices.House004);
        mHouseButtonHouse001.Checked = (mHouseChoice == HouseChoices.House001);

        UpdateQualifiedCardNumber();
    }

    /// <summary>
    /// Restores the working choices from the last Apply snapshot without touching the widgets. They
    /// are resynced by FullUpdate the next time the page is added to the stage.
    /// </summary>
    protected void HandleCancel()
    {
        mButtonSearchText = mPreviousSearchText;
        mFilterChoice = mPreviousFilterChoice;
        mSortChoice = mPreviousSortChoice;
        mHouseChoice = mPreviousHouseChoice;
    }

    protected void HandleResetRelease( FUIButton button, FTouch touch )
    {
        ResetFilters();
    }

    /// <summary>
    /// Clears the text and plays a sound only; the label stays stale until UpdateSearch runs.
    /// </summary>
    protected void HandleButtonResetSearch( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );
        mButtonSearchText = string.Empty;
    }

    /// <summary>
    /// Returns every choice to its default: empty search, All filter, Alpha sort and All houses.
    /// The widgets are refreshed at once through FullUpdate.
    /// </summary>
    public void ResetFilters()
    {
        mButtonSearchText = string.Empty;
        mFilterChoice = FilterChoices.All;
        mSortChoice = SortChoices.Alpha;
        mHouseChoice = HouseChoices.All;
        FullUpdate();
    }

    /// <summary>
    /// The snapshot is taken before the actions run, so listeners see the committed state and a
    /// later cancel returns to it. The forced-craftable flag is cleared after the actions, so a
    /// later CheckForcedFilter no longer reverts the filter.
    /// </summary>
    protected void HandleApplyRelease( FUIButton button, FTouch touch )
    {
        mPreviousSearchText = mButtonSearchText;
        mPreviousFilterChoice = mFilterChoice;
        mPreviousSortChoice = mSortChoice;
        mPreviousHouseChoice = mHouseChoice;

        if ( mFilterAction != null )
        {
            mFilterAction();
        }

        mForcedCraftingFilter = false;

        Close();
    }

    /// <summary>
    /// When not forced, setting the previous value too means a cancel keeps Craftable rather than
    /// bringing back the older filter. When forced, the previous value is kept so CheckForcedFilter
    /// can undo it while the forced flag is set.
    /// </summary>
    public void SetCraftableFilter( bool forcedFromCraftingButton )
    {
        // The toggles are not refreshed here; they pick up Craftable on the next FullUpdate.
        mForcedCraftingFilter = forcedFromCraftingButton;
        mFilterChoice = FilterChoices.Craftable;
        if ( forcedFromCraftingButton == false )
            mPreviousFilterChoice = mFilterChoice;
    }

    /// <summary>
    /// Goes back to mPreviousFilterChoice, the filter held before SetCraftableFilter forced
    /// Craftable, and clears the flag. An Apply in between clears the flag first.
    /// </summary>
    public void CheckForcedFilter()
    {
        if ( mForcedCraftingFilter == true )
        {
            mFilterChoice = mPreviousFilterChoice;
            mForcedCraftingFilter = false;
        }
    }

    /// <summary>
    /// Removing before adding means registering the same delegate twice still leaves a single copy,
    /// so Apply invokes it once.
    /// </summary>
    public void AddFilterAction( Action action )
    {
        mFilterAction -= action;
        mFilterAction += action;
    }

    /// <summary>
    /// Removing a delegate that was never added leaves the action list as it was.
    /// </summary>
    public void RemoveFilterAction( Action action )
    {
        mFilterAction -= action;
    }

    /// <summary>
    /// True only while mTextEntry exists and is on the stage.
    /// </summary>
    public bool IsTextEntryOn()
    {
        if( mTextEntry != null && mTextEntry.OnStage == true )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tests one card against the house, search, type and craftable filters and returns true only
    /// if it passes all of them. A null card returns false. A house mismatch returns early; the
    /// other three results are ANDed at the end. When usingCustomSearchText is true, searchText
    /// replaces mButtonSearchText, so UpdateQualifiedCardNumber passes its own copy. An empty
    /// custom string matches every card, because string.Contains("") is true.
    /// </summary>
    public bool CheckFilters( FSimProtoCard simProtoCard, string searchText = "", bool usingCustomSearchText = false )
    {
        if ( simProtoCard == null )
            return false;

        FSimFaction faction = FSimFactionManager.GetFactionByDBID( simProtoCard.FactionID );

        // house filter
        if ( FApp.HUD.PageCollection.AllCardsMode == true && mHouseChoice != HouseChoices.All && faction != null && faction.Neutral == false )
        {
            FSimFaction f000 = FSimFactionManager.GetFaction( "Faction000" );
            FSimFaction f004 = FSimFactionManager.GetFaction( "Faction004" );
            FSimFaction f001 = FSimFactionManager.GetFaction( "Faction001" );

            // If any of the three factions cannot be found by name, the house test is skipped and
            // the card passes it.
            if ( f000 != null && f004 != null && f001 != null )
            {
                switch ( mHouseChoice )
                {
                    case HouseChoices.House000:
                    {
                        if ( faction.DBID != f000.DBID )
                            return false;
                    }
                    break;

                    case HouseChoices.House004:
                    {
                        if ( faction.DBID != f004.DBID )
                            return false;
                    }
                    break;

                    case HouseChoices.House001:
                    {
                        if ( faction.DBID != f001.DBID )
                            return false;
                    }
                    break;
                }
            }
        }

        bool passesSearchFilter = false;

        // search filter string
        if ( string.IsNullOrEmpty( mButtonSearchText ) && usingCustomSearchText == false )
        {
            passesSearchFilter = true;
        }
        else
        {
            // Custom text is only lowercased, while the committed text is also trimmed. Every
            // comparison below lowercases both sides, so the match ignores case.
            string search = usingCustomSearchText == true ? searchText.ToLower() : mButtonSearchText.Trim().ToLower();

            // Each check below can only set passesSearchFilter to true, so a card passes if the
            // text is a substring of any one field. The fields are name, search details, faction
            // name, rarity name, class and search tags, the summoned unit's class tags, and a
            // Melee or Ranged label on the unit or gear. For example, a search of "ran" could pass
            // through the localized Ranged label alone.
            string visibleName = FLocUtil.VisibleName( simProtoCard ).ToLower();
            string searchDetails = FLocUtil.SearchDetails( simProtoCard ).ToLower();

            if ( visibleName.Contains( search ) )
                passesSearchFilter = true;

            if ( searchDetails.Contains( search ) )
                passesSearchFilter = true;

            if ( faction != null)
            {
                string factionFullName = FLocUtil.VisibleName( faction ).ToLower();
                if ( factionFullName.Contains( search ) )
                    passesSearchFilter = true;
            }

            FSimProtoCardRarity cardRarity = FSimProtoCardManager.GetCardRarity( simProtoCard.Rarity );
            if ( cardRarity != null )
            {
                string visibleRarity = FLocUtil.VisibleName( cardRarity ).ToLower();
                if ( visibleRarity.Contains( search ) )
                {
                    passesSearchFilter = true;
                }
            }

            // class tag
            bool fragmentFound = false;
            // Each tag ID becomes a localized "VisibleClass." string before matching. The first
            // match breaks out of the loop, and search tags are checked only if no class tag
            // matched.
            for ( int i = 0; i < simProtoCard.ClassTagIDs.Count; ++i )
            {
                string visibleRace = FLoc.GetString( "VisibleClass." + FSimTagManager.GetTagName( simProtoCard.ClassTagIDs[i] ) ).ToLower();
                if ( visibleRace.Contains( search ) )
                {
                    fragmentFound = true;
                    break;
                }
            }

            // search tag
            if ( fragmentFound == false )
            {
                for ( int i = 0; i < simProtoCard.SearchTagIDs.Count; ++i )
                {
                    string visibleRace = FLoc.GetString( "VisibleClass." + FSimTagManager.GetTagName( simProtoCard.SearchTagIDs[i] ) ).ToLower();
                    if ( visibleRace.Contains( search ) )
                    {
                        fragmentFound = true;
                        break;
                    }
                }
            }

            if ( fragmentFound == true )
            {
                passesSearchFilter = true;
            }

            // summons tag
            FSimProtoUnit simProto = FSimProtoUnitManager.GetProtoUnit( simProtoCard.GetSummonProtoUnit() );
            if ( simProto != null )
            {
                // Reset so an earlier card-tag match does not count twice; passesSearchFilter
                // already holds that result.
                fragmentFound = false;
                for ( int i = 0; i < simProto.ClassTagIDs.Count; ++i )
                {
                    string visibleRace = FLoc.GetString( "VisibleClass." + FSimTagManager.GetTagName( simProto.ClassTagIDs[i] ) ).ToLower();
                    if ( visibleRace.Contains( search ) )
                    {
                        fragmentFound = true;
                        break;
                    }
                }

                if ( fragmentFound )
                {
                    passesSearchFilter = true;
                }

                if ( simProto.IsTag( "Melee" ) )
                {
                    string melee = FLoc.GetString( "VisibleClass.Melee" ).ToLower();
                    if ( melee.Contains( search ) )
                    {
                        passesSearchFilter = true;
                    }
                }
                else if ( simProto.IsTag( "Ranged" ) )
                {
                    string ranged = FLoc.GetString( "VisibleClass.Ranged" ).ToLower();
                    if ( ranged.Contains( search ) )
                    {
                        passesSearchFilter = true;
                    }
                }
            }

            // gear tag
            FSimProtoGear simProtoGear = FSimProtoGearManager.GetProtoGear( simProtoCard.GetEquipProtoGear() );
            if ( simProtoGear != null )
            {
                if ( simProtoGear.IsTag( "Melee" ) )
                {
                    string melee = FLoc.GetString( "VisibleClass.Melee" ).ToLower();
                    if ( melee.Contains( search ) )
                    {
                        passesSearchFilter = true;
                    }
                }
                else if ( simProtoGear.IsTag( "Ranged" ) )
                {
                    string ranged = FLoc.GetString( "VisibleClass.Ranged" ).ToLower();
                    if ( ranged.Contains( search ) )
                    {
                        passesSearchFilter = true;
                    }
                }
            }
        }

        // card type filter
        string filterChoice = string.Empty;
        bool usesCraftedFilter = false;
        switch ( mFilterChoice )
        {
            case FilterChoices.Gear:
            {
                filterChoice = "GearCard";
            }
            break;

            case FilterChoices.Heroes:
            {
                filterChoice = "SummonCard";
            }
            break;

            case FilterChoices.Spell:
            {
                filterChoice = "SpellCard";
            }
            break;

            case FilterChoices.Craftable:
            {
                usesCraftedFilter = true;
            }
            break;
        }

        bool passesGearFilter = false;
        if ( string.IsNullOrEmpty( filterChoice ) || simProtoCard.IsTag( filterChoice ) )
            passesGearFilter = true;

        bool passesCraftableFilter = false;
        // Craftable asks the collection page whether the card is eligible for direct buy. If that
        // page is null, or the filter is not Craftable, this test passes.
        if ( usesCraftedFilter == true && FApp.HUD.PageCollection != null )
        {
            passesCraftableFilter = FApp.HUD.PageCollection.IsProtoCardEligibleForDirectBuy( simProtoCard );
        }
        else
        {
            passesCraftableFilter = true;
        }

        // determine if we pass the filters or not!
        return ( (passesSearchFilter == true) && (passesGearFilter == true) && (passesCraftableFilter == true) );
    }

    /// <summary>
    /// Opens the shared keyboard pre-filled with the current search. The callback turns didFinish
    /// into a canceled flag for HandleSearchReturn.
    /// </summary>
    protected void HandleButtonSearch( FUIButton button, FTouch touch )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );

        FApp.HUD.PageKeyboard.OpenKeyboard(
            ( bool didFinish, string text ) =>
            {
                HandleSearchReturn( text, !didFinish );
            },
            FKeyboardOptions.Default, mButtonSearchText, FLoc.GetString("DeckBuilder.InventoryFilterMenu.Search.Title") );

    }

    /// <summary>
    /// Ignores a canceled or unchanged result. Text with anything other than letters, digits or
    /// whitespace shows a localized error with 2.0f passed as the last argument and returns early,
    /// without updating the label or keeping the text. Valid text is stored but takes effect for
    /// listeners only after Apply. The Apply count is not recomputed here; it refreshes on the next
    /// filter or house change.
    /// </summary>
    protected void HandleSearchReturn( string resultString, bool canceled )
    {
        FApp.SoundManager.PlaySoundSet( "UIButton" );

        if ( canceled == false && resultString != mButtonSearchText )
        {
            if ( FCoreUtil.IsAlphanumericOrWhitespace( resultString ) == false )
            {
                FApp.HUD.PageGenericError.TurnOnMessage( FLoc.GetString( "DeckBuilder.InventorySortMenu.Error.SpecialCharacters" ), true, 2.0f );

                if ( mTextEntry != null )
                {
                    mTextEntry.SetText( string.Empty );
                }

                return;
            }
            else
            {
                mButtonSearchText = resultString;
            }
        }

        if ( mTextEntry != null )
        {
            mTextEntry.Close();
        }

        UpdateSearch();
    }

    /// <summary>
    /// Each toggle handler below sets one working field and resyncs its group; nothing is committed
    /// until Apply.
    /// </summary>
    protected void HandleToggleHeroCards( FUIButton button, FTouch touch )
    {
        mFilterChoice = FilterChoices.Heroes;
        UpdateFilters();
    }

    protected void HandleToggleGearCards( FUIButton button, FTouch touch )
    {
        mFilterChoice = FilterChoices.Gear;
        UpdateFilters();
    }

    protected void HandleToggleSpellCards( FUIButton button, FTouch touch )
    {
        mFilterChoice = FilterChoices.Spell;
        UpdateFilters();
    }

    protected void HandleToggleCraftableCards( FUIButton button, FTouch touch )
    {
        mFilterChoice = FilterChoices.Craftable;
        UpdateFilters();
    }

    protected void HandleToggleAllMyCards( FUIButton button, FTouch touch )
    {
        mFilterChoice = FilterChoices.All;
        UpdateFilters();
    }

    protected void HandleToggleManaInc( FUIButton button, FTouch touch )
    {
        mSortChoice = SortChoices.ManaInc;
        UpdateSorts();
    }

    protected void HandleToggleManaDec( FUIButton button, FTouch touch )
    {
        mSortChoice = SortChoices.ManaDec;
        UpdateSorts();
    }

    protected void HandleToggleAlpha( FUIButton button, FTouch touch )
    {
        mSortChoice = SortChoices.Alpha;
        UpdateSorts();
    }

    protected void HandleToggleNew( FUIButton button, FTouch touch )
    {
        mSortChoice = SortChoices.NewCards;
        UpdateSorts();
    }

    protected void HandleToggleHouseAll( FUIButton button, FTouch touch )
    {
        mHouseChoice = HouseChoices.All;
        UpdateHouseChoice();
    }

    protected void HandleToggleHouse000( FUIButton button, FTouch touch )
    {
        mHouseChoice = HouseChoices.House000;
        UpdateHouseChoice();
    }

    protected void HandleToggleHouse004( FUIButton button, FTouch touch )
    {
        mHouseChoice = HouseChoices.House004;
        UpdateHouseChoice();
    }

    protected void HandleToggleHouse001( FUIButton button, FTouch touch )
    {
        mHouseChoice = HouseChoices.House001;
        UpdateHouseChoice();
    }

    /// <summary>
    /// Any press on the full-screen collider outside the dialog is treated as a cancel.
    /// </summary>
    public void HandleScreenCollider( FUICollider collider, FTouch touch )
    {
        CloseByCancel();
    }

    /// <summary>
    /// The choices are restored before the close transition starts, so the working fields already
    /// match the snapshot while the page is closing.
    /// </summary>
    protected void CloseByCancel()
    {
        HandleCancel();
        Close();
    }

    /// <summary>
    /// Plays the close sound and animates the dialog out without touching any choice. Callers
    /// decide beforehand whether to commit or cancel.
    /// </summary>
    protected void Close()
    {
        FApp.SoundManager.PlaySoundSet( "UIButtonClose" );
        TransitionOut( mDialog );
    }

    /// <summary>
    /// Counts the cards the player can use that pass CheckFilters with the committed search text.
    /// When the collection page has a faction selected, cards of any other faction are skipped. The
    /// Apply label becomes the localized text plus the count in parentheses, for example "(12)"
    /// when twelve cards qualify.
    /// </summary>
    protected void UpdateQualifiedCardNumber()
    {
        int qualifyingCards = 0;

        string searchString = mButtonSearchText;
        List<FSimProtoCard> cards = FSimProtoCardManager.GetProtoCardsUseableByPlayer();
        foreach ( FSimProtoCard card in cards )
        {
    		// The search text is passed as custom text, so an empty search matches every card
    		// here, just as in the default path.
    		if ( CheckFilters( card, searchString, true ) == false )
    			continue;

            if ( FApp.HUD != null && 
                 FApp.HUD.PageCollection != null && 
                 FApp.HUD.PageCollection.Faction != null && 
                 FApp.HUD.PageCollection.Faction.DBID != card.FactionID )
            {
                continue;
            }

            ++qualifyingCards;
        }

        // The text is replaced rather than appended, so repeated calls never pile up counts on the
        // label.
        mOKButton.SetText( FLoc.GetString("ApplyButton") + "(" + qualifyingCards + ")" );

        MarkDirtyRecursive();
    }
}
