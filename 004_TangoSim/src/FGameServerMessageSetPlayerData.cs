/*
 * Server message assigning data to one player, handled by HandleSetPlayerData. It carries the
 * player's ID, a GameServerClient block and the player type, in that order after the base type and
 * ID.
 */
namespace TangoSim
{
    public class FGameServerMessageSetPlayerData : FGameServerMessage
    {
        #region Member Variables

        public int PlayerID;
        public GameServerClient ClientParameters;
        public FSimPlayer.Types PlayerType;

        #endregion

        #region Properties

        public override MessageTypes MessageType
        {
            get { return MessageTypes.SetPlayerData; }
        }

        #endregion

        #region Methods

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);
            
            writer.Write(PlayerID);
            // The false flag here is matched by ReadBinaryObject(false) in NetRead. Both sides
            // must pass the same value for the object's bytes to line up.
            writer.Write(ClientParameters, false);
            writer.Write((int)PlayerType);
        }
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            PlayerID = reader.ReadInt();
            ClientParameters = reader.ReadBinaryObject<GameServerClient>(false);
            // The type travels as an int and is cast back without a range check.
            PlayerType = (FSimPlayer.Types)reader.ReadInt();
        }
        public override bool InternalExecute(FSimGameConnection connection)
        {
            connection.HandleSetPlayerData(this);
            return true;
        }

        #endregion
    }
}
