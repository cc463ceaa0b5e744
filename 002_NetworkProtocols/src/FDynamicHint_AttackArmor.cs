/*
 * Raises a hint when an enemy armored hero has lost armor without losing hitpoints since the
 * previous snapshot. The list of UnitInfo snapshots is the shared state. Evaluate compares the
 * enemy's living armored heroes against it and then refreshes it. On the control player's turn,
 * Validate rejects the hint if no enemy armored hero remains or if one has lost hitpoints since
 * the snapshot, and refreshes the snapshot only when the hint stays valid. Clear and
 * NotifyFailedToQueue empty the snapshot.
 */
using System.Linq;
using System.Collections.Generic;
using TangoSim;

public class FDynamicHint_AttackArmor : FDynamicHint
{
    /// <summary>
    /// Holds the hitpoints of each living enemy hero with maximum armor above zero, matched by unit
    /// ID, as captured by UpdateEnemyHeroesWithArmorList.
    /// </summary>
    private List<UnitInfo> mEnemyHeroesWithArmorInPrevStep = new List<UnitInfo>();

    public FDynamicHint_AttackArmor(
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
        
        if (mLastUpdateSimStep == mVisWorld.SimWorld.StepNumber)
        {
            return false;
        }

        bool enemyHasArmorHeroWithFullHpAndBeingAttack = false;
        // Only heroes whose armor is below maximum are compared. For example, a hero snapshotted
        // at 10 hitpoints that now shows 1 of 3 armor and still 10 hitpoints sets the flag, while
        // a hero at full armor is ignored.
        List<FSimUnit> enemyArmorHeroes = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && u.MaximumArmor.Value != u.Armor && u.MaximumArmor.Value > 0).ToList();
        foreach (FSimUnit u in enemyArmorHeroes)
        {
            UnitInfo prevInfo = mEnemyHeroesWithArmorInPrevStep.Find(h => h.ID == u.ID);
            if (prevInfo.Hitpoints == u.Hitpoints)
            {
                mDebugLog += "Armored Hero '" + u.ProtoUnit.Name + "' being attack but not injured at step:" + mVisWorld.SimWorld.StepNumber + "\n";
                enemyHasArmorHeroWithFullHpAndBeingAttack = true;
            }
        }

        // The snapshot is refreshed whether or not a hero was flagged, so the next step compares
        // against this step's values.
        UpdateEnemyHeroesWithArmorList();

        if (!enemyHasArmorHeroWithFullHpAndBeingAttack)
        {
            return false;
        }

        return true;
    }

    public override bool Validate()
    {
        if (!base.Validate())
        {
            return false;
        }

        // Outside the control player's turn the hint stays valid and the snapshot is left as it
        // is.
        if (!mVisWorld.IsControlPlayersTurn())
        {
            return true;
        }

        bool valid = true;
        if (mLastUpdateSimStep != mVisWorld.SimWorld.StepNumber)
        {
            List<FSimUnit> enemyArmorHeroes = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && u.MaximumArmor.Value > 0).ToList();

            // check if there is any enemy armored hero
            if (enemyArmorHeroes.Count == 0)
            {
                valid = false;
                mDebugLog += "Not valid due to no enemy armored hero on board at step:" + mVisWorld.SimWorld.StepNumber;
            }

            // check if any of enemy armor herores getting damaged
            foreach (FSimUnit u in enemyArmorHeroes)
            {
                UnitInfo prevInfo = mEnemyHeroesWithArmorInPrevStep.Find(h => h.ID == u.ID);
                // Any hitpoint drop since the snapshot means the attack got through to the hero,
                // so the hint no longer applies.
                if (prevInfo.Hitpoints > u.Hitpoints)
                {
                    valid = false;
                    mDebugLog += "Not valid due to armored hero '" + u.ProtoUnit.Name + "' is damaged at step:" + mVisWorld.SimWorld.StepNumber;
                }
            }
        }

        if (!valid)
        {
            return false;
        }

        // Refreshed only on success, so after a rejection the next comparison still uses the older
        // snapshot.
        UpdateEnemyHeroesWithArmorList();

        return true;
    }

    protected void UpdateEnemyHeroesWithArmorList()
    {
        mEnemyHeroesWithArmorInPrevStep.Clear();
        mEnemyHeroesWithArmorInPrevStep = new List<UnitInfo>();
        List<FSimUnit> enemyArmorHeroes = mVisWorld.EnemyPlayer.SearchableUnits.Where(u => u.IsTag("Hero") && !u.IsKO && u.MaximumArmor.Value > 0).ToList();
        foreach (FSimUnit u in enemyArmorHeroes)
        {
            mEnemyHeroesWithArmorInPrevStep.Add(new UnitInfo(u));
        }
    }

    public override void Clear()
    {
        base.Clear();

        mEnemyHeroesWithArmorInPrevStep.Clear();
        mEnemyHeroesWithArmorInPrevStep = new List<UnitInfo>();
    }

    public override void NotifyFailedToQueue()
    {
        base.NotifyFailedToQueue();

        mEnemyHeroesWithArmorInPrevStep.Clear();
        mEnemyHeroesWithArmorInPrevStep = new List<UnitInfo>();
    }
}
