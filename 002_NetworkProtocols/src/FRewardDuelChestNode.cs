/*
 * Animates the duel-chest reward: a progress bar under a chest image fills by the crystal points
 * and then the bonus points just earned, while crystal gib projectiles fly along a spiral into the
 * chest. Setup reads the player's chest points, lays out the parts, and builds the progress action
 * sequence without starting it. StartAnimation turns on projectile spawning, and HandleUpdate then
 * spawns projectiles on a timer. Each projectile that reaches the node bounces the chest and tries
 * to start the progress sequence, which only the first arrival does. Finish skips the running
 * animations to their end.
 */
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

public class FRewardDuelChestNode : FNode
{
    /// <summary>
    /// Selects which celebration message DisplayChestProgressState shows; the values follow the
    /// order in which the stages play.
    /// </summary>
    public enum ChestProgressState
    {
        cCrystalPoints = 1,
        cBonusPoints = 2,
        cProgressCompleted = 3,
    }

    protected Vector2 mSize = Vector2.zero;
    protected FLabel mDuelChestProgressLabel = null;
    protected FSprite mDuelChestBackground = null;
    protected FLabel mDuelChestCelebrationLabel = null;
    protected FUIProgressBar mDuelChestProgress = null;
    protected FEntityActionSequence mDuelChestProgressActionSequence = null;
    /// <summary>
    /// Every projectile spawned so far, kept so Finish can jump their flights to the end.
    /// </summary>
    protected List<FNode> mProjectiles = new List<FNode>();
    /// <summary>
    /// Spiral path that every projectile follows, as node-local offsets built once in the
    /// constructor.
    /// </summary>
    protected List<Vector2> mPathPoints = new List<Vector2>();
    protected bool mSpawningProjectiles = false;
    protected bool mAnimatingProgress = false;
    protected float mLastProjectileSpawn = 0;
    protected float mProjectileStartTime = 0;
    protected int mNumberProjectilesSpawned = 0;
    protected int mNumberProjectilesToSpawn = 0;
    /// <summary>
    /// The chest bounce now running, kept so that a new arrival can cancel it before starting its
    /// own.
    /// </summary>
    protected FEntityActionSequence mCurrDuelChestBounce = null;

    /// <summary>
    /// Minimum seconds between projectile spawns; also used as the pop-in duration of the completed
    /// message.
    /// </summary>
    protected const float cMinProjectileInterval = 0.1f;
    /// <summary>
    /// Length of the spawning window in seconds, measured from StartAnimation.
    /// </summary>
    protected const float cProjectileTime = 1.50f;

    public FRewardDuelChestNode(string name) : base(name)
    {
        mDuelChestProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mDuelChestProgress.SetParent(this);
        mDuelChestProgress.SetBackgroundColor(FColorNames.Get("UIDuelChestProgress"));
        mDuelChestProgress.DefaultForegroundColor = FColorNames.Get("UIDuelChestProgress");

        mDuelChestProgressLabel = new FLabel(Name + ".DuelChestProgressLabel", "DefaultStyleStroke", string.Empty, 48, true, true, false);
        mDuelChestProgressLabel.Color = FColorNames.Get("UITitle");
        mDuelChestProgressLabel.SetParent(this);

        mDuelChestBackground = new FSprite(Name + ".DuelChestBackground", "IconStar.96.png");
        mDuelChestBackground.SetParent(this);

        mDuelChestCelebrationLabel = new FLabel(Name + ".DuelChestCelebrationLabel", "DefaultStyleStroke", string.Empty, 48, false, true, false);
        mDuelChestCelebrationLabel.Color = FColorNames.Get("UIEmphasis");
        mDuelChestCelebrationLabel.Justify(FNode.Sides.CenterX, FNode.Sides.Bottom);
        mDuelChestCelebrationLabel.SetParent(this);

        DuelChestDBID = -1;
        CrystalDamagePoints = 0;
        BonusDamagePoints = 0;
        ChestIsCompleted = false;
        DuelChestLocName = string.Empty;

        // The spiral runs from 0 to 720 degrees in steps of 10, starting at -280 degrees, which
        // gives 73 points over two turns; the radius drops by 5 per point, from 500 at the first
        // point to 140 at the last.
        mPathPoints = new List<Vector2>();
        float radius = 500.0f;
        float radians = -280.0f;
        for (int angle = 0; angle <= 720; angle += 10)
        {
            Vector2 offset = new Vector2(Mathf.Cos((Mathf.PI/180.0f) * (radians + angle)) * radius,
                                   Mathf.Sin((Mathf.PI/180.0f) * (radians + angle)) * radius);
            mPathPoints.Add(offset);

            radius -= 5.0f;
        }
    }

