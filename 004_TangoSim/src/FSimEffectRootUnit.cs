/*
 * Defines an effect that roots a unit for a number of turns given by the required Value
 * expression. The live path evaluates the turns and passes them to SetRootTurns with the effect's
 * source and wait event. It records them as a named result only when the unit accepted the root.
 * The AI path only marks its unit as rooted, without a turn count.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectRootUnit : FSimEffect
    {
        #region Members

        public override string ValueString { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "RootUnit: Value=" + ValueString + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            ValueString = "";
        }

        /// <summary>
        /// Marks this effect type as rooting, in the same way GetDoesPoison marks the poison
        /// effect.
        /// </summary>
        public override bool GetDoesRoot()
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

            FSimEffectRootUnit rootEffect = (FSimEffectRootUnit)effect;
            rootEffect.ValueString = ValueString;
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
            if(validValue == false)
            {
                return false;
            }

            // A refused root does not fail the effect. It returns true without recording a result,
            // as the poison effect does.
            if(unit.SetRootTurns(value, true, true, parms.SourceID, WaitEvent) == false)
            {
                return true;
            }

            if (string.IsNullOrEmpty(Name) == false)
            {
                // RootTurns is stored as text under the effect's name, so a Name of Snare gives
                // the key Snare.RootTurns.
                parms.AddResult(Name + ".RootTurns", unit.SimID, value.ToString());
            }

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            unit.Rooted = true;

            return true;
        }

        #endregion FSimEffect
    }
}
