/*
 * Fires after TriggerHint reports a hero attacking a target closer than its minimum range, and
 * puts that hero's visible name into the localized hint text. TriggerHint stores the vis unit, its
 * name and a flag. Evaluate needs only the flag, while Validate also rejects the hint if the
 * stored unit is missing or KO'd. The name is copied at trigger time, so the message and debug log
 * keep it even if the unit changes afterwards. Clear and NotifyFailedToQueue reset all three.
 */
using TangoSim;
using UnityEngine;
using TangoMeta;

public class FDynamicHint_TooCloseToAttack : FDynamicHint
{
    protected bool mAtkDistLessThanMinRange = false;
    protected FVisUnit mInitiatedUnit = null;
    /// <summary>
    /// Held separately from the unit so the message text does not depend on the unit at display
    /// time.
    /// </summary>
    protected string mInitiatedUnitName = string.Empty;
    
    public FDynamicHint_TooCloseToAttack(string name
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

        if ( !mAtkDistLessThanMinRange )
        {
            return false;
        }

        mDebugLog += "Hero '" + mInitiatedUnitName + "' attempt to attack adjacent target at step:" + mVisWorld.SimWorld.StepNumber;
        return true; 
    }
    
    public override bool Validate()
    {
        if (!base.Validate())
        {
           return false;
        }

        if ( mInitiatedUnit == null )
        {
            mDebugLog += "Not valid due to initiated unit became null.";
            return false; 
        }

        if ( mInitiatedUnit != null && mInitiatedUnit.IsKO )
        {
            mDebugLog += "Not valid due to initiated unit is KO'd."; 
            return false; 
        }

        return  true; 
    }

    public override string GetLocHintMessage()
    {
        // The key is the hint's Name between "DynamicHint." and ".Desc", and the stored unit name
        // is the single format argument.
        string strLoc = FLoc.Format("DynamicHint." + this.Name + ".Desc", mInitiatedUnitName);
        return strLoc;
    }

    public override void Clear()
    {
        base.Clear(); 
        mAtkDistLessThanMinRange = false; 
        mInitiatedUnitName = string.Empty;
        mInitiatedUnit = null;
    }
    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mAtkDistLessThanMinRange = false;
        mInitiatedUnitName = string.Empty;
        mInitiatedUnit = null;
    }

    public bool TriggerHint (FVisUnit unit)
    {
        // A null unit leaves any earlier trigger state unchanged.
        if (unit != null )
        {
            mAtkDistLessThanMinRange = true;
            mInitiatedUnitName = unit.VisibleName;
            mInitiatedUnit = unit;
            return true;
        }
        else
        {
            mDebugLog += "Triggered failed due to initiate unit is null.";
            return false; 
        }
    }

}
