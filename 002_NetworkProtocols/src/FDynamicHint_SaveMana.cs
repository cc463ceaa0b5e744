using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;

/// <summary>
/// Tip for holding an expensive summon card for two turns in a row without enough mana to play it.
/// </summary>
public class FDynamicHint_SaveMana : FDynamicHint
{
    // Time being we should exclude summon cards with cost 5+
    // Each staff summon card in hand cost 4-5
    // Hand card can at best have just one card at 6+ cost
    // even if they can play the "small" summon cards, a 7+ card has diverse benefit compared to animals
    // It's annoying when the hint triggers on every card play                

    // mHasExpensiveCardRoundCount indicates for how many rounds the player has an expensive card in hand but can't play it
    protected int mHasExpensiveCardRoundCount = 0;
    /// <summary>
    /// Cards in hand at the last reset. A card only counts once it has been in hand since that
    /// snapshot, so a card drawn this turn never counts.
    /// </summary>
    protected List<FSimCard> mExpensiveCardFromPrevRound = new List<FSimCard>();

    public FDynamicHint_SaveMana(string name, string clientActionName, FVisWorld visWorld, bool onlyShowOnce = true, bool ignoreHintBandwidthCheck = false, FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular)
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
        if (mVisWorld.SimWorld.TurnCount == mLastUpdateTurn)
            return false;

        // condition specific to this hint
        if (!mVisWorld.IsControlPlayersTurn())
            return false;

        // With heroes already at the population cap a summon could not be played anyway, so the
        // tip is skipped.
        if (mVisWorld.ControlPlayer.SearchableUnits.Count(u => u.IsTag("Hero")) >= mVisWorld.ControlPlayer.PopCap.Value)
            return false;

        bool hasExpensiveCardCannotPlay = HasExpensiveCardFromPrevRoundThatCannotPlay();
        if (hasExpensiveCardCannotPlay) // case when player has card in hand that they can't play
        {
            // Only counts turns this rule actually evaluates. Turns skipped by the checks above
            // neither add to the count nor reset it.
            mHasExpensiveCardRoundCount++;
            mDebugLog += "Round count " + mHasExpensiveCardRoundCount + "-> can't play expensive card at step:" + mVisWorld.SimWorld.StepNumber + "\n";
        }
        else
        {
            // Clearing the log here means a later trigger only shows lines from the current
            // unbroken run.
            mDebugLog = string.Empty;
            mHasExpensiveCardRoundCount = 0;
            RegenerateExpensiveCardInHandList();
        }

        // Example: the card is held at reset on turn 1, still unaffordable on turns 2 and 3, so
        // the count reaches 2 and the tip fires on turn 3.
        if (mHasExpensiveCardRoundCount < 2) // need to wait until after two complete rounds where this condition happens
            return false;

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        if (!HasExpensiveCardFromPrevRoundThatCannotPlay())
        {
            mDebugLog += "Not valid due to not have any expensive card from previous round that cannot play at step:" + mVisWorld.SimWorld.StepNumber;
            return false;
        }

        return true;
    }

    public override void Clear()
    {
        base.Clear();

        mHasExpensiveCardRoundCount = 0;
        mExpensiveCardFromPrevRound.Clear();
        mExpensiveCardFromPrevRound = new List<FSimCard>();
    }

    /// <summary>
    /// Leaving the count and snapshot alone lets the tip retry on a later turn without the wait
    /// starting over.
    /// </summary>
    public override void NotifyFailedToQueue()
    {
        // Don't clear anything, consistent with expensive card behavior
    }

    /// <summary>
    /// Cost and mana are read live, so a cost change or a mana gain during the turn can flip the
    /// result.
    /// </summary>
    protected bool HasExpensiveCardFromPrevRoundThatCannotPlay()
    {
        // pre-filter for simpler evaluation
        IEnumerable<FSimCard> hoardedExpensiveCards = mVisWorld.ControlPlayer.Piles.Hand.Where(c => {
            // Buildings are excluded, and the 6 cost threshold must match the one in
            // RegenerateExpensiveCardInHandList.
            return c.ProtoCard.IsTag("SummonCard") && !c.ProtoCard.IsTag("BuildingCard") && c.GetCost() >= 6;
        });
        foreach (var card in hoardedExpensiveCards)
        {
            // Matches on card identity, not card type. A duplicate copy drawn later is not in the
            // snapshot.
            if (mExpensiveCardFromPrevRound.Contains(card)) // only evaluate cards that are there from prev round
            {
                if (card.GetCost() > mVisWorld.ControlPlayer.Mana)
                    return true;
            }
        }

        return false;
    }

    // mExpensiveCardFromPrevRound should be an accurate list of all summon card in hand that costs 6 or more once evlaution finished
    protected void RegenerateExpensiveCardInHandList()
    {
        // pre-filter for simpler evaluation
        IEnumerable<FSimCard> hoardedExpensiveCards = mVisWorld.ControlPlayer.Piles.Hand.Where(c => {
            return c.ProtoCard.IsTag("SummonCard") && !c.ProtoCard.IsTag("BuildingCard") && c.GetCost() >= 6;
        });

        mExpensiveCardFromPrevRound.Clear();
        mExpensiveCardFromPrevRound = new List<FSimCard>(hoardedExpensiveCards);
    }
}