    public Vector2 Size
    {
        get
        {
            return mSize;
        }
    }

    public Vector2 Position1
    {
        get;
        set;
    }

    public Vector2 Position2
    {
        get;
        set;
    }

    public float AnimationDuration
    {
        get;
        protected set;
    }

    public int DuelChestDBID
    {
        get;
        protected set;
    }

    public int CrystalDamagePoints
    {
        get;
        protected set;
    }

    public int BonusDamagePoints
    {
        get;
        protected set;
    }

    public bool ChestIsCompleted
    {
        get;
        protected set;
    }

    public string DuelChestLocName
    {
        get;
        protected set;
    }

    public bool Setup(Vector2 size, int duelChestDBID, int crystalDamagePoints, int bonusDamagePoints)
    {
        FPlayerMeta meta = FApp.PlayerMeta;
        if (meta == null)
        {
            return false;
        }

        FRewardChestManager chestManager = FMeta.RewardChestManager;
        if (chestManager == null)
        {
            return false;
        }

        FDuelChest protoDuelChest = chestManager.GetDuelChestByDBID(duelChestDBID);
        if (protoDuelChest == null)
        {
            return false;
        }

        DuelChestDBID = duelChestDBID;

        // Gives the points the player had before this reward, since meta already includes both
        // awards; e.g. 70 stored with 20 crystal and 10 bonus gives 40.
        int currentChestPoints = meta.DuelChestPoints - crystalDamagePoints - bonusDamagePoints;
        CrystalDamagePoints = crystalDamagePoints;
        BonusDamagePoints = bonusDamagePoints;

        // Completion compares the total after the reward with the chest capacity.
        ChestIsCompleted = meta.DuelChestPoints >= protoDuelChest.Capacity;

        DuelChestLocName = FLoc.GetString(string.Format("DuelChest.VisibleName.{0}", protoDuelChest.Name));

        mSize = size;

        // Layout from the top down: the celebration text fills whatever height is left, the square
        // chest image is as wide as the node, and the 64-high bar sits at the bottom; e.g. a
        // 300x500 size gives text 300x136, chest 300x300 and bar 300x64.
        Vector2 chestSize = new Vector2(mSize.x, mSize.x);
        Vector2 progressBarSize = new Vector2(mSize.x, 64);
        Vector2 celebrationTextSize = new Vector2(mSize.x, mSize.y - chestSize.y - progressBarSize.y);

        mDuelChestProgress.DockInside(this, InnerDock.Bottom, progressBarSize);
        mDuelChestProgressLabel.DockInside(mDuelChestProgress, InnerDock.Center, progressBarSize);

        mDuelChestProgress.RemoveAllActions();
        // Bar fractions at the three stages, each clamped to 0..1; with capacity 100, 40 points
        // before, 20 crystal and 10 bonus, these are 0.4, 0.6 and 0.7.
        float startingPercentage = Mathf.Clamp01((float)currentChestPoints / protoDuelChest.Capacity);
        float endingCrystalPercentage = Mathf.Clamp01((float)(currentChestPoints + crystalDamagePoints) / protoDuelChest.Capacity);
        float endingBonusPercentage = Mathf.Clamp01((float)(currentChestPoints + crystalDamagePoints + bonusDamagePoints) / protoDuelChest.Capacity);
        // The bar is set straight to the fill before the reward, so the tweens start from there.
        mDuelChestProgress.SetPercentage(startingPercentage, true, true);

        mDuelChestBackground.SetSprite(protoDuelChest.Image);
        mDuelChestBackground.DockOutside(mDuelChestProgress, OuterDock.Top, chestSize);

        mDuelChestCelebrationLabel.DockInside(this, InnerDock.Top, celebrationTextSize);

        AnimationDuration = 0.0f;
        FEntityActionSequence crystalAction = null;
        if (crystalDamagePoints > 0)
        {
            float plopDuration = 0.2f;
            float endingPercentageDelta = Mathf.Clamp01(endingCrystalPercentage - startingPercentage);
            float crystalWaitDuration = 0.2f;
            // Fill time is twice the fraction gained, capped at one second; e.g. a gain of 0.2
            // fills in 0.4 s, and any gain of 0.5 or more takes 1 s.
            float crystalProgressBarDuration = endingPercentageDelta * 2;
            if (crystalProgressBarDuration > 1.0f)
            {
                crystalProgressBarDuration = 1.0f;
            }
            float waitAfterDuration = 0.5f;
            
            // If bonus points follow, the bonus text below replaces this one and shows the
            // combined count.
            mDuelChestProgressLabel.Text =  FLoc.Format("DuelChest.CrystalPoints.Details", crystalDamagePoints);

            // Crystal stage: pop in the crystal message, pause, tween the bar's Percentage to the
            // crystal end, then hold before the next stage.
            crystalAction = new FEntityActionSequence(
                new FEntityActionCallMethod(delegate()
                {
                    DisplayChestProgressState(ChestProgressState.cCrystalPoints, plopDuration, crystalDamagePoints);
                }, true),
                new FEntityActionDelay(crystalWaitDuration),
                new FEntityActionTweenPropertyToFloat(crystalProgressBarDuration, "Percentage", endingCrystalPercentage, GoEaseType.Linear),
                new FEntityActionDelay(waitAfterDuration)
            );

            AnimationDuration += plopDuration + crystalWaitDuration + crystalProgressBarDuration + waitAfterDuration;
        }

        FEntityActionSequence bonusAction = null;
        if (bonusDamagePoints > 0)
        {
            float plopDuration = 0.2f;
            // The bonus stage fills from where the crystal stage ended, so its time comes from the
            // bonus gain alone.
            float endingPercentageDelta = Mathf.Clamp01(endingBonusPercentage - endingCrystalPercentage);
            float waitDuration = 0.2f;
            float progressBarDuration = endingPercentageDelta * 2;
            if (progressBarDuration > 1.0f)
            {
                progressBarDuration = 1.0f;
            }
            float waitAfterDuration = 0.5f;

            mDuelChestProgressLabel.Text = FLoc.Format("DuelChest.BonusPoints.Details", (crystalDamagePoints + bonusDamagePoints));

            bonusAction = new FEntityActionSequence(
                new FEntityActionCallMethod(delegate()
                {
                    DisplayChestProgressState(ChestProgressState.cBonusPoints, plopDuration, bonusDamagePoints);
                }, true),
                new FEntityActionDelay(waitDuration),
                new FEntityActionTweenPropertyToFloat(progressBarDuration, "Percentage", endingBonusPercentage, GoEaseType.Linear),
                new FEntityActionDelay(waitAfterDuration)
            );

            AnimationDuration += plopDuration + waitDuration + progressBarDuration + waitAfterDuration;
        }

        FEntityActionCallMethod completeAction = null;
        if (ChestIsCompleted)
        {
            completeAction = new FEntityActionCallMethod(delegate()
            {
                DisplayChestProgressState(ChestProgressState.cProgressCompleted, cMinProjectileInterval, 0);
            }, true);

            AnimationDuration += cMinProjectileInterval;
        }

        AnimationDuration = 4.0f;

        // Reset so that the next projectile arrival can start the newly built sequence.
        mAnimatingProgress = false;
        // Stages are appended in play order. A stage with no points, or no completion, is left
        // out, and the sequence stays empty if every stage is.
        mDuelChestProgressActionSequence = new FEntityActionSequence();
        if (crystalAction != null)
        {
            mDuelChestProgressActionSequence.AddAction(crystalAction);
        }
        if (bonusAction != null)
        {
            mDuelChestProgressActionSequence.AddAction(bonusAction);
        }
        if (completeAction != null)
        {
            mDuelChestProgressActionSequence.AddAction(completeAction);
        }

        return true;
    }

