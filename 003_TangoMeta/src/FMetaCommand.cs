/*
 * Defines the base for every atomic game-state command. A subclass supplies ExecuteInternal, an
 * execution strategy and its own binary payload, and Execute wraps that work with precondition
 * checks, meta-manager configuration, result normalization and hand-off to the manager. Callers
 * attach a meta manager with SetMetaManager before Execute, because Execute, GetAwardContext and
 * subclass logic all read mMetaManager. An award context is built on first request and registered
 * with the manager, so awards given during one execution share it. Results come back through
 * PostExecute, which fires the one-shot callback registered by OnExecute. Commands cross the wire
 * as a version, the UtcNow timestamp, a type hash and the subclass payload, which BinRead and
 * BinReadList read back.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using TangoMeta;


    //  ------------------------------------------------------------------
    /// <summary>
    /// Use this delegate to specify a callback function to be invoked
    /// after a specific command is executed.
    /// </summary>
    //  ------------------------------------------------------------------
    public delegate void MetaCommandCallback(FMetaCommand command, FMetaCommandResult result);
    
    //  ------------------------------------------------------------------
    /// <summary>
    /// This represents a request to make an atomic change to our game
    /// state. Every command produces a result, which has a Validity
    /// and a Delta.
    /// Commands are used for every change to our game state, and this
    /// is how we keep track of everything that happens. To create a
    /// command, inherit from this class, implement all the abstract
    /// methods, and fill in your custom logic in ExecuteInternal.
    /// </summary>
    //  ------------------------------------------------------------------
    public abstract class FMetaCommand
    {
        /// <summary>
        /// Wire version for the base header written by BinWrite; BinRead rejects any command whose
        /// header version is greater than this and returns null.
        /// </summary>
        private const uint cCurrentBaseBinaryVersion = 0;

        //  Runtime-only, created upon construction. Never send over the wire!
        protected FMetaManager mMetaManager;
        /// <summary>
        /// Callback registered by OnExecute; PostExecute clears it after it runs, so it fires at
        /// most once per registration.
        /// </summary>
        protected MetaCommandCallback mPostExecuteCallback;
        /// <summary>
        /// When false, PostExecute fires the callback only for results whose source is Remote;
        /// locally produced results are passed over and the callback stays armed.
        /// </summary>
        protected bool mAllowPredictedCallback = false;
        /// <summary>
        /// Holds whatever SetLocalResult last stored; this class only hands it back through
        /// GetLocalResult.
        /// </summary>
        protected FMetaCommandResult mLocalResult;
        /// <summary>
        /// Cached by GetAwardContext; stays null until a request succeeds in building a context.
        /// </summary>
        protected FAwardContext mAwardContext;

        //  ------------------------------------------------------------------
        /// <summary>
        /// Where SHOULD this command be executed?
        /// NOTE: In offline strategy, execution strategy is ignored.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public abstract ExecutionStrategy GetExecutionStrategy();

        //  ------------------------------------------------------------------
        /// <summary>
        /// Implementation of the command. Return the result of your execution
        /// in a new FMetaCommand result.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        protected abstract FMetaCommandResult ExecuteInternal();

        //  ------------------------------------------------------------------
        /// <summary>
        /// Serialize derived classes using this function.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        protected abstract bool ChildBinRead(FBinReader reader);

        //  ------------------------------------------------------------------
        /// <summary>
        /// Serialize derived classes using this function.
        /// </summary>
        /// <param name="writer"></param>
        //  ------------------------------------------------------------------
        protected abstract void ChildBinWrite(FBinWriter writer);
        
        //  ------------------------------------------------------------------
        /// <summary>
        /// Constructor. Commands are light views into the meta manager, so
        /// creating them by hand rather than by deserialization should be
        /// relatively safe.
        /// </summary>
        //  ------------------------------------------------------------------
        public FMetaCommand()
        {
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------

        public DateTime UtcNow { get; set; }

        /// <summary>
        /// Restricted commands, those implementing IMetaCommandRestricted, report the
        /// RestrictedCommand provider and every other command reports Unknown, unless a subclass
        /// overrides this as the season rollover and quest-timer cheat commands do.
        /// </summary>
        protected virtual AwardProvider GetAwardProvider()
        {
            if (this is IMetaCommandRestricted)
            {
                return AwardProvider.RestrictedCommand;
            }
            else
            {
                return AwardProvider.Unknown;
            }
        }

        /// <summary>
        /// Builds a context that draws random numbers from the server platform manager's
        /// GetRandomUInt64 and records this command, its award provider and PermitNoAwardables,
        /// then hands it to the meta manager before returning it, so the command and the manager
        /// hold the same instance. With no meta manager it returns null and registers nothing.
        /// </summary>
        protected FAwardContext CreateAwardContext()
        {
            if (mMetaManager != null)
            {
                FServerPlatformManager svrPlatform = GetMetaManager().GetServerPlatformManager();
                FAwardContext context = new FAwardContext(svrPlatform.GetRandomUInt64, this, GetAwardProvider(), PermitNoAwardables());

                // Restricted commands also get a RestrictedCommand source as the first source on
                // the new context, beneath anything the command pushes later; the interface check
                // runs even when a subclass overrides GetAwardProvider.
                if (this is IMetaCommandRestricted)
                {
                    context.PushSource(FAwardSource.CreateGeneric(AwardSource.RestrictedCommand));
                }

                mMetaManager.SetAwardContext(context);

                return context;
            }

            return null;
        }

        /// <summary>
        /// Creates the context on first call and returns the same instance afterward. If no meta
        /// manager is attached, creation yields null, nothing is cached and the next call tries
        /// again, so commands that push award sources need the manager attached first.
        /// </summary>
        public FAwardContext GetAwardContext()
        {
            if (mAwardContext == null)
            {
                mAwardContext = CreateAwardContext();
            }

            return mAwardContext;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Some commands cannot be re-executed multiple times. When the command
        /// receives a command from the server, the serverTime is updated so
        /// that calling code can calculate and adjust timed effects
        /// appropriately.
        /// </summary>
        //  ------------------------------------------------------------------
        public virtual bool IgnoreUtcNow()
        {
            return false;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Some commands can't be predicted properly by just replaying them and
        /// they require a complete state and game world. In those cases, we
        /// ask specific commands to enable the sending of our FPlayerMeta and
        /// FGameWorld states in order to have a change in state returned to
        /// us by the server.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public virtual bool EnableDelta()
        {
            return true;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Some commands will need player state like collection, dragon, etc.
        /// In order to predict certain commands in the 'minimal' state (when actually in a game),
        /// some commands do not require that player state is loaded, and return bogus results if it isn't.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public virtual bool RequiresPlayerState()
        {
            // Because the default is true, Execute turns a missing meta manager or missing player
            // meta into an InternalError before running the command; override this to return false
            // for commands that must run without player state.
            return true;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// If true, then the command stores its results in the command
        /// history so that it won't execute if the command receipt is
        /// sent more than once to the server.
        /// </summary>
        //  ------------------------------------------------------------------
        public virtual bool RequireAckedResponse()
        {
            // Off by default; the steam pack claim overrides it to true.
            return false;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// If true, then the server will ignore what concern level this player is
        /// and process this command anyway(should be used for offline commands).
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public virtual bool IgnoresConcernLevel()
        {
            return false;
        }

        /// <summary>
        /// Passed into every award context built by CreateAwardContext; false unless a subclass
        /// overrides it.
        /// </summary>
        protected virtual bool PermitNoAwardables()
        {
            return false;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Attach the meta manager this command executes against.
        /// </summary>
        //  ------------------------------------------------------------------
        public void SetMetaManager(FMetaManager metaManager)
        {
            // Must be called before Execute: Execute dereferences the manager for configuration
            // and result handling, and GetAwardContext returns null without it.
            mMetaManager = metaManager;
        }

        protected FMetaManager GetMetaManager()
        {
            return mMetaManager;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Implement the command and return a command result that largely
        /// determines the result of the command.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public FMetaCommandResult Execute()
        {
            // Stays null unless a precondition fails, which is how the steps below decide whether
            // to run ExecuteInternal.
            FMetaCommandResult result = null;
            FMetaManager manager = GetMetaManager();

            // Validate RequiresPlayerState.
            if (RequiresPlayerState())
            {
                // These checks apply only when RequiresPlayerState is true; a command that returns
                // false skips them and goes straight to execution.
                if (mMetaManager == null)
                {
                    result = Result(FMetaCommandValidity.InternalError, "MetaManager is null");
                }
                else if (mMetaManager.GetPlayerMeta() == null)
                {
                    result = Result(FMetaCommandValidity.InternalError, "Player state is null, but the command requires it");
                }
            }
            
            if (result == null)
            {
                // The manager is configured for this command only around ExecuteInternal and reset
                // with null right after it returns.
                manager.ConfigureForCommand(this);

                ApplyStats();
                // Subclass work; it may return null or a result whose Validity is null, and both
                // are normalized below.
                result = ExecuteInternal();

                manager.ConfigureForCommand(null);
            }

            // A subclass that returns no result still yields a non-null InternalError result, so
            // the steps below and the caller never receive null.
            if (result == null)
            {
                FCoreUtil.Log("Result from command {0} is null. Defaulting to generic InternalError.", GetType().Name);
                result = Result(FMetaCommandValidity.InternalError, "Command returned a null result");
            }
            else if (result.Validity == null)
            {
                FCoreUtil.Log("Result of type {0} from command {1} has Validity=null. Defaulting to InternalError.", result.GetType().Name, GetType().Name);
                // Keeps the returned object, with any delta or output it carries, but forces the
                // validity, so the InternalError early return below applies to it.
                result.Validity = FMetaCommandValidity.InternalError;
            }

            // Only client-side execution stamps the source as Local; on the server, or with no
            // manager, the source is left as the result already had it. PostExecute later uses
            // this source to decide whether the callback may fire.
            if (mMetaManager != null && !mMetaManager.IsServer)
            {
                result.SetSource(MetaResultSource.Local);
            }

            // Internal errors, including the precondition failures and null results handled above,
            // return here without reaching HandleCommandResult.
            if (result.Validity == FMetaCommandValidity.InternalError)
            {
                return result;
            }

            ExecutionStrategy strategy = GetExecutionStrategy();

            // Store the result for any command that at least partially succeeded or is predicted or was on slave
            if (manager.IsMaster ||
                !result.WasSuccessful() ||
                strategy == ExecutionStrategy.Predicted ||
                strategy == ExecutionStrategy.SlaveOnly)
            {
                // The manager receives the result when this side is master, when the command did
                // not succeed, or when the strategy is Predicted or SlaveOnly. The only case
                // skipped is a successful result on a non-master side with any other strategy, for
                // example MasterOnly.
                manager.HandleCommandResult(this, result);
            }

            return result;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// PostExecute callbacks are called both when a command completes
        /// locally and when it completes remotely. Most of the time, the
        /// local execution and remote executions are the same, but it's
        /// good for you to know the difference so you can implement
        /// your delegate correctly.
        /// </summary>
        //  ------------------------------------------------------------------
        public void OnExecute(MetaCommandCallback callback, bool allowPredictedCallback)
        {
            // Replaces any earlier registration; a command holds one callback at a time.
            mPostExecuteCallback = callback;
            mAllowPredictedCallback = allowPredictedCallback;
        }

        public void PostExecute(FMetaCommandResult result)
        {
            if (mPostExecuteCallback != null)
            {
                // The source decides: Remote results always fire the callback, Local ones only
                // when predicted callbacks were allowed. Example: with allowPredictedCallback
                // false, a local prediction leaves the callback armed and the later remote result
                // fires it; with true, the local prediction fires and clears it, so the remote
                // result no longer calls it.
                MetaResultSource source = result.GetSource();
                if (source == MetaResultSource.Remote ||
                    mAllowPredictedCallback)
                {
                    mPostExecuteCallback(this, result);
                    // Cleared after the call so a later result cannot invoke the same callback
                    // again.
                    mPostExecuteCallback = null;
                }
            }
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Store the local result of this command.
        /// </summary>
        /// <param name="localResult"></param>
        //  ------------------------------------------------------------------
        public void SetLocalResult(FMetaCommandResult localResult)
        {
            mLocalResult = localResult;
        }

        public FMetaCommandResult GetLocalResult()
        {
            return mLocalResult;
        }        

        //  ------------------------------------------------------------------
        /// <summary>
        /// Update stats before executing commands on the server
        /// </summary>
        //  ------------------------------------------------------------------
        protected void ApplyStats()
        {
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// A command completed.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        protected FMetaCommandResult Success(FMetaCommandDelta delta = null)
        {
            // FMetaCommandResult.Success builds a new instance on every access, so setting
            // PlayerDelta here does not affect any other result. With a null delta the result
            // carries no PlayerDelta.
            FMetaCommandResult result = FMetaCommandResult.Success;
            if (delta != null)
            {
                result.PlayerDelta = delta;
            }
            return result;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// The server determines the value of the command. It's up to you
        /// to asynchronously get the value on the client and resolve any
        /// changes that occurred by querying the resource system.
        /// This causes resolution of the command to be mostly left up
        /// to the client and lets clients and the server determine on
        /// their own when to present new changes to the player.
        /// </summary>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        protected FMetaCommandResult Unpredictable()
        {
            return FMetaCommandResult.Unpredictable;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Build a result with the given validity and a formatted detail.
        /// </summary>
        /// <param name="detailFormat"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        protected FMetaCommandResult Result(FMetaCommandValidity validity, string detailFormat, params object[] parameters)
        {
            // detailFormat always goes through String.Format, even with no parameters, so literal
            // braces in it must be doubled; a placeholder with no matching parameter throws
            // FormatException.
            return new FMetaCommandResult(validity, String.Format(detailFormat, parameters));
        }

        protected FMetaCommandResult Result(FMetaCommandValidity validity, Dictionary<string, FExperimentVariant> experimentVariants, Dictionary<string, FServerTunedVariable> serverTunedVariables, string detailFormat, params object[] parameters)
        {
            // Like the overload above, but also supplies experiment variants and server-tuned
            // variables; the result constructor sets each matching update flag only when its
            // dictionary is non-null.
            return new FMetaCommandResult(validity, String.Format(detailFormat, parameters), experimentVariants, serverTunedVariables);
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public static List<FMetaCommand> BinReadList(FBinReader reader, bool nullForEmpty = false)
        {
            // A null reader yields null rather than an exception.
            if (reader == null)
            {
                return null;
            }

            List<FMetaCommand> list;
            int count = reader.ReadInt();
            // With nullForEmpty, a zero or negative count gives null; without it, such a count
            // gives an empty list because the loop never runs.
            if (count <= 0 && nullForEmpty == true)
            {
                list = null;
            }
            else
            {
                list = new List<FMetaCommand>();
                for (Int32 i = 0; i < count; ++i)
                {
                    // Entries can be null, since BinRead returns null for a newer header version
                    // or a failed subclass read; they are added as they are.
                    FMetaCommand child = BinRead(reader);
                    list.Add(child);
                }
            }

            return list;
        }
        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public static void BinWriteList(FBinWriter writer, List<FMetaCommand> list)
        {
            if (writer == null)
            {
                return;
            }

            // A null list is written as count 0, so it reads back as an empty list, or as null
            // when the reader passes nullForEmpty.
            int count = (list == null) ? 0 : list.Count;
            writer.Write(count);

            for (Int32 i = 0; i < count; ++i)
            {
                // Each element is written with its full header, so BinRead can rebuild its
                // concrete type.
                list[i].BinWrite(writer);
            }
        }
        //  ------------------------------------------------------------------
        /// <summary>
        /// De-serialize a command intended for the server.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        //  ------------------------------------------------------------------
        public static FMetaCommand BinRead(FBinReader reader)
        {
            // Header layout, matching BinWrite: uint version, DateTime UtcNow, ulong type hash,
            // then the subclass payload.
            uint version = reader.ReadUInt();
            if (version > cCurrentBaseBinaryVersion)
            {
                FCoreUtil.Warning("FServerHello packet version ({0}) is a higher than we understand ({1})", version, cCurrentBaseBinaryVersion);
                return null;
            }

            // The sender's UtcNow, copied onto the new command once its type is known.
            DateTime serverTime = reader.ReadDateTime();

            ulong hash = reader.ReadUlong();
            // The hash selects the concrete subclass, which is created before its payload is read;
            // that subclass's ChildBinRead consumes the rest of the stream for this command.
            FMetaCommand result = TypeHashManager.Create<FMetaCommand>(hash);
            result.UtcNow = serverTime;

            // A false return from the subclass read discards the whole command.
            if (result.ChildBinRead(reader) == false)
            {
                return null;
            }

            return result;
        }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Serialize a command intended for the server.
        /// </summary>
        /// <param name="writer"></param>
        //  ------------------------------------------------------------------
        public void BinWrite(FBinWriter writer)
        {
            // Write order must stay identical to BinRead; inserting or reordering a write shifts
            // every later field on the reading side.
            writer.Write(cCurrentBaseBinaryVersion);
            writer.Write(UtcNow);

            // Hash of the concrete runtime type relative to FMetaCommand, which
            // TypeHashManager.Create on the reading side turns back into an instance.
            ulong hash = TypeHashManager.GetHashForType(typeof(FMetaCommand), GetType());
            writer.Write(hash);

            ChildBinWrite(writer);
        }
    }
