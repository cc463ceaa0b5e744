/*
 * Server message telling the client the connection is ending, with a reason written as an int
 * after the base type and ID. It opts out of acknowledgement and is handled by
 * HandleGracefulDisconnect.
 */
namespace TangoSim
{
    public class FGameServerMessageDisconnect : FGameServerMessage
    {
        public enum Reasons
        {
            Unknown = 0,
            ClientDisconnect = 1,
            ClientIntentionalDisconnect = 2,
            ClientIdleTooLong = 3,
            GameOver = 4,
            InvalidStartData = 5
        }

        #region Member Variables

        /// <summary>
        /// Stays Unknown unless the sender sets a reason. Reading casts the received int back
        /// without a range check, so values outside the listed reasons pass through.
        /// </summary>
        public Reasons Reason = Reasons.Unknown;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.Disconnect; }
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
            writer.Write((int)Reason);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);
            Reason = (Reasons)reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleGracefulDisconnect(this);
            return true;
        }
        
        #endregion
    }
}
