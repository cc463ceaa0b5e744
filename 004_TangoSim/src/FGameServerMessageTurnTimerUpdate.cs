/*
 * Server message reporting how much time is left in a turn and for which player, written as a
 * fixed-point value then an int after the base type and ID. It is not acknowledged, and execution
 * hands it to HandleTurnTimerUpdate.
 */
namespace TangoSim
{
    public class FGameServerMessageTurnTimerUpdate : FGameServerMessage
    {
        #region Member Variables

        /// <summary>
        /// Both fields start at -1, so a message built without setting them carries that value
        /// rather than zero.
        /// </summary>
        public Fix64 TurnTimeRemaining = Fix64.MinusOne;
        public int TurnTimePlayer = -1;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.TurnTimerUpdate; }
        }
        public override bool ShouldAck
        {
            get { return false; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(TurnTimeRemaining);
            writer.Write(TurnTimePlayer);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            TurnTimeRemaining = reader.ReadFix64();
            TurnTimePlayer = reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            // Handle Turn Timer update
            connection.HandleTurnTimerUpdate(this);
            return true;
        }

        #endregion
    }
}
