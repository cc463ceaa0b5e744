/*
 * Shows a hint the first time a summon column unlocks in this map, for players at level 5 or lower
 * in PvP or practice games. TriggerHint sets mSummonColumnExpanded only on its first call for this
 * instance, guarded by mIsFirstOneInThisMap. Evaluate consumes the flag when it returns true, so
 * one trigger gives at most one true result. Clear drops a pending flag but does not re-arm the
 * first-call guard.
 */
using TangoSim;
using UnityEngine;

public class FDynamicHint_SummonExpansion : FDynamicHint
{
    protected bool mSummonColumnExpanded = false; //visual effect when summon column got unlocked
    protected bool mPassedEvalAlready = false;
    protected bool mIsFirstOneInThisMap = true;
    
    public FDynamicHint_SummonExpansion(string name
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
        if ( !base.Evaluate())
        {
            return false; 
        }
        
        if ( mPassedEvalAlready )
        {
            return false; 
        }

        // The game is rejected only when it is not PvP, a solo page exists and it is not a
        // practice game; a non-PvP game with a null PageSolo still passes.
        if (!mVisWorld.SimWorld.IsPlayerVsPlayerGame() && FApp.HUD.PageSolo != null && !FApp.HUD.PageSolo.IsInPracticeGame)
        {
            return false;//only works on PVP OR solo tutorial games (battle ground games solo tutorial skip this because we need our custom script visual to pop up
        }

        if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel > 5)
        {
            return false;
        }

        if (!mSummonColumnExpanded )
        {
            return false; 
        }
        // Resetting before returning true makes the next Evaluate stop at the check above.
        mSummonColumnExpanded = false;

        mDebugLog += "First summon column unlocked at step:" + mVisWorld.SimWorld.StepNumber;
        return true;
    }

    public void TriggerHint ()
    {
        // Later calls do nothing, even after Clear, because the guard is never set back to true.
        if (this.mIsFirstOneInThisMap)
        {
            mSummonColumnExpanded = true;
            this.mIsFirstOneInThisMap = false; 
        }
    }

    public override void Clear()
    {
        base.Clear();
        mSummonColumnExpanded = false; 
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mPassedEvalAlready = false;
        mSummonColumnExpanded = false;
    }
}
