/*
 * Predicted restricted command that asks the server platform manager to roll the season over for
 * the account AccountSUID, passing along the current player's level. When no server platform
 * manager exists, it returns FMetaCommandResult.Unpredictable instead of Success.
 */
using System;
using TangoMeta;

namespace TangoMeta.MetaCommands.Restricted
{
    public class FMetaCommandTriggerSeasonRollver : FMetaCommand, IMetaCommandRestricted
    {
        #region Serialized Members
        private const uint cCurrentBinaryVersion = 0;
        public UInt64 AccountSUID { get; set; }
        #endregion Serialized Members

        #region Ctors
        public FMetaCommandTriggerSeasonRollver()
        {

        }
        public FMetaCommandTriggerSeasonRollver(UInt64 accountSUID)
        {
            AccountSUID = accountSUID;
        }
        #endregion Ctors

        #region Virtual Function Overrides
        public override ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }
        protected override FMetaCommandResult ExecuteInternal()
        {
            FMetaManager mm = GetMetaManager();
            FServerPlatformManager fspsm = mm.GetServerPlatformManager();
            // This check comes before the player is fetched, so nothing is read from the player
            // when there is no platform manager.
            if (fspsm == null)
            {
                return FMetaCommandResult.Unpredictable;
            }
            FPlayerMeta player = mm.GetPlayerMeta();
            // AccountSUID comes from the command, not from the session, so it may name a different
            // account from the one whose player level is sent.
            fspsm.TriggerSeasonRolloverForAccount(AccountSUID, player.PlayerLevel);
            return Success();
        }

        /// <summary>
        /// Reads the version, then AccountSUID as an unsigned 64-bit value, matching the write
        /// order.
        /// </summary>
        protected override bool ChildBinRead(FBinReader reader)
        {
            uint binVersion = reader.ReadUInt();
            AccountSUID = reader.ReadUlong();
            return true;
        }

        protected override void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write(AccountSUID);
        }
        #endregion
    }
}
