using UnityEngine;
using TangoSim;
using TangoMeta;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;
using BXPCoreUtil;
using System.Xml.Linq;
using System.Threading;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.Networking;

public partial class FVisWorld : MonoBehaviour, ISaveRef
{
    /// <summary>
    /// This flag tracks the number of instances of FVisWorld.  Use it to sanity check your cleanout.
    /// </summary>
    public static int ActiveInstanceCount = 0;

    public static readonly Vector2 cDefaultPositionOffset = Vector2.zero;

    // Map orientations.
    public static readonly Vector3 cVisualCenterOffset = new Vector3(0.5f, 0.5f, 0.25f);

    // Constants
    public static readonly float cTileSize = 1.0f;
    /// <summary>
    /// Half a tile, added to a tile index to reach that tile's centre: with cTileSize 1, tile x = 3
    /// centres at 3 * 1 + 0.5 = 3.5.
    /// </summary>
    public static readonly float cHalfTileSize = 0.5f * cTileSize;
    /// <summary>
    /// Multiplying by this instead of dividing by cTileSize turns world units into tile indices, as
    /// GetTileFromWorldPosition does.
    /// </summary>
    public static readonly float cRecipTileSize = 1.0f / cTileSize;
    public static readonly float cSpeedUpFactor = 1;
    public const float cResourceFlyoffHeight = 64;

    // GameObjects
    protected FStage mRenderStage;
    /// <summary>
    /// Reset to zero when the render stage is created in PostSceneLoad, and exposed read-only
    /// through RenderStageCenter.
    /// </summary>
    protected Vector2 mRenderStageCenter;

    // Fading
    public const float cIndicatorFadeInTime = 0.2f;
    public const float cIndicatorFadeOutTime = 0.2f;

    // For PlayerColorIndexes
    public static int NeutralPlayerColorIndex = 0;
    /// <summary>
    /// These four indices select entries in each default colour array below. GetPlayerColorIndex
    /// maps a player to one of them by its relation to the control player, and the colour getters
    /// return white for any index outside an array.
    /// </summary>
    public static int ControlPlayerColorIndex = 1;
    public static int EnemyPlayerColorIndex = 2;
    public static int CoOpPlayerColorIndex = 3;

    /// Default player colors.
    public static Color[] cDefaultPlayerColors = new Color[] 
    { 
        FUtil.ColorFromHex("7e3a14"),
        FUtil.ColorFromHex("2f2ff8"),
        FUtil.ColorFromHex("f81f1f"),
        FUtil.ColorFromHex("fff71b")
    };

    // Default Player B colors.
    public static Color[] cDefaultPlayerColorsB = new Color[]
    {
        FUtil.ColorFromHex("452311"),
        FUtil.ColorFromHex("2f2ff8"),
        FUtil.ColorFromHex("f81f1f"),
        FUtil.ColorFromHex("fff71b")
    };

    /// Default player UI colors 1
    public static Color[] cDefaultUIColors1 = new Color[] 
    { 
        FUtil.ColorFromHex("7e3a14"),
        FUtil.ColorFromHex("04c5f1"),
        FUtil.ColorFromHex("fc1500"),
        FUtil.ColorFromHex("fff600")
    };

    /// Default player UI colors 2
    public static Color[] cDefaultUIColors2 = new Color[] 
    { 
        FUtil.ColorFromHex("7d4f36"),
        FUtil.ColorFromHex("76e4fc"),
        FUtil.ColorFromHex("ff89a5"),
        FUtil.ColorFromHex("fffb86")
    };

    /// <summary>
    /// Indicator tints chosen by relation to the control player when move and summon indicators are
    /// placed: the self colour for the control player's units, the ally colour for allies and the
    /// enemy colour otherwise.
    /// </summary>
    public static Color cActionIndicatorColorSelf = FUtil.ColorFromHex("0076FFFF");
    public static Color cActionIndicatorColorEnemy = FUtil.ColorFromHex("FF3C00FF");
    public static Color cActionIndicatorColorAlly = FUtil.ColorFromHex("FFFF00FF");

    /// <summary>
    /// SetGameSpeed clamps every requested speed into this range, so a request of 100 becomes 32
    /// and 0.01 becomes 0.0625.
    /// </summary>
    public static float cGameSpeedMinimum = 0.0625f;
    public static float cGameSpeedMaximum = 32.0f;

    // Camera defaults and constants.
    public const float cCameraFOV = 20.0f;

    // NOTE: Any default height change should cause a change
    // to the animation curve for CAMERA_INTRO but in projects.
    public const float cCameraDefaultHeight = 15.0f;
    /// <summary>
    /// The hard limits bound SetCameraHeight and define the 0..1 zoom scale, so height 10 maps to 0
    /// and 40 maps to 1. The soft limits and the no-constraints maximum are only copied into a
    /// newly created FCameraParams.
    /// </summary>
    public const float cCameraHardMinHeight = 10.0f;
    public const float cCameraSoftMinHeight = 12.0f;
    public const float cCameraSoftMaxHeight = 36.0f;
    public const float cCameraHardMaxHeight = 40.0f;
    public const float cCameraHardMaxHeightNoConstraints = 500.0f;

    /// <summary>
    /// SetCameraPitch clamps to 5..90 degrees. SetCameraHeight and SetZoomScale clamp the current
    /// pitch into the same range before taking its sine, which keeps that divisor well above zero.
    /// </summary>
    public const float cCameraDefaultPitch = 45.0f;
    public const float cCameraMinPitch = 5.0f;
    public const float cCameraMaxPitch = 90.0f;

    /// <summary>
    /// SetCameraHeading clamps a requested heading into 0..359, so 360 becomes 359 rather than
    /// wrapping to 0.
    /// </summary>
    public const float cCameraDefaultHeading = 0.0f;
    public const float cCameraMinHeading = 0.0f;
    public const float cCameraMaxHeading = 359.0f;

    /// <summary>
    /// Applied to a world camera cloned from the prefab. The far plane also sets where
    /// ConvertScreenPosToTerrainPos places its fallback point when a ray never reaches the ground.
    /// </summary>
    public const float cCameraNear = 1.0f;
    public const float cCameraFar = 150.0f;

    /// <summary>
    /// Look-at bounds copied into a newly created FCameraParams; a camera that already carries the
    /// component keeps its own values.
    /// </summary>
    public static Vector2 cCameraMinZoomLookAtMin = new Vector2(-1000, -1000);
    public static Vector2 cCameraMinZoomLookAtMax = new Vector2(1000, 1000);
    public static Vector2 cCameraMaxZoomLookAtMin = new Vector2(-1000, -1000);
    public static Vector2 cCameraMaxZoomLookAtMax = new Vector2(1000, 1000);

    /// <summary>
    /// Default camera start positions, one for widescreen and one for other screens.
    /// ProcessClientInfo can override the copies held in FCameraParams.
    /// </summary>
    public static Vector3 cCameraStartPosition = new Vector3(4, 13.4f, -11.3f);
    public static Vector3 cCameraStartWidescreen = new Vector3(4, 10, -8);

    // Highlight Colors
    public static Color cRowColumnHighlightValidTint = new Color(0.2f, 0.2f, 0.1f, 0);
    /// <summary>
    /// Tints for highlighted tiles. The highlight methods set every other tile to black, and
    /// TurnOffRowColumnHighlight uses black to clear them all.
    /// </summary>
    public static Color cRowColumnHighlightInvalidTint = new Color(0.5f, 0.1f, 0.1f, 0);

    /// <summary>
    /// Camera parameters read from the world camera, or added and filled from the constants above
    /// when missing. The zoom, height and start-position code reads its limits from here rather
    /// than from the constants.
    /// </summary>
    protected FCameraParams mCameraParams;
    protected Camera mCamera;
    protected float mCameraStartPitch;
    protected Camera mInfrontOfUICamera;
    /// <summary>
    /// Layer indices looked up by name in InitCamera. The in-front-of-UI camera renders only these
    /// two layers.
    /// </summary>
    public int InfrontOfUICameraLayerID;
    public int InfrontAndWorldCameraLayerID;
    /// <summary>
    /// Found or added on the world camera in InitCamera. ShakeCamera does nothing while this is
    /// null.
    /// </summary>
    protected FCameraShake mCameraShake;
    protected FVisWorldTouchableInterface mTouchInterface;

    // End game wait handling
    protected const double cGameEndResultWaitDelay = 2.0;
    /// <summary>
    /// After HandleGameEnd starts waiting for the server's result, Update turns on the end-game
    /// wait indicator after 2 seconds and reports a timeout after 15. Both times are measured in
    /// real UTC time, not scaled game time.
    /// </summary>
    protected const double cGameEndResultWaitTime = 15.0;

    // Time
    protected float mVisTime;
    /// <summary>
    /// mVisTime accumulates scaled frame time and mVisFrame counts Update calls; both stop while
    /// Paused because Update returns early.
    /// </summary>
    protected int mVisFrame;
    protected float mPlaybackSpeed;
    protected FVisTriggerManager mTriggers;

    // Command queGue
    protected FVisCommandQueue mVisCommandQueue;
    /// <summary>
    /// Created in Awake, so both exist before Init assigns SimWorld.
    /// </summary>
    protected FVisSubStepManager mVisSubStepManager;

    // Game host and ui stuff
    protected FDynamicHintManager mDynamicHints;

    // Touch Handling
    protected bool mIgnoreTapEnd;
    /// <summary>
    /// Tap tracking. ClearAllSelection resets both points to (-1, -1) as a no-tap marker and clears
    /// mIgnoreTapEnd.
    /// </summary>
    protected Vector2 mInitialTapPoint;
    protected Vector2 mLastTapPoint;

    // Game Connection Helper for dealing with intermediate messages.
    protected FSimGameConnectionHelper mConnectionHelper;

    // Wait dialog
    protected FPageOkDialog mWaitDialog;

    // Whether or not we have finished our camera intro
    protected bool mCameraIntroDone = false;

    // Toggle to make stats hidden (currently used for LeaderLeague campaign)
    protected bool mHideUnitStats = false;

    // Toggle to cause unit stats to always be shown
    public bool ForceUnitStats = false;

    // Hacky stuff for suppressing playing card warning
    public bool IgnoreWarnTurnEnd = false;

    /// <summary>
    /// Boom, headshot. I really need to remove this.
    /// I hate it. 
    /// Hackiest of all hacky hacks.
    /// </summary>
    public bool ErrorOnOffMapDrag = false;
    /// <summary>
    /// While set, Update feeds a zero time step to the simulation, queues, triggers, players and
    /// units, freezing them without setting Paused. The connection is still pumped, and a
    /// simulation Advance step can still run.
    /// </summary>
    public bool PauseLocalAdvance = false;

    /// <summary>
    /// Camera pose saved by HandleKillCamIn so that HandleKillCamOut can lerp back to it.
    /// </summary>
    protected Vector3 mCameraOriginalPosition;
    protected Quaternion mCameraOriginalRotation;

    /// <summary>
    /// Kill cam progress: HandleKillCamIn sets MovingIn, Update moves it to In once the camera lerp
    /// finishes, HandleKillCamOut sets MovingOut, and Update returns it to None when that lerp
    /// finishes.
    /// </summary>
    protected enum KillCamPhases
    {
        None,
        MovingIn,
        In,
        MovingOut
    };

    /// <summary>
    /// Any phase other than None makes Update block user commands and keeps AllIdle false.
    /// </summary>
    protected KillCamPhases mKillCamPhase = KillCamPhases.None;

    /// <summary>
    /// Wrappers parented to this object by AddAttachment. RemoveAttachments disposes all of them
    /// during Destroy.
    /// </summary>
    protected List<FGameObjectWrapper> mAttachedGOWs = new List<FGameObjectWrapper>();
    /// <summary>
    /// Tile GameObjects cached once in PostSceneLoad, one entry per map (x, z). An entry is null
    /// when no object of the expected name was found, and the highlight methods skip those.
    /// </summary>
    protected Dictionary<FPoint2, GameObject> mTileGOs = new Dictionary<FPoint2, GameObject>();
    /// <summary>
    /// Holds at most one pending-summon effect per tile; placing another on the same tile destroys
    /// the old one first.
    /// </summary>
    protected Dictionary<FPoint2, GameObject> mSummonPendingEffectGOs = new Dictionary<FPoint2, GameObject>();

    public FPageVisWorld PageVisWorld
    {
        get;
        protected set;
    }

    public FStage RenderStage { get { return mRenderStage; } }
    public Vector2 RenderStageCenter { get { return mRenderStageCenter; } }

    public int RoundCount { get { return mRoundCount; } }

    public int ControlPlayerID { get { return mControlPlayerID; } }

    /// <summary>
    /// Null until Init assigns SimWorld. After that it looks the player up by mControlPlayerID,
    /// which stays -1 until SetControlPlayerID succeeds.
    /// </summary>
    public TangoSim.FSimPlayer ControlPlayer
    {
        get
        {
            if (SimWorld == null)
            {
                return null;
            }
            return SimWorld.GetPlayer(mControlPlayerID);
        }
    }

    public FVisPlayer ControlVisPlayer { get { return GetVisPlayer(mControlPlayerID); } }

    /// <summary>
    /// Resolved by the simulation from ControlPlayer, so it depends on the control player being
    /// set.
    /// </summary>
    public TangoSim.FSimPlayer EnemyPlayer
    {
        get
        {
            if (SimWorld == null)
            {
                return null;
            }
            return SimWorld.GetEnemyPlayer(ControlPlayer);
        }
    }

    /// <summary>
    /// The first vis player in list order that is neither the control player nor the world player.
    /// With more than one opponent, only the earliest is returned.
    /// </summary>
    public FVisPlayer EnemyVisPlayer
    {
        get
        {
            for (int i = 0; i < mVisPlayers.Count; i++)
            {
                if (mVisPlayers[i] != ControlVisPlayer && !mVisPlayers[i].IsWorld)
                {
                    return mVisPlayers[i];
                }
            }
            return null;
        }
    }

    public void SaveInternal(FSavegameWriter writer)
    {

    }

    public void LoadInternal(FSavegameReader reader)
    {

    }

    /// <summary>
    /// -1 while there is no simulation world, the same unset value mControlPlayerID starts with.
    /// </summary>
    public int TurnPlayerID
    {
        get
        {
            if (SimWorld == null)
            {
                return -1;
            }
            return SimWorld.TurnPlayerID;
        }
    }
    public TangoSim.FSimPlayer TurnPlayer
    {
        get
        {
            if (SimWorld == null)
            {
                return null;
            }
            return SimWorld.TurnPlayer;
        }
    }

    public bool GameMaybeOver { get { return false; } }

    public bool IsActive { get { return true; } }

    /// <summary>
    /// Update recomputes this on every unpaused frame. It clears the flag, then sets it again when
    /// commands cannot be given (record playback) or a kill cam phase is active. SendSimCommand
    /// also sets it after sending.
    /// </summary>
    public bool BlockUserCommands
    {
        get;
        set;
    }

    public bool ConcedeAttempted
    {
        get;
        set;
    }

    /// <summary>
    /// Set by UpdateIdleStatus on each unpaused frame. It is true only when every unit is idle, the
    /// camera is neither lerping nor in a kill cam, and the sub-step manager reports idle.
    /// </summary>
    public bool AllIdle
    {
        get;
        protected set;
    }

    /// <summary>
    /// The setter goes through SetGameSpeed, so values are clamped and passed on to every unit.
    /// </summary>
    public float GameSpeed
    {
        get
        {
            return mGameSpeed;
        }
        set
        {
            SetGameSpeed(value);
        }
    }

    /// <summary>
    /// mPotentialActionUnitID is the unit whose actions are shown, or -1. mPotentialActions holds
    /// the player's tile indicators and mEnemySummonSpots the enemy summon columns;
    /// RemovePotentialActions resets all three together.
    /// </summary>
    protected int mPotentialActionUnitID = -1;
    protected List<FPotentialAction> mPotentialActions = new List<FPotentialAction>();
    protected List<FPotentialAction> mEnemySummonSpots = new List<FPotentialAction>();

    /// <summary>
    /// Seconds of scaled game time until flashed summon columns are cleared. A negative value means
    /// no flash is pending.
    /// </summary>
    protected float mFlashSummonColumnTimer = -1.0f;

    public int PotentialActionUnitID { get { return mPotentialActionUnitID; } }

    public FCameraParams CameraParams { get { return mCameraParams; } }
    public Camera Camera { get { return mCamera; } }
    public Camera InfrontOfUICamera { get { return mInfrontOfUICamera; } }

    public TangoSim.FSimWorld SimWorld
    {
        get;
        protected set;
    }
    public FCameraLerp CameraLerp
    {
        get;
        protected set;
    }
    public FVisWorldTouchableInterface TouchInterface
    {
        get { return mTouchInterface; }
    }
    /// <summary>
    /// Step number at which record playback halts while Stopped; set to -1 by RequestUnstopGame.
    /// </summary>
    public int StopStepNumber
    {
        get;
        protected set;
    }
    public bool Stopped
    {
        get;
        protected set;
    }
    public bool Paused
    {
        get;
        protected set;
    }
    public bool Active
    {
        get
        {
            return !GameOver;
        }
    }
    public bool GameOver
    {
        get;
        protected set;
    }
    public bool ReceivedGameEndResult
    {
        get;
        protected set;
    }
    public FVisTriggerManager Triggers
    {
        get { return mTriggers; }
        set { mTriggers = value; }
    }
    public List<FDialogBubbleData> IntroBubbleData
    {
        get { return mIntroBubbleData; }
    }
    public FVisCommandQueue VisCommandQueue
    {
        get { return mVisCommandQueue; }
    }
    public FVisSubStepManager VisSubStepManager
    {
        get { return mVisSubStepManager; }
    }

    public FSequenceRunManager SequenceRunManager = new FSequenceRunManager();
    public FVisPositionDB VisPositionDB = new FVisPositionDB();
    public FVisPathDB VisPathDB = new FVisPathDB();
    /// <summary>
    /// UTC time at which HandleGameEnd began waiting for the server's result, or DateTime.MinValue
    /// when not waiting. Update measures the wait from it.
    /// </summary>
    protected DateTime mWaitingForGameResultStartTime = DateTime.MinValue;
    /// <summary>
    /// Impact effect name used for explosive ground taps. ProcessClientInfo can replace it from a
    /// TapGroundExplosion element.
    /// </summary>
    protected string mGroundExplosionFX = "TapGroundExplosion";
    protected List<FDialogBubbleData> mIntroBubbleData = new List<FDialogBubbleData>();
    protected List<FVisPlayer> mVisPlayers = new List<FVisPlayer>();
    /// <summary>
    /// Live unit visuals keyed by sim unit ID, plus projectile visuals keyed by IDs taken from
    /// mNextProjectileID.
    /// </summary>
    protected Dictionary<int, FVisUnit> mVisUnits = new Dictionary<int, FVisUnit>();
    /// <summary>
    /// IDs queued by QueueVisUnitForRemoval. Update removes them after every unit has updated for
    /// the frame, outside the per-unit loop.
    /// </summary>
    protected List<int> mVisUnitsToRemove = new List<int>();
    /// <summary>
    /// Filled in NewTurnPlayer with units whose simulation unit is gone. At the following
    /// NewTurnPlayer, those still missing are queued for removal.
    /// </summary>
    protected List<int> mVisUnitsToRemoveAtEndOfTurn = new List<int>(); // stuff to remove at the end of next turn
    /// <summary>
    /// IDs removed since the last NewTurnPlayer, which clears the list; backs
    /// WasUnitKilledThisTurn.
    /// </summary>
    private List<int> mRemovedUnits = new List<int>();
    /// <summary>
    /// Not cleared in this class; backs WasUnitKilledEver. mRemovedUnitsAllTimeLastTile is a
    /// parallel list holding each removed unit's last tile at the same index, and
    /// GetDeadUnitsLastTile relies on that pairing.
    /// </summary>
    private List<int> mRemovedUnitsAllTime = new List<int>();
    private List<FSimID> mRemovedUnitsAllTimeLastTile = new List<FSimID>();

    // Death THIS TURN
    private List<int> mPreKilled = new List<int>();

    // Summon from limbo
    protected List<FVisUnit> mLimboVisUnits = new List<FVisUnit>();

    /// <summary>
    /// Keeps selection order. SelectUnit refuses duplicates, so each unit appears at most once.
    /// </summary>
    protected List<FVisUnit> mSelectedUnits = new List<FVisUnit>();
    public List<FVisUnit> SelectedUnits { get { return mSelectedUnits; } }

    /// <summary>
    /// Rebuilt from mSelectedUnits by UpdateSelectedPlayers, with each owning player listed once.
    /// </summary>
    protected List<TangoSim.FSimPlayer> mSelectedPlayers = new List<TangoSim.FSimPlayer>();
    public List<TangoSim.FSimPlayer> SelectedPlayers { get { return mSelectedPlayers; } }

    public bool ShowPostgameStats = true;
    public bool ShowStatusText = true;
    public bool ShowCardPlayText = true;
    public bool ShowTable = true;
    public FDynamicHintManager DynamicHints
    {
        get { return mDynamicHints; }
        set { mDynamicHints = value; }
    }

    public string FirstRewardDetails = string.Empty;
    public string MusicTheme = "ThemeGeneric";
    public string AmbientLoop = "AmbientGeneric";

    protected float mOriginalGameSpeed = 1.0f;
    protected float mGameSpeed = 1.0f;
    /// <summary>
    /// Projectile visuals take their IDs from this counter, which starts at 10000 and is
    /// incremented per projectile.
    /// </summary>
    protected int mNextProjectileID = 10000;
    /// <summary>
    /// -1 until NewTurnPlayer records the round count; CreateGameRecord writes it into the record
    /// as Rounds.
    /// </summary>
    protected int mRoundCount = -1;
    /// <summary>
    /// -1 until SetControlPlayerID accepts an ID that has a vis player.
    /// </summary>
    protected int mControlPlayerID = -1;
    public bool AllowDebuffFX = true;
    public bool AllowBuffFX = true;
    /// <summary>
    /// Action index returned by the sub-step when the kill cam starts. It is passed back with
    /// mLastKillCamCommand when the kill cam ends.
    /// </summary>
    private int mKillCamActionIndex = -1;
    public int NumberPlayers
    {
        get { return SimWorld.Players.Count; }
    }

    public float ResourceFlyoffMoveDuration
    {
        get { return 0.2f; }
    }

    public float ResourceFlyoffHoldDuration
    {
        get { return 0.45f; }
    }

    public FSimGameConnection GameConnection
    {
        get
        {
            if (mConnectionHelper == null)
            {
                return null;
            }
            return mConnectionHelper.Connection;
        }
    }

    /// <summary>
    /// Debug shit
    /// </summary>
    public List<string> DebugUnitStrings = new List<string>();

    /// <summary>
    /// Cleared by LoadScene, then invoked once and cleared by PostSceneLoad after the load page is
    /// removed, so handlers added during loading run once per game start.
    /// </summary>
    public static event Action GameStartEvent;
    /// <summary>
    /// End-screen gating: HandleGameEnd sets the queue flag, a 14-second cap and a settle count of
    /// 3, and UpdateIdleStatus counts them down. mShowingGameEndScreen makes PostSceneLoad abandon
    /// its intro if the end screen appears first.
    /// </summary>
    private bool mEndGameScreenQueued;
    private float mEndGameMaxTimeout;
    private int mEndGameSettleCounter;
    private bool mShowingGameEndScreen;
    private TangoSim.FVisCommandKillCamIn mLastKillCamCommand;

    public bool CameraIntroDone
    {
        get { return mCameraIntroDone; }
    }

    /// <summary>
    /// The setter acts only on a change. It then re-syncs every unit's stats node at its adjusted
    /// visual position so the new visibility takes effect at once.
    /// </summary>
    public bool HideUnitStats
    {
        get
        {
            return mHideUnitStats;
        }

        set
        {
            if (mHideUnitStats != value)
            {
                mHideUnitStats = value;

                foreach (var visUnit in mVisUnits.Values)
                {
                    visUnit.SyncStatsNode(visUnit.GetAdjustedVisualPosition(), false);
                }
            }
        }
    }

