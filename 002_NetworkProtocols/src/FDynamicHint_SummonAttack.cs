/*
 * Tracks which enemy units a hero summoned this round could attack during the control player's
 * turn, and fires on a later non-player step if none of them lost hit points or shield. On each
 * new step of the player's turn, every hero whose CreatedRoundNumber equals RoundCount is tested
 * against every enemy unit with FindSpell. Each attackable enemy is snapshotted once into
 * mEnemyUnitsPlayerCouldAttack. Outside that turn, HasEnemyUnitsLostHP compares the snapshots with
 * the live units: no loss makes Evaluate return true, while any loss empties the list so the hint
 * stays quiet. Clear and NotifyFailedToQueue also empty the list.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_SummonAttack : FDynamicHint
{
    /// <summary>
    /// Snapshots of the enemy units some summoned hero could hit, with at most one entry per unit
    /// ID.
    /// </summary>
    protected List<UnitInfo> mEnemyUnitsPlayerCouldAttack = new List<UnitInfo>();
    
    public FDynamicHint_SummonAttack(string name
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

        //only do the check done if we evaluate the world not for each single command
        if ( mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber )
        {
            return false;     
        }

        if (mVisWorld.IsControlPlayersTurn())//if summoned hero can attack some target at current turn but didn't
        {
            // With RoundCount 3, only heroes created in round 3 count; heroes summoned earlier are
            // ignored.
            List<FSimUnit> heroesSummonedAtCurrentRound = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && u.CreatedRoundNumber == mVisWorld.SimWorld.RoundCount).ToList();
            List<FSimUnit> enemyUnitsOnBoard = mVisWorld.EnemyPlayer.SearchableUnits;
            foreach (FSimUnit hero in heroesSummonedAtCurrentRound)
            {
                foreach (FSimUnit unit in enemyUnitsOnBoard)
                {
                    string invalidReason = string.Empty; 
                    // The hero is the caster here and the enemy is the target; a non-null spell
                    // marks the enemy as attackable from the hero's current tile.
                    FSimSpell atkSpell = hero.FindSpell(hero.Position, unit, unit.Position, true, out invalidReason);
                    if (atkSpell != null )//player can attack this unit
                    {
                        // FirstOrDefault yields default(UnitInfo) when no entry has this ID, so
                        // this branch adds only enemies that are not listed yet, and an enemy
                        // already listed keeps its first snapshot.
                        if (mEnemyUnitsPlayerCouldAttack.Where(eu => eu.ID == unit.ID).FirstOrDefault().Equals(default(UnitInfo)))
                        {
                            mEnemyUnitsPlayerCouldAttack.Add(new UnitInfo(unit));
                            mDebugLog += "Hero '" + hero.ProtoUnit.Name + "' can attack '" + unit.ProtoUnit.Name + "' on summoned turn at step:" + mVisWorld.SimWorld.StepNumber + "\n";
                        }
                        else
                        {
                            continue; 
                        }
                    }
                }
            }
        }
        else//if player didn't prove the hint is correctly applied, deactive it (after it has been evaled)
        {
            // An empty list means there was nothing to attack, so the enemy turn passes without
            // firing.
            if ( mEnemyUnitsPlayerCouldAttack.Count > 0 )
            {
                bool hasEnemyUnitsLostHP = HasEnemyUnitsLostHP();
                if (!hasEnemyUnitsLostHP)
                {
                    mDebugLog += "Player could but didn't attack enemy units in their summoned round.";
                    return true;
                }
                else
                {
                    // Once any loss is seen, the list is emptied and later enemy-turn steps return
                    // false until new snapshots are taken.
                    mEnemyUnitsPlayerCouldAttack.Clear();
                    mEnemyUnitsPlayerCouldAttack = new List<UnitInfo>(); 
                }
            }
        }

        return false;
    }

    public override void Clear()
    {
        base.Clear(); 
        mEnemyUnitsPlayerCouldAttack.Clear();
        mEnemyUnitsPlayerCouldAttack = new List<UnitInfo>();
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mEnemyUnitsPlayerCouldAttack.Clear();
        mEnemyUnitsPlayerCouldAttack = new List<UnitInfo>();
    }
    
    /// <summary>
    /// Returns true if any listed enemy lost hit points, lost its shield, or no longer appears
    /// among the enemy's units. A matched unit that lost hit points or its shield gets a fresh
    /// snapshot: an entry at 10 HP with the unit now at 7 returns true and is stored as 7. The loop
    /// does not stop at the first loss, so every entry is checked.
    /// </summary>
    protected bool HasEnemyUnitsLostHP()
    {
        List<FSimUnit> enemyUnitsOnBoard = mVisWorld.EnemyPlayer.SearchableUnits;
        bool hasUnitLostHP = false;
        for (int i = 0; i < mEnemyUnitsPlayerCouldAttack.Count; i++)
        {
            bool foundUnit = false;
            foreach (FSimUnit unit in enemyUnitsOnBoard)
            {
                if (mEnemyUnitsPlayerCouldAttack[i].ID == unit.ID)
                {
                    foundUnit = true;
                    //consider both HP and shield status
                    if (mEnemyUnitsPlayerCouldAttack[i].Hitpoints > unit.Hitpoints || (mEnemyUnitsPlayerCouldAttack[i].IsShielded && !unit.IsShielded))
                    {
                        hasUnitLostHP = true;
                        mEnemyUnitsPlayerCouldAttack[i] = new UnitInfo(unit);
                    }
                    // Only the first unit with a matching ID is checked.
                    break;
                }
            }
            // A listed unit missing from SearchableUnits is treated as damaged.
            if (!foundUnit)
            {
                hasUnitLostHP = true; 
            }
        }

        if (!hasUnitLostHP)
        {
            return false;
        }
        else
        {
            return true; 
        }
    }
    
}
