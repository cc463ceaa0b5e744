/*
 * Shows the XP earned in a match as a star icon with the player level, a progress bar and an XP
 * label, then animates the bar filling. Setup must run first: it splits the earned XP between the
 * old and next level, lays out the children and sets the bar's starting fill and
 * AnimationDuration. StartAnimation then tweens the bar, and on a level up it chains into
 * CelebrateLevel, which restarts the bar from empty for the new level. While that runs,
 * SpawnProjectile is polled to fly one star sprite per XP point toward the HUD's XP label, gated
 * by mFinishLanding and a spawn interval.
 */
using BXPCoreUtil;
using TangoMeta;
using TangoSim;

using UnityEngine;

//======================================================================================================================
// FRewardXPNode
//======================================================================================================================
public class FRewardXPNode : FNode
 {
  /// <summary>
  /// Children built in the constructor; mXPLevelUpLabel and mLevelFX are only parented to this node
  /// inside CelebrateLevel, so they stay out of the tree until a level up.
  /// </summary>
  protected FSprite mIcon;
  protected FLabel mXPLevelLabel;
  protected FLabel mXPLabel;
  protected FLabel mXPLevelUpLabel;
  protected FUIProgressBar mXPProgress;
  protected FGameObjectNode mLevelFX;

  protected Vector2 mSize = Vector2.zero;

  /// <summary>
  /// Setup stores the same value in mNumberProjectilesToSpawn, so one star is spawned per XP point.
  /// </summary>
  protected int mXPQuantity;            // The amount of XP accumulated during the match
  protected int mNextPlayerLevel;
  protected int mOldPlayerLevel;
  protected int mXPSpentOnNextLevel;    // Amount of XP "spent" on the next player level
  protected int mXPSpentOnOldLevel;     // Amount of XP "spent" on the old player level
  /// <summary>
  /// XpCost of the level looked up for mNextPlayerLevel; replaced by 100 in the animation code when
  /// it is zero or less.
  /// </summary>
  protected int mOldLevelXPCost;
  protected int mNextLevelXPCost;

  /// <summary>
  /// Time.time of the last star spawn, used to space spawns more than 0.01 s apart.
  /// </summary>
  protected float mLastProjectileSpawn;
  /// <summary>
  /// Stays false until the bar sequence built in StartAnimation starts running; SpawnProjectile
  /// does nothing before then.
  /// </summary>
  protected bool mFinishLanding;

  protected int mNumberProjectilesSpawned;
  protected int mNumberProjectilesToSpawn;

  //--------------------------------------------------------------------------------------------------------------------
  public FRewardXPNode(string name)
    : base(name)
   {
    // The level-up label and FX node built below are not parented here; CelebrateLevel attaches
    // them.
    mIcon = new FSprite(Name + ".Icon", "IconStar.256.png");
    mIcon.SetParent(this);

    mXPLevelLabel = new FLabel(Name + ".XPLevelLabel", "DefaultStyleStroke", "[LVL]", 72f, true, true, false);
    mXPLevelLabel.SetParent(this);

    mXPProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
    mXPProgress.SetParent(this);
    mXPProgress.SetBackgroundColor(FColorNames.Get("UIXP"));
    mXPProgress.DefaultForegroundColor = FColorNames.Get("UIXP");

    mXPLabel = new FLabel(Name + ".XPLabel", "DefaultStyleStroke", "[XP]", 72f, true, true, false);
    mXPLabel.Color = FColorNames.Get("UITitle");
    mXPLabel.SetParent(this);

    mXPLevelUpLabel = new FLabel(Name + ".XPLevelUpLabel", "DefaultStyleStroke", FLoc.GetString("RewardReveal.LevelUp"), 72f, true, true, false);
    mXPLevelUpLabel.Color = FColorNames.Get("UIEmphasis");

    mLevelFX = new FGameObjectNode("Prefabs/UI/FXPostGameLevelUp");
   }

  //--------------------------------------------------------------------------------------------------------------------
  public Vector2 Size { get { return mSize; } }

  //--------------------------------------------------------------------------------------------------------------------
  public Vector2 Position1
    { get; set; }

  //--------------------------------------------------------------------------------------------------------------------
  public Vector2 Position2
    { get; set; }

  //--------------------------------------------------------------------------------------------------------------------
  public float AnimationDuration
    { get; protected set; }

  //--------------------------------------------------------------------------------------------------------------------
  public bool Setup(Vector2 size, int nextPlayerLevel, int quantity)
   {
    // Returns false without touching layout when player meta or a positive next-level cost is
    // missing, so callers should skip this node on false.
    if (FApp.PlayerMeta == null)
      return false;

    mNumberProjectilesToSpawn = quantity;
    mNextPlayerLevel = nextPlayerLevel;
    mSize = size;
    mXPQuantity = quantity;

    mNextLevelXPCost = FApp.PlayerMeta.GetNextLevelXpCost();
    if (mNextLevelXPCost <= 0)
      return false;

    // All XP this round led to a level up
    mXPSpentOnNextLevel = quantity;
    mXPSpentOnOldLevel = 0;

    FMetaProtoPlayerLevel protoPlayerLevel = FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(mNextPlayerLevel);
    if (protoPlayerLevel != null)
     {
      mOldLevelXPCost = protoPlayerLevel.XpCost;
      // XP already earned inside the current level: next cost minus XP still needed. The rest of
      // the match XP belongs to the old level, e.g. quantity 300, cost 1000, 900 still needed: 100
      // on the new level, 200 on the old.
      mXPSpentOnNextLevel = FApp.PlayerMeta.GetNextLevelXpCost() - FApp.PlayerMeta.GetPlayerXpToNextLevel();
      mXPSpentOnOldLevel = quantity - mXPSpentOnNextLevel;

      // mOldPlayerLevel is only set when XP crossed a level boundary; otherwise it keeps its
      // previous value (0 on a fresh node).
      if (mXPSpentOnOldLevel > 0)
        mOldPlayerLevel = mNextPlayerLevel - 1;
     }

    // Calculate layout sizes
    mSize = size;
    Vector2 iconSize = new Vector2(FRewardRevealNode.cResourceIconSize, FRewardRevealNode.cResourceIconSize);
    // Bar keeps a 136:30 aspect ratio, e.g. width 272 gives height 60.
    Vector2 progressSize = new Vector2(mSize.x, mSize.x * 30f / 136f);

    // Arrange the labels
    mIcon.DockInside(this, InnerDock.Left, iconSize, 0, 0);
    mXPLevelLabel.DockInside(mIcon, InnerDock.Center, iconSize, 0, 0);

    mXPProgress.DockOutside(mIcon, OuterDock.Right, progressSize, 0, 0);

    mXPLabel.DockInside(mXPProgress, InnerDock.Center, progressSize, 0, -2);

    AnimationDuration = 0.0f;
    float fillTime = 2;
    float oldLevelAnimTime = 0.0f;
    // Clears any tween left from an earlier Setup or animation before the start fill is set.
    mXPProgress.RemoveAllActions();

    // Single-level case: no level up, so the bar just moves within the current level. The same
    // test picks the branch in StartAnimation, so both methods agree.
    if (mNextPlayerLevel < 2 || mOldPlayerLevel == mNextPlayerLevel || mXPSpentOnOldLevel <= 0)
     {
      // Fill before the match XP was added, e.g. NextLevelXp 600, quantity 200, cost 1000: starts
      // at 0.4 and ends at 0.6. Clamped to the 0..1 range below.
      float oldPercent = (float)(FApp.PlayerMeta.NextLevelXp - mXPQuantity) / (float)mNextLevelXPCost;
      float percent = (float)FApp.PlayerMeta.NextLevelXp / (float)mNextLevelXPCost;

      if (oldPercent < 0)
        oldPercent = 0;
      if (percent > 1)
        percent = 1;

      // Duration scales with the distance filled, two seconds for a full bar here; 0.4 to 0.6
      // gives 0.4 s.
      oldLevelAnimTime = (percent - oldPercent) * fillTime;

      AnimationDuration += oldLevelAnimTime;

      mXPLabel.Text = FLoc.Format("RewardReveal.XPProgress", quantity);
      mXPLevelLabel.Text = FApp.PlayerMeta.PlayerLevel.ToString();

      mXPProgress.SetPercentage(oldPercent);
     }
    else
     {
      if (mOldLevelXPCost <= 0)
        mOldLevelXPCost = 100;

      // XP the player already had on the old level, e.g. old cost 500 with 150 spent this match:
      // starts at 0.7 and fills to 1.
      int initialXpOnOldLevel = mOldLevelXPCost - mXPSpentOnOldLevel;
      float oldPercent = (float)initialXpOnOldLevel / (float)mOldLevelXPCost;
      if (oldPercent < 0)
        oldPercent = 0;

      float percent = (float)mXPSpentOnNextLevel / (float)FApp.PlayerMeta.GetNextLevelXpCost();
      if (percent > 1)
        percent = 1;

      oldLevelAnimTime = (1f - oldPercent) * fillTime;

      // The extra second covers the pause and the level-up step; CelebrateLevel adds its own
      // refill time on top.
      AnimationDuration += oldLevelAnimTime + 1.0f;

      mXPLabel.Text = FLoc.Format("RewardReveal.XPProgress", quantity);
      // Shows the old level until CelebrateLevel switches the label to the new one.
      mXPLevelLabel.Text = mOldPlayerLevel.ToString();

      mXPProgress.SetPercentage(oldPercent);
     }

    return true;
   }

  //--------------------------------------------------------------------------------------------------------------------
  public void StartAnimation()
   {
    // Tweens here run at one second per full bar.
    float fillTime = 1;

    if (mNextPlayerLevel < 2 || mOldPlayerLevel == mNextPlayerLevel || mXPSpentOnOldLevel <= 0)
     {
      float oldPercent = (float)(FApp.PlayerMeta.NextLevelXp - mXPQuantity) / (float)mNextLevelXPCost;
      float percent = (float)FApp.PlayerMeta.NextLevelXp / (float)mNextLevelXPCost;

      if (oldPercent < 0)
        oldPercent = 0;
      if (percent > 1)
        percent = 1;

      float oldLevelAnimTime = (percent - oldPercent) * fillTime;

      mXPProgress.SetPercentage(oldPercent);
      // The callback runs first in the sequence, so stars may spawn while the bar fills.
      FEntityActionSequence xpBarAnim = new FEntityActionSequence(
        new FEntityActionCallMethod(() =>
         {
          mFinishLanding = true;
         }
        , false),
        new FEntityActionTweenPropertyToFloat(oldLevelAnimTime, "Percentage", percent, GoEaseType.Linear)
      );
      mXPProgress.AddAction(xpBarAnim);
     }
    else
     {
      if (mOldLevelXPCost <= 0)
        mOldLevelXPCost = 100;

      int initialXpOnOldLevel = mOldLevelXPCost - mXPSpentOnOldLevel;
      float oldPercent = (float)initialXpOnOldLevel / (float)mOldLevelXPCost;
      if (oldPercent < 0)
        oldPercent = 0;

      float oldLevelAnimTime = (1f - oldPercent) * fillTime;

      float percent = (float)mXPSpentOnNextLevel / (float)FApp.PlayerMeta.GetNextLevelXpCost();
      if (percent > 1)
        percent = 1;

      mXPProgress.SetPercentage(oldPercent);

      // Level-up sequence: fill the old level to full, wait 0.1 s, then CelebrateLevel restarts
      // the bar for the new level.
      FEntityActionSequence xpBarAnim = new FEntityActionSequence
      (
        new FEntityActionCallMethod(() =>
        {
          mFinishLanding = true;
        }
       , false),
        new FEntityActionTweenPropertyToFloat(oldLevelAnimTime, "Percentage", 1, GoEaseType.Linear),
        new FEntityActionDelay(0.1f),
        new FEntityActionCallMethod(CelebrateLevel, true)
      );
      mXPProgress.AddAction(xpBarAnim);
     }
   }

  //--------------------------------------------------------------------------------------------------------------------
  public void SpawnProjectile()
   {
    // Check for projectiles to spawn timing and count
    if (mNumberProjectilesSpawned >= mNumberProjectilesToSpawn || mFinishLanding == false || Time.time - mLastProjectileSpawn <= 0.01f)
      return;

    // Create new projectile
    FSprite iconProjectile = new FSprite("IconStar.32.png");

    // Determine target position
    Vector2 spawnTargetPos = Vector2.zero;
    // The star flies to the XP label of whichever HUD page is on stage, checked in this order,
    // with PageBlade as the fallback.
    if (FApp.HUD.PageRewards.OnStage)
     {
      FUIButton targetXPLabel = FApp.HUD.PageRewards.ResourceNode.XPLabel;

      spawnTargetPos = targetXPLabel.Parent.LocalToGlobal(targetXPLabel.Position);
     }
    else if (FApp.HUD.PageQuickRewards.OnStage)
     {
      FUIButton targetXPLabel = FApp.HUD.PageQuickRewards.ResourceNode.XPLabel;

      spawnTargetPos = targetXPLabel.Parent.LocalToGlobal(targetXPLabel.Position);
     }
    else
     {
      FUIButton targetXPLabel = FApp.HUD.PageBlade.ResourceNode.XPLabel;

      spawnTargetPos = targetXPLabel.Parent.LocalToGlobal(targetXPLabel.Position);
     }

    // Parent the projectile
    if (FApp.HUD.PageRewards.OnStage)
      iconProjectile.SetParent(FApp.HUD.PageRewards);
    else if (Parent != null)
      iconProjectile.SetParent(Parent);

    // Place projectile at random fill position
    iconProjectile.DockInside(this, InnerDock.Center, 64, 64, FRandom.Generic.RangeFloat(-mSize.x / 2, mSize.x / 2), FRandom.Generic.RangeFloat(-20, 20));

    // Move towards target
    FEntityActionSequence animation = new FEntityActionSequence(
      new FEntityActionTweenPropertyToFloat(0.15f, "y", iconProjectile.Position.y + 150, GoEaseType.SineOut),
      new FEntityActionSpawn(
        new FEntityActionTweenPropertyToFloat(0.3f, "y", spawnTargetPos.y, FRandom.Generic.RandBool() ? GoEaseType.BackOut : GoEaseType.BackIn),
        new FEntityActionTweenPropertyToFloat(0.3f, "x", spawnTargetPos.x, GoEaseType.QuadOut)
      )
    );
    iconProjectile.AddAction(animation);

    // End of animation cleanup
    FGameUtil.DelayExecute(0.45f, () => { Cleanup(iconProjectile); });

    // Record last and count of spawned projectile
    mLastProjectileSpawn = Time.time;
    // Spawns at most one star per call; with the 0.01 s gap, a 100 XP reward needs at least 100
    // calls spread over about a second.
    ++mNumberProjectilesSpawned;
   }

  //--------------------------------------------------------------------------------------------------------------------
  protected void CelebrateLevel()
   {
    if (FApp.PlayerMeta == null)
      return;

    mXPLevelLabel.Text = mNextPlayerLevel.ToString();

    float oldPercent = 0.0f;
    // Fraction of the new level already earned, e.g. 100 of 1000 gives 0.1, refilled from 0 over
    // 0.2 s.
    float percent = (float)mXPSpentOnNextLevel / (float)FApp.PlayerMeta.GetNextLevelXpCost();
    if (percent > 1)
      percent = 1;

    float levelUpAnimTime = percent * 2.0f;

    AnimationDuration += levelUpAnimTime;

    mXPLevelLabel.Text = mNextPlayerLevel.ToString();

    mXPProgress.SetPercentage(oldPercent);

    FEntityActionSequence xpBarAnim = new FEntityActionSequence
    (
      new FEntityActionTweenPropertyToFloat(levelUpAnimTime, "Percentage", percent, GoEaseType.Linear)
    );

    // Replaces whatever tween is still queued on the bar with the refill.
    mXPProgress.RemoveAllActions();
    mXPProgress.AddAction(xpBarAnim);

    mXPLevelUpLabel.SetParent(this);
    // The level-up text sits to the right of the bar and fades in over 0.1 s from alpha 0.
    mXPLevelUpLabel.DockOutside(mXPProgress, OuterDock.Right, new Vector2(mSize.x, 96f), 0, 0);

    mXPLevelUpLabel.Alpha = 0.0f;
    xpBarAnim = new FEntityActionSequence
      (
        new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1f, GoEaseType.Linear)
      );

    mXPLevelUpLabel.RemoveAllActions();
    mXPLevelUpLabel.AddAction(xpBarAnim);

    mLevelFX.SetParent(this);
    // The effect is centred on the bar and then sent to the bottom of the node's children.
    mLevelFX.DockInside(mXPProgress, InnerDock.Center, new Vector2(1, 1), 0, 0);
    mLevelFX.MoveToBottom();
   }
 }
