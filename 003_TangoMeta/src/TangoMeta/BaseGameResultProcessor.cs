/*
 * Shared base for turning a finished game into per-player meta and stats changes. A subclass sets
 * mGameEndData and mAccountSUIDs, then calls GetPlayerMetas and its own GetPlayerStats to fill the
 * per-account dictionaries, and then calls CorePlayerProcessing for each player. That method
 * injects the stored state into a meta manager, runs an end-game command, collects the changes the
 * manager reports through handlers, and returns them along with the player's result. Both
 * dictionaries must hold the account before CorePlayerProcessing runs, because it indexes them
 * directly.
 */
using Tango.Server;
using System;
using System.Collections.Generic;
using TangoMeta.Messages;

namespace TangoMeta
{
    public abstract class BaseGameResultProcessor
    {
        protected ITangoMetaDatabase mDatabase;
        protected FServerPlatformManager mServerPlatformManager;
        protected FGameEndData mGameEndData;
        /// <summary>
        /// Account ids to load; GetPlayerMetas loops over this list, so it must be filled first.
        /// </summary>
        protected List<UInt64> mAccountSUIDs;
        protected Dictionary<ulong, FPlayerMeta> mPlayerMetas;
        protected Dictionary<ulong, IPlayerStats> mPlayerStats;   
        /// <summary>
        /// Gets one entry per CorePlayerProcessing call, keyed by account id.
        /// </summary>
        protected Dictionary<UInt64, FMetaManagerServer> mPlayerMetaManagers;
        /// <summary>
        /// Passed to each end-game command as CurrentSeasonID; nothing in this class assigns it, so
        /// it stays 0 unless a subclass sets it.
        /// </summary>
        protected UInt32 mActiveSeasonId;

        /// <summary>
        /// Must put an entry in mPlayerStats for every id in mAccountSUIDs, because
        /// CorePlayerProcessing reads mPlayerStats[accountId] without checking.
        /// </summary>
        protected abstract void GetPlayerStats();
        protected abstract string GetLootTableName(UInt64 accountId);
        public abstract void Debug(string message, UInt64? accountSUID = null, UInt64? sessionToken = null, Guid? gameStateID = null);
        public abstract void Error(string message, UInt64? accountSUID, UInt64? sessionToken, Guid? gameStateID);
        public abstract void Exception(string message, UInt64? accountSUID, UInt64? sessionToken, Guid? gameStateID, Exception ex);
        public abstract void Fatal(string message, UInt64? accountSUID, UInt64? sessionToken, Guid? gameStateID);
        public abstract void Info(string message, UInt64? accountSUID = null, UInt64? sessionToken = null, Guid? gameStateID = null);

        #region Construction
        public BaseGameResultProcessor(ITangoMetaDatabase database
            , FServerPlatformManager serverPlatformManager
        )
        {
            mDatabase = database;
            mServerPlatformManager = serverPlatformManager;
            mAccountSUIDs = new List<UInt64>();
            mPlayerMetas = new Dictionary<UInt64, FPlayerMeta>();
            mPlayerStats = new Dictionary<UInt64, IPlayerStats>();
            mPlayerMetaManagers = new Dictionary<UInt64, FMetaManagerServer>();
        }
        #endregion

        #region Gathering Player Data
        protected void GetPlayerMetas()
        {
            foreach (UInt64 accountId in mAccountSUIDs)
            {
                // Dictionary.Add throws on a duplicate key, so an id listed twice, or a second
                // call on the same instance, fails here.
                mPlayerMetas.Add(accountId, mDatabase.LoadFullPlayerState(accountId));
            }
        }
        #endregion

