/*
 * Runs the client side of meta commands. Each Call validates a command, may run it locally, and
 * queues it into a numbered batch. OnUpdate sends that batch when it is old enough, flagged for
 * immediate send, or holds MasterOnly commands, and only one batch is ever in flight. The batch
 * result is matched by id, and each command result is applied to player meta and stats. The last
 * handled batch id is kept so a reconnect can resume instead of re-initialising. Connection
 * callbacks drive a shared ConnectivityStatus, which GetConcernLevel combines with batch age,
 * queue size and disconnect time to decide whether calls are blocked.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using TangoMeta;
using TangoMeta.Messages;
using TangoMeta.MetaCommands;

using TangoSim;

using UnityEngine;

using UTNotifications;


/// <summary>
/// How worried the client is about its meta server link; a higher level ranks above a lower one,
/// and Block above all. Startup is the level before the first connection.
/// </summary>
public enum MetaConcernLevel
{
    Startup,
    OK,
    Concerned,
    Modal,
    Block
}

/// <summary>
/// Lifecycle of the meta link. Reset returns it to None. OnConnected moves it to
/// AwaitingInitialConnection and sends Init, and PostStateFetch sets Online on a successful Init or
/// Reset. A disconnect from an available state gives Away, and a later reconnect goes through
/// Resuming. OnUpdate stops sending while the status is OutOfSync.
/// </summary>
public enum ConnectivityStatus
{
    None,
    AwaitingInitialConnection,
    Online,
    AwaitingReconnection,
    Resuming,
    Away,
    Offline,
    OutOfSync
}

/// <summary>
/// The non-master meta manager: IsMaster, IsServer and ReturnDeltas are all false here. Each
/// command's execution strategy decides whether it runs locally, on the server or both, and player
/// state arrives in command results.
/// </summary>
public class FMetaManagerClient : FMetaManager
{
    /// <summary>
    /// Created once in the constructor and handed out by GetServerPlatformManager.
    /// </summary>
    protected TangoMeta.FServerPlatformManager mSpitfireManager = null;
    /// <summary>
    /// File-backed meta database rooted at the persistent data path; GetMetaDatabase returns this
    /// same instance.
    /// </summary>
    protected ITangoMetaDatabase mMetaDatabase = null;
    /// <summary>
    /// Connection used to send batches and session-state requests and to ask how long the link has
    /// been down. DetermineConcernLevel and SendBatchIfNeeded call into it without a null check, so
    /// it must be set.
    /// </summary>
    protected FMetaConnection mMetaConnection = null;
    /// <summary>
    /// Set by OnStatChanged and cleared at the start of Call on non-master clients.
    /// </summary>
    protected bool mStatsDirty = false;
    /// <summary>
    /// Batch collecting new commands. CallOnServer creates it lazily and SendCurrentBatch moves it
    /// into mSendingBatch. It is null when nothing is queued.
    /// </summary>
    protected FMetaCommandBatch mCurrentBatch = null;
    /// <summary>
    /// The single batch awaiting a server result. While it is non-null, SendBatchIfNeeded sends
    /// nothing else, so batches reach the server one after another.
    /// </summary>
    protected FMetaCommandBatch mSendingBatch = null;
    /// <summary>
    /// Holds the in-flight batch across a disconnect. OnDisconnected moves mSendingBatch here, and
    /// OnBatchResult or OnSessionStateResult restore it, so a late result or a resend after resume
    /// still finds it.
    /// </summary>
    protected FMetaCommandBatch mWasSendingBatch = null;
    /// <summary>
    /// Id of the last batch whose response was processed. The value -1 means none, which makes
    /// AttemptToResume send Init instead of a session-state request.
    /// </summary>
    protected int mLastSuccessfulBatchId = -1;
    /// <summary>
    /// Static, so every instance reads and writes one shared status; the ConnectivityStatus setter
    /// is where change events are raised.
    /// </summary>
    protected static ConnectivityStatus sConnectivityStatus = ConnectivityStatus.None;
    /// <summary>
    /// Cached result of DetermineConcernLevel together with the frame it was computed on. Repeated
    /// GetConcernLevel calls within one frame therefore neither recompute nor refire the change
    /// event.
    /// </summary>
    protected MetaConcernLevel mLastConcernLevel = MetaConcernLevel.Startup;
    protected int mLastDetermineConcernFrame = 0;
    /// <summary>
    /// Set by OnCanSendMessageFailed and cleared whenever the status becomes Online. While set, an
    /// otherwise OK concern level is raised to Concerned.
    /// </summary>
    protected bool mCanSendMessageFailed = false;
    /// <summary>
    /// These limits come from configuration as whole seconds or command counts, and are read once
    /// when the type is initialised.
    /// </summary>
    protected static TimeSpan sBatchQueueTimeout = new TimeSpan(0, 0, FConfig.BatchQueueTimeoutSeconds);
    protected static TimeSpan sBatchResponseTimeout = new TimeSpan(0, 0, FConfig.BatchResponseTimeoutSeconds);
    protected static TimeSpan sBatchResponseConcernTime = new TimeSpan(0, 0, FConfig.BatchResponseConcernTimeSeconds);
    protected static TimeSpan sBatchAgeConcernTime = new TimeSpan(0, 0, FConfig.BatchAgeConcernTimeSeconds);
    protected static int sBatchConcernCommandCount = FConfig.BatchConcernCommandCount;
    protected static int sBatchBlockCommandCount = FConfig.BatchBlockCommandCount;
    protected static TimeSpan sBatchAgeBlockTime = new TimeSpan(0, 0, FConfig.BatchAgeBlockTimeSeconds);
    protected static TimeSpan sDisconnectedConcernTime = new TimeSpan(0, 0, FConfig.DisconnectedConcernTimeoutSeconds);
    /// <summary>
    /// Public, unlike the other limits. Being disconnected longer than this makes the concern level
    /// Modal, and OnUpdate answers Modal by giving up on connecting.
    /// </summary>
    public static TimeSpan sDisconnectedModalTime = new TimeSpan(0, 0, FConfig.DisconnectedModalTimeoutSeconds);
    /// <summary>
    /// Next batch id handed out by CallOnServer. Ids rise by one per new batch, starting at 0 for
    /// each instance.
    /// </summary>
    protected int sNextBatchId = 0;
    protected DateTime mSendTime;
    /// <summary>
    /// Earliest time SendBatchIfNeeded will retry while not Online. DateTime.MinValue means no
    /// wait, and OnConnected resets the value to that.
    /// </summary>
    protected DateTime mNextSendAttempt = DateTime.MinValue;

    /// <summary>
    /// Server time from the last state-providing result passed to PostStateFetch, stored whether or
    /// not that result succeeded.
    /// </summary>
    public DateTime LastInitUtc { get; protected set; }

    /// <summary>
    /// Raised by PostStateFetch after a successful Init or Reset has set the status to Online.
    /// </summary>
    public event Action PlayerMetaStateReceivedEvent;

    public event Action ConnectivityOfflineEvent;
    public event Action ConnectivityOnlineEvent;
    /// <summary>
    /// The setter does nothing when the value is unchanged, so events fire once per real
    /// transition. On a change it first raises the Offline or Online event where one applies, then
    /// ConnectivityStatusChangedEvent. Reaching Online also clears mCanSendMessageFailed, after
    /// ConnectivityOnlineEvent handlers have run.
    /// </summary>
    public ConnectivityStatus ConnectivityStatus
    {
        get
        {
            return sConnectivityStatus;
        }
        protected set
        {
            if (sConnectivityStatus != value)
            {
                sConnectivityStatus = value;
                switch (value)
                {
                    case ConnectivityStatus.Offline:
                        if (ConnectivityOfflineEvent != null)
                        {
                            ConnectivityOfflineEvent();
                        }
                        break;
                    case ConnectivityStatus.Online:
                        if (ConnectivityOnlineEvent != null)
                        {
                            ConnectivityOnlineEvent();
                        }
                        mCanSendMessageFailed = false;
                        break;
                }

                if (ConnectivityStatusChangedEvent != null)
                {
                    ConnectivityStatusChangedEvent();
                }
            }
        }
    }

    public event Action ConnectivityStatusChangedEvent;

    protected event Action mConcernLevelChangedEvent;

    /// <summary>
    /// Removing before adding keeps a handler from being subscribed twice, so repeated calls with
    /// the same delegate still give one notification per change.
    /// </summary>
    public void AddConcernLevelChangedHandler(Action action)
    {
        mConcernLevelChangedEvent -= action;
        mConcernLevelChangedEvent += action;
    }

    public void RemoveConcernLevelChangedHandler(Action action)
    {
        mConcernLevelChangedEvent -= action;
    }

    /// <summary>
    /// Recomputes at most once per Unity frame: two calls in frame 50 run DetermineConcernLevel
    /// once, and the first call in frame 51 runs it again. On a change it logs the cause and stores
    /// the new level before notifying handlers. A handler that asks again during notification
    /// therefore sees no change and does not refire the event.
    /// </summary>
    public MetaConcernLevel GetConcernLevel()
    {
        // Return cached result
        if (mLastDetermineConcernFrame == Time.frameCount)
        {
            return mLastConcernLevel;
        }

        string cause = null;
        MetaConcernLevel newConcern = DetermineConcernLevel(out cause);

        if (newConcern != mLastConcernLevel)
        {
            FCoreUtil.Log("FMetaManagerClient concern level changing from {0} to {1} because: {2}", mLastConcernLevel, newConcern, cause);
            mLastConcernLevel = newConcern;

            if (mConcernLevelChangedEvent != null)
            {
                mConcernLevelChangedEvent();
            }
        }

        mLastDetermineConcernFrame = Time.frameCount;
        return newConcern;
    }

    /// <summary>
    /// Starts from OK and only ever raises the level through RaiseConcernLevel. The checks run in
    /// this order: the in-flight batch's wait for a response, the queued batch's age, the queued
    /// command count, the disconnect time, and a failed non-meta send. A check that reaches Block
    /// returns at once; otherwise the highest level found wins, with the cause of the check that
    /// set it.
    /// </summary>
    protected MetaConcernLevel DetermineConcernLevel(out string cause)
    {
        switch (sConnectivityStatus)
        {
            // Regardless of sub-concerns, these two ConnecitvityStatuses mean Startup/'Please wait...'
            case ConnectivityStatus.None:
            case ConnectivityStatus.AwaitingInitialConnection:
                cause = "ConnectivityStatus is " + sConnectivityStatus.ToString();
                return MetaConcernLevel.Startup;

            // We've received a signal from StorageServer that our client was out of sync
            case ConnectivityStatus.OutOfSync:
                cause = "ConnectivityStatus is " + sConnectivityStatus.ToString();
                return MetaConcernLevel.Block;
        }

        MetaConcernLevel newConcern = MetaConcernLevel.OK;
        cause = "No concerns";

        // Refresh these time sensitive variables
        DateTime utcNow = DateTime.UtcNow;
        // Local copies keep the cause-message lambdas tied to the batches as they were at this
        // check.
        FMetaCommandBatch currentBatch = mCurrentBatch;
        FMetaCommandBatch sendingBatch = mSendingBatch;

        // In the event of a slow server response we must refresh blocking behavior continuously
        if (sendingBatch != null)
        {
            // Raises at most to Concerned. CheckForTimeout separately calls FApp.OutOfSync once
            // sBatchResponseTimeout has passed.
            TimeSpan batchAge = sendingBatch.GetTimeSinceSend();
            if ((batchAge > sBatchResponseConcernTime) 
                && RaiseConcernLevel(ref newConcern, ref cause, MetaConcernLevel.Concerned, delegate { return string.Format("Batch {0} was sent {1} seconds ago, which is greater than {2}", sendingBatch.Id, batchAge.TotalSeconds, sBatchResponseTimeout.TotalSeconds); }))
            {
                return newConcern;
            }
        }
                
        // Determine number of queued commands and how long the batch has been waiting
        int queuedCommands = (currentBatch != null) ? currentBatch.CommandCount : 0;
        if ((queuedCommands > 0) && (currentBatch.Age > sBatchAgeConcernTime))
        {
            MetaConcernLevel level = MetaConcernLevel.Concerned;
            if (currentBatch.Age > sBatchAgeBlockTime)
            {
                level = MetaConcernLevel.Block;
            }
            if (RaiseConcernLevel(ref newConcern, ref cause, level, delegate { return string.Format("Current batch {0} was created {1} seconds ago, and contains {2} commands", currentBatch.Id, currentBatch.Age.TotalSeconds, queuedCommands); }))
            {
                return newConcern;
            }
        }

        // Check if we have too many queued commands
        if (queuedCommands > sBatchConcernCommandCount)
        {
            MetaConcernLevel level = MetaConcernLevel.Concerned;
            if (queuedCommands > sBatchBlockCommandCount)
            {
                level = MetaConcernLevel.Block;
            }
            if (RaiseConcernLevel(ref newConcern, ref cause, level, delegate { return string.Format("Current batch {0} contains {1} commands", currentBatch.Id, queuedCommands); }))
            {
                return newConcern;
            }
        }

        // Refresh the disconnected time
        TimeSpan disconnectedTime = mMetaConnection.HaveBeenDisconnectedFor();
        if (disconnectedTime > sDisconnectedConcernTime)
        {
            MetaConcernLevel level = MetaConcernLevel.Concerned;
            if (disconnectedTime > sDisconnectedModalTime)
            {
                level = MetaConcernLevel.Modal;
            }
            if (RaiseConcernLevel(ref newConcern, ref cause, level, delegate { return string.Format("No connection for {0}", disconnectedTime); }))
            {
                return newConcern;
            }
        }

        // Applies only when no other check raised the level, so it never overrides a higher
        // concern.
        if (newConcern == MetaConcernLevel.OK && mCanSendMessageFailed)
        {
            RaiseConcernLevel(ref newConcern, ref cause, MetaConcernLevel.Concerned, delegate { return "Non-Meta player interaction was blocked due to no connectivity"; });
        }

        return newConcern;
    }

    /// <summary>
    /// Returns true while calls are blocked, optionally showing the blocked dialog first. It goes
    /// through GetConcernLevel, so it may also fire the concern-changed event.
    /// </summary>
    public bool TryConcernBlock(bool showDialog = true)
    {
        if (GetConcernLevel() == MetaConcernLevel.Block)
        {
            if (showDialog)
            {
                FApp.HUD.OpenOkDialog(FLoc.GetString("SyncState.Blocked.Title"), FLoc.GetString("SyncState.Blocked.Details"));
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Raises the current level only when the new one is strictly higher. The cause string is built
    /// lazily through the callback, so it is formatted only for a level that takes effect. Returns
    /// true only when the level has just become Block, which tells the caller to stop. Raising to
    /// Concerned or Modal returns false so later checks can still go higher.
    /// </summary>
    private bool RaiseConcernLevel(ref MetaConcernLevel currentConcernLevel, ref string currentCause, MetaConcernLevel newConcernLevel, Func<string> causeCallback)
    {
        if (newConcernLevel > currentConcernLevel)
        {
            currentConcernLevel = newConcernLevel;
            currentCause = causeCallback();

            if (currentConcernLevel == MetaConcernLevel.Block)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matches the condition under which Call opens the blocked dialog before returning a Blocked
    /// result, so callers can tell whether the player has already been told.
    /// </summary>
    public bool WasBlockDialogShown(FMetaCommandResult result)
    {
        return result.Validity == FMetaCommandValidity.Blocked && FConfig.ShowDialogOnBlockedMetaCall;
    }

    /// <summary>
    /// Online, AwaitingReconnection, Resuming and Away count as available. AwaitingReconnection and
    /// Resuming are also connecting, and Offline and OutOfSync are neither.
    /// </summary>
    public bool IsAvailable
    {
        get { return (sConnectivityStatus == ConnectivityStatus.Online) || (sConnectivityStatus == ConnectivityStatus.AwaitingReconnection) || (sConnectivityStatus == ConnectivityStatus.Resuming) || (sConnectivityStatus == ConnectivityStatus.Away); }
    }
    public bool IsConnecting
    {
        get { return (sConnectivityStatus == ConnectivityStatus.AwaitingInitialConnection) || (sConnectivityStatus == ConnectivityStatus.AwaitingReconnection) || (sConnectivityStatus == ConnectivityStatus.Resuming) || (sConnectivityStatus == ConnectivityStatus.None); }
    }
    
    /// <summary>
    /// Raised by HandleBatchResponse when it gets no batch result, carrying the error passed in.
    /// </summary>
    public event Action<FStorageServerResponseError> BatchErrorEvent;
    /// <summary>
    /// Raised from CallInit's result handler after the caller's callback, with the init result's
    /// IsNew flag.
    /// </summary>
    public event Action<bool> InitCompleteEvent;

    /// <summary>
    /// Keeps the given connection. The database and server platform manager are created here, so
    /// each instance has its own.
    /// </summary>
    public FMetaManagerClient(FMetaConnection metaServer)
    {
        mMetaConnection = metaServer;

        mMetaDatabase = new TangoFileMetaDatabase(FUtil.PersistentDataPath); ;
        mLastSuccessfulBatchId = -1;

        mSpitfireManager = new FServerPlatformManager();
    }

    /// <summary>
    /// Subscribers receive each command with its delta after HandleCommandResult has applied that
    /// delta; AddApplyDeltaAction keeps each delegate subscribed once.
    /// </summary>
    protected event Action<FMetaCommand, FMetaCommandDelta> ApplyDeltaAction;

    /// <summary>
    /// With IsMaster false, Call takes the strategy-based path, and HandleCommandResult takes
    /// player meta and stats from state-providing results.
    /// </summary>
    public override bool IsMaster { get { return false; } }
    public override bool IsServer { get { return false; } }
    public override bool ReturnDeltas { get { return false; } }

    public override ITangoMetaDatabase GetMetaDatabase()
    {
        return mMetaDatabase;
    }

    public override TangoMeta.FServerPlatformManager GetServerPlatformManager()
    {
        return mSpitfireManager;
    }

    //--------------------------------------
    // Calls that can only happen on client
    //--------------------------------------
    internal void CallApplySeasonRolloverChanges(uint mOldSeasonID, int mOldSeasonScore, int mOldSeasonPeakScore, bool eligibleForRewards, uint newSeasonID, MetaCommandCallback callback = null)
    {
        // Each Call* wrapper builds one command from its arguments and passes it to Call. Call
        // decides whether the command runs locally, goes to the server or is rejected, and the
        // callback receives the command with its result.
        FMetaCommandApplySeasonRolloverChanges command = new FMetaCommandApplySeasonRolloverChanges(mOldSeasonID, mOldSeasonScore, mOldSeasonPeakScore, eligibleForRewards, newSeasonID);
        Call(command, callback);
    }

    internal void CallClaimSocialReward(ulong rewardID, NetworkProtocols.eSocialRewardType rewardType, MetaCommandCallback callback = null)
    {
        FMetaCommandClaimSocialReward command = new FMetaCommandClaimSocialReward(rewardID, (int)rewardType);
        Call(command, callback);
    }
    
    /// <summary>
    /// When Init returns an init result, the handler runs these steps in a fixed order. FApp
    /// applies the init data, PostStateFetch marks the client Online on success, then the caller's
    /// callback runs and InitCompleteEvent fires. After that, server-queued messages are handed to
    /// the connection and push notifications are hooked up. Any other result type returns before
    /// all of these, so the status does not become Online.
    /// </summary>
    public void CallInit(string userName = "", MetaCommandCallback callback = null)
    {
        PreStateFetch();
        FMetaCommandInit command = new FMetaCommandInit(userName);
        Call(command, (FMetaCommand returnedCommand, FMetaCommandResult result) =>
        {
            FMetaCommandInitResult initResult = result as FMetaCommandInitResult;
            if (initResult == null)
            {
                return;
            }

            FApp.HandleInitResult(command, (FMetaCommandInitResult)result);

            // Handle PostStateFetch before calling callback, to make sure the App and PlayerMeta are valid for the callback
            PostStateFetch(result);

            if (callback != null)
            {
                callback(returnedCommand, result);
            }

            if (InitCompleteEvent != null)
            {
                bool isNew = initResult != null && initResult.IsNew;
                InitCompleteEvent(isNew);
            }

            // Server-queued messages are passed on only after the callback and InitCompleteEvent
            // have run.
            if(initResult.QueuedMessages != null)
            {
                FApp.MetaConnection.HandleAckedMessages(initResult.QueuedMessages);
            }

            //PUSH NOTIFICATIONS HANDLE STRUCTURE HERE
            var notificationManager = Manager.Instance;
            // Each handler is removed before it is added, so Init results arriving again after a
            // reconnect leave one subscription per event.
            notificationManager.OnSendRegistrationId -= FApp.OnSendRegistrationIDEvent;
            notificationManager.OnSendRegistrationId += FApp.OnSendRegistrationIDEvent;
            notificationManager.OnNotificationClicked -= FApp.OnNotificationClickedEvent;
            notificationManager.OnNotificationClicked += FApp.OnNotificationClickedEvent;
            notificationManager.OnNotificationsReceived -= FApp.OnNotificationsReceivedEvent;
            notificationManager.OnNotificationsReceived += FApp.OnNotificationsReceivedEvent;
            
            var initialized = notificationManager.Initialize(false, 0, true);

            var notificationsEnabled = notificationManager.NotificationsEnabled();
            var notificationsAllowed = notificationManager.NotificationsAllowed();
            var pushNotificationsEnabled = notificationManager.PushNotificationsEnabled();

        });
    }

    /// <summary>
    /// Sends the frozen state id with the Reset command. Unlike CallInit, the result reaches
    /// PostStateFetch whatever its type, which only logs a warning when the result carries no
    /// player state.
    /// </summary>
    public void CallReset(string frozenStateId, MetaCommandCallback callback)
    {
        PreStateFetch();
        FMetaCommandReset command = new FMetaCommandReset();
        command.FrozenStateID = frozenStateId;
        Call(command, (FMetaCommand returnedCommand, FMetaCommandResult result) =>
        {
            // Handle PostStateFetch before calling callback, to make sure the App and PlayerMeta are valid for the callback
            PostStateFetch(result);

            callback(returnedCommand, result);
        });
    }
    
    /// <summary>
    /// Completes all the flowprogress for the given FlowProgress argument; this includes all children and mutually exclusive FlowProgress
    /// </summary>
    /// <param name="flowProgressToComplete"></param>
    /// <param name="callback"></param>
    public void CallCompleteForcedFlowProgress(TangoMeta.FlowProgress flowProgressToComplete, MetaCommandCallback callback = null)
    {
        FMetaCommandCompleteForcedFlowProgress command = new FMetaCommandCompleteForcedFlowProgress(flowProgressToComplete);
        Call(command, callback);
    }

    /// <summary>
    /// Sent without a callback, so the caller never sees the outcome.
    /// </summary>
    public void CallLogClientAction(FClientAction clientAction)
    {
        FMetaCommandLogClientAction command = new FMetaCommandLogClientAction(clientAction);
        Call(command);
    }

    public void CallSetLastLevelUpCelebration(int lastLevelUpCelebration)
    {
        FMetaCommandLastLevelUpCelebration command = new FMetaCommandLastLevelUpCelebration();
        command.LastLevelUpCelebration = lastLevelUpCelebration;
        Call(command);
    }

    public void CallAddGameRecord(FGameRecord gameRecord)
    {
        FMetaCommandAddGameRecord command = new FMetaCommandAddGameRecord();
        command.GameRecord = gameRecord;
        Call(command);
    }

    public void CallBuyCard(string cardName, MetaCommandCallback callback)
    {
        var command = new FMetaCommandBuyCard
        {
            CardName = cardName
        };
        Call(command, callback);
    }

    public void CallSellCard(string cardName, int itemID, MetaCommandCallback callback)
    {
        var command = new FMetaCommandSellCard
        {
            CardName = cardName,
            ItemID = itemID
        };
        Call(command, callback);
    }

    public void CallSetCurrentAvatar(string avatarName, MetaCommandCallback callback = null)
    {
        FMetaCommandSetCurrentAvatar command = new FMetaCommandSetCurrentAvatar();
        command.AvatarName = avatarName;
        Call(command, callback);
    }

    public void CallSetCurrentVanityCrystal(int dbid, MetaCommandCallback callback = null)
    {
        FMetaCommandSetCurrentVanity command = new FMetaCommandSetCurrentVanity();
        command.CrystalDBID = dbid;
        Call(command, callback);
    }

    public void CallSetVanityOption(int carddbid, int optionDBID, MetaCommandCallback callback = null)
    {
        FMetaCommandSetVanityOption command = new FMetaCommandSetVanityOption();
        command.CardDBID = carddbid;
        command.OptionDBID = optionDBID;
        Call(command, callback);
    }

    public void CallSetCurrentDeck(string deckName, MetaCommandCallback callback = null)
    {
        FMetaCommandSetCurrentDeck command = new FMetaCommandSetCurrentDeck();
        command.DeckName = deckName;
        Call(command, callback);
    }

    public void CallSetQuestsNotNew(MetaCommandCallback callback = null)
    {
        FMetaCommandSetQuestsNotNew command = new FMetaCommandSetQuestsNotNew();
        Call(command, callback);
    }

    public void CallUpdateQuests(MetaCommandCallback callback = null)
    {
        FMetaCommandUpdateQuest command = new FMetaCommandUpdateQuest();
        Call(command, callback);
    }

    /// <summary>
    /// allowPredictedCallback is forwarded through Call to the command's OnExecute.
    /// </summary>
    public void CallEndGame(FGameEndData gameEndData, int controlPlayerID, MetaCommandCallback callback, bool allowPredictedCallback = true)
    {
        FMetaCommandEndGame command = new FMetaCommandEndGame();
        command.GameEndData = gameEndData;
        command.ControlPlayerID = controlPlayerID;

        Call(command, callback, allowPredictedCallback);
    }

    public void CallEndGameTest(FGameEndData gameEndData, int controlPlayerID, MetaCommandCallback callback, bool allowPredictedCallback = true)
    {
        FMetaCommandEndGameTest command = new FMetaCommandEndGameTest();
        command.GameEndData = gameEndData;
        command.ControlPlayerID = controlPlayerID;
        Call(command, callback, allowPredictedCallback);
    }

    public void CallCreateDeck(TangoSim.FSimDeck newDeck, bool makeCurrent, MetaCommandCallback callback = null)
    {
        FMetaCommandCreateDeck command = new FMetaCommandCreateDeck();
        command.DeckName = newDeck.Name;
        command.FactionID = newDeck.FactionID;
        command.MakeCurrent = makeCurrent;
        Call(command, callback);
    }

    public void CallCopyDeck(string originalDeckName, string newDeckName, bool makeCurrent, MetaCommandCallback callback)
    {
        FMetaCommandCopyDeck command = new FMetaCommandCopyDeck
        {
            OriginalDeckName = originalDeckName,
            NewDeckName = newDeckName,
            MakeCurrent = makeCurrent
        };
        Call(command, callback);
    }

    public void CallRenameDeck(string originalDeckName, string newDeckName, MetaCommandCallback callback)
    {
        FMetaCommandRenameDeck command = new FMetaCommandRenameDeck
        {
            OriginalDeckName = originalDeckName,
            NewDeckName = newDeckName
        };
        Call(command, callback);
    }

    public void CallDeleteDeck(string deckName, MetaCommandCallback callback)
    {
        FMetaCommandDeleteDeck command = new FMetaCommandDeleteDeck
        {
            DeckName = deckName
        };
        Call(command, callback);
    }

    public void CallResetNumNewCards(MetaCommandCallback callback = null)
    {
        FMetaCommandResetNumNewCards command = new FMetaCommandResetNumNewCards();
        Call(command, callback);
    }

    public void CallAddCardToDeck(string cardName, string deckName, MetaCommandCallback callback = null)
    {
        FMetaCommandAddCardToDeck command = new FMetaCommandAddCardToDeck();
        command.DeckName = deckName;
        command.CardName = cardName;
        Call(command, callback);
    }

    public void CallRemoveCardFromDeck(string cardName, string deckName, MetaCommandCallback callback = null)
    {
        FMetaCommandRemoveCardFromDeck command = new FMetaCommandRemoveCardFromDeck();
        command.DeckName = deckName;
        command.CardName = cardName;
        Call(command, callback);
    }

    public void CallGrantCard(string cardName, int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantCard command = new FMetaCommandGrantCard(cardName, quantity);
        Call(command, callback);
    }

    public void CallGrantShard(string shardName, int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantShard command = new FMetaCommandGrantShard(shardName, quantity);
        Call(command, callback);
    }

    public void CallGrantSeal(int rarityId, int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantSeal command = new FMetaCommandGrantSeal(rarityId, quantity);
        Call(command, callback);
    }

    public void CallGrantEgg(int dbid, int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantEgg command = new FMetaCommandGrantEgg(dbid, quantity);
        Call(command, callback);
    }

    public void CallSkipQuest(string questName, MetaCommandCallback callback = null, bool allowPredictedCallback = true)
    {
        FMetaCommandSkipQuest command = new FMetaCommandSkipQuest(questName);
        Call(command, callback, allowPredictedCallback);
    }

    public void CallCheatQuest(string questName, MetaCommandCallback callback = null, bool allowPredictedCallback = true)
    {
        FMetaCommandCheatQuest command = new FMetaCommandCheatQuest(questName);
        Call(command, callback, allowPredictedCallback);
    }

    public void CallGrantFusionStation(string stationName, int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantFusionStation command = new FMetaCommandGrantFusionStation(stationName, quantity);
        Call(command, callback);
    }

    public void CallGrantCraftingStation(string stationName, int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantCraftingStation command = new FMetaCommandGrantCraftingStation(stationName, quantity);
        Call(command, callback);
    }

    public void CallGrantAllCraftingStations(MetaCommandCallback callback = null)
    {
        FMetaCommandGrantAllCraftingStations command = new FMetaCommandGrantAllCraftingStations();
        Call(command, callback);
    }

    public void CallFuseShards(string shardName, string stationGUID, MetaCommandCallback callback = null)
    {
        FMetaCommandFuseShard command = new FMetaCommandFuseShard(shardName, stationGUID);
        Call(command, callback);
    }

    public void CallFuseCollect(string shardName, string stationGUID, MetaCommandCallback callback = null)
    {
        FMetaCommandFuseCollect command = new FMetaCommandFuseCollect(shardName, stationGUID);
        Call(command, callback);
    }

    public void CallRewardCardCollect(int cardDBID, MetaCommandCallback callback = null)
    {
        FMetaCommandRewardCardCollect command = new FMetaCommandRewardCardCollect(cardDBID);
        Call(command, callback);
    }

    public void CallFuseFastForward(string stationGUID, int seconds, MetaCommandCallback callback = null)
    {
        FMetaCommandFuseFastForward command = new FMetaCommandFuseFastForward(stationGUID, seconds);
        Call(command, callback);
    }

    /// <summary>
    /// A negative seed, including the default -1, is replaced by a random one; zero and above are
    /// used as given.
    /// </summary>
    public void CallGrantPack(string packName, int seed = -1, MetaCommandCallback callback = null)
    {
        if (seed < 0)
        {
            seed = FRandom.Generic.NextInt();
        }
        FMetaCommandGrantPack command = new FMetaCommandGrantPack(packName, seed);
        Call(command, callback);
    }

    public void CallClearPacks(MetaCommandCallback callback = null)
    {
        FMetaCommandClearPacks command = new FMetaCommandClearPacks();
        Call(command, callback);
    }

    public void CallBuyPack(string packName, int quantity, int expectedCost, MetaCommandCallback callback = null)
    {
        FMetaCommandBuyPack command = new FMetaCommandBuyPack(packName, quantity, expectedCost);
        Call(command, callback);
    }

    public void CallClaimVideoReward(string placementName, DateTime claimTime, MetaCommandCallback callback)
    {
        var command = new FMetaCommandClaimVideoReward(placementName, claimTime);
        Call(command, callback);
    }

    public void CallClaimChallengeCompletionReward(string challengeGroupName, MetaCommandCallback callback = null)
    {
        FMetaCommandClaimChallengeCompletionReward command = new FMetaCommandClaimChallengeCompletionReward(challengeGroupName);
        Call(command, callback);
    }

    public void CallClaimRewardChest(string rewardChestName, MetaCommandCallback callback = null)
    {
        FMetaCommandClaimRewardChest command = new FMetaCommandClaimRewardChest(rewardChestName);
        Call(command, callback);
    }
        
    public void CallGenerateXsollaToken(string packID, string packLocalizedName, MetaCommandCallback callback = null)
    {
        // A null or empty localized name falls back to the pack id, so the command always carries
        // a display name.
        if (string.IsNullOrEmpty(packLocalizedName))
        {
            packLocalizedName = packID;
        }

        var command = new FMetaCommandGenerateXsollaToken(packID, packLocalizedName);
        Call(command, callback);
    }

    public void CallSteamInitTxn(string packID, string packLocalizedName, MetaCommandCallback callback = null)
    {
        // Same display-name fallback as CallGenerateXsollaToken.
        if (string.IsNullOrEmpty(packLocalizedName))
        {
            packLocalizedName = packID;
        }

        var command = new FMetaCommandSteamInitTransaction(packID, packLocalizedName);
        Call(command, callback);
    }
  
    public void CallSteamFinalizeTxn(UInt64 orderID, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandSteamFinalizeTransaction (orderID);
        Call(command, callback);
    }

    public void CallSteamQueryIncompletePurchases(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandSteamQueryIncompletePurchases();
        Call(command, callback);
    }


    public void CallClaimPunchCardChest(string punchCardChestName, MetaCommandCallback callback = null)
    {
        FMetaCommandClaimPunchCardChest command = new FMetaCommandClaimPunchCardChest(punchCardChestName);
        Call(command, callback);
    }

    public void CallOpenPack(uint dbid, int seed, MetaCommandCallback callback = null)
    {
        FMetaCommandOpenPack command = new FMetaCommandOpenPack(dbid, seed);
        Call(command, callback);
    }

    public void CallInitStarterPack(DateTime initTimeUTC, MetaCommandCallback callback = null)
    {
        FMetaCommandInitStarterPack command = new FMetaCommandInitStarterPack(initTimeUTC);
        Call(command, callback);
    }

    public void CallClaimDuelChest(DateTime claimTimeUTC, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandClaimDuelChest(claimTimeUTC);
        Call(command, callback);
    }

    public void CallDuelChestFastForward(int secondsToFastForward, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandDuelChestFastForward(secondsToFastForward);
        Call(command, callback);
    }

    public void CallClaimSteamPack(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandClaimSteamPack();
        Call(command, callback);
    }

    public void CallSetPushNotificationData(string providerName, string deviceRegistrationID, MetaCommandCallback callback = null)
    {
        // Time zone and UI language are read at call time and sent with the provider and
        // registration id.
        var timeZone = FApp.HackGetLocalTimeZone;
        var language = FLoc.UILanguage;
        var command = new FMetaCommandSetPushNotificationData(providerName, deviceRegistrationID, timeZone, language);
        Call(command, callback);
    }

    public void CallClaimGemPassDay(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandClaimGemPassDay();
        Call(command, callback);
    }

    public void CallSetGemPassHasShownRepurchaseFlow(bool hasShownRepurchaseFlow, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandSetGemPassHasShownRepurchaseFlow(hasShownRepurchaseFlow);
        Call(command, callback);
    }

    public void CallAdvanceGemPassActiveDay(DateTime newStartTime, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandAdvanceGemPassActiveDay(newStartTime);
        Call(command, callback);
    }

    public void CallCheatQuestTimers()
    {
        var command = new FMetaCommandCheatQuestTimers();
        Call(command);
    }

	public void CallAddGemPass(MetaCommandCallback callback = null) 
	{
		// DateTime.UtcNow already has UTC kind, so ToUniversalTime returns the same instant.
		var command = new FMetaCommandAddGemPass(DateTime.UtcNow.ToUniversalTime());
		Call(command, callback);
	}

    public void CallRemoveGemPass(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandRemoveGemPass();
        Call(command, callback);
    }
        
    public void CallGrantGold(int amount, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandGrantGold(amount);
        Call(command, callback);
    }

    public void CallGrantInk(int amount, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandGrantInk(amount);
        Call(command, callback);
    }

    public void CallGrantDuelChestPoints(int amount, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandGrantDuelChestPoints(amount);
        Call(command, callback);
    }

    public void CallPickNewDuelChest(string name, DateTime cooldown, MetaCommandCallback callback = null)
    {
        FMetaCommandPickNewDuelChest command = new FMetaCommandPickNewDuelChest(name, cooldown);
        Call(command, callback);
    }

    public void CallSkipDuelChestCooldown(MetaCommandCallback callback = null)
    {
        FMetaCommandSkipDuelChestCooldown command = new FMetaCommandSkipDuelChestCooldown();
        Call(command, callback);
    }

    public void CallGrantLevelUnlocks(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandGrantLevelUnlocks();
        Call(command, callback);
    }

    public void CallGrantGems(int amount, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandGrantGems(amount);
        Call(command, callback);
    }

    public void CallResetCurrency(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandResetCurrency();
        Call(command, callback);
    }

    public void CallGrantPlayerXp(int amount, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandGrantPlayerXp(amount);
        Call(command, callback);
    }

    internal void CallCollectTeachingResource(ResourceType type, int quantity, MetaCommandCallback callback)
    {
        var command = new FMetaCommandCollectTeachingResource(type, quantity);
        Call(command, callback);
    }

    public void CallGrantPlayerLevel(int level, bool almost, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandGrantPlayerLevel(level, almost);
        Call(command, callback);
    }
    
    public void CallGrantCouncilDeck(MetaCommandCallback callback = null)
    {
        FMetaCommandGrantCouncilDeck command = new FMetaCommandGrantCouncilDeck();
        Call(command, callback);
    }

	public void CallGrantAllCards(int quantity = 1, MetaCommandCallback callback = null)
	{
		FMetaCommandGrantAllCards command = new FMetaCommandGrantAllCards(quantity);
		Call(command, callback);
	}

    public void CallGrantAllShards(int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantAllShards command = new FMetaCommandGrantAllShards(quantity);
        Call(command, callback);
    }

	public void CallRemoveAllCards(MetaCommandCallback callback = null)
	{
		FMetaCommandRemoveAllCards command = new FMetaCommandRemoveAllCards();
		Call(command, callback);
	}

    public void CallConvertSealsToInk(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandConvertSealsToInk();
        Call(command, callback);
    }

    public void CallCraftingStart(string stationGUID, int recipeDBID, int eggDBID, int cardDBID, int craftingSlot, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingStart command = new FMetaCommandCraftingStart(stationGUID, recipeDBID, eggDBID, cardDBID, craftingSlot);
        Call(command, callback);
    }

    public void CallCraftingFastForward(string stationGUID, int secondsToFastForward, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingFastForward command = new FMetaCommandCraftingFastForward(stationGUID, secondsToFastForward);
        Call(command, callback);
    }

    public void CallCraftingCollect(string stationGUID, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingCollect command = new FMetaCommandCraftingCollect(stationGUID);
        Call(command, callback);
    }

    public void CallCraftingSelectCard(string stationGUID, int cardDBID, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingSelectCard command = new FMetaCommandCraftingSelectCard(stationGUID, cardDBID);
        Call(command, callback);
    }

    public void CallCraftingGetChoices(string stationGUID, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingGetChoices command = new FMetaCommandCraftingGetChoices(stationGUID);
        Call(command, callback);
    }

    public void CallRedeemQuest(string questName, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandRedeemQuest(questName);
        Call(command, callback);
    }

    public void CallRedeemGameCode(string code, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandRedeemGameCode(code);
        Call(command, callback);
    }

    public void CallConvertExtraCards(MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandConvertExtraCards();
        Call(command, callback);
    }

    /// <summary>
    /// The unlock check runs right after Call returns, so it sees player meta after any local
    /// execution and does not wait for the server result. The check runs even if Call rejected the
    /// command.
    /// </summary>
    public void CallFTUEDone(bool done = true, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandFTUEDone(done);
        Call(command, callback);

        // Check for unlocks
        FMetaRequirementData unlocksCheckData = new FMetaRequirementData();
        unlocksCheckData.PlayerMeta = mPlayerMeta;
        unlocksCheckData.PlayerStats = mPlayerStats;
        FAchievementManager.SyncAchievements();
        FMeta.CheckUnlocks(unlocksCheckData);
    }

    public void CallResetPunchCardChest(int level, MetaCommandCallback callback = null)
    {
        // The chest name is fixed here; only the level comes from the caller.
        var command = new FMetaCommandResetPunchCardChest("PunchCardChest01", level);
        Call(command, callback);
    }

    public void CallIgnoreDeckLimit(bool ignoreDeckLimit = true, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandIgnoreDeckLimit(ignoreDeckLimit);
        Call(command, callback);
    }

    public void CallChangeRankedScore(bool set, int amount, MetaCommandCallback callback = null)
    {
        var command = new FMetaCommandChangeRankedScore(set, amount);
        Call(command, callback);
    }

    /// <summary>
    /// Uses the account id of the session from base.GetSession, so a session must exist. The
    /// command is restricted, so Call rejects it when the server does not allow restricted
    /// commands.
    /// </summary>
    public void CallTriggerSeasonRollover()
    {
        var command = new TangoMeta.MetaCommands.Restricted.FMetaCommandTriggerSeasonRollver(base.GetSession().AccountId);
        Call(command);
    }

    public void CallUIViewed(string pageName, MetaCommandCallback callback = null)
    {
        FMetaCommandUIViewed command = new FMetaCommandUIViewed(pageName);
        Call(command, callback);
    }

    /// <summary>
    /// Sends only the entries that player meta still reports as new. Nothing is sent when meta is
    /// missing, the list is null or empty, or no entry is still new. For example, of three entries
    /// where one was already cleared, a command with the other two is queued.
    /// </summary>
    public void CallNewThingsClear(List<FNewThing> toClear)
    {
        if (mPlayerMeta == null) { return; }
        if (toClear == null) { return; }
        if (toClear.Count == 0) { return; }

        List<FNewThing> valid = new List<FNewThing>();

        for (int i = 0; i < toClear.Count; ++i)
        {
            if (mPlayerMeta.IsNewThing(toClear[i]))
            {
                valid.Add(toClear[i]);
            }
        }

        if (valid.Count == 0) { return; }

        FMetaCommandNewThingsClear command = new FMetaCommandNewThingsClear();
        command.ToClear = valid;

        Call(command);
    }

    /// <summary>
    /// Single-item form with the same guards, wrapping the item in a one-element list.
    /// </summary>
    public void CallNewThingsClear(FNewThing toClear)
    {
        if (mPlayerMeta == null) { return; }
        if (toClear == null) { return; }
        if (!mPlayerMeta.IsNewThing(toClear)) { return; }

        FMetaCommandNewThingsClear command = new FMetaCommandNewThingsClear();
        command.ToClear = new List<FNewThing>() { toClear };

        Call(command);
    }

    /// <summary>
    /// Stores the session and clears any send back-off, then acts on the status. None and the two
    /// awaiting states send Init, Online, Away and Offline try to resume, and OutOfSync does
    /// nothing. Resuming is not listed, so it takes the default path: a warning, then the None
    /// handling, which sets AwaitingInitialConnection and sends Init.
    /// </summary>
    public void OnConnected(FTangoSession session)
    {
        mSession = session;
        mNextSendAttempt = DateTime.MinValue;

        // The server's suggested nickname, or empty when the session brought none, is passed to
        // Init.
        string suggestedName = string.Empty;
        if (session.NicknameResultData != null)
        {
            suggestedName = session.NicknameResultData.SuggestedName;
        }

        switch (ConnectivityStatus)
        {
            default:
                FCoreUtil.Warning("FMetaManagerClient.OnConnected - switch block doesn't explicitly handle ConnectivityStatus='{0}'", ConnectivityStatus);
                goto case ConnectivityStatus.None;

            case ConnectivityStatus.None:
            {
                // Initialize variables
                ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;

                CallInit(suggestedName);
                break;
            }
            case ConnectivityStatus.OutOfSync:
            {
                break;
            }
            case ConnectivityStatus.AwaitingInitialConnection:
            case ConnectivityStatus.AwaitingReconnection:
            {
                CallInit(suggestedName);
                break;
            }
            case ConnectivityStatus.Online:
            case ConnectivityStatus.Away:
            case ConnectivityStatus.Offline:
            {
                AttemptToResume();
                break;
            }
        }
    }

    /// <summary>
    /// Only Offline changes here, so a reconnect after giving up shows as awaiting initial
    /// connection; other states are left alone.
    /// </summary>
    public void OnConnecting()
    {
        switch (ConnectivityStatus)
        {
            case ConnectivityStatus.Offline:
            {
                ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
                break;
            }
        }
    }

    /// <summary>
    /// Parks the in-flight batch in mWasSendingBatch instead of dropping it, so its result or a
    /// resend after resume can still complete it. A batch parked earlier stays when nothing was in
    /// flight. An available client becomes Away; any other status, including Offline and OutOfSync,
    /// becomes AwaitingInitialConnection.
    /// </summary>
    public void OnDisconnected()
    {
        if (mSendingBatch != null)
        {
            mWasSendingBatch = mSendingBatch;
        }

        mSendingBatch = null;

        if (IsAvailable)
        {
            ConnectivityStatus = ConnectivityStatus.Away;
        }
        else
        {
            ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
        }
    }

    public void OnGivenUpConnecting()
    {
        // Marks the client Offline, which raises ConnectivityOfflineEvent when the status was not
        // already Offline.
        ConnectivityStatus = ConnectivityStatus.Offline;
    }

    /// <summary>
    /// Per-frame driver, also called from CallOnServer after each new command. At Modal concern the
    /// connection gives up unless it is still connecting, and nothing is sent that frame; OutOfSync
    /// also stops here. Otherwise an in-flight batch is checked for a response timeout and the
    /// queued batch is considered for sending.
    /// </summary>
    public void OnUpdate()
    {
        MetaConcernLevel concernLevel = GetConcernLevel();
        if (concernLevel == MetaConcernLevel.Modal)
        {
            if (!mMetaConnection.IsConnecting)
            {
                mMetaConnection.GiveUpConnecting();
            }
            return;
        }

        if (sConnectivityStatus == ConnectivityStatus.OutOfSync)
        {
            return;
        }

        if (mSendingBatch != null)
        {
            CheckForTimeout();
        }

        if (mCurrentBatch != null)
        {
            SendBatchIfNeeded();
        }
    }

    public void OnSessionInvalidated()
    {
        ConnectivityStatus = ConnectivityStatus.Offline;
    }

    public void OnBuildMismatch()
    {
        ConnectivityStatus = ConnectivityStatus.Offline;
    }

    /// <summary>
    /// States already waiting for a connection, and OutOfSync, are left unchanged, and None becomes
    /// AwaitingInitialConnection. Every other state, including Online, Resuming and Offline,
    /// becomes Away.
    /// </summary>
    public void OnConnectionFailed()
    {
        switch (ConnectivityStatus)
        {
            case ConnectivityStatus.AwaitingInitialConnection:
            case ConnectivityStatus.AwaitingReconnection:
            case ConnectivityStatus.OutOfSync:
                break;

            case ConnectivityStatus.None:
                ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
                break;

            default:
                ConnectivityStatus = ConnectivityStatus.Away;
                break;
        }
    }

    /// <summary>
    /// With a handled batch on record, the client sends that batch's id in a session-state request
    /// and waits in Resuming for OnSessionStateResult. For example, after batch 4 was handled the
    /// request carries LastSuccessfulBatchId 4. Without a record there is nothing to resume, so
    /// Init is sent instead.
    /// </summary>
    protected void AttemptToResume()
    {
        if (mLastSuccessfulBatchId >= 0)
        {
            ConnectivityStatus = ConnectivityStatus.Resuming;
            var sessionStateReq = new SessionStateRequest { LastSuccessfulBatchId = mLastSuccessfulBatchId };
            mMetaConnection.SendMessageToServer(sessionStateReq);
        }
        else
        {
            CallInit();
        }
    }

    /// <summary>
    /// Reading BatchResult may throw; the exception is swallowed and handled like a missing result.
    /// A batch parked by a disconnect is restored first. A result with no batch in flight, or with
    /// a different id, is ignored, so a stale or repeated result changes nothing. Both batch slots
    /// are cleared before handling, which frees the way for the next batch.
    /// </summary>
    public void OnBatchResult(BaseMessage message)
    {
        var metaBatchResultMessage = message as MetaBatchResultMessage;
        FMetaCommandBatchResult commandBatchResult = null;
        if (metaBatchResultMessage != null)
        {
            try
            {
                commandBatchResult = metaBatchResultMessage.BatchResult;
            }
            catch (Exception)
            {
            }
        }

        // A message of another type also ends here, because the cast gives null.
        if (commandBatchResult == null)
        {
            FApp.OutOfSync("CommandBatchResult Deserialize failed");
            return;
        }

        if ((mSendingBatch == null) && (mWasSendingBatch != null))
        {
            mSendingBatch = mWasSendingBatch;
        }

        if (mSendingBatch == null)
        {
            return;
        }

        if (commandBatchResult.BatchId != mSendingBatch.Id)
        {
            return;
        }

        var sentBatch = mSendingBatch;

        mSendingBatch = null;
        mWasSendingBatch = null;

        HandleBatchResponse(sentBatch, commandBatchResult, null);
    }

    /// <summary>
    /// When the server can resume, the parked or in-flight batch is resent unchanged with its
    /// original id, or else the queued batch is flagged for immediate send. The status then becomes
    /// Online and server-queued messages are passed on. When it cannot resume, or the message is
    /// not a SessionStateResult, the in-flight and queued batches are dropped with their commands,
    /// and Init is sent from AwaitingReconnection.
    /// </summary>
    public void OnSessionStateResult(BaseMessage message)
    {
        SessionStateResult result = message as SessionStateResult;
        bool canResume = (result != null) && result.CanResume;

        if (result != null)
        {
            FCoreUtil.Log("SessionStateResult: {0}", result.ToString());
            FApp.ServerGameManager.HandleSessionStateResult(result);
        }
        else
        {
            FCoreUtil.Log("SessionStateResult: null");
        }
        
        // Resend batches if server still has corresponding session state
        if (canResume)
        {
            if ((mSendingBatch == null) && (mWasSendingBatch != null))
            {
                mSendingBatch = mWasSendingBatch;
            }
            if (mSendingBatch != null)
            {
                FCoreUtil.Log("Resending batch {0} following resume", mSendingBatch.Id);
                var msg = new MetaBatchMessage { Batch = mSendingBatch };
                mMetaConnection.SendMessageToServer(msg);
            }
            else if (mCurrentBatch != null)
            {
                FCoreUtil.Log("Forcing CurrentBatch to send following session resume.");
                mCurrentBatch.ForceImmediateSend();
            }

            ConnectivityStatus = ConnectivityStatus.Online;
            // result is non-null here because canResume requires it.
            mMetaConnection.HandleAckedMessages(result.QueuedMessages);                       
        }
        else
        {
            mSendingBatch = null;
            mCurrentBatch = null;
            ConnectivityStatus = ConnectivityStatus.AwaitingReconnection;

            CallInit();
        }
    }

    public void OnCanSendMessageFailed()
    {
        mCanSendMessageFailed = true;
    }

    /// <summary>
    /// Checks run in order. A null command is ignored, and the command is then bound to this
    /// manager. A nullified manager or a predicted-command configuration drops it silently. A
    /// restricted command that the server rejects gets a RestrictedCommand result, and at Block
    /// concern any command not exempt gets a Blocked result. Only after these does OnExecute
    /// receive the callback and the command run locally, be queued for the server, or both.
    /// </summary>
    public void Call(FMetaCommand command, MetaCommandCallback callback = null, bool allowPredictedCallback = true)
    {
        if (command == null)
        {
            return;
        }

        command.SetMetaManager(this);

        if (mNullified)
        {
            LogCommandJourney("Ignoring command '{0}' call because PlayerMetaClient is Nullified", command.GetType().ToString());
            return;
        }

        if (mConfiguredForPredictedCommand)
        {
            return;
        }

        // Check if the command is restricted
        if (!FApp.MetaConnection.AllowRestrictedMetaCommands && command is IMetaCommandRestricted)
        {
            FCoreUtil.Warning("Command '{0}' is restricted, which the current server is configured to reject", command.GetType().Name);
            if (callback != null)
            {
                callback(command, new FMetaCommandResult(FMetaCommandValidity.RestrictedCommand, "Server does not support restricted commands"));
            }
            return;
        }

        if (!command.IgnoresConcernLevel() && GetConcernLevel() == MetaConcernLevel.Block)
        {
            if (FConfig.ShowDialogOnBlockedMetaCall)
            {
                FApp.HUD.OpenOkDialog(FLoc.GetString("SyncState.Blocked.Title"), FLoc.GetString("SyncState.Blocked.Details"));
            }

            if (callback != null)
            {
                callback(command, new FMetaCommandResult(FMetaCommandValidity.Blocked));
            }
            return;
        }

        if (!IsMaster && mStatsDirty)
        {
            mStatsDirty = false;
        }
        command.OnExecute(callback, allowPredictedCallback);

        bool executeLocal = false;
        bool executeRemote = false;

        if (IsMaster)
        {
            executeLocal = true;
            LogCommandJourney("Calling local command '{0}'", command.GetType().ToString());
        }
        else
        {
            // On this non-master client, SlaveOnly commands never reach the server, MasterOnly
            // commands never run locally, and every other strategy runs in both places.
            ExecutionStrategy strategy = command.GetExecutionStrategy();
            executeRemote = (strategy != ExecutionStrategy.SlaveOnly);
            executeLocal = (strategy != ExecutionStrategy.MasterOnly);
        }

        if (executeLocal)
        {
            // CommandIsExecutingLocally is true only while Execute runs, and the local result is
            // stored on the command before the success check.
            CommandIsExecutingLocally = true;

            FMetaCommandResult localResult = command.Execute();
            command.SetLocalResult(localResult);

            CommandIsExecutingLocally = false;

            if (!localResult.WasSuccessful())
            {
                // Cancel remote execution when local execution fails
                executeRemote = false;
            }
        }

        // MasterOnly commands skip the local run and are always queued. Other non-SlaveOnly
        // commands are queued only when their local run succeeded.
        if (executeRemote)
        {
            CallOnServer(command);
        }
    }

    /// <summary>
    /// Matches the exact runtime type, so subclasses of type are not found. The in-flight batch is
    /// searched by default; a batch parked by a disconnect in mWasSendingBatch is not.
    /// </summary>
    public bool HaveCommand(System.Type type, bool includeSending = true)
    {
        List<FMetaCommandBatch> batches = new List<FMetaCommandBatch>();
        batches.Add(mCurrentBatch);
        if (includeSending)
        {
            batches.Add(mSendingBatch);
        }

        for (int j = 0; j < batches.Count; ++j)
        {
            FMetaCommandBatch batch = batches[j];
            if (batch == null) { continue; }
            for (int i = 0; i < batch.CommandCount; ++i)
            {
                if (batch.Commands[i].GetType() == type)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Queues the command into the current batch and returns that batch's id, or -1 for a null
    /// command or a nullified manager. It then runs OnUpdate straight away, so a batch that is due
    /// can be sent within this call.
    /// </summary>
    public int CallOnServer(FMetaCommand command)
    {
        if (command == null)
        {
            return -1;
        }

        if (mNullified)
        {
            LogCommandJourney("Ignoring command '{0}' call because StorageServer is Nullified", command.GetType().ToString());
            return -1;
        }

        // Start or add to batch
        if (mCurrentBatch == null)
        {
            // The post-increment hands out the current value first, so an instance's first batch
            // has id 0.
            mCurrentBatch = new FMetaCommandBatch(sNextBatchId++);
        }
        else if (command is IMetaCommandLimitQueued)
        {
            IMetaCommandLimitQueued limitCommand = (command as IMetaCommandLimitQueued);
            int newMaxCount = limitCommand.GetLimit() - 1;
            int deleted = mCurrentBatch.DeleteOldestCommandsOfType(command.GetType(), newMaxCount);
            LogCommandJourney("Prior to adding a command of type {0}, deleted {1} commands of that type already in the queue", command.GetType().ToString(), deleted);
        }

        var buildNumber = mCurrentBatch.Id;

        //Ensures the command has a time recorded when put in a batch for sending to server
        command.UtcNow = FApp.UtcNow;
        mCurrentBatch.AddCommand(command);
        LogCommandJourney("Command '{0}' added to batch (ID={1}, new CommandCount={2}) at {3} (FApp.UtcNow) {4} (DateTime.UtcNow)", command.GetType().Name, buildNumber, mCurrentBatch.CommandCount, command.UtcNow, DateTime.UtcNow);

        OnUpdate();

        return buildNumber;
    }

    public void OutOfSync()
    {
        // Makes OnUpdate stop sending and makes DetermineConcernLevel return Block.
        ConnectivityStatus = ConnectivityStatus.OutOfSync;
    }

    /// <summary>
    /// Drops the queued and in-flight batches but keeps mLastSuccessfulBatchId, then starts again
    /// from AwaitingInitialConnection with a fresh Init.
    /// </summary>
    public override void Reinitialize()
    {
        base.Reinitialize();

        mCurrentBatch = null;
        mSendingBatch = null;

        ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
        CallInit();
    }

    /// <summary>
    /// Resets first, then sets mNullified. After that, Call, CallOnServer, SendCurrentBatch and
    /// HandleBatchResponse return without acting.
    /// </summary>
    public void Nullify()
    {
        Reset();
        mNullified = true;
    }

    /// <summary>
    /// Unlike Reinitialize, this also forgets the last handled batch id and returns to None, so the
    /// next connection goes through Init rather than resume.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        mCurrentBatch = null;
        mSendingBatch = null;
        mLastSuccessfulBatchId = -1;

        ConnectivityStatus = ConnectivityStatus.None;
    }

    /// <summary>
    /// Returns true when anything was queued or in flight. A queued batch is flagged and passed to
    /// SendBatchIfNeeded, which still sends nothing while another batch is in flight or the link is
    /// down. An in-flight batch on its own only makes this return true.
    /// </summary>
    public bool Flush()
    {
        if ((mSendingBatch == null) && (mCurrentBatch == null))
        {
            return false;
        }

        if (mCurrentBatch != null)
        {
            mCurrentBatch.ForceImmediateSend();
            SendBatchIfNeeded();
        }

        return true;
    }

    /// <summary>
    /// Applies a result in a fixed order. First come full player meta and stats from
    /// state-providing results, then the base handling, then the delta, stats changes and
    /// ApplyDeltaAction subscribers. Flagged experiment variants and server-tuned variables follow,
    /// then achievement sync, and last the command's PostExecute. A null result skips the state,
    /// delta and variable steps but still reaches base handling and PostExecute.
    /// </summary>
    public override void HandleCommandResult(FMetaCommand command, FMetaCommandResult result)
    {
        if (result is IMetaCommandResultStateProvider && !IsMaster)
        {
            // Update player meta and stats (assuming that this command had some side/delta effect)
            IMetaCommandResultStateProvider commandResult = result as IMetaCommandResultStateProvider;
            FPlayerMeta metaBase = commandResult.PlayerMeta;
            SetPlayerMeta(metaBase);
            SetPlayerStats(commandResult.PlayerStats);
        }

        // Handle all other changes from this command
        base.HandleCommandResult(command, result);

        // Apply any deltas
        if ((result != null) && (result.PlayerDelta != null))
        {
            // The delta goes to FApp.PlayerMeta. Stats changes and subscribers are applied even
            // when FApp.PlayerMeta is null.
            FMetaCommandDelta delta = result.PlayerDelta;
            if (FApp.PlayerMeta != null)
            {
                FApp.PlayerMeta.ApplyDelta(delta, this);
            }
            UpdatePlayerStats(delta.StatsChanges);

            if (ApplyDeltaAction != null)
            {
                ApplyDeltaAction(command, delta);
            }
        }
        // Results not flagged for an update leave the current variants untouched.
        if (result != null && result.UpdateExperimentVariants && FApp.PlayerMeta != null)
        {
            if (result.ExperimentVariants != null)
            {
                FApp.PlayerMeta.UpdateExperimentVariants(result.ExperimentVariants);
            }
            else
            {
                // Initialize the experiment variants to an empty dictionary because we do not want this to be null if it had previous state
                FApp.PlayerMeta.UpdateExperimentVariants(new Dictionary<string, FExperimentVariant>());
            }
        }
        if (result != null && result.UpdateServerTunedVariables && FApp.PlayerMeta != null)
        {
            if (result.ServerTunedVariables != null)
            {
                FApp.PlayerMeta.UpdateServerTunedVariables(result.ServerTunedVariables);
            }
            else
            {
                // Initialize the server tuned variables to an empty dictionary because we do not want this to be null if it had previous state
                FApp.PlayerMeta.UpdateServerTunedVariables(new Dictionary<string, FServerTunedVariable>());
            }
        }

        FAchievementManager.SyncAchievements();

        // Fire Post Command Event
        command.PostExecute(result);
    }

    /// <summary>
    /// Removing before adding keeps each delegate subscribed at most once.
    /// </summary>
    public void AddApplyDeltaAction(Action<FMetaCommand, FMetaCommandDelta> action)
    {
        ApplyDeltaAction -= action;
        ApplyDeltaAction += action;
    }

    public void RemoveApplyDeltaAction(Action<FMetaCommand, FMetaCommandDelta> action)
    {
        ApplyDeltaAction -= action;
    }

    #region Internal

    /// <summary>
    /// The first stats received are adopted as the stored object. After that, each collection
    /// listed here is merged into the existing one through FStatCollectionUtil.ConsolidateStats,
    /// and a collection not listed is not merged.
    /// </summary>
    protected void UpdatePlayerStats(IPlayerStats stats)
    {
        if (mPlayerStats == null)
        {
            mPlayerStats = stats;
        }
        else
        {
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.GamesPlayed, stats.GamesPlayed);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.GamesPlayedUntilWin, stats.GamesPlayedUntilWin);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.GamesWon, stats.GamesWon);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.CardsEncountered, stats.CardsEncountered);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.CardsPlayed, stats.CardsPlayed);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.FactionsPlayed, stats.FactionsPlayed);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.FactionsWon, stats.FactionsWon);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.CardsDiscarded, stats.CardsDiscarded);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.CardPacksBought, stats.CardPacksBought);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.CardPacksOpened, stats.CardPacksOpened);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestsCompleted, stats.QuestsCompleted);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.UIViewed, stats.UIViewed);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.CardsEarned, stats.CardsEarned);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.EggsHatched, stats.EggsHatched);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.RecipesCrafted, stats.RecipesCrafted);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.MiscStats, stats.MiscStats);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.LevelGroupStartTime, stats.LevelGroupStartTime);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.LevelGroupFinishCount, stats.LevelGroupFinishCount);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestGamesPlayed, stats.QuestGamesPlayed);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestGamesPlayedUntilWin, stats.QuestGamesPlayedUntilWin);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestGamesWon, stats.QuestGamesWon);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestFirstWins, stats.QuestFirstWins);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestCardsEncountered, stats.QuestCardsEncountered);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestCardsPlayed, stats.QuestCardsPlayed);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestFactionsPlayed, stats.QuestFactionsPlayed);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestFactionsWon, stats.QuestFactionsWon);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestCardsDiscarded, stats.QuestCardsDiscarded);
            FStatCollectionUtil.ConsolidateStats(mPlayerStats.QuestMiscStats, stats.QuestMiscStats);
        }
    }

    /// <summary>
    /// Null or empty change lists are ignored; otherwise the stats manager applies them.
    /// </summary>
    protected void UpdatePlayerStats(List<FStatsChange> statschanges)
    {
        if (statschanges == null || statschanges.Count == 0)
        {
            return;
        }
        
        FStatsManager statsManager = GetStatsManager();
        statsManager.ApplyChanges(statschanges);
    }

    /// <summary>
    /// The callback is attached to a batch's PostResult, which HandleBatchResponse fires through
    /// FirePostResult. A non-empty queued batch is flagged for immediate send and gets the
    /// callback; otherwise the in-flight batch gets it. With neither, including an empty queued
    /// batch, the callback runs at once. Sending waits for the next OnUpdate, and PostResult does
    /// not fire when a failed Predicted command makes HandleBatchResponse return early.
    /// </summary>
    public void FlushQueuedCommands(Action callback)
    {
        bool queuedCommands = mCurrentBatch != null && mCurrentBatch.CommandCount > 0;
        if (queuedCommands)
        {
            mCurrentBatch.ForceImmediateSend();
            if (callback != null)
            {
                mCurrentBatch.PostResult += callback;
            }
        }
        else if (mSendingBatch != null)
        {
            if(callback != null)
            {
                mSendingBatch.PostResult += callback;
            }
        }
        else if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// True when the id belongs to the queued or in-flight batch; a batch parked by a disconnect
    /// does not count.
    /// </summary>
    public bool BatchExists(int batchId)
    {
        return (mCurrentBatch != null && mCurrentBatch.Id == batchId) || (mSendingBatch != null && mSendingBatch.Id == batchId);
    }

    /// <summary>
    /// Checked every OnUpdate while a batch is in flight. Waiting longer than sBatchResponseTimeout
    /// goes to FApp.OutOfSync, and a batch parked by a disconnect is not checked.
    /// </summary>
    protected void CheckForTimeout()
    {
        var sendingBatch = mSendingBatch;
        if (sendingBatch != null)
        {
            TimeSpan timeSinceSend = sendingBatch.GetTimeSinceSend();
            if (timeSinceSend > sBatchResponseTimeout)
            {
                FCoreUtil.Log("Batch {0} timed out waiting for response to batch ID {0} containing {1} commands (Created: {2}, Sent: {3}, TimeSinceSend: {4})", sendingBatch.Id, sendingBatch.CommandCount, sendingBatch.Created.ToString(), sendingBatch.Sent.ToString(), timeSinceSend.ToString());
                FApp.OutOfSync(string.Format("Timed out waiting ({0} seconds) for response for batch {1}", timeSinceSend.TotalSeconds, sendingBatch.Id));
            }
        }
    }

    /// <summary>
    /// Both callers check mCurrentBatch for null first, and this method relies on that. Nothing is
    /// sent while a batch is in flight. A down link or a Resuming status schedules a retry instead.
    /// Otherwise the batch goes at once if it holds MasterOnly commands, is older than
    /// sBatchQueueTimeout, or was flagged for immediate send; if not, it keeps collecting.
    /// </summary>
    protected void SendBatchIfNeeded()
    {
        if (mSendingBatch != null)
        {
            return;
        }

        // The back-off applies only outside Online. If the client is Away with the link down at
        // time t, the retry is set for t plus 5 s and earlier updates return here; becoming Online
        // lets the next update send at once.
        if ((sConnectivityStatus != ConnectivityStatus.Online) && mNextSendAttempt > DateTime.UtcNow)
        {
            return;
        }

        if (mMetaConnection.ConnectionState != MetaConnectionState.Connected)
        {
            LogCommandJourney("Not sending current batch (ID={0}, CommandCount={1}) because MetaConnection.State={2}", mCurrentBatch.Id, mCurrentBatch.CommandCount, mMetaConnection.ConnectionState.ToString());
            ScheduleNextSendAttempt();
            return;
        }

        if (ConnectivityStatus == ConnectivityStatus.Resuming)
        {
            LogCommandJourney("Not sending current batch (ID={0}, CommandCount={1}) because ConnectivityStatus == ConnectivityStatus.Resuming", mCurrentBatch.Id, mCurrentBatch.CommandCount);
            ScheduleNextSendAttempt();
            return;
        }

        if (mCurrentBatch.ContainsMasterOnlyCommands())
        {
            LogCommandJourney("Current batch (ID={0}, CommandCount={1}) contains MasterOnly commands, so sending now", mCurrentBatch.Id, mCurrentBatch.CommandCount);
            SendCurrentBatch();
        }
        else if (mCurrentBatch.Age > sBatchQueueTimeout)
        {
            LogCommandJourney("Current batch (ID={0}, CommandCount={1}) age {2} is greater than timeout {3}, so sending", mCurrentBatch.Id, mCurrentBatch.CommandCount, mCurrentBatch.Age, sBatchQueueTimeout);
            SendCurrentBatch();
        }
        else if (mCurrentBatch.ImmediateSendRequested())
        {
            LogCommandJourney("Current Batch (ID={0}, CommandCount={1}) has immediate send flag set, so sending now", mCurrentBatch.Id, mCurrentBatch.CommandCount);
            SendCurrentBatch();
        }
    }

    protected void ScheduleNextSendAttempt()
    {
        // Fixed five-second back-off, measured in UTC.
        mNextSendAttempt = DateTime.UtcNow + new TimeSpan(0, 0, 5);
    }

    /// <summary>
    /// Records the send time, which the timeout and concern checks measure from, then moves the
    /// batch into the in-flight slot and clears any parked batch. If the connection refuses the
    /// message, the batch returns to the queue slot, so a later update retries it with the same id.
    /// </summary>
    protected void SendCurrentBatch()
    {
        if (mNullified)
        {
            LogCommandJourney("Not sending current batch because StorageServer is Nullified");
            return;
        }

        mCurrentBatch.RecordSendTime();
        LogCommandJourney("Sending current batch (ID={0}, CommandCount={1}) at {2} (FApp.UtcNow) {3} (DateTime.UtcNow)", mCurrentBatch.Id, mCurrentBatch.CommandCount, FApp.UtcNow, DateTime.UtcNow);

        mWasSendingBatch = null;
        mSendingBatch = mCurrentBatch;
        mCurrentBatch = null;

        var msg = new MetaBatchMessage { Batch = mSendingBatch };
        if (!mMetaConnection.SendMessageToServer(msg))
        {
            mCurrentBatch = mSendingBatch;
            mSendingBatch = null;
        }
    }

    /// <summary>
    /// Result i is paired with command i of the sent batch by position. A failed batch or a failed
    /// Predicted command goes to FApp.OutOfSync. The failed-command case returns before the
    /// remaining results, the batch id record and PostResult. A failed batch still records its id
    /// and fires PostResult. Commands with other strategies pass their remote result to
    /// HandleCommandResult whatever its validity.
    /// </summary>
    protected void HandleBatchResponse(FMetaCommandBatch sentBatch, FMetaCommandBatchResult batchResult, FStorageServerResponseError batchError)
    {
        if (mNullified)
        {
            LogCommandJourney("Not handling batch response because StorageServer is Nullified");
            return;
        }

        if (batchResult == null)
        {
            // Notify registered observer of server response error
            if (BatchErrorEvent != null)
            {
                BatchErrorEvent(batchError);
            }
            return;
        }

        TimeSpan batchAge = sentBatch.GetTimeSinceSend();
        if (!batchResult.Success())
        {
            string oosDebug = "Batch " + batchResult.BatchId + " result Success=false, throwing OOS. TimeSinceSend=" + batchAge.ToString() + ". Error=" + batchResult.Error;
            FCoreUtil.Log(oosDebug);
            FApp.OutOfSync(oosDebug);
        }
        else
        {
            FCoreUtil.Log("Batch {0} result Success=true. TimeSinceSend={1}.", batchResult.BatchId, batchAge.ToString());

            if (batchResult.CommandResults != null)
            {
                for (int i = 0; i < batchResult.CommandResults.Count; ++i)
                {
                    FMetaCommandResult remoteResult = batchResult.CommandResults[i];
                    FMetaCommand sentCommand = sentBatch.Commands[i];
                    
                    remoteResult.SetSource(MetaResultSource.Remote);

                    switch (sentCommand.GetExecutionStrategy())
                    {
                        case ExecutionStrategy.Predicted:
                            if (!remoteResult.WasSuccessful())
                            {
                                string message = "Reason: " + remoteResult.Validity.Reason + ", Detail: " + remoteResult.Detail;
                                FApp.OutOfSync(message);
                                return;
                            }
                            break;
                        case ExecutionStrategy.MasterOnly:
                            break;
                    }

                    HandleCommandResult(sentCommand, remoteResult);
                }
            }
        }

        // Recorded even when the batch reported failure, so a later AttemptToResume refers to this
        // batch.
        mLastSuccessfulBatchId = sentBatch.Id;

        sentBatch.FirePostResult();
    }

    /// <summary>
    /// Compares two results by their JSON form, ignoring validity on both sides and the remote
    /// player delta. Those fields are nulled for serialization and restored afterwards, so both
    /// results end as they began. Returns true only for identical strings.
    /// </summary>
    protected bool CompareResults(FMetaCommand command, FMetaCommandResult remoteResult, FMetaCommandResult localResult)
    {
        FMetaCommandValidity localValidity = localResult.Validity;
        FMetaCommandValidity remoteValidity = remoteResult.Validity;
        FMetaCommandDelta remoteDelta = remoteResult.PlayerDelta;

        localResult.Validity = null;
        remoteResult.Validity = null;
        remoteResult.PlayerDelta = null;

        string localString = JsonHelper.Serialize(localResult);
        string remoteString = JsonHelper.Serialize(remoteResult);

        bool isSame = (string.Compare(localString, remoteString) == 0);

        localResult.Validity = localValidity;
        remoteResult.Validity = remoteValidity;
        remoteResult.PlayerDelta = remoteDelta;
        return isSame;
    }

    protected void PreStateFetch()
    {
    }

    /// <summary>
    /// A result without player state only logs a warning. Otherwise the server time is stored
    /// whether or not the command succeeded. Only a successful result sets Online and then raises
    /// PlayerMetaStateReceivedEvent, so status listeners run before state listeners.
    /// </summary>
    protected void PostStateFetch(FMetaCommandResult result)
    {
        IMetaCommandResultStateProvider stateProvider = result as IMetaCommandResultStateProvider;
        if (stateProvider == null)
        {
            FCoreUtil.Warning("PostStateFetch called with a result that does not implement IMetaCommandResultStateProvider (type is {0})", result.GetType().Name);
            return;
        }

        // LastInitUtc used for LastLevelUpCelebration and LastGemPassCelebration
        LastInitUtc = stateProvider.UtcNow;

        if (result.WasSuccessful())
        {
            ConnectivityStatus = ConnectivityStatus.Online;

            if (PlayerMetaStateReceivedEvent != null)
            {
                PlayerMetaStateReceivedEvent();
            }
        }
    }

    protected void OnStatChanged()
    {
        // Call clears this flag on non-master clients.
        mStatsDirty = true;
    }

    /// <summary>
    /// Shows the server error dialog and moves to OutOfSync at once. The dialog's close action does
    /// nothing, so the status stays OutOfSync after the player dismisses it.
    /// </summary>
    protected void OnServerInitFailed(string messages, int status)
    {
        FApp.HUD.OpenOkDialog(FLoc.GetString("MainMenu.ServerError.Title"), FLoc.GetString("MainMenu.ServerError.Body"), delegate ()
        {
        });
        ConnectivityStatus = ConnectivityStatus.OutOfSync;
    }

    /// <summary>
    /// Same handling as OnServerInitFailed, applied to a batch error.
    /// </summary>
    protected void OnBatchError(FStorageServerResponseError error)
    {
        FApp.HUD.OpenOkDialog(FLoc.GetString("MainMenu.ServerError.Title"), FLoc.GetString("MainMenu.ServerError.Body"), delegate ()
        {
        });
        ConnectivityStatus = ConnectivityStatus.OutOfSync;
    }

    protected void LogCommandJourney(string format, params object[] parameters)
    {
    }

    #endregion
}
