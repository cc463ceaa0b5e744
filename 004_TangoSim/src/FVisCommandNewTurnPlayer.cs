/*
 * Records the turn passing from one player to the next, with the round count and the remaining
 * turn time as a Fix64 fixed-point value. It is serialized as three ints and then the Fix64.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandNewTurnPlayer : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.NewTurnPlayer; } }

        public int OldPlayerID = -1;
        public int NewPlayerID = -1;

        public int RoundCount = -1;
        /// <summary>
        /// Written and read with the Fix64 overloads of the writer and reader, after the three
        /// ints.
        /// </summary>
        public Fix64 TurnTimeRemaining = Fix64.Zero;

        public FVisCommandNewTurnPlayer() { }
        public FVisCommandNewTurnPlayer(int oldPlayerID, int newPlayerID, int roundCount, Fix64 turnTimeRemaining)
        {
            this.OldPlayerID = oldPlayerID;
            this.NewPlayerID = newPlayerID;

            this.RoundCount = roundCount;
            this.TurnTimeRemaining = turnTimeRemaining;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(OldPlayerID);
            writer.Write(NewPlayerID);
            writer.Write(RoundCount);
            writer.Write(TurnTimeRemaining);
        }

        /// <summary>
        /// Read order must match NetWrite: old player, new player, round, time.
        /// </summary>
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            OldPlayerID = reader.ReadInt();
            NewPlayerID = reader.ReadInt();
            RoundCount = reader.ReadInt();
            TurnTimeRemaining = reader.ReadFix64();
        }
    }
}