        #region Processing the Game End result
        /// <summary>
        /// Runs the end-game command for one session's player and hands back the command result
        /// together with the changes and awards gathered while it ran; playerResult is null when
        /// the command returns a result of any type other than FMetaCommandEndGameResult.
        /// </summary>
        protected FMetaCommandResult CorePlayerProcessing(
            int controlPlayerId
          , FTangoSession session
          , FMetaManagerServer metaManager
           , out FAwardContext awardContext
          , out List<FMetaChange> metaChanges
          , out List<FStatsChange> statsChanges
          , out FPlayerGameEndResult playerResult
        )
        {
            FHighPerfTimer totalTimer = new FHighPerfTimer();
            totalTimer.Start();

            // record current meta
            UInt64 accountId = session.AccountId;
            // Add throws if the same account is processed twice on one instance.
            mPlayerMetaManagers.Add(accountId, metaManager);

            FMetaCommandEndGame command = new FMetaCommandEndGame();
            command.SetMetaManager(metaManager);
            command.GameEndData = mGameEndData;
            command.PlayerAccountSUID = accountId;
            command.ControlPlayerID = controlPlayerId;
            command.CurrentSeasonID = mActiveSeasonId;

            List<FMetaChange> innerMetaChanges = new List<FMetaChange>();
            List<FStatsChange> innerStatsChanges = new List<FStatsChange>();
            // The meta-change handler below adds awards to this same object, which is returned as
            // awardContext.
            FAwardContext innerAwardContext = command.GetAwardContext();

            // Call the command with the stored state
            metaManager.InjectState(mPlayerMetas[accountId], mPlayerStats[accountId]);

            // See if we wanted to do anything related to the state of onMetaChanged
            metaManager.SetMetaChangeHandler(change =>
            {
                innerMetaChanges.Add(change);
                // A change that is neither IAwardable nor INotAwardable is still recorded in the
                // list, but it only produces a warning and no award.
                if (change is IAwardable)
                {
                    innerAwardContext.AddAward(change as IAwardable);
                } else if (!(change is INotAwardable))
                {
                    FCoreUtil.Warning("Change of type {0} is not IAwardable or INotAwardable", change.GetType().ToString());
                }
            });

            metaManager.SetStatsChangeHandler(change =>
            {
                innerStatsChanges.Add(change);
            });


            totalTimer.Stop();
            Debug($"GameResultProcessor.ProcessPlayerResult.[Set up MetaManager] of GameStateID: [ {mGameEndData.GameStateID} ] took {totalTimer.DurationMilli}ms", accountId, session.SessionToken, mGameEndData.GameStateID);
            // Each Stop, Debug, Start sequence reports the time of one phase: setting up the
            // manager, running the command, and handling the result.
            totalTimer.Start();

            FMetaCommandResult cmdResult = metaManager.Call(command);

            totalTimer.Stop();
            Debug($"GameResultProcessor.ProcessPlayerResult.[Run command] of GameStateID: [ {mGameEndData.GameStateID} ] took {totalTimer.DurationMilli}ms", accountId, session.SessionToken, mGameEndData.GameStateID);
            totalTimer.Start();

            // The out parameters are assigned before the type check so that they are set on both
            // branches.
            metaChanges = innerMetaChanges;
            statsChanges = innerStatsChanges;
            awardContext = innerAwardContext;

            if (cmdResult is FMetaCommandEndGameResult)
            {
                var derivedResult = cmdResult as FMetaCommandEndGameResult;
                playerResult = derivedResult.PlayerGameEndResult;
                playerResult.PlayerDelta = cmdResult.PlayerDelta;
                // The gathered lists replace whatever MetaChanges and StatsChanges the command's
                // delta held, and a delta is created if the command returned none.
                if (metaChanges != null || statsChanges != null)
                {
                    if (playerResult.PlayerDelta == null)
                    {
                        playerResult.PlayerDelta = new FMetaCommandDelta();
                    }
                    playerResult.PlayerDelta.MetaChanges = metaChanges;
                    playerResult.PlayerDelta.StatsChanges = statsChanges;
                }
            }
            else
            {
                playerResult = null;
            }

            totalTimer.Stop();

            Debug($"GameResultProcessor.ProcessPlayerResult.[Process command result] of GameStateID: [ {mGameEndData.GameStateID} ] took {totalTimer.DurationMilli}ms", accountId, session.SessionToken, mGameEndData.GameStateID);

            return cmdResult;
        }
        #endregion
    }
}
