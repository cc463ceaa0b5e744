/*
 * Server message announcing whose turn begins. It carries NewPlayerID as one int after the base
 * type and ID and hands the message to HandleNewPlayerTurn when executed. It keeps the default
 * acknowledgement behavior.
 */
namespace TangoSim
{
    public class FGameServerMessageNewPlayerTurn : FGameServerMessage
    {
        #region Member Variables

        public int NewPlayerID;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.NewPlayerTurn; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);
            
            writer.Write(NewPlayerID);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            NewPlayerID = reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleNewPlayerTurn(this);
            return true;
        }

        #endregion
    }
}
