/*
 * Remembers a gear card the player failed to equip, passed in through TriggerHint, and fires while
 * that same card is still in the control player's hand. Evaluate returns false without dropping
 * the card when it is not in hand, so the check repeats on later steps. Validate checks the card
 * again before the hint is used. Clear and NotifyFailedToQueue forget both the card and the flag.
 */
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_GearType : FDynamicHint
{
    protected bool mFailedToEquipGear = false;
    protected FSimCard mEquipCard = null;
    
    public FDynamicHint_GearType(string name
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
        // The flag and hand membership are both required; once the card leaves the hand, Evaluate
        // keeps returning false but the recorded card stays until it is cleared.
        if (mFailedToEquipGear && mVisWorld.ControlPlayer.Piles.Hand.Contains(mEquipCard))//the player failed to equip gears at his turn but got the chance (i.e card still in hand)
        {
            mDebugLog += "Attempt to equip gear card '" + mEquipCard.ProtoCardName + "' at step:" + mVisWorld.SimWorld.StepNumber + "\n";        
            return true;
        }

        return false;//in order to re-eval each step if the gear card could be in hand by the next step
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        // A null card is refused here before the hand lookup, since there would be nothing to
        // point the player at.
        if (mEquipCard == null)
        {
            mDebugLog += "Not valid due to gear card is null at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        if (!mVisWorld.ControlPlayer.Piles.Hand.Contains(mEquipCard))
        {
            mDebugLog += "Not valid due to equip card '" + mEquipCard.ProtoCardName + "' is not in hand at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }

    public bool TriggerHint (FSimCard equipCard)
    {
        // A card without a ProtoCard cannot be tag-checked, so it is rejected and any earlier
        // recorded card and flag stay as they were.
        if (equipCard.ProtoCard == null)
        {
            mDebugLog += "Can't find protoCard of the equip card.";
            return false; 
        }
        
        // Only cards tagged GearCard are accepted; on rejection the previous state is likewise
        // kept.
        if (equipCard.ProtoCard != null && equipCard.ProtoCard.IsTag("GearCard") == false)
        {
            mDebugLog += "Card is not an equip card.";
            return false;
        }
            
        mEquipCard = equipCard;
        this.mFailedToEquipGear = true;
        
        return true; 
    }

    public override void Clear()
    {
        base.Clear(); 
        mEquipCard = null;
        this.mFailedToEquipGear = false;
    }
    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mEquipCard = null;
        this.mFailedToEquipGear = false;
    }
}
