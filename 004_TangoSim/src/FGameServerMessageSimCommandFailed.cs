/*
 * Server message returning a simulation command that failed. The command is written by its own
 * NetWrite after the base type and ID and rebuilt with FSimCommand.CreateFromNet. Executing it
 * passes the message to HandleSimCommandFailed and reports it handled.
 */
namespace TangoSim
{
    public class FGameServerMessageSimCommandFailed : FGameServerMessage
    {
        #region Member Variables

        public FSimCommand SimCommand;
        
        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.SimCommandFailed; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            SimCommand.NetWrite(writer);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            SimCommand = FSimCommand.CreateFromNet(reader);
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleSimCommandFailed(this);
            return true;
        }

        #endregion
    }
}