    public List<FMetaChange> EndGameRewards { get; protected set; }
    public List<FCompletedQuest> CompletedQuests { get; protected set; }
    public List<FUpdatedQuest> UpdatedQuests { get; protected set; }

    /// <summary>
    /// Snapshot of the quests already complete, taken in the constructor. HandlePlayerGameEndResult
    /// leaves these out of CompletedQuests, so only quests finished during this game are reported.
    /// </summary>
    private List<string> mQuestsCompletedBeforeGameEnds;

    /// <summary>
    /// Reused each Update to hold a copy of the unit values. Units are updated from the copy, so a
    /// unit added during an update does not alter the dictionary being enumerated.
    /// </summary>
    private List<FVisUnit> mTempUnitsToUpdate = new List<FVisUnit>();

    /// <summary>
    /// Player whose turn NewTurnPlayer last started. When that player's timer expires in a local
    /// game, Update adds one end-turn command and resets this to -1 so the command is not added
    /// again.
    /// </summary>
    protected int mLocalTurnPlayerID = -1;
    /// <summary>
    /// Commands sent but not yet executed or failed, keyed by SenderLocalID. Each entry carries
    /// stop actions that remove its pending visuals.
    /// </summary>
    protected Dictionary<int, FPendingCommandEntry> mPendingCommandEntries = new Dictionary<int, FPendingCommandEntry>();

    /// <summary>
    /// While FlashSummonCoroutine runs, RemovePotentialActions only sets the interrupt flag. The
    /// coroutine then clears the indicators itself after a closing delay.
    /// </summary>
    private bool mSummonCoroutineRunning;
    private bool mSummonCoroutineInterrupt;

    /// <summary>
    /// Static hooks: GlobalOnVisWorldStart fires when the vis world page is pushed in
    /// PostSceneLoad, and GlobalOnVisWorldDestroy fires at the start of Destroy.
    /// </summary>
    static public event Action<FVisWorld> GlobalOnVisWorldStart;
    static public event Action<FVisWorld> GlobalOnVisWorldDestroy;

    /// <summary>
    /// Counts the instance and snapshots the quests already complete in player meta, before any
    /// game result can arrive; without player meta the snapshot stays empty. The reward and quest
    /// lists are created here so they exist before any game-end code reads them.
    /// </summary>
    public FVisWorld()
    {
        System.Threading.Interlocked.Increment(ref ActiveInstanceCount);

        EndGameRewards = new List<FMetaChange>();
        CompletedQuests = new List<FCompletedQuest>();
        UpdatedQuests = new List<FUpdatedQuest>();
        mEndGameVOs = new List<string>();
        mQuestsCompletedBeforeGameEnds = new List<string>();

        // logic is flawed as this won't work in situations where the player idles during direct battle
        // which is the main use case
        if (FApp.PlayerMeta != null)
        {
            foreach (var quest in FApp.PlayerMeta.Quests)
            {
                if (quest.Complete)
                {
                    mQuestsCompletedBeforeGameEnds.Add(quest.Name);
                }
            }
        }
    }

    /// <summary>
    /// Decrements the instance count when the object is finalized. Interlocked keeps the count
    /// correct because finalizers run on a different thread from the constructor.
    /// </summary>
    ~FVisWorld()
    {
        System.Threading.Interlocked.Decrement(ref ActiveInstanceCount);
    }

    /// <summary>
    /// Unity calls Awake inside AddComponent, so the command queue and sub-step manager exist
    /// before Init assigns SimWorld and starts PostSceneLoad.
    /// </summary>
    private void Awake()
    {
        mVisCommandQueue = new FVisCommandQueue(this);
        mVisSubStepManager = new FVisSubStepManager(this);
    }

    private void Start()
    {
    }

    /// <summary>
    /// Entry coroutine for a battle. It loads the scene, creates the VisWorld GameObject and
    /// component, attaches the simulation world, restores saved triggers when resuming, and hooks
    /// simulation events before running PostSceneLoad. alreadyStarted marks a resumed game: it is
    /// stored on the simulation as WasLoadedFromFile and skips the intro camera animation.
    /// </summary>
    public static IEnumerator Init(FSimWorld simWorld, FSimGameConnectionHelper connectionHelper, int controlPlayerID, bool alreadyStarted)
    {
        if (FApp.HUD.PageRewards != null)
        {
            FApp.HUD.PageRewards.ClearRewards();
        }

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "VisWorldInitBegin", simWorld.SceneName);

        if (FApp.PrefabPool != null)
        {
            FApp.PrefabPool.TryInitializingPools();
        }

        FApp.LastGameWon = null;

