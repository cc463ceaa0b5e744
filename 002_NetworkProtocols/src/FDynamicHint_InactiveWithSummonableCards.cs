/*
 * Raises a hint when the controlling player stays idle for 30 seconds on their turn while holding
 * a summon card they can afford. Evaluate adds frame time to mInactiveTime only while the
 * inherited mLastUpdateSimStep equals the current sim step and such a card is in hand, and resets
 * it otherwise. Validate repeats the turn, card and step checks before the hint is shown, and
 * Clear zeroes the timer.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_InactiveWithSummonableCards : FDynamicHint
{
    protected float mInactiveTime;

    public FDynamicHint_InactiveWithSummonableCards(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
            return false;

        // A card counts if it is tagged SummonCard, is not a BuildingCard and costs no more than
        // current Mana. Example: with 4 mana a cost-4 summon card counts and a cost-5 one does
        // not.
        List<FSimCard> playableSummonCards = mVisWorld.ControlPlayer.Piles.Hand.Where(c => c.ProtoCard.IsTag("SummonCard") && !c.ProtoCard.IsTag("BuildingCard") && c.GetCost() <= mVisWorld.ControlPlayer.Mana).ToList();

        // effective condition for this hint
        if (mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber && playableSummonCards.Count > 0)
            mInactiveTime += Time.deltaTime;
        else
            mInactiveTime = 0f;

        if (mInactiveTime < 30f)
            return false;

        mDebugLog += "Player has been inactive for 30 seconds with hero cards they can summon at step:" + mVisWorld.SimWorld.StepNumber + "\n";

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate()) // The default validation checks general rules
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
        {
            mDebugLog += "Not valid due to not control player's turn at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        List<FSimCard> playableSummonCards = mVisWorld.ControlPlayer.Piles.Hand.Where(c => c.ProtoCard.IsTag("SummonCard") && !c.ProtoCard.IsTag("BuildingCard") && c.GetCost() <= mVisWorld.ControlPlayer.Mana).ToList();

        if (playableSummonCards.Count == 0)
        {
            mDebugLog += "Not valid due to number of summonable cards is 0 at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        // This is the same step test that resets the timer in Evaluate, so a changed step fails
        // validation.
        if (mLastUpdateSimStep != mVisWorld.SimWorld.StepNumber)
        {
            mDebugLog += "Not valid due to simStep changes at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }

    public override void Clear()
    {
        base.Clear();

        mInactiveTime = 0f;
    }
}
