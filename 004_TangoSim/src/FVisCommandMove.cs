/*
 * Records a unit moving along a list of tile waypoints, with a flag marking a knockback. It is
 * sent as unit ID, waypoint list and flag.
 */
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandMove : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.Move; } }
        public int UnitID = -1;

        public List<FPoint2> Waypoints;
        public bool IsKnockback;

        public FVisCommandMove() { }
        public FVisCommandMove(FSimUnit unit, List<FPoint2> waypoints, bool isKnockback)
        {
            this.UnitID = unit.ID;

            // The caller's list is stored as given, so changes to it before sending alter this
            // command.
            this.Waypoints = waypoints;
            this.IsKnockback = isKnockback;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);

            writer.Write(Waypoints);
            writer.Write(IsKnockback);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();

            Waypoints = reader.ReadFPoint2List(false);
            IsKnockback = reader.ReadBool();
        }
    }
}
