/*
 * Raises a hint after the controlling player's turn when the mana they carry over plus one more
 * turn's gain would exceed ManaCap. Evaluate returns early while TurnCount equals the inherited
 * mLastUpdateTurn, and also while it is the controlling player's turn.
 */
using TangoSim;

public class FDynamicHint_WasteMana : FDynamicHint
{
    public FDynamicHint_WasteMana(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        // Optimization, don't run the check every frame unless sim changes
        if (mLastUpdateTurn == mVisWorld.SimWorld.TurnCount)
            return false;

        // condition specific to this hint        
        if (mVisWorld.IsControlPlayersTurn())
            return false;

        // Example: ManaCap 10 and ManaPerTurn 3 give a threshold of 7, so 8 mana left over fires
        // and 7 does not.
        if (mVisWorld.ControlPlayer.Mana <= mVisWorld.ControlPlayer.ManaCap.Value - mVisWorld.ControlVisPlayer.ManaPerTurn)
            return false;

        mDebugLog += "Player has '" + mVisWorld.ControlPlayer.Mana + "' left over to next turn at step:" + mVisWorld.SimWorld.StepNumber;
                
        return true;
    }

    public override string GetLocHintMessage()
    {
        string baseMessage = FLoc.Format("DynamicHint." + Name + ".Desc", mVisWorld.ControlPlayer.ManaCap.Value);
        return baseMessage;
    }
}
