/*
 * Damages a single unit, computing the amount from up to three expressions: Value, an optional
 * Value2 that either widens the result into a random range or replaces it on a coin flip, and an
 * optional BaseValue added last. Settings load from XML, copy in DeepCopyData, and go to savegames
 * in a fixed order. LoadInternal checks the saved type version, so older saves lacking later
 * fields still load with defaults. A knocked-out unit is either ignored or killed outright
 * depending on KillKO; otherwise it takes damage through its own TakeDamage, and the amount
 * returned is recorded as the effect's result.
 */
using System;
using BXPCoreUtil;
using System.Xml;

namespace TangoSim
{
    /// <summary>
    /// This version must be raised whenever SaveInternal gains a field, since LoadInternal gates
    /// each later field on it.
    /// </summary>
    [SaveVersion(5)]
    public class FSimEffectDamageUnit : FSimEffect
    {
        public override string BaseValueString { get; protected set; }
        public override string ValueString { get; protected set; }
        public override string Value2String { get; protected set; }
        public bool RandomizeRange { get; protected set; }

        public bool SkipVis { get; protected set; }
        public bool KillKO { get; protected set; }
        public int Pierce { get; protected set; }
        public bool NegativeOfValue { get; protected set; }

        public override string ToString()
        {
            return "DamageUnit: BaseValue=" + BaseValueString + ", Value=" + ValueString + ", Value2=" + Value2String + ", RandomizeRange=" + RandomizeRange + ", SkipVis=" + SkipVis + ", KillKO=" + KillKO + ", Pierce=" + Pierce + ", NegOfValue=" + NegativeOfValue + ", " + base.ToString();
        }
        public override void Init()
        {
            base.Init();

            BaseValueString = "";
            ValueString = "";
            Value2String = "";
            // RandomizeRange defaults to true, so a Value2 means a range unless the XML turns it
            // off.
            RandomizeRange = true;
            SkipVis = false;
            KillKO = false;
            Pierce = 0;
            NegativeOfValue = false;
        }
        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            BaseValueString = root.GetAttrib("BaseValue", BaseValueString);

            ValueString = root.GetAttrib("Value", ValueString);
            // Value is the only required attribute; an effect without it fails to load.
            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }
            Value2String = root.GetAttrib("Value2", Value2String);
            RandomizeRange = root.GetAttrib("RandomizeRange", RandomizeRange);

            SkipVis = root.GetAttrib("SkipVis", SkipVis);

            KillKO = root.GetAttrib("KillKO", KillKO);
            Pierce = root.GetAttrib("Pierce", Pierce);
            NegativeOfValue = root.GetAttrib("NegativeOfValue", NegativeOfValue);

