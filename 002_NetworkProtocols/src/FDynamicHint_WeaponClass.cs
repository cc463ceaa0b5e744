/*
 * Raises a hint when a gear card in the controlling player's hand can be played on one of their
 * living heroes, unless the known player level is above 5. RefreshGearCardAndHeroWithSameGearType
 * fills mGearCard and mHeroWithSameGear. Evaluate and Validate each recompute that pair, and
 * GetLocHintMessage turns it into localized text. Clear and NotifyFailedToQueue null both fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TangoSim;

public class FDynamicHint_WeaponClass : FDynamicHint
{
    protected FSimCard mGearCard;
    protected FSimUnit mHeroWithSameGear;

    public FDynamicHint_WeaponClass(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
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
        if (mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
            return false;

        // conditions to exclude from the hint
        if (!mVisWorld.IsControlPlayersTurn())
            return false;

        // A null PlayerMeta does not exclude the hint; only a known level above 5 does.
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel > 5) // excceded max level
            return false;

        // gear conditions
        RefreshGearCardAndHeroWithSameGearType();

        if (mGearCard == null || mHeroWithSameGear == null)
            return false;

        // The hero's display name comes from the localization key "ProtoCard.VisibleName.Summon"
        // plus the unit's proto name, the same key GetLocHintMessage uses.
        mDebugLog += "Player has weapon card '" + FLocUtil.VisibleName(mGearCard.ProtoCard) + "' they can play on friendly hero '" + FLoc.GetString("ProtoCard.VisibleName.Summon" + mHeroWithSameGear.ProtoUnit.Name) + "' at step:" + mVisWorld.SimWorld.StepNumber;

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        RefreshGearCardAndHeroWithSameGearType();

        if (mGearCard == null || mHeroWithSameGear == null)
        {
            mDebugLog += "Not valid due to can't find valid weapon cards or can't find valid target for the weapon card at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Expects both fields to be set, as they are after a Validate that returned true. The gear
    /// name and the hero name fill the format's two arguments.
    /// </summary>
    public override string GetLocHintMessage()
    {
        string gearName = FLocUtil.VisibleName(mGearCard.ProtoCard);
        string unitName = FLoc.GetString("ProtoCard.VisibleName.Summon" + mHeroWithSameGear.ProtoUnit.Name);

        string baseMessage = FLoc.Format("DynamicHint." + Name + ".Desc", gearName, unitName);
        return baseMessage;
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();

        mGearCard = null;
        mHeroWithSameGear = null;
    }

    public override void Clear()
    {
        base.Clear();

        mGearCard = null;
        mHeroWithSameGear = null;
    }

    protected void RefreshGearCardAndHeroWithSameGearType()
    {
        IEnumerable<FSimCard> gearCardsInHand = mVisWorld.ControlPlayer.Piles.Hand.Where(c => c.ProtoCard.IsTag("GearCard"));
        IEnumerable<FSimUnit> heroesOnBoard = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO);

        // Both fields are reset first, so they stay null when no pair passes.
        mGearCard = null;
        mHeroWithSameGear = null;

        // currently playable same type gear and hero pair in queue
        foreach (FSimCard card in gearCardsInHand)
        {
            foreach (FSimUnit unit in heroesOnBoard)
            {
                // Each pairing of a gear card and a living hero is tested the same way. Target
                // data takes the card's player as source, the card's proto name as spell key and
                // the hero as the only target, and CanPlayCard then rules on it.
                FSimTargetData cardData = new FSimTargetData();
                cardData.SourceID = card.Player.SimID;
                cardData.SpellKey = card.ProtoCardName;
                cardData.AddTarget(unit.SimID, mVisWorld.SimWorld);
                cardData.SecondarySourceID = FSimID.Invalid;
                CanPlayCardResults result = mVisWorld.ControlPlayer.CanPlayCard(FRandom.Generic, card, cardData, -1);
                // There is no break, so a later successful pair overwrites an earlier one.
                // Example: if gear A fits hero X and then hero Y in unit order, Y is kept.
                if (result == CanPlayCardResults.Success)
                {
                    mGearCard = card;
                    mHeroWithSameGear = unit;
                }
            }
        }
    }
}
