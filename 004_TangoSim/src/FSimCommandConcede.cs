/*
 * Ends the game for one player. Unlike the base default, it may be sent when it is not the
 * controlled player's turn.
 */
namespace TangoSim
{
    // On this command, the game should be over, but time may still pass while the player watches the game.
    public class FSimCommandConcede : FSimCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.Concede; }
        }

        public override bool OnlyOnControlPlayersTurn
        {
            get { return false; }
        }

        // Commands
        public int PlayerID = -1;

        public FSimCommandConcede() { }
        /// <summary>
        /// The parameterless constructor is what CreateFromType uses; this one is for building the
        /// command before it is sent.
        /// </summary>
        public FSimCommandConcede(int playerID)
        {
            PlayerID = playerID;
        }

        protected override void NetWriteInternal(FBinWriter writer)
        {
            base.NetWriteInternal(writer);
            // Written after the base sender ID, in the order NetReadInternal reads it back.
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

            // The count rises before Concede runs, so it stays incremented even when the world
            // refuses the concession and the command returns false.
            player.NumberCommands++;

            // Game is over.  Do any extra processing that doesn't exist in EndTurn
            if (!simWorld.Concede(PlayerID))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// PlayerID is added to the sync log after the base type and cheat flag.
        /// </summary>
        public override void Sync(FSimSync sync)
        {
            base.Sync(sync);
            sync.Log("PlayerID", PlayerID);
        }
    }
}
