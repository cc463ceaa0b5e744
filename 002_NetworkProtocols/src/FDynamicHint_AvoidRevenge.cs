/*
 * Records an attacker and victim via TriggerHint after an attack drew a revenge strike, then on
 * the control player's turn checks whether any other living hero could hit that victim without
 * being answered. Evaluate returns true only when such a hero exists; otherwise it wipes the pair
 * and the debug log, so stale data cannot fire the hint later. Clear and NotifyFailedToQueue also
 * drop the pair.
 */
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_AvoidRevenge : FDynamicHint
{
    protected FSimUnit mAttacker = null;
    protected FSimUnit mVictim = null;
    
    public FDynamicHint_AvoidRevenge(string name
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

        if (!mVisWorld.IsControlPlayersTurn())
        {
            return false;
        }

        if (mAttacker == null || mVictim == null)
        {
            return false;
        }
        
        bool canAttackOtherUnits = false;
        // The original attacker is excluded by ID, and KO'd heroes are excluded, so only a
        // different hero that can still act is suggested.
        var canActHeroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && u.ID != mAttacker.ID);
        foreach (FSimUnit hero in canActHeroes)
        {
            int distToVictim = hero.DistanceToTile(mVictim.Position);
            // Both range bounds are inclusive: with minimum 2 and maximum 4, distances 2 through 4
            // pass and distance 1 fails.
            bool inRange = hero.GetDamageMinimumRange() <= distToVictim && distToVictim <= hero.GetDamageMaximumRange();
            string invalidReason = string.Empty;
            // The victim is the caster here and the hero is the target, so a null spell means the
            // victim has nothing to answer that hero with from their current tiles.
            FSimSpell validAtkSpell = mVictim.FindSpell(mVictim.Position, hero, hero.Position, false, out invalidReason);
            if (inRange && null == validAtkSpell)
            {
                mDebugLog += "Hero '" + hero.ProtoUnit.Name + "' can attack victim '" + mVictim.ProtoUnit.Name + "' without getting revenged at step:" + mVisWorld.SimWorld.StepNumber + "\n";                
                canAttackOtherUnits = true;
            }
        }

        // After the pair is wiped, every later Evaluate stops at the null check until TriggerHint
        // records a new attack.
        if (!canAttackOtherUnits)
        {
            mDebugLog = string.Empty;

            this.mAttacker = null;
            this.mVictim = null;
            return false;
        }

        return true;
    }
    
    public override bool Validate()
    {
        return base.Validate();
    }

    public void TriggerHint(FVisUnit attacker, FVisUnit victim)
    {
        mAttacker = attacker.SimUnit;
        mVictim = victim.SimUnit;
        // If either vis unit has no SimUnit, Clear runs so that a half-set pair never reaches
        // Evaluate.
        if (mAttacker != null && mVictim != null)
        {
            mDebugLog += "'" + mAttacker.ProtoUnit.Name + "' triggered a revenge attack from '" + mVictim.ProtoUnit.Name + "' at step:" + mVisWorld.SimWorld.StepNumber + "\n";
        }
        else
        {
            Clear();
        }
    }

    public override void Clear()
    {
        base.Clear();
        mAttacker = null;
        mVictim = null;
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mAttacker = null;
        mVictim = null;
    }
}
