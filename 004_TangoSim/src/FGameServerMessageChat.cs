/*
 * Server message relaying a chat line: the text and the sending player's ID, written after the
 * base type and ID in that order and read back in the same order. Execution hands it to HandleChat
 * on the connection.
 */
namespace TangoSim
{
    public class FGameServerMessageChat : FGameServerMessage
    {
        #region Member Variables

        public string Message;
        public int FromPlayerID;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.Chat; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // The text goes first, so changing the order on only one side would misalign the
            // stream.
            writer.Write(Message);
            writer.Write(FromPlayerID);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            Message = reader.ReadString();
            FromPlayerID = reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleChat(this);
            return true;
        }

        #endregion
    }
}
