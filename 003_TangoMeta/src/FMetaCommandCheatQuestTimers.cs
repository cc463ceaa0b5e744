/*
 * Restricted test command that moves the player's last quest pick time and last quest abandon time
 * back by one day and then saves the player. It runs as Predicted, and its wire payload is only a
 * version marker. Because it implements IMetaCommandRestricted, the base class would report the
 * RestrictedCommand award provider, but the override here reports NoAwards instead.
 */
using System;
using TangoMeta;

    //----------------------------------------------------------------------------------
    // This FMetaCommandCheatQuestTimers is so we can quickly test quest timers.
    //----------------------------------------------------------------------------------
    public class FMetaCommandCheatQuestTimers : FMetaCommand, IMetaCommandRestricted
    {
        /// <summary>
        /// Version marker that makes up the whole payload.
        /// </summary>
        private const uint cCurrentBinaryVersion = 0;

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        public FMetaCommandCheatQuestTimers()
        {
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        public override ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        protected override AwardProvider GetAwardProvider()
        {
            return AwardProvider.NoAwards;
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        protected override FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            if (metaManager == null)
            {
                return Result(FMetaCommandValidity.InternalError, "metaManager is null.");
            }

            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            if (playerMeta == null)
            {
                return Result(FMetaCommandValidity.InternalError, "playermeta is null.");
            }

            DateTime? lastQuestPickTime = null;
            // The one-day guard keeps AddDays(-1) from going below DateTime.MinValue, which would
            // throw; a time less than a day after MinValue, such as an unset default, is passed on
            // as null instead. Example: a time 30 hours after MinValue becomes 6 hours after it.
            if (playerMeta.LastQuestPickTime >= DateTime.MinValue.AddDays(1))
            {
                lastQuestPickTime = playerMeta.LastQuestPickTime.AddDays(-1);
            }
            DateTime? lastQuestAbandonTime = null;
            // Same rule for the abandon time; each timestamp is decided on its own, so one can
            // shift while the other is passed as null.
            if (playerMeta.LastQuestAbandonTime >= DateTime.MinValue.AddDays(1))
            {
                lastQuestAbandonTime = playerMeta.LastQuestAbandonTime.AddDays(-1);
            }

            // Saved straight after the change so the shifted times persist.
            playerMeta.CheatQuestTimers(lastQuestPickTime, lastQuestAbandonTime);
            playerMeta.Save();

            return Success();
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        protected override bool ChildBinRead(FBinReader reader)
        {
            // Payload is just the version marker written by ChildBinWrite.
            uint version = reader.ReadUInt();

            return true;
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        protected override void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
        }
    } // end class
