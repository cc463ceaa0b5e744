/*
 * Server message relaying a taunt by name from one player. The name string is written before the
 * sender's ID, read back in that order, and passed to HandleTaunt on the connection. It keeps the
 * default of requesting an acknowledgement.
 */
namespace TangoSim
{
    public class FGameServerMessageTaunt : FGameServerMessage
    {
        #region Member Variables

        public string TauntName;
        public int FromPlayerID;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.Taunt; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(TauntName);
            writer.Write(FromPlayerID);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            TauntName = reader.ReadString();
            FromPlayerID = reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleTaunt(this);
            return true;
        }

        #endregion
    }
}
