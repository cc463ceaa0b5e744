using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class FPageVisWorld : FUIPage
{
	public readonly Color GameTimeTextColor = Color.cyan;
	protected const float cLetterBoxSize = 150f;
	public const float cDefaultNotifyTextMinTimeout = 1.5f;
	public const float cDefaultNotifyTextTimeout = 5f;
	public const float cDragUnitActivationDistance = 40f;
	public const float cMaxDistanceToForceValidLocation = 2f;
	protected const float cDefaultDotInterval = 0.5f;

	public static readonly Fix64 cDoubleTapTime = (Fix64)0.5f;
	public static FAnimToCurveHelper DamageFlyoffCurves;

	/// <summary>
	/// Runs once per process, before the first page is built. If the prefab fails to load,
	/// DamageFlyoffCurves stays null and every reader must cope with that.
	/// </summary>
	static FPageVisWorld()
	{
		GameObject dfo = FUtil.LoadPrefab("Prefabs/UI/DamageFlyoff");
		if (dfo != null)
		{
			// Keeps the curve prefab alive across scene loads so the static reference does not
			// point at a destroyed object after a level change.
			GameObject.DontDestroyOnLoad(dfo);
			DamageFlyoffCurves = dfo.GetComponent<FAnimToCurveHelper>();
		}
	}

	protected List<FDynamicHint> mQueuedHints = new List<FDynamicHint>();
	protected Vector2 mPopupCardPosition = Vector2.zero;
	protected FPageVisWorld.Modes mMode;

	protected FNode mUIContainer;

	protected FUICollider mWorldCollider;

	protected FNode mMenuNode;
	protected FSprite mMenuNodeBackground;
	protected FSlicedSprite mMenuNodeFrame;
	protected FUIButton mPauseButton;
	protected FUIButton mCardHistoryButton;
	protected bool mCardHistoryOn = false;
	protected FPanelObjective mObjectivePanel;

	protected FVisHand mSelfPlayerHand;
	protected FVisPlayerStatus mLeftPlayerStatusPanel;
	protected FVisPlayerTable mTable;
	protected FVisHand mEnemyPlayerHand;
    protected FVisPlayerStatus mRightPlayerStatusPanel;
    protected FButtonEndTurn mTurnButton;
    protected bool mConfirmEndTurnDialogOpen;
	protected bool mNeedSavePlayerData;

	protected FTurnTimer mTurnTimer;

	protected FUIButton mHintButton;
	protected FGameObjectNode mHintButtonFX;
	protected FLabel mHintLabel;

	protected FLabel mEndGameWaitLabel;
	protected FUIButton mEndGameTimeoutExitButton;
	protected bool mEndGameWaitTimedOut = false;

	protected FPanelPlayerTurn mPlayerTurn;
	protected bool mPlayerTurnShown = false;
    protected FPanelRecordGameControl mRecordGameControl;

    protected FVisCard mPopupCard;
	protected float mPopupCardTimer;
	protected bool mPopupCardActive;
	protected FPanelHistoryLog mHistory;
	protected FUICollider mHistoryScreenCollider;

	protected FSprite mDimmer;
	protected float mLastDotUpdate = 0f;
	protected int mNumDots = 0;

	protected Vector2 mNotifyNodeSize = Vector2.zero;
	protected FNode mNotifyNode;
	protected FSlicedSprite mNotifyBackground;
	protected FLabel mNotifyText;
	protected float mNotifyTimout = 0f;
	protected int mNextNotifyID = 0;
	protected FNotifyTextEntry mCurrentNotifyEntry;
	protected List<FNotifyTextEntry> mNotifyQueue = new List<FNotifyTextEntry>();
	protected Vector2 mSummonNodeSize = Vector2.zero;
	protected FNode mSummonTextNode;
	protected FSlicedSprite mSummonTextBackground;
	protected FLabel mSummonText;

	protected Dictionary<FNode,bool> mElementsVisible = new Dictionary<FNode, bool>();

	/// <summary>
	/// Raycasts hit both units and obstacles, so an obstacle in front of a unit is reported instead
	/// of passing through to it.
	/// </summary>
	protected FRaycasterVisUnit mRaycaster = new FRaycasterVisUnit(FPhysicsLayers.GetLayerMask(Layers.Unit) | FPhysicsLayers.GetLayerMask(Layers.Obstacles));
	protected List<FVisUnit> mRaycastVisUnitResults = new List<FVisUnit>();

	protected Vector3 mKeyScrollSpeed = Vector3.zero;
	protected Vector3 mMouseScrollSpeed = Vector3.zero;
	protected bool mMapDragOn;
	protected Vector3 mLastMapDragMousePosition = Vector3.zero;

	/// <summary>
	/// A value of -1 means no card is being summoned.
	/// </summary>
	protected int mSummonCardID = -1;
	protected TangoSim.FSimTargetData mSummonParms;
	protected KeyCode mLastHotkeyPressed = KeyCode.None;
	protected bool mTapHandled = false;
	protected GameObject mSummonFX;
	protected GameObject mSummonFXOK;
	protected GameObject mSummonFXBlocked;
	protected FEntityAction mSummonRotation;
	protected FVisUnit mHoverUnit;
	protected string mSummonGhostObjectTypeName = String.Empty;
	protected FGameObjectWrapper mSummonGhostObject;

	protected Vector2 mTapStartPosition = Vector3.zero;
	protected bool mTapInProgress;
	protected bool mTapMovedEnoughToDrag;
	protected bool mUnitStatsOn;
	protected FVisUnit mDragUnit;
	protected List<FPoint2> mDragUnitTiles = new List<FPoint2>();
	protected List<FVisUnit> mDragNodeUnits = new List<FVisUnit>();
	protected List<GameObject> mRangeFenceObjects = new List<GameObject>();
	protected List<FVisDragResult> mDragResults = new List<FVisDragResult>();
	protected List<GameObject> mDragResultGameObjects = new List<GameObject>();
	/// <summary>
	/// Starts as an invalid tile, so the first drag sample always counts as a change of tile.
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
	/// A value of -1 means no error notification is currently shown.
	/// </summary>
	protected int mErrorNotifyID = -1;
	const float cBaseFade = 0.25f;
	const float cBaseFade2 = 0.1f;

	private Dictionary<string , bool> mSummonTextHistory = new Dictionary<string, bool>();

	private Color mLastGhostSummonColor = Color.blue;
	protected FPanelVisCardPlayHistory mVisCardHistory = new FPanelVisCardPlayHistory();
	protected Vector2 mVisCardHistorySize = Vector2.zero;

	private Dictionary<TangoSim.FSimProtoUnit, bool> mPreloadedUnits = new Dictionary<TangoSim.FSimProtoUnit, bool>();
	private Dictionary<TangoSim.FSimProtoCard, bool> mPreloadedCards = new Dictionary<TangoSim.FSimProtoCard, bool>();
	/// <summary>
	/// Counter for preloading. It starts at 30 and is read elsewhere in the class.
	/// </summary>
	private int NextPreload = 30;

	protected FNode mVictoryPointNode;
	protected FSlicedSprite mVictoryPointNodeBackground;
	protected FLabel mVictoryPointTextLine1;
	protected FLabel mVictoryPointTextLine2;

	protected bool mWarnedOnNoAP = false;
	public bool DontRevertData = false;
	public bool DismissDynamicDialog = false;

	/// <summary>
	/// Order in which dock positions are tried, left side top to bottom, then right side top to
	/// bottom.
	/// </summary>
	protected List<InnerDock> mDocksToTry = new List<InnerDock> ()
	{InnerDock.TopLeft,InnerDock.MiddleLeft, InnerDock.BottomLeft, InnerDock.TopRight, InnerDock.MiddleRight, InnerDock.BottomRight};

	protected FPanelPlayerInfo mPanelPlayerInfo;
	protected FNodeVisCardDisplayer mPopupCardDisplayer;
	public TangoSim.FSimProtoCard ClosedCardDisplayerProtoCard;
	protected FNode mFlyoffContainer;

	public FPageVisWorld(string name) : base(name)
	{
		ResourceFlyoffSize = new Vector2(72.0f, 72.0f);
		ResourceFlyoffSpacing = 4.0f;
		Modal = true;
		ShowEndTurnButton = true;
		// The field initializer sets cyan first; this assignment replaces it, which a readonly
		// field allows only here in the constructor.
		GameTimeTextColor = FUtil.FromHex(Color, "17a5eb");
		// Resolves the camera at raycast time rather than capturing it now, so a camera replaced
		// after construction is still the one used.
		mRaycaster.GetCamera = () =>
		{
			return FApp.VisWorld.Camera;
		};

		mDimmer = new FSprite(Name + ".Dimmer", "BlackSquare.png");
		// The dimmer is sized to the page but given no parent here, so it stays hidden until
		// something adds it to the stage.
		mDimmer.ExpandToFill(this);

		mUIContainer = new FNode("UIContainer");
		mUIContainer.SetParent(this);
		mUIContainer.ExpandToFill(this);
		// Stops the whole UI tree from sharing render layers with other pages, so its draw order
		// does not depend on whatever else is on stage.
		mUIContainer.DisableRenderLayerSharingRecursive();

		mWorldCollider = new FUICollider("PageVisWorldCollider", false);
		mWorldCollider.SetParent(mUIContainer);
		// All presses, moves, releases and cancels on the world itself arrive through this one
		// collider, which is what drives taps, unit drags and map dragging.
		mWorldCollider.AddSignalPress(HandleWorldTap);
		mWorldCollider.AddSignalMove(HandleWorldMove);
		mWorldCollider.AddSignalRelease(HandleWorldRelease);
		mWorldCollider.AddSignalCancel(HandleWorldCancel);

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

		// The pause button reuses the notify minimum timeout as a collider scale, so its touch
		// area is 1.5 times the sprite in each axis. Changing that constant also changes this hit
		// area.
		mPauseButton.ColliderScale = new Vector2(cDefaultNotifyTextMinTimeout, cDefaultNotifyTextMinTimeout);

		mCardHistoryButton = new FUIButton("ButtonHistory");
		mCardHistoryButton.SetParent(mMenuNode);
		mCardHistoryButton.AddHandleRelease(HandleCardHistoryButton);
		mCardHistoryButton.SetBackground("ButtonCardHistory.Faction000.png");
		mCardHistoryButton.DisableRenderLayerSharingRecursive();

		// Same 1.5 scale as the pause button, taken from the same constant, so both menu buttons
		// keep matching touch areas.
		mCardHistoryButton.ColliderScale = new Vector2(cDefaultNotifyTextMinTimeout, cDefaultNotifyTextMinTimeout);

        mCardHistoryButton.ClearTooltip();
		mCardHistoryButton.AddSmartTooltipLine("HistoryButton.Rollover.Title");
		mCardHistoryButton.AddSmartTooltipLine("HistoryButton.Rollover.Details");
		mCardHistoryButton.TooltipDock = OuterDock.BottomLeft;

		mHintButton = new FUIButton("ButtonHint");
		mHintButton.SetParent(mUIContainer);
		mHintButton.AddHandleRelease(HandleHintButton);
		mHintButton.SetBackground("HeadmasterHead.png");

		mHintButtonFX = new FGameObjectNode("Prefabs/UI/FXDynamicHintButtonLand");
		mHintButtonFX.SetParent(mHintButton);
		// Moves the effect below its siblings so it renders behind the hint button graphics and
		// the label added next.
		mHintButtonFX.MoveToBottom();

		mHintLabel = new FLabel("DefaultStyleStroke", FLoc.GetString("DynamicHint.Button.Label"), 48.0f, true, true);
		mHintLabel.SetParent(mHintButton);
		mHintLabel.Color = FUI.Colors.UIBody;

		mTable = new FVisPlayerTable(FApp.VisWorld);
		mTable.SetParent(mUIContainer);

		// Full-screen collider whose press handler is the history-screen handler. It is added
		// before the history panel, so the panel is drawn above it.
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
		// The enemy hand is reset to zero rotation rather than left with whatever its hand mode
		// applies.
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

		// Small mobile screens get larger text and a taller box. Fake-drag platforms get a
		// narrower but taller box, presumably fitting two wrapped lines. All other platforms get
		// the compact single-line size.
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

		// Wrapping is turned on for notify text only. Summon text below does not wrap, so long
		// summon strings are not broken into lines.
		mNotifyText.Wrap = true;
		mNotifyText.SetParent(mNotifyNode);

		// Summon text

		mSummonTextNode = new FNode("SummonTextNode");
		mSummonTextNode.SetParent(mUIContainer);
		mSummonTextBackground = new FSlicedSprite("BlackFade.png");
		mSummonTextBackground.SetParent(mSummonTextNode);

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
			// On fake-drag platforms the summon label is created under the name "NotifyText", so
			// code looking it up by name will find a duplicate of the notify label's name.
			mSummonText = new FLabel("NotifyText", "DefaultStyleLightStroke", string.Empty, 36.0f, true, true);
			mSummonNodeSize = new Vector2(700.0f, 80.0f);
		}

		mSummonText.SetParent(mSummonTextNode);

		// The turn button, timer, player-turn panel and record control are created without a
		// parent, so they stay off stage until they are attached elsewhere.
		mTurnButton = new FButtonEndTurn("EndTurnButton");
		mTurnTimer = new FTurnTimer("TurnTimer");
		mPlayerTurn = new FPanelPlayerTurn();
        mRecordGameControl = new FPanelRecordGameControl();
        mObjectivePanel = new FPanelObjective();
		mObjectivePanel.SetParent(mUIContainer);

		mEndGameWaitLabel = new FLabel("EndGameWaitLabel", "DefaultStyleStroke", string.Empty, 48.0f, true, true);
		mEndGameWaitLabel.SetParent(mUIContainer);
		mEndGameWaitLabel.Text = FLoc.GetString("GameServer.GameEndMessage");
		mEndGameWaitLabel.JustificationX = FNode.Sides.Center;


		// The exit button likewise gets no parent here. It only appears once it is added to the
		// tree.
		mEndGameTimeoutExitButton = new FUIButton("EndGameTimeoutExitButton");
		mEndGameTimeoutExitButton.SetBackground("SpindleButtonRed.png");
		mEndGameTimeoutExitButton.SetForegroundColor(FUI.Colors.UITitle);
		mEndGameTimeoutExitButton.SetText(FLoc.GetString("PageGame.ExitButton"), "DefaultStyleStroke", 36.0f, 0.0f);
		mEndGameTimeoutExitButton.AddHandleRelease(HandleEndGameTimeoutExitButton);


		mVictoryPointNode = new FNode("VictoryPointNode");
		mVictoryPointNode.SetParent(mUIContainer);

		mVictoryPointNodeBackground = new FSlicedSprite("VictoryPointNode.Background", "BlackSquare.png");
		mVictoryPointNodeBackground.SetParent(mVictoryPointNode);
		mVictoryPointNodeBackground.ExpandToFill(mVictoryPointNode);

		mVictoryPointTextLine1 = new FLabel("VictoryPointNode.Line1", "DefaultStyleStroke", FLoc.GetString("VictoryPoints.Line1"), 48.0f, true, true);
		mVictoryPointTextLine1.SetParent(mVictoryPointNode);
		mVictoryPointTextLine1.Color = FColorNames.Get("SpindleText");

		// Starts the second line at zero victory points. The value is filled in by formatting the
		// localized string.
		mVictoryPointTextLine2 = new FLabel("VictoryPointNode.Line1", "DefaultStyleLight", FLoc.Format("VictoryPoints.Line2", 0), 36.0f, true, true);
		mVictoryPointTextLine2.SetParent(mVictoryPointNode);

		mFlyoffContainer = new FNode("FlyoffContainer");
		mFlyoffContainer.SetParent(mUIContainer);
		// Sized to the page instead of to mUIContainer, so flyoffs cover the full page area.
		mFlyoffContainer.ExpandToFill(this);

		// Every new page starts with the game not yet started. Only this class or its subclasses
		// can set it to true.
		GameStarted = false;
	}

	public FNode UIContainer { get { return mUIContainer; } }
	public FVisHand SelfPlayerHand { get { return mSelfPlayerHand; } }

	public FVisPlayerTable VisPlayerTable { get { return mTable; } }
	public List<FDynamicHint> QueuedHints { get { return mQueuedHints; } }
	public bool PlayerTurnShown { get { return mPlayerTurnShown; } }
	public FPanelHistoryLog HistoryLog { get { return mHistory; } }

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

	public bool InFTUELevel
	{
		get
		{
			// Returns false when there is no world yet, so this can be called before a match
			// loads.
			if (FApp.VisWorld == null)
			{
				return false;
			}
			return FApp.IsFTUELevel(FApp.VisWorld.SimWorld.MapName);
		}
	}

	public Vector3 SelfManaIconWorldPos
	{
		get
		{
			Vector3 manaPos = Vector3.zero;
			// Returns Vector3.zero when the mana display is missing or not on stage. Callers
			// cannot tell that apart from a real position at the origin.
			if(mTable != null && mTable.SelfPlayerMana != null && mTable.SelfPlayerMana.OnStage)
			{
				// The offset of 15 is passed straight to the node-to-world conversion and sets the
				// depth of the returned point in front of the camera.
				manaPos = Futile.FNodePositionToWorldPosition(FApp.VisWorld.Camera, mTable.SelfPlayerMana.ManaText, Vector3.zero, 15);
			}

			return manaPos;
		}
	}

	public FNode SelfManaText
	{
		get
		{
			FNode manaNode = null;
			// Unlike SelfManaIconWorldPos this does not require the mana panel to be on stage, so
			// it can return a node that is currently hidden.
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
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The click sound is started before quitting, so it plays only if quitting does not tear
		// down audio at once.
		FApp.QuitGame();
	}
	#endregion
}
