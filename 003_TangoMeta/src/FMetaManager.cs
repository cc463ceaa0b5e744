using System;
using System.Collections.Generic;
using System.Threading;
using TangoMeta;
using TangoSim;

namespace TangoMeta;

/// <summary>
/// Implements all Meta-state management functionality
/// </summary>
public abstract class FMetaManager
{
    /// <summary>
    /// Backing delegates for the events below. Each accessor swaps the whole delegate with
    /// Interlocked.CompareExchange, so handlers added or removed on different threads are not lost.
    /// </summary>
    private Action<FPlayerMeta> mOnPlayerMetaSet                  = null;
    private Action<FMetaChange> mOnMetaChange                     = null;
    private Action<TangoMeta.FStatsChange> mOnStatsChange        = null;

    // Current Meta state object holding serializable data
    protected FTangoSession mSession                       = null;
    protected FPlayerMeta mPlayerMeta                      = null;
    protected TangoMeta.FStatsManager mStatsManager      = null;
    protected TangoMeta.IPlayerStats mPlayerStats        = null;
    protected bool mNullified                     = false;
    protected TangoMeta.FAwardContext mAwardContext      = null;
    protected FRandom mCurrentRandom                     = null;
    protected bool mConfiguredForPredictedCommand = false;

    // State Manager Events
    protected event Action<FMetaChange> MetaChangeEvent
    {
        add
        {
            // Retry loop: if another thread changed mOnMetaChange between the read and the
            // exchange, the combine is redone against the new value.
            Action<FMetaChange> oldValue, newHandler;
            do
            {
                oldValue = mOnMetaChange;
                newHandler = (Action<FMetaChange>)Delegate.Combine(oldValue, value);
            } while (Interlocked.CompareExchange(ref mOnMetaChange, newHandler, oldValue) != oldValue);
        }
        remove
        {
            Action<FMetaChange> oldValue, newHandler;
            do
            {
                oldValue = mOnMetaChange;
                newHandler = (Action<FMetaChange>)Delegate.Remove(oldValue, value);
            } while (Interlocked.CompareExchange(ref mOnMetaChange, newHandler, oldValue) != oldValue);
        }
    }
    
    
    /// <summary>
    /// Same lock-free add/remove pattern as MetaChangeEvent, applied to the stats change delegate.
    /// </summary>
    protected event Action<TangoMeta.FStatsChange> StatsChangeEvent
    {
        add
        {
            Action<TangoMeta.FStatsChange> oldValue, newHandler;
            do
            {
                oldValue = mOnStatsChange;
                newHandler = (Action<TangoMeta.FStatsChange>)Delegate.Combine(oldValue, value);
            } while (Interlocked.CompareExchange(ref mOnStatsChange, newHandler, oldValue) != oldValue);
        }
        remove
        {
            Action<TangoMeta.FStatsChange> oldValue, newHandler;
            do
            {
                oldValue = mOnStatsChange;
                newHandler = (Action<TangoMeta.FStatsChange>)Delegate.Remove(oldValue, value);
            } while (Interlocked.CompareExchange(ref mOnStatsChange, newHandler, oldValue) != oldValue);
        }
    }
    
    
    /// <summary>
    /// Raised from SetPlayerMeta each time a new player meta object is installed, including the one
    /// set by PostObtainState.
    /// </summary>
    public event Action<FPlayerMeta> PlayerMetaSet
    {
        add {
            Action<FPlayerMeta> oldValue, newHandler;
            do
            {
                oldValue = mOnPlayerMetaSet;
                newHandler = (Action<FPlayerMeta>)Delegate.Combine(oldValue, value);
            } while (Interlocked.CompareExchange(ref mOnPlayerMetaSet, newHandler, oldValue) != oldValue);
        }
        remove
        {
            Action<FPlayerMeta> oldValue, newHandler;
            do
            {
                oldValue = mOnPlayerMetaSet;
                newHandler = (Action<FPlayerMeta>)Delegate.Remove(oldValue, value);
            } while (Interlocked.CompareExchange(ref mOnPlayerMetaSet, newHandler, oldValue) != oldValue);
        }
    }

