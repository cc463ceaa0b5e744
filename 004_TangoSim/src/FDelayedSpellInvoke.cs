/*
 * Holds the arguments for one spell cast so it can be run later on the unit given at construction.
 * SetSpellCall stores the caller's values and Invoke passes them unchanged to that unit's DoSpell,
 * so SetSpellCall must run before Invoke or DoSpell receives the unset fields.
 */
namespace TangoSim
{
    public class FDelayedSpellInvoke
    {
        #region Member Variables

        FSimUnit mInvokingUnit;

        FSimID mSourceID;
        FSimID mSecondarySourceID;
        FSimID mTargetID;

        FSimSpell mSpell;

        bool mCheckCanDo;
        bool mCheckActionPoints;
        bool mSendChangeEvents;

        FSimUnit mOnSummonUnitRestrictions;
        #endregion

        #region Methods

        public FDelayedSpellInvoke(FSimUnit invokingUnit)
        {
            mInvokingUnit = invokingUnit;
        }

        /// <summary>
        /// Each call replaces all stored arguments. The last two parameters default to sending
        /// change events and to no summon restriction.
        /// </summary>
        public void SetSpellCall(FSimID sourceID, FSimID secondarySourceID, FSimID targetID,
            FSimSpell spell, bool checkCanDo, bool checkActionPoints, bool sendChangeEvents = true, FSimUnit onSummonUnitRestrictions = null)
        {
            mSourceID = sourceID;
            mSecondarySourceID = secondarySourceID;
            mTargetID = targetID;
            mSpell = spell;
            mCheckCanDo = checkCanDo;
            mCheckActionPoints = checkActionPoints;
            mSendChangeEvents = sendChangeEvents;
            mOnSummonUnitRestrictions = onSummonUnitRestrictions;
        }

        public void Invoke()
        {
            mInvokingUnit.DoSpell(mSourceID, mSecondarySourceID, mTargetID, mSpell, 
                mCheckCanDo, mCheckActionPoints, mSendChangeEvents, mOnSummonUnitRestrictions);
        }

        #endregion
    }
}
