/*
 * Raises a hint when the control player's armored heroes have regained full armor after losing
 * some during the opponent's turn. While it is not the control player's turn, Evaluate records
 * once per sim step whether any living armored hero is below its maximum armor. On the control
 * player's turn it returns true if that flag is set and some living armored hero is back at full
 * armor. Clear and NotifyFailedToQueue drop the flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TangoSim;

public class FDynamicHint_ArmorRegen : FDynamicHint
{
    /// <summary>
    /// Written only while it is not the control player's turn; during the control player's turn it
    /// is read but not recomputed.
    /// </summary>
    protected bool mHasArmorHeroLostArmor = false;

    public FDynamicHint_ArmorRegen(
        string name,
        string clientActionName,
        FVisWorld visWorld,
        bool onlyShowOnce = true,
        bool ignoreHintBandwidthCheck = false,
        FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular )
            : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel) {}

    public override bool Evaluate()
    {
        if (!base.Evaluate())
        {
            return false;
        }

        if (!mVisWorld.IsControlPlayersTurn())
        {
            if (mLastUpdateSimStep != mVisWorld.SimWorld.StepNumber)
            {
                List<FSimUnit> heroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.MaximumArmor.Value > 0 && u.Armor < u.MaximumArmor.Value && !u.IsKO).ToList();
                mHasArmorHeroLostArmor = heroes.Count > 0;
            }
            return false;
        }

        // Skips a turn whose count matches mLastUpdateTurn, so the hint can be raised at most once
        // per turn count.
        if (mLastUpdateTurn == mVisWorld.SimWorld.TurnCount )
        {
            return false;
        }

        // don't show this hint once player's level is above 5
        if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel > 5)
        {
            return false;
        }

        if (!mHasArmorHeroLostArmor)
        {
            return false;
        }

        // Requires armor exactly equal to maximum armor; a hero only partly regenerated does not
        // count.
        List<FSimUnit> heroesWithArmor = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.MaximumArmor.Value > 0 && u.Armor == u.MaximumArmor.Value && !u.IsKO).ToList();
        if (heroesWithArmor.Count <= 0)
        {
            return false;
        }

        mDebugLog += heroesWithArmor.Count + " of player's armored hero restored their armor at step:" + mVisWorld.SimWorld.StepNumber + "\n";

        return true;
    }
    public override void Clear()
    {
        base.Clear();

        mHasArmorHeroLostArmor = false;
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        
        mHasArmorHeroLostArmor = false;
    }
}
