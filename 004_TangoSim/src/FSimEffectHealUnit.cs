/*
 * Defines an effect that heals a unit by an amount given as an expression or by the keyword
 * "Full". The live path passes the heal to the unit with its source IDs, then records the health
 * before and after as named results in the target data. The AI path does the same against the AI
 * unit and records results without a unit ID. Both paths refuse to heal a knocked-out unit unless
 * AllowIfKO is set.
 */
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    [SaveVersion(1)]
    public class FSimEffectHealUnit : FSimEffect
    {
        #region Members

        /// <summary>
        /// Holds either the literal "Full" or an expression for GetValueAsInt. LoadXml rejects an
        /// empty value.
        /// </summary>
        public override string ValueString { get; protected set; }

        public bool AllowOverHeal { get; protected set; }

        public bool AllowIfKO { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            return "HealUnit: Value=" + ValueString + ", AllowOverHeal=" + AllowOverHeal + ", AllowIfKO=" + AllowIfKO + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            ValueString = "";
            AllowOverHeal = false;
            // Healing a knocked-out unit is allowed unless the XML turns it off.
            AllowIfKO = true;
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            ValueString = root.GetAttrib("Value", ValueString);
            if(string.IsNullOrEmpty(ValueString))
            {
                FSim.Error("No value specified for effect: " + Name);
                return false;
            }

            AllowOverHeal = root.GetAttrib("AllowOverHeal", AllowOverHeal);
            AllowIfKO = root.GetAttrib("AllowIfKO", AllowIfKO);

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectHealUnit healEffect = (FSimEffectHealUnit)effect;
            healEffect.ValueString = ValueString;
            healEffect.AllowOverHeal = AllowOverHeal;
            healEffect.AllowIfKO = AllowIfKO;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(ValueString);
            writer.Write(AllowOverHeal);
            writer.Write(AllowIfKO);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            int version = reader.GetVersion(typeof(FSimEffectHealUnit));

            ValueString = reader.ReadString();
            AllowOverHeal = reader.ReadBool();
            // Saves before version 1 have no AllowIfKO field, so they get the Init default of
            // true.
            if(version >= 1)
            {
                AllowIfKO = reader.ReadBool();
            }
            else
            {
                AllowIfKO = true;
            }
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            if (unit.IsKO && AllowIfKO == false)
            {
                return false;
            }

            // Computed by the base class from the unit and the target data, then forwarded to
            // TakeHeal.
            bool pokeOtherPeople = ShouldSummonSensitiveChangeEventsBeSent(unit, parms);

            int oldHealth = unit.Hitpoints;
            // "Full" heals the missing amount: with MaximumHitpoints 10 and 4 hitpoints the heal
            // is 6. Overheal is passed as false here whatever AllowOverHeal says.
            if (ValueString == "Full")
            {
                unit.TakeHeal(unit.MaximumHitpoints.Value - oldHealth, parms.SourceID, parms.SecondarySourceID, false, pokeOtherPeople, WaitEvent, false);
            }
            else
            {
                bool valueValid = true;
                int value = GetValueAsInt(unit.SimWorld, parms, ValueString, unit.SimID, out valueValid);
                unit.TakeHeal(value, parms.SourceID, parms.SecondarySourceID, AllowOverHeal, pokeOtherPeople, WaitEvent, false);
            }

            // The heal amount is measured from Hitpoints before and after, so it reflects what
            // TakeHeal actually changed rather than the requested value.
            int newHealth = unit.Hitpoints;
            int healAmount = newHealth - oldHealth;
            // Results are recorded only for named effects. HealValue and TotalHealValue get the
            // same number from this single heal, so going from 4 to 10 records 6 for both.
            if(string.IsNullOrEmpty(Name) == false)
            {
                parms.AddResult(Name + ".InitialHealth", unit.SimID, oldHealth.ToString());
                parms.AddResult(Name + ".FinalHealth", unit.SimID, newHealth.ToString());
                parms.AddResult(Name + ".HealValue", unit.SimID, healAmount.ToString());
                parms.AddResult(Name + ".TotalHealValue", unit.SimID, healAmount.ToString());
            }

            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            if (unit.KO && AllowIfKO == false)
            {
                return false;
            }

            int oldHealth = unit.Health;
            if (ValueString == "Full")
            {
                unit.TakeHeal(world, unit.MaxHealth - oldHealth);
            }
            else
            {
                bool valueValid = true;
                int value = AIGetValueAsInt(world, parms, ValueString, out valueValid);
                // An invalid value skips the heal, so the results then show a change of 0.
                if (valueValid == true)
                {
                    unit.TakeHeal(world, value);
                }
            }

            int newHealth = unit.Health;
            int healAmount = newHealth - oldHealth;
            if (string.IsNullOrEmpty(Name) == false)
            {
                // Results here carry FSimID.Invalid instead of a unit ID.
                parms.AddResult(Name + ".InitialHealth", FSimID.Invalid, oldHealth.ToString());
                parms.AddResult(Name + ".FinalHealth", FSimID.Invalid, newHealth.ToString());
                parms.AddResult(Name + ".HealValue", FSimID.Invalid, healAmount.ToString());
                parms.AddResult(Name + ".TotalHealValue", FSimID.Invalid, healAmount.ToString());
            }

            return true;
        }

        #endregion FSimEffect
    }
}
