/*
 * Server message that starts the pregame phase. It carries a fixed-point PregameTimer written
 * right after the base type and ID and read back with ReadFix64. Executing it passes the message
 * to HandleBeginPregame and reports it handled.
 */
namespace TangoSim
{
    public class FGameServerMessageBeginPregame : FGameServerMessage
    {
        #region Member Variables

        public Fix64 PregameTimer;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.BeginPregame; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(PregameTimer);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            PregameTimer = reader.ReadFix64();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleBeginPregame(this);
            return true;
        }

        #endregion
    }
}
