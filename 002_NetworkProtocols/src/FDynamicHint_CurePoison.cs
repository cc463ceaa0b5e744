/*
 * Raises a hint when the control player could have cured a poisoned hero with the medic power card
 * but the moment has passed. On each new sim step of the control player's turn, Evaluate works out
 * whether the card is unplayed, affordable, and a poisoned hero is at full hitpoints, stores the
 * answer, and returns false. The hint can fire only on a later call that reads the stored answer.
 * Validate keeps the hint only while a living hero is still poisoned.
 */
using System.Linq;
using System.Collections.Generic;
using TangoSim;

public class FDynamicHint_CurePoison : FDynamicHint
{
    protected bool mCouldUseMedicHousePower = false;

    public FDynamicHint_CurePoison(
        string name,
        string clientActionName,
        FVisWorld visWorld,
        bool onlyShowOnce = true,
        bool ignoreHintBandwidthCheck = false,
        FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular )
            : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel) {}

    protected FSimCard mMedicPowerCard {
        get {
            // Searched anew on every access. It is null when the player has no such power card,
            // which stops Evaluate early.
            return mVisWorld.ControlPlayer.Piles.Powers.Find(c => c.ProtoCard != null && c.ProtoCard.DBID == 5); // medic
        }
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        if (mMedicPowerCard == null)
        {
            return false;
        }
        // The stored answer comes from the last step evaluated during the control player's turn;
        // the checks below read that answer when this branch is not taken.
        if (mVisWorld.IsControlPlayersTurn() && mLastUpdateSimStep != mVisWorld.SimWorld.StepNumber)
        {
            // Only heroes at full hitpoints count, so a poisoned hero that has already taken
            // damage does not enable the hint.
            List<FSimUnit> heroPoisonedNotDamaged = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsPoisoned && u.MaximumHitpoints.Value == u.Hitpoints).ToList();
            mCouldUseMedicHousePower = !mVisWorld.ControlPlayer.Piles.HasPlayedPower(mMedicPowerCard.ID) && mVisWorld.ControlPlayer.Mana >= mMedicPowerCard.GetCost() 
                        && heroPoisonedNotDamaged.Count > 0;
            return false;
        }

        if (mLastUpdateTurn == mVisWorld.SimWorld.TurnCount)
        {
            return false;
        }
        if (!mCouldUseMedicHousePower)
        {
            return false;
        }

        mDebugLog += "Player could use house power medic to cure the poisoned hero before their turn over at step:" + mVisWorld.SimWorld.StepNumber + "\n";

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        // Unlike Evaluate, this check ignores hitpoints but excludes knocked-out heroes.
        List<FSimUnit> heroPoisonedAlive = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.IsPoisoned && !u.IsKO).ToList();
        if (heroPoisonedAlive.Count == 0)
        {
            mDebugLog += "Not valid due to number of alive poisoned hero = 0 at step:" + mVisWorld.SimWorld.StepNumber + "\n";
            return false;
        }

        return true;
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();

        mCouldUseMedicHousePower = false;
    }

    public override void Clear()
    {
        base.Clear();

        mCouldUseMedicHousePower = false;
    }
}