    /// <summary>
    /// True only while FMetaManagerServer.Call is running command.Execute. It is not reset if
    /// Execute throws.
    /// </summary>
    public bool CommandIsExecutingLocally
    {
        get;
        protected set;
    }

    /// <summary>
    /// Returns the meta database used by this manager
    /// </summary>
    public abstract TangoMeta.ITangoMetaDatabase GetMetaDatabase();

    /// <summary>
    /// Returns the server platform manager used by this manager
    /// </summary>
    public abstract TangoMeta.FServerPlatformManager GetServerPlatformManager();

    /// <summary>
    /// Returns true if this is the Master (original) instance of the Meta manager
    /// </summary>
    public abstract bool IsMaster
    {
        get;
    }

    /// <summary>
    /// Returns true if this is the Server instance of the Meta manager
    /// </summary>
    public abstract bool IsServer
    {
        get;
    }

    /// <summary>
    /// Returns true if the Meta manager should return state deltas instead of complete state
    /// </summary>
    public abstract bool ReturnDeltas
    {
        get;
    }

    /// <summary>
    /// Returns true if this manager has been nullified
    /// </summary>
    public bool IsNullified { get { return mNullified; } }

    /// <summary>
    /// Returns true if server state was loaded into the singleton
    /// </summary>
    /// <returns></returns>
    public bool HaveLoadedState { get { return mPlayerMeta != null && mPlayerMeta.HaveLoadedState; } }

    /// <summary>
    /// Loads server state if we haven't already
    /// </summary>
    public void LoadState()
    {
        // Only the master instance reads from the database, and only once. After state is loaded,
        // repeated calls do nothing.
        if (IsMaster && !HaveLoadedState)
        {
            var metaDatabase = this.GetMetaDatabase();
            var accountID = this.GetSession().AccountId;

            FPlayerMeta playerMeta = metaDatabase.LoadFullPlayerState(accountID);
            TangoMeta.IPlayerStats playerStats = metaDatabase.LoadPlayerStats(accountID);

            PostObtainState(playerMeta, playerStats);
        }
    }

    /// <summary>
    /// Called after player and stats data have been retrieved from disk or the server
    /// </summary>
    /// <param name="playerMeta"></param>
    /// <param name="playerStats"></param>
    protected void PostObtainState(FPlayerMeta playerMeta, TangoMeta.IPlayerStats playerStats)
    {
        // A null player meta leaves any current meta in place. Stats, by contrast, always get
        // replaced or created below.
        if (playerMeta != null)
        {
            // False because freshly loaded state has nothing new to persist.
            this.SetPlayerMeta(playerMeta, false);
        }

        this.mPlayerStats = playerStats;

        // A missing stats record becomes an empty stats document, so later code can rely on
        // mPlayerStats being non-null after this call.
        if (this.mPlayerStats == null)
        {
            this.mPlayerStats = new TangoMeta.TangoPlayerStatsDocument();
        }

        // Init runs on both loaded and newly created stats before quests read them below.
        this.mPlayerStats.Init();
        this.SetPlayerStats(this.mPlayerStats);
        
        // handle any quests that might need to reset their stored progress now that stats have been loaded. This is required if a quest has 'sinceYouGotThisQuest'
        // as a requirement. This was previously compared against 'score' on cards that were made progressable on the same cards, which errantly resulted in
        // completed quests, because progress is tracked on 'score' which hadn't yet been updated (the initial stats update only occurs during a purchase or an award).
        if (playerMeta != null)
        {
            // Must run after mPlayerStats is set and initialised, because stored quest progress is
            // reset against these stats.
            playerMeta.Quests.ResetStoredProgress(playerMeta, this.mPlayerStats);
        }
    }
    
    /// <summary>
    /// Create New Player Meta State
    /// </summary>
    /// <returns></returns>
    public FPlayerMeta CreatePlayerMeta()
    {
        var metaDatabase = this.GetMetaDatabase();
        var accountID = this.GetSession().AccountId;

        // Creates the database record for the session's active season. The returned object is new
        // and empty, not loaded from that record, and it is not installed with SetPlayerMeta.
        metaDatabase.InitializePlayerState(accountID, this.GetSession().ActiveSeasonId);

        FPlayerMeta playerMeta = new FPlayerMeta();
        // The new meta gets the current change handler only if one is set. Handlers added later
        // reach it only through SetMetaChangeHandler once it is the installed meta.
        if (mOnMetaChange != null)
        {
            playerMeta.SetStateChangeHandler(mOnMetaChange);
        }
        return playerMeta;
    }


