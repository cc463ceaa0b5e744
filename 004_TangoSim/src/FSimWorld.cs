using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using BXPCoreUtil;
using System.Collections;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
    /// <summary>
    /// The class save version is cSpawnVisualExpansionDelayTimeVersion. LoadInternal and Load
    /// compare reader.GetVersion against literal numbers and the named constants below, so a new
    /// saved field needs a higher version here, a write appended in SaveInternal, and a read in
    /// LoadInternal guarded by that version.
    /// </summary>
    [SaveVersion(cSpawnVisualExpansionDelayTimeVersion)]
    public class FSimWorld : ISaveRef
    {
        /// <summary>
        /// Root tag for savegame streams. Save and Load, and the save embedded at the start of a
        /// record game, both pass it to the savegame writer and reader, so the two sides must use
        /// the same value.
        /// </summary>
        public const string cSavegameRootTag = "Tango";
        /// <summary>
        /// Tag written first in a record game file by StartRecordGame and expected first by
        /// LoadRecordGame.
        /// </summary>
        public const string cRecordGameRootTag = "TangoRecord";
        /// <summary>
        /// Record header version. LoadRecordGame reads a build number only when the version is
        /// above 0 and a compression mode only when it is above 3. Advance reads each command
        /// before its sync step when the version is above 2, and after it otherwise.
        /// </summary>
        public const int cRecordGameVersion = 4;
        /// <summary>
        /// Saves from this version on carry the ClientInfo chunk that Load reads before the world
        /// itself.
        /// </summary>
        public const int cClientInfoVersion = 11;
        /// <summary>
        /// From this version LoadInternal reads DiscardAllowed and MulliganAllowed. Older saves
        /// keep whatever values the object already held.
        /// </summary>
        public const int cDiscardAllowedVersion = 13;
        /// <summary>
        /// From this version LoadInternal reads ActionTimeElapsed.
        /// </summary>
        public const int cActionTimeElapsedVersion = 14;
        /// <summary>
        /// From this version LoadInternal reads IgnoreTimerOverride.
        /// </summary>
        public const int cIgnoreTimerOverrideVersion = 17;
        /// <summary>
        /// From this version LoadInternal reads the two spawn expansion visual timings. It is also
        /// the current class save version through the attribute above.
        /// </summary>
        public const int cSpawnVisualExpansionDelayTimeVersion = 25;

        /// <summary>
        /// Public static and not readonly, so any code can retune these timing values at runtime.
        /// Because they are static, a change affects every world in the process.
        /// </summary>
        public static Fix64 cExtraTurnTimeOnAction = Fix64.Three;
        public static Fix64 cBucketTimeSequence = (Fix64)4.0f;
        public static Fix64 cBucketTimeMovement= (Fix64)2.0f;
        public static Fix64 cBucketTimeAttackAnim = (Fix64)2.0f;
        /// <summary>
        /// Upper bound applied by the VisTimeBucket setter. For example, setting the bucket to 20
        /// stores 15.
        /// </summary>
        public static Fix64 cBucketTimeMax = (Fix64)15.0f;
        /// <summary>
        /// Cap on the part of the previous bucket that OnStartTurn records as
        /// VisTimeBucketBonusThisTurn for a player who was inactive last turn.
        /// </summary>
        public static Fix64 cInactiveTurnMaxBucket = (Fix64)15.0f;

        /// <summary>
        /// Turn length that Init installs before the map's Rules element can replace it through the
        /// TurnTimer attribute.
        /// </summary>
        public static readonly Fix64 cDefaultTurnTimer = (Fix64)75;
        /// <summary>
        /// Reduced turn length given by OnStartTurn to a player flagged InactiveLastTurn.
        /// AddSimCommand later returns RegularTurnTimer minus this value, less any bonus, once that
        /// player acts.
        /// </summary>
        public static readonly Fix64 cInactivePlayerTurnTimer = (Fix64)15;
        public static readonly Fix64 cDefaultPregameTimer = (Fix64)10;

        /// <summary>
        /// Lifecycle of the world. It is None after construction, Loading during Init, Loaded after
        /// PostLoadXml, PreGame after EnterPregame, Active once OnStartTurn starts the game,
        /// GameOver after GameOver, and OOS after SetOutOfSync. StateIsDone treats only GameOver
        /// and OOS as finished.
        /// </summary>
        [SaveEnum]
        public enum States
        {
            None,
            Loading,
            Loaded,
            PreGame,  // before any role assignments.
            Active,
            GameOver, // ends due to player victory/defeat
            OOS // out of sync can be detected after some state transitions
        }

        /// <summary>
        /// Reason the game ended. The CauseOfGameEnd setter keeps only the first value other than
        /// Unknown.
        /// </summary>
        public enum GameEndCause
        {
            Unknown,
            Victory,
            CheatVictory,
            Concession,
            IntentionalDisconnection,
            UnintentionalDisconnection,
            OutOfSync,
            ServerCrash
        }

        /// <summary>
        /// Record game playback status. None means no playback was ever loaded, Playing is set by
        /// LoadRecordGame, and Stopped by StopRecordGamePlayback. IsPlayingRecordGame stays true in
        /// the Stopped state.
        /// </summary>
        public enum PlaybackStates
        {
            None,
            Playing,
            Stopped

        }

        /// <summary>
        /// Backing field for State. Assign through State instead, so that StateChangeHandler fires
        /// and the game-end work runs when the world leaves Active.
        /// </summary>
        protected States mState;
        protected GameEndCause mCauseOfGameEnd = GameEndCause.Unknown;

        /// <summary>
        /// Set from the Name attribute of a Scene element in the map XML. Init resets it to an
        /// empty string first.
        /// </summary>
        public string SceneName;

        // for adding an AI2's processed command to the front of the command queue
        protected int mAI2CommandIndex;
        //-------------------------------------------------
        // The next two are used for Exporting and Importing class specific client data
        // from save games back into the class.
        public Action<FSavegameWriter> SaveClientInfoCallback;
        /// <summary>
        /// If a save holds client info but this callback is null, Load skips the rest of the
        /// ClientInfo chunk instead of reading it.
        /// </summary>
        public Action<FSavegameReader> LoadClientInfoCallback;

        /// <summary>
        /// The index of each player equals its ID, because CreatePlayer gives a new player the
        /// current count as its ID. GetPlayer(int) and the AI2 lookups depend on that.
        /// </summary>
        protected List<FSimPlayer> mPlayers = new List<FSimPlayer>();
        /// <summary>
        /// Kept parallel to mPlayers: CreatePlayer adds one AI2 per player whatever its type, and
        /// the pre-version-6 load path rebuilds one per player.
        /// </summary>
        protected List<FSimPlayerAI2> mPlayerAI2s = new List<FSimPlayerAI2>();
        /// <summary>
        /// Every live unit, searchable or not. The spell checks such as CheckKODSpells iterate this
        /// collection.
        /// </summary>
        protected FSimUnitCollection mUnits;
        /// <summary>
        /// Next unit ID. CreateUnit advances it only after a unit initialises, and removal never
        /// lowers it, so IDs are never reused within a game.
        /// </summary>
        protected int mNextUnitID;
        /// <summary>
        /// Units carrying the "Searchable" tag. Every tile, alliance, tag and chain query scans
        /// only this list, so a unit without the tag cannot be found by GetUnitOnTile or
        /// GetLogicalSimIDs.
        /// </summary>
        protected List<FSimUnit> mSearchableUnits = new List<FSimUnit>();
        /// <summary>
        /// Units destroyed with queue set. RemoveDestroyedUnits drains this list during OnEndStep,
        /// so queued units stay in the collections until the step ends.
        /// </summary>
        protected List<FSimUnit> mUnitsToRemove = new List<FSimUnit>();
        /// <summary>
        /// Units taken out of mUnits and mSearchableUnits by PutUnitInLimbo. RemoveUnitFromLimbo
        /// finds them here by ID and puts them back.
        /// </summary>
        protected List<FSimUnit> mLimboUnits = new List<FSimUnit>();
        protected FSimCardCollection mCards;
        protected int mNextCardID;
        protected FSimGearCollection mGears;
        protected int mNextGearID;
        protected FSimMap mMap;
        protected FSimPather mPather;
        protected FSimTriggerManager mTriggers;
        /// <summary>
        /// Cleared by Init and at the start of each turn.
        /// </summary>
        protected List<FSimCommand> mAI2Commands = new List<FSimCommand>();

        /// <summary>
        /// Set from outside. On clients, ReadyForNextCommand refuses to advance while this is
        /// false.
        /// </summary>
        public bool RunningSubstepsFinished;

        public event Action<int> TurnEndHandler;
        public event Action<int> TurnStartHandler;
        public event Action<States, States> StateChangeHandler;
        public event Action<int, FSimSyncStep> OutOfSyncHandler;
        /// <summary>
        /// Raised by OnSimCommandExecuted right after each command in Advance executes, before
        /// end-of-step work and hashing.
        /// </summary>
        public event Action<FSimCommand> SimCommandExecutedHandler;

        /// <summary>
        /// Plain delegate field, so assigning it replaces the current handler. PublicLog does
        /// nothing while it is null.
        /// </summary>
        public Action<int, FPublicLogEntry> PublicLogHandler;
        /// <summary>
        /// Raised only from AddSimCommand, when time withheld from an inactive turn player is
        /// returned, so listeners can push the new remaining time to clients.
        /// </summary>
        public event Action<int, Fix64> TurnTimerUpdateServerEvent;

        /// <summary>
        /// Sink used by SendSimCommand. Commands sent while it is null are dropped without error.
        /// </summary>
        public Action<FSimCommand> SendSimCommandHandler;

        //-------------------------------------------------
        // SAVED VARIABLES
        protected List<FVisCommand> mPendingVisCommands = new List<FVisCommand>();
        /// <summary>
        /// Commands waiting to run, each with the hash it should produce, or null. Advance dequeues
        /// exactly one per call. OnStartTurn and record playback also enqueue here, and the queue
        /// is saved with the world.
        /// </summary>
        protected Queue<FSimCommandEntry> mPendingSimCommands = new Queue<FSimCommandEntry>();
        /// <summary>
        /// Substeps ready for the vis side. AddVisSubStepData adds nothing on a server,
        /// GetPendingSubStepData drains the list, and a non-empty list makes ReadyForNextCommand
        /// return false on clients.
        /// </summary>
        public List<FSubStep> mPendingFSubSteps = new List<FSubStep>();
        /// <summary>
        /// Count of executed commands. Advance increments it after each step, and StartRecordGame
        /// requires it to be at least 1.
        /// </summary>
        protected int mStepNumber;

        /// <summary>
        /// Header version of the record game being played back, or -1 when none is loaded. Advance
        /// uses it to decide whether a command is stored before or after its sync step.
        /// </summary>
        protected int mRecordGamePlaybackVersion = -1;  // could change during playback
        public int mRecordGamePlaybackBuildNumber = -1;
        /// <summary>
        /// Non-null only while recording. Advance appends each command before it executes and each
        /// sync step after it.
        /// </summary>
        protected FBinWriter mRecordGameWriter;
        protected FSavegameCompressionMode mRecordGameCompressionMode;
        /// <summary>
        /// Non-null only while playback data remains. Advance pulls a command from it whenever the
        /// queue is empty, and StopRecordGamePlayback disposes it and sets it to null.
        /// </summary>
        protected FBinReader mRecordGameReader;
        protected FSavegameCompressionMode mRecordGamePlaybackCompressionMode;

        public PlaybackStates mPlaybackState = PlaybackStates.None;


        // -------------------------------------------------
        // NON SAVED VARIABLES
        protected bool mWasLoadedFromFile = false;

        /// <summary>
        /// Backing field for VisTimeBucket. It always holds a value between zero and
        /// cBucketTimeMax, because the setter clamps it.
        /// </summary>
        private Fix64 mVisTimeBucket = Fix64.Zero;

        /// <summary>
        /// Stack of substep scopes. Each Push, PushLowerAndDelay or PushBarrier in this class is
        /// paired with its Pop variant inside a finally block, and TransferQueuedSubsteps moves
        /// queued steps out only once the stack is empty.
        /// </summary>
        public FSubStepManager SubStepManager = new FSubStepManager();

        /* FSAVEREF-IGNORE-START */
        protected int mLocalCommandID = 0;
        /* FSAVEREF-IGNORE-END */
        public int LastKillCamStep = -1;

        /// <summary>
        /// Accumulates elapsed time in RealtimeUpdate outside pregame, and is saved and loaded with
        /// the world.
        /// </summary>
        public Fix64 GameTime;

        /// <summary>
        /// Before each TakeDamage call in DoAreaDamage this is pointed at that call's local list,
        /// so KO and death spells held back by the DelayKoSpell and DelayDeathSpell flags are
        /// collected there and invoked later.
        /// </summary>
        public List<FDelayedSpellInvoke> CurrentDelayedSpellList;
        /// <summary>
        /// Units whose KO passives are deferred while KOPassiveStackPosition is above zero. It is
        /// created on the first outermost push and cleared on each outermost push.
        /// </summary>
        public List<FSimUnit> CurrentDelayedKOPassiveUnitlList;
        /// <summary>
        /// Nesting depth of KO passive deferral. KOPassiveStackPush raises it, and
        /// KOPassiveStackPop or the inline decrement in DoAreaDamage lowers it. Deferred units are
        /// processed only when it returns to zero.
        /// </summary>
        public int KOPassiveStackPosition = 0;

        /// <summary>
        /// Units already moved during the current SlideUnitsRow call, with their destination tiles,
        /// so later units in the row stop behind them.
        /// </summary>
        protected List<FSimLaneMove> mLaneMoves = new List<FSimLaneMove>();

        //-----------------------------------------------------------------
        // C'tor
        public FSimWorld()
            : this(SimModes.Local)
        {
        }

        /// <summary>
        /// Sync is created before Random exists, because Init and LoadInternal build Random on top
        /// of it. Setting State to None here matches the default of mState, so the setter returns
        /// early and no handler fires.
        /// </summary>
        public FSimWorld(SimModes mode)
        {
            SimMode = mode;
            Sync = new FSimSync(this);

            State = States.None;
        }

        public States State
        {
            get { return mState; }
            // Setting the current value again does nothing. Otherwise StateChangeHandler receives
            // the old and new state first, and then, if the world just left Active for any state
            // including OOS, a GameEnd vis command is queued and every player's OnEndTurn runs for
            // the current turn player.
            protected set
            {
                if (mState == value)
                {
                    return;
                }

                // Captured before mState changes, so leaving Active can be detected after the
                // assignment.
                bool wasActive = IsActive;
                States prevState = mState;
                mState = value;

                if (StateChangeHandler != null)
                {
                    StateChangeHandler(prevState, mState);
                }

                if (wasActive && !IsActive)
                {
                    AddVisCommand(new FVisCommandGameEnd(TurnTimeRemaining));
                    foreach (FSimPlayer player in Players)
                    {
                        player.OnEndTurn(TurnPlayerID);
                    }
                }
            }
        }

        public GameEndCause CauseOfGameEnd
        {
            get { return mCauseOfGameEnd; }
            // The first cause other than Unknown sticks, and later assignments are ignored without
            // logging. For example, Concede sets Concession before the crystal damage ends the
            // game, so the Victory set later by GameOver does not replace it.
            set
            {
                if (value != GameEndCause.Unknown && mCauseOfGameEnd == GameEndCause.Unknown)
                {
                    FCoreUtil.Log("FSimWorld.CauseOfGameEnd {0} -> {1}", mCauseOfGameEnd, value);
                    // Logs the full call stack whenever the cause is first set, so the path that
                    // ended the game can be traced.
                    FCoreUtil.Log(Environment.StackTrace);
                    mCauseOfGameEnd = value;
                }
            }
        }

        public static bool StateIsDone(States state)
        {
            return state == States.GameOver || state == States.OOS;
        }

        public bool IsPregame
        {
            get { return State == States.PreGame; }
        }

        public bool IsActive
        {
            get { return State == States.Active; }
        }

        public bool IsDone
        {
            get { return StateIsDone(State); }
        }

        public string MapName { get; protected set; }

        public string Difficulty { get; protected set; }
        public int AIFactionDBID { get; protected set; }

        public List<FSimPlayer> Players
        {
            get { return mPlayers; }
        }

        public int NumberPlayers
        {
            get { return mPlayers.Count; }
        }

        public int StartingPlayerID { get; protected set; }
        public int TurnPlayerID { get; protected set; }

        public FSimPlayer TurnPlayer
        {
            get { return GetPlayer(TurnPlayerID); }
        }

        public int TurnCount { get; protected set; }
        public int RoundCount { get; protected set; }
        public List<FSimPlayerAI2> PlayerAI2s { get { return mPlayerAI2s; } }

        /// <summary>
        /// False on a server and true elsewhere. Advance checks it to decide whether a live command
        /// must wait until the previous step's substeps have finished on the vis side.
        /// </summary>
        public bool SafeForVisLimitedAdvance
        {
            get
            {
                if (IsServer)
                {
                    return false;
                }

                return true;
            }
        }


        //---------------------------------------------
        // Main things, you know, the whole reason for this entire program
        public int NextUnitID
        {
            get { return mNextUnitID; }
        }

        public FSimUnitCollection Units
        {
            get { return mUnits; }
        }

        public List<FSimUnit> SearchableUnits
        {
            get { return mSearchableUnits; }
        }


        public FSimCardCollection Cards
        {
            get { return mCards; }
        }

        public FSimGearCollection Gears
        {
            get { return mGears; }
        }

        public int HandLimit { get; protected set; }
        public int StartingHandSize { get; protected set; }
        public bool StartingDraw { get; protected set; }
        public int DrawNumber { get; protected set; }
        public bool DrawBurn { get; protected set; }
        public bool DiscardAllowed { get; protected set; }
        public bool MulliganAllowed { get; protected set; }
        public bool IgnoreTimerOverride { get; protected set; }
        public bool Player2Starts { get; protected set; }
        public int StartingMana { get; protected set; }
        public int StartingPlayerManaPenalty { get; protected set; }
        public int OvertimeRound { get; protected set; }
        public float SpawnExpansionVisualDelay { get; protected set; }
        public float SpawnExpansionVisualLastTime { get; protected set; }

        /// <summary>
        /// OvertimeRound defaults to -1 in Init and in pre-version-22 loads, which means the map
        /// has no overtime.
        /// </summary>
        public bool HasOvertime { get { return OvertimeRound >= 0; } }
        public bool InOvertime
        {
            get
            {
                if (OvertimeRound < 0)
                {
                    return false;
                }

                // Overtime starts once RoundCount reaches the configured round. With OvertimeRound
                // 10, this returns false at round 9 and true from round 10 on.
                return RoundCount >= OvertimeRound;
            }
        }
        public bool OvertimeIncrementMana { get; protected set; }
        public bool OvertimeMaximumMana { get; protected set; }

        public int ManaPerTurn { get; protected set; }
        public int MaximumMana { get; protected set; }
        public int PopCap { get; protected set; }
        public int WaveCount { get; protected set; }
        public int WaveIndex { get; protected set; }
        public int RoundLimit { get; protected set; }
        public bool VictoryPoints { get; protected set; }
        public string VictoryPointsUnitTag { get; protected set; }
        public bool VictoryPointsForBounty { get; protected set; }
        public bool VictoryPointsForDamage { get; protected set; }
        public bool VictoryPointsForMana { get; protected set; }
        public bool SkipIntroVS { get; protected set; }
        public bool SyncStatusPanelSide { get; protected set; }
        public bool HintsAllowed { get; protected set; }
        public bool EnsureHeroInHand { get; protected set; }
        public bool Blitz { get; protected set; }
        public int BlitzPoints { get; protected set; }

        public FSimMap Map
        {
            get { return mMap; }
        }

        public FPoint2 Size
        {
            get
            {
                if (mMap == null)
                {
                    // A zero size stands in for a world with no map, so callers get no tile range
                    // to iterate.
                    return FPoint2.zero;
                }
                return mMap.Size;
            }
        }

        public FSimPather Pather
        {
            get { return mPather; }
        }

        public FSimTriggerManager Triggers
        {
            get { return mTriggers; }
        }

        public bool HasPendingSimCommands
        {
            get { return mPendingSimCommands.Count > 0; }
        }

        //---------------------------------------------------------------
        // Syncing
        public FSimSync Sync
        {
            get; protected set;
        }
        public int StepNumber
        {
            get { return mStepNumber; }
        }

        /// <summary>
        /// Seeded from InitialRandomSeed. Advance and SyncState each draw from it and log the draw
        /// into the sync step, so any extra draw on one machine changes that machine's hash.
        /// </summary>
        public FSimSyncedRandom Random { get; protected set; }
        public int InitialRandomSeed
        {
            get; protected set;
        }
        //-------------------------------------------------
        // Regular stuff
        public SimModes SimMode
        {
            get;
            protected set;
        }

        public bool IsLocal
        {
            get { return SimMode == SimModes.Local; }
        }

        public bool IsServer
        {
            get { return SimMode == SimModes.Server; }
        }

        public Guid GameGuid { get; protected set; }

        public Fix64 OriginalTurnTimer { get; protected set; }

        public Fix64 RegularTurnTimer { get; set; }
        public bool TurnTimerEnabled
        {
            // The timer only runs when the regular turn length is positive and no record game was
            // ever loaded for playback. RealtimeUpdate and the inactive-player time adjustments
            // both depend on this check.
            get { return (RegularTurnTimer > 0 && !IsPlayingRecordGame); }
        }

        public Fix64 CurrentTurnTimer { get; set; }
        public bool TurnPlayerHasIssuedCommand { get; protected set; }

        public bool CheatsEnabled
        {
            get; protected set;
        }

        //---------------------
        // Used for Exporting and Importing class specific client data
        // into the protobuf messages for game save and launch from the client to the games server.
        // This data should only be used by the save and server launch methods and should otherwise
        // be ignored.
        public XmlElement ClientInfoRoot
        {
            get; set;
        }

        public bool IsRecordingGame
        {
            get { return (mRecordGameWriter != null); }
        }

        public string RecordingGameToPath
        {
            // Returns null when not recording, or when the record writer's stream is not a
            // FileStream, for example a memory stream.
            get
            {
                if (mRecordGameWriter == null)
                {
                    return null;
                }

                FileStream fs = mRecordGameWriter.Stream as FileStream;
                if (fs == null)
                {
                    return null;
                }

                return fs.Name;
            }
        }

        public bool IsPlayingRecordGame
        {
            // True in both the Playing and the Stopped states, so the turn timer stays disabled
            // after a playback has run out.
            get { return mPlaybackState != PlaybackStates.None; }
        }

        public int RecordGamePlaybackVersion { get { return mRecordGamePlaybackVersion; } }

        public PlaybackStates PlaybackState { get { return mPlaybackState; } }
        public string RecordGameFriendlyName { get; protected set; } // name or path of what we are playing back.

        public bool WasLoadedFromFile
        {
            get { return mWasLoadedFromFile; }
            set { mWasLoadedFromFile = value; }
        }

        public string FirstWinLootTableName
        {
            get; protected set;
        }

        public string WinLootTableName
        {
            get; protected set;
        }

        public string LossLootTableName
        {
            get; protected set;
        }
        public Fix64 TurnTimeRemaining
        {
            get; protected set;
        }

        public Fix64 TurnTimeElapsed
        {
            // Time used this turn, clamped to between zero and the turn length. With
            // CurrentTurnTimer 75, a remaining time of 80 after a bonus gives 0, and a remaining
            // time of -3 gives 75.
            get { return Fix64.Clamp(CurrentTurnTimer - TurnTimeRemaining, Fix64.Zero, CurrentTurnTimer); }
        }

        public Fix64 ActionTimeElapsed
        {
            get; protected set;
        }

        public Fix64 VisTimeBucket
        {
            get { return mVisTimeBucket; }
            // Clamps every assignment to between zero and cBucketTimeMax. With the default
            // maximum, setting 20 stores 15, and the subtraction in RealtimeUpdate stops at 0
            // instead of going negative.
            set
            {
                mVisTimeBucket = value;
                if (mVisTimeBucket < Fix64.Zero)
                {
                    mVisTimeBucket = Fix64.Zero;
                }
                if (mVisTimeBucket > cBucketTimeMax)
                {
                    mVisTimeBucket = cBucketTimeMax;
                }
            }
        }

        /// <summary>
        /// The part of last turn's bucket that OnStartTurn granted an inactive player on top of
        /// cInactivePlayerTurnTimer. AddSimCommand subtracts it from the time it returns, so the
        /// bonus is not counted twice.
        /// </summary>
        public Fix64 VisTimeBucketBonusThisTurn { get; protected set; }

        public int LocalCommandID
        {
            // Last value handed out by GetNextLocalCommandID. It is not part of the saved state.
            get { return mLocalCommandID; }
        }

        //-------------------------------------------------
        // Initialization-type Functions
        // InitRoot (is Optional) --> either Init or StartSave
        // Init --> either SetCommandRecordMode or Tick
        // SetCommandRecordMode --> ending either Tick or EndSave
        // StartSave --> ending either Tick or EndSave

        public bool Init(FGameServerMessageConnectResponse response)
        {
            // Performs the full map initialisation first. The server's turn timer then overrides
            // the value from the map Rules, so it must be assigned after Init returns. Listed AI
            // players are switched to the AI type, and IDs that are out of range are skipped
            // because GetPlayer returns null for them.
            bool success = Init(response.MapName, response.Difficulty, response.RandomSeed, response.GameGuid, response.CheatsEnabled);
            if (!success)
            {
                return false;
            }

            CurrentTurnTimer = response.TurnTimer;
            RegularTurnTimer = response.TurnTimer;

            for (int i = 0; i < response.AIPlayerIDs.Count; i++)
            {
                int playerID = response.AIPlayerIDs[i];
                FSimPlayer player = GetPlayer(playerID);
                if (player != null)
                {
                    player.SetType(FSimPlayer.Types.AI);
                }
            }
            return true;
        }

        /// <summary>
        /// Puts the world into Loading, resets every collection, counter and rule to defaults, and
        /// then loads the named map, whose Rules element overrides those defaults. It returns false
        /// with MapName emptied, and State left at Loading, if the asset cannot be loaded or
        /// parsed. It also clears TurnEndHandler and TurnStartHandler, so subscribers must attach
        /// after Init.
        /// </summary>
        public bool Init(string mapName, string difficultyString, int seed, Guid gameGuid, bool cheatsEnabled, int aiFactionDBID = 0)
        {
            State = States.Loading;
            MapName = mapName;
            Difficulty = difficultyString;

            SceneName = "";
            CheatsEnabled = cheatsEnabled;
            AIFactionDBID = aiFactionDBID;

            // A negative seed asks for a fresh one from FRandom.Generic. The chosen seed is kept
            // in InitialRandomSeed and logged, so a game can be repeated with the same seed.
            if (seed < 0)
            {
                InitialRandomSeed = FRandom.Generic.RangeInt(0, 2147483646);
            }
            else
            {
                InitialRandomSeed = seed;
            }
            // Random is created from Sync, which comes from the constructor or LoadInternal, so
            // draws made during loading already count towards sync.
            Random = new FSimSyncedRandom(Sync, InitialRandomSeed, "SimWorld");
            GameGuid = gameGuid;
            FSim.Log("FSimWorld.Init -- mapName: " + mapName + ", difficulty=" + difficultyString + ", init seed: " + InitialRandomSeed + ", gameGuid: " + GameGuid);

            // Init everything
            mPlayers.Clear();
            // -1 means no player has been chosen. TurnPlayer is null until Player2Starts or a turn
            // change sets a valid ID.
            StartingPlayerID = -1;
            TurnPlayerID = -1;
            TurnCount = 0;
            RoundCount = 0;
            mPlayerAI2s.Clear();
            mAI2Commands.Clear();
            mAI2CommandIndex = 0;

            // Existing collections are cleared rather than replaced, so references held elsewhere
            // to these collection objects stay valid across a re-Init.
            if (mUnits == null)
            {
                mUnits = new FSimUnitCollection();
            }
            else
            {
                mUnits.Clear();
            }
            // Unit, card and gear IDs restart at zero for every new game.
            mNextUnitID = 0;
            mSearchableUnits.Clear();
            mLimboUnits.Clear();

            if (mCards == null)
            {
                mCards = new FSimCardCollection();
            }
            else
            {
                mCards.Clear();
            }
            mNextCardID = 0;

            if (mGears == null)
            {
                mGears = new FSimGearCollection();
            }
            else
            {
                mGears.Clear();
            }
            mNextGearID = 0;

            // Rule defaults. Any attribute missing from the map's Rules element keeps these
            // values, because LoadXml passes each current value as the attribute default.
            HandLimit = 5;
            StartingHandSize = 5;
            StartingDraw = true;
            DrawNumber = -1;
            DrawBurn = false;
            DiscardAllowed = true;
            MulliganAllowed = true;
            IgnoreTimerOverride = false;
            StartingMana = 0;
            StartingPlayerManaPenalty = 2;
            OvertimeRound = -1;
            OvertimeIncrementMana = false;
            OvertimeMaximumMana = false;
            ManaPerTurn = 5;
            MaximumMana = 10;
            PopCap = 5;
            WaveCount = 0;
            WaveIndex = -1;
            RoundLimit = -1;
            VictoryPoints = false;
            VictoryPointsUnitTag = "";
            VictoryPointsForBounty = false;
            VictoryPointsForDamage = false;
            VictoryPointsForMana = false;
            SkipIntroVS = false;
            SyncStatusPanelSide = false;
            HintsAllowed = false;
            EnsureHeroInHand = false;
            Blitz = false;
            BlitzPoints = -1;

            SpawnExpansionVisualDelay = 0.3f;
            SpawnExpansionVisualLastTime = 0.5f;

            // The map must be null here, because LoadXml reports an error and keeps the old map
            // when a Map element arrives while one is already allocated.
            mMap = null;
            mTriggers = null;
            mPendingVisCommands.Clear();
            mPendingSimCommands.Clear();

            /* FSAVEREF-IGNORE-START */
            TurnEndHandler = null;
            // Handlers attached for a previous game are dropped. Only events are cleared; the
            // plain delegate fields such as PublicLogHandler are kept.
            TurnStartHandler = null;
            /* FSAVEREF-IGNORE-END */

            RegularTurnTimer = cDefaultTurnTimer;
            // The original, regular and current timers start equal. The Rules TurnTimer attribute
            // resets all three again if present.
            OriginalTurnTimer = RegularTurnTimer;

            CurrentTurnTimer = RegularTurnTimer;

            // Load the map
            XmlElement root = FSim.LoadXmlAsset(FSim.GetMapFileName(mapName), false);
            // A missing asset and a failed parse both leave MapName empty, which marks the world
            // as not initialised for callers that read it.
            if (root == null)
            {
                FSim.Error("FSimWorld::Init: Error, could not load '" + mapName + "' as XML asset.");
                MapName = "";
                return false;
            }
            if (!LoadXml(root))
            {
                FSim.Error("FSimWorld::Init: Error, could not parse '" + mapName + "' as XML asset.");
                MapName = "";
                return false;
            }

            // optionally let Player2 start
            if (Player2Starts)
            {
                // Player 2 takes the first turn by setting the turn player to ID 1 before play
                // starts.
                TurnPlayerID = 1;
            }

            return true;
        }

        /// <summary>
        /// Walks the child elements of the map root in document order. Player elements must come
        /// before Alliances, because Alliances resolves players by name and sizes each alliance
        /// table to the current player count. Map and trigger failures are logged and the failing
        /// part is set to null, but the method still returns true. It finishes with PostLoadXml,
        /// which sets Loaded and builds the pather.
        /// </summary>
        public bool LoadXml(XmlElement root)
        {
            Boolean alliancesSet = false;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement e = node as XmlElement;

                    if (e.Name == "Player")
                    {
                        string playerName = e.GetAttrib("Name", "");
                        // A World attribute takes precedence over an AI attribute. Only the
                        // presence of the attribute is checked, not its value.
                        FSimPlayer.Types playerType = FSimPlayer.Types.Human;
                        if (e.HasAttribute("World"))
                        {
                            playerType = FSimPlayer.Types.World;
                        }
                        else if (e.HasAttribute("AI"))
                        {
                            playerType = FSimPlayer.Types.AI;
                        }

                        // Players whose name fails FCoreUtil.Valid are not created, and therefore
                        // receive no ID.
                        if (FCoreUtil.Valid(playerName))
                        {
                            FSimPlayer player = CreatePlayer(playerName, playerType);
                            if (player != null)
                            {
                                player.LoadXml(e);
                            }
                            if (player != null && player.IsAI)
                            {
                                // The AI section of the same Player element configures the
                                // matching AI2, which CreatePlayer placed at the player's ID
                                // index.
                                if (player.ID >= 0 && player.ID < mPlayerAI2s.Count)
                                {
                                    if (mPlayerAI2s[player.ID] != null)
                                    {
                                        mPlayerAI2s[player.ID].LoadXml(e, "AI");
                                    }
                                }
                            }
                        }
                    }
                    else if (e.Name == "Map")
                    {
                        // Only the first Map element is used. A later one is reported as an error
                        // and ignored.
                        if (mMap != null)
                        {
                            FSim.Error("FSimWorld::LoadXml: Error, SimMap already allocated.");
                        }
                        else
                        {
                            mMap = new FSimMap();
                            mMap.Initialize(this);
                            if (!mMap.LoadXml(e))
                            {
                                FSim.Error("FSimWorld::LoadXml: Error, FSimMap::LoadXml failed.");
                                mMap = null;
                            }
                        }
                    }
                    else if (e.Name == "Scene")
                    {
                        SceneName = e.GetAttrib("Name");
                    }
                    else if (e.Name == "ClientInfo")
                    {
                        // Client info is kept only outside server mode.
                        if (!IsServer)
                        {
                            ClientInfoRoot = e;
                        }
                    }
                    else if (e.Name == "Loot")
                    {
                        ReadLoot(e);
                    }
                    else if (e.Name == "Difficulty") // used for AI savegame seasons to adjust overall AI strength if desired
                    {
                        // A Difficulty element overrides the difficulty passed to Init. Without a
                        // Name attribute the current value stays.
                        Difficulty = e.GetAttrib("Name", Difficulty);
                    }
                    else if (e.Name == "Alliances")
                    {
                        // Each player's alliance table is reset to the current player count before
                        // the entries are applied, so only players created earlier in the XML can
                        // be named.
                        alliancesSet = true;
                        for (int i = 0; i < mPlayers.Count; i++)
                        {
                            mPlayers[i].InitializeAlliances(mPlayers.Count );
                        }

                        foreach (XmlNode allianceNode in e.ChildNodes)
                        {
                            if (allianceNode.NodeType == XmlNodeType.Element)
                            {
                                XmlElement allianceElement = allianceNode as XmlElement;

                                // make 2 players to be each others alliances.
                                FSimPlayer player1 = GetPlayer(allianceElement.GetAttrib("PlayerA", ""));
                                FSimPlayer player2 = GetPlayer(allianceElement.GetAttrib("PlayerB", ""));
                                if (player1 != null && player2 != null)
                                {
                                    FSimPlayer.Alliances a = FSimPlayer.Alliances.None;
                                    // The child element's name is parsed as an Alliances value and
                                    // applied in both directions. Unknown element names and
                                    // unknown player names are skipped without error.
                                    if (FEnum.TryParse(allianceElement.Name, out a))
                                    {
                                        player1.SetAlliance(player2.ID, a);
                                        player2.SetAlliance(player1.ID, a);
                                    }
                                }
                            }
                        }
                    }
                    else if (e.Name == "Triggers")
                    {
                        // A later Triggers element replaces the manager built from an earlier one.
                        mTriggers = new FSimTriggerManager();
                        mTriggers.Initialize(this);
                        if (!mTriggers.LoadXml(e))
                        {
                            FSim.Error("FSimWorld::LoadXml: Error, FSimTriggerManager::LoadXml failed.");
                            mTriggers = null;
                        }
                    }
                    else if (e.Name == "Rules")
                    {
                        HandLimit = e.GetAttrib("HandLimit", HandLimit);
                        StartingHandSize = e.GetAttrib("StartingHandSize", StartingHandSize);
                        StartingDraw = e.GetAttrib("StartingDraw", StartingDraw);
                        DrawNumber = e.GetAttrib("DrawNumber", DrawNumber);
                        DrawBurn = e.GetAttrib("DrawBurn", DrawBurn);
                        DiscardAllowed = e.GetAttrib("DiscardAllowed", DiscardAllowed);
                        MulliganAllowed = e.GetAttrib("MulliganAllowed", MulliganAllowed);
                        IgnoreTimerOverride = e.GetAttrib("IgnoreTimerOverride", IgnoreTimerOverride);
                        SpawnExpansionVisualDelay = e.GetAttrib("SpawnExpansionVisualDelay", SpawnExpansionVisualDelay);
                        SpawnExpansionVisualLastTime = e.GetAttrib("SpawnExpansionVisualLastTime", SpawnExpansionVisualLastTime);
                        Player2Starts = e.GetAttrib("Player2Starts", Player2Starts);
                        StartingMana = e.GetAttrib("StartingMana", StartingMana);
                        StartingPlayerManaPenalty = e.GetAttrib("StartingPlayerManaPenalty", StartingPlayerManaPenalty);
                        OvertimeRound = e.GetAttrib("OvertimeRound", OvertimeRound);
                        OvertimeIncrementMana = e.GetAttrib("OvertimeIncrementMana", OvertimeIncrementMana);
                        OvertimeMaximumMana = e.GetAttrib("OvertimeMaximumMana", OvertimeMaximumMana);
                        ManaPerTurn = e.GetAttrib("ManaPerTurn", ManaPerTurn);
                        MaximumMana = e.GetAttrib("MaximumMana", MaximumMana);
                        PopCap = e.GetAttrib("PopCap", PopCap);
                        // A map TurnTimer sets the regular, original and current timers together,
                        // so the map becomes the new baseline for later turns.
                        RegularTurnTimer = e.GetAttrib("TurnTimer", RegularTurnTimer);
                        OriginalTurnTimer = RegularTurnTimer;
                        CurrentTurnTimer = RegularTurnTimer;
                        WaveCount = e.GetAttrib("Waves", WaveCount);
                        RoundLimit = e.GetAttrib("Rounds", RoundLimit);
                        VictoryPoints = e.GetAttrib("VictoryPoints", VictoryPoints);
                        VictoryPointsUnitTag = e.GetAttrib("VictoryPointsUnitTag", VictoryPointsUnitTag);
                        VictoryPointsForBounty = e.GetAttrib("VictoryPointsForBounty", VictoryPointsForBounty);
                        VictoryPointsForDamage = e.GetAttrib("VictoryPointsForDamage", VictoryPointsForDamage);
                        VictoryPointsForMana = e.GetAttrib("VictoryPointsForMana", VictoryPointsForMana);
                        SkipIntroVS = e.GetAttrib("SkipIntroVS", SkipIntroVS);
                        SyncStatusPanelSide = e.GetAttrib("SyncStatusPanelSide", SyncStatusPanelSide);
                        HintsAllowed = e.GetAttrib("HintsAllowed", HintsAllowed);
                        EnsureHeroInHand = e.GetAttrib("EnsureHeroInHand", EnsureHeroInHand);
                        Blitz = e.GetAttrib("Blitz", Blitz);
                        BlitzPoints = e.GetAttrib("BlitzPoints", BlitzPoints);
                    }
                }
            }

            // Without an Alliances element every player still gets an alliance table sized to the
            // player count.
            if (!alliancesSet)
            {
                // if no alliances specified, initialize default alliances for all players
                for (int i = 0; i < mPlayers.Count; i++)
                {
                    mPlayers[i].InitializeAlliances(mPlayers.Count );
                }
            }

            PostLoadXml();
            return true;
        }

        /// <summary>
        /// Marks the world Loaded and builds the pather from whatever map was loaded, which can be
        /// null if loading the map failed.
        /// </summary>
        protected void PostLoadXml()
        {
            State = States.Loaded;

            mPather = new FSimPather(mMap);
        }

        /// <summary>
        /// Writes a readable description through the supplied log action. With full set it first
        /// lists every proto card, unit and gear; it then always writes players, units and the map,
        /// so it expects a loaded map.
        /// </summary>
        public void Dump(bool full, string indent, Action<string> log)
        {
            if (full)
            {
                log("ProtoCardDump: " + FSimProtoCardManager.NumberProtoCards + " ProtoCards, " + FSimProtoCardManager.CardRarities.Count + " Rarities:");
                for (int i = 0; i < FSimProtoCardManager.NumberProtoCards; i++)
                {
                    FSimProtoCardManager.GetProtoCard(i).Dump(indent + indent, indent, log);
                }

                log("ProtoUnitDump: " + FSimProtoUnitManager.NumberProtoUnits + " ProtoUnits:");
                for (int i = 0; i < FSimProtoUnitManager.NumberProtoUnits; i++)
                {
                    FSimProtoUnitManager.GetProtoUnit(i).Dump(indent + indent, indent, log);
                }

                log("ProtoGearDump: " + FSimProtoGearManager.NumberProtoGears + " ProtoGears:");
                for (int i = 0; i < FSimProtoGearManager.NumberProtoGears; i++)
                {
                    FSimProtoGearManager.GetProtoGear(i).Dump(indent + indent, indent, log);
                }
            }

            log("WorldDump: MapName=" + MapName + ", TurnPlayer=" + TurnPlayerID + ", StartingPlayerID=" + StartingPlayerID);
            log(indent + mPlayers.Count + " Players:");
            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].Dump(indent + indent, indent, -1, log);
            }

            log(indent + "Units:");
            foreach (FSimUnit unit in mUnits)
            {
                unit.Dump(indent + indent, indent, -1, log);
            }

            mMap.Dump(indent + indent, indent, log);
        }

        /// <summary>
        /// Reads the three loot table names from the Loot element. A table that is missing keeps
        /// its previous name, and one without a Name attribute gets an empty string.
        /// </summary>
        protected void ReadLoot(XmlElement root)
        {
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement e = node as XmlElement;
                    if (e.Name == "FirstWinLootTable")
                    {
                        FirstWinLootTableName = e.GetAttrib("Name", string.Empty);
                    }
                    else if (e.Name == "WinLootTable")
                    {
                        WinLootTableName = e.GetAttrib("Name", string.Empty);
                    }
                    else if (e.Name == "LossLootTable")
                    {
                        LossLootTableName = e.GetAttrib("Name", string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Changes the mana granted per turn and queues a vis command, so the client shows the new
        /// value.
        /// </summary>
        public void SetManaPerTurn(int v)
        {
            ManaPerTurn = v;
            FVisCommandManaPerTurn visCommand = new FVisCommandManaPerTurn(v);
            AddVisCommand(visCommand);
        }

        // Accessors
        public FSimPlayer GetPlayer(int id)
        {
            // IDs are list indices, so -1, the unset turn player, and any other out-of-range ID
            // give null instead of throwing.
            if (id < 0 || id >= mPlayers.Count)
            {
                return null;
            }
            return mPlayers[id];
        }

        public FSimPlayer GetPlayer(FSimID simID)
        {
            // Only player-type IDs resolve. Unit, tile and world IDs give null even when their
            // number is in range.
            if (simID.IDType != FSimID.IDTypes.Player)
            {
                return null;
            }
            if (simID.ID < 0 || simID.ID >= mPlayers.Count)
            {
                return null;
            }
            return mPlayers[simID.ID];
        }

        /// <summary>
        /// Returns the first player of the type in ID order. CreateUnit uses this to find the World
        /// player for units forced to the world.
        /// </summary>
        public FSimPlayer GetPlayer(FSimPlayer.Types playerType)
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if (mPlayers[i].Type == playerType)
                {
                    return mPlayers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches names exactly and returns the first match in ID order, so duplicate names
        /// resolve to the earlier player.
        /// </summary>
        public FSimPlayer GetPlayer(string name)
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if (mPlayers[i].Name == name)
                {
                    return mPlayers[i];
                }
            }
            return null;
        }

        public FSimPlayerAI2 GetPlayerAI2(int id)
        {
            if (id < 0 || id >= mPlayerAI2s.Count)
            {
                return null;
            }
            return mPlayerAI2s[id];
        }

        /// <summary>
        /// Counts human players, plus players with SecretRobot set when countSecretRobots is true.
        /// For example, one human and one secret-robot player give 1 without the flag and 2 with
        /// it.
        /// </summary>
        public int GetNumberHumanPlayers(bool countSecretRobots)
        {
            int numAlive = 0;
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if (mPlayers[i].IsHuman)
                {
                    numAlive++;
                }
                else if (countSecretRobots && mPlayers[i].SecretRobot)
                {
                    numAlive++;
                }
            }
            return numAlive;
        }

        // create players
        protected FSimPlayer CreatePlayer(string name, FSimPlayer.Types type)
        {
            // The new player's ID is the list count before it is added, so IDs run 0, 1, 2 in the
            // order of the XML.
            FSimPlayer player = new FSimPlayer();
            if (player == null)
            {
                return null;
            }
            player.Init(this, mPlayers.Count, type);
            player.Name = name;
            mPlayers.Add(player);

            // always add AI2 even if this is not AI player

            FSimPlayerAI2 ai2 = new FSimPlayerAI2();
            // An AI2 is added for every player, not only AI ones, so mPlayerAI2s stays
            // index-aligned with mPlayers.
            ai2.SetPlayer(player);
            mPlayerAI2s.Add(ai2);

            return player;
        }

        // Map help
        public int ConvertFPoint2ToID(FPoint2 point)
        {
            // Uses the point's z as the row.
            return ConvertTileToID(point.x, point.z);
        }

        /// <summary>
        /// Row-major tile index. On a map 8 tiles wide, tile (3,2) becomes 2*8+3 = 19. Without a
        /// map every tile gives 0, and coordinates are not checked against the map bounds.
        /// </summary>
        public int ConvertTileToID(int x, int z)
        {
            if (mMap == null)
            {
                return 0;
            }

            return z * mMap.Size.x + x;
        }

        /// <summary>
        /// Inverse of ConvertTileToID. On a map 8 wide, 19 becomes (19%8, 19/8) = (3,2). It returns
        /// FPoint2.invalid when there is no map or the width is not positive.
        /// </summary>
        public FPoint2 ConvertIDToFPoint2(int id)
        {
            if (mMap == null || mMap.Size.x <= 0)
            {
                return FPoint2.invalid;
            }

            return new FPoint2(id % mMap.Size.x, id / mMap.Size.x);
        }

        /// <summary>
        /// Collects every living searchable unit on the tile first, then destroys each one with a
        /// death vis command and queued removal. The units therefore leave the collections only at
        /// the end of the step.
        /// </summary>
        public void ClearTile(FPoint2 tile)
        {
            List<FSimUnit> units = new List<FSimUnit>();
            GetUnitsOnTile(tile, units);
            for (int i = 0; i < units.Count; i++)
            {
                DestroyUnit(units[i], true, false, true, "", FSimID.Invalid, "");
            }
        }

        // Spell and effect help
        public enum CanCastOnTileResults
        {
            None,
            FailNoSummonMode,
            FailInvalidData,
            FailNotOnMap,
            FailObstructed,
            FailNotSummonPosition,
            FailNoUnit,
            Success
        }

        /// <summary>
        /// Checks are ordered from general to specific. A null player or missing map is invalid
        /// data, an off-map tile fails next, and then the cast mode decides. SummonPosition checks
        /// the player's summon area before passability, and EmptyTile and Unit check occupancy
        /// only. Modes without a case pass after the on-map check.
        /// </summary>
        public CanCastOnTileResults CanCastOnTile(FSimPlayer simPlayer, FSimSpell.CastModes castMode, FPoint2 tile)
        {
            if (simPlayer == null)
            {
                return CanCastOnTileResults.FailInvalidData;
            }

            if (mMap == null)
            {
                return CanCastOnTileResults.FailInvalidData;
            }

            if (!mMap.IsOnMap(tile))
            {
                return CanCastOnTileResults.FailNotOnMap;
            }

            switch (castMode)
            {
                case FSimSpell.CastModes.None:
                    return CanCastOnTileResults.FailNoSummonMode;

                case FSimSpell.CastModes.SummonPosition:
                    if (!simPlayer.IsValidSummonPosition(tile))
                    {
                        return CanCastOnTileResults.FailNotSummonPosition;
                    }
                    if (!mMap.GetPassable(tile, null))
                    {
                        return CanCastOnTileResults.FailObstructed;
                    }
                    break;

                case FSimSpell.CastModes.EmptyTile:
                    if (!mMap.GetPassable(tile, null))
                    {
                        return CanCastOnTileResults.FailObstructed;
                    }
                    break;

                case FSimSpell.CastModes.Unit:
                    if (mMap.GetNumberUnitsOnTile(tile) <= 0)
                    {
                        return CanCastOnTileResults.FailNoUnit;
                    }
                    break;
            }

            return CanCastOnTileResults.Success;
        }

        //---------------------------------------------------------------
        // Action methods.
        // CreateUnit
        public enum CreateUnitCommandOptions
        {
            None,
            Create,
            Summon
        }
        /// <summary>
        /// Validates the owner, proto, map position, terrain for the unit's layer and occupancy,
        /// returning null at the first failure. It then initialises the unit, places it and
        /// registers it. A proto with ForceToWorld is initialised with the World player as owner,
        /// but the unit is still added to the named player's unit list. The create option decides
        /// which vis command is sent, and only a summon triggers the other units' summon-reaction
        /// spells.
        /// </summary>
        public FSimUnit CreateUnit(string unitType, string playerName, FPoint2 position, CreateUnitCommandOptions createOption, FSimID waitSimID,
            string waitEvent, string summonAnimation)
        {
            FSimPlayer player = GetPlayer(playerName);
            if (player == null)
            {
                return null;
            }

            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(unitType);

            if (protoUnit == null)
            {
                return null;
            }

            FSimPlayer ownerPlayer = player;
            if (protoUnit.ForceToWorld)
            {
                ownerPlayer = GetPlayer(FSimPlayer.Types.World);
                if (ownerPlayer == null)
                {
                    return null;
                }
            }

            if (mMap == null || !mMap.IsOnMap(position))
            {
                return null;
            }

            // Terrain for the unit's own layer is checked first, then overall passability on that
            // layer, which also accounts for units already on the tile.
            if (!mMap.GetTerrainPassable(position.x, position.z, protoUnit.TerrainLayer))
            {
                return null;
            }

            if (!mMap.GetPassable(position, protoUnit.TerrainLayer, null))
            {
                return null;
            }

            FSimUnit unit = new FSimUnit();
            if (unit == null)
            {
                return null;
            }

            // Init receives the current counter, but the counter advances only after success, so a
            // failed creation does not use up an ID.
            if (!unit.Init(this, mNextUnitID, protoUnit, ownerPlayer))
            {
                return null;
            }

            unit.SetPosition(position, false, false);

            mNextUnitID++;
            mUnits.Add(unit);
            player.AddUnit(unit);
            // Only units tagged Searchable enter the list that tile and tag queries scan.
            if (unit.IsTag("Searchable"))
            {
                mSearchableUnits.Add(unit);
            }

            // Stamped after registration with the step and round in progress when the unit was
            // created.
            unit.CreatedStepNumber = StepNumber;
            unit.CreatedRoundNumber = RoundCount;

            bool isSummon = false;
            switch (createOption)
            {
                case CreateUnitCommandOptions.Create:
                    unit.SendCreateUnitCommand();
                    break;
                case CreateUnitCommandOptions.Summon:
                    unit.SendSummonUnitCommand(waitSimID, waitEvent, summonAnimation);
                    isSummon = true;
                    break;
            }

            // do the summon stuff
            unit.InitDynamicThings(ownerPlayer, player);
            // Summon reactions run after InitDynamicThings, so other units see the summoned unit
            // in its initialised state.
            if (isSummon)
            {
                CheckUnitSummonedSpells(unit);
            }

            return unit;
        }

        /// <summary>
        /// Removes every unit queued by DestroyUnit, then empties the queue. OnEndStep calls it, so
        /// queued units disappear at the end of each step.
        /// </summary>
        public void RemoveDestroyedUnits()
        {
            for(int i=0;i<mUnitsToRemove.Count;i++)
            {
                RemoveUnit(mUnitsToRemove[i]);
            }
            mUnitsToRemove.Clear();
        }

        /// <summary>
        /// Kills the unit if it is still alive and optionally queues a KillUnit vis command, which
        /// waits on the given event only when waitEvent is not empty. With queue set the unit is
        /// added once to the removal list for the end of the step; otherwise it is removed at once.
        /// </summary>
        public void DestroyUnit(FSimUnit simUnit, bool sendDeathCommand, bool isExecute, bool queue, string animationName, FSimID waitSimID, string waitEvent, bool deathAutoFlyoff = true)
        {
            if (simUnit == null)
            {
                return;
            }

            if (simUnit.Alive)
            {
                simUnit.DieFromDestroy();
            }

            if (sendDeathCommand)
            {
                FVisCommandKillUnit visCommand = new FVisCommandKillUnit(simUnit, isExecute, animationName);
                visCommand.DeathAutoFlyoff = deathAutoFlyoff;
                if(!string.IsNullOrEmpty(waitEvent))
                {
                    visCommand.SetWaitData(waitSimID, waitEvent);
                }
                AddVisCommand(visCommand);
            }

            if (queue)
            {
                // A unit already queued is not queued again, so destroying it twice in one step
                // removes it only once.
                if (mUnitsToRemove.Contains(simUnit))
                {
                    return;
                }
                mUnitsToRemove.Add(simUnit);
            }
            else
            {
                RemoveUnit(simUnit);
            }
        }

        protected void RemoveUnit(FSimUnit simUnit)
        {
            // A unit that is not in the collection, for example one already removed or placed in
            // limbo, is ignored, so a repeat call does nothing.
            if (simUnit == null || mUnits.GetByID(simUnit.ID) == null)
            {
                return;
            }

            // Every player's effect instances tied to this unit are undone before the unit leaves
            // its owner, the map and the collections.
            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].UnapplyEffectInstances(simUnit.SimID);
            }

            FSimPlayer owningPlayer = simUnit.Player;
            if (owningPlayer != null)
            {
                owningPlayer.RemoveUnit(simUnit);
            }

            if (mMap != null)
            {
                mMap.RemoveUnit(simUnit);
            }

            mUnits.Remove(simUnit);
            mSearchableUnits.Remove(simUnit);
        }

        /// <summary>
        /// Takes the unit out of mUnits and mSearchableUnits, so queries and spell checks no longer
        /// see it, and marks it as in limbo. This method does not touch the map or the owning
        /// player.
        /// </summary>
        public bool PutUnitInLimbo(FSimUnit simUnit)
        {
            if (simUnit == null)
            {
                return false;
            }

            mUnits.Remove(simUnit);
            mSearchableUnits.Remove(simUnit);

            mLimboUnits.Add(simUnit);
            simUnit.PutInLimbo();

            return true;
        }
        /// <summary>
        /// Finds the limbo unit by ID with a linear search and logs an error if it is missing or
        /// not flagged as in limbo. It returns false without changing anything when the unit's old
        /// tile is now blocked for its terrain layer. On success the unit rejoins the collections
        /// and leaves limbo.
        /// </summary>
        public bool RemoveUnitFromLimbo(int unitID)
        {
            FSimUnit limboUnit = null;
            for (int i = 0; i < mLimboUnits.Count; i++)
            {
                if (mLimboUnits[i].ID == unitID)
                {
                    limboUnit = mLimboUnits[i];
                    break;
                }
            }

            if (limboUnit == null || !limboUnit.IsInLimbo)
            {
                FSim.Error("Trying to remove unit from limbo that is not in Limbo: " + (limboUnit != null ? limboUnit.LogName : unitID.ToString()));
                return false;
            }

            // Limbo units keep their old position, so that tile must still be free on the unit's
            // terrain layer.
            if (!mMap.GetPassable(limboUnit.Position, limboUnit.ProtoUnit.TerrainLayer, null))
            {
                return false;
            }

            mUnits.Add(limboUnit);

            if (limboUnit.IsTag("Searchable"))
            {
                mSearchableUnits.Add(limboUnit);
            }

            mLimboUnits.Remove(limboUnit);
            limboUnit.RemoveFromLimbo();

            return true;
        }
        /// <summary>
        /// Player 1 and its allies face positive x, and every other player faces negative x. In a
        /// two-player game with enemies 0 and 1, player 0 gets (-1,0) and player 1 gets (1,0).
        /// </summary>
        public FPoint2 GetVectorToFaceEnemy(int playerID)
        {
            FSimPlayer player = GetPlayer(playerID);
            FSimPlayer enemy = GetPlayer(1);

            if (player.ID == 1 || player.IsAlly(enemy))
            {
                return new FPoint2(1, 0);
            }
            else
            {
                return new FPoint2(-1, 0);
            }
        }

        /// <summary>
        /// Tries the directions in a fixed order: forward toward the enemy, then down (-z), then up
        /// (+z), then backward. The first direction in which the chain of units starting at the
        /// tile can shift one step is returned through direction, and units holds that chain. On
        /// failure direction stays zero.
        /// </summary>
        public bool CanSummonSlide(FSimPlayer player, FPoint2 tile, List<FSimUnit> units, out FPoint2 direction)
        {
            direction = FPoint2.zero;

            if (player == null)
            {
                return false;
            }

            // forward
            FPoint2 testDir = FPoint2.zero;
            // Forward is taken from the player's facing. The backward test further down uses the
            // opposite sign.
            if (GetVectorToFaceEnemy(player.ID).x < 0)
            {
                testDir.x = -1;
            }
            else
            {
                testDir.x = 1;
            }
            testDir.z = 0;
            if (CanSummonSlideDirection(player, tile, units, testDir))
            {
                direction = testDir;
                return true;
            }

            // down 
            testDir = new FPoint2(0, -1);
            if (CanSummonSlideDirection(player, tile, units, testDir))
            {
                direction = testDir;
                return true;
            }

            // up 
            testDir = new FPoint2(0, 1);
            if (CanSummonSlideDirection(player, tile, units, testDir))
            {
                direction = testDir;
                return true;
            }

            // backward
            if (GetVectorToFaceEnemy(player.ID).x < 0)
            {
                testDir.x = 1;
            }
            else
            {
                testDir.x = -1;
            }
            testDir.z = 0;
            if (CanSummonSlideDirection(player, tile, units, testDir))
            {
                direction = testDir;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starting from the unit on the tile, it follows the line of units in the given direction
        /// and collects them into units, which it clears first. It returns true as soon as the tile
        /// after the last collected unit is passable. It returns false when any unit in the line
        /// cannot move, when the next tile is blocked by something other than a non-KO unit, or
        /// when the start tile has no non-KO unit. For example, with units A at (2,1) and B at
        /// (3,1), direction (1,0) and (4,1) free, units becomes [A, B] and the result is true.
        /// </summary>
        public bool CanSummonSlideDirection(FSimPlayer player, FPoint2 tile, List<FSimUnit> units, FPoint2 direction)
        {
            if (player == null || mMap == null)
            {
                return false;
            }

            units.Clear();

            FSimUnit unit = GetUnitOnTile(tile, false);

            while (unit != null)
            {
                // cannot move
                if (unit.GetCanMove(false, false, false) == false)
                {
                    // One immovable unit anywhere in the line blocks the whole slide.
                    return false;
                }

                units.Add(unit);

                FPoint2 nextTile = unit.Position + direction;

                if (mMap.GetPassable(nextTile, null))
                {
                    return true;
                }

                // GetUnitOnTile skips KO units, so a tile that is not passable and holds only a KO
                // unit counts as blocked.
                unit = GetUnitOnTile(nextTile, false);

                // unit blocking
                if (unit == null)
                {
                    return false;
                }
                else
                {
                    // unit is unabled to move
                    if (unit.GetCanMove(false, false, false) == false)
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves every unit in the chain one step along direction. Units whose owner is not an ally
        /// of the sliding player move without move visuals.
        /// </summary>
        public void SummonSlideUnits(FSimPlayer player, List<FSimUnit> units, FPoint2 direction)
        {
            if (player == null || units == null)
            {
                return;
            }

            // goes through list backwards since the head is the summoned unit, and it gets in the way
            for (int i = units.Count - 1; i >= 0; i--)
            {
                // Moving from the far end first means each unit steps into a tile the previous
                // move has just freed.
                bool skipMoveVis = !player.IsValidAlliance(units[i].Player,  FSimPlayer.Alliances.Ally);
                units[i].DoMoveTo(direction + units[i].Position, false, units, skipMoveVis);
            }
        }

        /// <summary>
        /// Linear search through this slide's recorded moves. It is enough here because a row slide
        /// records at most one move per column.
        /// </summary>
        protected bool IsLaneMoveUnit(FSimUnit unit)
        {
            for (int i = 0; i < mLaneMoves.Count; i++)
            {
                if (mLaneMoves[i].Unit == unit)
                {
                    return true;
                }
            }
            return false;
        }

        protected bool IsLaneMoveTile(FPoint2 tile)
        {
            for (int i = 0; i < mLaneMoves.Count; i++)
            {
                if (mLaneMoves[i].Tile == tile)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pushes every movable unit in the given row as far as it can go in the player's facing
        /// direction. The edge tile in that direction is skipped, and the row is walked from next
        /// to that edge backwards, so units nearer the edge settle first and later units stop
        /// behind them. KO units in a path are killed and passed over. On a row 5 wide sliding
        /// toward +x, with units at x=3 and x=1, the first moves to x=4 and the second to x=3.
        /// </summary>
        public void SlideUnitsRow(FSimPlayer player, int row, bool skipMoveVis)
        {
            if (player == null || mMap == null)
            {
                return;
            }

            mLaneMoves.Clear();

            FPoint2 iter = FPoint2.invalid;
            FPoint2 direction = FPoint2.zero;
            // Facing toward negative x starts at column 0 and walks toward higher x; facing toward
            // positive x starts at the last column and walks toward lower x.
            if (GetVectorToFaceEnemy(player.ID).x < Fix64.Zero)
            {
                iter = new FPoint2(0, row);
                direction.x = -1;
            }
            else
            {
                iter = new FPoint2(mMap.Size.x - 1, row);
                direction.x = 1;
            }

            // add an iter to get to where search starts.
            for (int i = 0; i < mMap.Size.x - 1; i++)
            {
                // Steps away from the edge before the first check, so the loop covers the width-1
                // tiles that are not on the edge itself.
                iter -= direction;

                if (iter.x < 0)
                {
                    break;
                }
                if (iter.x >= mMap.Size.x)
                {
                    return;
                }

                FSimUnit unit = GetUnitOnTile(iter, false);

                // search in direction to find first empty tile
                if (unit != null && unit.GetCanMove(false, false, false))
                {
                    // iter2 is the last tile found free; search probes the next tile in the slide
                    // direction. The loop ends only through its break conditions, so it relies on
                    // GetTerrainPassable rejecting tiles beyond the map edge.
                    FPoint2 iter2 = iter;
                    FPoint2 search = iter;

                    int distance = 0;
                    while (true)
                    {
                        search += direction;
                        if (!mMap.GetTerrainPassable(search.x, search.z, unit.ProtoUnit.TerrainLayer))
                        {
                            break;
                        }

                        FSimUnit otherUnit = GetUnitOnTile(search, false);
                        // A living non-KO unit that has not moved yet in this slide stops the
                        // search. A unit that already moved is skipped here and caught by the tile
                        // check below.
                        if (otherUnit != null && IsLaneMoveUnit(otherUnit) == false)
                        {
                            if (otherUnit.IsKO == false)
                            {
                                break;
                            }
                            else
                            {
                                otherUnit.DieFromKO(FSimID.Invalid, FSimID.Invalid, FSimID.Invalid, "");
                            }
                        }

                        if (IsLaneMoveTile(search))
                        {
                            break;
                        }

                        distance++;
                        iter2 = search;
                    }
                    // move is valid
                    if (distance > 0)
                    {
                        // The move is made with skipVis set, and only the caller's skipMoveVis
                        // flag is passed on.
                        bool skipVis = true;
                        unit.DoMoveTo(iter2, false, null, skipVis, -1, skipMoveVis);
                        FSimLaneMove move = new FSimLaneMove(unit, iter2);
                        mLaneMoves.Add(move);
                    }
                }
            }
        }

        /// <summary>
        /// TowardsEnemy and TowardsAlly are relative to the sliding unit's facing. SlideUnit turns
        /// them into Left or Right before moving.
        /// </summary>
        public enum SlideUnitDirections
        {
            None,
            Up,
            Down,
            Left,
            Right,
            TowardsEnemy,
            TowardsAlly
        }

        /// <summary>
        /// Moves the unit up to distance tiles in the direction, stopping at impassable terrain or
        /// the map edge. KO units in the way are killed, and other units are pushed by sliding them
        /// recursively with the distance still left when pushUnits is set. The unit moves once,
        /// directly to the furthest tile reached. It returns false when it did not move or DoMoveTo
        /// failed. For example, with distance 3 and a movable unit right next to it, the neighbour
        /// is first pushed up to 3 tiles and this unit then follows as far as the freed tiles
        /// allow.
        /// </summary>
        public bool SlideUnit(FSimUnit simUnit, SlideUnitDirections direction, int distance, bool pushUnits = true)
        {
            if (simUnit == null || mMap == null)
            {
                return false;
            }

            // For a unit facing negative x, TowardsAlly becomes Right and TowardsEnemy becomes
            // Left; the mapping is mirrored for positive x.
            if (direction == SlideUnitDirections.TowardsAlly)
            {
                if (GetVectorToFaceEnemy(simUnit.PlayerID).x < Fix64.Zero)
                {
                    direction = SlideUnitDirections.Right;
                }
                else
                {
                    direction = SlideUnitDirections.Left;
                }
            }
            else if (direction == SlideUnitDirections.TowardsEnemy)
            {
                if (GetVectorToFaceEnemy(simUnit.PlayerID).x < Fix64.Zero)
                {
                    direction = SlideUnitDirections.Left;
                }
                else
                {
                    direction = SlideUnitDirections.Right;
                }
            }

            FPoint2 vector = FPoint2.zero;
            switch (direction)
            {
                case SlideUnitDirections.Up:
                    vector.z = 1;
                    break;
                case SlideUnitDirections.Down:
                    vector.z = -1;
                    break;
                case SlideUnitDirections.Left:
                    vector.x = -1;
                    break;
                case SlideUnitDirections.Right:
                    vector.x = 1;
                    break;
            }

            FPoint2 start = simUnit.Position;
            FPoint2 iter = start;
            FPoint2 desiredEnd = start;
            int travelLength = 0;

            for (int i = 0; i < distance; i++)
            {
                iter += vector;
                // if map says it isn't passable (edge or terrain), break
                if (!mMap.GetTerrainPassable(iter.x, iter.z, simUnit.ProtoUnit.TerrainLayer))
                {
                    // An impassable tile ends the slide at the last tile that was reached.
                    break;
                }

                // if unit, try to push, 
                FSimUnit otherUnit = GetUnitOnTile(iter, false);
                // A pushed unit gets distance minus travelLength, which is what this unit could
                // still travel, so a chain of pushes never goes further than the original slide.
                if (otherUnit != null)
                {
                    if (otherUnit.IsKO)
                    {
                        otherUnit.DieFromKO(FSimID.Invalid, FSimID.Invalid, FSimID.Invalid, "");
                    }
                    else if (!otherUnit.GetCanMove(false, false, false)
                    || !pushUnits
                    || !SlideUnit(otherUnit, direction, distance - travelLength, pushUnits))
                    {
                        break;
                    }
                }

                // else add, update start
                travelLength++;
                // The furthest tile reached so far. DoMoveTo receives only this final tile.
                desiredEnd = iter;
            }

            if (travelLength <= 0)
            {
                return false;
            }
            if (!simUnit.DoMoveTo(desiredEnd, false, null, true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when any unit on the tile's row, KO units included, carries the Hero tag. It
        /// returns false with no map or an off-map tile.
        /// </summary>
        public bool AnyHeroesOnRow(FPoint2 tile)
        {
            if (mMap == null)
            {
                return false;
            }

            if (!mMap.IsOnMap(tile))
            {
                return false;
            }

            FPoint2 testTile = new FPoint2(tile);
            for (int i = 0; i < mMap.Size.x; i++)
            {
                testTile.x = i;
                FSimUnit unit = GetUnitOnTile(testTile, true);
                if (unit != null && unit.IsTag("Hero"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shapes used by DoAreaDamage. Square covers a (2r+1) by (2r+1) block around the center,
        /// SquareWithCenterHole is the same without the center, and Lateral is a line of 2r tiles
        /// across the attack direction that leaves out the center.
        /// </summary>
        public enum AreaDamagePattern
        {
            None,
            Square,
            Lateral,
            SquareWithCenterHole
        }

        /// <summary>
        /// Damages every unit in the pattern around centerTile and returns the total damage dealt.
        /// KO units in the area die instead of taking damage. KO and death spells set off by the
        /// damage are held back and invoked afterwards, and the substep stack is pushed lower
        /// around them so the vis side can show the hits before the effects of those deaths.
        /// Returns 0 with no player, no map or an unknown pattern.
        /// </summary>
        public int DoAreaDamage(FSimUnit simUnit, FSimPlayer simPlayer, FPoint2 startTile, FPoint2 centerTile, AreaDamagePattern pattern, int radius, int damage, List<FSimID> ignoreUnits, FSimID waitEventID, string waitEvent, bool replaceWaitEventIDWithHitUnit, string damageFX = "")
        {
            if (simPlayer == null || mMap == null)
            {
                return 0;
            }

            FPoint2 tile1 = new FPoint2(centerTile);
            FPoint2 tile2 = new FPoint2(centerTile);

            switch (pattern)
            {
                case AreaDamagePattern.Square:
                case AreaDamagePattern.SquareWithCenterHole:
                    tile1.x -= radius;
                    tile1.z -= radius;
                    tile2.x += radius;
                    tile2.z += radius;
                    break;

                case AreaDamagePattern.Lateral:
                    // Lateral runs across the dominant axis from start to center. With start
                    // (1,2), center (4,2) and radius 1, x dominates, so the tiles are (4,1) and
                    // (4,3). A tie between the axes also counts as x dominating.
                    int xDistance = centerTile.x - startTile.x;
                    if (xDistance < 0)
                    {
                        xDistance = -xDistance;
                    }
                    int zDistance = centerTile.z - startTile.z;
                    if (zDistance < 0)
                    {
                        zDistance = -zDistance;
                    }

                    if (xDistance >= zDistance)
                    {
                        tile1.z -= radius;
                        tile2.z += radius;
                    }
                    else
                    {
                        tile1.x -= radius;
                        tile2.x += radius;
                    }
                    break;
                default:
                    return 0;
            }


            int totalDamage = 0;

            FPoint2 iter = tile1;

            List<FSimUnit> UnitsOnTile = new List<FSimUnit>();
            SortedDictionary<int, List<FSimUnit>> unitOrder = new SortedDictionary<int, List<FSimUnit>>();

            // Units are first gathered per tile without being damaged, so damage cannot change
            // which units the scan finds.
            for (iter.x = tile1.x; iter.x <= tile2.x; iter.x++)
            {
                for (iter.z = tile1.z; iter.z <= tile2.z; iter.z++)
                {
                    if (pattern == AreaDamagePattern.Lateral)
                    {
                        if (iter == centerTile)
                        {
                            continue;
                        }
                    }
                    if (pattern == AreaDamagePattern.SquareWithCenterHole)
                    {
                        if (iter == centerTile)
                        {
                            continue;
                        }
                    }

                    GetUnitsOnTile(iter, UnitsOnTile);
                    if (UnitsOnTile.Count > 0)
                    {
                        List<FSimUnit> units = new List<FSimUnit>();
                        units.AddRange(UnitsOnTile);
                        // Tiles are keyed by the ID of the last unit found on them and kept in a
                        // SortedDictionary, so tiles are processed in ascending unit ID order, not
                        // in scan order. That order is the same on every machine.
                        int id = UnitsOnTile[UnitsOnTile.Count - 1].ID;
                        unitOrder[id] = units;
                    }
                    UnitsOnTile.Clear();
                }
            }

            UnitsOnTile.Clear();
            iter = tile1;

            // Collects the KO and death spells delayed during this damage pass. It is handed to
            // each unit through CurrentDelayedSpellList.
            List<FDelayedSpellInvoke> delayedSpellList = new List<FDelayedSpellInvoke>();
            // Raises the KO passive depth so that passives of units KO'd by this damage are
            // deferred until the end of the method. The matching decrement is inline further down.
            KOPassiveStackPush();
            int substeps = 0;
            foreach (KeyValuePair<int, List<FSimUnit>> keyValue in unitOrder)
            {
                UnitsOnTile = keyValue.Value;
                for (int i = 0; i < UnitsOnTile.Count; i++)
                {
                    FSimUnit unitOnTile = UnitsOnTile[i];
                    if (unitOnTile != null)
                    {
                        if (ignoreUnits != null && ignoreUnits.Contains(unitOnTile.SimID))
                        {
                            continue;
                        }
                        // Armor is read before damage, so the damage vis command shows the armor
                        // the unit had when it was hit.
                        int unitArmor = unitOnTile.Armor;
                        if (unitOnTile.IsKO)
                        {
                            unitOnTile.DieFromKO(simPlayer.SimID, FSimID.Invalid, waitEventID, waitEvent);
                        }
                        else
                        {
                            FSimID sourceID = simPlayer.SimID;
                            int sourceCrit = 0;
                            if (simUnit != null)
                            {
                                sourceID = simUnit.SimID;
                                sourceCrit = simUnit.Critical.Value;
                            }
                            bool wasDodged = false;
                            bool wasCrit = false;

                            // figure out how damage works
                            if (!string.IsNullOrEmpty(waitEvent))
                            {
                                // When set, each hit unit becomes the wait ID. The variable is
                                // overwritten, so later units in the loop keep waiting on the last
                                // unit hit.
                                if (replaceWaitEventIDWithHitUnit)
                                {
                                    waitEventID = unitOnTile.SimID;
                                }

                                // With a wait event, TakeDamage is called with different flag
                                // arguments and this method queues a dodge flyoff or damage vis
                                // command itself, each waiting on the event.
                                CurrentDelayedSpellList = delayedSpellList;
                                unitOnTile.DelayKoSpell = true;
                                unitOnTile.DelayDeathSpell = true;
                                int damageDone = unitOnTile.TakeDamage(damage, sourceID, FSimID.Invalid, true, false, "", false, out wasDodged, 0, 1, sourceCrit, out wasCrit, false, damageFX);
                                unitOnTile.DelayKoSpell = false;
                                unitOnTile.DelayDeathSpell = false;

                                // visual and substep work
                                if (wasDodged)
                                {
                                    FVisCommandFlyoff visComUnit = new FVisCommandFlyoff(unitOnTile, FVisCommandFlyoff.FlyoffTypes.Dodge);
                                    visComUnit.SetWaitData(waitEventID, waitEvent);
                                    AddVisCommand(visComUnit);
                                }
                                else
                                {
                                    FVisCommandDamageUnit visComUnit = new FVisCommandDamageUnit(unitOnTile, damageDone, 0, damageDone, unitArmor);
                                    visComUnit.SetWaitData(waitEventID, waitEvent);
                                    AddVisCommand(visComUnit);
                                }
                                totalDamage += damageDone;
                            }
                            else
                            {
                                CurrentDelayedSpellList = delayedSpellList;
                                unitOnTile.DelayKoSpell = true;
                                unitOnTile.DelayDeathSpell = true;
                                totalDamage += unitOnTile.TakeDamage(damage, sourceID, FSimID.Invalid, true, true, "", false, out wasDodged, 0, 1, sourceCrit, out wasCrit, true, damageFX);
                                unitOnTile.DelayKoSpell = false;
                                unitOnTile.DelayDeathSpell = false;
                            }
                        }
                    }
                }
            }
            // Explanation:
            //  We don't want to kill units and invoke resultant spells until after the game and vis has seen the unit be hurt (and have time to animate)
            // So to prevent that, we delayed the release spells and pushed the substeps later.
            try
            {
                // Units were damaged, units were KO'd.
                // damage and die animations may occur anytime in between here.
                SubStepManager.PushLowerAndDelay();
                // Three lower-and-delay scopes separate the damage visuals from the delayed spell
                // effects. The finally block pops exactly three of them at the end.
                SubStepManager.PushLowerAndDelay();
                SubStepManager.PushLowerAndDelay();


                // Unit KO spells
                for (int i = 0; i < delayedSpellList.Count; i++)
                {
                    // Each delayed spell runs in turn, followed by four more scopes, and substeps
                    // counts one per group, so each later spell is shown after the previous one.
                    // For example, two spells and one KO passive unit give 3 + 12 = 15 pushes, and
                    // the finally block pops 12 + 3 = 15.
                    FDelayedSpellInvoke delayedInvoke = delayedSpellList[i];
                    if (delayedInvoke != null)
                    {
                        delayedInvoke.Invoke();
                    }

                    SubStepManager.PushLowerAndDelay();
                    SubStepManager.PushLowerAndDelay();
                    SubStepManager.PushLowerAndDelay();
                    SubStepManager.PushLowerAndDelay();
                    substeps++;
                }

                // Same unwinding as KOPassiveStackPop, done inline so that each deferred unit also
                // gets its own four substep scopes.
                KOPassiveStackPosition--;

                if (KOPassiveStackPosition == 0)
                {
                    // CheckKODSpells can defer further units, so the list is copied and cleared on
                    // each pass, and the loop repeats until a pass adds nothing.
                    while (CurrentDelayedKOPassiveUnitlList.Count > 0)
                    { // invoke each unit once, then do it again if new one at end of list
                        List<FSimUnit> unitCopy = new List<FSimUnit>(CurrentDelayedKOPassiveUnitlList);
                        CurrentDelayedKOPassiveUnitlList.Clear();
                        for (int i = 0; i < unitCopy.Count; i++)
                        {
                            // Unit KO check spells for things that died earlier in this command.
                            FSimUnit unit = unitCopy[i];
                            if (unit != null)
                            {
                                unit.SimWorld.CheckKODSpells(unit);
                            }

                            SubStepManager.PushLowerAndDelay();
                            SubStepManager.PushLowerAndDelay();
                            SubStepManager.PushLowerAndDelay();
                            SubStepManager.PushLowerAndDelay();

                            substeps++;
                        }
                    }
                }
            }
            // do the follow up substeps
            finally
            {
                // Pops four scopes per counted group and the three initial ones, which matches
                // every push made in the try block even when it exits early.
                for (int i = 0; i < substeps; i++)
                {
                    SubStepManager.Pop_PushLowerAndDelay();
                    SubStepManager.Pop_PushLowerAndDelay();
                    SubStepManager.Pop_PushLowerAndDelay();
                    SubStepManager.Pop_PushLowerAndDelay();
                }

                SubStepManager.Pop_PushLowerAndDelay();
                SubStepManager.Pop_PushLowerAndDelay();
                SubStepManager.Pop_PushLowerAndDelay();
            }

            return totalDamage;
        }

        /// <summary>
        /// Kills every KO searchable unit standing on the tile, passing the source and wait data to
        /// DieFromKO.
        /// </summary>
        public void KillKOUnitsOnTile(FPoint2 tile, FSimID sourceID, FSimID secondarySourceID, FSimID waitEventID, string waitEvent)
        {
            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                if (mSearchableUnits[i].IsKO && mSearchableUnits[i].Position == tile)
                {
                    mSearchableUnits[i].DieFromKO(sourceID, secondarySourceID, waitEventID, waitEvent);
                }
            }
        }

        /// <summary>
        /// Lets every other unit in the world react to the KO'd unit, including non-searchable
        /// ones, and then applies each player's passive KO powers.
        /// </summary>
        public void CheckKODSpells(FSimUnit kodSimUnit)
        {
            foreach (FSimUnit simUnit in mUnits)
            {
                if (simUnit == kodSimUnit)
                {
                    continue;
                }

                simUnit.CheckKODSpell(kodSimUnit);
            }

            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].ApplyPassiveKOPowers(kodSimUnit);
            }
        }

        /// <summary>
        /// Every unit except the healed one gets a chance to react. Units in limbo are not in
        /// mUnits and are not asked.
        /// </summary>
        public void CheckUnitHealedSpells(FSimUnit healedSimUnit)
        {
            foreach (FSimUnit simUnit in mUnits)
            {
                if (simUnit == healedSimUnit)
                {
                    continue;
                }

                simUnit.CheckUnitHealedSpell(healedSimUnit);
            }
        }

        /// <summary>
        /// Same pattern as CheckKODSpells, for equipping: the other units react first, then each
        /// player's passive equip powers.
        /// </summary>
        public void CheckUnitEquippedSpells(FSimUnit equippedSimUnit)
        {
            foreach (FSimUnit simUnit in mUnits)
            {
                if (simUnit == equippedSimUnit)
                {
                    continue;
                }

                simUnit.CheckUnitEquippedSpell(equippedSimUnit);
            }

            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].ApplyPassiveEquipPowers(equippedSimUnit);
            }
        }

        /// <summary>
        /// Called by CreateUnit after a summon, so reactions see the new unit already placed and
        /// initialised.
        /// </summary>
        public void CheckUnitSummonedSpells(FSimUnit summonedSimUnit)
        {
            foreach (FSimUnit simUnit in mUnits)
            {
                if (simUnit == summonedSimUnit)
                {
                    continue;
                }

                simUnit.CheckUnitSummonedSpell(summonedSimUnit);
            }
        }

        public FSimUnit GetUnitByID(int id)
        {
            return mUnits.GetByID(id);
        }

        /// <summary>
        /// A null or empty name returns null at once. Otherwise the first unit in collection order
        /// with that trigger name is returned, searchable or not.
        /// </summary>
        public FSimUnit GetUnitByTriggerName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            foreach (FSimUnit simUnit in mUnits)
            {
                if (simUnit.TriggerName == name)
                {
                    return simUnit;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first living searchable unit on the tile in list order. KO units are skipped
        /// unless allowKO is set.
        /// </summary>
        public FSimUnit GetUnitOnTile(FPoint2 tile, bool allowKO = false)
        {
            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                FSimUnit unit = mSearchableUnits[i];

                if (!unit.Alive)
                {
                    continue;
                }
                if (unit.IsKO && !allowKO)
                {
                    continue;
                }
                if (unit.Position == tile)
                {
                    return unit;
                }
            }

            return null;
        }

        public List<FSimUnit> GetUnitsOnTile(FPoint2 tile)
        {
            List<FSimUnit> units = new List<FSimUnit>();
            GetUnitsOnTile(tile, units);
            return units;
        }

        /// <summary>
        /// Appends to r without clearing it, and includes KO units as long as they are alive.
        /// </summary>
        public void GetUnitsOnTile(FPoint2 tile, List<FSimUnit> r)
        {
            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                FSimUnit unit = mSearchableUnits[i];
                if (unit.Alive == false)
                {
                    continue;
                }
                if (unit.Position == tile)
                {
                    r.Add(unit);
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list every living searchable unit whose owner has the requested
        /// alliance with referencePlayer.
        /// </summary>
        public void GetUnitsByAlliance(FSimPlayer referencePlayer, FSimPlayer.Alliances alliance, List<FSimUnit> units)
        {
            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                FSimUnit unit = mSearchableUnits[i];

                if (!unit.Alive)
                {
                    continue;
                }
                if (!referencePlayer.IsValidAlliance(unit.Player, alliance))
                {
                    continue;
                }
                units.Add(unit);
            }
        }

        public void GetUnitsByTagAndAlliance(FSimPlayer referencePlayer, string tag, FSimPlayer.Alliances alliance, List<FSimUnit> units)
        {
            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                FSimUnit unit = mSearchableUnits[i];

                if (!unit.Alive)
                {
                    continue;
                }
                if (!referencePlayer.IsValidAlliance(unit.Player, alliance))
                {
                    continue;
                }
                if (!unit.IsTag(tag))
                {
                    continue;
                }
                units.Add(unit);
            }
        }

        public void GetUnitsByTriggerName(FSimPlayer referencePlayer, string triggerName, List<FSimID> unitIDs)
        {
            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                FSimUnit unit = mSearchableUnits[i];
                if (!unit.Alive)
                {
                    continue;
                }
                if (unit.TriggerName != triggerName)
                {
                    continue;
                }
                unitIDs.Add(unit.SimID);
            }
        }


        /// <summary>
        /// A column or row of -1 means any. Otherwise the unit must sit on that exact column or row
        /// and pass the tag query read from tags starting at tagsStartIndex.
        /// </summary>
        public void GetUnitsByTags(FSimPlayer referencePlayer, int column, int row, List<string> tags, int tagsStartIndex, List<FSimID> unitIDs)
        {
            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                FSimUnit unit = mSearchableUnits[i];
                if (!unit.Alive)
                {
                    continue;
                }
                if (column >= 0 && unit.Position.x != column)
                {
                    continue;
                }
                if (row >= 0 && unit.Position.z != row)
                {
                    continue;
                }
                if (!unit.IsTags(referencePlayer, tags, tagsStartIndex))
                {
                    continue;
                }
                unitIDs.Add(unit.SimID);
            }
        }

        /// <summary>
        /// Appends every player that passes the tag query, read from tags starting at
        /// tagsStartIndex and relative to referencePlayer.
        /// </summary>
        public void GetPlayersByTags(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex, List<FSimPlayer> players)
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                FSimPlayer player = mPlayers[i];
                if (!player.IsTags(referencePlayer, tags, tagsStartIndex))
                {
                    continue;
                }
                players.Add(player);
            }
        }

        /// <summary>
        /// Resolves a tag query into sim IDs appended to r. Checks run in a fixed order and the
        /// first form that matches decides the result. Examples are "World", "RandomEmptyTile",
        /// "Targets", "Source", "AllPlayers ...", "Source Player Units ...", "TriggerName X",
        /// "AllUnits ...", "RandomUnit ...", "Player 1 Cards ...", "Result X SummonedUnitID", and
        /// an index into targets such as "T 0 Position". Random choices use the random source
        /// passed in, so callers decide whether the draw is synced. Forms that test r.Count look at
        /// r as a whole, including entries the caller added before.
        /// </summary>
        public bool GetLogicalSimIDs(FRandom random, FSimID sourceID, FSimID secondarySourceID, FSimPlayer sourceSimPlayer, List<string> logicalTags,
                                        List<FSimID> targets, List<FSimEffectResult> effectResults, List<FSimID> r)
        {
            // With no query, the first target is the result, and an empty target list fails.
            if (logicalTags == null || logicalTags.Count <= 0 || (logicalTags.Count == 1 && string.IsNullOrEmpty(logicalTags[0])))
            {
                if (targets.Count <= 0)
                {
                    return false;
                }
                r.Add(targets[0]);
                return true;
            }

            // "World"
            if (logicalTags.Count == 1 && logicalTags[0] == "World")
            {
                // The World ID uses -1 as its number.
                r.Add(new FSimID(FSimID.IDTypes.World, -1));
                return true;
            }

            // "RandomEmptyTile"
            if (logicalTags.Count == 1 && logicalTags[0] == "RandomEmptyTile")
            {
                // Collects every passable tile on terrain layer 0 as a tile ID and picks one with
                // the random source passed in. It fails when no tile is free.
                if (mMap == null)
                {
                    return false;
                }

                List<FSimID> possibleTiles = new List<FSimID>();
                for (int x = 0; x < mMap.Size.x; x++)
                {
                    for (int z = 0; z < mMap.Size.z; z++)
                    {
                        if (!mMap.GetPassable(x, z, 0, null))
                        {
                            continue;
                        }
                        FSimID id = new FSimID(FSimID.IDTypes.Tile, ConvertFPoint2ToID(new FPoint2(x, z)));
                        possibleTiles.Add(id);
                    }
                }

                if (possibleTiles.Count <= 0)
                {
                    return false;
                }
                int index = random.RangeIntExclusive(0, possibleTiles.Count);
                r.Add(possibleTiles[index]);
                return true;
            }

            // "Targets"
            if (logicalTags.Count == 1 && logicalTags[0] == "Targets")
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    r.Add(targets[i]);
                }
                return true;
            }

            // "Source"
            if (logicalTags.Count == 1 && logicalTags[0] == "Source")
            {
                r.Add(sourceID);
                return true;
            }

            // "SecondarySource"
            if (logicalTags.Count == 1 && logicalTags[0] == "SecondarySource")
            {
                r.Add(secondarySourceID);
                return true;
            }

            // "AllPlayers"
            if (logicalTags.Count >= 1 && logicalTags[0] == "AllPlayers")
            {
                // Tags after "AllPlayers" filter the players relative to the source player. No
                // match returns false.
                List<FSimPlayer> players = new List<FSimPlayer>();
                GetPlayersByTags(sourceSimPlayer, logicalTags, 1, players);
                if (players.Count <= 0)
                {
                    return false;
                }
                for (int i = 0; i < players.Count; i++)
                {
                    r.Add(players[i].SimID);
                }
                return true;
            }

            // "Source = Player"
            if (logicalTags.Count >= 2 && logicalTags[0] == "Source" && logicalTags[1] == "Player")
            {
                // "Source Player" needs a source player. With two tags it returns that player;
                // with "Units" or "Cards" after them it defers to the player's own query from
                // index 3. Any other third tag falls through to the later forms.
                if (sourceSimPlayer == null)
                {
                    return false;
                }

                if (logicalTags.Count == 2)
                {
                    r.Add(sourceSimPlayer.SimID);
                    return true;
                }

                if (logicalTags.Count >= 3 && logicalTags[2] == "Units")
                {
                    return sourceSimPlayer.GetUnitSimIDs(sourceSimPlayer, logicalTags, 3, r);
                }
                 
                if (logicalTags.Count >= 3 && logicalTags[2] == "Cards")
                {
                    return sourceSimPlayer.GetCardSimIDs(sourceSimPlayer, logicalTags, 3, r);
                }
                
            }

            // "Source = Position"
            if (logicalTags.Count >= 2 && logicalTags[0] == "Source" && logicalTags[1] == "Position")
            {
                // The tile of the source, which must be a unit that still exists.
                if (sourceID.IDType != FSimID.IDTypes.Unit)
                {
                    return false;
                }

                FSimUnit sourceUnit = GetUnitByID(sourceID.ID);
                if (sourceUnit == null)
                {
                    return false;
                }

                FSimID sourcePosition = new FSimID(FSimID.IDTypes.Tile, ConvertFPoint2ToID(sourceUnit.Position));
                r.Add(sourcePosition);
                return true;
            }

            // "Target = Position"
            if (logicalTags.Count >= 2 && logicalTags[0] == "Targets" && logicalTags[1] == "Position")
            {
                // Converts each target to its tile and returns false as soon as one target is not
                // a living unit. Tiles added before that stay in r.
                for (int i = 0; i < targets.Count; i++)
                {
                    FSimUnit targetUnit = GetUnitByID(targets[i].ID);
                    if (targetUnit == null)
                    {
                        return false;
                    }
                    FSimID targetPosition = new FSimID(FSimID.IDTypes.Tile, ConvertFPoint2ToID(targetUnit.Position));
                    r.Add(targetPosition);
                }
                return true;
            }

            // "TriggerName"
            if (logicalTags.Count >= 2 && logicalTags[0] == "TriggerName")
            {
                // The second tag is the trigger name to match exactly.
                GetUnitsByTriggerName(sourceSimPlayer, logicalTags[1], r);
                if (r.Count <= 0)
                {
                    return false;
                }
                return true;
            }

            // "AllUnits"
            if (logicalTags.Count >= 1 && logicalTags[0] == "AllUnits")
            {
                // Tags after "AllUnits" are the unit filter, applied over the whole map.
                GetUnitsByTags(sourceSimPlayer, -1, -1, logicalTags, 1, r);
                if (r.Count <= 0)
                {
                    return false;
                }
                return true;
            }

            // AllCards
            if (logicalTags.Count >= 1 && logicalTags[0] == "AllCards")
            {
                // Each player's card query appends to r. The method fails only when r is empty at
                // the end.
                for (int i = 0; i < mPlayers.Count; i++)
                {
                    mPlayers[i].GetCardSimIDs(sourceSimPlayer, logicalTags, 1, r);
                }
                if (r.Count <= 0)
                {
                    return false;
                }
                return true;
            }

            // "RandomUnit OR RandomUnits", followed by a unit filter query
            if (logicalTags.Count >= 2)
            {
                // Both forms filter units with the tags after the first one. "RandomUnit" keeps
                // one, chosen with the random source passed in; "RandomUnits" keeps all.
                if (logicalTags[0] == "RandomUnit" || logicalTags[0] == "RandomUnits")
                {
                    List<FSimID> units = new List<FSimID>();
                    GetUnitsByTags(sourceSimPlayer, -1, -1, logicalTags, 1, units);
                    if (units.Count <= 0)
                    {
                        return false;
                    }
                    if (logicalTags[0] == "RandomUnit")
                    {
                        int index = random.RangeIntExclusive(0, units.Count);
                        r.Add(units[index]);
                    }
                    else
                    {
                        for (int i = 0; i < units.Count; i++)
                        {
                            r.Add(units[i]);
                        }
                    }
                    return true;
                }
            }

            // "Player X", "Player X Units", "Player X Cards"
            int playerID = -1;
            // The player number must parse as an integer and be a valid ID. For example, "Player 1
            // Units Hero" asks player 1 for its units filtered by "Hero".
            if (logicalTags.Count >= 2 && logicalTags[0] == "Player")
            {
                playerID = -1;
                if (!int.TryParse(logicalTags[1], out playerID))
                {
                    return false;
                }
                if (playerID < 0 || playerID >= NumberPlayers)
                {
                    return false;
                }

                if (logicalTags.Count == 2)
                {
                    r.Add(GetPlayer(playerID).SimID);
                    return true;
                }
                else if (logicalTags.Count >= 3 && logicalTags[2] == "Units")
                {
                    return GetPlayer(playerID).GetUnitSimIDs(sourceSimPlayer, logicalTags, 3, r);
                }
                else if (logicalTags.Count >= 3 && logicalTags[2] == "Cards")
                {
                    return GetPlayer(playerID).GetCardSimIDs(sourceSimPlayer, logicalTags, 3, r);
                }
            }

            // The rest assumes 2 or more
            if (logicalTags.Count < 2)
            {
                // Every form below needs at least two tags.
                return false;
            }

            // "Result"
            if (logicalTags.Count >= 3 && logicalTags[0] == "Result")
            {
                // Looks for an effect result named from the second tag plus ".SummonedUnitID". For
                // "Result Summon1 SummonedUnitID" that is "Summon1.SummonedUnitID". If nothing
                // matches, it falls through to the index form, which fails unless the second tag
                // is a number.
                for (int i = 0; i < effectResults.Count; i++)
                {
                    if (logicalTags[2] == "SummonedUnitID")
                    {
                        if (effectResults[i].Name == logicalTags[1] + ".SummonedUnitID")
                        {
                            r.Add(effectResults[i].SimID);
                            return true;
                        }
                    }
                }
            }

            // [#]
            int targetsLogicalTagIndex = -1;
            // Index form: the second tag selects an entry of targets, and the first tag is not
            // checked. With two tags the target itself is returned.
            if (!int.TryParse(logicalTags[1], out targetsLogicalTagIndex))
            {
                return false;
            }
            if (targetsLogicalTagIndex < 0 || targetsLogicalTagIndex >= targets.Count)
            {
                return false;
            }
            if (logicalTags.Count == 2)
            {
                r.Add(targets[targetsLogicalTagIndex]);
                return true;
            }

            FSimUnit unit = null;
            FSimPlayer player = null;
            FPoint2 tile = FPoint2.invalid;

            // The selected target is resolved to a unit and its owner, a player, or a tile,
            // depending on its ID type. The forms below use whichever of these was found.
            if (targets[targetsLogicalTagIndex].IDType == FSimID.IDTypes.Unit)
            {
                unit = GetUnitByID(targets[targetsLogicalTagIndex].ID);
                if (unit != null)
                {
                    player = unit.Player;
                }
            }
            else if (targets[targetsLogicalTagIndex].IDType == FSimID.IDTypes.Player)
            {
                player = GetPlayer(targets[targetsLogicalTagIndex].ID);
            }
            else if (targets[targetsLogicalTagIndex].IDType == FSimID.IDTypes.Tile)
            {
                tile = ConvertIDToFPoint2(targets[targetsLogicalTagIndex].ID);
            }

            if (logicalTags.Count >= 3)
            {
                // ".. Player"
                if (logicalTags.Count == 3 && logicalTags[2] == "Player" && player != null)
                {
                    // Returns the owner of a unit target, or the player target itself.
                    r.Add(player.SimID);
                    return true;
                }

                // ".. Position"
                if (logicalTags.Count == 3 && logicalTags[2] == "Position")
                {
                    // A tile target is returned unchanged; a unit target is converted to the tile
                    // it stands on.
                    if (tile != FPoint2.invalid)
                    {
                        r.Add(targets[targetsLogicalTagIndex]);
                        return true;
                    }

                    if (unit == null)
                    {
                        return false;
                    }
                    FSimID position = new FSimID(FSimID.IDTypes.Tile, ConvertFPoint2ToID(unit.Position));
                    r.Add(position);
                    return true;
                }

                // "RowOfTiles", "Position"
                if (logicalTags.Count >= 4 && logicalTags[2] == "RowOfTiles" && logicalTags[3] == "Position")
                {
                    // Lists every tile in the row of the target, or of a unit target's tile. With
                    // filter tags after the fourth, an occupied tile is kept only if some unit on
                    // it passes the filter, and empty tiles are always kept. For example, a row of
                    // 6 with one unfiltered unit gives 5 tiles.
                    if (tile == FPoint2.invalid)
                    {
                        if (unit != null)
                        {
                            tile = unit.Position;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Go through all tiles on map
                    for (int x = 0; x < Map.Size.x; x++)
                    {
                        FPoint2 testTileOnRow = new FPoint2(x, tile.z);

                        List<FSimID> units;

                        // if filters are present, test the tile
                        if (logicalTags.Count > 4)
                        {
                            units = new List<FSimID>();
                            GetUnitsByTags(player, x, tile.z, logicalTags, 4, units);

                            // No units passed the filter, yet the tile still has a unit on it,
                            // so skip tile
                            if (units.Count < 1 && (GetUnitOnTile(testTileOnRow, true) != null))
                            {
                                continue;
                            }
                        }

                        // Add tile to results
                        FSimID position = new FSimID(FSimID.IDTypes.Tile, ConvertFPoint2ToID(testTileOnRow));
                        r.Add(position);
                    }
                    return true;
                }

                // "UnitsInRow" (also handles when source is a hero)
                if (logicalTags.Count >= 3 && logicalTags[2] == "UnitsInRow")
                {
                    // Needs a tile target. When the source is a player, that player becomes the
                    // reference for the filter, and every filtered unit in the row is returned.
                    // The result is true even if none matched.
                    if (tile == FPoint2.invalid)
                    {
                        return false;
                    }

                    if (sourceID.IDType == FSimID.IDTypes.Player)
                    {
                        player = GetPlayer(sourceID.ID);
                    }
                    
                    GetUnitsByTags(player, -1, tile.z, logicalTags, 3, r);
                    return true;
                }

                // "UnitsInColumn" (also handles when source is a hero)
                if (logicalTags.Count >= 3 && logicalTags[2] == "UnitsInColumn")
                {
                    // Same as the row form, but for the target tile's column.
                    if (tile == FPoint2.invalid)
                    {
                        return false;
                    }

                    if (sourceID.IDType == FSimID.IDTypes.Player)
                    {
                        player = GetPlayer(sourceID.ID);
                    }

                    GetUnitsByTags(player, tile.x, -1, logicalTags, 3, r);
                    return true;
                }

                // "Player, "Units"
                if (logicalTags.Count >= 5 && logicalTags[2] == "Player" && logicalTags[3] == "Units" && player != null)
                {
                    // Both forms need at least one filter tag after "Units" or "Cards", and ask
                    // the target's owner with itself as reference.
                    return player.GetUnitSimIDs(player, logicalTags, 4, r);
                }

                // "Player, "Cards"
                if (logicalTags.Count >= 5 && logicalTags[2] == "Player" && logicalTags[3] == "Cards" && player != null)
                {
                    return player.GetCardSimIDs(player, logicalTags, 4, r);
                }

            }

            return false;
        }

        /// <summary>
        /// Appends the next target of a chain effect, starting from the last unit already in the
        /// chain, and returns false when none qualifies. The alliance between the instigator and
        /// the first target is the reference. Candidates with that same alliance are preferred, and
        /// among them the lowest hitpoints win; otherwise the candidate of another alliance with
        /// the lowest hitpoints is chosen. Every candidate must be within chainDistance Manhattan
        /// steps of the previous unit.
        /// </summary>
        public bool FindChainTarget(FSimUnit instigatorUnit, List<FSimUnit> targetUnits, int chainDistance, Fix64 chainAngle, bool isHeal, bool isConvertKO)
        {
            if (instigatorUnit == null)
            {
                return false;
            }
            if (targetUnits.Count <= 0)
            {
                return false;
            }

            // Distance is measured from the previous link, not from the instigator, so a chain can
            // travel across the board link by link.
            FSimUnit previousUnit = targetUnits[targetUnits.Count - 1];
            if (previousUnit == null)
            {
                return false;
            }

            FSimUnit bestFriendlyUnit = null;
            FSimUnit bestEnemyUnit = null;
            int bestEnemyUnitHP = -1;

            // Computed once from the first target, so every later link is judged against the
            // alliance of the chain's start.
            FSimPlayer.Alliances alliance = instigatorUnit.Player.GetAlliance(targetUnits[0].Player);

            for (int i = 0; i < mSearchableUnits.Count; i++)
            {
                FSimUnit unit = mSearchableUnits[i];

                // Don't target invulnerable
                if (unit.ProtoUnit.Invulnerable)
                {
                    // Invulnerable units and units already in the chain are never chosen, so the
                    // chain cannot loop back.
                    continue;
                }

                // Don't duplicate
                if (targetUnits.Contains(unit))
                {
                    continue;
                }

                // Convert KO's filtering, fail if not KO
                if (isConvertKO)
                {
                    // When converting KOs only KO units qualify. Heals take non-KO heroes that are
                    // poisoned or below maximum hitpoints, and other chains take non-KO units.
                    if (!unit.IsKO)
                    {
                        continue;
                    }
                }
                else
                {

                    if (isHeal)
                    {
                        // heroes only, only if they could use healing
                        if (unit.IsKO || !unit.IsTag("Hero"))
                        {
                            continue;
                        }

                        // If we're not poisoned and already at full health
                        if ((!unit.IsPoisoned) && (unit.Hitpoints >= unit.MaximumHitpoints.Value))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // KO'd units are skipped
                        if (unit.IsKO)
                        {
                            continue;
                        }    
                    }

                }

                FPoint2 previousPosition = previousUnit.Position;
                int distance = previousPosition.ManhattanDistanceTo(unit.Position);
                if (distance <= chainDistance)
                {
                    // A candidate whose alliance differs from the reference is an alternative. If
                    // not KO, it must still pass the alliance check that matches the reference:
                    // NonAlly for Enemy or Neutral references, Ally otherwise.
                    if (instigatorUnit.Player.GetAlliance(unit.Player) != alliance)
                    {
                        if (unit.IsKO == false)
                        {
                            if (alliance == FSimPlayer.Alliances.Enemy || alliance == FSimPlayer.Alliances.Neutral)
                            {
                                if (!instigatorUnit.Player.IsValidAlliance(unit.Player, FSimPlayer.Alliances.NonAlly))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (!instigatorUnit.Player.IsValidAlliance(unit.Player, FSimPlayer.Alliances.Ally))
                                {
                                    continue;
                                }
                            }
                        }

                        // The lowest hitpoints win; on a tie the first one found stays.
                        if (bestEnemyUnit == null || unit.Hitpoints < bestEnemyUnitHP)
                        {
                            bestEnemyUnit = unit;
                            bestEnemyUnitHP = unit.Hitpoints;
                        }
                    }
                    else
                    {
                        if (bestFriendlyUnit == null)
                        {
                            bestFriendlyUnit = unit;
                        }
                        else if (unit.Hitpoints < bestFriendlyUnit.Hitpoints)
                        {
                            bestFriendlyUnit = unit;
                        }
                        else if (unit.Hitpoints == bestFriendlyUnit.Hitpoints)
                        {
                            // On equal hitpoints, a unit whose Hero tag matches the previous link
                            // replaces a best candidate whose tag does not.
                            if (bestFriendlyUnit.IsTag("Hero") != previousUnit.IsTag("Hero") && unit.IsTag("Hero") == previousUnit.IsTag("Hero"))
                            {
                                bestFriendlyUnit = unit;
                            }
                            else
                            {
                                int manhattanDistance = previousUnit.Position.ManhattanDistanceTo(unit.Position);
                                if (distance < manhattanDistance)
                                {
                                    bestFriendlyUnit = unit;
                                }
                            }
                        }
                    }
                }
            }

            // Any candidate with the reference alliance beats every other one, whatever the
            // hitpoints.
            if (bestFriendlyUnit != null)
            {
                targetUnits.Add(bestFriendlyUnit);
                return true;
            }

            if (bestEnemyUnit != null)
            {
                targetUnits.Add(bestEnemyUnit);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up the player by name and the proto by type name, initialises a card for that
        /// player and registers it. The ID counter advances only after Init succeeds, so a failed
        /// creation does not use up an ID.
        /// </summary>
        public FSimCard CreateCard(string cardType, string playerName)
        {
            FSimPlayer player = GetPlayer(playerName);
            if (player == null)
            {
                return null;
            }

            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(cardType);
            if (protoCard == null)
            {
                return null;
            }

            FSimCard simCard = new FSimCard();
            if (simCard == null)
            {
                return null;
            }

            if (!simCard.Init(this, mNextCardID, protoCard, player))
            {
                return null;
            }

            mNextCardID++;
            mCards.Add(simCard);
            return simCard;
        }

        /// <summary>
        /// Appends every card whose proto has the given name, for all players.
        /// </summary>
        public void GetCardsByName(string name, List<FSimCard> list)
        {
            foreach (FSimCard card in mCards)
            {
                if (card.ProtoCard != null && card.ProtoCard.Name == name)
                {
                    list.Add(card);
                }
            }
        }

        public FSimCard GetCardByNameWithPlayerID(string name, int playerID)
        {
            foreach (FSimCard card in mCards)
            {
                if (card.ProtoCard != null && card.ProtoCard.Name == name && card.PlayerID == playerID)
                {
                    return card;
                }
            }
            return null;
        }

        public FSimCard GetCardByID(int id)
        {
            return mCards.GetByID(id);
        }

        /// <summary>
        /// Returns the first card in collection order whose proto has the name, whoever owns it.
        /// </summary>
        public FSimCard GetCardByName(string name)
        {
            foreach (FSimCard card in mCards)
            {
                if (card.ProtoCard != null && card.ProtoCard.Name == name)
                {
                    return card;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds gear for the unit from the named proto, logging an error and returning null for
        /// an unknown name. The gear ID advances after Init whatever Init does, and the gear is
        /// always registered.
        /// </summary>
        public FSimGear CreateGear(string gearTypeName, FSimUnit simUnit)
        {
            FSimProtoGear protoGear = FSimProtoGearManager.GetProtoGear(gearTypeName);
            if (protoGear == null)
            {
                FSim.Error("CreateGear: '" + gearTypeName + "' is an invalid proto gear name.");
                return null;
            }

            FSimGear gear = new FSimGear();
            if (gear == null)
            {
                return null;
            }

            gear.Init(this, mNextGearID, protoGear, simUnit);
            mNextGearID++;

            mGears.Add(gear);
            return gear;
        }

        public FSimGear GetGearByID(int id)
        {
            return mGears.GetByID(id);
        }


        /// <summary>
        /// Substeps are visual only, so nothing is queued in server mode.
        /// </summary>
        public void AddVisSubStepData(FSubStep step)
        {
            if (step == null)
            {
                return;
            }
            if (SimMode == SimModes.Server)
            {
                return;
            }
            mPendingFSubSteps.Add(step);
        }

        /// <summary>
        /// Moves all pending substeps into the caller's list and empties the queue, so each substep
        /// is handed out once.
        /// </summary>
        public void GetPendingSubStepData(List<FSubStep> steps)
        {
            steps.AddRange(mPendingFSubSteps);
            mPendingFSubSteps.Clear();
        }

        // Visuals
        public void AddVisCommand(FVisCommand visCommand, bool bypassSubsteps = false)
        {
            // A server never queues vis commands, so the sim behaves the same but produces no
            // visuals there.
            if (SimMode == SimModes.Server)
            {
                return;
            }

            // The command is bound to the substep currently open and listed on it, so the vis side
            // can play it in that substep's turn. bypassSubsteps leaves it unbound.
            if (!bypassSubsteps)
            {
                visCommand.SubStep = SubStepManager.CurrentStep;
                if (visCommand.SubStep != null)
                {
                    visCommand.SubStep.LinkedVisCommands.Add(visCommand);
                }
                else
                {
                    visCommand.ToString();
                }
            }

            mPendingVisCommands.Add(visCommand);
        }

        /// <summary>
        /// Splits the pending commands into ones that wait on an event and ones that can run
        /// directly, clears the queue, and reports whether anything was pending.
        /// </summary>
        public bool GetPendingVisCommands(List<FVisCommand> cmdList, List<FVisCommand> waitCommandList)
        {
            bool hadPendingVisCommands = mPendingVisCommands.Count > 0;
            foreach (FVisCommand command in mPendingVisCommands)
            {
                if (command.HasWaitData)
                {
                    waitCommandList.Add(command);
                }
                else
                {
                    cmdList.Add(command);
                }
            }
            mPendingVisCommands.Clear();

            return hadPendingVisCommands;
        }

        public bool IsVisCommandWithTypePending(FVisCommand.CommandTypes type)
        {
            foreach (FVisCommand visCommand in mPendingVisCommands)
            {
                if (visCommand.CommandType == type)
                {
                    return true;
                }
            }
            return false;
        }

        // Game play loop.
        public void AddSimCommand(FSimCommand simCommand, FSimSyncHash compareToHash)
        {
            // Any command counts as the turn player having acted, whoever issued it.
            TurnPlayerHasIssuedCommand = true;

            mPendingSimCommands.Enqueue(new FSimCommandEntry(simCommand, compareToHash));

            // return the time taken away from an inactive turn player once they act
            if (IsLocal || IsServer)
            {
                if (TurnPlayer != null)
                {
                    // In local and server modes, the first command after an inactive turn hands
                    // back the time the short turn took away, minus the bucket bonus already
                    // granted. With RegularTurnTimer 75, the inactive timer 15 and a bonus of 5,
                    // 55 is added. The flag is cleared, so this happens once per turn.
                    if (TurnPlayer.InactiveLastTurn  && TurnTimerEnabled)
                    {
                        // we want to remove the bonus time we gave a turn player when they didn't take a turn and use up their bonus.
                        Fix64 timeToReturn = RegularTurnTimer - cInactivePlayerTurnTimer;
                        // A negative amount, when the bonus exceeds the withheld time, is raised
                        // to zero, so acting never reduces the remaining time.
                        timeToReturn -= VisTimeBucketBonusThisTurn;
                        if (timeToReturn < 0)
                        {
                            timeToReturn = Fix64.Zero;
                        }
                        TurnTimeRemaining += timeToReturn;

                        FCoreUtil.Log("FSimWorld.AddSimCommand - timeToReturn <" + timeToReturn.ToString() + ">  new TurnTimeRemaining = <" + TurnTimeRemaining + "> bucketTimeRemoved = <" + VisTimeBucketBonusThisTurn + ">");

                        VisTimeBucketBonusThisTurn = Fix64.Zero;

                        TurnPlayer.InactiveLastTurn = false;

                        // We need to update the vis client about the change in TurnTimeRemaining.
                        if (TurnTimerUpdateServerEvent != null)
                        {
                            TurnTimerUpdateServerEvent(TurnPlayerID, TurnTimeRemaining);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A server is always ready. Elsewhere the next command must wait until every pending
        /// substep has been handed out and RunningSubstepsFinished is set.
        /// </summary>
        public bool ReadyForNextCommand()
        {
            bool allHidden = false;
            if (allHidden == false && IsServer == false)
            {
                if (mPendingFSubSteps.Count > 0)
                {
                    return false;
                }
                if (RunningSubstepsFinished == false)
                {
                    return false;
                }
            }

            return true;
        }


        public bool ForceAILogDuringRecordGame()
        {

            return false;
        }

        /// <summary>
        /// Runs one sim step and returns its local sync hash, or null when nothing ran. The world
        /// must be Active, or Loaded with no step run yet. During playback an empty queue is
        /// refilled from the record. The step then executes the next command, does end-of-step
        /// work, hashes the state, checks it against the expected hash, records it and notifies the
        /// turn player's AI2. mStepNumber advances only after a full step.
        /// </summary>
        public FSimSyncHash Advance()
        {
            // Verify the state is good to advance the sim world.
            if (State != States.Active)
            {
                // The Loaded case at step 0 lets the very first command run before the game
                // becomes Active.
                if (!(State == States.Loaded && mStepNumber == 0))
                {
                    FSim.Error("Tried to advance sim world, but state is: " + State);
                    return null;
                }
            }

            bool ignoreSubsteps = false; // set to true for debugging.

            bool forceListeningAI = false;
            FSimSyncStep savedSyncStep = null;

            // in playback state?
            if (mRecordGameReader != null && HasPendingSimCommands == false)
            {
                // With this local flag set, playback would stop feeding commands from the record.
                if (forceListeningAI)
                {
                    return null;
                }

                // this flag will disable this requirement 
                if (ignoreSubsteps == false && ReadyForNextCommand() == false)
                {
                    // Playback waits for the visuals of the previous step, just as live play does
                    // on clients.
                    return null;
                }

                // Reads one more command and sync step while data remains. At the end of the
                // stream playback is stopped.
                if (mRecordGameReader.Stream.Position < mRecordGameReader.Stream.Length)
                {
                    FSimCommand command = null;
                    // From record version 3 on each command precedes its sync step; older records
                    // store it after the sync step.
                    if (mRecordGamePlaybackVersion > 2)
                    {
                        command = FSimCommand.CreateFromNet(mRecordGameReader);
                    }

                    savedSyncStep = new FSimSyncStep();
                    try
                    {
                        savedSyncStep.RecordGameRead(mRecordGameReader, this, mRecordGamePlaybackCompressionMode);
                    }
                    catch (Exception ex)
                    {
                        // A damaged record stops playback and returns null instead of throwing out
                        // of Advance.
                        FSim.Error("Error reading record game: " + ex.ToString());
                        StopRecordGamePlayback();
                        return null;
                    }

                    if (mRecordGamePlaybackVersion <= 2)
                    {
                        // pre 3 was stored after sync
                        command = FSimCommand.CreateFromNet(mRecordGameReader);
                    }


                    // The recorded hash becomes the expected hash, so a replay that differs from
                    // the recording ends in SetOutOfSync.
                    mPendingSimCommands.Enqueue(new FSimCommandEntry(command, savedSyncStep.LocalHash));
                }
                else
                {
                    // ran out of recording to play back.
                    StopRecordGamePlayback();
                }
            }

            // In live play the queue is filled from outside; with nothing queued the world just
            // waits.
            if (HasPendingSimCommands == false)
            {
                // Live play must be waiting for the next command to be imported.
                return null;
            }
            if (SafeForVisLimitedAdvance)
            {
                // Clients only advance once the substeps of the previous step are complete.
                if (ReadyForNextCommand() == false)
                {
                    return null;
                }
            }


            Sync.StartStep(mStepNumber);
            // Draws one random number at the start of each step and logs it, so a random stream
            // that has drifted shows up in the hash. The draw changes the stream, so every machine
            // must make it.
            Sync.Log("SimWorld Random at start of step", Random.RangeInt(0, 2147483646));

            // Execute the next command
            FSimCommandEntry entry = mPendingSimCommands.Dequeue();
            FSimCommand command2 = entry.Command;
            FSimSyncHash compareToHash = entry.CompareToHash;

            FSim.LogFile("Starting StepNumber: {0}, Executing command: {1}", StepNumber, command2);

            // Everything the command does is gathered in a substep scope, which the finally block
            // closes even if Execute throws.
            SubStepManager.Push(0f);

            bool pregame = false;
            try
            {
                // Commands are written to the record before they execute, so the record holds each
                // command ahead of its sync step, matching the order Advance reads from version 3
                // on.
                if (mRecordGameWriter != null)
                {
                    command2.NetWrite(mRecordGameWriter);
                }
                // The result of Execute is passed as the pregame flag to the turn player's AI2
                // after the step.
                pregame = command2.Execute(this);

                OnSimCommandExecuted(command2);
            }
            finally
            {
                SubStepManager.Pop();
            }


            // Give the sim world a little gentle push
            SubStepManager.Push(0.001f);

            // End-of-step work runs in its own scope with a slight delay, so its visuals follow
            // the command's visuals.
            FSimSyncStep syncStepToRecord;
            FSimSyncHash syncHashToReturn;
            try
            {
                // End-of-step work runs before SyncState, so its effects are part of the hash.
                OnEndStep();
                SyncState();

                // EndStep produces the sync step and its local hash. The expected hash is passed
                // along for the check below.
                syncStepToRecord = Sync.EndStep(mStepNumber, compareToHash);
                syncHashToReturn = syncStepToRecord.LocalHash;
                
            }
            finally
            {
                // Queued substeps are handed to the vis side only once the stack is fully popped,
                // and that transfer happens even if end-of-step work throws.
                SubStepManager.Pop();
                TransferQueuedSubsteps();
            }

            // Compare the received hash with our local hash.
            if (compareToHash != null && syncHashToReturn != compareToHash)
            {
                // Any difference from the expected hash moves the world to OOS. The recorded step
                // is null in live play.
                SetOutOfSync(savedSyncStep);
            }

            // record the sync step data.
            if (mRecordGameWriter != null)
            {
                // The sync step is written after its command and flushed at once, so a crash loses
                // at most the step in progress.
                syncStepToRecord.RecordGameWrite(mRecordGameWriter, mRecordGameCompressionMode);
                mRecordGameWriter.Stream.Flush();
            }

            // tell the AI2 the last command was completed 
            if (TurnPlayer != null && mPlayerAI2s.Count >= TurnPlayer.ID)
            {
                // The AI2 of the turn player is told that the command finished, with the flag
                // returned by Execute.
                FSimPlayerAI2 ai2 = mPlayerAI2s[TurnPlayer.ID];
                if (ai2 != null)
                {
                    ai2.OnSimCommandProcessed(pregame);
                }
            }

            // The action timer restarts with each executed command.
            ActionTimeElapsed = Fix64.Zero;

            if (IsServer == false)
            {
                // Only non-server sims report step completion to Sync.
                Sync.StepComplete(mStepNumber);
            }

            // Incremented last, so everything in this step, including recording, used the number
            // of the step just run.
            mStepNumber++;

            return syncHashToReturn;
        }

        /// <summary>
        /// Refreshes the auras of every unit in mUnits, for example after wave changes or at the
        /// end of a step.
        /// </summary>
        protected void UpdateAuras()
        {
            foreach (FSimUnit unit in Units)
            {
                unit.UpdateAuras();
            }
        }

        /// <summary>
        /// End-of-step phase, run inside a delayed substep scope: players first, then every unit,
        /// then aura refresh, then removal of queued dead units, then triggers. Triggers therefore
        /// see the board after deaths are cleared.
        /// </summary>
        protected void OnEndStep()
        {
            try
            {
                // The work involved in ending a sim step is delayed until the
                // visuals resulting from the sim step are done.
                SubStepManager.PushLowerAndDelay();

                // Some effects could remove a player at end turn
                foreach (FSimPlayer player in Players)
                {
                    // Player end-of-step effects can remove a player, so they run before units
                    // react.
                    player.OnEndStep();
                }

                // order doesn't matter
                foreach (FSimUnit unit in Units.Snapshot)
                {
                    // Iterates a snapshot, so units created or destroyed by these calls do not
                    // upset the loop.
                    unit.OnEndStep();
                }

                // to keep auras on that are added later
                UpdateAuras();

                // Might also cause triggers to be activated
                RemoveDestroyedUnits();

                // Triggers run last so they react to the final board state of the step.
                if (mTriggers != null)
                {
                    mTriggers.OnEndStep();
                }
            }
            finally
            {
                // Closes the scope opened at the start of this method, even if a step above threw.
                SubStepManager.Pop_PushLowerAndDelay();
            }
        }

        /// <summary>
        /// Feeds the sync log, and so the hash, with one random draw, the turn player and then the
        /// state of every player and unit, in collection order. The random draw changes the stream,
        /// so every machine must make it.
        /// </summary>
        protected void SyncState()
        {
            Sync.Log("SimWorld Random", Random.RangeInt(0, 2147483646));
            Sync.Log("TurnPlayerID", TurnPlayerID);

            foreach (FSimPlayer player in Players)
            {
                player.SyncState();
            }

            foreach (FSimUnit unit in Units)
            {
                unit.SyncState();
            }
        }

        /// <summary>
        /// True when no player is an AI, including when the list is empty.
        /// </summary>
        public bool IsPlayerVsPlayerGame()
        {
            if (Players == null)
            {
                return false;
            }
            return Players.Any(p => p.IsAI) == false;
        }

        /// <summary>
        /// True when exactly one player is human.
        /// </summary>
        public bool IsSinglePlayerGame()
        {
            if (Players == null)
            {
                return false;
            }

            return Players.Count(p => p.IsHuman) == 1;
        }

        /// <summary>
        /// Returns the first other non-World player in ID order that counts as an ally of this
        /// player, or -1 when there is none.
        /// </summary>
        public int GetAllyPlayerID(FSimPlayer player)     // Use only in single player games. It is not dealing with multiple ally situations
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if ((mPlayers[i].IsWorld == false) && (mPlayers[i] != player) && (mPlayers[i].IsAlly(player)))
                {
                    return mPlayers[i].ID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as GetAllyPlayerID, returning the player instead of its ID.
        /// </summary>
        public FSimPlayer GetAllyPlayer(FSimPlayer player)
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if ((mPlayers[i].IsWorld == false) && (mPlayers[i] != player) && (mPlayers[i].IsAlly(player)))
                {
                    return mPlayers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first World-type player in ID order, or null when there is none.
        /// </summary>
        public FSimPlayer GetWorldPlayer()
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if (mPlayers[i].IsWorld)
                {
                    return mPlayers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first other non-World player in ID order that is not an ally of this player,
        /// or -1 when there is none.
        /// </summary>
        public int GetEnemyPlayerID(FSimPlayer player)     // Use only in single player games. It is not dealing with multiple enemy situations
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if ((mPlayers[i].IsWorld == false) && (mPlayers[i] != player) && (!mPlayers[i].IsAlly(player)))
                {
                    return mPlayers[i].ID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as GetEnemyPlayerID, returning the player itself.
        /// </summary>
        public FSimPlayer GetEnemyPlayer(FSimPlayer player)
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if ((mPlayers[i].IsWorld == false) && (mPlayers[i] != player) && (!mPlayers[i].IsAlly(player)))
                {
                    return mPlayers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Ends the game in favour of the opponents of the conceding player, and returns false only
        /// for an unknown ID. The cause is set to Concession first. If the player's crystal is
        /// already at zero, a game-over trigger is tried, with GameOver as the fallback. Otherwise
        /// a concede chat line is queued and the crystal is destroyed, which ends the game through
        /// the normal crystal path.
        /// </summary>
        public bool Concede(int playerID)
        {
            FSimPlayer concedingPlayer = null;
            FSimPlayer enemy = null;
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if (mPlayers[i].ID == playerID)
                {
                    concedingPlayer = mPlayers[i];
                    break;
                }
            }

            if (concedingPlayer != null)
            {
                // Set before any other end-of-game work, so Concession is the cause that sticks.
                CauseOfGameEnd = GameEndCause.Concession;
                // The first player whose alliance toward the conceding player is Enemy is passed
                // as the damage source. It can stay null when there is none.
                for (int i = 0; i < mPlayers.Count; i++)
                {
                    if (mPlayers[i].GetAlliance(concedingPlayer) == FSimPlayer.Alliances.Enemy)
                    {
                        enemy = mPlayers[i];
                        break;
                    }
                }

                // concedingPlayer's crystal is already KO'd
                if (concedingPlayer.CrystalHitpoints <= 0)
                {
                    // With the crystal already destroyed, no further damage is dealt: a matching
                    // game-over trigger ends the game, or GameOver marks this player as the loser.
                    if (DoPlayerConcede(playerID) == false)
                    {
                        GameOver(concedingPlayer, false);
                    }
                    return true;
                }

                // The faction-based chat key falls back to "Concede.Faction000" when the player's
                // faction ID is not found.
                string concedeString = "Concede.Faction000";
                FSimFaction concedeFaction = FSimFactionManager.GetFactionByDBID(concedingPlayer.FactionID);
                if (concedeFaction != null)
                {
                    concedeString = "Concede." + concedeFaction.Name;
                }

                AddVisCommand(new FVisCommandChat(concedingPlayer.ID, concedeString, false, true));

                // KO the crystal, which ends the game.
                concedingPlayer.TakeCrystalDamage(9999, enemy);
                // The damage is applied twice on purpose; the existing comment marks the second
                // call as acceptable.
                concedingPlayer.TakeCrystalDamage(9999, enemy); // twice is ok.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for a game-over trigger in which the conceding player loses, and then for one in
        /// which their enemy wins. It invokes the trigger only if it is active, and returns whether
        /// a trigger ran successfully.
        /// </summary>
        protected bool DoPlayerConcede(int playerID)
        {
            FSimPlayer concedingPlayer = GetPlayer(playerID);
            if (Triggers == null || concedingPlayer == null)
            {
                return false;
            }

            FSimTrigger t = Triggers.FindGameOverTrigger(concedingPlayer, false);
            if (t == null)
            {
                FSimPlayer enemy = GetEnemyPlayer(concedingPlayer);
                if (enemy != null)
                {
                    t = Triggers.FindGameOverTrigger(enemy, true);
                }
            }

            return t != null && t.IsActive && t.Invoke(this, true);
        }

        /// <summary>
        /// Starts play in a fixed order: each player with the starting player ID, then each AI2,
        /// then a first trigger pass. It then sends each human player a public log entry holding
        /// their deck, a copy of their hand, and their opponent's faction ID and powers.
        /// </summary>
        public void StartGame(int startingPlayerID)
        {
            FSim.Log("StartGame");
            StartingPlayerID = startingPlayerID;

            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].StartGame(startingPlayerID);
            }

            for (int i = 0; i < mPlayerAI2s.Count; i++)
            {
                mPlayerAI2s[i].OnStartGame();
            }

            // Run the first triggers only after the entire state of the board is known and sensible.
            if (mTriggers != null)
            {
                // The first trigger pass runs only after every player and AI2 has started, so
                // triggers see a complete board.
                mTriggers.OnEndStep();
            }

            // Send public log events
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if (mPlayers[i].IsHuman)
                {
                    FSimDeck playerDeck = null;
                    List<FSimCard> handCards = new List<FSimCard>();
                    if (mPlayers[i].Piles != null)
                    {
                        playerDeck = mPlayers[i].Piles.Deck;
                        for (int j = 0; j < mPlayers[i].Piles.Hand.Count; j++)
                        {
                            handCards.Add(mPlayers[i].Piles.Hand[j]);
                        }
                    }

                    // The opponent is the first player in ID order that is an enemy of this human.
                    // Without one, the entry uses faction ID -1 and an empty powers list.
                    FSimPlayer opponent = null;
                    for (int o = 0; o < mPlayers.Count; o++)
                    {
                        if (mPlayers[o].IsEnemy(mPlayers[i].ID))
                        {
                            opponent = mPlayers[o];
                            break;
                        }
                    }

                    int opponentFactionID = -1;
                    List<FSimCard> lairCards = new List<FSimCard>();
                    if (opponent != null)
                    {
                        opponentFactionID = opponent.FactionID;

                        if (opponent.Piles != null)
                        {
                            for (int j = 0; j < opponent.Piles.Powers.Count; j++)
                            {
                                lairCards.Add(opponent.Piles.Powers[j]);
                            }
                        }
                    }

                    FPublicLogEntryStartGame startEntry = new FPublicLogEntryStartGame(playerDeck, handCards, opponentFactionID, lairCards);
                    PublicLog(mPlayers[i].ID, startEntry);
                }
            }
        }

        /// <summary>
        /// Starts the turn of the given player. Coming out of pregame it first starts the game,
        /// sets Active, starts wave 0 if the map has waves, queues the post-load map command and
        /// runs it at once through Advance. For every turn it then resets the bucket and the turn
        /// timer, tells players and AI2s that the turn started, clears the AI2 command queue and
        /// raises TurnStartHandler.
        /// </summary>
        public void OnStartTurn(int turnPlayerID)
        {
            // Captured before the state changes, so the pregame-only substep scope below is still
            // used after the state becomes Active.
            bool inPregame = (State == States.PreGame);
            // Init these variables
            TurnPlayerHasIssuedCommand = false;

            // If this was before the game started, do the setup here.
            if (State == States.PreGame)
            {
                // The whole game start happens in one substep scope, popped before Advance runs.
                SubStepManager.Push(0f);
                try
                {
                    StartGame(turnPlayerID);

                    // Becoming Active here lets the Advance below run the queued post-load
                    // command.
                    State = States.Active;

                    // Waves start only on maps with a positive wave count. WaveIndex stays -1
                    // otherwise, which IncrementWave treats as no waves.
                    if (WaveCount > 0)
                    {
                        WaveIndex = 0;
                        for (int i = 0; i < mPlayers.Count; i++)
                        {
                            mPlayers[i].StartWave(WaveIndex);
                        }
                        UpdateAuras();
                    }

                    // The post-load map command is queued without an expected hash and executed at
                    // once by the Advance call below.
                    mPendingSimCommands.Enqueue(new FSimCommandEntry(new FSimCommandPostLoadMap(), null));
                }
                finally
                {
                    SubStepManager.Pop();
                }
                Advance();
            }

            // Only the first turn, right out of pregame, gets its own substep scope. It is closed
            // and its substeps handed out in the finally block.
            if (inPregame)
            {
                SubStepManager.Push(0f);
            }
            try
            {
                // The bucket left from the previous turn is read before the reset, because it sets
                // the bonus for an inactive player.
                Fix64 oldTurnPlayerBuckerRemaining = VisTimeBucket;
                VisTimeBucket = Fix64.Zero;
                VisTimeBucketBonusThisTurn = Fix64.Zero;
                FSimPlayer player = GetPlayer(turnPlayerID);
                if (player != null)
                {
                    if (player.InactiveLastTurn && TurnTimerEnabled)
                    {
                        // An inactive player gets the short turn plus last turn's bucket. For
                        // example, a bucket of 8 gives 15 + 8 = 23 seconds of remaining time, and
                        // 8 is recorded as the bonus that AddSimCommand later deducts. The bonus
                        // is clamped to between zero and cInactiveTurnMaxBucket.
                        VisTimeBucketBonusThisTurn = Fix64.Clamp(oldTurnPlayerBuckerRemaining, Fix64.Zero, cInactiveTurnMaxBucket);

                        TurnTimeRemaining = cInactivePlayerTurnTimer + oldTurnPlayerBuckerRemaining;

                        FCoreUtil.Log("FSimWorld.OnStartTurn - cInactivePlayerTurnTimer <" + cInactivePlayerTurnTimer.ToString() + ">  new TurnTimeRemaining = <" + TurnTimeRemaining + "> bucketTimeAdded = <" + VisTimeBucketBonusThisTurn + "> visTimeBucketRemaingOnTurnChange = <" + oldTurnPlayerBuckerRemaining + ">");

                    }
                    else
                    {
                        // An active player, or an unknown turn player, gets the full regular turn.
                        TurnTimeRemaining = RegularTurnTimer;
                        FCoreUtil.Log("FSimWorld.OnStartTurn - RegularTurnTimer <" + RegularTurnTimer.ToString() + ">  new TurnTimeRemaining = <" + TurnTimeRemaining + "> visTimeBucketRemaingOnTurnChange = <" + oldTurnPlayerBuckerRemaining + ">");

                    }
                }
                else
                {
                    TurnTimeRemaining = RegularTurnTimer;
                    FCoreUtil.Log("FSimWorld.OnStartTurn - RegularTurnTimer <" + RegularTurnTimer.ToString() + ">  new TurnTimeRemaining = <" + TurnTimeRemaining + "> visTimeBucketRemaingOnTurnChange = <" + oldTurnPlayerBuckerRemaining + ">");

                }
                ActionTimeElapsed = Fix64.Zero;

                // Players react first, then AI2s, so an AI sees the turn already set up.
                foreach (FSimPlayer p in Players)
                {
                    p.OnStartTurn(turnPlayerID);
                }

                // Give any local AIs a chance to jump in before any idleness starts.
                for (int i = 0; i < mPlayerAI2s.Count; i++)
                {
                    mPlayerAI2s[i].OnStartTurn(turnPlayerID);
                }
                // Reset the queued AI2 commands for the new turn.
                mAI2Commands.Clear();
                // AI2 commands left over from the previous turn are dropped.
                mAI2CommandIndex = 0;


                if (TurnStartHandler != null)
                {
                    TurnStartHandler(turnPlayerID);
                }
            }
            finally
            {
                // Only when a scope was opened above: close it and hand the queued substeps to the
                // vis side.
                if (inPregame)
                {
                    SubStepManager.Pop();
                    TransferQueuedSubsteps();
                }
            }
            
        }
        /// <summary>
        /// Hands the substeps queued on the manager to the vis side, stamped with the current step
        /// number. It does nothing until every scope has been popped, and on a server
        /// AddVisSubStepData drops them.
        /// </summary>
        private void TransferQueuedSubsteps()
        {
            if (!SubStepManager.IsStackEmpty())
            {
                return;
            }
            // The manager's queued substeps are collected only once the stack is empty.
            List<FSubStep> steps = SubStepManager.GetQueuedSubsteps();

            for (int i = 0; i < steps.Count; i++)
            {
                FSubStep step = steps[i];
                step.SimStepNumber = mStepNumber;
                AddVisSubStepData(step);
            }
        }

        /// <summary>
        /// Ends a turn for the given player: AI2s first, then the players, then TurnEndHandler.
        /// </summary>
        public void OnEndTurn(int turnPlayerID)
        {

            for (int i = 0; i < mPlayerAI2s.Count; i++)
            {
                mPlayerAI2s[i].OnEndTurn(turnPlayerID);
            }

            // Do this only after the AI is done.
            foreach (FSimPlayer p in Players)
            {
                p.OnEndTurn(turnPlayerID);
            }

            if (TurnEndHandler != null)
            {
                TurnEndHandler(turnPlayerID);
            }
        }

        /// <summary>
        /// Ends the turn only when the caller is the current turn player, logging an error and
        /// returning false otherwise. It then runs end-of-turn work and starts the next turn inside
        /// a substep barrier, because starting the next turn can end the game and queue victory
        /// visuals.
        /// </summary>
        public bool EndTurn(int playerID)
        {
            FSimPlayer turnPlayer = TurnPlayer;
            if (turnPlayer == null)
            {
                FSim.Error("Turn player is invalid when EndTurn command is trying to process.");
                return false;
            }

            if (TurnPlayerID != playerID)
            {
                FSim.Error("TurnPlayerID=" + TurnPlayerID + " when EndTurn command for ID=" + playerID + " is trying to process.");
                return false;
            }


            OnEndTurn(turnPlayer.ID);

            // A barrier scope keeps the visuals of a game ending during the turn change apart from
            // the earlier work. The finally block pops it even if starting the turn throws.
            SubStepManager.PushBarrier();   //  StartNextPlayerTurn can call EndGame and Victory Firework stuff
            try
            {
                return StartNextPlayerTurn();
            }
            finally
            {
                SubStepManager.Pop_PushBarrier();
            }
        }

        /// <summary>
        /// Finds the next human or AI player and starts their turn. If that fails, the turn player
        /// is set to -1 and false is returned.
        /// </summary>
        public bool StartNextPlayerTurn()
        {
            bool looped = false;
            // Wrapping past the last player increments RoundCount inside FindNextTurnPlayerID.
            int newTurnPlayerID = FindNextTurnPlayerID(TurnPlayerID, out looped);
            FSimPlayer newPlayer = GetPlayer(newTurnPlayerID);
            if (newPlayer == null)
            {
                FSim.Error("NextTurnPlayer is null when StartNextPlayerTurn with TurnPlayerID=" + TurnPlayerID + ".");
                TurnPlayerID = -1;
                return false;
            }
            StartPlayerTurn(newTurnPlayerID);
            return true;
        }

        /// <summary>
        /// Sets the new turn player and counts the turn, then queues a new turn player vis command
        /// with the time left from the turn that is ending. OnStartTurn then resets the timers for
        /// the new turn.
        /// </summary>
        public void StartPlayerTurn(int nextTurnPlayerID)
        {
            int oldTurnPlayerID = TurnPlayerID;

            TurnPlayerID = nextTurnPlayerID;
            TurnCount++;

            SubStepManager.Push(0f);
            try
            {
                // Read before OnStartTurn resets the timer, so the vis command shows how much time
                // the previous turn had left.
                Fix64 visTimeRemainingForTurnChange = TurnTimeRemaining;
                AddVisCommand(new FVisCommandNewTurnPlayer(oldTurnPlayerID, TurnPlayerID, RoundCount, visTimeRemainingForTurnChange));
            }
            finally
            {
                SubStepManager.Pop();
            }

            // This should occur after the turn player is set and vis command is set.
            OnStartTurn(TurnPlayerID);
        }

        // Turn mechanics
        public int FindNextTurnPlayerID()
        {
            // Wrapping past the last player also increments RoundCount here, so calling this to
            // look ahead changes the round count.
            bool looped = false;
            return FindNextTurnPlayerID(TurnPlayerID, out looped);
        }

        /// <summary>
        /// Walks forward from the current player, or from 0 when the current ID is not valid,
        /// wrapping at the end of the list. It returns the first human or AI player, so World
        /// players never take turns. Each wrap increments RoundCount and sets looped. With IDs 0
        /// World, 1 Human and 2 AI, current 2 wraps to 0, skips World and returns 1, with the round
        /// count raised by one. If no player qualifies, the current ID is returned.
        /// </summary>
        protected int FindNextTurnPlayerID(int currentPlayerID, out bool looped)
        {
            int start = 0;
            if (GetPlayer(currentPlayerID) != null)
            {
                start = currentPlayerID;
            }

            int playerID = start;
            looped = false;
            do
            {
                playerID++;
                if (playerID >= mPlayers.Count)
                {
                    playerID = 0;
                    looped = true;
                    RoundCount++;
                }
                // Only human and AI players take turns. World players and any other type are
                // skipped.
                if (mPlayers[playerID].IsHuman || mPlayers[playerID].IsAI)
                {
                    return mPlayers[playerID].ID;
                }

            } while (playerID != start);

            return currentPlayerID;
        }

        /// <summary>
        /// Compares IDs only. It is true when the turn player's ID is higher than the given
        /// player's, matching turns that run in ID order within a round.
        /// </summary>
        public bool HasPlayerGoneThisRound(int playerID)
        {
            if (TurnPlayerID > playerID)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fails with false for an unknown player or one without piles. Otherwise it returns the
        /// result of the pile mulligan.
        /// </summary>
        public bool Mulligan(int playerID)
        {
            FSimPlayer player = GetPlayer(playerID);
            if (player == null || player.Piles == null)
            {
                return false;
            }

            return player.Piles.Mulligan();
        }

        /// <summary>
        /// Needs DiscardAllowed from the map rules. A successful discard is followed by drawing one
        /// replacement card; a failed discard draws nothing.
        /// </summary>
        public bool Discard(int playerID, int cardID)
        {
            if (DiscardAllowed == false)
            {
                return false;
            }

            FSimPlayer player = GetPlayer(playerID);
            if (player == null || player.Piles == null)
            {
                return false;
            }

            if (player.Piles.DiscardCard(cardID) == false)
            {
                return false;
            }

            int cardsDrawn;
            player.Piles.DrawCards(1, null, false, out cardsDrawn);

            return true;
        }

        /// <summary>
        /// Ends the game as out of sync. The cause is set first, and the state change to OOS runs
        /// the game-end path if the world was Active. OutOfSyncHandler then receives the failing
        /// step number and, during playback, the recorded sync step.
        /// </summary>
        public void SetOutOfSync(FSimSyncStep recordedSyncStep)
        {
            CauseOfGameEnd = GameEndCause.OutOfSync;
            State = States.OOS;

            if (OutOfSyncHandler != null)
            {
                OutOfSyncHandler(mStepNumber, recordedSyncStep);
            }
        }

        // Visual updates
        public void RealtimeUpdate(Fix64 elapsed)
        {
            // Pregame counts the pregame time and the bucket down even when the turn timer is
            // disabled, and returns before game time starts.
            if (IsPregame)
            {
                TurnTimeRemaining -= elapsed;
                VisTimeBucket -= elapsed;
                return;
            }

            // Game time counts from the end of pregame, in every state after that.
            GameTime += elapsed;

            // Timers run only once a turn player is set. The turn time and bucket also need the
            // timer enabled, while the action time always counts.
            if (TurnPlayerID >= 0)
            {
                if (TurnTimerEnabled)
                {
                    TurnTimeRemaining -= elapsed;
                    VisTimeBucket -= elapsed;
                }
                ActionTimeElapsed += elapsed;
            }

            // Update AI2
            if (IsActive && TurnPlayer != null)
            {
                // Only the turn player's AI2 gets realtime updates, and only while the game is
                // Active.
                mPlayerAI2s[TurnPlayer.ID].RealtimeUpdate(elapsed);
            }
        }

        /// <summary>
        /// True once the enabled turn timer has reached zero. A disabled timer never expires.
        /// </summary>
        public bool HasTurnTimerExpired
        {
            get
            {
                if (!TurnTimerEnabled)
                {
                    return false;
                }

                if (TurnTimeRemaining <= Fix64.Zero)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Marks the game won or lost from the reference player's point of view. The state changes
        /// only if SetWinnersAndLosers did the work, so a second call once the game has ended does
        /// nothing.
        /// </summary>
        public void GameOver(FSimPlayer referencePlayer, bool win)
        {
            if (SetWinnersAndLosers(referencePlayer, win))
            {
                CauseOfGameEnd = GameEndCause.Victory;
                State = States.GameOver;
            }
        }

        /// <summary>
        /// Gives every player a result and a victory or loss sequence vis command that waits for
        /// the GameOver.UnitsIdle event. Players allied with the reference share its outcome, and
        /// all others get the opposite. Returns false without changes once the game has ended.
        /// </summary>
        public bool SetWinnersAndLosers(FSimPlayer referencePlayer, bool win)
        {
            if (IsDone)
            {
                return false;         // guards against double calls
            }

            // Both sequences receive the same two target lists: the units allied with the
            // reference player first, then the units that are its enemies.
            List<List<FSimID>> sequenceTargets = new List<List<FSimID>>();

            List<FSimID> allyUnitIDs = new List<FSimID>();
            List<FSimID> enemyUnitIDs = new List<FSimID>();

            List<FSimUnit> allyUnits = new List<FSimUnit>();
            GetUnitsByAlliance(referencePlayer, FSimPlayer.Alliances.Ally, allyUnits);
            allyUnitIDs = allyUnits.ToSimIDs();


            List<FSimUnit> enemyUnits = new List<FSimUnit>();
            GetUnitsByAlliance(referencePlayer, FSimPlayer.Alliances.Enemy, enemyUnits);
            enemyUnitIDs = enemyUnits.ToSimIDs();

            sequenceTargets.Add(allyUnitIDs);
            sequenceTargets.Add(enemyUnitIDs);

            for (int i = 0; i < NumberPlayers; i++)
            {
                FSimPlayer player = GetPlayer(i);
                if (player != null)
                {
                    // With win set, players allied with the reference win and all others lose;
                    // with win cleared the outcomes are swapped.
                    if (referencePlayer.IsAlly(i))
                    {
                        if (win)
                        {
                            player.SetGameResult(FSimPlayer.GameResults.Won);
                            FVisCommandSequence visCommand = new FVisCommandSequence("Game.Default.Victory", -1, sequenceTargets, i);
                            visCommand.SetWaitData(FSimID.Invalid, "GameOver.UnitsIdle");
                            AddVisCommand(visCommand);
                        }
                        else
                        {
                            player.SetGameResult(FSimPlayer.GameResults.Lost);
                            FVisCommandSequence visCommand = new FVisCommandSequence("Game.Default.Loss", -1, sequenceTargets, i);
                            visCommand.SetWaitData(FSimID.Invalid, "GameOver.UnitsIdle");
                            AddVisCommand(visCommand);
                        }
                    }
                    else
                    {
                        if (win)
                        {
                            player.SetGameResult(FSimPlayer.GameResults.Lost);
                            FVisCommandSequence visCommand = new FVisCommandSequence("Game.Default.Loss", -1, sequenceTargets, i);
                            visCommand.SetWaitData(FSimID.Invalid, "GameOver.UnitsIdle");
                            AddVisCommand(visCommand);
                        }
                        else
                        {
                            player.SetGameResult(FSimPlayer.GameResults.Won);
                            FVisCommandSequence visCommand = new FVisCommandSequence("Game.Default.Victory", -1, sequenceTargets, i);
                            visCommand.SetWaitData(FSimID.Invalid, "GameOver.UnitsIdle");
                            AddVisCommand(visCommand);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a complete save to a new file with the savegame root tag and the given
        /// compression.
        /// </summary>
        public void Save(string filename, bool includeData, FSavegameCompressionMode compressionMode)
        {
            using (FSavegameWriter sw = new FSavegameWriter(filename, cSavegameRootTag, compressionMode))
            {
                Save(sw, includeData);
            }
        }

        /// <summary>
        /// Writes a save into an existing binary writer. StartRecordGame passes disposeWriter
        /// false, so its record stream stays open for the steps that follow.
        /// </summary>
        public void Save(FBinWriter binWriter, bool includeData, bool disposeWriter, FSavegameCompressionMode compressionMode)
        {
            using (FSavegameWriter sw = new FSavegameWriter(binWriter, disposeWriter, cSavegameRootTag, compressionMode))
            {
                Save(sw, includeData);
            }
        }

        /// <summary>
        /// Layout: a flag saying whether data files follow, the data files if so, a ClientInfo
        /// chunk holding a presence flag and any client data, and then the world itself through
        /// FSaveRef. Load reads the same sequence back.
        /// </summary>
        public void Save(FSavegameWriter writer, bool includeData)
        {
            writer.Write(includeData);
            if (includeData)
            {
                FSim.SaveDataFiles(writer);
            }

            // The chunk is always written, even without a callback, so readers of versions with
            // client info can rely on it being there.
            writer.BeginChunk("ClientInfo");
            if (SaveClientInfoCallback != null)
            {
                writer.Write(true);
                SaveClientInfoCallback(writer);
            }
            else
            {
                writer.Write(false);
            }
            writer.EndChunk("ClientInfo");

            // The world is written as a save reference through FSaveRef, which handles the
            // per-type version.
            FSaveRef.WriteRef(writer, this);
        }

        /// <summary>
        /// Writes the world's saved fields in a fixed order that LoadInternal reads back one for
        /// one. Add new fields at the end together with a version-gated read, because moving a
        /// write breaks every save after it.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            writer.WriteEnum(State);
            writer.Write(MapName);
            writer.Write(Difficulty);
            writer.Write(SceneName);

            // Map, players and collections are written as references, so objects shared between
            // them are stored once.
            FSaveRef.WriteRef<FSimMap>(writer, mMap);

            FSaveRef.WriteRefList<FSimPlayer>(writer, mPlayers);
            writer.Write(StartingPlayerID);
            writer.Write(TurnPlayerID);
            writer.Write(TurnCount);
            writer.Write(RoundCount);

            FSaveRef.WriteRef<FSimUnitCollection>(writer, mUnits);
            writer.Write(mNextUnitID);
            FSaveRef.WriteRefList<FSimUnit>(writer, mSearchableUnits);
            FSaveRef.WriteRefList<FSimUnit>(writer, mUnitsToRemove);
            FSaveRef.WriteRefList<FSimUnit>(writer, mLimboUnits);

            FSaveRef.WriteRef<FSimCardCollection>(writer, mCards);
            writer.Write(mNextCardID);

            FSaveRef.WriteRef<FSimGearCollection>(writer, mGears);
            writer.Write(mNextGearID);

            writer.Write(HandLimit);
            writer.Write(StartingHandSize);
            writer.Write(StartingDraw);
            writer.Write(DrawNumber);
            writer.Write(DrawBurn);

            writer.Write(SpawnExpansionVisualDelay);
            writer.Write(SpawnExpansionVisualLastTime);

            writer.Write(DiscardAllowed);
            writer.Write(MulliganAllowed);
            writer.Write(IgnoreTimerOverride);

            writer.Write(Player2Starts);
            writer.Write(StartingMana);
            writer.Write(StartingPlayerManaPenalty);
            writer.Write(OvertimeRound);
            writer.Write(OvertimeIncrementMana);
            writer.Write(OvertimeMaximumMana);

            writer.Write(ManaPerTurn);
            writer.Write(MaximumMana);
            writer.Write(PopCap);

            FSaveRef.WriteRef<FSimTriggerManager>(writer, mTriggers);

            // Pending commands are saved, so a loaded world continues with commands that were
            // already queued.
            FSaveRef.WriteRefQueue<FSimCommandEntry>(writer, mPendingSimCommands);
            writer.Write(mStepNumber);

            // Saves the random state itself, not only the seed, so a loaded game continues the
            // same random stream.
            Random.Save(writer.BinWriter);
            writer.Write(InitialRandomSeed);

            writer.Write(GameGuid);

            writer.Write(RegularTurnTimer);
            writer.Write(OriginalTurnTimer);
            writer.Write(CurrentTurnTimer);

            writer.Write(CheatsEnabled);
            writer.Write(GameTime);
            writer.Write(TurnTimeRemaining);
            writer.Write(ActionTimeElapsed);
            writer.Write(WaveCount);
            writer.Write(WaveIndex);
            writer.Write(VictoryPoints);
            writer.Write(RoundLimit);
            writer.Write(VictoryPointsUnitTag);
            writer.Write(VictoryPointsForBounty);
            writer.Write(VictoryPointsForDamage);
            writer.Write(VictoryPointsForMana);
            writer.Write(SkipIntroVS);
            writer.Write(SyncStatusPanelSide);

            // The AI2 list comes last; LoadInternal reads it last for version 6 and later.
            FSaveRef.WriteRefList<FSimPlayerAI2>(writer, mPlayerAI2s);
        }

        /// <summary>
        /// Reads a save file written by Save(string, ...).
        /// </summary>
        public void Load(string filename)
        {
            using (FSavegameReader sr = new FSavegameReader(filename, cSavegameRootTag))
            {
                Load(sr);
            }
        }

        /// <summary>
        /// Reads a save from an existing binary reader. LoadRecordGame uses this to restore the
        /// world stored at the start of a record.
        /// </summary>
        public void Load(FBinReader binReader, bool disposeReader = false)
        {
            using (FSavegameReader sr = new FSavegameReader(binReader, disposeReader, cSavegameRootTag))
            {
                Load(sr);
            }
        }

        /// <summary>
        /// Mirror of Save: the data file flag and files, the ClientInfo chunk for versions that
        /// have one, and then the world itself.
        /// </summary>
        public void Load(FSavegameReader reader)
        {
            bool hasData = reader.ReadBool();
            if (hasData)
            {
                FSim.LoadDataFiles(reader);
            }

            // The version recorded for FSimWorld in this save decides which optional parts are
            // present.
            int version = reader.GetVersion(typeof(FSimWorld));

            if (version >= cClientInfoVersion)
            {
                reader.BeginChunk("ClientInfo");
                bool hasClientInfo = reader.ReadBool();
                // With a callback the client data is read and the chunk closed; without one the
                // rest of the chunk is skipped, so the world that follows is still read from the
                // right place.
                if (hasClientInfo)
                {
                    if (LoadClientInfoCallback != null)
                    {
                        LoadClientInfoCallback(reader);
                        reader.EndChunk("ClientInfo");
                    }
                    else
                    {
                        reader.SkipRestOfChunk("ClientInfo");
                    }
                }
                else
                {
                    reader.EndChunk("ClientInfo");
                }
            }

            // Fills this instance from the saved reference instead of creating a new world.
            FSaveRef.ReadRefIntoInstance(reader, this);
        }

        /// <summary>
        /// Reads the fields in the order SaveInternal writes them, using the saved version to skip
        /// fields older saves lack and to supply defaults for them. Some fields, for example
        /// DiscardAllowed before version 13, keep the object's current value instead of a default.
        /// Derived objects, the pather, Sync and Random, are rebuilt rather than read.
        /// </summary>
        public void LoadInternal(FSavegameReader reader)
        {
            int version = reader.GetVersion(typeof(FSimWorld));

            // Assigned through the State setter, so StateChangeHandler fires, and a world that was
            // Active before loading runs the game-end path if the saved state differs.
            State = reader.ReadEnum(States.None);
            MapName = reader.ReadString();

            // Saves before version 12 have no difficulty field and get "Normal".
            if (version >= 12)
            {
                Difficulty = reader.ReadString();
            }
            else
            {
                Difficulty = "Normal";
            }

            SceneName = reader.ReadString();

            mMap = FSaveRef.ReadRef<FSimMap>(reader);
            // The pather is not saved; it is rebuilt from the loaded map.
            mPather = new FSimPather(mMap);

            mPlayers = FSaveRef.ReadRefList<FSimPlayer>(reader);
            // Saves before version 15 hold an older player AI list here. It is read only to keep
            // the stream aligned, and then discarded.
            if (version < 15)
            {
                // Older saves stored the old player AIs here.
                FSaveRef.ReadRefList<FSimPlayerAI>(reader);
            }

            if (version >= 21)
            {
                StartingPlayerID = reader.ReadInt();
            }
            else
            {
                StartingPlayerID = -1;
            }

            TurnPlayerID = reader.ReadInt();
            TurnCount = reader.ReadInt();
            RoundCount = reader.ReadInt();

            mUnits = FSaveRef.ReadRef<FSimUnitCollection>(reader);
            mNextUnitID = reader.ReadInt();
            mSearchableUnits = FSaveRef.ReadRefList<FSimUnit>(reader);
            mUnitsToRemove = FSaveRef.ReadRefList<FSimUnit>(reader);
            // Before version 20 limbo units are not in the save, and the list keeps its current
            // contents.
            if (version >= 20)
            {
                mLimboUnits = FSaveRef.ReadRefList<FSimUnit>(reader);
            }

            mCards = FSaveRef.ReadRef<FSimCardCollection>(reader);
            mNextCardID = reader.ReadInt();

            mGears = FSaveRef.ReadRef<FSimGearCollection>(reader);
            mNextGearID = reader.ReadInt();

            HandLimit = reader.ReadInt();
            StartingHandSize = reader.ReadInt();
            if (version >= 19)
            {
                StartingDraw = reader.ReadBool();
            }
            else
            {
                StartingDraw = true;
            }
            DrawNumber = reader.ReadInt();
            DrawBurn = reader.ReadBool();

            // Before this version the spawn expansion timings are not in the save, and the current
            // values are kept.
            if (version >= cSpawnVisualExpansionDelayTimeVersion)
            {
                SpawnExpansionVisualDelay = reader.ReadFloat();
                SpawnExpansionVisualLastTime = reader.ReadFloat();
            }

            if (version >= cDiscardAllowedVersion)
            {
                DiscardAllowed = reader.ReadBool();
                MulliganAllowed = reader.ReadBool();
            }
            if (version >= cIgnoreTimerOverrideVersion)
            {
                IgnoreTimerOverride = reader.ReadBool();
            }

            if (version >= 7)
            {
                Player2Starts = reader.ReadBool();
            }

            StartingMana = reader.ReadInt();
            if (version >= 21)
            {
                StartingPlayerManaPenalty = reader.ReadInt();
            }
            else
            {
                StartingPlayerManaPenalty = 0;
            }

            if (version >= 22)
            {
                OvertimeRound = reader.ReadInt();
            }
            else
            {
                OvertimeRound = -1;
            }
            if (version >= 24)
            {
                OvertimeIncrementMana = reader.ReadBool();
                OvertimeMaximumMana = reader.ReadBool();
            }
            else
            {
                OvertimeIncrementMana = false;
                OvertimeMaximumMana = false;
            }

            // ManaPerTurn is read only from version 2 on; earlier saves keep the current value.
            if (version >= 2)
            {
                ManaPerTurn = reader.ReadInt();
            }
            MaximumMana = reader.ReadInt();
            PopCap = reader.ReadInt();

            mTriggers = FSaveRef.ReadRef<FSimTriggerManager>(reader);

            // Version 0 saves store pending commands as a count followed by raw net commands, each
            // queued without an expected hash.
            if (version < 1)
            {
                int numPending = reader.ReadInt();
                for (int i = 0; i < numPending; i++)
                {
                    FSimCommand command = FSimCommand.CreateFromNet(reader);
                    mPendingSimCommands.Enqueue(new FSimCommandEntry(command, null));
                }
            }
            else
            {
                mPendingSimCommands = FSaveRef.ReadRefQueue<FSimCommandEntry>(reader);
            }

            mStepNumber = reader.ReadInt();

            // A fresh Sync is created, and Random is built on it with seed -1, then overwritten by
            // the saved random state.
            Sync = new FSimSync(this);
            Random = new FSimSyncedRandom(Sync, -1, "SimWorld");
            Random.Load(reader.BinReader);
            InitialRandomSeed = reader.ReadInt();

            GameGuid = reader.ReadGuid();

            RegularTurnTimer = reader.ReadFix64();
            if (version >= 3)
            {
                OriginalTurnTimer = reader.ReadFix64();
            }
            else
            {
                OriginalTurnTimer = RegularTurnTimer;
            }
            // Saves before version 23 have no current turn timer and use the regular one.
            if (version > 22)
            {
                CurrentTurnTimer = reader.ReadFix64();
            }
            else
            {
                CurrentTurnTimer = RegularTurnTimer;
            }

            CheatsEnabled = reader.ReadBool();
            GameTime = reader.ReadFix64();
            TurnTimeRemaining = reader.ReadFix64();

            if (version >= cActionTimeElapsedVersion)
            {
                ActionTimeElapsed = reader.ReadFix64();
            }

            if (version >= 4)
            {
                WaveCount = reader.ReadInt();
                WaveIndex = reader.ReadInt();
                VictoryPoints = reader.ReadBool();
            }
            else
            {
                WaveCount = 0;
                WaveIndex = -1;
                VictoryPoints = false;
            }
            if (version >= 10)
            {
                RoundLimit = reader.ReadInt();
            }
            else
            {
                RoundLimit = -1;
            }
            if (version >= 5)
            {
                VictoryPointsUnitTag = reader.ReadString();
                VictoryPointsForBounty = reader.ReadBool();
            }
            else
            {
                VictoryPointsUnitTag = "";
                VictoryPointsForBounty = false;
            }
            if (version >= 8)
            {
                VictoryPointsForDamage = reader.ReadBool();
            }
            else
            {
                VictoryPointsForDamage = false;
            }
            if (version >= 9)
            {
                VictoryPointsForMana = reader.ReadBool();
            }
            else
            {
                VictoryPointsForMana = false;
            }

            if (version >= 16)
            {
                SkipIntroVS = reader.ReadBool();
            }
            else
            {
                SkipIntroVS = false;
            }
            if (version >= 18)
            {
                SyncStatusPanelSide = reader.ReadBool();
            }
            else
            {
                SyncStatusPanelSide = false;
            }

            // Between versions 6 and 14 an extra flag precedes the AI2 list and is read and
            // discarded.
            if (version >= 6)
            {
                if (version < 15)
                {
                    reader.ReadBool();
                }
                mPlayerAI2s = FSaveRef.ReadRefList<FSimPlayerAI2>(reader);
            }
            else
            {
                // Saves before version 6 have no AI2 list, so one AI2 is created for each player,
                // keeping the two lists parallel.
                for (int i = 0; i < mPlayers.Count; i++)
                {
                    mPlayerAI2s.Add(new FSimPlayerAI2());
                    mPlayerAI2s[i].SetPlayer(mPlayers[i]);
                }
            }
        }

        /// <summary>
        /// Starts writing a record game to a file. It needs at least one executed step and no
        /// recording already running, and throws InvalidOperationException otherwise. It writes the
        /// header (tag, record version, build number, compression mode) followed by a full save of
        /// the world. Advance then appends one command and sync step per step.
        /// </summary>
        public void StartRecordGame(string filename, bool includeData, FSavegameCompressionMode compressionMode)
        {
            // A record can start only after the first step has run, so the embedded save already
            // contains the started game.
            if (mStepNumber < 1)
            {
                throw new InvalidOperationException("Can't start record game til step 1");
            }

            if (mRecordGameWriter != null)
            {
                throw new InvalidOperationException("Game already recording.");
            }

            mRecordGameWriter = FBinWriter.CreateForFile(filename);
            mRecordGameCompressionMode = compressionMode;
            mRecordGameWriter.WriteTag(cRecordGameRootTag);
            mRecordGameWriter.Write(cRecordGameVersion);
            mRecordGameWriter.Write(FSim.CoreBuildNumber);
            mRecordGameWriter.Write((int)mRecordGameCompressionMode);

            // The writer is not disposed by the save, so it stays open for the step data Advance
            // appends.
            Save(mRecordGameWriter, includeData, false, compressionMode);

            // Save out all the data in case we crash.
            mRecordGameWriter.Stream.Flush();
        }

        /// <summary>
        /// Closes the record file and clears the writer, which ends recording. A second call does
        /// nothing.
        /// </summary>
        public void StopRecordGame()
        {
            if (mRecordGameWriter != null)
            {
                mRecordGameWriter.Dispose();
                mRecordGameWriter = null;
            }
        }

        /// <summary>
        /// Closes the playback reader and resets the version and build number. The state becomes
        /// Stopped rather than None, so IsPlayingRecordGame stays true. It does nothing when no
        /// reader is open.
        /// </summary>
        public void StopRecordGamePlayback()
        {
            if (mRecordGameReader != null)
            {
                mRecordGameReader.Dispose();
                mRecordGameReader = null;
                mRecordGamePlaybackVersion = -1;
                mRecordGamePlaybackBuildNumber = -1;

                // Set only when a reader was open, so a world that never played a record stays in
                // None.
                mPlaybackState = PlaybackStates.Stopped;
            }
        }

        /// <summary>
        /// Opens a record game for playback. It throws InvalidOperationException while recording,
        /// and logs an error and returns if the file cannot be opened. It reads the header fields
        /// allowed by the record version, warns when the build differs, and loads the embedded
        /// world save. Commands are read later, one per Advance.
        /// </summary>
        public void LoadRecordGame(string filename, string friendlyName)
        {
            if (mRecordGameWriter != null)
            {
                throw new InvalidOperationException("Trying to play back when game is recording.");
            }

            mRecordGameReader = FBinReader.CreateForFile(filename);
            if (mRecordGameReader == null)
            {
                FSim.Error("Could not open record game: " + filename);
                return;
            }

            mRecordGameReader.ReadTag(cRecordGameRootTag);
            mRecordGamePlaybackVersion = mRecordGameReader.ReadInt();

            int buildNumber = -1;
            // A build mismatch only produces a warning; playback continues, and a difference shows
            // up as an out-of-sync hash.
            if (mRecordGamePlaybackVersion > 0)
            {
                buildNumber = mRecordGameReader.ReadInt();
                if (buildNumber != FSim.CoreBuildNumber)
                {
                    FSim.Warning("Playing back record game made on build " + buildNumber + " but our build number is " + FSim.CoreBuildNumber);
                }
            }

            // Records of version 3 or older are read without compression.
            if (mRecordGamePlaybackVersion > 3)
            {
                mRecordGamePlaybackCompressionMode = (FSavegameCompressionMode)mRecordGameReader.ReadInt();
            }
            else
            {
                mRecordGamePlaybackCompressionMode = FSavegameCompressionMode.None;
            }

            // Playing is set before the save is loaded, so TurnTimerEnabled already reports false
            // while the world loads.
            mPlaybackState = PlaybackStates.Playing;
            RecordGameFriendlyName = friendlyName;

            Load(mRecordGameReader);
        }

        /// <summary>
        /// Hands the command to SendSimCommandHandler. Without a handler the command is dropped.
        /// </summary>
        public void SendSimCommand(FSimCommand command)
        {
            if (SendSimCommandHandler == null)
            {
                return;
            }
            SendSimCommandHandler(command);
        }

        /// <summary>
        /// Ends recording and playback and closes every AI2's threads. Call it when the world is
        /// discarded.
        /// </summary>
        public void Destroy()
        {
            StopRecordGame();
            StopRecordGamePlayback();

            foreach (FSimPlayerAI2 ai2 in mPlayerAI2s)
            {
                ai2.CloseThreads();
            }
        }

        /// <summary>
        /// Moves to the next wave and restarts every player on it, then refreshes auras. Nothing
        /// happens before waves started (WaveIndex -1) or on the last wave; with WaveCount 3 and
        /// WaveIndex 2 the call does nothing.
        /// </summary>
        public void IncrementWave()
        {
            if (WaveIndex < 0)
            {
                return;
            }

            if (WaveIndex + 1 >= WaveCount)
            {
                return;
            }

            FSim.Log("INC WAVE, CurrentWave=" + WaveIndex + ", WaveCount=" + WaveCount);

            WaveIndex++;
            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].StartWave(WaveIndex);
            }

            UpdateAuras();
        }

        /// <summary>
        /// Pre-increments, so the first ID handed out is 1. The counter is not part of the save.
        /// </summary>
        public int GetNextLocalCommandID()
        {
            mLocalCommandID++;
            return mLocalCommandID;
        }

        public void OnSimCommandExecuted(FSimCommand command)
        {
            if (SimCommandExecutedHandler != null)
            {
                SimCommandExecutedHandler(command);
            }
        }

        /// <summary>
        /// Overwrites the remaining turn time, for example with a value sent by a server, and logs
        /// the change.
        /// </summary>
        public void UpdateTurnTimeRemaining(Fix64 newTurnTimeRemaining)
        {
            TurnTimeRemaining = newTurnTimeRemaining;
            FCoreUtil.Log("FSimWorld.UpdateTurnTimeRemaining - UpdateTurnTimeRemaining <" + newTurnTimeRemaining.ToString() + ">  new TurnTimeRemaining = <" + TurnTimeRemaining + ">");

        }

        /// <summary>
        /// Adds time only while time remains, so a turn that has already run out is not brought
        /// back.
        /// </summary>
        public void AddTurnTimeRemaining(Fix64 time)
        {
            if (TurnTimeRemaining > Fix64.Zero)
            {
                TurnTimeRemaining += time;
                FCoreUtil.Log("FSimWorld.AddTurnTimeRemaining - add time <" + time.ToString() + ">  new TurnTimeRemaining = <" + TurnTimeRemaining + ">");

            }
        }

        /// <summary>
        /// Puts the world into PreGame and uses TurnTimeRemaining as the pregame countdown.
        /// RealtimeUpdate counts it down whether or not the turn timer is enabled.
        /// </summary>
        public void EnterPregame(Fix64 pregameTimer)
        {
            State = States.PreGame;
            TurnTimeRemaining = pregameTimer;

            FCoreUtil.Log("FSimWorld.EnterPregame - pregameTimer <" + pregameTimer.ToString() + ">  new TurnTimeRemaining = <" + TurnTimeRemaining + ">");

        }
        /// <summary>
        /// The pregame countdown is used only with more than one human player, counting
        /// secret-robot players as human.
        /// </summary>
        public bool ShouldUsePregameTimer()
        {
            if (GetNumberHumanPlayers(true) > 1)
            {
                return true;
            }
            return false;
        }

        public void PublicLog(int playerID, FPublicLogEntry entry)
        {
            if (PublicLogHandler != null)
            {
                PublicLogHandler(playerID, entry);
            }
        }
        /// <summary>
        /// Defers KO passives for one more level of nesting. Only the outermost push creates or
        /// clears the deferred list, so units deferred by outer levels are kept.
        /// </summary>
        public void KOPassiveStackPush()
        {
            if (KOPassiveStackPosition == 0)
            {
                if (CurrentDelayedKOPassiveUnitlList == null)
                {
                    CurrentDelayedKOPassiveUnitlList = new List<FSimUnit>();
                }
                CurrentDelayedKOPassiveUnitlList.Clear();
            }
            KOPassiveStackPosition++;

        }
        /// <summary>
        /// Closes one level of KO passive deferral. When the outermost level closes, the
        /// KO-triggered spells run for every deferred unit, over repeated passes until no new units
        /// are added. Every call must follow a matching KOPassiveStackPush.
        /// </summary>
        public void KOPassiveStackPop()
        {
            KOPassiveStackPosition--;

            if (KOPassiveStackPosition == 0)
            {
                // this loop calls KO passives for anything that died while the stack was pushed.
                while (CurrentDelayedKOPassiveUnitlList.Count > 0)
                { // invoke each unit once, then do it again if new one at end of list
                    // The list is copied and cleared before each pass, because CheckKODSpells can
                    // defer more units, which are then handled in the next pass.
                    List<FSimUnit> unitCopy = new List<FSimUnit>(CurrentDelayedKOPassiveUnitlList);
                    CurrentDelayedKOPassiveUnitlList.Clear();
                    for (int i = 0; i < unitCopy.Count; i++)
                    {
                        // Unit KO check spells for things that died earlier in this command.
                        FSimUnit unit = unitCopy[i];
                        if (unit != null)
                        {
                            CheckKODSpells(unit);
                        }
                    }
                }
            }
        }

    }
}
