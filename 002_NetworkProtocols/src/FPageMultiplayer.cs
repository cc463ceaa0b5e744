/*
 * Runs the multiplayer home page. It lays out a play-deck panel, a crafting panel, a horizontal
 * stack of reward buttons (open pack, gem pass, TQLogin7 quest, reward chest, offer) and a debug
 * button list, and it follows the server's matchmaking state. HandleUpdate refreshes each button
 * from FApp.PlayerMeta every frame, but LayoutContent is rebuilt only on mode, deck or
 * offer-visibility changes, so per-frame code restyles nodes that layout has already parented.
 * Opening a pack goes through HandleOpenPack, which queues the pack name in mOpeningPackNames and
 * sends CallOpenPack; the default HandleOpenPackResult then takes the first queued name to title
 * the rewards page. ServerGameManager events show or hide the matchmaking dialog, and
 * BeginTeaching builds tutorial step lists that point at these buttons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using TangoMeta;
using BXPCoreUtil;

/// <summary>
/// mMode, mGameMode, mGameType, mContents, mWholeNode, mWholeNodeSize and mButtonTabNode are not
/// declared here and come from the base class chain; this class registers a single page mode, PVP,
/// in AddTabs.
/// </summary>
public class FPageMultiplayer : FPageGameMode 
{
    protected const int cContentsYOffset = 40;
	
    /// <summary>
    /// Shared backing panel for two messages. TurnOnFeatureLockedLabel and
    /// TurnOnFeatureUnavailableLabel each parent their own label to it and unparent the other, so
    /// at most one message shows at a time.
    /// </summary>
    protected FSlicedSprite mFeatureLockedBackground = null;
    protected FLabel mFeatureLockedLabel = null;
    protected FLabel mFeatureUnavailableLabel = null;

    /// <summary>
    /// Central deck panel. Its deck-changed, play, play-disabled and cancel events are routed back
    /// into this page in the constructor.
    /// </summary>
    protected FPanelPlayDeck mPlayDeck = null;
    /// <summary>
    /// True only when the game mode is Practice and CalculatePlayDeckLocal says so. It picks
    /// between the local and non-local play button strings in LayoutPlayDeck.
    /// </summary>
    protected bool mPlayDeckLocal = false;
    /// <summary>
    /// Overwritten with 1100 x 600 on every LayoutPlayDeck call before the deck is laid out.
    /// </summary>
    protected Vector2 mPlayDeckSize = Vector2.zero;
    protected FPanelCraftingSimple mCraftingSimple = null;
    /// <summary>
    /// Highlight over the crafting panel. UpdateCrafting parents it while the first active crafting
    /// station is complete and unparents it otherwise.
    /// </summary>
    protected FGameObjectNode mCraftingCollectHighlight = null;

    /// <summary>
    /// Container for the slide button, black background and debug button list. HandleSlideRelease
    /// tweens its y position to show or hide it.
    /// </summary>
    protected FNode mNodeDebug = null;
    protected FUIButton mSlideButton = null;
    protected FSlicedSprite mNodeDebugBackground = null;
    protected FUIScrollListGrid mDebugButtonList = null;
    protected FUIButton mSkirmishMapButton = null;
    protected FUIButton mManualServerButton = null;
    protected FUIButton mButtonHost = null;
    protected FUIButton mButtonJoin = null;
    protected FUIButton mButtonMatchmake = null;

    /// <summary>
    /// Pushed by ShowMatchmakingStuff and removed by HideMatchmakingStuff. Its cancel callback is
    /// the same HandleCancelMatchmaking used by the deck panel.
    /// </summary>
    protected FPageMatchmaking mMatchmakingDialog = null;

    /// <summary>
    /// Shared random source for every avatar-event decision: which avatar, where it appears, its
    /// tint and scale, its drift time, and the wait before the next spawn.
    /// </summary>
    protected FRandom mAvatarEventRandom = null;
    /// <summary>
    /// Nodes in this list are cleaned up and the list emptied in HandleRemovedFromStage;
    /// HandleAvatarEventUnparented removes and cleans one node at a time.
    /// </summary>
    protected List<FNode> mAvatarEventItems = new List<FNode>();
    /// <summary>
    /// Events currently on screen. FinishAvatarEvent's last step moves an event from here to
    /// mInactiveAvatarEvents.
    /// </summary>
    protected List<FMatchmakingAvatarEventNode> mActiveAvatarEvents = new List<FMatchmakingAvatarEventNode>();
    /// <summary>
    /// Pool of finished events. SpawnSearchingEvent and SpawnDuelEvent take the first entry of the
    /// needed concrete type and re-Init it before building a new node.
    /// </summary>
    protected List<FMatchmakingAvatarEventNode> mInactiveAvatarEvents = new List<FMatchmakingAvatarEventNode>();

    public bool ShowOfferButtonDebug = false;
    /// <summary>
    /// Last offer-button visibility that layout was built for. UpdateOfferButton compares it with
    /// ShouldShowOfferButton and calls LayoutContent only when the two differ.
    /// </summary>
    protected bool mShowOfferButton = false;
    /// <summary>
    /// Rebuilt from scratch by QueueUnopenedIAPPacks. It holds the player's unopened packs whose
    /// proto is marked IsIAP, in the order of PlayerMeta.Packs.
    /// </summary>
    public List<FPlayerPack> UnopenedIAPPacks { get; set; }

    /// <summary>
    /// Set by SetupSaleItem to the discounted item it chose. GetOfferStateStoreItemID reads its
    /// Name when the offer state is SaleItem.
    /// </summary>
    private FMetaProtoPack mSaleItem;

    /// <summary>
    /// Which offer the offer button currently stands for. The Setup methods write it, and
    /// HandleOfferButton and GetOfferStateStoreItemID branch on it.
    /// </summary>
    protected enum OfferStates
    {
        None,
        Debug,
        StarterPack,
        CarePackage,
        SaleItem,
        SteamPack
    }
    /// <summary>
    /// The Setup methods overwrite this only when they succeed, so it keeps its last value after
    /// ShouldShowOfferButton starts returning false.
    /// </summary>
    protected OfferStates mOfferState = OfferStates.None;

    /// <summary>
    /// Seconds until the next gold video. It starts at -1 and is written only in
    /// RefreshWatchVideoButton's no-videos-left branch. HandleWatchGoldVideoButton shows the limit
    /// dialog only when it is positive.
    /// </summary>
    protected float mSecUntilNextClaim = -1f;

    protected FUIButton mOfferButton = null;
    protected FGameObjectNode mOfferButtonHighlight = null;
    protected FSprite mOfferButtonForeground = null;
    protected FLabel mOfferButtonText = null;
    protected FUISpinner mOfferSpinner = null;
    protected FSprite mOfferIcon1 = null;
    protected FSprite mOfferIcon2 = null;
    protected FSprite mOfferIcon3 = null;

    public const string cHomePageHighlightFX = "Prefabs/UI/FXHomeBoxGlow";
    /// <summary>
    /// Every highlight node built in this class (offer, open pack, quest, gem pass, reward chest,
    /// crafting) loads this prefab path.
    /// </summary>
    public const string cHomePageChestHighlightFX = "Prefabs/UI/FXChestsHighlight";

    protected FUIButton mWatchVideoButton = null;
    protected FSprite mWatchVideoCountBackground = null;
    protected FLabel mWatchVideoCountText = null;
    protected FSprite mWatchVideoIcon = null;
    protected FLabel mWatchVideoText = null;

    protected FUIButton mOpenPackButton = null;
    protected FGameObjectNode mOpenPackHighlight = null;
    protected FSprite mOpenPackIcon = null;
    protected FSprite mOpenPackCountBackground = null;
    protected FLabel mOpenPackCountText = null;
    protected FLabel mOpenPackText = null;
    protected FLabel mOpenPackNoPacksText = null;

    /// <summary>
    /// FIFO of pack names for rewards-page titles. HandleOpenPack appends a name when addName is
    /// true, and the two-argument HandleOpenPackResult removes index 0. The titles line up with the
    /// packs only while open results come back in the order the opens were sent.
    /// </summary>
    protected List<string> mOpeningPackNames = new List<string>();

    public bool HasOpeningPackNames { get { return mOpeningPackNames.Count > 0; } }

    public bool OpenMostRecentPack
    {
        set;
        get;
    }

    protected FUIButton mWelcomeWeekButton = null;
    protected FGameObjectNode mWelcomeWeekHighlight = null;
    protected FSprite mWelcomeWeekIcon1 = null;
    protected FSprite mWelcomeWeekIcon2 = null;
    protected FSprite mWelcomeWeekIcon3 = null;
    protected FLabel mWelcomeWeekButtonTitle = null;
    protected FLabel mWelcomeWeekText = null;
    protected FSprite mWelcomeWeekCountBackground = null;
    protected FLabel mWelcomeWeekCountText = null;

    protected string mWelcomeWeekID = string.Empty;

    protected FUIButton mSnackBoxButton = null;
    protected FGameObjectNode mSnackBoxHighlight = null;
    protected FSprite mSnackBoxIcon = null;
    protected FLabel mSnackBoxTitle = null;
    protected FLabel mSnackBoxText = null;
    /// <summary>
    /// Recomputed every frame by UpdateSnackBox from the chest cooldown. HandleSnackBoxButton uses
    /// it to choose between claiming and showing the cooldown dialog.
    /// </summary>
    protected bool mCanClaimSnackBox = false;
    /// <summary>
    /// Name of the first configured reward chest, set once in the constructor. It stays empty when
    /// no chests are defined.
    /// </summary>
    protected string mSnackBoxID = string.Empty;
    protected FSprite mSnackBoxCountBackground = null;
    protected FLabel mSnackBoxCountText = null;
    
    protected FUIButton mGemPassButton = null;
    protected FGameObjectNode mGemPassClaimHighlight = null;
    protected FSprite mGemPassIcon = null;
    protected FLabel mGemPassButtonTitle = null;
    protected FUIProgressBar mGemPassClaimProgress = null;
    protected FLabel mGemPassText = null;

    /// <summary>
    /// Horizontal stack with 16 units of spacing. LayoutContent clears it and re-stacks the reward
    /// buttons in a fixed order on each pass.
    /// </summary>
    protected FNodeStack mBottomButtons = null;

    /// <summary>
    /// float.MinValue means the debug node's resting y has not been captured yet.
    /// HandleSlideRelease records it on the first slide and tweens relative to it from then on.
    /// </summary>
    protected float mSlideInitialY = float.MinValue;
    /// <summary>
    /// True while the debug panel is at its resting position; each slide flips it.
    /// </summary>
    protected bool mSlideOpen = true;

    /// <summary>
    /// Last style applied to the reward-chest button. UpdateSnackBox restyles only when the newly
    /// computed state differs, and NotSet forces a restyle the next time the chest becomes
    /// available.
    /// </summary>
    private UIChestState mSnackBoxUIState = UIChestState.NotSet;
    /// <summary>
    /// Written every frame by UpdateGemPass. HandleGemPassClaim processes a claim only when it is
    /// Ready, in addition to PlayerMeta's own CanRedeemGemPass check.
    /// </summary>
    private UIChestState mGemClaimUIState = UIChestState.NotSet;

    /// <summary>
    /// -1 until AddTabs registers the PVP mode and stores the id that AddMode returns. IsInPVP,
    /// OnSetMode and the play-disabled handler compare mMode against it.
    /// </summary>
    protected int mModePVP = -1;

    /// <summary>
    /// Quest DBID that UpdateWelcomeWeek looks up when no active TQLogin7 quest exists. If that
    /// quest's name appears in the player's QuestsCompleted stats, the quest button is unparented.
    /// </summary>
    private const int cLastWWQuestDBID = 55;

    /// <summary>
    /// Builds every node once. LayoutContent and the per-frame Update methods only reparent, dock
    /// and restyle these nodes. Highlights and count badges are created unparented here (except the
    /// offer highlight) and attached on demand later.
    /// </summary>
    public FPageMultiplayer(string name) : base(name, false) 
    {
        mFeatureLockedBackground = new FSlicedSprite(Name + ".FeatureLockedBackground", "DialogBackground004.png");
        mFeatureLockedLabel      = new FLabel(Name + ".FeatureLockedLabel", "DefaultStyle", string.Empty, 48, true, true);
        mFeatureLockedLabel.Color  = FColorNames.Get("UIBody");

        mFeatureUnavailableLabel      = new FLabel(Name + ".FeatureUnavailableLabel", "DefaultStyle", FLoc.GetString("DeckBuilder.FeatureUnavailable"), 48, true, true);
        mFeatureUnavailableLabel.Color  = FColorNames.Get("UIBody");

        mPlayDeck = new FPanelPlayDeck(Name + ".PlayDeck", true, "FrameLight3.png");
        // Deck-panel events: a deck change triggers a relayout, play starts a local game or
        // matchmaking, a disabled play shows the feature-locked error, and cancel forwards to the
        // ServerGameManager.
        mPlayDeck.AddDeckChangedEvent(HandleDeckChangedEvent);
        mPlayDeck.AddPlayEvent(HandlePlayEvent);
        mPlayDeck.AddPlayDisabledEvent(HandlePlayDisabledEvent);
        mPlayDeck.AddCancelEvent(HandleCancelMatchmaking);

        mNodeDebug = new FNode(Name + ".Debug");

        mSlideButton = new FUIButton(Name + ".SlideButton");
        mSlideButton.SetBackground("SpindleButtonNext.png");
        mSlideButton.AddHandleRelease(HandleSlideRelease);
        mSlideButton.SetParent(this.mNodeDebug);
        // Starts rotated 90 degrees. HandleSlideRelease adds or subtracts 180 on each press so the
        // arrow flips with the panel's direction.
        mSlideButton.Rotation = 90f;

        mNodeDebugBackground = new FSlicedSprite(Name + ".DebugBackground", "BlackSquare.png");
        // Both the background and the scroll list expand to the debug node's bounds, so resizing
        // that node resizes them together.
        mNodeDebugBackground.ExpandToFill(mNodeDebug);
        mNodeDebugBackground.SetParent(mNodeDebug);

        mDebugButtonList = new FUIScrollListGrid(Name + ".DebugButtons", FUIScrollListGrid.Orientations.Vertical, true);
        mDebugButtonList.ExpandToFill(mNodeDebug);
        mDebugButtonList.SetParent(mNodeDebug);

        // The five debug buttons are added to the scroll list in this order. The map button's
        // label is refreshed with the resolved skirmish map name in LayoutDebugPregameButtons.
        mSkirmishMapButton = FUI.Buttons.AllocateStandardButton2("Multiplayer.ButtonMap", HandleButtonMap);
        
        mManualServerButton = FUI.Buttons.AllocateStandardButton2("SimLobby.StartGame", HandleStartGameManualServerButton);
        mButtonHost = FUI.Buttons.AllocateStandardButton2("HostButton", HandleHostGamesListGame);
        mButtonJoin = FUI.Buttons.AllocateStandardButton2("JoinButton", HandleJoinGameButton);
        mButtonMatchmake = FUI.Buttons.AllocateStandardButton2("DuelButton", HandleStartGameSpitfireButton);

        mDebugButtonList.AddItem(new FUIScrollListItemButton2(mSkirmishMapButton));
        mDebugButtonList.AddItem(new FUIScrollListItemButton2(mManualServerButton));
        mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonHost));
        mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonJoin));
        mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonMatchmake));

        mOfferButton = new FUIButton(Name + ".OfferButton");
        mOfferButton.SetBackground("OpenPackBorder.png");
        // Release goes to HandleOfferButton, which acts on whatever mOfferState the last
        // successful Setup call left.
        mOfferButton.AddHandleRelease(HandleOfferButton);

        // Tooltip
        mOfferButton.ClearTooltip();
        mOfferButton.AddSmartTooltipLine("OfferButton.Rollover.Title");
        mOfferButton.AddSmartTooltipLine("OfferButton.Rollover.Details");
        mOfferButton.TooltipDock = OuterDock.Bottom;

        // Unlike the other highlights, the offer highlight is parented to its button at
        // construction. LayoutContent only re-docks it and moves it to the bottom so it draws
        // behind the button's contents.
        mOfferButtonHighlight = new FGameObjectNode(cHomePageChestHighlightFX);
        mOfferButtonHighlight.SetParent(mOfferButton);
        // The three fanned pack icons are docked only when FConfig.UseSteam is set; otherwise
        // LayoutContent unparents them.
        mOfferIcon1 = new FSprite(name + ".OfferButtonIcon1", "CardPackWarden.png");
        mOfferIcon1.SetParent(mOfferButton);
        mOfferIcon1.Rotation = -10.0f;
        mOfferIcon2 = new FSprite(name + ".OfferButtonIcon2", "CardPackDE.png");
        mOfferIcon2.SetParent(mOfferButton);
        mOfferIcon3 = new FSprite(name + ".OfferButtonIcon3", "CardPackCouncil.png");
        mOfferIcon3.SetParent(mOfferButton);
        mOfferIcon3.Rotation = 8.0f;

        // Foreground sprite that SetupSteamPack, SetupStarterPack, SetupCarePackage and
        // SetupSaleItem swap to match the current offer.
        mOfferButtonForeground = new FSprite("StarterPack001.png");
        mOfferButtonForeground.SetParent(mOfferButton);

        mOfferButtonText = new FLabel(name + ".OfferText", "DefaultStyleStroke", string.Empty, 36, true, true);
        mOfferButtonText.Color = FColorNames.Get("UITitle");
        mOfferButtonText.SetParent(mOfferButton);

        // Busy indicator for the steam-pack claim. HandleOfferButton parents it when the claim is
        // sent, and ProcessSteamPackComplete unparents it when the command returns.
        mOfferSpinner = new FUISpinner();
        mOfferSpinner.InitializeSpinner();
        mOfferSpinner.SetParent(mOfferButton);

        mWatchVideoButton = new FUIButton(name + ".WatchVideoButton");
        mWatchVideoButton.SetBackground("VideoButtonBG.png");
        mWatchVideoButton.SetForeground("OpenPackBorder3.png");
        // Release goes to HandleWatchGoldVideoButton. Visibility, enabled state and text are
        // driven each frame by RefreshWatchVideoButton.
        mWatchVideoButton.AddHandleRelease(HandleWatchGoldVideoButton);

        mWatchVideoIcon = new FSprite(name + ".WatchVideoForeground", "VideoButtonFG.png");
        mWatchVideoIcon.SetParent(mWatchVideoButton);

        mWatchVideoText = new FLabel(name + ".WatchVideoText", "DefaultStyleStroke", string.Empty, 36, true, true);
        mWatchVideoText.Color = FColorNames.Get("UIBody");
        mWatchVideoText.SetParent(mWatchVideoButton);

        // AllocateNewCount returns the count label and its background through out parameters; this
        // class parents and unparents only the background.
        FApp.HUD.AllocateNewCount(Name + ".WatchVideoButtonCount", out mWatchVideoCountText, out mWatchVideoCountBackground);
        mWatchVideoCountBackground.SetParent(mWatchVideoButton);
        mWatchVideoCountBackground.DockInside(mWatchVideoButton, InnerDock.TopRight, 48, 48);

        mOpenPackButton = new FUIButton(name + ".OpenPackButton");
        mOpenPackButton.SetBackground("InkCrateBG.png");
        mOpenPackButton.SetForeground("OpenPackBorder2.png");
        mOpenPackButton.AddHandleRelease(HandleOpenPackButton);

        // Created unparented. RefreshOpenPackButton parents it only while the player has at least
        // one pack.
        mOpenPackHighlight = new FGameObjectNode(cHomePageChestHighlightFX);

        mOpenPackIcon = new FSprite(name + ".OpenPackIcon", "CardPack001.png");
        mOpenPackIcon.SetParent(mOpenPackButton);

        mOpenPackText = new FLabel(name + ".OpenPackText", "DefaultStyleStroke", FLoc.GetString("Multiplayer.OpenPackButton.OpenPack"), 36, true, true);
        mOpenPackText.Color = FColorNames.Get("UITitle");
        mOpenPackText.SetParent(mOpenPackButton);

        // The count background is parented here, but RefreshOpenPackButton unparents it when there
        // are no packs and re-parents it when there are.
        FApp.HUD.AllocateNewCount(Name + ".OpenPackNew", out mOpenPackCountText, out mOpenPackCountBackground);
        mOpenPackCountBackground.SetParent(mOpenPackButton);

        // Grey "no packs" message. RefreshOpenPackButton swaps it with mOpenPackText depending on
        // the pack count.
        mOpenPackNoPacksText = new FLabel(name + ".OpenPackNoPacksText", "DefaultStyleStroke", FLoc.GetString("Multiplayer.OpenPackButton.NoPacks"), 24, true, true);
        mOpenPackNoPacksText.Color = FColorNames.Get("Grey");
        mOpenPackNoPacksText.SetParent(mOpenPackButton);
        
        mWelcomeWeekButton = new FUIButton(Name + ".WelcomeWeekButton");
        mWelcomeWeekButton.SetBackground("InkCrateBG.png");
        mWelcomeWeekButton.SetForeground("OpenPackBorder3.png");
        mWelcomeWeekButton.AddHandleRelease(HandleWelcomeWeek);

        // Tooltip
        mWelcomeWeekButton.ClearTooltip();
        mWelcomeWeekButton.AddTooltipTextLine("WelcomeWeekButton.Rollover.Title", true, FUI.Colors.UITitle);
        mWelcomeWeekButton.AddTooltipTextLine("WelcomeWeekButton.Rollover.Details", true, FUI.Colors.UIBody);
        mWelcomeWeekButton.TooltipDock = OuterDock.Bottom;

        // Created unparented. UpdateWelcomeWeek attaches it when the quest is ready and removes it
        // while the quest is still counting down.
        mWelcomeWeekHighlight = new FGameObjectNode(cHomePageChestHighlightFX);

        mWelcomeWeekIcon2 = new FSprite(name + ".WelcomeWeekButtonForeground", "GenericCardRare.png");
        mWelcomeWeekIcon2.Rotation = -10.0f;
        mWelcomeWeekIcon2.SetParent(mWelcomeWeekButton);

        mWelcomeWeekIcon3 = new FSprite(name + ".WelcomeWeekButtonForeground", "GenericCardEpic.png");
        mWelcomeWeekIcon3.Rotation = 7.0f;
        mWelcomeWeekIcon3.SetParent(mWelcomeWeekButton);

        mWelcomeWeekIcon1 = new FSprite(name + ".WelcomeWeekButtonForeground", "StoreGemsPile2.png");
        mWelcomeWeekIcon1.SetParent(mWelcomeWeekButton);

        mWelcomeWeekButtonTitle = new FLabel(name + ".WelcomeWeekButtonTitle", "DefaultStyleStroke", FLoc.GetString("HomePage.WelcomeWeekButton.Name"), 36, true, true);
        mWelcomeWeekButtonTitle.Color = FColorNames.Get("UITitle");
        mWelcomeWeekButtonTitle.SetParent(mWelcomeWeekButton);

        mWelcomeWeekText = new FLabel(name + ".WelcomeWeekText", "DefaultStyleStroke", string.Empty, 36, true, true);
        mWelcomeWeekText.Color = FColorNames.Get("UIBody");
        mWelcomeWeekText.SetParent(mWelcomeWeekButton);

        // UpdateWelcomeWeek sets this badge to "1" and makes it visible when the quest is ready,
        // and hides it otherwise.
        FApp.HUD.AllocateNewCount(Name + ".WelcomeWeekNewNotif", out mWelcomeWeekCountText, out mWelcomeWeekCountBackground);
        mWelcomeWeekCountBackground.SetParent(mWelcomeWeekButton);

        mGemPassButton = new FUIButton(name + ".GemPassClaimButton");
        mGemPassButton.SetBackground("InkCrateBG.png");
        mGemPassButton.SetForeground("OpenPackBorder3.png");
        mGemPassButton.AddHandleRelease(HandleGemPassClaim);

        // Tooltip
        mGemPassButton.ClearTooltip();
        mGemPassButton.AddTooltipTextLine("ClaimGemPassButton.Rollover.Title", true, FUI.Colors.UITitle);
        mGemPassButton.AddTooltipTextLine("ClaimGemPassButton.Rollover.Details", true, FUI.Colors.UIBody);
        mGemPassButton.TooltipDock = OuterDock.Bottom;

        // Parented by UpdateGemPass only while a claim is available.
        mGemPassClaimHighlight = new FGameObjectNode(cHomePageChestHighlightFX);

        mGemPassIcon = new FSprite(name + ".GemPassClaimForeground", "StoreGemPass.png");
        mGemPassIcon.SetParent(mGemPassButton);

        mGemPassButtonTitle = new FLabel(name + ".GemPassClaimTitle", "DefaultStyleStroke", FLoc.GetString("GemPass.Claim.VisibleName"), 36, true, true);
        mGemPassButtonTitle.Color = FColorNames.Get("UITitle");
        mGemPassButtonTitle.SetParent(mGemPassButton);

        mGemPassText = new FLabel(name + ".GemPassClaimText", "DefaultStyleStroke", string.Empty, 36, true, true);
        mGemPassText.Color = FColorNames.Get("UIBody");
        mGemPassText.SetParent(mGemPassButton);

        // Only the first reward chest is tracked by this page. When the list is null or empty,
        // mSnackBoxID stays empty.
        List<FRewardChest> chests = FMeta.RewardChestManager.RewardChests;
        if (chests != null && chests.Count > 0)
            mSnackBoxID = chests[0].Name;

        mSnackBoxButton = new FUIButton(name + ".SnackBoxButton");
        mSnackBoxButton.SetBackground("InkCrateBG.png");
        mSnackBoxButton.SetForeground("OpenPackBorder3.png");
        mSnackBoxButton.AddHandleRelease(HandleSnackBoxButton);
        mSnackBoxButton.SetText(string.Empty, "DefaultStyleLight");
        mSnackBoxButton.JustifyText(FNode.Sides.Top, FNode.Sides.Left);

        // Tooltip
        mSnackBoxButton.ClearTooltip();
        mSnackBoxButton.AddTooltipTextLine("FreeChestButton.Rollover.Title", true, FUI.Colors.UITitle);
        mSnackBoxButton.AddTooltipTextLine("FreeChestButton.Rollover.Details", true, FUI.Colors.UIBody);
        mSnackBoxButton.TooltipDock = OuterDock.Bottom;

        // Attached and detached by UpdateSnackBox on each change of claimable state.
        mSnackBoxHighlight = new FGameObjectNode(cHomePageChestHighlightFX);

        mSnackBoxIcon = new FSprite(name + ".SnackBoxForeground", "InkCrate.png");
        mSnackBoxIcon.SetParent(mSnackBoxButton);

        mSnackBoxTitle = new FLabel(name + ".SnackBoxTitle", "DefaultStyleStroke", FLoc.GetString("Store.VisibleName.RewardChest01.Split"), 36, true, true);
        mSnackBoxTitle.Color = FColorNames.Get("UITitle");
        mSnackBoxTitle.SetParent(mSnackBoxButton);

        mSnackBoxText = new FLabel(name + ".SnackBoxText", "DefaultStyleStroke", string.Empty, 24, true, true);
        mSnackBoxText.Color = FColorNames.Get("UIBody");
        mSnackBoxText.SetParent(mSnackBoxButton);

        // This badge is parented only while the chest can be claimed and always shows "1".
        FApp.HUD.AllocateNewCount(Name + ".SnackBoxNotif", out mSnackBoxCountText, out mSnackBoxCountBackground);
        mSnackBoxCountBackground.SetParent(mSnackBoxButton);

        // Horizontal stack for the reward buttons with 16 units between children, parented under
        // the whole-page node.
        mBottomButtons = new FNodeStack(name + ".BottomButtons", FNodeStack.Modes.Horizontal, 16f);
        mBottomButtons.SetParent(this.mWholeNode);

        mCraftingSimple = new FPanelCraftingSimple(this.mWholeNode, Name + ".CraftingSimple", 3);
        mCraftingCollectHighlight = new FGameObjectNode(cHomePageChestHighlightFX);

        // Uses the shared FRandom.Generic generator rather than a page-owned seed.
        mAvatarEventRandom = FRandom.Generic;

        // The dialog is only constructed here; ShowMatchmakingStuff pushes it when the server
        // enters the Matchmaking state.
        mMatchmakingDialog = new FPageMatchmaking("MatchmakingDialog", this.HandleCancelMatchmaking);

        // These subscriptions make server state changes drive the deck buttons and matchmaking
        // dialog, even for changes that start outside this page.
        FApp.ServerGameManager.CurrentStateChangedEvent += OnServerGameManagerCurrentStateChangedEvent;
        FApp.ServerGameManager.AllowCancelChangedEvent += OnServerGameManagerAllowCancelChangedEvent;

        // Starts empty and is filled only by QueueUnopenedIAPPacks.
        UnopenedIAPPacks = new List<FPlayerPack>();
    }

    public bool IsInPVP
    {
        // True only after AddTabs has registered the PVP mode and that mode is selected.
        get { return mMode == mModePVP; }
    }

    public bool IsInServerMatchmaking
    {
        // Reads the server game manager's state directly, so it is accurate even before the
        // state-changed event has been handled here.
        get { return FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking; }
    }

    public FPanelPlayDeck PlayDeck { get { return this.mPlayDeck; } }

    public FUIButton OpenPackButton { get { return this.mOpenPackButton; } }

    public FUIButton OfferButton { get { return mOfferButton; } }

    public FPanelCraftingSimple CraftingPanel { get { return this.mCraftingSimple; } }

    //------------------------------------------------------
    protected override void AddTabs()
    {
        // The only mode this page registers; its id is kept for later comparisons with mMode.
        mModePVP = AddMode("PVP");
    }

    //---------------------------------------------------------------------
    public FUIToggleButton AllocateToggle(string name, string text, bool initialValue, Action<FUIButton, FTouch> handler)
    {
        FUIToggleButton toggle = new FUIToggleButton(name);
        toggle.SetForeground("ButtonOn.png");
        toggle.SetForegroundUnchecked("ButtonOff.png");
        toggle.AddHandleRelease(handler);
        toggle.SetText(text, "DefaultStyleLight", 36, 300f, false, 32F);

        toggle.Checked = initialValue;

        return toggle;
    }

    /// <summary>
    /// Three outcomes: launch the GoldVideo when its status is Available; otherwise show the limit
    /// dialog with a countdown when mSecUntilNextClaim is positive; otherwise show the generic
    /// unavailable dialog.
    /// </summary>
    protected void HandleWatchGoldVideoButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        if (FPageIronSourceVideoBackground.GetIronSourceVideoStatus("GoldVideo") == IronSourceVideoStatus.Available)
        {
            FPageIronSourceVideoBackground.LaunchIronSourceVideo("GoldVideo");
        }
        else if (mSecUntilNextClaim > 0f)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("IronSource.VideoLimitExceeded"), FLoc.Format("IronSource.NextVideoAvailableIn.Format", FGameUtil.LocalizedTimeIntervalToShortString(mSecUntilNextClaim, 2, false, 1, 1, 1, 1, 1)), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
        }
        else
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("IronSource.IronSourceUnavailable.Title"), FLoc.GetString("IronSource.IronSourceUnavailable.Description.Android"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
        }
    }

    //-------------------------
    protected override bool TabHasNewThing(int modeID)
    {
        if (FApp.PlayerMeta == null)
        {
            return false;
        }

        if (modeID == mModePVP)
        {
            return FApp.PlayerMeta.HasNewFeature(PlayerFeatures.PVP);
        }

        return false;
    }

    /// <summary>
    /// Badge total for the page. It adds every unopened pack, each reward chest whose cooldown has
    /// passed (when that feature is available), one for a completed duel chest, and one for a
    /// completed TQLogin7 quest. Example: 2 packs, one chest off cooldown, a complete duel chest
    /// and no ready quest give 4.
    /// </summary>
    public override int GetNewStuffCount()
    {
        int retVal = 0;

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
        {
            return retVal;
        }

        // Packs
        if (playerMeta.Packs != null)
        {
            retVal += playerMeta.Packs.Count;
        }

        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.MealtimeChests))
        {
            // Reward Chests
            for (int i = 0; i < FMeta.RewardChestManager.RewardChests.Count; i++)
            {
                FRewardChest chest = FMeta.RewardChestManager.RewardChests[i];

                // A chest counts as soon as its cooldown time is at or before the current UTC
                // time; a cooldown equal to now already counts.
                bool cooldownComplete = (playerMeta.GetCooldown(chest.Name) <= DateTime.UtcNow);
                if (cooldownComplete)
                    retVal++;
            }
        }

        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DuelChests))
        {
            FDuelChest duelChestProto = null;
            // Only the returned state matters here; the duel chest proto comes back through the
            // out parameter and is not used.
            FPlayerMeta.DuelChestState state = playerMeta.GetDuelChestState(out duelChestProto);
            if (state == FPlayerMeta.DuelChestState.Complete)
                retVal++;
        }

        // Welcome week quest
        FQuest tutorialQuest = playerMeta.Quests.FirstOrDefault(x => x.Quest.Name.StartsWith("TQLogin7") && !x.OnCooldown);
        // Only the first quest that starts with TQLogin7 and is not on cooldown is checked, so
        // this adds at most one.
        if (tutorialQuest != null && tutorialQuest.Complete)
            retVal++;

        return retVal;
    }

    //------------------------------------------------------
    protected bool LayoutDebugPregameButtons(FNode parentNode)
    {
        bool showStuff = false;

        if (!showStuff)
        {
            mNodeDebug.Unparent();
            return false;
        }

        // Parent
        if (mNodeDebug.Parent != parentNode)
        {
            mNodeDebug.Unparent();
            mNodeDebug.SetParent(parentNode);
        }

        mDebugButtonList.UpdateSizes(new Vector2(200, 500), new Vector2(200f, 96f), Vector2.zero);
        mDebugButtonList.ItemMargin = new Vector2(0f, 0f);

        mNodeDebug.DockInside(parentNode, InnerDock.BottomLeft, new Vector2(200, 500), 0f, 16f);

        mSlideButton.DockOutside(mNodeDebug, OuterDock.Top, 64f, 64f);

        // Map
        mSkirmishMapButton.SetText(FLoc.Format("Solo.ButtonMap", GetSkirmishMapVisibleName()));

        if (mDebugButtonList.NumberItems > 0)
        {
            mDebugButtonList.LayoutListContents(true);
            mDebugButtonList.StopMovement();
            mDebugButtonList.ScrollToTop();
        }

        return true;
    }

    /// <summary>
    /// Lays out the deck panel at 1100 x 600, docks it centred with the given offset, fills it with
    /// a deck, and sets the play button label.
    /// </summary>
    protected void LayoutPlayDeck(FNode parentNode, Vector2 offset)
    {
        mPlayDeckSize = new Vector2(1100, 600);
        mPlayDeck.LayoutHomePage(mPlayDeckSize);

        // Parent
        if (mPlayDeck.Parent != parentNode)
        {
            mPlayDeck.Unparent();
            mPlayDeck.SetParent(parentNode);
        }

        mPlayDeck.DockInside(parentNode, InnerDock.Center, mPlayDeck.Size, offset);

        // Fill deck
        bool deckFilled = false;

        if (FApp.PlayerMeta != null)
        {
            // Defaults to the player's current deck.
            FSimDeck simDeck = FApp.PlayerMeta.GetCurrentSimDeck();

            if (FApp.ServerGameManager != null)
            {
                string committedDeckName = FApp.ServerGameManager.CommittedDeckName;
                // While matchmaking, the panel shows the deck named by CommittedDeckName rather
                // than the current selection.
                if (IsMatchmaking(false))
                {
                    simDeck = FApp.PlayerMeta.GetSimDeck(committedDeckName);
                }
            }

            // Only a full deck is shown. A missing or partial deck falls through to Fill(null),
            // which leaves the panel with no deck.
            if (simDeck != null && simDeck.GetIsDeckFull())
            {
                mPlayDeck.Fill(simDeck, true);

                deckFilled = true;
            }
        }

        if (!deckFilled)
        {
            mPlayDeck.Fill(null, true);
        }

        mPlayDeckLocal = false;
        // The local flag is recomputed on every layout and stays false outside Practice mode.
        if (mGameMode == GameModes.Practice)
        {
            mPlayDeckLocal = CalculatePlayDeckLocal();
        }

        // Four labels come from two flags. Before FakePVPsDone the Practice strings are used;
        // after it the Duel strings are used; each has a Local variant chosen by mPlayDeckLocal.
        if (!FApp.FakePVPsDone())
        {
            if (mPlayDeckLocal)
            {
                mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButtonPracticeLocal"));
            }
            else
            {
                mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButtonPractice"));
            }
        }
        else
        {
            if (mPlayDeckLocal)
            {
                mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButtonLocal"));
            }
            else
            {
                mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButton"));
            }
        }
    }

    /// <summary>
    /// Shows the locked message on a 1024 x 256 panel centred in mContents. A level above the
    /// highest player level means no level unlocks the feature, so the release text is used
    /// instead. Example: with MaxLevel 30, level 31 shows the release text and level 12 shows the
    /// until-level text.
    /// </summary>
    protected void TurnOnFeatureLockedLabel(int lockedUntilLevel)
    {
        this.mFeatureLockedBackground.DockInside(mContents, InnerDock.Center, 1024f, 256f);
        this.mFeatureLockedBackground.SetParent(mContents);

        if (lockedUntilLevel > FMetaProtoPlayerLevelManager.MaxLevel)
            this.mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedRelease");
        else
            this.mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedUntilLevel", lockedUntilLevel);

        this.mFeatureLockedLabel.DockInside(mFeatureLockedBackground, InnerDock.Center, 1024f, 128f);
        this.mFeatureLockedLabel.SetParent(mFeatureLockedBackground);

        // The unavailable label shares the background, so it is removed to keep only one message
        // visible.
        this.mFeatureUnavailableLabel.Unparent();
    }

    /// <summary>
    /// Counterpart of TurnOnFeatureLockedLabel: the same background, with the unavailable label in
    /// place of the locked one.
    /// </summary>
    public void TurnOnFeatureUnavailableLabel()
    {
        this.mFeatureLockedBackground.DockInside(mContents, InnerDock.Center, 1024f, 256f);
        this.mFeatureLockedBackground.SetParent(mContents);

        this.mFeatureLockedLabel.Unparent();
        
        this.mFeatureUnavailableLabel.DockInside(mFeatureLockedBackground, InnerDock.Center, 1024f, 128f);
        this.mFeatureUnavailableLabel.SetParent(mFeatureLockedBackground);
    }

    //------------------------------------------------------
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        if (mNodeDebug.OnStage)
        {
            mNodeDebug.MoveToTop();
        }
    }

    //------------------------------------------------------
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        
        RemoveAllActions();

        // Each tracked avatar node is cleaned up before the list is emptied, so none are left
        // behind after the page leaves the stage.
        foreach (FNode node in mAvatarEventItems)
        {
            FNode.Cleanup(node);
        }
        mAvatarEventItems.Clear();
    }

    /// <summary>
    /// Per-frame refresh. The quest button update runs before the base update; the rest need
    /// PlayerMeta and are skipped until it exists. UpdateOfferButton runs last because it may call
    /// LayoutContent.
    /// </summary>
    protected override void HandleUpdate()
    {
        UpdateWelcomeWeek();

        base.HandleUpdate();

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
        {
            return;
        }

        UpdateSnackBox();
        UpdatePunchChest();
        UpdateGemPass();
        UpdateCrafting();
        RefreshWatchVideoButton();

        UpdateOfferButton(playerMeta);
    }

    /// <summary>
    /// Only acts while LayoutContent has the quest button parented. With no active TQLogin7 quest,
    /// it hides the button once the final quest in the series shows up in the completed-quest
    /// stats. Otherwise it styles the button as ready or counting down.
    /// </summary>
    private void UpdateWelcomeWeek()
    {
        if (!this.mWelcomeWeekButton.HasParent)
            return;

        FQuest quest = FApp.PlayerMeta.Quests.FirstOrDefault(x => x.Quest.Name.StartsWith("TQLogin7") && !x.OnCooldown);
        if (quest == null)
        {
            // Looked up by DBID so the check works after the active quest list no longer contains
            // the series.
            FProtoQuest lastQuest = FMeta.QuestManager.GetQuestByDBID(cLastWWQuestDBID);
            IPlayerStats playerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
            ulong completedTimes = 0;
            // Only the presence of the key matters; the completion count in completedTimes is not
            // examined.
            if (playerStats.QuestsCompleted.TryGetValue(lastQuest.Name, out completedTimes))
            {
                this.mWelcomeWeekButton.Unparent();
            }
            
            return;
        }
        else if (quest.Complete || quest.QuestTimeRemaining().TotalSeconds < 0)
        {
            this.mWelcomeWeekCountText.Text = "1";
            this.mWelcomeWeekCountText.Visible = true;
            this.mWelcomeWeekCountBackground.Visible = true;
            this.mWelcomeWeekButton.SetBackground("InkCrateBG.png");
            this.mWelcomeWeekText.Text = FLoc.GetString("HomePage.WelcomeWeekButton.Ready");
            this.mWelcomeWeekHighlight.SetParent(this.mWelcomeWeekButton);
            this.mWelcomeWeekHighlight.MoveToBottom();
        }
        else
        {
            this.mWelcomeWeekCountText.Visible = false;
            this.mWelcomeWeekCountBackground.Visible = false;
            this.mWelcomeWeekButton.SetBackground("InkCrateBG.Grey.png");
            // The countdown shows remaining quest time, formatted to at most two units.
            this.mWelcomeWeekText.Text = FGameUtil.LocalizedTimeIntervalToShortString((float)quest.QuestTimeRemaining().TotalSeconds, 2, false, 1, 1, 1, 1, 1);
            this.mWelcomeWeekHighlight.Unparent();
        }
    }

    /// <summary>
    /// Keeps the offer button's countdown current, then relayouts only when the show or hide
    /// decision changes.
    /// </summary>
    private void UpdateOfferButton(FPlayerMeta playerMeta)
    {
        // ShouldShowOfferButton also runs the Setup methods, so this call re-picks the offer and
        // rewrites mOfferState and the button visuals every frame.
        bool canShow = ShouldShowOfferButton();
       
        if (canShow)
        {
            if (mOfferState == OfferStates.StarterPack || mOfferState == OfferStates.CarePackage)
            {
                // Starter and care-package offers share one expiration time on PlayerMeta.
                TimeSpan expirationLeft = playerMeta.StarterPackExpiration - DateTime.UtcNow;

                string strTimeLeft = string.Empty;
                // Uses the largest whole unit. Example: 2 days 5 hours gives the plural days key
                // with 2, exactly 1 day gives the singular key, and 0 days 3 hours 20 minutes
                // gives 3 hours. Under one second this path writes 0 seconds.
                if (expirationLeft.Days >= 1)
                {
                    if (expirationLeft.Days > 1)
                    {
                        strTimeLeft = FLoc.Format("Countdown.DaysLeft", expirationLeft.Days);
                    }
                    else
                    {
                        strTimeLeft = FLoc.Format("Countdown.DaysLeft.Singular", expirationLeft.Days);
                    }
                }
                else if (expirationLeft.Hours >= 1)
                {
                    strTimeLeft = FLoc.Format("Countdown.HoursLeft", expirationLeft.Hours);
                }
                else if (expirationLeft.Minutes >= 1)
                {
                    strTimeLeft = FLoc.Format("Countdown.MinutesLeft", expirationLeft.Minutes);
                }
                else if (expirationLeft.Seconds >= 1)
                {
                    strTimeLeft = FLoc.Format("Countdown.SecondsLeft", expirationLeft.Seconds);
                }
                else
                {
                    strTimeLeft = FLoc.Format("Countdown.SecondsLeft", 0);
                }
                mOfferButtonText.Text = FLoc.Format("HomePage.StarterPack.Button", strTimeLeft);
            }
        }

        // Layout adds or removes the offer button from the bottom stack, so it must rerun only on
        // a visibility flip, not every frame.
        if (mShowOfferButton == false && canShow)
        {
            mShowOfferButton = true;
            this.LayoutContent();
        }
        else if (mShowOfferButton == true && canShow == false)
        {
            mShowOfferButton = false;
            this.LayoutContent();
        }
    }

    /// <summary>
    /// Restyles the gem pass button every frame from PlayerMeta.GemPass and records the claim state
    /// that HandleGemPassClaim checks. It runs whether or not the button is currently stacked.
    /// </summary>
    private void UpdateGemPass()
    {
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null || this.mGemPassButton == null)
            return;

        int secondsLeft = 0;
        int daysLeft = 0;
        DateTime now = FApp.UtcNow;

        // DetermineClaimStatus reports whether a claim is open now and, through secondsLeft, how
        // long until the next one.
        bool claimAvailable = playerMeta.GemPass.DetermineClaimStatus(now, out secondsLeft, out daysLeft);
        if (!claimAvailable)
        {
            this.mGemClaimUIState = UIChestState.NotReady;
            this.mGemPassClaimHighlight.Unparent();
            this.mGemPassButton.SetBackground("InkCrateBG.Grey.png");
            // secondsLeft is turned into the float seconds that the time formatter takes.
            TimeSpan time = new TimeSpan(0, 0, secondsLeft);
            float fSecondsLeft = Mathf.Ceil((float)time.TotalSeconds);
            this.mGemPassText.Text = FGameUtil.LocalizedTimeIntervalToShortString(fSecondsLeft, 2, false, 1, 1, 1, 1, 1);
        }
        else
        {
            // The Ready state is what lets HandleGemPassClaim process the claim instead of just
            // opening the gem pass page.
            this.mGemClaimUIState = UIChestState.Ready;
            this.mGemPassButton.SetBackground("InkCrateBG.png");
            this.mGemPassText.Text = FLoc.GetString("GemPass.ClaimReady");
            this.mGemPassClaimHighlight.SetParent(this.mGemPassButton);
            this.mGemPassClaimHighlight.MoveToBottom();
        }
    }

    /// <summary>
    /// Only the first active crafting station is checked; the highlight is shown while that one is
    /// complete.
    /// </summary>
    private void UpdateCrafting()
    {
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null || mCraftingSimple == null)
            return;

        FCraftingStation complete = playerMeta.GetActiveCraftingStations().FirstOrDefault();
        if (complete != null && complete.Complete)
        {
            mCraftingCollectHighlight.SetParent(mCraftingSimple);
            mCraftingCollectHighlight.MoveToBottom();
        }
        else if (mCraftingCollectHighlight.HasParent)
            mCraftingCollectHighlight.Unparent();
    }

    /// <summary>
    /// Drives the reward-chest button. Without the feature, or when the chest is not available, the
    /// button is removed and the cached state reset. Otherwise the claimable flag and the text are
    /// updated every frame, while the heavier restyling happens only when the claimable state
    /// changes.
    /// </summary>
    private void UpdateSnackBox()
    {
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
            return;

        if (this.mSnackBoxButton != null)
        {
            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.MealtimeChests))
            {
                FRewardChest rewardChest = FMeta.RewardChestManager.GetRewardChest(this.mSnackBoxID);
                // If the chest id does not resolve, nothing is changed this frame and the button
                // keeps its previous look.
                if (rewardChest != null)
                {
                    bool isAvailable = FRewardChest.GetIsAvailable(playerMeta, this.mSnackBoxID);
                    if (isAvailable)
                    {
                        // Claimable once the cooldown time is at or before now (UTC).
                        this.mCanClaimSnackBox = (FApp.PlayerMeta.GetCooldown(rewardChest.Name) <= DateTime.UtcNow);
                        if (this.mCanClaimSnackBox)
                        {
                            mSnackBoxText.Text = FLoc.GetString("Store.ClaimButton");
                        }
                        else
                        {
                            // While cooling down, the text shows the cooldown's remaining time,
                            // refreshed every frame.
                            mSnackBoxText.Text = FApp.PlayerMeta.GetCooldown(rewardChest.Name).GetTimeLeft();
                        }

                        UIChestState curr = this.mCanClaimSnackBox ? UIChestState.Ready : UIChestState.NotReady;
                        // The first pass after NotSet always restyles. After that, reparenting the
                        // highlight and badge happens only on a real change between Ready and
                        // NotReady.
                        if (curr != this.mSnackBoxUIState)
                        {
                            if (this.mCanClaimSnackBox)
                            {
                                this.mSnackBoxButton.SetBackground("InkCrateBG.png");
                                this.mSnackBoxHighlight.SetParent(this.mSnackBoxButton);
                                this.mSnackBoxHighlight.MoveToBottom();
                                this.mSnackBoxIcon.SetSprite("InkCrate.png");
                                this.mSnackBoxCountBackground.SetParent(this.mSnackBoxButton);
                                this.mSnackBoxCountText.Text = "1";
                                this.mSnackBoxUIState = curr;
                            }
                            else
                            {
                                this.mSnackBoxHighlight.Unparent();
                                this.mSnackBoxButton.SetBackground("InkCrateBG.Grey.png");
                                this.mSnackBoxIcon.SetSprite("InkCrate.Grey.png");
                                this.mSnackBoxCountBackground.Unparent();
                                this.mSnackBoxUIState = curr;
                            }
                        }
                    }
                    else
                    {
                        this.mSnackBoxButton.Unparent();
                        // Resetting to NotSet forces a full restyle the next time the chest
                        // becomes available, whatever state was cached before.
                        this.mSnackBoxUIState = UIChestState.NotSet;
                    }
                }
            }
            else
            {
                this.mSnackBoxButton.Unparent();
                this.mSnackBoxUIState = UIChestState.NotSet;
            }
        }
    }

    private void UpdatePunchChest()
    {
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
            return;
    }

    /// <summary>
    /// Picks which offer, if any, the button shows. With FConfig.UseSteam only the steam pack path
    /// is considered. Otherwise the starter or care package comes first, then a discounted sale
    /// item. Each Setup call that succeeds also sets mOfferState and the button's sprite and text.
    /// </summary>
    protected bool ShouldShowOfferButton()
    {
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
        {
            return false;
        }

        if (FConfig.UseSteam)
        {
            FTangoSession session = FApp.MetaManager.GetSession();
            // A steam session must exist, the pack must not be claimed yet, and the blade page
            // must report it available; any failing check hides the button.
            if (session != null && !session.HasClaimedSteamPack && FApp.HUD.PageBlade.IsSteamPackAvailable())
            {
                return SetupSteamPack(playerMeta);
            }
            else
            {
                return false;
            }
        }

        DateTime now = DateTime.UtcNow;
        if (CheckForStarterPacks(playerMeta, now))
        {
            return true;
        }

        if (SetupSaleItem(playerMeta))
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Gate for the time-limited starter offers. It needs a meta manager, the StarterPack feature
    /// unlocked, an expiration that has been set and is not yet past. Then the starter pack is
    /// tried before the care package, so the care package shows only once StarterPack01 has been
    /// bought.
    /// </summary>
    protected bool CheckForStarterPacks(FPlayerMeta playerMeta, DateTime now)
    {
        FMetaManager metaManager = playerMeta.MetaManager;
        if (metaManager == null)
        {
            return false;
        }

        if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.StarterPack))
        {
            return false;
        }

        // DateTime.MinValue means no expiration has been assigned, so no starter offer applies.
        if (playerMeta.StarterPackExpiration == DateTime.MinValue)
        {
            return false;
        }

        // Compared against the caller's now, so one frame uses a single timestamp for both this
        // check and the countdown text.
        if (now > playerMeta.StarterPackExpiration)
        {
            return false;
        }

        if (SetupStarterPack(playerMeta, metaManager, now))
        {
            return true;
        }

        if (SetupCarePackage(playerMeta, metaManager, now))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unconditional: the caller has already checked session and availability, so this only sets
    /// the state, sprite and label and returns true.
    /// </summary>
    protected bool SetupSteamPack(FPlayerMeta playerMeta)
    {
        mOfferState = OfferStates.SteamPack;
        mOfferButtonForeground.SetSprite("StarterPack001.png");
        mOfferButtonText.Text = FLoc.GetString("SteamPack01.OfferButton");

        return true;
    }

    /// <summary>
    /// Offered only until StarterPack01 appears in the bought-packs stats with a count of at least
    /// one.
    /// </summary>
    protected bool SetupStarterPack(FPlayerMeta playerMeta, FMetaManager metaManager, DateTime now)
    {
        Dictionary<string, UInt64> boughtDict = metaManager.GetStatsManager().PlayerStatsReadable.CardPacksBought;
        if (boughtDict.ContainsKey("StarterPack01") && boughtDict["StarterPack01"] >= 1)
        {
            return false;
        }

        mOfferState = OfferStates.StarterPack;
        mOfferButtonForeground.SetSprite("StarterPack001.png");
        mOfferButtonText.Text = GetOfferButtonTimeLeftBasedOnStarterPackExpiration(playerMeta, now);

        return true;
    }
    
    /// <summary>
    /// Same rule as SetupStarterPack, keyed on StarterPack02 and shown with the CarePackage sprite.
    /// </summary>
    protected bool SetupCarePackage(FPlayerMeta playerMeta, FMetaManager metaManager, DateTime now)
    {
        Dictionary<string, UInt64> boughtDict = metaManager.GetStatsManager().PlayerStatsReadable.CardPacksBought;
        if (boughtDict.ContainsKey("StarterPack02") && boughtDict["StarterPack02"] >= 1)
        {
            return false;
        }
        
        mOfferState = OfferStates.CarePackage;
        mOfferButtonForeground.SetSprite("CarePackage.png");
        mOfferButtonText.Text = GetOfferButtonTimeLeftBasedOnStarterPackExpiration(playerMeta, now);

        return true;
    }

    /// <summary>
    /// Builds the offer label from the time left before the starter expiration, using the largest
    /// whole unit. Example: 1 day 3 hours gives the singular days key with 1. When less than one
    /// second is left, no branch matches and the label gets an empty time string.
    /// </summary>
    private string GetOfferButtonTimeLeftBasedOnStarterPackExpiration(FPlayerMeta playerMeta, DateTime now)
    {
        TimeSpan expirationLeft = playerMeta.StarterPackExpiration - now;

        string strTimeLeft = string.Empty;
        if (expirationLeft.Days >= 1)
        {
            if (expirationLeft.Days > 1)
            {
                strTimeLeft = FLoc.Format("Countdown.DaysLeft", expirationLeft.Days);
            }
            else
            {
                strTimeLeft = FLoc.Format("Countdown.DaysLeft.Singular", expirationLeft.Days);
            }
        }
        else if (expirationLeft.Hours >= 1)
        {
            strTimeLeft = FLoc.Format("Countdown.HoursLeft", expirationLeft.Hours);
        }
        else if (expirationLeft.Minutes >= 1)
        {
            strTimeLeft = FLoc.Format("Countdown.MinutesLeft", expirationLeft.Minutes);
        }
        else if (expirationLeft.Seconds >= 1)
        {
            strTimeLeft = FLoc.Format("Countdown.SecondsLeft", expirationLeft.Seconds);
        }

        return FLoc.Format("HomePage.StarterPack.Button", strTimeLeft);
    }

    /// <summary>
    /// Scans SoftCurrencyItems in list order and picks the first item that is for sale with a
    /// positive discount. Example: if item A has no discount and item B is 25% off, B is chosen and
    /// the label shows its store name and 25. Null entries are skipped.
    /// </summary>
    protected bool SetupSaleItem(FPlayerMeta playerMeta)
    {
        if (playerMeta == null)
        {
            return false;
        }

        FMetaManager metaManager = playerMeta.MetaManager;
        if (metaManager == null)
        {
            return false;
        }

        if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Store))
        {
            return false;
        }

        List<FMetaProtoPack> itemsList = FMetaProtoPackManager.SoftCurrencyItems;
        if (itemsList == null)
        {
            return false;
        }
        int count = itemsList.Count;
        for (int i = 0; i < count; i++)
        {
            FMetaProtoPack currentMetaPackItem = itemsList[i];
            if (currentMetaPackItem == null)
            {
                continue;
            }

            // Purchase info is computed for a quantity of one.
            FMetaProtoPackManager.ItemPurchaseInfo purchaseInfo = FMetaProtoPackManager.GetItemPurchaseInfo(metaManager, currentMetaPackItem, 1);
            if (purchaseInfo.ItemAvailableForSale)
            {
                if (purchaseInfo.PercentDiscount > 0)
                {
                    mOfferState = OfferStates.SaleItem;
                    mOfferButtonForeground.SetSprite(currentMetaPackItem.StoreImage);
                    mOfferButtonText.Text = FLoc.Format("OfferButton.Sale", FLoc.GetString(currentMetaPackItem.StoreName), purchaseInfo.PercentDiscount);
                    mSaleItem = currentMetaPackItem;
                    return true;
                }
            }
        }

        return false;
    }

    //------------------------------------------------------
    public override void SetPageDepth(int depth)
    {
        base.SetPageDepth(depth);
        mPlayDeck.SetPageDepth(this.mPageDepth);
    }

    /// <summary>
    /// Rebuilds the page between StartLayoutContentNode and FinishLayoutContentNode. ManualServer
    /// and Campaign modes show only the debug area. The default branch lays out crafting, the
    /// watch-video anchor and the bottom button stack. The deck panel is laid out last unless a
    /// feature message replaced it, and the draw order is then fixed: deck, debug panel, tabs.
    /// </summary>
    protected override void LayoutContent()
    {
        StartLayoutContentNode();

        // Reward buttons are 276 x 200, the offer button is a wider 416 x 200, and pack icons are
        // 180 x 180.
        Vector2 highlightButtonSize = new Vector2(276f, 200f);
        Vector2 offerButtonSize = new Vector2(416, 200);
        Vector2 highlightIconSize = new Vector2(180, 180);
        
        bool doDeck = true;

        switch (mGameMode)
        {
            case GameModes.ManualServer:
                {
                    // These modes never show a feature message, so all three message nodes are
                    // detached.
                    this.mFeatureLockedBackground.Unparent();
                    this.mFeatureLockedLabel.Unparent();
                    this.mFeatureUnavailableLabel.Unparent();
                    this.LayoutDebugPregameButtons(this.mWholeNode);
                }
                break;
            case GameModes.Campaign:
                {
                    this.mFeatureLockedBackground.Unparent();
                    this.mFeatureLockedLabel.Unparent();
                    this.mFeatureUnavailableLabel.Unparent();
                    this.LayoutDebugPregameButtons(this.mWholeNode);
                }
                break;
            default:
                {
                    bool isPVPAvailable = false;
                    int pvpLevel = -1;

                    if (isPVPAvailable)
                    {
                        TurnOnFeatureUnavailableLabel();
                        doDeck = false;
                    }
                    else if (pvpLevel != -1)
                    {
                        // The locked message takes the place of the deck and of both the bottom
                        // stack and the crafting panel.
                        TurnOnFeatureLockedLabel(pvpLevel);
                        doDeck = false;

                        mBottomButtons.Unparent();
                        mCraftingSimple.Unparent();
                    }
                    else
                    {
                        this.mFeatureLockedBackground.Unparent();
                        this.mFeatureUnavailableLabel.Unparent();
                        this.mFeatureLockedLabel.Unparent();

                        this.LayoutDebugPregameButtons(this.mWholeNode);

                        // Crafting width is the spindle width plus 112, and height is the deck
                        // height minus 200. Example: a 200-wide spindle and a 600-high deck give
                        // 312 x 400. The deck size here comes from the previous LayoutPlayDeck
                        // call, because this pass lays out the deck further down.
                        Vector2 craftingSimpleSize = new Vector2(FApp.HUD.PageBlade.SpindleSize.x + 112, mPlayDeck.Size.y - 200);
                        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Crafting))
                        {
                            this.mCraftingSimple.SetParent(mWholeNode);
                            this.mCraftingSimple.DockInside(mWholeNode, InnerDock.Right, craftingSimpleSize, 16f, 0f);
                            // The highlight is docked with a ratio of the panel size to the
                            // reward-button size, matching the (1, 1) ratio used on 276 x 200
                            // buttons. Example: 312 x 400 gives about (1.13, 2).
                            this.mCraftingCollectHighlight.DockInside(mCraftingSimple, InnerDock.Center, new Vector2(craftingSimpleSize.x / highlightButtonSize.x, craftingSimpleSize.y / highlightButtonSize.y), 0f, 0f);
                            this.mCraftingSimple.Layout(craftingSimpleSize);
                        }
                        else
                        {
                            this.mCraftingSimple.Unparent();
                            this.mCraftingCollectHighlight.Unparent();
                        }

                        this.mBottomButtons.SetParent(this.mWholeNode);

                        // The stack fills the width not taken by crafting and is shifted left by
                        // half the spindle width. The only difference on iPhone X is a bottom
                        // inset of 16 instead of 4.
                        if (FApp.OnIPhoneX())
                        {
                            this.mBottomButtons.DockInside(mWholeNode, InnerDock.Bottom, new Vector2(mWholeNodeSize.x - craftingSimpleSize.x, highlightButtonSize.y), -FApp.HUD.PageBlade.SpindleSize.x / 2f, 16f);
                        }
                        else
                        {
                            this.mBottomButtons.DockInside(mWholeNode, InnerDock.Bottom, new Vector2(mWholeNodeSize.x - craftingSimpleSize.x, highlightButtonSize.y), -FApp.HUD.PageBlade.SpindleSize.x / 2f, 4f);
                        }
                        
                        // The stack is emptied and refilled on every layout, so whether a button
                        // is stacked depends only on the conditions checked below.
                        this.mBottomButtons.ClearStack(false);

                        // OpenPack
                        this.mOpenPackHighlight.DockInside(mOpenPackButton, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f);
                        this.mOpenPackIcon.DockInside(mOpenPackButton, InnerDock.TopLeft, highlightIconSize, -32f, 12f);
                        this.mOpenPackIcon.Rotation = -10f;
                        this.mOpenPackText.DockInside(mOpenPackButton, InnerDock.Right, new Vector2(highlightButtonSize.x - 64f, 96f), 0f, 0f);
                        this.mOpenPackCountBackground.DockInside(mOpenPackButton, InnerDock.TopRight, new Vector2(48, 48), 0f, 0f);
                        this.mOpenPackNoPacksText.DockInside(mOpenPackButton, InnerDock.Right, new Vector2(highlightButtonSize.x - 128f, highlightButtonSize.y - 32f), -16f, 0f);
                        // Refreshing before stacking makes the button's grey or active look match
                        // the current pack count on the same pass.
                        this.RefreshOpenPackButton();
                        this.mBottomButtons.StackChild(this.mOpenPackButton, highlightButtonSize);
                        
                        // GemPass
                        if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasGemPass())
                        {
                            this.mGemPassClaimHighlight.DockInside(mGemPassButton, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f);
                            this.mGemPassButtonTitle.DockInside(mGemPassButton, InnerDock.Top, highlightButtonSize.x - 128f, 96f, 24f, -24f);
                            this.mGemPassIcon.DockInside(mGemPassButton, InnerDock.Right, 136, 114, 16f, 12f);
                            this.mGemPassText.DockInside(mGemPassButton, InnerDock.Bottom, highlightButtonSize.x - 32f, 36, 0f, 15f);

                            this.mBottomButtons.StackChild(this.mGemPassButton, highlightButtonSize);
                        }
                        else
                            this.mGemPassButton.Unparent();

                        // WelcomeWeek
                        FQuest quest = FApp.PlayerMeta.Quests.FirstOrDefault(x => x.Quest.Name.StartsWith("TQLogin7") && !x.OnCooldown);
                        // Uses the same TQLogin7 query as UpdateWelcomeWeek. The button is stacked
                        // only while such a quest is active, and UpdateWelcomeWeek does nothing
                        // while it is detached.
                        if (quest != null)
                        {
                            this.mWelcomeWeekHighlight.DockInside(mWelcomeWeekButton, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f);
                            this.mWelcomeWeekButtonTitle.DockInside(mWelcomeWeekButton, InnerDock.Top, highlightButtonSize.x - 128f, 96f, 24f, -24f);
                            this.mWelcomeWeekIcon1.DockInside(mWelcomeWeekButton, InnerDock.Right, 160f, 160f, 20f, 0f);
                            this.mWelcomeWeekIcon2.DockInside(mWelcomeWeekButton, InnerDock.Right, 160f, 160f, 16f, 22f);
                            this.mWelcomeWeekIcon3.DockInside(mWelcomeWeekButton, InnerDock.Right, 160f, 160f, 24f, 12f);
                            this.mWelcomeWeekText.DockInside(mWelcomeWeekButton, InnerDock.Bottom, highlightButtonSize.x - 32f, 36, 0f, 15f);
                            this.mWelcomeWeekCountBackground.DockInside(mWelcomeWeekButton, InnerDock.TopRight, new Vector2(48, 48), 0f, 0f);

                            this.mBottomButtons.StackChild(this.mWelcomeWeekButton, highlightButtonSize);
                        }
                        else
                        {
                            this.mWelcomeWeekButton.Unparent();
                        }

                        // Snack box
                        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.MealtimeChests))
                        {
                            this.mSnackBoxHighlight.DockInside(mSnackBoxButton, InnerDock.Center, new Vector2(1f, 1f), 0f, 0f);
                            this.mSnackBoxTitle.DockInside(mSnackBoxButton, InnerDock.Top, highlightButtonSize.x - 128f, 96f, 24f, -24f);
                            this.mSnackBoxIcon.DockInside(mSnackBoxButton, InnerDock.Right, 136f, 148f, 16f, 24f);
                            this.mSnackBoxText.DockInside(mSnackBoxButton, InnerDock.Bottom, highlightButtonSize.x - 32f, 36f, 0f, 15f);
                            this.mSnackBoxCountBackground.DockInside(mSnackBoxButton, InnerDock.TopRight, new Vector2(48, 48), 0f, 0f);

                            this.mBottomButtons.StackChild(this.mSnackBoxButton, highlightButtonSize);
                        }
                        else
                        {
                            this.mSnackBoxButton.Unparent();
                        }

                        bool allowOffer = true;
                        // mShowOfferButton was set by UpdateOfferButton, so the offer button is
                        // stacked last, only when an offer was found.
                        if (allowOffer && this.mShowOfferButton)
                        {
                            this.mOfferButtonHighlight.DockInside(mOfferButton, InnerDock.Center, new Vector2(1.4f, 1f));
                            this.mOfferButtonHighlight.MoveToBottom();
                            this.mOfferButtonText.DockInside(mOfferButton, InnerDock.TopLeft, new Vector2(offerButtonSize.x - 200f, 140f), 24f, 0f);
                            // With FConfig.UseSteam, three fanned pack icons and a 172 foreground
                            // are used. The spinner is re-attached if a claim command is already
                            // in flight, so a relayout during a claim keeps it visible.
                            if (FConfig.UseSteam)
                            {
                                this.mOfferIcon1.DockInside(mOfferButton, InnerDock.Right, 128f, 128f, -65f, 48f);
                                this.mOfferIcon2.DockInside(mOfferButton, InnerDock.Right, 128f, 128f, -22f, 66f);
                                this.mOfferIcon3.DockInside(mOfferButton, InnerDock.Right, 128f, 128f, 24f, 59f);
                                this.mOfferButtonForeground.DockInside(mOfferButton, InnerDock.BottomRight, 172f, 172f);
                                this.mOfferSpinner.DockInside(mOfferButton, InnerDock.Center, new Vector2(110f, 110f));

                                if(FApp.HUD.PageBlade.HasSentClaimSteamPackCommand)
                                    this.mOfferSpinner.SetParent(mOfferButton);
                                else
                                    this.mOfferSpinner.Unparent();
                            }
                            else
                            {
                                this.mOfferIcon1.Unparent();
                                this.mOfferIcon2.Unparent();
                                this.mOfferIcon3.Unparent();
                                // Without the steam path the foreground fills the 200 x 200 corner
                                // and no icons or spinner are shown.
                                this.mOfferButtonForeground.DockInside(mOfferButton, InnerDock.BottomRight, 200f, 200f);
                                this.mOfferSpinner.Unparent();
                            }

                            this.mBottomButtons.StackChild(this.mOfferButton, offerButtonSize);
                        }
                        else
                        {
                            this.mOfferButton.Unparent();
                        }
                    }
                }
                break;
        }

        if (doDeck)
        {
            // The deck is shifted left by half the spindle width, matching the bottom stack's
            // offset.
            this.LayoutPlayDeck(this.mWholeNode, new Vector2(-FApp.HUD.PageBlade.SpindleSize.x / 2f, 0f));

            mPlayDeck.SetDeckButtonState(true);
            // The cancel or play button is chosen from the live server state, so a relayout during
            // matchmaking keeps the cancel button.
            if (IsInServerMatchmaking)
            {
                mPlayDeck.SwitchToCancelButton();
            }
            else
            {
                mPlayDeck.SwitchToPlayButton();
            }

            // The play button's state arguments differ only in the last two flags, chosen by
            // whether the PVP feature is available.
            bool showButtonPVP = FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PVP);
            if (!showButtonPVP)
            {
                mPlayDeck.SetPlayButtonState(true, false, false, true);
            }
            else
            {
                mPlayDeck.SetPlayButtonState(true, false, true, false);
            }

            // The deck goes above the stack, the debug panel above the deck, and the tab node
            // above everything.
            mPlayDeck.MoveToTop();

            if (mNodeDebug.OnStage)
            {
                mNodeDebug.MoveToTop();
            }
        }
        else
        {

            this.mPlayDeck.Unparent();
        }

        this.mButtonTabNode.MoveToTop();

        FinishLayoutContentNode();
    }

    /// <summary>
    /// Decides each frame whether the watch-video button is shown, enabled, and what it says. It is
    /// hidden on an error or feature-locked status, when the reward-video status cannot be read,
    /// and on the wrong platform. It is disabled while a video cannot start, and shows the videos
    /// left or a countdown to the next one.
    /// </summary>
    public void RefreshWatchVideoButton()
    {
        IronSourceVideoStatus status = FPageIronSourceVideoBackground.GetIronSourceVideoStatus("GoldVideo");
        if(status == IronSourceVideoStatus.NotAvailable_Error || status == IronSourceVideoStatus.NotAvailable_FeatureLocked)
        {
            this.mWatchVideoButton.Unparent();
            return;
        }
        
        bool hasClaimedFirstVideoReward;
        bool hasWatchedMaxNumVideoRewards;
        int numVideosLeft;
        DateTime nextVideoAvailability;
        // Only called from HandleUpdate after its PlayerMeta null check, so PlayerMeta is set
        // here.
        bool success = FApp.PlayerMeta.GetRewardVideoStatus("GoldVideo", FApp.UtcNow, out hasClaimedFirstVideoReward, out hasWatchedMaxNumVideoRewards, out numVideosLeft, out nextVideoAvailability);
        if(!success)
        {
            this.mWatchVideoButton.Unparent();
            return;
        }
        
        if(status == IronSourceVideoStatus.NotAvailable_WrongPlatform)
        {
            this.mWatchVideoButton.Unparent();
            return;
        }
        
        // Docking is skipped when the button's parent is already this page. Otherwise it goes
        // beside the crafting panel when that panel is on stage, or against the right edge when it
        // is not.
        if(mWatchVideoButton.Parent != this)
        {
            Vector2 buttonSize = new Vector2(FApp.HUD.PageBlade.SpindleSize.x + 80, 200);
            if(mCraftingSimple.OnStage)
                this.mWatchVideoButton.DockOutside(mCraftingSimple, OuterDock.Right, buttonSize, 0f, 0f);
            else
                this.mWatchVideoButton.DockInside(mWholeNode, InnerDock.Right, buttonSize, -8f, 0f);
            this.mWatchVideoIcon.DockInside(mWatchVideoButton, InnerDock.Left, 150f, 150f, 0f, -8f);

            this.mWatchVideoText.DockInside(mWatchVideoButton, InnerDock.Bottom, buttonSize.x - 32f, 36, 0f, 15f);
        }
        
        // The wrong-platform status already returned above; the other three statuses keep the
        // button visible but disabled.
        if(status == IronSourceVideoStatus.NotAvailable_InPreGame ||
           status == IronSourceVideoStatus.NotAvailable_AlreadyOnStage ||
           status == IronSourceVideoStatus.NotAvailable_HasVideoToClaim ||
           status == IronSourceVideoStatus.NotAvailable_WrongPlatform)
            this.mWatchVideoButton.Enable(false, false);
        else
            this.mWatchVideoButton.Enable(true, false);

        // With videos left the badge shows the count. With none left, the text becomes a
        // countdown. Example: a next availability 90 seconds away stores 90 and shows a countdown,
        // while a time already past shows the reward text again.
        if(numVideosLeft > 0)
        {
            this.mWatchVideoCountText.Text = numVideosLeft.ToString();
            if(this.mWatchVideoCountBackground.Parent != this.mWatchVideoButton)
                this.mWatchVideoCountBackground.SetParent(this.mWatchVideoButton);
            
            this.mWatchVideoText.Text = FLoc.GetString("HomePage.WatchVideoReward");
        }
        else
        {
            if(this.mWatchVideoCountBackground.HasParent)
                this.mWatchVideoCountBackground.Unparent();
            
            mSecUntilNextClaim = (float)(nextVideoAvailability - FApp.UtcNow).TotalSeconds;
            if(mSecUntilNextClaim > 0f)
                this.mWatchVideoText.Text = FGameUtil.LocalizedTimeIntervalToShortString(mSecUntilNextClaim, 2, false);
            else
                this.mWatchVideoText.Text = FLoc.GetString("HomePage.WatchVideoReward");
        }
    }

    /// <summary>
    /// Styles the open-pack button from the pack count and picks its icon. With no packs it is
    /// grey, shows the no-packs text, and uses the no-packs tooltip. With packs it shows the count
    /// badge, singular or plural text, and the newest pack's open image.
    /// </summary>
    public void RefreshOpenPackButton()
    {
        if (FApp.PlayerMeta == null)
            return;

        int numPacks = 0;
        string packImageName = "CardPack001.png";
        if (FApp.PlayerMeta != null)
            numPacks = FApp.PlayerMeta.Packs.Count;

        // The icon's grey sprite is set after this branch through packImageName, so both branches
        // share the final SetSprite call.
        if (numPacks <= 0)
        {
            this.mOpenPackButton.SetBackground("InkCrateBG.Grey.png");


            this.mOpenPackHighlight.Unparent();

            packImageName = "CardPack001.Grey.png";

            this.mOpenPackCountBackground.Unparent();

            this.mOpenPackText.Unparent();
            this.mOpenPackNoPacksText.SetParent(mOpenPackButton);

            mOpenPackButton.ClearTooltip();
            this.mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.NoPacks.Rollover.Title", true, FUI.Colors.UITitle);
            this.mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.NoPacks.Rollover.Details", true, FUI.Colors.UIBody);
            this.mOpenPackButton.TooltipDock = OuterDock.Bottom;
        }
        else
        {
            this.mOpenPackButton.SetBackground("InkCrateBG.png");

            this.mOpenPackNoPacksText.Unparent();

            this.mOpenPackHighlight.SetParent(this.mOpenPackButton);
            this.mOpenPackHighlight.MoveToBottom();

            this.mOpenPackIcon.SetParent(this.mOpenPackButton);

            this.mOpenPackCountBackground.SetParent(mOpenPackButton);
            this.mOpenPackCountText.Text = numPacks.ToString();
            // Exactly one pack uses the singular key; any larger count uses the plural key.
            if (numPacks == 1)
                this.mOpenPackText.Text = FLoc.GetString("Multiplayer.OpenPackButton.OpenPack");
            else
                this.mOpenPackText.Text = FLoc.GetString("Multiplayer.OpenPackButton.OpenPacks");
            this.mOpenPackText.SetParent(mOpenPackButton);

            mOpenPackButton.ClearTooltip();
            this.mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.OpenPack.Rollover.Title", true, FUI.Colors.UITitle);
            this.mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.OpenPack.Rollover.Details", true, FUI.Colors.UIBody);
            this.mOpenPackButton.TooltipDock = OuterDock.Bottom;

            // Walks from the end of Packs, the same end HandleOpenPack opens from by default.
            // Example: packs [A with image a, B with no image] check B, skip it, and use a. If
            // none has an image, CardPack001 stays.
            for (int i = numPacks - 1; i >= 0; --i)
            {
                FPlayerPack playerPack = FApp.PlayerMeta.Packs[i];
                if (playerPack != null)
                {
                    FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(playerPack.Name);
                    if (protoPack != null && !string.IsNullOrEmpty(protoPack.OpenPackImage))
                    {
                        packImageName = protoPack.OpenPackImage;
                        break;
                    }
                }
            }
        }

        this.mOpenPackIcon.SetSprite(packImageName);
    }

    /// <summary>
    /// Shows the gem pass purchase on the rewards page. It builds one FMetaChangeGemPass create
    /// change from the player's current pass, queues the page push one frame later on the blade
    /// page, and, for unregistered accounts allowed to change settings, adds a register prompt to
    /// the rewards Continue press.
    /// </summary>
    internal void HandleBuyGemPass()
    {
        if(FApp.PlayerMeta == null)
            return;

        List<FMetaChange> changes = new List<FMetaChange>();
        changes.Add(FMetaChangeGemPass.CreateCreate(FApp.PlayerMeta.GemPass.PassType, FApp.PlayerMeta.GemPass.StartTime, FApp.PlayerMeta.GemPass.ID));
        FApp.HUD.PageRewards.AddRewards(changes, true);

        FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString("GemPass.VisibleName"), "GenericPack");
        FApp.HUD.PageRewards.ShowStats = false;

        // The push runs through the blade page's action queue after a one-frame delay, not
        // immediately inside this call.
        FEntityActionSequence show = new FEntityActionSequence(new FEntityAction[] {
            new FEntityActionDelayFrame(1),
            new FEntityActionCallMethod(() => { FApp.HUD.PushPage(FApp.HUD.PageRewards, true); })
        });

        FApp.HUD.PageBlade.AddAction(show);

        if(FApp.HUD.CanModifyAccountSettings(true))
        {
            if(!FApp.PlayerMeta.IsRegistered)
            {
                FApp.HUD.PageRewards.ContinuePressAction += () =>
                {
                    System.Action okAction = () =>
                    {
                        FApp.HUD.PushPage(FApp.HUD.PageRegisterPicker);
                    };
                    System.Action cancelAction = () => { return; };
                    // okAction and cancelAction are each passed twice, so the extra handler slots
                    // also either open the register picker or do nothing.
                    FApp.HUD.OpenYesNoDialog(FLoc.GetString("Store.RegisterNag.Title"),
                                             FLoc.GetString("Store.RegisterNag.Details"),
                                             FLoc.GetString("Store.RegisterNag.NowButton"),
                                             okAction,
                                             FLoc.GetString("Store.RegisterNag.LaterButton"),
                                             cancelAction,
                                             okAction,
                                             cancelAction);
                };
            }
        }
    }

    /// <summary>
    /// Connection gate used before any claim command is sent.
    /// </summary>
    public bool CheckIsConnected()
    {
        return FApp.MetaConnection.CanSendMessage(true);
    }

    /// <summary>
    /// Claims the day's gem pass reward, or opens the gem pass page instead. It returns silently
    /// when disconnected, when TryConcernBlock reports a block, or when PlayerMeta is null.
    /// Otherwise it opens the page unless both PlayerMeta and the state cached by UpdateGemPass say
    /// a claim is ready.
    /// </summary>
    protected void HandleGemPassClaim(FUIButton button, FTouch touch)
    {
        if (!CheckIsConnected())
        {
            return;
        }

        // A true result means the claim is blocked, so nothing is sent.
        if (FApp.MetaManager.TryConcernBlock(true))
        {
            return;
        }

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null)
        {
            return;
        }

        if (!playerMeta.CanRedeemGemPass() || this.mGemClaimUIState != UIChestState.Ready)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FApp.HUD.PushPage(FApp.HUD.PageGemPass, true);
            return;
        }

        // process
        FApp.HUD.PageGemPass.HandleProcessClaimGemPassDay();
    }

    /// <summary>
    /// Store-backed offers scroll the store to their item. The steam pack sends its claim and shows
    /// the spinner until ProcessSteamPackComplete runs.
    /// </summary>
    protected void HandleOfferButton(FUIButton button, FTouch touch)
    {
        switch (mOfferState)
        {
            case OfferStates.StarterPack:
            case OfferStates.CarePackage:
            case OfferStates.SaleItem:
                {
                    GoToPackageOnStore();
                }
                break;
            case OfferStates.SteamPack:
                {
                    FApp.HUD.PageBlade.ProcessSteamPack(ProcessSteamPackComplete);
                    this.mOfferSpinner.SetParent(mOfferButton);
                }
                    break;
            case OfferStates.Debug:
                FApp.HUD.OpenOkDialog("Debug Button", "just have the button up to test location and such", null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs when the steam-pack command returns, whether or not it succeeded, and only removes the
    /// spinner.
    /// </summary>
    protected void ProcessSteamPackComplete(FMetaCommand command, FMetaCommandResult result)
    {
        this.mOfferSpinner.Unparent();
    }

    /// <summary>
    /// Switches the blade page to the store's Chests section, then scrolls to the id for the
    /// current offer.
    /// </summary>
    private void GoToPackageOnStore()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Store, "Chests");
        FApp.HUD.PageStore.ScrollToStoreItem(GetOfferStateStoreItemID());
    }

    /// <summary>
    /// Maps the offer state to a store id: StarterPack01, StarterPack02, or the chosen sale item's
    /// name. Any other state gives an empty string.
    /// </summary>
    private string GetOfferStateStoreItemID()
    {
        switch (mOfferState)
        {
            case OfferStates.StarterPack:
                {
                    return "StarterPack01";
                }
            case OfferStates.CarePackage:
                {
                    return "StarterPack02";
                }
            case OfferStates.SaleItem:
                {
                    return this.mSaleItem.Name;
                }
            default:
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Plays the button sound, then opens with the defaults: the last pack, the default result
    /// handler, and the name queued for the title.
    /// </summary>
    protected void HandleOpenPackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        HandleOpenPack();
    }

    /// <summary>
    /// Sends the open-pack command for one pack. With no packs it offers the store and refreshes
    /// the IAP queue. A concern block stops it. It opens the requested pack or, by default, the
    /// last one, queues its name for the rewards title, finishes the PackOpenAnnounce flow if it is
    /// pending, and calls CallOpenPack with the given or default callback.
    /// </summary>
    public void HandleOpenPack(FPlayerPack requestedPack = null, MetaCommandCallback openCallback = null, bool addName = true)
    {
        if (FApp.PlayerMeta == null)
            return;

        if (FApp.PlayerMeta.Packs.Count <= 0)
        {
            FApp.HUD.OpenYesNoDialog(FLoc.GetString("PageBlade.OpenPack.NoPacks.Title"), FLoc.GetString("PageBlade.OpenPack.NoPacks.Details"), FLoc.GetString("YesButton"), HandleGoToPackStore, FLoc.GetString("NoButton"), null, null, null);

            QueueUnopenedIAPPacks();
            return;
        }

        if(FApp.MetaManager.TryConcernBlock(true))
        {
            return;
        }

        FPlayerPack pack = null;
        if (requestedPack != null)
        {
            // The requested pack matches only when both DBID and Seed agree with a pack the player
            // still holds.
            pack = FApp.PlayerMeta.Packs.Find(x => 
                {
                    return x.DBID == requestedPack.DBID && x.Seed == requestedPack.Seed;
                }
            );
        }
        else 
        {
            pack = FApp.PlayerMeta.Packs.LastOrDefault();
        }
        
        // When no pack matches, the IAP queue is refreshed and no command is sent.
        if (pack == null)
        {
            QueueUnopenedIAPPacks();
            return;
        }
        
        string packName = pack.Name;
        // Only queued names are consumed by the two-argument HandleOpenPackResult, so a caller
        // that passes addName false gets the generic opening title.
        if(addName)
        {
            mOpeningPackNames.Add(packName);
        }

        // The first pack open during the PackOpenAnnounce flow completes that flow and clears any
        // store focus item before the command goes out.
        if(FApp.HUD.PageBlade.CurrentFlow == FlowProgress.PackOpenAnnounce && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.PackOpenAnnounce))
        {
            if(!string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem))
            {
                FApp.HUD.PageStore.SetFocusItem(string.Empty);
            }
            
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PackOpenAnnounce, null);
            FApp.HUD.PageBlade.FinishFlow();
        }
        
        // setup the rewards page to show things are being opened
        FApp.PlayerMeta.SpecialRewards.Clear();
        // The default result handler is the two-argument HandleOpenPackResult; a caller-supplied
        // callback replaces it.
        MetaCommandCallback metaCommandCallback = HandleOpenPackResult;
        if(openCallback != null)
        {
            metaCommandCallback = openCallback;
        }

        FApp.HUD.PageRewards.SetupCardProgressPre();

        FApp.MetaManager.CallOpenPack(pack.DBID, pack.Seed, metaCommandCallback);
    }

    /// <summary>
    /// Alternate result handler for callers that supply their own name and choose the page. On
    /// failure it logs, refreshes the IAP queue through the HUD's multiplayer page, and shows an
    /// error. On success it builds a reveal node per loot result, optionally shows the quick
    /// rewards page, saves, and refreshes the deck builder. It does not touch mOpeningPackNames.
    /// </summary>
    public void HandleOpenPackResult(string name, FMetaCommand command, FMetaCommandResult result, bool showRewardPage)
    {
        FMetaCommandOpenPackResult openPackResult = result as FMetaCommandOpenPackResult;
        if (openPackResult == null || openPackResult.WasSuccessful() == false)
        {
            FCoreUtil.Warning("Error opening pack. Validity={0}, Detail={1}", result.Validity.ToString(), result.Detail);

            FApp.HUD.PageMultiplayer.QueueUnopenedIAPPacks();

            FApp.HUD.OpenOkDialog(FLoc.GetString("PageBlade.OpenPack.Error.Title"), FLoc.GetString("PageBlade.OpenPack.Error.Details"), null, null, null);
            return;
        }

        if (openPackResult.LootResults != null)
        {
            for (int i = 0; i < openPackResult.LootResults.Count; ++i)
            {
                // Reveal node names are the given name plus the loot index, e.g. "Pack0", "Pack1"
                // for name "Pack".
                FRewardRevealNode revealNode = new FRewardRevealNode(name + i);
                revealNode.Setup(openPackResult.LootResults[i], FRewardRevealNode.cDefaultRewardNodeSize);
            }
        }

        if (showRewardPage)
        {
            FApp.HUD.PageQuickRewards.AddRewards(openPackResult.LootResults, true);

            FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, true);
        }

        // Player data is saved after a successful open, whether or not the rewards page was shown.
        FApp.PlayerData.Save();

        if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.OnStage)
        {
            FApp.HUD.PageDeckBuilder.HandleNewItems();
        }
    }

    /// <summary>
    /// Plays the button sound, prepares the quest page's data, and then pushes that page.
    /// </summary>
    protected void HandleWelcomeWeek(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
                
        FApp.HUD.PageWelcomeWeek.SetUpData();

        FApp.HUD.PushPage(FApp.HUD.PageWelcomeWeek, true);
    }

    /// <summary>
    /// Cached style of the chest-like buttons: NotSet forces a restyle, Ready is claimable, and
    /// NotReady is cooling down.
    /// </summary>
    private enum UIChestState
    {
        NotSet,
        Ready,
        NotReady
    }

    /// <summary>
    /// Ignored while the rewards page is on stage. A claimable chest is checked for connection,
    /// concern block and chest lookup, then claimed with the button disabled. A chest still cooling
    /// down gets a dialog with its remaining time.
    /// </summary>
    protected void HandleSnackBoxButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageRewards.OnStage)
            return;

        if (this.mCanClaimSnackBox)
        {
            if(!CheckIsConnected())
            {
                return;
            }

            if(FApp.MetaManager.TryConcernBlock(true))
            {
                return;
            }
            
            // A missing chest id plays the fail sound and returns before the button is disabled,
            // so it stays usable.
            FRewardChest chest = FMeta.RewardChestManager.GetRewardChest(this.mSnackBoxID);
            if(chest == null)
            {
                FApp.SoundManager.PlaySoundSet("UIFail");

                return;
            }

            FApp.SoundManager.PlaySoundSet("UIButton");

            // The button stays disabled until the claim resolves. On success it is re-enabled only
            // when the rewards page's Continue is pressed; any failure re-enables
            // it immediately.
            this.mSnackBoxButton.Enable(false, false);

            FApp.MetaManager.CallClaimRewardChest(this.mSnackBoxID, delegate(FMetaCommand returnedCommand, FMetaCommandResult result)
                                                                        {
                if(result.WasSuccessful())
                {
                    // On success the open-pack button is refreshed and the last pack is opened
                    // right away through the default HandleOpenPack path.
                    FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
                    FApp.HUD.PageMultiplayer.HandleOpenPack();

                    FApp.HUD.PageRewards.ContinuePressAction += () =>
                                                                    {
                        this.mSnackBoxButton.Enable(true, false);
                        FApp.HUD.PageStore.ItemInUse = false;

                        // local notif signalling
                        if(FApp.PlayerMeta != null && FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.Notifications))
                            FApp.HUD.PageBlade.RequestLocalNotifs = true;
                    };
                }
                else if(result.Validity == FMetaCommandValidity.InvalidRewardChest)
                {
                    this.mSnackBoxButton.Enable(true, false);
                    string title = FLoc.GetString("Store.InvalidRewardChest.Title");
                    string msg = FLoc.Format("Store.InvalidRewardChest.Description", FLoc.GetString(chest.StoreName));

                    FApp.HUD.OpenOkDialog(title, msg, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
                    FApp.HUD.PageStore.ItemInUse = false;
                }
                else if(result.Validity == FMetaCommandValidity.InvalidRewardChestClaimTime)
                {
                    this.mSnackBoxButton.Enable(true, false);
                    string title = FLoc.GetString("Store.InvalidClaimTime.Title");
                    string msg = FLoc.Format("Store.InvalidClaimTime.Description", FLoc.GetString(chest.StoreName));
                    FApp.HUD.OpenOkDialog(title, msg, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
                    FApp.HUD.PageStore.ItemInUse = false;
                }
                else
                {
                    this.mSnackBoxButton.Enable(true, false);
                }
            } );
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            FRewardChest chest = FMeta.RewardChestManager.GetRewardChest(this.mSnackBoxID);
            string title = FLoc.GetString("SnackBox.Cooldown.Title");
            // The dialog text is three paragraphs separated by blank lines; the last one is
            // formatted with the cooldown's remaining time.
            string msg = FLoc.GetString("SnackBox.Cooldown.Details") + "\n\n" + FLoc.GetString("SnackBox.Cooldown.Details01") + "\n\n" + FLoc.Format("SnackBox.Cooldown.Details02", FApp.PlayerMeta.GetCooldown(chest.Name).GetTimeLeft());
            FApp.HUD.OpenSnackBoxDialog(title, msg);
        }
    }

    /// <summary>
    /// Target of the no-packs dialog's Yes button.
    /// </summary>
    protected void HandleGoToPackStore()
    {
        FApp.HUD.PageBlade.GoToBuyChestPage();
    }

    /// <summary>
    /// Rebuilds UnopenedIAPPacks from PlayerMeta.Packs. The list is cleared first, so it ends empty
    /// when PlayerMeta or Packs is null. Packs are kept in their existing order when their proto,
    /// found by DBID, has IsIAP set. Example: packs [A iap, B not, C iap] give [A, C].
    /// </summary>
    public void QueueUnopenedIAPPacks()
    {
        UnopenedIAPPacks.Clear();

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta == null) { return; }

        List<FPlayerPack> playerPacks = playerMeta.Packs;
        if (playerPacks == null) { return; }

        for (int index = 0; index < playerPacks.Count; index++)
        {
            FPlayerPack playerPack = playerPacks[index];
            if (playerPack == null) { continue; }

            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(playerPack.DBID);
            if (protoPack == null) { continue; }

            if (protoPack.IsIAP == false) { continue; }

            UnopenedIAPPacks.Add(playerPack);
        }
    }

    /// <summary>
    /// Default open-pack result handler. On failure it stays quiet if a block dialog was already
    /// shown; otherwise it logs, refreshes the IAP queue and shows an error. On success it titles
    /// and fills the rewards page from the first queued pack name, pushes the page, adds Continue
    /// actions, saves, and refreshes the button and queue.
    /// </summary>
    protected void HandleOpenPackResult(FMetaCommand command, FMetaCommandResult result)
    {
        FMetaCommandOpenPackResult openPackResult = result as FMetaCommandOpenPackResult;
        if (result == null || result.WasSuccessful() == false)
        {
            // When the block dialog has already been shown, the IAP queue is not refreshed and no
            // second dialog appears.
            if (FApp.MetaManager.WasBlockDialogShown(result))
            {
                return;
            }

            FCoreUtil.Warning("Error opening pack. Validity={0}, Detail={1}", result.Validity.ToString(), result.Detail);

            QueueUnopenedIAPPacks();

            FApp.HUD.OpenOkDialog(FLoc.GetString("PageBlade.OpenPack.Error.Title"), FLoc.GetString("PageBlade.OpenPack.Error.Details"), null, null, null);
            return;
        }

        // setup the rewards page to show things are being opened
        FApp.HUD.PageRewards.ClearRewards();

        string rewardName = string.Empty;
        string rewardBackgroundName = "GenericPack";
        string openTitle = FLoc.GetString("OpenPack.OpeningPack.Generic");
        bool isIAPPack = false;
        FMetaProtoPack currPack = null;
        // With no queued name the page uses the generic title, the GenericPack background, and a
        // null pack.
        if(this.mOpeningPackNames.Count > 0)
        {
            currPack = FMetaProtoPackManager.GetProtoPack(this.mOpeningPackNames[0]);
            if(currPack != null)
            {
                isIAPPack = currPack.IsIAP;
                if(!string.IsNullOrEmpty(currPack.RewardStyle))
                {
                    rewardBackgroundName = currPack.RewardStyle;
                }
            }
            
            // Title lookup tries a rewards-specific key first and falls back to the store visible
            // name. Example: a queued name "Pack01" tries Store.RewardsTitle.Pack01, then
            // Store.VisibleName.Pack01.
            rewardName = FLoc.GetString("Store.RewardsTitle." + this.mOpeningPackNames[0], true);
            if(string.IsNullOrEmpty(rewardName))
            {
                rewardName = FLoc.GetString("Store.VisibleName." + this.mOpeningPackNames[0]);
            }

            if(!string.IsNullOrEmpty(rewardName))
            {
                openTitle = FLoc.Format("OpenPack.OpeningPack.Specific", rewardName);
            }

            // The name is removed whether or not a proto or title was found, so the next result
            // reads the next queued name.
            this.mOpeningPackNames.RemoveAt(0);
        }

        FApp.HUD.PageRewards.SetupDisplay(openTitle, rewardBackgroundName);
        FApp.HUD.PageRewards.AddRewards(openPackResult.LootResults, true);
        FApp.HUD.PageRewards.ShowStats = false;
        FApp.HUD.PageRewards.SetPackToOpen(currPack);
        
        FApp.HUD.PushPage(FApp.HUD.PageRewards, true);
        
        // Only IAP packs add the register prompt, and only for unregistered accounts that may
        // change settings; it runs when Continue is pressed.
        if(isIAPPack && FApp.HUD.CanModifyAccountSettings(true))
        {
            if(FApp.PlayerMeta != null && !FApp.PlayerMeta.IsRegistered)
            {
                System.Action nagAction = () =>
                {
                    System.Action okAction = () =>
                    {
                        FApp.HUD.PushPage(FApp.HUD.PageRegisterPicker);
                    };
                    System.Action cancelAction = () =>
                    {
                        return;
                    };
                    string title = FLoc.GetString("Store.RegisterNag.Title");
                    string msg = FLoc.GetString("Store.RegisterNag.Details");
                    string okButton = FLoc.GetString("Store.RegisterNag.NowButton");
                    string cancelButton = FLoc.GetString("Store.RegisterNag.LaterButton");

                    FApp.HUD.OpenYesNoDialog(title, msg, okButton, okAction, cancelButton, cancelAction, okAction, cancelAction);
                };
                
                FApp.HUD.PageRewards.ContinuePressAction += nagAction;
            }
        }
        
        // During the PunchCardAnnounce flow, pressing Continue also completes the daily chest
        // announce flow on the blade page.
        if(FApp.HUD.PageBlade.CurrentFlow == FlowProgress.PunchCardAnnounce)
        {
            FApp.HUD.PageRewards.ContinuePressAction += FApp.HUD.PageBlade.DailyChestAnnounceFlowComplete;
        }

        FApp.PlayerData.Save();

        if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.OnStage)
        {
            FApp.HUD.PageDeckBuilder.HandleNewItems();
        }

        // The button and queue are refreshed after the page push, so they reflect the pack count
        // after this open.
        this.RefreshOpenPackButton();

        this.QueueUnopenedIAPPacks();
    }

    //------------------------
    // Page Mode handling
    protected override void OnSetMode(int oldMode, int currentMode)
    {
        if (mMode == mModePVP)
        {
            mGameMode = GameModes.Multiplayer;
            mGameType = GameTypes.PVP;
        }

        LayoutContent();
    }

    /// <summary>
    /// Plays the spindle-tab sound and switches to the PVP mode, which reaches OnSetMode.
    /// </summary>
    protected void HandleButtonPVP(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
        SetMode(mModePVP, false);
    }

    /// <summary>
    /// Opens a string picker with Normal and Hard choices, preselected from
    /// mCampaignDifficultyName; the chosen value comes back through
    /// HandleSkirmishDifficultyChanged.
    /// </summary>
    protected void HandleButtonSkirmishDifficulty(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPageStringPicker pagePicker = FApp.HUD.StartStringPicker();
        pagePicker.AddRandomChoice = false;
        pagePicker.AddChoiceChangedEvent(this.HandleSkirmishDifficultyChanged);
        pagePicker.SetTitle(FLoc.GetString("Solo.SkirmishDifficulties", true));
        pagePicker.CurrentChoice = mCampaignDifficultyName;

        pagePicker.ClearChoices();

        pagePicker.AddChoice("Normal", FLoc.GetString("Solo.SkirmishDifficulty.Normal"), FLoc.GetString("Solo.SkirmishDifficulty.Normal.Details"), null, true, false);
        pagePicker.AddChoice("Hard", FLoc.GetString("Solo.SkirmishDifficulty.Hard"), FLoc.GetString("Solo.SkirmishDifficulty.Hard.Details"), null, true, false);

        FApp.HUD.FinishStringPicker(pagePicker);
    }

    /// <summary>
    /// Null or empty choices are ignored, and an unchanged name is not reassigned.
    /// </summary>
    protected void HandleSkirmishDifficultyChanged(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            if (name != this.mPVPDifficulty)
            {
                mPVPDifficulty = name;
            }
        }
    }

    //------------------------------------------------------
    protected override bool IsOkToStart(bool showDialog)
    {
        if (!base.IsOkToStart(showDialog))
        {
            return false;
        }

        string mapName = GetResolvedMapName();
        if (string.IsNullOrEmpty(mapName))
        {
            return false;
        }

        if (mMode == mModePVP)
        {
            if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PVP))
            {
                return false;
            }
        }

        return true;
    }

    //------------------------------------------------------
    // Deck Stuffs
    public void HandleDeckChangedEvent()
    {
        LayoutContent();
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Restores the play button, removes the matchmaking dialog, then relayouts.
    /// </summary>
    protected override void MatchmakeFail()
    {
        HideMatchmakingStuff();
        LayoutContent();
    }

    //----------------------------------------------------------------------
    // Impl

    public void HandlePlayEvent()
    {
        // The mode is set to Multiplayer before either path. An embedded connection starts a local
        // game at once; otherwise the start checks run and StartMatchmaking is the callback.
        mGameMode = GameModes.Multiplayer;

        if (FApp.MetaConnection.IsEmbedded)
        {
            DoStartGameLocal();
        }
        else
        {
            CheckOkToStart(StartMatchmaking);
        }
    }

    /// <summary>
    /// Only in PVP mode with the feature unavailable does a disabled press show a 3-second error.
    /// It uses the same release versus level wording rule as TurnOnFeatureLockedLabel.
    /// </summary>
    public void HandlePlayDisabledEvent()
    {
        if (mMode == mModePVP)
        {
            if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PVP))
            {
                string featureLockedText = string.Empty;
                int pvpLevel = FVisPlayerFeatureHelper.GetFeatureLockedLevel(PlayerFeatures.PVP);
                if (pvpLevel > FMetaProtoPlayerLevelManager.MaxLevel)
                {
                    featureLockedText = FLoc.Format("PageBlade.FeatureLockedRelease");
                }
                else
                {
                    featureLockedText = FLoc.Format("PageBlade.FeatureLockedUntilLevel", pvpLevel);
                }
                FApp.HUD.PageGenericError.TurnOnError(featureLockedText, true, 3f);
            }
        }
    }

    //------------------------------------------------------------------
    protected void StartMatchmaking()
    {
        HandleMatchmakeButton();
    }

    //------------------------------------------------------------------
    public void ShowMatchmakingStuff()
    {
        mPlayDeck.SetPlayButtonState(false, false, false, false);
        mPlayDeck.SwitchToCancelButton();
        if(!FApp.HUD.PageOpen(mMatchmakingDialog))
        {
            FApp.HUD.PushPage(mMatchmakingDialog, true);
        }
    }

    /// <summary>
    /// Friendly-hosting state sets only the second play flag, unlike the play states used
    /// elsewhere.
    /// </summary>
    protected void ShowFriendlyGameStuff()
    {
        mPlayDeck.SetPlayButtonState(false, true, false, false);
    }

    protected void HideFriendlyGameStuff()
    {
        mPlayDeck.SetPlayButtonState(true, false, true, false);
    }

    /// <summary>
    /// Returns the deck panel to its normal play state and removes the matchmaking dialog.
    /// </summary>
    protected void HideMatchmakingStuff()
    {
        mPlayDeck.SwitchToPlayButton();
        mPlayDeck.SetPlayButtonState(true, false, true, false);
        FApp.HUD.RemovePage(mMatchmakingDialog);
    }

    //------------------------------------------------------------------
    protected FMetaProtoAvatar GetAvatar()
    {
        // Picks a random avatar with RangeInt bounds of 0 and Count - 1 on the shared avatar list.
        List<FMetaProtoAvatar> protoAvatarList = FMeta.AvatarManager.AvatarList;
        return protoAvatarList[mAvatarEventRandom.RangeInt(0, protoAvatarList.Count - 1)];
    }

    //------------------------------------------------------------------
    protected Vector2 GetLegalAvatarEventLocation(Vector2 avatarEventSize, FNode avatarEventNode)
    {
        Vector2 max = mContents.Extents.size / 2 - avatarEventSize / 2;
        return new Vector2(mAvatarEventRandom.RangeFloat(-max.x, max.x), mAvatarEventRandom.RangeFloat(-max.y, max.y));
    }

    //------------------------------------------------------------------
    protected void SetupWaitForNextAvatarItem()
    {
        if (FMeta.AvatarManager == null)
        {
            return;
        }

        if (IsInServerMatchmaking)
        {
            SpawnSearchingEvent();
        }
        else
        {
            SpawnDuelEvent();
        }

        float nextWait = mAvatarEventRandom.RangeFloat(0.5f, 3f);

        FEntityActionSequence sequenceAction = new FEntityActionSequence(new FEntityAction[] {
                                                                              new FEntityActionDelay(nextWait, false),
                                                                              new FEntityActionCallMethod(SetupWaitForNextAvatarItem)
                                                                          });

        AddAction(sequenceAction);
    }

    //------------------------------------------------------------------
    public void HandleAvatarEventUnparented(FNode node)
    {
        mAvatarEventItems.Remove(node);
        FNode.Cleanup(node);
    }

    //------------------------------------------------------------------
    protected void SpawnSearchingEvent()
    {
        FMetaProtoAvatar avatar = GetAvatar();
        FMatchmakingAvatarHolder searchingAvatar = (FMatchmakingAvatarHolder)mInactiveAvatarEvents.FirstOrDefault(a => a is FMatchmakingAvatarHolder);
        if (searchingAvatar == null)
        {
            searchingAvatar = new FMatchmakingAvatarHolder(Name + ".Avatar." + avatar.Name, avatar.Icon, true);
        }
        else
        {
            searchingAvatar.Init(avatar.Icon, true);
            mInactiveAvatarEvents.Remove(searchingAvatar);
        }
        mActiveAvatarEvents.Add(searchingAvatar);

        Vector2 size = FMatchmakingAvatarHolder.cTotalSize;
        Vector2 pos = GetLegalAvatarEventLocation(size, searchingAvatar);

        FinishAvatarEvent(searchingAvatar, size, pos);
    }

    /// <summary>
    /// Two independent random avatars, which may be the same one. A new holder's name joins both
    /// avatar names.
    /// </summary>
    protected void SpawnDuelEvent()
    {
        FMetaProtoAvatar avatar = GetAvatar();
        FMetaProtoAvatar avatar2 = GetAvatar();
        FMatchmakingDuelHolder avatarDuel = (FMatchmakingDuelHolder)mInactiveAvatarEvents.FirstOrDefault(a => a is FMatchmakingDuelHolder);
        if (avatarDuel == null)
        {
            avatarDuel = new FMatchmakingDuelHolder(Name + ".AvatarDuel." + avatar.Name + avatar2.Name, avatar.Icon, avatar2.Icon);
        }
        else
        {
            avatarDuel.Init(avatar.Icon, avatar2.Icon);
            mInactiveAvatarEvents.Remove(avatarDuel);
        }
        mActiveAvatarEvents.Add(avatarDuel);

        Vector2 size = FMatchmakingDuelHolder.cSize;
        Vector2 pos = GetLegalAvatarEventLocation(size, avatarDuel);

        FinishAvatarEvent(avatarDuel, size, pos);
    }

    /// <summary>
    /// One random value in [0.5, 1] drives tint, sortZ and half-scale; e.g. 0.8 gives grey (0.8,
    /// 0.8, 0.8), sortZ 0.8 and scale 0.4. The event slides in from the side of its x, drifts 500
    /// units toward the other side, exits off the far side, and then returns to the inactive pool.
    /// </summary>
    protected void FinishAvatarEvent(FMatchmakingAvatarEventNode currAvatarEvent, Vector2 size, Vector2 pos)
    {
        float fadeIn = mAvatarEventRandom.RangeFloat(0.5f, 1f);
        currAvatarEvent.Color = new Color(fadeIn, fadeIn, fadeIn);
        currAvatarEvent.sortZ = fadeIn;
        currAvatarEvent.Scale = fadeIn / 2f;
        currAvatarEvent.SetParent(mContents);

        // Example: pos.x 300 gives spawn at 1200, a drift stop at -200, and exit at -1200. Unity's
        // Mathf.Sign returns 1 for 0, so a centred event enters from the right.
        float xSpawn = Mathf.Sign(pos.x) * 1200f;
        float xPlaceStop = -Mathf.Sign(pos.x) * 500f + pos.x;
        float xDestroy = -xSpawn;

        currAvatarEvent.DockInside(mContents, InnerDock.Center, size, xSpawn, pos.y);

        // The final step detaches the node and moves it from the active to the inactive list so a
        // later spawn can reuse it.
        FEntityActionSequence showFade = new FEntityActionSequence(new FEntityAction[] {
                                                                         new FEntityActionSpawn(new FEntityAction[] { new FEntityActionTweenPropertyToFloat(0.5f, "x", xSpawn, pos.x, GoEaseType.QuadOut) }),
                                                                         new FEntityActionCallMethod(currAvatarEvent.DoSpawnAnim),
                                                                         new FEntityActionSpawn(new FEntityAction[] { new FEntityActionTweenPropertyToFloat(mAvatarEventRandom.RangeFloat(2f, 5f), "x", pos.x, xPlaceStop, GoEaseType.Linear) }),
                                                                         new FEntityActionSpawn(new FEntityAction[] { new FEntityActionTweenPropertyToFloat(0.5f, "x", xPlaceStop, xDestroy, GoEaseType.QuadIn) }),
                                                                         new FEntityActionCallMethod(() => { currAvatarEvent.Unparent(); mActiveAvatarEvents.Remove(currAvatarEvent); mInactiveAvatarEvents.Add(currAvatarEvent); })
                                                                    });

        currAvatarEvent.AddAction(showFade);
    }

    /// <summary>
    /// Forwards both the deck's and the dialog's cancel to the server game manager when one exists.
    /// </summary>
    protected void HandleCancelMatchmaking()
    {
        if (FApp.ServerGameManager != null)
        {
            FApp.ServerGameManager.Cancel();
        }
    }

    //------------------------------------------------------------------
    protected void OnServerGameManagerCurrentStateChangedEvent(GameServerState oldState, GameServerState newState)
    {
        if (!FApp.HUD.PageBlade.OnStage)
        {
            return;
        }

        switch (newState)
        {
            case GameServerState.Creating:
                break;
            case GameServerState.InLobby:
                break;
            case GameServerState.Matchmaking:
                ShowMatchmakingStuff();
                break;
            case GameServerState.HostingFriendlyGame:
                HideMatchmakingStuff();
                ShowFriendlyGameStuff();
                break;
            default:
                HideMatchmakingStuff();
                break;
        }
    }

    /// <summary>
    /// Cancel availability is applied to both the deck panel and the dialog, but only while the
    /// server is matchmaking.
    /// </summary>
    protected void OnServerGameManagerAllowCancelChangedEvent(bool allow)
    {
        if (!IsInServerMatchmaking)
        {
            return;
        }

        mPlayDeck.EnableCancelButton(allow);
        mMatchmakingDialog.EnableCancelButton(allow);
    }

    /// <summary>
    /// Keeps the debug panel above any dialog transitioned in.
    /// </summary>
    protected override void TransitionIn(FNode dialog)
    {
        base.TransitionIn(dialog);

        if (mNodeDebug.OnStage)
        {
            mNodeDebug.MoveToTop();
        }
    }

    /// <summary>
    /// Stops any running slide, records the resting y the first time, then tweens over 0.1 s either
    /// 500 units down or back to the resting y. Example: a resting y of 100 slides to -400 and
    /// back. The arrow turns 180 degrees each time.
    /// </summary>
    protected void HandleSlideRelease(FUIButton button, FTouch touch)
    {
        this.mNodeDebug.StopAllActions(false);
        FEntityActionTweenPropertyToFloat slide = null;

        if (this.mSlideInitialY <= float.MinValue)
        {
            this.mSlideInitialY = this.mNodeDebug.y;
        }

        if (this.mSlideOpen)
        {
            slide = new FEntityActionTweenPropertyToFloat(0.1f, "y", this.mSlideInitialY - 500f);
            mSlideButton.Rotation += 180f;
        }
        else
        {
            slide = new FEntityActionTweenPropertyToFloat(0.1f, "y", this.mSlideInitialY);
            mSlideButton.Rotation -= 180f;
        }

        this.mNodeDebug.AddAction(slide);
        this.mSlideOpen = !this.mSlideOpen;
    }

    /// <summary>
    /// Builds this page's tutorial steps for the named module and then hands off to the base,
    /// unless teaching is already running. When a setup fails, teaching is completed right away.
    /// Most branches also invoke completeAction, but the FirstPackOpen and DailyChestTeachFlow
    /// branches end without invoking it.
    /// </summary>
    public override void BeginTeaching(string module, Action completeAction = null)
    {
        if(mIsTeaching)
        {
            return;
        }

        if(module == "VideoAdAnnounce")
        {
            module = "VideoAdAnnounce";
            if(!SetUpVideoAdAnnounce())
            {
                CompleteTeaching();

                if(completeAction != null)
                    completeAction();

                return;
            }
        }
        else if(module == "CraftingAnnounce")
        {
            module = "CraftingAnnounce";
            if(!SetupCraftingAnnounceFlow())
            {
                CompleteTeaching();

                if(completeAction != null)
                    completeAction();

                return;
            }
        }
        else if(module == "FirstPackOpen")
        {
            if(!SetupFirstPackOpenTeaching())
            {
                CompleteTeaching();
                return;
            }
        }
        else if(module == "DailyChestTeachFlow")
        {
            if (!this.SetupDailyChestFlowTeaching())
            {
                CompleteTeaching();
                return;
            }
        }
        else if(module == "OpenPack")
        {
            if(!SetupOpenPackFlow())
            {
                CompleteTeaching();

                if(completeAction != null)
                    completeAction();

                return;
            }
        }
        else if(module == "OpenPack1")
        {
            if(!SetupOpenPackFlow())
            {
                CompleteTeaching();

                if(completeAction != null)
                    completeAction();

                return;
            }
        }
        else if (module.StartsWith("DuelChestAnnounce"))
        {
            // A DuelChestAnnounce module may carry a bool suffix. Example: "DuelChestAnnounceTrue"
            // parses to true, and an unparsable suffix leaves false. The module name is then
            // reduced to the plain prefix before the base call.
            bool showBadge = false;
            string arg = module.Substring("DuelChestAnnounce".Length);
            bool.TryParse(arg, out showBadge);
            module = "DuelChestAnnounce";
            if (!this.SetupDuelChestAnnounceFlow())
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
    /// Steps: short delay, non-modal dialogue, wait for a click on the quest button, close the
    /// dialogue, then mark PunchCardAnnounce complete.
    /// </summary>
    private bool SetupDailyChestFlowTeaching()
    {
        this.AddTeachDelay(0.3f, true);
        this.AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FlowProgress.PunchCardAnnounce.Title"), FLoc.GetString("FlowProgress.PunchCardAnnounce.Details"), null, null, InnerDock.Right, null, 0, 0);
        this.AddTeachClick(this.mWelcomeWeekButton, this.mWelcomeWeekButton.Collider);
        this.AddTeachDialogueClose();
        this.AddTeachMethodCall(() =>
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PunchCardAnnounce, null);
        });
        return true;
    }

    /// <summary>
    /// Same step shape as the daily chest flow, aimed at the open-pack button and completing
    /// PackOpenAnnounce.
    /// </summary>
    private bool SetupFirstPackOpenTeaching()
    {
        this.AddTeachDelay(0.3f, true);
        this.AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.PackOpenAnnounce.Teach001.Details"));
        this.AddTeachClick(this.mOpenPackButton, this.mOpenPackButton.Collider);
        this.AddTeachDialogueClose();
        this.AddTeachMethodCall(() =>
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PackOpenAnnounce, null);
        });
        return true;
    }

    /// <summary>
    /// Needs the HUD, blade page and watch-video button. The first step, when it runs, appends a
    /// dimmed dialogue pointing at the watch-video button and then a step that completes
    /// VideoAdAnnounce, so those steps are added only when the first one executes.
    /// </summary>
    private bool SetUpVideoAdAnnounce()
    {
        if(FApp.HUD == null || FApp.HUD.PageBlade == null)
        {
            return false;
        }
        if(mWatchVideoButton == null)
        {
            return false;
        }

        this.AddTeachMethodCall(() => {
            {
                string avatar = FPageBlade.cTeachAvatar;
                string title = FLoc.GetString("FTUE.Headmaster");
                string msg = FLoc.GetString("FlowProgress.VideoAdAnnounce.TeachDialog");
                
                string imageName = null;
                string imageStyle = null;
                int imageWidth = 170;
                int imageHeight = 180;
                
                FUIButton button = this.mWatchVideoButton;
                InnerDock dock = InnerDock.TopLeft;
                string confirmButtonName = FLoc.GetString("OkButton");
                this.AddTeachDialogue(avatar, title, msg, imageName, button, dock, null, true, true, imageWidth, imageHeight, confirmButtonName).DimValues = new TeachingDimValues(true);
            }
            
            this.AddTeachMethodCall(() =>
                                    {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.VideoAdAnnounce, null);
            });
        });

        return true;
    }

    /// <summary>
    /// Adapts the button-release signature to the parameterless NextTeachStep.
    /// </summary>
    private void NextTeachStep(FUIButton arg1, FTouch arg2)
    {
        NextTeachStep();
    }
    
    /// <summary>
    /// Points at the crafting panel's teaching item, waits for a click on it, then hands off to the
    /// crafting page's own CraftingAnnounce teaching. The -1 delay queued after that hand-off is
    /// followed by the crafting page's completion callback, which is NextTeachStep.
    /// </summary>
    private bool SetupCraftingAnnounceFlow()
    {
        if(FApp.HUD == null || FApp.HUD.PageBlade == null)
        {
            return false;
        }

        if(mCraftingSimple == null)
        {
            return false;
        }

        FPanelCraftingSimpleItem target = mCraftingSimple.GetTeachingItem();
        {
            string avatar = FPageBlade.cTeachAvatar;
            string title = FLoc.GetString("FlowProgress.RandomCrafting.Title");
            string msg = FLoc.GetString("FlowProgress.RandomCrafting.Teach001");

            string imageName = null;
            string imageStyle = null;

            InnerDock dock = InnerDock.Right;
            FUIButton button = null;

            FTeachingDialogueNonModal dialog = this.AddTeachDialogueNonModal(avatar, title, msg, imageName, button, dock, null, 0, -300);
            dialog.DimValues = new TeachingDimValues(true);

            this.AddTeachClick(target, target.Collider);
            this.AddTeachDialogueClose();

            this.AddTeachMethodCall(() =>
                                    {
                FApp.HUD.PageCrafting.MakeHeadmasterInvisible();
                this.AddTeachDelay(0.1f, false);
                FApp.HUD.PageCrafting.BeginTeaching("CraftingAnnounce", NextTeachStep);
            } );
            this.AddTeachDelay(-1f, false);
        }
        
        return true;
    }
    
    /// <summary>
    /// Needs at least one pack. Shows a dialogue only when the blade's current module is
    /// StoreAnnounce1 or SecondStoreAnnounce1, then waits for a click on the open-pack button.
    /// </summary>
    private bool SetupOpenPackFlow()
    {
        if (FApp.PlayerMeta == null || FApp.PlayerMeta.Packs.Count == 0)
        {
            return false;
        }

        this.AddTeachDelay(0.2f, true);
        if (FApp.HUD.PageBlade.CurrentModule == "StoreAnnounce1")
        {
            this.AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("Store.FTUEBuyChest.Teach004.Dialogue"));
        }
        else if (FApp.HUD.PageBlade.CurrentModule == "SecondStoreAnnounce1")
        {
            this.AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("Store.FTUESecondBuyChest.Teach004.Dialogue"));
        }

        this.AddTeachClick(this.mOpenPackButton, this.mOpenPackButton.Collider);

        return true;
    }

    /// <summary>
    /// Points at the deck panel's duel chest button. The message gets the Teach000 intro only when
    /// the consumed teach resource says it has not been shown yet. After the click, if the top page
    /// is an OK dialog, either of its buttons advances the tutorial past the -1 delay added after
    /// it.
    /// </summary>
    private bool SetupDuelChestAnnounceFlow()
    {
        if(FApp.HUD == null || FApp.HUD.PageBlade == null)
        {
            return false;
        }
        
        {
            string avatar = FPageBlade.cTeachAvatar;
            string title = FLoc.GetString("FTUE.Headmaster");

            bool showedBadgeDialog = FPageShell.ConsumeTeachResource<bool>("DuelChest.Teach000Displayed");
            // Example: when the resource is false, the message is the Teach000 text, a space, then
            // the Teach001 text; when it is true, only the Teach001 text is used.
            string msg0 = showedBadgeDialog ? string.Empty : FLoc.GetString("FlowProgress.DuelChest.Teach000.Details") + " ";
            string msg = msg0 + FLoc.GetString("FlowProgress.DuelChest.Teach001.Details");
            
            string imageName = null;
            string imageStyle = null;
            int imageWidth = 0;
            int imageHeight = 0;
            
            FUIButton button = this.mPlayDeck.DuelChestButton;
            InnerDock dock = InnerDock.Top;
            
            this.AddTeachDialogueNonModal(avatar, title, msg, imageName, button, dock, null, imageWidth, imageHeight);
            this.AddTeachClick(this.mPlayDeck.DuelChestButton, this.mPlayDeck.DuelChestButton.Collider);
            this.AddTeachDialogueClose();
            
            this.AddTeachMethodCall(() =>
            {
                FPageOkDialog dialog = FApp.HUD.TopPage as FPageOkDialog;
                if (dialog != null)
                {
                    dialog.Button0Press += delegate ()
                    {
                        NextTeachStep();
                    };
                    dialog.Button1Press += delegate ()
                    {
                        NextTeachStep();
                    };

                    AddTeachDelay(-1.0f, false);
                }
            });
            return true;
        }
    }

    /// <summary>
    /// Exposes the quest button so other pages can target it.
    /// </summary>
    public FUIButton GetWelcomeWeekButton()
    {
        return this.mWelcomeWeekButton;
    }
}