        // Scene it ..
        yield return FGameUtil.StartCoroutine(LoadScene(simWorld.SceneName));

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "VisWorldInitLoadSceneDone", simWorld.SceneName);

        // Created only after the scene load completes, because the single-mode load in LoadScene
        // replaces the previous scene's objects.
        GameObject visWorldObj = new GameObject("VisWorld");

        FVisWorld visWorld = visWorldObj.AddComponent<FVisWorld>();
        visWorld.SimWorld = simWorld;
        visWorld.SimWorld.WasLoadedFromFile = alreadyStarted;

        // Restore state for triggers?
        if (alreadyStarted && FApp.FSaveGameClientInfo.LoadedVisTriggerManager != null)
        {
            visWorld.Triggers = FApp.FSaveGameClientInfo.LoadedVisTriggerManager;
            visWorld.Triggers.Initialize(visWorld);
        }
        // Cleared whether or not the saved trigger state was used, so saved client data does not
        // carry into a later game.
        FApp.FSaveGameClientInfo.ClearSaveGameClientInfo();

        visWorld.DynamicHints = new FDynamicHintManager();
        visWorld.DynamicHints.Init(visWorld);

        visWorld.mConnectionHelper = connectionHelper;
        // Published globally before the event hooks and PostSceneLoad run. Code such as the kill
        // cam, projectile and idle paths reaches the world through FApp.VisWorld.
        FApp.VisWorld = visWorld;

        // Clean up references after the vis world
        visWorld.mWeakRefFacade = new WeakRefFacade(visWorld);

        // Simulation callbacks point at the facade, not at this component. The facade holds only a
        // weak reference, so once the component is collected these callbacks do nothing.
        simWorld.StateChangeHandler += new Action<FSimWorld.States, FSimWorld.States>(visWorld.mWeakRefFacade.SimWorldStateChanged);
        // Assigned rather than added, so this replaces any earlier send handler on the simulation
        // world.
        simWorld.SendSimCommandHandler = new Action<FSimCommand>(visWorld.mWeakRefFacade.SendSimCommand);
        simWorld.OutOfSyncHandler += new Action<int, FSimSyncStep>(visWorld.mWeakRefFacade.HandleOutOfSync);
        simWorld.SimCommandExecutedHandler += new Action<FSimCommand>(visWorld.mWeakRefFacade.SimCommandExecuted);

        simWorld.PublicLogHandler += new Action<int, FPublicLogEntry>(visWorld.mWeakRefFacade.HandlePublicLog);

        if( FApp.HUD.PageBlade != null )
        {
            FApp.HUD.PageBlade.CompleteTeachingInAllPages();
        }

        // Runs on this component, so the coroutine stops when the component is destroyed. Init
        // completes only after PostSceneLoad finishes, including its waits.
        yield return visWorld.StartCoroutine(visWorld.PostSceneLoad(controlPlayerID, alreadyStarted));


        // Yeah, everything works ..
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "VisWorldInitComplete", simWorld.SceneName);
    }

    /// <summary>
    /// Loads a scene by name. When scene loading is delayed, it first makes sure the scene's asset
    /// bundle is present, then loads the configured delayed bundles, and finally loads the scene
    /// itself in single mode, replacing the current scene.
    /// </summary>
    public static IEnumerator LoadScene(string sceneName)
    {
        // Drops start handlers left over from a previous game, so PostSceneLoad fires only
        // handlers added during this load.
        GameStartEvent = null;

        if (FPerformanceManager.LowMemoryMode)
        {
            FApp.FreeResources();
        }

        // Load the base map
        if (FConfigCore.SceneDelayLoad)
        {
            // A null bundle, or one already loaded, skips straight to the delayed-bundle step.
            FAssetBundleEntry bundle = FAssetBundleManager.GetBundleForScene(sceneName);
            if (bundle != null && bundle.Bundle == null)
            {
                if (FConfigCore.QueuePreloadAssetBundle)
                {
                    FAssetPreloader.QueuePreloadAssetBundle(bundle);

                    // Polls every 0.1 seconds and pumps the preloader queue until it is empty
                    // before continuing.
                    while (FAssetPreloader.GetQueueLength() > 0)
                    {
                        yield return new WaitForSeconds(0.1f);

                        // update the loading queue or other stuff
                        // If we do check the amount of milliseconds, even just checking Time.realtimeSinceStartup will trigger a waning in the Profiler
                        FAssetPreloader.UpdateQueue();
                    }
                }
                else
                {
                    bundle.LoadBundleFromLocalFile(FAssetBundleManager.mAssetPathToBundleMap, FAssetBundleManager.mSceneNameMap, false, true, string.Empty);
                }
            }
        }

        if (FConfigCore.LoadDelayedBundles)
        {
            // Set the paths we want to preload the units for when low memory
            List<string> ignoredBundles = new List<string>();

            // In low-memory mode, with bundle unloading and unit bundles both enabled, the two
            // unit prefab paths are left out of the delayed load.
            if (FConfigCore.AssetBundleUnloading && FPerformanceManager.LowMemoryMode)
            {
                if (FConfigCore.AbUnits)
                {
                    ignoredBundles.Add("prefabs/units/");
                    ignoredBundles.Add("phase02/prefabs/units/");
                }
            }

            FAssetBundleManager.LoadDelayLoadingAssetBundles(ignoredBundles);
        }

        // Waits for the asynchronous scene load to finish before going on.
        yield return FAssetBundleManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);

        // Give everything else some chance to spin up
        // for RC3164 at least, the loading of FXCastle_Generic_VFX_Rimlite_15 and FXCastle_Generic_VFX_Rimlite_47 causes a hitch, 
        // because the shader gets compiled during loading (?) - the subsequent YieldLoading takes care of some initialization for FAssetBundleLoadOperationFullAsync
        yield return null;
        // Two extra frames give newly loaded objects time to initialise before the caller creates
        // the vis world.
        yield return null;
    }

    /// <summary>
    /// Second half of start-up, after the component exists. It subscribes to server messages,
    /// builds the cameras, render stage, page, players, units and tile cache, applies level client
    /// info and tells the server the client is ready, then waits for pregame or play before
    /// starting the intro. Players must be created before SetControlPlayerID, and units before the
    /// initial Update(true) pass.
    /// </summary>
    protected IEnumerator PostSceneLoad(int controlPlayerID, bool alreadyStarted)
    {
        // Only networked games have a connection. In local games these handlers are never
        // attached.
        if (GameConnection != null)
        {
            GameConnection.AdvanceSimEvent += new Action<FGameServerMessageAdvanceSim>(HandleAdvanceSim);
            GameConnection.SimCommandFailedEvent += new Action<FGameServerMessageSimCommandFailed>(SimCommandFailed);
            GameConnection.NewPlayerTurnEvent += new Action<FGameServerMessageNewPlayerTurn>(HandleNewPlayerTurn);
            GameConnection.SetPlayerDataEvent += new Action<FGameServerMessageSetPlayerData>(HandleSetPlayerData);
            GameConnection.TauntEvent += new Action<FGameServerMessageTaunt>(HandleTaunt);
            GameConnection.ChatEvent += new Action<FGameServerMessageChat>(HandleChat);
            GameConnection.OutOfSyncEvent += new Action<FGameServerMessageOutOfSync>(HandleOutOfSync);
            GameConnection.BeginPregameEvent += new Action<FGameServerMessageBeginPregame>(HandleBeginPregame);
            GameConnection.BeginGameplayEvent += new Action<FGameServerMessageBeginGameplay>(HandleBeginGameplay);
            GameConnection.TurnTimeRemainingUpdateEvent += new Action<int, Fix64, bool>(HandleTurnTimeRemainingUpdate);
        }

        // Lobby chat goes to the string overload of HandleChat, which matches senders by visible
        // name; Destroy unsubscribes it.
        if (FApp.ServerGameManager != null)
        {
            FApp.ServerGameManager.LobbyChatReceivedEvent += HandleChat;
        }

        //====================================
        // Cameras
        //====================================

        InitCamera();

        //====================================
        // Flash stages
        //====================================

        mRenderStage = new FStage("VisWorld");
        mRenderStage.SetShouldSortByZ(true);
        Futile.AddStageAtIndex(mRenderStage, 0);
        mRenderStageCenter = Vector2.zero;

        PageVisWorld = new FPageVisWorld("PageVisWorld");
        PageVisWorld.LayoutPage();

        //====================================
        // Set up players
        //====================================

        CreatePlayers();
        // Must follow CreatePlayers, because SetControlPlayerID returns false when no vis player
        // has the requested ID.
        SetControlPlayerID(controlPlayerID);

        //====================================
        // Set up table.
        //====================================

        mRenderStage.MarkDirtyRecursive();

        //====================================
        // Set up units
        //====================================

        RefreshFromSimWorld();

        //====================================
        // Update camera position
        //====================================
        Update(true);

        //====================================
        // Cache tile stuff.
        //====================================
        mTileGOs.Clear();
        // Caches each tile's GameObject by finding "Tile" followed by x and then z, so tile (2, 3)
        // is looked up as Tile23. The highlight methods later index this dictionary for every map
        // tile.
        FPoint2 p = new FPoint2();
        for (int x = 0; x < SimWorld.Map.Size.x; x++)
        {
            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                p.Set(x, z);
                mTileGOs.Add(p, GameObject.Find("Tile" + x + z));
            }
        }

        if (mIntroBubbleData == null)
        {
            mIntroBubbleData = new List<FDialogBubbleData>();
        }
        else
        {
            mIntroBubbleData.Clear();
        }

        // Level-specific client XML is applied once and then dropped from the simulation world.
        if (SimWorld.ClientInfoRoot != null)
        {
            ProcessClientInfo(SimWorld.ClientInfoRoot);
            SimWorld.ClientInfoRoot = null;
        }

        if (GameConnection != null)
        {
            // Tells the server this client has loaded. The loop below waits for the server to move
            // the game into pregame or play.
            GameConnection.SendClientReadyCommand();

            FApp.HUD.PageLoad.Body = string.Empty;
        }

        // Waits here until the server or local sim reaches pregame or play. If the end screen
        // was already shown in the meantime, the rest of the intro is abandoned.
        while (SimWorld.State != FSimWorld.States.Active && SimWorld.State != FSimWorld.States.PreGame)
        {
            yield return null;
        }
        // Set when the end screen was shown during the wait; in that case the intro and the rest
        // of start-up are skipped.
        if (mShowingGameEndScreen)
        {
            yield break;
        }

        // Removes every page but the load page, which stays up until the waits below finish.
        FApp.HUD.RemoveAllUIPagesExceptFor(FApp.HUD.PageLoad);
        FApp.HUD.PushPage(PageVisWorld, true);
        if (GlobalOnVisWorldStart != null)
        {
            GlobalOnVisWorldStart(this);
        }

        FApp.HUD.PageLoad.Alpha = 0.999f;

        //====================================
        // Start the camera intro.
        HideUnitStats = false;
        yield return new WaitForEndOfFrame();

        // A resumed game skips the camera animator. With no animator, IntroCamDone is called
        // directly further down.
        Animator camAnimator = null;
        if (alreadyStarted == false)
        {
            camAnimator = mCamera.gameObject.GetComponent<Animator>();
        }

        if (camAnimator != null)
        {
            mCameraIntroDone = false;

            yield return new WaitForSeconds(0.2f);

            // The animator runs for a single frame and is then held off until the load page is
            // removed, where it is enabled again to play. Unit stats stay hidden meanwhile.
            camAnimator.enabled = true;
            yield return new WaitForEndOfFrame();
            camAnimator.enabled = false;

            HideUnitStats = true;
        }

        // Extra settle time before the load page is removed: 3 seconds in low-memory mode, 1
        // second otherwise.
        if (FConfigCore.LoadDelayFix)
        {
            if (FPerformanceManager.LowMemoryMode)
            {
                yield return new WaitForSeconds(3.0f);
            }
            else
            {
                yield return new WaitForSeconds(1.0f);
            }
        }

        FApp.HUD.RemovePage(FApp.HUD.PageLoad);

        // With an animator the intro plays and IntroCamDone is not called here. Without one it is
        // called now with wasAnimating false, which snaps the camera to its start position.
        if (camAnimator != null)
        {
            camAnimator.enabled = true;
        }
        else
        {
            IntroCamDone(false);
        }

        // queue up any post-splashscreen actions.
        if (GameStartEvent != null)
        {
            GameStartEvent();
            GameStartEvent = null;
        }
        //====================================

        if (SimWorld.IsPlayingRecordGame && FConfig.AutoStartRecordGamePlayback == false)
        {
            // Record playback that should not start on its own is stopped at the current step, so
            // it waits for RequestUnstopGame.
            RequestStopGame(SimWorld.StepNumber);
        }

        // extra startup protection against scene corruption
        yield return new WaitForSeconds(5.0f);

        // The world may have been torn down during the five-second wait; start-up then ends
        // without signalling completion.
        if (FApp.VisWorld == null)
        {
            yield break;
        }

        SetupPositionDataDefaults();

        // Tell the app we're done (no more visworld-necessary coroutines that need to run)
        FApp.VisWorldInitDone();
        yield break;
    }

    /// <summary>
    /// Rebuilds the position database with a single named entry, CardEffect, at (2, 2, 2); every
    /// other position is cleared.
    /// </summary>
    private void SetupPositionDataDefaults()
    {
        if (this.VisPositionDB == null)
        {
            this.VisPositionDB = new FVisPositionDB();
        }

        this.VisPositionDB.ClearAllPositions();

        int cardEffectPositionID = FVisPositionDB.GetVisPositionID("CardEffect");
        Vector3 cardEffectWorldPosition = new Vector3(2.0f, 2.0f, 2.0f);
        this.VisPositionDB.UpdatePosition(cardEffectPositionID, cardEffectWorldPosition);
    }

    /// <summary>
    /// Finishes the intro: unpauses, clears Stopped, shows unit stats and marks the intro done. At
    /// the end of the frame it moves the camera to its start position, interpolating only when an
    /// intro animation was playing.
    /// </summary>
    public void IntroCamDone(bool wasAnimating)
    {
        PageVisWorld.IntroCamDone();

        Paused = false;
        Stopped = false;
        HideUnitStats = false;

        mCameraIntroDone = true;

        FGameUtil.ExecuteAtEndOfFrame(
            delegate
            {
                SetCameraToStartPosition(wasAnimating);
            }
        );
    }

    // Create the world camera.
    protected void InitCamera()
    {
        // Reuses a WorldCamera already in the scene and leaves its settings alone. Only a camera
        // cloned from the prefab gets the clear flags, depth, clip planes and field of view set
        // here.
        GameObject cameraGO = GameObject.Find("WorldCamera");
        if (cameraGO == null)
        {
            cameraGO = FUtil.ClonePrefab("Prefabs/System/WorldCamera");
            mCamera = cameraGO.GetComponent<Camera>();
            mCamera.name = "WorldCamera";

            mCamera.clearFlags = CameraClearFlags.SolidColor;
            mCamera.backgroundColor = Color.black;
            mCamera.depth = 50;
            mCamera.nearClipPlane = cCameraNear;
            mCamera.farClipPlane = cCameraFar;
            mCamera.fieldOfView = cCameraFOV;
            mCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
            mCamera.orthographic = false;
        }
        else
        {
            mCamera = cameraGO.GetComponent<Camera>();
        }

        // The outline renderer gets its two materials from shaders looked up by name. This applies
        // to both found and cloned cameras.
        if (FConfig.UseOutline)
        {
            FOutlineRenderer outlineRenderer = FUtil.GetOrCreateComponent<FOutlineRenderer>(cameraGO);
            outlineRenderer.Outline2Material = new Material(Shader.Find("DordeLin/BXPOutline2"));
            outlineRenderer.BlurMaterial = new Material(Shader.Find("DordeLin/BXPSeparableBlur"));
        }

        // Do not allow the camera to run.
        Animator camAnimator = mCamera.GetComponent<Animator>();
        // The intro animator stays off until PostSceneLoad decides whether to play it.
        if (camAnimator && camAnimator.enabled == true)
        {
            camAnimator.enabled = false;
        }

        // An FCameraParams already on the camera is kept. Otherwise one is added and filled from
        // the class constants.
        mCameraParams = mCamera.GetComponent<FCameraParams>();

        if (mCameraParams == null)
        {
            mCameraParams = cameraGO.AddComponent<FCameraParams>();

            mCameraParams.DefaultHeight = cCameraDefaultHeight;
            mCameraParams.SoftMinHeight = cCameraSoftMinHeight;
            mCameraParams.SoftMaxHeight = cCameraSoftMaxHeight;
            mCameraParams.HardMinHeight = cCameraHardMinHeight;
            mCameraParams.HardMaxHeight = cCameraHardMaxHeight;
            mCameraParams.HardMaxHeightNoConstraints = cCameraHardMaxHeightNoConstraints;

            mCameraParams.MinZoomLookAtMin = cCameraMinZoomLookAtMin;
            mCameraParams.MinZoomLookAtMax = cCameraMinZoomLookAtMax;
            mCameraParams.MaxZoomLookAtMin = cCameraMaxZoomLookAtMin;
            mCameraParams.MaxZoomLookAtMax = cCameraMaxZoomLookAtMax;

            mCameraParams.StartPosition = cCameraStartPosition;
            mCameraParams.StartPositionWidescreen = cCameraStartWidescreen;
        }

        // Start position and pitch are applied now, so the initial Update and the stats nodes see
        // a usable camera before the intro runs.
        if (Futile.Screen.IsWidescreen)
        {
            mCamera.transform.position = mCameraParams.StartPositionWidescreen;
        }
        else
        {
            mCamera.transform.position = mCameraParams.StartPosition;
        }

        mCamera.transform.rotation = Quaternion.Euler(cCameraDefaultPitch, 0.0f, 0.0f);

        // Add pre-cull component.
        if (cameraGO.GetComponent<FCameraPreCull>() == null)
        {
            cameraGO.AddComponent<FCameraPreCull>();
        }

        // Add camera component.
        if (cameraGO.GetComponent<FCamera>() == null)
        {
            cameraGO.AddComponent<FCamera>();
        }

        mCameraShake = FUtil.GetOrCreateComponent<FCameraShake>(cameraGO);
        CameraLerp = FUtil.GetOrCreateComponent<FCameraLerp>(cameraGO);

        // Removes layers 30 and 31 from the world camera's culling mask, whatever the scene had
        // set.
        int martianLayer = (1 << 30) | (1 << 31);
        mCamera.cullingMask = mCamera.cullingMask & ~martianLayer;
        // Recorded after the default pitch is applied, so SetCameraToStartPosition returns the
        // camera to this pitch.
        mCameraStartPitch = GetCameraPitch();

        // Is this a bit hackish use of layers? Yes.
        // But it works.
        if (mInfrontOfUICamera == null)
        {
            // Built only once. The extra camera is parented to the world camera with zero local
            // offset and rotation, so it follows every move and turn, and it renders only the two
            // named layers.
            InfrontAndWorldCameraLayerID = LayerMask.NameToLayer("HackInfrontAndWorldCamera");
            InfrontOfUICameraLayerID = LayerMask.NameToLayer("HackInFrontOfUICamera");

            GameObject uiCamGO = FUtil.ClonePrefab("Prefabs/System/InFrontOfUIWorldCamera");
            mInfrontOfUICamera = uiCamGO.GetComponent<Camera>();

            uiCamGO.transform.parent = cameraGO.transform;
            uiCamGO.transform.localPosition = Vector3.zero;
            uiCamGO.transform.localRotation = Quaternion.identity;

            // The sepia helper is registered with Futile and unregisters itself when its
            // GameObject is destroyed.
            var sepiaHelper = FUtil.GetOrCreateComponent<FUISepiaCameraHelper>(uiCamGO);
            Futile.AddSepiaCameraHelper(sepiaHelper);
            sepiaHelper.ActionOnDestroy += delegate
            {
                Futile.RemoveSepiaCameraHelper(sepiaHelper);
            };

            // Copies the world camera's settings to the in-front camera when it is created. Later
            // changes to the world camera are copied only if this is called again.
            UpdateInfrontOfUICameraParams();
        }
    }

    /// <summary>
    /// Keeps the in-front camera matched to the world camera's projection and viewport. It clears
    /// only depth and draws at depth 100, above the world camera's 50, so its layers appear over
    /// the world image.
    /// </summary>
    private void UpdateInfrontOfUICameraParams()
    {
        if (mInfrontOfUICamera != null && mCamera != null)
        {
            mInfrontOfUICamera.clearFlags = CameraClearFlags.Depth;
            mInfrontOfUICamera.cullingMask = (1 << InfrontOfUICameraLayerID) | (1 << InfrontAndWorldCameraLayerID);
            mInfrontOfUICamera.depth = 100.0f;
            mInfrontOfUICamera.backgroundColor = mCamera.backgroundColor;
            mInfrontOfUICamera.nearClipPlane = mCamera.nearClipPlane;
            mInfrontOfUICamera.farClipPlane = mCamera.farClipPlane;
            mInfrontOfUICamera.fieldOfView = mCamera.fieldOfView;
            mInfrontOfUICamera.rect = mCamera.rect;
            // I don't know why, but depth should always be slightly higher..
            var tempUICameraRect = mCamera.rect;
            tempUICameraRect.y += 0.0001f;
            mInfrontOfUICamera.rect = tempUICameraRect;

            mInfrontOfUICamera.orthographic = mCamera.orthographic;
        }
    }

    /// <summary>
    /// True only while the simulation is Active and the turn belongs to the control player; pregame
    /// and game over always give false.
    /// </summary>
    public bool IsControlPlayersTurn()
    {
        if (SimWorld.State != FSimWorld.States.Active)
        {
            return false;
        }

        if (TurnPlayerID == mControlPlayerID)
        {
            return true;
        }
        return false;
    }

    public FSimPlayer GetPlayer(int id)
    {
        if (SimWorld == null)
        {
            return null;
        }

        return SimWorld.GetPlayer(id);
    }

    public void DoPauseGameUI()
    {
        bool isController = false;

        if (isController && !FApp.HUD.PagePauseMini.OnStage)
        {
            FApp.HUD.PushPage(FApp.HUD.PagePauseMini, true);
        }
        if (!isController && !FApp.HUD.PagePause.OnStage)
        {
            FApp.HUD.PushPage(FApp.HUD.PagePause, true);
        }
        PageVisWorld.DoPauseGameUI();
        FFont.DF_GlobalCounter++;
    }

    public void DoResumeGameUI()
    {
        if (FApp.HUD.PagePause.OnStage)
        {
            FApp.HUD.PagePause.TransitionOut();
        }
        if (FApp.HUD.PagePauseMini.OnStage)
        {
            FApp.HUD.PagePauseMini.TransitionOut();
        }
        PageVisWorld.DoResumeGameUI();
    }

    /// <summary>
    /// Always shows the pause UI, but pauses only a local simulation; networked games keep running
    /// under the pause page. While paused, Update stops after the connection pump and the triggers'
    /// paused update.
    /// </summary>
    public void RequestPauseGame()
    {
        DoPauseGameUI();

        if (SimWorld == null || SimWorld.IsLocal == false)
        {
            return;
        }

        Paused = true;
        // Each unit visual is paused as well, so unit animations stop along with the simulation.
        foreach (FVisUnit visUnit in mVisUnits.Values)
        {
            visUnit.Pause(true);
        }
        FFont.DF_GlobalCounter++;
    }

    /// <summary>
    /// Unpauses unconditionally, including when RequestPauseGame only showed the UI for a networked
    /// game.
    /// </summary>
    public void RequestResumeGame()
    {
        Paused = false;
        foreach (FVisUnit visUnit in mVisUnits.Values)
        {
            visUnit.Pause(false);
        }
        DoResumeGameUI();
    }

    /// <summary>
    /// Only record playback can be stopped, only while the simulation is active, and never at a
    /// step already passed. Update then advances until StepNumber reaches stepNumber; for example,
    /// stopping at 50 from step 48 lets the steps from 48 and 49 run.
    /// </summary>
    public void RequestStopGame(int stepNumber)
    {
        if (SimWorld == null)
        {
            return;
        }

        if (SimWorld.IsPlayingRecordGame == false)
        {
            return;
        }

        if (SimWorld.IsActive == false)
        {
            return;
        }

        if (stepNumber < SimWorld.StepNumber)
        {
            return;
        }

        Stopped = true;
        StopStepNumber = stepNumber;
    }

    public void RequestUnstopGame()
    {
        if (Stopped == false)
        {
            return;
        }

        Stopped = false;
        StopStepNumber = -1;
    }

    /// <summary>
    /// Unity's per-frame entry point. The initial call from PostSceneLoad passes true, which
    /// updates the visuals without advancing the simulation.
    /// </summary>
    public void Update()
    {
        Update(false);
    }


    /// <summary>
    /// One frame of the battle, in a fixed order: network pump, pause handling, command gating,
    /// simulation time and turn-timer expiry, a simulation step, then the command queue, sequences,
    /// summon flash, kill cam, triggers, hints, players, units, deferred removals, idle status and
    /// the end-game result wait. Everything after the pause check uses the same scaled delta, so
    /// game speed and PauseLocalAdvance affect all of it.
    /// </summary>
    public void Update(bool initialUpdateFromLoad)
    {
        if (mConnectionHelper != null)
        {
            mConnectionHelper.UpdateConnection();
        }

        // Mirrors speed and pause into a global holder before the pause check, so the holder stays
        // current while paused.
        FGlobalsBackFromMainGameHack.GameSpeed = this.GameSpeed;
        FGlobalsBackFromMainGameHack.Paused = this.Paused;

        if (Paused && Triggers != null)
        {
            Triggers.UpdatePaused();
        }

        // While paused, nothing below runs: no simulation time, no step, no unit updates and no
        // removals.
        if (Paused)
        {
            return;
        }

        BlockUserCommands = false;

        // If we've exhausted our commands, block for user input until the server resolves our state.
        if (!CanGiveSimCommands())
        {
            BlockUserCommands = true;
        }

        // Frame time scaled by game speed; for example, 0.016 s at speed 2 gives 0.032 s of
        // simulation and visual time.
        float tSimAdvanceTime = Time.deltaTime;
        tSimAdvanceTime *= mGameSpeed;

        if (PauseLocalAdvance)
        {
            tSimAdvanceTime = 0;
        }

        mVisTime += tSimAdvanceTime;

        // Real-time updates also run during pregame, but the stepping further down runs only while
        // Active.
        if (SimWorld.IsActive || SimWorld.IsPregame)
        {
            SimWorld.RealtimeUpdate((Fix64)tSimAdvanceTime);
        }

        // Local turn timeout. When the timer runs out for the player whose turn this client
        // started, an end-turn command is added for that player, carrying its wait time and
        // whether it issued any command this turn.
        if (SimWorld.IsActive && SimWorld.IsLocal && SimWorld.HasTurnTimerExpired && SimWorld.TurnPlayerID == mLocalTurnPlayerID)
        {
            Fix64 waitTime = Fix64.Zero;
            FVisPlayer player = GetVisPlayer(SimWorld.TurnPlayerID);
            if (player != null)
            {
                waitTime = player.WaitTime;
            }

            if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
            {
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventEndTurn(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID, waitTime);
            }

            bool playerWasInactive = !SimWorld.TurnPlayerHasIssuedCommand;
            FCoreUtil.Log("FVisWorld:Pregame timer expired - sending FSimCommandEndTurn for playerID = " + SimWorld.TurnPlayerID + "  playerWasInactive = " + playerWasInactive);

            SimWorld.AddSimCommand(new FSimCommandEndTurn(SimWorld.TurnPlayerID, waitTime, playerWasInactive), null);
            // Cleared so the end turn is added only once; NewTurnPlayer sets it again for the next
            // turn.
            mLocalTurnPlayerID = -1;
        }

        // Skipped on the initial call from loading. The step number from before the advance is the
        // one the sync hash is reported against.
        if (!initialUpdateFromLoad && SimWorld.IsActive && CanAdvanceSim())
        {
            int oldStepNumber = SimWorld.StepNumber;

            bool stepIt = true;
            if (Stopped)
            {
                // Stopped playback halts once the step number reaches StopStepNumber.
                if (StopStepNumber <= oldStepNumber)
                {
                    stepIt = false;
                }
            }

            if (stepIt)
            {
                // A returned hash is forwarded to a connected server for sync checking; without a
                // connected server it is dropped.
                FSimSyncHash syncHash = SimWorld.Advance();
                if (syncHash != null)
                {
                    if (GameConnection != null)
                    {
                        if (GameConnection.Connected)
                        {
                            GameConnection.SendSyncCommand(oldStepNumber, syncHash);
                        }
                    }
                }
            }
        }

        // Queued visual commands and sequences get the scaled delta, so both see zero while
        // PauseLocalAdvance is set.
        mVisCommandQueue.Update(tSimAdvanceTime);
        SequenceRunManager.Update(tSimAdvanceTime);
        // The flash timer counts down in scaled time, so at speed 2 the 2-second summon flash
        // clears after about 1 real second.
        if (mFlashSummonColumnTimer > 0.0f)
        {
            mFlashSummonColumnTimer -= tSimAdvanceTime;

            if (mFlashSummonColumnTimer < Mathf.Epsilon)
            {
                RemovePotentialActions();
            }
        }

        // Advances the kill cam once the camera lerp stops: MovingIn becomes In and MovingOut
        // becomes None, each firing its done event. User commands are blocked on every frame with
        // a non-None phase, including the frame on which it ends.
        if (mKillCamPhase != KillCamPhases.None)
        {
            if (!CameraLerp.IsInterpolating)
            {
                if (mKillCamPhase == KillCamPhases.MovingIn)
                {
                    FApp.VisWorld.NotifyEvent(FSimID.Invalid, "Event.KillCamIn.Done");
                    mKillCamPhase = KillCamPhases.In;

                }
                else
                    if (mKillCamPhase == KillCamPhases.MovingOut)
                    {
                        FApp.VisWorld.NotifyEvent(FSimID.Invalid, "Event.KillCamOut.Done");
                        mKillCamPhase = KillCamPhases.None;

                        HideUnitStats = false;
                    }
            }

            BlockUserCommands = true;
        }

        if (Triggers != null)
        {
            Triggers.Update(tSimAdvanceTime);
        }

        if (DynamicHints != null)
        {
            DynamicHints.Update();
        }

        if (PageVisWorld != null)
        {
            PageVisWorld.DismissDynamicDialog = false;
        }

        for (int i = 0; i < mVisPlayers.Count; i++)
        {
            mVisPlayers[i].Update(tSimAdvanceTime);
        }

        mTempUnitsToUpdate.Clear();
        foreach (var unit in mVisUnits.Values)
        {
            mTempUnitsToUpdate.Add(unit);
        }

        for (int i = 0; i < mTempUnitsToUpdate.Count; ++i)
        {
            mTempUnitsToUpdate[i].Update(tSimAdvanceTime);
        }

        // Deferred removals. For each queued ID still present, the unit's potential actions are
        // cleared if it owned them, its visuals are released, and it is recorded as killed this
        // turn and ever, with its last tile stored as a tile SimID. IDs already gone are ignored,
        // and the queue is emptied every frame.
        for (int i = 0; i < mVisUnitsToRemove.Count; i++)
        {
            if (mVisUnits.ContainsKey(mVisUnitsToRemove[i]) == true)
            {
                if (mPotentialActionUnitID == mVisUnitsToRemove[i])
                {
                    RemovePotentialActions();
                }

                FVisUnit visUnit = mVisUnits[mVisUnitsToRemove[i]];
                if (visUnit != null)
                    visUnit.ReleaseStuff();

                mVisUnits.Remove(mVisUnitsToRemove[i]);
                mRemovedUnits.Add(mVisUnitsToRemove[i]);
                mRemovedUnitsAllTime.Add(mVisUnitsToRemove[i]);
                FSimID unitsLastTile = new FSimID(FSimID.IDTypes.Tile, FApp.VisWorld.SimWorld.ConvertFPoint2ToID(visUnit.GetTilePosition()));
                mRemovedUnitsAllTimeLastTile.Add(unitsLastTile);
            }
        }
        mVisUnitsToRemove.Clear();

        // Runs after the removals, so units removed this frame no longer count toward idle status.
        UpdateIdleStatus(tSimAdvanceTime);

        // End-game wait: after 2 seconds of real time without a result the wait indicator turns
        // on; after 15 the page reports a timeout and waiting stops. A result that arrives first
        // clears the start time and ends the wait.
        if (!ReceivedGameEndResult && mWaitingForGameResultStartTime != DateTime.MinValue)
        {
            double waitTime = (DateTime.UtcNow - mWaitingForGameResultStartTime).TotalSeconds;
            if (waitTime > cGameEndResultWaitTime)
            {
                PageVisWorld.EndGameWaitTimedOut();
                mWaitingForGameResultStartTime = DateTime.MinValue;
            }
            else if (waitTime > cGameEndResultWaitDelay)
            {
                FApp.PageVisWorld.TurnOnEndGameWait();
            }
        }

        mVisFrame++;
    }

    /// <summary>
    /// Event kinds passed to nearby idle units by ReactToActionEvent.
    /// </summary>
    public enum ActionEvents
    {
        None,
        KillShotOn,
        KillShotOff,
        Kill
    }

    /// <summary>
    /// Sends the event to the visual command queue and, when the source is a unit with a visual, to
    /// that unit as well. Invalid or non-unit sources reach only the queue.
    /// </summary>
    public void NotifyEvent(FSimID sourceID, string eventString, bool ignoreSimID = false, bool forceEventStart = false)
    {
        mVisCommandQueue.NotifyEvent(sourceID, eventString, ignoreSimID, forceEventStart);

        if (sourceID != FSimID.Invalid)
        {
            if (sourceID.IDType == FSimID.IDTypes.Unit)
            {
                FVisUnit visUnit = GetVisUnit(sourceID.ID);
                if (visUnit != null)
                {
                    visUnit.NotifyEvent(sourceID, eventString);
                }
            }
        }
    }

    // Set up players, cards, etc.
    protected void CreatePlayers()
    {
        // Creates one vis player per simulation player, in index order; GetVisPlayer(int) later
        // treats a player ID as an index into this list.
        if (SimWorld == null)
            return;

        for (int i = 0; i < SimWorld.NumberPlayers; ++i)
        {
            FVisPlayer visPlayer = new FVisPlayer(this, i);
            mVisPlayers.Add(visPlayer);
        }
    }

    /// <summary>
    /// Out-of-range IDs, including the unset value -1, give null.
    /// </summary>
    public FVisPlayer GetVisPlayer(int id)
    {
        if (id < 0 || id >= mVisPlayers.Count)
            return null;
        return mVisPlayers[id];
    }

    public FVisPlayer GetVisPlayer(string name)
    {
        for (int i = mVisPlayers.Count, v = 0; v < i; v++)
        {
            if (mVisPlayers[v].Name == name)
                return mVisPlayers[v];
        }
        return null;
    }

    public FVisUnit GetVisUnit(int id)
    {
        return mVisUnits.Get(id);
    }

    /// <summary>
    /// A visual added under an ID already present replaces the stored entry. The unit is also added
    /// to its owning vis player's list when that player exists.
    /// </summary>
    public void AddVisUnit(FVisUnit visUnit)
    {
        mVisUnits[visUnit.ID] = visUnit;
        FVisPlayer visPlayer = GetVisPlayer(visUnit.PlayerID);
        if (visPlayer != null)
        {
            visPlayer.AddVisUnit(visUnit);
        }

        AddDebugInfo(visUnit);
    }

    /// <summary>
    /// Finishes the unit's actions and detaches it from its player immediately, but leaves it in
    /// mVisUnits until the next Update's removal pass. Queuing the same unit again has no further
    /// effect.
    /// </summary>
    public void QueueVisUnitForRemoval(FVisUnit visUnit)
    {

        if (visUnit != null)
        {
            visUnit.FinishActions();
        }
        if (mVisUnits.ContainsKey(visUnit.ID) == true && mVisUnitsToRemove.Contains(visUnit.ID) == false)
        {
            FVisPlayer visPlayer = GetVisPlayer(visUnit.PlayerID);
            if (visPlayer != null)
            {
                visPlayer.RemoveVisUnit(visUnit);
            }

            mVisUnitsToRemove.Add(visUnit.ID);
        }
    }

    /// <summary>
    /// Covers only units removed since the last turn change, because NewTurnPlayer clears the list.
    /// </summary>
    public bool WasUnitKilledThisTurn(int id)
    {
        return mRemovedUnits.Contains(id);
    }

    public bool WasUnitKilledEver(int id)
    {
        return mRemovedUnitsAllTime.Contains(id);
    }

    // Set a unit as PRE-KILLED.
    public void PreKillThisTurn(int id)
    {
        // Marks a unit as dying this turn before its visual is removed. Duplicates are allowed,
        // SummonPreKilledUnit removes one mark, and the turn change does not clear the list.
        mPreKilled.Add(id);
    }

    public bool IsPreKilledThisTurn(int id)
    {
        return mPreKilled.Contains(id);
    }

    // Clear a unit as PRE-KILLED.
    public void SummonPreKilledUnit(int id)
    {
        mPreKilled.Remove(id);
    }

    /// <summary>
    /// Snaps a world point to the centre of its tile and keeps y: x 2.7, z -0.2 gives x 2.5, z
    /// -0.5. No map bounds are checked.
    /// </summary>
    public Vector3 GetTileCenterPoint(Vector3 p)
    {
        Vector3 cp = new Vector3();

        cp.x = cTileSize * Mathf.Floor(p.x) + cHalfTileSize;
        cp.y = p.y;
        cp.z = cTileSize * Mathf.Floor(p.z) + cHalfTileSize;

        return cp;
    }

    /// <summary>
    /// Converts tile indices to the tile's centre on the ground plane: (3, 1) gives (3.5, 0, 1.5).
    /// </summary>
    public Vector3 GetTileCenterPoint(int x, int z)
    {
        Vector3 cp = new Vector3();
        cp.x = cTileSize * x + cHalfTileSize;
        cp.y = 0;
        cp.z = cTileSize * z + cHalfTileSize;
        return cp;
    }

    public Vector3 GetTileCenterPoint(FPoint2 p)
    {
        return GetTileCenterPoint(p.x, p.z);
    }

    /// <summary>
    /// Like GetTileCenterPoint, except z uses the 0.25 visual offset instead of half a tile: (3, 1)
    /// gives (3.5, 0, 1.25).
    /// </summary>
    public Vector3 GetTileVisualCenterPoint(FPoint2 p)
    {
        Vector3 cp = new Vector3();
        cp.x = cTileSize * p.x + cHalfTileSize;
        cp.y = 0;
        cp.z = cTileSize * p.z + cVisualCenterOffset.z;
        return cp;
    }

    public Vector3 GetRowCenterPoint(FPoint2 tile)
    {
        return GetRowCenterPoint(tile.z);
    }

    /// <summary>
    /// Middle of a row across the full map width: on an 8-wide map every row gives x 4, with z at
    /// the row's centre.
    /// </summary>
    public Vector3 GetRowCenterPoint(int row)
    {
        return new Vector3(cTileSize * 0.5f * SimWorld.Map.Size.x, 0, cTileSize * row + cHalfTileSize);
    }

    public Vector3 GetRowFirstTileOnPlayerSide(FPoint2 tile, int playerID)
    {
        return GetRowFirstTileOnPlayerSide(tile.z, playerID);
    }

    /// <summary>
    /// Uses column Size.x - 1 for a player going left and column 0 otherwise, at the row's centre;
    /// GetRowLastTileOnPlayerSide picks the opposite edge. On a 9-wide map, a left-going player
    /// gets x 8.5.
    /// </summary>
    public Vector3 GetRowFirstTileOnPlayerSide(int row, int playerID)
    {
        int column;
        if (IsPlayerGoingLeft(playerID))
        {
            column = SimWorld.Map.Size.x - 1;
        }
        else
        {
            column = 0;
        }

        return new Vector3(cTileSize * column + cHalfTileSize, 0, cTileSize * row + cHalfTileSize);
    }

    public Vector3 GetRowLastTileOnPlayerSide(FPoint2 tile, int playerID)
    {
        return GetRowLastTileOnPlayerSide(tile.z, playerID);
    }

    public Vector3 GetRowLastTileOnPlayerSide(int row, int playerID)
    {
        int column;

        if (IsPlayerGoingLeft(playerID))
        {
            column = 0;
        }
        else
        {
            column = SimWorld.Map.Size.x - 1;
        }

        return new Vector3(cTileSize * column + cHalfTileSize, 0, cTileSize * row + cHalfTileSize);
    }

    public Vector3 GetMapCenterPoint()
    {
        // A bit of a hack - we should know this constant value.
        float mapWidth = cTileSize * SimWorld.Map.Size.x;
        float mapDepth = cTileSize * SimWorld.Map.Size.z;

        return new Vector3(0.5f * mapWidth, 0, 0.5f * mapDepth);
    }

    /// <summary>
    /// Tears the world down in order: notifies listeners, closes the connection, and releases live
    /// and limbo unit visuals. It then drops triggers, hints, attachments and touch input, cleans
    /// the page, leaves any lobby, and destroys the simulation and command queue before destroying
    /// this GameObject. The command queue field is null afterwards.
    /// </summary>
    public void Destroy()
    {
        if (GlobalOnVisWorldDestroy != null)
        {
            GlobalOnVisWorldDestroy(this);
        }

        if (mConnectionHelper != null)
        {
            mConnectionHelper.Destroy();
        }

        foreach (FVisUnit unit in mVisUnits.Values)
        {

            if (unit == null)
            {
                continue;
            }

            unit.ReleaseStuff();
        }

        for (int i = 0; i < mLimboVisUnits.Count; ++i)
        {
            mLimboVisUnits[i].ReleaseStuff();
        }

        if (Triggers != null)
        {
            Triggers.DestroyAllAutoHints();
            Triggers = null;
        }

        if (mDynamicHints != null)
        {
            mDynamicHints = null;
        }

        RemoveAttachments();

        if (mTouchInterface != null)
        {
            mTouchInterface.StopUpdating();
            mTouchInterface = null;
        }

        if (PageVisWorld.OnStage)
        {
            PageVisWorld.CleanupVisWorld();
        }

        if (FApp.ServerGameManager != null)
        {
            FApp.ServerGameManager.LobbyChatReceivedEvent -= HandleChat;
            if (FApp.ServerGameManager.IsInLobby())
            {
                FApp.ServerGameManager.LeaveLobby();
            }
        }

        SimWorld.Destroy();
        VisCommandQueue.Cleanup();
        mVisCommandQueue = null;

        // Destroy is carried out at the frame's end; the world takes no more Update until then.
        enabled = false;
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// The control player gets index 1. Otherwise the control player's relation decides: ally 3,
    /// enemy 2, and 0 when neither applies or there is no control player.
    /// </summary>
    public int GetPlayerColorIndex(int playerID)
    {
        if (mControlPlayerID == playerID)
            return ControlPlayerColorIndex;

        FSimPlayer player = ControlPlayer;
        if (player != null)
        {
            if (player.IsAlly(playerID))
            {
                return CoOpPlayerColorIndex;
            }
            else
            if (player.IsEnemy(playerID))
            {
                return EnemyPlayerColorIndex;
            }
        }

        return NeutralPlayerColorIndex;
    }

    /// <summary>
    /// An index outside the array gives white. The B and UI colour getters below use the same
    /// guard.
    /// </summary>
    public Color GetPlayerColor(int playerID)
    {
        int index = GetPlayerColorIndex(playerID);
        if (index < 0 || index >= cDefaultPlayerColors.Length)
            return Color.white;
        return cDefaultPlayerColors[index];
    }

    public Color GetPlayerColorB(int playerID)
    {
        int index = GetPlayerColorIndex(playerID);
        if (index < 0 || index >= cDefaultPlayerColorsB.Length)
            return Color.white;
        return cDefaultPlayerColorsB[index];
    }

    public Color GetPlayerUIColor1(int playerID)
    {
        int index = GetPlayerColorIndex(playerID);
        if (index < 0 || index >= cDefaultUIColors1.Length)
            return Color.white;
        return cDefaultUIColors1[index];
    }

    public Color GetPlayerUIColor2(int playerID)
    {
        int index = GetPlayerColorIndex(playerID);
        if (index < 0 || index >= cDefaultUIColors2.Length)
            return Color.white;
        return cDefaultUIColors2[index];
    }

    /// <summary>
    /// Players allied with player 1 face +x; every other player, including an unknown ID, faces -x.
    /// IsPlayerGoingLeft turns this into a bool.
    /// </summary>
    public Vector3 GetFaceEnemyDirection(int playerID)
    {
        FVisPlayer visPlayer = GetVisPlayer(playerID);
        if (visPlayer != null && visPlayer.IsAlly(1))
        {
            return Vector3.right;
        }
        else
        {
            return Vector3.left;
        }
    }

    public bool IsPlayerGoingLeft(int playerID)
    {
        return GetFaceEnemyDirection(playerID).x < 0.0f;
    }

    /// <summary>
    /// Linear search for the unit whose simulation unit carries the trigger name. Null or empty
    /// names, and units without a simulation unit, never match.
    /// </summary>
    public FVisUnit GetUnitByTriggerName(string name)
    {
        if (string.IsNullOrEmpty(name) == false)
        {
            FVisUnit tempVisUnit = null;
            foreach (KeyValuePair<int, FVisUnit> pair in mVisUnits)
            {
                tempVisUnit = pair.Value;
                if (tempVisUnit != null && tempVisUnit.SimUnit != null && tempVisUnit.SimUnit.TriggerName == name)
                {
                    return tempVisUnit;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Prefers a selectable unit on the tile and otherwise returns the first non-selectable one
    /// found. With onlySelectable, non-selectable units are skipped entirely, so the result is a
    /// selectable unit or null. Dictionary order decides which unit counts as first.
    /// </summary>
    public FVisUnit GetUnitByTile(FPoint2 tile, bool onlySelectable = false)
    {
        FVisUnit firstUnit = null;
        foreach (FVisUnit visUnit in mVisUnits.Values)
        {

            if (onlySelectable == true && visUnit.Selectable == false)
            {
                continue;
            }

            if (visUnit.GetTilePosition() == tile)
            {
                if (visUnit.Selectable == true)
                {
                    return visUnit;
                }
                else
                {
                    if (firstUnit == null)
                    {
                        firstUnit = visUnit;
                    }
                }
            }
        }

        // Return the first visunit if no selectable one is found
        return firstUnit;
    }

    /// <summary>
    /// Besides unselecting, resets tap tracking so the next touch starts fresh.
    /// </summary>
    public void ClearAllSelection()
    {
        UnselectAllUnits(true);

        mInitialTapPoint = new Vector2(-1.0f, -1.0f);
        mIgnoreTapEnd = false;
        mLastTapPoint = new Vector2(-1.0f, -1.0f);
    }

    /// <summary>
    /// Deselects each unit before clearing the list. Passing false suppresses the page update when
    /// another selection change follows at once.
    /// </summary>
    public void UnselectAllUnits(bool callSelectionChanged = true)
    {
        foreach (FVisUnit unit in mSelectedUnits)
        {
            unit.Select(false);
        }
        mSelectedUnits.Clear();

        if (callSelectionChanged)
        {
            SelectionChanged();
        }
    }

    /// <summary>
    /// Returns false for null, an already selected unit, or one that refuses selection. Otherwise
    /// it appends the unit and, by default, notifies the page.
    /// </summary>
    public bool SelectUnit(FVisUnit unit, bool callSelectionChanged = true)
    {
        if (unit == null)
        {
            return false;
        }
        if (mSelectedUnits.Contains(unit))
        {
            return false;
        }
        if (!unit.CanSelect())
        {
            return false;
        }

        mSelectedUnits.Add(unit);
        unit.Select(true);

        if (callSelectionChanged)
        {
            SelectionChanged();
        }

        return true;
    }

    public void UnselectUnit(FVisUnit unit, bool callSelectionChanged = true)
    {
        if (unit == null)
        {
            return;
        }

        mSelectedUnits.Remove(unit);
        unit.Select(false);

        if (callSelectionChanged)
        {
            SelectionChanged();
        }
    }

    /// <summary>
    /// Refreshes the stat nodes after the camera moves; does nothing while stats are hidden.
    /// </summary>
    public void UpdateUnitUINodes()
    {
        if (HideUnitStats == false)
        {
            foreach (var visUnit in mVisUnits.Values)
            {
                visUnit.ForceStatNodeUpdate();
                visUnit.UpdateStatsNodePosition(visUnit.GetAdjustedVisualPosition(), false);
            }
        }
    }

    public FVisUnit GetSelectedUnit(int index)
    {
        if (index < 0 || index >= mSelectedUnits.Count)
            return null;

        return mSelectedUnits[index];
    }

    /// <summary>
    /// Adds each owning player once, in the order its first selected unit appears.
    /// </summary>
    public void UpdateSelectedPlayers()
    {
        mSelectedPlayers.Clear();
        foreach (var unit in mSelectedUnits)
        {
            if (!mSelectedPlayers.Contains(unit.SimPlayer))
            {
                mSelectedPlayers.Add(unit.SimPlayer);
            }
        }
    }

    public void SelectionChanged()
    {
        UpdateSelectedPlayers();
        PageVisWorld.SelectionChanged();
    }

    /// <summary>
    /// Where the camera ray through the screen point meets the ground (y = 0); hitGround is false
    /// when the ray runs at or above the horizon, and the point is then the ray's point at the far
    /// clip distance.
    /// </summary>
    public bool ConvertScreenPosToTerrainPos(Vector3 screenPoint, out Vector3 terrainPoint, out bool hitGround)
    {
        terrainPoint = Vector3.zero;
        hitGround = false;
        if (mCamera == null)
        {
            return false;
        }
        Ray ray = mCamera.ScreenPointToRay(screenPoint);
        Vector3 direction = ray.direction.normalized;
        // A ray pointing level or upward never meets y = 0, so the far-plane point is returned
        // with false as a fallback.
        if (direction.y > -FMath.Epsilon)
        {
            terrainPoint = ray.GetPoint(mCamera.farClipPlane);
            return false;
        }
        // Solves origin.y + t * dir.y = 0 for t. A camera at height 15 with dir.y of -0.5 gives t
        // = 30, the distance along the ray to the ground.
        terrainPoint = ray.origin + direction * (-ray.origin.y / direction.y);
        hitGround = true;
        return true;
    }

    public bool ConvertScreenPosToTerrainPos(Vector3 screenPoint, out Vector3 terrainPoint)
    {
        bool unused;
        return ConvertScreenPosToTerrainPos(screenPoint, out terrainPoint, out unused);
    }

    public void TurnOffHitpointBars()
    {

    }

    /// <summary>
    /// Tints the row and column through the tile with the invalid or valid tint, per validTile, and
    /// blacks out the rest. Unlike the other highlight methods, it ignores the player's row-column
    /// highlight setting.
    /// </summary>
    public void TurnOnSummonHighlight(TangoSim.FSimPlayer simPlayer, FPoint2 tile, bool validTile)
    {
        if (SimWorld.Map == null || simPlayer == null)
        {
            return;
        }

        FPoint2 p = new FPoint2();
        for (int x = 0; x < SimWorld.Map.Size.x; x++)
        {
            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                p.Set(x, z);
                GameObject go = mTileGOs[p];
                if (go != null)
                {
                    if (tile.x == x || tile.z == z)
                    {
                        if (!validTile)
                        {
                            go.SetMaterialTintColorRecursive(cRowColumnHighlightInvalidTint);
                        }
                        else
                        {
                            go.SetMaterialTintColorRecursive(cRowColumnHighlightValidTint);
                        }
                    }
                    else
                    {
                        go.SetMaterialTintColorRecursive(Color.black);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With buffer 0, highlights the full row and column through the tile. With buffer above 0 it
    /// highlights a square within buffer steps on both axes instead; for example, buffer 1 at (3,
    /// 2) covers x 2..4 and z 1..3. FPoint2.invalid clears the whole board to black.
    /// </summary>
    public void TurnOnRowColumnHighlight(FPoint2 tile, bool valid, int buffer)
    {
        if (!FApp.PlayerData.ShowRowColumnHighlight)
        {
            return;
        }

        if (SimWorld.Map == null)
        {
            return;
        }

        FPoint2 p = new FPoint2();
        for (int x = 0; x < SimWorld.Map.Size.x; x++)
        {
            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                p.Set(x, z);
                GameObject go = mTileGOs[p];
                if (go != null)
                {
                    if (tile == FPoint2.invalid)
                    {
                        go.SetMaterialTintColorRecursive(Color.black);
                    }
                    else
                    {
                        if (buffer == 0)
                        {
                            if (tile.x == x || tile.z == z)
                            {
                                if (valid)
                                {
                                    go.SetMaterialTintColorRecursive(cRowColumnHighlightValidTint);
                                }
                                else
                                {
                                    go.SetMaterialTintColorRecursive(cRowColumnHighlightInvalidTint);
                                }
                            }
                            else
                            {
                                go.SetMaterialTintColorRecursive(Color.black);
                            }
                        }
                        else
                        {
                            int diffX = tile.x - x;
                            if (diffX < 0)
                            {
                                diffX = -diffX;
                            }
                            int diffZ = tile.z - z;
                            if (diffZ < 0)
                            {
                                diffZ = -diffZ;
                            }
                            if (diffX <= buffer && diffZ <= buffer)
                            {
                                if (valid)
                                {
                                    go.SetMaterialTintColorRecursive(cRowColumnHighlightValidTint);
                                }
                                else
                                {
                                    go.SetMaterialTintColorRecursive(cRowColumnHighlightInvalidTint);
                                }
                            }
                            else
                            {
                                go.SetMaterialTintColorRecursive(Color.black);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Highlights only the tile's row and blacks out the rest, subject to the same setting check.
    /// </summary>
    public void TurnOnRowHighlight(FPoint2 tile, bool valid)
    {
        if (!FApp.PlayerData.ShowRowColumnHighlight)
        {
            return;
        }

        if (SimWorld.Map == null)
        {
            return;
        }

        FPoint2 p = new FPoint2();
        for (int x = 0; x < SimWorld.Map.Size.x; x++)
        {
            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                p.Set(x, z);
                GameObject go = mTileGOs[p];
                if (go != null)
                {
                    if (tile.z == z)
                    {
                        if (valid)
                        {
                            go.SetMaterialTintColorRecursive(cRowColumnHighlightValidTint);
                        }
                        else
                        {
                            go.SetMaterialTintColorRecursive(cRowColumnHighlightInvalidTint);
                        }
                    }
                    else
                    {
                        go.SetMaterialTintColorRecursive(Color.black);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tints every cached tile with one colour, chosen by valid.
    /// </summary>
    public void TurnOnBoardHighlight(bool valid)
    {
        if (!FApp.PlayerData.ShowRowColumnHighlight)
        {
            return;
        }

        if (SimWorld.Map == null)
        {
            return;
        }

        FPoint2 p = new FPoint2();
        for (int x = 0; x < SimWorld.Map.Size.x; x++)
        {
            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                p.Set(x, z);
                GameObject go = mTileGOs[p];
                if (go != null)
                {
                    if (valid)
                    {
                        go.SetMaterialTintColorRecursive(cRowColumnHighlightValidTint);
                    }
                    else
                    {
                        go.SetMaterialTintColorRecursive(cRowColumnHighlightInvalidTint);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets every cached tile to black, but only while the player's highlight setting is on.
    /// </summary>
    public void TurnOffRowColumnHighlight()
    {
        if (!FApp.PlayerData.ShowRowColumnHighlight)
        {
            return;
        }

        if (SimWorld.Map == null)
        {
            return;
        }

        FPoint2 p = new FPoint2();
        for (int x = 0; x < SimWorld.Map.Size.x; x++)
        {
            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                p.Set(x, z);
                GameObject go = mTileGOs[p];
                if (go != null)
                {
                    go.SetMaterialTintColorRecursive(Color.black);
                }
            }
        }
    }

    /// <summary>
    /// Floors world x and z to tile indices, so (2.7, 0, 5.1) gives tile (2, 5). Off-map points
    /// give int.MinValue for both indices.
    /// </summary>
    public FPoint2 GetTileFromWorldPosition(Vector3 position)
    {
        FPoint2 result = new FPoint2();

        result.x = Mathf.FloorToInt(position.x * cRecipTileSize);
        result.z = Mathf.FloorToInt(position.z * cRecipTileSize);

        if (SimWorld.Map.IsOnMap(result) == false)
        {
            result.x = int.MinValue;
            result.z = int.MinValue;
        }

        return result;
    }

    /// <summary>
    /// Same mapping as GetTileFromWorldPosition, but also reports an off-map point by returning
    /// false, alongside the int.MinValue marker.
    /// </summary>
    public bool TryGetTileFromWorldPosition(Vector3 position, out FPoint2 result)
    {
        result.x = Mathf.FloorToInt(position.x * cRecipTileSize);
        result.z = Mathf.FloorToInt(position.z * cRecipTileSize);

        if (SimWorld.Map.IsOnMap(result) == false)
        {
            result.x = int.MinValue;
            result.z = int.MinValue;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Spawns an impact effect at the point. The explosion name can come from level client info,
    /// and a missing effect is skipped without error.
    /// </summary>
    public void PlayTapGroundFX(Vector3 position, bool explosion)
    {
        FImpactEffect impactor = null;
        if (explosion)
        {
            impactor = FImpactEffectManager.GetImpactEffect(mGroundExplosionFX);
        }
        else
        {
            impactor = FImpactEffectManager.GetImpactEffect("TapGround");
        }
        if (impactor != null)
        {
            impactor.SpawnAtPosition(position, false);
        }
    }

    public void TurnOnUnitStats()
    {
        foreach (FVisUnit unit in mVisUnits.Values)
        {
            unit.TurnOnStats();
        }
    }

    public void TurnOffUnitStats()
    {
        foreach (FVisUnit unit in mVisUnits.Values)
        {
            unit.TurnOffStats();
        }
    }

    /// <summary>
    /// Parents the wrapper's object under the vis world so it is destroyed with it, and tracks the
    /// wrapper so RemoveAttachments can dispose it first.
    /// </summary>
    public bool AddAttachment(FGameObjectWrapper attachGOW)
    {
        attachGOW.GO.transform.parent = this.gameObject.transform;
        attachGOW.AttachedToWorld = true;
        mAttachedGOWs.Add(attachGOW);
        return true;
    }

    /// <summary>
    /// Stops tracking the wrapper, and disposes it only when dispose is set and its object still
    /// exists. Wrappers not attached here are ignored.
    /// </summary>
    public void RemoveAttachment(FGameObjectWrapper gow, bool dispose)
    {
        if (mAttachedGOWs.Contains(gow))
        {
            gow.AttachedToWorld = false;
            mAttachedGOWs.Remove(gow);
            if (dispose && gow.GO != null)
            {
                gow.Dispose();
            }
        }
    }

    public void RemoveAttachments()
    {
        for (int i = 0; i < mAttachedGOWs.Count; i++)
        {

            if (mAttachedGOWs[i] != null)
            {
                mAttachedGOWs[i].AttachedToWorld = false;
                mAttachedGOWs[i].Dispose();
            }

        }
        mAttachedGOWs.Clear();
    }

    public void ShakeCamera(Vector3 position, float duration, float frequency, float magnitude)
    {
        if (mCameraShake == null)
        {
            return;
        }
        mCameraShake.StartShake(position, duration, frequency, magnitude);
    }

    /// <summary>
    /// Pans by moving the point the camera looks at. Stats nodes are forced to refresh because
    /// their screen positions change.
    /// </summary>
    public void ScrollCamera(Vector3 offset)
    {
        if (mTouchInterface == null)
        {
            return;
        }

        Vector3 lookAtTerrainPoint;
        float lookAtTerrainElevation;
        mTouchInterface.GetLookAtTerrainPoint(out lookAtTerrainPoint, out lookAtTerrainElevation);

        Vector3 newLookAtTerrainPoint = lookAtTerrainPoint + offset;

        mTouchInterface.SetCameraPosFromLookAtPos(newLookAtTerrainPoint, lookAtTerrainElevation, true);

        foreach (FVisUnit unit in mVisUnits.Values)
        {
            unit.ForceStatNodeUpdate();
        }
    }

    public void SetCameraPos(Vector3 pos)
    {
        Camera camera = Camera;
        if (camera == null)
        {
            return;
        }

        camera.transform.position = pos;
    }

    public float GetCameraHeight()
    {
        Camera camera = Camera;
        if (camera == null)
        {
            return mCameraParams.DefaultHeight;
        }

        return camera.transform.position.y;
    }

    /// <summary>
    /// Moves the camera along its view direction to reach the requested height, keeping its pitch
    /// and the point it looks at.
    /// </summary>
    public void SetCameraHeight(float height)
    {
        Camera camera = Camera;
        if (camera == null)
        {
            return;
        }

        float camHeight = Mathf.Clamp(height, mCameraParams.HardMinHeight, mCameraParams.HardMaxHeight);

        float camPitch = Mathf.Clamp(camera.transform.rotation.eulerAngles.x, cCameraMinPitch, cCameraMaxPitch);

        // The distance along the view to the ground is height / sin(pitch), so moving by the
        // difference changes the height by exactly the requested amount. Example: at pitch 45,
        // going from height 15 to 12 gives 21.21 - 16.97 = 4.24 units forward, which lowers y by
        // 3.
        float sinPitch = Mathf.Sin(camPitch * Mathf.Deg2Rad);

        float currentlookAlongLength = camera.transform.position.y / sinPitch;
        float desiredLookAlongLength = camHeight / sinPitch;
        float lengthDiff = currentlookAlongLength - desiredLookAlongLength;

        // hacky accommodation for Y up
        Vector3 direction = camera.transform.forward;
        direction.Normalize();
        direction.x *= lengthDiff;
        direction.y *= lengthDiff;
        direction.z *= lengthDiff;

        Vector3 pos = direction + camera.transform.position;

        SetCameraPos(pos);
    }

    /// <summary>
    /// Maps height to 0..1 between the hard limits: height 25 gives (25 - 10) / (40 - 10) = 0.5.
    /// Heights outside the limits give values outside 0..1.
    /// </summary>
    public float GetZoomScale()
    {
        Camera camera = Camera;
        if (camera == null)
        {
            return (CameraParams.DefaultHeight - CameraParams.HardMinHeight) / (CameraParams.HardMaxHeight - CameraParams.HardMinHeight);
        }

        return (camera.transform.position.y - CameraParams.HardMinHeight) / (CameraParams.HardMaxHeight - CameraParams.HardMinHeight);
    }

    /// <summary>
    /// Inverse of GetZoomScale after clamping to 0..1: scale 0.4 gives height 22, reached by the
    /// same slide along the view direction that SetCameraHeight uses.
    /// </summary>
    public void SetZoomScale(float scale)
    {
        Camera camera = Camera;
        if (camera == null)
        {
            return;
        }

        scale = Mathf.Clamp(scale, 0, 1);

        float camHeight = Mathf.Lerp(CameraParams.HardMinHeight, CameraParams.HardMaxHeight, scale);

        float camPitch = Mathf.Clamp(camera.transform.rotation.eulerAngles.x, cCameraMinPitch, cCameraMaxPitch);

        float sinPitch = Mathf.Sin(camPitch * Mathf.Deg2Rad);

        float currentlookAlongLength = camera.transform.position.y / sinPitch;
        float desiredLookAlongLength = camHeight / sinPitch;
        float lengthDiff = currentlookAlongLength - desiredLookAlongLength;

        // hacky accommodation for Y up
        Vector3 direction = camera.transform.forward;
        direction.Normalize();
        direction.x *= lengthDiff;
        direction.y *= lengthDiff;
        direction.z *= lengthDiff;

        Vector3 pos = direction + camera.transform.position;

        SetCameraPos(pos);
    }

    /// <summary>
    /// Fades out and drops all player and enemy-summon indicators, and resets the owning unit and
    /// the flash timer. While the summon flash coroutine runs, it only requests an interrupt and
    /// returns, leaving everything in place.
    /// </summary>
    public void RemovePotentialActions(float fadeTime = cIndicatorFadeOutTime)
    {
        if (mSummonCoroutineRunning)
        {
            mSummonCoroutineInterrupt = true;
            return;
        }

        for (int i = 0; i < mPotentialActions.Count; i++)
        {
            mPotentialActions[i].RemoveIndicator(fadeTime);
        }
        mPotentialActions.Clear();

        for (int i = 0; i < mEnemySummonSpots.Count; i++)
        {
            mEnemySummonSpots[i].RemoveIndicator(fadeTime);
        }
        mEnemySummonSpots.Clear();
        mPotentialActionUnitID = -1;
        mFlashSummonColumnTimer = -1.0f;
    }

    public FPotentialAction GetPotentialAction(FPoint2 tile)
    {
        for (int i = 0; i < mPotentialActions.Count; i++)
        {
            if (tile == mPotentialActions[i].Tile)
            {
                return mPotentialActions[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Toggles a tile's indicator between its normal and taken forms; for example, Move becomes
    /// MoveTaken and back. The old indicator is removed (at once for moves, with the standard fade
    /// otherwise) and the matching prefab is placed. Asking for the state a tile is already in does
    /// nothing, and tiles without an action are ignored.
    /// </summary>
    public void TakePotentialAction(FPoint2 tile, bool take)
    {
        for (int i = 0; i < mPotentialActions.Count; i++)
        {
            if (tile == mPotentialActions[i].Tile)
            {
                if (take == mPotentialActions[i].IsTaken)
                {
                    return;
                }

                float fadeTime = 0.0f;
                if (mPotentialActions[i].Type != FPotentialAction.Types.Move)
                {
                    fadeTime = cIndicatorFadeOutTime;
                }
                // The old indicator is always removed before the new one is set, so a tile shows
                // one indicator at a time.
                mPotentialActions[i].RemoveIndicator(fadeTime);

                // Forcibly null the FadeOutPrefab since it messes up taking it
                mPotentialActions[i].FadeOutPrefab = null;

                if (take)
                {
                    if (mPotentialActions[i].Type == FPotentialAction.Types.Move)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXMoveTakenIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].Type = FPotentialAction.Types.MoveTaken;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.Power)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionTakenIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].Type = FPotentialAction.Types.PowerTaken;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.PowerAlly)
                    {
                        // Spell names that split into exactly two comma-separated parts use the
                        // two-part indicator; any other form uses the spell indicator variant.
                        string[] allSpells = mPotentialActions[i].PowerName.Split(new char[] { ',' });
                        if (allSpells.Length == 2)
                        {
                            mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionTakenIndicator2"), Color.white);
                        }
                        else
                        {
                            mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionTakenSpellIndicatorOutro"), Color.white);
                        }
                        mPotentialActions[i].Type = FPotentialAction.Types.PowerAllyTaken;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.Empty)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionEmptyTakenIndicator"), Color.white);
                        mPotentialActions[i].Type = FPotentialAction.Types.EmptyTaken;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.Summon)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXSummonTakenIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].Type = FPotentialAction.Types.SummonTaken;
                    }
                }
                else
                {
                    if (mPotentialActions[i].Type == FPotentialAction.Types.MoveTaken)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXMoveIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].Type = FPotentialAction.Types.Move;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.PowerTaken)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].FadeOutPrefab = "FXActionIndicatorOutro";
                        mPotentialActions[i].Type = FPotentialAction.Types.Power;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.PowerAllyTaken)
                    {
                        string[] allSpells = mPotentialActions[i].PowerName.Split(new char[] { ',' });
                        if (allSpells.Length == 2)
                        {
                            mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionIndicator2"), cActionIndicatorColorSelf);
                            mPotentialActions[i].FadeOutPrefab = "FXActionIndicatorOutro2";
                        }
                        else
                        {
                            mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionTakenSpellIndicator"), cActionIndicatorColorSelf);
                        }
                        mPotentialActions[i].Type = FPotentialAction.Types.PowerAlly;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.EmptyTaken)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXActionEmptyIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].Type = FPotentialAction.Types.Empty;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.SummonTaken)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXSummonIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].FadeOutPrefab = "FXSummonIndicatorOutro";
                        mPotentialActions[i].Type = FPotentialAction.Types.Summon;
                    }
                    else if (mPotentialActions[i].Type == FPotentialAction.Types.SummonColumn)
                    {
                        mPotentialActions[i].SetIndicator(FApp.PrefabPool.GetObject("FXSummonIndicator"), cActionIndicatorColorSelf);
                        mPotentialActions[i].FadeOutPrefab = "FXSummonIndicatorOutro";
                        mPotentialActions[i].Type = FPotentialAction.Types.SummonColumn;
                    }
                }

                if (mPotentialActions[i].Indicator != null)
                {
                    mPotentialActions[i].Indicator.transform.position = GetTileCenterPoint(mPotentialActions[i].Tile);
                }

                // The replacement shows at full alpha immediately, without the fade-in used when
                // indicators are created.
                mPotentialActions[i].IndicatorAlpha = 1.0f;
                return;
            }
        }
    }

    /// <summary>
    /// Finds every tile where the card could be played as its next target. For each tile, a copy of
    /// the targets chosen so far gets the tile, or the unit on it, as the next target according to
    /// the requirement's cast mode. The player's CanPlayCard is then asked to validate one more
    /// target than before. Tiles whose target is already chosen, or that fail the check, are
    /// skipped; passing tiles get a fading-in indicator whose prefab depends on the cast mode.
    /// </summary>
    public void CreateSummonPotentialActions(TangoSim.FSimPlayer simPlayer, int cardID, TangoSim.FSimTargetData inputParms)
    {
        RemovePotentialActions();

        if (SimWorld == null || SimWorld.Map == null || simPlayer == null)
        {
            return;
        }

        TangoSim.FSimCard card = SimWorld.GetCardByID(cardID);
        if (card == null)
        {
            return;
        }

        // Cards that need no targets get no tile indicators.
        if (card.ProtoCard.GetNumberTargetReqs(true) <= 0)
        {
            return;
        }

        // Base
        int origNumberTargets = inputParms.Targets.Count;

        for (int x = 0; x < SimWorld.Map.Size.x; x++)
        {
            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                FPoint2 tile = new FPoint2(x, z);

                // A fresh copy per tile keeps one tile's trial target out of the next tile's test.
                FSimTargetData preTargetData = inputParms.DeepCopy();

                // The requirement at the current target count is the next one to fill. When there
                // is none, the card needs no more targets and is tested as it stands.
                FSimTargetReq preTargetReq = card.ProtoCard.GetTargetReq(preTargetData.Targets.Count);
                if (preTargetReq != null)
                {
                    if (preTargetReq.CastMode == TangoSim.FSimSpell.CastModes.Unit)
                    {
                        FSimUnit unitOnTile = SimWorld.GetUnitOnTile(tile, true);
                        if (unitOnTile != null)
                        {
                            if (!preTargetData.Targets.Contains(unitOnTile.SimID))
                            {
                                preTargetData.AddTarget(unitOnTile.SimID, SimWorld);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }

                    }
                    else if (preTargetReq.CastMode == TangoSim.FSimSpell.CastModes.SummonEnemy ||
                        preTargetReq.CastMode == TangoSim.FSimSpell.CastModes.SummonPosition)
                    {
                        FSimUnit unitOnTile = SimWorld.GetUnitOnTile(tile, false);
                        if (unitOnTile != null)
                        {
                            if (preTargetData.Targets.Contains(unitOnTile.SimID))
                            {
                                continue;
                            }
                        }

                        FSimID tileSimID = new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(tile));
                        if (preTargetData.Targets.Contains(tileSimID))
                        {
                            continue;
                        }
                        else
                        {
                            preTargetData.AddTarget(tileSimID, SimWorld);
                        }
                    }
                    else if (preTargetReq.CastMode == TangoSim.FSimSpell.CastModes.AnyRow)
                    {
                        FSimID tileSimID = new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(tile));
                        if (preTargetData.Targets.Contains(tileSimID))
                        {
                            continue;
                        }
                        else
                        {
                            preTargetData.AddTarget(tileSimID, SimWorld);
                        }
                    }
                    else if (preTargetReq.CastMode == TangoSim.FSimSpell.CastModes.Column)
                    {
                        FSimID tileSimID = new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(tile));
                        if (preTargetData.Targets.Contains(tileSimID))
                        {
                            continue;
                        }
                        else
                        {
                            preTargetData.AddTarget(tileSimID, SimWorld);
                        }
                    }
                    else if (preTargetReq.CastMode == TangoSim.FSimSpell.CastModes.AnyRowWithHero)
                    {
                        if (SimWorld.AnyHeroesOnRow(tile))
                        {
                            FSimID tileSimID = new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(tile));
                            if (preTargetData.Targets.Contains(tileSimID))
                            {
                                continue;
                            }
                            else
                            {
                                preTargetData.AddTarget(tileSimID, SimWorld);
                            }
                        }
                    }

                    // Example: with one target already chosen, the trial data holds two targets
                    // and CanPlayCard is asked to validate 2.
                    TangoSim.CanPlayCardResults result = simPlayer.CanPlayCard(FRandom.Generic, card, preTargetData, origNumberTargets + 1);
                    if (result != TangoSim.CanPlayCardResults.Success)
                    {
                        continue;
                    }
                }
                else
                {
                    TangoSim.CanPlayCardResults result = simPlayer.CanPlayCard(FRandom.Generic, card, preTargetData, origNumberTargets);
                    if (result != TangoSim.CanPlayCardResults.Success)
                    {
                        continue;
                    }

                }

                FPotentialAction potentialAction = new FPotentialAction();

                int targetReqIndex;
                // The indicator is chosen from the cast mode at the original target count. Summon
                // positions get the summon indicator; row, column, enemy-summon and no-requirement
                // cases get the empty-action indicator; anything else gets the spell indicator.
                FSimSpell.CastModes castMode = card.ProtoCard.GetCastMode(origNumberTargets, out targetReqIndex);

                if (castMode == FSimSpell.CastModes.SummonPosition)
                {
                    potentialAction.SetIndicator(FApp.PrefabPool.GetObject("FXSummonIndicator"), cActionIndicatorColorSelf);
                    potentialAction.FadeOutPrefab = "FXSummonIndicatorOutro";
                    potentialAction.Type = FPotentialAction.Types.Summon;
                }
                else if (castMode == FSimSpell.CastModes.AnyRowWithHero || castMode == FSimSpell.CastModes.AnyRow ||
                    castMode == FSimSpell.CastModes.Column || castMode == FSimSpell.CastModes.SummonEnemy || preTargetReq == null)
                {
                    potentialAction.SetIndicator(FApp.PrefabPool.GetObject("FXActionEmptyIndicator"), cActionIndicatorColorSelf);
                    potentialAction.Type = FPotentialAction.Types.Empty;
                }
                else
                {
                    potentialAction.SetIndicator(FApp.PrefabPool.GetObject("FXActionTakenSpellIndicator"), Color.white);
                    potentialAction.Type = FPotentialAction.Types.PowerAlly;
                }

                if (potentialAction.Indicator == null)
                {
                    continue;
                }

                potentialAction.Indicator.transform.position = GetTileCenterPoint(tile);

                // Each new indicator starts transparent and fades to full over
                // cIndicatorFadeInTime as the tween raises IndicatorAlpha.
                potentialAction.IndicatorAlpha = 0.0f;
                Go.to(potentialAction, cIndicatorFadeInTime, new GoTweenConfig().floatProp("IndicatorAlpha", 1.0f));

                potentialAction.Tile = tile;

                potentialAction.TargetID = -1;
                potentialAction.PowerName = string.Empty;

                mPotentialActions.Add(potentialAction);
            }
        }
    }

    /// <summary>
    /// Adds move indicators for a unit. Tiles in the square of moveRange around it are first
    /// filtered cheaply: the current tile, impassable tiles, tiles too far away and tiles already
    /// marked are dropped. Only the survivors are pathfound, with allied non-building units
    /// registered as ignored. For moveRange 2 at (3, 3), at most 24 tiles are considered.
    /// </summary>
    protected void CreatePotentialMoveActions(FVisUnit visUnit, bool checkActionPoints, FRandom random)
    {
        TangoSim.FSimUnit unit = visUnit.SimUnit;
        if (unit == null)
        {
            return;
        }

        int curPositionX = unit.Position.x;
        int curPositionZ = unit.Position.z;
        int moveRange = unit.GetMoveRange();

        int distanceToCheck;
        TangoSim.FSimPather.PathResult result = FSimPather.PathResult.None;
        List<FPoint2> path = new List<FPoint2>();

        FPoint2 curTilePos = visUnit.GetTilePosition();

        string indicatorPrefabName = "FXMoveIndicator";
        string indicatorPrefabFadeOutName = "FXMoveIndicatorOutro";

        Color indicatorColor;
        if (unit.Player.ID == ControlPlayerID)
        {
            indicatorColor = cActionIndicatorColorSelf;
        }
        else
        if (ControlPlayer.IsAlly(unit.Player.ID))
        {
            indicatorColor = cActionIndicatorColorAlly;
        }
        else
        {
            indicatorColor = cActionIndicatorColorEnemy;
        }

        // Easiest way to improve performance:
        // DO NOT PATHFIND IF NOT IN RANGE
        for (int x = curPositionX - moveRange; x <= curPositionX + moveRange; x++)
        {
            for (int z = curPositionZ - moveRange; z <= curPositionZ + moveRange; z++)
            {
                FPoint2 p = new FPoint2(x, z);

                // Don't include our current tile.
                if (p == curTilePos)
                {
                    continue;
                }

                // Don't try to move to unpassable tile
                if(!unit.IsTilePassable(p))
                {
                    continue;
                }

                // If we can't reach it due from our tile distance.
                distanceToCheck = unit.DistanceToTile(new FPoint2(x, z) );
                if (distanceToCheck > moveRange)
                {
                    continue;
                }


                // In Use, Do Not Pathfind
                if (GetPotentialAction(p) != null)
                {
                    continue;
                }

                path.Clear();

                // Pather state is reset for each tile, and then allied players' non-building units
                // are registered as ignored before the search.
                SimWorld.Pather.CleanUp();

                for (int i = 0; i < SimWorld.Players.Count; ++i)
                {
                    if (unit.Player.IsAlly(SimWorld.Players[i]))
                    {
                        SimWorld.Pather.AddIgnoreUnits(SimWorld.Players[i].NonBuildingUnits, false);
                    }
                }
                result = SimWorld.Pather.FindPath(unit.Position, p, unit, null, path, false);

                if (result != FSimPather.PathResult.Complete)
                {
                    continue;
                }

                // The path counts the start tile, so four entries mean three steps, which must not
                // exceed the move range.
                int pathDistance = path.Count - 1;
                if (pathDistance > moveRange)
                {
                    continue;
                }


                FPotentialAction potentialAction = new FPotentialAction();

                potentialAction.SetIndicator(FApp.PrefabPool.GetObject(indicatorPrefabName), indicatorColor);

                if (potentialAction.Indicator == null)
                {
                    continue;
                }

                potentialAction.Indicator.transform.position = GetTileCenterPoint(p);

                potentialAction.Type = FPotentialAction.Types.Move;

                potentialAction.IndicatorAlpha = 0.0f;
                Go.to(potentialAction, cIndicatorFadeInTime, new GoTweenConfig().floatProp("IndicatorAlpha", 1.0f));

                potentialAction.Tile = p;
                potentialAction.FadeOutPrefab = indicatorPrefabFadeOutName;
                mPotentialActions.Add(potentialAction);
            }
        }
    }

    /// <summary>
    /// Lists the spells the unit could cast from a given position, without creating indicators or
    /// checking action points. Dead or KO'd units get an empty list.
    /// </summary>
    public List<FPotentialAction> GetNonMoveActionsAtPosition(FVisUnit visUnit, FPoint2 position)
    {
        List<FPotentialAction> retVal = new List<FPotentialAction>();

        if (SimWorld == null)
        {
            return retVal;
        }

        TangoSim.FSimUnit unit = visUnit.SimUnit;
        if (unit == null)
        {
            return retVal;
        }

        if (unit.Alive == false || unit.IsKO == true)
        {
            return retVal;
        }

        bool allowNecromancerJunkyard = false;
        if (unit.IsTag("NecromancerMarax"))
        {
            allowNecromancerJunkyard = true;
        }

        for (int i = 0; i < SimWorld.SearchableUnits.Count; i++)
        {
            TangoSim.FSimUnit targetUnit = SimWorld.SearchableUnits[i];
            // KO'd targets are considered only by a unit tagged NecromancerMarax, or by a unit
            // with positive base heal targeting an ally.
            if (targetUnit.IsKO == true && allowNecromancerJunkyard == false)
            {
                if (unit.BaseHeal.Value <= 0 || unit.Player.IsAlly(targetUnit.PlayerID) == false)
                {
                    continue;
                }
            }

            string spellName = string.Empty;
            FSimSpell spell = unit.FindSpell(position, targetUnit, targetUnit.Position, false, out spellName);
            if (spell == null)
            {
                continue;
            }

            FPotentialAction action = new FPotentialAction();
            action.Type = FPotentialAction.Types.PowerAlly;
            action.Tile = targetUnit.Position;
            action.TargetID = targetUnit.ID;
            action.PowerName = spellName;
            retVal.Add(action);
        }

        return retVal;
    }

    // At some point, spellbooks can have their own positions/usablity.
    public void CreatePotentialActions(FVisUnit visUnit, FRandom random, bool checkActionPoints)
    {

        if (SimWorld == null)
        {
            return;
        }
        if (visUnit != null)
        {
            visUnit.PlaySelectSound();
        }

        // Clears the previous indicators before recording this unit as the owner, so the owner ID
        // always matches what is shown.
        RemovePotentialActions();

        mPotentialActionUnitID = visUnit.ID;

        TangoSim.FSimUnit unit = visUnit.SimUnit;
        if (unit == null || unit.Alive == false || unit.IsKO == true)
        {
            return;
        }

        bool allowNecromancerJunkyard = false;
        if (unit.IsTag("NecromancerMarax"))
        {
            allowNecromancerJunkyard = true;
        }
        // Spell indicators need action points unless checking is turned off. Moves are decided
        // separately below by GetCanMove.
        if (unit.ActionPoints > 0 || checkActionPoints == false)
        {
            for (int i = 0; i < SimWorld.SearchableUnits.Count; i++)
            {
                TangoSim.FSimUnit targetUnit = SimWorld.SearchableUnits[i];
                if (targetUnit.IsKO == true && allowNecromancerJunkyard == false)
                {
                    // This is a weird hack to allow healing another player's Heroic. We should probably have a flag for this.
                    if (unit.BaseHeal.Value <= 0 || unit.Player.IsAlly(targetUnit.PlayerID) == false)
                    {
                        continue;
                    }
                }

                string spellName = string.Empty;
                FSimSpell spell = unit.FindSpell(unit.Position, targetUnit, targetUnit.Position, checkActionPoints, out spellName);
                if (spell == null)
                {
                    continue;
                }

                FPotentialAction potentialAction = new FPotentialAction();
                potentialAction.SetIndicator(FApp.PrefabPool.GetObject("FXActionIndicator2"), Color.white);
                potentialAction.FadeOutPrefab = "FXActionIndicatorOutro2";
                if (potentialAction.Indicator == null)
                {
                    continue;
                }
                potentialAction.Indicator.transform.position = GetTileCenterPoint(targetUnit.Position);
                potentialAction.Type = FPotentialAction.Types.PowerAlly;
                potentialAction.IndicatorAlpha = 0.0f;

                Go.to(potentialAction, cIndicatorFadeInTime, new GoTweenConfig().floatProp("IndicatorAlpha", 1.0f));

                potentialAction.Tile = targetUnit.Position;
                potentialAction.TargetID = targetUnit.ID;
                potentialAction.PowerName = spellName;

                mPotentialActions.Add(potentialAction);
            }
        }

        // Move indicators come after spells, and CreatePotentialMoveActions skips tiles that
        // already have an action, so a tile holding a spell target never also gets a move
        // indicator.
        if (unit.GetCanMove(checkActionPoints, checkActionPoints, checkActionPoints) == true)
        {
            CreatePotentialMoveActions(visUnit, checkActionPoints, random);
        }
    }

    /// <summary>
    /// Merges into an existing entry for the same unit: damage and heal add up, while ConvertKO
    /// takes the latest value.
    /// </summary>
    protected void AddDragResult(List<FVisDragResult> results, FVisUnit visUnit, int damage, bool pierce, int heal, bool convertKO)
    {
        for (int i = 0; i < results.Count; i++)
        {
            if (results[i].VisUnit == visUnit)
            {
                results[i].AddDamage(damage, pierce);
                results[i].AddHeal(heal);
                results[i].ConvertKO = convertKO;
                return;
            }
        }

        FVisDragResult dragResult = new FVisDragResult(visUnit);
        dragResult.AddDamage(damage, pierce);
        dragResult.AddHeal(heal);
        dragResult.ConvertKO = convertKO;
        results.Add(dragResult);
    }

    /// <summary>
    /// Predicts one attack for drag feedback. It finds the spell the instigator would use, gathers
    /// the target plus chain targets and units in the damage area, and records damage and heal for
    /// each. It returns true when the target may strike back, meaning the target is neither an ally
    /// of the instigator's player nor KO'd. Stunned or missing units predict nothing.
    /// </summary>
    protected bool AddDragResult(List<FVisDragResult> results, FVisUnit instigatorUnit, FVisUnit targetUnit, bool revenge)
    {
        if (instigatorUnit == null || instigatorUnit.SimUnit == null || targetUnit == null || targetUnit.SimUnit == null || SimWorld == null)
        {
            return false;
        }

        if (instigatorUnit.IsStunned)
        {
            return false;
        }

        // A revenge preview passes false as FindSpell's fourth argument, the one
        // CreatePotentialActions fills with checkActionPoints.
        bool commandAllowed = !revenge;

        // Don't attack your own target, tapping a unit being attacked does a multi-attack
        string spellName = string.Empty;
        FSimSpell spell = instigatorUnit.SimUnit.FindSpell(instigatorUnit.SimUnit.Position, targetUnit.SimUnit, targetUnit.SimUnit.Position, commandAllowed, out spellName);

        if (spell == null)
        {
            return false;
        }

        bool pierce = false;
        if (instigatorUnit.SimUnit.Pierce.Value > 0)
        {
            pierce = true;
        }

        // get group of chained units
        string[] allSpells = spellName.Split(new char[] { ',' });
        // The spell name must split on a comma into exactly two parts, which are passed to
        // GetSpell; any other form gives no prediction.
        if (allSpells.Length != 2)
        {
            return false;
        }

        TangoSim.FSimSpell chainSpell = instigatorUnit.SimUnit.GetSpell(allSpells[0], allSpells[1]);
        if (chainSpell == null)
        {
            return false;
        }
        int chain = instigatorUnit.SimUnit.Chain.Value;

        List<TangoSim.FSimUnit> chainUnits = new List<TangoSim.FSimUnit>();
        chainUnits.Add(targetUnit.SimUnit);

        // A chain value of n asks for up to n - 1 extra targets, stopping at the first search that
        // finds none.
        if (chain > 1)
        {
            for (int j = 1; j < chain; j++)
            {
                if (SimWorld.FindChainTarget(instigatorUnit.SimUnit, chainUnits, instigatorUnit.ProtoUnit.ChainDistance, instigatorUnit.ProtoUnit.ChainAngle, chainSpell.GetDoesHeal(), chainSpell.GetDoesConvertKO()) == false)
                {
                    break;
                }
            }
        }

        // Area damage appends units around the target. GetDamageAreaSimUnits skips units already
        // in the list, so no unit is counted twice.
        if (instigatorUnit.SimUnit.BaseDamageArea.Value > 0)
        {
            GetDamageAreaSimUnits(instigatorUnit.GetTilePosition(), targetUnit.GetTilePosition(), instigatorUnit.ProtoUnit.DamageAreaPattern, instigatorUnit.SimUnit.BaseDamageArea.Value, chainUnits);
        }

        for (int i = 0; i < chainUnits.Count; i++)
        {
            FVisUnit visUnit = GetVisUnit(chainUnits[i].ID);
            if (visUnit == null || visUnit.SimUnit == null)
            {
                continue;
            }

            // Add damage.
            int damage = 0;
            int heal = 0;

            if (chainSpell.GetDoesDamage())
            {
                damage = instigatorUnit.SimUnit.GetDamage();
            }

            if (chainSpell.GetDoesHeal())
            {
                heal = instigatorUnit.SimUnit.BaseHeal.Value;
            }

            // Example: base damage 3 on a poisoned target with multiplier 2 gives 6. If the target
            // also cannot move and the instigator has Smash 1, the total is 7.
            if (visUnit.IsPoisoned)
            {
                damage *= instigatorUnit.ProtoUnit.PoisonUnitDamageMultiplier;
            }

            if (!visUnit.SimUnit.GetCanMove(true, false, true))
            {
                if (instigatorUnit.Smash > 0)
                {
                    damage += instigatorUnit.Smash;
                }
            }

            AddDragResult(results, visUnit, damage, pierce, heal, chainSpell.GetDoesConvertKO());
        }

        // autorevenge unless you are targeting an ally or a ko'ed unit (unit has stronger rules for revenge allowance)
        if (instigatorUnit.VisPlayer.IsAlly(targetUnit.PlayerID) || targetUnit.IsKO == true)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Appends the units on the tiles of an area pattern around centerTile. Square and
    /// SquareWithCenterHole cover the (2r + 1)-wide square. Lateral spreads r tiles to each side
    /// across the line of attack: attacker (1, 2), target (4, 3) and r 1 give diffX 3 &gt;= diffZ
    /// 1, so tiles (4, 2) to (4, 4) minus the centre. Other patterns add nothing.
    /// </summary>
    protected void GetDamageAreaSimUnits(FPoint2 startTile, FPoint2 centerTile, TangoSim.FSimWorld.AreaDamagePattern pattern, int radius, List<TangoSim.FSimUnit> results)
    {
        if (SimWorld == null)
        {
            return;
        }

        FPoint2 start = new FPoint2(centerTile);
        FPoint2 end = new FPoint2(centerTile);

        // Determine tile range.
        switch (pattern)
        {
            case FSimWorld.AreaDamagePattern.SquareWithCenterHole:
            case FSimWorld.AreaDamagePattern.Square:
                start.x -= radius;
                start.z -= radius;
                end.x += radius;
                end.z += radius;
                break;


            case FSimWorld.AreaDamagePattern.Lateral:

                int diffX = centerTile.x - startTile.x;
                if (diffX < 0)
                {
                    diffX = -diffX;
                }
                int diffZ = centerTile.z - startTile.z;
                if (diffZ < 0)
                {
                    diffZ = -diffZ;
                }
                if (diffX >= diffZ)
                {
                    start.z -= radius;
                    end.z += radius;
                }
                else
                {
                    start.x -= radius;
                    end.x += radius;
                }

                break;

            default:
                return;
        }


        // Damage all the units.
        FPoint2 p = start;
        // Scans column by column, resetting z to the start value after each column.
        while (p.x <= end.x)
        {
            for (; p.z <= end.z; p.z++)
            {
                if (pattern == FSimWorld.AreaDamagePattern.Lateral && p == centerTile)
                {
                    continue;
                }

                if (pattern == FSimWorld.AreaDamagePattern.SquareWithCenterHole && p == centerTile)
                {
                    continue;
                }

                List<FSimUnit> unitsOnTile = SimWorld.GetUnitsOnTile(p);
                if (unitsOnTile == null)
                {
                    continue;
                }
                for (int i = 0; i < unitsOnTile.Count; i++)
                {
                    if (results.Contains(unitsOnTile[i]) == false)
                    {
                        results.Add(unitsOnTile[i]);
                    }
                }
            }

            p.x++;
            p.z = start.z;
        }
    }

    /// <summary>
    /// Fills results with the attack preview. When the target may strike back and can revenge, it
    /// also adds the counter-attack with the roles swapped, merged into the same list.
    /// </summary>
    public void GetDragResults(FVisUnit instigatorUnit, FVisUnit targetUnit, List<FVisDragResult> results)
    {
        bool autoRevenge = AddDragResult(results, instigatorUnit, targetUnit, false);

        if (autoRevenge)
        {
            if (targetUnit.CanRevenge)
                AddDragResult(results, targetUnit, instigatorUnit, true);
        }
    }

    /// <summary>
    /// Shows summon columns briefly. It refuses while any indicator other than a column flash is
    /// shown (such as a unit's moves); otherwise it clears indicators, starts the staged flash and
    /// arms a 2-second timer after which Update clears them.
    /// </summary>
    public void FlashSummonColumns(int playerID, List<Int32> columns, List<Int32> changedColumns, bool add)
    {
        if (mPotentialActions.Count > 0) // Don't flash if summon enabled
        {
            for (int i = 0; i < mPotentialActions.Count; i++)
            {

                if (mPotentialActions[i].Type != FPotentialAction.Types.SummonColumn)
                {
                    return;
                }
            }
        }

        if (SimWorld == null || SimWorld.Map == null)
        {
            return;
        }

        RemovePotentialActions();

        StartCoroutine(FlashSummonCoroutine(playerID, columns, changedColumns, add));

        mFlashSummonColumnTimer = 2.0f;
    }

    /// <summary>
    /// Unchanged columns appear at once, and changed columns appear one by one with a delay between
    /// them. An interrupt requested by RemovePotentialActions meanwhile is honoured at the end,
    /// after one more delay.
    /// </summary>
    protected IEnumerator FlashSummonCoroutine(int playerID, List<Int32> columns, List<Int32> changedColumns, bool add)
    {
        mSummonCoroutineInterrupt = false;
        mSummonCoroutineRunning = true;

        // Sorting, then reversing for player 2, orders the reveal by side: [3, 1, 2] plays as 1,
        // 2, 3, or as 3, 2, 1 for player 2. The caller's list is reordered in place.
        columns.Sort();

        // turn order needs to go forwards for right facing sides, backwards for left side
        if (playerID == 2)
        {
            columns.Reverse();
        }

        for (int i = 0; i < columns.Count; ++i)
        {
            int column = columns[i];

            bool changedColumn = changedColumns.Contains(column);
            if (!changedColumn)
            {
                FlashSummonColumn(column, playerID);
            }
        }

        for (int i = 0; i < columns.Count; ++i)
        {
            int column = columns[i];

            bool changedColumn = changedColumns.Contains(column);
            if (!changedColumn)
            {
                continue;
            }

            // Waits the simulation's SpawnExpansionVisualDelay before each changed column, or 0.3
            // s when there is no simulation.
            yield return new WaitForSeconds(SimWorld == null ? 0.3f : SimWorld.SpawnExpansionVisualDelay);
            FlashSummonColumn(column, playerID);
        }

        // Clearing the running flag before calling RemovePotentialActions lets that call actually
        // remove the indicators instead of only setting the interrupt again.
        if (mSummonCoroutineInterrupt)
        {
            yield return new WaitForSeconds(SimWorld == null ? 0.5f : SimWorld.SpawnExpansionVisualLastTime);
            mSummonCoroutineRunning = false;
            RemovePotentialActions();
        }

        mSummonCoroutineRunning = false;
    }

    /// <summary>
    /// Marks an enemy's summon columns on passable tiles. These go to mEnemySummonSpots, which
    /// GetPotentialAction and TakePotentialAction do not search.
    /// </summary>
    public void HighlightEnemySummonColums(int playerID, List<int> columns)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            int column = columns[i];

            string indicatorPrefabName = "FXSummonIndicator";
            string indicatorPrefabFadeOutName = "FXSummonIndicatorOutro";
            Color indicatorColor;

            if (playerID == ControlPlayerID)
            {
                indicatorColor = cActionIndicatorColorSelf;
            }
            else
            if (ControlPlayer.IsAlly(playerID))
            {
                indicatorColor = cActionIndicatorColorAlly;
            }
            else
            {
                indicatorColor = cActionIndicatorColorEnemy;
            }

            for (int z = 0; z < SimWorld.Map.Size.z; z++)
            {
                FPoint2 tile = new FPoint2(column, z);
                if (!SimWorld.Map.GetTerrainPassable(tile, 0))
                {
                    continue;
                }

                FPotentialAction potentialAction = new FPotentialAction();

                potentialAction.SetIndicator(FApp.PrefabPool.GetObject(indicatorPrefabName), indicatorColor);
                if (potentialAction.Indicator == null)
                {
                    continue;
                }

                potentialAction.Indicator.transform.position = GetTileCenterPoint(tile);

                potentialAction.IndicatorAlpha = 0.0f;
                Go.to(potentialAction, cIndicatorFadeInTime, new GoTweenConfig().floatProp("IndicatorAlpha", 1.0f));

                potentialAction.FadeOutPrefab = indicatorPrefabFadeOutName;
                mEnemySummonSpots.Add(potentialAction);
            }
        }
    }

    /// <summary>
    /// Adds SummonColumn indicators on the passable tiles of one column, coloured for self or
    /// enemy; allies use the enemy colour here.
    /// </summary>
    protected void FlashSummonColumn(int column, int playerID)
    {
        string indicatorPrefabName = "FXSummonIndicator";
        string indicatorPrefabFadeOutName = "FXSummonIndicatorOutro";
        Color indicatorColor;

        if (playerID == ControlPlayerID)
        {
            indicatorColor = cActionIndicatorColorSelf;
        }
        else
        {
            indicatorColor = cActionIndicatorColorEnemy;
        }

        for (int z = 0; z < SimWorld.Map.Size.z; z++)
        {
            FPoint2 tile = new FPoint2(column, z);
            if (!SimWorld.Map.GetTerrainPassable(tile, 0))
            {
                continue;
            }

            FPotentialAction potentialAction = new FPotentialAction();

            potentialAction.SetIndicator(FApp.PrefabPool.GetObject(indicatorPrefabName), indicatorColor);
            if (potentialAction.Indicator == null)
            {
                continue;
            }

            potentialAction.Indicator.transform.position = GetTileCenterPoint(tile);

            potentialAction.Type = FPotentialAction.Types.SummonColumn;

            potentialAction.IndicatorAlpha = 0.0f;
            Go.to(potentialAction, cIndicatorFadeInTime, new GoTweenConfig().floatProp("IndicatorAlpha", 1.0f));

            potentialAction.Tile = tile;

            potentialAction.TargetID = -1;
            potentialAction.PowerName = string.Empty;

            potentialAction.FadeOutPrefab = indicatorPrefabFadeOutName;

            mPotentialActions.Add(potentialAction);
        }
    }

    /// <summary>
    /// Sends a player command. It stamps the command with a local ID, blocks further input, and
    /// routes it to the server when a connection exists or straight into the local simulation
    /// otherwise, then records pending visuals. Nothing is sent during record playback or for null.
    /// </summary>
    public void SendSimCommand(TangoSim.FSimCommand simCommand)
    {
        if (CanGiveSimCommands() == false)
        {
            return;
        }

        if (simCommand == null)
        {
            return;
        }

        // The local ID keys the pending entry, so the execution or failure callback can find it
        // later.
        simCommand.SenderLocalID = SimWorld.GetNextLocalCommandID();

        // Stop accepting commands until the server responds that this command processed.
        BlockUserCommands = true;

        FSim.LogFile("SendSimCommand {0} -- SimStep#: {1}, VisStep#: {2}", simCommand, SimWorld.StepNumber, SimWorld.SubStepManager.VisCurrentSimStepNumber);

        if (GameConnection != null)
        {
            GameConnection.SendSimCommand(simCommand);
        }
        else
        {
            SimWorld.AddSimCommand(simCommand, null);
        }

        OnSimCommandSent(simCommand);
    }

    /// <summary>
    /// Lobby games use lobby chat, networked games use the connection, and local games show the
    /// taunt directly.
    /// </summary>
    public void SendTaunt(string tauntName)
    {
        if (string.IsNullOrEmpty(tauntName))
        {
            return;
        }

        if (FApp.ServerGameManager.IsInLobby())
        {
            FApp.ServerGameManager.SendLobbyChat(tauntName, NetworkProtocols.eLobbyChatTypes.Taunt);
        }
        else if (GameConnection != null)
        {
            GameConnection.SendTaunt(tauntName);
        }
        else
        {
            AddTauntFromPlayer(ControlPlayerID, tauntName);
        }
    }

    public void SendChat(string msg)
    {
        if (string.IsNullOrEmpty(msg))
        {
            return;
        }

        if (FApp.ServerGameManager.IsInLobby())
        {
            FApp.ServerGameManager.SendLobbyChat(msg, NetworkProtocols.eLobbyChatTypes.Chat);
        }
        else if (GameConnection != null)
        {
            GameConnection.SendChat(msg);
        }
        else
        {
            AddChatFromPlayer(ControlPlayerID, msg, true);
        }
    }

    public void AddTauntFromPlayer(int fromPlayerID, string tauntName)
    {
        PageVisWorld.AddTaunt(fromPlayerID, tauntName);
    }

    public void AddChatFromPlayer(int fromPlayerID, string msg, bool showHistory = true)
    {
        PageVisWorld.ShowChat(fromPlayerID, msg, showHistory);
    }

    /// <summary>
    /// Besides the turn check, visual playback must have caught up with the simulation: StepNumber
    /// 12 with visuals at 12 allows a command, while visuals at 11 do not.
    /// </summary>
    public bool CanSendCommand()
    {
        if (IsControlPlayersTurn() == false)
        {
            return false;
        }

        if (SimWorld == null)
        {
            return false;
        }

        int currentOutstandingSimSteps = SimWorld.StepNumber - SimWorld.SubStepManager.VisCurrentSimStepNumber;
        if (currentOutstandingSimSteps <= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Turn change handler. It adds the previous non-control player's used turn time and updates
    /// the round. It then removes visuals whose simulation unit was already gone at the last turn
    /// change and lists units gone now for the next one. Finally it clears selection and starts the
    /// new turn on the page.
    /// </summary>
    public void NewTurnPlayer(int oldPlayerID, int newPlayerID, int roundCount, Fix64 turnTimeRemaining)
    {
        UpdateUnitUINodes();

        if (oldPlayerID != ControlPlayerID && SimWorld != null)
        {
            // Time used is the turn timer minus the time left, e.g. 60 - 45 = 15 seconds; only
            // positive amounts are added.
            Fix64 turnTime = SimWorld.CurrentTurnTimer - turnTimeRemaining;
            FVisPlayer player = GetVisPlayer(oldPlayerID);
            if (player != null && turnTime > Fix64.Zero)
            {
                player.AddTurnTime(turnTime);
            }
        }

        mRoundCount = roundCount;

        /////===================
        // Clean up as of last turn
        /////===================

        for (var o = 0; o < mVisUnitsToRemoveAtEndOfTurn.Count; o++)
        {
            var visUnit = GetVisUnit(mVisUnitsToRemoveAtEndOfTurn[o]);
            if (visUnit != null)
            {
                if (visUnit.SimUnit == null)
                {
                    QueueVisUnitForRemoval(visUnit);
                }
            }
        }

        // end turn list must be cleaned before we start findin new stuff to kill
        mRemovedUnits.Clear();
        mVisUnitsToRemoveAtEndOfTurn.Clear();

        /////===================
        // find units to kill at start of NEXT TURN from sim
        /////===================
        foreach (var unit in mVisUnits.Values)
        {
            // A unit without a simulation unit gets one turn of grace. The loop above removes it
            // at the next turn change if it is still missing.
            FSimUnit simUnit = unit.SimUnit;
            if (simUnit == null)
            {
                mVisUnitsToRemoveAtEndOfTurn.Add(unit.ID);
            }
        }

        /////===================
        // done cleaning for next turn
        /////===================



        ClearAllSelection();


        // Turn off the start text.
        PageVisWorld.TurnOnNotifyText(string.Empty, false, 0.0f, 0.0f);

        FVisPlayer oldVisPlayer = GetVisPlayer(oldPlayerID);

        PageVisWorld.StartTurn(oldVisPlayer, GetVisPlayer(newPlayerID));

        mLocalTurnPlayerID = newPlayerID;
    }

    /// <summary>
    /// Switches whose view this is: every unit recolours and refreshes its stats, the page updates,
    /// and selection is cleared. Returns true when the ID is unchanged and false when no vis player
    /// has that ID.
    /// </summary>
    public bool SetControlPlayerID(int playerID)
    {
        if (mControlPlayerID == playerID)
        {
            return true;
        }

        FVisPlayer newPlayer = GetVisPlayer(playerID);
        if (newPlayer == null)
        {
            return false;
        }

        FVisPlayer oldPlayer = GetVisPlayer(mControlPlayerID);

        mControlPlayerID = playerID;

        foreach (FVisUnit visUnit in mVisUnits.Values)
        {
            visUnit.SetColorXform();
            visUnit.ForceStatNodeUpdate();
        }

        PageVisWorld.SetControlPlayer(newPlayer, oldPlayer);

        ClearAllSelection();

        return true;
    }

    /// <summary>
    /// Compares IDs only, so while player 2 takes its turn, players 0 and 1 count as having gone.
    /// </summary>
    public bool HasPlayerGoneThisRound(int playerID)
    {
        if (TurnPlayerID > playerID)
        {
            return true;
        }
        return false;
    }

    public Vector3 GetScreenPosition(Vector3 position)
    {
        return Futile.WorldPositionToScreen(mCamera, position);
    }

    /// <summary>
    /// An interpolated move lerps over 0.5 seconds with the current rotation. Either way, the
    /// rotation is then set straight to the start pitch.
    /// </summary>
    public void SetCameraToStartPosition(bool interpolate)
    {
        if (mCamera == null)
        {
            return;
        }

        Vector3 startPosition;
        if (Futile.Screen.IsWidescreen)
        {
            startPosition = CameraParams.StartPositionWidescreen;
        }
        else
        {
            startPosition = CameraParams.StartPosition;
        }

        if (interpolate)
        {
            CameraLerp.StartLerp(startPosition, mCamera.transform.rotation, 0.5f, GoEaseType.QuadInOut);
        }
        else
        {
            SetCameraPos(startPosition);
            UpdateUnitUINodes();
        }
        mCamera.transform.rotation = Quaternion.Euler(new Vector3(mCameraStartPitch, 0.0f, 0.0f));
    }

    public float GetCameraPitch()
    {
        Camera camera = Camera;
        if (camera == null)
        {
            return 0.0f;
        }
        return camera.transform.rotation.eulerAngles.x;
    }

    public void SetCameraPitch(float pitch)
    {
        Camera camera = Camera;
        if (camera != null)
        {
            Vector3 euler = camera.transform.rotation.eulerAngles;
            euler.x = Mathf.Clamp(pitch, cCameraMinPitch, cCameraMaxPitch);
            camera.transform.rotation = Quaternion.Euler(euler);
        }
    }

    /// <summary>
    /// Zooms by subtracting v from the zoom scale, so positive v zooms in. It then clamps the
    /// look-at point to the bounds allowed at the new zoom and repositions the camera.
    /// </summary>
    public void Zoom(float v)
    {
        if (mTouchInterface == null)
        {
            return;
        }

        float zoomScale = GetZoomScale() - v;
        SetZoomScale(zoomScale);

        Vector3 lookAtTerrainPoint;
        float lookAtTerrainElevation;
        mTouchInterface.GetLookAtTerrainPoint(out lookAtTerrainPoint, out lookAtTerrainElevation);

        zoomScale = GetZoomScale();
        float xMin, xMax;
        float zMin, zMax;
        mTouchInterface.CalcLookAtBoundariesForCurrentZoom(zoomScale, out xMin, out zMin, out xMax, out zMax);

        Vector3 newLookAtTerrainPoint = lookAtTerrainPoint;
        newLookAtTerrainPoint.x = Mathf.Clamp(lookAtTerrainPoint.x, xMin, xMax);
        newLookAtTerrainPoint.z = Mathf.Clamp(lookAtTerrainPoint.z, zMin, zMax);

        mTouchInterface.SetCameraPosFromLookAtPos(newLookAtTerrainPoint, lookAtTerrainElevation, true);

        UpdateUnitUINodes(); // Have to recalculate position, since screen moves and visual is same.
    }

    public float GetCameraHeading()
    {
        Camera camera = Camera;
        if (camera == null)
        {
            return 0.0f;
        }
        return camera.transform.rotation.eulerAngles.y;
    }

    public void SetCameraHeading(float heading)
    {
        Camera camera = Camera;
        if (camera != null)
        {
            Vector3 euler = camera.transform.rotation.eulerAngles;
            euler.y = Mathf.Clamp(heading, cCameraMinHeading, cCameraMaxHeading);
            camera.transform.rotation = Quaternion.Euler(euler);
        }
    }

    public static Vector3 ConvertFutileTouchToScreenPos(FTouch touch)
    {
        return ConvertFutilePosToScreenPos(touch.Position);
    }

    /// <summary>
    /// Converts Futile coordinates to screen pixels by scaling and adding the screen origin. With
    /// DisplayScale 2 and origin 0.5 on a 1000-pixel-wide screen, x 10 becomes 520.
    /// </summary>
    public static Vector3 ConvertFutilePosToScreenPos(Vector2 screenPoint)
    {
        screenPoint.x = (screenPoint.x * Futile.DisplayScale) + Futile.Screen.OriginX * Futile.Screen.PixelWidth;
        screenPoint.y = (screenPoint.y * Futile.DisplayScale) + Futile.Screen.OriginY * Futile.Screen.PixelHeight;
        return (Vector3)screenPoint;
    }

    /// <summary>
    /// A command advanced by the server goes into the simulation together with the server's sync
    /// hash.
    /// </summary>
    public void HandleAdvanceSim(FGameServerMessageAdvanceSim message)
    {
        SimWorld.AddSimCommand(message.SimCommand, message.SyncHash);
    }

    public void HandleSimCommandFailed(FGameServerMessageSimCommandFailed message)
    {
    }

    /// <summary>
    /// Handles a locally detected desync. It shows a wait dialog and writes this client's sync log
    /// for the step to a file named after the game GUID and client index, such as
    /// GUID_Sync_Client1.txt. If a recorded step was supplied, that is written to a second file.
    /// Local games then offer OK to quit, and networked games upload the log and quit after the
    /// reply.
    /// </summary>
    protected void HandleOutOfSync(int stepNumber, FSimSyncStep recordedSyncStep)
    {
        string fileName = SimWorld.GameGuid.ToString();
        int clientIndex;
        if (GameConnection != null)
        {
            clientIndex = GameConnection.ClientIndex;
        }
        else
        {
            // Without a connection, index 1 is used in the file name.
            clientIndex = 1;
        }
        fileName = fileName + "_Sync_Client" + clientIndex;
        fileName = fileName + ".txt";

        ShowWaitDialog(FLoc.GetString("MP.OutOfSyncTitle"), FLoc.GetString("MP.OutOfSyncWait"));

        using (var writer = new FileStream(FUtil.PersistentDataPath + "/" + fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
        {
            StreamWriter sWriter = new StreamWriter(writer);
            int recordedBool;
            if (recordedSyncStep != null)
                recordedBool = 0;
            else
                recordedBool = 1;

            SimWorld.Sync.WriteSyncLog(sWriter, stepNumber, recordedBool);

            sWriter.Flush();

            // A local game has no server to send to, so the dialog turns straight into an OK
            // prompt that quits.
            if (SimWorld.IsLocal)
            {
                EndWaitWithMessage(FLoc.GetString("MP.OutOfSyncBody"), () => FApp.QuitGame());
            }
            else
            {
                // Rewinds the same stream to read back what was just written, for use as the
                // upload body.
                writer.Position = 0;
                StreamReader reader = new StreamReader(writer);
                string final = reader.ReadToEnd();
                string address;
                // A dedicated log address takes precedence; otherwise the general meta address is
                // used.
                if (!string.IsNullOrEmpty(FConfig.MetaServerLogs))
                {
                    address = FConfig.MetaServerLogs;
                }
                else
                {
                    address = FConfig.HackyMetaAddress;
                }
                var hackyUrl = address + "UploadLogs";

                // really terrible way to set permissions for our scripts but can't deploy scripts
                if (FConfig.MetaServerName == "prod" || FConfig.TestS3Logs == "prod")
                {
                    FGameUtil.UploadToS3("YOUR_PROD_AWS_ACCESS_KEY_ID", "YOUR_PROD_AWS_SECRET_ACCESS_KEY" ,"tangologs-production", "us-east-1",
                    SimWorld.GameGuid + "/" + fileName, System.Text.Encoding.UTF8.GetBytes(final), (req) =>
                    {
                    },
                    (req) =>
                    {
                    });
                }
                else if (FConfig.TestS3Logs == "dev")
                {
                    FGameUtil.UploadToS3("YOUR_DEV_AWS_ACCESS_KEY_ID", "YOUR_DEV_AWS_SECRET_ACCESS_KEY", "tangologs-dev", "us-east-1",
                    SimWorld.GameGuid + "/" + fileName, System.Text.Encoding.UTF8.GetBytes(final), (req) =>
                    {
                    },
                    (req) =>
                    {
                    });
                }
                
                // Posts the file name and log text to the UploadLogs endpoint. Every outcome ends
                // with an OK prompt that quits, with any error appended to the message.
                FWebRequest request = FWebRequest.Post(hackyUrl, new string[]{fileName, final});

                request.Send(delegate(FWebRequest r)
                    {
                        if (r.Success)
                        {
                            FHackyMetaResponse response = FHackyMetaResponse.CreateFromJson<FHackyMetaResponse>(r.ResponseString);
                            if (response == null || response.Result != "Ok")
                            {
                                string error;
                                if (response != null)
                                    error = response.Result;
                                else
                                    error = "response was null";
                                var message = FLoc.GetString("MP.OutOfSyncBody") + FCoreUtil.EscapeXML(" -- Error: " + error);
                                EndWaitWithMessage(message, () => FApp.QuitGame());
                            }
                            else
                            {
                                var message = FLoc.GetString("MP.OutOfSyncBody");
                                EndWaitWithMessage(message, () => FApp.QuitGame());
                            }
                        }
                        else
                        {
                            var message = "Error uploading: " + r.ErrorString + " -- " + r.ResponseString;
                            message = FLoc.GetString("MP.OutOfSyncBody") + " -- " + FCoreUtil.EscapeXML(message);
                            EndWaitWithMessage(message, () => FApp.QuitGame());
                        }
                    }
                );
            }
        }

        if (recordedSyncStep != null)
        {
            fileName = SimWorld.GameGuid.ToString();


            fileName = fileName + "_Sync_Recorded" + clientIndex;
            fileName = fileName + ".txt";

            using (var writer = new FileStream(FUtil.PersistentDataPath + "/" + fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                StreamWriter sWriter = new StreamWriter(writer);
                recordedSyncStep.Output(sWriter);
                sWriter.Flush();

            }
        }
    }

    /// <summary>
    /// Starts the new turn in the simulation and hides the versus intro if it is still showing.
    /// </summary>
    public void HandleNewPlayerTurn(FGameServerMessageNewPlayerTurn message)
    {
        SimWorld.StartPlayerTurn(message.NewPlayerID);

        // Hide the vs intro.
        FPageVSIntro vsIntro = FApp.HUD.PageVSIntro;
        if (vsIntro != null && vsIntro.OnStage)
        {
            vsIntro.TransitionOut();
        }
    }

    /// <summary>
    /// Applies server player data. The deck name is filled in only when the vis player does not
    /// already have one.
    /// </summary>
    public void HandleSetPlayerData(FGameServerMessageSetPlayerData message)
    {
        FSimPlayer player = SimWorld.GetPlayer(message.PlayerID);
        if (player == null)
        {
            return;
        }

        player.SetType(message.PlayerType);
        player.SetPlayerData(message.ClientParameters);

        FVisPlayer visPlayer = GetVisPlayer(message.PlayerID);
        if (visPlayer != null && FCoreUtil.Valid(visPlayer.DeckName) == false)
        {
            if (player.Piles != null && player.Piles.Deck != null)
                visPlayer.DeckName = player.Piles.Deck.Name;
        }

        PageVisWorld.PlayerDataChanged(visPlayer);
    }

    public void HandleTaunt(FGameServerMessageTaunt message)
    {
        AddTauntFromPlayer(message.FromPlayerID, message.TauntName);
    }

    public void HandleChat(FGameServerMessageChat message)
    {
        AddChatFromPlayer(message.FromPlayerID, message.Message, false);
    }

    /// <summary>
    /// Lobby messages name the sender by visible name. Unknown names and other chat types are
    /// ignored.
    /// </summary>
    public void HandleChat(string name, string message, NetworkProtocols.eLobbyChatTypes chatType)
    {
        var player = mVisPlayers.FirstOrDefault(p => p.SimPlayer.VisibleName == name);
        if (player == null)
            return;

        switch (chatType)
        {            
            case NetworkProtocols.eLobbyChatTypes.Chat:
                AddChatFromPlayer(player.ID, message, false);
                break;
            case NetworkProtocols.eLobbyChatTypes.Taunt:
                AddTauntFromPlayer(player.ID, message);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The server reports a desync. The state is entered once, and repeated notices are ignored
    /// while already out of sync.
    /// </summary>
    public void HandleOutOfSync(FGameServerMessageOutOfSync message)
    {
        if (SimWorld.State == FSimWorld.States.OOS)
        {
            return;
        }

        SimWorld.SetOutOfSync(null);
    }

    /// <summary>
    /// Pregame starts only from Loaded or PreGame, so the message is ignored in any other state.
    /// </summary>
    public void HandleBeginPregame(FGameServerMessageBeginPregame message)
    {
        if (SimWorld.State == FSimWorld.States.Loaded || SimWorld.State == FSimWorld.States.PreGame)
        {
            SimWorld.EnterPregame(message.PregameTimer);
        }
    }

    public void HandleBeginGameplay(FGameServerMessageBeginGameplay message)
    {
        if (FApp.PageVisWorld != null && FApp.PageVisWorld.OnStage)
        {
            FApp.PageVisWorld.SetPlayerReady(message.PlayerID, true);
        }
    }

    /// <summary>
    /// Applies a server turn-time update for the current turn player. Negative values and other
    /// players are ignored, and increases are ignored unless forced: with 10 local, a server value
    /// of 8 applies and 12 does not.
    /// </summary>
    public void HandleTurnTimeRemainingUpdate(int turnTimePlayer, Fix64 newTimeRemaining, bool force)
    {
        if (newTimeRemaining < Fix64.Zero)
        {
            return;
        }

        if (turnTimePlayer != TurnPlayerID)
        {
            return;
        }

        Fix64 diffInTimeRemaining = newTimeRemaining - SimWorld.TurnTimeRemaining;

        if (diffInTimeRemaining > Fix64.Zero && !force)
        {
            return;
        }

        SimWorld.UpdateTurnTimeRemaining(newTimeRemaining);
    }


    /// <summary>
    /// Unity destroy hook. It stops coroutines first, so the summon flash can no longer defer
    /// RemovePotentialActions, and then clears the indicators.
    /// </summary>
    public void OnDestroy()
    {
        StopAllCoroutines();
        RemovePotentialActions();
    }

    /// <summary>
    /// The value is clamped and applied only when it differs from the current speed by more than
    /// float epsilon. Each unit receives both the old and the new speed.
    /// </summary>
    public void SetGameSpeed(float v)
    {
        float newSpeed = v;
        if (newSpeed < cGameSpeedMinimum)
        {
            newSpeed = cGameSpeedMinimum;
        }
        if (newSpeed > cGameSpeedMaximum)
        {
            newSpeed = cGameSpeedMaximum;
        }

        if (Mathf.Abs(newSpeed - mGameSpeed) < Mathf.Epsilon)
        {
            return;
        }

        float oldSpeed = mGameSpeed;
        mGameSpeed = newSpeed;

        foreach (FVisUnit unit in mVisUnits.Values)
        {
            unit.PropagateGameSpeed(oldSpeed, mGameSpeed);
        }
    }

    protected void ClearWaitDialog()
    {
        if (mWaitDialog == null)
        {
            return;
        }

        mWaitDialog.Close();
        mWaitDialog = null;
    }

    /// <summary>
    /// Turns the current wait dialog into an OK prompt with the message, attaching the action to
    /// both button events. The dialog reference is then released, so this works once per dialog,
    /// and later calls do nothing until a new dialog is shown.
    /// </summary>
    protected void EndWaitWithMessage(string message, Action button0Action = null)
    {
        if (mWaitDialog == null)
        {
            return;
        }

        mWaitDialog.SetButton0Visible(true);
        mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
        mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

        mWaitDialog.SetBodyText(message);
        mWaitDialog.TurnOffSpinner();

        mWaitDialog.Button0Press += button0Action;
        mWaitDialog.Button1Press += button0Action;

        mWaitDialog = null;

    }

    /// <summary>
    /// Does nothing while a wait dialog is open. The dialog is cancellable only when cancelPress is
    /// given.
    /// </summary>
    protected void ShowWaitDialog(string title, string body, Action cancelPress = null)
    {
        if (mWaitDialog != null)
        {
            return;
        }

        mWaitDialog = FApp.HUD.OpenWaitDialog(title, body, cancelPress, null, cancelPress, FUIPage.TransitionStyles.Fade, cancelPress != null);
    }

    protected void SimWorldStateChanged(FSimWorld.States oldState, FSimWorld.States newState)
    {
    }

    protected void CancelWaitForPlayer()
    {
        FApp.QuitGame();
    }

    /// <summary>
    /// Marks the concede and sends it through the normal command path, which drops it during record
    /// playback.
    /// </summary>
    public void Concede()
    {
        ConcedeAttempted = true;
        if (FApp.MetaManager != null && FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientBattleEventConcede(FApp.MetaManager, FApp.VisWorld.SimWorld.GameGuid, FApp.VisWorld.ControlPlayerID);
        }
        FSimCommandConcede command = new FSimCommandConcede(ControlPlayerID);
        SendSimCommand(command);
        if (FPerformanceManager.LowMemoryMode)
        {
            FApp.FreeResources();
        }
    }

    protected List<string> mEndGameVOs;

    /// <summary>
    /// Acts as a once-only gate: the first call for a sound set records it and returns false, and
    /// later calls return true.
    /// </summary>
    public bool IsEndGameVOPlaying(string soundSet)
    {
        if (mEndGameVOs.Contains(soundSet))
        {
            return true;
        }

        mEndGameVOs.Add(soundSet);
        return false;
    }

    /// <summary>
    /// Game end: marks GameOver and flushes pending command visuals. Unless the simulation is out
    /// of sync, it zeroes action points, queues the end screen and builds the end-of-game data.
    /// Record playback stops after the screen is queued. Otherwise it records the game, picks the
    /// loot table, fills per-player data, may simulate the meta result for local embedded play, and
    /// closes the connection.
    /// </summary>
    public void HandleGameEnd(Fix64 turnTimeRemaining)
    {
        GameOver = true;

        if (FPerformanceManager.LowMemoryMode)
        {
            FApp.FreeResources();
        }
        // Pending markers are cleared before the end screen, so no move or attack markers remain
        // on the board.
        RunAllPendingStopActions();

        if (SimWorld.State != FSimWorld.States.OOS)
        {
            foreach (var p in mVisUnits)
            {
                p.Value.ActionPoints = 0;
            }

            PageVisWorld.FinishGame();

            // The end screen waits for idle visuals (or 14 seconds of scaled time), then three
            // counted frames, and also needs the server result; see UpdateIdleStatus.
            mEndGameScreenQueued = true;

            mEndGameMaxTimeout = 14f;

            mEndGameSettleCounter = 3;

            // If it is a player record, we don't want to show who won, in case the player saw the game after when someone had won before
            // In any case, if it is a playback, we only need to show the game over screen and not the reward one which already was displayed on the first play of the GameStateID
            if (SimWorld.IsPlayingRecordGame)
            {
                return;
            }
            // When the meta connection lacks bot-net message support, the client records the game
            // itself.
            if (!FApp.MetaConnection.SupportsBotNetMessages)
            {
                FGameRecord record = CreateGameRecord();
                FApp.MetaManager.CallAddGameRecord(record);
            }

            FGameEndData gameEndData = null;

            // The over state stays None for any result other than Won or Lost.
            OverStates playerOverState = OverStates.None;
            FSimPlayer player = ControlPlayer;

            if (player != null)
            {
                if (player.GameResult == FSimPlayer.GameResults.Won)
                {
                    FApp.LastGameWon = true;
                    playerOverState = OverStates.Win;
                }
                else
                if (player.GameResult == FSimPlayer.GameResults.Lost)
                {
                    playerOverState = OverStates.LoseDefeat;
                }
            }

            string campaign;
            string challenge;
            string level;
            string difficulty;
            FMeta.LevelDefManager.GetProtoLevelFromMapName(SimWorld.MapName, out campaign, out challenge, out level, out difficulty);
            FLevelInfo lInfo = null;

            if (FApp.PlayerMeta != null)
            {
                if (!string.IsNullOrEmpty(campaign))
                {
                    lInfo = FApp.PlayerMeta.GetCampaignLevelInfo(campaign, level, difficulty);
                }
                else if (!string.IsNullOrEmpty(challenge))
                {
                    lInfo = FApp.PlayerMeta.GetChallengeLevelInfo(challenge, level, difficulty);
                }
            }

            string lootTable = GetLootTableName(playerOverState, lInfo);

            // The game counts as against AI when the map resolves to a known campaign or challenge
            // level, or when player 2 is AI.
            bool aiGame = false;
            if (lInfo != null)
            {
                aiGame = true;
            }

            bool hadAIPlayer = false;

            gameEndData = new FGameEndData()
            {
                GameStateID = SimWorld.GameGuid,
                GameTimeInSeconds = (uint)(long)SimWorld.GameTime,
                MapName = SimWorld.MapName,
                CampaignName = campaign,
                ChallengeName = challenge,
                LevelName = level,
                Difficulty = difficulty,
                StatsGameType = FApp.LastStatsGameType
            };

            // World players are skipped. Each remaining player is keyed by sim ID and gets the
            // shared loot table, but only the control player's entry gets the over state.
            for (int i = 0; i < NumberPlayers; i++)
            {
                FVisPlayer visPlayer = GetVisPlayer(i);
                if (visPlayer.IsWorld)
                {
                    continue;
                }

                FSimPlayer simPlayer = visPlayer.SimPlayer;

                FGameEndPlayerData gameEndPlayerData = new FGameEndPlayerData();
                gameEndData.Players.Add(visPlayer.SimPlayer.ID, gameEndPlayerData);

                if (simPlayer.CardsPlayed != null && simPlayer.CardsPlayed.Count > 0)
                {
                    gameEndPlayerData.CardsPlayed = simPlayer.CardsPlayed;
                }

                FSimFaction faction = FSimFactionManager.GetFactionByDBID(simPlayer.Piles.Deck.FactionID);
                if (faction != null)
                {
                    gameEndPlayerData.FactionPlayed = faction.Name;
                }

                gameEndPlayerData.LootTable = lootTable;

                gameEndPlayerData.StartingCrystalHitpoints = simPlayer.StartingCrystalHitpoints;
                gameEndPlayerData.EndingCrystalHitpoints = simPlayer.CrystalHitpoints;

                gameEndPlayerData.DamageDone = simPlayer.DamageDone;
                gameEndPlayerData.CrystalDamageDone = simPlayer.CrystalDamageDone;
                gameEndPlayerData.HeroesKilled = simPlayer.HeroesKilled;

                if (i == ControlPlayerID)
                {
                    gameEndPlayerData.OverState = playerOverState;
                }

                // NOTE: This only considers PvAI and not mixed PvAI with PvP games.
                if (i == 2)
                {
                    hadAIPlayer = visPlayer.IsAI;
                }
            }
            
            aiGame |= hadAIPlayer;
            gameEndData.AIGame = aiGame;
            
            if (FApp.HUD.PageSolo != null)
            {
                if (FApp.LastStatsGameType == TangoMeta.eStatsGameType.cSoloBattle)
                {
                    gameEndData.PracticeGame = FApp.HUD.PageSolo.IsInPracticeGame;
                }
            }
            
            // The result wait starts only when the server result has not already arrived.
            if (ReceivedGameEndResult == false)
            {
                mWaitingForGameResultStartTime = DateTime.UtcNow;
            }

            if (FApp.PlayerMeta != null)
            {
                FApp.PlayerMeta.SpecialRewards.Clear();
            }

            // Caches a copy of the current quests for the rewards page, or an empty list without
            // player meta.
            FApp.HUD.PageRewards.CachedQuests = FApp.PlayerMeta != null ? FApp.PlayerMeta.Quests.ToList() : new List<FQuest>();

            // The meta result is simulated locally only without bot-net support, or for local-mode
            // games when restricted commands are allowed; only an embedded connection can do this.
            if (FApp.MetaConnection.SupportsBotNetMessages == false ||
                (FApp.MetaConnection.AllowRestrictedMetaCommands && SimWorld.SimMode == SimModes.Local))
            {
                if (FApp.MetaConnection is FMetaConnectionEmbedded)
                {
                    FMetaConnectionEmbedded connection = FApp.MetaConnection as FMetaConnectionEmbedded;
                    connection.SimulateGameEnd(gameEndData, ControlPlayerID);
                }
                else
                {
                    FCoreUtil.Warning("Not sure how to handle GameEnd for a SimMode.Local game without an embedded connection");
                }
            }

            if (mConnectionHelper != null)
            {
                mConnectionHelper.Destroy();
            }
        }
    }

    /// <summary>
    /// Uses the loss table unless the player won. A win uses the first-win table when level info
    /// shows no wins yet (Wins 0) and the regular win table otherwise, including when lInfo is
    /// null.
    /// </summary>
    protected string GetLootTableName(OverStates overState, FLevelInfo lInfo)
    {
        if (SimWorld == null)
        {
            return String.Empty;
        }

        string lootTable = SimWorld.LossLootTableName;
        if (overState == OverStates.Win)
        {
            if (lInfo != null && lInfo.Wins == 0)
            {
                lootTable = SimWorld.FirstWinLootTableName;
            }
            else
            {
                lootTable = SimWorld.WinLootTableName;
            }
        }
        return lootTable;
    }

    /// <summary>
    /// Stores the server's end result: copies meta changes as rewards, resets the quest lists and
    /// keeps only quests newly completed in this game. Clearing the wait start time ends the
    /// timeout check in Update.
    /// </summary>
    public void HandlePlayerGameEndResult(FPlayerGameEndResult playerResult)
    {
        ReceivedGameEndResult = true;
        mWaitingForGameResultStartTime = DateTime.MinValue;

        EndGameRewards.Clear();
        if (playerResult.PlayerDelta != null && playerResult.PlayerDelta.MetaChanges != null)
        {
            for (int i = 0; i < playerResult.PlayerDelta.MetaChanges.Count; i++)
            {
                // Each change is deep-copied, and a null copy is skipped.
                FMetaChange change = playerResult.PlayerDelta.MetaChanges[i].DeepCopy();
                if (change != null)
                {
                    EndGameRewards.Add(change);
                }
            }
        }

        if (CompletedQuests == null)
        {
            CompletedQuests = new List<FCompletedQuest>();
        }
        else
        {
            CompletedQuests.Clear();
        }

        if (UpdatedQuests == null)
        {
            UpdatedQuests = new List<FUpdatedQuest>();
        }
        else
        {
            UpdatedQuests.Clear();
        }

        FMetaCommandDelta delta = playerResult.PlayerDelta;
        if (delta != null)
        {
            if (delta.CompletedQuests != null)
            {
                // A quest is listed only if player meta knows it, it is not a timer quest, and it
                // was not already complete when this world was constructed. Without player meta,
                // only the last test applies.
                for (int i = 0; i < delta.CompletedQuests.Count; i++)
                {
                    string questName = delta.CompletedQuests[i].Name;

                    if (FApp.PlayerMeta != null)
                    {
                        if (!FApp.PlayerMeta.Quests.Contains(questName))
                        {
                            continue;
                        }

                        // Timer quests are not shown as completed
                        FQuest quest = FApp.PlayerMeta.Quests[questName];
                        if (quest != null && quest.IsTimerQuest)
                        {
                            continue;
                        }
                    }

                    if (!mQuestsCompletedBeforeGameEnds.Contains(questName))
                    {
                        CompletedQuests.Add(delta.CompletedQuests[i]);
                    }
                }
            }

            if (delta.UpdatedQuests != null)
            {
                for (int i = 0; i < delta.UpdatedQuests.Count; i++)
                {
                    UpdatedQuests.Add(delta.UpdatedQuests[i]);
                }
            }
        }
    }

    /// <summary>
    /// Builds a game record with each non-world player's alliance relative to the control player.
    /// Any result other than Won is recorded as a loss. Returns null without a control player or
    /// simulation.
    /// </summary>
    public FGameRecord CreateGameRecord()
    {
        if (ControlPlayer == null || SimWorld == null)
        {
            return null;
        }

        FGameRecord record = new FGameRecord();

        for (int i = 0; i < NumberPlayers; i++)
        {
            FVisPlayer visPlayer = GetVisPlayer(i);
            if (visPlayer.IsWorld)
            {
                continue;
            }

            FSimPlayer.Alliances alliance;
            if (visPlayer.SimPlayer == ControlPlayer)
            {
                alliance = FSimPlayer.Alliances.Self;
            }
            else if (ControlPlayer.IsAlly(visPlayer.SimPlayer))
            {
                alliance = FSimPlayer.Alliances.Ally;
            }
            else
            {
                alliance = FSimPlayer.Alliances.Enemy;
            }

            FGameRecordPlayer recordPlayer = visPlayer.CreateGameRecordPlayer(alliance);
            record.AddPlayer(recordPlayer);
        }

        record.GameStateID = SimWorld.GameGuid;
        record.Level = SimWorld.MapName;

        if (ControlPlayer.GameResult == FSimPlayer.GameResults.Won)
        {
            record.Result = FGameRecord.Results.Win;
        }
        else
        {
            record.Result = FGameRecord.Results.Loss;
        }

        record.Rounds = RoundCount;
        record.TotalGameTime = SimWorld.GameTime;

        return record;
    }

    /// <summary>
    /// Sets AllIdle and counts down to the end screen. Each frame that is idle or past the
    /// 14-second cap decrements the settle counter, and the screen appears once the counter reaches
    /// zero and the server result has arrived. The counted frames need not be consecutive.
    /// </summary>
    private void UpdateIdleStatus(float deltaTime)
    {
        bool unitsIdle = AreAllUnitsIdle();
        bool cameraIdle = !CameraLerp.IsInterpolating && mKillCamPhase == KillCamPhases.None;
        bool subStepsIdle = VisSubStepManager.IsIdle();

        AllIdle = unitsIdle && cameraIdle && subStepsIdle;

        if (mEndGameScreenQueued)
        {
            mEndGameMaxTimeout -= deltaTime;

            // Wait for everything to settle (or time out) before showing the end screen
            if (AllIdle || mEndGameMaxTimeout <= 0.0f)
            {
                mEndGameSettleCounter--;
                if (mEndGameSettleCounter <= 0 && ReceivedGameEndResult)
                {
                    mEndGameScreenQueued = false;
                    DelayedGameEndScreen();
                    FApp.VisWorld.NotifyEvent(FSimID.Invalid, "GameOver.UnitsIdle");
                }
            }
        }
    }

    /// <summary>
    /// Shows the end screen. If a restart was requested it quits at once. Otherwise it sets up a
    /// victory or defeat display, naming the opponent in player-versus-player games, adds rewards,
    /// quest updates and stats, and pushes the rewards page.
    /// </summary>
    private void DelayedGameEndScreen()
    {
        FApp.PageVisWorld.TurnOffEndGameWait();
        if (FApp.ServerGameManager.RestartRequested)
        {
            FApp.HUD.CloseBubbles();
            FApp.PageVisWorld.CloseBubbles();
            FApp.PageVisWorld.UnparentHUD();

            FApp.QuitGame();
            return;
        }

        // Marks the end screen as shown, so a still-running PostSceneLoad abandons its intro.
        mShowingGameEndScreen = true;
        if (SimWorld.IsPlayerVsPlayerGame() && EnemyVisPlayer != null)
        {
            if (FApp.VisWorld.DidControlPlayerWin())
            {
                FApp.HUD.PageRewards.SetupDisplay(
                    FLoc.Format("VictoryOver", EnemyVisPlayer.FriendlyName),
                    "Victory",
                    2.0f,
                    true,
                    FPageRewards.States.None,
                    0.5f,
                    "BlackSquare.png",
                    Color.white,
                    false,
                    true,
                    true
                );
            }
            else
            {
                FApp.HUD.PageRewards.SetupDisplay(
                    FLoc.Format("DefeatBy", EnemyVisPlayer.FriendlyName),
                    "Defeat",
                    2.0f,
                    true,
                    FPageRewards.States.None,
                    0.5f,
                    "BlackSquare.png",
                    Color.white,
                    false,
                    true,
                    true);
            }
        }
        else
        {
            if (FApp.VisWorld.DidControlPlayerWin())
            {
                FApp.HUD.PageRewards.SetupDisplay(
                    FLoc.GetString("Victory"),
                    "Good",
                    2.0f,
                    true,
                    FPageRewards.States.None,
                    0.5f,
                    "BlackSquare.png",
                    Color.white,
                    false,
                    false,
                    true);
            }
            else
            {
                FApp.HUD.PageRewards.SetupDisplay(
                    FLoc.GetString("Defeat"),
                    "Bad",
                    2.0f,
                    true,
                    FPageRewards.States.None,
                    0.5f,
                    "BlackSquare.png",
                    Color.white,
                    false,
                    false,
                    true);
            }
        }

        bool needNoReward = false;

        // First-time-user levels show rewards without the selection step.
        bool showRewardSelection = true;
        if (!needNoReward && FApp.IsFTUELevel(SimWorld.MapName))
        {
            showRewardSelection = false;
        }

        FApp.HUD.PageRewards.AddRewards(EndGameRewards, showRewardSelection);
        FApp.HUD.PageRewards.AddQuestUpdates(CompletedQuests, UpdatedQuests);
        FApp.HUD.PageRewards.ShowStats = ShowPostgameStats;
        FApp.HUD.PageRewards.RandomizeOrder = false;

        if (!string.IsNullOrEmpty(FirstRewardDetails) && FApp.VisWorld.DidControlPlayerWin())
        {
            string campaign;
            string challenge;
            string level;
            string difficulty;
            FMeta.LevelDefManager.GetProtoLevelFromMapName(SimWorld.MapName, out campaign, out challenge, out level, out difficulty);
            FLevelInfo lInfo = null;

            if (FApp.PlayerMeta != null)
            {
                if (!string.IsNullOrEmpty(campaign))
                {
                    lInfo = FApp.PlayerMeta.GetCampaignLevelInfo(campaign, level, difficulty);
                }
                else if (!string.IsNullOrEmpty(challenge))
                {
                    lInfo = FApp.PlayerMeta.GetChallengeLevelInfo(challenge, level, difficulty);
                }
            }

            // The first-reward text is added when the level's win count is at most 1.
            if (lInfo != null && lInfo.Wins <= 1)
            {
                FApp.HUD.PageRewards.AddDetails(FLoc.GetString(FirstRewardDetails));
            }
        }

        FApp.HUD.CloseBubbles();
        FApp.PageVisWorld.ClearCachedBubbles();
        FApp.HUD.PushPage(FApp.HUD.PageRewards, true);
        FApp.HUD.PageRewards.Passthrough = true;

        if (FApp.PageVisWorld != null)
        {
            // When the rewards title lands, bubbles close, the HUD is unparented and the lobby is
            // left.
            FApp.HUD.PageRewards.TitleLandAction = delegate ()
            {
                if (FApp.PageVisWorld != null)
                {
                    FApp.PageVisWorld.CloseBubbles();
                    FApp.PageVisWorld.UnparentHUD();
                }
                FApp.ServerGameManager.LeaveLobby();
            };
        }
    }

    /// <summary>
    /// An empty unit set counts as idle.
    /// </summary>
    private bool AreAllUnitsIdle()
    {
        foreach (FVisUnit visUnit in mVisUnits.Values)
        {
            if (!visUnit.GetIsIdle())
            {
                return false;
            }
        }
        return true;
    }

    public bool DidControlPlayerWin()
    {
        return DidPlayerWin(ControlPlayerID);
    }

    /// <summary>
    /// Returns false for an unknown player or for any result other than Won.
    /// </summary>
    public bool DidPlayerWin(int playerID)
    {
        FSimPlayer player = GetPlayer(playerID);
        if (player == null)
        {
            return false;
        }

        if (player.GameResult == FSimPlayer.GameResults.Won)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies level client XML. It builds triggers from it (dropping them if loading fails) and
    /// reads display flags as attributes that default to their current values. It then reads child
    /// elements for camera starts, the ground explosion effect, intro dialog, music theme and
    /// ambient loop; unknown elements are ignored.
    /// </summary>
    public void ProcessClientInfo(XmlElement root)
    {
        mTriggers = new FVisTriggerManager();
        mTriggers.Initialize(this);
        if (mTriggers.LoadXml(root) == false)
        {
            mTriggers = null;
        }

        ShowPostgameStats = root.GetAttrib("ShowPostgameStats", ShowPostgameStats);
        ShowStatusText = root.GetAttrib("ShowStatusText", ShowStatusText);
        ShowCardPlayText = root.GetAttrib("ShowCardPlayText", ShowCardPlayText);
        ShowTable = root.GetAttrib("ShowTable", ShowTable);
        ForceUnitStats = root.GetAttrib("ForceUnitStats", ForceUnitStats);
        IgnoreWarnTurnEnd = root.GetAttrib("IgnoreWarnTurnEnd", IgnoreWarnTurnEnd);
        FirstRewardDetails = root.GetAttrib("FirstRewardDetails", FirstRewardDetails);
        ErrorOnOffMapDrag = root.GetAttrib("ErrorOnOffMapDrag", ErrorOnOffMapDrag);

        foreach (XmlElement node in root.Elements())
        {
            if (node.Name == "CameraStart")
            {
                // Custom position
                CameraParams.StartPosition = node.GetAttrib<Vector3>("Position", CameraParams.StartPosition);
            }
            else
            if (node.Name == "CameraStartWidescreen")
            {
                // Custom position
                CameraParams.StartPositionWidescreen = node.GetAttrib<Vector3>("Position", CameraParams.StartPositionWidescreen);
            }
            else
            if(node.Name == "TapGroundExplosion" )
            {
                mGroundExplosionFX = node.GetAttrib("Name", mGroundExplosionFX);
            }
            else
            if (node.Name == "IntroDialog")
            {
                LoadIntroDialogData(node);
            }
            else
            if (node.Name == "Theme")
            {
                MusicTheme = node.GetAttrib("Name", MusicTheme);
            }
            else
            if (node.Name == "AmbientLoop")
            {
                AmbientLoop = node.GetAttrib("Name", AmbientLoop);
            }
        }
    }

    /// <summary>
    /// Appends one bubble per Bubble child. PostSceneLoad clears mIntroBubbleData before this runs.
    /// </summary>
    public void LoadIntroDialogData(XmlElement root)
    {
        foreach (XmlElement node in root.Elements())
        {
            if (node.Name == "Bubble")
            {
                FDialogBubbleData data = new FDialogBubbleData();
                data.LoadXml(node);
                mIntroBubbleData.Add(data);
            }
        }
    }

    /// <summary>
    /// Starts a kill cam; the call is ignored if one is already active. It saves the camera pose,
    /// halves game speed, hides stats and lerps toward the midpoint between the two units. With a
    /// sub-step present, the sub-step waits on this command until HandleKillCamOut completes it.
    /// </summary>
    public void HandleKillCamIn(FVisCommandKillCamIn visCommand)
    {
        // Get our units.
        FVisUnit attackingUnit = FApp.VisWorld.GetVisUnit(visCommand.AttackingUnitID);
        FVisUnit dyingUnit = FApp.VisWorld.GetVisUnit(visCommand.DyingUnitID);

        if (mKillCamPhase != KillCamPhases.None)
        {
            return;
        }

        Transform camera = mCamera.transform;

        mCameraOriginalPosition = camera.position;
        mCameraOriginalRotation = camera.rotation;
        mKillCamPhase = KillCamPhases.MovingIn;

        Vector3 midPoint = 0.5f * (dyingUnit.Position + attackingUnit.Position);
        Vector3 newCameraPosition = mCameraOriginalPosition;
        // Places the camera 3.5 above the midpoint and behind it on z by 7 plus half the units'
        // distance, so units 2 apart give an offset of 8.
        newCameraPosition.y = midPoint.y + 3.5f;
        newCameraPosition.x = midPoint.x;
        newCameraPosition.z = midPoint.z - (7 + Vector3.Distance(attackingUnit.Position, dyingUnit.Position) * 0.5f);
        Vector3 diff = midPoint - newCameraPosition;
        newCameraPosition = midPoint - diff;

        // Saved so HandleKillCamOut can restore the speed from before the kill cam.
        mOriginalGameSpeed = GameSpeed;
        GameSpeed = GameSpeed * 0.5f;

        HideUnitStats = true;
        CameraLerp.StartLerp(newCameraPosition, midPoint, 0.5f, GoEaseType.QuadInOut);

        if (visCommand.SubStep != null)
        {
            mLastKillCamCommand = visCommand;
            mKillCamActionIndex = visCommand.SubStep.WaitForAction(visCommand, "KillCam-in");
        }
    }

    /// <summary>
    /// Ends the kill cam. With none active it reports done at once. Otherwise it lerps back to the
    /// saved pose, restores game speed and completes the sub-step wait with the saved action index;
    /// stats return when Update sees the lerp finish.
    /// </summary>
    public void HandleKillCamOut(FVisCommandKillCamOut visCommand)
    {
        if (mKillCamPhase == KillCamPhases.None)
        {
            FApp.VisWorld.NotifyEvent(FSimID.Invalid, "Event.KillCamOut.Done");
            HideUnitStats = false;
            return;
        }

        CameraLerp.StartLerp(mCameraOriginalPosition, mCameraOriginalRotation, 0.5f, GoEaseType.QuadInOut);
        mKillCamPhase = KillCamPhases.MovingOut;

        GameSpeed = mOriginalGameSpeed;

        if (visCommand.SubStep != null)
        {
            visCommand.SubStep.VisCommandCompleted(mLastKillCamCommand, true, mKillCamActionIndex);
        }
    }

    /// <summary>
    /// Lets idle bystanders react to an action. Each idle unit other than the actor and target
    /// reacts if it is within one tile on both axes of the actor, or of the target (or target
    /// position). Example: with the actor at (2, 2) and target at (5, 2), a unit at (4, 2) is two
    /// columns from the actor but one from the target, so it reacts. With checkDistance false,
    /// every idle unit reacts.
    /// </summary>
    public void ReactToActionEvent(FVisUnit actionVisUnit, FVisUnit targetVisUnit, FPoint2 targetPosition, FVisPlayer targetVisPlayer, ActionEvents actionEvent, bool checkDistance = true)
    {
        if (actionVisUnit == null)
        {
            return;
        }

        foreach (FVisUnit visUnit in mVisUnits.Values)
        {
            if (visUnit == actionVisUnit || visUnit == targetVisUnit)
            {
                continue;
            }

            if (visUnit.GetIsIdle() == false)
            {
                continue;
            }

            if (checkDistance)
            {
                FPoint2 relativeTilePos = visUnit.GetTilePosition() - actionVisUnit.GetTilePosition();
                FPoint2 targetTilePos = new FPoint2(0, 0);
                if (targetVisUnit != null)
                {
                    targetTilePos = visUnit.GetTilePosition() - targetVisUnit.GetTilePosition();
                }
                else
                {
                    targetTilePos = visUnit.GetTilePosition() - targetPosition;
                }

                if (relativeTilePos.x < -1 || relativeTilePos.x > 1 ||
                relativeTilePos.z < -1 || relativeTilePos.z > 1)
                {
                    if (targetTilePos.x < -1 || targetTilePos.x > 1 ||
                    targetTilePos.z < -1 || targetTilePos.z > 1)
                    {
                        continue;
                    }
                }
            }

            visUnit.ReactToActionEvent(actionVisUnit, targetVisUnit, targetPosition, targetVisPlayer, actionEvent);
        }
    }

    /// <summary>
    /// Creates a projectile visual with the next projectile ID, launches it from the source's bone
    /// toward the target, and registers it in mVisUnits so Update drives it.
    /// </summary>
    public void CreateProjectile(string goTree, float speed, float parabolicHeight, float projectilePreUpdate, FVisUnit source, string launchBone, FVisUnit target, string onLandedCustom = null)
    {
        FVisUnit visUnit = new FVisUnit(goTree, mNextProjectileID++);
        if (visUnit != null)
        {
            visUnit.DoProjectile(source, launchBone, target, speed, parabolicHeight, projectilePreUpdate, onLandedCustom);
            FApp.VisWorld.AddVisUnit(visUnit);
        }
    }

    // for secondary, weaker projectiles that have no real behavior and are fire and forget
    public FVisUnit CreateProjectile(string goTree)
    {
        // This overload only creates the visual with a new ID; it does not add it to mVisUnits.
        FVisUnit visUnit = new FVisUnit(goTree, mNextProjectileID++);
        return visUnit;
    }

    /// <summary>
    /// Rebuilds every unit visual from the simulation. Visuals are removed one at a time until none
    /// remain, so no enumeration is running while entries are removed. It then clears indicators
    /// and creates a visual for each simulation unit.
    /// </summary>
    public void RefreshFromSimWorld()
    {
        while (mVisUnits.Count > 0)
        {
            FVisUnit visUnit = FCoreUtil.First(mVisUnits).Value;
            visUnit.ReleaseStuff();

            mVisUnits.Remove(visUnit.ID);
        }

        RemovePotentialActions();

        foreach (FSimUnit unit in SimWorld.Units)
        {
            CreateVisUnit(unit);
        }
    }

    /// <summary>
    /// Does nothing for an ID the simulation does not have.
    /// </summary>
    public void CreateVisUnit(int simUnitID)
    {
        FSimUnit unit = SimWorld.Units.GetByID(simUnitID);
        if (unit == null)
            return;
        CreateVisUnit(unit);
    }

    /// <summary>
    /// Indexes DebugUnitStrings by unit ID; IDs past the end give a fixed message.
    /// </summary>
    public string GetUnitDebugString(int id)
    {
        if (id < DebugUnitStrings.Count)
        {
            return DebugUnitStrings[id];
        }
        return "out of bounds, no debug info";
    }

    private void AddDebugInfo(FVisUnit visUnit)
    {
    }

    /// <summary>
    /// Creates the visual at the unit's tile, gives it the default facing and registers it.
    /// </summary>
    public void CreateVisUnit(FSimUnit simUnit)
    {
        FVisUnit visUnit = new FVisUnit(this, simUnit.ID);
        visUnit.CreateGO(simUnit.Position);
        visUnit.FaceDefaultDirection(0.0f);
        AddVisUnit(visUnit);
    }

    /// <summary>
    /// During record playback, each step waits for every visual to be idle; live games step
    /// whenever Update runs.
    /// </summary>
    public bool CanAdvanceSim()
    {
        if (SimWorld.IsPlayingRecordGame)
        {
            // When we're playing back a record game, we only advance when all visuals are idle
            return AreAllUnitsIdle();
        }
        else
        {
            // When we're playing live, we don't advance till we get the next chunk from the server.
            return true;
        }
    }

    public bool CanGiveSimCommands()
    {
        if (SimWorld.IsPlayingRecordGame)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Registers the pending entry and shows a marker by command type: the move destination, the
    /// attack target (unit position, else tile), a wait state on the end-turn button, or a
    /// summon-pending effect on a card's tile target. Removing each marker is stored as a stop
    /// action, run when the command executes or fails.
    /// </summary>
    protected void OnSimCommandSent(FSimCommand simCommand)
    {
        FPendingCommandEntry commandEntry = new FPendingCommandEntry();
        commandEntry.LocalCommandID = simCommand.SenderLocalID;
        // Dictionary.Add throws on a duplicate key, so each pending command needs a distinct local
        // ID.
        mPendingCommandEntries.Add(simCommand.SenderLocalID, commandEntry);

        switch (simCommand.CommandType)
        {
            case FSimCommand.CommandTypes.Move:
                {
                    FSimCommandMove moveCommand = (FSimCommandMove)simCommand;
                    GameObject go = FUtil.ClonePrefab("Prefabs/UI/FXMovePending");
                    if (go != null)
                    {
                        go.transform.position = GetTileCenterPoint(moveCommand.DestPosition);
                        commandEntry.StopActions.Add( (c) => 
                        {
                            go.FadeLifespan(0.0f, 0.25f, 1.0f);
                        });
                    }
                    break;
                }
            case FSimCommand.CommandTypes.UnitSpell:
                {
                    FSimCommandUnitSpell unitSpell = (FSimCommandUnitSpell)simCommand;
                    GameObject go = FUtil.ClonePrefab("Prefabs/UI/FXAttackPending");
                    if (go != null)
                    {
                        FVisUnit visUnit = GetVisUnit(unitSpell.TargetUnitID);
                        if (visUnit != null)
                        {
                            go.transform.position = visUnit.Position;
                        }
                        else
                        {
                            go.transform.position = GetTileCenterPoint(unitSpell.TargetPosition);
                        }
                        commandEntry.StopActions.Add((c) =>
                        {
                            go.FadeLifespan(0.0f, 0.25f, 1.0f);
                        });
                    }
                    break;
                }
            case FSimCommand.CommandTypes.EndTurn:
                {
                    PageVisWorld.EnableTurnButtonWait(true);

                    commandEntry.StopActions.Add((c) =>
                    {
                        PageVisWorld.EnableTurnButtonWait(false);
                    });
                    break;
                }

            case FSimCommand.CommandTypes.PlayCard:
                {
                    FSimCommandPlayCard playCard = simCommand as FSimCommandPlayCard;
                    if (playCard == null || SimWorld == null)
                    {
                        return;
                    }

                    FSimCard simCard = SimWorld.GetCardByID(playCard.CardID);
                    if (simCard != null && simCard.IsTag("SummonCard"))
                    {
                        FSimID targetId = FSimID.Invalid;
                        if (playCard.TargetData.Targets.Count > 0)
                            targetId = playCard.TargetData.Targets[0];

                        if (targetId != FSimID.Invalid && targetId.IDType == FSimID.IDTypes.Tile)
                        {
                            GameObject go = FUtil.ClonePrefab("Prefabs/UI/FXFTUESummonPending");
                            if (go != null)
                            {
                                FPoint2 tilePoint = SimWorld.ConvertIDToFPoint2(targetId.ID);

                                go.transform.position = GetTileCenterPoint(tilePoint);

                                // Replaces any summon effect already on the tile before storing
                                // the new one.
                                TryRemoveSummonPendingEffectOnTile(tilePoint);
                                mSummonPendingEffectGOs[tilePoint] = go;
                                commandEntry.StopActions.Add((c) =>
                                {
                                    TryRemoveSummonPendingEffectOnTile(tilePoint);
                                });
                            }
                        }
                    }
                } break;
        }
    }

    protected void SimCommandExecuted(FSimCommand simCommand)
    {
        SimCommandExecutedOrFailed(simCommand, true);
    }

    /// <summary>
    /// A failed command resyncs the hand display before its pending visuals are removed.
    /// </summary>
    protected void SimCommandFailed(FGameServerMessageSimCommandFailed message)
    {
        PageVisWorld.SyncSelfHand(false);

        FSimCommand simCommand = message.SimCommand;
        SimCommandExecutedOrFailed(simCommand, false);
    }

    /// <summary>
    /// Runs an entry's stop actions once and then forgets the entry. Commands without an entry are
    /// ignored.
    /// </summary>
    protected void SimCommandExecutedOrFailed(FSimCommand simCommand, bool executed)
    {
        FPendingCommandEntry commandEntry = mPendingCommandEntries.Get(simCommand.SenderLocalID);
        if (commandEntry == null)
        {
            return;
        }

        if (!commandEntry.StopActionsRun)
        {
            commandEntry.StopActionsRun = true;
            foreach (var ac in commandEntry.StopActions)
            {
                ac(simCommand);
            }
        }

        mPendingCommandEntries.Remove(simCommand.SenderLocalID);
    }

    /// <summary>
    /// Runs each remaining stop action with a null command and clears the table. An exception in
    /// one entry skips that entry's remaining actions without stopping the others.
    /// </summary>
    protected void RunAllPendingStopActions()
    {
        foreach (FPendingCommandEntry commandEntry in mPendingCommandEntries.Values)
        {
            if (commandEntry == null || commandEntry.StopActionsRun)
            {
                continue;
            }
            else
            {
                commandEntry.StopActionsRun = true;

                try
                {
                    foreach (var ac in commandEntry.StopActions)
                    {
                        ac(null);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        mPendingCommandEntries.Clear();
    }

    /// <summary>
    /// Rebuilds a registered unit's GameObject in place at its current tile; unregistered units
    /// return false.
    /// </summary>
    public bool ReinitializeUnit(FVisUnit visUnit)
    {
        if (visUnit == null || mVisUnits.ContainsValue(visUnit) == false)
        {
            return false;
        }

        FPoint2 tilePosition = visUnit.GetTilePosition();

        ReleaseUnit(visUnit);

        InitUnit(visUnit, tilePosition);

        return true;
    }

    protected void ReleaseUnit(FVisUnit visUnit)
    {
        visUnit.FinishActions();
        visUnit.ReleaseStuff();
    }

    /// <summary>
    /// Recreates the GameObject at the tile, restores the default facing and reapplies effects.
    /// </summary>
    protected void InitUnit(FVisUnit visUnit, FPoint2 tilePosition)
    {
        visUnit.CreateGO(tilePosition);
        visUnit.FaceDefaultDirection(0.0f);
        visUnit.RestoreFX();
    }

    /// <summary>
    /// Takes a unit out of play without discarding it. Its visuals are released and it leaves its
    /// player and mVisUnits, parked in limbo until RemoveUnitFromLimbo brings it back.
    /// </summary>
    public bool PutUnitInLimbo(FVisUnit visUnit)
    {
        if (visUnit == null || mVisUnits.ContainsValue(visUnit) == false)
        {
            return false;
        }

        ReleaseUnit(visUnit);

        // NOTE: Need to investigate each place where we check for visunit in each players list, that we  are correctly adding it to limbo

        visUnit.VisPlayer.RemoveVisUnit(visUnit);
        mVisUnits.Remove(visUnit.ID);
        mLimboVisUnits.Add(visUnit);

        return true;
    }

    /// <summary>
    /// Restores a limbo unit by ID at a tile, re-registering it with mVisUnits and its player
    /// before rebuilding its visuals. Returns false when no limbo unit has that ID.
    /// </summary>
    public bool RemoveUnitFromLimbo(int visUnitID, FPoint2 tilePosition)
    {
        FVisUnit visUnit = null;

        for (int i = 0; i < mLimboVisUnits.Count; ++i)
        {
            if (mLimboVisUnits[i].ID == visUnitID)
            {
                visUnit = mLimboVisUnits[i];
                break;
            }
        }
        if (visUnit == null)
        {
            return false;
        }

        mVisUnits[visUnit.ID] = visUnit;
        visUnit.VisPlayer.AddVisUnit(visUnit);

        InitUnit(visUnit, tilePosition);

        mLimboVisUnits.Remove(visUnit);

        return true;
    }

    /// <summary>
    /// Destroys and forgets the summon-pending effect on a tile. Returns false when none is stored
    /// or its object is already destroyed.
    /// </summary>
    public bool TryRemoveSummonPendingEffectOnTile(FPoint2 tile)
    {
        GameObject go = null;

        mSummonPendingEffectGOs.TryGetValue(tile, out go);
        if (go == null)
        {
            return false;
        }
        else
        {
            mSummonPendingEffectGOs.Remove(tile);
            GameObject.Destroy(go);

            return true;
        }
    }

    /// <summary>
    /// Only the control player's log entries are recorded.
    /// </summary>
    public void HandlePublicLogEntry(int playerID, FPublicLogEntry entry)
    {
        if (playerID != ControlPlayerID)
        {
            return;
        }

        FPublicLogManager.Log(entry);
    }

    /// <summary>
    /// Finds a removed unit's last tile by its position in the parallel lists. Returns Invalid if
    /// the unit was never removed or the two lists differ in length.
    /// </summary>
    public TangoSim.FSimID GetDeadUnitsLastTile(int id)
    {
        if (mRemovedUnitsAllTimeLastTile.Count != mRemovedUnitsAllTime.Count)
            return FSimID.Invalid;

        for (int i = 0; i < mRemovedUnitsAllTime.Count; i++)
        {
            if (id == mRemovedUnitsAllTime[i])
                return mRemovedUnitsAllTimeLastTile[i];
        }

        return FSimID.Invalid;
    }

    /// <summary>
    /// Forwards simulation callbacks to the vis world through a weak reference, so the simulation's
    /// handler lists do not keep the vis world alive. Each forward is dropped once the target is
    /// gone.
    /// </summary>
    public class WeakRefFacade
    {
        public System.WeakReference mWeakRef;

        public WeakRefFacade(FVisWorld visworld)
        {
            mWeakRef = new WeakReference(visworld, false);
        }

        /// <summary>
        /// Null once the target is collected; an exception while reading the reference also gives
        /// null.
        /// </summary>
        private FVisWorld GetRef()
        {
            try
            {
                if (mWeakRef.IsAlive)
                {
                    return mWeakRef.Target as FVisWorld;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public void SimWorldStateChanged(FSimWorld.States oldState, FSimWorld.States newState)
        {
            FVisWorld visWorld = GetRef();
            if (visWorld == null)
                return;

            visWorld.SimWorldStateChanged(oldState, newState);
        }

        public void SendSimCommand(FSimCommand simCommand)
        {
            FVisWorld visWorld = GetRef();
            if (visWorld == null)
                return;

            visWorld.SendSimCommand(simCommand);
        }

        public void HandleOutOfSync(int stepNumber, FSimSyncStep recordedSyncStep)
        {
            FVisWorld visWorld = GetRef();
            if (visWorld == null)
                return;

            visWorld.HandleOutOfSync(stepNumber, recordedSyncStep);
        }

        public void SimCommandExecuted(FSimCommand simCommand)
        {
            FVisWorld visWorld = GetRef();
            if (visWorld == null)
                return;

            visWorld.SimCommandExecuted(simCommand);
        }

        public void HandlePublicLog(int playerID, FPublicLogEntry entry)
        {
            FVisWorld visWorld = GetRef();
            if (visWorld == null)
                return;

            visWorld.HandlePublicLogEntry(playerID, entry);
        }
    }

    /// <summary>
    /// Created in Init and held here, so the facade lives as long as this component.
    /// </summary>
    private WeakRefFacade mWeakRefFacade;
}