    /// <summary>
    /// Reset meta data (playerstate and stats)
    /// </summary>
    public void ClearAllMetaData(string frozenStateID)
    {
        FTangoSession session = this.GetSession();
        // Without a session there is no account to act on, so the call does nothing.
        if (session == null)
        {
            return;
        }

        ulong accountID = session.AccountId;

        var metaDatabase = this.GetMetaDatabase();

        // Both meta and stats are reset for the account. The frozenStateID argument is not used
        // here.
        metaDatabase.ResetMetaData(accountID);
        metaDatabase.ResetStatsData(accountID);
    }

    public void ApplyFrozenState(string frozenStateID)
    {
        FTangoSession session = this.GetSession();
        if (session == null)
        {
            return;
        }

        ulong accountID = session.AccountId;

        var metaDatabase = this.GetMetaDatabase();
        // The session token is passed with the snapshot ID so the database call can act for this
        // session.
        metaDatabase.ApplyFrozenState(accountID, frozenStateID, session.SessionToken);
    }

    /// <summary>
    /// Leaving in for compatibility.
    /// </summary>
    /// <param name="changeHandler">The new handler</param>
    public void SetMetaChangeHandler(Action<FMetaChange> changeHandler)
    {
        // Replaces every handler added through MetaChangeEvent with this single handler. It is not
        // combined with them.
        mOnMetaChange = null;
        mOnMetaChange = changeHandler;

        if (this.mPlayerMeta != null)
        {
            mPlayerMeta.SetStateChangeHandler(changeHandler);
        }
    }

    public void SetStatsChangeHandler(Action<TangoMeta.FStatsChange> changeHandler)
    {
        mOnStatsChange = null;
        mOnStatsChange = changeHandler;

        // This creates the stats manager if needed, so the handler reaches it even before any
        // stats are loaded.
        this.GetStatsManager().SetStateChangeHandler(changeHandler);
    }

    /// <summary>
    /// Fires a Meta Change Event directly
    /// </summary>
    /// <param name="change">The meta change to fire</param>
    public void FireMetaChangeEvent(FMetaChange change)
    {
        if (this.mOnMetaChange != null)
        {
            this.mOnMetaChange(change);
        }
    }

    public FPlayerMeta GetPlayerMeta()
    {
        return this.mPlayerMeta;
    }

    public TangoMeta.FStatsManager GetStatsManager()
    {
        if (this.mStatsManager == null)
        {
            // Created lazily around whatever stats are current. If stats are replaced later,
            // SetPlayerStats passes them on to this same manager.
            this.mStatsManager = new TangoMeta.FStatsManager(this.mPlayerStats);
        }
        
        return this.mStatsManager;
    }

    public void SetPlayerMeta(FPlayerMeta state, bool markForPersist = true)
    {
        if (this.mPlayerMeta != null)
        {
            // Unsubscribing from the old meta keeps OnStateModified from being subscribed more
            // than once, and from firing for a meta that is no longer current.
            this.mPlayerMeta.StateModifiedEvent -= OnStateModified;
        }
        
        this.mPlayerMeta = state;
        // state must not be null. It is dereferenced here with no check.
        this.mPlayerMeta.MetaManager = this;

        if (markForPersist)
        {
            // New state is marked for persisting by default. Loads pass false.
            this.mPlayerMeta.MarkForPersist();
        }
        this.mPlayerMeta.StateModifiedEvent += OnStateModified;

        if (this.mOnPlayerMetaSet != null)
        {
            mOnPlayerMetaSet(this.mPlayerMeta);
        }
    }

    /// <summary>
    /// Sets the player stats
    /// </summary>
    /// <param name="stats"></param>
    public void SetPlayerStats(TangoMeta.IPlayerStats stats, bool markForPersist = true)
    {
        // markForPersist is not used, and stats are not re-initialised here, unlike in
        // PostObtainState.
        this.mPlayerStats = stats;

        if (this.mStatsManager != null)
        {
            this.mStatsManager.SetPlayerStats(this.mPlayerStats);
        }
    }

