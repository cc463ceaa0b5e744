/*
 * Defines an effect that equips a named gear type on a unit. The GearType attribute is required: a
 * missing one logs an error and fails the load. In the live simulation the name "Default" restores
 * the unit's starting gear instead of equipping a gear type. The AI simulation instead looks the
 * name up as a gear prototype and equips that.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectEquipGear : FSimEffect
    {
        #region Members

        public string GearTypeName { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "EquipGear: GearType=" + GearTypeName + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            GearTypeName = "";
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            GearTypeName = root.GetAttrib("GearType", GearTypeName);
            if(string.IsNullOrEmpty(GearTypeName))
            {
                FSim.Error("No gear type specified for effect: " + Name);
                return false;
            }

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectEquipGear equipEffect = (FSimEffectEquipGear)effect;
            equipEffect.GearTypeName = GearTypeName;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(GearTypeName);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            GearTypeName = reader.ReadString();
        }

        /// <summary>
        /// Exposes the configured gear name to callers that ask which gear this effect equips.
        /// </summary>
        public override string GetEquipProtoGear()
        {
            return GearTypeName;
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // Any other name goes through EquipGear instead.
            if(GearTypeName == "Default") // HACK hard-coded
            {
                return unit.ReequipStartingGear(parms, true, false);
            }
            else
            {
                // EquipGear reports failure with a negative result, which makes the effect fail.
                if(unit.EquipGear(GearTypeName, false, parms, true, false) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            // An unknown gear name fails the effect without equipping anything. This includes
            // "Default" when no prototype has that name.
            FSimProtoGear protoGear = FSimProtoGearManager.GetProtoGear(GearTypeName);
            if(protoGear == null)
            {
                return false;
            }

            unit.EquipGear(protoGear, world, parms);

            return true;
        }

        #endregion FSimEffect
    }
}
