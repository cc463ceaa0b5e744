/*
 * Describes an animation for one unit: animation names, gear and spell names, targets by ID and
 * position, and per-target damage and heal amounts. These are serialized in a fixed field order
 * that NetRead mirrors exactly.
 */
using System.Collections.Generic;
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandAnimation : FVisCommand
    {
        public const int cDodgeAmount = -100000;

        public override CommandTypes CommandType { get { return CommandTypes.Animation; } }

        public int UnitID = -1;

        public List<string> AnimationNames;

        public string GearName = "";
        public string SpellName = "";

        public List<FSimID> TargetIDs;
        public List<FPoint2> TargetPositions;

        public List<int> DamageAmounts;
        public List<int> HealAmounts;

        public bool FromRevenge;
        public int Pierce;

		public bool Critical;
		public bool Smash;

        public FVisCommandAnimation() { }
        /// <summary>
        /// The caller's animation, position, damage and heal lists are stored as given, so later
        /// changes to them show in this command.
        /// </summary>
        public FVisCommandAnimation(FSimUnit unit, string commandName, List<string> animationNames, string gearName, string spellName, List<FSimUnit> targetUnits,
                                        List<FPoint2> targetPositions, List<int> damageAmounts, List<int> healAmounts, bool fromRevenge, bool critical, bool smash)
        {
            this.UnitID = unit.ID;
            this.CommandName = commandName;

            this.AnimationNames = animationNames;

            this.GearName = gearName;
            this.SpellName = spellName;

            // Built fresh from the target units, so the caller's unit list itself is not kept.
            this.TargetIDs = new List<FSimID>();

            for (int i = 0; i < targetUnits.Count; i++)
                this.TargetIDs.Add(new FSimID(FSimID.IDTypes.Unit, targetUnits[i].ID));

            this.TargetPositions = targetPositions;

            this.DamageAmounts = damageAmounts;
            this.HealAmounts = healAmounts;

            this.FromRevenge = fromRevenge;

            // Read once at construction; later changes to the unit's pierce do not update this
            // command.
            this.Pierce = unit.Pierce.Value;            

			this.Critical = critical;
			this.Smash = smash;
        }

        /// <summary>
        /// Field order here must match NetRead, with Critical and Smash last.
        /// </summary>
        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);

            writer.Write(AnimationNames);

            writer.Write(GearName);
            writer.Write(SpellName);

            writer.WriteBinaryObjectList(TargetIDs, false);
            writer.Write(TargetPositions);

            writer.Write(DamageAmounts);
            writer.Write(HealAmounts);

            writer.Write(FromRevenge);
            writer.Write(Pierce);

			writer.Write(Critical);
			writer.Write(Smash);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            
            AnimationNames = reader.ReadStringList(false);

            GearName = reader.ReadString();
            SpellName = reader.ReadString();

            TargetIDs = reader.ReadBinaryObjectList<FSimID>(false);
            TargetPositions = reader.ReadFPoint2List(false);

            DamageAmounts = reader.ReadIntList(false);
            HealAmounts = reader.ReadIntList(false);

            FromRevenge = reader.ReadBool();
            Pierce = reader.ReadInt();

			Critical = reader.ReadBool();
			Smash = reader.ReadBool();
        }
    }
}
