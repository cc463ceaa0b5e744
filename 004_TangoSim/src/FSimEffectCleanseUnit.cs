/*
 * Defines an effect with no settings of its own that cleanses a unit. The live simulation and the
 * AI simulation each make one call on the unit. Loading, saving and printing all come from the
 * base effect.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectCleanseUnit : FSimEffect
    {
        #region FSimEffect

        public override string ToString()
        {
            return "CleaseUnit: " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            return true;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // The live unit receives the target data and true. The AI path below calls Cleanse
            // with no arguments.
            unit.Cleanse(parms, true);

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            unit.Cleanse();

            return true;
        }

        #endregion FSimEffect
    }
}
