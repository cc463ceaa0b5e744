/*
 * Applies damage to a player's crystals rather than to units. The Value expression is required at
 * XML load, and Value2 is an optional random bonus. Both strings are copied in DeepCopyData and
 * saved and loaded in the same order. ApplyPlayer resolves the amount, rolls any bonus through the
 * world's random generator, finds the source player from the target data and has the damaged
 * player take the crystal damage. AIApplyPlayer does the same on the AI world using Value alone.
 */
using System;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    public class FSimEffectDamageCrystals : FSimEffect
    {
        public override string ValueString { get; protected set; }
        public override string Value2String { get; protected set; }


        public override string ToString()
        {
            return "DamageCrystals: Value=" + ValueString + ", Value2=" + Value2String + ", " + base.ToString();
        }
        public override void Init()
        {
            base.Init();

            ValueString = "";
            Value2String = "";
        }
        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            ValueString = root.GetAttrib("Value", ValueString);
            // A missing Value makes the whole effect fail to load, logged with the effect's Name.
            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            Value2String = root.GetAttrib("Value2", Value2String);

            return true;
        }
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectDamageCrystals target = (FSimEffectDamageCrystals)effect;
            target.ValueString = ValueString;
            target.Value2String = Value2String;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            // Written in the order LoadInternal reads them back.
            writer.Write(ValueString);
            writer.Write(Value2String);
        }
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            ValueString = reader.ReadString();
            Value2String = reader.ReadString();
        }

        public override bool ApplyPlayer(FSimPlayer simPlayer, FSimEffectInstance sei, FSimTargetData parms)
        {
            if (parms == null)
                return false;

            // Get Value
            bool valid = true;
            // FSimID.Invalid is passed as the context ID since the target is a player, not a unit.
            int value1 = GetValueAsInt(simPlayer.SimWorld, parms, ValueString, FSimID.Invalid, out valid);
            if (!valid)
            {
                FSim.Warning("DamageCrystals: value '" + ValueString + "', value is invalid; failed.");
                return false;
            }
            if (!string.IsNullOrEmpty(Value2String)) // Add random range bonus
            {
                bool valid2 = true;
                int value2 = GetValueAsInt(simPlayer.SimWorld, parms, Value2String, FSimID.Invalid, out valid2);
                // Only a resolved, positive Value2 adds a bonus; e.g. Value 8 with Value2 3 gives
                // 8, 9 or 10, while Value2 0 leaves 8.
                if (valid2 && value2 > 0)
                    value1 += simPlayer.SimWorld.Random.RangeIntExclusive(0, value2);
            }

            // Figure source player
            FSimPlayer sourcePlayer = parms.GetSourcePlayer(simPlayer.SimWorld);

            // Do the damage
            simPlayer.TakeCrystalDamage(value1, sourcePlayer);

            // Record the result
            if (!string.IsNullOrEmpty(Name))
                parms.AddResult(Name + ".DamageValue", simPlayer.SimID, value1.ToString());

            // Returns true once the damage call is made, without checking how much crystal the
            // player actually lost; the recorded result is keyed to the damaged player's SimID.
            return true;
        }
        public override bool AIApplyPlayer(FSimAIPlayer player, FSimAIWorld world, FSimTargetData parms)
        {
            // Get Value
            bool valid = true;
            // The AI copy ignores Value2, so it models the unbonused amount, and AIPredictable
            // reports this by returning false when Value2 is set.
            int value1 = AIGetValueAsInt(world, parms, ValueString, out valid);
            if (!valid)
                return false;

            // Do the damage
            world.TakeCrystalDamage(player, value1);

            // Record the result
            if (!string.IsNullOrEmpty(Name))
                parms.AddResult(Name + ".DamageValue", FSimID.Invalid, value1.ToString());

            // Unlike ApplyPlayer, the AI result is recorded with FSimID.Invalid rather than a
            // player ID.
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
