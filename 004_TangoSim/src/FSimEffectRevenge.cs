/*
 * Defines an effect that sets whether a unit can take revenge. The CanRevenge setting is read from
 * XML and copied and saved with the effect. Both the live and the AI apply hooks copy it onto the
 * unit unchanged.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectRevenge : FSimEffect
    {
        #region Members

        public bool CanRevenge { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "Revenge: CanRevenge=" + CanRevenge + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            // Defaults to true, so an element without a CanRevenge attribute enables revenge.
            // Turning it off needs CanRevenge="false".
            CanRevenge = true;
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            CanRevenge = root.GetAttrib("CanRevenge", CanRevenge);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectRevenge revengeEffect = (FSimEffectRevenge)effect;
            revengeEffect.CanRevenge = CanRevenge;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(CanRevenge);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            CanRevenge = reader.ReadBool();
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // The flag is overwritten rather than combined, so the last Revenge effect applied
            // decides the unit's state.
            unit.CanRevenge = CanRevenge;

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            unit.CanRevenge = CanRevenge;

            return true;
        }

        #endregion FSimEffect
    }
}
