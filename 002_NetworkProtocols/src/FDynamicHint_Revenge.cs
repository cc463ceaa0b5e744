/*
 * Detects, in the first three rounds, that the control player lost a hero during their own turn
 * while an enemy hero took damage and survived. It keeps UnitInfo snapshots of both sides' living
 * heroes, taken at the last full comparison that did not fire. On each new step it compares live
 * units against them: fewer friendly heroes alive, together with any enemy hero that has lower hit
 * points and is not KO'd, makes Evaluate return true. When the comparison fails, both snapshots
 * are retaken and the debug log is emptied. Clear and NotifyFailedToQueue empty the snapshots, so
 * the next comparison only reseeds them.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

public class FDynamicHint_Revenge : FDynamicHint
{
    /// <summary>
    /// Snapshot of the control player's living heroes; an empty list means there is no baseline
    /// yet.
    /// </summary>
    protected List<UnitInfo> mHeroesAliveInPrevStep = new List<UnitInfo>();
    protected List<UnitInfo> mEnemyHeroesAliveInPrevStep = new List<UnitInfo>();
    
    public FDynamicHint_Revenge(string name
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

        // When the step number equals mLastUpdateSimStep, nothing is compared or snapshotted again
        // for that step.
        if ( mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber )
        {
            return false;
        }

        // From round 4 on, the hint never fires and the snapshots are no longer refreshed.
        if ( mVisWorld.SimWorld.RoundCount > 3 )
        {
            return false;
        }

        //only check during the turn of the player
        if ( !mVisWorld.IsControlPlayersTurn()) 
        {
            // Snapshots are only taken on this turn, so the first comparison of a new turn also
            // sees changes made during the enemy's turn.
            return false; 
        }

        //friendly hero has been killed, while a damaged enemy hero is still alive.
        bool friendlyHeroKilled = this.AnyFriendlyHeroGotKilled();
        // Both helpers run before the test, and each appends its own debug line when it finds
        // something.
        bool heroDamaged = this.AnyEnemyHeroGotDamagedButAlive();
        if ( friendlyHeroKilled && heroDamaged)
        {
            mDebugLog += "Friendly hero attack enemy hero and got killed, but enemy hero is still alive at step:" + mVisWorld.SimWorld.StepNumber;
            return true;
        }

        // Reseeding here makes the next step compare against this step's state.
        RegeneratedHeroesAliveLists();
        mDebugLog = string.Empty; 
        return false; 
    }

    protected void RegeneratedHeroesAliveLists ()
    {
        mHeroesAliveInPrevStep.Clear();
        mHeroesAliveInPrevStep = new List<UnitInfo>();
        mEnemyHeroesAliveInPrevStep.Clear();
        mEnemyHeroesAliveInPrevStep = new List<UnitInfo>();

        IEnumerable<FSimUnit> heroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO);
        foreach (FSimUnit hero in heroes)
        {
            mHeroesAliveInPrevStep.Add(new UnitInfo(hero)); 
        }

       IEnumerable<FSimUnit> enemyHeroes = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO);
       foreach (FSimUnit enemyHero in enemyHeroes)
       {
           mEnemyHeroesAliveInPrevStep.Add(new UnitInfo(enemyHero)); 
       }
    }
    
    protected bool AnyFriendlyHeroGotKilled()
    {
        if ( mHeroesAliveInPrevStep.Count == 0 )
        {
            return false;    
        }
        
        List<FSimUnit> currentFriendlyAliveHeroes = mVisWorld.ControlPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO).ToList();
        // Only counts are compared: a snapshot of 3 and 2 alive now gives true, but one death plus
        // one new hero in the same step keeps the count at 3 and goes unnoticed.
        if (mHeroesAliveInPrevStep.Count > currentFriendlyAliveHeroes.Count)
        {
            mDebugLog += "Number of friendly heroes alive is less than previous step at step:" + mVisWorld.SimWorld.StepNumber + "\n";
            return true; 
        }
        else
        {
            return false; 
        }
    }
    protected bool AnyEnemyHeroGotDamagedButAlive()
    {
        if ( mEnemyHeroesAliveInPrevStep.Count == 0 )
        {
            return false;    
        }
        
        foreach (UnitInfo info in mEnemyHeroesAliveInPrevStep)
        {
            // Enemies are matched by ID, so a hero that is now KO'd, or one missing from the
            // snapshot, never counts as damaged.
            List<FSimUnit> damagedEnemyUnits = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => (u.ID == info.ID && u.Hitpoints < info.Hitpoints && !u.IsKO)).ToList();
            if ( damagedEnemyUnits.Count > 0)
            {
                mDebugLog += "Enemy hero '" + damagedEnemyUnits[0].ProtoUnit.Name + "' is damaged but still alive at step:" + mVisWorld.SimWorld.StepNumber + "\n";
                return true;    
            }   
        }
        
        return false;
    }

    public override void Clear()
    {
        base.Clear();
        mHeroesAliveInPrevStep.Clear();
        mHeroesAliveInPrevStep = new List<UnitInfo>();
        mEnemyHeroesAliveInPrevStep.Clear();
        mEnemyHeroesAliveInPrevStep = new List<UnitInfo>();
    }
    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();
        mHeroesAliveInPrevStep.Clear();
        mHeroesAliveInPrevStep = new List<UnitInfo>();
        mEnemyHeroesAliveInPrevStep.Clear();
        mEnemyHeroesAliveInPrevStep = new List<UnitInfo>();
    }
}
