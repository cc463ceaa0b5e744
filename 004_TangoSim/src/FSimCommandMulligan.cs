/*
 * Asks the world to perform a mulligan for one player and counts the command only if the world
 * accepts it.
 */
namespace TangoSim
{
    public class FSimCommandMulligan : FSimCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.Mulligan; }
        }

        // Commands
        public int PlayerID = -1;

        public FSimCommandMulligan() { }
        public FSimCommandMulligan(int playerID)
        {
            PlayerID = playerID;
        }

        /// <summary>
        /// PlayerID follows the base sender ID, and NetReadInternal reads it back in the same
        /// order.
        /// </summary>
        protected override void NetWriteInternal(FBinWriter writer)
        {
            base.NetWriteInternal(writer);
            writer.Write(PlayerID);
        }

        protected override void NetReadInternal(FBinReader reader)
        {
            base.NetReadInternal(reader);
            PlayerID = reader.ReadInt();
        }

        public override bool InternalExecute(FSimWorld simWorld)
        {
            FSimPlayer player = simWorld.GetPlayer(PlayerID);
            if (player == null)
            {
                return false;
            }

            if (!simWorld.Mulligan(PlayerID))
            {
                return false;
            }

            // Unlike the other commands, the count rises only after the world accepts the
            // mulligan, so a refused mulligan leaves NumberCommands unchanged.
            player.NumberCommands++;

            return true;
        }

        public override void Sync(FSimSync sync)
        {
            base.Sync(sync);
            sync.Log("PlayerID", PlayerID);
        }
    }
}
