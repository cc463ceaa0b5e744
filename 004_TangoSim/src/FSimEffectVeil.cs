/*
 * Spell effect that sets a unit's Veil flag to a configured value, the same way on live and AI
 * units. Veil defaults to true and can be overridden by the Veil XML attribute.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectVeil : FSimEffect
    {
        #region Property
        public bool Veil { get; protected set; }
        #endregion

        public override string ToString()
        {
            return "Veil: Veil=" + Veil + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
            Veil = true;
        }

        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;

            Veil = root.GetAttrib("Veil", Veil);

            return true;
        }

        #region Copy & Serialization
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectVeil e = (FSimEffectVeil)effect;
            e.Veil = Veil;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            writer.Write(Veil);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            // Read unconditionally, at the same position SaveInternal writes it.
            Veil = reader.ReadBool();
        }
        #endregion

        #region Application
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // Assigns rather than toggles, so applying the effect twice leaves the same state.
            unit.Veil = Veil;
            return true;
        }

        // AI Secondary

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            unit.Veil = Veil;
            return true;
        }
        #endregion
    }
}
