/*
 * Runs the battle page. The constructor builds the HUD nodes, and the world collider feeds
 * presses, moves, releases and cancels into one of three modes kept in mMode: Normal, Summon for
 * playing a hand card, and DragUnit for moving or acting with a board unit. Summon and DragUnit
 * end in sim commands sent through FApp.VisWorld.SendSimCommand, and they share mDragUnitTiles,
 * mLastDragTile, mSummonCardID and mSummonParms, which the Cancel methods reset. HandleUpdate
 * advances notifications, dialog bubbles, the turn button and timer, hints, the delayed unit
 * popup, victory points and throttled preloading every frame. Startup runs
 * InitializePanelsAndHands, IntroCamDone, the intro conversations, IntroDialogDone (StartVSScreen,
 * then StartGame) and, when there is no VS screen, ShowPlayerStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TangoSim;
using TangoMeta;
using TangoMetaShared;
using UnityEngine.UI;
using System.Text;

public partial class FPageVisWorld : FUIPage
{
	/// <summary>
	/// Starts as cyan, but the constructor sets it again from FUtil.FromHex. A readonly field may
	/// be assigned only in its initializer or a constructor, so no later code can change it.
	/// </summary>
	public readonly Color GameTimeTextColor = Color.cyan;
	/// <summary>
	/// Despite its name, this is the horizontal dock offset for dialog bubbles in
	/// CreateDialogBubbleForNode. It is positive for the left status panel and for the table when
	/// going right, and negated on the right side.
	/// </summary>
	protected const float cLetterBoxSize = 150f;
	/// <summary>
	/// Besides being the minimum time a notification stays up while others wait, this 1.5 is reused
	/// as the collider scale of the pause and card-history buttons. It is also the wait time
	/// HandlePlayedCard returns for animated card plays.
	/// </summary>
	public const float cDefaultNotifyTextMinTimeout = 1.5f;
	/// <summary>
	/// Same value as the literal 5-second default maximum timeout taken by TurnOnNotifyText and
	/// ShowPostDragError.
	/// </summary>
	public const float cDefaultNotifyTextTimeout = 5f;
	/// <summary>
	/// Screen distance in pixels the pointer must travel from the press point before a press
	/// becomes a unit drag. The same distance triggers the one-time no-action-points warning in
	/// HandleWorldMove.
	/// </summary>
	public const float cDragUnitActivationDistance = 40f;
	public const float cMaxDistanceToForceValidLocation = 2f;
	protected const float cDefaultDotInterval = 0.5f;

	public static readonly Fix64 cDoubleTapTime = (Fix64)0.5f;
	public static FAnimToCurveHelper DamageFlyoffCurves;

	/// <summary>
	/// The static constructor runs once, before the class is first used. DontDestroyOnLoad keeps
	/// the loaded prefab alive across scene loads, so FlyoffDamage can keep using its curves. If
	/// the prefab is missing, DamageFlyoffCurves stays null.
	/// </summary>
	static FPageVisWorld()
	{
		GameObject dfo = FUtil.LoadPrefab("Prefabs/UI/DamageFlyoff");
		if (dfo != null)
		{
			GameObject.DontDestroyOnLoad(dfo);
			DamageFlyoffCurves = dfo.GetComponent<FAnimToCurveHelper>();
		}
	}

	/// <summary>
	/// Hints waiting behind the pulsing hint button. QueueHint inserts at index 0 and
	/// HandleHintButton takes index 0, so the most recently queued hint is shown first.
	/// </summary>
	protected List<FDynamicHint> mQueuedHints = new List<FDynamicHint>();
	/// <summary>
	/// Screen position of the press that last selected a unit. The popup card opens there, and
	/// HandleWorldMove measures the no-action-points warning distance from it.
	/// </summary>
	protected Vector2 mPopupCardPosition = Vector2.zero;
	/// <summary>
	/// Normal, Summon or DragUnit. Set by EnterSummonMode and EnterDragUnitMode, and returned to
	/// Normal by CancelSummonMode and CancelDragUnitMode.
	/// </summary>
	protected FPageVisWorld.Modes mMode;

	protected FNode mUIContainer;

	/// <summary>
	/// Full-screen collider that receives world presses. It is moved to the bottom of its parent's
	/// children after every layout, so the other HUD nodes sit above it.
	/// </summary>
	protected FUICollider mWorldCollider;

	protected FNode mMenuNode;
	protected FSprite mMenuNodeBackground;
	protected FSlicedSprite mMenuNodeFrame;
	protected FUIButton mPauseButton;
	protected FUIButton mCardHistoryButton;
	/// <summary>
	/// Current state of the card-history panel toggle; HandleCardHistoryButton flips it through
	/// SetCardHistoryOn.
	/// </summary>
	protected bool mCardHistoryOn = false;
	protected FPanelObjective mObjectivePanel;

	protected FVisHand mSelfPlayerHand;
	protected FVisPlayerStatus mLeftPlayerStatusPanel;
	protected FVisPlayerTable mTable;
	protected FVisHand mEnemyPlayerHand;
    protected FVisPlayerStatus mRightPlayerStatusPanel;
    protected FButtonEndTurn mTurnButton;
    /// <summary>
    /// True while the unfinished-turn confirmation dialog is open. Both the confirm and the cancel
    /// path clear it.
    /// </summary>
    protected bool mConfirmEndTurnDialogOpen;
	/// <summary>
	/// Set when the never-remind toggle changes the stored setting. CheckSavePlayerData writes
	/// player data once, when the dialog is answered.
	/// </summary>
	protected bool mNeedSavePlayerData;

	protected FTurnTimer mTurnTimer;

	protected FUIButton mHintButton;
	protected FGameObjectNode mHintButtonFX;
	protected FLabel mHintLabel;

	protected FLabel mEndGameWaitLabel;
	protected FUIButton mEndGameTimeoutExitButton;
	/// <summary>
	/// Once the exit button is shown, this stops HandleUpdate from animating the dots on the
	/// end-game wait label.
	/// </summary>
	protected bool mEndGameWaitTimedOut = false;

	protected FPanelPlayerTurn mPlayerTurn;
	protected bool mPlayerTurnShown = false;
    protected FPanelRecordGameControl mRecordGameControl;

    protected FVisCard mPopupCard;
	/// <summary>
	/// Seconds the current selection has been held. HandleUpdate adds frame time while
	/// mPopupCardActive is set and opens the popup card after 0.7 seconds.
	/// </summary>
	protected float mPopupCardTimer;
	protected bool mPopupCardActive;
	protected FPanelHistoryLog mHistory;
	protected FUICollider mHistoryScreenCollider;

	protected FSprite mDimmer;
	/// <summary>
	/// Time.time of the last dot change on the end-game wait label. Together with mNumDots it
	/// drives a 0 to 3 dot cycle every 0.5 seconds.
	/// </summary>
	protected float mLastDotUpdate = 0f;
	protected int mNumDots = 0;

	protected Vector2 mNotifyNodeSize = Vector2.zero;
	protected FNode mNotifyNode;
	protected FSlicedSprite mNotifyBackground;
	protected FLabel mNotifyText;
	/// <summary>
	/// Seconds the current notification has been visible. Both TurnOnNotifyText(entry) and
	/// TurnOffNotifyText reset it to zero.
	/// </summary>
	protected float mNotifyTimout = 0f;
	/// <summary>
	/// Grows by one for every queued notification and every ShowError. IDs are therefore unique,
	/// and CancelNotifyText can find an entry whether it is showing or still queued.
	/// </summary>
	protected int mNextNotifyID = 0;
	/// <summary>
	/// The notification on screen, or null when none is showing; UpdateNotifications measures
	/// timeouts against it.
	/// </summary>
	protected FNotifyTextEntry mCurrentNotifyEntry;
	/// <summary>
	/// First-in, first-out queue of notifications not yet shown. LoadNextNotifyText always takes
	/// index 0.
	/// </summary>
	protected List<FNotifyTextEntry> mNotifyQueue = new List<FNotifyTextEntry>();
	protected Vector2 mSummonNodeSize = Vector2.zero;
	protected FNode mSummonTextNode;
	protected FSlicedSprite mSummonTextBackground;
	protected FLabel mSummonText;

	/// <summary>
	/// Visibility of each HUD node before HideHudElements. Only the first hide records a node, so
	/// repeated hides keep the original state. ShowHudElements restores the nodes and clears the
	/// dictionary.
	/// </summary>
	protected Dictionary<FNode,bool> mElementsVisible = new Dictionary<FNode, bool>();

	/// <summary>
	/// Hits only the Unit and Obstacles layers. The camera is fetched through GetCamera, which the
	/// constructor points at FApp.VisWorld.Camera.
	/// </summary>
	protected FRaycasterVisUnit mRaycaster = new FRaycasterVisUnit(FPhysicsLayers.GetLayerMask(Layers.Unit) | FPhysicsLayers.GetLayerMask(Layers.Obstacles));
	/// <summary>
	/// Copy of the hits from the last RaycastUnits call. GetTappedVisUnit prefers these hits over a
	/// tile lookup.
	/// </summary>
	protected List<FVisUnit> mRaycastVisUnitResults = new List<FVisUnit>();

	/// <summary>
	/// Keyboard scroll velocity: x is sideways and y is forward. The Calculate methods ramp it up
	/// while a key is held, and it is zeroed when the keys are released.
	/// </summary>
	protected Vector3 mKeyScrollSpeed = Vector3.zero;
	protected Vector3 mMouseScrollSpeed = Vector3.zero;
	/// <summary>
	/// True between a middle-button press on the world and its release. While set, HandleWorldMove
	/// pans the camera from mLastMapDragMousePosition.
	/// </summary>
	protected bool mMapDragOn;
	protected Vector3 mLastMapDragMousePosition = Vector3.zero;

	/// <summary>
	/// Card being played in Summon mode, or -1 when no card is being played.
	/// </summary>
	protected int mSummonCardID = -1;
	/// <summary>
	/// Targets gathered so far for the summon card. A card with several target requirements fills
	/// it across several taps in HandleSummon.
	/// </summary>
	protected TangoSim.FSimTargetData mSummonParms;
	protected KeyCode mLastHotkeyPressed = KeyCode.None;
	/// <summary>
	/// Cleared on every left press in HandleWorldTap. When it is true, HandleWorldRelease returns
	/// before doing any release work.
	/// </summary>
	protected bool mTapHandled = false;
	protected GameObject mSummonFX;
	protected GameObject mSummonFXOK;
	protected GameObject mSummonFXBlocked;
	protected FEntityAction mSummonRotation;
	protected FVisUnit mHoverUnit;
	/// <summary>
	/// Proto unit name the current summon ghost was built for. CreateSummonGhostObject keeps the
	/// ghost while the name matches and rebuilds it when the name changes.
	/// </summary>
	protected string mSummonGhostObjectTypeName = String.Empty;
	protected FGameObjectWrapper mSummonGhostObject;

	/// <summary>
	/// Screen position where the current press began. It is the origin for the drag-activation and
	/// popup-cancel distances.
	/// </summary>
	protected Vector2 mTapStartPosition = Vector3.zero;
	protected bool mTapInProgress;
	/// <summary>
	/// Becomes true once a press in DragUnit mode has moved cDragUnitActivationDistance. Until
	/// then, moves do not change the drag target.
	/// </summary>
	protected bool mTapMovedEnoughToDrag;
	/// <summary>
	/// Guards the paired FApp.VisWorld.TurnOnUnitStats and TurnOffUnitStats calls, so each is sent
	/// only once per press.
	/// </summary>
	protected bool mUnitStatsOn;
	protected FVisUnit mDragUnit;
	/// <summary>
	/// In DragUnit mode, index 0 is the dragged unit's own tile and index 1, if present, is the
	/// chosen target. In Summon mode CheckForPlayAtMouse reuses the list for the hovered
	/// potential-action tile.
	/// </summary>
	protected List<FPoint2> mDragUnitTiles = new List<FPoint2>();
	protected List<FVisUnit> mDragNodeUnits = new List<FVisUnit>();
	/// <summary>
	/// Prefab instances of the current range fence. TurnOffRangeFence destroys them all and empties
	/// the list.
	/// </summary>
	protected List<GameObject> mRangeFenceObjects = new List<GameObject>();
	/// <summary>
	/// Units that show a predicted-change drag node, plus units marked by the range-icon arcs.
	/// TurnOffDragNodes turns every one of them off.
	/// </summary>
	protected List<FVisDragResult> mDragResults = new List<FVisDragResult>();
	protected List<GameObject> mDragResultGameObjects = new List<GameObject>();
	/// <summary>
	/// Last tile the drag or summon hover was processed for. FPoint2.invalid makes the next move
	/// count as a new tile.
	/// </summary>
	protected FPoint2 mLastDragTile = FPoint2.invalid;

	protected string mDragGhostObjectTypeName = String.Empty;
	protected FGameObjectWrapper mDragGhostObject;
	protected GameObject DebugPlane;

	protected Plane[] mCamPlanes = new Plane[6];
	protected bool mHideUI;
	protected bool mLetterBoxMode;

	protected bool mFirstInit = true;

	protected FDialogBubbleData mCurrentDialogBubbleData;
	protected Queue<FDialogBubbleData> mQueuedDialogBubbleData = new Queue<FDialogBubbleData>();
	protected FNodeDialogBubble mDialogBubble;
	protected Vector3 mDialogBubbleVisUnitPosition = Vector3.zero;
	protected float mDialogBubbleDuration = 0f;
	protected bool mDialogBubbleDismissed = false;

	/// <summary>
	/// ID of the error notification from a failed card play, or -1. The next world release cancels
	/// it, and TapSelectUnit forgets it.
	/// </summary>
	protected int mErrorNotifyID = -1;
	/// <summary>
	/// Duration of the main fade and scale-up tween of the notify and summon text nodes.
	/// </summary>
	const float cBaseFade = 0.25f;
	/// <summary>
	/// Duration of the settle-back scale tween. Also the fade delay before a card that left the
	/// hand is destroyed.
	/// </summary>
	const float cBaseFade2 = 0.1f;

	/// <summary>
	/// Summon instruction strings shown so far. Each distinct string raises FFont.DF_GlobalCounter
	/// once.
	/// </summary>
	private Dictionary<string , bool> mSummonTextHistory = new Dictionary<string, bool>();

	/// <summary>
	/// Blue is never used as a tint here (only black and red are). A fresh ghost therefore always
	/// gets its first tint applied by TurnOnSummonFX.
	/// </summary>
	private Color mLastGhostSummonColor = Color.blue;
	protected FPanelVisCardPlayHistory mVisCardHistory = new FPanelVisCardPlayHistory();
	protected Vector2 mVisCardHistorySize = Vector2.zero;

	/// <summary>
	/// Proto units and cards already queued for preloading. UpdatePreload skips them, so each is
	/// walked at most once.
	/// </summary>
	private Dictionary<TangoSim.FSimProtoUnit, bool> mPreloadedUnits = new Dictionary<TangoSim.FSimProtoUnit, bool>();
	private Dictionary<TangoSim.FSimProtoCard, bool> mPreloadedCards = new Dictionary<TangoSim.FSimProtoCard, bool>();
	/// <summary>
	/// Frames left until the next preload step; UpdatePreload counts it down and resets it to 30 or
	/// 60.
	/// </summary>
	private int NextPreload = 30;

	protected FNode mVictoryPointNode;
	protected FSlicedSprite mVictoryPointNodeBackground;
	protected FLabel mVictoryPointTextLine1;
	protected FLabel mVictoryPointTextLine2;

	/// <summary>
	/// Set once the no-action-points warning has been shown. TapSelectUnit and StartTurn clear it.
	/// </summary>
	protected bool mWarnedOnNoAP = false;
	public bool DontRevertData = false;
	public bool DismissDynamicDialog = false;

	/// <summary>
	/// Order of corners AdjustDialog tries when a conversation dialog covers a hint target.
	/// </summary>
	protected List<InnerDock> mDocksToTry = new List<InnerDock> ()
	{InnerDock.TopLeft,InnerDock.Left, InnerDock.BottomLeft, InnerDock.TopRight, InnerDock.Right, InnerDock.BottomRight};

	protected FPanelPlayerInfo mPanelPlayerInfo;
	protected FNodeVisCardDisplayer mPopupCardDisplayer;
	/// <summary>
	/// Card whose displayer was just closed. ShowVisCardDisplayer ignores one request for that
	/// card, and HandleUpdate clears the field every frame, so the block never outlasts one update.
	/// </summary>
	public TangoSim.FSimProtoCard ClosedCardDisplayerProtoCard;
	protected FNode mFlyoffContainer;

	/// <summary>
	/// The order of SetParent calls sets the child order inside mUIContainer. The turn button,
	/// timer, player-turn banner, record control, dimmer and end-game exit button are created
	/// unparented; HandleUpdate, StartGame, StartVSScreen and EndGameWaitTimedOut attach them when
	/// needed.
	/// </summary>
	public FPageVisWorld(string name) : base(name)
	{
		ResourceFlyoffSize = new Vector2(72.0f, 72.0f);
		ResourceFlyoffSpacing = 4.0f;
		Modal = true;
		ShowEndTurnButton = true;
		GameTimeTextColor = FUtil.FromHex(Color, "17a5eb");
		// The camera is looked up on every raycast, so a camera replaced later on FApp.VisWorld is
		// still used.
		mRaycaster.GetCamera = () =>
		{
			return FApp.VisWorld.Camera;
		};

		// The dimmer stays unparented until StartVSScreen fades it in; ShowPlayerStatus fades it
		// out and detaches it.
		mDimmer = new FSprite(Name + ".Dimmer", "BlackSquare.png");
		mDimmer.ExpandToFill(this);

		mUIContainer = new FNode("UIContainer");
		mUIContainer.SetParent(this);
		mUIContainer.ExpandToFill(this);
		mUIContainer.DisableRenderLayerSharingRecursive();

		mWorldCollider = new FUICollider("PageVisWorldCollider", false);
		mWorldCollider.SetParent(mUIContainer);
		// The press signal is wrapped in a lambda so the bool from HandleWorldTap is discarded.
		// Move, release and cancel go straight to their handlers.
		mWorldCollider.AddSignalPress((FUICollider collider, FTouch touch) => HandleWorldTap(touch));
		mWorldCollider.AddSignalMove(HandleWorldMove);
		mWorldCollider.AddSignalRelease(HandleWorldRelease);
		mWorldCollider.AddSignalCancel(HandleWorldCancel);

		// Small mobile screens get a wider card-history strip, 80 instead of 64 pixels. Both sizes
		// leave 440 pixels of screen height free.
		if(FApp.OnMobileSmallScreen())
		{
			mVisCardHistorySize = new Vector2(80.0f, Futile.Screen.Height-440.0f);
		}
		else
		{
			mVisCardHistorySize = new Vector2(64.0f, Futile.Screen.Height-440.0f);
		}

		mMenuNode = new FNode("MenuNode");
		mMenuNode.SetParent(mUIContainer);

		// Faction 001 art is only a starting point. InitializePanelsAndHands swaps the menu, turn
		// button and timer art to the control player's faction.
		mMenuNodeBackground = new FSprite("MenuNode.Background", "MenuNodeBackground.Faction001.png");
		mMenuNodeBackground.SetParent(mMenuNode);

		mMenuNodeFrame = new FSlicedSprite("MenuNode.Frame", "MenuNodeFrame.Faction001.png");
		mMenuNodeFrame.ExpandToFill(mMenuNode);
		mMenuNodeFrame.SetParent(mMenuNode);

		mPauseButton = new FUIButton("ButtonPause");
		mPauseButton.SetParent(mMenuNode);
		mPauseButton.AddHandleRelease(HandleMenuButton);
		mPauseButton.SetBackground("ButtonMenu.Faction000.png");
        mPauseButton.ClearTooltip();
		mPauseButton.AddSmartTooltipLine("PauseButton.Rollover.Title");
		mPauseButton.AddSmartTooltipLine("PauseButton.Rollover.Details");
		mPauseButton.TooltipDock = OuterDock.BottomLeft;
		mPauseButton.DisableRenderLayerSharingRecursive();

		// Scales the pause button's touch area by 1.5 without changing its art.
		mPauseButton.ColliderScale = new Vector2(cDefaultNotifyTextMinTimeout, cDefaultNotifyTextMinTimeout);

		mCardHistoryButton = new FUIButton("ButtonHistory");
		mCardHistoryButton.SetParent(mMenuNode);
		mCardHistoryButton.AddHandleRelease(HandleCardHistoryButton);
		mCardHistoryButton.SetBackground("ButtonCardHistory.Faction000.png");
		mCardHistoryButton.DisableRenderLayerSharingRecursive();

		mCardHistoryButton.ColliderScale = new Vector2(cDefaultNotifyTextMinTimeout, cDefaultNotifyTextMinTimeout);

        mCardHistoryButton.ClearTooltip();
		mCardHistoryButton.AddSmartTooltipLine("HistoryButton.Rollover.Title");
		mCardHistoryButton.AddSmartTooltipLine("HistoryButton.Rollover.Details");
		mCardHistoryButton.TooltipDock = OuterDock.BottomLeft;

		mHintButton = new FUIButton("ButtonHint");
		mHintButton.SetParent(mUIContainer);
		mHintButton.AddHandleRelease(HandleHintButton);
		mHintButton.SetBackground("HeadmasterHead.png");

		// The effect is placed under the button's other children with MoveToBottom.
		mHintButtonFX = new FGameObjectNode("Prefabs/UI/FXDynamicHintButtonLand");
		mHintButtonFX.SetParent(mHintButton);
		mHintButtonFX.MoveToBottom();

		mHintLabel = new FLabel("DefaultStyleStroke", FLoc.GetString("DynamicHint.Button.Label"), 48.0f, true, true);
		mHintLabel.SetParent(mHintButton);
		mHintLabel.Color = FUI.Colors.UIBody;

		mTable = new FVisPlayerTable(FApp.VisWorld);
		mTable.SetParent(mUIContainer);

		// Fills the container so that a press anywhere closes the history log through
		// HandleHistoryScreenCollider. TurnOnHistoryScreenCollider and
		// TurnOffHistoryScreenCollider attach and detach it.
		mHistoryScreenCollider = new FUICollider("HistoryScreenCollider", false);
		mHistoryScreenCollider.AddSignalPress(HandleHistoryScreenCollider);
		mHistoryScreenCollider.SetParent(mUIContainer);
		mHistoryScreenCollider.ExpandToFill(mUIContainer);


		mHistory = new FPanelHistoryLog(mUIContainer);
		mHistory.SetParent(mUIContainer);

		mSelfPlayerHand = new FVisHand(FApp.VisWorld, FVisHand.Modes.Self, "PageVisWorld.SelfHand");
		mSelfPlayerHand.SetParent(mUIContainer);

		mEnemyPlayerHand = new FVisHand(FApp.VisWorld, FVisHand.Modes.Enemy, "PageVisWorld.EnemyHand");
		mEnemyPlayerHand.SetParent(mUIContainer);
		mEnemyPlayerHand.SetRotation(0.0f);

		mLeftPlayerStatusPanel = new FVisPlayerStatus("LeftPlayerStatus");
		mLeftPlayerStatusPanel.SetParent(mUIContainer);

		mRightPlayerStatusPanel = new FVisPlayerStatus("RightPlayerStatus");
		mRightPlayerStatusPanel.SetParent(mUIContainer);

		// Notify text
		mNotifyNode = new FNode("NotifyNode");
		mNotifyNode.SetParent(mUIContainer);
		mNotifyBackground = new FSlicedSprite("BlackFade.png");
		mNotifyBackground.SetParent(mNotifyNode);

		// Three notify layouts: small mobile screens use a 48-point font in a 740x56 box; other
		// platforms, except fake-drag ones, use 36 points in 740x44; fake-drag platforms use
		// 700x80.
		if(FApp.OnMobileSmallScreen())
		{
			mNotifyText = new FLabel("NotifyText", "DefaultStyleLightStroke", string.Empty, 48.0f, true, true);
			mNotifyNodeSize = new Vector2(740.0f, 56.0f);
		}
		else if (!FVisHand.IsFakeDragPlatform())
		{
			mNotifyText = new FLabel("NotifyText", "DefaultStyleLightStroke", string.Empty, 36.0f, true, true);
			mNotifyNodeSize = new Vector2(740.0f, 44.0f);
		}
		else
		{
			mNotifyText = new FLabel("NotifyText", "DefaultStyleLightStroke", string.Empty, 36.0f, true, true);
			mNotifyNodeSize = new Vector2(700.0f, 80.0f);
		}

		// Wrapping is turned on only for the notify label; the summon label keeps its default.
		mNotifyText.Wrap = true;
		mNotifyText.SetParent(mNotifyNode);

		// Summon text

		mSummonTextNode = new FNode("SummonTextNode");
		mSummonTextNode.SetParent(mUIContainer);
		mSummonTextBackground = new FSlicedSprite("BlackFade.png");
		mSummonTextBackground.SetParent(mSummonTextNode);

		// Same three layouts as the notify text, but 800 wide on the first two.
		if(FApp.OnMobileSmallScreen())
		{
			mSummonText = new FLabel("SummonText", "DefaultStyleLightStroke", string.Empty, 48.0f, true, true);
			mSummonNodeSize = new Vector2(800.0f, 56.0f);
		}
		else if(!FVisHand.IsFakeDragPlatform())
		{
			mSummonText = new FLabel("SummonText", "DefaultStyleLightStroke", string.Empty, 36.0f, true, true);
			mSummonNodeSize = new Vector2(800.0f, 44.0f);
		}
		else
		{
			mSummonText = new FLabel("NotifyText", "DefaultStyleLightStroke", string.Empty, 36.0f, true, true);
			mSummonNodeSize = new Vector2(700.0f, 80.0f);
		}

		mSummonText.SetParent(mSummonTextNode);

		// These four are only created here. HandleUpdate, StartTurn and StartGame attach them when
		// the game reaches the matching state.
		mTurnButton = new FButtonEndTurn("EndTurnButton");
		mTurnTimer = new FTurnTimer("TurnTimer");
		mPlayerTurn = new FPanelPlayerTurn();
        mRecordGameControl = new FPanelRecordGameControl();
        mObjectivePanel = new FPanelObjective();
		mObjectivePanel.SetParent(mUIContainer);

		// Attached at construction. TurnOnEndGameWait centres it, and TurnOffEndGameWait detaches
		// it together with the exit button.
		mEndGameWaitLabel = new FLabel("EndGameWaitLabel", "DefaultStyleStroke", string.Empty, 48.0f, true, true);
		mEndGameWaitLabel.SetParent(mUIContainer);
		mEndGameWaitLabel.Text = FLoc.GetString("GameServer.GameEndMessage");
		mEndGameWaitLabel.JustificationX = FNode.Sides.CenterX;


		// Attached only by EndGameWaitTimedOut; its release quits the game.
		mEndGameTimeoutExitButton = new FUIButton("EndGameTimeoutExitButton");
		mEndGameTimeoutExitButton.SetBackground("SpindleButtonRed.png");
		mEndGameTimeoutExitButton.SetForegroundColor(FUI.Colors.UITitle);
		mEndGameTimeoutExitButton.SetText(FLoc.GetString("PageGame.ExitButton"), "DefaultStyleStroke", 36.0f, 0.0f);
		mEndGameTimeoutExitButton.AddHandleRelease(HandleEndGameTimeoutExitButton);


		// InitializePanelsAndHands keeps the node only for maps with waves or victory points.
		mVictoryPointNode = new FNode("VictoryPointNode");
		mVictoryPointNode.SetParent(mUIContainer);

		mVictoryPointNodeBackground = new FSlicedSprite("VictoryPointNode.Background", "BlackSquare.png");
		mVictoryPointNodeBackground.SetParent(mVictoryPointNode);
		mVictoryPointNodeBackground.ExpandToFill(mVictoryPointNode);

		mVictoryPointTextLine1 = new FLabel("VictoryPointNode.Line1", "DefaultStyleStroke", FLoc.GetString("VictoryPoints.Line1"), 48.0f, true, true);
		mVictoryPointTextLine1.SetParent(mVictoryPointNode);
		mVictoryPointTextLine1.Color = FColorNames.Get("SpindleText");

		// Starts at 0 points; HandleUpdate rewrites both lines each frame while the node is on
		// stage.
		mVictoryPointTextLine2 = new FLabel("VictoryPointNode.Line1", "DefaultStyleLight", FLoc.Format("VictoryPoints.Line2", 0), 36.0f, true, true);
		mVictoryPointTextLine2.SetParent(mVictoryPointNode);

		// Expanded to the whole page so FlyoffDamage can dock labels anywhere on screen.
		mFlyoffContainer = new FNode("FlyoffContainer");
		mFlyoffContainer.SetParent(mUIContainer);
		mFlyoffContainer.ExpandToFill(this);

		// Stays false until StartGame. Hints and the turn button wait for it, and the player-turn
		// banner only appears once it is true.
		GameStarted = false;
	}

	public FNode UIContainer { get { return mUIContainer; } }
	public FVisHand SelfPlayerHand { get { return mSelfPlayerHand; } }

	public FVisPlayerTable VisPlayerTable { get { return mTable; } }
	public List<FDynamicHint> QueuedHints { get { return mQueuedHints; } }
	public bool PlayerTurnShown { get { return mPlayerTurnShown; } }
	public FPanelHistoryLog HistoryLog { get { return mHistory; } }

	/// <summary>
	/// True while a conversation page is on the HUD stack, a bubble is current, or bubbles are
	/// queued.
	/// </summary>
	public bool HasDialogBubbles { get { return GetHasDialogBubbles(); } }

	public Vector2 ResourceFlyoffSize { get; set; }

	public float ResourceFlyoffSpacing { get; set; }

	public bool InNormalMode { get { return mMode == Modes.Normal; } }
	public bool InSummonMode {  get { return mMode == Modes.Summon; } }
	public bool InDragUnitMode {  get { return mMode == Modes.DragUnit; } }

	public bool HideUI { get { return mHideUI; } }
	public bool InLetterBoxMode {  get { return mLetterBoxMode; } }

	public int SummonCardID { get { return mSummonCardID; } }

	public bool GameStarted { get; protected set; }
	public bool ShowEndTurnButton { get; set; }

	public FPanelRecordGameControl RecordedGameControl { get{ return mRecordGameControl; } }

	public FNodeVisCardDisplayer PopupCardDisplayer
	{
		get {return mPopupCardDisplayer; }
	}

	/// <summary>
	/// False when there is no vis world. Otherwise it asks FApp whether the loaded map is one of
	/// the FTUE levels.
	/// </summary>
	public bool InFTUELevel
	{
		get
		{
			if (FApp.VisWorld == null)
			{
				return false;
			}
			return FApp.IsFTUELevel(FApp.VisWorld.SimWorld.MapName);
		}
	}

	/// <summary>
	/// Vector3.zero unless the table's mana widget exists and is on stage. Otherwise the mana
	/// text's local origin is converted to a world position for the vis world camera.
	/// </summary>
	public Vector3 SelfManaIconWorldPos
	{
		get
		{
			Vector3 manaPos = Vector3.zero;
			if(mTable != null && mTable.SelfPlayerMana != null && mTable.SelfPlayerMana.OnStage)
			{
				manaPos = Futile.FNodePositionToWorldPosition(FApp.VisWorld.Camera, mTable.SelfPlayerMana.ManaText, Vector3.zero, 15);
			}

			return manaPos;
		}
	}

	/// <summary>
	/// Null when the table, its mana widget or the mana text is missing.
	/// </summary>
	public FNode SelfManaText
	{
		get
		{
			FNode manaNode = null;
			if(mTable != null && mTable.SelfPlayerMana != null && mTable.SelfPlayerMana.ManaText != null)
			{
				manaNode = mTable.SelfPlayerMana.ManaText;
			}

			return manaNode;
		}
	}

	#region ButtonHandlers

	protected void HandleEndGameTimeoutExitButton(FUIButton button, FTouch touch)
	{
		// Plays the button sound before quitting, so it starts while FApp.QuitGame runs.
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.QuitGame();
	}
	#endregion

	// -----------------------------------------
	// touch handlers

	public bool HandleWorldTap(FTouch touch)
	{
		// Order of checks: map drag on middle press, game-over stop, summon targeting, then, for
		// the left button: tap-to-act with the selected unit, dragging an own unit, selecting any
		// unit, object spawners and the ground effect. The right button shows a unit's card at
		// once. Anything else deselects all. Returns true when the press was used.
		if (FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null)
			return false;

		if (mLetterBoxMode)
		{
			return false;
		}

		// All three buttons are read once, so every branch below sees the same frame's state.
		// Unity reports GetMouseButtonDown only in the frame the button goes down.
		bool middleDown = Input.GetMouseButtonDown(FConst.MouseMiddleButton);
		bool rightDown = Input.GetMouseButtonDown(FConst.MouseRightButton);
		bool leftDown = Input.GetMouseButtonDown(FConst.MouseLeftButton);

		Vector3 ptHit;
		Vector3 screenRelativeToGround = touch.RawPosition; // this takes care of the wacky situation where the map is scaled and is bigger/smaller than the screen
		bool ray_hit_ground;
		// ray_hit_ground is kept so the spawner check below can ignore objects behind the ground
		// point.
		FApp.VisWorld.ConvertScreenPosToTerrainPos(screenRelativeToGround, out ptHit, out ray_hit_ground);
		var worldMouseTile = FApp.VisWorld.GetTileFromWorldPosition(ptHit);
		// Must run before GetTappedVisUnit, which reads the cached hits. A unit hit by the ray
		// wins over the unit standing on the tile.
		RaycastUnits(screenRelativeToGround);
		FVisUnit tappedUnit = GetTappedVisUnit(worldMouseTile, true);
		// Captured before any branch below changes the selection.
		FVisUnit firstSelectedUnit = null;
		if (FApp.VisWorld.SelectedUnits.Count > 0)
		{
			firstSelectedUnit = FApp.VisWorld.SelectedUnits[0];
		}
		// Records the press position that HandleWorldMove measures thresholds from, and clears
		// mTapMovedEnoughToDrag.
		StartTap(touch.RawPosition);

		// Dismiss dialog bubble if cooldown is complete and player taps anywhere.
		if (mDialogBubble != null && mDialogBubble.DialogCooldownComplete)
			DismissDialogBubble(false);

		// A middle press starts panning. It returns before the game-over check, so the camera can
		// still be moved after the game ends.
		if (middleDown)
		{
			mMapDragOn = true;
			mLastMapDragMousePosition = screenRelativeToGround;
			return true;
		}

		// to prevent the player from doing anything after the game is over.
		if (FApp.VisWorld.GameMaybeOver)
			return false;

		// Outside Summon mode, any world press drops the hand card selection.
		if (InSummonMode == false && mSelfPlayerHand != null)
			mSelfPlayerHand.UnselectCard();

		if (leftDown)
		{
			mTapHandled = false;

			// if currently in select mode (blue reticles)
			if (InSummonMode == true)
			{
				// HandleSummon either adds this tile as a target or plays the card; the press is
				// always consumed.
				HandleSummon(worldMouseTile);
				return true;
			}
			// else (yellow actions mode)
			else
			{
				// if we are not in forced drag mode and we tapped on a valid unit then drag it around
				if (!FApp.PlayerData.ForceDrag && firstSelectedUnit != null && firstSelectedUnit.PlayerID == FApp.VisWorld.ControlPlayerID && FApp.VisWorld.IsControlPlayersTurn())
				{
					// drag preexisting unit
					FPotentialAction potentialAction = FApp.VisWorld.GetPotentialAction(worldMouseTile);
					// Tap-to-act: the tapped tile holds a potential action of the already selected
					// own unit. Drag mode seeds the unit's tile, the target is marked and appended
					// as the second entry, and the command is sent at once. If sending fails, the
					// error for that tile is shown and drag mode ends.
					if (potentialAction != null)
					{
						if (InDragUnitMode == false)
						{
							EnterDragUnitMode(firstSelectedUnit);
						}
						FApp.VisWorld.TakePotentialAction(worldMouseTile, true);
						mDragUnitTiles.Add(worldMouseTile);
						bool moveSent = SendDragUnitCommand();
						if (!moveSent)
						{
							ShowPostDragError(worldMouseTile);
							CancelDragUnitMode();
						}
						
						return true;
					}
					
					// No action at the tapped tile. Drag mode is entered only so GetPostDragError
					// has a drag unit and a one-entry tile list, which enables its movement
					// checks; the error is shown and drag mode ends. There is no return, so the
					// tap can still select the unit under it.
					if (InDragUnitMode == false)
					{
						EnterDragUnitMode(firstSelectedUnit);
					}
					mDragUnitTiles.Clear();
					mDragUnitTiles.Add(worldMouseTile);
					ShowPostDragError(worldMouseTile);
					CancelDragUnitMode();
				}

				// if the tile we are on contains a unit that belongs to us
				if (tappedUnit != null && tappedUnit.IsControlPlayersUnit() && FApp.VisWorld.IsControlPlayersTurn())
				{
					// immediately enter into drag mode
					EnterDragUnitMode(tappedUnit);
					mPopupCardTimer = 0f;
					mPopupCardActive = true;
					mPopupCardPosition = touch.Position;
					return true;
				}

				// if the tile we are on contains a unit regardless of who it belongs to
				if (tappedUnit != null)
				{
					// select it
					TapSelectUnit(tappedUnit, touch.Position);
					return true;
				}

				// only object spawners in front of the ground can be tapped
				float maxSpawnerDistance;
				// When the ray hit the ground, only spawners nearer than the ground point count.
				// Without a ground hit the limit is float.MaxValue.
				if (ray_hit_ground)
				{
					maxSpawnerDistance = Vector3.Distance(FApp.VisWorld.Camera.transform.position, ptHit);
				}
				else
				{
					maxSpawnerDistance = float.MaxValue;
				}

				// check if we tapped an object spawner
				if (CheckObjectSpawnerTap(screenRelativeToGround, maxSpawnerDistance))
					return true;

				// Empty ground gets the tap effect and turns the unit stats on; HandleWorldRelease
				// turns them off again.
				FApp.VisWorld.PlayTapGroundFX(ptHit, true);
				TurnOnUnitStats();
			}
		}

		// Right click skips the 0.7 second delay and shows the unit's popup card immediately.
		if (rightDown && tappedUnit != null)
		{
			// if the tile we are on contains a unit
			TapSelectUnit(tappedUnit, touch.Position);
			TurnOnPopupCard(tappedUnit);
			return true;
		}

		// Fall-through: deselect with a sound if anything was selected, end the tap and report the
		// press as unused.
		if (FApp.VisWorld.SelectedUnits.Count > 0)
		{
			// deselect current unit
			FApp.VisWorld.SelectedUnits[0].PlayDeselectSound();
		}
		FApp.VisWorld.UnselectAllUnits(true);
		DismissDynamicDialog = false;
		StopTap();
		return false;
	}

	protected void TapSelectUnit(FVisUnit tappedUnit, Vector2 touchPos)
	{
		// Clears every selection first so only the tapped unit stays selected.
		FApp.VisWorld.ClearAllSelection();
		FApp.VisWorld.SelectUnit(tappedUnit, true);
		mPopupCardTimer = 0f;
		mPopupCardActive = true;
		mPopupCardPosition = touchPos;
		// A new selection may warn about missing action points again, and the next release will
		// not cancel an older error.
		mWarnedOnNoAP = false;
		mErrorNotifyID = -1;
	}

	/// <summary>
	/// Only the nearest hit within maxDistance is checked, so a spawner behind another collider is
	/// never triggered. Example: hits at 12 and 30 with a limit of 25 pick the hit at 12; if that
	/// collider has no touch spawner, the method returns false.
	/// </summary>
	protected bool CheckObjectSpawnerTap(Vector3 screenPoint, float maxDistance)
	{
		// bail and return false if we don't even have our vis world
		if (FApp.VisWorld == null)
			return false;

		//does our vis world have a main camera?
		Camera camera = FApp.VisWorld.Camera;
		if (camera == null)
			return false;

		// create ray from screen pixel point
		Ray ray = camera.ScreenPointToRay(screenPoint);

		//run a raycast in the direction of the ray, targeting the default layer.
		RaycastHit[] allHits = Physics.RaycastAll(ray, 1000, FPhysicsLayers.GetLayerMask(Layers.Default));

		//if we got some targets...
		if (allHits != null)
		{
			//find the right one (since the hit array may or may not be sorted, and we want to find the closest)
			int bestIndex = -1;
			// Starting bestDist at maxDistance makes hits at or beyond the limit lose, so
			// bestIndex stays -1.
			float bestDist = maxDistance;
			for (int i = 0; i < allHits.Length; i++)
			{
				if (allHits[i].distance < bestDist)
				{
					bestDist = allHits[i].distance;
					bestIndex = i;
				}
			}
			if (bestIndex < 0)
				return false;

			FObjectSpawner spawner = allHits[bestIndex].collider.gameObject.GetComponent<FObjectSpawner>();
			if (spawner != null && spawner.SpawnOnTouch)
			{
				spawner.DoSpawn(allHits[bestIndex].point, allHits[bestIndex].normal);
				return true;
			}
		}

		return false;

	}

	/// <summary>
	/// Every move event runs four independent steps in order: camera panning for a middle-button
	/// drag, closing the popup card once the pointer wanders, the no-action-points warning, and
	/// drag target tracking.
	/// </summary>
	public void HandleWorldMove(FUICollider collider, FTouch touch)
	{
		if (FApp.VisWorld == null)
			return;

		if (mLetterBoxMode)
		{
			return;
		}

		Vector3 ptHit = Vector3.zero;
		FPoint2 worldMouseTile = FPoint2.zero;
		if (FApp.VisWorld != null)
		{
			FApp.VisWorld.ConvertScreenPosToTerrainPos(touch.RawPosition, out ptHit);
			worldMouseTile = FApp.VisWorld.GetTileFromWorldPosition(ptHit);
		}

		if (mMapDragOn && Input.GetMouseButton(FConst.MouseMiddleButton))
		{
			// The difference between the last and the current mouse position is applied at 0.05
			// world units per pixel, so the view moves against the pointer. Dragging 40 pixels
			// left gives dif.x = 40 and scrolls right by 2 units.
			Vector3 dif = mLastMapDragMousePosition - FUtil.mousePosition;
			if (FApp.VisWorld.TouchInterface == null || !FApp.VisWorld.TouchInterface.FlyingEnabled)
			{
				FApp.VisWorld.ScrollCamera(Vector3.right * dif.x * 0.05f);
				FApp.VisWorld.ScrollCamera(Vector3.forward * dif.y * 0.05f);
			}

			mLastMapDragMousePosition = FUtil.mousePosition;
		}

		// The popup closes once the pointer is FPlayerData.DefaultPopupDistanceLimit pixels from
		// the press start. The value compared is the plain distance, not a squared one.
		if (mPopupCardActive == true)
		{
			Vector2 dif = touch.RawPosition - mTapStartPosition;
			float distSqToStart = dif.magnitude;
			if (distSqToStart >= FPlayerData.DefaultPopupDistanceLimit)
			{
				TurnOffPopupCard();
			}
		}

		// see if they selected a unit or not
		FVisUnit selectedUnit = FApp.VisWorld.GetSelectedUnit(0);

		//if we're not dragging, but we have a unit selected, and it has no AP left...
		if (InDragUnitMode == false && selectedUnit != null)
		{
			if (mWarnedOnNoAP == false)
			{
				if (selectedUnit.PlayerID == FApp.VisWorld.ControlPlayerID && selectedUnit.PlayerID == FApp.VisWorld.TurnPlayerID)
				{
					if (!Input.GetMouseButton(FConst.MouseRightButton))
					{
						Vector2 dif = touch.RawPosition - mPopupCardPosition;
						float dist = dif.magnitude;
						if (dist >= cDragUnitActivationDistance)
						{
							//we've dragged for long enough that we would normally show the drag graph...
							if (selectedUnit.ActionPoints <= 0)
							{
								//their unit is selected with no AP, so pop up a heads-up notify-text - only once.
								mWarnedOnNoAP = true;
								string name = selectedUnit.VisibleName;
								if (string.IsNullOrEmpty(name) == false)
								{
									ShowError(FLoc.Format("PageGame.DragError.NoAP", name), false);
								}
							}
						}
					}
				}
			}
		}

		// if we are currently in drag mode
		if (InDragUnitMode && mDragUnitTiles.Count > 0)
		{
			if (mTapMovedEnoughToDrag == false)
			{
				Vector2 dif = touch.RawPosition - mTapStartPosition;
				float distSqToStart = dif.magnitude;
				if (distSqToStart >= cDragUnitActivationDistance)
				{
					mTapMovedEnoughToDrag = true;
				}
			}

			if (mTapMovedEnoughToDrag)
			{
				//determine if this is an actual useful target for the selected unit
				var dragAction = FApp.VisWorld.GetPotentialAction(worldMouseTile);

				// When we hover over a new tile
				if (mLastDragTile != worldMouseTile)
				{
					TurnOffDragNodes();
					TurnOffPopupCard();
					TurnOffRangeFence();

					mLastDragTile = worldMouseTile;

					// if this is our start tile
					if (mDragUnit != null && worldMouseTile == mDragUnit.GetTilePosition())
					{
						FApp.VisWorld.TurnOffRowColumnHighlight();
						TurnOnRangeFence(selectedUnit, worldMouseTile);
					}
					else if (dragAction != null)
					{
						TurnOnDragNodes();
						FApp.VisWorld.TurnOnRowColumnHighlight(worldMouseTile, true, 0);
					}
					else
					{
						FApp.VisWorld.TurnOnRowColumnHighlight(worldMouseTile, false, 0);
					}

					// A valid action replaces the previous target. Everything after index 0 is
					// unmarked and removed, so the list holds at most the start tile plus one
					// target.
					if (dragAction != null)
					{
						// clear out everything after the first entry (the first entry is current position)
						for (int i = mDragUnitTiles.Count - 1; i > 0; --i)
						{
							FApp.VisWorld.TakePotentialAction(mDragUnitTiles[i], false);
							mDragUnitTiles.RemoveAt(i);
						}

						// add in the new move
						FApp.VisWorld.TakePotentialAction(worldMouseTile, true);
						mDragUnitTiles.Add(worldMouseTile);
						FApp.SoundManager.PlaySoundSet("UI.Drag.NewTarget");

						// With FConfig.TestRangeIcons, a move target also draws arcs from that
						// tile to each unit the dragged unit could act on from it, and marks those
						// units.
						if (FConfig.TestRangeIcons && dragAction.IsMove)
						{
							//do we have any NON-move actions at this location?
							Vector3 arcStart = FApp.VisWorld.GetTileCenterPoint(worldMouseTile);
							var nonMoveActionList = FApp.VisWorld.GetNonMoveActionsAtPosition(selectedUnit, worldMouseTile);
							foreach (var action in nonMoveActionList)
							{
								var targetUnit = FApp.VisWorld.GetVisUnit(action.TargetID);
								if (targetUnit != null)
								{
									targetUnit.TurnOnCustomDragSprite("BlackSquare.png", 1f);
									mDragResults.Add(new FVisDragResult(targetUnit));

									var newArc = FUtil.ClonePrefab("Prefabs/UI/AttackIndicatorArc", arcStart);
									var beamRenderer = newArc.GetComponent<FBeamRenderer>();
									Vector3 arcEnd = targetUnit.VisualHead;
									// The arc's middle control point sits halfway between start
									// and target head, raised to 0.7 units above the target head.
									Vector3 midPos = 0.5f * (arcStart + targetUnit.VisualHead); midPos.y = arcEnd.y + 0.7f;

									Vector3 arcLeftToRight = arcEnd - arcStart;

									var spline = FVector3SplineHelper.Create();
									spline.Set(new Vector3[] { arcStart, midPos, arcEnd },
										new float[] { 0, 0.5f, 1f },
										new Vector3[] { 2.0f * Vector3.up, 2.0f * arcLeftToRight, 2.0f * Vector3.down, },
										new Vector3[] { 2.0f * Vector3.up, 2.0f * arcLeftToRight, 2.0f * Vector3.down, });

									List<FBeamPoint> beamPoints = new List<FBeamPoint>();
									int beamPointCount = 20;
									// Twenty samples at t = i / 19 run from exactly 0 to exactly
									// 1, so the beam touches both endpoints.
									for (int i = 0; i < beamPointCount; ++i)
									{
										beamPoints.Add(new FBeamPoint(spline.Evaluate(i / (float)(beamPointCount - 1)), Color.white, 1f));
									}
									beamRenderer.SetPoints(beamPoints);

									mDragResultGameObjects.Add(newArc);
								}
							}
						}

						// The fence follows a move target or the unit's own tile. Attack and power
						// targets get no fence.
						if (dragAction.IsMove || worldMouseTile == selectedUnit.GetTilePosition())
						{
							TurnOnRangeFence(selectedUnit, worldMouseTile);
						}
					}
					else
					{
						//path-ended notification: aka, we're not going any further because something illegal.
						if (mDragUnitTiles.Count > 1)
						{
							FApp.SoundManager.PlaySoundSet("UI.Drag.NoTarget");
						}

						// remove everything EXCEPT the first one
						for (int i = mDragUnitTiles.Count - 1; i > 0; --i)
						{
							FApp.VisWorld.TakePotentialAction(mDragUnitTiles[i], false);
							mDragUnitTiles.RemoveAt(i);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Coordinates outside the array count as out of range, so the fence closes along the map
	/// edges.
	/// </summary>
	protected bool CheckInRange(bool[,] inRange, int x, int z)
	{
		if (x < 0 || z < 0 || x >= inRange.GetLength(0) || z >= inRange.GetLength(1))
		{
			return false;
		}

		return inRange[x, z];
	}

	protected GameObject AddRangeFenceObject(string name, Vector3 pos)
	{
		var newObj = FUtil.ClonePrefab(name, pos);
		mRangeFenceObjects.Add(newObj);
		return newObj;
	}

	/// <summary>
	/// Draws a diamond of tiles within MaximumRange Manhattan steps of tile, clipped to the map.
	/// Each tile gets a floor marker plus edge pieces picked from which of its eight neighbours are
	/// in range. Nothing is cleared here; SelectUnit and the drag code turn the old fence off
	/// first.
	/// </summary>
	protected void TurnOnRangeFence(FVisUnit selectedUnit, FPoint2 tile)
	{
		if (FConfig.TestRangeFence == false)
		{
			return;
		}

		if (selectedUnit == null || FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.Map == null)
		{
			return;
		}

		int maxRange = selectedUnit.MaximumRange;
		if (maxRange < 1)
		{
			return;
		}

		var map = FApp.VisWorld.SimWorld.Map;
		var inRangeTiles = new bool[map.Size.x, map.Size.z];

		//calculate the subset of the map that needs to be scanned for in-range tiles
		int xMin = Math.Max(tile.x - maxRange, 0);
		int xMax = Math.Min(tile.x + maxRange, map.Size.x - 1);
		int zMin = Math.Max(tile.z - maxRange, 0);
		int zMax = Math.Min(tile.z + maxRange, map.Size.z - 1);
		//scan that sub area to find in-range tiles
		for (int z = zMin; z <= zMax; z++)
		{
			for (int x = xMin; x <= xMax; x++)
			{
				// Keeps the box's corners out of the diamond. From (2,5) with range 3, tile (4,6)
				// is 3 steps away and in range; (5,6) is 4 steps away and out.
				if (tile.ManhattanDistanceTo(x, z) <= maxRange)
				{
					inRangeTiles[x, z] = true;
				}
			}
		}

		//draw the range fence
		for (int z = zMin; z <= zMax; z++)
		{
			for (int x = xMin; x <= xMax; x++)
			{
				if (CheckInRange(inRangeTiles, x, z) == false)
				{
					continue;
				}

				// North is +z and east is +x; the diagonals are read for the inner corners below.
				bool north = CheckInRange(inRangeTiles, x, z + 1);
				bool south = CheckInRange(inRangeTiles, x, z - 1);
				bool east = CheckInRange(inRangeTiles, x + 1, z);
				bool west = CheckInRange(inRangeTiles, x - 1, z);
				bool northwest = CheckInRange(inRangeTiles, x - 1, z + 1);
				bool southwest = CheckInRange(inRangeTiles, x - 1, z - 1);
				bool northeast = CheckInRange(inRangeTiles, x + 1, z + 1);
				bool southeast = CheckInRange(inRangeTiles, x + 1, z - 1);


				var pos = FApp.VisWorld.GetTileCenterPoint(x, z);
				pos.y += 0.05f;

				var spotlightObj = FUtil.ClonePrefab("Prefabs/UI/RangeTile", pos);
				mRangeFenceObjects.Add(spotlightObj);

				// Order matters: three missing sides give a cap, two adjacent missing sides give a
				// curved outer corner, and one missing side gives a straight edge. A tile with all
				// four sides in range gets none of these.
				if (north == false && east == false && south == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_0", pos);
				}
				else if (south == false && west == false && east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_90", pos);
				}
				else if (north == false && west == false && south == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_180", pos);
				}
				else if (north == false && east == false && west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeCap_270", pos);
				}
				else if (south == false && east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_0", pos);
				}
				else if (south == false && west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_90", pos);
				}
				else if (north == false && west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_180", pos);
				}
				else if (north == false && east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeHalfCurve_270", pos);
				}
				else if (east == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_0", pos);
				}
				else if (south == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_90", pos);
				}
				else if (west == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_180", pos);
				}
				else if (north == false)
				{
					AddRangeFenceObject("Prefabs/UI/RangeStraight_270", pos);
				}

				// Inner corners are checked on their own. A concave corner exists where two
				// adjacent sides are in range but the diagonal between them is not, and one tile
				// can get several.
				if (east && south && !southeast)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_45", pos);
				}

				if (west && south && !southwest)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_135", pos);
				}

				if (west && north && !northwest)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_225", pos);
				}

				if (east && north && !northeast)
				{
					AddRangeFenceObject("Prefabs/UI/RangeInnerCorner_315", pos);
				}
			}
		}
	}

	protected void TurnOffRangeFence()
	{
		// Destroys every spawned fence object, then empties the list so the next fence starts
		// fresh.
		foreach (var fenceObj in mRangeFenceObjects)
		{
			UnityEngine.Object.Destroy(fenceObj);
		}
		mRangeFenceObjects.Clear();
	}

	// called both when we cancel a tap because it turned into a swipe or pinch
	public void HandleWorldCancel(FUICollider collider, FTouch touch)
	{
		// Only the tap bookkeeping is reset. Drag and summon state stay as they are.
		StopTap();
	}

	//called when release on world, regardless of if mouse pointer is still over the world
	public void HandleWorldRelease(FUICollider collider, FTouch touch)
	{
		// These run before any early return, so the tap state and the unit stats are always reset
		// on release.
		StopTap();
		TurnOffUnitStats();

		if (FApp.VisWorld == null)
			return;

		if (mLetterBoxMode)
		{
			return;
		}

		// We've ended the game so stop doing anything
		if (FApp.VisWorld.GameMaybeOver)
		{
			mMapDragOn = false;
			return;
		}

		if (mTapHandled == true)
		{
			return;
		}

		// The popup closes, and an error shown by this press's failed card play is withdrawn.
		TurnOffPopupCard();

		if (mErrorNotifyID >= 0)
		{
			CancelNotifyText(mErrorNotifyID);
			mErrorNotifyID = -1;
		}

		Vector3 ptHit;
		Vector3 screenRelativeToGround = touch.RawPosition; // this takes care of the wacky situation where the map is scaled and is bigger/smaller than the screen
		FApp.VisWorld.ConvertScreenPosToTerrainPos(screenRelativeToGround, out ptHit);
		var worldMouseTile = FApp.VisWorld.GetTileFromWorldPosition(ptHit);
		// Raycasts again at the release point; the tile and unit may differ from the press.
		RaycastUnits(screenRelativeToGround);
		FVisUnit tappedUnit = GetTappedVisUnit(worldMouseTile, true);

		// released middle mouse while scrolling the map
		if (Input.GetMouseButtonUp(FConst.MouseMiddleButton))
		{
			mMapDragOn = false;
		}
		// released drag button
		else if (InDragUnitMode)
		{
			// if we only have one tile in the drag use cases that implies we didn't actually drag.
			if (mDragUnitTiles.Count > 1)
			{
				// A held target is sent. A rejection shows the reason for the release tile and
				// leaves drag mode.
				bool moveSent = SendDragUnitCommand();
				if (!moveSent)
				{
					ShowPostDragError(worldMouseTile);
					CancelDragUnitMode();
				}
			}
			else
			{
				// No target was held. The error is worked out for the release tile, for example
				// "cannot move that far". The no-move sound plays only if the pointer travelled
				// the 40-pixel threshold.
				ShowPostDragError(worldMouseTile);
				if (mTapMovedEnoughToDrag)
				{
					FApp.SoundManager.PlaySoundSet("UI.DragRelease.NoMove");
				}
				CancelDragUnitMode();
			}
		}
		// released NOT in summon mode and on a non-unit
		else if (InSummonMode == false && tappedUnit == null)
		{
			// Releasing over empty ground in Normal mode drops the selection with a deselect
			// sound.
			if (FApp.VisWorld.SelectedUnits.Count > 0)
			{
				FApp.VisWorld.SelectedUnits[0].PlayDeselectSound();
				FApp.VisWorld.ClearAllSelection();
			}
		}
	}

	/// <summary>
	/// Turns the last entry of mDragUnitTiles into a move or unit-spell command. Returns true only
	/// when a command was sent, and in that case drag mode is already cancelled. Other false
	/// returns leave drag mode to the caller. Blitz games never send from here.
	/// </summary>
	protected bool SendDragUnitCommand()
	{
		if (FApp.VisWorld.SimWorld != null)
		{
			if (FApp.VisWorld.SimWorld.Blitz)
				return false;
		}

		if (mDragUnitTiles.Count <= 0)
		{
			return false;
		}

		if (mDragUnit == null)
		{
			return false;
		}

		if (mDragUnit.SimUnit == null)
		{
			return false;
		}

		// At the queue limit everything is cancelled here. The callers' follow-up
		// ShowPostDragError then finds no drag unit, shows nothing, and their CancelDragUnitMode
		// finds Normal mode and does nothing.
		if (IsAtCommandQueueLimit())
		{
			FApp.VisWorld.ClearAllSelection();
			TurnOffNotifyText();
			CancelDragUnitMode();
			return false; // make the drag notification go away so they know it was rejected (same thing happens if you release the mouse without dragging anywhere)
		}

		// Units whose action points are hidden cannot be commanded by dragging.
		if (mDragUnit.HideActionPoints)
		{
			return false;
		}

		// Only the final tile counts; index 0 is the unit's own position.
		FPotentialAction potentialAction = FApp.VisWorld.GetPotentialAction(mDragUnitTiles[mDragUnitTiles.Count - 1]);

		bool moveSent = false;
		// A stunned unit sends nothing, but the selection is still cleared below.
		if (potentialAction != null && mDragUnit.IsStunned == false)
		{
			if (potentialAction.IsMove)
			{
				if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
				{
					// Analytics are sent before the command, and only when a meta manager exists.
					AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventMove(
						FApp.MetaManager,
						FApp.VisWorld.SimWorld.GameGuid,
						FApp.VisWorld.ControlPlayerID,
						mDragUnit.ID,
						mDragUnit.ProtoUnitID,
						mDragUnit.SimUnit.Position.x,
						mDragUnit.SimUnit.Position.z,
						potentialAction.Tile.x,
						potentialAction.Tile.z
					);
				}

				FSimCommandMove command = new FSimCommandMove(mDragUnit.ID, potentialAction.Tile);
				FApp.VisWorld.SendSimCommand(command);
				mDragUnit.PlayMoveCommandSound();
				moveSent = true;
			}
			else if (potentialAction.IsPower)
			{
				// PowerName holds two comma-separated parts, passed in order to the spell command
				// and to GetSpell. Any other part count, for example no comma, sends nothing.
				string[] nameParts = potentialAction.PowerName.Split(',');
				if (nameParts.Length == 2)
				{
					FSimCommandUnitSpell command = new FSimCommandUnitSpell(mDragUnit.ID, nameParts[0], nameParts[1], potentialAction.TargetID, potentialAction.Tile);

					if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
					{
						int? targetId = null;
						int? protoUnitIdReference = null;

						int posX = 0;
						int posZ = 0;

						// The reported position is the target unit's when the target ID names a
						// unit, otherwise the command's target tile. The ID type is always
						// reported as Tile.
						var id_type = FSimID.IDTypes.Tile;
						var targetUnit = FApp.VisWorld.SimWorld.GetUnitByID(command.TargetUnitID);
						if (targetUnit != null)
						{
							targetId = targetUnit.ID;
							protoUnitIdReference = targetUnit.ProtoUnitID;
							posX = targetUnit.Position.x;
							posZ = targetUnit.Position.z;
						}
						else
						{
							posX = command.TargetPosition.x;
							posZ = command.TargetPosition.z;
						}

						AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventUnitSpell(
							FApp.MetaManager,
							FApp.VisWorld.SimWorld.GameGuid,
							FApp.VisWorld.ControlPlayerID,
							id_type,
							mDragUnit.ID,
							mDragUnit.ProtoUnitID,
							command.GearName,
							command.SpellName,
							targetId,
							protoUnitIdReference,
							mDragUnit.SimUnit.Position.x,
							mDragUnit.SimUnit.Position.z,
							posX,
							posZ
						);
					}

					var spell = mDragUnit.SimUnit.GetSpell(nameParts[0], nameParts[1]);
					mDragUnit.PlaySpellCommandSound(spell);
					FApp.VisWorld.SendSimCommand(command);
					moveSent = true;
				}
			}
		}

		// The selection and the notify text are cleared whether or not a command went out.
		FApp.VisWorld.ClearAllSelection();
		TurnOffNotifyText();
		if (moveSent)
		{
			TurnOffNotifyText();
			CancelDragUnitMode();
			return true;
		}
		else
		{
			return false;
		}
	}

	public FVisPlayerStatus SelfPlayerStatusPanel
	{
		get { return mLeftPlayerStatusPanel; }
	}

	public FVisPlayerStatus EnemyPlayerStatusPanel
	{
		get { return mRightPlayerStatusPanel; }
	}

	public FVisPlayerStatus GetStatusPanelForPlayer(FVisPlayer player)
	{
		// Matches by player ID on the left panel first, then the right. Returns null when neither
		// shows the player; player must not be null.
		if (mLeftPlayerStatusPanel.PlayerID == player.ID)
		{
			return mLeftPlayerStatusPanel;
		}
		else if (mRightPlayerStatusPanel.PlayerID == player.ID)
		{
			return mRightPlayerStatusPanel;
		}
		return null;
	}

	public void PlayerDataChanged(FVisPlayer player)
	{
		var panel = GetStatusPanelForPlayer(player);
		if (panel != null)
			panel.Layout(player);

		// The table is refreshed only when it shows this player and is on stage.
		if (mTable.PlayerID == player.ID && mTable.OnStage == true)
		{
			mTable.Update();
		}

		// Crystals are updated only for players with a crystal vanity set (ID above 0).
		if (player.SimPlayer.CrystalVanityID > 0)
		{
			player.UpdateCrystals();
		}
	}

	// -------------------------------------------------------------------
	// vis card displayer

	public void ShowVisCardDisplayer(TangoSim.FSimProtoCard card, Vector2 position, bool showPlayButton, bool showExtraOnLeft)
	{
		//Avoid displaying the same card.
		if (ClosedCardDisplayerProtoCard != null && ClosedCardDisplayerProtoCard == card)
		{
			//Set protoCard to null to allow us to show the next one
			ClosedCardDisplayerProtoCard = null;
			// A request for the card whose displayer has just closed is swallowed once. The field
			// is cleared here, and HandleUpdate clears it every frame, so later requests go
			// through.
			return;
		}
		// Only one displayer at a time, and none without a world or after game over.
		if (card == null || mPopupCardDisplayer != null || FApp.VisWorld == null || FApp.VisWorld.GameOver)
			return;

		// Opening the displayer unselects any selected hand card.
		if (mSelfPlayerHand != null && mSelfPlayerHand.SelectedCardID != -1)
			mSelfPlayerHand.UnselectCard();

		// HideVisCardDisplayer is passed as the displayer's close callback.
		mPopupCardDisplayer = new FNodeVisCardDisplayer("VisCardDisplayer", card, position, HideVisCardDisplayer, showPlayButton, showExtraOnLeft);
		mPopupCardDisplayer.SetParent(mUIContainer);
	}

	public void HideVisCardDisplayer()
	{
		if (mPopupCardDisplayer == null)
			return;
		// Remembers the closed card so ShowVisCardDisplayer ignores one immediate request for it.
		ClosedCardDisplayerProtoCard = mPopupCardDisplayer.SimProtoCard;
		FNode.Cleanup(mPopupCardDisplayer);
		mPopupCardDisplayer = null;
	}

	protected void TurnOnPopupCard(FVisUnit visUnit)
	{
		if (visUnit == null || mPopupCard != null)
			return;

		// The popup uses the proto card named "Summon" plus the unit's proto name; a unit with
		// proto name X shows card SummonX. Without such a card nothing opens.
		TangoSim.FSimProtoCard card = TangoSim.FSimProtoCardManager.GetProtoCard("Summon" + visUnit.ProtoUnit.Name);
		if (card == null)
			return;

		if (mSelfPlayerHand.Use3DHand == false)
		{
			mPopupCard = FVisCard.PopupAtPosition(mUIContainer, card, visUnit, mPopupCardPosition, 0, false /*this card can't be played*/, FPageVisWorld.cDefaultNotifyTextMinTimeout, true, true, true); //ignore playability, we're just displaying unit details.
		}
		else
		{
			mPopupCard = FVisCard.PopupAtPosition(mUIContainer, card, visUnit, mPopupCardPosition, 0, false /*this card can't be played*/, FPageVisWorld.cDefaultNotifyTextMinTimeout, true, true, true); //ignore playability, we're just displaying unit details.
		}
		mUIContainer.MarkDirtyRecursive();
		// While the popup is up, the hand is moved to the world camera; TurnOffPopupCard moves it
		// back.
		HandToWorldCamera();
	}

	protected void TurnOffPopupCard()
	{
		// The timer and the active flag are cleared even when no popup exists, which disarms a
		// pending delayed popup.
		mPopupCardTimer = 0;
		mPopupCardActive = false;
		if (mPopupCard != null)
		{
			if (mPopupCard.OnStage)
				mPopupCard.Unparent();
			mPopupCard.Dispose();
			mPopupCard = null;
		}
		HandToFontCamera();
	}

	// -----------------------------------------

	public void RaycastUnits(Vector3 screenPosition)
	{
		// Keeps its own copy of this call's hits for GetTappedVisUnit. RaycastUnitsSingle queries
		// the same raycaster without touching this copy.
		mRaycaster.GetHits(screenPosition);

		mRaycastVisUnitResults.Clear();
		mRaycastVisUnitResults.AddRange(mRaycaster.VisUnitResults);
	}

	// returns the first unit that can be selected, or null if none of the units should be considered selectable
	public FVisUnit RaycastUnitsSingle(Vector3 screenPosition)
	{
		// Returns the first hit whose CanSelect is true, or null. The cached tap results are left
		// as they were.
		mRaycaster.GetHits(screenPosition);

		// find us a result that is a unit and is selectable, if we got any
		for (int i = 0; i < mRaycaster.VisUnitResults.Count; ++i)
		{
			if (mRaycaster.VisUnitResults[i].CanSelect())
			{
				return mRaycaster.VisUnitResults[i];
			}
		}

		// if we're here, we didn't find a single object we wanted ...
		return null;
	}

	public void DrawDebugPlane(Plane plane)
	{
		// Only one debug plane exists at a time.
		if (DebugPlane != null)
		{
			GameObject.Destroy(DebugPlane);
		}

		DebugPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
		DebugPlane.name = "DebugPlane";

		// A Unity Plane satisfies dot(normal, p) + distance = 0, so -normal * distance is its
		// point closest to the origin.
		DebugPlane.transform.position = -plane.normal * plane.distance;

		// The primitive plane faces +y, so rotating +y onto the normal lines it up with the plane.
		DebugPlane.transform.rotation = Quaternion.FromToRotation(Vector3.up, plane.normal);

		DebugPlane.transform.scaleTo(.1f, 100, false);
	}

    //--------------------------------------------------------------------------
    #region HandleInput
    public override bool HandleInput()
    {
        // While the touch interface's flying camera is on, this page takes no keyboard or mouse
        // input.
        if (FApp.VisWorld != null && FApp.VisWorld.TouchInterface != null && FApp.VisWorld.TouchInterface.FlyingEnabled) {
            return false;
        }

        // In letterbox mode, Escape only toggles the pause menu; everything else passes through.
        if (mLetterBoxMode) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                ToggleMenuButton();
                return true;
            }
            return false;
        }

        // Escape closes the first match in this order: card-history panel, history log, summon
        // mode, the selection (when ESCDeselects is set), and otherwise opens or closes the pause
        // menu. The key is always consumed.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (mVisCardHistory != null && mVisCardHistory.OnStage) {
                SetCardHistoryOn(false);
            } else {
                if (mHistory != null && mHistory.OnStage) {
                    mHistory.TurnOff();
                } else {
                    if (InSummonMode) {
                        CancelSummonMode(0.0f, true);
                    } else if (FApp.PlayerData.ESCDeselects && FApp.VisWorld != null && FApp.VisWorld.SelectedUnits.Count > 0) {
                        FApp.VisWorld.ClearAllSelection();
                    } else {
                        ToggleMenuButton();
                    }
                }
            }
            return true;
        }

        // With Alt held, input is left to other handlers.
        if (FApp.HUD.IsAltDown) {
            return false;
        }

        // Mouse position relative to the screen centre in pixels. On 1920x1080, pixel (1900, 540)
        // becomes (940, 0).
        Vector3 vMousePos = FUtil.mousePosition;
        Vector3 vMouseSPos = vMousePos;
        vMouseSPos.x -= Futile.Screen.PixelWidth / 2.0f;
        vMouseSPos.y -= Futile.Screen.PixelHeight / 2.0f;

        if (FApp.VisWorld != null) {
            if (!FApp.VisWorld.GameMaybeOver) {
                // The centre-camera key is ignored while chat is being typed.
                if (mHistory == null || !mHistory.OnStage || !mHistory.IsChatOn) {
                    if (Input.GetKeyDown(FApp.Keymapper.GetKey("CenterCamera")) && InNormalMode) {
                        FApp.VisWorld.SetCameraToStartPosition(false);
                    }
                }
                // PageDown scrolls an open log. PageUp scrolls it, or opens it when closed. Return
                // opens the log for chat unless it is closing.
                if (!FApp.VisWorld.GameOver) {
                    if (Input.GetKeyDown(KeyCode.PageDown)) {
                        if (mHistory != null && mHistory.OnStage) {
                            mHistory.PageDown();
                        }
                    } else if (Input.GetKeyDown(KeyCode.PageUp)) {
                        if (mHistory != null) {
                            if (mHistory.OnStage) {
                                mHistory.PageUp();
                            } else {
                                mHistory.TurnOn(false, true);
                            }
                        }
                    } else if (Input.GetKeyDown(KeyCode.Return) && mHistory != null && !mHistory.IsTurningOff) {
                        mHistory.TurnOn(true, true);
                    }
                    if (mHistory != null && mHistory.IsTurningOff) {
                        mHistory.TurnOff();
                    }
                }
            }

            // Handle key scrolling here.

            float warningZoomSpeed = 0.05f;
            Vector3 mousePos = FUtil.mousePosition;
            bool mouseInVisWorld = (mousePos.x >= 0.0f && mousePos.y >= 0.0f && mousePos.x <= Screen.width && mousePos.y <= Screen.height);
            if (mouseInVisWorld && Input.GetAxis("Mouse ScrollWheel") > 0) {
                FApp.VisWorld.Zoom(warningZoomSpeed);
            }
            else if (mouseInVisWorld && Input.GetAxis("Mouse ScrollWheel") < 0) {
                FApp.VisWorld.Zoom(-warningZoomSpeed);
            }

            // Up/down share y and left/right share x. An axis with no key pressed drops to 0, so
            // the next press starts again at MinSpeed. Key scrolling is off during recorded-game
            // playback.
            bool keyScrolling = false;
            float deltaTime = Time.deltaTime;
            FScrollParams scrollParams = GetKeyScrollParams();

            if (Input.GetKey(FApp.Keymapper.GetKey("ScrollUp")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollUp(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else if (Input.GetKey(FApp.Keymapper.GetKey("ScrollDown")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollDown(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else {
                mKeyScrollSpeed.y = 0.0f;
            }

            if (Input.GetKey(FApp.Keymapper.GetKey("ScrollLeft")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollLeft(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else if (Input.GetKey(FApp.Keymapper.GetKey("ScrollRight")) && !FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
                CalculateScrollRight(ref mKeyScrollSpeed, deltaTime, scrollParams);
                keyScrolling = true;
            } else {
                mKeyScrollSpeed.x = 0.0f;
            }
            // Speeds are per second and scaled by the frame time. Key scrolling zeroes the
            // edge-scroll speed, so edge scrolling restarts from minimum afterwards.
            if (keyScrolling) {
                if (FApp.VisWorld.TouchInterface == null || !FApp.VisWorld.TouchInterface.FlyingEnabled) {
                    if (Mathf.Abs(mKeyScrollSpeed.x) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.right * mKeyScrollSpeed.x * deltaTime);
                    }
                    if (Mathf.Abs(mKeyScrollSpeed.y) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.forward * mKeyScrollSpeed.y * deltaTime);
                    }
                }
                mMouseScrollSpeed = Vector3.zero;
            } else {
                mKeyScrollSpeed = Vector3.zero;
            }
            // Mouse scrolling
            bool pushScroll = FApp.PlayerData.PushScroll;
            bool pushScrollDuringDragSelect = FApp.PlayerData.PushScrollDuringDragSelect;
            if (pushScrollDuringDragSelect) {
                pushScroll = true;
            }

            bool mouseScrolling = false;
            // Edge scrolling never runs during key scrolling or a map drag, and it runs when either
            // edge-scroll setting is on.
            if (!keyScrolling && !mMapDragOn && pushScroll) {
                FScrollParams mouseScrollParams = GetMouseScrollParams();

                // Top band: within PushScrollAreaSize pixels of the top. With height 1080 and a
                // 20-pixel band this means vMouseSPos.y of 520 or more.
                if (vMouseSPos.y >= (Futile.Screen.PixelHeight / 2.0f) - FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollUp(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                        // Skewed scrolling adds a sideways push scaled by abs(x / width / 2). At x
                        // = 480 on a 1920-wide screen this is 0.125, so the side speed ramps with
                        // an eighth of the frame time.
                        float skew = Mathf.Abs(vMouseSPos.x / Futile.Screen.PixelWidth / 2);
                        if (vMouseSPos.x < 0.0f)
                        {
                            CalculateScrollLeft(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollRight(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                } else if (vMouseSPos.y <= -Futile.Screen.PixelHeight / 2.0f + FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollDown(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                    	float skew = Mathf.Abs(vMouseSPos.x / Futile.Screen.PixelWidth / 2);
                        if (vMouseSPos.x < 0.0f) {
                            CalculateScrollLeft(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollRight(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                }
                // Side edges are checked separately from top and bottom, so a corner scrolls on
                // both axes.
                if (vMouseSPos.x < -Futile.Screen.PixelWidth / 2.0f + FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollLeft(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                    	float skew = Mathf.Abs(vMouseSPos.y / Futile.Screen.PixelHeight / 2);
                        if (vMouseSPos.y < 0.0f) {
                            CalculateScrollDown(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollUp(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                } else if (vMouseSPos.x > Futile.Screen.PixelWidth / 2.0f - FApp.PlayerData.PushScrollAreaSize) {
                    CalculateScrollRight(ref mMouseScrollSpeed, deltaTime, mouseScrollParams);
                    if (FApp.PlayerData.SkewedScroll) {
                    	float skew = Mathf.Abs(vMouseSPos.y / Futile.Screen.PixelHeight / 2);
                        if (vMouseSPos.y < 0.0f) {
                            CalculateScrollDown(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        } else {
                            CalculateScrollUp(ref mMouseScrollSpeed, deltaTime * skew, mouseScrollParams);
                        }
                    }
                    mouseScrolling = true;
                }
            }

            if (mouseScrolling) {
                if (FApp.VisWorld.TouchInterface == null || !FApp.VisWorld.TouchInterface.FlyingEnabled) {
                    if (Mathf.Abs(mMouseScrollSpeed.x) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.right * mMouseScrollSpeed.x * deltaTime);
                    }
                    if (Mathf.Abs(mMouseScrollSpeed.y) > FMath.Epsilon) {
                        FApp.VisWorld.ScrollCamera(Vector3.forward * mMouseScrollSpeed.y * deltaTime);
                    }
                }
            } else {
                // Only when no edge is touched is the whole velocity zeroed; the next edge contact
                // starts at MinSpeed.
                mMouseScrollSpeed = Vector3.zero;
            }
        }

        return false;
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Scroll
    protected FScrollParams GetMouseScrollParams()
    {
        // Player settings from 0 to 1 map onto fixed ranges: start speed 5–15, top speed 10–90,
        // acceleration 20–300. A setting of 0.5 gives 10, 50 and 160. Mathf.Lerp clamps the
        // setting to 0–1.
        float speed = Mathf.Lerp(5.0f, 15.0f, FApp.PlayerData.MouseScrollSpeed);
        float speedMax = Mathf.Lerp(10.0f, 90.0f, FApp.PlayerData.MouseScrollSpeed);
        float accel = Mathf.Lerp(20.0f, 300.0f, FApp.PlayerData.MouseScrollAcceleration);
        return new FScrollParams(speed, speedMax, accel);
    }

    protected FScrollParams GetKeyScrollParams()
    {
        // Same ranges as the mouse, fed by the keyboard scroll settings.
        float speed = Mathf.Lerp(5.0f, 15.0f, FApp.PlayerData.KeyScrollSpeed);
        float speedMax = Mathf.Lerp(10.0f, 90.0f, FApp.PlayerData.KeyScrollSpeed);
        float accel = Mathf.Lerp(20.0f, 300.0f, FApp.PlayerData.KeyScrollAcceleration);
        return new FScrollParams(speed, speedMax, accel);
    }

    protected bool SelectUnitByIndex(int index)
    {
        // Always reports false; no unit is selected by index here.
        return false;
    }

    protected void CalculateScrollUp(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        // Already moving up: accelerate, capped at MaxSpeed. Stopped or moving down: jump straight
        // to MinSpeed, so a reversal starts slow. With v.y 10, acceleration 160 and deltaTime
        // 0.02, v.y becomes 13.2.
        if (v.y > 0.0f) {
            v.y = Mathf.Min(v.y + scrollParams.Acceleration * deltaTime, scrollParams.MaxSpeed);
        } else {
            v.y = scrollParams.MinSpeed;
        }
    }

    protected void CalculateScrollDown(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        // Mirror of CalculateScrollUp with negative speeds, floored at -MaxSpeed.
        if (v.y < 0.0f) {
            v.y = Mathf.Max(v.y - scrollParams.Acceleration * deltaTime, -scrollParams.MaxSpeed);
        } else {
            v.y = -scrollParams.MinSpeed;
        }
    }

    protected void CalculateScrollRight(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        // Same ramp as CalculateScrollUp on the x axis.
        if (v.x > 0.0f) {
            v.x = Mathf.Min(v.x + scrollParams.Acceleration * deltaTime, scrollParams.MaxSpeed);
        } else {
            v.x = scrollParams.MinSpeed;
        }
    }

    protected void CalculateScrollLeft(ref Vector3 v, float deltaTime, FScrollParams scrollParams)
    {
        // Same ramp as CalculateScrollDown on the x axis.
        if (v.x < 0.0f) {
            v.x = Mathf.Max(v.x - scrollParams.Acceleration * deltaTime, -scrollParams.MaxSpeed);
        } else {
            v.x = -scrollParams.MinSpeed;
        }
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Turn On/Off
    public void TurnOff()
    {
        // Does nothing when the page is not on stage. Unlike HideHudElements, it keeps no
        // snapshot, and TurnOn shows every element again.
        if (!OnStage) {
            return;
        }

        // mHideUI is set first, before the summon effects and hit-point bars are removed.
        mHideUI = true;
        TurnOffSummonFX();

        if (FApp.VisWorld != null) {
            FApp.VisWorld.TurnOffHitpointBars();
        }

        Visible = false;

        if (mTable != null) {
            mTable.Show(false);
        }
        if (mMenuNode != null) {
            mMenuNode.Visible = false;
        }
        if (mCardHistoryButton != null) {
            mCardHistoryButton.Visible = false;
        }
        if (mSelfPlayerHand != null) {
            mSelfPlayerHand.Show(false);
        }
        if (mLeftPlayerStatusPanel != null) {
            mLeftPlayerStatusPanel.Show(false);
        }
        if (mEnemyPlayerHand != null) {
            mEnemyPlayerHand.Show(false);
        }
        if (mRightPlayerStatusPanel != null) {
            mRightPlayerStatusPanel.Show(false);
        }
        if (mVisCardHistory != null) {
            mVisCardHistory.Visible = false;
        }
    }

    public void TurnOn()
    {
        // Reverse of TurnOff. mHideUI is cleared only after every element is visible again.
        if (!OnStage) {
            return;
        }

        Visible = true;

        if (mTable != null) {
            mTable.Show(true);
        }
        if (mMenuNode != null) {
            mMenuNode.Visible = true;
        }
        if (mCardHistoryButton != null) {
            mCardHistoryButton.Visible = true;
        }
        if (mSelfPlayerHand != null) {
            mSelfPlayerHand.Show(true);
        }
        if (mLeftPlayerStatusPanel != null) {
            mLeftPlayerStatusPanel.Show(true);
        }
        if (mEnemyPlayerHand != null) {
            mEnemyPlayerHand.Show(true);
        }
        if (mRightPlayerStatusPanel != null) {
            mRightPlayerStatusPanel.Show(true);
        }
        if (mVisCardHistory != null) {
            mVisCardHistory.Visible = true;
        }

        mHideUI = false;
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Turn Timers
    public static Fix64 GetTurnTimeRemaining()
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) {
            return Fix64.Zero;
        }

        // Negative remaining time is reported as zero.
        return Fix64.Max(FApp.VisWorld.SimWorld.TurnTimeRemaining, Fix64.Zero);
    }
    #endregion

    //--------------------------------------------------------------------------
    #region HandleUpdate
    protected override void HandleUpdate()
    {
        // Per-frame order: hover unit, notifications, dialog bubbles, table, turn button and
        // timer, hints, blitz objective, end-game dots, summon drag, delayed popup, victory
        // points, hands, then preloading.
        base.HandleUpdate();

        HandleHoverUnitUpdate();

        float deltaTime = Time.deltaTime;
        UpdateNotifications(deltaTime);

        // Clearing this every frame limits the displayer's one-request block to the current
        // update.
        ClosedCardDisplayerProtoCard = null;

        Futile.IsInAGame = true;

        FVisWorld visWorld = FApp.VisWorld;
        // Only the control player's turn time grows, by the real frame time converted to Fix64.
        if (visWorld != null && visWorld.ControlPlayerID == visWorld.TurnPlayerID) {
            FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(visWorld.ControlPlayerID);
            if (visPlayer != null) {
                visPlayer.AddTurnTime((Fix64)Time.deltaTime);
            }
        }

        UpdateDialogBubble(deltaTime);

        mTable.Update();

        // Turn button and timer are detached until the game has started, the button is allowed, a
        // sim world exists and the pregame is over.
        if (GameStarted == false || ShowEndTurnButton == false || FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.IsPregame) {
            if (mTurnButton.OnStage) {
                mTurnButton.Unparent();
            }
            if (mTurnTimer.OnStage) {
                mTurnTimer.Unparent();
            }
        } else {
            if (!mTurnButton.OnStage) {
                mTurnButton.SetParent(mUIContainer);
                // On the first attach with a flipped table for a left-going player, the table is
                // docked against the turn button.
                if (!GetControlPlayerGoingRight() && FApp.PlayerData.FlipTable) {
                    mTable.DockOutside(
                        mTurnButton, 
                        OuterDock.RightAlignTop,
                        mTable.Size,
                        21.0f,
                        2.0f
                    );
                }
            }
            mTurnButton.Update();

            // We don't add turn timer to the scene if its in start of game tutorial, there is no turn time for the player during the tutorial messages
            if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.TurnTimerEnabled) {
                if (!mTurnTimer.OnStage) {
                    mTurnTimer.SetParent(mUIContainer);
                }
                mTurnTimer.Update();
            } else {
                if (mTurnTimer.OnStage) {
                    mTurnTimer.Unparent();
                }
            }
        }

        UpdateHints();

        // Make sure the blitz objective text is up to date.
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.Blitz) {
            // Player IDs 1 and 2 are read directly; the text needs both players.
            FVisPlayer visPlayer1 = FApp.VisWorld.GetVisPlayer(1);
            FVisPlayer visPlayer2 = FApp.VisWorld.GetVisPlayer(2);
            if (visPlayer1 != null && visPlayer1.SimPlayer != null && visPlayer2 != null && visPlayer2.SimPlayer != null) {
                string objectiveText = FLoc.Format(
                    "Blitz.VictoryCondition",
                    FApp.VisWorld.SimWorld.BlitzPoints,
                    visPlayer1.VisibleNameWithGuildTag,
                    visPlayer1.SimPlayer.VictoryPoints,
                    visPlayer2.VisibleNameWithGuildTag,
                    visPlayer2.SimPlayer.VictoryPoints
                );
                UpdateObjective(objectiveText, string.Empty);
            }
        }

        // Every 0.5 seconds the dot count steps 0, 1, 2, 3, 0 and the label is rebuilt with that
        // many dots. This stops once the exit button has been shown.
        if (mEndGameWaitLabel.HasParent && mEndGameWaitTimedOut == false && Time.time - mLastDotUpdate >= 0.5f) {
            ++mNumDots;
            if (mNumDots > 3) {
                mNumDots = 0;
            }
            string endGameText = FLoc.GetString("GameServer.GameEndMessage");
            for (int dotIndex = 0; dotIndex < mNumDots; ++dotIndex) {
                endGameText += ".";
            }
            mEndGameWaitLabel.Text = endGameText;
            mLastDotUpdate = Time.time;
        }

        // While a hand card is being dragged in Summon mode, CheckForPlayAtMouse runs every frame;
        // a left-button release this frame plays or cancels the card. The 2D and 3D hands are
        // checked separately.
        if (InSummonMode && mSelfPlayerHand != null) {
            bool mouseUp = Input.GetMouseButtonUp(FConst.MouseLeftButton);
            if (mSelfPlayerHand.Use3DHand == false) {
                FVisCard selectCard = mSelfPlayerHand.GetCardNode(mSummonCardID);
                if (selectCard != null && selectCard.Dragging) {
                    CheckForPlayAtMouse(mouseUp, true);
                }
            } else {
                FVisCard3D visCard3D = mSelfPlayerHand.GetCardNode3D(mSummonCardID);
                if (visCard3D != null && visCard3D.Dragging) {
                    CheckForPlayAtMouse(mouseUp, true);
                }
            }
        }

        // Do the delayed popup of a unit card info
        if (mPopupCardActive && FApp.VisWorld != null && FApp.VisWorld.SelectedUnits.Count > 0) {
            mPopupCardTimer += Time.deltaTime;
            FVisUnit selectUnit = FApp.VisWorld.SelectedUnits[0];
            if (selectUnit != null) {
                // After 0.7 seconds of holding a selection, the popup opens once; the null check
                // prevents reopening every frame.
                if (mPopupCardTimer > 0.7f && mPopupCard == null) {
                    TurnOnPopupCard(selectUnit);
                }
            }
        }

        // Update victory points display
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && mVictoryPointNode != null && mVictoryPointNode.OnStage) {
            // Compute the total victory points on the player's team
            int totalVictoryPointsForTeam = 0;
            // Sums victory points over every player IsAlly reports for the control player.
            for (int playerIndex = 0; playerIndex < FApp.VisWorld.NumberPlayers; ++playerIndex) {
                FSimPlayer player = FApp.VisWorld.GetPlayer(playerIndex);
                if (player != null && player.IsAlly(FApp.VisWorld.ControlPlayerID)) {
                    totalVictoryPointsForTeam += player.VictoryPoints;
                }
            }

            // Update the display labels
            if (FApp.VisWorld.SimWorld.RoundLimit <= 0 && FApp.VisWorld.SimWorld.VictoryPoints) {
                mVictoryPointTextLine1.Text = FLoc.GetString("VictoryPoints.Line1");
                mVictoryPointTextLine2.Text = FLoc.Format("VictoryPoints.Line2", totalVictoryPointsForTeam);
            } else if (FApp.VisWorld.SimWorld.RoundLimit > 0 && FApp.VisWorld.SimWorld.VictoryPoints) {
                mVictoryPointTextLine1.Text = FLoc.Format("VictoryPoints.Points", totalVictoryPointsForTeam);
                mVictoryPointTextLine2.Text = FLoc.Format("Rounds.Remaining", FApp.VisWorld.SimWorld.RoundLimit - FApp.VisWorld.SimWorld.RoundCount);
            }
        }

        mSelfPlayerHand.UpdateLoop();
        if (mEnemyPlayerHand != null && mEnemyPlayerHand.OnStage) {
            mEnemyPlayerHand.UpdateLoop();
        }

        FAssetPreloader.UpdateQueue();

        UpdatePreload();
    }
    #endregion

    /// <summary>
    /// Queues at most one card or unit for preloading per step, and stops once the game is over or
    /// the sim is done.
    /// </summary>
    private void UpdatePreload()
    {
        if (!FConfigCore.AssetJITPreload) {
            return;
        }

        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) {
            return;
        }

        if (FApp.VisWorld.GameOver) {
            return;
        }

        if (FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsDone) {
            return;
        }

        // Counts frames. Starting from 30, the first step runs on the 30th call.
        NextPreload--;
        if (NextPreload > 0) {
            return;
        }

        //we search something ocasionally.   Not all big deal if we miss one once in a while.
        //it will get it later
        NextPreload = 30;

        //try each kind one at a time
        if (TryCheckPreloadCards()) {
            return;
        }

        if (TryCheckPreloadBoardUnits()) {
            NextPreload = 60;
            return;
        }
    }

    private bool TryCheckPreloadCards()
    {
        // With card preloading off this returns false, so UpdatePreload goes on to units.
        if (!FConfigCore.JITCards) {
            return false;
        }

        if (FApp.VisWorld == null) {
            return true;
        }

        bool done = false;

        // On our turn our own hand is preloaded. Otherwise the enemy hand is preloaded, but only
        // with JITImproved.
        if (FApp.VisWorld.IsControlPlayersTurn()) {
            done = TryPreloadVisHand(mSelfPlayerHand);
        } else {
            if (FConfigCore.JITImproved) {
                done = TryPreloadVisHand(mEnemyPlayerHand);
            }
        }

        return done;
    }

    private bool TryPreloadVisHand(FVisHand visHand)
    {
        // Missing hand data counts as done so the step ends. Otherwise it queues the first card
        // whose proto card is not yet preloaded and stops, so duplicate cards in a hand preload
        // once.
        if (visHand == null || visHand.SimPlayer == null || visHand.SimPlayer.Piles == null || visHand.SimPlayer.Piles.Hand == null) {
            return true;
        }

        for (int ii = 0; ii < visHand.SimPlayer.Piles.Hand.Count; ++ii) {
            FSimCard simCard = visHand.SimPlayer.Piles.Hand[ii];
            if (simCard != null && simCard.ProtoCard != null && !mPreloadedCards.ContainsKey(simCard.ProtoCard)) {
                PreloadCard(simCard.ProtoCard);
                mPreloadedCards[simCard.ProtoCard] = true;
                return true;
            }
        }

        // False only when every card in the hand is already preloaded.
        return false;

    }

    private bool TryCheckPreloadBoardUnits()
    {
        bool done = false;

        if (FConfigCore.JITUnits) {
            if(FApp.VisWorld == null || FApp.VisWorld.SimWorld == null) {
                return true;
            }

            //our player always
            if(mSelfPlayerHand != null && mSelfPlayerHand.SimPlayer != null) {
                // Our own units always come first. The enemy's units are tried only with
                // JITImproved and when ours had nothing new.
                FSimPlayer player = FApp.VisWorld.SimWorld.GetPlayer(mSelfPlayerHand.SimPlayer.SimID);
                done = TryPreloadUnitsForPlayer(player);
            }

            if(FConfigCore.JITImproved && !done) {
                //possibly other players
                if(mEnemyPlayerHand != null && mEnemyPlayerHand.SimPlayer != null) {
                    FSimPlayer player = FApp.VisWorld.SimWorld.GetPlayer(mEnemyPlayerHand.SimPlayer.SimID);
                    done = TryPreloadUnitsForPlayer(player);
                }
            }
        }

        return done;
    }

    private bool TryPreloadUnitsForPlayer(FSimPlayer player)
    {
        if (player != null) {
            List<FSimUnit> allUnits = player.GetAllSearchableUnits();

            // Queues the first proto unit not yet seen and returns. One unit per call keeps each
            // frame's cost small.
            for (int ii = 0; ii < allUnits.Count; ++ii) {
                FSimUnit unit = allUnits[ii];
                FSimProtoUnit protoUnit = null;
                if (unit != null) {
                    protoUnit = unit.ProtoUnit;
                }

                if (!mPreloadedUnits.ContainsKey(protoUnit)) {
                    mPreloadedUnits[protoUnit] = true;
                    PreloadProtoUnit(protoUnit);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Gets all of the assets a unit on board could ask for and queues them to preload
    /// </summary>
    private void PreloadProtoUnit(FSimProtoUnit protoUnit)
    {
        if(protoUnit == null) {
            return;
        }
        Debug.Log("Preloading Unit on board: " + protoUnit.Name);

        FContentWalkResults results = new FContentWalkResults();
        // Unlike cards, units are walked without descending into GO trees and without the
        // cast-card pass.
        results.WalkIntoGOTrees = false;
        results.CastCardPreloadPass = false;

        FPreloadHelpers.WalkUnit(protoUnit, results);

        //preload the walked out results
        for (int ii = 0; ii < results.mWalkedObjects.Count; ++ii) {
            // Asset references and prefabs are always queued; sounds only with JITSounds. The
            // async flag comes from FConfigCore.AbAsync.
            FContentWalkObject walkedObject = results.mWalkedObjects[ii];
            //Preload any AssetReference that are required.
            if (walkedObject.mType == FContentWalkObject.eType.AssetRef ||
                (walkedObject.mType == FContentWalkObject.eType.SoundRef && FConfigCore.JITSounds) ||
                (walkedObject.mType == FContentWalkObject.eType.Prefab)) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }
        }
    }

    private void PreloadCard(FSimProtoCard protocard)
    {
        if (protocard == null) {
            return;
        }

        FContentWalkResults results = new FContentWalkResults();
        // Cards walk into GO trees and run the cast-card pass; the same three kinds are queued as
        // for units.
        results.WalkIntoGOTrees = true;
        results.CastCardPreloadPass = true;

        FPreloadHelpers.WalkSimCard(protocard, results);

        //preload the walked out results
        for (int ii = 0; ii < results.mWalkedObjects.Count; ++ii) {
            FContentWalkObject walkedObject = results.mWalkedObjects[ii];
            //Preload any AssetReference that are required.
            if (walkedObject.mType == FContentWalkObject.eType.AssetRef) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }
            if (walkedObject.mType == FContentWalkObject.eType.SoundRef && FConfigCore.JITSounds) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }
            if (walkedObject.mType == FContentWalkObject.eType.Prefab) {
                FAssetPreloader.QueuePreloadAsset(walkedObject.mReference, FConfigCore.AbAsync);
            }

        }
    }

    public void ProcessDragNodeForHoverUnit() {

    }

    protected void HandleHoverUnitUpdate()
    {
        FVisUnit tapUnit = null;
        // mHoverUnit is null when hover is disabled, no mouse is present, or the cursor is off the
        // terrain. RaycastUnits here overwrites the cached hits, and taps raycast again for that
        // reason.
        if (!FStage.HackMouseHoverDisable) {
            if (Input.mousePresent && FApp.VisWorld != null) {
                Vector3 location = Vector3.zero;
                if (FApp.VisWorld.ConvertScreenPosToTerrainPos(FUtil.mousePosition, out location) == true) {
                    FPoint2 tappedPos = FApp.VisWorld.SimWorld.Map.GetPositionFromFixVector3(FFixedPointHelpers.ToFixVector3(location));
                    RaycastUnits(FUtil.mousePosition);
                    // Called without onlySelectable, so units that cannot be selected are also
                    // reported as hovered.
                    tapUnit = GetTappedVisUnit(tappedPos);
                }
            }
        }
        mHoverUnit = tapUnit;
    }

    //--------------------------------------------------------------------------
    #region Player Info Panel
    public void ShowPlayerInfoPanel(int PlayerID)
    {
        // Toggles: an open panel is closed whatever PlayerID is passed; otherwise a panel for that
        // player is built and shown.
        if (mPanelPlayerInfo != null) {
            mPanelPlayerInfo.Unparent();
            mPanelPlayerInfo = null;
        } else {
            FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(PlayerID);
            mPanelPlayerInfo = new FPanelPlayerInfo("PlayerInfoDialog");
            mPanelPlayerInfo.SetParent(mUIContainer);
            mPanelPlayerInfo.SetSocialData(visPlayer.Avatar, visPlayer.VisibleName, visPlayer.GuildName);
            mPanelPlayerInfo.Layout();
        }
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Start/Intro
    //Call from the outside
    public void InitializePanelsAndHands()
    {
        // The letterbox is removed at once (zero fade) before anything else. StartGame calls this
        // method too, so it also runs at game start.
        DisableLetterBox(Fix64.Zero);

        if(FApp.VisWorld == null) {
            return;
        }

        mMode = Modes.Normal;

        // Panels are laid out for the current players before being initialised.
        CreatePlayerStatusPanels();
        if (mLeftPlayerStatusPanel != null && mLeftPlayerStatusPanel.OnStage) {
            mLeftPlayerStatusPanel.Init();
        }
        if (mRightPlayerStatusPanel != null && mRightPlayerStatusPanel.OnStage) {
            mRightPlayerStatusPanel.Init();
        }

        // Any leftover turn banner is removed; StartTurn shows it again.
        mPlayerTurn.Unparent();
        mPlayerTurnShown = false;

        if (mSelfPlayerHand != null && mSelfPlayerHand.OnStage) {
            // The own hand starts with the control player and the enemy hand with that player's
            // first enemy.
            mSelfPlayerHand.StartGame(FApp.VisWorld.ControlPlayerID);
        }
        if (mEnemyPlayerHand != null && mEnemyPlayerHand.OnStage) {
            mEnemyPlayerHand.StartGame(FApp.VisWorld.SimWorld.GetEnemyPlayerID(FApp.VisWorld.ControlPlayer));
        }

        if (mObjectivePanel != null) {
            mObjectivePanel.StartGame();
        }

        mTurnButton.StartGame();

        TurnOffNotifyText();

        // Pull the UI faction from the control player's civilization.
        FVisPlayer controlPlayer = FApp.VisWorld.ControlVisPlayer;
        if (controlPlayer != null) {
            // "D3" pads to three digits, so faction 7 gives "Faction007".
            mMenuNodeBackground.SetSprite("MenuNodeBackground.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");
            mMenuNodeFrame.SetSprite("MenuNodeFrame.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");

            mTurnButton.SetFaction(controlPlayer.UIFactionID);
            mTurnTimer.SetFaction(controlPlayer.UIFactionID);

            mPauseButton.SetBackground("ButtonMenu.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");
            mCardHistoryButton.SetBackground("ButtonCardHistory.Faction" + controlPlayer.UIFactionID.ToString("D3") + ".png");
        }

        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && mVictoryPointNode != null) {
            // The victory point box is kept for wave maps and victory-point maps only.
            if (FApp.VisWorld.SimWorld.WaveCount > 0 || FApp.VisWorld.SimWorld.VictoryPoints) {
                mVictoryPointNode.SetParent(mUIContainer);
            } else {
                mVictoryPointNode.Unparent();
            }
        }

        if (!mMenuNode.OnStage) {
            mMenuNode.SetParent(mUIContainer);
        }

        // Chat is enabled only in a lobby game of the multiplayer duel type.
        if (FApp.ServerGameManager.IsInLobby() && FApp.LastStatsGameType == eStatsGameType.cMultiDuel) {
            mHistory.AddChat(FLoc.GetString("MP.Chat.Welcome"), FUI.Colors.UIDisabled);
            mHistory.ChatAllowed = true;
        } else {
            mHistory.ChatAllowed = false;
        }

        if (FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsPlayingRecordGame) {
            mTable.StartTurn(0);
        }

        MarkDirtyRecursive();
    }

    //callback from Visworld when the camera movement is done on level load
    //or record play game start
    public void IntroCamDone()
    {
        // Intro bubbles are shown unless the player is replaying a level that is not an FTUE
        // level.
        bool displayBubbles = !FApp.PlayerData.ReplayingLastLevel || FApp.IsFTUELevel(FApp.PlayerData.LastCampaignLevelSetName);

        if (mHistory != null) {
            mHistory.StartGame();
        }
        // With intro bubbles, DisplayIntroDialog shows them one after another and calls
        // IntroDialogDone when the list is empty.
        if (displayBubbles && FApp.VisWorld.IntroBubbleData != null && FApp.VisWorld.IntroBubbleData.Count > 0) {
            DisplayIntroDialog();
            //we wait to do this until the text is done, and then StartGame gets called
        } else {
            IntroDialogDone();
            if (!GetShowVSScreen()) {
                ShowPlayerStatus();
            }
        }
    }

    public void IntroDialogDone()
    {
        // StartVSScreen runs before StartGame. When a VS screen is shown, ShowPlayerStatus is not
        // called here.
        StartVSScreen();
        StartGame();

        bool showVS = GetShowVSScreen();
        if (!showVS) {
            ShowPlayerStatus();
        }
    }

    //Final Call for all the elements are ready and valid stats querying
    public void StartGame()
    {
        InitializePanelsAndHands();

        GameStarted = true;

        // Recorded-game controls are docked at the bottom unless FConfig.HideRecordGameUI is set.
        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsPlayingRecordGame && FConfig.HideRecordGameUI == false) {
            mRecordGameControl.SetParent(mUIContainer);
            mRecordGameControl.DockInside(mUIContainer, InnerDock.Bottom, 0.0f, FPanelRecordGameControl.cSize.y, 0.0f, 0.0f);
        } else {
            mRecordGameControl.Unparent();
        }
    }

    public void ToggleRecordGameControl()
    {
        // Parent is used as the on/off state; each call flips it.
        if (mRecordGameControl.Parent == null) {
            mRecordGameControl.SetParent(mUIContainer);
            mRecordGameControl.DockInside(mUIContainer, InnerDock.Bottom, 0.0f, FPanelRecordGameControl.cSize.y, 0.0f, 0.0f);
        } else {
            mRecordGameControl.Unparent();
        }
    }
    #endregion

    /// <summary>
    /// The versus intro is skipped for skipped-intro worlds, recorded games, loaded saves and any
    /// state other than pregame; with no world at all it defaults to showing.
    /// </summary>
    public bool GetShowVSScreen()
    {
        if (FApp.VisWorld != null &&
            FApp.VisWorld.SimWorld != null)
        {
            if (FApp.VisWorld.SimWorld.SkipIntroVS)
            {
                return false;
            }

            if (FApp.VisWorld.SimWorld.IsPlayingRecordGame)
            {
                return false;
            }

            if (FApp.VisWorld.SimWorld.WasLoadedFromFile)
            {
                return false;
            }

            if (FApp.VisWorld.SimWorld.State != FSimWorld.States.PreGame)
            {
                return false;
            }
        }
 
        return true;
    }

    public void StartVSScreen()
    {
        if (FApp.VisWorld == null)
        {
            return;
        }

        // A VS screen pushes the intro page, detaches the table, menu, history strip and hint
        // button, and fades the dimmer from 0 to 0.5 alpha over 0.2 seconds.
        bool showVSScreen = GetShowVSScreen();
        if (showVSScreen)
        {
            bool usePregameTimer = FApp.VisWorld.SimWorld.ShouldUsePregameTimer();
            FApp.HUD.PageVSIntro.ShowIntro(FApp.VisWorld.SimWorld.MapName, usePregameTimer);
            FApp.HUD.PushPage(FApp.HUD.PageVSIntro);

            mTable.Unparent();
            mMenuNode.Unparent();
            mCardHistoryButton.Enable(false);
            mVisCardHistory.Unparent();
            mHintButton.Unparent();

            FApp.SoundManager.PlaySoundSet("UI.VersusScreen.Intro");

            // Fade out to the real game
            mDimmer.SetParent(this);
            mDimmer.MoveToBottom();
            float a = 0.0f;
            mDimmer.Alpha = a;
            var tweenAction = new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", a, 0.5f, GoEaseType.Linear);
            mDimmer.AddAction(tweenAction);
        }
        else
        {
            // Without a VS screen, the connection is told gameplay begins, and a local game not
            // loaded from a file starts its first turn here.
            if (FApp.VisWorld.GameConnection != null)
            {
                FApp.VisWorld.GameConnection.SendBeginGameplayCommand();
            }

            if (FApp.VisWorld.SimWorld.IsLocal &&
                !FApp.VisWorld.SimWorld.WasLoadedFromFile)
            {
                FApp.VisWorld.SimWorld.StartNextPlayerTurn();
            }
        }
    }

    public void SetPlayerReady(int playerID, bool ready)
    {
        // The control player's ready state is shown on the table; other players' on the status
        // panel that shows them.
        if (FApp.VisWorld != null &&
            FApp.VisWorld.ControlPlayerID == playerID)
        {
            mTable.PlayerReady = ready;
        }
        else if (mLeftPlayerStatusPanel.PlayerID == playerID)
        {
            mLeftPlayerStatusPanel.PlayerReady = ready;
        }
        else if (mRightPlayerStatusPanel.PlayerID == playerID)
        {
            mRightPlayerStatusPanel.PlayerReady = ready;
        }
    }

    public void ShowPlayerStatus()
    {
        // When the world hides the table, it is detached. Otherwise the table is laid out for the
        // control player and docked.
        if (FApp.VisWorld != null &&
            !FApp.VisWorld.ShowTable)
        {
            mTable.Unparent();
        }
        else
        {
            if (FApp.VisWorld != null &&
                FApp.VisWorld.ControlVisPlayer != null)
            {
                mTable.SetPlayer(FApp.VisWorld.ControlVisPlayer);
                mTable.Layout(this.GetControlPlayerGoingRight() || !FApp.PlayerData.FlipTable);
            }

            mTable.SetParent(mUIContainer);
            // Flipped layout for a left-going player: history on the right above the table (table
            // height + 64), table beside the turn button, hand left of the table. Otherwise the
            // row runs menu, table, hand from the left.
            if (!GetControlPlayerGoingRight() &&
                FApp.PlayerData.FlipTable)
            {
                mHistory.DockInside(mUIContainer, InnerDock.Right, mHistory.Size, 0.0f, mTable.Size.y + 64.0f);

                if (FApp.VisWorld.SimWorld != null &&
                    FApp.VisWorld.SimWorld.IsPregame)
                {
                    // In pregame the turn button is not attached yet, so the table docks to the
                    // right edge instead.
                    mTable.DockInside(mUIContainer, InnerDock.Right, mTable.Size, 15.0f, -3.0f);
                }
                else
                {
                    mTable.DockOutside(mTurnButton, OuterDock.Left, mTable.Size, 21.0f, 2.0f);
                }

                mSelfPlayerHand.DockOutside(mTable, OuterDock.Left, mSelfPlayerHand.Size);
            }
            else
            {
                mHistory.DockInside(mUIContainer, InnerDock.Left, mHistory.Size, FApp.GetIPhoneXCornerOffset(), mTable.Size.y + 64.0f);
                mTable.DockOutside(mMenuNode, OuterDock.Right, mTable.Size, -17.0f, -3.0f);
                mSelfPlayerHand.DockOutside(mTable, OuterDock.Right, mSelfPlayerHand.Size);
            }

            mTable.MoveToBottom();
            mWorldCollider.MoveToBottom();
        }

        // The hint button is removed; UpdateHints attaches it again when hints wait.
        mHintButton.Unparent();

        // A panel whose PlayerID is still -1 stays hidden.
        if (mLeftPlayerStatusPanel.PlayerID != -1)
        {
            mLeftPlayerStatusPanel.SetParent(mUIContainer);
        }
        if (mRightPlayerStatusPanel.PlayerID != -1)
        {
            mRightPlayerStatusPanel.SetParent(mUIContainer);
        }

        // Outside FTUE levels the card-history panel starts closed.
        if (!InFTUELevel)
        {
            SetCardHistoryOn(false);
            mWorldCollider.MoveToBottom();
        }

        mMenuNode.SetParent(mUIContainer);
        mCardHistoryButton.Enable(true, false);

        SyncTurnButton2();

        // The objective panel sits at the control player's back corner: top left when going right,
        // top right otherwise.
        if (GetControlPlayerGoingRight())
        {
            mObjectivePanel.DockInside(mUIContainer, InnerDock.TopLeft, mObjectivePanel.BackgroundSize, -8.0f + FApp.GetIPhoneXCornerOffset(), 9.0f);
        }
        else
        {
            mObjectivePanel.DockInside(mUIContainer, InnerDock.TopRight, mObjectivePanel.BackgroundSize, 8.0f - FApp.GetIPhoneXCornerOffset(), 9.0f);
        }

        // The objective is attached only once it has text.
        if (!mObjectivePanel.OnStage &&
            !string.IsNullOrEmpty(mObjectivePanel.Text))
        {
            mObjectivePanel.SetParent(mUIContainer);
        }

        // If the VS dimmer is still up, it fades from 0.5 to 0 over 0.2 seconds and then detaches
        // itself.
        if (mDimmer.HasParent)
        {
            var tweenActions = new FEntityActionSequence(
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.5f, 0.0f, GoEaseType.Linear),
                new FEntityActionCallMethod(mDimmer.Unparent));
            mDimmer.AddAction(tweenActions);
        }

        TryUpdateDeckCount();
    }

    public void Clean3DAssets()
    {
        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.Clear();
        }

        if (mEnemyPlayerHand != null)
        {
            mEnemyPlayerHand.Clear();
        }
    }

    public void FinishGame()
    {
        // Selection visuals and summon mode are cleared first. The turn button sync then detaches
        // the button and timer once the game is over.
        ClearSelection();
        CancelSummonMode(0.0f);

        FApp.HUD.RemovePagesOver(this);

        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.Clear();
        }
        if (mEnemyPlayerHand != null)
        {
            mEnemyPlayerHand.Clear();
        }

        SyncTurnButton2();
    }

    public void FlyoffFX(string effectName, Vector2 startScreenPosition, Vector2 endScreenPosition, string endEffectName, float durationPerDistance, bool syncResources)
    {
        // Both points are converted to page-local coordinates. Flight time is distance times
        // durationPerDistance, so 300 pixels at 0.002 take 0.6 seconds. The spawned effect lives
        // 0.2 seconds longer than the flight.
        startScreenPosition = GlobalToLocal(startScreenPosition);
        endScreenPosition = GlobalToLocal(endScreenPosition);

        Vector2 diff = endScreenPosition - startScreenPosition;
        float duration = diff.magnitude;
        duration = duration * durationPerDistance;

        FImpactEffect ie = FImpactEffectManager.GetImpactEffect(effectName);
        if (ie == null)
        {
            return;
        }

        FNode fx = ie.SpawnNode(null, duration + 0.2f);
        if (fx == null)
        {
            return;
        }

        fx.SetParent(this);
        fx.Position = startScreenPosition;

        GoTweenFlow tweenFlow = new GoTweenFlow();
        // Without an end effect the node just detaches on arrival. With one, FlyoffFXComplete
        // swaps in the end effect at the target. syncResources is only passed along.
        if (!FCoreUtil.Valid(endEffectName))
        {
            GoTween tween = new GoTween(fx, duration, new GoTweenConfig().vector2Prop("Position", endScreenPosition).onComplete((AbstractGoTween completedTween) => fx.Unparent()));
            tweenFlow.insert(0, tween);
            tweenFlow.play();
        }
        else
        {
            GoTween tween = new GoTween(fx, duration, 
                new GoTweenConfig().vector2Prop("Position", endScreenPosition)
                .onComplete((AbstractGoTween completedTween) => FlyoffFXComplete(completedTween, fx, endScreenPosition, endEffectName, syncResources)));
            tweenFlow.insert(0, tween);
            tweenFlow.play();
        }
    }

    public void FlyoffFXComplete(AbstractGoTween tween, FNode fx, Vector2 endScreenPosition, string endEffectName, bool syncResources)
    {
        // Clear out the old effect
        fx.Unparent();

        // The end effect is spawned with a lifetime of -1 at the flight's end point.
        if (FCoreUtil.Valid(endEffectName))
        {
            FImpactEffect ie = FImpactEffectManager.GetImpactEffect(endEffectName);
            if (ie != null)
            {
                FNode endfx = ie.SpawnNode(null, -1.0f);
                if (endfx != null)
                {
                    endfx.SetParent(this);
                    endfx.Position = endScreenPosition;
                }
            }
        }    
    }

    protected void OnCompleteFadeOut(AbstractGoTween tween)
    {
        // Completion callback for a fade-out tween: the page removes itself from its parent.
        if (mParent != null)
        {
            mParent.RemoveChild(this);
        }
    }
    
    public void SetControlPlayer(FVisPlayer newPlayer, FVisPlayer oldPlayer)
    {
        if (newPlayer == null)
        {
            return;
        }

        // Status panels are rebuilt for the new control player, and both hands are refilled from
        // scratch.
        CreatePlayerStatusPanels();

        mTurnButton.SetControlPlayer(newPlayer, oldPlayer);
        mTurnTimer.SetControlPlayer(newPlayer, oldPlayer);

        if (mSelfPlayerHand != null &&
            mSelfPlayerHand.OnStage)
        {
            mSelfPlayerHand.Fill(FApp.VisWorld.ControlPlayerID, true);
        }

        if (mEnemyPlayerHand != null &&
            mEnemyPlayerHand.OnStage)
        {
            mEnemyPlayerHand.Fill(FApp.VisWorld.SimWorld.GetEnemyPlayerID(FApp.VisWorld.ControlPlayer), true);
        }
    }

    public void UpdateHand(int playerID, bool flush)
    {
        if (FApp.VisWorld == null)
        {
            return;
        }

        // Only the hand on stage that belongs to playerID is touched. flush refills it completely;
        // otherwise it is synced.
        if (mSelfPlayerHand != null &&
            mSelfPlayerHand.OnStage &&
            mSelfPlayerHand.PlayerID == playerID)
        {
            if (flush)
            {
                mSelfPlayerHand.Fill(playerID, true);
            }
            else
            {
                mSelfPlayerHand.Sync(false);
            }
        }
        else if (mEnemyPlayerHand != null &&
                 mEnemyPlayerHand.OnStage &&
                 mEnemyPlayerHand.PlayerID == playerID)
        {
            if (flush)
            {
                mEnemyPlayerHand.Fill(playerID, true);
            }
            else
            {
                mEnemyPlayerHand.Sync(false);
            }
        }
    }

    protected void SelectUnit(FVisUnit visUnit)
    {
        if (visUnit == null)
        {
            return;
        }

        if (FApp.VisWorld != null)
        {
            // Potential actions are created for any selected unit, but they can be acted on only
            // for our own unit on our own turn.
            bool controlPlayersUnit = visUnit.IsControlPlayersUnit() && FApp.VisWorld.IsControlPlayersTurn();

            FApp.VisWorld.CreatePotentialActions(visUnit, FRandom.Generic, controlPlayersUnit);
            TurnOnRangeFence(visUnit, visUnit.GetTilePosition());
        }
    }

    protected void ClearSelection()
    {
        if (FApp.VisWorld != null)
        {
            FApp.VisWorld.RemovePotentialActions(0.2f);
        }
        TurnOffRangeFence();
        TurnOffDragNodes();
    }

    public void SelectionChanged()
    {
        if (FApp.VisWorld == null)
        {
            return;
        }

        // The first selected unit drives the highlights and the range fence; the old ones are
        // cleared first.
        if (FApp.VisWorld.SelectedUnits.Count > 0)
        {
            TurnOffNotifyText();

            FVisUnit visUnit = FApp.VisWorld.SelectedUnits[0];
            ClearSelection();
            if (visUnit != null)
            {
                SelectUnit(visUnit);
            }
        }
        else
        {
            ClearSelection();
        }
    }

    /// <summary>
    /// Handles one targeting tap for mSummonCardID. The tile is added to mSummonParms according to
    /// the card's next target requirement. If more targets are needed, summon mode is entered
    /// again; otherwise the play is checked and sent as FSimCommandPlayCard. Tapping an already
    /// chosen target does nothing.
    /// </summary>
    protected void HandleSummon(FPoint2 tile)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null || FApp.VisWorld.ControlPlayer.Piles == null)
        {
            return;
        }

        if (FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        if (mSummonCardID < 0 || mSummonParms == null)
        {
            return;
        }

        if (FApp.VisWorld.ControlPlayer != FApp.VisWorld.TurnPlayer)
        {
            return;
        }

        // At the queue limit the play is abandoned and the card returns.
        if (IsAtCommandQueueLimit())
        {
            CancelSummonMode(0.0f);
            return;
        }

        FSimCard simCard = FApp.VisWorld.ControlPlayer.Piles.GetCardByID(mSummonCardID);
        if (simCard == null)
        {
            CancelSummonMode(0.0f);

            ShowError(FLoc.GetString("CommandFail.InternalError"));
            return;
        }


        // Only autohint cards are allowed to be played and the hint card is required to be played
        FVisPlayer controlPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
        if (controlPlayer != null && !String.IsNullOrEmpty(controlPlayer.AutoHintCardName))
        {
            if (simCard.ProtoCardName != controlPlayer.AutoHintCardName)
            {
                CancelSummonMode(0.0f);
                ShowError(FLoc.Format("CommandFail.MustPlayAutoHintCard", FLoc.GetString("ProtoCard.VisibleName." + controlPlayer.AutoHintCardName)));
                return;
            }
        }

        // The number of targets chosen so far selects the next requirement: with one target
        // locked, requirement index 1 applies.
        int numberTargetsBeforeTarget = mSummonParms.Targets.Count;

        FSimTargetReq targetReq = simCard.ProtoCard.GetTargetReq(numberTargetsBeforeTarget);
        CanPlayCardResults result = CanPlayCardResults.Success;
        if (targetReq != null)
        {
            // Unit requirements take the unit on the tile. An empty tile adds nothing, which
            // triggers the error below.
            if (targetReq.CastMode == FSimSpell.CastModes.Unit)
            {
                FSimUnit simUnit = FApp.VisWorld.SimWorld.GetUnitOnTile(tile);
                if (simUnit != null)
                {
                    if (mSummonParms.Targets.Contains(simUnit.SimID))
                    {
                        return;
                    }
                    else
                    {
                        mSummonParms.AddTarget(simUnit.SimID, FApp.VisWorld.SimWorld);
                    }
                }
            }
            else if (targetReq.CastMode == FSimSpell.CastModes.SummonPosition || targetReq.CastMode == FSimSpell.CastModes.SummonPosition)
            {
                FSimUnit summonUnit = FApp.VisWorld.SimWorld.GetUnitOnTile(tile, false);
                if (summonUnit != null)
                {
                    if (mSummonParms.Targets.Contains(summonUnit.SimID))
                    {
                        return;
                    }
                }

                FSimID simID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(tile));
                if (mSummonParms.Targets.Contains(simID))
                {
                    return;
                }

                mSummonParms.AddTarget(simID, FApp.VisWorld.SimWorld);
            }
            else if (targetReq.CastMode == FSimSpell.CastModes.AnyTile || targetReq.CastMode == FSimSpell.CastModes.AnyRow)
            {
                FSimID simID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(tile));
                if (mSummonParms.Targets.Contains(simID))
                {
                    return;
                }

                mSummonParms.AddTarget(simID, FApp.VisWorld.SimWorld);
            }
            else if (targetReq.CastMode == FSimSpell.CastModes.AnyRowWithHero)
            {
                if (FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile))
                {
                    FSimID simID = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(tile));
                    if (mSummonParms.Targets.Contains(simID))
                    {
                        return;
                    }

                    mSummonParms.AddTarget(simID, FApp.VisWorld.SimWorld);
                }
            }

            // If targets were not added and we are still hovering a tile, cancel the command
            if (mSummonParms.Targets.Count == numberTargetsBeforeTarget)
            {
                ShowSummonCardError(simCard, CanPlayCardResults.FailCouldNotFindTargets, mSummonParms);
                CancelSummonMode(0.0f);
                return;
            }

            // Some cast modes MUST have more than one target, usually the second is the destination for the first.
            if (simCard.ProtoCard.GetNumberTargetReqs() > mSummonParms.Targets.Count)
            {
                // The partial target list is checked, then the next requirement is fetched; either
                // failing ends the play with an error.
                result = FApp.VisWorld.ControlPlayer.CanPlayCard(FRandom.Generic, simCard, mSummonParms, mSummonParms.Targets.Count);
                targetReq = simCard.ProtoCard.GetTargetReq(mSummonParms.Targets.Count);
                if (result != CanPlayCardResults.Success ||
                    targetReq == null)
                {
                    ShowSummonCardError(simCard, result, mSummonParms);
                    CancelSummonMode(0.0f);
                    return;
                }
                else
                {
                    bool waitForMoreTargets = true;
                    // An optional requirement with no valid targets gets a placeholder target. For
                    // a two-requirement card with one target chosen, the placeholder makes two and
                    // the card plays now.
                    if (targetReq.OptionalIfNoTargets && !FApp.VisWorld.ControlPlayer.HasAnyTargetsForTargetReq(FRandom.Generic, simCard, FApp.VisWorld.SimWorld, mSummonParms, targetReq))
                    {
                        // This targetReq is optional and there are no valid targets for it, so automatically add a placeholder target.
                        mSummonParms.AddTarget(FSimID.OptionalTargetPlaceholder, FApp.VisWorld.SimWorld);

                        // if we have used up all of the targetReqs on the card just break out and let the card get played, don't keep waiting for another target.
                        if (simCard.ProtoCard.GetNumberTargetReqs() <= mSummonParms.Targets.Count)
                        {
                            waitForMoreTargets = false;
                        }
                    }

                    if (waitForMoreTargets)
                    {
                        FApp.SoundManager.PlaySoundSet("UISuccess");

                        // More targets are needed: the highlights and the instruction text are
                        // rebuilt for the next one and this tap ends here.
                        EnterSummonModeAgain();
                        return;
                    }
                }
            }
        }

        // Full check with every target before sending.
        result = FApp.VisWorld.ControlPlayer.CanPlayCard(FRandom.Generic, simCard, mSummonParms);
        if (result != CanPlayCardResults.Success)
        {
            ShowSummonCardError(simCard, result, mSummonParms);
            CancelSummonMode(0.0f);
            return;
        }

        // A connection without a session refuses the play.
        if (FApp.VisWorld.GameConnection != null &&
            FApp.VisWorld.GameConnection.HasSession == false)
        {
            ShowSummonCardError(simCard, CanPlayCardResults.FailNoSession, mSummonParms);
            CancelSummonMode(0.0f);
            return;
        }

        FSimCommandPlayCard simCommand = new FSimCommandPlayCard(mSummonCardID, mSummonParms);

        if (FApp.MetaManager != null &&  FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(mSummonCardID);
            if (protoCard != null)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventPlayCard(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID, mSummonCardID, protoCard.DBID, mSummonParms);
            }
        }
        
        FApp.VisWorld.SendSimCommand(simCommand);

        FApp.SoundManager.PlaySoundSet("UISuccess");

        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.RemoveCard(mSummonCardID);
        }

        // The card leaving the hand is destroyed after 1.2 seconds so its play can be seen.
        CancelSummonMode(1.2f);
    }

    /// <summary>
    /// Called every frame while a hand card is dragged in Summon mode. A release over the board
    /// plays it, a release elsewhere may cancel it, hovering the hand hides the ghost, and hovering
    /// the board updates the ghost, tile highlights and the dragged card's pose.
    /// </summary>
    public void CheckForPlayAtMouse(bool leftMouseUp, bool cancelAfterSummon)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        // Outside Summon mode the dragged card is simply sent back.
        if (!InSummonMode)
        {
            CancelCardBeingDragged();
            return;
        }

        Vector3 worldPos = Vector3.zero;
        FApp.VisWorld.ConvertScreenPosToTerrainPos(FUtil.mousePosition, out worldPos);
        // Snapping to the tile centre first makes the tile lookup stable near tile borders.
        Vector3 tileCenterPos = FApp.VisWorld.GetTileCenterPoint(worldPos);
        FPoint2 tile = FApp.VisWorld.GetTileFromWorldPosition(tileCenterPos);

        bool mouseOverHand = mSelfPlayerHand.IsMouseOver();

        if (leftMouseUp)
        {
            // A release on a board tile plays there. A release over the hand or off the board
            // cancels when asked, after 1.2 seconds when the hand has flagged a delayed destroy,
            // otherwise at once.
            if (!mouseOverHand && tile != FPoint2.invalid)
            {
                HandleSummon(tile);
            }
            else if (cancelAfterSummon)
            {
                
                if (mSelfPlayerHand.mDelayDestroyCard == true)
                {
                    CancelSummonMode(1.2f);    
                }
                else
                {
                    CancelSummonMode(0.0f);    
                }
            }
        }
        else if (mouseOverHand)
        {
            TurnOffSummonFX();
        }
        else
        {

            FSimSpell.CastModes castMode = FSimSpell.CastModes.None;
            int range = 0;

            // The ghost appears only for cards that summon a unit and are not in an AnyTile
            // sub-cast. A QueueFull result calls TurnOnSummonFX(true), every other result
            // TurnOnSummonFX(false); off the board the ghost is removed.
            if (mSummonCardID >= 0)
            {
                FSimCard card = FApp.VisWorld.ControlPlayer.Piles.GetCardByID(mSummonCardID, false);
                if (card != null)
                {
                    bool summonCast = true;
                    if (mSummonParms != null)
                    {
                        // Used when playing a summon card that has sub casts inside
                        castMode = card.ProtoCard.GetCastMode(mSummonParms.Targets.Count, out range);
                        if (castMode == FSimSpell.CastModes.AnyTile)
                        {
                            summonCast = false;
                        }
                    }

                    if (FCoreUtil.Valid(card.ProtoCard.GetSummonProtoUnit()) &&
                        summonCast)
                    {
                        FSimPlayer.CanSummonUnitResults summonResult = FSimPlayer.CanSummonUnitResults.Success;
                        if (InSummonMode)
                        {
                            bool cardOnPile = true;
                            // A card with no population cost is checked as not on the pile.
                            if (card.PopCount <= 0)
                            {
                                cardOnPile = false;
                            }
                            int range2;
                            summonResult = FApp.VisWorld.ControlPlayer.CanSummonUnit(card.ProtoCard.GetSummonProtoUnit(), tile, card.ProtoCard.GetCastMode(0, out range2), cardOnPile);
                        }

                        if (tile == FPoint2.invalid)
                        {
                            TurnOffSummonFX();
                        }
                        else if (summonResult == FSimPlayer.CanSummonUnitResults.QueueFull)
                        {
                            TurnOnSummonFX(true, worldPos);
                        }
                        else
                        {
                            TurnOnSummonFX(false, worldPos);
                        }
                    }

                }
            }

            // When the hover leaves the stored tile, its potential action is unmarked and the list
            // emptied, so only the hovered tile is ever marked.
            bool regenHighlightedTiles = false;
            if (mDragUnitTiles.Count > 0 && mDragUnitTiles[mDragUnitTiles.Count - 1] != tile)
            {
                FApp.VisWorld.TakePotentialAction(mDragUnitTiles[0], false);
                mDragUnitTiles.Clear();
                regenHighlightedTiles = true;
            }

            // If cursor is over a potentialAction
            FPotentialAction dragPA = FApp.VisWorld.GetPotentialAction(tile);

            if (dragPA != null)
            {
                FApp.VisWorld.TakePotentialAction(tile, true);
                mDragUnitTiles.Add(tile);

                regenHighlightedTiles = true;
            }

            // The drag nodes are rebuilt only when the marked tile changed.
            if (regenHighlightedTiles)
            {
                TurnOffDragNodes();

                TurnOnDragNodes();
            }

            // The 2D world card shrinks to 0.5 and moves aside over a playable target, otherwise
            // it grows to 1.25.
            if (FVisCard.CurrentWorldCard != null)
            {
                if ((dragPA != null) || 
                    ((castMode == FSimSpell.CastModes.AnyTile ||
                      castMode == FSimSpell.CastModes.AnyRow) && 
                      tile != FPoint2.invalid) ||
                    ((castMode == FSimSpell.CastModes.AnyRowWithHero) && tile != FPoint2.invalid && FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile)))
                {
                    FVisCard.CurrentWorldCard.ScaleGoal = 0.5f;
                    FVisCard.CurrentWorldCard.GoalExtraOffest = new Vector2(-240.0f, 30.0f);
                }
                else
                {
                    FVisCard.CurrentWorldCard.ScaleGoal = 1.25f;
                    FVisCard.CurrentWorldCard.GoalExtraOffest = new Vector2(0.0f, 0.0f);
                }
            }

            // The 3D card snaps to the tile with the can-play indicator over a playable target.
            // Otherwise it floats, smaller on desktop, and its indicator is cleared only over a
            // board tile.
            if (FVisCard3D.CurrentWorldCard != null)
            {
                if ((dragPA != null) ||
                    ((castMode == FSimSpell.CastModes.AnyTile ||
                      castMode == FSimSpell.CastModes.AnyRow) && 
                      tile != FPoint2.invalid) ||
                    ((castMode == FSimSpell.CastModes.AnyRowWithHero) && tile != FPoint2.invalid && FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile)))
                {
                    FVisCard3D.CurrentWorldCard.UseTileGoal = true;
                    FVisCard3D.CurrentWorldCard.TileGoal = tileCenterPos;
                    FVisCard3D.CurrentWorldCard.ScaleGoal = 1.0f;
                    FVisCard3D.CurrentWorldCard.GoalExtraOffest = new Vector2(-100.0f, 300.0f);

                    FVisCard3D.CurrentWorldCard.SetCanPlayIndictor(true);
                }
                else
                {
                    FVisCard3D.CurrentWorldCard.UseTileGoal = false;
                    FVisCard3D.CurrentWorldCard.ScaleGoal = 1.5f;
                    FVisCard3D.CurrentWorldCard.GoalExtraOffest = new Vector2(-100.0f, 350.0f);

                    if (!FApp.OnMobile())
                    {
                        FVisCard3D.CurrentWorldCard.ScaleGoal = 1.2f;
                        FVisCard3D.CurrentWorldCard.GoalExtraOffest = new Vector2(-75.0f, 300.0f);
                    }

                    if (tile != FPoint2.invalid)
                    {
                        FVisCard3D.CurrentWorldCard.SetCanPlayIndictor(false);
                    }
                }
            }

            // Highlights are rebuilt only when the hovered tile changes: a summon highlight for
            // summon actions, a row for row modes, the whole board for AnyTile with no range,
            // otherwise a row and column limited by range.
            if (mLastDragTile != tile)
            {
                TurnOffDragNodes();

                TurnOffPopupCard();
                
                TurnOffRangeFence();

                mLastDragTile = tile;
                if (tile == FPoint2.invalid)
                {
                    FApp.VisWorld.TurnOffRowColumnHighlight();
                }
                else if (mDragUnit != null &&
                         tile == mDragUnit.GetTilePosition())
                {
                    FApp.VisWorld.TurnOffRowColumnHighlight();
                }
                else if (dragPA != null ||
                         ((castMode == FSimSpell.CastModes.AnyTile ||
                        castMode == FSimSpell.CastModes.AnyRow) && 
                         tile != FPoint2.invalid) ||
                         ((castMode == FSimSpell.CastModes.AnyRowWithHero) && tile != FPoint2.invalid && FApp.VisWorld.SimWorld.AnyHeroesOnRow(tile)))
                {
                    if (dragPA != null &&
                        dragPA.IsSummon)
                    {
                        FApp.VisWorld.TurnOnSummonHighlight(FApp.VisWorld.ControlPlayer, tile, true);
                    }
                    else if (castMode == FSimSpell.CastModes.AnyRow ||
                             castMode == FSimSpell.CastModes.AnyRowWithHero)
                    {
                        FApp.VisWorld.TurnOnRowHighlight(tile, true);
                    }
                    else if (castMode == FSimSpell.CastModes.AnyTile &&
                             range <= 0)
                    {
                        FApp.VisWorld.TurnOnBoardHighlight(true);
                    }
                    else
                    {
                        FApp.VisWorld.TurnOnRowColumnHighlight(tile, true, range);
                    }
                }
                else if (castMode == FSimSpell.CastModes.SummonPosition)
                {
                    FApp.VisWorld.TurnOnSummonHighlight(FApp.VisWorld.ControlPlayer, tile, false);
                }
                else if ((castMode == FSimSpell.CastModes.AnyTile ||
                          castMode == FSimSpell.CastModes.None) && range <= 0)
                {
                    FApp.VisWorld.TurnOnBoardHighlight(true);
                }
                else
                {
                    FApp.VisWorld.TurnOnRowColumnHighlight(tile, false, range);
                }
            }
        }   
    }

    /// <summary>
    /// Nothing happens if already summoning, not our turn, the card is unknown, an auto-hint card
    /// is required instead, or mana or population is short. None of these show an error here.
    /// </summary>
    public void EnterSummonMode(int cardID)
    {
        if (InSummonMode)
        {
            return;
        }

        if (FApp.VisWorld == null ||
            FApp.VisWorld.SimWorld == null ||
            FApp.VisWorld.ControlPlayer == null)
        {
            return;
        }

        if (FApp.VisWorld.ControlPlayer != FApp.VisWorld.TurnPlayer)
        {
            return;
        }

        FSimCard card = FApp.VisWorld.SimWorld.GetCardByID(cardID);
        if (card == null || card.ProtoCard == null) 
        {
            return;
        }

        // Selection should go into a mode where the player is casting or summoning a card.
        FApp.VisWorld.ClearAllSelection();
        
        // Only autohint cards are allowed to be played and the hint card is required to be played
        FVisPlayer controlPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
        if (controlPlayer != null && !String.IsNullOrEmpty(controlPlayer.AutoHintCardName))
        {
            if (card.ProtoCardName != controlPlayer.AutoHintCardName)
            {
                return;
            }
        }

        bool enoughMana = FApp.VisWorld.ControlPlayer.CanPayMana(card.Cost);
        int popCount = card.PopCount;
        if (enoughMana && FApp.VisWorld.ControlPlayer.CanAddPopCount(popCount))
        {
            TurnOffNotifyText();

            mMode = Modes.Summon;

            mSummonCardID = cardID;

            // The target data starts empty, with our player as source and the card's proto name as
            // spell key.
            mSummonParms = new FSimTargetData();
            mSummonParms.SourceID = FApp.VisWorld.ControlPlayer.SimID;
            mSummonParms.SpellKey = card.ProtoCardName;
            FApp.VisWorld.CreateSummonPotentialActions(FApp.VisWorld.ControlPlayer, mSummonCardID, mSummonParms);
            
            // Summon cards that need a summon position also highlight the enemy's summon columns.
            if (card.ProtoCard.IsTag("SummonCard"))
            {
                int range;
                FSimSpell.CastModes castMode = card.ProtoCard.GetCastMode(0, out range);

                
                FVisPlayer enemyPlayer = GetFirstEnemy();
                if (enemyPlayer != null && enemyPlayer.SimPlayer != null && castMode == FSimSpell.CastModes.SummonPosition)
                {
                    FApp.VisWorld.HighlightEnemySummonColums(enemyPlayer.ID, enemyPlayer.SimPlayer.SummonColumns);
                }
            }

            // A card-defined first instruction wins. Otherwise a generic text is picked for summon
            // cards, cards without target requirements, or targeted cards.
            string castInstruction = card.ProtoCard.GetCastInstruction(0);
            if (String.IsNullOrEmpty(castInstruction))
            {
                if (card.ProtoCard.IsTag("SummonCard"))
                {
                    TurnOnSummonText(FLoc.Format("PageGame.SummonInstructions.SingleTarget", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName)));
                }
                else
                {
                    int numTargetRequirements = card.ProtoCard.GetNumberTargetReqs(false);
                    if (numTargetRequirements <= 0)
                    {
                        TurnOnSummonText(FLoc.Format("PageGame.CastInstructions.SingleTargetNoTargetReqs", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName)));
                    }
                    else
                    {
                        TurnOnSummonText(FLoc.Format("PageGame.CastInstructions.SingleTarget", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName)));

                    }
                }
            }
            else
            {
                // Translation for the first targetting parameter, this is where the parameter type is already set (Unit, Tile, TileWithAlliedUnit)
                // but we don't know how many targets we have placed so far.
                TurnOnSummonText(FLoc.GetString(castInstruction));

            }

            TurnOnUnitStats();
        }
    }
    
    /// <summary>
    /// Prepares the next target of a multi-target card. Potential actions are rebuilt with the
    /// locked targets, the card is hidden from the hand and the instruction text is updated.
    /// </summary>
    public void EnterSummonModeAgain()
    {
        if (!InSummonMode)
        {
            return;
        }
        
        if (mSummonCardID < 0 || mSummonParms == null)
        {
            return;
        }

        if (FApp.VisWorld == null ||
            FApp.VisWorld.SimWorld == null ||
            FApp.VisWorld.ControlPlayer == null)
        {
            return;
        }

        if (FApp.VisWorld.ControlPlayer != FApp.VisWorld.TurnPlayer)
        {
            return;
        }

        FSimCard card = FApp.VisWorld.SimWorld.GetCardByID(mSummonCardID);
        if (card == null)
        {
            return;
        }

        FApp.VisWorld.ClearAllSelection();

        TurnOffNotifyText();

        FApp.VisWorld.RemovePotentialActions(0.2f);

        int numTargetsAlreadyLocked = mSummonParms.Targets.Count;
        FApp.VisWorld.CreateSummonPotentialActions(FApp.VisWorld.ControlPlayer, mSummonCardID, mSummonParms);

        if (mSelfPlayerHand != null &&
            mSelfPlayerHand.OnStage)
        {
            mSelfPlayerHand.HideCard(mSummonCardID);
        }

        // Instruction index 1 is always used. The generic text counts targets, so one locked
        // target of two shows target 2 of 2.
        string castInstruction = card.ProtoCard.GetCastInstruction(1);
        if (String.IsNullOrEmpty(castInstruction))
        {
            TurnOnSummonText(FLoc.Format("PageGame.CastInstructions.XYTarget", FLoc.GetString("ProtoCard.VisibleName." + card.ProtoCardName), (numTargetsAlreadyLocked + 1), card.ProtoCard.GetNumberTargetReqs(false)));
        }
        else
        {
            TurnOnSummonText((FLoc.GetString(castInstruction)));
        }

        FApp.VisWorld.TurnOffRowColumnHighlight();
    }


    protected void CancelCardBeingDragged()
    {
        if (mSelfPlayerHand != null && mSelfPlayerHand.OnStage)
        {
            // Two cases: the summon card itself, or another selected card. A card still in hand is
            // sent back and every press is cancelled; a card already gone is destroyed after 0.1
            // seconds.
            if (mSummonCardID >= 0) // Summon card under cursor
            {
                if (mSelfPlayerHand.IsInHand(mSummonCardID)) // If the card is in hand, make it go back
                {
                    mSelfPlayerHand.HideCard(mSummonCardID, false);
                    mSelfPlayerHand.UnselectCard();

                    // Cancel press on all cards, not just selected ones
                    if (FVisCard.CurrentWorldCard != null) // Cancel press on all 2D cards
                    {
                        FVisCard.CurrentWorldCard.CancelPress();
                    }
                    if (FVisCard3D.CurrentWorldCard != null) // Cancel press on all 3D card
                    {
                        FVisCard3D.CurrentWorldCard.CancelPress();
                    }
                    // Clears the touch manager's single touch target after the presses are
                    // cancelled.
                    Futile.TouchManager.ClearSingleTouchable();
                }
                else // If the card isn't in hand (it was burned off while dragging), make it go away
                {
                    mSelfPlayerHand.DelayDestroyCardInPlay(mSummonCardID, cBaseFade2);
                }
            } // Other card under cursor
            else if (mSelfPlayerHand.IsInHand(mSelfPlayerHand.SelectedCardID)) // If the card is in hand, make it go back
            {
                mSelfPlayerHand.ShowSummonCardError();
                mSelfPlayerHand.UnselectCard();

                // Cancel press on all cards, not just selected ones
                if (FVisCard.CurrentWorldCard != null) // Cancel press on all 2D cards
                {
                    FVisCard.CurrentWorldCard.CancelPress();
                }
                if (FVisCard3D.CurrentWorldCard != null) // Cancel press on all 3D card
                {
                    FVisCard3D.CurrentWorldCard.CancelPress();
                }
                Futile.TouchManager.ClearSingleTouchable();
            } // If card isn't in hand, make it go away
            else
            {
                mSelfPlayerHand.DelayDestroyCardInPlay(mSelfPlayerHand.SelectedCardID, cBaseFade2);
            }
        }
    }

    public void BackToNormalMode()
    {
        // Leaves whichever special mode is active; in Normal mode this does nothing.
        if (InSummonMode)
        {
            CancelSummonMode();
        }
        if (InDragUnitMode)
        {
            CancelDragUnitMode();
        }
    }

    /// <summary>
    /// delayDestroy above 0 destroys the card in play after that delay, used after a successful
    /// play. Zero sends the card back through CancelCardBeingDragged. destroyCard false leaves the
    /// card alone. The summon state, highlights, ghost, text and unit stats are then reset.
    /// </summary>
    public void CancelSummonMode(float delayDestroy = 0f, bool destroyCard = true)
    {
    	if (FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null)
    	{
    		return;
    	}
    	if (!InSummonMode)
    	{
    		return;
    	}
    	mMode = Modes.Normal;
        if (destroyCard)
        {
            if (delayDestroy > 0)
            {
                mSelfPlayerHand.DelayDestroyCardInPlay(mSummonCardID, delayDestroy);
            }
            else
            {
                CancelCardBeingDragged();
            }
        }
        mSummonCardID = -1;
        mSummonParms = null;
		FApp.VisWorld.RemovePotentialActions(0.2f);
		mDragUnitTiles.Clear();
		mLastDragTile = FPoint2.invalid;
		TurnOffSummonFX();
    	TurnOffSummonText();
        TurnOffUnitStats();
    }

    protected void CreateSummonGhostObject()
    {
    	// Builds the ghost once per proto unit name: the same name keeps the ghost, a different
    	// one replaces it.
    	if (mSummonCardID < 0 || FApp.VisWorld == null || FApp.VisWorld.ControlPlayer == null)
    	{
    		return;
    	}
    	FSimCard playCard = FApp.VisWorld.ControlPlayer.Piles.GetCardByID(mSummonCardID, false, true, false, false);
    	if (playCard == null)
    	{
    		return;
    	}
    	string protoUnitName = playCard.ProtoCard.GetSummonProtoUnit();
    	if (mSummonGhostObject != null)
    	{
    		if (mSummonGhostObjectTypeName == protoUnitName)
    		{
    			return;
    		}
    		RemoveSummonGhostObject();
    	}
    	Vector3 summonLoc;
    	FApp.VisWorld.ConvertScreenPosToTerrainPos(FUtil.mousePosition, out summonLoc);
    	if (FCoreUtil.Valid(protoUnitName))
    	{
    		FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(protoUnitName);
    		if (protoUnit != null)
    		{
				bool facingLeft = FApp.VisWorld.IsPlayerGoingLeft(FApp.VisWorld.ControlPlayerID);

    			string idleAnimName = "IdleHappy";
                string idleAnimName2 = "Idle";
                // IdleHappy is used when defined; a negative ID falls back to Idle.
                int idleAnimType = FAnimDefManager.GetAnimTypeID(idleAnimName);
    			if (idleAnimType < 0)
    			{
    				idleAnimType = FAnimDefManager.GetAnimTypeID(idleAnimName2);
    			}

                FGOTreeItemInterfaceGhost parms = new FGOTreeItemInterfaceGhost();
				parms.PlayerColor = FApp.VisWorld.GetPlayerColor(FApp.VisWorld.ControlPlayerID);
				parms.PlayerColorB = FApp.VisWorld.GetPlayerColorB(FApp.VisWorld.ControlPlayerID);
				parms.IsLeftFacing = facingLeft;

				// Add vanity suffix to parms
				FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);
				if (visPlayer != null)
				{
					parms.VanitySuffix = visPlayer.GetUnitVanitySuffix(protoUnit);
				}


    			FGOTreeInstance ghostInstance = FGOTreeManager.Build(
					FClientInfoHelpers.GetClientInfo(protoUnit).GOTreeName,
    				parms,
    				FRandom.Generic,
    				Vector3.zero,
    				idleAnimType,
    				0);
    			if (ghostInstance == null || ghostInstance.Base == null)
    			{
    				return;
    			}

    			mSummonGhostObject = new FGameObjectWrapper(ghostInstance.Base, false, ghostInstance.BasePrefab, Vector3.zero);
				if (mSummonGhostObject.GO != null)
				{
					// Disabled colliders are not hit by physics raycasts, so the ghost cannot be
					// tapped or block unit raycasts.
					Collider[] colliders = mSummonGhostObject.GO.GetComponentsInChildren<Collider>();
					for (int index = 0; index < colliders.Length; index++)
					{
						colliders[index].enabled = false;
					}
					// The ghost faces the enemy's direction for the control player.
					Vector3 left = FApp.VisWorld.GetFaceEnemyDirection(FApp.VisWorld.ControlPlayerID);
					mSummonGhostObject.GO.transform.forward = left;
					mSummonGhostObject.GO.transform.rotation = Quaternion.LookRotation(left);
				}

    			mSummonGhostObjectTypeName = protoUnitName;
    		}
    	}
    }

    protected void RemoveSummonGhostObject()
    {
    	if (mSummonGhostObject != null)
    	{
            mSummonGhostObject.Dispose();
    		mSummonGhostObject = null;
			// Resets the tint tracker so the next ghost gets its tint applied.
			mLastGhostSummonColor = Color.blue;
    	}
    	mSummonGhostObjectTypeName = "";
    }

    protected void TurnOnSummonFX(bool ok, Vector3 worldPosition)
    {
    	// Creates or reuses the ghost, highlights the tile, then tints black for ok and red
    	// otherwise. The tint is reapplied only when the colour changes.
    	CreateSummonGhostObject();
    	if (FApp.VisWorld != null)
    	{
    		FPoint2 tile = FApp.VisWorld.GetTileFromWorldPosition(worldPosition);
			FApp.VisWorld.TurnOnSummonHighlight(FApp.VisWorld.ControlPlayer, tile, ok);
    	}
		Color color = Color.black;
        if (ok)
        {
            if (mSummonGhostObject != null && mSummonGhostObject.GO != null)
            {
                color = Color.black;
                if (mLastGhostSummonColor != color)
                {
                    mLastGhostSummonColor = color;
                    mSummonGhostObject.GO.SetMaterialTintColorRecursive(color);
                }
            }
        }
        else
        {
            if (mSummonGhostObject != null && mSummonGhostObject.GO != null)
            {
                color = Color.red;
                if (mLastGhostSummonColor != color)
                {
                    mLastGhostSummonColor = color;
                    mSummonGhostObject.GO.SetMaterialTintColorRecursive(color);
                }
            }
        }
    	if (mSummonGhostObject != null && mSummonGhostObject.GO != null && mSummonGhostObject.GO.transform != null)
		{
			mSummonGhostObject.SetPosition(worldPosition);
		}
    }

    protected void TurnOffSummonFX()
    {
        // Removes the ghost and the row and column highlight.
        RemoveSummonGhostObject();
		if (FApp.VisWorld != null)
    	{
    		FApp.VisWorld.TurnOffRowColumnHighlight();
    	}
    }

	public void EnterDragUnitMode(FVisUnit visUnit)
	{
		if (FApp.VisWorld == null)
		{
			return;
		}

		if (visUnit == null)
		{
			return;
		}

		// An unselected unit is selected first. An already selected one has its potential actions
		// rebuilt as actionable.
		if (visUnit.Selected == false)
		{
			FApp.VisWorld.ClearAllSelection();
			FApp.VisWorld.SelectUnit(visUnit, true);
		}
		else
		{
			FApp.VisWorld.CreatePotentialActions(visUnit, FRandom.Generic, true);
		}
		TurnOffNotifyText();
		mDragUnit = visUnit;
		mMode = Modes.DragUnit;
		mDragUnitTiles.Clear();
		mLastDragTile = FPoint2.invalid;
		// The unit's own tile is always index 0 of the tile list.
		mDragUnitTiles.Add(mDragUnit.GetTilePosition());
	}

	public void CancelDragUnitMode()
	{
		if (FApp.VisWorld == null)
		{
			return;
		}

		if (InDragUnitMode == false)
		{
			// We don't need to cancel, so don't bother
			return;
		}

    	mMode = Modes.Normal;

        // Need to unhighlight move tiles if this unit is unselected
        if(!mDragUnit.Selected)
        {
            FApp.VisWorld.RemovePotentialActions(0.2f);
            TurnOffRangeFence();
        }
        mDragUnit = null;
		mDragUnitTiles.Clear();
		mLastDragTile = FPoint2.invalid;
        TurnOffDragNodes();
        FApp.VisWorld.TurnOffRowColumnHighlight();
	}

    public void TurnOnDragNodes()
    {
        // Drag nodes appear on the unit at mLastDragTile and on any unit the results list, showing
        // only changes or a convert KO.
        mDragResults.Clear();

        FVisUnit targetVisUnit = FApp.VisWorld.GetUnitByTile(mLastDragTile, true);
        if (targetVisUnit == null)
            return;

        FApp.VisWorld.GetDragResults(mDragUnit, targetVisUnit, mDragResults);
        for (int index = 0; index < mDragResults.Count; index++)
        {
            if (mDragResults[index].OverallChange != 0 || mDragResults[index].ConvertKO) // We don't need to display no-ops, but we need to signal every case of convert KO
            {
                mDragResults[index].VisUnit.TurnOnDragNode(mDragResults[index].HitpointChange, mDragResults[index].ArmorChange, mDragResults[index].ConvertKO);
            }
        }
    }

    public void AddVisCardHistoryAttack(FVisUnit attacker, FVisUnit victim, int damageAmount, bool willTriggerRevenge)
    {
        if (mVisCardHistory != null)
        {
            mVisCardHistory.AddAttackOutput(attacker, victim, damageAmount, willTriggerRevenge);
        }

        // An attack that triggers revenge also sends the AvoidRevenge hint signal.
        if (willTriggerRevenge && FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
        {
            FApp.VisWorld.DynamicHints.SignalHintsMessage("AvoidRevenge", attacker, victim);
        }
    }

    public void TurnOffDragNodes()
    {
        // Drag nodes are turned off and arc objects destroyed; both lists are emptied.
        for (int index = 0; index < mDragResults.Count; index++)
        {
            mDragResults[index].VisUnit.TurnOffDragNode();
        }
        mDragResults.Clear();

        for (int i = 0; i < mDragResultGameObjects.Count; ++i)
        {
            GameObject.Destroy(mDragResultGameObjects[i]);
        }
        mDragResultGameObjects.Clear();
    }

    protected void AddHistoryEntry(int playerID, string text)
    {
        if (FApp.VisWorld != null && mHistory != null)
		{
            // Entries from muted players other than the control player are dropped.
            if (mHistory.MutedOn && playerID != FApp.VisWorld.ControlPlayerID)
            {
                return; // they are muted
            }
			FVisPlayer player = FApp.VisWorld.GetVisPlayer(playerID);
			if (player != null)
			{
                // The player's name is coloured with their first UI colour and the text with a
                // fixed colour.
                string fullText = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(player.ID)) + "'>" + player.FriendlyNameWithGuildTag + ": </color>" +
					"<color hex='00e0ff'>" + text + "</color>";
				mHistory.AddOutput(fullText);
			}
		}
    }

    public void HandlePlayerTakeDrawBurnDamage(FVisPlayer player, int damage)
    {
        TurnOnNotifyText(player.ID, FLoc.Format("PageGame.DrawBurn.Damage", damage), true);
    }

    // Returns how long to wait before continuing
    public float HandlePlayedCard(FVisPlayer visPlayer, int cardID, FVisCommandPlayedCard command, bool earlyExit)
    {
        // Returns the seconds to wait before continuing. Own live plays return 0; animated plays,
        // which are recorded games or enemy plays, return 1.5.
        float waitTime = 0f;
        if (visPlayer == null || visPlayer.SimPlayer == null)
        {
            return waitTime;
        }
        FSimCard playedCard = visPlayer.SimPlayer.Piles.GetCardByID(cardID, true, true, true, true);
        if (playedCard == null)
        {
            return waitTime;
        }
        FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(playedCard.ProtoCardID);
        if (protoCard == null)
        {
            return waitTime;
        }

        List<FVisUnit> targetUnits = new List<FVisUnit>();
        // Only unit targets are recorded in the card history.
        foreach (FSimID target in command.Targets)
        {
            if (target.IDType != FSimID.IDTypes.Unit)
            {
                continue;
            }
            FVisUnit targetUnit = FApp.VisWorld.GetVisUnit(target.ID);
            if (targetUnit != null)
            {
                targetUnits.Add(targetUnit);
            }
        }
        mVisCardHistory.AddPlayedCardOutput(protoCard, FApp.VisWorld.ControlPlayerID == visPlayer.ID, targetUnits);

        if (mSelfPlayerHand != null && mSelfPlayerHand.VisPlayer == visPlayer)
        {
            if (FApp.VisWorld.SimWorld.IsPlayingRecordGame)
            {
                mSelfPlayerHand.AnimPlayCard(command);
                waitTime = cDefaultNotifyTextMinTimeout;
            }
            else
            {
                mSelfPlayerHand.RemoveCard(cardID, false);
                waitTime = 0f;
                // Unblock time defaults to 1.2 seconds, or the card's played-animation time,
                // scaled by a percent strictly between 0 and 1. A 2.0 second animation at 0.25
                // unblocks after 0.5 seconds.
                float unblockTime = 1.2f;
                if (playedCard.ProtoCard.ClientInfo != null && playedCard.ProtoCard.ClientInfo.CardPlayedAnimTime > 0f)
                {
                    unblockTime = playedCard.ProtoCard.ClientInfo.CardPlayedAnimTime;
                }
                if (playedCard.ProtoCard.ClientInfo != null && playedCard.ProtoCard.ClientInfo.CardPlayedUnblockPercent > 0f && playedCard.ProtoCard.ClientInfo.CardPlayedUnblockPercent < 1f)
                {
                    unblockTime *= playedCard.ProtoCard.ClientInfo.CardPlayedUnblockPercent;
                }
                // With earlyExit, the command's sub-step is force-finished after the unblock time.
                if (earlyExit && command != null)
                {
                    FEntityActionSequence finishSequence = new FEntityActionSequence(new FEntityAction[]{
                        new FEntityActionDelay(unblockTime, false),
                        new FEntityActionCallMethod((() => {
                            command.SubStep.ForceFinish(command, 3);
                        }), false),
                    });
                    mSelfPlayerHand.AddAction(finishSequence);
                }
            }
        }
        else if (mEnemyPlayerHand != null && mEnemyPlayerHand.VisPlayer == visPlayer)
        {
            mEnemyPlayerHand.AnimPlayCard(command);
            waitTime = cDefaultNotifyTextMinTimeout;
        }
        return waitTime;
    }

    // Empty string indicates no problems
    public string GetPostDragError(FPoint2 tile)
    {
        // Check order: own tile or missing data gives no error; then off-map, KO, stunned, no
        // action points, and, only with just the start tile held and a moveable unit, the movement
        // errors.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.SimWorld.Map == null ||
            mDragUnit == null)
        {
            return string.Empty;
        }

        if (mDragUnit.GetTilePosition() == tile)
        {
            return string.Empty;
        }

        if (FApp.VisWorld.SimWorld.Map.IsOnMap(tile) == false)
        {
            if (FApp.VisWorld.ErrorOnOffMapDrag)
            {
                return FLoc.Format("PageGame.DragError.CannotMoveOffMap", mDragUnit.VisibleName);
            }
            else
            {
                return string.Empty;
            }
        }

        FVisUnit victimVisUnit = FApp.VisWorld.GetUnitByTile(tile, true);
        // Straight Manhattan distance and real path length are compared against MoveRange
        // separately.
        int baseDistance = mDragUnit.GetTilePosition().ManhattanDistanceTo(tile);
        bool validPath;
        int pathingDistance = mDragUnit.GetPathingDistance(tile, out validPath);

        if (mDragUnit.IsKO)
        {
            return FLoc.Format("PageGame.DragError.KO", mDragUnit.VisibleName);
        }
        else if (mDragUnit.IsStunned)
        {
			return FLoc.Format("PageGame.DragError.Stunned", mDragUnit.VisibleName);
		}
		else if (mDragUnit.ActionPoints <= 0 && mDragUnit.MaximumActionPoints > 0)
        {
            // Signal the no action points hint for the touch screen tutorial
            if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
            {
                FApp.VisWorld.DynamicHints.SignalHintsMessage("NoActionPoints", mDragUnit);
            }
			return FLoc.Format("PageGame.DragError.NoAP", mDragUnit.VisibleName);
		}
		else if (mDragUnitTiles.Count == 1 && mDragUnit.ProtoUnit.Moveable)
		{
			if (mDragUnit.IsRooted)
			{
				return FLoc.Format("PageGame.DragError.Rooted", mDragUnit.VisibleName);
			}
			else if (baseDistance > mDragUnit.MoveRange)
			{
				return FLoc.Format("PageGame.DragError.CannotMoveThatFar", mDragUnit.VisibleName);
			}
			else if (victimVisUnit != null && baseDistance <= mDragUnit.MoveRange)
			{
				// An occupied tile in reach: adjacent while the unit has a minimum range means too
				// close to attack, otherwise the tile is blocked.
				if (baseDistance == 1 && mDragUnit.MinimumRange > 0)
				{
                    if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
                    {
                        FApp.VisWorld.DynamicHints.SignalHintsMessage("TooCloseToAttack", mDragUnit);
                    }
					return FLoc.Format("PageGame.DragError.RangedHeroTooCloseToAttack", mDragUnit.VisibleName);
				}
				else
				{
					return FLoc.Format("PageGame.DragError.TileBlocked", mDragUnit.VisibleName);
				}
			}
			else if (validPath && pathingDistance > mDragUnit.MoveRange)
			{
				return FLoc.Format("PageGame.DragError.CannotMoveThatFar", mDragUnit.VisibleName);
			}
			else if (victimVisUnit != null)
			{
				return FLoc.Format("PageGame.DragError.TileBlocked", mDragUnit.VisibleName);
			}
			else if (validPath == false)
			{
				return FLoc.Format("PageGame.DragError.CannotReachTile", mDragUnit.VisibleName);
			}
        }
        return string.Empty;
    }

    public void ShowPostDragError(FPoint2 tile)
    {
        string errorText = GetPostDragError(tile);
        // The error stays at least 1.5 seconds and at most 5, is not added to the history, and is
        // reported to analytics.
        if (string.IsNullOrEmpty(errorText) == false)
        {
			TurnOnNotifyText(errorText, true, cDefaultNotifyTextMinTimeout, 5f, false);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoPostDragError(FApp.MetaManager, "PostDragError", tile, errorText);
        }
    }

    public void TurnOnNotifyText(int playerID, string v, bool addToHistory = true)
    {
		if (FApp.VisWorld == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null)
		{
			return;
		}
        // The player's name prefix is coloured with their first UI colour; an empty name gives no
        // prefix.
        string teamPrefix = string.IsNullOrEmpty(visPlayer.FriendlyNameWithGuildTag) ? string.Empty : visPlayer.FriendlyNameWithGuildTag + ": ";
        string text = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(visPlayer.ID)) + "'>" + teamPrefix + "</color>" + v;
        TurnOnNotifyText(text, false, cDefaultNotifyTextMinTimeout, 5f, addToHistory);
    }

	// Returns the ID of the notify entry
	public int TurnOnNotifyText(string v, bool isError, float minTimeout, float timeout = 5f, bool addToHistory = false)
	{
        // Entries are only queued here, and UpdateNotifications shows them. Returns -1 when status
        // text is off.
        if (FApp.VisWorld != null && FApp.VisWorld.ShowStatusText == false)
		{
			return -1;
		}

		FNotifyTextEntry newEntry = new FNotifyTextEntry(mNextNotifyID, v, isError, addToHistory, minTimeout, timeout);
		mNotifyQueue.Add(newEntry);
		mNextNotifyID++;
		return newEntry.ID;
	}

	protected void TurnOnNotifyText(FNotifyTextEntry entry)
	{
		if (mNotifyNode == null || mNotifyText == null)
		{
			return;
		}
		if (FApp.VisWorld != null && FApp.VisWorld.ShowStatusText == false)
		{
			return;
		}
		// Shows an entry at once, replacing the current one, and restarts its timer.
		mCurrentNotifyEntry = entry;
		mNotifyText.Text = entry.Text;
		if (entry.IsError)
		{
			mNotifyText.Color = FColorNames.Get("UIError");
		}
		else
		{
			mNotifyText.Color = FColorNames.Get("UIEmphasis");
		}
		if (mNotifyNode.OnStage == false)
		{
			mNotifyNode.SetParent(mUIContainer);
			mNotifyNode.RemoveAllActions();
		}
		else
		{
			mNotifyNode.RemoveAllActions();
		}

        if (FVisHand.IsFakeDragPlatform())
        {
            if (GetControlPlayerGoingRight() || FApp.PlayerData.FlipTable)
            {
                mNotifyNode.DockOutside(mTable, OuterDock.Top, mNotifyNodeSize);
            }
            else
            {
                mNotifyNode.DockOutside(mTable, OuterDock.BottomLeft, mNotifyNodeSize);
            }
        }
        else
        {
			// Move 126 pixels while the objective panel is shown
			int moveUpFor2016ObjectivePanel = 0;
			if (mObjectivePanel.OnStage)
			{
				moveUpFor2016ObjectivePanel = -18 * 7;
			}

            if (GetControlPlayerGoingRight())
            {
                mNotifyNode.DockInside(mUIContainer, InnerDock.Bottom, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
            else
            {
                mNotifyNode.DockInside(mUIContainer, InnerDock.Top, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
        }
		// The alpha fades in over 0.25 seconds while the scale overshoots to 1.55 and settles back
		// to 1 over 0.1 seconds.
		mNotifyNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mNotifyNode.Alpha, 1, GoEaseType.ElasticOut));

		mNotifyNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mNotifyNode.Scale, 1.55f, GoEaseType.ElasticOut),
			new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1.55f, 1, GoEaseType.CubicOut)}));
		mNotifyTimout = 0;
        // Only non-error entries flagged for history go to the log.
        if (entry.IsError == false && mHistory != null && entry.AddToHistory)
        {
            mHistory.AddOutput(entry.Text);
        }
	}

    public void TurnOffNotifyText()
    {
    	// The current entry is dropped even if the node is already off stage. Otherwise the node
    	// fades and shrinks over 0.25 seconds, then detaches.
    	mCurrentNotifyEntry = null;
    	if (mNotifyNode == null || mNotifyNode.Parent == null)
    	{
    		return;
    	}
		mNotifyNode.RemoveAllActions();
		mNotifyNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mNotifyNode.Alpha, 0, GoEaseType.CubicOut));
		mNotifyNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mNotifyNode.Scale, 0, GoEaseType.CubicOut),
			new FEntityActionCallMethod((() => {
				mNotifyNode.Unparent();
			}), false),
		}));
		mNotifyTimout = 0;
    }

	public void CancelNotifyText(int id)
	{
		// The current entry is taken down, and a queued one is removed. An unknown ID does
		// nothing.
		if (mCurrentNotifyEntry != null && mCurrentNotifyEntry.ID == id)
		{
			TurnOffNotifyText();
		}
		else
		{
			for (int index = 0; index < mNotifyQueue.Count; index++)
			{
				if (mNotifyQueue[index].ID == id)
				{
					mNotifyQueue.RemoveAt(index);
					break;
				}
			}
		}
	}

	protected void LoadNextNotifyText()
	{
		// Entries with empty text are removed without being shown; an empty queue hides the text.
		if (mNotifyQueue != null && mNotifyQueue.Count > 0)
		{
			if (FCoreUtil.Valid(mNotifyQueue[0].Text))
			{
				TurnOnNotifyText(mNotifyQueue[0]);
			}
			mNotifyQueue.RemoveAt(0);
		}
		else
		{
			TurnOffNotifyText();
		}
	}

	protected void UpdateNotifications(float deltaTime)
	{
		// The current entry stays up for its maximum timeout when alone, but only its minimum when
		// others wait. With minimum 1.5 and maximum 5, a lone entry shows 5 seconds; one queued at
		// 2 seconds takes over the next frame.
		if (mCurrentNotifyEntry != null)
		{
			mNotifyTimout += deltaTime;

			// If there are more things in queue, close the existing one at Min timeout, otherwise use the max timeout
			float minThingToCheck = mCurrentNotifyEntry.MaxTimeout;
			if (mNotifyQueue.Count > 0)
			{
				minThingToCheck = mCurrentNotifyEntry.MinTimeout;
			}
			if (mNotifyTimout >= minThingToCheck)
			{
				LoadNextNotifyText();
			}
		}
		else if (mNotifyQueue.Count > 0)
		{
			LoadNextNotifyText();
		}
	}

    /// <summary>
    /// Unlike notifications, summon text is not queued: it replaces the text at once and docks with
    /// the notify node size.
    /// </summary>
    public void TurnOnSummonText(string v)
    {
        if (FApp.VisWorld != null && FApp.VisWorld.ShowStatusText == false)
		{
			return;
		}
		if (mSummonTextNode == null || mSummonText == null)
		{
			return;
		}

        // Count each unique string sent to TurnOnSummonText
        if (!mSummonTextHistory.ContainsKey(v)) {
            mSummonTextHistory[v] = true;
            ++FFont.DF_GlobalCounter;
        }

		mSummonText.Text = v;
		mSummonText.Color = FColorNames.Get("UIEmphasis");
		if (mSummonTextNode.OnStage == false)
		{
			mSummonTextNode.SetParent(mUIContainer);
		}
        mSummonText.MarkDirtyRecursive();

        if (FVisHand.IsFakeDragPlatform())
        {
            if (GetControlPlayerGoingRight() || FApp.PlayerData.FlipTable)
            {
                mSummonTextNode.DockOutside(mTable, OuterDock.Top, mNotifyNodeSize);
            }
            else
            {
                mSummonTextNode.DockOutside(mTable, OuterDock.BottomLeft, mNotifyNodeSize);
            }
        }
        else
        {
			// Move 126 pixels while the objective panel is shown
			int moveUpFor2016ObjectivePanel = 0;
			if (mObjectivePanel.OnStage)
			{
				moveUpFor2016ObjectivePanel = -18 * 7;
			}

            if (GetControlPlayerGoingRight())
            {
                mSummonTextNode.DockInside(mUIContainer, InnerDock.Bottom, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
            else
            {
                mSummonTextNode.DockInside(mUIContainer, InnerDock.Top, mNotifyNodeSize, 0, moveUpFor2016ObjectivePanel);
            }
        }

        mSummonTextNode.RemoveAllActions();
		mSummonTextNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mSummonTextNode.Alpha, 1, GoEaseType.ElasticOut));

		mSummonTextNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mSummonTextNode.Scale, 1.55f, GoEaseType.ElasticOut),
			new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1.55f, 1, GoEaseType.CubicOut)}));
    }

    public void TurnOffSummonText()
    {
    	if (mSummonTextNode == null)
    	{
    		return;
    	}
		// Fades and shrinks over 0.25 seconds, then detaches.
		mSummonTextNode.RemoveAllActions();
		mSummonTextNode.AddAction(new FEntityActionTweenPropertyToFloat(cBaseFade, "Alpha", mSummonTextNode.Alpha, 0, GoEaseType.CubicOut));
		mSummonTextNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(cBaseFade, "Scale", mSummonTextNode.Scale, 0, GoEaseType.CubicOut),
			new FEntityActionCallMethod((() => {
				mSummonTextNode.Unparent();
			}), false),
		}));
    }

    public void EnableWorldCollider(bool enable)
    {
        if (mWorldCollider == null)
        {
            return;
        }
        // Re-enabling puts the collider back at the bottom of the container's children.
        if (enable && !mWorldCollider.OnStage)
        {
            mWorldCollider.SetParent(mUIContainer);
            mWorldCollider.MoveToBottom();
        }
        else if (!enable && mWorldCollider.OnStage)
        {
            mWorldCollider.Unparent();
        }
    }


	public void AddTaunt(int playerID, string tauntName)
	{
		if (FApp.VisWorld == null)
		{
			return;
		}

        // Taunts from muted players other than the control player are dropped.
        if (mHistory != null && mHistory.MutedOn && playerID != FApp.VisWorld.ControlPlayerID)
        {
            return; // they are muted
        }

		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null || visPlayer.SimPlayer == null)
		{
			return;
		}

        string tauntNameStringCode = "Taunt.VisibleName." + tauntName;
        // The taunt is always logged. The bubble is skipped when the history log is forced open.
        AddToHistoryLog(playerID, FLoc.GetString(tauntNameStringCode, false), false);

        if (mHistory.ForceStayOpen)
        {
            // The history log is forced open, so no bubbles above the players' heads
            return;
        }

		FDialogBubbleData data = new FDialogBubbleData();
		data.SimIDs = new List<FSimID>();
		data.SimIDs.Add(visPlayer.SimPlayer.SimID);
		data.Duration = 2.0f;
        // The string code is stored rather than the text; the bubble is built from this data
        // later.
        data.Text = tauntNameStringCode;
        data.Taunt = true;
		QueueDialogBubbleData(data);
	}

	public void AddToHistoryLog(int playerID, string v, bool showLog = true)
	{
		if (mHistory == null)
		{
			return;
		}
		if (FApp.VisWorld == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null)
		{
			return;
		}
		// Prefixes the player's coloured name; showLog also opens the log.
		string fullText = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(visPlayer.ID)) + "'>" + visPlayer.FriendlyNameWithGuildTag + ": </color>" + v;
		mHistory.AddOutput(fullText, Color.white, false);
		if (showLog)
		{
			mHistory.TurnOn(true, true);
		}
	}

	public void AddToHistoryLog(FVisUnit visUnit, string v, bool showLog)
	{
		if (mHistory == null)
		{
			return;
		}
		if (FApp.VisWorld == null)
		{
			return;
		}
		if (visUnit == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(visUnit.PlayerID);
		if (visPlayer == null)
		{
			return;
		}
		// Prefixes the unit's visible name in its owner's colour.
		string fullText = "<color hex='" + FUtil.HexFromColor(FApp.VisWorld.GetPlayerUIColor1(visPlayer.ID)) + "'>" + visUnit.VisibleName + ": </color>" + v;
		mHistory.AddOutput(fullText, Color.white, false);
		if (showLog)
		{
			mHistory.TurnOn(true, true);
		}
	}

	public void AddToHistoryLog(string v, bool showLog = true)
	{
		if (mHistory == null)
		{
			return;
		}
		// Adds text as given, in white.
		mHistory.AddOutput(v, Color.white, false);
		if (showLog)
		{
			mHistory.TurnOn(true, true);
		}
	}

    public virtual void HandleHistoryScreenCollider(FUICollider collider, FTouch touch)
    {
		mHistory.TurnOff();
    }

    public void TurnOnHistoryScreenCollider()
    {
    	mHistoryScreenCollider.SetParent(mUIContainer);
    }

    public void TurnOffHistoryScreenCollider()
    {
		mHistoryScreenCollider.Unparent();
    }

	public void ShowChat(int playerID, string v, bool showHistory = true)
	{
		if (mHistory == null)
		{
			return;
		}
		if (FApp.VisWorld == null)
		{
			return;
		}
		FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(playerID);
		if (visPlayer == null)
		{
			return;
		}
		// Looks up the player, then goes on to the FVisPlayer overload.
		ShowChat(visPlayer, v, showHistory);
	}

	public void ShowChat(FVisPlayer fromPlayer, string v, bool showHistory = false)
	{
		if (mHistory == null || fromPlayer == null)
		{
			return;
		}

		AddToHistoryLog(fromPlayer.ID, v, showHistory);

        // The bubble is skipped when the history log is forced open; the chat line is always
        // logged.
        if (!mHistory.ForceStayOpen)
        {
            DisplayChatBubbleForPlayer(fromPlayer, v);
        }
	}

    public void DisplayChatBubbleForPlayer(FVisPlayer visPlayer, string text)
    {
        if (FApp.VisWorld == null || visPlayer == null || visPlayer.SimPlayer == null)
        {
            return;
        }

        FDialogBubbleData newData = new FDialogBubbleData();
        newData.SimIDs = new List<FSimID>();
        
        newData.SimIDs.Add(visPlayer.SimPlayer.SimID);
        // Bubble seconds are ceil(1 + length / 51.2); a 100 character message stays 3 seconds.
        newData.Duration = Mathf.CeilToInt(1.0f + text.Length / 51.2f); // Guessing size of chat bubble based on account of min 51 chars fits in 2 lines
        newData.Text = text;
        newData.Taunt = false;
        // Chat text is shown as typed, without localisation.
        newData.ShouldLocalize = false;
        QueueDialogBubbleData(newData);
    }
    
    /// <summary>
    /// Bypasses the queue: the error replaces the current notification at once with 3-second
    /// timeouts and plays the fail sound. The replaced entry is not shown again.
    /// </summary>
    public int ShowError(string v, bool verbose = false)
    {
        FApp.SoundManager.PlaySoundSet("UIFail");
        FNotifyTextEntry entry = new FNotifyTextEntry(mNextNotifyID, v, true, false, 3.0f, 3.0f);
        mNextNotifyID++;

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoShowError(FApp.MetaManager, "ShowError", v);

        TurnOnNotifyText(entry);
        return entry.ID;
    }

    public int ShowSummonCardError(FSimCard simCard, CanPlayCardResults cardResults, FSimTargetData parms = null, bool setErrorNotifyID = true)
    {
        string error = string.Empty;
        switch(cardResults)
        {
            case(CanPlayCardResults.FailCost):
                error = FLoc.Format("PageGame.CardPlayFailure.Cost", FLocUtil.VisibleName(simCard.ProtoCard), simCard.Cost);
                break;
            case(CanPlayCardResults.FailPop):
                error = FLoc.Format("PageGame.CardPlayFailure.Pop", FLocUtil.VisibleName(simCard.ProtoCard), simCard.Player.PopCap.Value);
                if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
                {
                    FApp.VisWorld.DynamicHints.SignalHintsMessage("PopCapped");
                }
                break;
            case(CanPlayCardResults.FailNotTurn):
                error = FLoc.Format("PageGame.CardPlayFailure.NotTurn", FLocUtil.VisibleName(simCard.ProtoCard));
                break;
            case(CanPlayCardResults.FailInvalidTarget):
                if(simCard.ProtoCard.GetNumberTargetReqs(false) > 0)
                {
                    // Gear cards name the gear kind that failed and send a GearTypeMismatch hint.
                    // A heal on a unit at full health says the target is not damaged.
                    if (simCard.IsTag("GearCard", null) == true)
                    {
                        if(simCard.IsTag("GearSword", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearSword", FLocUtil.VisibleName(simCard.ProtoCard));                            
                            
                        }
                        else if(simCard.IsTag("GearHammer", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearHammer", FLocUtil.VisibleName(simCard.ProtoCard));
                        }                       
                        else if(simCard.IsTag("GearBow", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearBow", FLocUtil.VisibleName(simCard.ProtoCard));
                        }
                        else if(simCard.IsTag("GearStaff", null) == true)
                        {
                            error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.GearStaff", FLocUtil.VisibleName(simCard.ProtoCard));
                        }                        
                        if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
                        {
                            FApp.VisWorld.DynamicHints.SignalHintsMessage("GearTypeMismatch", simCard);
                        }
                    }
                    else if(parms != null && FApp.VisWorld != null && simCard.IsTag("HealCard", null) == true)
                    {
                       
                        FSimUnit healTarget = parms.GetTargetAsUnit(0, simCard.SimWorld);
                        if (healTarget != null && healTarget.Hitpoints >= healTarget.MaximumHitpoints.Value)
                        {
                            FVisUnit visTarget = FApp.VisWorld.GetVisUnit(healTarget.ID);
                            if(visTarget != null)
                            {
                                error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget.NotDamaged", visTarget.VisibleName);
                            }
                            
                        }

                    }
                    
                    // Any targeted failure without a more specific text falls back to the general
                    // invalid-target message.
                    if (string.IsNullOrEmpty(error))
                    {
                        error = FLoc.Format("PageGame.CardPlayFailure.InvalidTarget", FLocUtil.VisibleName(simCard.ProtoCard));
                    }
                }
                else
                {
                    error = FLoc.Format("PageGame.CardPlayFailure.CouldNotFindTargets", FLocUtil.VisibleName(simCard.ProtoCard));
                }
                break;
            case(CanPlayCardResults.FailCouldNotFindTargets):
                error = FLoc.Format("PageGame.CardPlayFailure.CouldNotFindTargets", FLocUtil.VisibleName(simCard.ProtoCard));
                break;
            case(CanPlayCardResults.FailInvalidTargetUnitIsVeiled):
                error = FLoc.GetString("PageGame.CardPlayFailure.TargetIsVeiled");
                break;
            case(CanPlayCardResults.FailAlreadyPlayedPower):
                error = FLoc.Format("PageGame.CardPlayFailure.AlreadyPlayedPower", FLocUtil.VisibleName(simCard.ProtoCard));
                break;
            case (CanPlayCardResults.FailNoSession):
                error = FLoc.GetString("PageGame.CardPlayFailure.NoSession");
                break;
        }

        if (string.IsNullOrEmpty(error))
        {
            return -1;
        }
        
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoSummonCardError(FApp.MetaManager, "SummonCardError", simCard, error);

        int notifyID = ShowError(error, false);
        if (setErrorNotifyID)
        {
            mErrorNotifyID = notifyID;    
        }
        return notifyID;
    }

    public bool IsTextEntryOn()
    {
        // True only while this page is on stage and the open history log is in chat mode.
        if (OnStage == false) return false;

        if (mHistory != null && mHistory.OnStage)
        {
            return mHistory.IsChatOn;
        }

        return false;
    }

    public void UpdateObjective(string objectiveString, string objectiveHint, bool locStrings = true)
    {
        // The panel is attached except in pregame. Strings are treated as localisation keys unless
        // locStrings is false.
        bool showPanel = true;
        FVisPlayer visPlayer = null;
        if (FApp.VisWorld != null)
        {
            visPlayer = FApp.VisWorld.ControlVisPlayer;
            if (FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.IsPregame)
            {
                showPanel = false;
            }
        }
        if (showPanel &&
            !mObjectivePanel.OnStage)
        {
            mObjectivePanel.SetParent(mUIContainer);
        }
        
        string objText = string.Empty;
        if (string.IsNullOrEmpty(objectiveString) == false)
        {
            if (locStrings)
            {
                objText = FLoc.GetString(objectiveString);
            }
            else
            {
                objText = objectiveString;
            }
        }
        
        string objHintText = string.Empty;
        if (string.IsNullOrEmpty(objectiveHint) == false)
        {
            if (locStrings)
            {
                objHintText = FLoc.GetString(objectiveHint);
            }
            else
            {
                objHintText = objectiveHint;
            }
        }
        
        mObjectivePanel.SetObjectiveText(visPlayer, objText, objHintText);
    }

    public void HideHudElements()
    {
        // Each element's visibility is recorded only if not yet recorded, then hidden. The menu
        // hide also disables its buttons.
        if (mElementsVisible.ContainsKey(mTable) == false)
        {
            mElementsVisible.Add(mTable, mTable.Visible);
        }
        mTable.Show(false);
        if (mElementsVisible.ContainsKey(mMenuNode) == false)
        {
            mElementsVisible.Add(mMenuNode, mMenuNode.Visible);
        }
        mMenuNode.Visible = false;
        mPauseButton.Enable(false);
        mCardHistoryButton.Enable(false);

        if (mElementsVisible.ContainsKey(mHintButton) == false)
        {
            mElementsVisible.Add(mHintButton, mHintButton.Visible);
        }
        mHintButton.Visible = false;
        mHintButton.Enable(false);

        if (mElementsVisible.ContainsKey(mSelfPlayerHand) == false)
        {
            mElementsVisible.Add(mSelfPlayerHand, mSelfPlayerHand.Visible);
        }
        mSelfPlayerHand.Show(false);
        if (mElementsVisible.ContainsKey(mLeftPlayerStatusPanel) == false)
        {
            mElementsVisible.Add(mLeftPlayerStatusPanel, mLeftPlayerStatusPanel.Visible);
        }
        mLeftPlayerStatusPanel.Show(false);
        if (mElementsVisible.ContainsKey(mEnemyPlayerHand) == false)
        {
            mElementsVisible.Add(mEnemyPlayerHand, mEnemyPlayerHand.Visible);
        }
        mEnemyPlayerHand.Show(false);
        if (mElementsVisible.ContainsKey(mRightPlayerStatusPanel) == false)
        {
            mElementsVisible.Add(mRightPlayerStatusPanel, mRightPlayerStatusPanel.Visible);
        }
        mRightPlayerStatusPanel.Show(false);
        if (mElementsVisible.ContainsKey(mObjectivePanel) == false)
        {
            mElementsVisible.Add(mObjectivePanel, mObjectivePanel.Visible);
        }
        mObjectivePanel.Show(false);
        if (mElementsVisible.ContainsKey(mTurnButton) == false)
        {
            mElementsVisible.Add(mTurnButton, mTurnButton.Visible);
        }
        mTurnButton.Show(false);
        if (mElementsVisible.ContainsKey(mTurnTimer) == false)
        {
            mElementsVisible.Add(mTurnTimer, mTurnTimer.Visible);
        }
        mTurnTimer.Show(false);

        if (mElementsVisible.ContainsKey(mHistory) == false)
        {
            mElementsVisible.Add(mHistory, mHistory.Visible);
        }
        mHistory.Visible = false;
    }

    public void ShowHudElements()
    {
        // While the rewards page is on stage nothing is restored and the snapshot is kept.
        if (FApp.HUD.PageRewards != null && FApp.HUD.PageRewards.OnStage)
        {
            return;
        }
        
        if (mElementsVisible.ContainsKey(mTable))
        {
            mTable.Show(mElementsVisible[mTable]);
        }
        
        if (mElementsVisible.ContainsKey(mMenuNode))
        {
            // The menu's saved visibility also decides whether the pause and card-history buttons
            // are enabled.
            mMenuNode.Visible = mElementsVisible[mMenuNode];
            mPauseButton.Enable(mElementsVisible[mMenuNode]);
            mCardHistoryButton.Enable(mElementsVisible[mMenuNode]);
        }

        if (mElementsVisible.ContainsKey(mHintButton))
        {
            mHintButton.Visible = mElementsVisible[mHintButton];
            mHintButton.Enable(mElementsVisible[mHintButton]);
        }


        if (mElementsVisible.ContainsKey(mSelfPlayerHand))
        {
            mSelfPlayerHand.Show(mElementsVisible[mSelfPlayerHand]);
        }
        if (mElementsVisible.ContainsKey(mLeftPlayerStatusPanel))
        {
            mLeftPlayerStatusPanel.Show(mElementsVisible[mLeftPlayerStatusPanel]);
        }
        if (mElementsVisible.ContainsKey(mEnemyPlayerHand))
        {
            mEnemyPlayerHand.Show(mElementsVisible[mEnemyPlayerHand]);
        }
        if (mElementsVisible.ContainsKey(mRightPlayerStatusPanel))
        {
            mRightPlayerStatusPanel.Show(mElementsVisible[mRightPlayerStatusPanel]);
        }
        if (mElementsVisible.ContainsKey(mTurnButton))
        {
            mTurnButton.Show(mElementsVisible[mTurnButton]);
        }
        if (mElementsVisible.ContainsKey(mTurnTimer))
        {
            mTurnTimer.Show(mElementsVisible[mTurnTimer]);
        }
        if (mElementsVisible.ContainsKey(mObjectivePanel))
        {
            mObjectivePanel.Show(mElementsVisible[mObjectivePanel]);
        }
        if (mElementsVisible.ContainsKey(mHistory))
        {
            mHistory.Visible = mElementsVisible[mHistory];
        }

        // The snapshot is cleared so the next hide records afresh.
        mElementsVisible.Clear();
    }

    public void EnableLetterBox(Fix64 fadeTime)
    {
        // Entering twice does nothing. A positive fade animates the bars in; zero adds them at
        // once.
        if (mLetterBoxMode)
        {
            return;           
        }
        
        mLetterBoxMode = true;
        HideHudElements();
        if (fadeTime > Fix64.Zero)
        {
            AnimateLetterboxBars(true, false, (float)fadeTime);
        }
        else
        {
            AddLetterboxBars();
        }
    }

    public void DisableLetterBox(Fix64 fadeTime)
    {
        // With zero fade, RemoveLetterboxBars also restores the HUD, so the second ShowHudElements
        // finds an empty snapshot and does nothing.
        if (fadeTime > Fix64.Zero)
        {
            AnimateLetterboxBars(false, false, (float)fadeTime);
        }
        else
        {
            RemoveLetterboxBars();
        }

        ShowHudElements();
    }

    protected override void RemoveLetterboxBars()
    { 
        base.RemoveLetterboxBars();
        // The letterbox flag is cleared here, after the bars are removed.
        mLetterBoxMode = false;
        ShowHudElements();
    }

    public void UnparentHUD()
    {
        FNode[] elements = new FNode[]
        {
            mTable,
            mMenuNode,
            mCardHistoryButton,
            mSelfPlayerHand,
            mLeftPlayerStatusPanel,
            mEnemyPlayerHand,
            mRightPlayerStatusPanel,
            mObjectivePanel,
            mTurnButton,
            mTurnTimer,
            mVisCardHistory,
            mHintButton
        };

        mHistory.TurnOff();
        mHistory.Unparent();
        
        if(mPanelPlayerInfo != null)
        {
            mPanelPlayerInfo.Unparent();
        }

        if(mVisCardHistory != null)
        {
            mVisCardHistory.HideDetails();
        }

        FRandom _rand = FRandom.Generic;

        // Each element flies 500 pixels outward along its position's direction from the centre
        // over a random 0.3–0.6 seconds, then detaches. A position of (300, 400) gives (0.6, 0.8)
        // and ends near (600, 800). An element at the origin does not move.
        foreach (FNode element in elements)
        {
            Vector2 index = element.Position.normalized;

            float animDur = _rand.RangeFloat(0.3f, 0.6f);

            FEntityActionSequence action = new FEntityActionSequence(
                new FEntityActionSpawn(
                    new FEntityActionTweenPropertyToFloat(animDur, "x", element.Position.x + (index.x * 500f), GoEaseType.BounceIn), 
                    new FEntityActionTweenPropertyToFloat(animDur, "y", element.Position.y + (index.y * 500f), GoEaseType.BounceIn)
                ),
                new FEntityActionCallMethod(element.Unparent)
            );
            element.AddAction(action);
        }

        // Rewards page input is no longer passed through.
        if (FApp.HUD.PageRewards.OnStage)
        {
            FApp.HUD.PageRewards.Passthrough = false;
        }
    }

    public void ShowEndGameChat()
    {
        mHistory.TurnOn(true, true);
        mHistory.DockInside(mUIContainer, InnerDock.BottomRight, mHistory.Size, 0.0f, 20.0f);
        // The log starts one height below its dock and slides up over 1 second; it then stays
        // open.
        float spot = mHistory.y;
        mHistory.y -= mHistory.Extents.size.y;
        mHistory.AddAction(new FEntityActionTweenPropertyToFloat(1.0f, "y", mHistory.y, spot, GoEaseType.SineInOut));
        mHistory.ForceStayOpen = true;
    }

    public void DoPauseGameUI()
    {
        if (mHistory != null)
        {
            mHistory.DoPauseGameUI();
        }        
    }

    public void DoResumeGameUI()
    {
        if (mHistory != null)
        {
            mHistory.DoResumeGameUI();
        }        
    }

    public bool GetCommandsAllowed()
    {
        // Commands are allowed unless the vis world is paused.
        return !FApp.VisWorld.Paused;
    }

    public bool IsAtCommandQueueLimit()
    {
        // Counts how many sim steps the simulation is ahead of the visuals. A negative limit or an
        // unknown vis step means no limit. Limit 3 with StepNumber 10 and vis step 7 gives 3,
        // which is at the limit.
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || (FApp.VisWorld.SimWorld.SubStepManager == null))
        {
            return false;
        }
        
        int maxCommands = FConfig.CommandQueueLimit;
        if (maxCommands < 0)
        {
            return false;
        }
        
        int visCurrentStep = FApp.VisWorld.SimWorld.SubStepManager.VisCurrentSimStepNumber;
        if (visCurrentStep < 0)
        {
            return false;
        }
        
        int diff = FApp.VisWorld.SimWorld.StepNumber - visCurrentStep;
        if (diff >= maxCommands)
        {
            return true;
        }
        return false;
    }

    public void ClearCachedBubbles()
    {
        // Drops waiting bubbles only; a bubble on screen stays.
        mQueuedDialogBubbleData.Clear();
    }

    public void QueueDialogBubbleData(FDialogBubbleData data)
    {
        if (data != null)
        {
            mQueuedDialogBubbleData.Enqueue(data);
        }
    }

    public void CloseBubbles()
    {
        ClearCachedBubbles();
        CleanupDialogBubble();
    }

    /// <summary>
    /// Also the bubble's close callback. It resets the bubble state and pauses local advance only
    /// if the next queued bubble asks for it.
    /// </summary>
    private void CleanupDialogBubble()
    {
        mDialogBubbleDismissed = false;
            
        if (mDialogBubble != null)
        {
            mDialogBubble.RemoveAllActions();
            mDialogBubble.Unparent();
            FNode.Cleanup(mDialogBubble);
            mDialogBubble = null;
        }

        mDialogBubbleVisUnitPosition = Vector3.zero;
        mCurrentDialogBubbleData = null;

        if (FApp.VisWorld != null)
        {
            FApp.VisWorld.PauseLocalAdvance = mQueuedDialogBubbleData.Count > 0 && mQueuedDialogBubbleData.Peek().ShouldPause;
        }
        HandToFontCamera();
    }
    
    public void DismissDialogBubble(bool transientOnly = false)
    {
        // transientOnly leaves modal bubbles alone. Otherwise the bubble transitions out once, and
        // any conversation page closes too.
        if(transientOnly)
        {
            if(mDialogBubble == null || mDialogBubble.Modal == true)
            {
                return;
            }
        }

        if (mDialogBubble != null && mCurrentDialogBubbleData != null && !mDialogBubbleDismissed)
        {
            mDialogBubbleDismissed = true;
            mDialogBubble.TransitionOut();
        }
        
        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (conversationDialog != null)
        {
            conversationDialog.TransitionOut();
        }

        if (FApp.VisWorld != null)
        {
            FApp.VisWorld.PauseLocalAdvance = mQueuedDialogBubbleData.Count > 0 && mQueuedDialogBubbleData.Peek().ShouldPause;
        }
    }

    /// <summary>
    /// Docks the bubble under the left panel, under the right panel (flipped), or above the table
    /// depending on direction; deltaY is the slide distance for TransitionIn. Localised text is
    /// also logged under the speaker.
    /// </summary>
    private void CreateDialogBubbleForNode(FNode panel, int playerID, string speakerVisibleName)
    {        
        float deltaY = 0.0f;
        if (panel == mLeftPlayerStatusPanel)
        {

            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData, CleanupDialogBubble, mCurrentDialogBubbleData.Modal);
            mDialogBubble.SetParent(this);
            
            if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
            }

            mDialogBubble.DockOutside(panel, OuterDock.BottomLeft, mDialogBubble.GetBubbleSize(), cLetterBoxSize, -24.0f);
            mDialogBubble.SetTabLocation(OuterDock.TopLeft, -50.0f, -26.0f, true, true);
            deltaY = 100.0f;
        }
        else if (panel == mRightPlayerStatusPanel)
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData, CleanupDialogBubble, mCurrentDialogBubbleData.Modal);
            mDialogBubble.SetParent(this);
            
            
            if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
            }

            mDialogBubble.DockOutside(panel, OuterDock.BottomRight, mDialogBubble.GetBubbleSize(), -cLetterBoxSize, -24.0f);
            mDialogBubble.FlipBubble(false, true);
            mDialogBubble.SetTabLocation(OuterDock.TopRight, 50.0f, -26.0f, false, true);
            deltaY = 100.0f;
        }
        else if (panel == mTable)
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData, CleanupDialogBubble, mCurrentDialogBubbleData.Modal);
            mDialogBubble.SetParent(this);
            
            if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
            }

            if (GetControlPlayerGoingRight())
            {
                mDialogBubble.DockOutside(panel, OuterDock.TopLeft, mDialogBubble.GetBubbleSize(), cLetterBoxSize, 48.0f);
                mDialogBubble.SetTabLocation(OuterDock.BottomLeft, -50.0f, 26.0f, true, false);
                deltaY = -50.0f;
            }
            else
            {
                mDialogBubble.DockOutside(panel, OuterDock.TopRight, mDialogBubble.GetBubbleSize(), -cLetterBoxSize, 48.0f);
                mDialogBubble.SetTabLocation(OuterDock.BottomRight, 50.0f, 26.0f, false, false);
                deltaY = -50.0f;
            }
        }
        
        // Handle History Log Additions
        if (mCurrentDialogBubbleData.ShouldLocalize)
        {
           string locString = string.Empty;
            if (FApp.OnMobile() && string.IsNullOrEmpty(mCurrentDialogBubbleData.MobileText) == false)
            {
                locString = FLoc.GetString(mCurrentDialogBubbleData.MobileText);
            }
            else
            {
                locString = FLoc.GetString(mCurrentDialogBubbleData.Text);
            }
            if (string.IsNullOrEmpty(locString) == false)
            {
                if (playerID >= 0)
                {
                    AddToHistoryLog(playerID, locString, false);
                }
                else if (string.IsNullOrEmpty(speakerVisibleName) == false)
                {
                    string history = "<color name='UITitle'>" + speakerVisibleName + ": </color>" + locString;
                    AddToHistoryLog(history, false);
                }
            }
        }
        

        // No bubble exists when the panel is none of the three.
        mDialogBubble?.TransitionIn(deltaY);
    }

    private void CreateDialogBubbleForVisUnit(FVisUnit visUnit)
    {
        if (FApp.OnMobile() && string.IsNullOrEmpty(mCurrentDialogBubbleData.MobileText) == false)
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData.MobileText, CleanupDialogBubble, mCurrentDialogBubbleData.Modal);
        }
        else
        {
            mDialogBubble = new FNodeDialogBubble("DialogBubble", mCurrentDialogBubbleData.Text, CleanupDialogBubble, mCurrentDialogBubbleData.Modal);
        }
        // Parented to the HUD stage so the bubble can follow the unit on screen.
        mDialogBubble.SetParent(FApp.HUD.UIStage);
        bool bubbleOnBottom = false;
        SyncVisUnitDialogBubblePosition(mDialogBubble, visUnit, out bubbleOnBottom);
        float yPos = mDialogBubble.y;
        
        // The bubble starts 100 pixels toward the unit at half height and transparent, then grows,
        // fades in and slides to position over 0.2 seconds.
        if (bubbleOnBottom)
        {
            mDialogBubble.y += 100.0f;    
        }
        else
        {
            mDialogBubble.y -= 100.0f;
        }
        
        mDialogBubble.Alpha = 0.0f;
        mDialogBubble.ScaleY = 0.5f;

        if (string.IsNullOrEmpty(mCurrentDialogBubbleData.ClientActionName) == false)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, mCurrentDialogBubbleData.ClientActionName);
        }
        
        FApp.SoundManager.PlaySoundSet("UIBubbleOpen");

        FEntityActionSpawn spawn = new FEntityActionSpawn(new FEntityAction[]
            {
                new FEntityActionTweenPropertyToFloat(0.2f, "ScaleY", 1.0f),
                new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 1.0f),
                new FEntityActionTweenPropertyToFloat(0.2f, "y", yPos)
            });
        mDialogBubble.AddAction(spawn);

        AddToHistoryLog(visUnit, mDialogBubble.Text, false);
    }

    /// <summary>
    /// The bubble goes right of the unit when the unit's world x is below 1, and below it when z is
    /// above 0, with the tab flipped to match. It is then clamped inside 95% of the screen.
    /// </summary>
    protected void SyncVisUnitDialogBubblePosition(FNodeDialogBubble bubble, FVisUnit visUnit, out bool bubbleOnBottom)
    {
        Vector3 visualPosition = visUnit.GetAdjustedVisualPosition();
        mDialogBubbleVisUnitPosition = visualPosition;
        Vector3 worldPosition = visualPosition;
        Vector3 screenPos = FApp.VisWorld.GetScreenPosition(worldPosition);
        Vector2 bubbleSize = bubble.GetBubbleSize();
        
        Vector2 bubbleOffset = new Vector2(-bubbleSize.x * 0.5f - 50.0f, bubbleSize.y + 80.0f);
        
        OuterDock tabDock = OuterDock.BottomRight;
        float tabOffsetX = 50.0f;
        float tabOffsetY = 26.0f;
        bool onRightSide = false;
        bubbleOnBottom = false;

        if (visualPosition.x < 1.0f)
        {
            bubbleOffset.x = bubbleSize.x * 0.5f + 50.0f;
            onRightSide = true;
        }

        if (visualPosition.z > 0.0f)
        {
            bubbleOffset.y = -(bubbleSize.y * 0.5f) - 50.0f;
            bubbleOnBottom = true;
            HandToWorldCamera();
        }
        
        if(onRightSide && bubbleOnBottom)
        {
            tabDock = OuterDock.TopLeft;
            tabOffsetX = -50.0f;
            tabOffsetY = -26.0f;
        }
        else if(onRightSide)
        {
            tabDock = OuterDock.BottomLeft;
            tabOffsetX = -50.0f;
        }
        else
        {
            if(bubbleOnBottom)
            {
                tabDock = OuterDock.TopRight;
                tabOffsetY = -26.0f;
            }
        }
        
        screenPos.x += bubbleOffset.x;
        screenPos.y += bubbleOffset.y;
        
        // With width 1920, leftBorder is -912. A 400-wide bubble centred at -850 reaches -1050, so
        // it moves to -712.
        float leftBorder = -Futile.Screen.HalfWidth * 0.95f;
        float rightBorder = -leftBorder;
        float bottomBorder = -Futile.Screen.HalfHeight * 0.95f;
        float topBorder = -bottomBorder;
        
        if (screenPos.x - bubbleSize.x/2.0f < leftBorder)
        {
            screenPos.x = leftBorder + bubbleSize.x/2.0f;
        }
        else if (screenPos.x + bubbleSize.x/2.0f > rightBorder)
        {
            screenPos.x = rightBorder - bubbleSize.x/2.0f;
        }

        if (screenPos.y - bubbleSize.y/2.0f < bottomBorder)
        {
            screenPos.y = bottomBorder + bubbleSize.y/2.0f;
        }
        else if (screenPos.y + bubbleSize.y/2.0f > topBorder)
        {
            screenPos.y = topBorder - bubbleSize.y/2.0f;
        }
        bubble.DockInside(FApp.HUD.UIStage, InnerDock.Center, bubbleSize, screenPos);
        bubble.SetTabLocation(tabDock, tabOffsetX, tabOffsetY, onRightSide, bubbleOnBottom);
        bubble.SelfResizeExtents();
    }

    /// <summary>
    /// Nothing happens while a conversation page is up. A new bubble is taken from the queue only
    /// when no turn banner or pause page is showing.
    /// </summary>
    public void UpdateDialogBubble(float deltaTime)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (conversationDialog != null)
        {
            return;
        }
        
        if (mDialogBubble == null)
        {
            bool conditionsMet = true;
            if (mPlayerTurn.OnStage || FApp.HUD.PagePause.OnStage || FApp.HUD.PagePauseMini.OnStage)
            {
                conditionsMet = false;
            }
            
            if (conditionsMet && mQueuedDialogBubbleData.Count > 0)
            {
                FDialogBubbleData dialogData = mQueuedDialogBubbleData.Dequeue();
                FApp.VisWorld.PauseLocalAdvance = dialogData.ShouldPause;
                
                // Modal entries or entries without a speaker become conversation pages instead of
                // bubbles.
                if (dialogData.Modal || dialogData.SimIDs == null || dialogData.SimIDs.Count <= 0)
                {
                    CleanupDialogBubble();
                    DisplayConversationBubble(dialogData, null);
                }
                else
                {
                    mCurrentDialogBubbleData = dialogData;
                    mDialogBubbleDismissed = false;
                    mDialogBubbleDuration = 0.0f;
                    
                    if (mCurrentDialogBubbleData.SimIDs[0].IDType == FSimID.IDTypes.Player)
                    {
                        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(mCurrentDialogBubbleData.SimIDs[0].ID);
                        if (visPlayer != null)
                        {
                            
                            // Enemy players, and everyone in pregame, speak from their status
                            // panel; our own player speaks from the table.
                            if (visPlayer != FApp.VisWorld.ControlVisPlayer || FApp.VisWorld.SimWorld.IsPregame)
                            {
                                FVisPlayerStatus statusPanel = GetStatusPanelForPlayer(visPlayer);

                                if (statusPanel != null)
                                {
                                    CreateDialogBubbleForNode(statusPanel, visPlayer.ID, visPlayer.FriendlyNameWithGuildTag);
                                }
                            }
                            else
                            {
                                CreateDialogBubbleForNode(mTable, visPlayer.ID, visPlayer.FriendlyNameWithGuildTag);
                            }
                        }
                    }
                    else if (mCurrentDialogBubbleData.SimIDs[0].IDType == FSimID.IDTypes.Unit)
                    {
                        FVisUnit visUnit = FApp.VisWorld.GetVisUnit(mCurrentDialogBubbleData.SimIDs[0].ID);
                        if (visUnit != null)
                        {
                            CreateDialogBubbleForVisUnit(visUnit);
                        }
                    }

                    // A speaker with no visual or panel gets no bubble; its entry is cleared as a
                    // finished bubble's is, so the pause and current data do not stay behind.
                    if (mDialogBubble == null)
                    {
                        CleanupDialogBubble();
                    }
                }
            }
        }
        else if (mCurrentDialogBubbleData != null)
        {
            // Non-modal bubbles close after their duration; a negative duration never expires.
            // Unit bubbles follow their unit when it moves.
            mDialogBubbleDuration += deltaTime;
            
            if (!mDialogBubble.Modal && mCurrentDialogBubbleData.Duration >= 0 && mDialogBubbleDuration >= mCurrentDialogBubbleData.Duration)
            {
                DismissDialogBubble(false);
            }
            else if(mCurrentDialogBubbleData.SimIDs != null && mCurrentDialogBubbleData.SimIDs.Count > 0)
            {
                if (mCurrentDialogBubbleData.SimIDs[0].IDType == FSimID.IDTypes.Unit)
                {
                    FVisUnit visUnit = FApp.VisWorld.GetVisUnit(mCurrentDialogBubbleData.SimIDs[0].ID);
                    if (visUnit != null && visUnit.GetAdjustedVisualPosition() != mDialogBubbleVisUnitPosition)
                    {
                        bool bubbleOnBottom = false;
                        SyncVisUnitDialogBubblePosition(mDialogBubble, visUnit, out bubbleOnBottom);
                    }
                }
            }
        }
    }

    protected void DisplayIntroDialog()
    {
        // Shows the intro entries one at a time, passing itself as the continue action; the empty
        // list ends in IntroDialogDone.
        if (FApp.VisWorld.IntroBubbleData == null || FApp.VisWorld.IntroBubbleData.Count <= 0)
        {
            IntroDialogDone();
            return;
        }
        FDialogBubbleData diag = FApp.VisWorld.IntroBubbleData[0];
        FApp.VisWorld.IntroBubbleData.RemoveAt(0);
        DisplayConversationBubble(diag, DisplayIntroDialog);
    }

