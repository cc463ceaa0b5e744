/*
 * Raises a hint on the controlling player's turn when their mana is above what one turn grants,
 * unless the known player level is above 5. Evaluate returns early while TurnCount still equals
 * the inherited mLastUpdateTurn, so the mana check runs only once the turn counter has moved. With
 * no Validate override the base rules alone decide validity, and the message is a localized string
 * with no arguments.
 */
using System.Linq;
using System.Text;
using TangoSim;

public class FDynamicHint_ManaRollover : FDynamicHint
{
    public FDynamicHint_ManaRollover(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        // conditions to exclude from the hint
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel > 5) // excceded max level
            return false;

        // Optimization, don't run the check every frame unless sim changes
        if (mVisWorld.SimWorld.TurnCount == mLastUpdateTurn)
            return false;

        if (!mVisWorld.IsControlPlayersTurn())
            return false;

        // actual hint condition check
        bool mana = false;
        // Example: with ManaPerTurn 3, a Mana of 5 passes and a Mana of exactly 3 does not.
        if (mVisWorld.ControlPlayer.Mana > mVisWorld.ControlPlayer.ManaPerTurn.Value)
        {
            mana = true;
            mDebugLog += "Player has " + mVisWorld.ControlPlayer.Mana + " mana at beginning of their turn, more than mana gains per turn at step:" + mVisWorld.SimWorld.StepNumber;
        }
        if (!mana)
            return false;

        return true;
    }

    public override string GetLocHintMessage()
    {            
        string baseMessage = FLoc.GetString("DynamicHint." + Name + ".Desc");        
        return baseMessage;
    }
}
