/*
 * Lists the outcomes of checking whether a card can be played. Fail is zero, so a default value
 * reads as failure, and Success is the only non-failure member.
 */
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
    [SaveEnum]
    public enum CanPlayCardResults
    {
        Fail = 0,
        FailInvalidPlayer,
        FailCost,
        FailPop,
        FailNotInHand,
        FailNotInPowers,
        FailPassivePower,
        FailNotTurn,
        FailInvalidTarget,
        FailInvalidTargetUnit,
        FailInvalidTargetRow,
        FailInvalidTargetTile,
        FailInvalidTargetUnitIsVeiled,
        FailAlreadyPlayedPower,
        FailCouldNotFindTargets,
        FailNoSession,
        Success
    }
}
