/*
 * Handles the end of a game for a single session. It resolves the session, loads that account's
 * meta and stats, runs the base end-game processing, writes the resulting meta and stats changes
 * to the database, and then passes the player's result to a send handler. The logging overrides
 * forward only the message to FCoreUtil and drop the account, session and state ids.
 */
using System;
using System.Collections.Generic;

using TangoMeta.Messages;
using Tango.Server;

namespace TangoMeta
{
    public class HackGameResultProcessor : BaseGameResultProcessor
    {
        /// <summary>
        /// Invoked directly at the end of ProcessGameResult, so it must be set first or that call
        /// throws NullReferenceException.
        /// </summary>
        event Action<UInt64, GameResultPush> mSendResultEvent;

        public HackGameResultProcessor(ITangoMetaDatabase database, FServerPlatformManager serverPlatformManager) : base(database, serverPlatformManager) { }

        public void SetSendResultHandler(Action<UInt64, GameResultPush> handler
        )
        {
            // Assignment replaces any earlier handler rather than adding another one.
            mSendResultEvent = handler;
        }

        public void ProcessGameResult(FGameEndData gameEndData, Int32 controlPlayerID, UInt64 sessionToken)
        {
            mGameEndData = gameEndData;

            // Session
            FTangoSession session = mDatabase.GetSessionByToken(sessionToken);
            // A second call on the same instance adds the account again, and GetPlayerMetas then
            // throws when it tries to Add an account that is already loaded.
            mAccountSUIDs.Add(session.AccountId);

            // Gather Player Data
            GetPlayerMetas();
            GetPlayerStats();

            // Do Player Operations on all Meta
            FAwardContext awardContext;
            List<FMetaChange> metaChanges;
            List<FStatsChange> statsChanges;
            FMetaManagerServer metaManager = new FMetaManagerServer(mDatabase, session, mServerPlatformManager);
            FPlayerGameEndResult playerResult;
            // The command result is discarded; playerResult may be null and is pushed as is.
            CorePlayerProcessing(controlPlayerID, session, metaManager, out awardContext, out metaChanges, out statsChanges, out playerResult);

            // Apply Meta Changes
            mDatabase.ApplyPlayerMetaChanges(session.AccountId, sessionToken, awardContext, metaChanges);
            // Meta changes are applied before stats changes, and both happen before the result is
            // sent.
            mDatabase.ApplyPlayerStatsChanges(session.AccountId, statsChanges);

            // Send the sessionToken/result down
            var resultData = new GameResultPush();
            resultData.GameEndResult = playerResult;
            mSendResultEvent(sessionToken, resultData);
        }

        #region Base override functions
        protected override void GetPlayerStats()
        {
            // Replaced with a new dictionary on each call, so this map holds only accounts loaded
            // in the current call.
            mPlayerStats = new Dictionary<UInt64, IPlayerStats>();
            foreach (UInt64 accountId in mAccountSUIDs)
            {
                mPlayerStats[accountId] = mDatabase.LoadPlayerStats(accountId);
            }
        }

        protected override string GetLootTableName(UInt64 accountId)
        {
            return null;
        }
        #endregion

        #region FLoggable
        public override void Debug(string message, UInt64? accountSUID = null, UInt64? sessionToken = null, Guid? gameStateID = null)
        {
            FCoreUtil.Log(message);
        }

        public override void Error(string message, UInt64? accountSUID, UInt64? sessionToken, Guid? gameStateID)
        {
            FCoreUtil.Error(message);
        }

        /// <summary>
        /// Only the message is logged; ex is not written.
        /// </summary>
        public override void Exception(string message, UInt64? accountSUID, UInt64? sessionToken, Guid? gameStateID, Exception ex)
        {
            FCoreUtil.Error(message);
        }

        public override void Fatal(string message, UInt64? accountSUID, UInt64? sessionToken, Guid? gameStateID)
        {
            FCoreUtil.Error(message);
        }

        public override void Info(string message, UInt64? accountSUID = null, UInt64? sessionToken = null, Guid? gameStateID = null)
        {
            FCoreUtil.Log(message);
        }
        #endregion
    }
}
