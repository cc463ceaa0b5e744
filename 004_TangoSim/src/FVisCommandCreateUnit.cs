/*
 * Records a new unit's ID and tile position, sent as an int and then an FPoint2.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandCreateUnit : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.CreateUnit; } }
        public int UnitID = -1;

        public FPoint2 TilePosition;

        public FVisCommandCreateUnit() { }
        /// <summary>
        /// Reads the unit's ID and Position when built; the command keeps no reference to the unit.
        /// </summary>
        public FVisCommandCreateUnit(FSimUnit unit)
        {
            this.UnitID = unit.ID;
            this.TilePosition = unit.Position;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(TilePosition);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            TilePosition = reader.ReadFPoint2();
        }
    }
}
