/*
 * Runs one computer-controlled player's turns. RealtimeUpdate is driven each frame and steps
 * through a start delay, queued triggered plays, scripted always-play cards and one discard check.
 * It then hands this object to a single static background thread, whose DoThink loop calls
 * GetBestMoves. That search expands cloned FSimAIWorld states level by level with movesets from
 * GetBestPlays, scores them with BoardScorer, and backtracks the best chain into mAI2Commands.
 * RealtimeUpdate sends the queue head by head, OnSimCommandProcessed removes confirmed commands or
 * asks for a new search, and DoEndTurn starts the delayed end-turn command.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// LoadInternal reads each field group only when the stored version is at least the number that
    /// introduced it, 1 through 8. A save written at an older version therefore loads with the
    /// later fields left at their constructor or difficulty values.
    /// </summary>
    [SaveVersion(8)]
    public class FSimPlayerAI2 : ISaveRef
    {
        /// <summary>
        /// Pacing for a queued command. RealtimeUpdate turns the head command's value into the wait
        /// before the next send: Instant gives zero, Quick falls to the default of two, Medium a
        /// random value from three to five, and Slow four plus a random one to three. OnStartTurn
        /// also multiplies by the numeric value, from Instant 0 up to Slow 3.
        /// </summary>
        public enum PlayOnType {Instant, Quick, Medium, Slow}

        /// <summary>
        /// Queue entry produced by GetBestMoves and consumed by RealtimeUpdate and
        /// OnSimCommandProcessed. It carries the concrete command, how to pace it, and whether its
        /// success should start a fresh search.
        /// </summary>
        public class SimCommandWrapper
        {
            public FSimCommand simCommand;
            public PlayOnType playOnType = PlayOnType.Instant;
            /// <summary>
            /// When set and the command succeeds, OnSimCommandProcessed marks the turn for
            /// reprocessing, so RealtimeUpdate runs the search again on the board that resulted.
            /// This is honoured only while fewer than three reprocesses have happened this turn.
            /// </summary>
            public bool rerunSearchAfter = false;

            /// <summary>
            /// Picks a per-turn pacing for a SecretRobot player. A draw of 4 or more returns
            /// extraWeight, which favours the game-long pacing. Smaller draws are cast straight to
            /// the enum, so 1 gives Quick, 2 Medium and 3 Slow. Instant comes back only if it is
            /// passed in as extraWeight.
            /// </summary>
            public static PlayOnType GetRandomPlayOn(PlayOnType extraWeight)
            {
                int csTemporary = FRandom.Generic.RangeInt(1, 5);
                return csTemporary >= 4 ? extraWeight : (PlayOnType)csTemporary;
            }
        }

        // store how good each move is for our purposes (speed)
        public class WorldStep
        {
            /// <summary>
            /// A node of the search tree built by GetBestMoves: move is the moveset that was
            /// applied to previous.world to produce world. The root step has a null move and a null
            /// previous. GetCommandsFromWorldStep follows the previous links to rebuild the command
            /// chain.
            /// </summary>
            public FSimAIMoveset move;
            public FSimAIWorld world;
            public WorldStep previous;
            /// <summary>
            /// Board score of world as returned by the scorer when the step was created.
            /// GetBestMoves sorts candidates and BestSteps by it, highest first.
            /// </summary>
            public float score;
            /// <summary>
            /// Distance from the root: 0 for the starting world, otherwise the parent's depth plus
            /// one, as set in the constructor.
            /// </summary>
            public int depth;

            public WorldStep(FSimAIMoveset m, FSimAIWorld w, WorldStep p, float s)
            {
                move = m;
                world = w;
                previous = p;
                score = s;
                depth = (p != null ? (p.depth + 1) : 0);
            }

            /// <summary>
            /// Writes the step to log. With dumpPrevious, the ancestors are written first,
            /// recursively and without their worlds or scores, so the output reads from the root
            /// down to this step. dumpWorld and dumpScore add detail for this step only.
            /// </summary>
            public void Dump(string indentation, string indent, Action<string> log, bool dumpWorld, bool dumpPrevious,
                IFSimAIBoardScoring dumpScore)
            {
                if(dumpPrevious && previous != null)
                {
                    previous.Dump(indentation, indent, log, false, true, null);
                }

                log(indentation + "WorldStep depth:" + depth + " score:" + score.ToString("F2"));

                if(move != null)
                {
                    move.Dump(indentation + indent, indent, log);
                }
                else
                {
                    log(indentation + indent + "No moveset");
                }

                if(dumpWorld)
                {
                    if(world != null)
                    {
                        world.Dump(indentation + indent, indent, log);
                    }
                    else
                    {
                        log(indentation + indent + "World is null");
                    }
                }

                // The scorer receives the log delegate so it can write its own breakdown of the
                // score for this world.
                if(dumpScore != null)
                {
                    dumpScore.Score(world, log);
                }
            }
        }

        /// <summary>
        /// Score at which a board counts as won. GetBestMoves treats anything within 10 of it as a
        /// win, takes that step as best and ends the search at once.
        /// </summary>
        public const float GameOverWinScore = 9999999f;
        protected const int AttacksPerUnitPerStepLimit = 3;
        protected const int SpellsPerStepLimit = 3;
        protected const int MoveTargetsPerUnit = 2;
        protected const int AttackTargetsPerUnit = 3;

        /// <summary>
        /// Set by RealtimeUpdate when this AI takes the ThinkAI slot, and cleared by DoThink after
        /// GetBestMoves returns. While it is set, RealtimeUpdate, SetDifficulty and
        /// OnSimCommandProcessed return early. OnStartTurn clears it, which makes a running search
        /// leave its loop at the next check.
        /// </summary>
        public bool Thinking {get; protected set;}  // making a move right now
        /// <summary>
        /// True from the AI turn setup in OnStartTurn until the search is handed to the think
        /// thread. Every OnStartTurn call clears it first.
        /// </summary>
        public bool PreThinking {get; protected set;}
        /// <summary>
        /// One thread shared by every instance, created when the class is first used. It runs
        /// DoThink while StopThinking stays false and serves whichever AI is placed in ThinkAI.
        /// CloseThreads stops and drops it, and RealtimeUpdate builds a new one when it finds null.
        /// </summary>
        public static System.Threading.Thread ThinkThread = new System.Threading.Thread(DoThink);
        /// <summary>
        /// Hand-off slot between the game thread and the think thread. RealtimeUpdate fills it only
        /// when it is null, so a second AI waits its turn. DoThink runs that AI's search and then
        /// sets the slot back to null.
        /// </summary>
        public static FSimPlayerAI2 ThinkAI = null;
        /// <summary>
        /// Ends the DoThink loop when true. The constructor and the thread rebuild in
        /// RealtimeUpdate clear it; CloseThreads sets it.
        /// </summary>
        public static bool StopThinking = false;

        public FSimPlayer SimPlayer {get; protected set;}
        public FSimWorld SimWorld {get; protected set;}
        public FSimID SimID {get; protected set;}
        public int ID {get {return SimID.ID;}}

        /// <summary>
        /// Set when the player starts with crystal hitpoints above zero. SetPlayer only ever turns
        /// it on, while GetBestMoves recomputes it from the same test at the start of each search.
        /// </summary>
        public bool HasCrystalsAtStart {get; set;}
        /// <summary>
        /// Scripted cards from AlwaysPlay XML elements, each with a frequency and an offset.
        /// RealtimeUpdate walks them with mAlwaysPlayIndex, which OnStartTurn resets, and plays at
        /// most one per update.
        /// </summary>
        protected List<FSimAIPlayInstruction> mAlwaysPlay = new List<FSimAIPlayInstruction>();
        /// <summary>
        /// Scores a whole FSimAIWorld; every search step and every unit priority depends on it.
        /// CreateBoardScorer replaces it from XML or save data, and Init resets it to the Control
        /// scorer.
        /// </summary>
        protected IFSimAIBoardScoring BoardScorer = new FSimAIBoardScoreControl();
        /// <summary>
        /// Summons allowed per turn. GetBestPlays compares it with world.UnitsSummoned and skips
        /// that check for a negative cap. TempSummonUnits compares it with mUnitsSummoned.
        /// SetDifficulty sets it to 99, 1 or 2.
        /// </summary>
        protected int mUnitSummonCap = 3; // -1 means no limit, 1 is best
        /// <summary>
        /// Attack targets whose TargetedCount has reached this value are dropped in
        /// GetBestUnitMoves. With the Easy and Medium value of 2, a target already counted twice is
        /// no longer considered.
        /// </summary>
        protected int mConsiderTargetCap = 99; // 99: all, 1 is best
        /// <summary>
        /// Compared with world.CardsPlayed. Once a searched world has played this many cards,
        /// GetBestPlays stops offering summons, and ConsiderPlayingSpells and ConsiderAttack stop
        /// offering cards. It is read from the CardLimitPerTurn attribute and saved from version 7.
        /// </summary>
        protected int mCardLimitPerTurn = 99; // cards AI will play per turn
        public float OurUnitValueMultiplier = 1; // game values Enemy units more than ours, this corrects that
        /// <summary>
        /// Upper bound on the player's units on the board. GetBestPlays counts only non-KO units
        /// with a positive pop count; TempSummonUnits counts every non-KO searchable unit of the
        /// player.
        /// </summary>
        protected int mMaxUnitsAllowed = 99; // not counting Wisps
        /// <summary>
        /// Counted up by TempSummonUnits against mUnitSummonCap and reset to zero in OnStartTurn.
        /// </summary>
        protected int mUnitsSummoned;
        public int UnitDisadvantageGoal = 0;
        public float CrystalRubberBandingFactor = 0;
        /// <summary>
        /// When true (Easy and Medium), attack targets and targeted summon placements are shuffled
        /// with a seeded FRandom instead of sorted by priority.
        /// </summary>
        protected bool mTargetAtRandom;

        /// <summary>
        /// Commands to send this turn, with index 0 sent next. RealtimeUpdate sends the head but
        /// does not remove it; OnSimCommandProcessed removes it on success. SetCommandQueue
        /// replaces the whole list when a search finishes.
        /// </summary>
        protected List<SimCommandWrapper> mAI2Commands = new List<SimCommandWrapper>();

        /// <summary>
        /// Trigger names that GetBestUnitMoves and the range queries treat as targets, even for
        /// units that are not enemies. Filled from Target XML elements and saved.
        /// </summary>
        public List<string> TargetTriggerNames = new List<string>();
        /// <summary>
        /// Rebuilt at the start of each AI turn from the player's own searchable units tagged Boss.
        /// It is also written to save data and shown by Dump.
        /// </summary>
        public List<int> BossUnitIDs = new List<int>();

        /// <summary>
        /// One-off scripted plays, handled first in, first out. RealtimeUpdate removes the head and
        /// runs it before any other AI work, one per ready update.
        /// </summary>
        public List<FSimAITriggeredPlay> TriggeredPlays = new List<FSimAITriggeredPlay>();
        /// <summary>
        /// Units whose trigger name or proto tag matches an entry here are left out of
        /// GetBestPlays, so the search gives them no movement, attack or unit-spell plays.
        /// </summary>
        public List<string> NoOpUnits = new List<string>();

        /// <summary>
        /// Scratch output of every pather call; the last waypoint becomes the destination of the
        /// move command built from it. GetBestPlays clears it, and each later path overwrites it,
        /// so it must be read right after the call that filled it.
        /// </summary>
        protected List<FPoint2> mWaypoints = new List<FPoint2>();

        /// <summary>
        /// Seconds after mTurnThinkStartTime at which the search stops expanding and, while
        /// reprocessing, RealtimeUpdate ends the turn.
        /// </summary>
        protected float mTurnBailTime = 20;

        protected bool mDidAlwaysPlays;
        protected int mAlwaysPlayIndex;

        /// <summary>
        /// Wait before the next queued command may be sent. RealtimeUpdate counts it down by
        /// elapsed on every update past the start delay. It sends only when the value is zero or
        /// less, then resets it from the head's pacing. OnStartTurn seeds it only for SecretRobot
        /// players.
        /// </summary>
        protected Fix64 mNextPlayDelay = Fix64.Zero;
        protected bool mConsideredSummonUnit;
        protected bool mConsideredDiscard;
        protected bool mFoundMoves;
        protected bool mSpitWorldState;
        public bool SkipTurn;

        /// <summary>
        /// Requests another search. OnSimCommandProcessed sets it after a failure or a rerun-after
        /// command, and DoThink clears it when a search ends.
        /// </summary>
        protected bool mNeedReprocess;
        /// <summary>
        /// Searches requested this turn after commands ran. Above 5, or once mTurnBailTime has
        /// passed, RealtimeUpdate ends the turn instead of searching again.
        /// </summary>
        protected int mReprocessCount;
        /// <summary>
        /// Consecutive failed commands. It is not reset at turn start, and any success clears it.
        /// While it is above zero, GetBestMoves collects BestSteps and picks the entry at this
        /// index instead of the top plan.
        /// </summary>
        protected int mFailedCommandComboCount;
        /// <summary>
        /// True once DoEndTurn has started the end-turn countdown; from then on RealtimeUpdate only
        /// runs that countdown.
        /// </summary>
        protected bool mSentEndTurn;
        public Fix64 EndTurnDelay = Fix64.Three;
        /// <summary>
        /// Shared countdown. It holds StartTurnDelay at turn start, then EndTurnDelay once
        /// DoEndTurn runs. When it has reached zero during the end countdown, the end-turn command
        /// has been sent.
        /// </summary>
        protected Fix64 mTurnTimer;
        public Fix64 StartTurnDelay = (Fix64)1.5;

        /// <summary>
        /// Terrain grid and pather for the world currently being examined. GetBestPlays rebuilds
        /// both for each world it expands, and the summon tile finders rebuild mMap. The Consider
        /// methods therefore read whichever world was built last.
        /// </summary>
        protected FSimAIMap mMap;
        protected FSimPather mPather;
        /// <summary>
        /// Taken from the UTC clock in OnStartTurn. Both the search loop and the reprocess check
        /// measure mTurnBailTime from it.
        /// </summary>
        protected DateTime mTurnThinkStartTime;
        protected PlayOnType mTurnPlayOnType;
        /// <summary>
        /// Pacing chosen once per game for a SecretRobot player, on the first turn where it is
        /// still Instant. OnStartTurn draws the per-turn mTurnPlayOnType from it.
        /// </summary>
        protected PlayOnType mGamePlayOnType;

        /// <summary>
        /// Top steps by score, highest first, capped at BestLimit. Filled only while
        /// mFailedCommandComboCount is above zero, so that after a failure the search can fall back
        /// to a lower-ranked plan.
        /// </summary>
        protected List<WorldStep> BestSteps = new List<WorldStep>();
        protected int BestLimit = 10;

        /// <summary>
        /// Clears the shared StopThinking flag, so a new AI created after CloseThreads lets the
        /// think loop run again.
        /// </summary>
        public FSimPlayerAI2()
        {
            StopThinking = false;
            Init();
        }

        /// <summary>
        /// Debug output. Page 0 prints the configured lists, page 1 prints scores for unitID, and a
        /// negative page prints both; other pages print nothing.
        /// </summary>
        public void Dump(string indentation, string indent, int pageNumber, int unitID, Action<string> log)
        {
            if (pageNumber == 0 || pageNumber < 0)
            {
                log(indentation + "AI2");

                if(mAlwaysPlay.Count > 0)
                {
                    log(indentation + indent + "AlwaysPlay cards");
                    for(int i = 0; i < mAlwaysPlay.Count; ++i)
                    {
                        log(indentation + indent + indent + mAlwaysPlay[i].CardName);
                    }
                }

                if(TargetTriggerNames.Count > 0)
                {
                    log(indentation + indent + "Targets");
                    for(int i = 0; i < TargetTriggerNames.Count; ++i)
                    {
                        log(indentation + indent + indent + TargetTriggerNames[i]);
                    }
                }

                if(BossUnitIDs.Count > 0)
                {
                    log(indentation + indent + "BossIDs");
                    for(int i = 0; i < BossUnitIDs.Count; ++i)
                    {
                        log(indentation + indent + indent + BossUnitIDs[i]);
                    }
                }

                if(TriggeredPlays.Count > 0)
                {
                    log(indentation + indent + "Triggered Plays");
                    for(int i = 0; i < TriggeredPlays.Count; ++i)
                    {
                        log(indentation + indent + indent + TriggeredPlays[i]);
                    }
                }

                if(NoOpUnits.Count > 0)
                {
                    log(indentation + indent + "NoOp Units");
                    for(int i = 0; i < NoOpUnits.Count; ++i)
                    {
                        log(indentation + indent + indent + NoOpUnits[i]);
                    }
                }
            }

            if(pageNumber == 1 || pageNumber < 0)
            {
                // Page 1 is per unit stats and scores.
                
                FSimUnit unit = SimWorld.GetUnitByID(unitID);
                // A fresh FSimAIWorld snapshot with priorities computed by BoardScorer, so the
                // printed numbers match what the search would see for the current board.
                FSimAIWorld aiWorld = new FSimAIWorld(SimWorld);
                aiWorld.CalculateUnitPriorities(BoardScorer, false);

                log(indentation + indent + BoardScorer.Name + " " + BoardScorer.Score(aiWorld, null));
                
                if(unit != null)
                {
                    log(indentation + indent + unit.LogName +
                        "  Raw:" + aiWorld.RawUnitThreats[unit.ID].ToString("F2") +
                        " Real:" + aiWorld.UnitThreats[unit.ID].ToString("F2") +
                        " Pri:" + aiWorld.UnitPriorities[unit.ID].ToString("F2"));

                    if(unit.PlayerID == SimPlayer.ID)
                    {
                        FSimAIUnit aiUnit = aiWorld.GetUnit(unit.ID);
                        // Hack AI Page 2, otherwise the unit will never move.
                        if(aiUnit != null && SimWorld.TurnPlayer != SimPlayer)
                        {
                            // The AP is set on this snapshot's FSimAIUnit, not on the FSimUnit, so
                            // target listing works outside this player's turn.
                            aiUnit.AP = unit.MaximumActionPoints.Value;
                        }

                        // It would be nice to know what enemies it can attack/move to.
                        List<FSimAIUnit> targets = new List<FSimAIUnit>();
                        List<float> targetScores = new List<float>();
                        // Fills targets and targetScores as parallel lists, so index i of one
                        // matches index i of the other.
                        aiWorld.GetTargetsWithPriority(unit.ID, BoardScorer, TargetTriggerNames, targets, targetScores);

                        log(indentation + indent + "Found " + targets.Count + " targets");
                        for(int i = 0; i < targets.Count; ++i)
                        {
                            log(indentation + indent + indent + targets[i].LogName + " - " + targetScores[i].ToString("F2"));
                        }
                    }
                }
                else
                {
                    log(indentation + indent + "No unit hovered");
                }
            }
        }

        /// <summary>
        /// Empty body: every Log call in this class writes nothing, although its argument string is
        /// still built.
        /// </summary>
        public void Log(string text)
        {
        }

        /// <summary>
        /// Resets identity and settings to an unattached state. SetPlayer must follow before
        /// RealtimeUpdate does anything, because it returns while SimWorld is null. Only the delays
        /// and the scorer are reset here; lists and caps keep their values.
        /// </summary>
        public void Init()
        {
            SimWorld = null;
            SimPlayer = null;
            SimID = FSimID.Invalid;
            
            HasCrystalsAtStart = false;
            BoardScorer = new FSimAIBoardScoreControl();
            BoardScorer.Init(this);
            EndTurnDelay = Fix64.Three;
            StartTurnDelay = (Fix64)1.5;
        }

        /// <summary>
        /// Attaches the AI to a player and that player's world, then applies the world's
        /// difficulty. Called while Thinking, it keeps the previous difficulty settings, because
        /// SetDifficulty returns early then.
        /// </summary>
        public void SetPlayer(FSimPlayer simPlayer)
        {
            SimWorld = simPlayer.SimWorld;
            SimPlayer = simPlayer;
            SimID = simPlayer.SimID;

            if(SimPlayer.StartingCrystalHitpoints > 0)
            {
                HasCrystalsAtStart = true;
            }

            SetDifficulty(SimWorld.Difficulty);
        }

        public void SetDifficulty(string difficulty)
        {
            // A search on the think thread reads the caps and targeting flags set below, so
            // changes are refused while Thinking is set.
            if(Thinking)
            {
                // It would be bad to switch modes mid-turn.
                return;
            }

            // Only the exact strings Hard and Easy are matched; any other value, including null,
            // gets the middle settings. mTargetAtRandom is false only on Hard.
            switch(difficulty)
            {
                case "Hard":
                    mUnitSummonCap = 99;
                    mConsiderTargetCap = 99;
                    UnitDisadvantageGoal = -1;
                    CrystalRubberBandingFactor = 0;
                    mTargetAtRandom = false;
                    OurUnitValueMultiplier = 1;
                    break;
                case "Easy":
                    mUnitSummonCap = 1;
                    mConsiderTargetCap = 2;
                    UnitDisadvantageGoal = 3;
                    CrystalRubberBandingFactor = 1;
                    mTargetAtRandom = true;
                    OurUnitValueMultiplier = 0.1f;
                    break;
                default: // no effect on AI (Medium)
                    mUnitSummonCap = 2;
                    mConsiderTargetCap = 2;
                    UnitDisadvantageGoal = 2;
                    CrystalRubberBandingFactor = 0;
                    mTargetAtRandom = true;
                    OurUnitValueMultiplier = 0.5f;
                    break;
            }
        }

        /// <summary>
        /// Maps a scorer name to an implementation, falling back to Control for unknown names. Init
        /// is called on every new scorer, as it is on the one Init builds.
        /// </summary>
        protected void CreateBoardScorer(string scorerType)
        {
            switch(scorerType)
            {
            case "Control":
                {
                    BoardScorer = new FSimAIBoardScoreControl();
                    break;
                }
            case "HuntTarget":
                {
                    BoardScorer = new FSimAIBoardScoreHuntTarget();
                    break;
                }
            case "Blitz":
                {
                    BoardScorer = new FSimAIBoardScoreBlitz();
                    break;
                }
            default:
                {
                    BoardScorer = new FSimAIBoardScoreControl();
                    break;
                }
            }
            BoardScorer.Init(this);
        }

        /// <summary>
        /// Reads AI settings from XML. If findParentName is given, that child of root is used, and
        /// a missing child logs an error and returns false; otherwise the method returns true.
        /// AlwaysPlay and Target entries are appended to the current lists, so loading twice
        /// duplicates them.
        /// </summary>
        public bool LoadXml(XmlElement root, string findParentName)
        {
            if(!string.IsNullOrEmpty(findParentName))
            {
                root = root.GetChild(findParentName);
                if(root == null)
                {
                    FSim.Error("FSimPlayerAI::LoadXml: could not find node '" + findParentName + "'");
                    return false;
                }
            }

            // Each GetAttrib passes the current value as its default, so an absent attribute keeps
            // whatever is already set.
            string boardScorer = root.GetAttrib("Scorer", "Control");
            CreateBoardScorer(boardScorer);

            EndTurnDelay = root.GetAttrib("EndTurnDelay", EndTurnDelay);
            StartTurnDelay = root.GetAttrib("StartTurnDelay", StartTurnDelay);
            mCardLimitPerTurn = root.GetAttrib("CardLimitPerTurn", mCardLimitPerTurn);
            mMaxUnitsAllowed = root.GetAttrib("MaxUnitsAllowed", mMaxUnitsAllowed);

            foreach(XmlNode node in root.ChildNodes)
            {
                if(node.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                XmlElement element = node as XmlElement;

                if(element.Name == "AlwaysPlay")
                {
                    //Load up list of cards that will always be played if this AI can afford it.
                    string cardName = element.InnerText;

                    // Frequency 0 plays the card every turn. Otherwise RealtimeUpdate plays it
                    // when TurnCount plus the offset is a multiple of Frequency. With Frequency 3
                    // and offset 1, that is turns 2, 5, 8 and so on.
                    int frequency = element.GetAttrib("Frequency", 0);
                    int offset = element.GetAttrib("Offset", 0);

                    // Elements whose text fails Valid() are ignored.
                    if(cardName.Valid())
                    {
                        mAlwaysPlay.Add(new FSimAIPlayInstruction(cardName, frequency, offset));
                    }
                }

                if(element.Name == "Target")
                {
                    string targetName = element.InnerText;

                    if(targetName.Valid())
                    {
                        TargetTriggerNames.Add(targetName);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The write order here must match the read order in LoadInternal. A new field needs a new
        /// SaveVersion number and a matching version check there.
        /// </summary>
        public void SaveInternal(FSavegameWriter writer)
        {
            FSaveRef.WriteRef(writer, SimPlayer);
            FSaveRef.WriteRef(writer, SimWorld);
            FSaveNonRef.Write(writer, SimID);
            FSaveNonRef.WriteList(writer, mAlwaysPlay);

            writer.Write(TargetTriggerNames);
            writer.Write(BossUnitIDs);

            // The scorer is stored by name and rebuilt by CreateBoardScorer on load; a name that
            // switch does not know comes back as Control.
            writer.Write(BoardScorer.Name);

            writer.Write(NoOpUnits);
            writer.Write(SkipTurn);

            writer.Write(EndTurnDelay);
            writer.Write(StartTurnDelay);

            writer.Write(mCardLimitPerTurn);
            writer.Write(mMaxUnitsAllowed);
        }

        /// <summary>
        /// Reads fields in the order SaveInternal wrote them, each group gated by the stored
        /// version of this type.
        /// </summary>
        public void LoadInternal(FSavegameReader reader)
        {
            int csVersion = reader.GetVersion(typeof(FSimPlayerAI2));

            SimPlayer = FSaveRef.ReadRef<FSimPlayer>(reader);
            SimWorld = FSaveRef.ReadRef<FSimWorld>(reader);
            SimID = FSaveNonRef.Read<FSimID>(reader);
			// Difficulty settings are applied from the world as soon as it is read, and the later
			// reads of card limit and max units then overwrite their own values. SetDifficulty
			// does nothing if Thinking is set.
			if(SimWorld != null)
			{
				SetDifficulty(SimWorld.Difficulty);
			}
            if(csVersion >= 1)
            {
                mAlwaysPlay = FSaveNonRef.ReadList<FSimAIPlayInstruction>(reader);
            }

            if(csVersion >= 2)
            {
                TargetTriggerNames = reader.ReadStringList();
                BossUnitIDs = reader.ReadIntList();
            }

            if(csVersion >= 3)
            {
                CreateBoardScorer(reader.ReadString());
            }

            if(csVersion >= 4)
            {
                NoOpUnits = reader.ReadStringList();
                SkipTurn = reader.ReadBool();
            }

            if(csVersion >= 5)
            {
                EndTurnDelay = reader.ReadFix64();
            }

            if(csVersion >= 6)
            {
                StartTurnDelay = reader.ReadFix64();
            }

            if(csVersion >= 7)
            {
                mCardLimitPerTurn = reader.ReadInt();
            }

            if(csVersion >= 8)
            {
                mMaxUnitsAllowed = reader.ReadInt();
            }
        }

        public bool IsAlly(FSimPlayer player) {return SimPlayer.IsAlly(player);}
        public bool IsAlly(int playerID) {return SimPlayer.IsAlly(playerID);}
        public bool IsEnemy(FSimPlayer player) {return SimPlayer.IsEnemy(player);}
        public bool IsEnemy(int playerID) {return SimPlayer.IsEnemy(playerID);}
        public bool IsNeutral(FSimPlayer player) {return SimPlayer.IsNeutral(player);}
        public bool IsNeutral(int playerID) {return SimPlayer.IsNeutral(playerID);}
        public bool IsValidAlliance(FSimPlayer player, FSimPlayer.Alliances relation) {return SimPlayer.IsValidAlliance(player, relation);}
        public bool IsValidAlliance(int playerID, FSimPlayer.Alliances relation) {return SimPlayer.IsValidAlliance(playerID, relation);}

        //==========================================================================

        protected void SendCommand(FSimCommand c, Fix64 waitDelay)
        {
            // In a replayed game nothing is sent. waitDelay is used only in the log line.
            if(SimWorld.IsPlayingRecordGame)
            {
                return;
            }

            Log("    Sending command with delay=" + waitDelay.ToString("F3") + ".");

            //We don't need to move anim times anymore.
            SimWorld.SendSimCommand(c);
        }

        public void OnStartGame()
        {
        }

        /// <summary>
        /// True when the vector toward the enemy points along positive x. The summon tile finders
        /// use it to choose which end of the board to scan from.
        /// </summary>
        public bool GetGoingRight()
        {
            FPoint2 vector = SimWorld.GetVectorToFaceEnemy(ID);
            return vector.x > 0;
        }

        /// <summary>
        /// Called at every player's turn start. It first clears Thinking, which makes a search
        /// still running for an earlier turn leave its loop and have its result rejected by
        /// SetCommandQueue. It then returns for any player other than this one.
        /// </summary>
        public void OnStartTurn(int turnPlayerID)
        {
            if(Thinking)
            {
                Thinking = false;
            }
            PreThinking = false;

            if(turnPlayerID != SimPlayer.ID)
            {
                return;
            }

            mTurnThinkStartTime = DateTime.UtcNow;

            // A human player's turn only logs a banner and returns, unless local AI is forced or
            // the record game asks for AI logging. The per-turn state below is left untouched for
            // such turns.
            if(SimPlayer.IsAI == false &&
                SimPlayer.ForcedLocalAI == false &&
                SimWorld.ForceAILogDuringRecordGame() == false)
            {
                Log("================ Start of Human Turn ================");
                Log(string.Format("||||                   Player {0}                  ||||", turnPlayerID));
                Log("-----------------------------------------------------");
                return;
            }

            Log("================ Start of AI Turn ================");
            Log(string.Format("||||                 Player {0}                 ||||", turnPlayerID));
            Log("--------------------------------------------------");

            // Per-turn reset. Every flag that gates a RealtimeUpdate stage is cleared so the
            // stages run again in order, and mTurnTimer is loaded with the start delay.
            mConsideredSummonUnit = false;
            mConsideredDiscard = false;
            mFoundMoves = false;
            mAI2Commands.Clear();
            mNeedReprocess = false;
            mReprocessCount = 0;
            mSentEndTurn = false;
            mDidAlwaysPlays = false;
            mAlwaysPlayIndex = 0;
            mUnitsSummoned = 0;
            mTurnTimer = StartTurnDelay;
            mSpitWorldState = false;
            
            PreThinking = true;

            // Boss IDs are rebuilt from scratch each turn, so the list reflects only the units
            // present now.
            BossUnitIDs.Clear();
            for(int i = 0; i < SimPlayer.SearchableUnits.Count; ++i)
            {
                FSimUnit unit = SimPlayer.SearchableUnits[i];
                if(unit.IsTag("Boss"))
                {
                    BossUnitIDs.Add(unit.ID);
                }
            }
            Log("Found " + BossUnitIDs.Count + " boss units");

            // SecretRobot players get a delay before their first command. Example: with Slow
            // (value 3) for the turn and a random factor of 2, mNextPlayDelay becomes 3 + 2 * 3 =
            // 9.
            if (SimPlayer.SecretRobot)
            {
                // The game-long pacing is drawn once from RangeInt(2, 3) cast to the enum. It then
                // no longer equals Instant, so later turns keep it.
                if(mGamePlayOnType == PlayOnType.Instant)
                {
                    mGamePlayOnType = (PlayOnType)FRandom.Generic.RangeInt(2, 3);
                }
                mTurnPlayOnType = SimCommandWrapper.GetRandomPlayOn(mGamePlayOnType);
                mNextPlayDelay = Fix64.Three + (FRandom.Generic.RangeFix64(Fix64.One, Fix64.Three) * (int)mTurnPlayOnType);
            }
        }

        /// <summary>
        /// Finds a unit for scripted plays. The first pass looks for a searchable unit whose
        /// trigger name equals name; the second looks for a unit carrying it as a tag. Both passes
        /// go in list order over every player's units, and null is returned when neither matches.
        /// </summary>
        public FSimUnit GetBestUnit(string name)
        {
            for (int i = 0; i < SimWorld.SearchableUnits.Count; i++)
            {
                FSimUnit fSimUnit = SimWorld.SearchableUnits[i];
                if (fSimUnit.TriggerName == name)
                {
                    return fSimUnit;
                }
            }
            for (int i = 0; i < SimWorld.SearchableUnits.Count; i++)
            {
                FSimUnit fSimUnit2 = SimWorld.SearchableUnits[i];
                if (fSimUnit2.IsTag(name))
                {
                    return fSimUnit2;
                }
            }
            return null;
        }

        /// <summary>
        /// Decides whether this client drives the AI right now. That is only on this player's turn,
        /// and then only when an AI player runs on the server or in a local game, when local AI is
        /// forced, or when a record game asks for AI logging.
        /// </summary>
        public bool ShouldUpdate()
        {
            // Don't use 'DidLocalPlayerAIForThisPlayer' just in case.

            if(SimWorld.TurnPlayerID != SimPlayer.ID)
            {
                return false;
            }

            if(SimPlayer.IsAI == true)
            {
                // An AI player is driven only where the world is the server or a local game, so
                // other clients do not send its commands.
                return SimWorld.IsServer || SimWorld.IsLocal;
            }

            if(SimPlayer.ForcedLocalAI == true)
            {
                return true;
            }          

            if(SimWorld.ForceAILogDuringRecordGame() == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Per-frame driver. Stages run in a fixed order and each returns after acting, so at most
        /// one action starts per call. The order is: end countdown, start delay, triggered plays,
        /// always-plays, discard check, search hand-off, then one queued command or the end of
        /// turn.
        /// </summary>
        public void RealtimeUpdate(Fix64 elapsed)
        {
            if(SimWorld == null)
            {
                return;
            }

            if(Thinking)
            {
                return;
            }

            if(ShouldUpdate() == false)
            {
                return;
            }

            // Once the end countdown has begun, nothing else runs. A timer already at zero means
            // ReallyDoEndTurn has been called, either here or directly from DoEndTurn, so the
            // command is not sent twice.
            if(mSentEndTurn)
            {
                // Still waiting for anims.
                if(mTurnTimer <= Fix64.Zero)
                {
                    return;
                }

                mTurnTimer -= elapsed;
                if(mTurnTimer <= Fix64.Zero)
                {
                    ReallyDoEndTurn();
                }
                return;
            }

            // Start delay. When the subtraction takes it to zero or below, execution falls through
            // and the rest of this update runs in the same call.
            if(mTurnTimer > Fix64.Zero)
            {
                mTurnTimer -= elapsed;
                if(mTurnTimer > Fix64.Zero)
                {
                    return;
                }
            }

            // Counts down even while the world is not ready, so time spent waiting on the world
            // also uses up the pacing delay.
            if(mNextPlayDelay > Fix64.Zero)
            {
                mNextPlayDelay -= elapsed;
            }

            // Every stage below waits until the world can accept another command.
            if(SimWorld.ReadyForNextCommand())
            {
                // SkipTurn is set from outside and saved; it ends the turn before any AI work.
                if(SkipTurn)
                {
                    DoEndTurn();
                    return;
                }

                // Once commands have run and a new search is pending, the turn is abandoned when
                // more than five reprocesses have happened or mTurnBailTime has passed since turn
                // start.
                if(mNeedReprocess)
                {
                    // We already tried a command, don't try it again when the AI re-does stuff.

                    if(mReprocessCount > 5 ||
                       (DateTime.UtcNow - mTurnThinkStartTime).TotalSeconds >= mTurnBailTime)
                    {
                        // False state, let the AI end its turn.
                        DoEndTurn();
                        return;
                    }
                }

                // The play is removed before it runs, so a play whose unit or card cannot be found
                // is dropped rather than retried.
                if(TriggeredPlays.Count > 0)
                {
                    FSimAITriggeredPlay play = TriggeredPlays[0];
                    TriggeredPlays.RemoveAt(0);
                    DoTriggeredPlay(play);
                    return;
                }

                // Walks the always-play list from the saved index. Entries that are null or not
                // due this turn are skipped in the same call; the first due entry is played and
                // the index moves past it. After the list is used up this call still returns, and
                // the next update continues with the discard check.
                if(mAlwaysPlayIndex < mAlwaysPlay.Count)
                {
                    while(mAlwaysPlayIndex < mAlwaysPlay.Count)
                    {
                        FSimAIPlayInstruction instruction = mAlwaysPlay[mAlwaysPlayIndex];
                        // Due means Frequency is 0, or TurnCount plus Offest is a multiple of
                        // Frequency. && binds tighter than ||, and the null test comes first, so a
                        // null instruction is skipped before its fields are read.
                        if(instruction == null ||
                           instruction.Frequency > 0 && ((SimWorld.TurnCount + instruction.Offest) % instruction.Frequency) != 0)
                        {
                            ++mAlwaysPlayIndex;
                        }
                        else
                        {
                            //play the always play
                            DoAlwaysPlay(instruction);
                            ++mAlwaysPlayIndex;
                            return;
                        }
                    }
                    return;
                }

                // ConsiderDiscard runs once per turn and sends at most one discard; the flag is
                // set whether or not it discarded.
                if(!mConsideredDiscard)
                {
                    ConsiderDiscard();
                    mConsideredDiscard = true;
                    return;
                }

                // A search is needed at the start of the turn and again after a reprocess request.
                // If another AI holds ThinkAI, this one does not set Thinking. It retries on later
                // updates, because mFoundMoves stays false.
                if(mFoundMoves == false || mNeedReprocess)
                {
                    if(ThinkAI == null)
                    {
                        Thinking = true;
                        PreThinking = false;
                        ThinkAI = this;    
                    }
                    // CloseThreads leaves ThinkThread null. A new thread is built here, and
                    // StopThinking is cleared so its loop can run.
                    if(ThinkThread == null)
                    {
                        // A world destroyed after this one was made (a game loaded over another)
                        // stopped the loop after the constructor had cleared the flag.
                        StopThinking = false;
                        ThinkThread = new System.Threading.Thread(DoThink);
                    }
                    // The thread is started only once. After that its loop keeps polling ThinkAI,
                    // so later turns only need the slot filled.
                    if((ThinkThread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
                    {
                        ThinkThread.Start();
                    }

                    return;
                }

                // Send the commands, one per frame,
                // and wait until they resolve in case the next depends upon the previous.
                if(mAI2Commands.Count > 0)
                {
                    //HACK: This is a hack to make the AI look more random due to lack of the things AI needs.
                    if(mNextPlayDelay <= Fix64.Zero)
                    {
                        // Pacing comes from the head command. GetBestMoves marks every command it
                        // builds Instant, so its queue goes out back to back whenever the world is
                        // ready.
                        PlayOnType playOnType = mAI2Commands[0].playOnType;
                        switch(playOnType)
                        {
                            case PlayOnType.Instant:
                                mNextPlayDelay = Fix64.Zero;
                                break;
                            case PlayOnType.Slow:
                                mNextPlayDelay = ( FRandom.Generic.RangeFix64(Fix64.One, Fix64.Three) + Fix64.Four );
                                break;
                            case PlayOnType.Medium:
                                mNextPlayDelay = ( FRandom.Generic.RangeFix64(Fix64.Three, Fix64.Five) );
                                break;
                            default:
                                mNextPlayDelay = Fix64.Two;
                                break;
                        }
                        // The head is sent but stays in the list until OnSimCommandProcessed
                        // removes it on success.
                        SendCommand(mAI2Commands[0].simCommand, Fix64.Zero);
                    }
                    return;
                }
                else if(!mSentEndTurn)
                {
                    // Done with the command list
                    DoEndTurn();
                    // An empty queue, including the empty list set by a search that found nothing,
                    // starts the end-turn countdown.
                    return;
                }
            }
        }

        /// <summary>
        /// Receives the search result from the think thread. It is accepted only while Thinking is
        /// still set, so a search that OnStartTurn cut short cannot install commands for a later
        /// turn. A null list is stored as empty, which sends RealtimeUpdate straight to ending the
        /// turn.
        /// </summary>
        public void SetCommandQueue(List <SimCommandWrapper> commands)
        {
            // If AI is not thinking, it will handle its own commands
            if(!Thinking)
            {
                return;
            }

            // Null result is end turn command only
            if(commands == null)
            {
                commands = new List<SimCommandWrapper>();
            }

            mAI2Commands = commands;
        }
        //==========================================================================

        protected int HeroDisadvantageCount()
        {
            // Net hero count: each enemy hero adds one, each allied hero subtracts one, and
            // neutral heroes are ignored. Two enemy heroes against one allied hero gives 1, so a
            // positive result means the enemy side has more heroes.
            int count = 0;

            for(int i = 0; i < SimWorld.SearchableUnits.Count; ++i)
            {
                FSimUnit unit = SimWorld.SearchableUnits[i];

                if(unit.IsTag("Hero"))
                {
                    if(SimPlayer.IsAlly(unit.Player))
                    {
                        count--;
                    }
                    else if(SimPlayer.IsEnemy(unit.Player))
                    {
                        count++;
                    }
                }
            }

            return count;
        }
        //==========================================================================

        // Since the AI stores its command once, notes if it processed, 
        public void OnSimCommandProcessed(bool success)
        {
            // Results that arrive while a search is running are ignored, because the queue is
            // about to be replaced.
            if(Thinking)
            {
                // This is racy, ignore it.
                return;
            }

            if(success)
            {
                if(mAI2Commands.Count > 0)
                {
                    // A successful command marked rerunSearchAfter triggers a new search, but only
                    // while fewer than three reprocesses have happened this turn.
                    if(mAI2Commands[0].rerunSearchAfter && mReprocessCount < 3)
                    {
                        Log("~~~~~~~~ command requested a reprocess due to random ~~~~~~~~");
                        mNeedReprocess = true;
                        mSpitWorldState = false;
                        ++mReprocessCount;
                    }

                    // Success resets the failure streak and drops the confirmed head, so
                    // RealtimeUpdate sends the next command.
                    mFailedCommandComboCount = 0;
                    mAI2Commands.RemoveAt(0);
                }
            }
            else
            {
				// A failure leaves the head in place and asks for a new search, whose queue then
				// replaces the list. mFailedCommandComboCount makes that search choose a
				// lower-ranked plan from BestSteps. The reprocess count is not capped on this
				// path, so repeated failures reach RealtimeUpdate's limit of five.
				if(mAI2Commands != null && mAI2Commands.Count > 0)
				{
					FCoreUtil.Error("AI SimCommand failed! " + mAI2Commands[0]);
				}

                // Let's skip the summon and advantage call this turn if we fail.
                mNeedReprocess = true;
                mSpitWorldState = false;
                ++mReprocessCount;
                ++mFailedCommandComboCount;
            }
        }

        public void OnEndTurn(int turnPlayerID)
        {
        }

        /// <summary>
        /// Starts the countdown; RealtimeUpdate sends the real end-turn command once
        /// EndTurnDelay has run out, or it is sent here at once if EndTurnDelay is not above zero.
        /// Returns false if the countdown already started.
        /// </summary>
        protected bool DoEndTurn()
        {
            if(mSentEndTurn)
            {
                // Just in case this gets double-called, here it is.
                return false;
            }

            Log("Starting EndTurn coundown");

            // mSentEndTurn is set before the timer, so a second call returns false and the
            // countdown is not restarted.
            mSentEndTurn = true;
            mTurnTimer = EndTurnDelay;
            if(mTurnTimer <= Fix64.Zero)
            {
                ReallyDoEndTurn();
            }
            return true;
        }

        /// <summary>
        /// Builds the end-turn command for this player. It goes through SendCommand, so nothing is
        /// sent while a record game plays back.
        /// </summary>
        protected void ReallyDoEndTurn()
        {
            Log("Ending turn.");

            FSimCommandEndTurn c = new FSimCommandEndTurn(ID, Fix64.Zero, false);
            SendCommand(c, Fix64.Zero);
        }
        //==========================================================================

        protected void DoTriggeredPlay(FSimAITriggeredPlay play)
        {
            // Runs one scripted play. Units and targets are resolved by GetBestUnit; when a lookup
            // fails nothing is sent, and the caller has already removed the play.
            switch(play.Play)
            {
                case FSimAITriggeredPlay.PlayType.Move:
                {
                    FSimUnit unit = GetBestUnit(play.Name);
                    if(unit != null)
                    {
                        FSimCommandMove move = new FSimCommandMove(unit.ID, play.TargetPosition);
                        SendCommand(move, Fix64.Zero);
                        return;
                    }
                    break;
                }
                case FSimAITriggeredPlay.PlayType.Attack:
                {
                    FSimUnit unit = GetBestUnit(play.Name);
                    FSimUnit target = GetBestUnit(play.TargetName);
                    if(unit != null && target != null)
                    {
                        // The attack is cast as the Attack spell of the unit's damage gear, aimed
                        // at the target's ID and position.
                        FSimCommandUnitSpell spell = new FSimCommandUnitSpell(unit.ID, unit.GetDamageGear().Name,
                                                                              "Attack", target.ID,
                                                                              target.Position);
                        SendCommand(spell,Fix64.Zero);
                        return;
                    }
                    break;
                }
                case FSimAITriggeredPlay.PlayType.PlayCard:
                {
                    // The whole hand is searched without stopping, so the last matching card is
                    // used. Unused powers are searched only when the hand has no match, again
                    // keeping the last match.
                    FSimCard card = null;
                    for(int i = 0; i < SimPlayer.Piles.Hand.Count; ++i)
                    {
                        if(SimPlayer.Piles.Hand[i].ProtoCardName == play.Name)
                        {
                            card = SimPlayer.Piles.Hand[i];
                        }
                    }
                    if(card == null)
                    {
                        for(int i = 0; i < SimPlayer.Piles.Powers.Count; ++i)
                        {
                            if(SimPlayer.Piles.Powers[i].ProtoCardName == play.Name && !SimPlayer.Piles.HasPlayedPower(SimPlayer.Piles.Powers[i].ID))
                            {
                                card = SimPlayer.Piles.Powers[i];
                            }
                        }
                    }
                    if(card != null)
                    {
                        FSimTargetData targets = new FSimTargetData();
                        targets.SourceID = SimPlayer.SimID;
                        targets.SpellKey = card.ProtoCardName;
                        // A unit target and a tile target may both be added when the play names
                        // both. A trigger name that finds no unit adds nothing.
                        if(play.TargetName.Valid())
                        {
                            FSimUnit targeted = GetBestUnit(play.TargetName);
                            if(targeted != null)
                            {
                                targets.AddTarget(targeted.SimID, SimWorld);
                            }
                        }

                        if(play.TargetPosition.IsValid)
                        {
                            FSimID tile = new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(play.TargetPosition));
                            targets.AddTarget(tile, SimWorld);
                        }

                        FSimCommandPlayCard playCommand = new FSimCommandPlayCard(card.ID, targets);
                        SendCommand(playCommand, Fix64.Zero);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Plays one scripted card outside the search. It takes the first matching card in hand,
        /// otherwise the last matching power, without checking whether that power was already used.
        /// TempPlaySpell then chooses targets and may refuse.
        /// </summary>
        protected void DoAlwaysPlay(FSimAIPlayInstruction instruction)
        {
            //based on the AI instruction, play a card regardless of play hints
            //mainly used to increase Hounds' odds of spawning, or throwing away Tango Bombs, etc
            string alwaysPlay = instruction.CardName;
            FSimCard card = null;
            for(int i = 0; i < SimPlayer.Piles.Hand.Count; ++i)
            {
                if(SimPlayer.Piles.Hand[i].ProtoCardName == alwaysPlay)
                {
                    card = SimPlayer.Piles.Hand[i];
                    break;
                }
            }
            if (card == null)
            {
                for (int i = 0; i < SimPlayer.Piles.Powers.Count; ++i)
                {
                    if (SimPlayer.Piles.Powers[i].ProtoCardName == alwaysPlay)
                    {
                        card = SimPlayer.Piles.Powers[i];
                    }
                }
            }
            if(card != null)
            {
                Log("AlwaysPlay playing " + alwaysPlay);
                // first is false, so TempGetShouldPlayCard returns zero for the four cards it
                // lists as first-hit cards, and targeted plays of them are refused.
                FSimAIPotentialCommandPlayCard playCard = TempPlaySpell(card, false);
                if(playCard == null)
                {
                    Log("  AlwaysPlay could not play the spell.");
                    return;
                }
                // A fresh snapshot of the live world, used only to turn the potential command into
                // a concrete one.
                FSimAIWorld worldState = new FSimAIWorld(SimWorld);
                FSimCommand command = playCard.CreateCommand(worldState);
                SendCommand(command, Fix64.Zero);
            }
        }

        /// <summary>
        /// Discards one card, but only when the hand is not empty, no summon card in it is
        /// affordable, the player can add one more pop, and the draw pile still has cards. The
        /// first non-summon card in hand order goes; with only summon cards in hand nothing is
        /// discarded.
        /// </summary>
        protected void ConsiderDiscard()
        {
            // We have no affordable summons and lower than pop cap, so discard something since we are
            // likely drawing them this turn anyway.
            // Always keep heroes.
            int summonsAffordableCount = 0;
            for(int i = 0; i < SimPlayer.Piles.Hand.Count; ++i)
            {
                if(SimPlayer.Piles.Hand[i].IsTag("SummonCard", SimPlayer) &&
                    SimPlayer.Piles.Hand[i].Cost <= SimPlayer.Mana)
                {
                    summonsAffordableCount += 1;
                }
            }
            if(SimPlayer.Piles.Hand.Count > 0)
            {
                if(summonsAffordableCount > 0)
                {
                    Log("  Have affordable unit cards, don't discard.");
                }
                else if(!SimPlayer.CanAddPopCount(1))
                {
                    Log("  At pop cap, don't discard.");
                }
                else if(SimPlayer.Piles.DrawPile.Count == 0)
                {
                    Log("  No cards left in drawpile, we should not discard.");
                }
                else
                {
                    for(int i = 0; i < SimPlayer.Piles.Hand.Count; ++i)
                    {
                        // Discard something that isn't a summon.
                        if(!SimPlayer.Piles.Hand[i].IsTag("SummonCard", SimPlayer))
                        {
                            Log("  Discarding a card first: " + SimPlayer.Piles.Hand[i].ProtoCardName);
                            FSimCommandDiscard c = new FSimCommandDiscard(SimPlayer.PlayerID, SimPlayer.Piles.Hand[i].ID);
                            SendCommand(c, Fix64.Zero);
                            break;
                        }
                    }
                }
            }
            else
            {
                Log("  No cards in hand, can't discard.");
            }
        }

        /// <summary>
        /// Body of the shared think thread, polling every 100 milliseconds. When an AI sits in
        /// ThinkAI, it runs that AI's whole search on this thread. It then marks moves found,
        /// clears the reprocess request and Thinking, and frees the slot last, so no other AI
        /// starts before these flags are set.
        /// </summary>
        public static void DoThink()
        {
            while(!StopThinking)
            {
                if(ThinkAI != null)
                {
                    ThinkAI.GetBestMoves();
                    ThinkAI.mFoundMoves = true;
                    ThinkAI.mNeedReprocess = false;
                    ThinkAI.Thinking = false;
                    ThinkAI = null;
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Stops the think loop and waits for it to end, so that the next game's AI does not share
        /// it. The thread object is dropped, so a later RealtimeUpdate builds a fresh thread and
        /// clears StopThinking for it.
        /// </summary>
        public void CloseThreads()
        {
            // The loop checks the flag only between polls, so Join waits for any running search to
            // return and for the current sleep to end.
            StopThinking = true;
            if (ThinkThread != null && ThinkThread.IsAlive)
            {
                ThinkThread.Join();
            }
            // Dropping the reference makes the next RealtimeUpdate that needs a search build and
            // start a new thread.
            ThinkThread = null;
        }

        // call in another thread, results are populated in the game's AI which calls it
        public void GetBestMoves()
        {
            // Runs on the think thread. It starts from a snapshot of the live world and expands
            // candidate steps level by level. It ends when candidates run out, a win is found,
            // Thinking is cleared or a time limit passes, and the best step's ancestry becomes the
            // command queue. start times the global AITimeLimit; mTurnThinkStartTime times the
            // per-turn bail.
            DateTime start = DateTime.UtcNow;

            int pID = SimPlayer.ID;
            List<SimCommandWrapper> executionCommands = new List<SimCommandWrapper>();
            List<FSimAIPotentialCommand> commands = new List<FSimAIPotentialCommand>();

            float bestScore = 0;
            int count = 0;
            HasCrystalsAtStart = (SimPlayer.StartingCrystalHitpoints > 0);
            Log(HasCrystalsAtStart ? "AI has crystals" : "AI does not have crystals");

            FSimAIWorld startWorld = new FSimAIWorld(SimWorld);
            Log("!!!!!!!! Starting Search !!!!!!!!");
            float startScore = BoardScorer.Score(startWorld, null);
            bestScore = startScore;
            float averageScore = startScore;
            // The root step. If no child ever beats the starting score, bestStep stays here, its
            // chain holds no commands, and the turn ends without plays.
            WorldStep bestStep = new WorldStep(null, startWorld, null, startScore);
            Log("Starting World: Score " + startScore.ToString("F2"));
            Log("Starting search at " + start.ToString());
            List<WorldStep> candidates = new List<WorldStep>();
            List<WorldStep> nextStepCandidates = new List<WorldStep>();
            // Seeded from the world's step number, so the random candidate picks repeat for the
            // same board.
            FRandom rand = new FRandom(SimWorld.StepNumber);
            int candidateCount = 0;
            int depth = 0;
            // candidatesForDepth and depthStart feed only the per-depth log lines.
            int candidatesForDepth = 1;
            float depthStart = 0;
            int applyInfoA;
            int applyInfoB;

            BestSteps.Clear();
            
            candidates.Add(bestStep);
            while(candidates.Count > 0)
            {
                // OnStartTurn clears Thinking, so a search that overruns into a new turn stops at
                // the next expansion.
                if(!Thinking)
                {
                    // Out of time? Get out fast.
                    break;
                }

                // This gets very long and needs to bail out when it takes way too long to finish.
                if(FSimConfig.AITimeLimit >= 0)
                {
                    // A negative AITimeLimit disables this limit; the per-turn bail time below
                    // applies regardless.
                    TimeSpan ts = (DateTime.UtcNow - start);
                    if(ts.TotalSeconds > FSimConfig.AITimeLimit)
                    {
                        break;
                    }
                }

                // Cut short the AI for the turn, end game mode should still work.
                {
                    TimeSpan ts = (DateTime.UtcNow - mTurnThinkStartTime);
                    if(ts.TotalSeconds >= mTurnBailTime)
                    {
                        break;
                    }
                }

                // count totals expansions over the whole search and drives the running-average
                // weight; candidateCount restarts at each depth.
                ++count;
                ++candidateCount;
                int index = 0;

                // The first 200 expansions of a level take index 0, the highest scorer after
                // sorting. Later ones pick a random candidate, so a wide level is sampled rather
                // than walked in score order.
                if(candidateCount > 200)
                {
                    index = rand.RangeInt(0, candidates.Count - 1);
                }

                WorldStep step = candidates[index];
                // Every moveset offered for this step's world becomes one child candidate.
                var possibles = GetBestPlays(pID, step.world);

                for(int j = 0; j < possibles.Count; j++)
                {
                    // Each moveset is applied to its own clone, so siblings do not see one
                    // another's changes and step.world stays intact.
                    FSimAIWorld testWorld = step.world.Clone();

                    // A moveset that fails to apply, or throws, is skipped. Exceptions are logged
                    // only when AIExceptionLogs is on.
                    try
                    {
                        if(!possibles[j].Apply(testWorld, out applyInfoA, out applyInfoB))
                        {
                            continue;
                        }
                    }
                    catch(Exception exception)
                    {
                        if(FSimConfig.AIExceptionLogs)
                        {
                            FCoreUtil.Error("Caught exception in ai worldstep application! " + exception.ToString());
                            FCoreUtil.Error(exception.StackTrace);
                        }
                        continue;
                    }

                    // Scored without logging.
                    float thisScore = BoardScorer.Score(testWorld, null);

                    // Instant win.
                    if(thisScore >= GameOverWinScore - 10)
                    {
                        // A winning board becomes bestStep at once, and the remaining movesets of
                        // this step are skipped; the check after the loop then ends the search.
                        bestStep = new WorldStep(possibles[j], testWorld, step, thisScore);
                        bestScore = thisScore;
                        break;
                    }

                    // The acceptance threshold depends on progress through the level. The first
                    // two expansions accept any child scoring above 0. The third and fourth need
                    // more than the lower of the start score and the running average, and later
                    // ones need more than the running average. Example: start 10 and average 12 at
                    // the third expansion means a child needs more than 10.
                    float desiredScore = 0;
                    if(candidateCount > 4)
                    {
                        desiredScore = averageScore;
                    }
                    else if(candidateCount > 2)
                    {
                        desiredScore = Math.Min(startScore, averageScore);
                    }

                    if(thisScore > desiredScore)
                    {
                        // Running mean over expansions, not over children. With count 4 the weight
                        // is 0.75, so average = 0.75 * average + 0.25 * score. The weight
                        // approaches 1 as count grows, so each new child moves the mean less.
                        float weight = (count - 1f) / count;

                        averageScore = (averageScore * weight) + (thisScore * (1 - weight));

                        WorldStep current = new WorldStep(possibles[j], testWorld, step, thisScore);

                        // Accepted children wait in nextStepCandidates until the current level is
                        // finished.
                        nextStepCandidates.Add(current);

                        if(thisScore > bestScore)
                        {
                            bestStep = current;
                            bestScore = thisScore;
                        }
                        // BestSteps is kept only after a failed command. A step enters when the
                        // list has room or it beats the current last entry; the list is then
                        // re-sorted highest first and trimmed back to BestLimit.
                        if(mFailedCommandComboCount > 0)
                        {
                            if(BestSteps.Count < BestLimit || BestSteps[BestSteps.Count - 1].score < thisScore)
                            {
                                BestSteps.Add(current);
                                BestSteps.Sort(delegate(WorldStep x, WorldStep y)
                                {
                                    return -x.score.CompareTo(y.score);
                                });
                                if(BestSteps.Count > BestLimit)
                                {
                                    BestSteps.RemoveAt(BestSteps.Count - 1);
                                }
                            }
                        }
                    }
                }

                // Reached after a win broke the inner loop; the search ends with that step as
                // best.
                if(bestScore >= GameOverWinScore - 10)
                {
                    TimeSpan time = DateTime.UtcNow - start;
                    float endTime = (float)time.TotalSeconds;
                    Log(string.Format("  Depth {0}, {1} of {2} explored in {3:F3}, average score {4}", depth, candidateCount, candidatesForDepth, endTime - depthStart, averageScore));
                    Log("  Found winning board state");
                    break;
                }

                candidates.RemoveAt(index);

                // A level ends when its candidates are used up or after 500 expansions. The next
                // level is built from the accepted children, sorted highest first, while there are
                // any and depth is below 12; unexpanded candidates of the old level are discarded.
                // Without children, the loop keeps working through what remains and ends when that
                // is empty.
                if(candidates.Count == 0 || candidateCount >= 500)
                {
                    if(nextStepCandidates.Count > 0 && depth < 12)
                    {
                        TimeSpan time = DateTime.UtcNow - start;
                        float endTime = (float)time.TotalSeconds;
                        Log(string.Format("  Depth {0}, {1} of {2} explored in {3:F3}, average score {4}", depth, candidateCount, candidatesForDepth, endTime - depthStart, averageScore));

                        candidates.Clear();
                        candidates.AddRange(nextStepCandidates);
                        nextStepCandidates.Clear();

                        // Sort them so we search depth first.
                        candidates.Sort(delegate(WorldStep x, WorldStep y)
                        {
                            return -x.score.CompareTo(y.score);
                        });

                        candidateCount = 0;
                        candidatesForDepth = candidates.Count;

                        depth++;
                        depthStart = endTime;
                    }
                }
            }

            //Backtrack & build command set.

            commands.Clear();

            // After failures a lower-ranked plan is chosen. One failure takes BestSteps[1], the
            // second best, two failures take BestSteps[2], and the index is clamped to the last
            // entry. With no failures, the overall best step is used.
            if(mFailedCommandComboCount > 0 && BestSteps.Count > 0)
            {
                int index = mFailedCommandComboCount;
                if(index >= BestSteps.Count)
                {
                    index = BestSteps.Count - 1;
                }
                bestStep = BestSteps[index];
            }

            // Collects the moveset commands of every step from the root down to bestStep, in play
            // order.
            GetCommandsFromWorldStep(bestStep, commands, 0);
            TimeSpan totalTs = DateTime.UtcNow - start;
            Log(string.Format("World exploration done! Explored {0} worlds in {1} seconds.", count, totalTs.TotalSeconds));
            bestStep.Dump("", "  ", Log, false, true, null);

            // Concrete commands are created against a fresh snapshot of the live world, not
            // against the simulated world the plan came from.
            FSimAIWorld world = new FSimAIWorld(SimWorld);
            for(int i = 0; i < commands.Count; ++i)
            {
                SimCommandWrapper command = new SimCommandWrapper();
                
                //this command can be many depending on what type of spell/unit is being used
                command.simCommand = commands[i].CreateCommand(world);
                command.playOnType = PlayOnType.Instant;
                command.rerunSearchAfter = commands[i].RerunSearchAfter;

                // A potential command that cannot become a concrete one is left out. Only the
                // first such case, while the list is still empty, is reported.
                if(command.simCommand == null)
                {
                    // Only spit this out if it's the first command.
                    if(executionCommands.Count == 0)
                    {
                        FCoreUtil.Error("Skipping null for sim command[0]");
                    }
                    continue;
                }

                executionCommands.Add(command);
            }

            // Dropped if Thinking was cleared while the search ran.
            SetCommandQueue(executionCommands);
        }

        /// <summary>
        /// Builds the candidate movesets for one world, in this order: moves, attacks and unit
        /// spells for each of the player's ready units; up to three card spells; then up to three
        /// summon plays per affordable summon card, highest cost first. It rebuilds mMap and
        /// mPather for this world, and the Consider methods then use them.
        /// </summary>
        public List<FSimAIMoveset> GetBestPlays(int playerID, FSimAIWorld world)
        {
            // TargetPrioritySort and several scoring helpers read the priorities computed here.
            world.CalculateUnitPriorities(BoardScorer, false);

            List<FSimAIMoveset> plays = new List<FSimAIMoveset>();
            
            // Create a 2D grid describing the terrain
            mMap = new FSimAIMap(world);

            // Create the pather
            mPather = new FSimPather(mMap);
            mWaypoints.Clear();

            // Handle unit movement and tile attacks first
            for(int i = 0; i < world.Units.Count; i++)
            {
                var unit = world.Units[i];

                // Only the player's own units that have AP and are neither KO nor stunned produce
                // moves.
                if(unit.Player.ID != playerID || unit.AP < 1 || unit.KO || unit.Stunned)
                {
                    continue;
                }

                bool ignoreUnit = false;
                for(int j = 0; j < NoOpUnits.Count; ++j)
                {
                    if(unit.TriggerName == NoOpUnits[j] ||
                       unit.ProtoUnit.IsTag(NoOpUnits[j]))
                    {
                        ignoreUnit = true;
                        break;
                    }
                }
                if(ignoreUnit)
                {
                    continue;
                }

                // In Blitz worlds units offer no moves, attacks or unit spells; only cards are
                // considered.
                if(SimWorld.Blitz == false)
                {
                    List<FSimAIMoveset> unitMoves = GetBestUnitMoves(unit, world);
                    if(unitMoves != null)
                    {
                        // Unit moves are added in full; the limits are applied inside
                        // GetBestUnitMoves.
                        int unitMovesCount = 0;
                        int movesIndex = 0;
                        while(movesIndex < unitMoves.Count)
                        {
                            plays.Add(unitMoves[movesIndex]);
                            ++movesIndex;
                            ++unitMovesCount;
                        }
                    }
                }
            }

            // Then handle playing spells
            List<FSimAIMoveset> spells = ConsiderPlayingSpells(playerID, world);
            if(spells != null)
            {
                int counter;
                int spellIndex;
                // ConsiderPlayingSpells returns its movesets highest score first, with
                // special-case cards ahead of them, so only the first three are kept.
                for(counter = 0, spellIndex = 0; spellIndex < spells.Count && counter < 3; ++spellIndex, ++counter)
                {
                    plays.Add(spells[spellIndex]);
                }
            }

            // The player's entry in this world; without it no summons are offered.
            FSimAIPlayer player = world.GetPlayer(SimPlayer);
            if(player != null)
            {
                // Summons are offered only while this world is under the summon cap (or the cap is
                // negative) and under the card limit.
                if(mUnitSummonCap < 0 || world.UnitsSummoned < mUnitSummonCap)
                {
                    if(world.CardsPlayed < mCardLimitPerTurn)
                    {
                        // popCount sums the pop of all own units, KO ones included, for the pop
                        // cap test. unitsOnBoard counts only non-KO units with positive pop, for
                        // mMaxUnitsAllowed.
                        int popCount = 0;
                        int unitsOnBoard = 0;
                        for(int i = 0; i < world.Units.Count; ++i)
                        {
                            if(world.Units[i].Player == player.Player)
                            {
                                popCount += world.Units[i].ProtoUnit.PopCount;
                                if(!world.Units[i].KO && world.Units[i].ProtoUnit.PopCount > 0)
                                {
                                    unitsOnBoard++;
                                }
                            }
                        }

                        if(unitsOnBoard < mMaxUnitsAllowed)
                        {
                            // A copy sorted by cost, highest first, so expensive summons are tried
                            // first; the player's own card list keeps its order.
                            List<FSimAICard> affordableCards = new List<FSimAICard>(player.Cards);

                            affordableCards.Sort(delegate(FSimAICard x, FSimAICard y)
                            {
                                // Biggest first
                                return -x.Cost.CompareTo(y.Cost);
                            });

                            // Cards that cost more than the player's mana in this world are
                            // skipped.
                            for(int i = 0; i < affordableCards.Count; ++i)
                            {
                                if(affordableCards[i].Cost <= player.Mana)
                                {
                                    // && binds tighter than ||, so this reads: a summon card, or a
                                    // house power card whose prototype names a summon unit.
                                    if(affordableCards[i].IsTag("SummonCard", SimPlayer) ||
                                       affordableCards[i].IsTag("HousePowerCard", SimPlayer) &&
                                       !string.IsNullOrEmpty(affordableCards[i].ProtoCard.GetSummonProtoUnit()))
                                    {
                                        string unitName = affordableCards[i].ProtoCard.GetSummonProtoUnit();
                                        FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(unitName);

                                        // The new unit's pop plus the current pop must fit under
                                        // the cap. Example: with pop 4 and cap 6, a unit of pop 2
                                        // passes and a unit of pop 3 does not.
                                        if(protoUnit != null && protoUnit.PopCount + popCount <= player.PopCap)
                                        {
                                            List<FSimAIMoveset> newPlays = ConsiderSummon(world, affordableCards[i], protoUnit);

                                            for(int j = 0; j < newPlays.Count; ++j)
                                            {
                                                // At most the first three movesets, indexes 0 to 2,
                                                // are kept for each card.
                                                if(j > 2)
                                                {
                                                    break;
                                                }

                                                plays.Add(newPlays[j]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return plays;
        }

        // Check if a unit can do anything interesting. Currently it makes plans for attack,
        // then checks movement toward it's target if needed.
        protected List<FSimAIMoveset> GetBestUnitMoves(FSimAIUnit unit, FSimAIWorld world)
        {
            // KO, out-of-AP and stunned units have no moves; null tells the caller there is
            // nothing to add.
            if(unit.KO)
                return null;

            if(unit.AP <= 0)
                return null;

            if(unit.Stunned)
                return null;

            // Boss units behave differently: they wander to random spots inside their summon
            // columns and attack only targets near that strip.
            bool bossUnit = unit.ProtoUnit.IsTag("Boss");

            // Span of the player's summon columns. With no columns, the values stay at 99 and 0.
            int closestSummonColumn = 99;
            int farthestSummonColumn = 0;

            for(int i = 0; i < unit.Player.SummonColumns.Count; ++i)
            {
                int column = unit.Player.SummonColumns[i];
                if(column < closestSummonColumn)
                {
                    closestSummonColumn = column;
                }
                if(column > farthestSummonColumn)
                {
                    farthestSummonColumn = column;
                }
            }

            List<FSimAIMoveset> plays = new List<FSimAIMoveset>();
            List<FSimAIUnit> targets = new List<FSimAIUnit>();

            // Have a consistent seed for this unit's potential targets
            FRandom rand = new FRandom(world.World.StepNumber + unit.SimID.ID);


            // Evaluate movement options
            if(unit.Movable && !unit.Rooted && unit.Move > 0)
            {
                // A boss moves only with full AP, to a random tile within its summon columns. Up
                // to 20 draws are made to find a tile other than its current one, and the last
                // draw is used even if it matches.
                if(bossUnit)
                {
                    // Go to a unique random spawning position, if not AP starved.
                    if(unit.AP == unit.MaxAP)
                    {
                        FPoint2 target = new FPoint2(unit.Position);

                        for(int i = 0; target == unit.Position && i < 20; ++i)
                        {
                            target.Set(rand.RangeInt(closestSummonColumn, farthestSummonColumn), rand.RangeIntExclusive(0, world.World.Size.z));
                        }

                        // No target unit is given, only the position; apLimit 99 lets the walk use
                        // all of the unit's AP.
                        FSimAIMoveset spot = ConsiderMoveToTarget(world, unit, null, target, 99);
                        if(spot != null)
                        {
                            plays.Add(spot);                        
                        }
                    }
                }
                else
                {
                    // Populate a list of all targets and sort based on priority
                    for(int i = 0; i < world.Units.Count; i++)
                    {
                        // Move targets are enemies plus any unit named in TargetTriggerNames. With
                        // none, null is returned, so this unit also contributes no attack or spell
                        // plays for this world.
                        if(unit.Player.IsValidAlliance(world.Units[i].Player, FSimPlayer.Alliances.Enemy))
                        {
                            targets.Add(world.Units[i]);
                        }
                        else if(world.Units[i].TriggerName.Valid() && TargetTriggerNames.Contains(world.Units[i].TriggerName))
                        {
                            targets.Add(world.Units[i]);
                        }
                    }
                    if(targets.Count == 0)
                    {
                        return null;
                    }
                    // Highest-priority targets come first.
                    targets.Sort(world.TargetPrioritySort);

                    // count counts planned moves, not targets tried, so targets without a path do
                    // not use up the two slots.
                    int count = 0;

                    for(int i = 0; i < targets.Count; ++i)
                    {
                        if(count >= 2)
                        {
                            break;
                        }

                        FSimAIUnit target = targets[i];
                        FSimAIMoveset spot = ConsiderMoveToTarget(world, unit, target, target.Position, 99);

                        if(spot != null)
                        {
                            plays.Add(spot);
                            ++count;
                        }
                    }
                }
            }

            // Evaluate play options for spells
            for(int h = 0; h < unit.ProtoGears.Count; h++)
            {
                FSimProtoGear gear = unit.ProtoGears[h];

                for(int i = 0; i < gear.Spells.Count; i++)
                {
                    // counter caps each spell at three plays and is reset for every spell.
                    int counter = 0;
                    FSimAISpell spell = unit.GetSpell(gear.Spells[i]);

                    // Attack calculations are different.
                    if(spell.BaseSpell.Name == "Attack")
                    {
                        // Attack targets come from the range query for enemies plus
                        // TargetTriggerNames. The filters below remove entries in place and step
                        // the index back so none are skipped.
                        targets.Clear();
                        world.GetTargetsInRange(unit, spell, FSimPlayer.Alliances.Enemy, TargetTriggerNames, targets);
                        for(int j = 0; j < targets.Count; ++j)
                        {
                            if(bossUnit)
                            {
                                // Bosses attack only targets within their reach of the summon
                                // strip. Example: columns 5 to 7 and RangeMax 2 keep targets with
                                // x from 3 to 9.
                                if(targets[j].Position.x < (closestSummonColumn - unit.RangeMax) ||
                                   targets[j].Position.x > (farthestSummonColumn + unit.RangeMax))
                                {
                                    targets.RemoveAt(j);
                                    --j;
                                    continue;
                                }
                            }

                            // Targets already counted mConsiderTargetCap times are removed.
                            if(targets[j].TargetedCount >= mConsiderTargetCap)
                            {
                                targets.RemoveAt(j);
                                --j;
                            }
                        }

                        // Neutral targets are tried only if no enemy attack produced a moveset.
                        bool considerBreakables = true;

                        //no need to attack breakables that don't yield reward, checking for enemies first
                        if(targets.Count > 0)
                        {
                            // Hard sorts by priority. Easy and Medium shuffle with the unit's
                            // seeded generator, so the same board gives the same order.
                            if(!mTargetAtRandom)
                            {
                                targets.Sort(world.TargetPrioritySort);
                            }
                            else
                            {
                                targets.Shuffle(rand);
                            }

                            // Quick AI balance
                            for(int j = 0; j < targets.Count && counter < 3; ++j)
                            {
                                // Each successful ConsiderAttack counts once toward the limit of
                                // three, even though it can return two movesets.
                                List<FSimAIMoveset> newAttacks = ConsiderAttack(world, unit, targets[j], spell);
                                if(newAttacks != null)
                                {
                                    plays.AddRange(newAttacks);
                                    considerBreakables = false;
                                    ++counter;
                                }
                            }
                        }

                        if(considerBreakables)
                        {
                            targets.Clear();
                            world.GetTargetsInRange(unit, spell, FSimPlayer.Alliances.Neutral, TargetTriggerNames, targets);
                            targets.Sort(world.TargetPrioritySort);
                            for(int j = 0; j < targets.Count && counter < 3; ++j)
                            {
                                // Neutral attacks pass considerBuff false, so no card is paired
                                // with them.
                                List<FSimAIMoveset> newAttacks = ConsiderAttack(world, unit, targets[j], spell, false);
                                if(newAttacks != null)
                                {
                                    plays.AddRange(newAttacks);
                                    counter++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Evaluate all other spells
                        targets.Clear();
                        // Other unit spells may target any unit in range, sorted by priority. The
                        // caster itself is skipped, and counter grows by the number of movesets
                        // returned.
                        world.GetTargetsInRange(unit, spell, FSimPlayer.Alliances.Any, null, targets);
                        targets.Sort(world.TargetPrioritySort);
                        for(int j = 0; j < targets.Count && counter < 3; ++j)
                        {
                            if(unit != targets[j])
                            {
                                List<FSimAIMoveset> newCommands = ConsiderUnitSpell(world, unit, targets[j], spell);
                                if(newCommands != null)
                                {
                                    plays.AddRange(newCommands);
                                    counter += newCommands.Count;
                                }
                            }
                        }
                    }
                }
            }

            return plays;
        }


        // Load our command set in to the linear list
        protected void GetCommandsFromWorldStep(WorldStep step, List<FSimAIPotentialCommand> commands, int setNumber)
        {
            // Recurses to the root first and then appends this step's commands, so the list runs
            // from the first move of the plan to the last. The root has no move and adds nothing.
            if(step != null && step.previous != null)
            {
                GetCommandsFromWorldStep(step.previous, commands, setNumber++);
            }

            if(step != null && step.move != null)
            {
                for(int i = 0; i < step.move.Commands.Count; ++i)
                {
                    // Each potential command is tagged with the set number, and the list receives
                    // the same command objects the moveset holds.
                    step.move.Commands[i].CommandSet = setNumber;
                }

                commands.AddRange(step.move.Commands);
            }
        }

        //==========================================================================
        // Move functions
        //==========================================================================

        protected FPoint2 FindEmptySummonTileForAttack(FSimAIWorld world, FSimAICard card, FSimAIUnit target)
        {
            // Finds a tile in the player's summon columns from which a unit summoned by this card
            // could hit target. The tile must be passable for the unit's terrain layer and within
            // its damage range by Manhattan distance. One match is picked with a generator seeded
            // by step number and card ID, and invalid is returned when there is none.
            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(card.ProtoCard.GetSummonProtoUnit());
            if(protoUnit == null)
            {
                return FPoint2.invalid;
            }

            int minimumRange = protoUnit.GetDamageMinimumRange();
            int maximumRange = protoUnit.GetDamageMaximumRange();

            List<FPoint2> possibles = new List<FPoint2>();
            int index = -1;

            mMap = new FSimAIMap(world);

            // A negative minimum or maximum damage range yields no candidate tiles.
            if(minimumRange >= 0 && maximumRange >= 0)
            {
                // Only need columsn not player.
                List<int> columns = new List<int>(SimPlayer.SummonColumns);
                // Scan order only affects the list order, because the final pick among candidates
                // is random.
                columns.Sort(); // left to right incr
                if(GetGoingRight())
                {
                    columns.Reverse(); // right to left for red team
                }

                // Go through each column and find a valid enemy target.
                for(int j = 0; j < columns.Count; ++j)
                {
                    int column = columns[j];

                    // Every row of the column is tested; tiles the summoned unit cannot stand on
                    // are skipped.
                    for(int i = 0; i < SimWorld.Map.Size.z; ++i)
                    {
                        if(mMap.GetPassable(column, i, protoUnit.TerrainLayer) == false)
                        {
                            continue;
                        }

                        // Manhattan distance from the target to this tile. Example: a target at
                        // (4,2) and a tile at (6,3) gives 3, which is accepted for a damage range
                        // of 1 to 3.
                        int distance = target.Position.ManhattanDistanceTo(column, i);
                        if(distance >= minimumRange && distance <= maximumRange)
                        {
                            possibles.Add(new FPoint2(column, i));
                        }
                    }
                }
            }

            if(possibles.Count > 0)
            {
                FRandom rand = new FRandom(world.World.StepNumber + card.ID);
                index = rand.RangeIntExclusive(0, possibles.Count);
                return possibles[index];
            }
            return FPoint2.invalid;
        }
        /// <summary>
        /// Collects live-world units that match tag (when given) and the alliance relation to this
        /// player into r, clearing r first when asked. KO units are included only when allowKO is
        /// set.
        /// </summary>
        protected void FindUnits(string tag, FSimPlayer.Alliances relation, List<FSimUnit> r, bool allowKO, bool clear)
        {
            if(clear)
            {
                r.Clear();
            }
            for(int i = 0; i < SimWorld.SearchableUnits.Count; i++)
            {
                FSimUnit unit = SimWorld.SearchableUnits[i];
                // Units tagged SpiderStalagmite001 are never returned.
                if(unit.IsTag("SpiderStalagmite001"))
                {
                    //this shouldn't be in world.searchableunits but it is
                    continue;
                }

                if(!allowKO && unit.IsKO)
                {
                    continue;
                }

                if(!string.IsNullOrEmpty(tag) && !unit.IsTag(tag))
                {
                    continue;
                }

                if(!SimPlayer.IsValidAlliance(unit.Player, relation))
                {
                    continue;
                }

                r.Add(unit);
            }
        }

        /// <summary>
        /// Chooses a tile for this card's unit. When the last parameter is true, it takes the first
        /// summon column, counted from the side away from the enemy, that has an empty tile.
        /// Otherwise it looks for tiles in range of the best enemy target and falls back to
        /// scanning summon columns from the enemy's side. The final pick uses the shared generic
        /// generator.
        /// </summary>
        protected FPoint2 FindEmptySummonTile(FSimProtoCard simCard, FSimAIWorld world, bool safe = false)
        {
            if(simCard == null)
            {
                return FPoint2.invalid;
            }

            FSimProtoUnit protoUnit = FSimProtoUnitManager.GetProtoUnit(simCard.GetSummonProtoUnit());
            if(protoUnit == null)
            {
                return FPoint2.invalid;
            }

            int minimumRange = protoUnit.GetDamageMinimumRange();
            int maximumRange = protoUnit.GetDamageMaximumRange();

            List<FPoint2> possibles = new List<FPoint2>();
            int index = -1;

            // Create a 2D grid describing the terrain
            mMap = new FSimAIMap(world);

            // The scan covers the full board width, skips columns not in SummonColumns, and
            // returns at the first column with an empty tile. Example: going right on an 8-wide
            // board, columns 0, 1 and 2 are checked in that order.
            if(safe)
            {
                // Start at the rightmost column if facing left
                int column = 0;
                int direction = 1;
                if(!GetGoingRight())
                {
                    column = SimWorld.Map.Size.x - 1;
                    direction = -1;
                }

                for(int i = 0; i < SimWorld.Map.Size.x; ++i)
                {
                    // Skip columns the AI does not summon on
                    if(!SimPlayer.SummonColumns.Contains(column))
                    {
                        column += direction;
                        continue;
                    }
                    FindEmptyTiles(mMap, column, column, possibles);
                    if(possibles.Count <= 0)
                    {
                        column += direction;
                        continue;
                    }
                    index = FRandom.Generic.RangeIntExclusive(0, possibles.Count);
                    return possibles[index];
                }
                return FPoint2.invalid;
            }

            if(minimumRange >= 0 && maximumRange >= 0)
            {
                // Same seed as FindEmptySummonTileForAttack for this card, so the shuffled target
                // order repeats for the same board.
                FRandom rand = new FRandom(world.World.StepNumber + simCard.ID);
                // Attackable enemies; priorities are recomputed before sorting.
                List<FSimAIUnit> targets = world.GetUnits("Attackable", SimPlayer, FSimPlayer.Alliances.Enemy);
                world.CalculateUnitPriorities(BoardScorer, false);

                if(!mTargetAtRandom)
                {
                    targets.Sort(world.TargetPrioritySort);
                }
                else
                {
                    targets.Shuffle(rand);
                }

                List<int> columns = new List<int>(SimPlayer.SummonColumns);
                columns.Sort(); // left to right incr
                if(GetGoingRight())
                {
                    columns.Reverse(); // right to left for red team
                }

                // Go through each enemy unit, and out possible summoning tiles
                while(targets.Count > 0)
                {
                    // Targets are taken in order until one yields at least one tile, and only that
                    // target's tiles are kept.
                    FSimAIUnit target = targets[0];
                    targets.RemoveAt(0);

                    // Go through each column and find a valid enemy target
                    for(int j = 0; j < columns.Count; ++j)
                    {
                        int column = columns[j];

                        // We know the column is within summoning range, because it came from the list. We
                        // don't need to check column cap because other islands may have already capped.
                        // It may be within a distance visible to the enemy, which restricts summon range.
                        if(Math.Abs(column - target.Position.x) > maximumRange)
                        {
                            // A column whose x distance to the target exceeds the maximum range
                            // cannot hold a tile in range, so it is skipped before the per-tile
                            // check.
                            continue;
                        }

                        // Find all empty spaces in the target column, and find a valid summon position
                        // next to a valid target enemy in that column
                        for(int i = 0; i < SimWorld.Map.Size.z; ++i)
                        {
                            // Skip tiles that can't be filled (other units, terrain, crossing a gap, etc)
                            if(mMap.GetPassable(column, i, protoUnit.TerrainLayer) == false)
                            {
                                continue;
                            }

                            // Accepts tiles whose Manhattan distance to the target lies within the
                            // unit's damage range, inclusive at both ends.
                            int distance = target.Position.ManhattanDistanceTo(column, i);
                            if(distance >= minimumRange && distance <= maximumRange)
                            {
                                possibles.Add(new FPoint2(column, i));
                            }
                        }
                    }

                    if(possibles.Count > 0)
                    {
                        break;
                    }
                }
            }

            // If list has no legit targets which are in summoning range...
            if(possibles.Count <= 0)
            {
                int column = SimWorld.Map.Size.x - 1;
                int direction = -1;
                if(!GetGoingRight())
                {
                    column = 0;
                    direction = 1;
                }

                for(int i = 0; i < SimWorld.Map.Size.x; ++i)
                {
                    // Skip columns the AI does not summon on
                    if(!SimPlayer.SummonColumns.Contains(column))
                    {
                        column += direction;
                        continue;
                    }
                    FindEmptyTiles(mMap, column, column, possibles);
                    if(possibles.Count <= 0)
                    {
                        column += direction;
                        continue;
                    }
                }
            }

            // Invalid when no strategy found a candidate. Most callers test IsValid;
            // TempSummonUnits leaves the decision to CanPlayCard.
            if(possibles.Count <= 0)
            {
                return FPoint2.invalid;
            }

            index = FRandom.Generic.RangeIntExclusive(0, possibles.Count);
            FPoint2 pos = possibles[index];

            return pos;
        }

        /// <summary>
        /// Adds empty tiles from each column from startColumn to endColumn, inclusive, through the
        /// single-column overload. Example: 3 to 5 scans columns 3, 4 and 5, and equal values scan
        /// one column.
        /// </summary>
        protected void FindEmptyTiles(FSimAIMap map, int startColumn, int endColumn, List<FPoint2> tiles)
        {
            if(map == null)
            {
                return;
            }

            int dynamicColumn = startColumn;
            int loopCount =  (endColumn - startColumn) + 1;
            for(int i = 0; i < loopCount; ++i)
            {
                FindEmptyTiles(map, dynamicColumn, tiles);
                if(endColumn > startColumn)
                {
                    dynamicColumn++;
                }
                else if(endColumn < startColumn)
                {
                    dynamicColumn--;
                }
            }
        }

        /// <summary>
        /// Adds every tile of the column that the map reports passable, from z 0 up to the map
        /// height minus one.
        /// </summary>
        protected void FindEmptyTiles(FSimAIMap map, int column, List<FPoint2> tiles)
        {
            if(map == null)
            {
                return;
            }

            FPoint2 position = new FPoint2(column, 0);
            while(position.z < map.Map.Size.z)
            {
                if(map.GetPassable(position) == true)
                {
                    tiles.Add(position);
                }
                position.z += 1;
            }
        }

        /// <summary>
        /// Plans a walk toward position (or target) of up to min(AP, apLimit) move commands. Each
        /// leg is pathed and applied on a clone, so the next leg starts where the last ended.
        /// Planning stops on a path failure or a completed path, and null is returned if no leg was
        /// produced.
        /// </summary>
        protected FSimAIMoveset ConsiderMoveToTarget(FSimAIWorld world, FSimAIUnit unit, FSimAIUnit target, FPoint2 position, int apLimit)
        {
            // This was once a magic a decision, but now it allows for the highest scoring move to be determined by comparing the result of all moves

            if(unit.Rooted || unit.Move == 0 || unit.Movable == false)
            {
                return null;
            }

            FSimAIMoveset transition = new FSimAIMoveset();
            FSimAIWorld testWorld = world.Clone();
            FSimAIUnit testUnit = testWorld.GetUnit(unit.SimID.ID);

            // Example: a unit with 2 AP and apLimit 99 gets at most two legs.
            int numTimes = unit.AP <= apLimit ? unit.AP : apLimit;

            for(int i = 0; i < numTimes; ++i)
            {
                FSimPather.PathResult result = testWorld.PatherLowLevel(mPather, mMap, testUnit, testUnit.Position, target, position, testUnit.RangeMax,
                                                                        testUnit.Move, mWaypoints, true, false);

                // Complete, Partial and PartialMoveRange all give a usable leg; any other result
                // ends planning.
                if(result != FSimPather.PathResult.Complete && result != FSimPather.PathResult.Partial &&
                   result != FSimPather.PathResult.PartialMoveRange)
                {
                    break;
                }
            
                // Travel along our path no more than our move value

                if(mWaypoints.Count > 0)
                {
                    // The command names the original unit, while its effect is applied to the
                    // clone so the next leg paths from the new tile.
                    FSimAIPotentialCommandMove potential = new FSimAIPotentialCommandMove(unit, mWaypoints[mWaypoints.Count - 1]);
                    transition.Commands.Add(potential);
                    potential.Apply(testWorld);
                }

                // We did it!
                if(result == FSimPather.PathResult.Complete)
                {
                    break;
                }
            }

            if(transition.Commands.Count > 0)
            {
                return transition;
            }

            return null;
        }

        /// <summary>
        /// Picks the affordable card that scores best as support for unit attacking target, trying
        /// each card both on the attacker and on the target. The winner needs a score above zero,
        /// and ties keep the earlier card. The first hint's Target value decides the play: 0 plays
        /// with no target, 1 plays on the chosen unit, and anything else gives null.
        /// </summary>
        protected FSimAIPotentialCommand ConsiderPlayingBuff(FSimAIWorld world, FSimAIPlayer player, FSimAIUnit unit, FSimAIUnit target, int distance)
        {
            // Check all cards affordable in the players hand for anything good. For now we don't
            // really care about saving cards for later, the AI always does something.

            int bestPlayScore = 0;
            FSimAICard bestCard = null;
            bool bestOnTarget = false;

            for(int i = 0; i < player.Cards.Count; ++i)
            {
                FSimAICard card = player.Cards[i];

                // Play any time we don't have to worry about it. Selecting a card to play should be
                // completely indpendent of the target selection.
                if(player.Mana < card.Cost || card.Spell == null)
                {
                    continue;
                }

                int score = ScoreSpellForAttackSupport(card, unit, target, world, distance, false);
                if(score > bestPlayScore)
                {
                    bestCard = card;
                    bestPlayScore = score;
                    bestOnTarget = false;
                }

                // Score for playing it on the target
                int playScore = ScoreSpellForAttackSupport(card, unit, target, world, distance, true);
                if(playScore > bestPlayScore)
                {
                    bestCard = card;
                    bestPlayScore = playScore;
                    bestOnTarget = true;
                }
            }

            if(bestCard != null)
            {
                if(bestCard.Spell.Hints[0].Target == 0)
                {
                    return PlayCardNoTarget(world, SimID, bestCard);
                }
                
                if(bestCard.Spell.Hints[0].Target == 1)
                {
                    if(bestOnTarget)
                    {
                        return PlayCardOnUnit(world, SimID, bestCard, target);
                    }

                    return PlayCardOnUnit(world, SimID, bestCard, unit);
                }
            }
            return null;
        }

        /// <summary>
        /// Scores a card as support for an attack; -1 means do not play it. onTarget says whether
        /// the card would be cast on the target or on the attacker. Cards with more than one target
        /// are rejected, and single-target cards must be castable on the chosen unit. Each hint
        /// then adds or subtracts points.
        /// </summary>
        protected int ScoreSpellForAttackSupport(FSimAICard card, FSimAIUnit unit, FSimAIUnit target, FSimAIWorld world, int
            distance, bool onTarget)
        {
            if(card == null)
            {
                return -1;
            }

            FSimAISpell spell = card.Spell;

            int count = spell.TargetCount;

            if(count > 1)
            {
                return -1;
            }

            if(count == 1)
            {
                if(onTarget)
                {
                    if(!card.CanTarget(target))
                    {
                        return -1;
                    }
                }
                else
                {
                    if(!card.CanTarget(unit))
                    {
                        return -1;
                    }
                }
            }

            // Computed once from the target's range and the attack distance. It feeds the Armor
            // and Health buff cases and the Revenge and Stun debuff cases.
            bool revenge = target.CanRevenge && (target.RangeMax <= distance && target.RangeMin >= distance);

            int score = 0;

            for(int j = 0; j < spell.Hints.Count; j++)
            {
                FSimAIPlayHint hint = spell.Hints[j];

                // Random effects can't be planned for.
                if(hint.Is(FSimAIPlayHint.Targeting.Random, null, null, null))
                {
                    continue;
                }

                // Summon and movement hints make the card unsuitable as attack support.
                if(hint.Is(null, null, FSimAIPlayHint.Purpose.Summon, null))
                {
                    return -1;
                }

                if(hint.Is(null, null, FSimAIPlayHint.Purpose.Movement, null))
                {
                    return -1;
                }

                // An area hint counts only if, judged by tags, it affects the attacker (ally or
                // any hints) or the target (enemy or any hints). An area destroy hint that would
                // hit the attacker rejects the card.
                if(hint.Is(FSimAIPlayHint.Targeting.Many, null, null, null))
                {
                    bool affects = false;
                    if(hint.Is(null, FSimAIPlayHint.Alliance.Ally, null, null) ||
                       hint.Is(null, FSimAIPlayHint.Alliance.Any, null, null))
                    {
                        if(unit.IsTags(unit.Player, hint.Tags))
                        {
                            if(hint.Is(null, null, FSimAIPlayHint.Purpose.Destroy, null))
                            {
                                return -1;
                            }
                            affects = true;
                        }
                    }

                    if(!affects)
                    {
                        if(hint.Is(null, FSimAIPlayHint.Alliance.Enemy, null, null) ||
                           hint.Is(null, FSimAIPlayHint.Alliance.Any, null, null))
                        {
                            if(target.IsTags(target.Player, hint.Tags))
                            {
                                affects = true;
                            }
                        }
                    }

                    if(!affects)
                    {
                        continue;
                    }
                }

                // Poison on the target scores 4 when the attacker's plain hit would not kill but
                // the poison-multiplied hit would. Example: Attack 3 with multiplier 2 gives 3*2+1
                // = 7, and a target with health plus armor 5 survives 3 but not 7.
                if(hint.Is(null, FSimAIPlayHint.Alliance.Enemy, FSimAIPlayHint.Purpose.Poison, null) ||
                   hint.Is(FSimAIPlayHint.Targeting.Single, FSimAIPlayHint.Alliance.Any, FSimAIPlayHint.Purpose.Poison, null))
                {
                    if(onTarget && unit.ProtoUnit.PoisonUnitDamageMultiplier > 1 && !target.Poison)
                    {
                        int damage = unit.Attack * unit.ProtoUnit.PoisonUnitDamageMultiplier + 1; //the base poison +1
                        int health = target.Health + target.Armor;
                        if(health - unit.Attack > 0 && health - damage <= 0)
                        {
                            score += 4;
                        }
                    }
                }

                // Buff hints are scored only for effects cast on the attacker; when onTarget is
                // set, both inner tests are skipped.
                if(hint.Is(null, FSimAIPlayHint.Alliance.Ally, FSimAIPlayHint.Purpose.Buff, null) ||
                   hint.Is(FSimAIPlayHint.Targeting.Single, FSimAIPlayHint.Alliance.Any, FSimAIPlayHint.Purpose.Buff, null))
                {
                    for(int i = 0; i < hint.Effects.Count; i++)
                    {
                        FSimAIPlayHint.EffectHint effectHint = hint.Effects[i];
                        int? amount = effectHint.GetAmount(world, unit.Player);
                        // A buff that also damages the attacker costs points. Example: health 3,
                        // armor 1 and damage 3 leaves 1, which is within 2 and costs 2; damage of
                        // 4 or more rejects the card.
                        if(!onTarget && effectHint.What == FSimAIPlayHint.Purpose.Damage)
                        {
                            //hurts buffs
                            if(amount.HasValue)
                            {
                                int difference = unit.Health + unit.Armor - amount.Value;
                                if(difference <= 0)
                                {
                                    return -1;
                                }
                                if(difference <= 2)
                                {
                                    score -= 2;
                                }
                                else
                                {
                                    score -= 1;
                                }
                            }
                            else
                            {
                                score -= 1;
                            }
                        }
                        if(!onTarget && effectHint.What == FSimAIPlayHint.Purpose.Buff)
                        {
                            switch(effectHint.Which)
                            {
                                case FSimAIPlayHint.Stat.Armor:
                                {
                                    // Armor buffs matter only when the target's revenge hits
                                    // harder than the current armor. If the attacker survives
                                    // anyway it earns 1. Otherwise a known amount that saves it
                                    // earns 3 and one that does not costs 1, while an unknown
                                    // amount earns 1 when the attacker falls short by 2 or less.
                                    if(revenge == true && target.Attack > unit.Armor)
                                    {
                                        int difference = (unit.Armor + unit.Health) - target.Attack;
                                        if(difference > 0)
                                        {
                                            // Player deserves some credit that blocking is bad when
                                            // you are going to take hp damage.
                                            score += 1;
                                        }
                                        else
                                        {
                                            if(amount.HasValue)
                                            {
                                                difference += amount.Value;
                                                if(difference > 0)
                                                {
                                                    // Defending is valuable if you won't die.
                                                    score += 3;
                                                }
                                                else
                                                {
                                                    score += -1;
                                                }
                                            }
                                            else
                                            {
                                                // Setting armor to 1 should be done most of the time
                                                // if we're going to revenge kill though.
                                                if(difference >= -2)
                                                {
                                                    score += 1;
                                                }
                                                else
                                                {
                                                    score -= 1;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                                case FSimAIPlayHint.Stat.Attack:
                                {
                                    // An attack buff is wasted when the attack already kills.
                                    // Example: Attack 3 against health 4 and armor 1 leaves 2 to
                                    // go; a +2 buff closes the gap and scores 4, and a +1 scores
                                    // 2.
                                    if(unit.Attack >= (target.Health + target.Armor))
                                    {
                                        score += -1;
                                    }
                                    else
                                    {
                                        // Give little partial credit if we at least do damage.
                                        if(unit.Attack > target.Armor)
                                        {
                                            int difference = ((target.Health + target.Armor)
                                                              - unit.Attack);
                                            if(amount.HasValue)
                                            {
                                                difference -= amount.Value;
                                                if(difference <= 0)
                                                {
                                                    score += 4;
                                                }
                                                else
                                                {
                                                    score += 2;                                                
                                                }
                                            }
                                            else
                                            {
                                                score += 1;                                                
                                            }
                                        }
                                        else
                                        {
                                            score += 1;                                                
                                        }
                                    }
                                    break;
                                }
                                case FSimAIPlayHint.Stat.Gear:
                                {
                                    // Gear buffs are rejected if the unit already has gear, or if
                                    // it attacked this turn, unless it is poisoned and the hint
                                    // heals.
                                    if(unit.HasGear)
                                    {
                                        // Can't buff this target's gear.
                                        return -1;
                                    }

                                    bool special = unit.Poison &&
                                                   (hint.Is(null, null, FSimAIPlayHint.Purpose.Heal, null) ||
                                                    hint.Is(null, null, FSimAIPlayHint.Purpose.TechnicalHeal, null));
                                    if(unit.AttackedThisTurn && !special)
                                    {
                                        return -1;
                                    }

                                    score++;
                                    break;
                                }
                                case FSimAIPlayHint.Stat.Health:
                                {
                                    // Health buffs count only when the target's revenge would kill
                                    // the attacker; a known amount that lets it survive earns 3.
                                    if(revenge == true && target.Attack >= (unit.Health + unit.Armor))
                                    {
                                        int difference = (unit.Armor + unit.Health) - target.Attack;
                                        if(amount.HasValue)
                                        {
                                            difference += amount.Value;
                                            if(difference > 0)
                                            {
                                                // Defending is valuable if you won't die.
                                                score += 3;
                                            }
                                            else
                                            {
                                                score += -1;
                                            }
                                        }
                                        else
                                        {
                                            if(difference >= -2)
                                            {
                                                score += 1;
                                            }
                                            else
                                            {
                                                score += -1;
                                            }
                                        }
                                    }
                                    break;
                                }
                                case FSimAIPlayHint.Stat.Pierce:
                                {
                                    // Pierce is wasted on a unit that already has it. Otherwise it
                                    // helps against armored targets the attack does not already
                                    // overkill, scoring 4 when the attack at least equals the
                                    // target's health.
                                    if(unit.Pierce)
                                    {
                                        score += -1;
                                        break;
                                    }

                                    if(target.Armor > 0 && unit.Attack <= (target.Armor + target.Health))
                                    {
                                        if(unit.Attack >= target.Health)
                                        {
                                            score += 4;
                                        }
                                        else
                                        {
                                            score += 1;
                                        }
                                    }
                                    break;
                                }
                                case FSimAIPlayHint.Stat.Shield:
                                {
                                    // Shield: an already shielded unit costs 3; a target that hits
                                    // hard enough to kill earns 3; a target attack of 4 or more
                                    // earns 1, and one of 2 or less costs 1.
                                    if(unit.Shield)
                                    {
                                        score += -3;
                                    }
                                    else if(target.Attack >= (unit.Health + unit.Armor))
                                    {
                                        score += 3;
                                    }
                                    else if(target.Attack >= 4)
                                    {
                                        score += 1;
                                    }
                                    else if(target.Attack <= 2)
                                    {
                                        score += -1;
                                    }
                                    break;
                                }
                                default:
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else if(hint.Is(null, FSimAIPlayHint.Alliance.Enemy, FSimAIPlayHint.Purpose.Debuff, null) ||
                        hint.Is(FSimAIPlayHint.Targeting.Single, FSimAIPlayHint.Alliance.Any, FSimAIPlayHint.Purpose.Debuff, null))
                {
                    // Debuff hints score only effects placed on the target.
                    for(int i = 0; i < hint.Effects.Count; i++)
                    {
                        FSimAIPlayHint.EffectHint effectHint = hint.Effects[i];
                        int? amount = effectHint.GetAmount(world, unit.Player);
                        if(!onTarget || effectHint.What != FSimAIPlayHint.Purpose.Debuff)
                        {
                            continue;
                        }

                        switch(effectHint.Which)
                        {
                            case FSimAIPlayHint.Stat.Healing:
                            {
                                break;
                            }
                            case FSimAIPlayHint.Stat.Armor:
                            {
                                // Armor debuff order: a target with no armor costs 1, and an
                                // attack that already kills costs 1. An attack that reaches health
                                // but not health plus armor earns 2, and otherwise armor of 2 or
                                // more earns 1.
                                if(target.Armor <= 0)
                                {
                                    score -= 1;
                                    break;
                                }
                                if(unit.Attack >= (target.Armor + target.Health))
                                {
                                    score += -1;
                                    break;
                                }
                                if(unit.Attack >= target.Health)
                                {
                                    score += 2;
                                    break;
                                }
                                if(target.Armor >= 2)
                                {
                                    score += 1;
                                }
                                break;
                            }
                            case FSimAIPlayHint.Stat.Attack:
                            {
                                if(!amount.HasValue)
                                {
                                    break;
                                }

                                // Attack debuffs matter when the target's counterattack would kill
                                // the attacker. A negative amount is subtracted from the deficit,
                                // and a positive one is treated as dividing the target's attack.
                                // Example: attacker armor plus health 4, target attack 6 and
                                // amount 2 gives 4 - 3 = 1, so 3 points.
                                int difference = (unit.Armor + unit.Health) - target.Attack;
                                if(difference <= 0)
                                {
                                    if(amount.Value < 0)
                                    {
                                        difference -= amount.Value;
                                    }
                                    else
                                    {
                                        // Positive debuffs usually fail, so approximate score added as if it works.
                                        difference = ((unit.Armor + unit.Health) - (target.Attack / amount.Value));
                                    }

                                    if(difference > 0)
                                    {
                                        score += 3;
                                    }
                                    else
                                    {
                                        score += -1;
                                    }
                                }
                                else
                                {
                                    score += 1;
                                }
                                break;
                            }
                            case FSimAIPlayHint.Stat.Health:
                            {
                                if(unit.Attack <= target.Armor)
                                {
                                    score += -1;
                                }
                                if(unit.Attack >= (target.Health + target.Armor))
                                {
                                    score += -1;
                                    break;
                                }
                                if(!amount.HasValue)
                                {
                                    break;
                                }

                                // Example: target health 6 with amount 2 gives 3; plus armor 1 is
                                // 4; minus attack 4 is 0. The debuff enables a kill and scores 4.
                                int hits = (target.Health / amount.Value);
                                hits += target.Armor;
                                hits -= unit.Attack;
                                if(hits > 0)
                                {
                                    break;
                                }
                                score += 4;
                                break;
                            }
                            case FSimAIPlayHint.Stat.Revenge:
                            {
                                // A revenge debuff costs 2 when the target cannot revenge, and
                                // earns 3 only when revenge is possible and would kill the
                                // attacker.
                                if(target.CanRevenge == false)
                                {
                                    // Target's special is used or unavailable. Spell is worthless.
                                    score += -2;
                                    break;
                                }

                                if(revenge == false || target.Attack < unit.Health + unit.Armor)
                                {
                                    break;
                                }

                                score += 3;
                                break;
                            }
                            case FSimAIPlayHint.Stat.Stun:
                            {
                                // Stunning an already stunned target costs 1; stunning one whose
                                // revenge would kill the attacker earns 3.
                                if(target.Stunned)
                                {
                                    score -= 1;
                                }
                                else if(revenge && target.Attack >= unit.Health + unit.Armor)
                                {
                                    score += 3;
                                }
                                break;
                            }
                            default:
                            {
                                break;
                            }
                        }
                    }
                }
                else if(target.Shield == true)
                {
                    // Against a shielded target, enemy damage cards that can break the shield earn
                    // credit: 1 for single targeting and 1 more for damage of 2 or less.
                    if(hint.Is(null, FSimAIPlayHint.Alliance.Enemy, FSimAIPlayHint.Purpose.Damage, null))
                    {
                        if(hint.How == FSimAIPlayHint.Targeting.Single)
                        {
                            score += 1;
                        }

                        FSimAIPlayHint.EffectHint effectHint = hint.GetEffect(FSimAIPlayHint.Purpose.Damage, null);
                        int? amount = effectHint.GetAmount(world, unit.Player);

                        if(amount.HasValue && amount.Value <= 2)
                        {
                            // Using a low damage card to shield-break is valuable.
                            score += 1;
                        }
                    }
                }
            }

            return score;
        }

        /// <summary>
        /// Plans an attack by unit on target with spell and returns null when it is impossible.
        /// Otherwise it returns one or two movesets: an optional move plus the attack, and, when a
        /// support card fits, the card, optional move and attack. Range comes from the spell when
        /// set, otherwise from the unit.
        /// </summary>
        protected List<FSimAIMoveset> ConsiderAttack(FSimAIWorld world, FSimAIUnit unit, FSimAIUnit target, FSimAISpell spell, bool considerBuff = true)
        {
            if(unit.Player != SimPlayer)
            {
                return null;
            }
            // KO units, units without AP, stunned units and units with no attack cannot attack.
            if(unit.KO || target.KO)
            {
                return null;
            }
            if(unit.AP <= 0 || unit.Stunned)
            {
                return null;
            }
            if(unit.Attack <= 0)
            {
                return null;
            }
            // NOTE: this could be bad if this is a multi-target card, like attack all ground.
            if(target.Dodge >= 100 && unit.Chain <= 1 && unit.DamageArea <= 1)
            {
                return null;
            }
            // A single-target spell must accept the target's tags according to its first hint.
            if(spell.TargetCount == 1 && !target.IsTags(unit.Player, spell.Hints[0].Tags))
            {
                return null;
            }

            // Output array
            List<FSimAIMoveset> list = new List<FSimAIMoveset>();

            // A negative spell range means the unit's own range applies.
            int maximumRange = spell.BaseSpell.MaximumRange >= 0 ? spell.BaseSpell.MaximumRange : unit.RangeMax;
            int minimumRange = spell.BaseSpell.MinimumRange >= 0 ? spell.BaseSpell.MinimumRange : unit.RangeMin;
            int distance = unit.Position.ManhattanDistanceTo(target.Position);

            FPoint2 attackTile = unit.Position;
            FSimAIPotentialCommand movement = null;

            FSimAIPotentialCommand attack = new FSimAIPotentialCommandUnitSpell(unit, target);

            // A unit already in range that has a MovedThisTurnSpell, has not moved yet and has
            // more than one AP first tries a completed path that keeps the target in range, then
            // attacks from the path's end tile.
            if(distance <= maximumRange && distance >= minimumRange && unit.MovedThisTurnSpell != null)
            {
                if(!unit.MovedThisTurn && unit.Move > 0 && !unit.Rooted && unit.AP > 1)
                {
                    FSimPather.PathResult result = world.PatherLowLevel(mPather, mMap, unit, unit.Position, target,
                                                                        target.Position, maximumRange, unit.Move, mWaypoints, true, true);

                    bool completed = (result == FSimPather.PathResult.Complete);
                    if(completed)
                    {
                        movement = new FSimAIPotentialCommandMove(unit, mWaypoints[mWaypoints.Count - 1]);
                        attackTile = mWaypoints[mWaypoints.Count - 1];
                    }
                }
            }

            if(movement == null)
            {
                // Out of range needs a move, which in turn needs more than one AP, more than one
                // move, and a movable unrooted unit; otherwise the attack is dropped.
                if(distance > maximumRange || distance < minimumRange)
                {
                    if(unit.AP <= 1 || unit.Rooted || unit.Move <= 1 || unit.Movable == false)
                    {
                        return null;
                    }

                    // Too close: one tile short of the minimum range, the unit steps one column
                    // away using the turn player's facing, else one row down, else one row up. It
                    // gives up if none is passable on layer 0. When more than one tile short, no
                    // move is planned.
                    if(distance < minimumRange) // Move away rather than towards target
                    {
                        int facing = world.TurnPlayer.FacingModifier();
                        if(minimumRange - distance <= 1)
                        {
                            FPoint2 move = new FPoint2(unit.Position);

                            move.x -= facing;
                            if(mMap.GetPassable(move.x, move.z, 0))
                            {
                                movement = new FSimAIPotentialCommandMove(unit, move);
                                attackTile = move;
                            }
                            else
                            {
                                // attackTile still holds the starting tile here, so this restores
                                // the original column before trying a row change.
                                move.x = attackTile.x;
                                move.z -= 1;
                                if(mMap.GetPassable(move.x, move.z, 0))
                                {
                                    movement = new FSimAIPotentialCommandMove(unit, move);
                                    attackTile = move;
                                }
                                else
                                {
                                    // Starting from one row below the start, +2 lands one row
                                    // above it.
                                    move.z += 2;
                                    if(mMap.GetPassable(move.x, move.z, 0))
                                    {
                                        movement = new FSimAIPotentialCommandMove(unit, move);
                                        attackTile = move;
                                    }
                                    else          
                                    {
                                        // Unable to move away?
                                        return null;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Move towards
                        FSimPather.PathResult result = world.PatherLowLevel(mPather, mMap, unit, unit.Position, target,
                                                                            target.Position, maximumRange, unit.Move, mWaypoints, true, false);

                        // Only a completed path, ending within maximumRange, is used; a partial
                        // path drops the attack.
                        bool completed = (result == FSimPather.PathResult.Complete);
                        if(completed)
                        {
                            movement = new FSimAIPotentialCommandMove(unit, mWaypoints[mWaypoints.Count - 1]);
                            attackTile = mWaypoints[mWaypoints.Count - 1];
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            // Distance is recomputed from the tile the attack will come from, and support scoring
            // reads it.
            distance = attackTile.ManhattanDistanceTo(target.Position);
            // Support cards are considered only when the spell's first hint is an attack.
            if(spell.Hints.Count > 0)
            {
                if(!spell.Hints[0].Is(null, null, FSimAIPlayHint.Purpose.Attack, null))
                {
                    considerBuff = false;
                }
            }

            FSimAIPotentialCommand otherSpell = ((considerBuff && world.CardsPlayed < mCardLimitPerTurn) ? 
                                                 ConsiderPlayingBuff(world, world.GetPlayer(SimPlayer), unit, target,
                                                    distance)
                : null);

            // The support card goes first, then the move, then the attack, so the buff is in place
            // when the attack resolves. The plain move-and-attack moveset is added after it in
            // every case that reaches here.
            if(otherSpell != null)
            {
                FSimAIMoveset moveBuff = new FSimAIMoveset();
                moveBuff.Commands.Add(otherSpell);
                if(movement != null)
                {
                    moveBuff.Commands.Add(movement);
                }
                moveBuff.Commands.Add(attack);
                list.Add(moveBuff);
            }

            FSimAIMoveset moveset = new FSimAIMoveset();
            if(movement != null)
            {
                moveset.Commands.Add(movement);
            }
            moveset.Commands.Add(attack);
            list.Add(moveset);

            return list;
        }

        /// <summary>
        /// Uses the same range and step-away rules as ConsiderAttack for a non-attack unit spell,
        /// but without the in-range reposition and without support cards. Returns a single moveset
        /// or null.
        /// </summary>
        protected List<FSimAIMoveset> ConsiderUnitSpell(FSimAIWorld world, FSimAIUnit unit, FSimAIUnit target, FSimAISpell spell)
        {
            if(unit.KO)
            {
                return null;
            }
            if(unit.AP <= 0 || unit.Stunned)
            {
                return null;
            }

            if(spell.TargetCount == 1 && !target.IsTags(unit.Player, spell.Hints[0].Tags))
            {
                return null;
            }

            // Output array
            List<FSimAIMoveset> list = new List<FSimAIMoveset>();

            int maximumRange = spell.BaseSpell.MaximumRange >= 0 ? spell.BaseSpell.MaximumRange : unit.RangeMax;
            int minimumRange = spell.BaseSpell.MinimumRange >= 0 ? spell.BaseSpell.MinimumRange : unit.RangeMin;
            int distance = unit.Position.ManhattanDistanceTo(target.Position);

            FPoint2 attackTile = unit.Position;
            FSimAIPotentialCommand movement = null;

            FSimAIPotentialCommand useSpellOnUnit = new FSimAIPotentialCommandUnitSpell(unit, target);
            
            if(movement == null)
            {
                if(distance > maximumRange || distance < minimumRange)
                {
                    if(unit.AP <= 1 || unit.Rooted || unit.Move <= 1 || unit.Movable == false)
                    {
                        return null;
                    }

                    if(distance < minimumRange) // Move away rather than towards target
                    {
                        int facing = world.TurnPlayer.FacingModifier();
                        if(minimumRange - distance <= 1)
                        {
                            FPoint2 move = new FPoint2(unit.Position);

                            move.x -= facing;
                            if(mMap.GetPassable(move.x, move.z, 0))
                            {
                                movement = new FSimAIPotentialCommandMove(unit, move);
                                attackTile = move;
                            }
                            else
                            {
                                move.x = attackTile.x;
                                move.z -= 1;
                                if(mMap.GetPassable(move.x, move.z, 0))
                                {
                                    movement = new FSimAIPotentialCommandMove(unit, move);
                                    attackTile = move;
                                }
                                else
                                {
                                    move.z += 2;
                                    if(mMap.GetPassable(move.x, move.z, 0))
                                    {
                                        movement = new FSimAIPotentialCommandMove(unit, move);
                                        attackTile = move;
                                    }
                                    else          
                                    {
                                        // Unable to move away?
                                        return null;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Move towards
                        FSimPather.PathResult result = world.PatherLowLevel(mPather, mMap, unit, unit.Position, target,
                                                                            target.Position, maximumRange, unit.Move, mWaypoints, true, false);

                        bool completed = (result == FSimPather.PathResult.Complete);
                        if(completed)
                        {
                            movement = new FSimAIPotentialCommandMove(unit, mWaypoints[mWaypoints.Count - 1]);
                            attackTile = mWaypoints[mWaypoints.Count - 1];
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            distance = attackTile.ManhattanDistanceTo(target.Position);

            FSimAIMoveset moveset = new FSimAIMoveset();
            if(movement != null)
            {
                moveset.Commands.Add(movement);
            }
            moveset.Commands.Add(useSpellOnUnit);
            list.Add(moveset);

            return list;
        }

        /// <summary>
        /// Offers summon plays for one card: targeted summons that can attack an enemy, then a
        /// generic placement. When the card does not fit it returns an empty list, never null,
        /// because GetBestPlays reads its Count.
        /// </summary>
        protected List<FSimAIMoveset> ConsiderSummon(FSimAIWorld world, FSimAICard card, FSimProtoUnit protoUnit)
        {
            List<FSimAIMoveset> list = new List<FSimAIMoveset>();

            // No more Wisp summons once two allied Wisps exist.
            if(protoUnit.Name == "Wisp" && world.GetUnits("Wisp", card.Player, FSimPlayer.Alliances.Ally).Count >= 2)
            {
                return list;
            }

            // A card whose first target must be a unit is not placed on a tile, so it is not
            // treated as a summon here.
            FSimTargetReq targetZeroReq = card.Spell.BaseSpell.GetTargetReq(0);
            if(targetZeroReq != null && targetZeroReq.CastMode == FSimSpell.CastModes.Unit)
            {
                return list;
            }

            // Maybe the second unit is a unit that has targeted ability? E.g. Burrowers
            FSimID? secondarySpell = null;
            // A two-target card needs a unit as its second target, chosen by FindBestSecondTarget;
            // FSimID.Invalid is passed when no unit qualifies.
            if(card.Spell.TargetCount == 2)
            {
                FSimTargetReq secondReq = card.Spell.BaseSpell.GetTargetReq(1);
                if(secondReq == null || secondReq.CastMode != FSimSpell.CastModes.Unit)
                {
                    return list;
                }
                var target = FindBestSecondTarget(world, card);
                if(target != null)
                {
                    secondarySpell = target.SimID;
                }
                else
                {
                    secondarySpell = FSimID.Invalid;
                }
            }

            // Look for targetred summons
            if(!SimWorld.Blitz && protoUnit.BaseDamage > 0 && protoUnit.ForceToWorld == false)
            {
                // Outside Blitz, for damaging units not forced to the world, each live enemy can
                // produce one summon-and-attack moveset. A card may therefore yield many;
                // GetBestPlays keeps the first three.
                for(int i = 0; i < world.Units.Count; ++i)
                {
                    if(world.Units[i].Player.IsEnemy(card.Player) == false)
                    {
                        continue;
                    }

                    FSimAIMoveset newMove = ConsiderSummonAttack(world, card, world.Units[i], secondarySpell);
                    if(newMove != null)
                    {
                        list.Add(newMove);
                    }
                }
            }

            // Generic summons
            bool frontTileSafe = false;

            // Protect wisps and mana stones from AP drain.
            if(protoUnit.Name == "Wisp" || protoUnit.Name == "ManaStone" || protoUnit.Name == "Attackifier")
            {
                // These units are placed by the column scan that starts on the side away from the
                // enemy.
                frontTileSafe = true;
            }
            
            FPoint2 position = FindEmptySummonTile(card.ProtoCard, world, frontTileSafe);
            if(position.IsValid)
            {
                FSimAIMoveset moveset = new FSimAIMoveset();
                moveset.Commands.Add(PlayCardOnTile(world, SimID, card, position, secondarySpell));
                list.Add(moveset);
            }

            return list;
        }

        /// <summary>
        /// Summons within range of target and queues an attack by the new unit. The unit is
        /// referred to by world.NextUnitID, the ID the world hands out next, so the attack must
        /// follow the card in the same moveset.
        /// </summary>
        protected FSimAIMoveset ConsiderSummonAttack(FSimAIWorld world, FSimAICard card, FSimAIUnit target, FSimID?
                                                     target2)
        {
            if(target.KO)
            {
                return null;
            }

            FPoint2 attackPosition = FindEmptySummonTileForAttack(world, card, target);
            if(attackPosition.IsValid)
            {
                return new FSimAIMoveset() {
                    Commands = {
                        PlayCardOnTile(world, SimID, card, attackPosition, target2),
                        new FSimAIPotentialCommandUnitSpell(world.NextUnitID, target.SimID.ID)
                    }
                };
            }	
            return null;
        }

        /// <summary>
        /// Picks a unit for a card's second target by summing the scores of hints with Target 2,
        /// starting from -1. A tag mismatch sets the score to -99999, far below the starting best
        /// of -999. Null results when no unit scores above -999, and ties keep the earlier unit.
        /// </summary>
        protected FSimAIUnit FindBestSecondTarget(FSimAIWorld world, FSimAICard card)
        {
            FSimAIUnit best = null;
            int highest = -999;

            for(int i = 0; i < world.Units.Count; ++i)
            {
                int score = -1;

                FSimAIUnit unit = world.Units[i];

                for(int j = 0; j < card.Spell.Hints.Count; ++j)
                {
                    FSimAIPlayHint hint = card.Spell.Hints[j];

                    if(hint.Target == 2)
                    {
                        if(!unit.IsTags(SimPlayer, hint.Tags))
                        {
                            score = -99999;
                        }
                        else
                        {
                            // Destroying an own unit is rated as a sacrifice. Weak, low-health,
                            // low-attack units score up; strong, armored, chained, ranged,
                            // aura-bearing or still-active units score down. Example: health 1,
                            // poisoned, attack 1 adds 2 + 2 + 1 = 5 to the starting -1.
                            if(hint.Is(null, null, FSimAIPlayHint.Purpose.Destroy, null) && unit.Player.IsAlly(SimPlayer))
                            {
                                if(unit.Health == 1)
                                {
                                    score += 2;
                                    if(unit.Poison)
                                    {
                                        score += 2; // Really good to use on (temp) poisoned unit at low
                                        // health - will kill next turn
                                    }
                                }
                                else if(unit.Health <= 3)
                                {
                                    score += 1; // Still good on already low hp units
                                }
                                else if(unit.Heal > 5)
                                {
                                    score -= 1; // Bad on high healing units
                                }

                                if(unit.Attack == 1)
                                {
                                    score += 1;
                                }
                                if(unit.Attack > 3)
                                {
                                    score -= 1;
                                }

                                if(unit.Chain > 0)
                                {
                                    score -= 1;
                                }

                                // Destroying things
                                if(unit.ProtoUnit.AuraSpell != null)
                                {
                                    // This is independent of effect strength
                                    score -= 3; // Non-combat value is worst to destroy
                                }
                                if(unit.Armor > 1)
                                {
                                    score -= 2;
                                }
                                if(unit.RangeMax > 1)
                                {
                                    score -= 1; // Less vulnerable to revenge
                                }
                                if(unit.AP > 0)
                                {
                                    score -= 1;
                                }
                            }
                            else
                            {
                                score += ScoreHintOnUnit(hint, unit, world, unit.Player.IsAlly(SimPlayer));
                            }
                        }
                    }
                }
                if(score > highest)
                {
                    best = unit;
                    highest = score;
                }
            }
            return best;
        }

        /// <summary>
        /// Target data holding only the source and spell key, for cards that need no target.
        /// </summary>
        protected FSimAIPotentialCommandPlayCard PlayCardNoTarget(FSimAIWorld world, FSimID playerID, FSimAICard card)
        {
            FSimTargetData target = new FSimTargetData();

            target.SourceID = playerID;
            target.SpellKey = card.ProtoCard.Name;

            return new FSimAIPotentialCommandPlayCard(card, target);
        }

        /// <summary>
        /// Plays card on the tile at pos, converted to a tile ID, and adds target2 after it as a
        /// second target when given.
        /// </summary>
        protected FSimAIPotentialCommandPlayCard PlayCardOnTile(FSimAIWorld world, FSimID playerID, FSimAICard card, FPoint2 pos, FSimID?
                                                                target2 = null)
        {
            FSimTargetData target = new FSimTargetData();

            target.SourceID = playerID;
            target.SpellKey = card.ProtoCard.Name;
            FSimID tile = new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(pos));
            target.AddTarget(tile, SimWorld);

            if(target2.HasValue)
            {
                target.AddTarget(target2.Value, SimWorld);
            }

            return new FSimAIPotentialCommandPlayCard(card, target);
        }

        /// <summary>
        /// Plays card on unit and adds target2 after it when given; targets are resolved against
        /// the live world behind world.
        /// </summary>
        protected FSimAIPotentialCommandPlayCard PlayCardOnUnit(FSimAIWorld world, FSimID playerID, FSimAICard card, FSimAIUnit unit, FSimID?
                                                                target2 = null)
        {
            FSimTargetData target = new FSimTargetData();

            target.SourceID = playerID;
            target.SpellKey = card.ProtoCard.Name;
            target.AddTarget(unit.SimID, world.World);

            if(target2.HasValue)
            {
                target.AddTarget(target2.Value, world.World);
            }

            return new FSimAIPotentialCommandPlayCard(card, target);
        }

        /// <summary>
        /// Builds card plays for this world; null once the card limit is reached. Special-case
        /// cards come first and skip scoring. Other predictable single-target cards are scored on
        /// every matching unit, and zero-target area cards are scored over all units. Plays with a
        /// positive score follow the special cases, highest first.
        /// </summary>
        protected List<FSimAIMoveset> ConsiderPlayingSpells(int playerID, FSimAIWorld world)
        {
            if(world.CardsPlayed >= mCardLimitPerTurn)
            {
                return null;
            }

            List<FSimAIMoveset> spellMoveSets = new List<FSimAIMoveset>();
            world.CalculateUnitPriorities(BoardScorer, false);

            FSimAIPlayer player = world.GetPlayer(playerID);
            if(player == null)
            {
                return spellMoveSets;
            }

            // Units of every player, sorted by priority, are the candidate targets; the alliance
            // filter below chooses among them.
            List<FSimAIUnit> targets = new List<FSimAIUnit>(world.Units);
            targets.Sort(world.TargetPrioritySort);

            // Cache all scored spells, and play spells if they have a positive score
            List<KeyValuePair<FSimAIMoveset, int>> scored = new List<KeyValuePair<FSimAIMoveset, int>>();

            // We play cards in order here based on our effect.
            for (int i = 0; i < player.Cards.Count; i++)
			{
                FSimAICard card = player.Cards[i];

                // Cards the player cannot pay for in this world are skipped.
                if(player.Mana < card.Cost)
                {
                    continue;
                }

                FSimAIPotentialCommandPlayCard potential = ConsiderSpellHacks(card, world, player);
                if(potential != null)
                {
                    FSimAIMoveset moveset = new FSimAIMoveset();
                    moveset.Commands.Add(potential);
                    spellMoveSets.Add(moveset);
                    continue;
                }
                // Unknown logic type! Skip it.
                if(!card.Spell.IsPredictable())
                {
                    continue;
                }
                
                // Cards with two or more targets are not planned here.
                int targetCount = card.Spell.TargetCount;
                if(targetCount >= 2)
                {
                    continue;
                }
                if(targetCount >= 1)
                {
                    // Only one targeted spells. 

                    FSimID? spellSecondTarget = null;

                    FSimAIPlayHint.Targeting targeting = FSimAIPlayHint.Targeting.None;
                    FSimAIPlayHint.Alliance allaince = FSimAIPlayHint.Alliance.None;

                    bool addPoison = false;

                    // The first hint with Target 1 defines how and whom the card targets; a
                    // Poisoned tag on it marks a card that wants a poisoned unit.
                    for (int k = 0; k < card.Spell.Hints.Count; k++)
                    {
                        if (card.Spell.Hints[k].Target == 1)
                        {
                            targeting = card.Spell.Hints[k].How;
                            allaince = card.Spell.Hints[k].Who;

                            if (card.Spell.Hints[k].Tags.Contains("Poisoned"))
                            {
                                addPoison = true;
                            }

                            break;
                        }
                    }

                    FSimAICard addPoisonCard = null;

                    // Looks for another affordable single-target poison card to play first; the
                    // two must fit within current mana together.
                    if (addPoison)
                    {
                        // Is there a stackable poison? We have to include the other poison...
                        for (int a = 0; a < player.Cards.Count; a++)
                        {
                            if (a == i || player.Mana < card.Cost + player.Cards[a].Cost)
                            {
                                continue;
                            }

                            //Enable a card to be cross referenced against another card
                            FSimAISpell otherSpell = player.Cards[a].Spell;
                            if (otherSpell.TargetCount != 1)
                            {
                                continue;
                            }

                            for (int j = 0; j < otherSpell.Hints.Count; j++)
                            {
                                if (otherSpell.Hints[j].Is(null, null, FSimAIPlayHint.Purpose.Poison, null))
                                {
                                    addPoisonCard = player.Cards[a];
                                    break;
                                }
                            }

                            if(addPoisonCard != null)
                            {
                                break;
                            }
                        }
                    }

                    // Single-target cards without a usable hint, or aimed at a summon tile, are
                    // skipped.
                    if(targeting == FSimAIPlayHint.Targeting.None)
                    {
                        // Failsafe to stop unknown hint configs.
                        continue;
                    }
                    if(targeting == FSimAIPlayHint.Targeting.SummonTile)
                    {
                        continue;
                    }
                    if(targeting == FSimAIPlayHint.Targeting.Single)
                    {
                        for (int j = 0; j < targets.Count; j++)
						{
							var targetUnit = targets[j];

                            // Pretend the target has poison for the second spell.
                            bool secondSpell = (addPoison && targetUnit.Poison == false && addPoisonCard != null &&
                                                addPoisonCard.CanTarget(targetUnit));
                            // The target is marked poisoned on this world's unit while it is
                            // scored, so Poisoned tags match. It is reset after scoring, because
                            // the same unit objects are reused for the next card.
                            if(secondSpell == true)
                            {
                                targetUnit.Poison = true;
                            }

                            // Any accepts every unit; Ally and Enemy compare the unit's player
                            // with this player.
                            if(allaince == FSimAIPlayHint.Alliance.Any ||
                               (allaince == FSimAIPlayHint.Alliance.Ally && targetUnit.Player.IsAlly(SimPlayer)) ||
                               (allaince == FSimAIPlayHint.Alliance.Enemy && targetUnit.Player.IsEnemy(SimPlayer)))
                            {
                                bool applyBuff = false;
                                int planScore = 0;

                                // Every hint whose tags match the unit adds its ScoreHintOnUnit
                                // value. Once a buff or ambivalent buff hint has been seen, a
                                // later area destroy hint sets the plan to -1 and stops scoring.
                                for(int k = 0; k < card.Spell.Hints.Count; k++)
                                {
                                    if(targetUnit.IsTags(SimPlayer, card.Spell.Hints[k].Tags))
                                    {
                                        // Note, don't refuse to score because it's already planned.
                                        // Double cards are valid, we need to be able to handle
                                        // things like "plop X combo, then buff with a backup"

                                        if(card.Spell.Hints[k].Is(null, null, FSimAIPlayHint.Purpose.Buff, null) ||
                                            card.Spell.Hints[k].Is(null, null, FSimAIPlayHint.Purpose.AmbiBuff, null))
                                        {
                                            applyBuff = true;
                                        }

                                        if(applyBuff == true)
                                        {
                                            if(card.Spell.Hints[k].Is(FSimAIPlayHint.Targeting.Many,
                                                                      null,
                                                                      FSimAIPlayHint.Purpose.Destroy,
                                                                      null))
                                            {
                                                planScore = -1;
                                                break;
                                            }
                                        }

                                        planScore += ScoreHintOnUnit(card.Spell.Hints[k], targetUnit,
                                                                      world, targetUnit.Player.IsAlly(SimPlayer));
                                    }
                                }

                                if(planScore > 0)
                                {
                                    FSimAIPotentialCommandPlayCard cardPotential = PlayCardOnUnit(world, SimPlayer.SimID,
                                                                                               card, targetUnit,
                                                                                               spellSecondTarget);
                                    FSimAIMoveset moveset = new FSimAIMoveset();
                                    // When paired, the poison card goes before the card that wants
                                    // a poisoned target.
                                    if(secondSpell)
                                    {
                                        moveset.Commands.Add(PlayCardOnUnit(world, SimPlayer.SimID, addPoisonCard,
                                                                             targetUnit, null));
                                    }
                                    moveset.Commands.Add(cardPotential);
                                    scored.Add(new KeyValuePair<FSimAIMoveset, int>(moveset, planScore));
                                }
                            }

                            // Undo the poison certainty on this target for the next test if
                            // we faked it.
                            if(secondSpell)
                            {
                                targetUnit.Poison = false;
                            }
						}
                    }
                    // Single-target cards end here and never reach the zero-target branch.
                    continue;
                }
                
                // Zero-target cards take targeting and alliance from the first hint with Target 0.
                // Only area (Many) cards are scored, by summing matching hints over every unit of
                // the right alliance.
                FSimAIPlayHint.Targeting whichTargeting = FSimAIPlayHint.Targeting.None;
                FSimAIPlayHint.Alliance whichAllaince = FSimAIPlayHint.Alliance.None;
                
                for (int k = 0; k < card.Spell.Hints.Count; k++)
                {
                    if (card.Spell.Hints[k].Target == 0)
                    {
                        whichTargeting = card.Spell.Hints[k].How;
                        whichAllaince = card.Spell.Hints[k].Who;
                        break;
                    }
                }
                // Zero targetted cards right now are random AI board hints or summons.
                if (whichTargeting == FSimAIPlayHint.Targeting.Many)
                {
                    int planScore = 0;

                    // Effects that affect all units of type (either ally or opponent).
                    for (int j = 0; j < targets.Count; j++)
                    {
                        var targetUnit = targets[j];

                        if(whichAllaince == FSimAIPlayHint.Alliance.Any ||
                           (whichAllaince == FSimAIPlayHint.Alliance.Ally && targetUnit.Player.IsAlly(SimPlayer)) ||
                           (whichAllaince == FSimAIPlayHint.Alliance.Enemy && targetUnit.Player.IsEnemy(SimPlayer)))
                        {
                            for (int k = 0; k < card.Spell.Hints.Count; k++)
                            {
                                if(targetUnit.IsTags(SimPlayer, card.Spell.Hints[k].Tags))
                                {
                                    planScore += ScoreHintOnUnit(card.Spell.Hints[k], targetUnit, world,
                                                                 targetUnit.Player.IsAlly(SimPlayer));
                                }
                            }
                        }
                    }

                    if(planScore > 0)
                    {
                        FSimAIPotentialCommandPlayCard cardPotential = PlayCardNoTarget(world, SimPlayer.SimID, card);
                        FSimAIMoveset moveset = new FSimAIMoveset();
                        moveset.Commands.Add(cardPotential);
                        scored.Add(new KeyValuePair<FSimAIMoveset, int>(moveset, planScore));
                    }
                }
            }

            // Sort them, play the highest first
            scored.Sort(delegate(KeyValuePair<FSimAIMoveset, int> x, KeyValuePair<FSimAIMoveset, int> y)
                {
                    // List.Sort is not stable, so plays with equal scores may come out in any
                    // order.
                    return -x.Value.CompareTo(y.Value);
                });

            // Copy to list
            for(int i = 0; i < scored.Count; i++)
            {
                spellMoveSets.Add(scored[i].Key);
            }

            return spellMoveSets;
        }

        // Scores how useful a hint is when applied to the given unit, from the perspective of an
        // ally (positive effects wanted) or an enemy (negative effects wanted).
        protected int ScoreHintOnUnit(FSimAIPlayHint hint, FSimAIUnit unit, FSimAIWorld world, bool ally)
        {
            // A null hint or unit scores 0. Otherwise each effect of the hint adds points by its
            // purpose. ally says whether the unit is on this player's side, so helpful effects
            // score up on allies and down on enemies.
            if(hint == null || unit == null)
            {
                return 0;
            }

            int score = 0;

            for (int i = 0; i < hint.Effects.Count; i++)
            {
                FSimAIPlayHint.EffectHint effect = hint.Effects[i];
                // fixAmount is the effect's amount for the unit's player, or null when the effect
                // is relative.
                int? fixAmount = effect.GetAmount(world, unit.Player); // null if relative check (increase, reduce)
                switch(effect.What)
                {
                    // AP effects are scored for allies only. Giving AP to a unit with none earns
                    // 2, giving it to a unit that still has AP costs 2, and draining all AP costs
                    // 2.
                    case FSimAIPlayHint.Purpose.AP:
                    {
                        if(!ally)
                        {
                            // Don't generally break units.
                            break;
                        }

                        if(fixAmount.HasValue)
                        {
                            if(fixAmount.Value > 0)
                            {
                                if(unit.AP <= 0)
                                {
                                    score += 2;
                                }
                                else
                                {
                                    score -= 2;
                                }
                            }
                            else if(unit.AP + fixAmount.Value > 0)
                            {
                                // Unit keeps some AP, no change.
                                score += 0;
                            }
                            else
                            {
                                // Draining all AP is bad.
                                score -= 2;
                            }
                        }
                        else
                        {
                            // Generic - default to not negative.
                            score -= 2;
                        }
                        break;
                    }
                    // Cleanse is scored by how much the unit would lose: gear and buffed stats
                    // count up, debuffed stats count down. Example: attack 5 on base 3 gives 1 + 1
                    // = 2, and max health 7 on 4 gives 1 + 1 = 2, so 4, plus 1 for gear makes 5.
                    // Allies lose that many points, enemies gain them.
                    case FSimAIPlayHint.Purpose.Cleanse:
                    {
                        int restores = 0;

                        // Having a gear is very important for going on the offense.
                        if(unit.HasGear)
                        {
                            ++restores;
                        }

                        if(unit.Attack > unit.ProtoUnit.BaseDamage)
                        {
                            // Give lots of credit to units that have a buff.
                            restores += (1 + ((unit.Attack - unit.ProtoUnit.BaseDamage) / 2));
                        }
                        else if(unit.Attack < unit.ProtoUnit.BaseDamage)
                        {
                            // Big sadness for debuff.
                            restores -= (unit.ProtoUnit.BaseDamage - unit.Attack);
                        }

                        if(unit.MaxHealth > unit.ProtoUnit.MaximumHitpoints)
                        {
                            restores += (1 + ((unit.MaxHealth - unit.ProtoUnit.MaximumHitpoints) / 3));
                        }                                
                        else if(unit.MaxHealth < unit.ProtoUnit.MaximumHitpoints)
                        {
                            restores -= (1 + ((unit.ProtoUnit.MaximumHitpoints - unit.MaxHealth) / 3));
                        }

                        if(unit.MaxArmor > unit.ProtoUnit.Armor)
                        {
                            restores += (unit.MaxArmor - unit.ProtoUnit.Armor);
                        }
                        else if(unit.MaxArmor < unit.ProtoUnit.Armor)
                        {
                            restores -= (unit.ProtoUnit.Armor - unit.MaxArmor);
                        }

                        if(ally == true)
                        {
                            score -= restores;
                        }
                        else
                        {
                            score += restores;
                        }

                        break;
                    }
                    // Damaging an enemy earns 4 when the known amount covers health plus armor,
                    // else 2. Damaging an ally is penalised by size. The exception is a one-point
                    // overshoot of armor on a full-health ally with a DamageTakenSpell, which
                    // earns 1.
                    case FSimAIPlayHint.Purpose.Damage:
                    {
                        if(ally)
                        {
                            if(unit.DamageTakenSpell != null && unit.Health == unit.MaxHealth && fixAmount.HasValue &&
                                fixAmount.Value > unit.Armor &&
                                fixAmount.Value - unit.Armor == 1)
                            {
                                score += 1;
                            }
                            else if(fixAmount.HasValue)
                            {
                                if(fixAmount.Value >= unit.Health) // Bad card - HP below card damage.
                                {
                                    score -= 4;
                                }
                                else if(fixAmount.Value <= 2)
                                {
                                    score -= 1;
                                }
                                else
                                {
                                    score -= 2;
                                }
                            }
                            else // Not predictably bad, but always bad in practice (for AI).
                            {
                                score -= 2;
                            }
                        }
                        else
                        {
                            if(fixAmount.HasValue && fixAmount.Value >= (unit.Health + unit.Armor)) // Killed unit
                            {
                                score += 4;
                            }
                            else
                            {
                                score += 2;
                            }
                        }
                        break;
                    }
                    case FSimAIPlayHint.Purpose.Destroy:
                    {
                        // Destroy on a KO unit is neutral.
                        if(unit.KO == true)
                        {
                            // Second unit is already KO'd. No bonus, and no penalty.
                            break;
                        }

                        if(ally)
                        {
                            score -= 2;

                            if(unit.Attack > 4)
                            {
                                score -= 1;
                            }

                            if(unit.Health > 6)
                            {
                                score -= 1;
                            }
                        }
                        else
                        {
                            // Enemies already targeted cost 1, to avoid stacking plans. Others
                            // earn 2, plus 1 each for attack over 4 and health over 6.
                            if(unit.TargetedCount > 0)
                            {
                                score -= 1; // Avoid multi targeting a unit with defensive plans active
                                break;
                            }

                            score += 2;
                            if(unit.Attack > 4)
                            {
                                score += 1;
                            }

                            if(unit.Health > 6)
                            {
                                score += 1;
                            }
                        }

                        break;
                    }
                    // Healing an ally scores on need and value, and overhealing still earns 1 with
                    // a known amount. Healing an enemy costs 2, unless it tops an enemy with an
                    // EnrageSpell up to full; that earns 1 for a one-point heal and 0 otherwise.
                    case FSimAIPlayHint.Purpose.Heal:
                    {
                        if (ally)
                        {
                            if (unit.Health < unit.MaxHealth)
                            {
                                if (unit.Poison)
                                {
                                    score += 1;
                                }

                                if (unit.MaxHealth <= 3)
                                {
                                    score -= 1;
                                }
                                
                                if (unit.Attack >= 4)
                                {
                                    score += 1;	// units with base damage 4+ are good heal targets
                                }

                                if(fixAmount.HasValue)
                                {
                                    if(fixAmount.Value + unit.Health > unit.MaxHealth)
                                    {
                                        // Overhealing wastes part of the value
                                        score += 1;
                                    }
                                    else
                                    {
                                        score += 2;	// not as much as killing a unit is worth
                                    }
                                }
                                else
                                {
                                    // Generic - default to restoring to full.
                                    score += 1;
                                }
                            }
                            else
                            {
                                // Don't heal units that are in perfect condition.
                                score -= 1;
                            }
                        }
                        else
                        {
                            if (unit.EnrageSpell != null && unit.Health < unit.MaxHealth && fixAmount.HasValue && fixAmount.Value + unit.Health >= unit.MaxHealth)
                            {
                                if (fixAmount.Value == 1)
                                {
                                    score += 1;
                                }
                            }
                            else
                            {
                                // healing enemy
                                score -= 2;
                            }
                        }
                        break;
                    }
                                
                    // Poison costs 2 on allies. On enemies, health 1 earns 3 plus 1, health 2 or 3
                    // earns 1, and armor above 1 adds 1. Example: health 1 and armor 2 scores 5.
                    case FSimAIPlayHint.Purpose.Poison:
                    {
                        if (ally)
                        {
                            score -= 2;
                        }

                        if(!ally)
                        {
                            if (unit.Health == 1)
                            {
                                score += 3;
                            }
                            if (unit.Health <= 3)
                            {
                                score += 1;
                            }
                            if (unit.Armor > 1)
                            {
                                score += 1;
                            }
                        }

                        break;
                    }
                                
                    case FSimAIPlayHint.Purpose.Rez:
                    {
                        if (ally)
                        {
                            if (unit.Attack >= 4)
                            {
                                score += 1;
                            }

                            score += 1;
                        }
                        else
                        {
                            score -= 3;
                        }

                        break;
                    }
                                
                    // TechnicalHeal earns 1 on a poisoned ally and costs 1 on a poisoned enemy
                    // with 2 health or less.
                    case FSimAIPlayHint.Purpose.TechnicalHeal:
                    {
                        if(ally)
                        {
                            if (!unit.Poison)
                            {
                                // Not good on units without poison.
                                break;
                            }

                            score += 1;

                        }
                        else
                        {
                            if (!unit.Poison || unit.Health > 2)
                            {
                                break;
                            }

                            score -= 1;
                        }

                        break;
                    }

                    // Armor restore is scored on allies only, by armor missing: 3 or more earns 2,
                    // 1 or 2 earns 1, and none costs 1. Example: max armor 4 with armor 1 scores
                    // 2.
                    case FSimAIPlayHint.Purpose.ArmorRestore:
                    {
                        if(!ally)
                        {
                            break;
                        }

                        // 3 armor or more is +2, 1-2 is +1, and 0 is -1
                        int amount = unit.MaxArmor - unit.Armor;

                        if(amount > 2)
                        {
                            score += 2;
                        }
                        else if(amount > 0)
                        {
                            score += 1;
                        }
                        else
                        {
                            score -= 1;
                        }
                        break;
                    }
                    // AmbiBuff compares the unit's stat with the fixed amount. Allies gain when
                    // their stat is below it, enemies when theirs is above it. Example: ally
                    // attack 2 with amount 4 earns 1, and enemy attack 5 with amount 4 earns 1.
                    case FSimAIPlayHint.Purpose.AmbiBuff:
                    {
                        if (!fixAmount.HasValue)
                        {
                            break;
                        }

                        switch (effect.Which)
                        {
                            case FSimAIPlayHint.Stat.Healing:
                            {
                                break;
                            }
                            case (FSimAIPlayHint.Stat.Attack):
                            {
                                if(ally)
                                {
                                    if(unit.Attack < fixAmount.Value)
                                    {
                                        score += 1;
                                    }
                                    else
                                    {
                                        score -= 1;
                                    }
                                }
                                else
                                {
                                    if(unit.Attack <= fixAmount.Value)
                                    {
                                        score -= 1;
                                    }
                                    else
                                    {
                                        score += 1;
                                    }
                                }
                                break;
                            }
                            case (FSimAIPlayHint.Stat.Move):
                            {
                                if(ally)
                                {
                                    if(unit.Move < fixAmount.Value)
                                    {
                                        score += 1;
                                    }
                                    else
                                    {
                                        score -= 1;
                                    }
                                }
                                else
                                {
                                    if(unit.Move <= fixAmount.Value)
                                    {
                                        score -= 1;
                                    }
                                    else
                                    {
                                        score += 1;
                                    }
                                }
                                break;
                            }
                            case (FSimAIPlayHint.Stat.Health):
                            {
                                if(ally)
                                {
                                    if(unit.Health < fixAmount.Value)
                                    {
                                        score += 1;
                                    }
                                    else
                                    {
                                        score -= 1;
                                    }
                                }
                                else
                                {
                                    if(unit.Health <= fixAmount.Value)
                                    {
                                        score -= 1;
                                    }
                                    else
                                    {
                                        score += 1;
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    }
                    case FSimAIPlayHint.Purpose.Buff:
                    {
                         // A gear buff on a unit that has gear or attacked this turn scores -999,
                         // for allies and enemies alike, which sinks the plan.
                         if (effect.Which == FSimAIPlayHint.Stat.Gear)
                         { 
                             if(unit.HasGear || unit.AttackedThisTurn)
                             {
                                 score -= 999;
                                 break;
                             }
                         }

                        // Buffing an enemy costs 2.
                        if(!ally)
                        {
                            // Don't buff enemies!
                            score -= 2;
                            break;
                        }
                        switch(effect.Which)
                        {
                            // Attack buffs cost 2 on a unit that attacked this turn; otherwise
                            // ranged units earn 2 and others 1.
                            case FSimAIPlayHint.Stat.Attack:
                            {
                                if(unit.AttackedThisTurn)
                                {
                                    score -= 2;
                                    break;
                                }

                                // Favor improving units with longer range.
                                if(unit.RangeMax > 1)
                                {
                                    score += 2;
                                }
                                else
                                {
                                    score += 1;
                                }
                                break;
                            }
                            case FSimAIPlayHint.Stat.Health:
                            {
                                score += 1;
                            }
                            break;
                        }
                        break;
                    }
                    case FSimAIPlayHint.Purpose.Debuff:
                    {
                        // Debuffing an ally costs 2, and a hint that is only a single-target
                        // debuff adds a further -999.
                        if (ally)
                        {
                            if (hint.IsOnly(FSimAIPlayHint.Targeting.Single, null, FSimAIPlayHint.Purpose.Debuff, null))
                            {
                                score -= 999;
                            }
                            score -= 2;
                        }
                                        
                        if(!ally)
                        {
                            // Enemy debuffs favour strong attackers: over 4 attack earns 2,
                            // otherwise 1. A fixed attack value above the unit's attack costs 1,
                            // and stunning an already stunned unit costs 1. A move debuff earns 1
                            // for a non-positive amount and costs 1 for a positive one.
                            switch(effect.Which)
                            {
                                case FSimAIPlayHint.Stat.Attack:
                                {
                                    if(!fixAmount.HasValue)
                                    {
                                        break;
                                    }

                                    if(unit.Attack < fixAmount.Value)
                                    {
                                        score -= 1;
                                    }
                                    else
                                    {
                                        // Reduce high value targets from player units.
                                        if(unit.Attack > 4)
                                        {
                                            score += 2;
                                        }
                                        else
                                        {
                                            score += 1;
                                        }
                                    }
                                    break;
                                }
                                case FSimAIPlayHint.Stat.Stun:
                                {
                                    if(unit.Stunned == true)
                                    {
                                        score -= 1;
                                        break;
                                    }

                                    // Reduce high value targets from player units.
                                    if(unit.Attack > 4)
                                    {
                                        score += 2;
                                    }
                                    else
                                    {
                                        score += 1;
                                    }
                                    break;
                                }
                                case FSimAIPlayHint.Stat.Move:
                                {
                                    if (fixAmount.HasValue)
                                    {
                                        if (fixAmount.Value > 0)
                                        {
                                            score -= 1;
                                        }
                                        else
                                        {
                                            score += 1;
                                        }
                                    }
                                    break;
                                }
                                default :
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
            }

            return score;
        }

        /// <summary>
        /// Fixed rules for five named cards. When a rule fires, the card is played with no target
        /// and skips normal scoring; otherwise null is returned.
        /// </summary>
        protected FSimAIPotentialCommandPlayCard ConsiderSpellHacks(FSimAICard card, FSimAIWorld world, FSimAIPlayer player)
        {
            // Special high value cases
            if(card.ProtoCard.Name == "NaturesBalance")
            {
                // Play on avg attack
                List<FSimAIUnit> list = world.GetUnits("Attackable", player.Player, FSimPlayer.Alliances.Enemy);
                if(list.Count > 0)
                {
                    // Average enemy attack in Fix64. Example: attacks 2, 4 and 5 give 11 / 3,
                    // about 3.67, which is above 3, so the card is played.
                    Fix64 value = Fix64.Zero;
                    for(int i = 0; i < list.Count; ++i)
                    {
                        value += list[i].Attack;
                    }
                    value /= list.Count;
                    if(value > 3)
                    {
                        FSimTargetData target = new FSimTargetData();
                        target.SourceID = player.Player.SimID;
                        target.SpellKey = card.ProtoCard.Name;
                        return new FSimAIPotentialCommandPlayCard(card, target);
                    }
                }
            }
            
            if(card.ProtoCard.Name == "StunningForce")
            {
                // Played against two or more attackable enemies.
                List<FSimAIUnit> list = world.GetUnits("Attackable", player.Player, FSimPlayer.Alliances.Enemy);
                if(list.Count > 0 && list.Count >= 2)
                {
                    FSimTargetData target = new FSimTargetData();
                    target.SourceID = player.Player.SimID;
                    target.SpellKey = card.ProtoCard.Name;
                    return new FSimAIPotentialCommandPlayCard(card, target);
                }
            }

            if(card.ProtoCard.Name == "SurvivalInstinct")
            {
                // Play on num player units
                List<FSimAIUnit> list = world.GetUnits("Attackable", player.Player, FSimPlayer.Alliances.Ally);
                // Played with two or more attackable allies.
                if(list.Count > 0 && list.Count >= 2)
                {
                    FSimTargetData target = new FSimTargetData();
                    target.SourceID = player.Player.SimID;
                    target.SpellKey = card.ProtoCard.Name;
                    return new FSimAIPotentialCommandPlayCard(card, target);
                }
            }

            if(card.ProtoCard.Name == "PlayingDead")
            {
                List<string> tags = new List<string>() { "Hero", "Ally", "Animal" , "Attackable", "KO" };

                List<FSimAIUnit> list = world.GetUnits("Attackable", player.Player, FSimPlayer.Alliances.Ally);

                int heroCount = 0;

                for(int i = 0; i < list.Count; ++i)
                {
                    if(list[i].IsTags(player.Player, tags))
                    {
                        heroCount++;
                    }
                }

                // Played when at least two allies match the tag list through IsTags, or when one
                // matches and there are fewer than three attackable allies.
                if(list.Count > 0 && ((heroCount >= 2) ||
                                      (heroCount > 0 && list.Count < 3)))
                {
                    // Play on num player units
                    FSimTargetData target = new FSimTargetData();
                    target.SourceID = player.Player.SimID;
                    target.SpellKey = card.ProtoCard.Name;
                    return new FSimAIPotentialCommandPlayCard(card, target);
                }
            }

            if(card.ProtoCard.Name == "Swarm")
            {
                // The tag list is the dotted string split on '.', giving five tags.
                List<string> tags = new List<string>("Hero.Ally.Animal.ActionPointsGT0.NotKO".Split('.'));

                List<FSimAIUnit> list = world.GetUnitsByTags(tags, player.Player);

                if(list.Count > 0 && list.Count >= 2)
                {
                    FSimTargetData target = new FSimTargetData();
                    target.SourceID = player.Player.SimID;
                    target.SpellKey = card.ProtoCard.Name;
                    return new FSimAIPotentialCommandPlayCard(card, target);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a play for a card outside the search; DoAlwaysPlay uses it. Only spell, house
        /// power and gear cards qualify. Target requirements with FindTarget false count as needing
        /// a chosen target. With none, the card must pass CanPlayCard as it is. With one, it must
        /// be an AIAlly or AIEnemy card, and its unit target is picked by rating. More than one
        /// returns null.
        /// </summary>
        public FSimAIPotentialCommandPlayCard TempPlaySpell(FSimCard card, bool first)
        {
            FSimTargetData target = new FSimTargetData();
            // The FSimAICard wrapper is what the returned potential command carries.
            FSimAICard simCard = new FSimAICard(card);

            target.SourceID = SimPlayer.SimID;
            target.SpellKey = card.ProtoCardName;

            if(!card.IsTag("SpellCard") && !card.IsTag("HousePowerCard") && !card.IsTag("GearCard"))
            {
                return null;
            }

            int targetReqs = card.ProtoCard.GetNumberTargetReqs(true);
            int numberTargetReqsNeedingTarget = 0;
            for(int targetReqIndex = 0; targetReqIndex < targetReqs; ++targetReqIndex)
            {
                FSimTargetReq req = card.ProtoCard.GetTargetReq(targetReqIndex);
                if(!req.FindTarget)
                {
                    ++numberTargetReqsNeedingTarget;
                }
            }
            if(numberTargetReqsNeedingTarget <= 0)
            {
                CanPlayCardResults result = SimPlayer.CanPlayCard(FRandom.Generic, card, target, -1);
                if(result != CanPlayCardResults.Success)
                {
                    return null;
                }
            }
            else if(numberTargetReqsNeedingTarget == 1)
            {
                if(card.IsTag("AIAlly") || card.IsTag("AIEnemy"))
                {
                    List<FSimUnit> list = new List<FSimUnit>();

                    if(card.IsTag("AIAlly"))
                    {
                        // KO allies are included; TempGetShouldPlayCard rates them above zero only
                        // for the three cards it accepts on KO units.
                        FindUnits("Attackable", FSimPlayer.Alliances.Ally, list, true, true);
                    }
                    else
                    {
                        FindUnits("Attackable", FSimPlayer.Alliances.Enemy, list, false, true);
                    }
                    if(list.Count <= 0)
                    {
                        return null;
                    }

                    List<FSimPlayerAITargetPriority> possibles = new List<FSimPlayerAITargetPriority>();
                    for(int i = 0; i < list.Count; ++i)
                    {
                        // Units rated zero or less are skipped. CanPlayCard then checks the
                        // target, and units that fail are removed with the index stepped back.
                        var score = TempGetShouldPlayCard(card, list[i], first);

                        if(score <= 0)
                        {
                            continue;
                        }

                        FSimTargetData t = new FSimTargetData();

                        t.SourceID = SimID;
                        t.AddTarget(list[i].SimID, SimWorld);

                        t.SpellKey = card.ProtoCardName;
                        t.AddTarget(list[i].SimID, SimWorld);

                        CanPlayCardResults result2 = SimPlayer.CanPlayCard(FRandom.Generic, card, t, card.ProtoCard.GetNumberTargetReqs(true));
                        if(result2 != CanPlayCardResults.Success)
                        {
                            list.RemoveAt(i);
                            --i;
                        }
                        else
                        {
                            FSimPlayerAITargetPriority p = new FSimPlayerAITargetPriority();
                            p.TargetID = list[i].SimID;
                            p.Priority = score;
                            possibles.Add(p);
                        }
                    }
                    if(possibles.Count <= 0)
                    {
                        return null;
                    }

                    // Highest rating first; the first entry becomes the card's target.
                    possibles.Sort(delegate(FSimPlayerAITargetPriority x, FSimPlayerAITargetPriority y)
                        {
                            return y.Priority.CompareTo(x.Priority);
                        });

                    target.AddTarget(possibles[0].TargetID, SimWorld);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            return new FSimAIPotentialCommandPlayCard(simCard, target);
        }

        /// <summary>
        /// Rates a card on a unit for TempPlaySpell, where zero means do not play. first must match
        /// whether the card is one of four listed cards, so a call rates only one group. KO units
        /// rate 1 only for three listed cards, and some cards are refused where they do nothing.
        /// Three damage cards rate 10 on low health plus armor, such as VoidBlast on 2 health and 1
        /// armor; everything else rates 1.
        /// </summary>
        protected Fix64 TempGetShouldPlayCard(FSimCard simCard, FSimUnit targetSimUnit, bool first)
        {
            if(simCard == null || targetSimUnit == null)
            {
                return Fix64.Zero;
            }

            string simCardName = simCard.ProtoCardName;

            bool cardFirstHitWouldsDie = (simCardName == "Petrify" ||
                                          simCardName == "Juggernaut" ||
                                          simCardName == "GatheringStrength" ||
                                          simCardName == "Berserk");
            if(first != cardFirstHitWouldsDie)
            {
                return Fix64.Zero;
            }

            if(targetSimUnit.IsKO)
            {
                if(simCardName == "SiegeBarrels" ||
                    simCardName == "SmellingSalts" ||
                    simCardName == "CampaignPowerRatRaise")
                {
                    return Fix64.One;
                }
                return Fix64.Zero;
            }

            if(targetSimUnit.GetDamage() == 1 && simCardName == "Gimper")
            {
                return Fix64.Zero;
            }

            if(targetSimUnit.IsPoisoned || targetSimUnit.MaximumArmor.Value > 0)
            {
                if(simCardName == "PosionSwill")
                {
                    return Fix64.Zero;
                }
            }

            if(targetSimUnit.IsRooted && simCardName == "YouShallNotMove")
            {
                return Fix64.Zero;
            }

            if(targetSimUnit.MaximumActionPoints.Value == 1 && simCardName == "Petrify")
            {
                return Fix64.Zero;
            }

            if(targetSimUnit.BaseDamage.Value <= 3 && simCardName == "FistOfTheGods")
            {
                return Fix64.Zero;
            }

            if(targetSimUnit.ActionPoints < 2 && simCardName == "SneakAttack")
            {
                return Fix64.Zero;
            }

            if(simCardName == "VoidBlast" && targetSimUnit.Hitpoints + targetSimUnit.Armor <= 3)
            {
                return (Fix64)10; //prioritize for playing sooner
            }
            if(simCardName == "LightningStrike" && targetSimUnit.Hitpoints + targetSimUnit.Armor <= 4)
            {
                return (Fix64)10; //prioritize for playing sooner
            }
            if(simCardName == "SharpPoke" && targetSimUnit.Hitpoints + targetSimUnit.Armor <= 2)
            {
                return (Fix64)10; //prioritize for playing sooner
            }

            return Fix64.One;
        }

        /// <summary>
        /// Picks one summon outside the search: the first affordable summon card in hand whose tile
        /// passes CanPlayCard. It returns a one-command list and counts the summon, or null when
        /// capped, at the unit limit, or when no card can be played.
        /// </summary>
        public List<FSimAIPotentialCommandPlayCard> TempSummonUnits()
        {
            if(mUnitsSummoned >= mUnitSummonCap)
            {
                return null;
            }

            int unitsOnBoardCount = 0;
            for(int i = 0; i < SimPlayer.SearchableUnits.Count; ++i)
            {
                if(SimPlayer.SearchableUnits[i].IsKO == false)
                {
                    unitsOnBoardCount++;
                }
            }
            if(unitsOnBoardCount >= mMaxUnitsAllowed)
            {
                return null;
            }

            List<FSimCard> affordableSummons = new List<FSimCard>();

            for(int i = 0; i < SimPlayer.Piles.Hand.Count; ++i)
            {
                FSimCard card = SimPlayer.Piles.Hand[i];
                if(card.IsTag("SummonCard", SimPlayer) && SimPlayer.CanPayMana(card.GetCost()))
                {
                    affordableSummons.Add(card);
                }
            }

            Log("  Found " + affordableSummons.Count + " affordable summons");

            for(int i = 0; i < affordableSummons.Count; ++i)
            {
                FSimCard card = affordableSummons[i];
                FSimAIWorld worldState = new FSimAIWorld(SimWorld);

                // The tile may be invalid when no spot was found; CanPlayCard then decides whether
                // the play goes ahead.
                FPoint2 position = FindEmptySummonTile(card.ProtoCard, worldState);

                FSimTargetData target = new FSimTargetData();
                target.SourceID = SimID;

                //Half hearted cheat, no autotarget, but AI will still cheat:
                FSimID tile = new FSimID(FSimID.IDTypes.Tile, SimWorld.ConvertFPoint2ToID(position));
                target.AddTarget(tile, SimWorld);
                target.SpellKey = card.ProtoCardName;

                CanPlayCardResults canPlayResult = SimPlayer.CanPlayCard(FRandom.Generic, card, target,
                                                                         card.ProtoCard.GetNumberTargetReqs(true));
                if(canPlayResult != CanPlayCardResults.Success)
                {
                    Log("  Could not summon " + card.ProtoCardName + ":" + card.ID + " because " + canPlayResult);
                    continue;
                }

                FSimAIPotentialCommandPlayCard aiCommand = new FSimAIPotentialCommandPlayCard(new FSimAICard(card), target);
                List<FSimAIPotentialCommandPlayCard> aiCommands = new List<FSimAIPotentialCommandPlayCard>();
                aiCommands.Add(aiCommand);

                // Only one summon is returned per call, and each returned summon counts toward
                // mUnitSummonCap.
                mUnitsSummoned++;
                return aiCommands;
            }

            return null;
        }
    }
}
