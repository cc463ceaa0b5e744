/*
 * Defines an effect that damages everything in a square area centred on a target tile. Settings
 * come from XML attributes in LoadXml and are copied field by field in DeepCopyData. The value
 * expressions and Radius are written to savegames and read back in matching order. At apply time
 * the Value expression is resolved to an integer, an optional random bonus from Value2 is added,
 * and the world performs the area damage; the AI simulation path uses only Value.
 */
using System;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// Effect for dealing damage to all units in a Radius around the target area. If Value2 is specified, a random bonus below that number is added to Value.
    /// </summary>
    public class FSimEffectDamageArea : FSimEffect
    {
        public override string ValueString { get; protected set; }
        public override string Value2String { get; protected set; }
        public int Radius { get; protected set; }
        public string DamageFX { get; protected set; }


        public override string ToString()
        {
            return "DamageArea: Value=" + ValueString + ", Value2=" + Value2String + ", Radius=" + Radius.ToString() + ", " + base.ToString();
        }
        public override void Init()
        {
            base.Init();

            ValueString = "";
            Value2String = "";
            // Radius defaults to 1 when the XML omits it, and it is passed straight to
            // DoAreaDamage as the size of the square pattern.
            Radius = 1;
            DamageFX = "";
        }
        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            ValueString = root.GetAttrib("Value", ValueString);
            // Value is mandatory, so an effect without it fails to load, while Value2, Radius and
            // DamageFX stay optional.
            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            Value2String = root.GetAttrib("Value2", Value2String);

            Radius = root.GetAttrib("Radius", Radius);

            DamageFX = root.GetAttrib("DamageFX", DamageFX);

            return true;
        }
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectDamageArea target = (FSimEffectDamageArea)effect;
            target.ValueString = ValueString;
            target.Value2String = Value2String;
            target.Radius = Radius;
            target.DamageFX = DamageFX;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            // Field order here must match the reads in LoadInternal, since the reader has no field
            // tags.
            writer.Write(ValueString);
            writer.Write(Value2String);
            writer.Write(Radius);
        }
        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            ValueString = reader.ReadString();
            Value2String = reader.ReadString();
            Radius = reader.ReadInt();
        }

        public override bool ApplyTile(FPoint2 simTile, FSimPlayer sourceSimPlayer, FSimTargetData parms)
        {
            if (sourceSimPlayer == null)
                return false;

            if (parms == null)
                return false;

            bool valid = true;
            // FSimID.Invalid is passed as the context unit because the target is a tile rather
            // than a unit.
            int value1 = GetValueAsInt(sourceSimPlayer.SimWorld, parms, ValueString, FSimID.Invalid, out valid);
            if (!valid)
            {
                FSim.Warning("DamageArea: value '" + ValueString + "', value is invalid; failed.");
                return false;
            }

            // Do random range bonuses
            if (!string.IsNullOrEmpty(Value2String))
            {
                bool valid2 = true;
                int value2 = GetValueAsInt(sourceSimPlayer.SimWorld, parms, Value2String, FSimID.Invalid, out valid2);
                // A Value2 that fails to resolve, or is zero or negative, adds no bonus rather
                // than failing the effect; e.g. Value 10 with Value2 5 deals 10 to 14 damage.
                if (valid2 && value2 > 0)
                    value1 += sourceSimPlayer.SimWorld.Random.RangeIntExclusive(0, value2);
            }

            // Do the damage
            sourceSimPlayer.SimWorld.DoAreaDamage(null, sourceSimPlayer, simTile, simTile, FSimWorld.AreaDamagePattern.Square, Radius, value1, null, FSimID.Invalid, WaitEvent, true, DamageFX);

            // Record the result
            if (!string.IsNullOrEmpty(Name))
                parms.AddResult(Name + ".DamageValue", FSimID.Invalid, value1.ToString());


            // Success is reported once the value resolves, whatever DoAreaDamage actually hit.
            return true;
        }

        public override bool AIApplyTile(FPoint2 tile, FSimAIWorld world, FSimTargetData parms)
        {
            if (parms == null)
                return false;

            // Get value
            bool valid = true;
            // Only Value is resolved here, so the AI models the unbonused damage, which is why
            // AIPredictable returns false whenever Value2 is set.
            int value1 = AIGetValueAsInt(world, parms, ValueString, out valid);
            if (!valid)
                return false;

            // Do the damage
            world.DoAreaDamage(parms.SourceID, tile, tile, Radius, value1, FSimWorld.AreaDamagePattern.Square, null);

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