    /// <summary>
    /// Sets the award context
    /// </summary>
    /// <param name="context"></param>
    public void SetAwardContext(TangoMeta.FAwardContext context)
    {
        this.mAwardContext = context;
    }

    /// <summary>
    /// Returns the current award context
    /// </summary>
    /// <returns></returns>
    public TangoMeta.FAwardContext GetAwardContext()
    {
        return this.mAwardContext;
    }

    /// <summary>
    /// Processes any data changes that need to be made after a command has finished executing.
    /// </summary>
    /// <param name="command"></param>
    /// <param name="result"></param>
    public virtual void HandleCommandResult(FMetaCommand command, FMetaCommandResult result)
    {
        // Initialize requirements state (in case CheckUnlocks() isn't called)
        var requreimentData = new TangoMeta.FMetaRequirementData()
        {
            PlayerMeta = this.mPlayerMeta,
            PlayerStats = this.mPlayerStats
        };
        
		// A result that carries full state, from a cross-server command, replaces local state, so
		// unlock checks are skipped for it.
		IMetaCommandResultStateProvider fullStateReplacement = result as IMetaCommandResultStateProvider;
        bool replacingFullState = fullStateReplacement != null;


        // As a 'just in case', we should be checking for unlocks any time the player meta is saved. This should technically be getting called by the command
        // itself, but if it ever fails to, then the state will get stored and will effectively never be checked, resulting in things like unclaimed quests.
        if (!replacingFullState)
        {
            // Unlocks are checked before and after reconciling. The second pass catches unlocks
            // caused by the quest and seed changes that reconcile makes.
            FMeta.CheckUnlocks(requreimentData);
        }

        // Set state changes
        if (IsMaster)
        {
            // reconcile local and remote changes
            this.ReconcileChanges(command, result);
        }

        if (!replacingFullState)
        {
            FMeta.CheckUnlocks(requreimentData);
        }

        // A full-state result is filled with the master's live objects. The cast throws if
        // mPlayerStats is not a TangoPlayerStatsDocument.
        if (replacingFullState && IsMaster)
        {
            (fullStateReplacement as IMetaCommandResultStateProvider).PlayerMeta = this.mPlayerMeta;
            (fullStateReplacement as IMetaCommandResultStateProvider).PlayerStats = (TangoMeta.TangoPlayerStatsDocument)this.mPlayerStats;
        }
    }

    /// <summary>
    /// Configures the manager for the next call of a command
    /// </summary>
    /// <param name="command"></param>
    public void ConfigureForCommand(FMetaCommand command)
    {
        // Cleared first so nothing from the previous command carries over. With a null command,
        // both fields stay cleared.
        this.mCurrentRandom = null;
        this.mConfiguredForPredictedCommand = false;

        if (command != null)
        {
            // A seed supplied by the command takes precedence over the execution strategy, so
            // replays of the same command draw the same numbers.
            if (command is IMetaCommandSeedProvider)
            {
                this.mCurrentRandom = new FRandom((command as IMetaCommandSeedProvider).GetSeed());
            }
            else
            {
                switch(command.GetExecutionStrategy())
                {
                    case ExecutionStrategy.MasterOnly:
                    {
                        this.mCurrentRandom = FRandom.Generic;
                    } break;

                    case ExecutionStrategy.Predicted:
                    {
                        // Predicted commands get no random now. GetCurrentRandom takes one from
                        // the player's seed queue when it is first needed.
                        this.mConfiguredForPredictedCommand = true;
                    } break;
                }
            }
        }
    }

    /// <summary>
    /// Configures the mManager for no command
    /// </summary>
    public void ConfigureForNoCommand()
    {
        this.mCurrentRandom = FRandom.Generic;
        this.mConfiguredForPredictedCommand = false;
    }

