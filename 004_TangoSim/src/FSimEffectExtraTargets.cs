/*
 * Defines an effect that changes nothing when applied and adds no settings of its own. Every live
 * and AI apply hook returns success without touching its unit, card, player, world or tile, so
 * applying it always succeeds.
 */
namespace TangoSim
{
    public class FSimEffectExtraTargets : FSimEffect
    {
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            return true;
        }

        public override bool ApplyCard(FSimCard card, FSimEffectInstance sei, FSimTargetData parms)
        {
            return true;
        }

        public override bool ApplyWorld(FSimWorld world, FSimTargetData parms)
        {
            return true;
        }

        public override bool ApplyTile(FPoint2 tile, FSimPlayer sourceSimPlayer, FSimTargetData parms)
        {
            return true;
        }

        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms)
        {
            return true;
        }

        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            return true;
        }

        public override bool AIApplyCard(FSimAICard card, FSimAIWorld world, FSimTargetData parms)
        {
            return true;
        }

        public override bool AIApplyPlayer(FSimAIPlayer player, FSimAIWorld world, FSimTargetData parms)
        {
            return true;
        }

        public override bool AIApplyWorld(FSimAIWorld world, FSimTargetData parms)
        {
            return true;
        }

        public override bool AIApplyTile(FPoint2 tile, FSimAIWorld world, FSimTargetData parms)
        {
            return true;
        }

        /// <summary>
        /// Reports the effect as ignorable to the AI, consistent with its AI hooks doing nothing.
        /// </summary>
        public override bool AIIgnorable()
        {
            return true;
        }
    }
}
