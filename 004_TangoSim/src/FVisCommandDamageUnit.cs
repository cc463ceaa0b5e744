/*
 * Records damage to one unit: amount, pierce, flyoff amount, an effect name and the armor before
 * the hit. These are written and read in that order, after the unit ID.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandDamageUnit : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.DamageUnit; } }

        public int UnitID = -1;
        public int Amount;
		public int Pierce;
        public int FlyoffAmount;
        /// <summary>
        /// The constructor does not set this, so it stays empty unless assigned directly. It is
        /// always written, even when empty.
        /// </summary>
        public string DamageFX = "";
        public int PreDamageArmor;

        public FVisCommandDamageUnit() { }
        public FVisCommandDamageUnit(FSimUnit unit, int amount, int pierce, int flyoffAmount, int preDamageArmor)
        {
            this.UnitID = unit.ID;
            this.Amount = amount;
			this.Pierce = pierce;
            this.FlyoffAmount = flyoffAmount;
            this.PreDamageArmor = preDamageArmor;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(Amount);
			writer.Write(Pierce);
            writer.Write(FlyoffAmount);
            writer.Write(DamageFX);
            writer.Write(PreDamageArmor);

        }

        /// <summary>
        /// Reads in the same order NetWrite writes: unit ID, amount, pierce, flyoff, effect, armor.
        /// </summary>
        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            Amount = reader.ReadInt();
			Pierce = reader.ReadInt();
            FlyoffAmount = reader.ReadInt();
            DamageFX = reader.ReadString();
            PreDamageArmor = reader.ReadInt();
        }
    }
}
