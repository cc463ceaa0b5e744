/*
 * Clamps a unit's hitpoints down to its current maximum. Units at or below the maximum are left
 * alone, and the effect always reports success.
 */
using BXPCoreUtil;
using System.Xml;

namespace TangoSim {
    public class FSimEffectBoundHealthUnit : FSimEffect {
        public override string ToString() {
            return "BoundHealthUnit: " + base.ToString();
        }

        public override void Init() {
            base.Init();
        }

        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) return false;

            return true;
        }

        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
        }

        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            // This lowers hitpoints only. A maximum that has just been reduced, for example from
            // 10 to 8, brings a unit at 10 down to 8.
            if (unit.Hitpoints > unit.MaximumHitpoints.Value) {
                unit.SetHitpoints(unit.MaximumHitpoints.Value, parms.SourceID, parms.SecondarySourceID,
                    true, false, 0, 0, true, null, true, "", false);
            }

            return true;
        }
    }
}
