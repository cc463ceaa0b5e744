/*
 * Records a heal on one unit: its amount, and whether it is a revive or a regeneration. These are
 * sent as two ints and then two bools.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandHealUnit : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.HealUnit; } }

        public int UnitID = -1;
        public int Amount;
        public bool IsRevive;
        public bool IsRegen;

        public FVisCommandHealUnit() { }
        public FVisCommandHealUnit(FSimUnit unit, int amount, bool isRevive, bool isRegen)
        {
            this.UnitID = unit.ID;

            this.Amount = amount;
            this.IsRevive = isRevive;
            this.IsRegen = isRegen;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(Amount);
            writer.Write(IsRevive);
            writer.Write(IsRegen);
        }

        /// <summary>
        /// The two bools must be read in the order NetWrite writes them, revive before regen.
        /// </summary>
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            Amount = reader.ReadInt();
            IsRevive = reader.ReadBool();
            IsRegen = reader.ReadBool();
        }
    }
}
