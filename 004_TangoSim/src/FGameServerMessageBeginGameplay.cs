/*
 * Server message announcing the start of gameplay with a single PlayerID, written as one int after
 * the base type and ID and read back from that same position. Executing it passes the message to
 * HandleBeginGameplay and reports it handled.
 */
namespace TangoSim
{
    public class FGameServerMessageBeginGameplay : FGameServerMessage
    {
        #region Member Variables

        public int PlayerID;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.BeginGameplay; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(PlayerID);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            PlayerID = reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleBeginGameplay(this);
            return true;
        }

        #endregion
    }
}
