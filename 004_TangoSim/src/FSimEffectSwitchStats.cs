/*
 * Spell effect that carries no settings beyond the base effect. On a live unit it only queues a
 * stat-switch visual command; on an AI unit it changes nothing and reports success.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectSwitchStats : FSimEffect
    {
        public override string ToString()
        {
            return "SwitchStats: " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;
            
            
            return true;
        }

        #region Copy & Serialization
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            
        }
        #endregion

        #region Application
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // The only action is to queue an FVisCommandSwitchStats, built from the unit, on the
            // unit's world.
            FVisCommandSwitchStats visCommand = new FVisCommandSwitchStats(unit);
            unit.SimWorld.AddVisCommand(visCommand, false);
            return true;
        }

        // AI Secondary
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            // Always succeeds without touching the AI unit.
            return true;
        }
        #endregion
    }
}
