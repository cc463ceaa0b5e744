using System.Linq;
using TangoSim;
using UnityEngine;

/// <summary>
/// Tip for a player who leaves the highlighted end turn button unpressed for 15 seconds. Not used
/// in player versus player games.
/// </summary>
public class FDynamicHint_EndTurnButton : FDynamicHint
{    
    protected float mTimer;      // how long the hint has been signaled for
    /// <summary>
    /// -1 means no signal. While the signal's step matches the current step, the timer runs.
    /// </summary>
    protected int mSignaledSimStep = -1; // sim step when end turn has been signaled
        
    public FDynamicHint_EndTurnButton(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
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

        if (mVisWorld.SimWorld.IsPlayerVsPlayerGame())
            return false;

        // eligible condition to proces this hint
        if (mSignaledSimStep == mVisWorld.SimWorld.StepNumber)
        {
            // This only grows while the sim step stays the one recorded by TriggerHint. Any sim
            // change clears the signal, so TriggerHint must be called again.
            mTimer += Time.deltaTime;
        } else
        {
            mTimer = 0.0f;
            mSignaledSimStep = -1;
        }

        // end condition
        if (mTimer < 15f)
            return false;

        mDebugLog += "Player hasn't noticed end turn button highlighted for more than 15 seconds at step:" + mVisWorld.SimWorld.StepNumber + "\n";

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

        return true;
    }

    public override void Clear()
    {
        base.Clear();

        mTimer = 0f;
        mSignaledSimStep = -1;
    }

    // instead of root level validation, this user action based hint uses messaging from code that handles triggering the hint queueing flow
    // The messaging based approach allows better capture of end of turn behavior combining multiple systems, including tutorial system    
    public void TriggerHint()
    {
        mSignaledSimStep = mVisWorld.SimWorld.StepNumber;
    }
}
