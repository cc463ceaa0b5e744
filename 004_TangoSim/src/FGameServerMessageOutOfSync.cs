/*
 * Server message with no fields of its own, whose arrival alone is the signal. Executing it calls
 * HandleOutOfSync on the connection.
 */
namespace TangoSim
{
    public class FGameServerMessageOutOfSync : FGameServerMessage
    {
        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.OutOfSync; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// These overrides only call the base, so the wire form is exactly the type and ID.
        /// </summary>
        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleOutOfSync(this);
            return true;
        }

        #endregion
    }
}
