/*
 * Server message asking the client to log a line at a given severity, handled by HandleClientLog.
 * The text is written first and the level follows as an int. Reading casts that int back to Levels
 * without checking its range.
 */
namespace TangoSim
{
    public class FGameServerMessageClientLog : FGameServerMessage
    {
        #region Const / Static Variables

        public enum Levels
        {
            Log,
            Warning,
            Error
        }
		#endregion

        #region Member Variables

        public string Message;
        /// <summary>
        /// Defaults to Log when a sender never sets a level.
        /// </summary>
        public Levels Level = Levels.Log;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.ClientLog; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(Message);
            writer.Write((int)Level);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            Message = reader.ReadString();
            Level = (Levels)reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleClientLog(this);
            return true;
        }

        #endregion
    }
}
