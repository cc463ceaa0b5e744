/*
 * Records a wait time for one player as a player ID and a Fix64 value, written and read in that
 * order.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandPlayerWaitTime : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.PlayerWaitTime; } }

        public int PlayerID = -1;
        /// <summary>
        /// Zero by default, so an instance made with the empty constructor carries no wait until
        /// NetRead fills it.
        /// </summary>
        public Fix64 WaitTime = Fix64.Zero;

        public FVisCommandPlayerWaitTime() { }
        public FVisCommandPlayerWaitTime(int playerID, Fix64 waitTime)
        {
            PlayerID = playerID;
            WaitTime = waitTime;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(PlayerID);
            writer.Write(WaitTime);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            PlayerID = reader.ReadInt();
            WaitTime = reader.ReadFix64();
        }
    }
}
