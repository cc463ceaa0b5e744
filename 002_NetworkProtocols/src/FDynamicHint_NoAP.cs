/*
 * Fires once TriggerHint reports an attempt to act with a hero that has no action points, a flag
 * that is the only check after the base one and stays set until Clear or NotifyFailedToQueue
 * resets it.
 */
using TangoSim;
using UnityEngine;

public class FDynamicHint_NoAP : FDynamicHint
{
    protected bool mTriedToMoveWithoutAP = false;
   
    public FDynamicHint_NoAP(string name
        , string clientActionName
        , FVisWorld visWorld
        , bool onlyShowOnce = true
        , bool ignoreHintBandwidthCheck = false
        , FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
        : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel)
    {
    }

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        if ( !mTriedToMoveWithoutAP )
        {
            return false;
        }

        mDebugLog += "Attempt to act a hero without AP at step:" + mVisWorld.SimWorld.StepNumber;
        return true;
    }

    public override void Clear()
    {
        base.Clear(); 
        mTriedToMoveWithoutAP = false;
    }
    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mTriedToMoveWithoutAP = false;
    }

    public void TriggerHint ()
    {
        // No hero or step is stored, so the debug line in Evaluate reports the step at which
        // evaluation succeeds, not the step of the attempt.
        this.mTriedToMoveWithoutAP = true; 
    }
}