    /// <summary>
    /// Gets the current random to use. This can only be called if ConfigureForCommand has been called previously with a command the requires a random
    /// </summary>
    /// <returns></returns>
    public FRandom GetCurrentRandom()
    {
        // Lazy fallback: the first call without a configured random takes the next queued seed,
        // and later calls reuse that same random.
        if (this.mCurrentRandom == null)
        {
            if (this.mPlayerMeta == null)
            {
                // Returns null in this case, so callers must handle a null random.
                FCoreUtil.Log("Called FPlayerMeta.GetCurrentRandom without mPlayerMeta being set. Returning null");
            }
            else
            {
                if (!this.mConfiguredForPredictedCommand)
                {
                    FCoreUtil.Warning("GetCurrentRandom called with mCurrentRandom=null, but mConfiguredForPredictedCommand=false");
                }

                this.mCurrentRandom = mPlayerMeta.RandomSeedQueue.GetNextRandom();
            }
        }
        return this.mCurrentRandom;
    }

    public FTangoSession GetSession()
    {
        return this.mSession;
    }

    public void SetSession(FTangoSession session)
    {
        this.mSession = session;
    }

    /// <summary>
    /// Reinitializes the state of the Meta Manager.
    /// </summary>
    public virtual void Reinitialize()
    {
        // The session is kept. Reset also clears the session.
        this.mPlayerMeta = null;
    }

    /// <summary>
    /// Clears the meta state
    /// </summary>
    public virtual void Reset()
    {
        this.mPlayerMeta = null;
        this.mSession = null;
    }

    // Internals

    protected bool CommandNeedsDelta(FMetaCommand command)
    {
        return command.EnableDelta() && this.ReturnDeltas;
    }

    protected void ReconcileChanges(FMetaCommand command, FMetaCommandResult result)
    {
        FMetaCommandDelta delta = null;

        // we may already have a delta by the time we've made it in here. If we do, fold the existing data into it.
        if (result.PlayerDelta != null)
        {
            // Adds to a delta the command already produced instead of discarding it.
            delta = result.PlayerDelta;
        }
        else
        {
            delta = new FMetaCommandDelta();
        }

        bool crossServerCommand = (result is IMetaCommandResultStateProvider);

        // The seed queue is refilled on every reconcile, but the new seeds go into the delta only
        // in the branch below.
        List<int> newRandomSeeds = this.mPlayerMeta.FillRandomSeedQueue();
        if (!crossServerCommand && this.IsServer)
        {
            // no state is being collated from a remote server, but there is the potential base points state to deal with here. Specifically random seeds, quests, and message of the day.
            delta.AddNewRandomSeeds(newRandomSeeds);

            var requirementData = new TangoMeta.FMetaRequirementData()
            {
                PlayerMeta = this.mPlayerMeta,
                PlayerStats = this.mPlayerStats
            };

            try
            {
                // Quest Generation and Progress, if required
                Guid gameStateID = Guid.Empty;
                
                // The game state ID stays Guid.Empty unless the command is an end-game command
                // that has end data.
                FMetaCommandEndGame endGameCommand = command as FMetaCommandEndGame;
                if (endGameCommand != null && endGameCommand.GameEndData != null)
                {
                    gameStateID = endGameCommand.GameEndData.GameStateID;
                }

                // The order matters: progress is checked first, then completed, updated and
                // on-cooldown quests are gathered, and new quests are picked only after those.
                this.mPlayerMeta.Quests.CheckProgress(requirementData); // this also handles quests that are scheduled to generate but haven't yet
                delta.AddCompletedQuests(this.mPlayerMeta.Quests.CompletedQuests(this, gameStateID, command.GetAwardContext()));
                delta.AddUpdatedQuests(this.mPlayerMeta.Quests.GetUpdatedQuests(this));
                delta.AddOnCooldownQuests(this.mPlayerMeta.Quests.GetOnCooldownQuests(true));
                delta.AddNewQuests(this.mPlayerMeta.Quests.PickQuest(this));
                delta.AddQuestCooldowns(this.mPlayerMeta.LastQuestPickTime, this.mPlayerMeta.LastQuestAbandonTime);
            }
            catch (Exception e)
            {
				// The error is logged with its message, then rethrown unchanged, so the command
				// result is not returned with a partial delta.
				FCoreUtil.Error($"FMetaManager.ReconcileChanges threw exception when updating quests: {e.Message}. Rethrowing.");
                throw;
            }
            
        }
        

        // pass the delta the result
        if (delta.ContainsChanges())
        {
            result.PlayerDelta = delta;
        }
    }
    
    protected void OnStateModified()
    {
    }
}