    public void Finish()
    {
        // Finishes the bar's progress actions and the flight action of each live projectile.
        mDuelChestProgress.FinishAllActions();

        foreach (FNode node in mProjectiles)
        {
            if (node != null)
            {
                node.FinishAllActions();
            }
        }

        // Marking every projectile as spawned makes SpawnProjectile return early, so no more
        // appear after a finish.
        mNumberProjectilesSpawned = mNumberProjectilesToSpawn;
    }

    protected void DisplayChestProgressState(ChestProgressState state, float duration, int count)
    {
        if (state == ChestProgressState.cCrystalPoints)
        {
            mDuelChestCelebrationLabel.Text = FLoc.Format("DuelChest.ProgressCrystalPoints", count);
        }
        else if (state == ChestProgressState.cBonusPoints)
        {
            mDuelChestCelebrationLabel.Text = FLoc.Format("DuelChest.ProgressBonusPoints", count);
        }
        else if (state == ChestProgressState.cProgressCompleted)
        {
            mDuelChestCelebrationLabel.Text = FLoc.Format("DuelChest.ProgressCompleted", DuelChestLocName, count);
        }

        // The message starts invisible at double size, and the two tweens bring it to full alpha
        // and normal scale over the given duration.
        mDuelChestCelebrationLabel.Alpha = 0.0f;
        mDuelChestCelebrationLabel.Scale = 2.0f;
        FEntityActionSpawn spawn = new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(duration, "Alpha", 1.0f, GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(duration, "Scale", 1.0f, GoEaseType.Linear));

        // Clearing first lets a later stage's message replace an earlier one mid-animation.
        mDuelChestCelebrationLabel.RemoveAllActions();
        mDuelChestCelebrationLabel.AddAction(spawn);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Removing before adding keeps HandleUpdate registered at most once if the node is added
        // to the stage again.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (!mSpawningProjectiles)
        {
            return;
        }

        // Spawns at most one projectile per frame, and only within cProjectileTime of
        // StartAnimation and after more than cMinProjectileInterval since the last spawn;
        // SpawnProjectile itself stops once the target count is reached.
        if (((Time.time - mProjectileStartTime) < cProjectileTime) &&
            ((Time.time - mLastProjectileSpawn) > cMinProjectileInterval))
        {
            SpawnProjectile();
        }
    }

