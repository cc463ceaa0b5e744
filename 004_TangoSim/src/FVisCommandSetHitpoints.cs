/*
 * Records a unit's hitpoints being set to an absolute value, sent as the unit ID followed by the
 * new value.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandSetHitpoints : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.SetHitpoints; } }
        public int UnitID = -1;

        /// <summary>
        /// A target value rather than a change; the constructor stores hitPoints as given.
        /// </summary>
        public int Hitpoints;

        public FVisCommandSetHitpoints() { }
        public FVisCommandSetHitpoints(FSimUnit unit, int hitPoints)
        {
            this.UnitID = unit.ID;

            this.Hitpoints = hitPoints;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);

            writer.Write(Hitpoints);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();

            Hitpoints = reader.ReadInt();
        }
    }
}
