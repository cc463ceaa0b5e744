/*
 * Binds the SimInt effect to units and adds unit-only rules. The live path passes WaitEvent to
 * Apply, and the AI path passes two duration flags derived from the apply and unapply types. Two
 * queries report rend and AI predictability.
 */
using System;

namespace TangoSim {
    public class FSimEffectSimIntUnit : FSimEffectSimInt<FSimUnit> {
        /// <summary>
        /// True only when the effect sets MaximumArmor to the literal text "0"; a value that merely
        /// evaluates to zero does not count.
        /// </summary>
        public override bool GetDoesRend() {
            if (PropertyName == "MaximumArmor" && Op == Ops.Set && ValueString == "0") {
                return true;
            }
            return false;
        }

        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) {
            int finalValue = 0;
            if (!Apply(unit, unit.SimWorld, unit.SimID, sei, parms, out finalValue, WaitEvent))
                return false;
            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) {
            bool didParse;
            int amount = this.AIGetValueAsInt(world, parms, ValueString, out didParse);
            if (!didParse) return false;

            // The AI unit learns whether the effect applies once or persists, and whether it
            // outlasts the end of the turn.
            bool appliesOnceOrPersists = ApplyType == ApplyTypes.Once || ApplyType == ApplyTypes.Persist;
            bool outlastsTurnEnd = UnapplyType != ApplyTypes.TurnEnd;

            int initialAmount;
            int finalAmount;
            if (!unit.ApplySimInt(PropertyName, amount, Op, appliesOnceOrPersists, outlastsTurnEnd, out initialAmount, out finalAmount)) {
                return false;
            }

            if (!String.IsNullOrEmpty(Name))
            {
                parms.AddResult(Name + ".InitialValue", unit.SimID, initialAmount.ToString());
                parms.AddResult(Name + ".FinalValue", unit.SimID, finalAmount.ToString());
                parms.AddResult(Name + ".DeltaValue", unit.SimID, (finalAmount - initialAmount).ToString());
            }

            return true;
        }

        /// <summary>
        /// Reports false when the first recipient tag or the value text starts with "Random", and
        /// true otherwise.
        /// </summary>
        public override bool AIPredictable() {
            if (RecipientTags.Count > 0 && RecipientTags[0].StartsWith("Random")) {
                return false;
            }
            if (ValueString.StartsWith("Random")) {
                return false;
            }
            return true;
        }
    }
}
