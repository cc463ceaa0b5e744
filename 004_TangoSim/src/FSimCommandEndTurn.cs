/*
 * Ends a player's turn. It records whether the player was inactive, queues a visual command
 * carrying the wait time, and then asks the world to end the turn. Only the player must exist for
 * these steps to apply.
 */
namespace TangoSim
{
    public class FSimCommandEndTurn : FSimCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.EndTurn; }
        }

        // Commands
        public int PlayerID = -1;
        public Fix64 WaitTime = Fix64.Zero;
        public bool PlayerWasInactive;

        public FSimCommandEndTurn() { }
        /// <summary>
        /// playerWasInactive defaults to false, so callers for an ordinary turn end can omit it.
        /// </summary>
        public FSimCommandEndTurn(int playerID, Fix64 waitTime, bool playerWasInactive = false)
        {
            PlayerID = playerID;
            WaitTime = waitTime;
            PlayerWasInactive = playerWasInactive;
        }

        protected override void NetWriteInternal(FBinWriter writer)
        {
            base.NetWriteInternal(writer);
            writer.Write(PlayerID);
            writer.Write(WaitTime);
            // PlayerWasInactive is serialized, but unlike PlayerID and WaitTime it is not written
            // to the sync log.
            writer.Write(PlayerWasInactive);
        }

        protected override void NetReadInternal(FBinReader reader)
        {
            base.NetReadInternal(reader);
            PlayerID = reader.ReadInt();
            WaitTime = reader.ReadFix64();
            PlayerWasInactive = reader.ReadBool();
        }

        public override bool InternalExecute(FSimWorld simWorld)
        {
            FSimPlayer player = simWorld.GetPlayer(PlayerID);
            if (player == null)
            {
                return false;
            }

            // The count, the inactivity flag and the visual command are all applied before
            // EndTurn, so they remain even when EndTurn returns false.
            player.NumberCommands++;
            player.InactiveLastTurn = PlayerWasInactive;
            simWorld.AddVisCommand(new FVisCommandPlayerWaitTime(PlayerID, WaitTime), false);
            if (!simWorld.EndTurn(PlayerID))
            {
                return false;
            }

            return true;
        }

        public override void Sync(FSimSync sync)
        {
            base.Sync(sync);
            sync.Log("PlayerID", PlayerID);
            sync.Log("WaitTime", WaitTime);
        }
    }
}
