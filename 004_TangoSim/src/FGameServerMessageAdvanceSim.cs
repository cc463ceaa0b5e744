/*
 * Server message that carries one simulation command together with a sync hash and hands both to
 * HandleAdvanceSim on the connection. After the base type and ID, the command is written before
 * the hash, and NetRead rebuilds them in that same order through each type's CreateFromNet.
 */
namespace TangoSim
{
    public class FGameServerMessageAdvanceSim : FGameServerMessage
    {
        #region Member Variables

        public FSimCommand SimCommand;
        public FSimSyncHash SyncHash;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.AdvanceSim; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            SimCommand.NetWrite(writer);
            SyncHash.NetWrite(writer);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            SimCommand = FSimCommand.CreateFromNet(reader);
            SyncHash = FSimSyncHash.CreateFromNet(reader);
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleAdvanceSim(this);
            return true;
        }

        #endregion
    }
}
