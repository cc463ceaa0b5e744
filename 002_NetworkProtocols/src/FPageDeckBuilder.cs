/*
 * Runs the deck-builder screen: an inventory list on the left, the selected deck on the right, and
 * a full-screen drag collider that turns a press on a card entry into a drag, a popup card or a
 * list scroll. Player actions become asynchronous meta-manager commands (create, delete, add or
 * remove card), and their result callbacks refresh the deck panel, the inventory and a timed error
 * banner. A card suggestion panel can take the inventory's place and proposes cards from per-deck
 * targets kept in FDeckBuildDesc. Several teaching modules queue scripted steps that advance on
 * drags and scrolls. FPageDeckEditorPicker is a separate modal grid of deck entries; its choice
 * event, subscribed in PostCreate, feeds the builder's DeckSelected before the picker hands
 * control to the collection selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Facepunch;

using TangoMeta;
using TangoSim;

using BXPCoreUtil;

/// <summary>
/// Page that owns the deck editing state. mCurrentDeckName decides which deck is edited, and
/// handlers look that deck up by name in FApp.PlayerMeta whenever they need it. As the
/// IDeckBuilderCardEntryRecipient it receives HandleCardPopupStart from list entries, which starts
/// the drag flow.
/// </summary>
public class FPageDeckBuilder : FPageTabbed, IDeckBuilderCardEntryRecipient
{
    /// <summary>
    /// Key handed to the inventory panel's constructor; cDeckKey below plays the same role for the
    /// current-deck panel, so the two panels get distinct keys.
    /// </summary>
    public static readonly int cInventoryKey = 1;
    public static readonly int cDeckKey = 2;

    /// <summary>
    /// Mode id of the "Decks" tab, set by AddTabs. It stays -1 until then, so IsInDecks is false
    /// and ShowCurrentDeck does nothing before the tab exists.
    /// </summary>
    protected int mModeDecks = -1;

    protected FDeckBuilderCurrentDeck mCurrentDeck;
    protected string mCurrentDeckName = string.Empty;

    /// <summary>
    /// Suggestion panel. Whether it is on stage decides in LayoutContent whether it or the
    /// inventory occupies the left area.
    /// </summary>
    protected FPanelCardSuggestion mCardSuggesterizer;

    protected FUIButton mBackButton;

    protected FDeckBuilderInventory mInventory;

    /// <summary>
    /// Sizes computed in LayoutContent: the right panel is a fixed 380 wide and the inventory takes
    /// the remaining width. ShowCurrentDeck and the suggestion panel reuse them.
    /// </summary>
    protected Vector2 mRightPanelSize = Vector2.zero;
    protected Vector2 mInventorySize = Vector2.zero;

    protected FSimProtoCard mPopupSimProtoCard;

    /// <summary>
    /// Final scale of each drag node, read by ShowDragNode when it tweens the node in.
    /// HandleCardPopupStart fills it with the inventory-derived scale for the popup card and with 1
    /// for the fake deck entry.
    /// </summary>
    protected Dictionary<FNode, float> mNodeScales = new Dictionary<FNode, float>();
    /// <summary>
    /// Backing field of mLazyCardPoofFX. The effect node is created on first access and then moved
    /// between drag nodes.
    /// </summary>
    protected FGameObjectNode mCardPoofFX;

    /// <summary>
    /// Full-screen collider that is enabled only while a press on a card entry is being tracked.
    /// Its press, move, cancel and release signals drive the drag.
    /// </summary>
    protected FUICollider mDragCollider;
    protected FPanelTextEntry mTextEntry;

    protected FNode mErrorNode;
    protected FSlicedSprite mErrorBackground;
    protected FLabel mErrorLabel;
    /// <summary>
    /// Seconds left before the error banner hides. TurnOnError sets it to 2 and HandleUpdate counts
    /// it down.
    /// </summary>
    protected float mErrorTimer;

    protected FSlicedSprite mFeatureUnavailableBackground;
    protected FLabel mFeatureUnavailableLabel;

    /// <summary>
    /// Member names match the entry class names, because HandleCardPopupStart parses the pressed
    /// node's runtime type name into this enum; renaming either side breaks drag type detection.
    /// None is the starting value.
    /// </summary>
    public enum DragType
    {
        FDeckBuilderDeckEntry = 0,
        FDeckBuilderPowerEntry = 1,
        FDeckBuilderInventoryEntry = 2,
        None = 3
    }

    /// <summary>
    /// Generated suggestion targets keyed by deck name. An entry is created on first request and
    /// kept for the page's lifetime, so a deck keeps the same random targets across suggestions.
    /// </summary>
    protected Dictionary<string, FDeckBuildDesc> mDeckBuildDescs = new Dictionary<string, FDeckBuildDesc>();

    /// <summary>
    /// Seal choices per crafting slot, written by AddToSlot.
    /// </summary>
    protected Dictionary<FCraftingManager.CraftSlotIdentifier, FCraftSlot> mCraftingSlots = new Dictionary<FCraftingManager.CraftSlotIdentifier, FCraftSlot>();

    /// <summary>
    /// Set when the inventory must be refilled but the page is off stage or the mode changed.
    /// HandleAddedToStage consumes it with a refill that keeps the scroll position.
    /// </summary>
    protected bool mNeedToFillCards = false;
    /// <summary>
    /// Set at the end of the card replace and deck edit teaching sequences and exposed read-only
    /// through properties.
    /// </summary>
    protected bool mCardReplaceSucceed = false;
    protected bool mDeckEditSucceed = false;

    // drag objects
    protected FNode mDragNode;
    /// <summary>
    /// The two drag visuals for one press: a popup card shown away from the deck panel and a fake
    /// deck entry shown over it. mDragNode points at whichever one is active.
    /// </summary>
    protected FVisCard mDragCard;
    protected FDeckBuilderDeckEntryFake mDragEntry;
    protected Vector2 mDragStart = Vector2.zero;
    /// <summary>
    /// Screen-space rectangle of the pressed entry. A move must leave it before a drag starts, and
    /// a release inside it counts as a tap that opens the popup card.
    /// </summary>
    protected Rect mStartColliderRect = new Rect(0, 0, 0, 0);
    protected FSingleTouchableInterface mPreviousTouchable;
    /// <summary>
    /// Type of entry under the current press; it selects how a drag begins and ends. It keeps its
    /// previous value when a press starts on a node whose type name is not a member.
    /// </summary>
    protected DragType mDragType = DragType.None;
    /// <summary>
    /// mDragStarted becomes true once a move leaves the start rectangle and the type-specific check
    /// passes. mMovedList marks a mostly vertical move on a deck entry, which the deck list
    /// receives as a scroll instead of a drag.
    /// </summary>
    protected bool mDragStarted;
    protected bool mMovedList;

    /// <summary>
    /// Clamp bounds for the drag node's position. UpdateDragExtents recomputes them whenever the
    /// active drag node changes.
    /// </summary>
    protected Vector2 mMinPosition = Vector2.zero;
    protected Vector2 mMaxPosition = Vector2.zero;

    /// <summary>
    /// Multicast callback raised when a drag that adds to or removes from the deck ends. Teaching
    /// points it at NextTeachStep, and it is reset to null on removal from stage and in
    /// CompleteTeaching.
    /// </summary>
    protected System.Action mDragCompleted;

    protected FNode mClickedNode;

    /// <summary>
    /// True once the suggestion intro dialog has been shown, so CardSuggestionSelected shows the
    /// completion dialog when the deck fills.
    /// </summary>
    protected bool mShowCardSuggestionFinishPopup = false;

    /// <summary>
    /// Builds all child panels up front and makes the page modal. The current-deck panel is created
    /// under mContents and then detached, so it appears only when ShowCurrentDeck attaches it.
    /// </summary>
    public FPageDeckBuilder(string name, bool fullScreen = false)
        : base(name, fullScreen)
    {
        Modal = true;

        mCurrentDeck = new FDeckBuilderCurrentDeck(mContents, this, cDeckKey, Name + ".CurrentDeck");
        mCurrentDeck.Unparent();

        mInventory = new FDeckBuilderInventory(mContents, this, cInventoryKey, Name + ".Inventory");

        mCardSuggesterizer = new FPanelCardSuggestion(Name + ".CardSuggestionPanel", CardSuggestionSelected, HideCardSuggesterizer); 

        mBackButton = new FUIButton(Name + "BackButton");
        mBackButton.SetParent(mContents);
        mBackButton.SetBackground("ButtonBack2.png");
        mBackButton.AddHandleRelease(HandleBackButton);

        // note that the size and position of this error node is controlled in LayoutContent, not by PlaceAtPositionStep
        mErrorNode = new FNode(Name + ".Error");
        mErrorNode.SetParent(mContents);

        mErrorBackground = new FSlicedSprite(Name + ".Error.Background", "BlackSquare.png");
        mErrorBackground.Alpha = 0.7f;
        mErrorBackground.SetParent(mErrorNode);
        mErrorBackground.ExpandToFill(mErrorNode);

        mErrorLabel = new FLabel(Name + ".Error.Label", "DefaultStyleLightStroke", string.Empty, 36, true, true);
        mErrorLabel.Color = FColorNames.Get("UIError");
        mErrorLabel.Wrap = true;
        mErrorLabel.SetParent(mErrorNode);

        mFeatureUnavailableBackground = new FSlicedSprite(Name + ".FeatureUnavailableBackground", "DialogBackground004.png");
        mFeatureUnavailableBackground.SetParent(mContents);

        mFeatureUnavailableLabel = new FLabel(Name + ".FeatureUnavailableLabel", "DefaultStyleStroke", FLoc.GetString("DeckBuilder.FeatureUnavailable"), 72, true, true);
        mFeatureUnavailableLabel.Color = FColorNames.Get("UIEmphasis");
        mFeatureUnavailableLabel.SetParent(mFeatureUnavailableBackground);
        mFeatureUnavailableLabel.ExpandToFill(mFeatureUnavailableBackground);

        // The drag collider covers the whole screen so moves and releases anywhere are seen after
        // a press on an entry. It starts disabled and is switched on by ShowDragCollider.
        mDragCollider = new FUICollider("DragCollider");
        mDragCollider.SetParent(this);
        mDragCollider.SetSize(Futile.Screen.Size);
        mDragCollider.AddSignalPress(HandlePressStart);
        mDragCollider.AddSignalMove(HandlePressMove);
        mDragCollider.AddSignalCancel(HandlePressEnd);
        mDragCollider.AddSignalRelease(HandlePressEnd);
        mDragCollider.Enabled = false;
    }

    /// <summary>
    /// True when the active tab is the Decks mode created in AddTabs.
    /// </summary>
    public bool IsInDecks
    {
        get { return mMode == mModeDecks; }
    }

    /// <summary>
    /// Creates the card poof effect node from its prefab path on first access and reuses it
    /// afterwards.
    /// </summary>
    protected FGameObjectNode mLazyCardPoofFX
    {
        get { return mCardPoofFX ?? (mCardPoofFX = new FGameObjectNode("Prefabs/UI/FXCardPoof")); }
    }

    public bool CardReplaceSucceed { get { return mCardReplaceSucceed; } }
    public bool DeckEditSucceed { get { return mDeckEditSucceed; } }

    public FDeckBuilderInventory Inventory { get { return mInventory; } }
    public FUIButton BackButton { get { return mBackButton; } }

    public FDeckBuilderCurrentDeck CurrentDeck { get { return mCurrentDeck; } }

    protected event System.Action HandleCollectionClose;

    /// <summary>
    /// Removing before adding keeps a handler from being registered twice, so repeated calls still
    /// fire it once per close.
    /// </summary>
    public void AddHandleClose(System.Action action)
    {
        HandleCollectionClose -= action;
        HandleCollectionClose += action;
    }

    public void RemoveHandleClose(System.Action action)
    {
        HandleCollectionClose -= action;
    }

    /// <summary>
    /// The setter adds to the existing delegate instead of replacing it, removing the same handler
    /// first. Assigning a new action keeps any earlier ones; clearing happens through
    /// mDragCompleted = null.
    /// </summary>
    public System.Action DragCompletedAction { get { return mDragCompleted; } set { mDragCompleted -= value; mDragCompleted += value; } }

    /// <summary>
    /// Must run after the HUD has created its deck editor picker, so that picking a deck there
    /// calls DeckSelected here.
    /// </summary>
    public void PostCreate()
    {
        FApp.HUD.PageDeckEditorPicker.AddChoiceChangedEvent(DeckSelected);
    }

    /// <summary>
    /// Creates the single Decks tab and makes it the default, which also gives IsInDecks its mode
    /// id.
    /// </summary>
    protected override void AddTabs()
    {
        mModeDecks = AddMode("Decks");
        mDefaultMode = mModeDecks;
    }

    /// <summary>
    /// Recomputes the whole layout. It runs on mode change and when the suggestion panel is shown
    /// or hidden, and it refills the inventory each time the inventory path is taken.
    /// </summary>
    protected override void LayoutContent()
    {
        base.LayoutContent();

        // positioning of the error ndoe is completely controlled here, not in PlaceAtPosition
        var errorSize = new Vector2(Mathf.Floor(Futile.Screen.Width * 0.5f), 96);
        // The error banner is half the screen width and 96 high, docked to the bottom of mContents
        // with a 96 offset. The label is inset by 2 on each side and clipped to that width.
        mErrorNode.DockInside(mContents, InnerDock.Bottom, errorSize, 0, 96);
        mErrorLabel.DockInside(mErrorNode, InnerDock.Center, new Vector2(errorSize.x - 4, errorSize.y - 4), Vector2.zero);
        mErrorLabel.ClipWidth = errorSize.x - 4;

        Vector2 offset = new Vector2(48, -32);
        mBackButton.DockInside(mContents, InnerDock.TopLeft, new Vector2(135, FUITitleBar.cDefaultHeight - 16), offset);

        // When the contents size has not been computed yet, SetContentSize fills it in before the
        // panel sizes are derived from it.
        if (mContentsSize.x < 0.1f && mContentsSize.y < 0.1f)
        {
            SetContentSize();
        }

        mRightPanelSize = new Vector2(380, mContentsSize.y);
        // For example, contents 1600 wide give a 380 right panel and an inventory Mathf.Floor(1600
        // − 380) = 1220 wide.
        mInventorySize = new Vector2(Mathf.Floor(mContentsSize.x - mRightPanelSize.x), mContentsSize.y);

        // With deck editing locked, the inventory is detached and the locked message takes its
        // place; the current deck panel is left as it was.
        if (!FVisPlayerFeatureHelper.GetFeatureAvailable(TangoMeta.PlayerFeatures.DeckEditing))
        {
            mInventory.Unparent();

            var featureLockedString = FVisPlayerFeatureHelper.GetFeatureLockedString(TangoMeta.PlayerFeatures.DeckEditing);
            TurnOnFeatureUnavailableLabel(featureLockedString, FColorNames.Get("UIEmphasis"));
        }
        else
        {
            mFeatureUnavailableBackground.Unparent();


            // The suggestion panel and the inventory share the left area; whichever of the two is
            // on stage is laid out there.
            if (mCardSuggesterizer.OnStage)
            {
                mCardSuggesterizer.Layout(mInventorySize);
                mCardSuggesterizer.DockInside(mContents, InnerDock.Left, mInventorySize);
            }
            else
            {
                // The back button is moved to the top after the inventory is attached, so the
                // inventory does not cover it.
                mInventory.SetParent(mContents);
                mBackButton.MoveToTop();
                mInventory.Layout(mInventorySize);
                mInventory.DockInside(mContents, InnerDock.Left, mInventory.Size);
                mInventory.Fill(true, FApp.PlayerData.CardDetails);
            }


            // The deck panel appears only once a deck name is set.
            ShowCurrentDeck(!(string.IsNullOrEmpty(mCurrentDeckName)));
        }
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        CloseDialog();
    }

    /// <summary>
    /// Plays the back sound, transitions the dialog out, then raises HandleCollectionClose for
    /// registered listeners.
    /// </summary>
    public void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIBack");
        TransitionOut(mDialog);

        if (HandleCollectionClose != null)
        {
            HandleCollectionClose();
        }
    }

    /// <summary>
    /// Reuses the feature unavailable banner for any message and colour. The banner is docked
    /// centred at 1024 by 128 before being attached.
    /// </summary>
    public void TurnOnFeatureUnavailableLabel(string message, Color messageColor)
    {
        mFeatureUnavailableLabel.Text = message;
        mFeatureUnavailableLabel.Color = messageColor;
        mFeatureUnavailableBackground.DockInside(mContents, InnerDock.Center, 1024, 128 );
        mFeatureUnavailableBackground.SetParent(mContents);
    }

    protected void HandleTabButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");

        SetMode(button.Data);
    }

    /// <summary>
    /// Runs every time the page comes on stage and resets transient state before showing data.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Removing before adding keeps HandleUpdate from being subscribed twice across repeated
        // stage entries.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);

        // Removes any error banner from an earlier visit at once. An open suggestion panel is
        // closed without animation, so the inventory snaps back.
        TurnOffError(true);

        if (mCardSuggesterizer.OnStage)
        {
            HideCardSuggesterizer(false);
        }

        // Completes the deck edit reminder flow when the player has unviewed new cards and that
        // reminder is still pending.
        if (FApp.MetaManager != null &&
            FApp.PlayerMeta != null &&
            !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DeckEditReminder) &&
            FApp.PlayerMeta.NumNewCardsNotViewed > 0)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DeckEditReminder, null);
        }

        // The remembered deck is kept only if PlayerMeta still has a deck of that name; a deleted
        // or missing deck clears the selection. With PlayerMeta null, a non-empty name is kept.
        bool loadDeck = true;
        if (string.IsNullOrEmpty(mCurrentDeckName))
        {
            loadDeck = false;
        }
        else if (FApp.PlayerMeta != null)
        {
            if (FApp.PlayerMeta.GetSimDeck(mCurrentDeckName) == null)
            {
                loadDeck = false;
            }
        }

        if (!loadDeck)
        {
            ClearCurrentDeck();
        }

        // Refill that was deferred while off stage. The flag is cleared first, so the refill
        // happens once.
        if (mNeedToFillCards)
        {
            mNeedToFillCards = false;
            FillInventory(true);
        }

        FApp.GuildManager.AddOnResponseCreateGuildDonation(CreateGuildDonationEvent);

        // Resets the new card counter and logs the selected deck.
        if (FApp.PlayerMeta != null)
        {
            FApp.MetaManager.CallResetNumNewCards(null);
            FPublicLogManager.Log(new FPublicLogEntrySetDeck(FApp.PlayerMeta.GetSimDeck(mCurrentDeckName)));
        }
    }

    /// <summary>
    /// Drops drag listeners and the guild donation subscription. It logs the player's current deck
    /// rather than the one edited here.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        mDragCompleted = null;

        FApp.GuildManager.RemoveOnResponseCreateGuildDonation(CreateGuildDonationEvent);

        if (FApp.PlayerMeta != null)
        {
            FPublicLogManager.Log(new FPublicLogEntrySetDeck(FApp.PlayerMeta.GetCurrentSimDeck()));
        }
    }

    /// <summary>
    /// Per-frame tick: counts the error timer down by frame time and hides the banner once it drops
    /// to Mathf.Epsilon or below.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if(mErrorTimer > 0)
        {
            mErrorTimer -= Time.deltaTime;

            if(mErrorTimer <= Mathf.Epsilon)
            {
                TurnOffError(false);
            }
        }
    }

    /// <summary>
    /// A mode change marks the inventory for refill on the next stage entry and lays the page out
    /// again.
    /// </summary>
    protected override void OnSetMode(int oldMode, int currentMode)
    {
        mNeedToFillCards = true;

        LayoutContent();
    }

    /// <summary>
    /// Escape closes the page only while a deck is selected. With no deck it returns false and
    /// leaves the key to other handlers.
    /// </summary>
    public override bool HandleInput()
    {
        // don't use fnode.input here
        if (!string.IsNullOrEmpty(mCurrentDeckName) && Input.GetKeyDown(KeyCode.Escape))
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            CloseDialog();

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Selects the player's current deck with force, so the panel refills even when the name
    /// already matches.
    /// </summary>
    protected void InitCurrentDeck()
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        SetCurrentDeck(FApp.PlayerMeta.GetCurrentSimDeck(), true);
    }

    /// <summary>
    /// Returns early when no deck is selected, so repeated calls do not hide, refill or log again.
    /// </summary>
    protected void ClearCurrentDeck()
    {
        if (string.IsNullOrEmpty(mCurrentDeckName))
        {
            return;
        }

        mCurrentDeckName = string.Empty;

        ShowCurrentDeck(false, true);
        FillInventory(false);

        FPublicLogManager.Log(new FPublicLogEntrySetDeck(null));
    }

    /// <summary>
    /// A null deck clears the selection. Otherwise the call returns early when the deck is already
    /// selected, unless force is set. It then records the name, shows and fills the deck panel,
    /// refills the inventory without keeping its scroll position and logs the new deck.
    /// </summary>
    public void SetCurrentDeck(FSimDeck deck = null, bool force = false, bool animate = true)
    {
        if (deck == null)
        {
            ClearCurrentDeck();
        }
        else
        {
            if (!force && deck.Name == mCurrentDeckName)
            {
                return;
            }

            mCurrentDeckName = deck.Name;

            if (mCurrentDeck != null)
            {
                ShowCurrentDeck(true, animate);
                mCurrentDeck.Fill(deck, string.Empty);
            }

            FillInventory(false);

            FPublicLogManager.Log(new FPublicLogEntrySetDeck(deck));
        }
    }

    /// <summary>
    /// Attaches and lays out the deck panel on the right, or detaches it. Outside the Decks mode it
    /// does nothing.
    /// </summary>
    protected void ShowCurrentDeck(bool show, bool animate = false)
    {
        if (!IsInDecks)
        {
            return;
        }

        if (show)
        {
            mCurrentDeck.ClearPosition();
            mCurrentDeck.SetParent(mContents);
            mCurrentDeck.Layout(mRightPanelSize);
            mCurrentDeck.DockInside(mContents, InnerDock.Right, mCurrentDeck.Size);
        }
        else
        {
            mCurrentDeck.Unparent();

            // Hiding the deck panel also closes an open suggestion panel, which works on the
            // current deck.
            if(mCardSuggesterizer.OnStage)
            {
                HideCardSuggesterizer();
            }
        }
    }

    /// <summary>
    /// Resets the sort to increasing cost before filling, so any sort the player chose is replaced
    /// on each refill. CardDetails is passed as the show-duplicates option.
    /// </summary>
    protected void FillInventory(bool maintainScrollIndex)
    {
        var showDuplicates = FApp.PlayerData.CardDetails;

        mInventory.SetSort(FDeckBuilderInventory.ListSorts.IncreasingCost);
        mInventory.Fill(maintainScrollIndex, showDuplicates);
    }

    /// <summary>
    /// Refreshes the HUD's deck builder page after a successful guild donation is created.
    /// </summary>
    protected void CreateGuildDonationEvent(NetworkProtocols.eGuildOperationStatus status)
    {
        if (status == NetworkProtocols.eGuildOperationStatus.Success && FApp.HUD.PageDeckBuilder != null)
        {
            FApp.HUD.PageDeckBuilder.HandleNewItems();
        }
    }

    /// <summary>
    /// Refills at once, keeping the scroll position, when visible. Otherwise it sets
    /// mNeedToFillCards for HandleAddedToStage.
    /// </summary>
    public void HandleNewItems()
    {
        if (!OnStage)
        {
            mNeedToFillCards = true;
        }
        else
        {
            FillInventory(true);
        }
    }

    // Listeners (the fusion stations) that lay themselves out again when the player fuses.
    protected event Action mFuseActionEvent;

    public void AddFuseActionEvent(Action a) { mFuseActionEvent -= a; mFuseActionEvent += a; }
    public void RemoveFuseActionEvent(Action a) { mFuseActionEvent -= a; }

    /// <summary>
    /// The card id and count are not used; any new card or shard triggers the same refresh.
    /// </summary>
    public void NewCardEvent(int dbid, int count)
    {
        HandleNewItems();
    }

    public void NewShardEvent(int dbid, int count)
    {
        HandleNewItems();
    }

    /// <summary>
    /// Opens a string picker listing every player deck with its faction as subtitle; picking one
    /// calls DeckSelected. A locked feature shows a dialog instead.
    /// </summary>
    public void HandleButtonSelectDeck(FUIButton button, FTouch touch)
    {
        if (!FVisPlayerFeatureHelper.GetFeatureAvailable(TangoMeta.PlayerFeatures.DeckEditing))
        {
            FApp.HUD.OpenOkDialog(
                FVisPlayerFeatureHelper.GetFeatureString(TangoMeta.PlayerFeatures.DeckEditing),
                FVisPlayerFeatureHelper.GetFeatureLockedString(TangoMeta.PlayerFeatures.DeckEditing),
                null,
                null,
                null,
                FUIPage.TransitionStyles.Fade,
                FPageOkDialog.AndroidBackButtonType.Button0);
            return;
        }

        if (FApp.PlayerMeta == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        var picker = FApp.HUD.StartStringPicker();
        picker.AddChoiceChangedEvent(new System.Action<string>(DeckSelected));
        picker.SetTitle(FLoc.GetString("DeckBuilder.SelectDeck.Title"));
        picker.ClearChoices();

        picker.AddRandomChoice = false;

        // Counting down from the last index lists the decks in reverse of their stored order.
        for (var i = FApp.PlayerMeta.SimDecks.Decks.Count - 1; i >= 0; i--)
        {
            var deck = FApp.PlayerMeta.SimDecks.Decks[i];

            var subTitle = FLoc.GetString("PageGame.PlayerStatus.Faction.None");
            var faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);

            if (faction != null)
            {
                subTitle = FLoc.Format("PageGame.PlayerStatus.Faction", FLocUtil.VisibleName(faction));
            }

            picker.AddChoice(deck.Name, deck.Name, subTitle, string.Empty);
        }

        FApp.HUD.FinishStringPicker(picker);
    }
    /// <summary>
    /// The sound plays before validation, so even an empty choice makes it. Unknown names or a
    /// missing PlayerMeta leave the selection unchanged; a known deck is selected without force.
    /// </summary>
    protected void DeckSelected(string name)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (FApp.PlayerMeta == null)
        {
            return;
        }

        var deck = FApp.PlayerMeta.GetSimDeck(name);

        if (deck == null)
        {
            return;
        }

        SetCurrentDeck(deck, false);
    }

    /// <summary>
    /// True while either this page's own text entry or the inventory's search entry is on stage;
    /// always false while the page is off stage.
    /// </summary>
    public bool IsTextEntryOn()
    {
        if (!OnStage)
        {
            return false;
        }

        if (mTextEntry != null && mTextEntry.OnStage)
        {
            return true;
        }

        if (mInventory != null && mInventory.IsTextEntryOn())
        {
            return true;
        }

        return false;
    }

    protected void ClearTextEntry()
    {
        if (mTextEntry != null)
        {
            mTextEntry.Close();
        }
    }

    /// <summary>
    /// Checks the deck cap first, then whether the meta manager blocks the action, then the feature
    /// lock. Only then does it push the create deck page.
    /// </summary>
    public void HandleButtonCreateDeck(FUIButton button, FTouch touch)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        // At the deck cap, the shared error page shows the max-decks message and nothing else
        // happens.
        if (!FApp.PlayerMeta.CanCreateDeck())
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.AtMaxDecks"));
        }
        else if (FApp.MetaManager.TryConcernBlock())
        {
            // A blocking concern only plays the button sound here; no page is pushed.
            FApp.SoundManager.PlaySoundSet("UIButton");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIButton");

            if (!FVisPlayerFeatureHelper.GetFeatureAvailable(TangoMeta.PlayerFeatures.DeckEditing))
            {
                FApp.HUD.OpenOkDialog(
                    FVisPlayerFeatureHelper.GetFeatureString(TangoMeta.PlayerFeatures.DeckEditing),
                    FVisPlayerFeatureHelper.GetFeatureLockedString(TangoMeta.PlayerFeatures.DeckEditing),
                    null,
                    null,
                    null,
                    FUIPage.TransitionStyles.Fade,
                    FPageOkDialog.AndroidBackButtonType.Button0);
                return;
            }

            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationVisitNewDeckPage");
            FApp.HUD.PageCreateDeck.TransitionStyle = FUIPage.TransitionStyles.Scale;
            FApp.HUD.PushPage(FApp.HUD.PageCreateDeck, true, false);
        }
    }

    /// <summary>
    /// Validates faction availability and name uniqueness locally, sends the create command, then
    /// optionally queues power cards. The create command goes out before the power checks, so a
    /// false return after that point does not mean no deck was requested. True means the power adds
    /// were reached.
    /// </summary>
    public bool CreateDeck(string deckName, int factionID, List<FSimProtoCard> powers = null, bool makeCurrent = true)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        if (!FVisPlayerFeatureHelper.GetFactionAvailable(factionID))
        {
            var faction = FSimFactionManager.GetFactionByDBID(factionID);
            if (faction != null)
            {
                var factionName = FLocUtil.VisibleName(faction);
                FApp.HUD.OpenOkDialog(
                     FLoc.GetString("DeckBuilder.CreateDeckFailedInvalidFaction.Title"),
                     FLoc.Format("DeckBuilder.CreateDeckFailedInvalidFaction.Details", factionName),
                    null,
                    null,
                    null,
                    FUIPage.TransitionStyles.Fade,
                    FPageOkDialog.AndroidBackButtonType.Button0);
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationCreateFailedOnInvalidFaction");
            }

            return false;
        }

        if (FApp.PlayerMeta.GetSimDeck(deckName) != null)
        {
            FApp.HUD.OpenOkDialog(
                FLoc.GetString("DeckBuilder.CreateDeckFailedDuplicateTitle.Title"),
                FLoc.GetString("DeckBuilder.CreateDeckFailedDuplicateTitle.Details"),
                null,
                null,
                null,
                FUIPage.TransitionStyles.Fade,
                FPageOkDialog.AndroidBackButtonType.Button0);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationCreateFailedOnDuplicateTitle");
            return false;
        }

        // Local deck object used for the create command and for the CanAddCard checks below; the
        // add commands themselves target the deck by name.
        var deck = new FSimDeck(deckName, factionID);
        FApp.MetaManager.CallCreateDeck(deck, makeCurrent, HandleCreateDeckCommandResult);

        // Without powers the method ends here, returning false after the create command is already
        // sent.
        if (powers == null)
            return false;

        // Power adds are skipped while the meta concern level is at Modal or above.
        if (FApp.MetaManager.GetConcernLevel() >= MetaConcernLevel.Modal)
            return false;

        if (!FApp.PlayerMeta.IsFlowProgressComplete(TangoMeta.FlowProgress.DeckEditReminder))
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.DeckEditReminder, null);
        }

        // Only cards the local deck accepts, usable in player decks and tagged HousePowerCard are
        // sent. Each one sends its own add command with HandleAddCardToDeckCommandResult as the
        // callback.
        foreach (var protoCard in powers)
        {
            if (!deck.CanAddCard(protoCard) || !protoCard.UseableInPlayerDecks || !protoCard.IsTag("HousePowerCard"))
            {
                continue;
            }

            FApp.MetaManager.CallAddCardToDeck(protoCard.Name, deckName, HandleAddCardToDeckCommandResult);
        }

        return true;
    }

    protected void HandleResetNumNewCardsResult(FMetaCommand comman, FMetaCommandResult result)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        if (!result.WasSuccessful())
        {
        }
    }

    /// <summary>
    /// On success, selects the new deck by the command's name and completes the deck edit announce
    /// flow if it is pending. On failure it maps an empty name and a too long name to their own
    /// messages and anything else to a generic one.
    /// </summary>
    protected void HandleCreateDeckCommandResult(FMetaCommand command, FMetaCommandResult result)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        var createDeckCommand = command as FMetaCommandCreateDeck;

        if (result.WasSuccessful())
        {
            SetCurrentDeck(FApp.PlayerMeta.GetSimDeck(createDeckCommand.DeckName), false, true);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationDeckCreated");
            if (FApp.MetaManager != null &&
                !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DeckEditAnnounce))
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DeckEditAnnounce, null);
            }

        }
        else
        {
            // No dialog is added when the meta manager already showed its block dialog for this
            // result.
            if (!FApp.MetaManager.WasBlockDialogShown(result))
            {
                FApp.SoundManager.PlaySoundSet("UIFail");
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationCreateFailedOnCommandResult");
                string title;
                string details;
                if (result.Validity == FMetaCommandValidity.EmptyDeckName)
                {
                    title = "DeckBuilder.CreateDeckFailedEmptyName.Title";
                    details = "DeckBuilder.CreateDeckFailedEmptyName.Details";
                }
                else if (result.Validity == FMetaCommandValidity.TooLong)
                {
                    title = "DeckBuilder.CreateDeckFailedNameTooLong.Title";
                    details = "DeckBuilder.CreateDeckFailedNameTooLong.Details";
                }
                else
                {
                    title = "DeckBuilder.CreateDeckFailed.Title";
                    details = "DeckBuilder.CreateDeckFailed.Details";
                }

                FApp.HUD.OpenOkDialog(
                    FLoc.GetString(title),
                    FLoc.GetString(details),
                    null,
                    null,
                    null,
                    FUIPage.TransitionStyles.Fade,
                    FPageOkDialog.AndroidBackButtonType.Button0);
            }
        }
    }

    /// <summary>
    /// Ignores the tap when the deck is committed to matchmaking or a hosted friendly game, or when
    /// no deck matches mCurrentDeckName. Otherwise it asks for confirmation.
    /// </summary>
    public void HandleButtonDeleteDeck(FUIButton button, FTouch touch)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        if (IsMatchmakingWithCurrentDeck())
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        var deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);

        if (deck == null)
        {
            return;
        }

        // Default decks cannot be deleted; the tap does nothing for them.
        if (deck.Default)
        {
            return;
        }

        FApp.HUD.OpenYesNoDialog(
            FLoc.GetString("DeckBuilder.DeleteDeck.Title"),
            FLoc.GetString("DeckBuilder.DeleteDeck.Details"),
            FLoc.GetString("YesButton"),
            () => { HandleConfirmDeleteDeck(); },
            FLoc.GetString("NoButton"),
            null,
            () => { HandleConfirmDeleteDeck(); },
            null,
            FUIPage.TransitionStyles.Right,
            FPageOkDialog.AndroidBackButtonType.Button1);
    }

    /// <summary>
    /// Checks the concern block at confirmation time, then sends the delete for the deck name held
    /// at that moment.
    /// </summary>
    protected void HandleConfirmDeleteDeck()
    {
        if (FApp.MetaManager.TryConcernBlock())
        {
            return;
        }

        FApp.MetaManager.CallDeleteDeck(mCurrentDeckName, HandleDeleteDeckCommandResult);
    }

    /// <summary>
    /// A successful delete closes the whole page rather than selecting another deck. A failure only
    /// plays a sound and logs analytics.
    /// </summary>
    protected void HandleDeleteDeckCommandResult(FMetaCommand command, FMetaCommandResult result)
    {
        if (result.WasSuccessful())
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            // CloseDialog also raises HandleCollectionClose, so listeners learn of the close.
            CloseDialog();
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationDeleteDeck");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationFailedToDeleteDeck");
        }
    }

    protected void HandleEntryDeselect()
    {
    }

    public FSimDeck GetCurrentDeck()
    {
        if (FApp.PlayerMeta == null)
        {
            return null;
        }

        return FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);
    }

    /// <summary>
    /// Queues a delay on the node followed by unparenting and cleanup, so the node is removed once
    /// time seconds have passed.
    /// </summary>
    protected void DestroyNodeAfterSeconds(FNode curr, float time)
    {
        var actionSequence =
             new FEntityActionSequence(
                new FEntityActionDelay(time),
                new FEntityActionCallMethod(() =>
                {
                    curr.Unparent();
                    FNode.Cleanup(curr);
                }));

        curr.AddAction(actionSequence);
    }

    //////////////////////////////////
    // Add/Remove Card To Deck
    //////////////////////////////////

    protected void HandleAddCardToDeckCommandResult(FMetaCommand command, FMetaCommandResult result)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        // The command's card name is used to highlight the added card and to update its inventory
        // entry. If the command is not an add-card command, the name stays empty.
        var success = result.WasSuccessful();
        var addCardCommand = command as FMetaCommandAddCardToDeck;
        var name = string.Empty;

        if (addCardCommand != null)
        {
            name = addCardCommand.CardName;
        }

        if (success)
        {
            FApp.SoundManager.PlaySoundSet("UI.DeckBuilder.AddCard");
            var deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);
            mCurrentDeck.Fill(deck, name);

            mInventory.UpdateCard(name);
            mInventory.SyncCommandBar();

            // Once the deck holds exactly cDefaultPowerLimit powers while the power filter is on,
            // the filter is removed so the inventory shows other cards again.
            var powerTag = "HousePowerCard";
            var isPowerFilterOn = mInventory.IsFilterTagOn(powerTag);
            var isPowersFull = deck.GetPowerProtoCards().Count == FSimDeck.cDefaultPowerLimit;

            if (isPowerFilterOn && isPowersFull)
            {
                mInventory.RemoveFilterTag(powerTag);
            }

            if (FApp.MetaManager != null &&
                !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DeckEditAnnounce))
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DeckEditAnnounce, null);
            }
        }
        else
        {
            var protoCard = FSimProtoCardManager.GetProtoCard(name);

            if (protoCard == null)
            {
                return;
            }

            FApp.SoundManager.PlaySoundSet("UIFail");

            // Maps each validity code to its message. The deck limit message picks a singular or
            // plural form depending on whether DeckLimit == 1.
            if (result.Validity == FMetaCommandValidity.TooManyOfCard)
            {
                if (protoCard.DeckLimit == 1)
                    TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.DeckLimit.Singular", FLocUtil.VisibleName(protoCard), protoCard.DeckLimit), false);
                else
                    TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.DeckLimit.Plural", FLocUtil.VisibleName(protoCard), protoCard.DeckLimit), false);
            }
            else if (result.Validity == FMetaCommandValidity.TooManyOfPowerCard)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.PowerLimit", FLocUtil.VisibleName(protoCard), FSimDeck.cDefaultPowerLimit), false);
            }
            else if (result.Validity == FMetaCommandValidity.TooManyOfHouseCard)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.CardLimit", FLocUtil.VisibleName(protoCard), FSimDeck.cDefaultCardLimit), false);
            }
            else if (result.Validity == FMetaCommandValidity.InsufficientCards)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.InventoryLimit", FLocUtil.VisibleName(protoCard)), false);
            }
            else
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard", FLocUtil.VisibleName(protoCard)), false);
            }
        }
    }

    /// <summary>
    /// On success, refills the deck panel without a highlight, updates the removed card's inventory
    /// entry and clears the clicked-node highlight. On failure it shows an error only when the
    /// command is a remove command and its card is known.
    /// </summary>
    protected void HandleRemoveCardFromDeckCommandResult(FMetaCommand command, FMetaCommandResult result)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        var success = result.WasSuccessful();
        var removeCardCommand = command as FMetaCommandRemoveCardFromDeck;

        // A success without a remove command falls into the failure branch, which then shows
        // nothing.
        if (success && removeCardCommand != null)
        {
            var deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);
            FApp.SoundManager.PlaySoundSet("UI.DeckBuilder.RemoveCard");
            mCurrentDeck.Fill(deck, string.Empty);
            mInventory.UpdateCard(removeCardCommand.CardName);
            mInventory.SyncCommandBar();
            HighlightClickedNode(false);

            if (FApp.MetaManager != null &&
                !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DeckEditAnnounce))
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DeckEditAnnounce, null);
            }
        }
        else
        {
            if (removeCardCommand != null)
            {
                var protoCard = FSimProtoCardManager.GetProtoCard(removeCardCommand.CardName);

                if (protoCard == null)
                {
                    return;
                }

                FApp.SoundManager.PlaySoundSet("UIFail");
                TurnOnError(FLoc.Format("DeckBuilder.Fail.RemoveCard", FLocUtil.VisibleName(protoCard)), false);
            }

            return;
        }
    }

    /// <summary>
    /// Collects the card and shard new-markers set for this card id and clears the inventory's flag
    /// for each one found.
    /// </summary>
    protected void ClearNewFlag(FSimProtoCard simProtoCard)
    {
        var clearThings = new List<FNewThing>();

        if (simProtoCard == null)
        {
            return;
        }

        if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Card, simProtoCard.DBID))
        {
            clearThings.Add(new FNewThing(MetaChangeEntity.Card, simProtoCard.DBID));

            if (mInventory != null)
            {
                mInventory.ClearNewFlag(simProtoCard);
            }
        }

        if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(MetaChangeEntity.Shard, simProtoCard.DBID))
        {
            clearThings.Add(new FNewThing(MetaChangeEntity.Shard, simProtoCard.DBID));

            if (mInventory != null)
            {
                mInventory.ClearNewFlag(simProtoCard);
            }
        }

        // Both markers go out in one batched call; nothing is sent when neither is set.
        if (clearThings.Count > 0)
        {
            FApp.MetaManager.CallNewThingsClear(clearThings);
        }
    }

    /// <summary>
    /// Local pre-check for adding cardName to deckName; it returns true only when every rule
    /// checked here passes. silent suppresses the error messages for rejected cards, which is how
    /// GetAvailableCardsForDeck uses it.
    /// </summary>
    protected bool CanAddCardToDeck(string cardName, string deckName, bool silent = false)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        if (IsMatchmakingWithCurrentDeck())
        {
            return false;
        }

        var protoCard = FSimProtoCardManager.GetProtoCard(cardName);
        // Both the errors and the ownership rule read the owned count; zero owned rejects at once.
        var numOwned = FApp.PlayerMeta.CardsOwned(cardName);

        if (numOwned == 0)
        {
            if (!silent)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.DoNotHaveAnyOfCard", FLocUtil.VisibleName(protoCard)), false);
            }

            return false;
        }

        var deck = FApp.PlayerMeta.GetSimDeck(deckName);

        if (deck == null)
        {
            return false;
        }

        // A card counts as fully allocated when the deck already holds as many copies as the
        // player owns. For example, 2 owned and 2 in the deck rejects a third.
        var fullyAllocated = false;

        if (deck.GetCardCount(protoCard.Name) >= FApp.PlayerMeta.Cards[protoCard.Name])
        {
            fullyAllocated = true;
        }

        // deck.CanAddCard applies the deck's own rules after the ownership rule.
        var canAdd = !fullyAllocated && deck.CanAddCard(cardName);

        if (canAdd)
        {
            // Soft limits shown once per player. The first time a summon, spell or gear card is
            // added while the deck already holds at least the suggested number of that type, a
            // dialog is shown, ShownDeckEditWarning is saved and this add is refused; later adds
            // past the limit go through.
            if (!FApp.PlayerData.ShownDeckEditWarning)
            {
                if (protoCard.IsTag("SummonCard") &&
                    deck.GetCardCountByTag("SummonCard", false) >= FSimDeck.cDefaultSuggestedSummonLimit)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("DeckBuilder.DeckSuggestion.Title"),
                        FLoc.GetString("DeckBuilder.DeckSuggestion.Dialog"),
                        null,
                        null,
                        null,
                        FUIPage.TransitionStyles.Fade,
                        FPageOkDialog.AndroidBackButtonType.Button0);
                    FApp.PlayerData.ShownDeckEditWarning = true;
                    FApp.PlayerData.Save();
                    return false;
                }

                if (protoCard.IsTag("SpellCard") &&
                    deck.GetCardCountByTag("SpellCard", false) >= FSimDeck.cDefaultSuggestedSpellLimit)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("DeckBuilder.DeckSuggestion.Title"),
                        FLoc.GetString("DeckBuilder.DeckSuggestion.Dialog"),
                        null,
                        null,
                        null,
                        FUIPage.TransitionStyles.Fade,
                        FPageOkDialog.AndroidBackButtonType.Button0);
                    FApp.PlayerData.ShownDeckEditWarning = true;
                    FApp.PlayerData.Save();
                    return false;
                }

                if (protoCard.IsTag("GearCard") &&
                    deck.GetCardCountByTag("GearCard", false) >= FSimDeck.cDefaultSuggestedGearLimit)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("DeckBuilder.DeckSuggestion.Title"),
                        FLoc.GetString("DeckBuilder.DeckSuggestion.Dialog"),
                        null,
                        null,
                        null,
                        FUIPage.TransitionStyles.Fade,
                        FPageOkDialog.AndroidBackButtonType.Button0);
                    FApp.PlayerData.ShownDeckEditWarning = true;
                    FApp.PlayerData.Save();
                    return false;
                }
            }
            return true;
        }
        else
        {
            // The errors below pick the first matching cause: per-card deck limit, power limit for
            // power cards, total card limit for other cards, owned copies, then a generic failure.
            if (silent)
            {
                return false;
            }

            if (protoCard == null)
            {
                return false;
            }

            var numberOfTypeInDeck = deck.GetCardCount(cardName);
            var numberOfTypeAdded = deck.GetCardCount(protoCard.Name);

            if (numberOfTypeAdded >= protoCard.DeckLimit)
            {
                if (protoCard.DeckLimit == 1)
                    TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.DeckLimit.Singular", FLocUtil.VisibleName(protoCard), protoCard.DeckLimit), false);
                else
                    TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.DeckLimit.Plural", FLocUtil.VisibleName(protoCard), protoCard.DeckLimit), false);
            }
            else if (protoCard.IsTag("HousePowerCard") &&
                       deck.GetCardCountByTag("HousePowerCard", false) >= FSimDeck.cDefaultPowerLimit)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.PowerLimit", FLocUtil.VisibleName(protoCard), FSimDeck.cDefaultPowerLimit), false);
            }
            else if (!protoCard.IsTag("HousePowerCard") &&
                     deck.GetCardCountByTag("HousePowerCard", true) >= FSimDeck.cDefaultCardLimit)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.CardLimit", FLocUtil.VisibleName(protoCard), FSimDeck.cDefaultCardLimit), false);
            }
            else if (numOwned <= numberOfTypeInDeck)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard.InventoryLimit", FLocUtil.VisibleName(protoCard)), false);
            }
            else
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.AddCard", FLocUtil.VisibleName(protoCard)), false);
            }

            FApp.SoundManager.PlaySoundSet("UIFail");
        }

        return false;
    }

    //////////////////////
    // Dragging
    //////////////////////
    public bool IsDragging()
    {
        // True only after a press has moved out of its start rectangle and the drag type allowed
        // the drag.
        return mDragStarted;
    }

    public DragType GetCurrentDragType()
    {
        return mDragType;
    }

    /// <summary>
    /// Showing tweens the node's Scale from 0.5 to its stored scale in 0.2 s with a BackOut ease
    /// and attaches the poof effect. Hiding stops running actions and detaches the effect.
    /// mDragNode must be set.
    /// </summary>
    protected void ShowDragNode(bool show)
    {
        if (show)
        {
            // The mNodeScales indexer throws for a node that was never registered;
            // HandleCardPopupStart registers both visuals.
            var actionSequence =
            new FEntityActionSequence(
                new FEntityActionSpawn(
                    new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 0.5f, mNodeScales[mDragNode], GoEaseType.BackOut)
                )
            );

            mDragNode.AddAction(actionSequence);

            mLazyCardPoofFX.SetParent(mDragNode);
            mLazyCardPoofFX.ExpandToFill(mDragNode);
        }
        else
        {
            mDragNode.RemoveAllActions();
            mLazyCardPoofFX.Unparent();
        }

        mDragNode.SetVisibleRecursive(show);
    }

    /// <summary>
    /// Hides the previous node before switching, then recomputes the clamp bounds because the two
    /// drag nodes have different sizes.
    /// </summary>
    protected void SwitchDragNode(FNode newNode)
    {
        if (mDragNode != null)
        {
            ShowDragNode(false);
        }

        mDragNode = newNode;

        ShowDragNode(true);
        UpdateDragExtents();
    }

    /// <summary>
    /// Detaches the effect, forgets the clicked and active nodes, disposes both drag visuals and
    /// removes the deck panel highlight.
    /// </summary>
    protected void ClearDragNodes()
    {
        mLazyCardPoofFX.Unparent();

        mClickedNode = null;
        mDragNode = null;

        if (mDragCard != null)
        {
            if (mDragCard.OnStage)
            {
                mDragCard.Unparent();
            }

            mDragCard.Dispose();
        }

        if (mDragEntry != null)
        {
            if (mDragEntry.OnStage)
            {
                mDragEntry.Unparent();
            }

            mDragEntry.Dispose();
        }

        mCurrentDeck.ShowHighlight(false);
    }

    /// <summary>
    /// Chooses the fake deck entry while the point is over the deck panel and the popup card
    /// elsewhere. force switches even if that node is already active, which runs the show tween
    /// again.
    /// </summary>
    protected void SetDragNodeState(Vector2 position, bool force = false)
    {
        if (IsPointOverDeckPanel(position))
        {
            if (mDragNode != mDragEntry || force)
            {
                // drag destination is commmand deck builder entry
                SwitchDragNode(mDragEntry);
            }
        }
        else if (mDragNode != mDragCard || force)
        {
            // drag destination is in nnoncommand dek panel
            SwitchDragNode(mDragCard);
        }
    }

    /// <summary>
    /// Tests a global point against a collider's extents after moving the rect centre into global
    /// space. ignoreX or ignoreY drops that axis, and points on the edges count as inside.
    /// </summary>
    protected bool IsPointOverCollider(Vector2 position, FUICollider collider, bool ignoreX = false, bool ignoreY = false)
    {
        // Only the rect centre is converted; its size stays in local units.
        Rect rect = collider.Extents;
        rect.center = collider.LocalToGlobal(rect.center);

        var pointIsOver = true;

        if (!ignoreX)
        {
            if (rect.xMin > position.x || rect.xMax < position.x)
            {
                pointIsOver = false;
            }
        }

        if (!ignoreY)
        {
            if (rect.yMin > position.y || rect.yMax < position.y)
            {
                pointIsOver = false;
            }
        }

        return pointIsOver;
    }

    /// <summary>
    /// Also called with ignore flags; the extra rule below applies only when both axes are tested.
    /// </summary>
    protected bool IsPointOverDeckPanel(Vector2 position, bool ignoreX = false, bool ignoreY = false)
    {
        if (IsPointOverCollider(position, mCurrentDeck.Collider, ignoreX, ignoreY))
        {
            return true;
        }

        // Besides the plain hit test, a point within the panel's vertical range and right of its
        // left edge counts as over the panel, however far it is past the right edge. The recursive
        // call with ignoreX true checks only the vertical range.
        if(!ignoreX && !ignoreY)
        {
            Rect rect = mCurrentDeck.Collider.Extents;
            rect.center = mCurrentDeck.Collider.LocalToGlobal(rect.center);
            var pastMinX = rect.xMin < position.x;

            // HACKED EXCEPTION:  the deck is in wierd location so we often at or over max x bounds for the collie
            if (IsPointOverDeckPanel(position, true) && pastMinX)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Hit test against the deck list's own collider rather than the whole panel.
    /// </summary>
    protected bool IsPointOverDeckList(Vector2 position, bool ignoreX = false, bool ignoreY = false)
    {
        return IsPointOverCollider(position, mCurrentDeck.List.Collider, ignoreX, ignoreY);
    }

    /// <summary>
    /// Enables or disables the drag collider. When enabling, single-touch ownership is handed to it
    /// at the end of the frame rather than at once, after which moves and releases go to it.
    /// </summary>
    protected void ShowDragCollider(bool show)
    {
        mDragCollider.Enabled = show;

        if (show)
        {
            FGameUtil.ExecuteAtEndOfFrame(() =>
            {
                Futile.TouchManager.TheSingleTouchable = mDragCollider;
            });
        }
    }

    // for the cards
    public void HandlePressStart(FUICollider coll, FTouch touch)
    {
        // A new press on the drag collider discards any drag visuals left from an earlier press.
        ClearDragNodes();
    }

    /// <summary>
    /// Before the drag starts, the move is tested against the start rectangle. After it starts, the
    /// deck highlight and the active drag node follow the touch, clamped to the screen bounds.
    /// </summary>
    public void HandlePressMove(FUICollider coll, FTouch touch)
    {
        if (mDragNode != null)
        {
            if (mDragStarted)
            {
                mCurrentDeck.ShowHighlight(IsPointOverDeckPanel(touch.Position));

                SetDragNodeState(touch.Position);

                var position = touch.Position;

                // HACKED EXCEPTION:  needed by tablet client, look into why this is in FUICollider and if it should be
                // a universal change to all the classes that are touchable, currently only noncard deck menu uses this
                if (FApp.OnMobileSmallScreen())
                {
                    // On small mobile screens the node is drawn 150 left of and 64 above the
                    // finger.
                    position += new Vector2(-150, 64);
                }

                // Clamping keeps the whole node on screen, using the bounds from
                // UpdateDragExtents.
                mDragNode.x = Mathf.Clamp(position.x, mMinPosition.x, mMaxPosition.x);
                mDragNode.y = Mathf.Clamp(position.y, mMinPosition.y, mMaxPosition.y);
            }
            else
            {
                // Only a deck entry press over the deck panel forwards the move to the list.
                if (mDragType == DragType.FDeckBuilderDeckEntry &&
                    IsPointOverDeckPanel(touch.Position))
                {
                    // completely intentionally bypassing the tappping the control reference
                    // to prvent dragging somehow stopping during two tap drags
                    Futile.TouchManager.TheSingleTouchable = mCurrentDeck.List.Collider;
                    // The touch goes straight to the deck list collider, so the list keeps
                    // receiving it before a drag starts; ownership returns to the drag collider
                    // right after.
                    Futile.TouchManager.ProcessSingleTouch(touch, mDragCollider);
                    Futile.TouchManager.TheSingleTouchable = mDragCollider;
                }

                // leeway to start drag
                if (!mStartColliderRect.Contains(touch.Position))
                {
                    // A deck entry move that is mostly vertical becomes a list scroll, and a move
                    // to the right stops the drag. Only a mostly leftward move continues as a
                    // removal.
                    switch(mDragType)
                    {
                        case DragType.FDeckBuilderDeckEntry:
                            if(mMovedList)
                            {
                                return;
                            }

                            // check to see if the drag was predominantly vertical, and if
                            // so switch listening to the deck build list
                            var normalizedDragDirection = (touch.Position - mDragStart).normalized;
                            // For example, a move of (−30, 10) normalises to about (−0.95, 0.32).
                            // Horizontal dominates and x is negative, so it goes on to the power
                            // entry case.
                            if(Mathf.Abs(normalizedDragDirection.x) < Mathf.Abs(normalizedDragDirection.y))
                            {
                                mMovedList = true;
                            }

                            // A rightward or vertical move ends the drag tracking here, and
                            // mMovedList makes any further moves in this case return early.
                            if(mMovedList || normalizedDragDirection.x >= 0)
                            {
                                StopDrag();
                                return;
                            }
                            // falls through
                            goto case DragType.FDeckBuilderPowerEntry;
                        // Dragging a card out of the deck sends the remove command as soon as the
                        // drag starts, before release. If the remove cannot be sent, the drag
                        // stops.
                        case DragType.FDeckBuilderPowerEntry:
                            if(!TryRemoveCardFromDeck(mPopupSimProtoCard))
                            {
                                StopDrag();
                                return;
                            }
                            break;
                        // An inventory drag starts only if the local pre-check accepts the card
                        // for the current deck; the pre-check shows its own error otherwise.
                        case DragType.FDeckBuilderInventoryEntry:
                            if(!CanAddCardToDeck(mPopupSimProtoCard.Name, mCurrentDeckName))
                            {
                                StopDrag();
                                return;
                            }
                            break;
                        default:
                            break;
                    }

                    // force makes the right drag node visible now, since both have been hidden
                    // since the press.
                    mDragStarted = true;
                    SetDragNodeState(touch.Position, true);
                    mDragNode.Position = touch.Position;
                }
            }
        }
    }

    /// <summary>
    /// Ends a press without a drop: disables the collider and clears the visuals and single-touch
    /// ownership. For deck entries it gives ownership to the deck list collider, so the touch can
    /// scroll the list.
    /// </summary>
    protected void StopDrag()
    {
        ShowDragCollider(false);
        HighlightClickedNode(false);

        ClearDragNodes();
        Futile.TouchManager.ClearSingleTouchable();

        // Ownership goes to the deck list only for deck entries, so the list scroll can continue.
        if(mDragType == DragType.FDeckBuilderDeckEntry)
        {
            Futile.TouchManager.TheSingleTouchable = mCurrentDeck.List.Collider;
        }
    }

    /// <summary>
    /// A started drag dropped over the deck panel sends an add. A deck or power entry dropped
    /// elsewhere only raises mDragCompleted, since its removal was sent when the drag began. A
    /// press that never started a drag opens the popup card, unless it became a list scroll.
    /// </summary>
    public void HandlePressEnd(FUICollider coll, FTouch touch)
    {
        if (mDragNode != null)
        {
            HighlightClickedNode(false);

            if (mDragStarted)
            {
                if (FApp.PlayerMeta == null)
                {
                    return;
                }

                var protoCard = mPopupSimProtoCard;

                if (protoCard == null)
                {
                    return;
                }

                // With the Crafting filter on, drops do nothing and the handler returns at this
                // point.
                if (mInventory.IsFilterTagOn("Crafting"))
                {
                    return;
                }
                else if (IsPointOverDeckPanel(touch.Position)) // deck-building
                {
                    // Dropping on the deck adds the card whatever its origin, so a deck entry
                    // dragged out and back is removed at drag start and added again here.
                    TryAddCardToDeck(protoCard);

                    if (mDragType == DragType.FDeckBuilderInventoryEntry && mDragCompleted != null)
                    {
                        mDragCompleted();
                    }
                }
                else if (mDragType == DragType.FDeckBuilderDeckEntry || mDragType == DragType.FDeckBuilderPowerEntry)
                {
                    // For deck and power entries the remove was already sent at drag start, so
                    // ending elsewhere only raises the completion callback.
                    if (mDragCompleted != null)
                    {
                        mDragCompleted();
                    }
                }

                ClearDragNodes();
            }
            else if(!mMovedList)
            {
                // A press that never moved out of its start rectangle is a tap and shows the popup
                // card.
                TurnOnPopupCard();
            }
            else
            {
               // The list receives the touch end it would have had as a scroll.
               mCurrentDeck.List.Collider.HandleSingleTouchEnded(touch);
            }
        }
        else if (mStartColliderRect.Contains(touch.Position))
        {
            // A press where no drag node was made, such as one outside the Decks mode, still opens
            // the popup card when released inside the start rectangle.
            TurnOnPopupCard();
        }

        // always clear the collider after every drag attempt or popup attempt
        ShowDragCollider(false);
    }

    protected void HighlightClickedNode(bool highlight)
    {
        if (mClickedNode != null)
        {
            switch (mDragType)
            {
                case DragType.FDeckBuilderDeckEntry:
                    {
                        var entry = mClickedNode as FDeckBuilderDeckEntry;

                        if (entry != null)
                        {
                            entry.ShowHighlight(highlight);
                        }

                        break;
                    }
                case DragType.FDeckBuilderInventoryEntry:
                    {
                        var inventoryEntry = mClickedNode as FDeckBuilderInventoryEntry;

                        if (inventoryEntry != null)
                        {
                        }

                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Sends the add command after checking that a deck is selected, the card is owned and the meta
    /// manager does not block. An unowned card gets a level message when its minimum level is above
    /// the player's. Returns true when the command was sent, not when it succeeded.
    /// </summary>
    protected bool TryAddCardToDeck(FSimProtoCard simProtoCard)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        var deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);

        if (deck == null)
        {
            return false;
        }

        var numOwned = FApp.PlayerMeta.CardsOwned(simProtoCard.Name);

        if (numOwned <= 0)
        {
            if (simProtoCard.MinPlayerLevel > FApp.PlayerMeta.PlayerLevel)
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.CardLevelTooHigh", simProtoCard.MinPlayerLevel, FLocUtil.VisibleName(simProtoCard)), false);
            }
            else
            {
                TurnOnError(FLoc.Format("DeckBuilder.Fail.DoNotHaveAnyOfCard", FLocUtil.VisibleName(simProtoCard)), false);
            }

            return false;
        }

        // The concern check runs after the local checks, so ownership errors show even when the
        // meta manager would block.
        if (FApp.MetaManager.TryConcernBlock())
        {
            return false;
        }

        FApp.MetaManager.CallAddCardToDeck(simProtoCard.Name, deck.Name, HandleAddCardToDeckCommandResult);

        return true;
    }

    /// <summary>
    /// Same pattern for removal, also refusing while the deck is committed to matchmaking or a
    /// friendly game. The result arrives in HandleRemoveCardFromDeckCommandResult.
    /// </summary>
    protected bool TryRemoveCardFromDeck(FSimProtoCard simProtoCard)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        var deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);

        if (deck == null)
        {
            return false;
        }

        if (IsMatchmakingWithCurrentDeck())
        {
            return false;
        }

        if (FApp.MetaManager.TryConcernBlock())
        {
            return false;
        }

        FApp.MetaManager.CallRemoveCardFromDeck(simProtoCard.Name, deck.Name, HandleRemoveCardFromDeckCommandResult);
        return true;
    }

    /// <summary>
    /// Edits are refused while the selected deck's name equals the committed deck name and the
    /// server state is matchmaking. showDialog controls the error banner and sound.
    /// </summary>
    protected bool IsMatchmakingWithCurrentDeck(bool showDialog = true)
    {
        if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking &&
            mCurrentDeckName == FApp.ServerGameManager.CommittedDeckName)
        {
            if (showDialog)
            {
                TurnOnError(FLoc.GetString("DeckBuilder.Fail.DeckInMatchmaking"), false);
                FApp.SoundManager.PlaySoundSet("UIFail");
            }

            return true;
        }

        // Same rule while a friendly game is being hosted, with its own message.
        if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame &&
            mCurrentDeckName == FApp.ServerGameManager.CommittedDeckName)
        {
            if (showDialog)
            {
                TurnOnError(FLoc.GetString("Social.Guild.DeckInFriendlyGame"), false);
                FApp.SoundManager.PlaySoundSet("UIFail");
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Called by inventory and deck entries when a press begins. It clears the card's new markers
    /// and records the start rectangle. In the Decks mode with a deck selected, it also builds both
    /// drag visuals hidden, records the drag type and highlights the pressed node. Once PlayerMeta
    /// exists, the drag collider is enabled in every case.
    /// </summary>
    public void HandleCardPopupStart(FNode node, FSimProtoCard simProtoCard, Vector2 screenPosition)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        ClearNewFlag(simProtoCard);

        // this is used to determine two tap drag-n-drop zones
        var deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);

        // cache off a rect from the node for getting set later in the drag start
        var size = node.Extents.size;
        // Worked example: a node 100 by 140 centred at global (200, 50) gives a rectangle from
        // (150, −20) to (250, 120).
        var center = node.Parent.LocalToGlobal(node.Position);
        mStartColliderRect = new Rect(new Vector2(center.x - size.x / 2, center.y - size.y / 2), size);

        // its possible to tap this the inventory before the headmaster intro has a chance to pop up
        // but i need the current deck for the inventory list to create its command handles
        if (IsInDecks && deck != null)
        {
            // This point test only decides which visual starts active.
            var isPointOverDeck = IsPointOverDeckPanel(screenPosition);

            mMovedList = false;
            mDragStarted = false;

            // The popup card is scaled to the inventory entry width. For example, an entry 200
            // wide against a full card 400 wide gives 0.5.
            var scale = mInventory.ListEntrySize.x / FVisCard.cSizeFullDetails.x;

            // The popup card is parented to mDialog at the press position.
            mDragCard = FVisCard.PopupAtPosition(mDialog, simProtoCard, null, screenPosition, 0f, false, scale, addState: false);
            mDragEntry = new FDeckBuilderDeckEntryFake(this, simProtoCard, mCurrentDeck.ListEntrySize);

            mNodeScales[mDragCard] = scale;
            mNodeScales[mDragEntry] = 1f;

            mDragStart = screenPosition;

            // The starting node depends on where the press began, so a press on a deck entry
            // starts with the fake entry.
            mDragNode = (isPointOverDeck) ? (FNode)mDragEntry : (FNode)mDragCard;
            UpdateDragExtents();

            // Both visuals stay hidden until a drag actually starts and SwitchDragNode shows one.
            mDragCard.Visible = false;
            mDragEntry.Visible = false;

            // this work for both deckbuilder cards, and currentdeck power cards, but not fake entries
            try
            {
                // Parses the pressed node's runtime type name into DragType. A type that is not a
                // member throws, the exception is caught, and mDragType keeps its previous value.
                mDragType = (DragType)Enum.Parse(typeof(DragType), node.GetType().ToString());
            }
            catch (Exception)
            {
            }

            mClickedNode = node;
            HighlightClickedNode(true);
        }

        // The collider is enabled even when no drag visuals were built, so the release can still
        // be handled as a tap.
        ShowDragCollider(true);

        // Stored even when no drag visuals were built, so the tap path can still show the popup
        // for this card.
        mPopupSimProtoCard = simProtoCard;
    }

    /// <summary>
    /// Clamp bounds in screen space centred on the origin, inset by half the node so it stays fully
    /// visible. For a 1920 by 1080 screen and a 200 by 300 node, the half sizes are 100 and 150,
    /// min is (−860, −390) and max is (−860 + 1720, −390 + 780) = (860, 390).
    /// </summary>
    protected void UpdateDragExtents()
    {
        if (mDragNode == null)
        {
            return;
        }

        // ALWAYS the center of the screen based on anchoring
        var hw = mDragNode.Extents.width / 2f;
        var hh = mDragNode.Extents.height / 2f;

        var cw = Futile.Screen.Width / 2f;
        var ch = Futile.Screen.Height / 2f;

        // mMaxPosition is mMinPosition plus the screen size less the node size.
        mMinPosition = new Vector2(-cw + hw, -ch + hh);
        mMaxPosition = mMinPosition + new Vector2(Futile.Screen.Width - (hw * 2), Futile.Screen.Height - (hh * 2));
    }

    public void HandleCardPopupCancel(FNode node, Vector2 screenPosition)
    {
    }

    public void HandleCardPopupEnd(FNode node, int uniqueKey, FSimProtoCard simProtoCard)
    {
    }

    /// <summary>
    /// Shows the full card beside the pressed entry, offset left by half a full card width, and
    /// clears the card's new markers.
    /// </summary>
    protected void TurnOnPopupCard()
    {
        ShowPopupCard(mPopupSimProtoCard, new Vector2(-FVisCard.cSizeFullDetails.x / 2f, 0), mStartColliderRect.center, true);
        ClearNewFlag(mPopupSimProtoCard);
    }

    /// <summary>
    /// On first use the intro dialog is shown instead, and each of its callbacks completes the flow
    /// and calls this method again. Otherwise it attaches the panel with suggestions and a prompt,
    /// slides the inventory away and lays out again so the panel takes the left area.
    /// </summary>
    public void ShowCardSuggesterizer()
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        // mShowCardSuggestionFinishPopup is set whenever the intro is shown.
        if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardSuggestionAnnounce))
        {
            mShowCardSuggestionFinishPopup = true;

            FApp.HUD.OpenOkDialog(
            FLoc.GetString("DeckBuilder.CardSuggestions.IntroPopup.Title"),
            FLoc.GetString("DeckBuilder.CardSuggestions.IntroPopup.Desc"),
            CardSuggesterizerIntroShown,
            CardSuggesterizerIntroShown,
            CardSuggesterizerIntroShown,
            FUIPage.TransitionStyles.Fade,
            FPageOkDialog.AndroidBackButtonType.Button0);
            return;
        }

        // Three suggestions are requested and shown with the animation flag on.
        mCardSuggesterizer.SetParent(mContents);
        mCardSuggesterizer.SetCards(SuggestCardsForCurrentDeck(3), true);
        mCardSuggesterizer.SetPrompt(GetCardSuggestionPrompt());

        // The inventory slides down by one screen height over 0.3 s, off screen, while the panel
        // takes its place.
        mInventory.AddAction(new FEntityActionTweenPropertyToFloat(0.3f, "y", -Futile.Screen.Height, GoEaseType.Linear));

        LayoutContent();
    }

    /// <summary>
    /// Completes the suggestion intro flow and reopens the suggestion panel.
    /// </summary>
    protected void CardSuggesterizerIntroShown()
    {
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CardSuggestionAnnounce, null);

        ShowCardSuggesterizer();
    }

    public void HideCardSuggesterizer()
    {
        HideCardSuggesterizer(true);
    }

    /// <summary>
    /// Detaches the panel and returns the inventory to y 0, tweened over 0.3 s or snapped via
    /// ClearPosition. It then syncs the command bar and lays out again so the inventory takes back
    /// the left area.
    /// </summary>
    public void HideCardSuggesterizer(bool animate)
    {
        mCardSuggesterizer.Unparent();

        if (animate)
        {
            mInventory.AddAction(new FEntityActionTweenPropertyToFloat(0.3f, "y", 0, GoEaseType.Linear));
        }
        else
        {
            mInventory.ClearPosition();
        }

        mInventory.SyncCommandBar();

        LayoutContent();
    }

    public void CardSuggestionPopup(FSimProtoCard card)
    {
        ShowPopupCard(card, null, null, true);
    }

    /// <summary>
    /// Sends an add for the chosen card. It then closes the panel once the deck reports full,
    /// showing the completion dialog if the intro was seen, or refreshes three new suggestions and
    /// the prompt.
    /// </summary>
    public void CardSuggestionSelected(FSimProtoCard cardPicked)
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        if (!TryAddCardToDeck(cardPicked))
        {
        }

        var deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);

        // The panel closes only when the deck reports full.
        if (deck != null && deck.GetIsDeckFull())
        {
            // our job complete
            if (mShowCardSuggestionFinishPopup)
            {
                FApp.HUD.OpenOkDialog(
                   FLoc.GetString("DeckBuilder.CardSuggestions.Complete.Title"),
                   FLoc.GetString("DeckBuilder.CardSuggestions.Complete.Desc"),
                   null,
                   null,
                   null,
                   FUIPage.TransitionStyles.Fade,
                   FPageOkDialog.AndroidBackButtonType.Button0);
                mShowCardSuggestionFinishPopup = false;
            }

            HideCardSuggesterizer();
        }
        else
        {
            mCardSuggesterizer.SetCards(SuggestCardsForCurrentDeck(3), false);
            mCardSuggesterizer.SetPrompt(GetCardSuggestionPrompt());
        }
    }

    /// <summary>
    /// Prompt for the next suggestion stage: powers until cDefaultPowerLimit is reached, then
    /// heroes up to HeroTarget, then spells up to SpellTarget. It is empty once all targets are met
    /// or when no deck is selected.
    /// </summary>
    protected string GetCardSuggestionPrompt()
    {
        if (FApp.PlayerMeta == null)
        {
            return string.Empty;
        }

        var simDeck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);

        if (simDeck == null)
        {
            return string.Empty;
        }

        var prompt = string.Empty;

        // only generate the strat once per deck
        if (!mDeckBuildDescs.ContainsKey(simDeck.Name))
        {
            // Builds this deck's targets on first use with the same rules as
            // SuggestCardsForCurrentDeck, so whichever method runs first stores the shared entry.
            var numAvailableAvailableSummonCardsOwnedForDeck = GetNumAvailableCardsOwnedWithTagForDeck(simDeck, "SummonCard");
            var numAvailableAvailablePowerCardsOwnedForDeck = GetNumAvailableCardsOwnedWithTagForDeck(simDeck, "HousePowerCard");
            var numAvailableAvailableCardsOwnedForDeck = GetNumAvailableCardsOwnedWithTagForDeck(simDeck);
            var numAvailableAvailableNonPowerNonSummonCardsOwnedForDeck = numAvailableAvailableCardsOwnedForDeck - numAvailableAvailablePowerCardsOwnedForDeck - numAvailableAvailableSummonCardsOwnedForDeck;

            // Hero target bounds: at least 15, or more when too few other cards are owned to fill
            // the rest; at most 20 and at most the owned summon copies. For example, were the card
            // limit 30, with 12 other copies and 25 summon copies owned, min = max(15, 18) = 18
            // and max = min(20, 25) = 20.
            var minimalHeroSize = Math.Max(15, FSimDeck.cDefaultCardLimit - numAvailableAvailableNonPowerNonSummonCardsOwnedForDeck);
            var maxHeroSize = Math.Min(20, numAvailableAvailableSummonCardsOwnedForDeck);

            // When the bounds cross, both equal the maximum, so the target is fixed.
            if (minimalHeroSize > maxHeroSize)
            {
                minimalHeroSize = maxHeroSize;
            }

            var newDeckBuildDesc = new FDeckBuildDesc()
            {
                AverageManaTarget = FRandom.Generic.RangeFloat(3.5f, 4f),
                HeroTarget = FRandom.Generic.RangeInt(minimalHeroSize, maxHeroSize)
            };

            mDeckBuildDescs.Add(simDeck.Name, newDeckBuildDesc);
        }

        var deckBuildDesc = mDeckBuildDescs[simDeck.Name];

        var nonPowers = simDeck.GetNonPowerProtoCards();
        var powers = simDeck.GetPowerProtoCards();

        var numHeroes = nonPowers.Count(c => c.IsTag("SummonCard"));
        var numSpells = nonPowers.Count(c => c.IsTag("SpellCard"));

        // Power cards come first; below cDefaultPowerLimit the prompt reports the current count
        // and the limit.
        if (powers.Count < FSimDeck.cDefaultPowerLimit)
        {
            prompt = FLoc.Format("DeckBuilder.CardSuggestions.PickPowers", powers.Count, FSimDeck.cDefaultPowerLimit);
        }
        else if (numHeroes < deckBuildDesc.HeroTarget)
        {
            prompt = FLoc.GetString("DeckBuilder.CardSuggestions.PickHeroes");
        }
        else if (numSpells < deckBuildDesc.SpellTarget)
        {
            prompt = FLoc.GetString("DeckBuilder.CardSuggestions.PickSpells");
        }

        return prompt;
    }

    /// <summary>
    /// Returns up to numCards suggestions for the first unmet stage: random power cards, then
    /// heroes, then spells plus gear matching the deck's house types. Heroes and spells are chosen
    /// by mana curve. If that stage yields nothing, it falls back to the first available cards in
    /// ProtoCardsByID order.
    /// </summary>
    public FSimProtoCard[] SuggestCardsForCurrentDeck(int numCards)
    {
        var cards = new List<FSimProtoCard>();

        if (FApp.PlayerMeta == null)
        {
            return cards.ToArray();
        }

        var simDeck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);

        if (simDeck == null)
        {
            return cards.ToArray();
        }

        // only generate the strat once per deck
        if (!mDeckBuildDescs.ContainsKey(simDeck.Name))
        {
            var numAvailableAvailableSummonCardsOwnedForDeck = GetNumAvailableCardsOwnedWithTagForDeck(simDeck, "SummonCard");
            var numAvailableAvailablePowerCardsOwnedForDeck = GetNumAvailableCardsOwnedWithTagForDeck(simDeck, "HousePowerCard");
            var numAvailableAvailableCardsOwnedForDeck = GetNumAvailableCardsOwnedWithTagForDeck(simDeck);
            var numAvailableAvailableNonPowerNonSummonCardsOwnedForDeck = numAvailableAvailableCardsOwnedForDeck - numAvailableAvailablePowerCardsOwnedForDeck - numAvailableAvailableSummonCardsOwnedForDeck;

            var minimalHeroSize = Math.Max(15, FSimDeck.cDefaultCardLimit - numAvailableAvailableNonPowerNonSummonCardsOwnedForDeck);
            var maxHeroSize = Math.Min(20, numAvailableAvailableSummonCardsOwnedForDeck);

            if (minimalHeroSize > maxHeroSize)
            {
                minimalHeroSize = maxHeroSize;
            }

            var newDeckBuildDesc = new FDeckBuildDesc()
            {
                AverageManaTarget = FRandom.Generic.RangeFloat(3.5f, 4f),
                HeroTarget = FRandom.Generic.RangeInt(minimalHeroSize, maxHeroSize)
            };

            mDeckBuildDescs.Add(simDeck.Name, newDeckBuildDesc);
        }

        var deckBuildDesc = mDeckBuildDescs[simDeck.Name];

        var nonPowers = simDeck.GetNonPowerProtoCards();
        var powers = simDeck.GetPowerProtoCards();

        // Average cost of the non-power cards. With none it is 0f/0f = NaN, so the comparison in
        // GetNextCardSuggestion is false and costlier cards are favoured.
        var averageMana = (float)nonPowers.Aggregate(0, (m, card) => m += card.Cost) / (float)(nonPowers.Count);
        var numHeroes = nonPowers.Count(c => c.IsTag("SummonCard"));
        var numSpells = nonPowers.Count(c => c.IsTag("SpellCard"));

        // Candidates pass the silent CanAddCardToDeck check, so any card already at its limit or
        // fully allocated is left out.
        var availableCards = GetAvailableCardsForDeck(simDeck);

        // Powers are picked at random without regard to cost.
        if (powers.Count < FSimDeck.cDefaultPowerLimit)
        {
            var availablePowers = availableCards.Where(c => c.IsTag("HousePowerCard")).ToList();

            while (cards.Count < numCards && availablePowers.Count > 0)
            {
                // Each pick is removed from the candidate list, so the suggestions in one call are
                // distinct.
                var cardPicked = availablePowers[FRandom.Generic.RangeInt(0, availablePowers.Count - 1)];

                cards.Add(cardPicked);
                availablePowers.Remove(cardPicked);
            }
        }
        else if (numHeroes < deckBuildDesc.HeroTarget)
        {
            // Heroes are picked by mana curve through GetNextCardSuggestion.
            var availableHeroes = availableCards.Where(c => c.IsTag("SummonCard")).ToList();

            while (cards.Count < numCards && availableHeroes.Count > 0)
            {
                var cardPicked = GetNextCardSuggestion(availableHeroes, averageMana, deckBuildDesc.AverageManaTarget);

                cards.Add(cardPicked);
                availableHeroes.Remove(cardPicked);
            }
        }
        else if (numSpells < deckBuildDesc.SpellTarget)
        {
            var availableSpells = availableCards.Where(c => c.IsTag("SpellCard")).ToList();

            // The house type of each deck card is the first of Hammer, Bow, Sword and Staff found
            // on its summoned unit or on the card itself.
            var deckCards = nonPowers.Concat(powers).ToList();

            var foundHouseTypes = new List<string>();
            var houseTypes = new string[] { "Hammer", "Bow", "Sword", "Staff" };

            foreach (var deckCard in deckCards)
            {
                FSimProtoUnit protoUnit = null;

                if (deckCard.IsTag("SummonCard"))
                {
                    protoUnit = FSimProtoUnitManager.GetProtoUnit(deckCard.GetSummonProtoUnit());
                }

                var foundType = string.Empty;

                foreach (var houseType in houseTypes)
                {
                    if ((protoUnit != null && protoUnit.IsTag(houseType)) || deckCard.IsTag(houseType))
                    {
                        foundType = houseType;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(foundType) && !foundHouseTypes.Contains(foundType))
                {
                    foundHouseTypes.Add(foundType);
                }
            }

            // For each house type found, cards tagged "Gear" plus that type join the spell pool.
            foreach (var tagToAdd in foundHouseTypes)
            {
                var availableGear = availableCards.Where(c => c.IsTag("Gear" + tagToAdd)).ToList();
                availableSpells = availableSpells.Concat(availableGear).ToList();
            }

            while (cards.Count < numCards && availableSpells.Count > 0)
            {
                var cardPicked = GetNextCardSuggestion(availableSpells, averageMana, deckBuildDesc.AverageManaTarget);

                cards.Add(cardPicked);
                availableSpells.Remove(cardPicked);
            }
        }

        if (cards.Count == 0)
        {
            // fallback, just used what we can
            foreach (var item in availableCards)
            {
                // The fallback stops once numCards cards are collected, or when the candidates run
                // out.
                cards.Add(item);

                if (cards.Count == numCards)
                {
                    break;
                }
            }
        }

        return cards.ToArray();
    }

    /// <summary>
    /// Sorts by ascending cost when the deck's average is above the target and by descending cost
    /// otherwise, then picks a random index between 0 and min(3, count − 1). For example, an
    /// average of 4.2 against a target of 3.8 favours the cheapest few cards. The list must not be
    /// empty.
    /// </summary>
    protected FSimProtoCard GetNextCardSuggestion(List<FSimProtoCard> availableCards, float averageMana, float manaTarget)
    {
        // Reassigning the parameter changes only the local reference. The caller's list keeps its
        // order and drops the pick with its own Remove.
        availableCards = averageMana > manaTarget ? availableCards.OrderBy(h => h.Cost).ToList() : availableCards.OrderByDescending(h => h.Cost).ToList();
        return availableCards[FRandom.Generic.RangeInt(0, Mathf.Min(3, availableCards.Count - 1))];
    }

    //////////////////////////////////////
    // Error Handling
    //////////////////////////////////////

    public void TurnOnError(string text, bool immediate)
    {
        // Attaches the banner if needed, brings it to the front, replaces its text and restarts
        // the timer, so a new error resets the countdown.
        if (mErrorNode == null || mErrorLabel == null)
        {
            return;
        }

        if (!mErrorNode.OnStage)
        {
            mErrorNode.SetParent(mContents);
        }
        FApp.SoundManager.PlaySoundSet("UIFail");

        mErrorNode.MoveToTop();

        mErrorLabel.Text = text;
        // At 60 frames per second, HandleUpdate hides the banner after about 120 frames.
        mErrorTimer = 2;
    }

    /// <summary>
    /// Detaches the banner and zeroes the timer; it does nothing when the banner is already off
    /// stage.
    /// </summary>
    public void TurnOffError(bool immediate)
    {
        if (mErrorNode == null || !mErrorNode.OnStage)
        {
            return;
        }

        mErrorNode.Unparent();
        mErrorTimer = 0;
    }

    //////////////////////
    // Popups
    //////////////////////
    public void OpenCurrentDeckMenu()
    {
        // Passes the selected deck to the deck menu page, or null when PlayerMeta is missing or no
        // deck matches.
        FSimDeck deck = null;

        if (FApp.PlayerMeta != null)
        {
            deck = FApp.PlayerMeta.GetSimDeck(mCurrentDeckName);
        }

        FApp.HUD.PageDeckBuilderCurrentDeckMenu.SetDeck(deck);
        FApp.HUD.PushPage(FApp.HUD.PageDeckBuilderCurrentDeckMenu);
    }

    public void OpenInventorySortMenu()
    {
        FApp.HUD.PageDeckBuilderInventorySortMenu.SetCurrentSort(mInventory.Sort);
        FApp.HUD.PushPage(FApp.HUD.PageDeckBuilderInventorySortMenu);
    }

    /// <summary>
    /// The button's Data holds the ListSorts value to apply.
    /// </summary>
    public void HandleButtonInventorySortMenu(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        mInventory.SetSort((FDeckBuilderInventory.ListSorts)button.Data);
    }

    public void OpenInventoryFilterMenu()
    {
        FApp.HUD.PageDeckBuilderInventoryFilterMenu.UpdateFilters();
        FApp.HUD.PushPage(FApp.HUD.PageDeckBuilderInventoryFilterMenu);
    }

    public void HandleFilterToggle(string tag)
    {
        mInventory.ToggleFilterTag(tag, true);
    }

    public void HandleAddFilter(string tag, bool exclusive)
    {
        mInventory.AddFilterTag(tag, exclusive);
    }

    public void HandleRemoveFilter(string tag)
    {
        mInventory.RemoveFilterTag(tag);
    }

    /// <summary>
    /// These preset filter calls do nothing while the Crafting filter is on, keeping that view.
    /// </summary>
    public void SetFiltersForPowers()
    {
        if (!mInventory.IsFilterTagOn("Crafting"))
        {
            mInventory.SetFiltersForPowers();
        }
    }

    public void SetFiltersForCards()
    {
        if (!mInventory.IsFilterTagOn("Crafting"))
        {
            mInventory.SetFiltersForCards();
        }
    }

    public void SetDefaultFilters()
    {
        if (!mInventory.IsFilterTagOn("Crafting"))
        {
            mInventory.SetDefaultFilters();
        }
    }

    public bool IsFilterOn(string tag)
    {
        return mInventory.IsFilterTagOn(tag);
    }

    public string GetFilterSearchText()
    {
        return mInventory.GetSearchText();
    }

    public void ScrollToInventoryCard(string cardName)
    {
        mInventory.ScrollToCard(cardName);
    }

    public void ScrollToInventoryPercentage(float p)
    {
        mInventory.ScrollToPercentage(p);
    }

    /// <summary>
    /// Fresh player data marks the inventory for refill. On stage the player's current deck is
    /// selected again; off stage the selection is cleared.
    /// </summary>
    protected override void OnPlayerMetaStateReceived()
    {
        base.OnPlayerMetaStateReceived();

        // Flags a refill for the next stage entry whatever happens below.
        mNeedToFillCards = true;

        if (OnStage)
        {
            InitCurrentDeck();
        }
        else if (mCurrentDeck != null)
        {
            SetCurrentDeck(null, false);
        }
    }

    protected override int GetTabNewThingCount(int modeID)
    {
        if (FApp.PlayerMeta == null)
        {
            return 0;
        }

        return 0;
    }

    //////////////////////
    // Teaching
    //////////////////////
    public override void BeginTeaching(string module, System.Action completeAction = null)
    {
        // Ignores a request while a sequence runs. Each module's setup queues its steps, and a
        // setup that returns false completes teaching at once; unknown modules go straight to the
        // base class.
        if (mIsTeaching)
        {
            return;
        }

        switch (module)
        {
            case "DeckIntro":
                if (!SetupDeckIntroTeaching())
                {
                    CompleteTeaching();
                    return;
                }
                break;
            case "CardReplaceFlow":
                if (!SetupCardReplaceTeaching())
                {
                    CompleteTeaching();
                    return;
                }
                break;
            case "DeckEditFlow":
                if (!SetupDeckEditTeaching())
                {
                    CompleteTeaching();
                    return;
                }
                break;
            case "CraftingFlow":
                if (!SetupCraftingFlowTeaching())
                {
                    CompleteTeaching();
                    return;
                }
                break;
        }

        // The setter adds NextTeachStep to any existing drag callback, so each completed drag
        // advances the sequence.
        DragCompletedAction = NextTeachStep;

        base.BeginTeaching(module, completeAction);
    }

    /// <summary>
    /// Selects the first deck without animation and requires the card with DBID 344 in the current
    /// inventory list. It then queues an intro dialogue, the deck reveal, a scroll to and flash of
    /// the last deck entry, a scroll to that card, a lock on the list buttons and a drag of the
    /// card onto the deck.
    /// </summary>
    private bool SetupDeckIntroTeaching()
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        var avatar = FPageBlade.cTeachAvatar;

        SetDefaultFilters();
        SetCurrentDeck(FApp.PlayerMeta.SimDecks.Decks[0], true, false);

        int rookIndex = 0;
        // The index is found in the list as filtered and sorted right now, which is why
        // SetDefaultFilters runs first.
        if (!FindIndexOfCardByDBID(344, out rookIndex))
        {
            return false;
        }

        // The deck panel is hidden here and shown again by a queued step, so its reveal is part of
        // the sequence.
        ShowCurrentDeck(false, false);

        AddTeachDialogue(avatar,
            FLoc.GetString("DeckBuilder.Teach001.Title"),
            FLoc.GetString("DeckBuilder.Teach001.Dialogue"));

        AddTeachMethodCall(() =>
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "TeamBuilding1");
        });

        AddTeachMethodCall(() =>
        {
            ShowCurrentDeck(true, true);
        });

        AddTeachDelay(0.6f);

        // scroll deck to the command lane
        AddTeachMethodCall(() =>
        {
            // The scroll's completion callback calls NextTeachStep, so the sequence resumes when
            // the list stops.
            mCurrentDeck.List.ScrollCompleteAction = NextTeachStep;
            mCurrentDeck.List.ScrollToIndex(mCurrentDeck.List.NumberItems - 1, true);
        });

        AddTeachDelay();

        AddTeachMethodCall(() =>
        {
            FlashDeckEntry(mCurrentDeck.List.NumberItems - 1, true);
        });

        AddTeachMethodCall(() =>
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "TeamBuilding2");
        });

        AddTeachDialogue(avatar,
            FLoc.GetString("DeckBuilder.Teach002.Title"),
            FLoc.GetString("DeckBuilder.Teach002.Dialogue"));

        // scroll inventory to rook
        AddTeachMethodCall(() =>
        {
            FlashDeckEntry(mCurrentDeck.List.NumberItems - 1, false);

            mInventory.List.ScrollCompleteAction = NextTeachStep;
            mInventory.List.ScrollToIndex(rookIndex, true);
        });

        AddTeachDelay();

        AddTeachMethodCall(() =>
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "TeamBuilding3");
        });

        // introduce Rook
        AddTeachDialogue(avatar,
            FLoc.GetString("DeckBuilder.Teach003.Title"),
            FLoc.GetString("DeckBuilder.Teach003.Dialogue"),
            null,
            mInventory.List.ListItems[rookIndex]);

        // disable input to change filter and sort so the next step is consistent
        AddTeachMethodCall(() =>
        {
            // Scroll, filter and sort buttons are locked so the card's index stays valid;
            // CompleteTeaching re-enables filter and sort.
            mInventory.EnableScrollButtons(false);
            mInventory.EnableFilterButton(false);
            mInventory.EnableSortButton(false);
        });

        AddTeachMethodCall(() =>
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "TeamBuilding4");
        });

        // The drag goes from the card's inventory item to the deck panel, pointing at the last
        // deck entry.
        AddTeachDrag(
            mInventory.List.ListItems[rookIndex],
            mCurrentDeck,
             FLoc.GetString("DeckBuilder.Teach004.Objective"),
            mCurrentDeck.List.ListItems[mCurrentDeck.List.NumberItems - 1]);

        AddTeachMethodCall(() =>
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "TeamBuildingAddRook");
        });

        AddTeachMethodCall(() =>
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "TeamBuilding5");
        });

        // introduce power types
        AddTeachDialogue(avatar,
            FLoc.GetString("DeckBuilder.Teach005.Title"),
            FLoc.GetString("DeckBuilder.Teach005.Dialogue"));

        return true;
    }

    /// <summary>
    /// Toggles flashing on a deck list entry. Out-of-range indexes and entries that are not deck
    /// entries are ignored.
    /// </summary>
    private void FlashDeckEntry(int index, bool flash)
    {
        var listItems = mCurrentDeck.List.ListItems;

        if (listItems.Count <= index || index < 0)
        {
            return;
        }

        var entry = mCurrentDeck.List.ListItems[index] as FDeckBuilderDeckEntry;

        if (entry == null)
        {
            return;
        }

        entry.Flash(flash);
    }

    /// <summary>
    /// Uses the player's current deck and a card DBID and type from teach resources. When the deck
    /// is full of cards, the player first drags a deck entry of that type with a different DBID
    /// back to the inventory, or a random entry if none matches. The player then drags the resource
    /// card into the deck, and mDeckEditSucceed is set.
    /// </summary>
    private bool SetupDeckEditTeaching()
    {
        // Returns false only when both collections exist and hold no decks.
        if (FApp.PlayerMeta.SimDecks != null && FApp.PlayerMeta.SimDecks.Decks != null && FApp.PlayerMeta.SimDecks.Decks.Count <= 0)
        {
            return false;
        }

        var deck = FApp.PlayerMeta.SimDecks.GetCurrentDeck();

        SetDefaultFilters();
        SetCurrentDeck(deck, true);

        if (deck == null)
        {
            return false;
        }

        // These resources are read with GetTeachResource.
        var cardDBID = FPageShell.GetTeachResource<int>("DeckEditReminder.CardDBID");
        var cardType = FPageShell.GetTeachResource<string>("DeckEditReminder.CardType");

        int cardIndex = 0;
        if (!FindIndexOfCardByDBID(cardDBID, out cardIndex))
        {
            return false;
        }

        // scroll inventory and deck
        AddTeachDelay(0.2f, false);
        AddTeachMethodCall(() =>
        {
            // Jumping to the entry before the card without animation and then animating to the
            // card gives a short visible scroll even from far away.
            mInventory.List.ScrollToIndex(Mathf.Max(0, cardIndex - 1), false);

            mInventory.List.ScrollCompleteAction = NextTeachStep;
            mInventory.List.ScrollToIndex(cardIndex, true);
        });

        AddTeachDelay();

        // The removal step is added only when the deck is full of cards.
        if (deck.GetIsDeckFullOfCards())
        {
            var deckLocationName = FLoc.GetString(deck.VisibleName, true);
            var deckName = deckLocationName;

            if (string.IsNullOrEmpty(deckLocationName))
            {
                deckName = deck.VisibleName;
            }

            AddTeachDialogueNonModal(
                FPageBlade.cTeachAvatar,
                FLoc.GetString("FTUE.Headmaster"),
                FLoc.Format("FlowProgress.Generic.DeckFull", deckName),
                null, null, InnerDock.TopLeft).DimValues = new TeachingDimValues(true);

            // Stays equal to the item count when no entry matches.
            var deckEntryIndex = 0;

            foreach (var entryItem in mCurrentDeck.List.ListItems)
            {
                var entry = entryItem as FDeckBuilderDeckEntry;

                if (entry != null && entry.SimProtoCard.IsTag(cardType) && entry.SimProtoCard.DBID != cardDBID)
                {
                    break;
                }

                deckEntryIndex++;
            }

            // In that case a random entry below NumberItems is chosen instead.
            if (deckEntryIndex >= mCurrentDeck.List.NumberItems)
            {
                deckEntryIndex = FRandom.Generic.RangeIntExclusive(0, mCurrentDeck.List.NumberItems);
            }

            AddTeachMethodCall(() =>
            {
                // scroll deck to card
                ShowCurrentDeck(true);

                mCurrentDeck.List.ScrollCompleteAction = NextTeachStep;
                mCurrentDeck.List.ScrollToIndex(deckEntryIndex, true);
            });

            AddTeachDelay();
            AddTeachDelay(0.3f);

            // The drag source is passed as a function and evaluated when the step runs, not now.
            AddTeachDrag(() => { return mCurrentDeck.List.ListItems[deckEntryIndex]; }, mCurrentDeck, null, mInventory);
        }

        // introduce types of cards
        AddTeachDialogueNonModal(
            FPageBlade.cTeachAvatar,
            FLoc.GetString("FTUE.Headmaster"),
            FLoc.GetString("FlowProgress.DeckEditReminder.Teach003.Details"),
            null, null, InnerDock.TopLeft).DimValues = new TeachingDimValues(true);

        // disable input to change filter and sort so the next step is consistent
        AddTeachMethodCall(() =>
        {
            mInventory.EnableScrollButtons(false);
            mInventory.EnableFilterButton(false);
            mInventory.EnableSortButton(false);
        });

        // add a card to the deck
        AddTeachDrag(mInventory.List.ListItems[cardIndex], mCurrentDeck, null, mCurrentDeck.List, false, false, false, 0.8f);
        AddTeachDialogueClose();

        // close and trigger other tutorial pieces
        AddTeachMethodCall(() =>
        {
            // Sets the success flag and starts the blade page's follow-up module.
            mDeckEditSucceed = true;
            FApp.HUD.PageBlade.BeginTeaching("DeckEditReminder1");
        });

        return true;
    }

    /// <summary>
    /// Like the deck edit flow, but driven by a consumed teach resource. With a full deck, the
    /// player first drags the first summon entry out, and the flow declines if there is none. The
    /// player then drags the resource card into the deck and mCardReplaceSucceed is set.
    /// </summary>
    private bool SetupCardReplaceTeaching()
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        var deck = FApp.PlayerMeta.GetCurrentSimDeck();

        SetDefaultFilters();
        SetCurrentDeck(deck, true);

        if (deck == null)
        {
            return false;
        }

        // Consumed here; DeckSelectionForCardReplaceFlow reads the same key with GetTeachResource.
        var cardDBID = FPageShell.ConsumeTeachResource<int>("CardReplaceFlow.CardDBID");

        // A DBID of 0 means no card is queued for this flow.
        if (cardDBID == 0)
        {
            return false;
        }

        int cardIndex = 0;
        if (!FindIndexOfCardByDBID(cardDBID, out cardIndex))
        {
            return false;
        }

        // scroll inventory and deck
        AddTeachDelay(0.2f, false);
        AddTeachMethodCall(() =>
        {
            mInventory.List.ScrollToIndex(Mathf.Max(0, cardIndex - 1), false);

            mInventory.List.ScrollCompleteAction = NextTeachStep;
            mInventory.List.ScrollToIndex(cardIndex, true);
        });

        AddTeachDelay();

        if (deck.GetIsDeckFullOfCards())
        {
            AddTeachDialogueNonModal(
                FPageBlade.cTeachAvatar,
                FLoc.GetString("FTUE.Headmaster"),
                FLoc.GetString("FlowProgress.CardReplace.Teach005.Details"),
                null, null, InnerDock.TopLeft).DimValues = new TeachingDimValues(true);

            var deckEntryIndex = 0;

            foreach (var entryItem in mCurrentDeck.List.ListItems)
            {
                var entry = entryItem as FDeckBuilderDeckEntry;

                if (entry != null && entry.SimProtoCard.IsTag("SummonCard"))
                {
                    break;
                }

                deckEntryIndex++;
            }

            // Without any summon entry in a full deck the flow declines.
            if (deckEntryIndex >= mCurrentDeck.List.NumberItems)
            {
                return false;
            }

            AddTeachMethodCall(() =>
            {
                ShowCurrentDeck(true);

                // scroll deck to card
                mCurrentDeck.List.ScrollCompleteAction = NextTeachStep;
                mCurrentDeck.List.ScrollToIndex(deckEntryIndex, true);
            });

            AddTeachDelay();

            AddTeachDelay(0.3f);

            AddTeachDrag(() => { return mCurrentDeck.List.ListItems[deckEntryIndex]; }, mCurrentDeck, null, mInventory);

            AddTeachDialogueNonModal(
                FPageBlade.cTeachAvatar,
                FLoc.GetString("FTUE.Headmaster"),
                FLoc.GetString("FlowProgress.CardReplace.Teach006.Details"),
                null, null, InnerDock.TopLeft).DimValues = new TeachingDimValues(true);
        }
        else
        {
            AddTeachDialogueNonModal(
                FPageBlade.cTeachAvatar,
                FLoc.GetString("FTUE.Headmaster"),
                FLoc.GetString("FlowProgress.CardReplace.Teach006.Details_Alt"),
                null, null, InnerDock.TopLeft).DimValues = new TeachingDimValues(true);
        }

        // disable input to change filter and sort so the next step is consistent
        AddTeachMethodCall(() =>
        {
            mInventory.EnableScrollButtons(false);
            mInventory.EnableFilterButton(false);
            mInventory.EnableSortButton(false);
        });

        // add a card to the deck
        AddTeachDrag(mInventory.List.ListItems[cardIndex], mCurrentDeck, null, mCurrentDeck.List, false, false, false, 0.8f);
        AddTeachDialogueClose();

        // close and trigger other tutorial pieces
        AddTeachMethodCall(() =>
        {
            mCardReplaceSucceed = true;
            FApp.HUD.PageBlade.BeginTeaching("CardReplaceFlow1");
        });

        return true;
    }

    /// <summary>
    /// Looks for the first recipe the player can craft that also has an open station.
    /// </summary>
    private bool SetupCraftingFlowTeaching()
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        FCraftingStation station = null;
        FProtoRecipe selectedRecipe = null;

        foreach (FProtoRecipe recipe in TangoMeta.FMeta.CraftingManager.mProtoRecipes)
        {
            string error = string.Empty;
            station = FApp.PlayerMeta.GetOpenCraftingStationForRecipe(recipe.Name);

            if (FApp.PlayerMeta.CanCraftRecipe(recipe, out error) && station != null)
            {
                selectedRecipe = recipe;
                break;
            }
        }

        // No craftable recipe with an open station declines the module.
        if (selectedRecipe == null || station == null)
        {
            return false;
        }

        FCraftingStationItem firstCraftOutput = null;

        if (firstCraftOutput == null)
        {
            return false;
        }

        string avatar = FPageBlade.cTeachAvatar;
        AddTeachDialogue(avatar,
            FLoc.GetString("Crafting.Teach001.Title"),
            FLoc.GetString("Crafting.Teach001.Dialogue"));
       
        AddTeachDialogue(avatar,
           FLoc.GetString("Crafting.Teach003.Title"),
           FLoc.GetString("Crafting.Teach003.Dialogue"));

        AddTeachClick(() => { return null; }, () => { return null; }, FLoc.GetString("Crafting.Teach004.Objective"), false);
        AddTeachMethodCall(() => 
        {
            FApp.HUD.PageRewards.ContinuePressAction += NextTeachStep;
        });

        AddTeachDelay();

        AddTeachDialogue(avatar,
          FLoc.GetString("Crafting.Teach005.Title"),
          FLoc.GetString("Crafting.Teach005.Dialogue"));


        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageRewards.ContinuePressAction += NextTeachStep;
        });

        AddTeachDelay();

        AddTeachDialogue(avatar,
           FLoc.GetString("Crafting.Teach007.Title"),
           FLoc.GetString("Crafting.Teach007.Dialogue"));

        return true;
    }

    /// <summary>
    /// Linear scan of the inventory list; cardIndex ends at the match or at the item count. For 5
    /// items with the match at position 2 it returns 2 and true; with no match it returns 5 and
    /// false.
    /// </summary>
    protected bool FindIndexOfCardByDBID(int DBID, out int cardIndex)
    {
        // centralizing this since we search fully aware of modes and filters
        // in other tutorils (namelynot this one) we've done this by convenience
        // with defaults tabs and filters
        cardIndex = 0;
        // Every item is cast to FDeckBuilderInventoryEntry, so the list must hold only those.
        foreach (var item in mInventory.List.ListItems)
        {
            if (((FDeckBuilderInventoryEntry)item).SimProtoCard.DBID == DBID)
            {
                break;
            }

            cardIndex++;
        }

        return cardIndex < mInventory.List.NumberItems;
    }

    /// <summary>
    /// Re-enables the filter and sort buttons before the base class finishes the sequence.
    /// </summary>
    public override void CompleteTeaching()
    {
        if (mInventory != null)
        {
            mInventory.EnableFilterButton(true);
            mInventory.EnableSortButton(true);
        }

        // Drag listeners are cleared so later drags no longer run teach steps.
        mDragCompleted = null;

        base.CompleteTeaching();
    }

    /// <summary>
    /// Cards usable in player decks that are either of the deck's faction or of a neutral faction,
    /// and that pass the silent add check for this deck.
    /// </summary>
    protected List<FSimProtoCard> GetAvailableCardsForDeck(FSimDeck deck)
    {
        // && binds tighter than ||, so the faction part reads (usable and same faction) or neutral
        // faction; the trailing usable check then applies to both.
        var cards = FSimProtoCardManager.ProtoCardsByID.Where(simCard =>
            (simCard.UseableInPlayerDecks && simCard.FactionID == deck.FactionID || (FSimFactionManager.GetFactionByDBID(simCard.FactionID) != null && FSimFactionManager.GetFactionByDBID(simCard.FactionID).Neutral))
            && CanAddCardToDeck(simCard.Name, deck.Name, true)
            && simCard.UseableInPlayerDecks).ToList();
        return cards;
    }

    /// <summary>
    /// Counts owned copies, not distinct cards; a tag limits the count to cards with that tag.
    /// </summary>
    protected int GetNumAvailableCardsOwnedWithTagForDeck(FSimDeck deck, string tag = null)
    {
        List<FSimProtoCard> cards;

        if (!string.IsNullOrEmpty(tag))
        {
            cards = GetAvailableCardsForDeck(deck).Where(c => c.IsTag(tag)).ToList();
        }
        else
        {
            cards = GetAvailableCardsForDeck(deck);
        }

        var numberOfCards = 0;

        // For example, two distinct cards owned 3 and 1 times count as 4.
        foreach (var card in cards)
        {
            numberOfCards += FApp.PlayerMeta.CardsOwned(card.Name);
        }

        return numberOfCards;
    }

    /// <summary>
    /// Records a seal choice for a crafting slot. It fails with a message when PlayerMeta is
    /// missing or no seals of the rarity are owned. An existing slot is overwritten in place;
    /// otherwise a new one is stored.
    /// </summary>
    public bool AddToSlot(FCraftingManager.CraftSlotIdentifier slot, int rarityDBID, int count, out string error)
    {
        if (FApp.PlayerMeta == null)
        {
            error = "Player Meta is null";
            return false;
        }

        if (mCraftingSlots == null)
        {
            error = "Crafting Slots was not set up correctly";
            return false;
        }
        // Any slot other than Slot1 is refused with an error message.
        if (slot != FCraftingManager.CraftSlotIdentifier.Slot1)
        {
            error = "Only supporting slot 1 for the time being";
            return false;
        }

        int sealsOwned = FApp.PlayerMeta.SealsOwned(rarityDBID);

        if (sealsOwned <= 0)
        {
            error = "No seals owned of type " + rarityDBID;
            return false;
        }

        if (mCraftingSlots.ContainsKey(slot))
        {
            mCraftingSlots[slot].RarityDBID = rarityDBID;
            mCraftingSlots[slot].Count = count;
        }
        else
        {
            FCraftSlot craftingSlot = new FCraftSlot(rarityDBID, count);
            mCraftingSlots.Add(slot, craftingSlot);
        }

        error = string.Empty;
        return true;
    }
}

/// <summary>
/// Per-deck suggestion targets: a random average mana target and a hero count.
/// </summary>
public class FDeckBuildDesc
{
    public FDeckBuildDesc()
    {
    }

    public float AverageManaTarget
    {
        get;
        set;
    }

    public int HeroTarget
    {
        get;
        set;
    }
    /// <summary>
    /// Derived as the rest of the card limit after heroes; were the limit 30 with a hero target of
    /// 18, it would be 12.
    /// </summary>
    public int SpellTarget
    {
        get
        {
            return FSimDeck.cDefaultCardLimit - HeroTarget;
        }
    }
}

/// <summary>
/// Modal grid of the player's decks, led by an add deck entry and padded with placeholder spots.
/// Picking a deck raises the choice event and hands over to the collection selector.
/// </summary>
public class FPageDeckEditorPicker : FPageGameMode
{
	/// <summary>
	/// Listeners for the chosen deck name; AddChoiceChangedEvent removes before adding, so each is
	/// registered once.
	/// </summary>
	protected event System.Action<string> mChoiceChangedEvent;

	// Fields
	protected FSlicedSprite mDialogBackground;

    protected FUITitleBar mTitleBar;
    protected FUIScrollListGrid mDeckList;
    protected FDeckPickerEntry2 mAddDeckEntry;

    protected bool mShowScrollbar;
    protected FLabel mInstructions;

    /// <summary>
    /// Deck entries reused by position across FillEntries calls.
    /// </summary>
    protected List<FDeckPickerEntry2> mListEntries = new List<FDeckPickerEntry2>();
    /// <summary>
    /// Placeholder entries, grown to the largest padding ever needed and reused by index.
    /// </summary>
    protected List<FDeckPickerEntry2> mExtraEntries = new List<FDeckPickerEntry2>();

	public FUIScrollListGrid DeckList { get { return mDeckList; } }
	public FUITitleBar TitleBar { get { return mTitleBar; } }

	protected event Action HandleCollectionClose;

	public void AddHandleClose(Action action)
	{
		HandleCollectionClose -= action;
		HandleCollectionClose += action;
	}

	public void RemoveHandleClose(Action action)
	{
		HandleCollectionClose -= action;
	}

    // Constructors
	public FPageDeckEditorPicker(string name) : base(name, false)
    {
        // Pop-in with BackOut over 0.25 s and a linear 0.15 s exit.
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogOutEaseType = GoEaseType.Linear;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;

        TransitionStyle = TransitionStyles.ScalePosition;

        Modal = true;
		SepiaUnder = false;

		mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground002.png");
		mDialogBackground.SetParent(mContents);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("DeckPicker.TitlePregame"));
		mTitleBar.SetCloseButton(HandleBackButton);
		mTitleBar.SetCloseButtonAsBack();
		mTitleBar.SetParent(mContents);

		mDeckList = new FUIScrollListGrid(Name + ".DeckList", FUIScrollListGrid.Orientations.Horizontal, mShowScrollbar);
		mDeckList.ItemMargin = new Vector2(0f, 8f);
		mDeckList.SetParent(mContents);
		mDeckList.ClipToExtents = true;

		mInstructions = new FLabel(Name + ".Instructions", "DefaultStyleLight", FLoc.GetString("DeckPicker.Instructions"), 36, true, true);
		mInstructions.SetParent(mContents);
		mInstructions.Color = FColorNames.Get("UIDetail");
    }

	// Methods
    public override void LayoutPage()
    {
        // The sizes below derive from mContentsSize.
        base.LayoutPage();

        var scrollSize = mShowScrollbar ? new Vector2(0f, 32f) : Vector2.zero;

        // Dialog height is the contents height times cGridScale plus the scroll bar height; the
        // width leaves 72 of margin.
        int halfContentHeight = Mathf.FloorToInt(mContentsSize.y * FPageTabbed.cGridScale);
        Vector2 dialogSize = new Vector2(mContentsSize.x - 72f, halfContentHeight + scrollSize.y);
        Vector2 titleSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);

        // Determine the browser size and size of individual decks
        Vector2 deckSelectSize = new Vector2(400f, 250f);
        // Leaves a 64 margin on each side of the list.
        float listWidth = dialogSize.x - 2.0f * 64f; // edgeMargin of 64f for list

        // Trim the list width a bit when it is close to a multiple of the deck width
        int modules = (int) listWidth % (int) deckSelectSize.x;
        // Trims the list width when it lies within a quarter tile of a multiple of the 400 tile
        // width. For 1230 the remainder is 30 < 100, so it loses 70 to become 1160. For 1180 the
        // remainder is 380 and 400 − 380 = 20 < 100, so it loses 80 to become 1100. For 1350 the
        // remainder is 150 and the width is unchanged.
        float snapTolerance = deckSelectSize.x * 0.25f;
        if (modules < (int) snapTolerance)
        {
            listWidth -= (snapTolerance - modules);
        }
        else if (deckSelectSize.x - modules < (int)snapTolerance)
        {
            listWidth -= (snapTolerance - (deckSelectSize.x - modules));
        }
         
        // The list height leaves 160 for the title and instructions plus twice the scroll bar
        // height.
        Vector2 deckListSize = new Vector2(listWidth, dialogSize.y - scrollSize.y * 2f - 160f);

        if (mShowScrollbar)
        {
            scrollSize.x = deckListSize.x;
        }

        // The vertical offset scales 72 by the contents height relative to the default contents
        // height.
        mDialogBackground.DockInside(mContents, InnerDock.Center, dialogSize, 0f, 
			Mathf.Floor(72*mContentsSize.y/FPageTabbed.cDefaultContentsHeight));

        mTitleBar.Layout(titleSize);
        mTitleBar.DockInside(mDialogBackground, InnerDock.Top, titleSize, 0f, -mTitleBar.ExteriorMargin); 

        
        mDeckList.DockInside(mDialogBackground, InnerDock.Bottom, deckListSize, 0f, 16f + scrollSize.y * 2f);
        mDeckList.UpdateSizes(deckListSize, deckSelectSize, scrollSize);

		mInstructions.DockInside(mDialogBackground, InnerDock.Bottom, 700, 72, 0, 10f);
	}

	/// <summary>
	/// Limits the card replace offer to once per picker instance.
	/// </summary>
	bool mAskedAboutCardReplaceFlowAlready = false;

    /// <summary>
    /// Rebuilds the entries, animates in and may offer the card replace flow.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Entries are rebuilt on every stage entry, so deck changes made elsewhere show up.
        FillEntries();

        TransitionIn(mDialog);


		int levelFinished;
		// The return value is compared against 2 below; the out value is not used here.
		int lastLevelFinish = FApp.GetLastLevelFinished("CouncilCampaign", out levelFinished);

		// The offer needs a pack purchase or a finished campaign level of at least 2, the card
		// replace flow still pending, and a current deck of the faction looked up by "Faction000".
		if (FApp.PlayerMeta != null
			&& (FApp.PlayerMeta.GetNumberPackPurchases("Any") > 0 || lastLevelFinish >= 2)
			&& !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplaceFlow)
			&& !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplaceFlow)
			&& FApp.PlayerMeta.SimDecks != null
			&& FApp.PlayerMeta.SimDecks.GetCurrentDeck() != null
			&& FApp.PlayerMeta.SimDecks.GetCurrentDeck().FactionID == TangoSim.FSimFactionManager.GetFaction("Faction000").DBID)
        {
			// FillEntries runs again when the teaching completes.
			BeginTeaching("DeckEditEditorIntro", FillEntries);
        }
    }

	/// <summary>
	/// When the intro setup declines, teaching completes at once and completeAction runs directly
	/// here, because base.BeginTeaching is not reached.
	/// </summary>
	public override void BeginTeaching(string module, Action completeAction = null)
	{
		if (mIsTeaching)
			return;

		if (module == "DeckEditEditorIntro")
		{
			module = "DeckEditEditorIntro";

			if (!SetupDeckEditEditorIntroFlow())
			{
				CompleteTeaching();

				if (completeAction != null)
					completeAction();
				return;
			}
		}

		base.BeginTeaching(module, completeAction);
	}

    /// <summary>
    /// Queues one dialogue with an accept button and a later button. It declines when the HUD or
    /// blade page is missing or the offer was already made.
    /// </summary>
    private bool SetupDeckEditEditorIntroFlow()
    {
        if (FApp.HUD == null || FApp.HUD.PageBlade == null || mAskedAboutCardReplaceFlowAlready)
            return false;

        // The flag is set before the dialogue is queued, so declining still counts as asked.
        mAskedAboutCardReplaceFlowAlready = true;

        var button1 = FUI.Buttons.AllocateStandardButton(
            "FlowProgress.CardReplace.PageRewards.Button", BeginDeckTeach, false, FUI.Buttons.StandardButtonBackgroundColor.cGreen);
        var button2 = FUI.Buttons.AllocateStandardButton(
            "LaterButton", CancelDeckTeach, false, FUI.Buttons.StandardButtonBackgroundColor.cBlue);

        var title = FLoc.GetString("FlowProgress.CardReplace.DeckEditor.Title");
        var body = FLoc.GetString("FlowProgress.CardReplace.DeckEditor.Body");

        var paddedInBottom = AddTeachDialogueCustomButtons(FPageBlade.cTeachAvatar, 
			title, body, button1, button2, null, null, InnerDock.Right, null, true, true, 0, -300);
        paddedInBottom.DimValues = new TeachingDimValues(true);

        AddTeachDialogueClose();

        return true;
    }

    /// <summary>
    /// Accepting asks the blade page to check the card replace flow.
    /// </summary>
    private void BeginDeckTeach(FUIButton arg1, FTouch arg2)
    {
        FApp.HUD.PageBlade.CheckCardReplaceFlow();
    }

    /// <summary>
    /// Later ends teaching without starting the flow.
    /// </summary>
    private void CancelDeckTeach(FUIButton arg1, FTouch arg2)
    {
        CompleteTeaching();
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Rebuilds the grid: reuses or creates one entry per deck in order, trims leftover entries,
    /// adds the add deck entry first, then pads with placeholders.
    /// </summary>
    protected void FillEntries()
    {
        // Items are removed from the grid, but the entry objects stay in mListEntries for reuse.
        mDeckList.RemoveItems(false);

        int listCount = 0;
        int currentListEntries = mListEntries.Count;

        FDeckPickerEntry2 entry = null;

        if (FApp.PlayerMeta != null)
        {
            foreach (FSimDeck deck in FApp.PlayerMeta.SimDecks.Decks)
            {
                // Reuse by position: entry i shows deck i.
                if (currentListEntries > listCount)
                {
                    entry = mListEntries[listCount];
                }
                else
                {
                    entry = new FDeckPickerEntry2(listCount.ToString(), this.HandleSelectDeckButton);
                    mListEntries.Add(entry);
                }

                entry.SetData(deck);
                listCount++;
            }
        }

        // Removes surplus entries from the end, so indexes below listCount stay valid.
        for (int i = currentListEntries - 1; i >= listCount; --i)
        {
            entry = mListEntries[i];
            mListEntries.RemoveAt(i);
            FNode.Cleanup(entry);
        }

        // The add deck entry is created once and kept.
        if (mAddDeckEntry == null)
        {
            mAddDeckEntry = new FDeckPickerEntry2("AddDeck", this.HandleAddDeckButton, true);
            mAddDeckEntry.SetAddDeckData();
        }

        // The add entry is always first; ScrollToEntry relies on that with its +1.
        mDeckList.AddItem(mAddDeckEntry);

        foreach (FDeckPickerEntry2 listEntry in mListEntries)
        {
            mDeckList.AddItem(listEntry);
        }

        // Padding brings the total item count to MaxPlayerDecks + 1, including the add entry. If
        // MaxPlayerDecks were 8 and the player had 3 decks, 4 items would exist and 5 placeholders
        // would be added. A negative count adds none.
        int numSpots = TangoMeta.FMeta.GameVariables.MaxPlayerDecks;
        numSpots += 1;
        int numExtraSpots = numSpots - mDeckList.NumberItems;

        // Placeholders are created lazily and given dummy data once.
        for (int i = 0; i < numExtraSpots; ++i)
        {
            if (mExtraEntries.Count <= i)
            {
                mExtraEntries.Add(new FDeckPickerEntry2("ExtraSpot", this.HandleAddDeckButton, true));
                mExtraEntries[i].SetDummyData();
            }

            mDeckList.AddItem(mExtraEntries[i]);
        }

        mDeckList.LayoutListContents(true, true);
        mDeckList.ScrollToLeft();
    }

    protected void HandleBackButton()
    {
        CloseDialog();
    }

    protected void CloseDialog()
    {
		FApp.SoundManager.PlaySoundSet("UIBack");
        TransitionOut(mDialog);

        if (HandleCollectionClose != null)
            HandleCollectionClose();
    }

    protected void HandleDeselect()
    {
    }

    /// <summary>
    /// Escape closes the picker whenever it handles input.
    /// </summary>
    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseDialog();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The deck name is read from the collider's parent node name; an empty name does nothing.
    /// </summary>
    public void HandleSelectDeckButton(FUICollider collider, bool isValid)
    {
        string deckName = collider.Parent.Name;

        if (string.IsNullOrEmpty(deckName))
            return;

        SwitchToDeckEditor(deckName);
    }

    /// <summary>
    /// Raises the choice event before telling the collection selector and transitioning out, so
    /// listeners see the name first.
    /// </summary>
    public void SwitchToDeckEditor(string deckName)
    {
        if (mChoiceChangedEvent != null)
            mChoiceChangedEvent(deckName);

        FApp.HUD.PageCollectionSelector.SelectDeckToEdit();
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Same order of checks as the builder's create button: deck cap, concern block, feature lock,
    /// then push the create deck page.
    /// </summary>
    public void HandleAddDeckButton(FUICollider collider, bool isValid)
    {
        if (FApp.PlayerMeta == null)
            return;

        if (!FApp.PlayerMeta.CanCreateDeck())
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.AtMaxDecks"), true);
            return;
        }

        if (FApp.MetaManager.TryConcernBlock())
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            return;
        }

		FApp.SoundManager.PlaySoundSet("UIButton");

        if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DeckEditing))
        {
            FApp.HUD.OpenOkDialog(
                FVisPlayerFeatureHelper.GetFeatureString(PlayerFeatures.DeckEditing),
                FVisPlayerFeatureHelper.GetFeatureLockedString(PlayerFeatures.DeckEditing));

            return;
        }

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationVisitNewDeckPage");

        // push the create deck page
        FApp.HUD.PageCreateDeck.TransitionStyle = TransitionStyles.Scale;
        FApp.HUD.PushPage(FApp.HUD.PageCreateDeck);
    }

    /// <summary>
    /// Removes before adding, so each delegate is registered once.
    /// </summary>
    public void AddChoiceChangedEvent(System.Action<string> d)
    {
        mChoiceChangedEvent -= d;
        mChoiceChangedEvent += d;
    }

    protected FDeckPickerEntry2 FindEntryWithDeck(FSimDeck deck)
    {
        for (int i = 0; i < mListEntries.Count; ++i)
        {
            if (mListEntries[i].Name == deck.Name)
                return mListEntries[i];
        }

        return null;
    }

    /// <summary>
    /// Returns the first entry whose deck belongs to the faction, skipping entries without a deck.
    /// </summary>
    protected FDeckPickerEntry2 FindEntryWithFaction(FSimFaction faction)
    {
        for (int i = 0; i < mListEntries.Count; ++i)
        {
            if (mListEntries[i].Deck == null)
                continue;

            if (mListEntries[i].Deck.FactionID == faction.DBID)
                return mListEntries[i];
        }

        return null;
    }

    /// <summary>
    /// Scrolls so the entry sits at the left edge and stores the completion callback on the list.
    /// </summary>
    public void ScrollToEntry(FDeckPickerEntry2 entry, bool animate = false, Action scrollCompletedAction = null)
    {
        // The +1 accounts for the add deck entry placed before the deck entries. An entry not in
        // the list gives IndexOf −1 and so index 0.
        int index = mListEntries.IndexOf(entry) + 1; // +1 for 'add deck' entry at beginning
        mDeckList.ScrollIndexToLeft(index);
        mDeckList.ScrollCompleteAction = scrollCompletedAction;
    }

    /// <summary>
    /// Resolves the teach resource card to its faction and scrolls to the first deck of that
    /// faction; it returns null at any failed step.
    /// </summary>
    public FDeckPickerEntry2 DeckSelectionForCardReplaceFlow()
    {
        if (FApp.PlayerMeta == null)
            return null;

        // A DBID of 0 means no card is queued.
        int cardID = FPageShell.GetTeachResource<int>("CardReplaceFlow.CardDBID");
        if (cardID == 0)
            return null;

        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(cardID);
        if (protoCard == null)
            return null;

        FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
        if (faction == null)
            return null;

        FDeckPickerEntry2 entry = FindEntryWithFaction(faction);
        if (entry == null)
            return null;

        ScrollToEntry(entry, false);

        return entry;
    }

    /// <summary>
    /// Picks the entry holding the player's current deck.
    /// </summary>
    public FDeckPickerEntry2 DeckSelectionForDeckEditFlow()
    {
        FDeckPickerEntry2 entry = null;

        for (int i = 0; i < mListEntries.Count; ++i)
        {
            if (mListEntries[i].Deck == null)
                continue;

            // With PlayerMeta and its decks present, entries not holding the current deck are
            // skipped by reference; otherwise the first entry with a deck is taken.
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.SimDecks != null
                && mListEntries[i].Deck != FApp.PlayerMeta.SimDecks.GetCurrentDeck())
                continue;

            entry = mListEntries[i];
            break;
        }

        if (entry == null)
            return null;

        ScrollToEntry(entry, false);

        return entry;
    }
}
