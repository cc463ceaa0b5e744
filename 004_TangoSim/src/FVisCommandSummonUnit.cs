/*
 * Records a unit being summoned to a target tile with a named animation. When PreSummonEvent is
 * set, it also carries a snapshot of the unit's stats. The constructor fills only the ID, position
 * and animation, so the flag and stat fields must be assigned directly. NetWrite writes the flag
 * and then the 20 stat values only when it is true. NetRead reads those values only when the flag
 * was written true; otherwise they keep their defaults.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandSummonUnit : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.SummonUnit; } }
        public int UnitID = -1;
        
        public FPoint2 TargetPosition;

        public string SummonAnimation;

        #region Optional data to fire off a PreSummon event
        /// <summary>
        /// Acts as the wire switch for the block below; when false, none of the stat fields are
        /// sent.
        /// </summary>
        public bool PreSummonEvent = false;

        public int MaximumHitpoints = 0;
        public int HitPoints = 0;
        public bool IsKO = false;

        public int BaseDamage = 0;
        public int BaseDefend = 0;
        public int BaseHeal = 0;

        public int MoveRange = 0;

        public int MinimumRange = 0;
        public int MaximumRange = 0;

        public int MaximumActionPoints = 0;
        public int ActionPoints = 0;

        public int MaximumArmor = 0;
        public int Armor = 0;
        public int Dodge = 0;
        public int Knockback = 0;
        public int Smash = 0;
        public int Pierce = 0;
        public int Chain = 0;

        public bool CanRevenge = false;
        public bool mVeiled = false;
        #endregion

        public FVisCommandSummonUnit() { }
        /// <summary>
        /// Leaves PreSummonEvent false, so a command built here sends no stat block unless the flag
        /// is set later.
        /// </summary>
        public FVisCommandSummonUnit(FSimUnit unit, FPoint2 targetPosition, string summonAnimation)
        {
            this.UnitID = unit.ID;

            this.TargetPosition = targetPosition;

            this.SummonAnimation = summonAnimation;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(TargetPosition);
            writer.Write(SummonAnimation);

            writer.Write(PreSummonEvent);
            // Seventeen ints and three bools follow, in exactly the order NetRead expects. Adding
            // a stat means adding it at the same spot on both sides.
            if (PreSummonEvent)
            {
                writer.Write(MaximumHitpoints);
                writer.Write(HitPoints);
                writer.Write(IsKO);
                writer.Write(BaseDamage);
                writer.Write(BaseDefend);
                writer.Write(BaseHeal);
                writer.Write(MoveRange);
                writer.Write(MinimumRange);
                writer.Write(MaximumRange);
                writer.Write(MaximumActionPoints);
                writer.Write(ActionPoints);
                writer.Write(MaximumArmor);
                writer.Write(Armor);
                writer.Write(Dodge);
                writer.Write(Knockback);
                writer.Write(Smash);
                writer.Write(Pierce);
                writer.Write(Chain);
                writer.Write(CanRevenge);
                writer.Write(mVeiled);
            }
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            TargetPosition = reader.ReadFPoint2();
            SummonAnimation = reader.ReadString();

            PreSummonEvent = reader.ReadBool();
            // When the flag is false, nothing more is read, so the stat fields keep their initial
            // zero and false values.
            if (PreSummonEvent)
            {
                MaximumHitpoints = reader.ReadInt();
                HitPoints = reader.ReadInt();
                IsKO = reader.ReadBool();
                BaseDamage = reader.ReadInt();
                BaseDefend = reader.ReadInt();
                BaseHeal = reader.ReadInt();
                MoveRange = reader.ReadInt();
                MinimumRange = reader.ReadInt();
                MaximumRange = reader.ReadInt();
                MaximumActionPoints = reader.ReadInt();
                ActionPoints = reader.ReadInt();
                MaximumArmor = reader.ReadInt();
                Armor = reader.ReadInt();
                Dodge = reader.ReadInt();
                Knockback = reader.ReadInt();
                Smash = reader.ReadInt();
                Pierce = reader.ReadInt();
                Chain = reader.ReadInt();
                CanRevenge = reader.ReadBool();
                mVeiled = reader.ReadBool();
            }
        }
    }
}