    public void StartAnimation()
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        mSpawningProjectiles = true;
        mNumberProjectilesSpawned = 0;
        mNumberProjectilesToSpawn = CrystalDamagePoints;
        // Large point totals are scaled down: up to 10 points spawn one projectile each, and above
        // that the count is 10 plus 1 per 100 points; e.g. 250 points gives floor(12.5) = 12.
        if (mNumberProjectilesToSpawn > 10)
        {
            mNumberProjectilesToSpawn = Mathf.FloorToInt(10 + CrystalDamagePoints * 0.01f);
        }

        // Zero lets the first projectile spawn on the next update, as long as more than 0.1 s of
        // game time has passed.
        mLastProjectileSpawn = 0;
        mProjectileStartTime = Time.time;
    }

    protected void SpawnProjectile()
    {
        if (mPathPoints.Count == 0)
        {
            return;
        }

        if (mNumberProjectilesSpawned >= mNumberProjectilesToSpawn)
        {
            return;
        }

        // Picks one of the numbered crystal gib prefabs at random.
        string path = string.Format("Prefabs/Gibs/CrystalGibs_{0:D2}", FRandom.Generic.RangeInt(1,14));
        FGameObjectNode sprite = new FGameObjectNode(path);
        sprite.SetParent(FApp.HUD.PageRewards);
        // Projectiles start on the rewards page, offset from its centre by half the screen width
        // plus 100 on each axis.
        sprite.DockInside(FApp.HUD.PageRewards, InnerDock.Center, 600.0f, 600.0f, Futile.Screen.HalfWidth + 100, Futile.Screen.HalfWidth + 100);
        sprite.Rotation = FRandom.Generic.RangeFloat(-180.0f, 180.0f);

        Rigidbody rb = sprite.GameObj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.angularVelocity = FFixedPointHelpers.ToVector3(FRandom.Generic.RandomDirectionFixVector3()) * 30.0f;
        }

        // Flight: 0.3 s to the first spiral point, 0.025 s per step through all 73 points (about
        // 1.8 s), then 0.3 s to this node's position, roughly 2.4 s in all.
        FEntityActionSequence action = new FEntityActionSequence();
        action.AddAction(new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(0.3f, "y", mPathPoints[0].y, GoEaseType.QuadInOut),
            new FEntityActionTweenPropertyToFloat(0.3f, "x", mPathPoints[0].x, GoEaseType.Linear)));

        foreach (Vector2 pathLoc in mPathPoints)
        {
            action.AddAction(new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.025f, "y", pathLoc.y, GoEaseType.Linear),
                new FEntityActionTweenPropertyToFloat(0.025f, "x", pathLoc.x, GoEaseType.Linear)));
        }

        action.AddAction(new FEntityActionSpawn(
            new FEntityActionTweenPropertyToFloat(0.3f, "y", Position.y, GoEaseType.QuadInOut),
            new FEntityActionTweenPropertyToFloat(0.3f, "x", Position.x, GoEaseType.Linear)));

        // On arrival the projectile is cleaned up on the next frame, after this callback has
        // returned, and the chest bounces; only the first arrival starts the progress sequence.
        action.AddAction(new FEntityActionCallMethod(delegate()
        {
            FGameUtil.ExecuteNextFrame(delegate() { FNode.Cleanup(sprite); });
            BounceChest();
            StartProgressAnimation();
        }));

        sprite.AddAction(action);

        mProjectiles.Add(sprite);
        mLastProjectileSpawn = Time.time;
        mNumberProjectilesSpawned++;
    }

    protected void BounceChest()
    {
        // Cancel the previous bounce so overlapping arrivals restart it rather than stacking.
        if (mCurrDuelChestBounce != null)
        {
            mDuelChestBackground.RemoveAction(mCurrDuelChestBounce);
        }

        mCurrDuelChestBounce = new FEntityActionSequence();
        // Bounce: scale up to 1.15 in 0.15 s, then back to 1 in 0.1 s.
        mCurrDuelChestBounce.AddAction(new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.15f, GoEaseType.QuadOut));
        mCurrDuelChestBounce.AddAction(new FEntityActionTweenPropertyToFloat(0.1f, "Scale", 1f, GoEaseType.QuadIn));
        mDuelChestBackground.AddAction(mCurrDuelChestBounce);
    }

    protected void StartProgressAnimation()
    {
        // Every arrival calls this; the flag limits the progress sequence to being added once per
        // Setup.
        if (mAnimatingProgress)
        {
            return;
        }

        if (mDuelChestProgressActionSequence != null)
        {
            mDuelChestProgress.AddAction(mDuelChestProgressActionSequence);
        }

        mAnimatingProgress = true;
    }
}
