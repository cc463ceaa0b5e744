/*
 * Drives one quest card on the HUD quest page: it builds a poster of title, details, progress bar,
 * reward icon and action buttons once, then attaches or detaches those children to match the quest
 * whose database id it holds. SetQuest chooses the card's state (empty, on cooldown, active or
 * complete) and which button applies, then calls SetupRewards and SetupProgressbar, and for
 * complete quests SetupCompletedLayout. While on stage, HandleUpdate runs every frame to refresh
 * timer quests, toggle the skip button and spawn reward projectiles during a redeem. The redeem
 * and skip handlers call FApp.MetaManager and play dissolve, discard and arrive effects through
 * timed action sequences, which set and clear the public IsSwapping, IsWaitingArrival and
 * IsSkipping flags. Size is set only by Layout and stays zero until then, so every size-based dock
 * depends on Layout having run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TangoSim;
using TangoMeta;

public class FQuestItem : FNode
{
	/// <summary>
	/// Set by HandleSkipQuestConfirmed and cleared two seconds into the discard sequence, at the
	/// end of the arrive pop tween, on a failed skip, or by RemoveSwappingFXs.
	/// </summary>
	public bool IsSwapping = false;
	/// <summary>
	/// Set when a dissolve started from a redeem finishes its under effect; cleared by
	/// DoRewardAnimation and RemoveSwappingFXs.
	/// </summary>
	public bool IsWaitingArrival = false;
	/// <summary>
	/// Stays true after a successful skip; only a failed skip callback or RemoveSwappingFXs sets it
	/// back to false.
	/// </summary>
	public bool IsSkipping = false;
	
	protected FSprite mBackground = null;
	protected FSprite mCooldownBackground = null;
	protected FNode mRewardsNode = null;
	protected FNode mQuestNode = null;
	protected FLabel mTitle = null;
	protected FLabel mDetails = null;
	/// <summary>
	/// Base reward icon box; SetupRewards scales it by 1.3 or 1.8 for single rewards, and
	/// SetupCompletedLayout doubles it to 192x192 for pack and card rewards.
	/// </summary>
	protected Vector2 mRewardIconSize = new Vector2(96.0f, 96.0f);
	protected FSprite mRewardIcon = null;
	protected FSprite mCompletedRewardIcon= null;
	protected FNode mWaxSealedNode = null;
	protected FSprite mWaxSealedIcon = null;
	protected FLabel mWaxSealedText = null;
	protected FLabel mRewardText = null;
	protected FLabel mProgressText = null;
	protected FUIProgressBar mProgress = null;
	protected FUIButton mPlayButton = null;
	protected FUIButton mGoToButton = null;
	protected FSprite mNewPlayHintBackground = null;
	protected FLabel mNewPlayHintText = null;
	protected FSprite mNewGoToHintBackground = null;
	protected FLabel mNewGoToHintText = null;
	protected FSprite mNewRedeemHintBackground = null;
	protected FLabel mNewRedeemHintText = null;
	protected FUIButton mCancelButton = null;
	protected FUIButton mRedeemButton = null;
	protected FUIButton mSkipButton = null;
	/// <summary>
	/// True only between AnimateProgress starting and its counter tween ending; UpdateAnimation
	/// writes the counter text only while it is set.
	/// </summary>
	protected bool mProgressBarTweening = false;
	/// <summary>
	/// Cleared by every SetQuest call and set after a successful redeem; HandleUpdate spawns reward
	/// projectiles only while it is true.
	/// </summary>
	protected bool mRedeeming = false;
	protected bool mRedeemAnimating = false;
	/// <summary>
	/// -1 means the card holds no quest; the card keeps only this id, and Quest looks the object up
	/// again on every access.
	/// </summary>
	protected int mQuestDBID = -1;
	protected int mNextQuestDBID = -1;
	protected string mRewardResourceName = null;
	protected int mNumberProjectilesToSpawn = 0;
	protected int mNumberProjectilesSpawned = 0;
	/// <summary>
	/// HandleUpdate spawns projectiles only while less than RewardProjectileSpawnTime has passed
	/// since this time and more than 0.01 s since mLastProjectileSpawn.
	/// </summary>
	protected float mProjectileStartTime = -1.0f;
	protected float mLastProjectileSpawn = -1.0f;
	/// <summary>
	/// Balance shown after the reward lands; SpawnRewardProjectile subtracts RewardQuantity from it
	/// to show the balance from before the reward.
	/// </summary>
	protected int mEndQuantity = 0;
	protected FGameObjectNode mRewardFX = null;
	protected FGameObjectNode mButtonReadyLoopFX = null;
	protected FGameObjectNode mButtonReadyPressFX = null;
	protected FGameObjectNode mQuestDissolveAboveFX = null;
	protected FGameObjectNode mQuestDissolveUnderFX = null;
	protected FGameObjectNode mQuestDiscardAboveFX = null;
	protected FGameObjectNode mQuestDiscardUnderFX = null;
	protected FGameObjectNode mQuestArriveAboveFX = null;
	protected FGameObjectNode mQuestArriveUnderFX = null;

	/// <summary>
	/// Every child is created once here and hung under mQuestNode, so SetQuest changes the card
	/// only by attaching and detaching these nodes, never by rebuilding them.
	/// </summary>
	public FQuestItem()
	{
		// All card content sits under this inner node so that the scale pulses, arrive pop and
		// alpha fades move the whole card, while effects parented to this outer node stay visible
		// when the card fades to zero alpha.
		mQuestNode = new FNode("QuestNode");
		mQuestNode.SetParent(this);
		
		mBackground = new FSprite("QuestItemBG", "PosterQuestActive.png");
		mBackground.SetParent(mQuestNode);
		
		mCooldownBackground = new FSprite("QuestItemCDBG", "PosterQuestInactive.png");
		mCooldownBackground.SetParent(mQuestNode);

		mTitle = new FLabel("QuestItemName", "DefaultStyle", FLoc.GetString("NoQuest.Title"), 48, true);
		mTitle.Color = FUI.Colors.UITitle;
		mTitle.Wrap = true;
		mTitle.SetParent(mQuestNode);

		mDetails = new FLabel("QuestItemDetails", "DefaultStyleLight", string.Empty, 36, true);
		mDetails.Color = FColorNames.Get("UIBody");
		mDetails.Wrap = true;
		mDetails.JustificationY = FNode.Sides.Top;
		mDetails.SetParent(mQuestNode);

		mProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png");
		mProgress.SetParent(mQuestNode);
		mProgress.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
		mProgress.DefaultForegroundColor = FColorNames.Get("UIBlueButton");
		mProgress.SetForegroundColor(FColorNames.Get("UIBlueButton"));

		mProgressText = new FLabel("DefaultStyleLightStroke", "Reward", 36.0f);
		mProgressText.SetParent(mQuestNode);

		mRewardsNode = new FNode("RewardsNode");
		mRewardsNode.SetParent(mQuestNode);

		mRewardIcon = new FSprite("RewardIcon", "IconGold.64.png");
		mRewardIcon.SetParent(mRewardsNode);

		mRewardText = new FLabel("DefaultStyleStroke", "Reward", 48.0f, true);
		mRewardText.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
		mRewardText.Color = FColorNames.Get("UIBody");
		mRewardText.SetParent(mRewardsNode);
		
		mSkipButton = new FUIButton("SkipButton");
		mSkipButton.SetParent(mQuestNode);
		mSkipButton.SetBackground("ButtonTrash.png");
		mSkipButton.AddHandleRelease(HandleSkipButton);
		mSkipButton.ClearTooltip();
		mSkipButton.AddSmartTooltipLine("QuestSkipButton.Rollover.Title");
		mSkipButton.AddSmartTooltipLine("QuestSkipButton.Rollover.Details");
		mSkipButton.TooltipDock = OuterDock.BottomRight;

		mPlayButton = new FUIButton("PlayButton");
		mPlayButton.SetParent(mQuestNode);
		mPlayButton.SetBackground("SpindleButtonBlue.png");
		mPlayButton.AddHandleRelease(HandlePlayButton);
		mPlayButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mPlayButton.SetText(FLoc.GetString("PlayButtonLowercase"), "DefaultStyleStroke", FUI.Buttons.ButtonPointSize, 14.0f);

		mGoToButton = new FUIButton("GoToButton");
		mGoToButton.SetParent(mQuestNode);
		mGoToButton.SetBackground("SpindleButtonBlue.png");
		mGoToButton.AddHandleRelease(HandleGoToButton);
		mGoToButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mGoToButton.SetText(FLoc.GetString("LetsGoButton"), "DefaultStyleStroke", FUI.Buttons.ButtonPointSize, 14.0f);

		mRedeemButton = new FUIButton("RedeemButton");
		mRedeemButton.SetParent(mQuestNode);
		mRedeemButton.SetBackground("SpindleButtonGreen.png");
		mRedeemButton.AddHandleRelease(HandleRedeemButton);
		mRedeemButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mRedeemButton.SetText(FLoc.GetString("CollectButtonLowercase"), "DefaultStyleStroke", FUI.Buttons.ButtonPointSize, 14.0f);

		mCancelButton = new FUIButton("CancelButton");
		mCancelButton.SetParent(mQuestNode);
		mCancelButton.SetBackground("SpindleButtonRed.png");
		mCancelButton.AddHandleRelease(HandleCancelButton);
		mCancelButton.SetText(FLoc.GetString("CancelButton"), "DefaultStyleLightStroke", FUI.Buttons.ButtonPointSize, 14.0f);

		// Each badge name is built from this node's Name, and each badge is parented to its button
		// so it is attached and detached together with that button.
		FApp.HUD.AllocateNewCount(Name + ".ButtonPlay.New", out mNewPlayHintText, out mNewPlayHintBackground);
		mNewPlayHintBackground.SetParent(mPlayButton);
		mNewPlayHintText.Text = "1";
		FApp.HUD.AllocateNewCount(Name + ".ButtonRedeem.New", out mNewRedeemHintText, out mNewRedeemHintBackground);
		mNewRedeemHintBackground.SetParent(mRedeemButton);
		mNewRedeemHintText.Text = "1";
		FApp.HUD.AllocateNewCount(Name + ".ButtonGoTo.New", out mNewGoToHintText, out mNewGoToHintBackground);
		mNewGoToHintBackground.SetParent(mGoToButton);
		mNewGoToHintText.Text = "1";
		
		mCompletedRewardIcon = new FSprite("CompletedRewardIcon", "StoreGoldPile.png");
		mCompletedRewardIcon.SetParent(mQuestNode);
		
		// The ready-loop effect is a child of the redeem button, so it shows only while SetQuest
		// has the redeem button attached.
		mButtonReadyLoopFX = new FGameObjectNode("Prefabs/UI/FXQuestButtonLoop");
		mButtonReadyLoopFX.SetParent(mRedeemButton);
		mButtonReadyLoopFX.Scale = 0.025f;
		mButtonReadyLoopFX.MoveToBottom();

		// The seal node is left unparented here; SetQuest attaches it only when the quest has
		// wax-sealed text.
		mWaxSealedNode = new FNode("WaxSealedNode");
		mWaxSealedIcon = new FSprite("WaxSealedIcon", "WaxSeal.png");
		mWaxSealedIcon.SetParent(mWaxSealedNode);
		mWaxSealedIcon.Rotation = 10.0f;
		mWaxSealedText = new FLabel("DefaultStyleLightStroke", string.Empty, 36);
		mWaxSealedText.Color = FUI.Colors.UITitle;
		mWaxSealedText.SetParent(mWaxSealedNode);
	}
	
	public Vector2 Size
	{
		get;
		protected set;
	}

	/// <summary>
	/// True whenever the lookup yields no quest, which includes a null PlayerMeta.
	/// </summary>
	public bool IsAvailable
	{
		get
		{
			return Quest == null;
		}
	}
	
	public bool IsRedeeming
	{
		get { return mRedeeming; }
	}
	
	/// <summary>
	/// Bar box derived from the card width: a 440-wide card gives a 264x64 bar.
	/// </summary>
	protected Vector2 mProgressSize
	{
		get { return new Vector2(Size.x * 0.6f, 64); }
	}
	
	protected Vector2 mRewardTitleSize
	{
		get { return new Vector2(Size.x * 0.38f, 64); }
	}
	
	public FUIButton PlayButton
	{
		get { return mPlayButton; }
	}
	
	public FUIButton GoToButton
	{
		get { return mGoToButton; }
	}
	
	/// <summary>
	/// The start value for the counter tween in AnimateProgress, stored by InitAnimateProgress.
	/// </summary>
	public float PrevAnimateProgress
	{
		get; set;
	}
	
	/// <summary>
	/// AnimateProgress tweens this property by its string name, "CurrAnimateProgress", so renaming
	/// it or making it non-public would break that tween.
	/// </summary>
	public float CurrAnimateProgress
	{
		get; set;
	}
	
	protected float MaxAnimateProgress
	{
		get; set;
	}

	public int RewardQuantity
	{
		get; set;
	}
	
	public FNode QuestNode
	{
		get { return mQuestNode; }
	}
	
	public FUIButton RedeemButton
	{
		get { return mRedeemButton; }
	}

	/// <summary>
	/// Resolved on every read, so a quest removed from PlayerMeta makes the card behave as empty at
	/// once.
	/// </summary>
	public FQuest Quest
	{
		get
		{
			if (FApp.PlayerMeta == null)
			{
				return null;
			}
			return FApp.PlayerMeta.Quests.GetQuestByDBID(mQuestDBID);
		}
	}

	public FQuest NextQuest
	{
		get
		{
			if (FApp.PlayerMeta == null)
			{
				return null;
			}
			return FApp.PlayerMeta.Quests.GetQuestByDBID(mNextQuestDBID);
		}
	}

	/// <summary>
	/// Picks the icon by reward entity: a resource matches its name against the resource manager's
	/// types, a pack uses its proto pack's store image, and a card uses the quest's RewardIcon with
	/// ".png" added if missing. Any other entity, or no match, leaves iconString empty, which
	/// SetupRewards treats as a reason to hide the reward row. A null quest returns two empty
	/// strings.
	/// </summary>
	public static void GetQuestRewardInfo(FProtoQuest quest, out string rewardString, out string iconString)
	{
		rewardString = string.Empty;
		iconString = string.Empty;
		
		if (quest == null)
		{
			return;
		}
		
		if (quest.Reward.Entity == MetaChangeEntity.Resource)
		{
			FMetaChangeResource metaChangeResource = quest.Reward as FMetaChangeResource;
			
			// The loop does not break, so if several resource types share the name, the last one's
			// medium icon wins.
			for(int d = 0; d < FApp.ResourceManager.ResourceTypes.Count; d ++)
			{
				if(FApp.ResourceManager.ResourceTypes[d].Name == metaChangeResource.ResourceName)
				{
					iconString = FApp.ResourceManager.ResourceTypes[d].MediumIcon;
				}
			}
		}
		else if (quest.Reward.Entity == MetaChangeEntity.Pack)
		{
			FMetaChangePack metaChangePack = quest.Reward as FMetaChangePack;
			FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(metaChangePack.PackName);
			if (protoPack != null)
			{
				iconString = protoPack.StoreImage;
			}
		}
		else if (quest.Reward.Entity == MetaChangeEntity.Card)
		{
			if (!string.IsNullOrEmpty(quest.RewardIcon))
			{
				string spriteImage = quest.RewardIcon;
				if (!spriteImage.EndsWith(".png"))
				{
					spriteImage += ".png";
				}
				iconString = spriteImage;
			}
		}
		
		// rewardString is still empty at this point, so the result is the quantity in plain
		// digits; a quantity of 1 gives "1", which SetupRewards checks for.
		if (!string.IsNullOrEmpty(rewardString))
		{
			rewardString = FLoc.Format("Quest.Reward", quest.Reward.Quantity, rewardString);
		}
		else
		{
			rewardString = quest.Reward.Quantity.ToString();
		}
	}
	
	/// <summary>
	/// Sizes are scaled from a 440x700 reference card: at exactly 440x700 the background is 504x764
	/// and the title box is 424x128, pushed 12 units into the top edge.
	/// </summary>
	public void Layout(Vector2 size, bool fromRewardPage = false)
	{
		Size = size;

		Vector2 backgroundSize = new Vector2(size.x + 64 * (size.x / 440), size.y + 64 * (size.y / 700));
		Vector2 titleSize = new Vector2(size.x - 16, 128 * (size.y / 700));
		
		mQuestNode.DockInside(this, InnerDock.Center, Size);
		mBackground.DockInside(mQuestNode, InnerDock.Center, backgroundSize);
		mCooldownBackground.DockInside(mQuestNode, InnerDock.Center, backgroundSize);
		mTitle.DockInside(mQuestNode, InnerDock.Top, titleSize, 0, -12 * (size.y / 700));
		// On the reward page the details box is 80 high instead of 128, and the reward row sits 28
		// units up from the bottom instead of 36 (3.5 or 4.5 times cMargin).
		if(fromRewardPage == true)
		{
			mDetails.DockOutside(mTitle, OuterDock.Bottom, new Vector2(Size.x - (cMargin * 6), 80), 0, -cMargin * 2);
		}
		else
		{
			mDetails.DockOutside(mTitle, OuterDock.Bottom, new Vector2(Size.x - (cMargin * 6), 128), 0, -cMargin * 2);
		}
		
		if(fromRewardPage == true)
		{
			mRewardsNode.DockInside(mQuestNode, InnerDock.Bottom, new Vector2(Size.x - (cMargin * 6), 112), 0, cMargin * 3.5f);
		}
		else
		{
			mRewardsNode.DockInside(mQuestNode, InnerDock.Bottom, new Vector2(Size.x - (cMargin * 6), 112), 0, cMargin * 4.5f);
		}
		
		// The four action buttons share one centered box, 60% of the card width by 96; SetQuest
		// keeps at most one of them attached, so they never overlap on screen.
		mPlayButton.DockInside(mQuestNode, InnerDock.Center, Size.x * 0.6f, 96);
		mGoToButton.DockInside(mQuestNode, InnerDock.Center, Size.x * 0.6f, 96);
		mRedeemButton.DockInside(mQuestNode, InnerDock.Center, Size.x * 0.6f, 96);
		mCancelButton.DockInside(mQuestNode, InnerDock.Center, Size.x * 0.6f, 96);
		mNewPlayHintBackground.DockInside(mPlayButton, InnerDock.TopRight, 48.0f, 48.0f, 6.0f, 4.0f);
		mNewGoToHintBackground.DockInside(mGoToButton, InnerDock.TopRight, 48.0f, 48.0f, 6.0f, 4.0f);
		mNewRedeemHintBackground.DockInside(mRedeemButton, InnerDock.TopRight, 48.0f, 48.0f, 6.0f, 4.0f);
		
		// Sits outside the card's left edge, offset by -16 and -40 units.
		mSkipButton.DockOutside(mQuestNode, OuterDock.Left, new Vector2(64, 64), -cMargin * 2, -cMargin * 5);
		mWaxSealedNode.DockInside(mQuestNode, InnerDock.TopRight, 128, 128, 56, 16);
		mWaxSealedIcon.ExpandToFill(mWaxSealedNode, 0.0f, 0.0f);
		mWaxSealedText.DockInside(mWaxSealedNode, InnerDock.Top, 128, 64.0f, 0, -12);
		mButtonReadyLoopFX.DockInside(mRedeemButton, InnerDock.Center, size.x * 0.6f, 80);
	}
	
	/// <summary>
	/// Removing the handler before adding it keeps a second stage addition from registering
	/// HandleUpdate twice.
	/// </summary>
	public override void HandleAddedToStage() 
	{
		base.HandleAddedToStage();
		
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}
	
	/// <summary>
	/// Stops and drops this node's own action sequences (discard, dissolve, arrive, counter tween),
	/// so none of their callbacks run after the card leaves the stage.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		StopAllActions();
		RemoveAllActions();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}
	
	protected const float RewardProjectileSpawnTime = 0.5f;
	
	/// <summary>
	/// Runs every frame while the card is on stage, through the signal registered in
	/// HandleAddedToStage.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		UpdateQuestTimer();

		// A projectile spawns only during a redeem, within 0.5 s of mProjectileStartTime, more
		// than 0.01 s after mLastProjectileSpawn, and on a random coin flip, so the spawn rate
		// varies from frame to frame.
		if (mRedeeming && UnityEngine.Time.time - mProjectileStartTime < RewardProjectileSpawnTime && UnityEngine.Time.time - mLastProjectileSpawn > 0.01f && FRandom.Generic.RandBool())
		{
			SpawnRewardProjectile(mRewardResourceName);
		}
		if (mSkipButton.OnStage)
		{
			FPlayerMeta playerMeta = FApp.PlayerMeta;
			bool visible = playerMeta != null && playerMeta.CanAbandonQuestAtTime(FApp.UtcNow) && !FApp.IsAbandoningQuest;
			// Visibility and enabled state change only when the computed value differs, so they
			// are not reset every frame.
			if (mSkipButton.Visible != visible)
			{
				mSkipButton.Visible = visible;
				mSkipButton.Enable(visible);
			}
		}
	}
	
	/// <summary>
	/// Refreshes timer quests only when they are off cooldown and their text is not yet the
	/// localized complete string.
	/// </summary>
	protected void UpdateQuestTimer()
	{
		if (Quest == null)
		{
			return;
		}
		
		if (Quest.IsTimerQuest && !Quest.OnCooldown && mProgressText.Text != FLoc.GetString("Quest.Progress.Complete"))
		{
			FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
			FMetaRequirementData data = new FMetaRequirementData
			{
				PlayerMeta = FApp.PlayerMeta,
				PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null
			};
			// Re-runs the quest's requirement check against current player stats so that
			// Quest.Complete is current before it is read below.
			Quest.CheckProgress(data);
			
			// Progress is elapsed time over total time: a quest created 30 s ago with 90 s left
			// gives 30 / 120 = 0.25.
			TimeSpan start = DateTime.UtcNow - Quest.QuestCreatedOnUTC;
			TimeSpan end = start + Quest.QuestTimeRemaining();
			int startSeconds = (int) start.TotalSeconds;
			int endSeconds = (int) end.TotalSeconds;
			// Replaces a zero or negative total so the division below always has a positive
			// denominator.
			if(endSeconds <= 0)
			{
				endSeconds = 101;
			}
			float progress = Mathf.Clamp01((float)startSeconds / (float)endSeconds);
			if (Quest.Complete) 
			{
				progress = 1.0f;
			}
			TimeSpan ts = Quest.QuestTimeRemaining();
			float seconds = (float) ts.TotalSeconds;
			// The remaining seconds are rounded up first, so 89.2 s left is formatted as 90 s.
			string remainingTimeString = FGameUtil.LocalizedTimeIntervalToShortString( (float) Math.Ceiling(seconds), 2, false, 1, 1, 1, 1, 1);

			mProgress.SetPercentage(progress, true, true);
			
			// On completion the quest page is asked to refresh its cards, and the time text below
			// is left as it was.
			if(Quest.Complete)
			{
				FApp.HUD.PageQuest.RefreshQuestCards();
			}
			
			if (!Quest.Complete) 
			{
				mProgressText.Text = remainingTimeString;
			}
		}
	}
	
	public void SetNextQuest(FQuest userQuest)
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		
		if (userQuest == null)
		{
			mNextQuestDBID = -1;
		}
		else
		{
			mNextQuestDBID = userQuest.Quest.DBID;
		}
	}
	
	/// <summary>
	/// Stores the quest id, then attaches and detaches children to match one of four states: no
	/// quest, cooldown, active, or complete. fromRewardScreen shows the quest without buttons and
	/// ignores cooldown. It returns without changing anything when PlayerMeta is null.
	/// </summary>
	public void SetQuest(FQuest userQuest, bool fromRewardScreen = false)
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		if (userQuest == null)
		{
			mQuestDBID = -1;
		}
		else
		{
			mQuestDBID = userQuest.Quest.DBID;
		}
		
		// Restores the redeem flag and the alpha, because a finished dissolve or discard effect
		// leaves mQuestNode at zero alpha.
		mRedeeming = false;
		mQuestNode.Alpha = 1.0f;
		
		// Any pending next quest set through SetNextQuest is dropped whenever a quest is assigned.
		mNextQuestDBID = -1;
		
		// An empty slot, or no MetaManager, shows only the cooldown poster.
		if (Quest == null || FApp.MetaManager == null)
		{
			mCooldownBackground.SetParent(mQuestNode);
			mRewardsNode.Unparent();
			mTitle.Unparent();
			mBackground.Unparent();
			mDetails.Unparent();
			mSkipButton.Unparent();
			mPlayButton.Unparent();
			mGoToButton.Unparent();
			mRedeemButton.Unparent();
			mCompletedRewardIcon.Unparent();
			mCancelButton.Unparent();
			mProgress.Unparent();
			mProgressText.Unparent();
			mProgress.Unparent();
			mProgressText.Unparent();
			return;
		}

		if (!fromRewardScreen && Quest.OnCooldown)
		{
			mCooldownBackground.SetParent(mQuestNode);
			mRewardsNode.Unparent();
			mTitle.Unparent();
			mDetails.Unparent();
			mBackground.Unparent();
			mSkipButton.Unparent();
			mPlayButton.Unparent();
			mGoToButton.Unparent();
			mCancelButton.Unparent();
			mRedeemButton.Unparent();
			mCompletedRewardIcon.Unparent();
			mProgress.Unparent();
			mProgressText.Unparent();
		}
		else
		{
			mBackground.SetParent(mQuestNode);
			mTitle.SetParent(mQuestNode);
			mDetails.SetParent(mQuestNode);
			mRewardsNode.SetParent(mQuestNode);
			mCooldownBackground.Unparent();
			// proto is used below without a null check, so a quest name unknown to QuestManager
			// would throw when its fields are read.
			FProtoQuest proto = FMeta.QuestManager.GetQuest(Quest.Name);
			mTitle.Text = FLoc.GetString(Quest.Name + ".Title");
			mDetails.Text = FLoc.GetString(Quest.Name + ".Details");
			
			if (!string.IsNullOrEmpty(Quest.WaxSealedText))
			{
				mWaxSealedNode.SetParent(mQuestNode);
				mWaxSealedText.Text = Quest.WaxSealedText;
			}
			else
			{
				mWaxSealedNode.Unparent();
			}
		
			// Progress is re-checked only for quests that show a Play or GoTo button, so that
			// Quest.Complete is current before the button is chosen.
			if ( (proto.ShowPlayButton || proto.ShowGoToButton) == true ) 
			{
				FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
				FMetaRequirementData data = new FMetaRequirementData
				{
					PlayerMeta = FApp.PlayerMeta,
					PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null
				};
				Quest.CheckProgress(data);
			}
			
			if (!fromRewardScreen)
			{
				if ((proto.ShowPlayButton || proto.ShowGoToButton) == true)
				{
					// A complete quest, or no ServerGameManager, gets no play-type button; the
					// complete branch further down adds the redeem button instead.
					if (FApp.ServerGameManager != null && !Quest.Complete)
					{
						// During matchmaking the card offers only Cancel; HandleCancelButton
						// re-runs SetQuest afterwards to bring Play or GoTo back.
						if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking)
						{
							mCancelButton.SetParent(mQuestNode);
							mPlayButton.Unparent();
							mGoToButton.Unparent();
							mRedeemButton.Unparent();
							mCompletedRewardIcon.Unparent();
						}
						else
						{
							// When a quest sets both flags, GoTo takes precedence over Play.
							if (proto.ShowGoToButton == true)
							{
								mGoToButton.SetParent(mQuestNode);
								mPlayButton.Unparent();
							}
							else if (proto.ShowPlayButton == true)
							{
								mPlayButton.SetParent(mQuestNode);
								mGoToButton.Unparent();
							}
							mCancelButton.Unparent();
						}
					}
					else
					{
						mGoToButton.Unparent();
						mPlayButton.Unparent();
						mRedeemButton.Unparent();
						mCompletedRewardIcon.Unparent();
						mCancelButton.Unparent();
					}
				}
				else
				{
					mGoToButton.Unparent();
					mPlayButton.Unparent();
					mRedeemButton.Unparent();
					mCompletedRewardIcon.Unparent();
					mCancelButton.Unparent();
				}
			}
			else
			{
				// The reward screen shows no action buttons.
				mGoToButton.Unparent();
				mPlayButton.Unparent();
				mRedeemButton.Unparent();
				mCompletedRewardIcon.Unparent();
				mCancelButton.Unparent();
			}
			
			// Rewards and progress are set up before the complete branch, which then detaches the
			// reward row and progress bar, so complete cards show only the large completed icon.
			SetupRewards(fromRewardScreen);
			SetupProgressbar(fromRewardScreen);

			if (!fromRewardScreen)
			{
				// Outside the reward screen, a complete quest switches to the complete poster, the
				// redeem button with its loop effect, and the completed reward icon with its
				// pulse.
				if (Quest.Complete)
				{
					mBackground.SetSprite("PosterQuestComplete.png");
					mRedeemButton.SetParent(mQuestNode);
					mButtonReadyLoopFX.SetParent(mRedeemButton);
					mButtonReadyLoopFX.MoveToBottom();
					mCompletedRewardIcon.SetParent(mQuestNode);
					FApp.HUD.PageQuest.SetCompleteFXs(this, true);
					SetupCompletedLayout();
					mPlayButton.Unparent();
					mGoToButton.Unparent();
					mCancelButton.Unparent();
					mRewardsNode.Unparent();
					mProgress.Unparent();
					mProgressText.Unparent();
				}
				else
				{
					mBackground.SetSprite("PosterQuestActive.png");
					mRedeemButton.Unparent();
					FApp.HUD.PageQuest.SetCompleteFXs(this, false);
				}
			}

			// The skip button is shown only for skipable, incomplete quests outside the reward
			// screen; HandleUpdate then controls its visibility each frame.
			if (!fromRewardScreen && (proto.Skipable == true) && !Quest.Complete)
			{
				mSkipButton.SetParent(mQuestNode);
			}
			else
			{
				mSkipButton.Unparent();
			}
		}
	}
	
	/// <summary>
	/// Attaches and fills the bar in one of four modes: timer, counted progress, campaign level
	/// sets, or none. On the reward page a complete quest drops the bar entirely.
	/// </summary>
	protected void SetupProgressbar(bool fromRewardPage)
	{
		if (Quest == null)
		{
			return;
		}
		
		if (fromRewardPage && (Quest.Complete == true))
		{
			mProgress.Unparent();
			mProgressText.Unparent();
			return;
		}
		else if (Quest.IsTimerQuest && !Quest.OnCooldown)
		{
			// Uses the same elapsed-over-total rule as UpdateQuestTimer, but here it also writes
			// the localized complete text once progress reaches 1.
			mProgress.SetParent(mQuestNode);
			mProgressText.SetParent(mQuestNode);
			
			TimeSpan start = DateTime.UtcNow - Quest.QuestCreatedOnUTC;
			TimeSpan end = start + Quest.QuestTimeRemaining();
			int startSeconds = (int) start.TotalSeconds;
			int endSeconds = (int) end.TotalSeconds;
			if(endSeconds <= 0)
			{
				endSeconds = 101;
			}
			float progress = Mathf.Clamp01((float)startSeconds / (float)endSeconds);
			if (Quest.Complete) 
			{
				progress = 1.0f;
			}
			TimeSpan ts = Quest.QuestTimeRemaining();
			float seconds = (float) ts.TotalSeconds;
			string remainingTimeString = FGameUtil.LocalizedTimeIntervalToShortString( (float) Math.Ceiling(seconds), 2, false, 1, 1, 1, 1, 1);
			
			mProgress.SetPercentage(progress, true, true);
			mProgressText.Text = progress >= 1.0f ? FLoc.GetString("Quest.Progress.Complete") : remainingTimeString; 
		}
		else if (Quest.HasVisibleProgress())
		{
			// Counted progress: 3 of a goal of 10 fills 0.3 and shows "Quest.Progress" with 3 and
			// 10; a goal of zero or less is replaced to keep the division defined.
			mProgress.SetParent(mQuestNode);
			mProgressText.SetParent(mQuestNode);
			int progress = Quest.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable);
			int goal = Quest.Goal;
			if(goal <= 0)
			{
				goal = 101;
			}
			float percent = Mathf.Clamp01((float)progress / (float)goal);
			if (Quest.Complete) 
			{
				percent = 1.0f;
			}
			mProgress.SetPercentage(percent, true, true);
			mProgressText.Text = percent >= 1.0f ? FLoc.GetString("Quest.Progress.Complete") : FLoc.Format("Quest.Progress", progress, goal);
		}
		else if (Quest.Quest != null && !string.IsNullOrEmpty(Quest.Quest.QuestCampaign) && FApp.PlayerMeta != null)
		{
			// Campaign progress counts level sets with at least one win on "Normal" against the
			// number of level sets in the campaign group; 2 of 5 fills 0.4.
			FLevelGroupInfo campaignInfo = FApp.PlayerMeta.GetCampaignLevelGroupInfo(Quest.Quest.QuestCampaign);
			FMetaProtoLevelGroup campaignGroup = FMeta.LevelDefManager.GetCampaignGroup(Quest.Quest.QuestCampaign);
			if (campaignInfo == null || campaignGroup == null) 
			{
				mProgress.Unparent();
				mProgressText.Unparent();
			}
			else {

				mProgress.SetParent(mQuestNode);
				mProgressText.SetParent(mQuestNode);
				
				int progress = 0;
				// The goal starts at 4 and keeps that value only when the campaign group has no
				// LevelSets list.
				int goal = 4;
				
				if (campaignGroup.LevelSets != null) {
					goal = campaignGroup.LevelSets.Count;
				}
				if (campaignInfo.Levels != null) {
					foreach (FLevelSetInfo info in campaignInfo.Levels.Values)
					{
						if (info.Difficulties != null && info.Difficulties.ContainsKey("Normal") && info.Difficulties["Normal"].Wins > 0)
						{
							progress ++;
						}
					}
				}
				if(goal <= 0)
				{
					goal = 101;
				}
				float percent = Mathf.Clamp01((float)progress / (float)goal);
				mProgress.SetPercentage(percent, true, true);
				mProgressText.Text = percent >= 1.0f ? FLoc.GetString("Quest.Progress.Complete") : FLoc.Format("Quest.Progress", progress, goal);
			}
		}
		else
		{
			mProgress.Unparent();
			mProgressText.Unparent();
		}
		
		// Reached on every path except the reward-page early return, including paths that have
		// just detached the bar.
		mProgress.DockInside(mQuestNode, InnerDock.Bottom, mProgressSize, 0, -cMargin * 3);
		mProgressText.DockInside(mProgress, InnerDock.Center, mProgressSize);
	}
	
	/// <summary>
	/// Fills the reward row from GetQuestRewardInfo, or detaches the whole row when no icon is
	/// found.
	/// </summary>
	protected void SetupRewards(bool fromRewardPage)
	{
		if (Quest == null)
		{
			return;
		}
		
		string rewardText;
		string iconPath;
		GetQuestRewardInfo(Quest.Quest, out rewardText, out iconPath);
		float textSize = mRewardText.TextWidth;
		
		if (!string.IsNullOrEmpty(iconPath))
		{
			mRewardIcon.SetSprite(iconPath);
		}
		else
		{
			mRewardsNode.Unparent();
			return;
		}
		
		// A single reward shows only an enlarged icon: 1.8x (172.8) and raised by 36 on the card,
		// 1.3x (124.8) and centered on the reward page.
		bool rewardIsOne = rewardText == "1";
		mRewardText.Text = rewardIsOne ? string.Empty : rewardText;
		
		if (rewardIsOne)
		{
			if (fromRewardPage == true)
			{
				mRewardIcon.DockInside(mRewardsNode, InnerDock.Center, mRewardIconSize*1.3f);
			}
			else
			{
				mRewardIcon.DockInside(mRewardsNode, InnerDock.Center, mRewardIconSize*1.8f, 0.0f, cMargin*4.5f);
			}
		}
		else
		{
			// Several rewards keep the 96 icon, shifted 32 left and 40 up, with the count docked
			// to its right in a box 35% of the card width.
			mRewardIcon.DockInside(mRewardsNode, InnerDock.Center, mRewardIconSize, -cMargin * 4, cMargin * 5);
		}
		mRewardIcon.SelfResizeExtents();

		mRewardText.DockOutside(mRewardIcon, OuterDock.Right, new Vector2(Size.x * 0.35f, 64.0f));
		mRewardText.SelfResizeExtents();
	}
	
	/// <summary>
	/// Chooses the large completed-reward art, docks it at the bottom, and starts the pulse. It
	/// does nothing for an empty card or when PlayerMeta is null.
	/// </summary>
	protected void SetupCompletedLayout()  
	{
		if (Quest == null)
		{
			return;
		}
		
		if ((Quest.Quest == null) || (FApp.PlayerMeta == null))
		{
			return;
		}
		
		// Gold and Gems get their pile art; any other resource keeps whatever sprite the icon
		// already had, and is docked in a square 60% of the card width.
		if (Quest.Quest.Reward is FMetaChangeResource) 
		{
			FMetaChangeResource resourceReward = (Quest.Quest.Reward as FMetaChangeResource);
			if (resourceReward.ResourceName == "Gold")
			{
				mCompletedRewardIcon.SetSprite("StoreGoldPile.png");
			}
			if (resourceReward.ResourceName == "Gems")
			{
				mCompletedRewardIcon.SetSprite("StoreGemsPile2.png");
			}	
			
			mCompletedRewardIcon.DockInside(mQuestNode, InnerDock.Bottom, Size.x*0.6f, Size.x*0.6f, 0, -cMargin*2);
		}
		else if (Quest.Quest.Reward is FMetaChangePack)
		{
			// Pack rewards use the pack's store image, or "CardPack001.png" when no image is
			// found.
			string rewardMessage;
			string iconName;
			GetQuestRewardInfo(Quest.Quest, out rewardMessage, out iconName);
			
			if (string.IsNullOrEmpty(iconName))
			{
				mCompletedRewardIcon.SetSprite("CardPack001.png"); 
			}
			else
			{
				mCompletedRewardIcon.SetSprite(iconName);
			}
			
			mCompletedRewardIcon.DockInside(mQuestNode, InnerDock.Bottom, mRewardIconSize * 2.0f, 0, cMargin*4);
		}
		else if (Quest.Quest.Reward is FMetaChangeCard && !string.IsNullOrEmpty(Quest.Quest.RewardIcon))
		{
			// Card rewards get art only when RewardIcon is set; otherwise the icon keeps its
			// previous sprite and dock.
			string spriteImage = Quest.Quest.RewardIcon;
			if (!spriteImage.EndsWith(".png"))
			{
				spriteImage += ".png";
			}
			mCompletedRewardIcon.SetSprite(spriteImage);
			mCompletedRewardIcon.DockInside(mQuestNode, InnerDock.Bottom, mRewardIconSize*2, 0, cMargin*4);
		}
		
		mBackground.SetSprite("PosterQuestComplete.png");
		// Clears earlier actions so that repeated SetQuest calls do not stack several pulses on
		// mQuestNode.
		mQuestNode.RemoveAllActions();
		// One pulse cycle takes 1.4 s: scale rises from 1.0 to 1.05 over 0.7 s, then returns over
		// 0.7 s.
		FEntityActionSequence sequence = new FEntityActionSequence(new FEntityAction[]{
				new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.0f, 1.05f, GoEaseType.Linear),
				new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.05f, 1.0f, GoEaseType.QuadIn)});
		// Repeat count -1 keeps the pulse running until mQuestNode's actions are removed, which
		// HandleRedeemButton, StartQuestArriveFX, RemoveSwappingFXs and this method do.
		FEntityActionRepeat forever = new FEntityActionRepeat(-1, sequence);
		mQuestNode.AddAction(forever);
	}

	/// <summary>
	/// Replaces any current press effect with a new one from prefabName, and detaches it one second
	/// later.
	/// </summary>
	protected void StartReadyButtonPressFX(string prefabName)
	{
		if (mButtonReadyPressFX != null)
		{
			Cleanup(mButtonReadyPressFX);
			mButtonReadyPressFX = null;
		}
		
		mButtonReadyPressFX = new FGameObjectNode(prefabName);
		mButtonReadyPressFX.SetParent(mRedeemButton);
		mButtonReadyPressFX.DockInside(mRedeemButton, InnerDock.Center, Size.x * 0.6f, 80);
		mButtonReadyPressFX.Scale = 0.025f;
		
		// The delegate reads the field when it runs, so if another press effect started in the
		// meantime, it detaches that newer one.
		FGameUtil.DelayExecute(1.0f, delegate()
		{
			if (mButtonReadyPressFX != null)
			{
				mButtonReadyPressFX.Unparent();
			}
		});
	}
	
	/// <summary>
	/// Same replace-then-detach-after-one-second pattern as the press effect, docked at the bottom
	/// of the card.
	/// </summary>
	protected void StartRewardFX(string prefabName)
	{
		if (mRewardFX != null)
		{
			Cleanup(mRewardFX);
			mRewardFX = null;
		}
		
		mRewardFX = new FGameObjectNode(prefabName);
		mRewardFX.SetParent(mQuestNode);
		mRewardFX.DockInside(mQuestNode, InnerDock.Bottom, mRewardIconSize, 0, -cMargin * 2);
		
		FGameUtil.DelayExecute(1.0f, delegate()
		{
			if (mRewardFX != null)
			{
				mRewardFX.Unparent();
			}
		});
	}

	/// <summary>
	/// Returns how many seconds the caller should wait for the reward animation: 0 when nothing is
	/// shown, 2.5 for a resource reward, 1.5 for any other. It always clears IsWaitingArrival
	/// first.
	/// </summary>
	public float DoRewardAnimation()
	{
		IsWaitingArrival = false;
		if(FMeta.QuestManager == null)
		{
			return 0.0f;
		}
		
		if (FApp.HUD.PageQuest.OnStage == false)
		{
			return 0.0f;
		}

		FProtoQuest proto = FMeta.QuestManager.GetQuestByDBID(mQuestDBID);
		
		if(proto == null)
		{
			return 0.0f;
		}
		
		// Only quick-reward quests animate here; the others go through the rewards page in
		// HandleRedeemButton.
		if(proto.QuickReward == false)
		{
			return 0.0f;
		}
		
		FMetaChange change = proto.Reward;
		
		FPageQuickRewards page = new FPageQuickRewards("QuestItem.Redeem.QuickRewardPage");
		page.DarkenPage = false;
		// The card's center is converted to global space so the quick-rewards page starts its
		// animation from this card.
		page.AddRewards(new List<FMetaChange>{change}, mQuestNode.Parent.LocalToGlobal(mQuestNode.Extents.center));
		
		FApp.HUD.PushPage(page
			, true
			, false);
		
		if(change as FMetaChangeResource != null)
		{
			return 2.5f;
		}
		else
		{
			return 1.5f;
		}
	}
	
	/// <summary>
	/// Static and not readonly, so it is one spacing unit of 8 shared by every card; all margins in
	/// this class are multiples of it.
	/// </summary>
	protected static float cMargin = 8.0f;

	/// <summary>
	/// Updates the HUD gold or gems counter and, while the spawn budget lasts, launches one coin or
	/// gem sprite from the completed-reward icon towards that counter.
	/// </summary>
	protected void SpawnRewardProjectile(string resourceName)
	{
		if (string.IsNullOrEmpty(resourceName))
		{
			return;
		}

		string iconName = string.Empty;
		Vector2 iconPosition = Vector2.zero;
		if (resourceName == "Gold")
		{
			iconName = "IconGold.64.png";
			FLabel goldText = FApp.HUD.PageBlade.ResourceNode.GoldLabel;
			iconPosition = goldText.Parent.LocalToGlobal(goldText.Position);
			// Shows the balance from before the reward while coins fly: an end quantity of 1200
			// and a reward of 200 display 1000. This runs on every call, even after the spawn
			// limit is reached.
			FApp.HUD.PageBlade.ResourceNode.SetDisplayGold(mEndQuantity - RewardQuantity);
		}
		else if (resourceName == "Gems")
		{
			iconName = "IconGems.64.png";
			FLabel goldText = FApp.HUD.PageBlade.ResourceNode.GemsLabel;
			iconPosition = goldText.Parent.LocalToGlobal(goldText.Position);
			FApp.HUD.PageBlade.ResourceNode.SetDisplayGems(mEndQuantity - RewardQuantity);
		}
		
		// Resource names other than Gold and Gems pass this point with an empty icon name and a
		// zero target.
		if (mNumberProjectilesSpawned >= mNumberProjectilesToSpawn)
		{
			return;
		}
		
		FApp.HUD.PageBlade.MoveToBottom();
		FApp.HUD.PageBackground.MoveToBottom();
		
		// The HUD target is converted from global space into this card's local space.
		iconPosition = GlobalToLocal(iconPosition);
		
		FSprite sprite = new FSprite(iconName);
		sprite.SetParent(mQuestNode);
		// Each projectile is 64x64, placed at a random x across the completed icon's width and a
		// random y within 20 of its center.
		sprite.DockInside(mCompletedRewardIcon, InnerDock.Center, 64, 64, FRandom.Generic.RangeFloat(-mCompletedRewardIcon.Extents.size.x / 2, mCompletedRewardIcon.Extents.size.x / 2), FRandom.Generic.RangeFloat(-20, 20));
		
		// The sprite first rises 150 units over 0.15 s, then tweens y and x together to the
		// counter over 0.3 s, with a random bounce ease on y.
		FEntityActionSequence seq = new FEntityActionSequence(new FEntityAction[]
		{
			new FEntityActionTweenPropertyToFloat(0.15f, "y", sprite.Position.y + 150, GoEaseType.CubicOut),
			new FEntityActionSpawn(new FEntityAction[]
			{
				new FEntityActionTweenPropertyToFloat(0.3f, "y", iconPosition.y, FRandom.Generic.RandBool() ? GoEaseType.BackOut : GoEaseType.ElasticOut),
				new FEntityActionTweenPropertyToFloat(0.3f, "x", iconPosition.x, GoEaseType.CubicIn),
			})
		});
		
		sprite.AddAction(seq);

		// 0.45 s is the full 0.15 + 0.3 s flight, so the sprite is removed as it arrives.
		FGameUtil.DelayExecute(0.45f, delegate()
		{
			Cleanup(sprite);
		});
	}
	
	/// <summary>
	/// Acts only for a quest in the Complete state and when TryConcernBlock(true) returns false.
	/// The card's pulse is removed before the server call returns.
	/// </summary>
	public void HandleRedeemButton(FUIButton button, FTouch touch)
	{
		if (Quest == null)
		{
			return;
		}

		if (Quest.State != FQuest.States.Complete)
		{
			return;
		}
		
		if (FApp.MetaManager.TryConcernBlock(true))
		{
			return;
		}
		
		mQuestNode.RemoveAllActions();
		
		FApp.MetaManager.CallRedeemQuest(Quest.Name, delegate(FMetaCommand returnedCommand, FMetaCommandResult result)
		{
			FMetaCommandRedeemQuestResult redeemQuestResult = result as FMetaCommandRedeemQuestResult;
			// Success requires both a successful result and a redeem-specific result type.
			if (result.WasSuccessful() && redeemQuestResult != null)
			{
				FConsoleCore.Output("Quest '" + redeemQuestResult.QuestName + "' Redeemed");
				
				FProtoQuest protoQuest = FMeta.QuestManager.GetQuestByDBID(mQuestDBID);
				
				mWaxSealedNode.Unparent();
				mButtonReadyLoopFX.Unparent();
				FApp.HUD.PageQuest.SetCompleteFXs(this, false);
				
				// The pulse was removed before the call, possibly mid-tween, so the scale is set
				// back to 1.
				mQuestNode.Scale = 1.0f;
				
				// Non-quick rewards open the rewards page and dissolve only after Continue is
				// pressed; mRedeeming is set at once and again on Continue.
				if(protoQuest != null && (protoQuest.QuickReward == false))
				{
					FApp.PlayerMeta.SpecialRewards.Clear();
					FApp.HUD.PageRewards.AddRewards(new List<FMetaChange>{protoQuest.Reward}, true);
					FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString(Quest.Name + ".Title"), "Good", true);
					FApp.HUD.PageRewards.ShowStats = false;
					FApp.HUD.PageRewards.ContinuePressAction += delegate()
					{
						mRedeeming = true;
						
						StartQuestDissolveFX(3.6f, true);
					};
					FApp.HUD.PushPage(FApp.HUD.PageRewards, true, false);
					mRedeeming = true;
				}
				else
				{
					// Quick rewards dissolve at once over 3.6 s, which later calls the quest
					// page's CheckNewQuest.
					StartReadyButtonPressFX("Prefabs/UI/FXQuestButtonPress");
					
					StartQuestDissolveFX(3.6f, true);
					
					mRedeeming = true;
				}
				
				// Set on every successful redeem; RemoveSwappingFXs sets it back to false.
				FApp.HUD.PageBlade.FlowManager.SkipFlowCheck = true;
				
				return;
			}
			else
			{
				// On failure only the error is logged; the card keeps its complete layout without
				// its pulse.
				FConsoleCore.Error(result.Detail);
			}
		});
	}

	/// <summary>
	/// Navigates to the quest's target. Priority is campaign, then challenge, then a "Multiplayer"
	/// go-to page; any other GoToPage value does nothing.
	/// </summary>
	protected void HandleGoToButton(FUIButton button, FTouch touch)
	{
		if (Quest == null)
		{
			return;
		}

		FApp.SoundManager.PlaySoundSet("UIButton");

		FProtoQuest proto = FMeta.QuestManager.GetQuest(Quest.Name);
		
		if (proto == null)
		{
			return;
		}
		
		if ((string.IsNullOrEmpty(proto.QuestCampaign) == false) || (string.IsNullOrEmpty(proto.QuestChallenge) == false) || (string.IsNullOrEmpty(proto.GoToPage) == false))
		{
			// In teaching mode a campaign quest starts play only when the player has no "Normal"
			// wins in "CouncilCampaign"; a challenge quest goes through the teaching navigation.
			if (FApp.HUD.PageBlade.IsTeaching == true)
			{
				bool campaignMode = string.IsNullOrEmpty(proto.QuestCampaign) == false;
				if (campaignMode == true)
				{
					int normalWins = FApp.PlayerMeta.GetNumberCampaignLevelsWon("CouncilCampaign", "Normal");
					if (normalWins == 0)
					{
						FApp.HUD.PageSolo.HackStuffCampaignMode(proto.QuestCampaign, "MapStoryFTUE003", "Normal");
						FApp.HUD.PageSolo.SetMode(0, true);
						FApp.HUD.PageSolo.HandlePlayEvent();
					}
				}
				else if (string.IsNullOrEmpty(proto.QuestChallenge) == false)
				{
					FApp.HUD.PageBlade.TeachNagivateToChallenge(proto.QuestChallenge);
				}
			}
			else
			{
				if (string.IsNullOrEmpty(proto.QuestCampaign) == false)
				{
					FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Campaign");
					FApp.HUD.PageSolo.SelectCampaign(proto.QuestCampaign);
				}
				else if (string.IsNullOrEmpty(proto.QuestChallenge) == false)
				{
					FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Challenge");
					FApp.HUD.PageSolo.SelectChallenge(proto.QuestChallenge);
				}
				else if (string.IsNullOrEmpty(proto.GoToPage) == false && proto.GoToPage == "Multiplayer")
				{
					bool setDuel = false;
					// For this one quest, a player who has played at least one Duel game is sent
					// to solo Practice instead of multiplayer.
					if (proto.Name == "TQWin3PracticeDuel")
					{
						FStatsManager statsManager = FApp.MetaManager != null ? FApp.MetaManager.GetStatsManager() : null;
						IPlayerStats stats = statsManager != null ? statsManager.PlayerStatsReadable : null;
						if(stats != null)
						{
							if (stats.QuestGamesPlayed.ContainsKey("Duel") && stats.QuestGamesPlayed["Duel"] >= 1)
							{
								FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Solo, "Practice");
								setDuel = true;
							}
						}
					}
					if (!setDuel)
					{
						FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Multiplayer, string.Empty);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Campaign and challenge quests launch the first level set with no Normal win; all other
	/// quests, including a null Quest or an unknown proto, start multiplayer play.
	/// </summary>
	protected void HandlePlayButton(FUIButton button, FTouch touch)
	{
		if (Quest != null)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			
			FProtoQuest proto = FMeta.QuestManager.GetQuest(Quest.Name);
			
			if (proto != null && ((string.IsNullOrEmpty(proto.QuestCampaign) == false) || (string.IsNullOrEmpty(proto.QuestChallenge) == false)))
			{
				if (FApp.PlayerMeta != null)
				{
					FLevelGroupInfo info = null;
					FMetaProtoLevelGroup group = null;
					
					bool campaignMode = string.IsNullOrEmpty(proto.QuestCampaign) == false;
					bool challengeMode = string.IsNullOrEmpty(proto.QuestChallenge) == false;
					
					if (campaignMode == true)
					{
						info = FApp.PlayerMeta.GetCampaignLevelGroupInfo(proto.QuestCampaign);
						group = FMeta.LevelDefManager.GetCampaignGroup(proto.QuestCampaign);
					}
					else if (challengeMode == true)
					{
						info = FApp.PlayerMeta.GetChallengeLevelGroupInfo(proto.QuestChallenge);
						group = FMeta.LevelDefManager.GetChallengeGroup(proto.QuestChallenge);
					}
					
					// The first entry in the player's level dictionary with zero Normal wins is
					// chosen, in the dictionary's enumeration order.
					if (info != null && group != null && info.Levels != null)
					{
						foreach (KeyValuePair<string, FLevelSetInfo> kvp in info.Levels)
						{
							if (kvp.Value.Difficulties != null && kvp.Value.Difficulties.ContainsKey("Normal") && kvp.Value.Difficulties["Normal"].Wins <= 0)
							{
								FMetaProtoLevelSet set = group.GetLevelSetDef(kvp.Key);
								if (set != null)
								{
									FMetaProtoLevel level = set.GetLevel("Normal");
									if (level != null)
									{
										if (campaignMode == true)
										{
											FApp.HUD.PageSolo.HackStuffCampaignMode(proto.QuestCampaign, level.MapName, "Normal");
											FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Campaign");
											FApp.HUD.PageSolo.HandlePlayEvent();
										}
										else if (challengeMode == true)
										{
											FApp.HUD.PageSolo.HackStuffChallengeMode(proto.QuestChallenge, set.Name, "Normal");
											FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Challenge");
											FApp.HUD.PageSolo.HandlePlayEvent();
										}
									}
								}
								// Returns after the first unwon entry, even if its set or Normal
								// level was not found and nothing was launched.
								return;
							}
						}
					}
				}
				
				// When every level set is won, or the player data is missing, the press does
				// nothing.
				return;
			}
		}
		
		if (FApp.HUD.PageMultiplayer != null)
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "QuestPlayPressed");
			FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Multiplayer, string.Empty);
			FApp.HUD.PageMultiplayer.HandlePlayEvent();
			
			// Re-running SetQuest swaps the Play button for Cancel when the server is now in
			// matchmaking.
			SetQuest(Quest, false);
		}
	}
	
	protected void HandleCancelButton(FUIButton button, FTouch touch)
	{
		if (FApp.ServerGameManager != null)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "QuestPlayCanceled");
			FApp.ServerGameManager.Cancel();
			
			// Re-running SetQuest brings back the Play or GoTo button once matchmaking is
			// cancelled.
			SetQuest(Quest, false);
		}
	}
	
	/// <summary>
	/// Checks run in a fixed order: missing data, cooldown, TryConcernBlock, a skip already in
	/// progress, then the abandon time limit, which shows an explanation dialog instead of asking
	/// to confirm.
	/// </summary>
	protected void HandleSkipButton(FUIButton button, FTouch touch)
	{
		if (Quest == null || FApp.MetaManager == null || FApp.PlayerMeta == null)
		{
			return;
		}
		if (Quest.OnCooldown)
		{
			return;
		}
		if (FApp.MetaManager.TryConcernBlock(true))
		{
			return;
		}
		if (FApp.IsAbandoningQuest)
		{
			return;
		}
		if (!FApp.PlayerMeta.CanAbandonQuestAtTime(FApp.UtcNow))
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("Quests.CantSkip.Title"), FLoc.GetString("Quests.CantSkip.Body"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			return;
		}

		string title = FLoc.GetString("Quests.SkipDialog.Title");
		string body = FLoc.GetString("Quests.SkipDialog.Body");
		string yes = FLoc.GetString("YesButton");
		string no = FLoc.GetString("NoButton");
		FApp.SoundManager.PlaySoundSet("UI.Quest.Skip");
		FApp.HUD.OpenYesNoDialog(title, body, yes, HandleSkipQuestConfirmed, no, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
	}
	
	private void HandleSkipQuestConfirmed()
	{
		// Checked again because the flag may have been set while the confirmation dialog was open.
		if (FApp.IsAbandoningQuest)
		{
			return;
		}
		
		// The flags are set before the server call, and the fade-out starts without waiting for
		// its result.
		IsSwapping = true;
		IsSkipping = true;
		FApp.IsAbandoningQuest = true;
		FApp.MetaManager.CallSkipQuest(Quest.Name, SkipQuestCallback, false);
		
		StartQuestFadeOutFX(0.4f);
	}
	
	protected void SkipQuestCallback(FMetaCommand command, FMetaCommandResult result) 
	{
		// On failure the fade sequence is stopped and SetQuest redraws the card at full alpha with
		// its quest, undoing the fade-out.
		if (!result.WasSuccessful()) 
		{
			IsSkipping = false;
			StopAllActions();
			RemoveAllActions();
			IsSwapping = false;
			SetQuest(Quest, false);
		}
		else
		{
			// On success the card becomes empty, so Quest returns null and IsAvailable returns
			// true.
			mQuestDBID = -1;
		}
		
		if (FApp.IsAbandoningQuest)
		{
			FApp.IsAbandoningQuest = false;
		}
	}

	/// <summary>
	/// Replaces any earlier discard effects, hides the progress bar, and plays the discard: the
	/// card reaches zero alpha at 1 s and IsSwapping is cleared at 2 s, whatever playtime is.
	/// </summary>
	public void StartQuestFadeOutFX(float playtime)
	{
		if (mQuestDiscardAboveFX != null)
		{
			Cleanup(mQuestDiscardAboveFX);
			mQuestDiscardAboveFX = null;
		}
		if (mQuestDiscardUnderFX != null)
		{
			Cleanup(mQuestDiscardUnderFX);
			mQuestDiscardUnderFX = null;
		}

		if (mProgress != null && mProgressText != null)
		{
			mProgress.Unparent();
			mProgressText.Unparent();
		}
		
		mQuestDiscardAboveFX = new FGameObjectNode("Prefabs/UI/FXQuestDiscardSortAbove");
		mQuestDiscardAboveFX.ScaleX = 0.0255f;
		mQuestDiscardAboveFX.ScaleY = 0.0175f;

		mQuestDiscardUnderFX = new FGameObjectNode("Prefabs/UI/FXQuestDiscardSortUnder");
		mQuestDiscardUnderFX.Scale = 0.025f;
		
		// Dock the FX nodes to the quest.
		mQuestDiscardAboveFX.SetParent(this);
		// Both effects hang off the outer node rather than mQuestNode, so they stay visible after
		// mQuestNode's alpha drops to zero.
		mQuestDiscardUnderFX.SetParent(this);

		mQuestDiscardAboveFX.DockInside(mQuestNode, InnerDock.Center, Size);
		mQuestDiscardUnderFX.DockInside(mQuestNode, InnerDock.Center, Size);

		mQuestDiscardAboveFX.MoveToTop();
		mQuestDiscardUnderFX.MoveToBottom();
		
		AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionDelay(1.0f),
			new FEntityActionCallMethod(delegate()
			{
				mQuestNode.Alpha = 0.0f;
			}),
			new FEntityActionDelay(1.0f),
			new FEntityActionCallMethod(delegate()
			{
				IsSwapping = false;
			})
		}));
	}
	
	/// <summary>
	/// Only detaches the discard effects; the fields keep their references, and the next fade-out
	/// cleans them up.
	/// </summary>
	public void CancelDiscardFX()
	{
		if (mQuestDiscardAboveFX != null)
		{
			mQuestDiscardAboveFX.Unparent();
		}
		if (mQuestDiscardUnderFX != null)
		{
			mQuestDiscardUnderFX.Unparent();
		}
	}
	
	/// <summary>
	/// Replaces earlier dissolve effects and hides the progress bar before playing the dissolve.
	/// </summary>
	public void StartQuestDissolveFX(float playtime, bool fromRedeem = false)
	{
		FApp.SoundManager.PlaySoundSet("UI.QuestCollect");
		if (mQuestDissolveAboveFX != null)
		{
			Cleanup(mQuestDissolveAboveFX);
			mQuestDissolveAboveFX = null;
		}
		if (mQuestDissolveUnderFX != null)
		{
			Cleanup(mQuestDissolveUnderFX);
			mQuestDissolveUnderFX = null;
		}

		if (mProgress != null && mProgressText != null)
		{
			mProgress.Unparent();
			mProgressText.Unparent();
		}
		
		// Create the quest dissolve FXs.
		mQuestDissolveAboveFX = new FGameObjectNode("Prefabs/UI/FXQuestDissolveSortAbove");
		mQuestDissolveAboveFX.ScaleX = 0.0255f;
		mQuestDissolveAboveFX.ScaleY = 0.0175f;
		mQuestDissolveUnderFX = new FGameObjectNode("Prefabs/UI/FXQuestDissolveSortUnder");
		mQuestDissolveUnderFX.Scale = 0.025f;
		
		// Dock the FX nodes to the quest.
		mQuestDissolveAboveFX.SetParent(this);
		mQuestDissolveUnderFX.SetParent(this);

		mQuestDissolveAboveFX.DockInside(mQuestNode, InnerDock.Center, Size);
		mQuestDissolveUnderFX.DockInside(mQuestNode, InnerDock.Center, Size);

		mQuestDissolveAboveFX.MoveToTop();
		mQuestDissolveUnderFX.MoveToBottom();
		
		// With playtime 3.6, the card fades to zero at 1.512 s, the under effect is removed at 3.6
		// s, and the above effect at 7.0 s; only a redeem dissolve triggers CheckNewQuest.
		AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionDelay(playtime * 0.420f),
			new FEntityActionCallMethod(delegate()
			{
				mQuestNode.Alpha = 0.0f;
			}),
			new FEntityActionDelay(playtime * 0.580f),
			new FEntityActionCallMethod(delegate()
			{
				// Remove the under FX.
				if (mQuestDissolveUnderFX != null)
				{
					mQuestDissolveUnderFX.Unparent();
				}
				if (fromRedeem)
				{
					IsWaitingArrival = true;
					FApp.HUD.PageQuest.CheckNewQuest();
				}
			}),
			new FEntityActionDelay(3.4f),
			new FEntityActionCallMethod(delegate()
			{
				// Remove the above FX.
				if (mQuestDissolveAboveFX != null)
				{
					mQuestDissolveAboveFX.Unparent();
				}
			})
		}));
	}
	
	/// <summary>
	/// Replaces earlier arrive effects, then shows quest q growing in from zero scale.
	/// </summary>
	public void StartQuestArriveFX(FQuest q, float playtime = 1.0f)
	{
		if (mQuestArriveAboveFX != null)
		{
			Cleanup(mQuestArriveAboveFX);
			mQuestArriveAboveFX = null;
		}
		if (mQuestArriveUnderFX != null)
		{
			Cleanup(mQuestArriveUnderFX);
			mQuestArriveUnderFX = null;
		}
		
		// Stops any pulse or pop still running on mQuestNode so it cannot fight the arrive tween.
		mQuestNode.StopAllActions();
		mQuestNode.RemoveAllActions();
		
		// Create the quest arrive FXs.
		mQuestArriveAboveFX = new FGameObjectNode("Prefabs/UI/FXQuestNewSortAbove");
		mQuestArriveAboveFX.ScaleX = 0.0255f;
		mQuestArriveAboveFX.ScaleY = 0.0175f;
		mQuestArriveUnderFX = new FGameObjectNode("Prefabs/UI/FXQuestNewSortUnder");
		mQuestArriveUnderFX.Scale = 0.025f;

		// Dock the FX nodes to the quest.
		mQuestArriveAboveFX.SetParent(this);
		// The under effect is a child of mQuestNode, so it scales with the card during the pop;
		// the above effect stays on the outer node.
		mQuestArriveUnderFX.SetParent(mQuestNode);
		
		mQuestArriveAboveFX.DockInside(mQuestNode, InnerDock.Center, Size);
		mQuestArriveUnderFX.DockInside(mQuestNode, InnerDock.Center, Size);
		
		// With the default playtime of 1, the under effect is removed at 0.9 s and the above
		// effect at 4.9 s.
		AddAction(new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionCallMethod(delegate()
			{
				FApp.SoundManager.PlaySoundSet("UI.QuestReappear");
				
				// The scale is zeroed before SetQuest, which also sets alpha back to 1 after an
				// earlier dissolve.
				mQuestNode.Scale = 0.0f;
				
				SetQuest(q, false);
				
				// The pop overshoots to 1.1 in 0.3 s and settles at 1.0 in 0.25 s; IsSwapping is
				// cleared only once it finishes.
				mQuestNode.AddAction(new FEntityActionSequence(new FEntityAction[]{
					new FEntityActionTweenPropertyToFloat(0.3f, "Scale", 1.1f, GoEaseType.Linear),
					new FEntityActionTweenPropertyToFloat(0.25f, "Scale", 1.0f, GoEaseType.Linear),
					new FEntityActionCallMethod(delegate()
					{
						IsSwapping = false;
					})
				}));
				
				if (mQuestArriveAboveFX != null)
				{
					mQuestArriveAboveFX.MoveToTop();
				}
				if (mQuestArriveUnderFX != null)
				{
					mQuestArriveUnderFX.MoveToBottom();
				}
			}),
			new FEntityActionDelay(playtime - 0.1f),
			new FEntityActionCallMethod(delegate()
			{
				// Remove the under FX.
				if (mQuestArriveUnderFX != null)
				{
					mQuestArriveUnderFX.Unparent();
				}
			}),
			new FEntityActionDelay(4.0f),
			new FEntityActionCallMethod(delegate()
			{
				// Remove the above FX.
				if (mQuestArriveAboveFX != null)
				{
					mQuestArriveAboveFX.Unparent();
				}
			})
		}));
	}
	
	/// <summary>
	/// Resets the card to a still state: detaches all six swap effects, stops its own tweens at
	/// scale 1, and clears every swap flag along with the SkipFlowCheck set by a redeem.
	/// </summary>
	public void RemoveSwappingFXs()
	{
		if (mQuestArriveUnderFX != null)
		{
			mQuestArriveUnderFX.Unparent();
		}
		if (mQuestArriveAboveFX != null)
		{
			mQuestArriveAboveFX.Unparent();
		}
		if (mQuestDissolveAboveFX != null)
		{
			mQuestDissolveAboveFX.Unparent();
		}
		if (mQuestDissolveUnderFX != null)
		{
			mQuestDissolveUnderFX.Unparent();
		}
		if (mQuestDiscardAboveFX != null)
		{
			mQuestDiscardAboveFX.Unparent();
		}
		if (mQuestDiscardUnderFX != null)
		{
			mQuestDiscardUnderFX.Unparent();
		}
		
		
		mQuestNode.StopAllActions();
		mQuestNode.RemoveAllActions();
		// Also stops scale tweens on mQuestNode, in addition to removing its actions, before the
		// scale is forced to 1.
		mQuestNode.StopTweenActionsOfProperty("Scale");
		mQuestNode.Scale = 1.0f;
		
		IsWaitingArrival = false;
		IsSwapping = false;
		IsSkipping = false;
		FApp.HUD.PageBlade.FlowManager.SkipFlowCheck = false;
	}
	
	/// <summary>
	/// While the counter tween runs, shows its value rounded up: 2.3 of 5 reads as 3 of 5.
	/// </summary>
	public void UpdateAnimation()
	{
		if (mProgressBarTweening)
		{
			mProgressText.Text = FLoc.Format("Quest.Progress",Mathf.CeilToInt(CurrAnimateProgress), MaxAnimateProgress);
		}
	}
	
	/// <summary>
	/// Sets the bar and text to the old value without animating and stores the values that
	/// AnimateProgress uses. It must run before AnimateProgress.
	/// </summary>
	public void InitAnimateProgress(int lastProgress, int curProgress, int maxProgress)
	{
		if (mProgress == null && mProgressText == null)
		{
			return;
		}
		
		// The bar shows last over max: last 2 and max 10 give 0.2.
		mProgress.SetPercentage((float)lastProgress / (float)maxProgress, false, false);
		mProgressText.Text = FLoc.Format("Quest.Progress",lastProgress, maxProgress);
		
		PrevAnimateProgress = lastProgress;
		CurrAnimateProgress = curProgress;
		MaxAnimateProgress = maxProgress;
	}
	
	/// <summary>
	/// Runs two 0.2 s tweens side by side: the bar's percentage tweens to CurrAnimateProgress
	/// divided by Quest.Goal, and this card's counter tweens from the previous value to the current
	/// one.
	/// </summary>
	public void AnimateProgress()
	{
		mProgressBarTweening = true;
		FEntityActionSequence sequence = new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(0.2f, "Percentage", CurrAnimateProgress/Quest.Goal, GoEaseType.Linear),
		});
		mProgress.AddAction(sequence);
		
		sequence = new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionTweenPropertyToFloat(0.2f, "CurrAnimateProgress", PrevAnimateProgress, CurrAnimateProgress, GoEaseType.Linear),
			new FEntityActionCallMethod(delegate() {
				mProgressBarTweening = false;
				// The final text uses Quest.Goal, not the stored maximum, so it is correct only
				// when the two match.
				mProgressText.Text = FLoc.Format("Quest.Progress",Mathf.CeilToInt(CurrAnimateProgress),Quest.Goal);
			})
		});
		AddAction(sequence);
	}
	
	/// <summary>
	/// After 0.3 s, overlays a new half-dark background and a tilted "complete" label on the card;
	/// these nodes are not kept in fields, so each call adds another set.
	/// </summary>
	public void AnimateComplete(int count, bool useProgress)
	{
		string rewardText;
		string iconPath;
		GetQuestRewardInfo(Quest.Quest, out rewardText, out iconPath);

		FGameUtil.DelayExecute(0.3f, delegate() {
			FSlicedSprite background = new FSlicedSprite("DialogBackground001.png");
			background.SetParent(mQuestNode);
			background.DockInside(this, InnerDock.Center, Size);
			background.Alpha = 0.0f;
			
			// The background fades from 0 to 0.5 alpha over 0.2 s.
			background.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.0f, 0.5f, GoEaseType.Linear));
			
			FLabel completeLabel = new FLabel(Name + ".CompleteLabel", "DefaultStyleStroke", FLoc.GetString("CompleteExclamationButton"), 72);
			completeLabel.SetParent(mQuestNode);
			completeLabel.Color = FColorNames.Get("UIEmphasis");
			
			completeLabel.Rotation = -10.0f;
			completeLabel.DockInside(this, InnerDock.Center, new Vector2(256, 256));
			// The label starts at three times its size and settles to 1 over 0.2 s with a back-out
			// ease.
			completeLabel.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 3.0f, 1.0f, GoEaseType.BackOut));
		});
	}
}
