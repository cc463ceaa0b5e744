/*
 * Defines an effect that poisons a unit with a strength given by the required Value expression.
 * The live path evaluates the value and asks the unit to set its poison with the effect's source
 * and wait event. It records the amount as a named result only when the poison took hold. The AI
 * path only marks its unit as poisoned and ignores the value.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectPoisonUnit : FSimEffect
    {
        #region Members

        public override string ValueString { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "Poison: Value=" + ValueString + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            ValueString = "";
        }

        /// <summary>
        /// Marks this effect type as poisoning.
        /// </summary>
        public override bool GetDoesPoison()
        {
            return true;
        }

        public override bool LoadXml(XmlElement root)
        {
            if (base.LoadXml(root) == false)
            {
                return false;
            }

            ValueString = root.GetAttrib("Value", ValueString);

            if (string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectPoisonUnit poisonEffect = (FSimEffectPoisonUnit)effect;
            poisonEffect.ValueString = ValueString;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(ValueString);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            ValueString = reader.ReadString();
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            bool validValue = true;
            int value = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out validValue);
            // An expression that cannot be evaluated fails the effect before the unit is touched.
            if(validValue == false)
            {
                return false;
            }

            if (unit.SetPoison(value, true, parms.SourceID, WaitEvent) == false)
            {
                // The effect should not fail, but the poison was not applied.
                return true;
            }

            if (string.IsNullOrEmpty(Name) == false)
            {
                // PoisonAmount is the evaluated value that was passed to SetPoison, stored as
                // text.
                parms.AddResult(Name + ".PoisonAmount", unit.SimID, value.ToString());
            }

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            unit.Poison = true;

            return true;
        }

        #endregion FSimEffect
    }
}