public bool GetHasDialogBubbles()
    {
        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (conversationDialog != null)
        {
            return true;
        }
        
        if (mCurrentDialogBubbleData != null)
        {
            return true;
        }

        if (mQueuedDialogBubbleData.Count > 0)
        {
            return true;
        }
        return false;

    }

    public bool GetHasModalDialogBubble()
    {
        FPageConversationDialog conversationDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;
        if (conversationDialog != null && conversationDialog.Modal)
        {
            return true;
        }
        
        if(mDialogBubble != null && mDialogBubble.Modal)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Normal: taps select units. Summon: a hand card is being targeted. DragUnit: a board unit's
    /// target is being chosen.
    /// </summary>
    public enum Modes
    {
        Normal = 0,
        Summon = 1,
        DragUnit = 2,
    }


    protected void DisplayConversationBubble(FDialogBubbleData bubble, Action continueAction)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.ControlPlayer == null)
        {
            return;
        }

        string playerKey = "";
        Color nameColor = FColorNames.Get("UITitle");
        string botName = "";
        string defaultMessage = "ERROR!!!  Intro dialog not set up correctly!";
        InnerDock position = InnerDock.Center;
        FSimPlayer.Alliances messageAlliance = FSimPlayer.Alliances.Self;
        float offsetX = 0.0f;
        float offsetY = 0.0f;

        // Entries without speakers are resolved from their recipient tags.
        if (bubble.SimIDs == null)
        {
            FSimWorld simWorld = FApp.VisWorld.SimWorld;

            if (simWorld != null)
            {
                List<FSimID> simId = new List<FSimID>();
                bubble.SimIDs = new List<FSimID>();
                simWorld.GetLogicalSimIDs(FRandom.Generic, FSimID.Invalid, FSimID.Invalid, null, bubble.RecipientTags, simId, null, bubble.SimIDs);
            }
        }

        if (bubble.SimIDs != null && bubble.SimIDs.Count > 0)
        {
            // A player speaker docks at the bottom corner matching their panel's direction and
            // uses their avatar and name. Entries without speakers use their own position and
            // offsets.
            if (bubble.SimIDs[0].IDType == FSimID.IDTypes.Player)
            {
                FVisPlayer targetPlayer = FApp.VisWorld.GetVisPlayer(bubble.SimIDs[0].ID);
                FVisPlayerStatus statusPanel = GetStatusPanelForPlayer(targetPlayer);

                if (statusPanel != null && statusPanel.Direction == FVisPlayerStatus.Directions.Left)
                {
                    position = InnerDock.BottomLeft;
                    offsetX = -48.0f;
                }
                else
                {
                    position = InnerDock.BottomRight;
                    offsetX = 16.0f;
                }

                messageAlliance = targetPlayer.SimPlayer.GetAlliance(FApp.VisWorld.ControlPlayer);

                if (statusPanel != null)
                {
                    playerKey = statusPanel.AvatarName;
                }

                if (!FCoreUtil.Valid(playerKey))
                {
                    playerKey = targetPlayer.Avatar;
                }

                botName = targetPlayer.FriendlyNameWithGuildTag;
            }
        }
        else
        {
            position = bubble.Position;
            messageAlliance = FSimPlayer.Alliances.Any;
            offsetX = bubble.OffsetX;
            offsetY = bubble.OffsetY;
        }

        if (FApp.OnMobile() && !String.IsNullOrEmpty(bubble.MobileText))
        {
            defaultMessage = bubble.ShouldLocalize ? FLoc.GetString(bubble.MobileText) : bubble.MobileText;
        }
        else
        {
            defaultMessage = bubble.ShouldLocalize ? FLoc.GetString(bubble.Text) : bubble.Text;
        }

        if (!String.IsNullOrEmpty(bubble.RecipientAvatar))
        {
            playerKey = bubble.RecipientAvatar;
        }

        if (!String.IsNullOrEmpty(bubble.RecipientVisibleName))
        {
            botName = bubble.RecipientVisibleName;
        }

        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            if (!String.IsNullOrEmpty(bubble.RecipientVisibleName))
            {
                string message = "<color name='UITitle'>" + bubble.RecipientVisibleName + ": </color>" + defaultMessage;
                AddToHistoryLog(message);
            }
            else
            {
                // Alliances other than Self and Enemy leave playerID at 0, so the line is logged
                // for player 0.
                int playerID = 0;

                if (messageAlliance == FSimPlayer.Alliances.Self)
                {
                    playerID = FApp.VisWorld.ControlPlayerID;
                }
                else if (messageAlliance == FSimPlayer.Alliances.Enemy)
                {
                    playerID = FApp.VisWorld.SimWorld.GetEnemyPlayerID(FApp.VisWorld.ControlPlayer);
                }

                if (playerID >= 0)
                {
                    AddToHistoryLog(playerID, defaultMessage);
                }
            }
        }

        if (!String.IsNullOrEmpty(bubble.ClientActionName))
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, bubble.ClientActionName);
        }

        FPageConversationDialog pageConversation = new FPageConversationDialog("ConversationDialog");
        pageConversation.SetupData(bubble.Modal, bubble.Duration, playerKey, botName, nameColor, defaultMessage, position, null, offsetX, offsetY, bubble.IsDynamicHint, bubble.DynamicHintName, continueAction);
        FApp.HUD.PushPage(pageConversation, true, false);
    }

    public void GetDialogSafeArea(out float height, out float offset)
    {
        // Height of the screen left between the status panels (170) and the hand (260). On 1080
        // that leaves 650, with an offset of -170.
        float playerStatusHeight = 0.0f;

        if (mLeftPlayerStatusPanel != null)
        {
            playerStatusHeight = 170.0f;
        }

        float handHeight = 260.0f;

        height = Futile.Screen.Size.y - playerStatusHeight - handHeight;
        offset = -playerStatusHeight;
    }

    protected void TurnOnUnitStats()
    {
        // Skipped when unit stats are always shown.
        if (!mUnitStatsOn && !FApp.PlayerData.AlwaysShowUnitStats)
        {
            mUnitStatsOn = true;
            FApp.VisWorld.TurnOnUnitStats();
        }
    }


    protected void TurnOffUnitStats()
    {
        if (mUnitStatsOn)
        {
            mUnitStatsOn = false;
            FApp.VisWorld.TurnOffUnitStats();
        }
    }

    public override void Darken()
    {
        base.Darken();
    }

    public override void UnDarken()
    {
        base.UnDarken();
    }


    public void FlyoffDamage(string font, int fontSize, string text, Color color, Vector2 startPosition, float delay)
    {
        // The label stays hidden at scale and alpha 0 until the delay has passed, then follows the
        // flyoff curves for 1 second and detaches.
        FLabel fx = new FLabel(font, text, fontSize, true, true);
        fx.SetParent(mFlyoffContainer);
        fx.Color = color;
        fx.DockInside(this, InnerDock.Center, 160.0f, 96.0f, startPosition.x, startPosition.y);
        fx.Scale = 0.0f;
        fx.Alpha = 0.0f;

        FEntityActionSequence animation = new FEntityActionSequence(
            new FEntityActionDelay(delay),
            new FEntityActionFNodeAnimation(DamageFlyoffCurves, 1.0f, startPosition, new Vector2(48.0f, 48.0f)),
            new FEntityActionCallMethod(() =>
            {
                fx.Unparent();
            }));
        fx.AddAction(animation);
    }

    public void EnableTurnButtonWait(bool enable)
    {
        mTurnButton.EnableTurnButtonWait(enable);
    }

    /// <summary>
    /// Moves a non-modal conversation dialog off hint targets and waypoints. The current placement
    /// is checked against each keep-out rect; the first overlap moves it to the next dock, and the
    /// next loop pass rechecks there. If every dock overlaps, the original placement is restored.
    /// </summary>
    public void AdjustDialog(FPageConversationDialog pageConversation)
    {
        if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null)
        {
            return;
        }

        // Calculate the areas we should not overlap.
        if (pageConversation != null && !pageConversation.Modal)
        {
            // Only adjust the current dialog box; 
            // we cannot adjust the position of any older ones because they have already transitioned away.
            List<Rect> keepOut = new List<Rect>();

            foreach (var auto in FApp.VisWorld.Triggers.AutoHints)
            {
                if (!auto.TargetTile.IsInvalid)
                {
                    // Each keep-out rect spans the screen positions of the tile point and the
                    // point one unit further along x and z.
                    Vector3 fromA = FApp.VisWorld.GetScreenPosition(new Vector3(auto.TargetTile.x, 0.0f, auto.TargetTile.z));
                    Vector3 toA = FApp.VisWorld.GetScreenPosition(new Vector3(auto.TargetTile.x, 0.0f, auto.TargetTile.z) + new Vector3(1.0f, 0.0f, 1.0f));

                    keepOut.Add(Rect.MinMaxRect(fromA.x, fromA.y, toA.x, toA.y));
                }

                if (auto.HintType == FVisTriggerAutoHint.AutoHintType.UnitCommand)
                {
                    auto.UpdateUnitCommand(FApp.VisWorld, FApp.VisWorld.SimWorld, 0.0f, true);
                }

                if (auto.Waypoints.Count > 0)
                {
                    foreach (var waypoint in auto.Waypoints)
                    {
                        Vector3 fromB = FApp.VisWorld.GetScreenPosition(new Vector3(waypoint.x, 0.0f, waypoint.z));
                        Vector3 toB = FApp.VisWorld.GetScreenPosition(new Vector3(waypoint.x, 0.0f, waypoint.z) + new Vector3(1.0f, 0.0f, 1.0f));

                        keepOut.Add(Rect.MinMaxRect(fromB.x, fromB.y, toB.x, toB.y));
                    }
                }
            }

            // Try the Dock a few times, trying each time with a different corner.
            InnerDock originalPlacement = pageConversation.Placement;
            bool isOverlapping = false;
            bool isInScreen = false;

            foreach (var dock in mDocksToTry)
            {
                for (int ii = 0; ii < keepOut.Count; ++ii)
                {
                    isOverlapping = pageConversation.IsOverlapping(keepOut[ii]);
                    isInScreen = pageConversation.WithinScreen();

                    if (isOverlapping)
                    {
                        pageConversation.UpdatePlacement(dock);
                        break;
                    }
                }

                if (!isOverlapping)
                {
                    break;
                }
            }

            // Put it back where you found it.
            if (isOverlapping)
            {
                pageConversation.UpdatePlacement(originalPlacement);
            }

            // A dialog moved mid-transition restarts its transition in.
            if (pageConversation.Placement != originalPlacement && pageConversation.IsTransitioning)
            {
                pageConversation.StopAllTransitions();
                pageConversation.TransitionIn();
            }
        }
    }


    public bool GetControlPlayerGoingRight()
    {
        // Defaults to true without a control player. Otherwise true when the enemy lies toward +x.
        if ((FApp.VisWorld == null) || (FApp.VisWorld.ControlVisPlayer == null))
        {
            return true;
        }

        if (FApp.VisWorld.GetFaceEnemyDirection(FApp.VisWorld.ControlVisPlayer.ID).x > 0)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Rebuilds the collider's tooltip from the lines the other overload produces.
    /// </summary>
    public void BuildPlayerPopup(int playerID, FUICollider collider, bool self)
    {
        List<FUITooltipLine> tooltipLines = new List<FUITooltipLine>();
        BuildPlayerPopup(playerID, self, tooltipLines);

        collider.ClearTooltip();

        for (int ii = 0; ii < tooltipLines.Count; ++ii)
        {
            collider.AddCustomTooltipTextLine(tooltipLines[ii]);
        }
    }


    public void BuildPlayerPopup(int playerID, bool self, List<FUITooltipLine> lines)
    {
        FVisWorld visWorld = FApp.VisWorld;

        if (visWorld == null)
        {
            return;
        }

        if (visWorld.SimWorld == null)
        {
            return;
        }

        FVisPlayer player = visWorld.GetVisPlayer(playerID);

        if (player == null)
        {
            return;
        }

        FSimPlayer simPlayer = player.SimPlayer;

        if (simPlayer == null)
        {
            return;
        }

        // Lines: name, guild when set, rank when known, deck name for self, and pile counts
        // outside pregame.
        lines.Add(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.PlayerName", player.VisibleNameWithGuildTag), false, false, "DefaultStyleLight", 36.0f, FApp.VisWorld.GetPlayerUIColor1(player.ID), HorizSide.CenterX));
        if (!String.IsNullOrEmpty(player.GuildName))
        {
            lines.Add(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.PlayerGuildName", player.GuildName), false, false, "DefaultStyleLight", 36.0f, FApp.VisWorld.GetPlayerUIColor1(player.ID), HorizSide.CenterX));
        }

        int currentRank = -1;
        int topRank = 0;
        bool isChampion = false;
        TangoMeta.FMeta.GetRank(player.RankedScore, out currentRank, out topRank, out isChampion);

        if (currentRank >= 0)
        {
            string rankString = String.Empty;
            Color rankColor = Color.white;

            if (isChampion)
            {
                rankString = FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion.True.Title") + ": " + currentRank;
                rankColor = FColorNames.Get("ChampionRank");
            }
            else
            {
                rankString = FLoc.GetString("PageBlade.NameNode.RankStatus.IsChampion.False.Title") + ": " + currentRank;
                rankColor = FColorNames.Get("SeasonRank");
            }

            lines.Add(new FUITooltipLine(rankString, false, false, "DefaultStyleLight", 36.0f, rankColor, HorizSide.CenterX));
        }

        if (self && !String.IsNullOrEmpty(player.DeckName))
        {
            string deckName = player.DeckName;
            // The deck name is shown translated when it is a localisation key, otherwise as
            // stored.
            string locTestDeckName = FLoc.GetString(deckName, true);

            if (!String.IsNullOrEmpty(locTestDeckName))
            {
                deckName = locTestDeckName;
            }

            lines.Add(new FUITooltipLine(FLoc.Format("PageGame.PlayerStatus.DeckName", deckName), false, false, "DefaultStyleLight", 36.0f, FApp.VisWorld.GetPlayerUIColor1(player.ID), HorizSide.CenterX));
        }

        if (!visWorld.SimWorld.IsPregame)
        {
            string cardsInDrawPile = FLoc.Format("PageGame.PlayerStatus.CardsInDrawPile", player.NumberCardsInDrawPile);
            string cardsPlayed = FLoc.Format("PageGame.PlayerStatus.CardsPlayed", player.NumberCardsPlayed);

            lines.Add(new FUITooltipLine(cardsInDrawPile, false, false, "DefaultStyleLight", 36.0f, FUI.Colors.UIBody, HorizSide.CenterX));
            lines.Add(new FUITooltipLine(cardsPlayed, false, false, "DefaultStyleLight", 36.0f, FUI.Colors.UIBody, HorizSide.CenterX));
        }
    }


    public void HandToWorldCamera()
    {
        // Works through FApp.PageVisWorld, so it affects whichever page FApp holds.
        if ((FApp.PageVisWorld != null) && (FApp.PageVisWorld.SelfPlayerHand != null))
        {
            FApp.PageVisWorld.SelfPlayerHand.MoveHandToGameCamera(true);
        }
    }

    public void HandToFontCamera()
    {
        if ((FApp.PageVisWorld != null) && (FApp.PageVisWorld.SelfPlayerHand != null))
        {
            FApp.PageVisWorld.SelfPlayerHand.MoveHandToFrontCamera();
        }
    }


    protected void SyncTurnButton2()
    {
        // Without a turn player, or once the game is over, the button and timer are detached;
        // otherwise the button syncs itself.
        if ((FApp.VisWorld == null) || (FApp.VisWorld.TurnPlayer == null) || (FApp.VisWorld.GameOver))
        {
            if (mTurnButton.OnStage)
            {
                mTurnButton.Unparent();
            }

            if (mTurnTimer.OnStage)
            {
                mTurnTimer.Unparent();
            }

            return;
        }

        mTurnButton.SyncTurnButton();
    }


    public void HandleTurnButton()
    {
        if ((FApp.VisWorld == null) || (FApp.VisWorld.ControlVisPlayer == null) || (FApp.VisWorld.SimWorld == null) || (FApp.PageVisWorld == null))
        {
            return;
        }

        // Outside our turn the button only plays the fail sound; at the command queue limit it
        // does nothing.
        if (!FApp.VisWorld.IsControlPlayersTurn())
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        if (IsAtCommandQueueLimit())
        {
            return;
        }

        if (mSelfPlayerHand != null)
        {
            SelfPlayerHand.UnselectCard();
        }

        bool canMove = false;
        bool hasMana = false;
        FApp.VisWorld.ControlVisPlayer.CanDoMoreOnTurn(false, out canMove, out hasMana);

        // The unspent-mana warning is kept only when next turn's income would overflow the cap.
        // With 3 mana, 4 per turn and cap 10, 7 fits and there is no warning; with 8, 12 overflows
        // and the warning is kept.
        if (FApp.VisWorld.ControlVisPlayer.Mana + FApp.VisWorld.ControlVisPlayer.ManaPerTurn <= FApp.VisWorld.ControlVisPlayer.ManaCap)
        {
            hasMana = false;
        }

        // With warnings on, a player who can still move or play sees a yes/no dialog; otherwise
        // the turn ends at once.
        if (FApp.PlayerData.WarnUnfinishedTurns && !FApp.VisWorld.IgnoreWarnTurnEnd)
        {
            // Warn player that they haven't finished moving and summoning.
            if (canMove || hasMana)
            {
                string turnWarning = String.Empty;

                if (canMove && hasMana)
                {
                    turnWarning = FLoc.GetString("PageGame.WarnUnfinishedTurns.Details.MovesCards");
                }
                else if (canMove)
                {
                    turnWarning = FLoc.GetString("PageGame.WarnUnfinishedTurns.Details.Moves");
                }
                else
                {
                    turnWarning = FLoc.GetString("PageGame.WarnUnfinishedTurns.Details.Cards");
                }

                mConfirmEndTurnDialogOpen = true;

                FPageOkDialog page = new FPageOkDialog("UnfinishedTurnDialog");
                page.SetupBackground();
                page.SetupText(FLoc.GetString("PageGame.WarnUnfinishedTurns.Title"), turnWarning);
                page.SetupTextJustification(Sides.CenterX, Sides.CenterY);
                // Yes, no and both keyboard shortcuts also save player data if the never-remind
                // toggle changed.
                page.SetupDoubleButton(FLoc.GetString("YesButton"),
                    () => { ConfirmTurnButton(); CheckSavePlayerData(); }, // OK Action
                    FLoc.GetString("NoButton"),
                    () => { CancelTurnButton(); CheckSavePlayerData(); }, // Cancel Action
                    () => { ConfirmTurnButton(); CheckSavePlayerData(); }, // Left keyboard shortcut button (yes)
                    () => { CancelTurnButton(); CheckSavePlayerData(); }); // Right keyboard shortcut button (no)
                page.SetupToggleButton(FLoc.GetString("NeverRemindAgain"), "ToggleReminds", 36.0f, 400.0f, 10.0f, false, HandleToggleWarnUnfinishedTurnsButton);
                page.TransitionStyle = FUIPage.TransitionStyles.Fade;
                page.Finish();
                FApp.HUD.PushPage(page, true, false);
            }
            else
            {
                ConfirmTurnButton();
            }
        }
        else
        {
            ConfirmTurnButton();
        }
    }


    protected void HandleToggleWarnUnfinishedTurnsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Flips the setting at once; the save happens when the dialog is answered.
        FApp.PlayerData.WarnUnfinishedTurns = !FApp.PlayerData.WarnUnfinishedTurns;

        mNeedSavePlayerData = true;
    }


    protected void CancelTurnButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mConfirmEndTurnDialogOpen = false;
    }

    protected void ConfirmTurnButton()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mConfirmEndTurnDialogOpen = false;

        if (mSelfPlayerHand != null)
        {
            mSelfPlayerHand.UnselectCard();
        }

        // The control player's wait time goes into the end-turn command and analytics.
        Fix64 waitTime = Fix64.Zero;
        FVisPlayer visPlayer = FApp.VisWorld.GetVisPlayer(FApp.VisWorld.ControlPlayerID);

        if (visPlayer != null)
        {
            waitTime = visPlayer.WaitTime;
        }

        if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventEndTurn(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID, waitTime);
        }

        FCoreUtil.Log("FPageVisWorld:ConfirmTurnButton - sending FSimCommandEndTurn for playerID = " + FApp.VisWorld.ControlPlayerID);
        FSimCommandEndTurn command = new FSimCommandEndTurn(FApp.VisWorld.ControlPlayerID, waitTime, false);
        FApp.VisWorld.SendSimCommand(command);
        TurnOffNotifyText();

        // Kick off the Turn Button.
        mTurnButton.ConfirmTurnButton();

        // Immediately turn it back on.
        mTurnButton.RemoveAllActions();
        // Resets the scale the removed tweens may have left.
        mTurnButton.Scale = 1.0f;

        // Turn off the timer looks?
        if (mTurnTimer.OnStage)
        {
            mTurnTimer.Unparent();
        }
    }

    protected void CheckSavePlayerData()
    {
        if (mNeedSavePlayerData)
        {
            FApp.PlayerData.Save();
            mNeedSavePlayerData = false;
        }
    }

    public bool TryRemoveDynamicHintDialog()
    {
        FPageConversationDialog pageConversation = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;

        // Closes a dynamic-hint conversation not already transitioning, and reports it closed to
        // DynamicHints. Returns whether one was closed.
        if ((pageConversation != null) && pageConversation.IsDynamicHint && !pageConversation.IsTransitioning)
        {
            if (FApp.VisWorld != null && FApp.VisWorld.DynamicHints != null)
            {
                pageConversation.SetCloseAction(() => { FApp.VisWorld.DynamicHints.NotifyDialogClosedSuccessfully(pageConversation.DynamicHintName); });
            }

            pageConversation.TransitionOut();
            return true;
        }

        return false;
    }


    public void ClearHintQueue()
    {
        if (mQueuedHints != null)
        {
            mQueuedHints.Clear();
        }
    }


    public bool QueueHint(FDynamicHint hint)
    {
        if (hint == null)
        {
            return false;
        }

        // Duplicates are refused. New hints go to the front and are told they are queued.
        if (mQueuedHints.Contains(hint))
        {
            return false;
        }

        hint.NotifyHintGetsQueued();

        mQueuedHints.Insert(0, hint);

        return true;
    }


    public void RemoveHintFromQueue(FDynamicHint hint)
    {
        if (hint == null)
        {
            return;
        }

        if (!mQueuedHints.Contains(hint))
        {
            return;
        }

        hint.NotifyHintGetsDequeued();

        mQueuedHints.Remove(hint);

        // Removing the last hint detaches the hint button.
        if (mQueuedHints.Count == 0)
        {
            mHintButton.Unparent();
        }
    }


    protected void DumpQueuedHintsStatus()
    {
    }


    protected void UpdateHints()
    {
        // Has a select were there were choices?
        if (mPlayerTurn.HasParent)
        {
            return;
        }

        if (!GameStarted)
        {
            return;
        }

        if ((FApp.VisWorld == null) || (FApp.VisWorld.SimWorld == null) || (FApp.VisWorld.SimWorld.IsPregame))
        {
            return;
        }

        if (mPlayerTurn.HasParent || FApp.VisWorld.SimWorld.IsVisCommandWithTypePending(FVisCommand.CommandTypes.Select))
        {
            return;
        }

        if (FApp.VisWorld.VisCommandQueue != null && FApp.VisWorld.VisCommandQueue.IsVisCommandWithTypePending(FVisCommand.CommandTypes.Select))
        {
            return;
        }

        // Are Hints turned off?
        if (!FApp.PlayerData.GameplayHints)
        {
            return;
        }

        // Don't show the button in certain scenarios (else if for logging).
        if (mQueuedHints.Count <= 0)
        {
            return;
        }

        // Is it already pulsing?  Don't process further.
        if (mHintButton.OnStage)
        {
            return;
        }

        if (FApp.VisWorld.GameOver)
        {
            mHintButton.Unparent();
            return;
        }

        FPageConversationDialog convoModalDialog = FApp.HUD.PageStack.Find(p => p is FPageConversationDialog) as FPageConversationDialog;

        // A modal conversation that is not a hint removes the button.
        if ((convoModalDialog != null) && convoModalDialog.Modal && !convoModalDialog.IsDynamicHint)
        {
            mHintButton.Unparent();
            return;
        }

        // Play sound.
        FApp.SoundManager.PlaySoundSet("UI.DynamicHint.PopUp");

        // Pulse the menu-button and poll again.
        mHintButton.SetParent(mUIContainer);

        // Two quick pulses of 0.25 seconds each (0.1 up, 0.15 down), then 2 seconds of rest,
        // repeated forever (-1).
        FEntityActionSequence sequence = new FEntityActionSequence(
            // Big... stay... small... stay... per 1/3 second
            new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1f, 1.1f, GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, 1f, GoEaseType.SineInOut),
            new FEntityActionTweenPropertyToFloat(cBaseFade2, "Scale", 1f, 1.1f, GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.1f, 1f, GoEaseType.SineInOut),
            new FEntityActionDelay(2.0f)
        );
        FEntityActionRepeat repeat = new FEntityActionRepeat(-1, sequence);

        mHintButton.AddAction(repeat);
    }


    protected void HandleHintButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UI.DynamicHint.Tap");

        if (FApp.VisWorld.GameOver)
        {
            return;
        }

        // Verify VisWorld, DynHints, and the Queue
        if ((FApp.VisWorld == null) || (FApp.VisWorld.DynamicHints == null))
        {
            return;
        }

        if (mQueuedHints.Count <= 0)
        {
            return;
        }

        // Get the top hint - there's no go/no go logic to show it (skipping things that weren't appropriate?).
        FDynamicHint firstHint = mQueuedHints[0];

        // The front hint, the newest, is taken out and shown as a non-modal bubble with no
        // timeout. It docks at the top corner away from the table's direction.
        mQueuedHints.RemoveAt(0);

        if (firstHint == null)
        {
            return;
        }

        firstHint.NotifyHintGetsDequeued();

        // Convert and Show Dialog, up left  - skipping the Queueing system because we don't care about it's priority/cooldown/etc stuff.
        InnerDock dock = (mTable == null || mTable.Direction == FVisPlayerTable.Directions.Right) ? InnerDock.TopLeft : InnerDock.TopRight;
        float offsetX = (mTable == null || mTable.Direction == FVisPlayerTable.Directions.Right) ? 32.0f : 0.0f;

        FDialogBubbleData dialogData = new FDialogBubbleData()
        {
            Duration = -1,
            Modal = false,
            Text = firstHint.GetLocHintMessage(),
            RecipientAvatar = firstHint.GetRecipientAvatar(),
            RecipientVisibleName = firstHint.GetLocHintTitle(),
            Position = dock,
            IsDynamicHint = true,
            DynamicHintName = firstHint.Name,
            ShouldLocalize = false,
            OffsetX = offsetX
        };

        QueueDialogBubbleData(dialogData);

        // Was that the last hint?
        if (mQueuedHints.Count <= 0)
        {
            // The button is detached once no hints remain.
            mHintButton.Unparent();
        }
    }
	/// <summary>
	/// Lays the battle UI out on the screen: the world collider under everything, the menu node
	/// (pause and card history buttons) top left, the end-turn button top right with the hint
	/// button beside it, the turn timer down the right edge, the enemy hand and the victory points
	/// at the top. The table, the self hand and the history are docked against these in
	/// ShowPlayerStatus.
	/// </summary>
	public override void LayoutPage()
	{
		base.LayoutPage();

		mUIContainer.ExpandToFill(this);
		mWorldCollider.ExpandToFill(mUIContainer);
		// The collider goes to the bottom again after every layout.
		mWorldCollider.MoveToBottom();

		Vector2 menuSize = new Vector2(208.0f, 168.0f);
		Vector2 menuButtonSize = new Vector2(80.0f, 80.0f);
		// The control player's row runs along the bottom: menu, table and hand from the left, the
		// end-turn button at the right (a hand card is dragged up onto the board); the enemy's hand
		// is along the top.
		mMenuNode.DockInside(mUIContainer, InnerDock.BottomLeft, menuSize, FApp.GetIPhoneXCornerOffset(), 0.0f);
		mMenuNodeBackground.ExpandToFill(mMenuNode);
		mMenuNodeFrame.ExpandToFill(mMenuNode);
		mPauseButton.DockInside(mMenuNode, InnerDock.Left, menuButtonSize, 16.0f, 0.0f);
		mCardHistoryButton.DockInside(mMenuNode, InnerDock.Right, menuButtonSize, -16.0f, 0.0f);

		mTurnButton.Layout();
		// The corner offset is mirrored: added on the left, subtracted on the right.
		mTurnButton.DockInside(mUIContainer, InnerDock.BottomRight, mTurnButton.Size, -FApp.GetIPhoneXCornerOffset(), 0.0f);
		mHintButton.DockOutside(mTurnButton, OuterDock.Left, new Vector2(128.0f, 128.0f), 0.0f, 0.0f);
		mHintLabel.DockOutside(mHintButton, OuterDock.Top, new Vector2(192.0f, 48.0f), 0.0f, 0.0f);
		mTurnTimer.Layout();
		mTurnTimer.DockInside(mUIContainer, InnerDock.Right, mTurnTimer.Size, 0.0f, 0.0f);

		mEnemyPlayerHand.DockInside(mUIContainer, InnerDock.Top, mEnemyPlayerHand.Size, 0.0f, 0.0f);

		Vector2 victoryPointSize = new Vector2(320.0f, 96.0f);
		// The victory point box hangs under the enemy hand, split into two half-height lines.
		mVictoryPointNode.DockOutside(mEnemyPlayerHand, OuterDock.Bottom, victoryPointSize, 0.0f, 0.0f);
		mVictoryPointTextLine1.DockInside(mVictoryPointNode, InnerDock.Top, victoryPointSize.x, victoryPointSize.y * 0.5f, 0.0f, 0.0f);
		mVictoryPointTextLine2.DockInside(mVictoryPointNode, InnerDock.Bottom, victoryPointSize.x, victoryPointSize.y * 0.5f, 0.0f, 0.0f);
	}

	// -----------------------------------------
	// turn flow, hands and end game

	public FVisPlayer GetFirstEnemy()
	{
		if (FApp.VisWorld == null || FApp.VisWorld.SimWorld == null || FApp.VisWorld.ControlPlayer == null)
		{
			return null;
		}
		// Null without a world or control player; otherwise the vis player of the sim's enemy ID
		// for the control player.
		return FApp.VisWorld.GetVisPlayer(FApp.VisWorld.SimWorld.GetEnemyPlayerID(FApp.VisWorld.ControlPlayer));
	}

	/// <summary>
	/// The left panel shows the control player, the right one the first enemy, each facing the
	/// other.
	/// </summary>
	protected void CreatePlayerStatusPanels()
	{
		if (FApp.VisWorld == null)
		{
			return;
		}
		bool goingRight = GetControlPlayerGoingRight();
		FVisPlayer controlPlayer = FApp.VisWorld.ControlVisPlayer;
		if (controlPlayer != null)
		{
			// The two panels face opposite ways, following the control player's direction.
			mLeftPlayerStatusPanel.Layout(FVisPlayerStatus.Modes.Self, goingRight ? FVisPlayerStatus.Directions.Right : FVisPlayerStatus.Directions.Left, controlPlayer);
		}
		FVisPlayer enemyPlayer = GetFirstEnemy();
		if (enemyPlayer != null)
		{
			mRightPlayerStatusPanel.Layout(FVisPlayerStatus.Modes.Enemy, goingRight ? FVisPlayerStatus.Directions.Left : FVisPlayerStatus.Directions.Right, enemyPlayer);
		}
	}

	protected void TryUpdateDeckCount()
	{
		// The deck count is refreshed only with a table and a control player.
		if (mTable != null && FApp.VisWorld != null && FApp.VisWorld.ControlVisPlayer != null)
		{
			mTable.UpdateDeckCount();
		}
	}

	/// <summary>
	/// A new player's turn: the end-turn button, the table and the status panels follow it, and
	/// the turn banner announces it.
	/// </summary>
	public void StartTurn(FVisPlayer oldTurnPlayer, FVisPlayer newTurnPlayer)
	{
		if (newTurnPlayer == null)
		{
			return;
		}
		// A new turn allows the no-action-points warning again.
		mWarnedOnNoAP = false;
		mTurnButton.StartTurn(oldTurnPlayer, newTurnPlayer);
		mTable.StartTurn(newTurnPlayer.ID);
		mLeftPlayerStatusPanel.StartTurn(newTurnPlayer.ID);
		mRightPlayerStatusPanel.StartTurn(newTurnPlayer.ID);
		mVisCardHistory.AddSeparator(newTurnPlayer.ID == FApp.VisWorld.ControlPlayerID);
		AddHistoryEntry(newTurnPlayer.ID, FLoc.Format("PlayerTurn.Start", newTurnPlayer.FriendlyNameWithGuildTag));
		// The turn banner appears only once the game has started.
		if (GameStarted)
		{
			mPlayerTurn.TurnOn(mUIContainer, newTurnPlayer);
			mPlayerTurnShown = true;
		}
		TryUpdateDeckCount();
	}

	public void SyncHand(FSimID target, bool fullReset)
	{
		// The target's ID selects the hand; fullReset refills it instead of syncing.
		UpdateHand(target.ID, fullReset);
	}

	public void SyncSelfHand(bool fullReset)
	{
		if (mSelfPlayerHand != null && mSelfPlayerHand.OnStage)
		{
			mSelfPlayerHand.Sync(fullReset);
		}
	}

	protected FVisHand GetHand(int playerID)
	{
		// Returns the own or enemy hand whose player matches, or null.
		if (mSelfPlayerHand != null && mSelfPlayerHand.PlayerID == playerID)
		{
			return mSelfPlayerHand;
		}
		if (mEnemyPlayerHand != null && mEnemyPlayerHand.PlayerID == playerID)
		{
			return mEnemyPlayerHand;
		}
		return null;
	}

	public void AddCardToHandFromDeck(FSimID target, int cardID)
	{
		FVisHand hand = GetHand(target.ID);
		if (hand != null)
		{
			hand.AddCardFromDeck(cardID);
		}
		// The deck count shrinks with each draw, so it is refreshed even when no hand matched.
		TryUpdateDeckCount();
	}

	public void AddCardToHandUnsummon(FSimID target, int cardID, Vector2 screenStartPosition)
	{
		FVisHand hand = GetHand(target.ID);
		if (hand != null)
		{
			hand.AddCardUnsummon(cardID, screenStartPosition);
		}
	}

	public bool DiscardAllowed()
	{
		// False without a world or sim world.
		return FApp.VisWorld != null && FApp.VisWorld.SimWorld != null && FApp.VisWorld.SimWorld.DiscardAllowed;
	}

	public bool CanDiscard()
	{
		FVisPlayer controlPlayer = (FApp.VisWorld != null) ? FApp.VisWorld.ControlVisPlayer : null;
		return controlPlayer != null && controlPlayer.CanDiscard();
	}

	/// <summary>
	/// Discards the card selected in the control player's hand.
	/// </summary>
	public void DoDiscard()
	{
		// Needs a selected hand card and a control player who can discard.
		if (!CanDiscard() || mSelfPlayerHand == null || mSelfPlayerHand.SelectedCardID < 0)
		{
			return;
		}
		FApp.VisWorld.SendSimCommand(new FSimCommandDiscard(FApp.VisWorld.ControlPlayerID, mSelfPlayerHand.SelectedCardID));
		mSelfPlayerHand.UnselectCard();
	}

	/// <summary>
	/// The game is over but the server's result has not come yet.
	/// </summary>
	public void TurnOnEndGameWait()
	{
		// A second call while shown does nothing; otherwise the label is centred in a 1024x96 box.
		if (mEndGameWaitLabel.OnStage)
		{
			return;
		}
		mEndGameWaitLabel.SetParent(mUIContainer);
		mEndGameWaitLabel.DockInside(mUIContainer, InnerDock.Center, 1024.0f, 96.0f, 0.0f, 0.0f);
	}

	public void TurnOffEndGameWait()
	{
		mEndGameWaitLabel.Unparent();
		mEndGameTimeoutExitButton.Unparent();
		// Clears the timed-out flag so the dots animate again next time.
		mEndGameWaitTimedOut = false;
	}

	/// <summary>
	/// The result never came: the player can leave the game.
	/// </summary>
	public void EndGameWaitTimedOut()
	{
		TurnOnEndGameWait();
		// The exit button is docked 16 pixels below the wait label.
		mEndGameWaitTimedOut = true;
		mEndGameTimeoutExitButton.SetParent(mUIContainer);
		mEndGameTimeoutExitButton.DockOutside(mEndGameWaitLabel, OuterDock.Bottom, 320.0f, 96.0f, 0.0f, -16.0f);
	}

	/// <summary>
	/// The vis world is going away: everything this page shows of it is taken down.
	/// </summary>
	public void CleanupVisWorld()
	{
		// Summon mode ends without animating the card away; the hands are cleared below anyway.
		CancelSummonMode(0.0f, false);
		TurnOffDragNodes();
		TurnOffPopupCard();
		TurnOffRangeFence();
		TurnOffNotifyText();
		TurnOffEndGameWait();
		ClearHintQueue();
		mPlayerTurn.TurnOff();
		mPlayerTurnShown = false;
		if (mSelfPlayerHand != null)
		{
			mSelfPlayerHand.Clear();
		}
		if (mEnemyPlayerHand != null)
		{
			mEnemyPlayerHand.Clear();
		}
		mHoverUnit = null;
		mDragUnit = null;
		// GameStarted false keeps hints and the turn button off until the next StartGame.
		GameStarted = false;
	}

	public void ToggleMenuButton()
	{
		// Toggles the mini pause page on the HUD stack.
		if (FApp.HUD.PagePauseMini.OnStage)
		{
			FApp.HUD.PopPage(FApp.HUD.PagePauseMini);
		}
		else
		{
			FApp.HUD.PushPage(FApp.HUD.PagePauseMini);
		}
	}

	protected void HandleMenuButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		ToggleMenuButton();
	}

	public void SetCardHistoryOn(bool on)
	{
		mCardHistoryOn = on;
		// Turning on lays out and docks the strip at the left edge; turning off hides its tooltips
		// first.
		if (on)
		{
			mVisCardHistory.SetParent(mUIContainer);
			mVisCardHistory.Layout(mVisCardHistorySize);
			mVisCardHistory.DockInside(mUIContainer, InnerDock.Left, mVisCardHistorySize, 0.0f, 0.0f);
		}
		else
		{
			HideVisualHistoryPanelToolTips();
			mVisCardHistory.Unparent();
		}
	}

	protected void HandleCardHistoryButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SetCardHistoryOn(!mCardHistoryOn);
	}

	public void HideVisualHistoryPanelToolTips()
	{
		if (mVisCardHistory != null)
		{
			mVisCardHistory.HideDetails();
		}
	}

	/// <summary>
	/// Opens the history log for chat, or closes it.
	/// </summary>
	public void ToggleChatMenu()
	{
		// Opens the log in chat mode when closed, closes it when open.
		if (mHistory.OnStage)
		{
			mHistory.TurnOff();
		}
		else
		{
			mHistory.TurnOn(true, true);
		}
	}

	// -----------------------------------------
	// taps

	protected void StartTap(Vector2 screenPosition)
	{
		// Starts a tap at screenPosition; the drag threshold is measured from here.
		mTapStartPosition = screenPosition;
		mTapInProgress = true;
		mTapMovedEnoughToDrag = false;
	}

	protected void StopTap()
	{
		// Ends the tap; HandleWorldTap, HandleWorldRelease and HandleWorldCancel call it.
		mTapInProgress = false;
		mTapMovedEnoughToDrag = false;
	}

	/// <summary>
	/// The unit the last raycast hit, else the unit standing on the tile.
	/// </summary>
	protected FVisUnit GetTappedVisUnit(FPoint2 tile, bool onlySelectable = false)
	{
		// The first non-null raycast hit wins, selectable if asked. Without one, the unit on the
		// tile is looked up.
		for (int i = 0; i < mRaycastVisUnitResults.Count; i++)
		{
			if (mRaycastVisUnitResults[i] != null && (!onlySelectable || mRaycastVisUnitResults[i].Selectable))
			{
				return mRaycastVisUnitResults[i];
			}
		}
		return FApp.VisWorld.GetUnitByTile(tile, onlySelectable);
	}
}
