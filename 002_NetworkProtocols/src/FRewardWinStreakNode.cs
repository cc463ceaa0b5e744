/*
 * Animates the post-game win-streak reward. Setup builds three star pairs (empty and lit, with the
 * lit ones hidden), the resource pile icon and the labels, all positioned relative to the icon.
 * StartDrain then schedules timed action sequences that light stars up to WinStreak. When gold is
 * given, it also shakes and slides the icon, tweens RewardQuantity down to zero and sets
 * mDraining. While mDraining is set, HandleUpdate, which is subscribed only while on stage, pushes
 * the counted-down amount into both HUD resource displays and spawns flying projectiles. The
 * sequence ends by forcing the final totals, cleaning up nodes and invoking the completion
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;
using TangoSim;

public class FRewardWinStreakNode : FNode
{
	/// <summary>
	/// Projectiles spawn at most once per 0.1 seconds, and only during the first 1.5 seconds after
	/// draining starts; see HandleUpdate.
	/// </summary>
	protected const float cMinProjectileInterval = 0.1f;
	protected const float cProjectileTime = 1.5f;
	
	/// <summary>
	/// Created lazily by AddPosition; Setup clears it but keeps the list.
	/// </summary>
	protected List<Vector2> Positions;
	
	protected Vector2 mSize = Vector2.zero;
	protected FNode mResourceIconHolder;
	protected FLabel mResourceLabel;
	protected FSprite mResourceIcon;
	protected FLabel mWinStreakLabel;
	protected FLabel mDailyRewardLabel;
	protected FSprite mWin1Off;
	protected FSprite mWin1On;
	protected FSprite mWin2Off;
	protected FSprite mWin2On;
	protected FSprite mWin3Off;
	protected FSprite mWin3On;
	protected FGameObjectNode mFX;
	/// <summary>
	/// Set by StartDrain's gold sequence once the star delay has passed, and cleared just before
	/// ForceComplete; it gates all work in HandleUpdate.
	/// </summary>
	protected bool mDraining = false;
	/// <summary>
	/// The player's balance read at StartDrain. The HUD shows mEndQuantity minus the remaining
	/// RewardQuantity, so the display climbs to this value as the tween reaches zero.
	/// </summary>
	protected int mEndQuantity = 0;
	protected string mResourceName = string.Empty;
	protected float mLastProjectileSpawn = 0.0f;
	protected float mProjectileStartTime = 0.0f;

	public Vector2 Size
	{
		get
		{
			return mSize;
		}
	}

	/// <summary>
	/// StartDrain animates this property by its name, "RewardQuantity", and HandleUpdate reads it
	/// every frame.
	/// </summary>
	public int RewardQuantity
	{
		get;
		set;
	}

	public int WinStreak
	{
		get;
		set;
	}

	public bool IsGivingGold
	{
		get;
		set;
	}

	public FRewardWinStreakNode(string name)
        : base(name)
	{
		mResourceLabel = new FLabel(Name + ".GoldLabel", "DefaultStyleStroke", "[Resource]", 72, false, true, false);
        mResourceLabel.Color = FColorNames.Get("UIEmphasis");
        mResourceLabel.SetParent(this);

		mWinStreakLabel = new FLabel(Name + ".WinStreakLabel", "DefaultStyleStroke", FLoc.GetString("WinStreak.ZeroOfThree"), 48, false, true, false);
        mWinStreakLabel.Color = FColorNames.Get("UIEmphasis");
        mWinStreakLabel.SetParent(this);

		mDailyRewardLabel = new FLabel(Name + ".DailyRewardLabel", "DefaultStyleStroke", FLoc.Format("WinStreak.Description", FMeta.GameVariables.MaxDailyGold), 48, false, true, false);
        mDailyRewardLabel.Color = FColorNames.Get("UIEmphasis");
        mDailyRewardLabel.SetParent(this);

		// The holder first expands to fill the node; Setup re-docks it once the size is known.
		mResourceIconHolder = new FNode(Name + ".ResourceIconHolder");
		mResourceIconHolder.ExpandToFill(this);
		mResourceIconHolder.SetParent(this);
	}

	/// <summary>
	/// Returns false when player meta is missing or when resourceName is neither "Gold" nor "Gems";
	/// in those cases no icon or star sprites are created.
	/// </summary>
	public bool Setup(Vector2 size, string resourceName, int winStreak, bool isGivingGold, int rewardQuantity)
	{
        if (FApp.PlayerMeta == null)
            return false;

		mSize = size;
		mResourceName = resourceName;
		
        if (mResourceName == "Gold") mResourceIcon = new FSprite(Name + ".ResourceIcon", "StoreGoldPile.png");
        else if (mResourceName == "Gems") mResourceIcon = new FSprite(Name + ".ResourceIcon", "StoreGemsPile3.png");
        else return false;

		// Each call creates fresh star sprites, which are released only by the cleanup steps
		// scheduled in StartDrain.
		mWin1Off = new FSprite(Name + ".Win1Off", "IconStarEmpty.64.png");
		mWin1On = new FSprite(Name + ".Win1On", "IconStar.64.png");

		mWin2Off = new FSprite(Name + ".Win2Off", "IconStarEmpty.64.png");
		mWin2On = new FSprite(Name + ".Win2On", "IconStar.64.png");

		mWin3Off = new FSprite(Name + ".Win3Off", "IconStarEmpty.64.png");
		mWin3On = new FSprite(Name + ".Win3On", "IconStar.64.png");

		if (Positions != null)
			Positions.Clear();

		// The holder is centered and takes the node's size minus 60 units of height. It is sent to
		// the back so the stars and labels draw over the icon.
		mResourceIconHolder.DockInside(this, InnerDock.Center, mSize - new Vector2(0.0f, 60.0f));
		mResourceIconHolder.MoveToBottom();

        mResourceIcon.SetParent(mResourceIconHolder);
        // The icon docks to the holder's right side with a 288 x-offset; the shake in StartDrain
        // tweens x around this same 288.
        mResourceIcon.DockInside(mResourceIconHolder, InnerDock.Right, mSize, 288.0f, 0.0f);

		mWin1Off.SetParent(this);
        mWin1On.SetParent(this);
		mWin2Off.SetParent(this);
        mWin2On.SetParent(this);
		mWin3Off.SetParent(this);
        mWin3On.SetParent(this);

        // The stars chain leftward: star 3 docks beside the icon, star 2 beside star 3, and star 1
        // beside star 2. Each is 128 square and shifted -64 in x. The lit and empty versions share
        // one spot, so a lit star shows over its empty one.
        mWin3Off.DockOutside(mResourceIcon, OuterDock.Center, 128.0f, 128.0f, -64.0f, 0.0f);
        mWin3On.DockOutside(mResourceIcon, OuterDock.Center, 128.0f, 128.0f, -64.0f, 0.0f);

        mWin2Off.DockOutside(mWin3Off, OuterDock.Center, 128.0f, 128.0f, -64.0f, 0.0f);
        mWin2On.DockOutside(mWin3Off, OuterDock.Center, 128.0f, 128.0f, -64.0f, 0.0f);

        mWin1Off.DockOutside(mWin2Off, OuterDock.Center, 128.0f, 128.0f, -64.0f, 0.0f);
        mWin1On.DockOutside(mWin2Off, OuterDock.Center, 128.0f, 128.0f, -64.0f, 0.0f);

        // Lit stars start hidden; StartDrain reveals each one and tweens its Scale from 3 to 1.
        mWin1On.Visible = false;
		mWin1On.Scale = 2.0f;
        mWin2On.Visible = false;
		mWin2On.Scale = 2.0f;
        mWin3On.Visible = false;
		mWin3On.Scale = 2.0f;

        // The amount label sits at the bottom, as wide as the node and half as tall, and stays
        // hidden until the drain shows it.
        mResourceLabel.DockInside(this, InnerDock.Bottom, new Vector2(mSize.x, mSize.x / 2.0f));
		mResourceLabel.MoveToTop();
		
        if (mResourceName == "Gold")
            mResourceLabel.Text = FLoc.Format("RewardReveal.Gold", rewardQuantity);
        else if (mResourceName == "Gems")
            mResourceLabel.Text = FLoc.Format("RewardReveal.Gems", rewardQuantity);

		mResourceLabel.Visible = false;

		// The streak label spans from star 1's left to the icon's right, placed between offsets
		// 100 and 32 above star 3's top. The daily-reward label mirrors this below star 3.
		mWinStreakLabel.DockCustom(
			mWin1Off, HorizSide.Left, 0.0f, 
			mResourceIcon, HorizSide.Right, 0.0f, 
			mWin3Off, VertSide.Top, 100.0f, 
			mWin3Off, VertSide.Top, 32.0f);
		mWinStreakLabel.MoveToTop();

		mDailyRewardLabel.DockCustom(
			mWin1Off, HorizSide.Left, 0.0f, 
			mResourceIcon, HorizSide.Right, 0.0f, 
			mWin3Off, VertSide.Bottom, -30.0f, 
			mWin3Off, VertSide.Bottom, -100.0f);
		mDailyRewardLabel.MoveToTop();

		// StartDrain reads these values, so Setup must run before it.
		RewardQuantity = rewardQuantity;
		WinStreak = winStreak;
		IsGivingGold = isGivingGold;
		mResourceIcon.Visible = true;
        return true;
	}

	public void StartDrain(Action drainCompleteAction)
	{
        // Without player meta, the callback runs at once and no animation is scheduled.
        if (FApp.PlayerMeta == null)
        {
            if (drainCompleteAction != null) drainCompleteAction();
            return;
        }

        // For any other resource name, mEndQuantity keeps its earlier value.
        if (mResourceName == "Gold") mEndQuantity = FApp.PlayerMeta.Gold;
        else if (mResourceName == "Gems") mEndQuantity = FApp.PlayerMeta.Gems;

		// Ends up as the finish time of the last star lit. For example, WinStreak 2 gives 0.66 +
		// 0.25 = 0.91 seconds. WinStreak 0 leaves it at 0, so the gold drain starts immediately.
		float winStreakActionEndTime = 0.0f;

		// Each star's sequence runs on its own lit sprite and all of them start now, so the delays
		// of 0.33, 0.66 and 1.0 stagger them. Star 1 also resets the text to zero of three first.
		if (WinStreak >= 1)
		{
			FEntityActionSequence action = new FEntityActionSequence(
				new FEntityActionCallMethod(()=>{ 
					mWinStreakLabel.Text = FLoc.GetString("WinStreak.ZeroOfThree");
				}),

				new FEntityActionDelay(0.33f),

				new FEntityActionSpawn(
					new FEntityActionCallMethod(()=>{ 
					mWinStreakLabel.Text = FLoc.GetString("WinStreak.OneOfThree"); 
                    FApp.HUD.CreateAndAddPunchScaleAction(mWinStreakLabel, 0.4f, 0.3f, 1);
					mWin1On.Visible = true;
                    mWin1On.MoveToTop();
                    FApp.SoundManager.PlaySoundSet("UI.PostGame.Gold");
					}),
					new FEntityActionTweenPropertyToFloat(0.25f, "Scale", 3.0f, 1.0f, GoEaseType.Linear)
				)
			);
			mWin1On.AddAction(action);

			winStreakActionEndTime = 0.33f + 0.25f;
		}


		if (WinStreak >= 2)
		{
			FEntityActionSequence action = new FEntityActionSequence(
				new FEntityActionDelay(0.66f),

				new FEntityActionSpawn(
					new FEntityActionCallMethod(()=>{ 
						mWinStreakLabel.Text = FLoc.GetString("WinStreak.TwoOfThree");
                        FApp.HUD.CreateAndAddPunchScaleAction(mWinStreakLabel, 0.4f, 0.3f, 1);
                        mWin2On.Visible = true;
                        mWin2On.MoveToTop();
                        FApp.SoundManager.PlaySoundSet("UI.PostGame.Gold");
					}),
					new FEntityActionTweenPropertyToFloat(0.25f, "Scale", 3.0f, 1.0f, GoEaseType.Linear)
				)
			);
			mWin2On.AddAction(action);

			winStreakActionEndTime = 0.66f + 0.25f;
		}

		if (WinStreak >= 3)
		{
			FEntityActionSequence action = new FEntityActionSequence(
				new FEntityActionDelay(1.0f),

				new FEntityActionSpawn(
					new FEntityActionCallMethod(()=>{ 
						mWinStreakLabel.Text = FLoc.GetString("WinStreak.ThreeOfThree");
                        FApp.HUD.CreateAndAddPunchScaleAction(mWinStreakLabel, 0.4f, 0.3f, 1);
                        mWin3On.Visible = true;
                        mWin3On.MoveToTop();
                        FApp.SoundManager.PlaySoundSet("UI.PostGame.Gold");
					}),
					new FEntityActionTweenPropertyToFloat(0.25f, "Scale", 3.0f, 1.0f, GoEaseType.Linear)
				)
			);
			mWin3On.AddAction(action);

			winStreakActionEndTime = 1.0f + 0.25f;
		}

		// Three sequences start together after the star delay: the icon shakes and slides down,
		// RewardQuantity counts down over 2 seconds, and the label sequence drives draining,
		// fade-out and cleanup.
		if (IsGivingGold)
		{
            // One shake lasts 0.025 + 0.05 + 0.05 = 0.125 seconds, so 16 repeats take 2 seconds,
            // matching the slide down by the node height minus 40.
            FEntityActionSequence shakeAction = new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(0.025f, "x", 288, 283, GoEaseType.SineInOut), // Quick go to the left
				new FEntityActionTweenPropertyToFloat(0.05f, "x", 283, 298, GoEaseType.SineInOut),  // Quick slide to the right
				new FEntityActionTweenPropertyToFloat(0.05f, "x", 298, 288, GoEaseType.SineInOut)); // Quick settle

			FEntityActionSequence moveAction = new FEntityActionSequence(

                new FEntityActionDelay(winStreakActionEndTime),

                new FEntityActionSpawn(
                    new FEntityActionRepeat(16, shakeAction),
					new FEntityActionTweenPropertyToFloat(2.0f, "y", 0.0f, -mSize.y + 40.0f, GoEaseType.SineOut)
				)
			);

            mResourceIcon.AddAction(moveAction);


			// Update label
			shakeAction = new FEntityActionSequence(															
				new FEntityActionDelay(winStreakActionEndTime),
				new FEntityActionTweenPropertyToInt(2.0f, "RewardQuantity", RewardQuantity, 0, GoEaseType.Linear)
            );

            // Runs on this node, lowering the RewardQuantity that HandleUpdate shows on the label
            // and HUD.
            AddAction(shakeAction);


			shakeAction = new FEntityActionSequence(
				new FEntityActionDelay(winStreakActionEndTime), // Start this whole sequence
				new FEntityActionCallMethod(()=>{
					mDraining = true;
					mLastProjectileSpawn = 0.0f;
					mProjectileStartTime = Time.time;

					// Show
					mResourceLabel.Visible = true;
                    FApp.HUD.CreateAndAddPunchScaleAction(mResourceLabel, 0.4f, 2.0f, 5);

				}),

				new FEntityActionDelay(2.0f), 

				new FEntityActionCallMethod(()=>{
					// After the 2-second count, the icon and both streak texts hide, and the
					// amount label fades out while growing to triple scale.
					mResourceIcon.Visible = false;
                    mWinStreakLabel.Visible = false;
                    mDailyRewardLabel.Visible = false;
				}),

				new FEntityActionSpawn(
					new FEntityActionTweenPropertyToFloat(0.5f, "Alpha", 1.0f, 0.0f, GoEaseType.QuadOut),
					new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.0f, 3.0f, GoEaseType.QuadOut)
					),

				new FEntityActionCallMethod(()=>{
					// Draining stops first so that HandleUpdate cannot overwrite the totals
					// ForceComplete sets.
					mDraining = false;
					ForceComplete();
				}),

				new FEntityActionDelay(0.5f), // Allow particles to die out

				new FEntityActionCallMethod(()=>{
					// Runs 0.5 seconds after ForceComplete. The effect and star sprites are
					// released here, and the callback is invoked last.
					FNode.Cleanup(mFX);
					FNode.Cleanup(mWin1Off);
					FNode.Cleanup(mWin1On);
					FNode.Cleanup(mWin2Off);
					FNode.Cleanup(mWin2On);
					FNode.Cleanup(mWin3Off);
					FNode.Cleanup(mWin3On);

					if (drainCompleteAction != null) drainCompleteAction();
				})
			);

            mResourceLabel.AddAction(shakeAction);
		}
		else
		{
			// With no gold given, the stars stay up for 2 seconds counted from now, not from
			// winStreakActionEndTime. Everything then hides and is cleaned up, and the callback
			// runs; mDraining is never set on this path.
			FEntityActionSequence action = new FEntityActionSequence(
				new FEntityActionDelay(2.0f),

				new FEntityActionCallMethod(()=>{
                    mWinStreakLabel.Visible = false;
					mResourceIcon.Visible = false;
                    mDailyRewardLabel.Visible = false;

					FNode.Cleanup(mFX);
					FNode.Cleanup(mWin1Off);
					FNode.Cleanup(mWin1On);
					FNode.Cleanup(mWin2Off);
					FNode.Cleanup(mWin2On);
					FNode.Cleanup(mWin3Off);
					FNode.Cleanup(mWin3On);

					if (drainCompleteAction != null) drainCompleteAction();
				})
			);

			AddAction(action);
		}
	}

	/// <summary>
	/// Sets both HUD resource displays straight to the saved end balance, skipping whatever the
	/// count had reached.
	/// </summary>
	protected void ForceComplete()
	{
		if (mResourceName == "Gold")
		{
			FApp.HUD.PageRewards.ResourceNode.SetDisplayGold(mEndQuantity);
			FApp.HUD.PageBlade.ResourceNode.SetDisplayGold(mEndQuantity);
		}
		else if (mResourceName == "Gems")
		{
			FApp.HUD.PageRewards.ResourceNode.SetDisplayGems(mEndQuantity);
			FApp.HUD.PageBlade.ResourceNode.SetDisplayGems(mEndQuantity);
		}
		else if (mResourceName == "Ink")
		{
			FApp.HUD.PageRewards.ResourceNode.SetDisplayInks(mEndQuantity);
			FApp.HUD.PageBlade.ResourceNode.SetDisplayInks(mEndQuantity);
		}
	}

	/// <summary>
	/// HandleUpdate is subscribed only while the node is on stage, so drain updates stop if the
	/// node is removed.
	/// </summary>
	public override void HandleAddedToStage()
    {
		base.HandleAddedToStage();
		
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
		
		if (!mDraining)
			return;

		if (mResourceName == "Gold")
		{
            // Example: with mEndQuantity 500 and RewardQuantity tweened down to 120, both HUDs
            // show 380. At 0, the label falls back to the resource's visible name.
            mResourceLabel.Text = RewardQuantity > 0 ? FLoc.Format("RewardReveal.Gold", RewardQuantity) : FLoc.GetString("Resource.Gold.VisibleName");
			FApp.HUD.PageRewards.ResourceNode.SetDisplayGold(mEndQuantity - RewardQuantity);
			FApp.HUD.PageBlade.ResourceNode.SetDisplayGold(mEndQuantity - RewardQuantity);
		}
		else if (mResourceName == "Gems")
		{
            mResourceLabel.Text = RewardQuantity > 0 ? FLoc.Format("RewardReveal.Gems", RewardQuantity) : FLoc.GetString("Resource.Gems.VisibleName");
			FApp.HUD.PageRewards.ResourceNode.SetDisplayGems(mEndQuantity - RewardQuantity);
			FApp.HUD.PageBlade.ResourceNode.SetDisplayGems(mEndQuantity - RewardQuantity);
		}
		else if (mResourceName == "Ink")
		{
            mResourceLabel.Text = RewardQuantity > 0 ? FLoc.Format("RewardReveal.Ink", RewardQuantity) : FLoc.GetString("Resource.Ink.VisibleName");
			FApp.HUD.PageRewards.ResourceNode.SetDisplayInks(mEndQuantity - RewardQuantity);
			FApp.HUD.PageBlade.ResourceNode.SetDisplayInks(mEndQuantity - RewardQuantity);
		}

		// Spawns only within 1.5 seconds of the drain start and more than 0.1 seconds after the
		// last spawn, and then only on a random coin flip, which thins spawns further.
		if ((Time.time - mProjectileStartTime) < cProjectileTime &&
			(Time.time - mLastProjectileSpawn) > cMinProjectileInterval &&
            FRandom.Generic.RandBool())
		{
			SpawnProjectile();
		}
	}

	/// <summary>
	/// Creates one sprite near the icon and flies it toward the HUD label for the resource, using
	/// that label's global position as the target. The sprite is parented to the rewards page.
	/// </summary>
	protected void SpawnProjectile()
	{
		string projectileName = string.Empty;
		Vector2 targetPos = Vector2.zero;

		if (mResourceName == "Gold")
		{
            projectileName = "IconGold.64.png";

			FLabel label = FApp.HUD.PageRewards.ResourceNode.GoldLabel;
			targetPos = label.Parent.LocalToGlobal(label.Position);
		}
        else if (mResourceName == "Gems")
        {
            projectileName = "IconGems.64.png";

            FLabel label = FApp.HUD.PageRewards.ResourceNode.GemsLabel;
            targetPos = label.Parent.LocalToGlobal(label.Position);
        }

		// For any name other than "Gold" or "Gems", projectileName stays empty and the target
		// stays at zero.
		FSprite sprite = new FSprite(projectileName);
		sprite.SetParent(FApp.HUD.PageRewards);
		// The start point is random: x is within half the node width either side of the icon's
		// center, and y is within 20 units.
		sprite.DockInside(mResourceIcon, InnerDock.Center, 64, 64, FRandom.Generic.RangeFloat(-mSize.x / 2.0f, mSize.x / 2.0f), FRandom.Generic.RangeFloat(-20, 20));

		// The sprite rises 150 units in 0.15 seconds, then moves to the target in 0.3 seconds.
		// That totals 0.45 seconds, the delay before the sprite is cleaned up.
		FEntityActionSequence action = new FEntityActionSequence(
			new FEntityActionTweenPropertyToFloat(0.15f, "y", sprite.Position.y + 150.0f, GoEaseType.SineIn),
			new FEntityActionSpawn(
				new FEntityActionTweenPropertyToFloat(0.3f, "y", targetPos.y,  FRandom.Generic.RandBool() ? GoEaseType.ElasticIn : GoEaseType.BackOut),
				new FEntityActionTweenPropertyToFloat(0.3f, "x", targetPos.x,  GoEaseType.SineIn)
				)
			);

		sprite.AddAction(action);

		FGameUtil.DelayExecute(0.45f, () => {
			FNode.Cleanup(sprite);
		});

		mLastProjectileSpawn = Time.time;
	}

	/// <summary>
	/// Spins forever at 360 degrees every 0.4 seconds, until StopSpin removes every action on the
	/// icon, including any added by StartDrain.
	/// </summary>
	public void StartSpin(bool randomizeStart)
	{
		if (randomizeStart)
			mResourceIcon.Rotation = FRandom.Generic.RangeFloat(0.0f, 360.0f);
		
		mResourceIcon.AddAction(new FEntityActionRepeat(-1, new FEntityActionTweenPropertyByFloat(0.4f, "Rotation", 360.0f, GoEaseType.Linear)));
	}

	public void StopSpin()
	{
		mResourceIcon.RemoveAllActions();
	}

	/// <summary>
	/// Keeps only one effect at a time by cleaning up any earlier one first. The effect fills the
	/// icon and is released by StartDrain's cleanup.
	/// </summary>
	public void StartFX(string prefabName)
	{
		if (mFX != null)
		{
			FNode.Cleanup(mFX);
			mFX = null;
		}
		
		mFX = new FGameObjectNode(prefabName);
		mFX.SetParent(mResourceIcon);
		mFX.ExpandToFill(mResourceIcon);
	}

	public void AddPosition(Vector2 pos)
	{
		if (Positions == null)
			Positions = new List<Vector2>(4);

		Positions.Add(pos);
	}

	/// <summary>
	/// Returns zero for indices past the end; AddPosition must have been called at least once
	/// before this.
	/// </summary>
	public Vector2 GetPosition(int index)
	{
		if (index >= Positions.Count)
			return Vector2.zero;
		
		return Positions[index];
	}
	
	/// <summary>
	/// Tweens Position linearly to the stored point over 0.3 seconds by default; an out-of-range
	/// index sends the node to zero.
	/// </summary>
	public void MoveToPosition(int index, float time = 0.3f)
	{
		Vector2 pos = GetPosition(index);
		AddAction(new FEntityActionTweenPropertyToVector2(time, "Position", pos, GoEaseType.Linear));
	}
}
