/*
 * Raises a hint on the controlling player's turn in the overtime round when their hand holds a
 * card whose proto DBID is 466 or 474. Evaluate needs the player's turn, RoundCount equal to
 * OvertimeRound and at least one such card. Validate checks only the card count again, not the
 * turn or the round.
 */
using System;
using System.Linq;
using TangoSim;

public class FDynamicHint_Overtime : FDynamicHint
{    
    public FDynamicHint_Overtime(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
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

        // conditions to exclude from the hint
        if (mVisWorld.SimWorld.RoundCount != mVisWorld.SimWorld.OvertimeRound)
            return false;

        // Cards with a null ProtoCard are skipped rather than dereferenced. Only whether the count
        // is above zero matters, so one matching card is as good as several.
        int summonCardCount = mVisWorld.ControlPlayer.Piles.Hand.Count(c => c.ProtoCard != null && (c.ProtoCard.DBID == 466 || c.ProtoCard.DBID == 474));        
        if (summonCardCount == 0)
            return false;
         
        mDebugLog += "Player hit overtime at step:" + mVisWorld.SimWorld.StepNumber + "\n";

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate()) // The default validation checks general rules
        {
            return false;
        }

        int summonCardCount = mVisWorld.ControlPlayer.Piles.Hand.Count(c => c.ProtoCard != null && (c.ProtoCard.DBID == 466 || c.ProtoCard.DBID == 474));
        if (summonCardCount == 0)
        {
            mDebugLog += "Not valid due to number of sudden impact card is 0 at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }
}
