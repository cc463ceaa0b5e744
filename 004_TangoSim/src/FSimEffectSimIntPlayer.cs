/*
 * Binds the SimInt effect to players, mirroring the card version. The live path calls the shared
 * Apply with the player's world and ID. The AI path hands the evaluated amount and op to the AI
 * player's ApplySimInt.
 */
using System;

namespace TangoSim {
    public class FSimEffectSimIntPlayer : FSimEffectSimInt<FSimPlayer> {
        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms) {
            int finalValue = 0;
            if (!Apply(player, player.SimWorld, player.SimID, sei, parms, out finalValue))
                return false;
            return true;
        }

        public override bool AIApplyPlayer(FSimAIPlayer player, FSimAIWorld world, FSimTargetData parms) {
            bool didParse;
            int amount = this.AIGetValueAsInt(world, parms, ValueString, out didParse);
            if (!didParse) return false;

            int initialAmount;
            int finalAmount;
            if (!player.ApplySimInt(PropertyName, amount, Op, out initialAmount, out finalAmount)) {
                return false;
            }

            if (!String.IsNullOrEmpty(Name))
            {
                // Keys results by the SimID of the player that the AI player refers to through its
                // Player member.
                parms.AddResult(Name + ".InitialValue", player.Player.SimID, initialAmount.ToString());
                parms.AddResult(Name + ".FinalValue", player.Player.SimID, finalAmount.ToString());
                parms.AddResult(Name + ".DeltaValue", player.Player.SimID, (finalAmount - initialAmount).ToString());
            }

            return true;
        }
    }
}