            return true;
        }
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectDamageUnit target = (FSimEffectDamageUnit)effect;
            target.BaseValueString = BaseValueString;
            target.ValueString = ValueString;
            target.Value2String = Value2String;
            target.RandomizeRange = RandomizeRange;

            target.SkipVis = SkipVis;

            target.KillKO = KillKO;
            target.Pierce = Pierce;
            target.NegativeOfValue = NegativeOfValue;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            // Order here defines the savegame layout and must match LoadInternal exactly.
            writer.Write(BaseValueString);
            writer.Write(ValueString);
            writer.Write(Value2String);
            writer.Write(RandomizeRange);

            writer.Write(SkipVis);
            writer.Write(KillKO);
            writer.Write(Pierce);
            writer.Write(NegativeOfValue);
        }
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            // The stored version tells which fields exist: BaseValue from 4, RandomizeRange from
            // 1, KillKO and Pierce from 2, NegativeOfValue from 5; older saves get the same
            // defaults Init sets.
            int version = reader.GetVersion(typeof(FSimEffectDamageUnit));

            if (version >= 4)
                BaseValueString = reader.ReadString();
            else
                BaseValueString = "";

            ValueString = reader.ReadString();
            Value2String = reader.ReadString();

            if (version >= 1)
                RandomizeRange = reader.ReadBool();
            else
                RandomizeRange = true;

            SkipVis = reader.ReadBool();

            if (version >= 2)
                KillKO = reader.ReadBool();
            else
                KillKO = false;

            if (version >= 2)
                Pierce = reader.ReadInt();
            else
                Pierce = 0;

            if (version >= 5)
                NegativeOfValue = reader.ReadBool();
            else
                NegativeOfValue = false;
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // Get value
            bool valid1 = true;
            // The unit's SimID is passed as context so expressions can refer to the damaged unit.
            int value = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out valid1);
            if (!valid1)
                return false;

            // Negative if necessary
            if (NegativeOfValue == true)
                value = -value;

            // Do random range bonuses
            if (!string.IsNullOrEmpty(Value2String))
            {
                bool valid2 = true;
                int value2 = GetValueAsInt(unit.SimWorld, parms, Value2String, unit.SimID, out valid2);
                if (valid2)
                {
                    // Negation has already happened, so Value2 is compared against the negated
                    // value. With RandomizeRange, Value 3 and Value2 7 draw from RangeInt(3, 7),
                    // while a Value2 not above Value leaves it unchanged. Without RandomizeRange,
                    // a 0 from RangeIntExclusive(0, 2) swaps in Value2 outright, even if it is
                    // lower.
                    if (RandomizeRange && value2 > value) // range
                        value = unit.SimWorld.Random.RangeInt(value, value2);
                    else if (!RandomizeRange && unit.SimWorld.Random.RangeIntExclusive(0, 2) == 0) // coin flip
                        value = value2;
                }
            }

            // Add base value
            if (!string.IsNullOrEmpty(BaseValueString))
            {
                bool valid3 = true;
                int baseValue = GetValueAsInt(unit.SimWorld, parms, BaseValueString, unit.SimID, out valid3);
                if (valid3)
                {
                    // BaseValue is added after the random step, so it shifts the whole rolled
                    // result; a total of zero or less then makes the effect fail, e.g. Value 4
                    // negated to -4 plus BaseValue 6 gives 2 damage.
                    value += baseValue;
                }
            }

            // Value must be greater thn 0
            if (value <= 0)
                return false;

            // Do extra stuff if this unit is KO'd
            if (unit.IsKO)
            {
                // Ignore this if we don't kill KO'ed units
                if (KillKO == false)
                    return false;

                // Do the killing
                if (!SkipVis && !string.IsNullOrEmpty(WaitEvent))
                    unit.DieFromKO(parms.SourceID, parms.SecondarySourceID, unit.SimID, WaitEvent);
                else
                    unit.DieFromKO(parms.SourceID, parms.SecondarySourceID, FSimID.Invalid, null);

                // Killing a knocked-out unit returns here, so no damage is dealt and no
                // DamageValue result is recorded.
                return true;
            }

            // Do the damage to this unit - ignore results for now
            bool killedUnused = false; // Not a kill spell, since this is used for death effects that may leave the unit in limbo
            bool godmodeUnused = false;
            // TakeDamage's out values are discarded, but its return replaces value, so the
            // recorded result is the amount TakeDamage reports rather than the requested amount.
            value = unit.TakeDamage(value, parms.SourceID, parms.SecondarySourceID, true, !SkipVis, WaitEvent, false, out killedUnused, Pierce, 1, 0, out godmodeUnused, true, "");

            // Record the result
            if (!string.IsNullOrEmpty(Name))
                parms.AddResult(Name + ".DamageValue", unit.SimID, value.ToString());


            return true;
        }
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            // Get value
            bool valid = true;
            // The AI path applies only Value and its optional negation, leaving out Value2 and
            // BaseValue.
            int value = AIGetValueAsInt(world, parms, ValueString, out valid);
            if (!valid)
                return false;

            // Negative if necessary
            if (NegativeOfValue == true)
                value = -value;

            // Value must be greater thn 0
            if (value <= 0)
                return false;

            // Do extra stuff if this unit is KO'd
            if (unit.KO)
            {
                // Ignore this if we don't kill KO'ed units
                if (KillKO == false)
                    return false;

                // Do the killing
                world.DestroyUnit(unit, true);

                return true;
            }

            // Do the damage to this unit
            bool killed = false;
            // Pierce is reduced to a flag here, so any positive Pierce counts the same, and a unit
            // reported killed is removed from the AI world right after.
            value = unit.TakeDamage(parms.SourceID, world, value, Pierce > 0, true, out killed);
            if (killed)
                world.DestroyUnit(unit, true);

            // Record the result
            if (!string.IsNullOrEmpty(Name))
                parms.AddResult(Name + ".DamageValue", FSimID.Invalid, value.ToString());


            return true;
        }
        // Cannot be predicitable if bonus damage is attached.
        public override bool AIPredictable()
        {
            if (string.IsNullOrEmpty(Value2String))
                return true;

            // Bad
            return false;
        }
    }
}
