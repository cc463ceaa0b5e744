/*
 * Records a gear item being equipped on a unit, sending the unit ID and gear ID.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandEquipGear : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.EquipGear; } }

        public int UnitID = -1;
        public int GearID = -1;
		/// <summary>
		/// Neither NetWrite nor NetRead handles this, so an instance built from the network keeps
		/// false.
		/// </summary>
		public bool SuppressEquipAnim = false;

        public FVisCommandEquipGear() { }
        public FVisCommandEquipGear(FSimUnit unit, FSimGear gear)
        {
            this.UnitID = unit.ID;
            this.GearID = gear.ID;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(GearID);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            GearID = reader.ReadInt();
        }
    }
}
