/*
 * Binds the SimInt effect to cards. The live path runs the shared Apply with the card's world and
 * ID. The AI path evaluates the value with AIGetValueAsInt and lets the AI card apply the op by
 * property name. It then publishes the same initial, final and delta results under the card's ID.
 */
using System;

namespace TangoSim {
    public class FSimEffectSimIntCard : FSimEffectSimInt<FSimCard> {
        public override bool ApplyCard(FSimCard card, FSimEffectInstance sei, FSimTargetData parms) {
            int finalValue = 0;
            // The final value is discarded; only success matters here.
            if (!Apply(card, card.SimWorld, card.SimID, sei, parms, out finalValue))
                return false;
            return true;
        }

        public override bool AIApplyCard(FSimAICard card, FSimAIWorld world, FSimTargetData parms) {
            bool didParse;
            int amount = this.AIGetValueAsInt(world, parms, ValueString, out didParse);
            if (!didParse) return false;

            int initialAmount;
            int finalAmount;
            if (!card.ApplySimInt(PropertyName, amount, Op, out initialAmount, out finalAmount)) {
                return false;
            }

            if (!String.IsNullOrEmpty(Name))
            {
                parms.AddResult(Name + ".InitialValue", card.SimID, initialAmount.ToString());
                parms.AddResult(Name + ".FinalValue", card.SimID, finalAmount.ToString());
                parms.AddResult(Name + ".DeltaValue", card.SimID, (finalAmount - initialAmount).ToString());
            }

            return true;
        }
    }
}
