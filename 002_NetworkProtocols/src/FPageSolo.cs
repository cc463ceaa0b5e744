/*
 * Drives the solo-play page, a tabbed screen whose campaign, challenge and practice tabs (plus a
 * skirmish layout) each own one root node. The root in use is parented under mContents and the
 * others are detached. A tab press calls SetMode. OnSetMode then fixes the game mode and type,
 * picks a default level and calls LayoutContent, which dispatches to the layout method for the
 * mode. The selection lives in shared group, level-set and difficulty name fields, which the Sync
 * methods read to mark the chosen marker or entry, fill the details panel and set the play button.
 * One play-deck panel moves between the mode sidebars, and the teaching methods queue guided
 * clicks toward a named campaign or challenge.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TangoSim;
using TangoMeta;

using BXPCoreUtil;

/// <summary>
/// Map markers are built with this page as an argument (see AddMapLevel), and
/// HandleLevelSelectCampaign is the public method that takes such a marker and changes the campaign
/// selection.
/// </summary>
public class FPageSolo : FPageGameMode, IPageGameModeLevelRecipient
{
	// Node for the map posters grid on the left of the screen.
	protected FSlicedSprite mNodePosterGridBackground 			= null;

	// Campaign mode
	protected FNode			mNodeCampaign 						= null;
	/// <summary>
	/// Horizontal grid of campaign posters, shown while no campaign group is open; LayoutContent
	/// saves its scroll position before each layout and restores it afterwards.
	/// </summary>
	protected FUIScrollListGrid	mCampaignPosterGrid				= null;
	protected FNode 		mNodeCampaignContents 				= null;
	protected FSlicedSprite	mNodeCampaignBackground				= null;
	protected FSlicedSprite mNodeCampaignSidebarBackground		= null;
	protected FUIScrollMapHorizontal mMapScroll 				= null;
	/// <summary>
	/// Set when the markers on the campaign map may be stale: on a mode change, a new campaign or
	/// challenge group, or the page being shown again. The next StartLayoutContentNode consumes it
	/// by removing and cleaning up every marker in mMapItems.
	/// </summary>
	protected bool 			mNeedToClearMapItems 				= false;
	protected FPregameDetails mCampaignDetails 					= null;
	protected FUITitleBar	mNodeCampaignTitleBar				= null;
	protected FNode			mNodeCampaignDifficulty				= null;
	protected FSlicedSprite	mNodeCampaignDifficultyBackground	= null;
	protected FLabel		mNodeCampaignDifficultyTitle		= null;
	protected FSprite		mCampaignDifficultyButtonNewBackground = null;
	protected FLabel		mCampaignDifficultyButtonNewText	= null;


	/// <summary>
	/// Mode id returned by AddMode in AddTabs; it is -1 until then, and IsInCampaign and every
	/// layout dispatch compare mMode against it.
	/// </summary>
	protected int mModeCampaign 								= -1;
	protected List<FPageSoloCampaignPoster> mCampaignPosters 	= new List<FPageSoloCampaignPoster>(); // Posters on screen.
	protected List<FPageSoloCampaignPoster> mUnusedCampaignPosters = new List<FPageSoloCampaignPoster>(); // Posters not on screen, ready for reuse.
	/// <summary>
	/// Poster grid viewport and poster item size, recomputed in the poster branch of LayoutCampaign
	/// from the contents size.
	/// </summary>
	protected Vector2 mCampaignPosterGridSize 					= Vector2.zero;
	protected Vector2 mCampaignPosterGridItemSize 				= Vector2.zero;
	protected List<FUIScrollMapItem> mMapItems 					= new List<FUIScrollMapItem>(); // Map markers that show up as children of the map.
	/// <summary>
	/// Viewport of the campaign map, recomputed on each campaign layout as the panel width minus
	/// 128 by 512 tall.
	/// </summary>
	protected Vector2 mMapSize 									= Vector2.zero;
	/// <summary>
	/// Campaign Normal and Hard toggles; their Data values 1 and 2 are turned into difficulty names
	/// by GetDifficultyString.
	/// </summary>
	protected List<FUIToggleButton> mNodeCampaignDifficultyButtons = new List<FUIToggleButton>();

	// Challenge mode
	protected FNode 		mNodeChallenge 						= null;
	protected FSlicedSprite mChallengeFeatureLockedBackground	= null;
	protected FLabel		mChallengeFeatureLockedLabel		= null;
	protected FUIScrollListGrid	mChallengePosterGrid			= null;
	protected FNode			mNodeChallengeContents				= null;
	protected FUITitleBar	mNodeChallengeTitleBar				= null;
	protected FSlicedSprite	mNodeChallengeBackground			= null;
	protected FSlicedSprite mNodeChallengeSidebarBackground		= null;
	protected FUIButton 	mChallengeListLeftButton 			= null;
	protected FUIButton 	mChallengeListRightButton 			= null;
	protected FUIScrollListGrid mChallengeGrid 					= null;
	protected FPregameDetails mChallengeDetails 				= null;

	/// <summary>
	/// Sidebar panel for a challenge group's completion reward; SetupChallengeRewardNode decides
	/// which of its children (progress bar, collect button or check mark) are attached.
	/// </summary>
	protected FNode			mNodeChallengeReward				= null;
	protected FSlicedSprite	mNodeChallengeRewardBackground		= null;
	protected FLabel		mChallengeRewardTitle				= null;
	protected FSprite		mChallengeRewardIcon 				= null;
	protected FUIButton		mChallengeRewardCollectButton 		= null;
	protected FLabel		mChallengeProgressBarLabel			= null;
	protected FUIProgressBar mChallengeProgressBar 				= null;
	protected FSprite		mChallengeRewardCheckMark 			= null;

	protected int mModeChallenge 								= -1;
	protected List<FPageSoloCampaignPoster> mChallengePosters 	= new List<FPageSoloCampaignPoster>(); // Posters on screen.
	protected List<FPageSoloCampaignPoster> mUnusedChallengePosters = new List<FPageSoloCampaignPoster>(); // Posters not on screen, ready for reuse.
	protected Vector2 mChallengePosterGridSize 					= Vector2.zero;
	protected Vector2 mChallengePosterGridItemSize 				= Vector2.zero;
	/// <summary>
	/// Entry grid viewport and per-entry size, set in LayoutChallenge; entries are square, with a
	/// side of half the list height minus the margin.
	/// </summary>
	protected Vector2 mChallengeListSize 						= Vector2.zero;
	protected Vector2 mChallengeEntrySize						= Vector2.zero;
	/// <summary>
	/// Entry widgets for the open challenge group at the current difficulty, rebuilt on every
	/// challenge layout; SyncSelectedChallenge walks this list to mark the selection.
	/// </summary>
	protected List<FPageSoloChallengeEntry> mChallengeEntries	= new List<FPageSoloChallengeEntry>();

	// Skirmish mode
	protected FNode			mNodeSkirmish 						= null;
	protected FSprite		mSkirmishFeatureLockedBackground	= null;
	protected FLabel		mSkirmishFeatureLockedLabel			= null;

	protected FPanelPlayDeck mPlayDeck 							= null;
	protected Vector2 		mPlayDeckSize 						= Vector2.zero;
	/// <summary>
	/// Result of CalculatePlayDeckLocal, cached by the last SyncPlayDeckString; outside practice,
	/// HandlePlayEvent reads it to choose between a local and a server game.
	/// </summary>
	protected bool			mPlayDeckLocal						= false;

	protected FUIButton		mSkirmishDifficultyButton 			= null;
	/// <summary>
	/// Skirmish mode id, compared against mMode by IsInSkirmish and by the layout and sync
	/// dispatches.
	/// </summary>
	protected int mModeSkirmish 								= -1;

	// Practice mode
	protected FNode			mNodePractice 						= null;
	protected FNode			mNodePracticeContents 				= null;
	protected FLabel		mNodePracticeTitle					= null;
	protected FLabel		mNodePracticeDetails				= null;
	protected List<FUIToggleButton> mPracticeDifficultyButtons	= new List<FUIToggleButton>();
	protected FLabel		mPracticeDifficultySelectTitle 		= null;
	protected FLabel		mPracticeMapSelectTitle				= null;
	protected FLabel		mPracticeFactionSelectTitle			= null;
	protected FUIButton		mPracticeDifficultySelectButton 	= null;
	protected FUIButton		mPracticeMapSelectButton 			= null;
	protected FFactionEntry	mPracticeFactionPickerButton		= null;
	/// <summary>
	/// Faction chosen through the faction picker page; it stays 0 until the picker reports a
	/// choice.
	/// </summary>
	protected int			mPracticeFactionDBID				= 0;
	protected int 			mModePractice 						= -1;
	/// <summary>
	/// Practice difficulty, overwritten with the pressed toggle's text by HandleDifficultyButton.
	/// </summary>
	protected string		mPracticeDifficulty 				= "Normal";

	/// <summary>
	/// Shared by the poster grids and the map. When true, the layout math reserves 16 px for scroll
	/// bars and adds 32 px of item spacing.
	/// </summary>
	protected bool			mShowScrollBars 					= false;

	// Debug
	protected FNode			mNodeDebug 							= null;
	protected FSlicedSprite	mNodeDebugBackground 				= null;
	protected FUIScrollListGrid	mDebugButtonList 				= null;
	protected FUIButton 	mButtonSkirmishMap 					= null;
	protected FUIButton 	mButtonPlay 						= null;
	protected FUIButton 	mButtonPlayLocal 					= null;
	protected FUIButton 	mButtonPlayManualServer 			= null;

	// Teaching
	protected string		mTeachingModule						= null;

	// Constructors
	public FPageSolo(string name)
		: base(name, false) {

		// Campaign
		mNodePosterGridBackground = new FSlicedSprite(Name + ".NodePosterGridBackground", "FrameLight3.png");

		// The constructor builds every widget for all modes up front. Most sizing and docking is
		// left to the Layout methods, because it depends on mContentsSize. Mode roots are parented
		// to mContents here, and the Layout methods later detach the ones not in use.
		mNodeCampaign = new FNode(Name + ".NodeCampaign");
		mNodeCampaign.SetParent(mContents);
		mNodeCampaign.ExpandToFill(mContents, 0f, 0f);

		// Shows scroll bars only when mShowScrollBars is set; ClipToExtents limits the posters'
		// drawing to the grid's extents.
		mCampaignPosterGrid = new FUIScrollListGrid(Name + ".CampaignPosterGrid", FUIScrollListGrid.Orientations.Horizontal, mShowScrollBars);
		mCampaignPosterGrid.ClipToExtents = true;
		mCampaignPosterGrid.ItemMargin = new Vector2(0f, 0f);

		mNodeCampaignContents = new FNode(Name + ".NodeCampaignContents");

		mNodeCampaignBackground = new FSlicedSprite(Name + ".NodeCampaignContentsBackground", "DialogBackground004.png");
		mNodeCampaignBackground.SetParent(mNodeCampaignContents);

		mNodeCampaignSidebarBackground = new FSlicedSprite(Name + ".NodeCampaignSidebarBackground", "DialogBackground004.png");
		mNodeCampaignSidebarBackground.SetParent(mNodeCampaign);

		mNodeCampaignTitleBar = new FUITitleBar(Name + ".CampaignTitleBar");
		mNodeCampaignTitleBar.AllowBugButton = false;
		mNodeCampaignTitleBar.AllowOptionButton = false;
		mNodeCampaignTitleBar.SetCloseButtonAsBack();
		// The close button acts as Back: HandleCampaignCloseButton clears the campaign selection,
		// so the next layout shows the poster grid again.
		mNodeCampaignTitleBar.SetCloseButton(HandleCampaignCloseButton);

		mCampaignDetails = new FPregameDetails(Name + ".CampaignDetails");
		mCampaignDetails.SetParent(mNodeCampaignContents);

		// This starting size is replaced by UpdateSizes in LayoutCampaign once the panel width is
		// known.
		mMapScroll = new FUIScrollMapHorizontal(Name + ".Map", new Vector2(2048f, 500f), mShowScrollBars);
		mMapScroll.SetParent(mNodeCampaignContents);

		mNodeCampaignDifficulty = new FNode(Name + ".NodeCampaignDifficulty");
		mNodeCampaignDifficulty.SetParent(mNodeCampaign);

		mNodeCampaignDifficultyBackground = new FSlicedSprite(Name + ".NodeCampaignDifficultyBackground", "TextBackTitle2.png");
		mNodeCampaignDifficultyBackground.ExpandToFill(mNodeCampaignDifficulty);
		mNodeCampaignDifficultyBackground.SetParent(mNodeCampaignDifficulty);

		mNodeCampaignDifficultyTitle = new FLabel("DefaultStyleStroke", FLoc.GetString("Solo.Campaign.SelectDifficulty"), cTextSize);
		mNodeCampaignDifficultyTitle.Color = FUI.Colors.UITitle;
		mNodeCampaignDifficultyTitle.SetParent(mNodeCampaignDifficulty);
		// Normal starts checked with Data 1 and Hard unchecked with Data 2;
		// SyncCampaignDifficultyButtons later resets both from mCampaignDifficultyName.
		mNodeCampaignDifficultyButtons.Add(AllocateToggle("Solo.Campaign.DifficultyNormal", true, 1, HandleCampaignDifficulty));
		mNodeCampaignDifficultyButtons.Add(AllocateToggle("Solo.Campaign.DifficultyHard", false, 2, HandleCampaignDifficulty));
		for (int i = 0; i < mNodeCampaignDifficultyButtons.Count; i++) {
			// Enlarges each toggle's touch area to 2.5 times its width and 1.4 times its height.
			mNodeCampaignDifficultyButtons[i].SetColliderScale(new Vector2(2.5f, 1.4f));
		}

		// Challenge
		mNodeChallenge = new FNode(Name + ".NodeChallenge");
		mNodeChallenge.SetParent(mContents);
		mNodeChallenge.ExpandToFill(mContents, 0f, 0f);

		mChallengeFeatureLockedBackground = new FSlicedSprite(Name + ".ChallengeFeatureUnavailableBackground", "DialogBackground004.png");
		mChallengeFeatureLockedLabel = new FLabel(Name + ".ChallengeFeatureUnavailableLabel", "DefaultStyle", FLoc.GetString("DeckBuilder.FeatureUnavailable"), 48f);
		mChallengeFeatureLockedLabel.Color = FColorNames.Get("UIBody");
		mChallengeFeatureLockedLabel.SetParent(mChallengeFeatureLockedBackground);
		mChallengeFeatureLockedLabel.ExpandToFill(mChallengeFeatureLockedBackground);

		mChallengePosterGrid = new FUIScrollListGrid(Name + ".ChallengePosterGrid", FUIScrollListGrid.Orientations.Horizontal, mShowScrollBars);
		mChallengePosterGrid.ClipToExtents = true;
		mChallengePosterGrid.ItemMargin = new Vector2(0f, 0f);

		mNodeChallengeContents = new FNode(Name + ".NodeChallengeContents");

		mNodeChallengeBackground = new FSlicedSprite(Name + ".NodeChallengeContentsBackground", "DialogBackground004.png");
		mNodeChallengeBackground.SetParent(mNodeChallengeContents);

		mNodeChallengeSidebarBackground = new FSlicedSprite(Name + ".NodeChallengeSidebarBackground", "DialogBackground004.png");
		mNodeChallengeSidebarBackground.SetParent(mNodeChallenge);

		mNodeChallengeTitleBar = new FUITitleBar(Name + ".ChallengeTitleBar");
		mNodeChallengeTitleBar.AllowBugButton = false;
		mNodeChallengeTitleBar.AllowOptionButton = false;
		mNodeChallengeTitleBar.SetCloseButtonAsBack();
		mNodeChallengeTitleBar.SetCloseButton(HandleChallengeCloseButton);
		mNodeChallengeTitleBar.SetParent(mNodeChallengeContents);

		mChallengeDetails = new FPregameDetails(Name + ".ChallengeDetails");
		mChallengeDetails.SetParent(mNodeChallengeContents);

		// Paginated entry grid with no scroll bars. Its ScrolledEvent keeps the page arrows in
		// step with the current page, and the 150 px drag threshold sets how far a drag must go
		// before it counts.
		mChallengeGrid = new FUIScrollListGrid(Name + ".ChallengeGrid", FUIScrollListGrid.Orientations.Horizontal, false);
		mChallengeGrid.SetPaginated(true, true);
		mChallengeGrid.ItemMargin = new Vector2(8f, 8f);
		mChallengeGrid.ScrolledEvent += SyncChallengeGridButtons;
		mChallengeGrid.DragThreshold = 150f;
		mChallengeGrid.SetParent(mNodeChallengeContents);
		mChallengeGrid.ClipToExtents = false;

		mChallengeListLeftButton = new FUIButton(Name + ".ChallengeListLeftButton");
		mChallengeListLeftButton.SetBackground("DialogWoodArrow.png");
		mChallengeListLeftButton.AddHandleRelease(HandleButtonChallengeListLeft);
		mChallengeListLeftButton.SetParent(mNodeChallengeContents);
		mChallengeListLeftButton.ColliderScale = new Vector2(1.5f, 2f);

		mChallengeListRightButton = new FUIButton(Name + ".ChallengeListRightButton");
		mChallengeListRightButton.SetBackground("DialogWoodArrow.png");
		// The right arrow reuses the left arrow's sprite, mirrored by a negative X scale.
		// ScaleNormal and ScalePressed also carry the -1, so the press animation keeps it
		// mirrored.
		mChallengeListRightButton.ScaleX = -1f;
		
		mChallengeListRightButton.ScaleNormal = new Vector2(-1f, 1f);
		mChallengeListRightButton.ScalePressed = new Vector2(-0.95f, 0.95f);

		mChallengeListRightButton.AddHandleRelease(HandleButtonChallengeListRight);
		mChallengeListRightButton.SetParent(mNodeChallengeContents);
		mChallengeListRightButton.ColliderScale = new Vector2(1.5f, 2f);

		mNodeChallengeReward = new FNode(Name + ".NodeChallengeReward");
		mNodeChallengeReward.SetParent(mNodeChallenge);

		mNodeChallengeRewardBackground = new FSlicedSprite(Name + ".NodeChallengeRewardBackground", "TextBackTitle2.png");
		mNodeChallengeRewardBackground.ExpandToFill(mNodeChallengeReward);
		mNodeChallengeRewardBackground.SetParent(mNodeChallengeReward);

		mChallengeRewardTitle = new FLabel("DefaultStyle", FLoc.GetString("Solo.ChallengeReward"), cTextSize);
		mChallengeRewardTitle.Color = FUI.Colors.UITitle;
		mChallengeRewardTitle.SetParent(mNodeChallengeReward);

		mChallengeRewardIcon = new FSprite("WhiteSquare.png");
		mChallengeRewardIcon.SetParent(mNodeChallengeReward);

		mChallengeRewardCollectButton = FUI.Buttons.AllocateStandardButton(FLoc.GetString("CollectButtonLowercase"), HandleChallengeRewardCollect);
		mChallengeRewardCollectButton.SetParent(mNodeChallengeReward);
		mChallengeRewardCollectButton.SetBackground("SpindleButtonGreen.png");
		mChallengeRewardCollectButton.SetFont("DefaultStyleStroke", cTextSize);

		mChallengeProgressBar = new FUIProgressBar(Name + ".ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
		mChallengeProgressBar.SetParent(mNodeChallengeReward);
		mChallengeProgressBar.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
		mChallengeProgressBar.DefaultForegroundColor = FColorNames.Get("UIBlueButton");

		mChallengeProgressBarLabel = new FLabel("DefaultStyleLightStroke", string.Empty, cTextSize, false);
		mChallengeProgressBarLabel.SetParent(mNodeChallengeReward);
		mChallengeProgressBarLabel.ExpandToFill(mChallengeProgressBar);

		// Created unparented; SetupChallengeRewardNode attaches it only when the group is complete
		// and the reward can no longer be claimed.
		mChallengeRewardCheckMark = new FSprite("CheckMark.png");

		// Practice
		mNodePractice = new FNode(Name + ".NodePractice");
		mNodePractice.SetParent(mContents);

		mNodePracticeContents = new FNode(Name + ".NodePracticeContents");

		mPracticeDifficultySelectTitle = new FLabel(Name + ".TitleDifficultySelect", "DefaultStyleStroke", string.Empty, cTextSize);
		mPracticeDifficultySelectTitle.Color = FColorNames.Get("UIBody");
		mPracticeDifficultySelectTitle.Text = FLoc.GetString("Solo.Practice.SelectDifficulty");

		mPracticeMapSelectTitle = new FLabel(Name + ".TitleMapSelect", "DefaultStyleStroke", string.Empty, cTextSize);
		mPracticeMapSelectTitle.Color = FColorNames.Get("UIBody");
		mPracticeMapSelectTitle.Text = FLoc.GetString("Solo.Practice.SelectMap");

		mPracticeFactionSelectTitle = new FLabel(Name + ".TitleFactionSelect", "DefaultStyleStroke", string.Empty, cTextSize);
		mPracticeFactionSelectTitle.Color = FColorNames.Get("UIBody");
		mPracticeFactionSelectTitle.Text = FLoc.GetString("Solo.Practice.SelectFaction");

		// The button shows faction 0 until a choice arrives from the picker page.
		mPracticeFactionPickerButton = new FFactionEntry(0);
		mPracticeFactionPickerButton.SetParent(mNodePracticeContents);

		mPracticeDifficultyButtons.Add(AllocateToggle("Solo.Practice.DifficultyEasy", false, 0, HandleDifficultyButton));
		mPracticeDifficultyButtons.Add(AllocateToggle("Solo.Practice.DifficultyNormal", true, 1, HandleDifficultyButton));
		mPracticeDifficultyButtons.Add(AllocateToggle("Solo.Practice.DifficultyHard", false, 2, HandleDifficultyButton));
		for (int i = 0; i < mPracticeDifficultyButtons.Count; i++) {
			mPracticeDifficultyButtons[i].SetColliderScale(new Vector2(2.5f, 1.4f));
		}

		// One picker page is reused for every press. Its choice event updates both the visible
		// button and mPracticeFactionDBID, which PracticeFactionDBID exposes.
		FPageFactionPicker factionPickPage = new FPageFactionPicker("FactionPicker");
		factionPickPage.AddChoiceChangedEvent(delegate(int id) {
			mPracticeFactionPickerButton.SetFaction(id);
			mPracticeFactionDBID = id;
		});
		mPracticeFactionPickerButton.AddClickEvent(delegate {
			FApp.HUD.PushPage(factionPickPage, true, false);
		});

		mNodePracticeDetails = new FLabel(Name + ".NodePracticeDetail", "DefaultStyleLight", FLoc.GetString("Solo.Practice.Details"), cTextSize);
		mNodePracticeDetails.Color = FColorNames.Get("UIDetail");
		mNodePracticeDetails.Wrap = true;

		// Skirmish
		mNodeSkirmish = new FNode(Name + ".NodeSkirmish");
		mNodeSkirmish.SetParent(mContents);
		mNodeSkirmish.ExpandToFill(mContents, 0f, 0f);

		mSkirmishFeatureLockedBackground = new FSprite(Name + ".SkirmishFeatureUnavailableBackground", "DialogBackground004.png");
		mSkirmishFeatureLockedLabel = new FLabel(Name + ".SkirmishFeatureUnavailableLabel", "DefaultStyle", FLoc.GetString("DeckBuilder.FeatureUnavailable"), 48f);
		mSkirmishFeatureLockedLabel.Color = FColorNames.Get("UIBody");
		mSkirmishFeatureLockedLabel.SetParent(mSkirmishFeatureLockedBackground);
		mSkirmishFeatureLockedLabel.ExpandToFill(mSkirmishFeatureLockedBackground);

		mSkirmishDifficultyButton = FUI.Buttons.AllocateStandardButton2("Solo.ButtonDifficulty", HandleButtonSkirmishDifficulty);

		// The one deck panel shared by all modes. A deck change triggers a full relayout, and the
		// play button routes to HandlePlayEvent.
		mPlayDeck = new FPanelPlayDeck(Name + ".PlayDeck", false, "DialogBackground004.png");
		mPlayDeck.AddDeckChangedEvent(HandleDeckChangedEvent);
		mPlayDeck.AddPlayEvent(HandlePlayEvent);

		// Debug
		mNodeDebug = new FNode(Name + ".Debug");
		mNodeDebugBackground = new FSlicedSprite(Name + ".DebugBackground", "BlackSquare.png");
		mNodeDebugBackground.ExpandToFill(mNodeDebug);
		mNodeDebugBackground.SetParent(mNodeDebug);

		// Vertical list of debug start buttons; LayoutDebugPregameButtons decides whether this
		// node is attached at all.
		mDebugButtonList = new FUIScrollListGrid(Name + ".DebugButtons", FUIScrollListGrid.Orientations.Vertical, false);
		mDebugButtonList.ExpandToFill(mNodeDebug);
		mDebugButtonList.SetParent(mNodeDebug);

		mButtonSkirmishMap 		= FUI.Buttons.AllocateStandardButton2("Solo.ButtonMap", HandleButtonMap);
		mButtonPlay 			= FUI.Buttons.AllocateStandardButton2("PlayButton", HandleStartGameSoloButton);
		mButtonPlayLocal 		= FUI.Buttons.AllocateStandardButton2("PlayButtonLocal", HandleStartGameSoloLocalButton);
		mButtonPlayManualServer = FUI.Buttons.AllocateStandardButton2("Manual", HandleStartGameManualServerButton);

		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonSkirmishMap));
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonPlay));
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonPlayLocal));
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonPlayManualServer));

		// Practice title
		mNodePracticeTitle = new FLabel(Name + ".NodePracticeTitle", "DefaultStyle", FLoc.GetString("Solo.Practice.Title"), 48f);
		mNodePracticeTitle.Color = FUI.Colors.UITitle;
	}

	// Public properties
	public bool IsInCampaign {
		// True when the base class's current mode equals the campaign id that AddTabs assigned.
		get { return mMode == mModeCampaign; }
	}

	public bool IsInChallenge {
		get { return mMode == mModeChallenge; }
	}

	public bool IsInSkirmish {
		get { return mMode == mModeSkirmish; }
	}

	public bool IsInPractice {
		get { return mMode == mModePractice; }
	}

	/// <summary>
	/// Reads mGameMode, which OnSetMode sets, rather than the tab id, so it tells which kind of
	/// game was prepared.
	/// </summary>
	public bool IsInPracticeGame {
		get { return (mGameMode == GameModes.Practice); }
	}

	public string PracticeDifficulty {
		get { return mPracticeDifficulty; }
	}
	
	public int PracticeFactionDBID {
		get { return mPracticeFactionDBID; }
	}
	
	public FPanelPlayDeck PlayDeck {
		get { return mPlayDeck; }
	}

	/// <summary>
	/// Back button of the campaign title bar; the teaching steps in this class also target it for
	/// their back clicks.
	/// </summary>
	public FUIButton CampaignCloseButton {
		get { return mNodeCampaignTitleBar.CloseButton; }
	}

	public FUIButton ChallengeCloseButton {
		get { return mNodeChallengeTitleBar.CloseButton; }
	}

	// Public methods
	public FUIToggleButton AllocateToggle(string stringId, bool initialValue, int data, Action<FUIButton, FTouch> handler) {
		// Builds a checkbox-style toggle with on and off sprites. The label falls back to the raw
		// string id when localization returns null or empty. The data argument goes into Data,
		// where handlers such as GetDifficultyString read it back.
		FUIToggleButton button = new FUIToggleButton("Button_" + stringId);
		button.SetForeground("ButtonOn.png");
		button.SetForegroundUnchecked("ButtonOff.png");
		button.AddHandleRelease(handler);
		string localizedText = FLoc.GetString(stringId);
		string text = string.IsNullOrEmpty(localizedText) ? stringId : localizedText;
		button.SetText(text, "DefaultStyleLight", cTextSize, 300, false, cToggleButtonTextOffset);
		button.SetTextColor(FColorNames.Get("UIBody"));
		button.Checked = initialValue;
		button.Data = data;
		return button;
	}

	// Protected methods
	protected override void AddTabs() {
		// Mode ids are registered before the tab buttons that refer to them. Tabs are appended in
		// the same order as the modes, and the teaching code indexes mButtonTabs by mode id, so
		// the two orders have to match.
		mModeCampaign = AddMode("Campaign");
		mModeChallenge = AddMode("Challenge");
		mModePractice = AddMode("Practice");

		FPageTabbedTab tab = AllocateTabButton(Name + ".ButtonCampaign", mModeCampaign, HandleButtonCampaign);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton(Name + ".ButtonChallenge", mModeChallenge, HandleButtonChallenges);
		mButtonTabs.Add(tab);

		tab = AllocateTabButton(Name + ".ButtonPractice", mModePractice, HandleButtonPractice);
		mButtonTabs.Add(tab);

		FinishAddTabs(null, 256, 96);
	}

	/// <summary>
	/// Without player meta there is nothing to flag. Practice has no new-thing check here and falls
	/// through to false.
	/// </summary>
	protected override bool TabHasNewThing(int modeID) {
		if(FApp.PlayerMeta == null) {
			return false;
		}
		if(modeID == mModeCampaign) {
			return (FApp.PlayerMeta.HasNewCampaign());
		} else if(modeID == mModeChallenge) {
			return (FApp.PlayerMeta.HasNewChallenge());
		} else if(modeID == mModeSkirmish) {
			return (FApp.PlayerMeta.HasNewFeature((TangoMeta.PlayerFeatures.SoloSkirmish)));
		}
		return false;
	}

	/// <summary>
	/// Only the campaign and challenge tabs show a count; every other mode reports 0.
	/// </summary>
	protected override int GetTabNewThingCount(int modeID) {
		if(FApp.PlayerMeta == null) {
			return 0;
		}
		if(modeID == mModeCampaign) {
			return (FApp.PlayerMeta.GetNewCampaignCount());
		} else if(modeID == mModeChallenge) {
			return (FApp.PlayerMeta.GetNewChallengeCount());
		}
		return 0;
	}

	/// <summary>
	/// Forwards the page depth to the deck panel, which may be parented under any mode node.
	/// </summary>
	public override void SetPageDepth(int depth) {
		base.SetPageDepth(depth);
		mPlayDeck.SetPageDepth(mPageDepth);
	}

	/// <summary>
	/// Both poster grids' scroll positions are read before the mode layout runs, because refilling
	/// a poster grid scrolls it to the left; they are put back afterwards whichever mode was laid
	/// out. A grid that had no items before the layout has no position worth keeping, so it is
	/// scrolled to the left instead.
	/// </summary>
	protected override void LayoutContent() {
		StartLayoutContentNode();
		bool blockRestoringChallengeScrollPosition = (mChallengePosterGrid.NumberItems <= 0);
		bool blockRestoringCampaignScrollPosition = (mCampaignPosterGrid.NumberItems <= 0);

		Vector2 cPosition = mCampaignPosterGrid.ScrollPosition;
		Vector2 chPosition = mChallengePosterGrid.ScrollPosition;

		if(mMode == mModeCampaign) {
			LayoutCampaign();
		} else if(mMode == mModeChallenge) {
			LayoutChallenge();
		} else if(mMode == mModeSkirmish) {
			LayoutSkirmish();
		} else if(mMode == mModePractice) {
			LayoutPractice();
		}

		if (blockRestoringCampaignScrollPosition) {
			mCampaignPosterGrid.ScrollToLeft();
		} else {
			mCampaignPosterGrid.SetScrollPosition(cPosition);
		}

		if (blockRestoringChallengeScrollPosition) {
			mChallengePosterGrid.ScrollToLeft();
		} else {
			mChallengePosterGrid.SetScrollPosition(chPosition);
		}
		FinishLayoutContentNode();
	}

	/// <summary>
	/// Returns whether the debug node ended up shown under parentNode; callers use the result to
	/// raise it above nodes docked later. While the local enabled flag is false, the node is
	/// detached and false is returned.
	/// </summary>
	protected bool LayoutDebugPregameButtons(FNode parentNode) {
		bool enabled = false;

		if(!enabled) {
			mNodeDebug.Unparent();
			return false;
		}
		if(mNodeDebug.Parent != parentNode) {
			mNodeDebug.Unparent();
			mNodeDebug.SetParent(parentNode);
		}

		// A 200 by 240 list with 96 px rows shows two and a half buttons before it scrolls.
		mDebugButtonList.UpdateSizes(new Vector2(200f, 240f),
									new Vector2(200f, 96f),
									Vector2.zero);
		mDebugButtonList.ItemMargin = new Vector2(0f, 0f);
		mNodeDebug.DockInside(parentNode, InnerDock.TopLeft, new Vector2(200f, 240f), 0f, 16f);

		mButtonSkirmishMap.SetText(FLoc.Format("Solo.ButtonMap", new object[] {GetSkirmishMapVisibleName()} ));
		mButtonPlayManualServer.Enable(false, true);

		if(mDebugButtonList.NumberItems > 0) {
			mDebugButtonList.LayoutListContents(true, false);
			mDebugButtonList.StopMovement();
			mDebugButtonList.ScrollToTop();
		}
		return true;
	}

	/// <summary>
	/// Docks the shared deck panel at the bottom of parentNode and fills it. A deck is shown if it
	/// is full, or whenever selectDeckAllowed is false, which is how a fixed map deck is shown as
	/// is. Otherwise the panel is filled with null. Example: an incomplete player deck with
	/// selectDeckAllowed true ends up as Fill(null, true). The play label is refreshed at the end.
	/// </summary>
	protected void LayoutPlayDeck(FNode parentNode, FSimDeck deck, bool selectDeckAllowed) {
		FMetaProtoLevelGroup challengeGroup = FMeta.LevelDefManager.GetChallengeGroup(mChallengeGroupName);

		// Fixed height of 800; the width equals the sidebar width so the panel fits the sidebar
		// backgrounds.
		mPlayDeckSize = new Vector2(cSidebarWidth, 800f);

		mPlayDeck.SetBackgroundVisible(false);
		mPlayDeck.LayoutStory(mPlayDeckSize, IsInChallenge);
		mPlayDeck.SwitchToPlayButton();
		// Reparents only when the parent changes, because the same panel moves between the
		// campaign, challenge, skirmish and practice nodes.
		if(mPlayDeck.Parent != parentNode) {
			mPlayDeck.Unparent();
			mPlayDeck.SetParent(parentNode);
		}
		mPlayDeck.DockInside(parentNode, InnerDock.Bottom, mPlayDeck.Size, 0f, 0f);

		bool didFillDeck = false;
		if(deck != null) {
			if(deck.GetIsDeckFull() || !selectDeckAllowed) {
				mPlayDeck.Fill(deck, selectDeckAllowed);
				didFillDeck = true;
			}
		}
		if(!didFillDeck) {
			mPlayDeck.Fill(null, selectDeckAllowed);
		}
		SyncPlayDeckString();
	}

	/// <summary>
	/// Clearing of map markers is deferred to this point, so several state changes between layouts
	/// cost one rebuild. Each marker is removed from the map and cleaned up before the list is
	/// emptied; AddMapLevel recreates them during the campaign layout.
	/// </summary>
	protected override void StartLayoutContentNode() {
		base.StartLayoutContentNode();

		if(mNeedToClearMapItems) {
			mNeedToClearMapItems = false;
			mMapScroll.RemoveItems(true);
			foreach(FUIScrollMapItem item in mMapItems) {
				item.Cleanup();
			}
			mMapItems.Clear();
		}
	}

	/// <summary>
	/// Dispatches to the mode's sync method, then refreshes the play label, which depends on the
	/// new selection. Practice has no branch here.
	/// </summary>
	protected override void SyncLevelSelection() {
		if(mMode == mModeCampaign) {
			SyncLevelSelectCampaign();
		} else if(mMode == mModeChallenge) {
			SyncSelectedChallenge();
		} else if(mMode == mModeSkirmish) {
			SyncLevelSelectSkirmish();
		}
		SyncPlayDeckString();
	}

	/// <summary>
	/// Chooses one of four play labels from two flags: local play, from CalculatePlayDeckLocal, and
	/// replay, meaning the selected campaign or challenge level has at least one win. Example: a
	/// beaten campaign level played through the server shows ReplayButton. Skirmish, practice and a
	/// missing player meta leave replay false. mPlayDeckLocal is cached here for HandlePlayEvent.
	/// </summary>
	protected void SyncPlayDeckString() {
		bool replay = false;
		if(FApp.PlayerMeta != null) {
			if(mMode == mModeCampaign) {
				FLevelInfo levelInfo = FApp.PlayerMeta.GetCampaignLevelInfo(mCampaignGroupName, mCampaignLevelSetName, mCampaignDifficultyName);
				if(levelInfo != null && levelInfo.Wins > 0) {
					replay = true;
				}
			} else if(mMode == mModeChallenge) {
				FLevelInfo levelInfo = FApp.PlayerMeta.GetChallengeLevelInfo(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
				if(levelInfo != null && levelInfo.Wins > 0) {
					replay = true;
				}
			}
		}
		// NOTE: Be sure to update HandlePracticeEvent if you make any changes here!
		mPlayDeckLocal = CalculatePlayDeckLocal();
		
		if(mPlayDeckLocal) {
			if(replay) {
				mPlayDeck.SetPlayButtonString(FLoc.GetString("ReplayButtonLocal"));
			} else {
				mPlayDeck.SetPlayButtonString(FLoc.GetString("PlayButtonLocal"));
			}
		} else {
			if(replay) {
				mPlayDeck.SetPlayButtonString(FLoc.GetString("ReplayButton"));
			} else {
				mPlayDeck.SetPlayButtonString(FLoc.GetString("PlayButton"));
			}
		}
	}

	/// <summary>
	/// Refreshes the tab badge counts on every update, so new campaigns or challenges show while
	/// the page is open.
	/// </summary>
	protected override void HandleUpdate() {
		base.HandleUpdate();
		UpdateTabNewCounts();
	}

	/// <summary>
	/// Returning to the page forces the map markers to be rebuilt. It then moves the selection to
	/// newly unlocked content: the first new campaign level, or the next unfinished challenge after
	/// a win.
	/// </summary>
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		mNeedToClearMapItems = true;

		// If there's a new campaign level, switch to it
		if(mMode == mModeCampaign && PickNewlyUnlockedCampaignLevel()) {
			SyncLevelSelectCampaign();
		}

		// If there's a new challenge level, switch to it
		if(mMode == mModeChallenge && FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Challenges)) {
			PickNewlyUnlockedChallengeLevel();
			SyncSelectedChallenge(true);
		}

		// Practice turns the play and deck buttons back on, since other modes may have disabled
		// them on the shared panel.
		if(mMode == mModePractice) {
			mPlayDeck.SetPlayButtonState(true, false, true);
			mPlayDeck.SetDeckButtonState(true);
		}
	}

	/// <summary>
	/// Runs after the base class has changed mode. Each branch sets the game mode and type used to
	/// start a match, and a default level is picked when a group is chosen but no level set is. The
	/// method always ends by laying out the tabs and the content.
	/// </summary>
	protected override void OnSetMode(int oldMode, int currentMode) {
		if(mMode != oldMode) {
			mNeedToClearMapItems = true;
		}
		if(mMode == mModeCampaign) {
			mGameMode = GameModes.Campaign;
			mGameType = GameTypes.Campaign;

			bool allowCampaignDifficulty = true;
			// Until the first-time flow is finished, the campaign tab is forced to the
			// FTUECampaign group, replacing any earlier choice.
			if (allowCampaignDifficulty && !FApp.HasFinishedFTUE()) {
				mCampaignGroupName = "FTUECampaign";
			}

			if(!string.IsNullOrEmpty(mCampaignGroupName) && string.IsNullOrEmpty(mCampaignLevelSetName)) {
				// set a default level set
				PickDefaultCampaignLevel();
			}
		} else if(mMode == mModeChallenge) {
			mGameMode = GameModes.Challenge;
			mGameType = GameTypes.Challenge;

			bool needsLevelSet = false;
			if(!string.IsNullOrEmpty(mChallengeGroupName) && string.IsNullOrEmpty(mChallengeLevelSetName)) {
				needsLevelSet = true;
			}

			if(needsLevelSet) {
				// set a default level set
				PickDefaultChallengeLevel();
			}
		} else if(mMode == mModeSkirmish) {
			mGameMode = GameModes.SoloSkirmish;
			mGameType = GameTypes.PVP;
			SyncLevelSelectSkirmish();
		} else if(mMode == mModePractice) {
			mGameMode = GameModes.Practice;
			mGameType = GameTypes.PVP;
			SetupPracticePlayDeck();
		}

		LayoutTabs();
		LayoutContent();
	}

	/// <summary>
	/// True only in campaign mode with an empty or FTUECampaign group name; a null name matches no
	/// case and returns false.
	/// </summary>
	public bool FTUECampaignSelected() {
		if (mMode != mModeCampaign) {
			return false;
		}
		switch (mCampaignGroupName) {
		case "": case "FTUECampaign":
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the index of the selected campaign level set in FAssetBundleManager.FTUEMaps. It
	/// returns -1 outside campaign mode or when the set is not listed. Example: a level set equal
	/// to the third entry returns 2.
	/// </summary>
	public int SelectedMapDownloadPhase() {
		if (mMode != mModeCampaign) {
			return -1;
		}
		for (int i = 0; i < FAssetBundleManager.FTUEMaps.Length; i++) {
			if (mCampaignLevelSetName == FAssetBundleManager.FTUEMaps[i]) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Checks run before a game starts. Most modes run the base check. Challenges, and the
	/// FTUECampaign group in campaign mode, only check for matchmaking or a background download.
	/// Every mode then needs a resolved map name. FTUECampaign starts at once. Other campaigns need
	/// the Friends feature and an unlocked level set. Challenges need the Challenges feature and an
	/// unlocked set, and skirmish needs its feature.
	/// </summary>
	protected override bool IsOkToStart(bool showDialog) {
		if(FApp.PlayerMeta == null) {
			return false;
		}
		bool disableCheck = false;

		if (mCampaignGroupName == "FTUECampaign") {
			disableCheck = true;
		}
		bool doSyncCheck = true; // just in case the check fails inexplicably
		if (mMode == mModeChallenge || (mMode == mModeCampaign && disableCheck)) {
			doSyncCheck = false;
		}
		if (doSyncCheck) {
			if (!base.IsOkToStart(showDialog)) {
				return false;
			}
		} else {
			if (IsMatchmaking(showDialog) || BlockStartDueToBackgroundDL(showDialog)) {
				return false;
			}
		}
	
		string mapName = GetResolvedMapName();
		if(string.IsNullOrEmpty(mapName)) {
			return false;
		}

		if(mMode == mModeCampaign) {
			if(disableCheck) {
				return true;
			}
			// Campaigns other than FTUECampaign stay closed until the Friends feature is
			// available.
			bool playerSocialFeaturesUnlocked = FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Friends);
			if(!playerSocialFeaturesUnlocked) {
				return false;
			}

			bool isLevelSetUnlocked = FApp.PlayerMeta.GetCampaignLevelUnlocked(mCampaignGroupName, mCampaignLevelSetName, mCampaignDifficultyName);
			if(!isLevelSetUnlocked) {
				return false;
			}
		} else if(mMode == mModeChallenge) {
			bool playerChallengesUnlocked = FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Challenges);
			if(!playerChallengesUnlocked) {
				return false;
			}

			bool isLevelSetUnlocked = FApp.PlayerMeta.GetChallengeLevelUnlocked(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
			if(!isLevelSetUnlocked) {
				return false;
			}
		} else if(mMode == mModeSkirmish) {
			bool playerSkirmishUnlocked = FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.SoloSkirmish);
			if(!playerSkirmishUnlocked) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Badge total for the whole page: new campaigns plus new challenges, or 0 without player meta.
	/// </summary>
	public override int GetNewStuffCount() {
		if(FApp.PlayerMeta != null) {
			return (FApp.PlayerMeta.GetNewCampaignCount() + FApp.PlayerMeta.GetNewChallengeCount());
		}
		return 0;
	}

	/// <summary>
	/// Lays out the campaign tab in one of two states. With no group chosen, it shows the poster
	/// grid and the tabs. With a group chosen, it hides the tabs and shows the map, details,
	/// difficulty toggles and play deck in a right-hand sidebar. Nothing happens until the contents
	/// width is positive, because every size is derived from mContentsSize.
	/// </summary>
	protected void LayoutCampaign() {
		if(mContentsSize.x < Mathf.Epsilon) {
			return;
		}

		mNodeChallenge.Unparent();
		mNodeSkirmish.Unparent();
		mNodeCampaign.SetParent(mContents);
		mNodePractice.Unparent();

		// These groups play with the deck stored in their map file and get no difficulty toggles.
		bool isFTUECampaign = false; 
		if (mCampaignGroupName == "FTUECampaign" ||
			mCampaignGroupName == "CouncilCampaign" || 
		    mCampaignGroupName == "DarkElfCampaign" ||
			mCampaignGroupName == "WardenCampaign" ||
			mCampaignGroupName == "CramForExamsCampaign") {
			isFTUECampaign = true;
		}
	
		// No campaign selected, layout the poster grid
		if(string.IsNullOrEmpty(mCampaignGroupName)) {
			mNodeCampaignDifficulty.Unparent();
			mNodeCampaignSidebarBackground.Unparent();
			mNodeCampaignContents.Unparent();
			mPlayDeck.Unparent();

			// Poster sizing with scroll bars off: the background is the contents width minus 72,
			// by floor(contents height * cGridScale). The viewport is 4 px smaller each way, and
			// the posters are squares as tall as the viewport. Example: a width of 1920 and a grid
			// height of 600 give a 1848 by 600 background, a 1844 by 596 viewport and 596 by 596
			// posters.
			int spaceForScrollBars = mShowScrollBars ? 16 : 0;
			Vector2 gridItemSpacing = mShowScrollBars ? new Vector2(0f, 32f) : Vector2.zero;
			int GameGridWidth = Mathf.FloorToInt(mContentsSize.y * FPageTabbed.cGridScale);
			Vector2 gridSize = new Vector2(mContentsSize.x - 72f, GameGridWidth + spaceForScrollBars * 2);
			mCampaignPosterGridSize = new Vector2(gridSize.x - 4f, gridSize.y - 4f - spaceForScrollBars);
			mCampaignPosterGridItemSize = new Vector2(mCampaignPosterGridSize.y, mCampaignPosterGridSize.y - spaceForScrollBars);
			if(mShowScrollBars) {
				mCampaignPosterGridItemSize.y += 8f;
				gridItemSpacing.x = mCampaignPosterGridSize.x;
			}
			
			// The background is shared with challenge and practice, so it is detached from another
			// mode's node before being docked here.
			if(mNodePosterGridBackground.Parent != null && mNodePosterGridBackground.Parent != mNodeCampaign) {
				mNodePosterGridBackground.Unparent();
			}
			mNodePosterGridBackground.SetParent(mNodeCampaign);
			// The 72 px bottom margin scales with the contents height: it is 72 at
			// cDefaultContentsHeight and 36 at half that height.
			mNodePosterGridBackground.DockInside(mNodeCampaign, InnerDock.Bottom, gridSize, 0f, Mathf.Floor(72f * mContentsSize.y / FPageTabbed.cDefaultContentsHeight));
			mNodePosterGridBackground.SetSprite("FrameLight3.png");

			mCampaignPosterGrid.SetParent(mNodeCampaign);
			mCampaignPosterGrid.UpdateSizes(mCampaignPosterGridSize, mCampaignPosterGridItemSize, gridItemSpacing);
			mCampaignPosterGrid.DockInside(mNodePosterGridBackground, InnerDock.Bottom, mCampaignPosterGridSize, 0f, 0f);
			FillCampaignPosters();

			ShowTabs(true);
		} else {
			// Tabs are hidden while a campaign is open; the title bar's Back button is the way
			// out.
			ShowTabs(false);
			mNodePosterGridBackground.Unparent();
			mCampaignPosterGrid.Unparent();
			mNodeCampaignSidebarBackground.SetParent(mNodeCampaign);
			// The sidebar is cSidebarWidth wide and 800 tall, docked right with the same
			// height-scaled bottom margin as the poster grid.
			mNodeCampaignSidebarBackground.DockInside(mNodeCampaign, InnerDock.Right, cSidebarWidth, 800f, cTitleOffset, Mathf.Floor(72f * mContentsSize.y / FPageTabbed.cDefaultContentsHeight));
			bool debugShown = LayoutDebugPregameButtons(mNodeCampaign);

			if(isFTUECampaign) {
				LayoutPlayDeckWithLockedDeck(mNodeCampaignSidebarBackground);
			} else {
				FSimDeck mCampaignDeck = null;
				if(FApp.PlayerMeta != null) {
					mCampaignDeck = FApp.PlayerMeta.GetCurrentSimDeck();
				}
				LayoutPlayDeck(mNodeCampaignSidebarBackground, mCampaignDeck, true);
			}
			LayoutPlayDeckWithLockedDeck(mNodeCampaignSidebarBackground);
			// The deck button starts disabled here and is turned back on below only for campaigns
			// that offer a difficulty choice.
			mPlayDeck.SetDeckButtonState(false);

			Vector2 gridItemSpacing = mShowScrollBars ? new Vector2(0f, 32f) : Vector2.zero;
			// The main panel takes the width left of the sidebar, minus cTextSize. Example:
			// contents 1920 wide give 1920 - 500 - 36 = 1384 by 800, and the map inside is 1384 -
			// 128 = 1256 by 512.
			Vector2 churchSize = new Vector2(mContentsSize.x - cSidebarWidth - cTextSize, 800f + (gridItemSpacing.y * 2));

			mNodeCampaignContents.SetParent(mNodeCampaign);
			mNodeCampaignContents.DockOutside(mNodeCampaignSidebarBackground, OuterDock.Left, churchSize, 0f, 0f);
			mNodeCampaignBackground.DockInside(mNodeCampaignContents, InnerDock.Bottom, churchSize, 0f, 0f);

			mMapSize = new Vector2(churchSize.x - 128f, 512f);
			Vector2 detailsSize = new Vector2(960f, 170f);
			float detailsMargin = mShowScrollBars ? 24 : 32;
			// The details box is 960 by 170 in the panel's bottom-right corner, 32 px from the
			// edge, or 24 px when scroll bars are on.
			mCampaignDetails.DockInside(mNodeCampaignContents, InnerDock.BottomRight, detailsSize, 0f, detailsMargin);
			mCampaignDetails.Layout(detailsSize);

			if(mShowScrollBars) {
				gridItemSpacing.x = mMapSize.x;
				mMapSize.y += (gridItemSpacing.y * 2);
			}
			mMapScroll.DockInside(mNodeCampaignContents, InnerDock.Top, mMapSize, 0f, -90f);
			mMapScroll.UpdateSizes(mMapSize, mMapSize, gridItemSpacing);

			// Keeps the tab buttons drawn above the nodes that were just parented.
			mButtonTabNode.MoveToTop();

			if(!isFTUECampaign) {
				// The difficulty toggles stack under their title. The first docks below the title
				// shifted -96 in x, and each later one docks below the previous toggle, all with a
				// cTitleOffset (-16) vertical offset.
				mNodeCampaignDifficulty.SetParent(mNodeCampaignSidebarBackground);
				Vector2 difficultyNodeSize = new Vector2(mPlayDeckSize.x - 128f, 200f);
				mNodeCampaignDifficulty.DockInside(mNodeCampaignSidebarBackground, InnerDock.Top, difficultyNodeSize, 0f, -48f);
				mNodeCampaignDifficultyTitle.DockInside(mNodeCampaignDifficulty, InnerDock.Top, difficultyNodeSize.x, 48f, 0f, -8f);
				FNode dock = mNodeCampaignDifficultyTitle;
				for(int i = 0; i < mNodeCampaignDifficultyButtons.Count; i++) {
					mNodeCampaignDifficultyButtons[i].SetParent(mNodeCampaignDifficulty);
					if(dock == mNodeCampaignDifficultyTitle) {
						mNodeCampaignDifficultyButtons[i].DockOutside(dock, OuterDock.BottomLeft, new Vector2(48f, 48f), -96f, cTitleOffset);
					} else {
						mNodeCampaignDifficultyButtons[i].DockOutside(dock, OuterDock.BottomLeft, new Vector2(48f, 48f), 0f, cTitleOffset);
					}
					dock = mNodeCampaignDifficultyButtons[i];
				}
				SyncCampaignDifficultyButtons();

				mPlayDeck.SetDeckButtonState(true);
			} else {
				mNodeCampaignDifficulty.Unparent();
				mPlayDeck.SetDeckButtonState(false);
			}

			// The title text is set by SyncLevelSelectCampaign; here the bar is only sized to the
			// panel width and docked to its top.
			mNodeCampaignTitleBar.SetParent(mNodeCampaignContents);
			Vector2 titleBarSize = new Vector2(churchSize.x, FUITitleBar.cDefaultHeight);
			mNodeCampaignTitleBar.Layout(titleBarSize);
			mNodeCampaignTitleBar.DockInside(mNodeCampaignContents, InnerDock.Top, mNodeCampaignTitleBar.Size, 0f, -mNodeCampaignTitleBar.ExteriorMargin);

			// Adds the map markers, then syncs the selection, which also refreshes the details and
			// the play button.
			LayoutCampaignLevels();

			if(debugShown) {
				mNodeDebug.MoveToTop();
			}
		}
	}

	/// <summary>
	/// Rebuilds the poster grid from CampaignGroups while reusing poster widgets. The current
	/// posters are pushed onto the unused list in reverse, so popping from its end hands them back
	/// in their old order: posters [A, B, C] become unused [C, B, A], and the first three groups
	/// get A, B, C again. Names are deduplicated, a name with no group is skipped without taking a
	/// poster, and leftover posters stay pooled.
	/// </summary>
	protected void FillCampaignPosters() {
		// Grab all of the posters.
		mCampaignPosterGrid.RemoveItems(false);
		for(int p = 0; p < mCampaignPosters.Count; p++) {
			mUnusedCampaignPosters.Add(mCampaignPosters[mCampaignPosters.Count - p - 1]);
		}
		mCampaignPosters.Clear();

		List<string> uniqueCampaignNames = new List<string>();
		foreach(FMetaProtoLevelGroup campaignGroup in FMeta.LevelDefManager.CampaignGroups.Values) {
			if(!uniqueCampaignNames.Contains(campaignGroup.Name)) {
				uniqueCampaignNames.Add(campaignGroup.Name);
			}
		}

		for(int c = 0; c < uniqueCampaignNames.Count; c++) {
			FMetaProtoLevelGroup loopGroup = FMeta.LevelDefManager.GetCampaignGroup(uniqueCampaignNames[c]);
			if(loopGroup == null) {
				continue;
			}
			FPageSoloCampaignPoster cpPoster = null;
			if(mUnusedCampaignPosters.Count > 0) {
				cpPoster = mUnusedCampaignPosters[mUnusedCampaignPosters.Count - 1];
				mUnusedCampaignPosters.RemoveAt(mUnusedCampaignPosters.Count - 1);
			} else {
				cpPoster = new FPageSoloCampaignPoster(Name + ".CampaignPoster", HandleCampaignSelected);
			}
			// Campaign posters are set up with true here; FillChallengePosters passes false for
			// challenge posters.
			cpPoster.SetData(loopGroup, true);
			mCampaignPosterGrid.AddItem(cpPoster);
			mCampaignPosters.Add(cpPoster);
		}
		mCampaignPosterGrid.LayoutListContents(true, false);
		mCampaignPosterGrid.MarkDirtyRecursive();
		mCampaignPosterGrid.ScrollToLeft();
	}

	/// <summary>
	/// Linear search of the grid's items; a poster that is not found yields 0, the same result as
	/// the first slot.
	/// </summary>
	protected int FindIndexForCampaignPoster(FPageSoloCampaignPoster poster) {
		for(int i = 0; i < mCampaignPosterGrid.ListItems.Count; i++) {
			FPageSoloCampaignPoster uiPoster = mCampaignPosterGrid.ListItems[i] as FPageSoloCampaignPoster;
			if(poster == uiPoster) {
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Challenge counterpart of FindIndexForCampaignPoster, with the same result of 0 when the
	/// poster is not found.
	/// </summary>
	protected int FindIndexForChallengePoster(FPageSoloCampaignPoster poster) {
		for(int i = 0; i < mChallengePosterGrid.ListItems.Count; i++) {
			FPageSoloCampaignPoster uiPoster = mChallengePosterGrid.ListItems[i] as FPageSoloCampaignPoster;
			if(poster == uiPoster) {
				return i;
			}
		}
		return 0;
	}

	// Campaign may have multiple flavors of a level, like normal and hard.
	protected void LayoutCampaignLevels() {
		// Places a marker for each level set of the open group that has a map location and a level
		// at the current difficulty, then syncs the selection. The background uses the group's
		// pregame map images, with their 3D sizes reduced to x and z. A group without them gets a
		// 1500 by 468 black placeholder.
		if(FApp.PlayerMeta == null) {
			return;
		}
		FMetaProtoLevelGroup campaignGroup = FMeta.LevelDefManager.GetCampaignGroup(mCampaignGroupName);
		if(campaignGroup == null) {
			return;
		}

		if(campaignGroup.PregameMapNames.Count > 0 && campaignGroup.PregameMapSizes.Count > 0) {
			mMapScroll.SetMapSprites(campaignGroup.PregameMapNames, campaignGroup.PregameMapSizes.Select(p => new Vector2(p.x, p.z)).ToList<Vector2>());
		} else {
			mMapScroll.SetMapSprite("BlackSquare.png", new Vector2(1500, 468));
		}

		// The marker index starts at 1 and advances once for each level set that has a map
		// location, whether or not that set has a level at this difficulty. Example: sets A (on
		// the map), B (off the map) and C (on the map) get indexes 1 and 2.
		int mapIndex = 1;
		foreach(var pairSet in campaignGroup.LevelSets) {
			FMetaProtoLevelSet campaignSet = pairSet.Value;
			if(campaignSet.PregameMapLocation == FPoint2.invalid) {
				// This level doesn't appear on the map; skipping.
				continue;
			}
			foreach(KeyValuePair<string, FMetaProtoLevel> pair in campaignSet.Levels) {
				FMetaProtoLevel campaignLevel = pair.Value;
				if(campaignLevel.Difficulty != mCampaignDifficultyName) {
					continue;
				}
				bool selected = (mCampaignLevelSetName == campaignSet.Name);
				bool unlocked = FApp.PlayerMeta.GetCampaignLevelUnlocked(campaignGroup.Name, campaignSet.Name, mCampaignDifficultyName);
				bool beaten = false;
				FLevelInfo levelInfo = FApp.PlayerMeta.GetCampaignLevelInfo(campaignGroup.Name, campaignSet.Name, mCampaignDifficultyName);
				if(levelInfo != null && levelInfo.Wins > 0) {
					beaten = true;
				}

				string icon = string.Empty;
				LevelSetRewardTypes rewardType = LevelSetRewardTypes.Unknown;

				// The Normal reward icon is the set's icon name plus .png, unless that name is
				// empty or None. Hard rewards take their icon from the reward type; types other
				// than avatar, vanity crystal and card pack leave the icon empty.
				if(campaignLevel.Difficulty == "Normal" && !string.IsNullOrEmpty(campaignSet.NormalRewardIconName) && campaignSet.NormalRewardIconName != "None") {
					icon = campaignSet.NormalRewardIconName + ".png";
					rewardType = campaignSet.RewardTypeNormal;
				}

				if(campaignLevel.Difficulty == "Hard") {
					rewardType = campaignSet.RewardTypeHard;

					switch(campaignSet.RewardTypeHard) {
						case LevelSetRewardTypes.Avatar:
							icon = FMeta.AvatarManager.GetAvatarIcon(campaignSet.HardRewardDBID);
							break;
						case LevelSetRewardTypes.VanityCrystal:
							icon = FMeta.VanityManager.GetCrystalIcon(campaignSet.HardRewardDBID);
							break;
						case LevelSetRewardTypes.CardPack:
							icon = FMetaProtoPackManager.GetProtoPackCampaignMapImage((uint)campaignSet.HardRewardDBID);
							break;
					}
				}

				Vector2 levelNodeLocation = new Vector2(campaignSet.PregameMapLocation.x, campaignSet.PregameMapLocation.z);
				Vector2 rewardOffset;
				// Sets without a reward offset place the reward node 192 px to the right of the
				// marker.
				if(campaignSet.PregameRewardOffset == FPoint2.invalid) {
					rewardOffset = new Vector2(192f, 0f);
				} else {
					rewardOffset = new Vector2(campaignSet.PregameRewardOffset.x, campaignSet.PregameRewardOffset.z);
				}
				AddMapLevel(campaignGroup.Name, campaignSet.Name, mCampaignDifficultyName, FLocUtil.VisibleName(campaignSet), selected, !unlocked, beaten, mapIndex, levelNodeLocation, icon, rewardOffset, campaignSet.RewardLootTableName, rewardType);
			}
			mapIndex++;
		}
		SyncLevelSelectCampaign();
	}

	/// <summary>
	/// Loads the map's XML, finds Loot/FirstWinLootTable and evaluates that loot table for the
	/// current player and stats. It returns true if any resulting change's loot string contains
	/// Pack., and false when the map has no such element.
	/// </summary>
	protected bool HasPackAward(string levelName) {
		string lootName;

		XmlElement root = FSim.LoadXmlAsset(FSim.GetMapFileName(levelName));
		XmlElement loot = root.GetChild("Loot");
		if(loot != null) {
			XmlElement lootTableElement = loot.GetChild("FirstWinLootTable");
			if(lootTableElement != null) {
				lootName = lootTableElement.GetAttrib("Name", string.Empty);
				FMetaLootTable lt = FMeta.LootTableManager.GetLootTable(lootName);
				FMetaRequirementData rd = new FMetaRequirementData();
				List<FMetaChange> changeList = new List<FMetaChange>();
				rd.PlayerMeta = FApp.MetaManager.GetPlayerMeta();
				rd.PlayerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
				lt.Evaluate(rd, changeList, FRandom.Generic);

				foreach(FMetaChange change in changeList) {
					string changeLootStr = change.GetLootString();

					if(changeLootStr.Contains("Pack.")) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the marker for levelSetName in mMapItems or creates one, refreshes its state and adds
	/// it to the map at position. Markers are matched only by level set name, so
	/// mNeedToClearMapItems must clear them after a group change. The marker is centred on x and
	/// shifted by half its height on y: a location of (400, 200) with an 80 by 60 marker gives
	/// (360, 230).
	/// </summary>
	protected void AddMapLevel(string campaignName, string levelSetName, string difficultyName, string visibleName, bool selected, bool locked, bool beaten,
															 int levelIndex, Vector2 position, string rewardIconName, Vector2 rewardNodeOffset, string rewardLootTableName,
	                                                           LevelSetRewardTypes rewardType) {
		FUIScrollMapItem mapItem = null;
		for(int i = 0; i < mMapItems.Count; i++) {
			if(mMapItems[i].LevelName == levelSetName) {
				mapItem = mMapItems[i];
				break;
			}
		}

		if(mapItem == null) {
			mapItem = new FUIScrollMapItem(mMapScroll.NodeToScroll, this, levelIndex, rewardIconName, rewardNodeOffset, rewardLootTableName, rewardType);
			mapItem.SetName(levelSetName, visibleName);
			mMapItems.Add(mapItem);
		}

		bool hasNewStuff = false;
		if(FApp.PlayerMeta != null) {
			hasNewStuff = (FApp.PlayerMeta.HasNewCampaign(campaignName, levelSetName, difficultyName));
		}

		mapItem.SetState(locked, beaten, selected, hasNewStuff, rewardIconName, rewardNodeOffset, difficultyName, rewardType);
		Vector2 itemPosition = new Vector2(position.x - mapItem.Size.x / 2, position.y + mapItem.Size.y / 2);
		mMapScroll.AddItem(mapItem, itemPosition);
	}

	/// <summary>
	/// Refreshes the campaign sidebar for the current level set. It returns early when there is no
	/// map or the group is unknown. The deck is rebuilt first, using the map deck for FTUECampaign
	/// and the player's deck otherwise. Each marker is then selected or deselected by name, and the
	/// match is scrolled into view with its details shown; play is disabled if that level is
	/// locked. With no match, the map scrolls left, the details are hidden and play is disabled.
	/// </summary>
	protected void SyncLevelSelectCampaign() {
		if(mMapScroll == null) {
			return;
		}
		FMetaProtoLevelGroup campaignGroup = FMeta.LevelDefManager.GetCampaignGroup(mCampaignGroupName);
		if(campaignGroup == null) {
			return;
		}
		if(mCampaignGroupName == "FTUECampaign") {
			LayoutPlayDeckWithLockedDeck(mNodeCampaignSidebarBackground);
		} else {
			FSimDeck mCampaignDeck = null;
			if(FApp.PlayerMeta != null) {
				mCampaignDeck = FApp.PlayerMeta.GetCurrentSimDeck();
			}
			LayoutPlayDeck(mNodeCampaignSidebarBackground, mCampaignDeck, true);
		}

		bool selectionMade = false;
		for(int i = 0; i < mMapScroll.MapItems.Count; i++) {
			// Select this level if the level set matches what's in our selected layer
			FMetaProtoLevelSet levelSet = FMeta.LevelDefManager.GetCampaignLevelSet(mCampaignGroupName, mCampaignLevelSetName);
			if(mMapScroll.MapItems[i].LevelName == mCampaignLevelSetName && levelSet != null) {
				mMapScroll.MapItems[i].SetSelected(true);
				mMapScroll.ScrollToIndex(i);
				selectionMade = true;
				if(mMapScroll.MapItems[i].IsLocked) {
					// Falls back to a generic locked text when the level set has no unlock
					// description for this difficulty.
					string lockedDetails = FLocUtil.LockedDetails(levelSet, mCampaignDifficultyName);
					if(string.IsNullOrEmpty(lockedDetails)) {
						lockedDetails = FLoc.GetString("Map.Locked.Details");
					}
					mCampaignDetails.SetParent(mNodeCampaignContents);
					mCampaignDetails.SetText(FLocUtil.VisibleName(levelSet), lockedDetails);
					mPlayDeck.SetPlayButtonState(false, true, false, false);
				} else {
					mCampaignDetails.SetParent(mNodeCampaignContents);
					mCampaignDetails.SetText(FLocUtil.VisibleName(levelSet), FLocUtil.Details(levelSet));
					mPlayDeck.SetPlayButtonState(true, false, true, false);
				}
				mNodeCampaignTitleBar.SetTitle(FLocUtil.VisibleName(campaignGroup));
			} else {
				mMapScroll.MapItems[i].SetSelected(false);
			}
		}
		if(!selectionMade) {
			mMapScroll.ScrollToLeft();
			mCampaignDetails.Unparent();
			mPlayDeck.SetPlayButtonState(false, true, false, false);
		}
	}

	/// <summary>
	/// Public entry point that re-picks the default campaign level and lays the content out again.
	/// </summary>
	public void PickLatestUnlockCampaignLevel() {
		PickDefaultCampaignLevel();
		LayoutContent();
	}

	protected void HandleButtonCampaign(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode("Campaign", false); // No teaching for this
	}

	/// <summary>
	/// Picks the level set to select when a group or difficulty changes. The level set is cleared
	/// first, then every set with a level at the current difficulty is checked. Each unlocked set
	/// overwrites the choice, so the last unlocked set in the group's order wins, and each one
	/// passed has its new-thing flag cleared. Example: sets 1 and 2 unlocked with set 3 locked
	/// gives set 2. Without player meta, the previous choice is kept.
	/// </summary>
	protected void PickDefaultCampaignLevel() {
		if(FApp.PlayerMeta == null) {
			return;
		}

		mCampaignLevelSetName = string.Empty;
		FMetaProtoLevelGroup campaignGroup = FMeta.LevelDefManager.GetCampaignGroup(mCampaignGroupName);
		if(campaignGroup == null) {
			return;
		}

		foreach(var pairSet in campaignGroup.LevelSets) {
			FMetaProtoLevelSet campaignSet = pairSet.Value;

			foreach(KeyValuePair<string, FMetaProtoLevel> pair in campaignSet.Levels) {
				FMetaProtoLevel campaignLevel = pair.Value;
				if(campaignLevel.Difficulty != mCampaignDifficultyName) {
					continue;
				}
				bool unlocked = FApp.PlayerMeta.GetCampaignLevelUnlocked(campaignGroup.Name, campaignSet.Name, mCampaignDifficultyName);
				if(unlocked) {
					mCampaignLevelSetName = campaignSet.Name;

					FMetaProtoLevel level = FMeta.LevelDefManager.GetCampaignLevel(mCampaignGroupName, mCampaignLevelSetName, mCampaignDifficultyName);
					if(level != null) {
						FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Campaign, level.DBID));
					}
				}
			}
		}
	}
	
	public void SelectCampaign(string name) {
		HandleCampaignSelected(name);
	}

	/// <summary>
	/// Opens a campaign group from its poster, ignoring empty names and the group already open. If
	/// a teaching click step is waiting, the tutorial advances first. The difficulty resets to
	/// Normal, the markers are flagged for rebuild and the default level is chosen before the
	/// relayout.
	/// </summary>
	protected void HandleCampaignSelected(string name) {
		if(!string.IsNullOrEmpty(name) && name != mCampaignGroupName) {
			if(mIsTeaching && mTeachingSteps[mCurrentStep] is FTeachingClick) {
				NextTeachStep();
			}
			mCampaignGroupName = name;
			mCampaignDifficultyName = "Normal";
			mNeedToClearMapItems = true;
			PickDefaultCampaignLevel();
			LayoutContent();
		}
	}

	protected void HandleCampaignDifficulty(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");

		string campaignDifficultyString = GetDifficultyString(button.Data);

		HandleCampaignDifficultyChanged(campaignDifficultyString);
	}

	/// <summary>
	/// Maps toggle Data to a difficulty name: 0 is Easy, 1 is Normal and 2 is Hard. Any other value
	/// gives null, which HandleCampaignDifficultyChanged ignores.
	/// </summary>
	protected string GetDifficultyString(int v) {
		switch (v) {
		case (0):
			return "Easy";
		case (1):
			return "Normal";
		case (2):
			return "Hard";
		}
		return null;
	}

	/// <summary>
	/// A new difficulty re-picks the level and lays the content out again. The toggles are resynced
	/// even when the current difficulty is pressed, so their checked states keep matching
	/// mCampaignDifficultyName.
	/// </summary>
	protected void HandleCampaignDifficultyChanged(string name) {
		if(!string.IsNullOrEmpty(name)) {
			if(name != mCampaignDifficultyName) {
				mCampaignDifficultyName = name;
				PickDefaultCampaignLevel();
				LayoutContent();
			}
			SyncCampaignDifficultyButtons();
		}
	}

	/// <summary>
	/// Makes the toggles act as a radio group: only the toggle whose Data maps to
	/// mCampaignDifficultyName is checked.
	/// </summary>
	protected void SyncCampaignDifficultyButtons() {
		for(int i = 0; i < mNodeCampaignDifficultyButtons.Count; i++) {
			string difficultyString = GetDifficultyString(mNodeCampaignDifficultyButtons[i].Data);

			if(difficultyString == mCampaignDifficultyName) {
				mNodeCampaignDifficultyButtons[i].Checked = true;
			} else {
				mNodeCampaignDifficultyButtons[i].Checked = false;
			}
		}
	}

	/// <summary>
	/// Called with a map marker. Only in the campaign game type, and only for a different level
	/// set, does it change the selection, clear that level's new flag and resync.
	/// </summary>
	public void HandleLevelSelectCampaign(FUIScrollMapItem entry) {
		if (entry == null) {return;}

		if(mGameType == GameTypes.Campaign) {
			if(entry.LevelName != mCampaignLevelSetName) {
				mCampaignLevelSetName = entry.LevelName;
				FMetaProtoLevel level = FMeta.LevelDefManager.GetCampaignLevel(mCampaignGroupName, mCampaignLevelSetName, mCampaignDifficultyName);
				if(level != null) {
					FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Campaign, level.DBID));
				}
				SyncLevelSelection();
			}
		}
	}

	/// <summary>
	/// Escape, when no tutorial is running, first backs out of an open campaign, otherwise out of
	/// an open challenge, and reports the key as handled. Returns false when neither is open.
	/// </summary>
	public override bool HandleInput() {
		if(!mIsTeaching && Input.GetKeyDown(KeyCode.Escape)) {
			if(!string.IsNullOrEmpty(mCampaignGroupName) || !string.IsNullOrEmpty(mCampaignLevelSetName)) {
				FApp.SoundManager.PlaySoundSet("UIButton");
				ResetToCampaignSelect();
				return true;
			}
			if(!string.IsNullOrEmpty(mChallengeGroupName) || !string.IsNullOrEmpty(mChallengeLevelSetName)) {
				FApp.SoundManager.PlaySoundSet("UIButton");
				mChallengeGroupName = string.Empty;
				mChallengeLevelSetName = string.Empty;
				LayoutContent();
				return true;
			}
		}
		return false;
	}

	protected void HandleCampaignCloseButton() {
		FApp.SoundManager.PlaySoundSet("UIBack");
		ResetToCampaignSelect();
	}

	/// <summary>
	/// An empty group and level set make LayoutCampaign show the poster grid and the tabs again.
	/// </summary>
	public void ResetToCampaignSelect() {
		mCampaignGroupName = string.Empty;
		mCampaignLevelSetName = string.Empty;
		LayoutContent();
	}

	/// <summary>
	/// Selects the first unlocked level set at the current difficulty that the player meta flags as
	/// new, and clears that flag. Returns false when there is no such set, the group is unknown or
	/// there is no player meta.
	/// </summary>
	protected bool PickNewlyUnlockedCampaignLevel() {
		if(FApp.PlayerMeta == null) {
			return false;
		}

		FMetaProtoLevelGroup campaignGroup = FMeta.LevelDefManager.GetCampaignGroup(mCampaignGroupName);
		if(campaignGroup == null) {
			return false;
		}

		// Search campaign for new levels.
		foreach(var pairSet in campaignGroup.LevelSets) {
			FMetaProtoLevelSet campaignSet = pairSet.Value;

			foreach(KeyValuePair<string, FMetaProtoLevel> pair in campaignSet.Levels) {
				FMetaProtoLevel campaignLevel = pair.Value;
				if(campaignLevel.Difficulty != mCampaignDifficultyName) {
					continue;
				}

				bool unlocked = FApp.PlayerMeta.GetCampaignLevelUnlocked(campaignGroup.Name, campaignSet.Name, mCampaignDifficultyName);
				if(!unlocked) {
					continue;
				}
				if(FApp.PlayerMeta.HasNewCampaign(campaignGroup.Name, campaignSet.Name, mCampaignDifficultyName)) {
					mCampaignLevelSetName = campaignSet.Name;

					FMetaProtoLevel level = FMeta.LevelDefManager.GetCampaignLevel(mCampaignGroupName, mCampaignLevelSetName, mCampaignDifficultyName);
					if(level != null) {
						FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Campaign, level.DBID));
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Lays out the challenge tab in three states. While the feature is locked, it shows a message
	/// with the unlock level. With no group chosen, it shows the poster grid and the tabs. With a
	/// group open, it shows a sidebar with the reward and a fixed deck, a paginated entry grid, the
	/// details and a title bar. Like the campaign layout, it waits for a positive contents width.
	/// </summary>
	protected void LayoutChallenge() {
		if(mContentsSize.x < Mathf.Epsilon) {
			return;
		}

		mNodeCampaign.Unparent();
		mNodeSkirmish.Unparent();
		mNodeChallenge.SetParent(mContents);
		mNodePractice.Unparent();

		if(!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Challenges)) {
			int challengeUnlockLevel = FVisPlayerFeatureHelper.GetFeatureLockedLevel(PlayerFeatures.Challenges);
			mChallengeFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedUntilLevel", new object[] { challengeUnlockLevel });
			mChallengeFeatureLockedBackground.DockInside(mNodeChallenge, InnerDock.Bottom, 1024, 256, 0, 0);
			mChallengeFeatureLockedBackground.SetParent(mNodeChallenge);

			mPlayDeck.Unparent();
			mNodeChallengeContents.Unparent();
			mNodeDebug.Unparent();
			mNodeChallengeReward.Unparent();
		
		} else {
			mChallengeFeatureLockedBackground.Unparent();

			// No challenge selected, layout the poster grid
			if(string.IsNullOrEmpty(mChallengeGroupName)) {
				mNodeChallengeSidebarBackground.Unparent();
				mNodeChallengeReward.Unparent();
				mNodeChallengeContents.Unparent();
				mPlayDeck.Unparent();

				// Same sizing rules as the campaign poster grid in LayoutCampaign.
				int spaceForScrollBars = mShowScrollBars ? 16 : 0;
				Vector2 gridItemSpacing = mShowScrollBars ? new Vector2(0f, 32f) : Vector2.zero;
				int GameGridWidth = Mathf.FloorToInt(mContentsSize.y * FPageTabbed.cGridScale);
				Vector2 gridSize = new Vector2(mContentsSize.x - 72f, GameGridWidth + spaceForScrollBars * 2);
				mChallengePosterGridSize = new Vector2(gridSize.x - 4f, gridSize.y - 4f - spaceForScrollBars);
				mChallengePosterGridItemSize = new Vector2(mChallengePosterGridSize.y, mChallengePosterGridSize.y - spaceForScrollBars);
				if(mShowScrollBars) {
					mChallengePosterGridItemSize.y += 8f;
					gridItemSpacing.x = mChallengePosterGridSize.x;
				}
			
				if(mNodePosterGridBackground.Parent != null && mNodePosterGridBackground.Parent != mNodeChallenge) {
					mNodePosterGridBackground.Unparent();
				}
				mNodePosterGridBackground.SetParent(mNodeChallenge);
				mNodePosterGridBackground.DockInside(mNodeChallenge, InnerDock.Bottom, gridSize, 0f, Mathf.Floor(72f * mContentsSize.y / FPageTabbed.cDefaultContentsHeight));
				mNodePosterGridBackground.SetSprite("FrameLight3.png");

				mChallengePosterGrid.SetParent(mNodeChallenge);
				mChallengePosterGrid.UpdateSizes(mChallengePosterGridSize, mChallengePosterGridItemSize, gridItemSpacing);
				mChallengePosterGrid.DockInside(mNodePosterGridBackground, InnerDock.Bottom, mChallengePosterGridSize, 0f, 0f);
				FillChallengePosters();

				ShowTabs(true);
			} else {
				ShowTabs(false);
				mNodePosterGridBackground.Unparent();
				mChallengePosterGrid.Unparent();
				mNodeChallengeSidebarBackground.SetParent(mNodeChallenge);
				mNodeChallengeSidebarBackground.DockInside(mNodeChallenge, InnerDock.Right, cSidebarWidth, 800f, cTitleOffset, Mathf.Floor(72f * mContentsSize.y / FPageTabbed.cDefaultContentsHeight));

				FMetaProtoLevelGroup challengeGroup = FMeta.LevelDefManager.GetChallengeGroup(mChallengeGroupName);
				if(challengeGroup == null) {
					mChallengeDetails.Unparent();
					mPlayDeck.Unparent();
					mNodeDebug.Unparent();
				} else {

					// Entries are rebuilt on every layout, so old ones are removed before the new
					// ones are added.
					if(mChallengeEntries.Count > 0) {
						mChallengeEntries.Clear();
						mChallengeGrid.RemoveItems(true);
					}

					// Challenges use the deck stored in the map file, so the deck button is turned
					// off.
					LayoutPlayDeckWithLockedDeck(mNodeChallengeSidebarBackground);
					mPlayDeck.SetDeckButtonState(false);

					// The reward panel is attached for groups with a reward whose pack is found,
					// with the pack's store image as its icon. The panel is the deck width minus
					// 128 by 160, with a 160 px icon tilted -10 degrees on its left and the title,
					// bar and button in the width left over.
					if(challengeGroup.HasReward) {
						mNodeChallengeReward.SetParent(mNodeChallengeSidebarBackground);
						FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(challengeGroup.CompletionRewardName);
						if(pack != null) {
							mChallengeRewardIcon.SetSprite(pack.StoreImage);
						} else {
							mNodeChallengeReward.Unparent();
						}
					
						Vector2 rewardSize = new Vector2(mPlayDeckSize.x - 128f, 160f);
						Vector2 rewardIconSize = new Vector2(160f, 160f);
						mNodeChallengeReward.DockInside(mNodeChallengeSidebarBackground, InnerDock.Top, rewardSize, 0f, -48f);
					
						mChallengeRewardIcon.DockInside(mNodeChallengeReward, InnerDock.Left, rewardIconSize, -32f, 0f);
						mChallengeRewardIcon.Rotation = -10f;
						mChallengeRewardTitle.DockInside(mNodeChallengeReward, InnerDock.TopRight, rewardSize.x - rewardIconSize.x, 48f, -32f, -8f);
						mChallengeRewardCheckMark.DockInside(mChallengeRewardIcon, InnerDock.Bottom, 72f, 72f, 0f, 0f);
						mChallengeRewardCollectButton.DockInside(mNodeChallengeReward, InnerDock.Center, rewardSize.x - rewardIconSize.x - 32f, 96f, -48f, 24f);
						mChallengeProgressBar.DockInside(mNodeChallengeReward, InnerDock.Center, rewardSize.x - rewardIconSize.x, 64f, -32f, 16f);
						SetupChallengeRewardNode();
					} else {
						mNodeChallengeReward.Unparent();
					}

					// Example: contents 1920 wide give a 1384 by 800 panel, and the entry list
					// starts at 1384 - 128 = 1256 by 460.
					Vector2 challengeSize = new Vector2(mContentsSize.x - cSidebarWidth - cTextSize, 800f);

					mNodeChallengeContents.SetParent(mNodeChallenge);
					mNodeChallengeContents.DockOutside(mNodeChallengeSidebarBackground, OuterDock.Left, challengeSize, 0f, 0f);
					mNodeChallengeBackground.DockInside(mNodeChallengeContents, InnerDock.Bottom, challengeSize, 0f, 0f);

					Vector2 titleBarSize = new Vector2(challengeSize.x, FUITitleBar.cDefaultHeight);
					mNodeChallengeTitleBar.Layout(titleBarSize);
					mNodeChallengeTitleBar.DockInside(mNodeChallengeContents, InnerDock.Top, mNodeChallengeTitleBar.Size, 0f, -mNodeChallengeTitleBar.ExteriorMargin);

					bool debugShown = LayoutDebugPregameButtons(mNodeChallenge);

					mChallengeListSize = new Vector2(challengeSize.x - 128f, 460f);
					// Two rows of square entries fit the 460 px height with an 8 px gap: (460 - 8)
					// / 2 = 226 px per side. CreateSize then adjusts the list size to these
					// entries and the grid's margin.
					float entrySize = (mChallengeListSize.y - 8f) / 2f;
					mChallengeEntrySize = new Vector2(entrySize, entrySize);
					mChallengeListSize = mChallengeGrid.CreateSize(mChallengeListSize, mChallengeEntrySize, mChallengeGrid.ItemMargin);
					Vector2 detailsSize = new Vector2(960f, 170f);

					mChallengeDetails.DockInside(mNodeChallengeContents, InnerDock.BottomRight, detailsSize, 0f, 32f);
					mChallengeDetails.Layout(detailsSize);
				
					mChallengeGrid.UpdateSizes(mChallengeListSize, mChallengeEntrySize, Vector2.zero);
					mChallengeGrid.DockOutside(mNodeChallengeTitleBar, OuterDock.BottomLeft, mChallengeListSize, 0f, cTitleOffset);
				
					mChallengeListLeftButton.DockOutside(mChallengeGrid, OuterDock.Left, new Vector2(72f, 170f), -32f, 0f);
					mChallengeListRightButton.DockOutside(mChallengeGrid, OuterDock.Right, new Vector2(72f, 170f), 32f, 0f);
					// Adds one entry per level at the current difficulty, in group order. An
					// entry's index is the entry count before it is added, and the selected set's
					// index is kept so the grid can scroll to it.
					int selectedChallengeSetIndex = -1;
					foreach(var pairSet in challengeGroup.LevelSets) {
						var levelSet = pairSet.Value;
						foreach(KeyValuePair<string, FMetaProtoLevel> pair in levelSet.Levels) {
							FMetaProtoLevel challengeLevel = pair.Value;
							if(challengeLevel == null) {
								continue;
							}
							if(challengeLevel.Difficulty != mChallengeDifficultyName) {
								continue;
							}
							int index = mChallengeEntries.Count;
							FPageSoloChallengeEntry entry = new FPageSoloChallengeEntry(index, challengeGroup, levelSet, HandleSelectChallenge);
							bool selected = (mChallengeGroupName == challengeGroup.Name && mChallengeLevelSetName == levelSet.Name);
							if(selected) {
								selectedChallengeSetIndex = index;
							}
							mChallengeEntries.Add(entry);
							mChallengeGrid.AddItem(entry);
						}
					}
					// When there are entries, the grid is laid out and the selection synced before
					// it scrolls to the selected entry, or to the start if nothing is selected.
					if(mChallengeGrid.NumberItems > 0) {
						mChallengeGrid.LayoutListContents(true, false);
						SyncSelectedChallenge();
						mChallengeGrid.StopMovement();
						if(selectedChallengeSetIndex >= 0) {
							mChallengeGrid.ScrollToIndex(selectedChallengeSetIndex, false);
						} else {
							mChallengeGrid.ScrollToLeft();
						}
					}

					if(debugShown) {
						mNodeDebug.MoveToTop();
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets up the reward panel from Normal difficulty progress only. While some levels are not
	/// won, the progress bar shows numWon / numLevels; for example, 3 of 8 fills 0.375. Once all
	/// are won, the collect button appears if the reward can still be claimed, and the check mark
	/// otherwise. With 0 levels and 0 wins the counts are equal, so the division is skipped.
	/// </summary>
	private void SetupChallengeRewardNode() {
		if(FApp.PlayerMeta == null) {
			return;
		}

		bool collectReward = CanCollectChallengeCompletionReward();

		int numLevels = FApp.PlayerMeta.GetNumberChallengeLevels(mChallengeGroupName, "Normal");
		int numWon = FApp.PlayerMeta.GetNumberChallengeLevelsWon(mChallengeGroupName, "Normal");

		if(numWon != numLevels) {
			mChallengeRewardCheckMark.Unparent();
			mChallengeRewardCollectButton.Unparent();
			mChallengeProgressBar.SetParent(mNodeChallengeReward);
			mChallengeProgressBarLabel.SetParent(mNodeChallengeReward);
			mChallengeProgressBar.SetPercentage((float)numWon / (float)numLevels, false, false);
			mChallengeProgressBarLabel.Text = FLoc.Format("Generic.ProgressXOfY", new object[]{ numWon, numLevels });
		} else {
			mChallengeProgressBar.Unparent();
			mChallengeProgressBarLabel.Unparent();
			if(collectReward) {
				mChallengeRewardCollectButton.SetParent(mNodeChallengeReward);
				mChallengeRewardCollectButton.SetText(FLoc.GetString("CollectButtonLowercase"));
				mChallengeRewardCheckMark.Unparent();
			} else {
				mChallengeRewardCollectButton.Unparent();
				
				Vector2 rewardIconSize = new Vector2(160f, 160f);
				mChallengeRewardIcon.DockInside(mNodeChallengeReward, InnerDock.Left, rewardIconSize, -32f, 0f);
				
				mChallengeRewardCheckMark.SetParent(mNodeChallengeReward);
			}
		}
		
		// The collect button's enabled state follows the claim check even while the button is
		// detached.
		mChallengeRewardCollectButton.Enable(collectReward, false);
	}

	/// <summary>
	/// The reward can be claimed once the group is done and its pack has not been collected. A pack
	/// counts as collected if the readable stats show it opened, or if it is among the player's
	/// packs. A missing manager, group or pack gives false. TryGetValue leaves numOpened at 0 for a
	/// pack that was never opened.
	/// </summary>
	private bool CanCollectChallengeCompletionReward() {
		if(FApp.PlayerMeta == null || FApp.MetaManager == null || FApp.MetaManager.GetStatsManager() == null) {
			return false;
		}

		FMetaProtoLevelGroup challengeGroup = FMeta.LevelDefManager.GetChallengeGroup(mChallengeGroupName);
		if(challengeGroup == null) {
			return false;
		}

		FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(challengeGroup.CompletionRewardName);
		if(pack == null) {
			return false;
		}

		ulong numOpened = 0;
		FApp.MetaManager.GetStatsManager().PlayerStatsReadable.CardPacksOpened.TryGetValue(challengeGroup.CompletionRewardName, out numOpened);

		bool isChallengeDone = FApp.PlayerMeta.GetIsChallengeDone(challengeGroup.Name);
		bool packCollected = (numOpened > 0 || FApp.PlayerMeta.Packs.Any(x => x.Name == challengeGroup.CompletionRewardName));

		return (isChallengeDone && !packCollected);
	}

	/// <summary>
	/// The claim request goes through the meta manager, and its result arrives in
	/// CollectedChallengeRewardCallback.
	/// </summary>
	private void HandleChallengeRewardCollect(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.MetaManager.CallClaimChallengeCompletionReward(mChallengeGroupName, CollectedChallengeRewardCallback);
	}

	/// <summary>
	/// On success, the loot is shown on the quick rewards page and the reward panel is rebuilt from
	/// the current state. A failed result, or a result of another type, does nothing.
	/// </summary>
	private void CollectedChallengeRewardCallback(FMetaCommand command, FMetaCommandResult result) {
		FMetaCommandClaimChallengeCompletionRewardResult clcrr = result as FMetaCommandClaimChallengeCompletionRewardResult;
		if(clcrr != null && clcrr.WasSuccessful()) {
			FApp.HUD.PageQuickRewards.AddRewards(clcrr.LootResults, false);
			FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, true, false);

			SetupChallengeRewardNode();
		}
	}

	/// <summary>
	/// Challenge version of FillCampaignPosters, with the same reuse order, deduplication and
	/// skipping of unknown names; these posters report picks to HandleChallengeGroupSelected.
	/// </summary>
	protected void FillChallengePosters() {
		// Grab all of the posters.
		mChallengePosterGrid.RemoveItems(false);
		for(int p = 0; p < mChallengePosters.Count; p++) {
			mUnusedChallengePosters.Add(mChallengePosters[mChallengePosters.Count - p - 1]);
		}
		mChallengePosters.Clear();

		List<string> uniqueChallengeNames = new List<string>();
		foreach(FMetaProtoLevelGroup challengeGroup in FMeta.LevelDefManager.ChallengeGroups.Values) {
			if(!uniqueChallengeNames.Contains(challengeGroup.Name)) {
				uniqueChallengeNames.Add(challengeGroup.Name);
			}
		}

		for(int c = 0; c < uniqueChallengeNames.Count; c++) {
			FMetaProtoLevelGroup loopGroup = FMeta.LevelDefManager.GetChallengeGroup(uniqueChallengeNames[c]);
			if(loopGroup == null) {
				continue;
			}
			FPageSoloCampaignPoster cpPoster = null;
			if(mUnusedChallengePosters.Count > 0) {
				cpPoster = mUnusedChallengePosters[mUnusedChallengePosters.Count - 1];
				mUnusedChallengePosters.RemoveAt(mUnusedChallengePosters.Count - 1);
			} else {
				cpPoster = new FPageSoloCampaignPoster(Name + ".ChallengePoster", HandleChallengeGroupSelected);
			}
			cpPoster.SetData(loopGroup, false);
			mChallengePosterGrid.AddItem(cpPoster);
			mChallengePosters.Add(cpPoster);
		}
		mChallengePosterGrid.LayoutListContents(true, false);
		mChallengePosterGrid.MarkDirtyRecursive();
		mChallengePosterGrid.ScrollToLeft();
	}

	/// <summary>
	/// Reads the deck of the first Player element named Player1 from the resolved map's XML asset
	/// and shows it as a fixed deck (selectDeckAllowed false). A missing asset, root, player or
	/// Deck element leaves the deck null, and the panel is then filled with null. The asset is
	/// unloaded after parsing.
	/// </summary>
	protected void LayoutPlayDeckWithLockedDeck(FNode parentNode) {
		FSimDeck simDeck = null;
		string sceneName = GetResolvedMapName();
		TextAsset campaignMapData = FAssetBundleManager.Get<TextAsset>("TangoSimData/Maps/" + sceneName);
		if(campaignMapData != null) {
			XmlElement root = FCoreUtil.LoadXmlString(campaignMapData.text);
			if(root != null) {
				foreach(XmlElement xmlPlayer in root.Elements(null)) {
					if(xmlPlayer.Name == "Player") {
						string name = xmlPlayer.GetAttrib("Name", string.Empty);
						if(name == "Player1") {
							XmlElement deckRoot = xmlPlayer.GetChild("Deck");
							if(deckRoot != null) {
								simDeck = FSimDeck.CreateFromXml(deckRoot, null);
							}
							break;
						}
					}
				}
			}
			Resources.UnloadAsset(campaignMapData);
		}
		LayoutPlayDeck(parentNode, simDeck, false);
	}

	/// <summary>
	/// Passes p straight to the entry grid's ScrollToPercentageX.
	/// </summary>
	public void ScrollChallengeList(float p) {
		if(mChallengeGrid != null) {
			mChallengeGrid.ScrollToPercentageX(p);
		}
	}

	/// <summary>
	/// Marks the entry whose level set matches the selected group and level set, deselects the
	/// others, and fills the details and play button from the match; play is disabled while that
	/// entry is locked. With scrollToPage, the grid jumps to the match's page. With no match, the
	/// details are hidden and play disabled; with a match, the map deck is reloaded. The page
	/// arrows are resynced last.
	/// </summary>
	protected void SyncSelectedChallenge(bool scrollToPage=false) {
		bool didSelect = false;
		for(int i = 0; i < mChallengeEntries.Count; i++) {
			FMetaProtoLevelSet levelSet = FMeta.LevelDefManager.GetChallengeLevelSet(mChallengeGroupName, mChallengeLevelSetName);
			if(mChallengeEntries[i].ChallengeSet == levelSet && levelSet != null) {
				mChallengeEntries[i].Select(true, false);
				didSelect = true;
				if(mChallengeEntries[i].IsLocked) {
					mChallengeDetails.SetParent(mNodeChallengeContents);
					mChallengeDetails.SetText(FLocUtil.VisibleName(levelSet), mChallengeEntries[i].GetLockedString());
					mPlayDeck.SetPlayButtonState(false, true, false, false);
				} else {
					mChallengeDetails.SetParent(mNodeChallengeContents);
					mChallengeDetails.SetText(FLocUtil.VisibleName(levelSet), FLocUtil.Details(levelSet));
					mPlayDeck.SetPlayButtonState(true, false, true, false);
				}
				// The title comes from the localization key LevelGroup.<group name>.Title.
				mNodeChallengeTitleBar.SetTitle(FLoc.Format("LevelGroup."+mChallengeEntries[i].ChallengeGroup.Name+".Title"));
				if(scrollToPage && mChallengeGrid != null) {
					mChallengeGrid.ScrollToPage(mChallengeEntries[i].PageNumber, false);
				}
				mChallengeEntries[i].UpdateStatus();
			} else {
				mChallengeEntries[i].Select(false, false);
			}
		}
		if(!didSelect) {
			mChallengeDetails.Unparent();
			mPlayDeck.SetPlayButtonState(false, true, false, false);
		} else {
			LayoutPlayDeckWithLockedDeck(mNodeChallengeSidebarBackground);
		}
		SyncChallengeGridButtons();
	}

	/// <summary>
	/// The arrows are hidden when the grid has one page or none. Otherwise each arrow is attached
	/// and enabled unless the grid is already at that end.
	/// </summary>
	public void SyncChallengeGridButtons() {
		if(mChallengeGrid.NumberPages <= 1) {
			mChallengeListLeftButton.Unparent();
			mChallengeListRightButton.Unparent();
		} else {
			mChallengeListLeftButton.SetParent(mNodeChallengeContents);
			mChallengeListLeftButton.Enable(!mChallengeGrid.IsAtFirstPage, false);
			mChallengeListRightButton.SetParent(mNodeChallengeContents);
			mChallengeListRightButton.Enable(!mChallengeGrid.IsAtLastPage, false);
		}
	}

	protected void HandleButtonChallenges(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode("Challenge", false); // No teaching for this
	}

	public void SelectChallenge(string name) {
		HandleChallengeGroupSelected(name);
	}

	/// <summary>
	/// Challenge counterpart of HandleCampaignSelected: it ignores empty or current names, resets
	/// the difficulty to Normal, flags the markers for rebuild, picks a default level and lays the
	/// content out again.
	/// </summary>
	protected void HandleChallengeGroupSelected(string name) {
		if(!string.IsNullOrEmpty(name) && name != mChallengeGroupName) {
			mChallengeGroupName = name;
			mChallengeDifficultyName = "Normal";
			mNeedToClearMapItems = true;
			PickDefaultChallengeLevel();
			LayoutContent();
		}
	}

	/// <summary>
	/// Closing clears both names, so LayoutChallenge shows the poster grid again.
	/// </summary>
	protected void HandleChallengeCloseButton() {
		FApp.SoundManager.PlaySoundSet("UIBack");
		mChallengeGroupName = string.Empty;
		mChallengeLevelSetName = string.Empty;
		LayoutContent();
	}

	/// <summary>
	/// The resync after the page change also updates the arrows for the new page.
	/// </summary>
	protected void HandleButtonChallengeListLeft(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		mChallengeGrid.ScrollToPreviousPage(true);
		SyncSelectedChallenge();
	}

	protected void HandleButtonChallengeListRight(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		mChallengeGrid.ScrollToNextPage(true);
		SyncSelectedChallenge();
	}

	/// <summary>
	/// Chooses the challenge group in this order: the last challenge stored in PlayerData, with its
	/// level set and difficulty; else the first group with an unlocked level at Normal; else the
	/// first group listed. Without player meta, nothing changes.
	/// </summary>
	protected void PickDefaultChallengeGroup() {
		if(FApp.PlayerMeta == null) {
			return;
		}

		mChallengeGroupName = string.Empty;
		mChallengeLevelSetName = string.Empty;
		mChallengeDifficultyName = "Normal";
		if(!string.IsNullOrEmpty(FApp.PlayerData.LastChallengeName)) {
			mChallengeGroupName = FApp.PlayerData.LastChallengeName;
			mChallengeLevelSetName = FApp.PlayerData.LastChallengeLevelSetName;
			mChallengeDifficultyName = FApp.PlayerData.LastChallengeDifficulty;
			FMetaProtoLevel challengeLevel = FMeta.LevelDefManager.GetChallengeLevel(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
			if(challengeLevel != null) {
				FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, challengeLevel.DBID));
				SyncSelectedChallenge();
			}
			return;
		}

		string firstUnlockedGroupName = string.Empty;
		foreach(FMetaProtoLevelGroup challengeGroup in FMeta.LevelDefManager.ChallengeGroups.Values) {
			int numUnlocked = FApp.PlayerMeta.GetNumberChallengeLevelsUnlocked(challengeGroup.Name, mChallengeDifficultyName, true);
			if(numUnlocked > 0) {
				mChallengeGroupName = challengeGroup.Name;
				return; // Return the first group that has an unlocked level.
			}
			if(string.IsNullOrEmpty(firstUnlockedGroupName)) {
				firstUnlockedGroupName = challengeGroup.Name;
			}
		}

		if(!string.IsNullOrEmpty(firstUnlockedGroupName)) { // No group found, return the first one I checked.
			mChallengeGroupName = firstUnlockedGroupName;
		}
	}

	/// <summary>
	/// Chooses the level set in the open group by priority. First comes the first set with a play
	/// record but no win. Next is the last-played set from PlayerData if it belongs to this group,
	/// with its difficulty restored too. Last is the first unlocked set. Example: A won, B played
	/// and lost, and C unlocked picks B. If none applies, the level set stays empty. When the
	/// picked level exists, its new flag is cleared and the entries are synced.
	/// </summary>
	protected void PickDefaultChallengeLevel() {
		if(FApp.PlayerMeta == null) {
			return;
		}

		mChallengeLevelSetName = string.Empty;
		FMetaProtoLevelGroup challengeGroup = FMeta.LevelDefManager.GetChallengeGroup(mChallengeGroupName);
		if(challengeGroup == null) {
			return;
		}

		string defaultGroupName = string.Empty;
		string defaultLevelSetName = string.Empty;

		foreach(var pairSet in challengeGroup.LevelSets) {
			FMetaProtoLevelSet challengeSet = pairSet.Value;
			
			foreach(KeyValuePair<string, FMetaProtoLevel> pair in challengeSet.Levels) {
				FMetaProtoLevel challengeLevel = pair.Value;
				if(challengeLevel.Difficulty != mChallengeDifficultyName) {
					continue;
				}
				// First, check for a level that has been started but not won. Play those first.
				FLevelInfo levelInfo = FApp.PlayerMeta.GetChallengeLevelInfo(challengeGroup.Name, challengeSet.Name, mChallengeDifficultyName);
				if(levelInfo != null && levelInfo.Wins <= 0) { // level has been played, not won yet
					mChallengeLevelSetName = challengeSet.Name;
					FMetaProtoLevel level = FMeta.LevelDefManager.GetChallengeLevel(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
					if(level != null) {
						FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, level.DBID));
						SyncSelectedChallenge();
					}
					return; // Found an unfinished level, stop.
				}

				bool unlocked = FApp.PlayerMeta.GetChallengeLevelUnlocked(challengeGroup.Name, challengeSet.Name, mChallengeDifficultyName);
				if(unlocked) {
					if(string.IsNullOrEmpty(defaultGroupName)) {
						defaultGroupName = challengeGroup.Name;
						defaultLevelSetName = challengeSet.Name;
					}
				}
			}
		}
		if(!string.IsNullOrEmpty(FApp.PlayerData.LastChallengeName) && FApp.PlayerData.LastChallengeName == mChallengeGroupName) {
			mChallengeLevelSetName = FApp.PlayerData.LastChallengeLevelSetName;
			mChallengeDifficultyName = FApp.PlayerData.LastChallengeDifficulty;
			FMetaProtoLevel challengeLevel = FMeta.LevelDefManager.GetChallengeLevel(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
			if(challengeLevel != null) {
				FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, challengeLevel.DBID));
				SyncSelectedChallenge();
			}
			return;
		}

		if(!string.IsNullOrEmpty(defaultGroupName)) {
			mChallengeLevelSetName = defaultLevelSetName;
			FMetaProtoLevel level = FMeta.LevelDefManager.GetChallengeLevel(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
			if(level != null) {
				FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, level.DBID));
				SyncSelectedChallenge();
			}
			return;
		}
	}

	/// <summary>
	/// After a won game, moves the challenge selection to the next level set that is unlocked and
	/// has a play record without wins. The current set must have a win, or no record at all, and
	/// LastGameWon must be true. Sets after the current one are preferred; otherwise the first
	/// matching set before it is used. Example: sets A, B (current), C and D, where A and D match,
	/// picks D. Returns true when a set was picked.
	/// </summary>
	protected bool PickNewlyUnlockedChallengeLevel() {
		bool cWin = true;

		if(FApp.PlayerMeta == null) {
			return false;
		}

		if(string.IsNullOrEmpty(mChallengeGroupName)) {
			return false;
		}

		FLevelInfo levelInfo = FApp.PlayerMeta.GetChallengeLevelInfo(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
		if(levelInfo != null && levelInfo.Wins <= 0) {
			// Current level hasn't been won yet. Stay on it.
			return false;
		}

		// If the last game wasn't victory or if we don't know if it was victory, don't pick new level
		if(FApp.LastGameWon == null || FApp.LastGameWon != cWin) {
			return false;
		}

		FMetaProtoLevelGroup challengeGroup = FMeta.LevelDefManager.GetChallengeGroup(mChallengeGroupName);
		if(challengeGroup == null) {
			return false;
		}

		string nextNewUnlockName = string.Empty;
		bool iterateNextName = false;
		bool foundNextLevelSet = false;

		// Search the challenge for levels we haven't beaten yet.
		foreach(var pairSet in challengeGroup.LevelSets) {
			if(foundNextLevelSet) {
				break;
			}
			FMetaProtoLevelSet challengeSet = pairSet.Value;
			if(challengeSet.Name == mChallengeLevelSetName) {
				iterateNextName = true;
				continue;
			}

			foreach(KeyValuePair<string, FMetaProtoLevel> pair in challengeSet.Levels) {
				FMetaProtoLevel challengeLevel = pair.Value;
				if(challengeLevel.Difficulty != mChallengeDifficultyName) {
					continue;
				}

				bool unlocked = FApp.PlayerMeta.GetChallengeLevelUnlocked(challengeGroup.Name, challengeSet.Name, mChallengeDifficultyName);
				if(!unlocked) {
					continue;
				}

				FLevelInfo loopLevelInfo = FApp.PlayerMeta.GetChallengeLevelInfo(mChallengeGroupName, challengeSet.Name, mChallengeDifficultyName);
				if (loopLevelInfo != null && loopLevelInfo.Wins <= 0) {
					if(iterateNextName) {
						nextNewUnlockName = challengeSet.Name;
						foundNextLevelSet = true;
						break;
					} else {
						if(string.IsNullOrEmpty(nextNewUnlockName)) {
							nextNewUnlockName = challengeSet.Name;
						}
					}
				}
			}
		}
		if(string.IsNullOrEmpty(nextNewUnlockName)) {
			return false;
		}

		mChallengeLevelSetName = nextNewUnlockName;
		FMetaProtoLevel level = FMeta.LevelDefManager.GetChallengeLevel(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
		if(level != null) {
			FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, level.DBID));
			SyncSelectedChallenge();
		}

		return true;
	}

	/// <summary>
	/// Called by a challenge entry. It sets the group and level set without a change check, clears
	/// the level's new flag and resyncs.
	/// </summary>
	public void HandleSelectChallenge(string challengeGroupName, string challengeLevelSetName) {
		mChallengeGroupName = challengeGroupName;
		mChallengeLevelSetName = challengeLevelSetName;
		FMetaProtoLevel level = FMeta.LevelDefManager.GetChallengeLevel(mChallengeGroupName, mChallengeLevelSetName, mChallengeDifficultyName);
		if(level != null) {
			FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Challenge, level.DBID));
		}
		SyncSelectedChallenge();
	}

	/// <summary>
	/// Lays out skirmish. While the feature is locked, it shows a locked message. Otherwise it
	/// shows the player's current deck with selection allowed, a difficulty button docked above the
	/// deck, and the debug buttons. There is no contents width check here.
	/// </summary>
	protected void LayoutSkirmish() {
		mNodeCampaign.Unparent();
		mNodeChallenge.Unparent();
		mNodeSkirmish.SetParent(mContents);
		mNodePractice.Unparent();

		if(!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.SoloSkirmish)) {
			int skirmishUnlockLevel = FVisPlayerFeatureHelper.GetFeatureLockedLevel(PlayerFeatures.SoloSkirmish);
			mSkirmishFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedUntilLevel", new object[] { skirmishUnlockLevel });
			mSkirmishFeatureLockedBackground.DockInside(mNodeSkirmish, InnerDock.Bottom, 1024, 256, 0, 0);
			mSkirmishFeatureLockedBackground.SetParent(mNodeSkirmish);
			mPlayDeck.Unparent();
			mSkirmishDifficultyButton.Unparent();
			mNodeDebug.Unparent();
		} else {
			mSkirmishFeatureLockedBackground.Unparent();
			FSimDeck skirmishDeck = null;
			if(FApp.PlayerMeta != null) {
				skirmishDeck = FApp.PlayerMeta.GetCurrentSimDeck();
			}
			LayoutPlayDeck(mNodeSkirmish, skirmishDeck, true);

			float difficultyButtonScale = 1f;

			mButtonTabNode.MoveToTop();

			SetSkirmishDifficultyButtonName();
			mSkirmishDifficultyButton.SetParent(mNodeSkirmish);
			// The button is 400 by 96, its height scaled by difficultyButtonScale (here 1), and
			// shifted -32 in x above the deck.
			mSkirmishDifficultyButton.DockOutside(mPlayDeck, OuterDock.Top, new Vector2(400, Mathf.FloorToInt(96f * difficultyButtonScale)), -32f, 0f);

			LayoutDebugPregameButtons(mNodeSkirmish);
		}
	}

	/// <summary>
	/// Skirmish has no level list, so syncing only enables the play and deck buttons.
	/// </summary>
	protected void SyncLevelSelectSkirmish() {
		mPlayDeck.SetPlayButtonState(true, false, true);
		mPlayDeck.SetDeckButtonState(true);
	}

	protected void HandleButtonSkirmish(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode("Skirmish", false); // No teaching for this
	}

	/// <summary>
	/// The label key is Solo.ButtonSkirmishDifficulty. followed by mPVPDifficulty, or the .None key
	/// when no difficulty is set.
	/// </summary>
	protected void SetSkirmishDifficultyButtonName() {
		if(mSkirmishDifficultyButton != null) {
			string visibleName = FLoc.GetString("Solo.ButtonSkirmishDifficulty.None");
			if(!string.IsNullOrEmpty(mPVPDifficulty)) {
				visibleName = FLoc.GetString("Solo.ButtonSkirmishDifficulty."+mPVPDifficulty);
			}
			mSkirmishDifficultyButton.SetText(visibleName);
		}
	}

	/// <summary>
	/// Opens a string picker with Normal and Hard and no random choice; the pick comes back through
	/// HandleSkirmishDifficultyChanged.
	/// </summary>
	protected void HandleButtonSkirmishDifficulty(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPageStringPicker pagePicker = FApp.HUD.StartStringPicker();
		pagePicker.AddRandomChoice = false;
		pagePicker.AddChoiceChangedEvent(HandleSkirmishDifficultyChanged);
		pagePicker.SetTitle(FLoc.GetString("Solo.SkirmishDifficulties", true));
		pagePicker.CurrentChoice = mCampaignDifficultyName;
		pagePicker.ClearChoices();
		pagePicker.AddChoice("Normal", FLoc.GetString("Solo.SkirmishDifficulty.Normal"), FLoc.GetString("Solo.SkirmishDifficulty.Normal.Details"), "");
		pagePicker.AddChoice("Hard", FLoc.GetString("Solo.SkirmishDifficulty.Hard"), FLoc.GetString("Solo.SkirmishDifficulty.Hard.Details"), "");

		FApp.HUD.FinishStringPicker(pagePicker);
	}

	/// <summary>
	/// Ignores empty and unchanged names; otherwise it stores the skirmish difficulty and relabels
	/// the button.
	/// </summary>
	protected void HandleSkirmishDifficultyChanged(string name) {
		if(!string.IsNullOrEmpty(name) && name != mPVPDifficulty) {
			mPVPDifficulty = name;
			SetSkirmishDifficultyButtonName();
		}
	}

	/// <summary>
	/// Fills the deck panel for practice. The current deck is the default, but while matchmaking,
	/// the deck committed to the server game manager is looked up by name instead. Only a full deck
	/// is shown; otherwise the panel is filled with null. Play and deck buttons are enabled under
	/// the lowercase play label.
	/// </summary>
	protected void SetupPracticePlayDeck() {
		bool haveDeck = false;

		if(FApp.PlayerMeta != null) {
			FSimDeck practiceDeck = FApp.PlayerMeta.GetCurrentSimDeck();
			if(FApp.ServerGameManager != null) {
				string practiceDeckName = FApp.ServerGameManager.CommittedDeckName;
				if(IsMatchmaking(false)) {
					practiceDeck = FApp.PlayerMeta.GetSimDeck(practiceDeckName);
				}
			}
			if(practiceDeck != null && practiceDeck.GetIsDeckFull()) {
				mPlayDeck.Fill(practiceDeck, true);
				haveDeck = true;
			}
		}
		if(!haveDeck) {
			mPlayDeck.Fill(null, true);
		}
		mPlayDeck.SetPlayButtonString(FLoc.GetString("PlayButtonLowercase"));
		mPlayDeck.SetPlayButtonState(true, false, true);
		mPlayDeck.SetDeckButtonState(true);
	}

	/// <summary>
	/// Lays out practice. The shared background, using the dialog sprite, holds a contents node:
	/// the title, difficulty and faction columns sit on the right, the deck panel at the bottom
	/// left, and a details line along the bottom. The tabs stay visible.
	/// </summary>
	protected void LayoutPractice() {
		mNodeChallenge.Unparent();
		mNodeCampaign.Unparent();
		mNodeSkirmish.Unparent();
		mNodePractice.SetParent(mContents);

		// Same grid height rule as the poster grids, without room for scroll bars.
		int BottomNavigationBar = Mathf.FloorToInt(mContentsSize.y * FPageTabbed.cGridScale);
		Vector2 gridSize = new Vector2(mContentsSize.x - 72f, BottomNavigationBar);

		if(mNodePosterGridBackground.Parent != null && mNodePosterGridBackground.Parent != mNodePractice) {
			mNodePosterGridBackground.Unparent();
		}
		mNodePosterGridBackground.SetParent(mNodePractice);
		mNodePosterGridBackground.DockInside(mNodePractice, InnerDock.Bottom, gridSize, 0f, Mathf.Floor(72f * mContentsSize.y / FPageTabbed.cDefaultContentsHeight));
		mNodePosterGridBackground.SetSprite("DialogBackground004.png");

		mNodePracticeContents.SetParent(mNodePractice);
		mNodePracticeContents.DockInside(mNodePosterGridBackground, InnerDock.Bottom, gridSize, 0f, 0f);

		mNodePracticeTitle.DockInside(mNodePracticeContents, InnerDock.Top, cTitleSize, 0f, cTitleOffset);

		mPracticeDifficultySelectTitle.SetParent(mNodePracticeContents);
		mPracticeDifficultySelectTitle.DockInside(mNodePracticeContents, InnerDock.Right, cTitleSize, 0f, 256f);
		mPracticeFactionSelectTitle.SetParent(mNodePracticeContents);
		mPracticeFactionSelectTitle.DockInside(mNodePracticeContents, InnerDock.Right, cTitleSize, 0f, -64f);

		// The deck panel is 1100 by 600, 16 px in from the bottom-left corner, and is refilled on
		// every layout.
		Vector2 deckSize = new Vector2(1100f, 600f);
		if(mPlayDeck.HasParent && mPlayDeck.Parent != mNodePractice) {
			mPlayDeck.Unparent();
		}
		mPlayDeck.SetParent(mNodePractice);
		mPlayDeck.DockInside(mNodePracticeContents, InnerDock.BottomLeft, deckSize, 16, 16);
		SetupPracticePlayDeck();
		mPlayDeck.SetBackground("FrameLight3.png");
		mPlayDeck.LayoutPractice(deckSize);

		mPracticeFactionPickerButton.Layout(new Vector2(448, 128));
		mPracticeFactionPickerButton.DockOutside(mPracticeFactionSelectTitle, OuterDock.BottomLeft, new Vector2(448, 128), 0, 0);

		mNodePracticeDetails.SetParent(mNodePracticeContents);
		mNodePracticeDetails.DockInside(mNodePracticeContents, InnerDock.BottomRight, gridSize.x, 72, 0f, 32f);
		float x = 0;
		// The difficulty toggles stack below their title, each 64 px lower than the last (a 48 px
		// button plus a 16 px gap): offsets 0, -64 and -128 for Easy, Normal and Hard.
		for(int i = 0; i < mPracticeDifficultyButtons.Count; i++) {
			mPracticeDifficultyButtons[i].SetParent(mNodePracticeContents);
			mPracticeDifficultyButtons[i].DockOutside(mPracticeDifficultySelectTitle, OuterDock.BottomLeft, new Vector2(48f, 48f), -32f, x);
			x -= 64f;
		}

		ShowTabs(true);
	}

	protected void HandleButtonPractice(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode("Practice", false); // No teaching for this
	}

	/// <summary>
	/// Gives the practice difficulty radio behaviour: every other toggle is unchecked and the
	/// pressed one checked, then its text becomes mPracticeDifficulty.
	/// </summary>
	protected void HandleDifficultyButton(FUIButton button, FTouch touch) {
		FApp.SoundManager.PlaySoundSet("UIButton");
		for (int i = 0; i < mPracticeDifficultyButtons.Count; i++) {
			if (button != mPracticeDifficultyButtons[i]) {
				mPracticeDifficultyButtons[i].Checked = false;
			}
		}
		FUIToggleButton b = button as FUIToggleButton;
		if (b != null) {
			b.Checked = true;
		}
		mPracticeDifficulty = button.Text;
	}

	/// <summary>
	/// Recomputes locality at press time, following the same choice as SyncPlayDeckString, then
	/// starts a practice game locally or through the server.
	/// </summary>
	public void HandlePracticeEvent() {
		bool local = CalculatePlayDeckLocal();
		if(local) {
			DoStartGameLocal();
		} else {
			DoStartGame(true, false);
		}
	}

	/// <summary>
	/// A deck edit can change whether the deck is full and where play happens, so the whole page is
	/// laid out again.
	/// </summary>
	public void HandleDeckChangedEvent() {
		LayoutContent();
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Before any start, friendly games in which the player is a guest are cancelled. Practice
	/// recomputes locality; the other modes use the value cached by the last SyncPlayDeckString.
	/// </summary>
	public void HandlePlayEvent() {
		FApp.SocialManager.CancelAllFriendlyGamesPlayerIsGuestFor();
		if (mMode == mModePractice) {
			HandlePracticeEvent();

		} else if (mPlayDeckLocal) {
			DoStartGameLocal();
		} else {
			DoStartGame(true, false);
		}
	}

	/// <summary>
	/// Queues the tutorial steps for module, then lets the base class run them; a call made while a
	/// tutorial is running is ignored. Announcement flows first mark their forced flow step
	/// complete, then add the steps that reach their campaign. ForceToChallenges adds nothing when
	/// already on the challenge tab. Otherwise it clicks the campaign Back button if a campaign is
	/// open, then the challenge tab. Unknown modules add no steps here.
	/// </summary>
	public override void BeginTeaching(string module, Action completeAction=null) {
		if(mIsTeaching) {
			return;
		}
		mTeachingModule = module;
		switch(module) {
			case "CouncilCampaignAnnounce": {
				if(!SetupCouncilCampaignAnnounce()) {
					CompleteTeaching();
					if(completeAction != null) {
						completeAction();
					}
					return;
				}
				break;
			} case "DarkElvesFlow": {
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DarkElvesAnnounce, null);
				AddTeachStepsNavigateToCampaign("DarkElfCampaign");
				break;
			} case "WardenFlow": {
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.WardenAnnounce, null);
				AddTeachStepsNavigateToCampaign("WardenCampaign");
				break;
			} case "CramForExamsFlow": {
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CramForExamsAnnounce, null);
				AddTeachStepsNavigateToCampaign("CramForExamsCampaign");
				break;
			} case "ForceToChallenges": {
				if(IsInChallenge) { // If we're already in challenges, don't do anything.
					break;
				}
				if(!string.IsNullOrEmpty(mCampaignGroupName)) {
					AddTeachClick(mNodeCampaignTitleBar.CloseButton, mNodeCampaignTitleBar.CloseButton.Collider, null, true, true, false, false);
				}
				AddTeachClick(mButtonTabs[mModeChallenge], GetButtonTabCollider(mModeChallenge), null, true, true, false, true);
				break;
			} case "CouncilReminderFlow": {
				AddTeachStepsNavigateToCampaign("CouncilCampaign");
				break;
			}
		}
		base.BeginTeaching(module, completeAction);
	}

	/// <summary>
	/// Queues a method call that, when the steps reach it, adds a short delay, a dialogue pointing
	/// at the play button, a click on that button and a dialogue close. Returns true.
	/// </summary>
	private bool SetupCouncilCampaignAnnounce() {
		AddTeachMethodCall(delegate {
			AddTeachDelay(0.1f, false);
			FUIButton button = mPlayDeck.ButtonPlay;
			AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CouncilCampaignAnnounce.Teach004.Details"), null, button, InnerDock.Right);
			AddTeachClick(button, button.Collider, null, true, true, false, false);
			AddTeachDialogueClose();
		});
		return true;
	}

	/// <summary>
	/// Collider of the tab at index mode, or null when the index is past the end of the list or the
	/// slot is null.
	/// </summary>
	protected FUICollider GetButtonTabCollider(int mode) {
		FUICollider col = null;
		if(mode < mButtonTabs.Count) {
			if(mButtonTabs[mode] != null) {
				col = mButtonTabs[mode].Collider;
			}
		}
		return col;
	}

	/// <summary>
	/// The module name is NavigateTo plus the campaign name; AddTeachStepsNavigateToCampaign uses
	/// it to look up Solo.&lt;module&gt;.Dialogue for the back step.
	/// </summary>
	public void TeachNavigateToCampaign(string campaignName, Action completeAction=null) {
		mTeachingModule = "NavigateTo" + campaignName;
		AddTeachStepsNavigateToCampaign(campaignName);
		base.BeginTeaching(mTeachingModule, completeAction);
	}

	public void TeachNavigateToChallenge(string challengeName, Action completeAction=null) {
		mTeachingModule = "NavigateTo" + challengeName;
		AddTeachStepsNavigateToChallenge(challengeName);
		base.BeginTeaching(mTeachingModule, completeAction);
	}

	/// <summary>
	/// Builds the path to a campaign poster in two phases. Steps known now are queued at once:
	/// leave an open challenge and switch tabs if not on campaign, and press Back if a different
	/// campaign is open. The poster steps sit inside a method call, because which poster to click
	/// and where it is can only be known after those clicks run. The tab click takes delegates, so
	/// the tab and its collider are read when the step runs.
	/// </summary>
	protected void AddTeachStepsNavigateToCampaign(string campaignName) { // pass campaign name for extra dialogues
		if(!IsInCampaign) {
			if(!string.IsNullOrEmpty(mChallengeGroupName)) {
				AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.Solo.Back.Dialogue"));
				AddTeachClick(mNodeChallengeTitleBar.CloseButton, mNodeChallengeTitleBar.CloseButton.Collider, null, true, true, false, false);
			}
			AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.Solo.NavigateToCampaign"));
			AddTeachClick(delegate() { return mButtonTabs[mModeCampaign]; }, delegate() { return GetButtonTabCollider(mModeCampaign); }, null, false);
			AddTeachDialogueClose();
		}

		if(!string.IsNullOrEmpty(mCampaignGroupName) && mCampaignGroupName != campaignName) {
			string backButtonDialogue = FLoc.GetString("Solo."+ mTeachingModule +".Dialogue");
			if(string.IsNullOrEmpty(backButtonDialogue)) {
				backButtonDialogue = FLoc.GetString("FlowProgress.Solo.Back.Dialogue");
			}
			AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), backButtonDialogue);
			AddTeachClick(mNodeCampaignTitleBar.CloseButton, mNodeCampaignTitleBar.CloseButton.Collider, null, true, true, false, false);
			AddTeachDialogueClose();
		}

		AddTeachMethodCall(delegate {
			// If the named poster is missing, the tutorial ends at once. Otherwise dragging is
			// locked and the grid scrolls to the poster, then back by half a poster width when it
			// is past the first slot. A dialogue for the module and a click on the poster follow.
			if(string.IsNullOrEmpty(mCampaignGroupName)) {
				FPageSoloCampaignPoster poster = mCampaignPosters.FirstOrDefault(c => c.ProtoLevelGroup.Name == campaignName);
				if(poster == null) {
					CompleteTeaching();
					return;
				}
				mCampaignPosterGrid.AllowDragging = false;
				int posterIndex = FindIndexForCampaignPoster(poster);
				mCampaignPosterGrid.ScrollToIndex(posterIndex, false);
				if(posterIndex > 0) {
					mCampaignPosterGrid.ScrollLeft(poster.GetItemSize().x * 0.5f, false);
				}
				AddTeachDelay(0.1f, false);

				if (mTeachingModule == "DarkElvesFlow") {
					AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("Solo.DarkElvesFlow.Final.Title"), FLoc.GetString("Solo.DarkElvesFlow.Final.Dialogue"));
				} else if (mTeachingModule == "WardenFlow") {
					AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("Solo.WardenFlow.Final.Title"), FLoc.GetString("Solo.WardenFlow.Final.Dialogue"));
				} else if (mTeachingModule == "CouncilReminderFlow") {
					AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("Solo.CouncilReminderFlow.Final.Title"), FLoc.GetString("Solo.CouncilReminderFlow.Final.Dialogue"));
				} else if (FApp.HUD.PageBlade.CurrentModule == "CramForExamsAnnounceFlow") {
					AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CramForExamsAnnounce.Teach005.Details"), null, null, InnerDock.TopRight);
				}

				AddTeachClick(poster, poster.Collider, null, true, true, false, false, 1.5f);
				AddTeachDialogueClose();
			}
			// Dragging is turned back on in a final queued call, after any play-button step.
			AddTeachDelay(0.1f, false);
			if (FApp.HUD.PageBlade.CurrentModule == "CouncilCampaignAnnounce") {
				AddTeachMethodCall(delegate {
					AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CouncilCampaignAnnounce.Teach004.Details"), null, null, InnerDock.Right);
					AddTeachClick(mPlayDeck.ButtonPlay, mPlayDeck.ButtonPlay.Collider, null, true, true, false, false, 1f);
					AddTeachDialogueClose();
				});
			}
			AddTeachMethodCall(delegate {
				mCampaignPosterGrid.AllowDragging = true; // Re-enables poster grid scrolling.
			});

		});
	}

	/// <summary>
	/// Challenge counterpart of AddTeachStepsNavigateToCampaign with the same two phases; the extra
	/// dialogues and the play-button click depend on the blade page's current module being
	/// ChallengesAnnounce.
	/// </summary>
	protected void AddTeachStepsNavigateToChallenge(string challengeName) { // pass challenge name for extra dialogues
		if(!IsInChallenge) {
			if(!string.IsNullOrEmpty(mCampaignGroupName)) {
				AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.Solo.Back.Dialogue"));
				AddTeachClick(mNodeCampaignTitleBar.CloseButton, mNodeCampaignTitleBar.CloseButton.Collider, null, true, true, false, false);
			}
			AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.Solo.NavigateToChallenge"));
			AddTeachClick(delegate() { return mButtonTabs[mModeChallenge]; }, delegate() { return GetButtonTabCollider(mModeChallenge); }, null, false);
			AddTeachDialogueClose();
		}

		if(!string.IsNullOrEmpty(mChallengeGroupName) && mChallengeGroupName != challengeName) {
			string backButtonDialogue = FLoc.GetString("Solo."+ mTeachingModule +".Dialogue");
			if(string.IsNullOrEmpty(backButtonDialogue)) {
				backButtonDialogue = FLoc.GetString("FlowProgress.Solo.Back.Dialogue");
			}
			AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), backButtonDialogue);
			AddTeachClick(mNodeChallengeTitleBar.CloseButton, mNodeChallengeTitleBar.CloseButton.Collider, null, true, true, false, false);
			AddTeachDialogueClose();
		}

		AddTeachMethodCall(delegate {
			if(string.IsNullOrEmpty(mChallengeGroupName)) {
				FPageSoloCampaignPoster poster = mChallengePosters.FirstOrDefault(c => c.ProtoLevelGroup.Name == challengeName);
				if(poster == null) {
					CompleteTeaching();
					return;
				}
				mChallengePosterGrid.AllowDragging = false;
				int posterIndex = FindIndexForChallengePoster(poster);
				mChallengePosterGrid.ScrollToIndex(posterIndex, false);
				if(posterIndex > 0) {
					mChallengePosterGrid.ScrollLeft(poster.GetItemSize().x * 0.5f, false);
				}
				AddTeachDelay(0.1f, false);

				if (FApp.HUD.PageBlade.CurrentModule == "ChallengesAnnounce") {
					AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.ChallengesAnnounce.Teach003.Details"), null, null, InnerDock.Right);
				}
				AddTeachClick(poster, poster.Collider, null, true, true, false, false);
				AddTeachDialogueClose();
			}
			AddTeachDelay(0.1f, false);
			AddTeachMethodCall(delegate {
				if (FApp.HUD.PageBlade.CurrentModule == "ChallengesAnnounce") {
					AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.ChallengesAnnounce.Teach004.Details"), null, null, InnerDock.Right);
					AddTeachClick(mPlayDeck.ButtonPlay, mPlayDeck.ButtonPlay.Collider, null, true, true, false, false, 1f);
					AddTeachDialogueClose();
				}
			});
			AddTeachMethodCall(delegate {
				mChallengePosterGrid.AllowDragging = true; // Re-enables poster grid scrolling.
			});

		});
	}

	/// <summary>
	/// Lets other code force or cancel the marker rebuild on the next layout.
	/// </summary>
	public void SetClearMapItemsFlag(bool flag) {
		mNeedToClearMapItems = flag;
	}

	/// <summary>
	/// Width of the campaign and challenge sidebars and of the deck panel inside them; the content
	/// panels subtract it from the contents width.
	/// </summary>
	public static readonly float cSidebarWidth = 500f;
	protected const float cToggleButtonTextOffset = 10f;

	protected Vector2 cToggleButtonSize = new Vector2(64f, 64f);
	protected Vector2 cTextButtonSize = new Vector2(400, 96);
	protected const float cTextSize = 36f;
	protected Vector2 cTitleSize = new Vector2(700f, 72f);
	/// <summary>
	/// Offset used when docking titles, toggles and the sidebars.
	/// </summary>
	protected const float cTitleOffset = -16f;
}
