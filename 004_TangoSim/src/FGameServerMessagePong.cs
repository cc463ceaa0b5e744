/*
 * Server reply to a ping, carrying the time the ping was sent plus the current turn's remaining
 * time and player, and passed to HandlePong. It is not acknowledged. Fields go on the wire in
 * declaration order after the base type and ID, and NetRead reads them back in that same order.
 */
using System;

namespace TangoSim
{
    public class FGameServerMessagePong : FGameServerMessage
    {
        #region Member Variables

        public DateTime SendTime;
        public Fix64 TurnTimeRemaining = Fix64.MinusOne;
        public int TurnTimePlayer = -1;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.Pong; }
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

            writer.Write(SendTime);
            writer.Write(TurnTimeRemaining);
            writer.Write(TurnTimePlayer);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            SendTime = reader.ReadDateTime();
            TurnTimeRemaining = reader.ReadFix64();
            TurnTimePlayer = reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandlePong(this);
            return true;
        }

        #endregion
    }
}
