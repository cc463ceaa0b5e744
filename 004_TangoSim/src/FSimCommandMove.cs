/*
 * Moves one unit to a destination point and counts the command against the unit's player. The
 * destination goes over the network as an FPoint2, and failure at any step returns false.
 */
namespace TangoSim
{
    public class FSimCommandMove : FSimCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.Move; }
        }

        // Commands
        public int UnitID = -1;
        public FPoint2 DestPosition;

        public FSimCommandMove() { }
        public FSimCommandMove(int unitID, FPoint2 destPosition)
        {
            UnitID = unitID;
            DestPosition = destPosition;
        }

        protected override void  NetWriteInternal(FBinWriter writer)
        {
         	base.NetWriteInternal(writer);
            writer.Write(UnitID);
            writer.Write(DestPosition);
        }

        protected override void NetReadInternal(FBinReader reader)
        {
            base.NetReadInternal(reader);
            UnitID = reader.ReadInt();
            DestPosition = reader.ReadFPoint2();
        }

        public override bool InternalExecute(FSimWorld simWorld)
        {
            FSimUnit unit = simWorld.GetUnitByID(UnitID);
            // A missing unit, or a unit with no player, fails without counting a command.
            if (unit == null || unit.Player == null)
            {
                return false;
            }

            // The count is taken before the move, so a refused move still counts as a command.
            unit.Player.NumberCommands++;
            // The move is bounded by the unit's own move range; the remaining arguments are fixed.
            if (!unit.DoMoveTo(DestPosition, true, null, false, unit.GetMoveRange(), false))
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            // Appends the unit ID and destination to the base text, which Execute passes to the
            // sync log.
            return base.ToString() + " UID=" + UnitID + ", Dest=" + DestPosition; 
        }

        public override void Sync(FSimSync sync)
        {
            base.Sync(sync);
            sync.Log("UnitID", UnitID);
            sync.Log("DestPosition", DestPosition);
        }
    }
}
