/*
 * Server message carrying a ServerCommandID, serialized after the base type and ID and read back
 * in the same place. Executing it passes the message to the connection's HandleAck and reports it
 * handled. It keeps the default ShouldAck of true.
 */
namespace TangoSim
{
    public class FGameServerMessageAck : FGameServerMessage
    {
        #region Member Variables

        public int ServerCommandID;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.Ack; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);
            writer.Write(ServerCommandID);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);
            ServerCommandID = reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleAck(this);
            return true;
        }

        #endregion
    }
}
